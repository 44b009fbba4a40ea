using UnityEngine;

namespace S2U
{
    //-----------------------------------------------------------------------------
    // Purpose: All player data which must be visible to the CLIENT only, and not
    //			to other players.
    //-----------------------------------------------------------------------------
    public class CPlayerLocalData
    {
        /// <summary>
        /// A bitmask of HUD parts; set bits hide those parts.
        /// </summary>
        public int m_iHideHUD;		// bitfields storing which portions of HUD should be visible

        float m_flFOVRate;			// rate at which FOV changes
        public bool m_bDucked;                // client is ducking fully
        public bool m_bDucking;				// Ducking is occurring
        public bool m_bInDuckJump;			// Player is ducking during a jump (so he pops up a bit when he lands)
        public float m_flDucktime;			// how long have we been ducking?
        public float m_flDuckJumpTime;		// How long have we been ducking in a jump?
        public float m_flJumpTime;			// When is next allowed jump?

        // data used by momentum system for step climbing
        public int m_nStepside;
        public float m_flFallVelocity;	// client side fall velocity

        // Old buttons for player
        public int m_nOldButtons;

        //shared
        public Vector3 m_vecClientBaseVelocity;

        //shared
        public Vector3 m_vecPunchAngle;
        /// <summary>
        /// These copies exist alongside the live punch angle and velocity; nothing in this class
        /// reads them.
        /// </summary>
        public Vector3 m_iv_vecPunchAngle;
        public Vector3 m_vecPunchAngleVel;
        public Vector3 m_iv_vecPunchAngleVel;

        public bool m_bDrawViewmodel;
        public bool m_bWearingSuit;
        public bool m_bPoisoned;
        public float m_flStepSize;
        public bool m_bAllowAutoMovement;
        public bool m_bSlowMovement;
    }
}
