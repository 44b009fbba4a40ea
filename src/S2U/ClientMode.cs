/*
 * CViewEffects keeps up to 32 screen shakes and a fade colour for the view. Shake starts, retunes
 * or clears shakes. CalcShake, run each frame, drops finished shakes, refreshes random offsets,
 * weights each shake by its remaining time and sums them. ApplyShake then adds that sum, scaled by
 * a factor, to a camera origin and angles, so CalcShake must run first. IViewEffects is the
 * abstract base whose empty virtual methods CViewEffects overrides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace S2U
{
    public class CViewEffects : IViewEffects
    {
        /// <summary>
        /// Shake adds no new entries once MAX_SHAKES are present.
        /// </summary>
        List<screenfade_t> m_FadeList = new List<screenfade_t>();
        List<screenshake_t> m_ShakeList = new List<screenshake_t>();
        public static readonly int MAX_SHAKES = 32;
        /// <summary>
        /// Sums from the last CalcShake, which ApplyShake reads.
        /// </summary>
        Vector3 m_vecShakeAppliedOffset = Vector3.zero;
        float m_flShakeAppliedAngle;
        bool m_bModulate;
        /// <summary>
        /// Fade colour that GetFadeParams casts to bytes.
        /// </summary>
        int[] m_FadeColorRGBA = new int[4];
        public override void LevelInit()
        {
            ClearAllShakes();
            ClearAllFades();
        }
        /// <summary>
        /// Rebuilds the sums from zero each call. It walks the list backwards so that RemoveAt does
        /// not skip the entry after a removed one; edits to each shake persist because
        /// screenshake_t is a class.
        /// </summary>
        public override void CalcShake()
        {
            m_vecShakeAppliedOffset = Vector3.zero;
            m_flShakeAppliedAngle = 0.0f;

            float flApplyAngle = 0.0f;

            for (int i = m_ShakeList.Count - 1; i >= 0; i--)
            {

                screenshake_t shake = m_ShakeList[i];

                // An endtime of 0 leaves the entry in the list without adding anything.
                if (shake.endtime == 0)
                {
                    continue;
                }

                // Expired shakes, and any with a non-positive duration, amplitude or frequency,
                // are removed before the divisions by duration and frequency below.
                if ((((Time.time > shake.endtime) || (shake.duration <= 0)) || (shake.amplitude <= 0)) || (shake.frequency <= 0))
                {
                    m_ShakeList.RemoveAt(i);
                    continue;
                }

                // A new random offset and angle are chosen every 1/frequency seconds, e.g. every
                // 0.1 s at frequency 10. Each offset axis lies within plus or minus amplitude, and
                // the angle within a quarter of that.
                if (Time.time > shake.nextShake)
                {
                    shake.nextShake = Time.time + (1 / shake.frequency);
                    for (int j = 0; j < 3; j++)
                    {
                        shake.offset[j] = UnityEngine.Random.Range(-shake.amplitude, shake.amplitude);
                    }

                    shake.angle = UnityEngine.Random.Range(-shake.amplitude * 0.25f, shake.amplitude * 0.25f);
                }

                float flWeight = 0.0f;
                float flFrequency = 0.0f;

                // Fade in real time

                flWeight = (shake.endtime - Time.time) / shake.duration;

                // The weight is the fraction of the duration left, and the sine frequency rises as
                // it shrinks. Example: duration 2, frequency 10 and one second left give weight
                // 0.5 and frequency 20; squaring makes the weight 0.25 before the sine.
                if (flWeight > 0.0f)
                {
                    flFrequency = shake.frequency / flWeight;
                }
                else
                {
                    flFrequency = 0;
                }

                flWeight *= flWeight;

                float flInput = Time.time * flFrequency;
                // Keeps the argument passed to Mathf.Sin from growing without bound as Time.time
                // and the frequency rise.
                if (flInput > 100000000.0)
                {
                    flInput = 100000000.0f;
                }

                flWeight *= Mathf.Sin(flInput);

                if (shake.command != (int)ShakeCommand_t.SHAKE_START_NORUMBLE)
                {
                    flApplyAngle += shake.angle * flWeight;
                }

                // Shakes marked SHAKE_START_RUMBLEONLY add nothing to the view offset or angle.
                if (shake.command != (int)ShakeCommand_t.SHAKE_START_RUMBLEONLY)
                {
                    m_vecShakeAppliedOffset += shake.offset * flWeight;
                    m_flShakeAppliedAngle += shake.angle * flWeight;
                }

                // Each frame the amplitude loses deltaTime/(duration*frequency) of its value; at
                // 0.02 s with duration 2 and frequency 10, that is 0.001.
                shake.amplitude -= (shake.amplitude * (Time.deltaTime / (shake.duration * shake.frequency)));
            }
        }
        /// <summary>
        /// Factor scales only the shake's offset and angle, not the original position.
        /// </summary>
        public override void ApplyShake(ref Vector3 origin, ref Vector3 angles, float factor)
        {
            // Only the x angle receives the shake angle. The values come from the last CalcShake.
            origin += m_vecShakeAppliedOffset * factor;
            angles.x += (m_flShakeAppliedAngle * factor);
        }
        
        /// <summary>
        /// SHAKE_START and SHAKE_START_RUMBLEONLY add a shake that ends duration seconds from now,
        /// dropped without notice once 32 exist. SHAKE_STOP clears all shakes. SHAKE_AMPLITUDE and
        /// SHAKE_FREQUENCY overwrite that value on the longest-duration shake only, and do nothing
        /// when the list is empty.
        /// </summary>
        public override void Shake(ScreenShake_t data)
        {
            if (((data.command == (int)ShakeCommand_t.SHAKE_START) || (data.command == (int)ShakeCommand_t.SHAKE_START_RUMBLEONLY)) && (m_ShakeList.Count < MAX_SHAKES))
            {
                screenshake_t newShake = new screenshake_t();
                newShake.amplitude = data.amplitude;
                newShake.frequency = data.frequency;
                newShake.duration = data.duration;
                // A nextShake of 0 lets CalcShake pick an offset as soon as Time.time is past 0.
                newShake.nextShake = 0;
                newShake.endtime = Time.time + data.duration;
                newShake.command = data.command;
                m_ShakeList.Add(newShake);

            }
            else if (data.command == (int)ShakeCommand_t.SHAKE_STOP)
            {
                ClearAllShakes();
            }
            else if (data.command == (int)ShakeCommand_t.SHAKE_AMPLITUDE)
            {
                screenshake_t amplitudeShake = FindLongestShake();
                if (amplitudeShake != null)
                {
                    amplitudeShake.amplitude = data.amplitude;
                }
            }
            else if (data.command == (int)ShakeCommand_t.SHAKE_FREQUENCY)
            {
                screenshake_t frequencyShake = FindLongestShake();
                if (frequencyShake != null)
                {
                    frequencyShake.frequency = data.frequency;
                }
            }
        }
        void ClearAllShakes()
        {
            m_ShakeList.Clear();
        }
        public override void ClearAllFades()
        {
            m_FadeList.Clear();
        }
        public override void GetFadeParams(ref byte r, ref byte g, ref byte b, ref byte a, ref bool blend)
        {
            r = (byte)m_FadeColorRGBA[0];
            g = (byte)m_FadeColorRGBA[1];
            b = (byte)m_FadeColorRGBA[2];
            a = (byte)m_FadeColorRGBA[3];
            blend = m_bModulate;
        }
        /// <summary>
        /// Ties keep the earliest entry, null entries are skipped, and an empty list gives null.
        /// </summary>
        screenshake_t FindLongestShake()
        {
            screenshake_t longestShake = null;

            int nSize = m_ShakeList.Count;
            for (int i = 0; i < nSize; ++i)
            {
                screenshake_t shake = m_ShakeList[i];
                if (shake != null)
                {
                    if (longestShake == null || (shake.duration > longestShake.duration))
                    {
                        longestShake = shake;
                    }
                }
            }

            return longestShake;
        }

        // Stop existing shakes...
        void CC_Shake_Stop()
        {
            ClearAllShakes();
        }

    }
    public abstract class IViewEffects
    {
        public virtual void Init() { }
        public virtual void LevelInit() { }
        protected IViewEffects() { }
        public virtual void GetFadeParams(ref byte r, ref byte g, ref byte b, ref byte a, ref bool blend) { }

        // Single screenshake
        public virtual void Shake(ScreenShake_t data) { }

        // Single screenfade
        public virtual void Fade(ScreenFade_t data) { }

        public virtual void ClearAllFades(){}
        public virtual void ClearPermanentFades() { }

        public virtual void CalcShake() { }

        public virtual void ApplyShake(ref Vector3 origin, ref Vector3 angles, float factor) { }
    }
}
