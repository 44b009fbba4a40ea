/*
 * Gives the player a view-punch effect. ViewPunch kicks the punch velocity, and each Think calls
 * PostThink, which runs DecayPunchAngle to integrate the angle and pull it back to zero with a
 * damped spring. Both values live in the public m_Local.
 */
using UnityEngine;
using S2U.AI;

namespace S2U
{
    public class CBasePlayer : CBaseCombatCharacter
    {
        public CPlayerLocalData	m_Local = new CPlayerLocalData();
        readonly float PUNCH_DAMPING = 9.0f;		// bigger number makes the response more damped, smaller is less damped
                                           // currently the system will overshoot, with larger damping values it won't overshoot
        readonly float PUNCH_SPRING_CONSTANT = 65.0f;	// bigger number increases the speed at which the view corrects


        public virtual Vector3 GetPunchAngles()
        {
            return m_Local.m_vecPunchAngle;
        }
        public virtual void SetPunchAngles(Vector3 angle)
        {
            m_Local.m_vecPunchAngle = angle;
        }
        public virtual void ViewPunch(Vector3 angleOffset)
        {
            // Adds to the velocity rather than the angle, so the view swings out over the next
            // frames; an offset of (2,0,0) adds 40 to the x velocity.
            m_Local.m_vecPunchAngleVel += angleOffset * 20;
        }
        /// <summary>
        /// A tolerance of 0 always clears the punch. Otherwise the punch is cleared only when the
        /// squared lengths of velocity and angle together stay within the squared tolerance; with
        /// tolerance 1, a velocity of length 2 keeps the punch.
        /// </summary>
        public virtual void ViewPunchReset(float tolerance = 0f)
        {
            if (tolerance != 0)
            {
                tolerance *= tolerance;	// square

                if (m_Local.m_vecPunchAngleVel.sqrMagnitude + m_Local.m_vecPunchAngle.sqrMagnitude > tolerance)
                {
                    return;
                }
            }
            m_Local.m_vecPunchAngle = Vector3.zero;
            m_Local.m_vecPunchAngleVel = Vector3.zero;
        }
        /// <summary>
        /// PostThink runs after the base think, so an override of PostThink must call the base
        /// method or the punch stops decaying.
        /// </summary>
        public override void Think()
        {
            base.Think();

            // Delegate to override
            PostThink();
        }
        public virtual void PostThink()
        {
            DecayPunchAngle();
        }
        /// <summary>
        /// When both squared lengths are at or below 0.001, angle and velocity snap to zero.
        /// Otherwise the angle first moves by the old velocity, then the velocity is damped and
        /// pulled back by a spring acting on the new angle. At a deltaTime of 0.02, damping is 1 -
        /// 9*0.02 = 0.82 and the spring factor is 65*0.02 = 1.3.
        /// </summary>
        public void DecayPunchAngle()
        {
            if (m_Local.m_vecPunchAngle.sqrMagnitude > 0.001 || m_Local.m_vecPunchAngleVel.sqrMagnitude > 0.001)
            {
                m_Local.m_vecPunchAngle += m_Local.m_vecPunchAngleVel * Time.deltaTime;
                // Frames longer than 1/9 s would make this negative, so it is floored at 0, which
                // stops the velocity entirely.
                float damping = 1 - (PUNCH_DAMPING * Time.deltaTime);

                if (damping < 0)
                {
                    damping = 0;
                }
                m_Local.m_vecPunchAngleVel *= damping;

                // torsional spring
                float springForceMagnitude = PUNCH_SPRING_CONSTANT * Time.deltaTime;
                // The cap bounds the pull on long frames; it takes effect once deltaTime exceeds
                // 2/65, about 0.031 s.
                springForceMagnitude = Mathf.Clamp(springForceMagnitude, 0, 2);
                m_Local.m_vecPunchAngleVel -= m_Local.m_vecPunchAngle * springForceMagnitude;

                // don't wrap around
                m_Local.m_vecPunchAngle = new Vector3(
                    Mathf.Clamp(m_Local.m_vecPunchAngle.x, -89.0f, 89.0f),
                    Mathf.Clamp(m_Local.m_vecPunchAngle.y, -179.0f, 179.0f),
                    Mathf.Clamp(m_Local.m_vecPunchAngle.z, -89.0f, 89.0f));

            }
            else
            {
                m_Local.m_vecPunchAngle = Vector3.zero;
                m_Local.m_vecPunchAngleVel = Vector3.zero;
            }
        }
    }

}
