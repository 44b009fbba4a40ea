using System.Collections.Generic;
using UnityEngine;

namespace S2U
{
	/// <summary>
	/// Keeps disabled copies of every entity named by the Template01..Template16 keyvalues and
	/// spawns fresh copies of them relative to a given origin and angles.
	/// </summary>
	[LINK_ENTITY_TO_CLASS("point_template", typeof(point_template))]
	public class point_template : CBaseEntity
	{
		const int MAX_NUM_TEMPLATES = 16;
		const int SF_POINTTEMPLATE_DONTREMOVETEMPLATEENTITIES = 1;
		const int SF_POINTTEMPLATE_PRESERVE_NAMES = 47;

		[DEFINE_OUTPUT("OnEntitySpawned")]
		SourceOutput m_pOutputOnSpawned;

		string[] m_iszTemplateEntityNames = new string[MAX_NUM_TEMPLATES];

		List<CBaseEntity> m_hTemplateEntities = new List<CBaseEntity>();

		List<template_t> m_hTemplates = new List<template_t>();

		public override void Spawn()
		{
			base.Spawn();

			for(int i = 0; i < m_iszTemplateEntityNames.Length; i++)
			{
				// Key names are zero-padded below 10, so index 0 reads "Template01" and index 15
				// reads "Template16".
				m_iszTemplateEntityNames[i] = GetKeyValue("Template" + (i < 9 ? "0" : "") + (i + 1).ToString());
				if(m_iszTemplateEntityNames[i] != "")
				{
					CBaseEntity pEntity = null;
					// Every entity sharing a name is captured, so one template slot can yield
					// several copies; an empty slot is skipped.
					while((pEntity = SourceEntitySystem.FindEntityByName(pEntity, m_iszTemplateEntityNames[i])) != null)
					{
						// A copy made here leaves the entity list at once; it is not a template.
						if(m_hTemplateEntities.Contains(pEntity))
							continue;
						GameObject hNew = GameObject.Instantiate(pEntity.gameObject);
						// The stored copy stays inactive and only serves as the source for
						// CreateInstance: it holds the entity's keys and outputs and answers no input.
						hNew.SetActive(false);
						CopyEntityData(pEntity, hNew.GetComponent<CBaseEntity>());
						SourceEntitySystem.RemoveEntity(hNew.GetComponent<CBaseEntity>());

						m_hTemplateEntities.Add(hNew.GetComponent<CBaseEntity>());

						if(!HasSpawnFlags(SF_POINTTEMPLATE_DONTREMOVETEMPLATEENTITIES))
						{
							pEntity.gameObject.SetActive(false);
							SourceEntitySystem.RemoveEntity(pEntity);
						}
					}
				}
			}

			for(int i = 0; i < m_hTemplateEntities.Count; i++)
			{
				// Indices follow m_hTemplateEntities, so m_hTemplates[i] always pairs with
				// m_hTemplateEntities[i].
				AddTemplate(m_hTemplateEntities[i], i);
			}
		}

		public void AddTemplate(CBaseEntity pEntity, int index = -1) {
			template_t t = new template_t();
			Matrix4x4 mat = new Matrix4x4(),  tmat = new Matrix4x4(), nmat = new Matrix4x4();

			mat = Matrix4x4.TRS(GetAbsOrigin(), Quaternion.Euler(GetAbsAngles()), Vector3.one);
			Matrix4x4 minv = mat.inverse;

			tmat = Matrix4x4.TRS(pEntity.GetAbsOrigin(), Quaternion.Euler(pEntity.GetAbsAngles()), Vector3.one);


			// Offset of the entity in this template's local space; with no rotation, template at
			// (10,0,0) and entity at (12,0,0) gives a translation of (2,0,0).
			nmat = minv * tmat;


			t.iTemplateIndex = index;

			t.matEntityToTemplate = nmat;


			m_hTemplates.Add(t);
		}

		public void CreateInstance(Vector3 vecOrigin, Vector3 vecAngles) {
			for(int i = 0; i < m_hTemplateEntities.Count; i++)
			{
				CBaseEntity comp = GameObject.Instantiate(m_hTemplateEntities[i].gameObject.GetComponent<CBaseEntity>());

				Matrix4x4 mat = new Matrix4x4();

				Matrix4x4 entity = m_hTemplates[i].matEntityToTemplate;

				// Re-applies the stored offset at the new origin: the (2,0,0) offset spawned at
				// (100,0,0) lands at (102,0,0).
				mat = Matrix4x4.TRS(vecOrigin, Quaternion.Euler(vecAngles.x, vecAngles.y, vecAngles.z), Vector3.one) * entity;

				Vector4 vec = mat.GetColumn(3);
				Vector3 pos = new Vector3(vec.x, vec.y, vec.z);


				// The copy takes the position and the rotation of the matrix, then the keys and
				// outputs of its template.
				comp.transform.position = pos;
				comp.transform.rotation = Quaternion.LookRotation(mat.MultiplyVector(Vector3.forward), mat.MultiplyVector(Vector3.up));
				comp.gameObject.SetActive(true);
				CopyEntityData(m_hTemplateEntities[i], comp);

				comp.gameObject.name = "SPAWNED_" + m_hTemplateEntities[i].transform.name;
			}
		}

		/// <summary>
		/// Gives an awake copy the keyvalues of the entity, which fill its keyfields, and outputs of
		/// its own with the same connections.
		/// </summary>
		static void CopyEntityData(CBaseEntity from, CBaseEntity to) {
			foreach(var keyvalue in from.keyvalues)
				to.keyvalues[keyvalue.Key] = keyvalue.Value;
			foreach(var output in from.entityOutputs)
				to.entityOutputs[output.Key] = new SourceOutput { m_outputName = output.Value.m_outputName, m_outputElements = output.Value.m_outputElements.ConvertAll(e =>
					new SourceOutputElement { target = e.target, input = e.input, parameterOverride = e.parameterOverride, delay = e.delay, fireOnce = e.fireOnce }) };
			to.LoadOutputs();
		}
	}
}
