/*
 * Destroys the game object of any entity touching this trigger, firing OnRemove with that entity
 * as activator just before the destroy.
 */
using UnityEngine;

namespace S2U
{
	[LINK_ENTITY_TO_CLASS("trigger_remove", typeof(trigger_remove))]
	public class trigger_remove : BaseTrigger
	{
		[DEFINE_OUTPUT("OnRemove")]
		public SourceOutput m_OnRemove;

		public override void Spawn()
		{
			base.Spawn();
			InitTrigger();
		}

		public override void Touch(CBaseEntity collider)
		{
			base.Touch(collider);

			// Removes any entity that touches it, including players.
			m_OnRemove.FireOutput(collider, this);
			// The output fires first, so its handlers still get the touching entity.
			Destroy(collider.gameObject);
		}
	}
}
