using System.Collections.Generic;
using S2U;
using UnityEngine;

/// <summary>
/// This tracks the entities inside the trigger and fires the touch outputs as they come and go.
/// </summary>
public abstract class BaseTrigger : BaseToggle
{
	protected const int SF_TRIGGER_ALLOW_CLIENTS = 0x01;		// Players can fire this trigger
	protected const int SF_TRIGGER_ALLOW_NPCS = 0x02;		// NPCS can fire this trigger
	protected const int SF_TRIGGER_ALLOW_PUSHABLES = 0x04;		// Pushables can fire this trigger
	protected const int SF_TRIGGER_ALLOW_PHYSICS = 0x08;		// Physics objects can fire this trigger
	protected const int SF_TRIGGER_ONLY_PLAYER_ALLY_NPCS = 0x10;	// *if* NPCs can fire this trigger, this flag means only player allies do so
	protected const int SF_TRIGGER_ONLY_CLIENTS_IN_VEHICLES = 0x20;		// *if* Players can fire this trigger, this flag means only players inside vehicles can
	protected const int SF_TRIGGER_ALLOW_ALL = 0x40;		// Everything can fire this trigger EXCEPT DEBRIS!
	protected const int SF_TRIGGER_ONLY_CLIENTS_OUT_OF_VEHICLES = 0x200;  // *if* Players can fire this trigger, this flag means only players outside vehicles can
	protected const int SF_TRIG_PUSH_ONCE = 0x80;
	protected const int SF_TRIG_PUSH_AFFECT_PLAYER_ON_LADDER = 0x100;
	protected const int SF_TRIG_TOUCH_DEBRIS = 0x400;
	protected const int SF_TRIGGER_ONLY_NPCS_IN_VEHICLES = 0x800;	// *if* NPCs can fire this trigger, only NPCs in vehicles do so (respects player ally flag too)
	protected const int SF_TRIGGER_DISALLOW_BOTS = 0x1000;	// Bots are not allowed to fire this trigger

	[DEFINE_KEYFIELD(SourceFieldTypes.FIELD_BOOLEAN, "StartDisabled")]
	bool m_bDisabled;

	[DEFINE_KEYFIELD(SourceFieldTypes.FIELD_STRING, "filtername")]
	string m_iFilterName = "";

	protected List<CBaseEntity> m_hTouchingEntities = new List<CBaseEntity>();

	[DEFINE_OUTPUT("OnStartTouch")]
	protected SourceOutput m_OnStartTouch;		// output - starting touching
	[DEFINE_OUTPUT("OnStartTouchAll")]
	protected SourceOutput m_OnStartTouchAll;	// output - starting touching, and no other entities are touching me
	[DEFINE_OUTPUT("OnEndTouch")]
	protected SourceOutput m_OnEndTouch;		// output - stopped touching
	[DEFINE_OUTPUT("OnEndTouchAll")]
	protected SourceOutput m_OnEndTouchAll;	// output - stopped touching, and no other entities are touching me
	[DEFINE_OUTPUT("OnTouching")]
	protected SourceOutput m_OnTouching;		// trigger is touching an entity
	[DEFINE_OUTPUT("OnNotTouching")]
	protected SourceOutput m_OnNotTouching;  // trigger is not touching any entity

	public override void Spawn() {
		base.Spawn();

		// The "only" flags narrow a group, so the group's allow flag is switched on to make them
		// take effect; for example, 0x10 alone becomes 0x12.
		if (HasSpawnFlags(SF_TRIGGER_ONLY_PLAYER_ALLY_NPCS) || HasSpawnFlags(SF_TRIGGER_ONLY_NPCS_IN_VEHICLES)) {
			AddSpawnFlags(SF_TRIGGER_ALLOW_NPCS);
		}

		if (HasSpawnFlags(SF_TRIGGER_ONLY_CLIENTS_IN_VEHICLES)) {
			AddSpawnFlags(SF_TRIGGER_ALLOW_CLIENTS);
		}

		if (HasSpawnFlags(SF_TRIGGER_ONLY_CLIENTS_OUT_OF_VEHICLES)) {
			AddSpawnFlags(SF_TRIGGER_ALLOW_CLIENTS);
		}
	}

	public virtual void InitTrigger() {
		// A trigger must be a convex collider, because a concave MeshCollider cannot be used as a
		// trigger.
		foreach (MeshCollider meshCollider in GetComponentsInChildren<MeshCollider>()) {
			meshCollider.convex = true;
			meshCollider.isTrigger = true;
			// When the trigger starts disabled, its colliders are turned off so no touch events
			// occur.
			if (m_bDisabled) {
				meshCollider.enabled = false;
			}
		}
	}

	public override void Activate() {
		base.Activate();
	}

	public override void StartTouch(CBaseEntity collider) {
		bool added = false;
		// A duplicate StartTouch does not add the entity twice, but OnStartTouch still fires
		// again.
		if (!m_hTouchingEntities.Contains(collider)) {
			m_hTouchingEntities.Add(collider);
			added = true;
		}

		m_OnStartTouch.FireOutput(collider, this);

		// OnStartTouchAll fires only when the first entity enters an empty trigger.
		if (added && m_hTouchingEntities.Count == 1) {
			m_OnStartTouchAll.FireOutput(collider, this);
		}
	}

	public override void EndTouch(CBaseEntity pOther) {
		// An EndTouch for an entity that is not being tracked is ignored entirely, and no outputs
		// fire.
		if (IsTouching(pOther)) {
			m_hTouchingEntities.Remove(pOther);

			m_OnEndTouch.FireOutput(pOther, this);

			// clear out dead or removed entities, and see if anything else is still touching
			bool foundOther = false;
			// The loop runs backwards so that RemoveAt does not shift the entries still to be
			// visited.
			for (int i = m_hTouchingEntities.Count - 1; i >= 0; i--) {
				CBaseEntity ent = m_hTouchingEntities[i];
				// The implicit bool conversion is false for entities the engine has destroyed.
				if (!ent) {
					m_hTouchingEntities.RemoveAt(i);
				} else if (ent.isPlayer && !ent.isAlive) {
					m_hTouchingEntities.RemoveAt(i);
				} else {
					foundOther = true;
				}
			}

			// OnEndTouchAll fires only when nothing valid is left touching.
			if (!foundOther) {
				m_OnEndTouchAll.FireOutput(pOther, this);
			}
		}
	}

	public void TouchTest() {
		// A disabled trigger fires neither OnTouching nor OnNotTouching.
		if (m_bDisabled) {
			return;
		}

		if (m_hTouchingEntities.Count != 0) {
			m_OnTouching.FireOutput(this, this);
		} else {
			m_OnNotTouching.FireOutput(this, this);
		}
	}

	/// <summary>
	/// The first match in touch order is returned, or null if nothing matches.
	/// </summary>
	public CBaseEntity GetTouchedEntityOfType(string sClassName) {
		int count = m_hTouchingEntities.Count;
		for (int i = 0; i < count; i++) {
			CBaseEntity ent = m_hTouchingEntities[i];
			if (ent.className == sClassName) {
				return ent;
			}
		}
		return null;
	}

	public bool IsTouching(CBaseEntity ent) {
		return m_hTouchingEntities.Contains(ent);
	}
}

/// <summary>
/// This holds the two end positions and the movement state shared by entities that move between two
/// positions.
/// </summary>
public class BaseToggle : CBaseEntity
{
	public enum TOGGLE_STATE
	{
		TS_AT_TOP,
		TS_AT_BOTTOM,
		TS_GOING_UP,
		TS_GOING_DOWN
	}

	public CBaseEntity activator;
	public Vector3 m_vecPosition1;
	public Vector3 m_vecPosition2;

	[DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "lip")]
	public float m_flLip;
	public float m_flHeight;

	public TOGGLE_STATE toggleState = TOGGLE_STATE.TS_AT_BOTTOM;

	[DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "wait")]
	public float m_flWait = 4f;
}
