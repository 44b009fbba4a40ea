using System;

namespace S2U
{
    /// <summary>
    /// Fade state for a single screen fade. End has no comment in the source.
    /// </summary>
    class screenfade_t
    {
        public float Speed;		// Fade speed
        public float End;
        public float Reset; 		// Time when fade will reset.
        public byte r, g, b;
        public byte alpha;		// Fade alpha
        public int Flags; 		// Fading flags
    }
}
