/*
 * Holds the per-instance state of a weapon (clips, ammo types, owner, timers) and answers ammo and
 * selection questions from it. Static properties such as models, clip sizes, slot and flags come
 * from a parsed weapon script, looked up through a handle. Precache must run first: it loads the
 * script for the entity's class name through WeaponParse, stores the handle that every GetWpnData
 * accessor needs, and resolves the script's ammo names to indices through HL2GameRules. Ammo
 * checks combine the weapon's clips with the owner's reserve counts, or with the weapon's own
 * counts when it has no owner. Equip and SetOwner attach the weapon to a character, and clearing
 * the owner marks it not carried.
 */
using System;
using System.Linq;
using UnityEngine;
using S2U.AI;

namespace S2U
{
    public abstract class CBaseCombatWeapon : CBaseEntity
    {
        public string m_iszName;

        /// <summary>
        /// Indices into the ammo definition table, where -1 means the weapon has no ammo of that
        /// kind; Precache resets both to -1 before resolving the script's names.
        /// </summary>
        public int m_iPrimaryAmmoType;
        public int m_iSecondaryAmmoType;
        /// <summary>
        /// Rounds loaded in each clip; HasAmmo and the hint checks read these before they look at
        /// reserve ammo.
        /// </summary>
        public int m_iClip1;
        public int m_iClip2;
        /// <summary>
        /// Ammo held by the weapon itself, read by HasPrimaryAmmo and HasSecondaryAmmo only when
        /// the weapon has no owner.
        /// </summary>
        int m_iPrimaryAmmoCount;
        int m_iSecondaryAmmoCount;

        public int m_iSubType;

        /// <summary>
        /// Carrying character; within this class it is assigned only in SetOwner, which Equip
        /// calls.
        /// </summary>
        CBaseCombatCharacter m_hOwner;

        /// <summary>
        /// Caps on how often each HUD hint may appear: the ShouldDisplay checks return false once
        /// their counter reaches 1.
        /// </summary>
        public static readonly int WEAPON_ALTFIRE_HUD_HINT_COUNT = 1;
        public static readonly int WEAPON_RELOAD_HUD_HINT_COUNT = 1;

        int m_iAltFireHudHintCount;
        int m_iReloadHudHintCount;

        bool m_bAltFireHudHintDisplayed;
        bool m_bReloadHudHintDisplayed;

        float m_flHudHintPollTime;
        float m_flHudHintMinDisplayTime;
        public virtual int GetSubType()
        {
            return m_iSubType;
        }
        public virtual void SetSubType(int iType)
        {
            m_iSubType = iType;
        }


        // == Weapon state functions ==
        public virtual void SetWeaponVisible(bool visible)
        {

        }
        public virtual bool IsWeaponVisible()
        {
            return false;
        }
        public virtual bool ReloadOrSwitchWeapons()
        {
            return false;
        }
        /// <summary>
        /// SetOwner sets this to WEAPON_NOT_CARRIED when the owner is cleared.
        /// </summary>
        public int m_iState;
        public int m_nViewModelIndex;
        /// <summary>
        /// Game times compared against Time.time; Equip sets both attack times to the moment of
        /// pickup.
        /// </summary>
        public float m_flNextPrimaryAttack;
        public float m_flNextSecondaryAttack;
        public float m_flTimeWeaponIdle;
        public bool m_bInReload;
        public bool m_bFireOnEmpty;
        public bool m_bFiringWholeClip;

        // Called when active state changed
        public virtual void OnActiveStateChanged(int iOldState)
        {

        }
        public virtual bool HolsterOnDetach()
        {
            return false;
        }
        public virtual bool IsHolstered()
        {
            return false;
        }
        /// <summary>
        /// When the script fails to load, both ammo types stay -1, so UsesPrimaryAmmo and
        /// UsesSecondaryAmmo report false and HasAnyAmmo reports true. An empty ammo name is not
        /// looked up, and a name the table cannot resolve also leaves -1 and is logged.
        /// </summary>
        public override void Precache(string game, int bspVersion)
        {
            m_iPrimaryAmmoType = m_iSecondaryAmmoType = -1;
            // The handle is assigned even when this returns false, so GetWpnData still yields the
            // slot, which then holds only the class name.
            if (WeaponParse.ReadWeaponDataFromFileForSlot(GetClassname(), ref m_hWeaponFileInfo))
            {
                if (!String.IsNullOrEmpty(GetWpnData().szAmmo1))
                {
                    m_iPrimaryAmmoType = HL2GameRules.GetAmmoDef().Index(GetWpnData().szAmmo1);
                    if (m_iPrimaryAmmoType == -1)
                    {
                        S2UDebugging.Write("ERROR: Weapon (" + GetClassname() + ") using undefined primary ammo type (" + GetWpnData().szAmmo1 + ")", ConsoleType.Generic);
                    }
                }
                if (!String.IsNullOrEmpty(GetWpnData().szAmmo2))
                {
                    m_iSecondaryAmmoType = HL2GameRules.GetAmmoDef().Index(GetWpnData().szAmmo2);
                    if (m_iSecondaryAmmoType == -1)
                    {
                        S2UDebugging.Write("ERROR: Weapon (" + GetClassname() + ") using undefined secondary ammo type (" + GetWpnData().szAmmo2 + ")", ConsoleType.Generic);
                    }
                }
            }
        }


        //
        // WeaponScriptFile Handling
        //
        int m_hWeaponFileInfo = -1;
        /// <summary>
        /// Before Precache the handle is -1 and this returns null, so every accessor below that
        /// reads a field of the result throws a NullReferenceException.
        /// </summary>
        public FileWeaponInfo_t GetWpnData()
        {
            return WeaponParse.GetFileWeaponInfoFromHandle(m_hWeaponFileInfo);
        }
        public string GetViewModel()
        {
            return GetWpnData().szViewModel;
        }
        public string GetWorldModel()
        {
            return GetWpnData().szWorldModel;
        }
        public string GetAnimPrefix()
        {
            return GetWpnData().szAnimationPrefix;
        }
        public string GetPrintName()
        {
            return GetWpnData().szPrintName;
        }
        public int GetMaxClip1()
        {
            return GetWpnData().iMaxClip1;
        }
        public int GetMaxClip2()
        {
            return GetWpnData().iMaxClip2;
        }
        public int GetDefaultClip1()
        {
            return GetWpnData().iDefaultClip1;
        }
        public int GetDefaultClip2()
        {
            return GetWpnData().iDefaultClip2;
        }
        public bool IsMeleeWeapon()
        {
            return GetWpnData().m_bMeleeWeapon;
        }
        public bool UsesClipsForAmmo1()
        {
            // A maximum clip equal to WEAPON_NOCLIP means no clip for that ammo; HasPrimaryAmmo
            // then ignores m_iClip1.
            return !(GetMaxClip1() == shareddefs.WEAPON_NOCLIP);
        }
        public bool UsesClipsForAmmo2()
        {
            return !(GetMaxClip2() == shareddefs.WEAPON_NOCLIP);
        }
        public int GetWeight()
        {
            return GetWpnData().iWeight;
        }
        public bool AllowsAutoSwitchTo()
        {
            return GetWpnData().bAutoSwitchTo;
        }
        public bool AllowsAutoSwitchFrom()
        {
            return GetWpnData().bAutoSwitchFrom;
        }
        public int GetWeaponFlags()
        {
            return GetWpnData().iFlags;
        }
        public int GetSlot()
        {
            return GetWpnData().iSlot;
        }
        public int GetPosition()
        {
            return GetWpnData().iPosition;
        }
        public string GetName()
        {
            return GetWpnData().szClassName;
        }
        /// <summary>
        /// iIndex is used directly as an index, so a value outside aShootSounds throws.
        /// </summary>
        public string GetShootSound(int iIndex)
        {
            return GetWpnData().aShootSounds[iIndex];
        }

        // For rumble
        public int GetRumbleEffect()
        {
            return GetWpnData().iRumbleEffect;
        }

        public CBaseCombatCharacter GetOwner()
        {
            return m_hOwner;
        }
        /// <summary>
        /// Clearing the owner sets the state to WEAPON_NOT_CARRIED and calls OnActiveStateChanged
        /// with the previous state before m_hOwner changes, so an override still sees the old owner
        /// through GetOwner. A non-null owner leaves m_iState as it is.
        /// </summary>
        public void SetOwner(CBaseCombatCharacter owner)
        {
            if (!owner)
            {
                int oldState = m_iState;
                m_iState = shareddefs.WEAPON_NOT_CARRIED;
                OnActiveStateChanged(oldState);
            }

            m_hOwner = owner;
        }

        // Client Specific
        public virtual bool IsAllowedToSwitch()
        {
            return true;
        }
        public virtual bool CanBeSelected()
        {
            if (!VisibleInWeaponSelection())
                return false;

            return HasAmmo();
        }
        /// <summary>
        /// Checks run in order. A weapon with no ammo types, or flagged ITEM_FLAG_SELECTONEMPTY,
        /// counts as having ammo; otherwise only a player owner can pass, and any round in either
        /// clip or either reserve is then enough. Example: clip1 at 0 with 12 primary reserve
        /// rounds gives true.
        /// </summary>
        public virtual bool HasAmmo()
        {
            if (m_iPrimaryAmmoType == -1 && m_iSecondaryAmmoType == -1)
                return true;

            if ((GetWeaponFlags() & shareddefs.ITEM_FLAG_SELECTONEMPTY) != 0)
                return true;

            var player = GetOwner() as CBasePlayer;
            if (!player)
                return false;
            // If we have some ammo in primary clip, we're good.
            if (m_iClip1 > 0)
                return true;
            // Any reserve round counts as having ammo.
            if (player.GetAmmoCount(m_iPrimaryAmmoType) > 0)
                return true;
            if (m_iClip2 > 0)
                return true;
            if (player.GetAmmoCount(m_iSecondaryAmmoType) > 0)
                return true;

            return false;
        }
        public virtual bool VisibleInWeaponSelection()
        {
            return true;
        }
        /// <summary>
        /// The comparison is strict, so at exactly m_flTimeWeaponIdle this still returns false.
        /// </summary>
        public virtual bool HasWeaponIdleTimeElapsed()
        {
            if (Time.time > m_flTimeWeaponIdle)
                return true;

            return false;
        }
        public virtual void SetWeaponIdleTime(float time)
        {
            m_flTimeWeaponIdle = time;
        }
        public virtual float GetWeaponIdleTime()
        {
            return m_flTimeWeaponIdle;
        }
        public virtual void Drop(ref Vector3 vecVelocity)
        {

        }
        public virtual void OnPickedUp(CBaseCombatCharacter pNewOwner)
        {

        }
        /// <summary>
        /// Giving goes through the touch handler, which is empty here and left to subclasses.
        /// </summary>
        public virtual void GiveTo(CBaseEntity pOther)
        {
            DefaultTouch(pOther);
        }
        public virtual void DefaultTouch(CBaseEntity pOther)
        {
        }


        /// <summary>
        /// After the alt-fire counter reaches 1 this returns false. Otherwise a weapon with a
        /// secondary ammo type needs secondary ammo, and one without needs primary ammo; e.g. a
        /// clip weapon with no secondary type and 5 rounds in clip1 gives true.
        /// </summary>
        public virtual bool ShouldDisplayAltFireHUDHint()
        {
            if (m_iAltFireHudHintCount >= WEAPON_RELOAD_HUD_HINT_COUNT)
                return false;

            if (UsesSecondaryAmmo() && HasSecondaryAmmo())
                return true;

            if (!UsesSecondaryAmmo() && HasPrimaryAmmo())
                return true;

            return false;

        }
        public virtual void DisplayAltFireHudHint()
        {

        }
        public virtual void RescindAltFireHudHint()
        {

        }
        /// <summary>
        /// Needs a player owner, a clip weapon, fewer rounds in clip1 than half the maximum clip
        /// (integer division), and more than zero reserve rounds of the primary type. Example: a
        /// max clip of 30 gives a threshold of 15, so 14 rounds qualifies and 15 does not.
        /// </summary>
        public virtual bool ShouldDisplayReloadHUDHint()
        {
            if (m_iReloadHudHintCount >= WEAPON_RELOAD_HUD_HINT_COUNT)
                return false;

            var pCCOwner = GetOwner();

            // Must be player held, using clips, with less than half a clip left, and a full clip in reserve
            if (pCCOwner != null && pCCOwner.isPlayer && UsesClipsForAmmo1() && m_iClip1 < GetMaxClip1() / 2 && (bool)pCCOwner && pCCOwner.GetAmmoCount(m_iPrimaryAmmoType) > 0)
                return true;

            return false;
        }
        public virtual void DisplayReloadHudHint()
        {

        }
        public virtual void RescindReloadHudHint()
        {

        }

        /// <summary>
        /// Equip removes this callback again with SetTouch(null).
        /// </summary>
        public virtual void SetPickupTouch()
        {
            SetTouch(DefaultTouch);
        }

        // ------------------------
        // ------ Server only -----
        // ------------------------

        // Equip is called when the weapon is picked up.
        public void Equip(CBaseCombatCharacter pOwner)
        {
            // Stops the weapon moving, attaches the owner, and lets the owner fire at once by
            // setting both attack times to now.
            SetAbsVelocity(Vector3.zero);
            SetOwner(pOwner);

            m_flNextPrimaryAttack = Time.time;
            m_flNextSecondaryAttack = Time.time;

            // Removes any touch or think callback, such as the one SetPickupTouch installs, so
            // touching a carried weapon no longer runs DefaultTouch.
            SetTouch(null);
            SetThink(null);

            // Players get the view model and every other owner gets the world model; pOwner is
            // dereferenced here, so Equip needs a non-null owner.
            if (pOwner.isPlayer)
            {
                SetModel(GetViewModel());
            }
            else
            {
                m_flNextPrimaryAttack = Time.time;
                m_flNextSecondaryAttack = Time.time;
                SetModel(GetWorldModel());
            }
        }
        bool DefaultDeploy(string szViewModel, string szWeaponModel, int iActivity, string szAnimExt)
        {
            return true;
        }
        public bool Deploy()
        {
            return false;
        }
        int GetPrimaryAmmoCount()
        {
            return m_iPrimaryAmmoCount;
        }
        void SetPrimaryAmmoCount(int count)
        {
            m_iPrimaryAmmoCount = count;
        }
        int GetSecondaryAmmoCount()
        {
            return m_iSecondaryAmmoCount;
        }
        void SetSecondaryAmmoCount(int count)
        {
            m_iSecondaryAmmoCount = count;
        }

        /// <summary>
        /// A negative type, such as the -1 set by Precache, means no ammo of that kind.
        /// </summary>
        public bool UsesPrimaryAmmo()
        {
            if (m_iPrimaryAmmoType < 0)
            {
                return false;
            }

            return true;
        }

        public bool UsesSecondaryAmmo()
        {
            if (m_iSecondaryAmmoType < 0)
            {
                return false;
            }

            return true;
        }


        // HasPrimaryAmmo is for things like slamming the reload key - we want this to 
        // return TRUE if the player has ammo that he can get to with this weapon.
        // This is most easily accomplished by determining if the weapon uses clips.
        // If it uses clips, then it must check to see if the clip needs to be reloaded
        // or if the player has reserve ammo.If the weapon doesn't use clips, we take
        // this to mean that the weapon reserves ammo in m_iPrimaryAmmoCount.
        public bool HasPrimaryAmmo()
        {
            // The clip counts only on clip weapons. After that, reserve ammo comes from the owner
            // if there is one and from the weapon's own count if not. Example: a clip weapon with
            // clip1 at 0, held by a character with 20 primary rounds, gives true.
            if (UsesClipsForAmmo1() && m_iClip1 > 0)
                return true;

            var hOwner = GetOwner();
            if (hOwner)
            {
                if (hOwner.GetAmmoCount(m_iPrimaryAmmoType) > 0)
                    return true;
            }
            else
            {
                // No owner, so return the weapon's ammo.
                if (GetPrimaryAmmoCount() > 0)
                    return true;
            }

            return false;
        }

        // see HasPrimaryAmmo()
        public bool HasSecondaryAmmo()
        {
            // Same as HasPrimaryAmmo, but for clip2, the secondary ammo type and
            // m_iSecondaryAmmoCount.
            if (UsesClipsForAmmo2() && m_iClip2 > 0)
                return true;

            var pOwner = GetOwner();
            if (pOwner)
            {
                if (pOwner.GetAmmoCount(m_iSecondaryAmmoType) > 0)
                    return true;
            }
            else if (GetSecondaryAmmoCount() > 0)
                return true;

            return false;
        }


        // Does this weapon use either ammo source?
        public bool HasAnyAmmo()
        {
            // A weapon with neither ammo type, including one whose ammo names never resolved,
            // always counts as having ammo; otherwise either source is enough.
            if (!UsesPrimaryAmmo() && !UsesSecondaryAmmo())
                return true;

            return HasPrimaryAmmo() || HasSecondaryAmmo();
        }
    }
}
