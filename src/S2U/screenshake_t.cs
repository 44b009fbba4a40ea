/*
 * State of one active screen shake, changed in place each frame by CViewEffects.CalcShake.
 */
using UnityEngine;

namespace S2U
{
    class screenshake_t
    {
        public float endtime;
        public float duration;
        public float amplitude;
        public float frequency;
        public float nextShake;
        public Vector3 offset;
        public float angle;
        public int command;
    }
}
