/*
 * Keeps a combat character's ammunition counts and weapon slots on top of the entity base classes,
 * alongside an empty test entity tied to a class name. Ammo is addressed by index or by name. Each
 * name overload resolves the name through the ammo definition's Index and passes the result to the
 * index version. The index version returns early on index -1 and checks MaxCarry to skip or report
 * infinite-ammo types. Awake zeroes every count once the base class has set up.
 */
using System;

namespace S2U.AI
{
    [LINK_ENTITY_TO_CLASS("testThing", typeof(AITestClass))]
    public class AITestClass : CBaseEntity
    {

    }


    public class CBaseCombatCharacter : CBaseFlex
    {
        private CBaseCombatWeapon	m_hActiveWeapon;
        
        public int m_bloodColor;

        public virtual bool IsBaseCombatCharacter() { return true; }

		/// <summary>
		/// One count per ammo type, indexed by the ammo definition's index, so every index passed
		/// in must lie below MAX_AMMO_TYPES.
		/// </summary>
		private int[] m_iAmmo = new int[shareddefs.MAX_AMMO_TYPES];

		/// <summary>
		/// Slots may hold null, and Weapon_OwnsThisType skips empty ones rather than comparing
		/// them.
		/// </summary>
		private CBaseCombatWeapon[] m_hMyWeapons = new CBaseCombatWeapon[shareddefs.MAX_WEAPONS];

        private enum FieldOfViewCheckType
        {
            USE_FOV,
            DISREGARD_FOV
        }


        private enum LineOfSightCheckType
        {
            IGNORE_NOTHING,
            IGNORE_ACTORS
        }

        /// <summary>
        /// Non-positive counts, index -1 (an unknown ammo name) and infinite-ammo types are ignored.
        /// The stored count is clamped at zero, e.g. 5 minus 8 stores 0.
        /// </summary>
        public void RemoveAmmo( int iCount, int iAmmoIndex )
        {
            if ( iCount <= 0 || iAmmoIndex == -1 )
                return;

            if ( HL2GameRules.GetAmmoDef().MaxCarry( iAmmoIndex ) == Ammo.INFINITE_AMMO )
                return;

            int value = m_iAmmo[iAmmoIndex] - iCount;
            m_iAmmo[iAmmoIndex] = value > 0 ? value : 0;
        }

        public void RemoveAmmo( int iCount, string szName )
        {
            RemoveAmmo( iCount, HL2GameRules.GetAmmoDef().Index( szName ) );
        }

        public void RemoveAllAmmo()
        {
            for ( var i = 0; i < shareddefs.MAX_AMMO_SLOTS; i++ )
            {
                m_iAmmo[i] = 0;
            }
        }

        private void SetAmmoCount( int iCount, int iAmmoIndex )
        {
            m_iAmmo[iAmmoIndex] = iCount;
        }

        public int GetAmmoCount( int iAmmoIndex )
        {
            // Index -1 returns 0 before either MaxCarry or the array is consulted.
            if ( iAmmoIndex == -1 ) return 0;

            // Infinite ammo?
            if ( HL2GameRules.GetAmmoDef().MaxCarry( iAmmoIndex ) == Ammo.INFINITE_AMMO )
            {
                // Infinite types report the fixed count 999 whatever is stored, and RemoveAmmo
                // never lowers them.
                return 999;
            }

            return m_iAmmo[iAmmoIndex];
        }

        public int GetAmmoCount( string szName )
        {
            return GetAmmoCount( HL2GameRules.GetAmmoDef().Index( szName ) );
        }

        private CBaseCombatWeapon Weapon_OwnsThisType( string pszWeapon, int iSubType )
        {
            // Linear scan that returns the first slot whose class name equals pszWeapon and whose
            // subtype equals iSubType, or null if no slot matches.
            for ( int i = 0; i < shareddefs.MAX_WEAPONS; i++ )
            {
                if ( m_hMyWeapons[i] != null )
                {
                    if ( FClassnameIs( m_hMyWeapons[i], pszWeapon ) && m_hMyWeapons[i].GetSubType() == iSubType )
                        return m_hMyWeapons[i];
                }
            }

            return null;
        }

        public virtual bool Weapon_Switch( CBaseCombatWeapon pWeapon, int viewmodelindex = 0 )
        {
            return false;
        }

        public bool SwitchToNextBestWeapon( CBaseCombatWeapon pCurrent )
        {
            return false;
        }

        public int BloodColor()
        {
            return m_bloodColor;
        }



        public override void Awake()
        {
            base.Awake();

            // Clears the whole array, all MAX_AMMO_TYPES entries, once the base setup has run.
            for ( var i = 0; i < m_iAmmo.Length; i++ )
            {
                m_iAmmo[i] = 0;
            }
        }
    }

    
    public class CBaseFlex : CBaseEntity
    {
    }
}

namespace S2U.AI
{
    public class CAI_Navigator
    {
    }
}
