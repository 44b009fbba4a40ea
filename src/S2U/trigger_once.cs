/*
 * Fires OnTrigger once and then destroys its GameObject when a player entity enters, but only if
 * the client spawn flag is set. Colliders on other layers, and objects with no entity, are
 * ignored.
 */
using UnityEngine;

namespace S2U
{
	[LINK_ENTITY_TO_CLASS("trigger_once", typeof(trigger_once))]
	public class trigger_once : BaseTrigger
	{
		[DEFINE_OUTPUT("OnTrigger")]
		SourceOutput onTrigger;

		public override void Spawn()
		{
			base.Spawn();
			InitTrigger();
		}

		public void OnTriggerEnter(Collider other)
		{
			if(other.gameObject.layer != SourceEngine.entityLayer)
				return;

			CBaseEntity entity = other.GetComponent<CBaseEntity>();
			if(entity == null)
				return;

			if(HasSpawnFlags(SF_TRIGGER_ALLOW_CLIENTS) && entity.isPlayer)
			{
				CollEvent();
			}
		}

		void CollEvent()
		{
			onTrigger.FireOutput(this);
			Destroy(gameObject);
		}
	}
}
