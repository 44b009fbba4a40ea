/*
 * On spawn, looks up the model named by the "model" key and, when one is found, passes this
 * entity's GameObject to the model's GetInstance. Both entity class names link to prop_dynamic.
 */
using UnityEngine;

namespace S2U
{
	[LINK_ENTITY_TO_CLASS("prop_dynamic", typeof(prop_dynamic))]
	public class prop_dynamic : CBaseEntity
	{
		[DEFINE_KEYFIELD(SourceFieldTypes.FIELD_STRING, "model")]
		string m_ModelName;

		public override void Spawn()
		{
			base.Spawn();

			if(SourceFileSystem.GetModel(m_ModelName) != null)
				SourceFileSystem.GetModel(m_ModelName).GetInstance(transform.gameObject);
		}
	}

	[LINK_ENTITY_TO_CLASS("prop_dynamic_override", typeof(prop_dynamic))]
	public class prop_dynamic_override : prop_dynamic
	{

	}
}
