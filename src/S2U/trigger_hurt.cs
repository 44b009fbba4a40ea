/*
 * Damages entities inside a trigger volume over time. Touch starts HurtThink, which hurts every
 * toucher each half second and stops after a round that hurts no one. Radiation triggers instead
 * run RadiationThink, which checks every quarter second and deals damage scaled by the time since
 * the last hit. EndTouch reads the per-round m_hurtEntities list to give a departing entity one
 * round's damage if it has not been hurt that round.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace S2U
{
	[LINK_ENTITY_TO_CLASS("trigger_hurt", typeof(trigger_hurt))]
	public class trigger_hurt : BaseTrigger
	{
		[DEFINE_OUTPUT("OnHurt")]
		public SourceOutput m_OnHurt;

		[DEFINE_OUTPUT("OnHurtPlayer")]
		public SourceOutput m_OnHurtPlayer;

		[DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "damage")]
		public float m_flDamage;

		[DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "damagecap")]
		public float m_flDamageCap;

		[DEFINE_KEYFIELD(SourceFieldTypes.FIELD_INTEGER, "damagetype")]
		public int m_bitsDamageInflict;

		[DEFINE_KEYFIELD(SourceFieldTypes.FIELD_INTEGER, "damagemodel")]
		public int m_damageModel;

		[DEFINE_KEYFIELD(SourceFieldTypes.FIELD_BOOLEAN, "nodmgforce")]
		public bool m_bNoDmgForce;

		public enum TriggerHurtDamageModel
		{
			DAMAGEMODEL_NORMAL = 0,
			DAMAGEMODEL_DOUBLE_FORGIVENESS
		}

		const float TRIGGER_HURT_FORGIVE_TIME = 3f;

		public float m_flOriginalDamage;

		public float m_flLastDmgTime;
		public float m_flDmgResetTime;

		public List<CBaseEntity> m_hurtEntities = new List<CBaseEntity>();

		public override void Spawn()
		{
			base.Spawn();
			InitTrigger();

			// The keyfield value is kept so that double forgiveness can restore m_flDamage after
			// doubling it.
			m_flOriginalDamage = m_flDamage;

			SetNextThink(-1);
			SetThink(null);

			if((m_bitsDamageInflict & SourceDamageTypes.DMG_RADIATION) != 0)
			{
				SetThink(RadiationThink);
				SetNextThink(Time.time + UnityEngine.Random.Range(0f, 0.5f));
			}
		}

		public void RadiationThink()
		{
			float dt = Time.time - m_flLastDmgTime;
			// The think runs every 0.25 s but deals damage only once 0.5 s have passed, and the
			// damage is rate times elapsed time. For example, a damage of 10 with dt 0.75 deals
			// 7.5.
			if(dt >= 0.5f)
			{
				Debug.Log(HurtAllTouchers(dt));
			}

			SetNextThink(Time.time + 0.25f);
		}

		bool HurtEntity(CBaseEntity pOther, float damage)
		{
			if(pOther.m_takeDamage == 0)
				return false;

			// Negative damage heals the entity by its magnitude instead of hurting it.
			if(damage < 0)
			{
				pOther.TakeHealth(-damage, m_bitsDamageInflict);
			}
			else
			{
				CTakeDamageInfo dmgInfo = new CTakeDamageInfo(this, this, damage, m_bitsDamageInflict);
				pOther.TakeDamage(dmgInfo);
			}

			if(pOther.isPlayer)
			{
				m_OnHurtPlayer.FireOutput(pOther, this);
			}
			else
			{
				m_OnHurt.FireOutput(pOther, this);
			}

			m_hurtEntities.Add(pOther);

			return true;
		}

		public void HurtThink()
		{
			int numHurt = HurtAllTouchers(0.5f);

			if(numHurt <= 0)
			{
				SetThink(null);
			}
			else
			{
				SetNextThink(Time.time + 0.5f);
			}
		}

		public override void StartTouch(CBaseEntity collider)
		{
			base.StartTouch(collider);

			if(!m_hTouchingEntities.Contains(collider))
			{
				m_hTouchingEntities.Add(collider);
			}
		}

		public override void EndTouch(CBaseEntity pOther)
		{
			// An entity that leaves without being hurt since the last round takes m_flDamage *
			// 0.5, the amount one 0.5 s HurtThink round would deal.
			if(!m_hurtEntities.Contains(pOther))
			{
				HurtEntity(pOther, m_flDamage * 0.5f);
			}

			// The base still finds the entity touching, so the end-touch outputs fire.
			base.EndTouch(pOther);

			if(m_hTouchingEntities.Contains(pOther))
			{
				m_hTouchingEntities.Remove(pOther);
			}
		}

		int HurtAllTouchers(float dt)
		{
			int numHurt = 0;

			float flAmount = m_flDamage * dt;
			m_flLastDmgTime = Time.time;

			m_hurtEntities.Clear();

			for(int i = 0; i < m_hTouchingEntities.Count; i++)
			{
				CBaseEntity pEntity = m_hTouchingEntities[i];
				if(pEntity != null)
				{
					if(HurtEntity(pEntity, flAmount))
						numHurt++;
				}
				else
				{
					// Removing inside the forward loop shifts the next entry into index i, so i
					// steps back to hurt it this round.
					m_hTouchingEntities.RemoveAt(i--);
				}
			}

			// Each round that hurts someone doubles the damage, up to damagecap, and moves the
			// reset time 3 s ahead. A round with no victims after that time restores the original
			// damage. For example, 10 with a cap of 35 goes 20, 35, 35.
			if(m_damageModel == (int)TriggerHurtDamageModel.DAMAGEMODEL_DOUBLE_FORGIVENESS)
			{
				if(numHurt == 0)
				{
					if(Time.time > m_flDmgResetTime)
					{
						m_flDamage = m_flOriginalDamage;
					}
				}
				else
				{
					m_flDamage = (m_flDamage * 2);

					if(m_flDamage > m_flDamageCap)
						m_flDamage = m_flDamageCap;

					m_flDmgResetTime = Time.time + TRIGGER_HURT_FORGIVE_TIME;
				}
			}

			return numHurt;
		}

		public override void Touch(CBaseEntity pOther)
		{
			base.Touch(pOther);

			// A trigger already thinking, including a radiation one, keeps its current callback
			// and schedule.
			if(thinkCallback == null)
			{
				SetThink(HurtThink);
				SetNextThink(Time.time);
			}
		}
	}
}
