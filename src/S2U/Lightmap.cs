/*
 * Computes the angle and distance factors for a BSP world light reaching a surface point.
 */
using UnityEngine;

namespace S2U
{
    public static class Lightmap
    {

        public static float Engine_WorldLightAngle(bspworldlight wl, ref Vector3 lnormal, ref Vector3 snormal, ref Vector3 delta)
        {
            // A surface facing away (negative dot of snormal and delta) gets 0. Otherwise the
            // result is that dot times the negated dot of delta and lnormal, which is cut to 0 at
            // 0.01 or less. Example: snormal (0,1,0), delta (0,1,0) and lnormal (0,-1,0) give 1 *
            // 1 = 1.
            float flDot = Vector3.Dot(snormal, delta);
            if (flDot < 0.0f)
            {
                return 0.0f;
            }

            float flCosAngle = -Vector3.Dot(delta, lnormal);

            if (flCosAngle <= 0.01f)
                return 0.0f;

            return flDot * flCosAngle;
        }

        /// <summary>
        /// Only point lights get a falloff and others return 0; a radius of 0 turns off the
        /// distance cull, and comparing squared lengths avoids a square root.
        /// </summary>
        public static float Engine_WorldLightDistanceFalloff(bspworldlight wl, ref Vector3 delta)
            {
            if (wl.type != emittype_t.emit_point)
            {
                return 0.0f;
            }
            // Cull out stuff that's too far away
            if (wl.radius != 0 && Vector3.Dot(delta, delta) > wl.radius * wl.radius)
            {
                return 0.0f;
            }

            Debug.Log(MathUtils.InvRSquared(delta));

            return MathUtils.InvRSquared(delta);
            }
    }
}
