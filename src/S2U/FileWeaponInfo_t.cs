/*
 * Fills one weapon's description from a parsed weapon-script block. Parse reads each known key
 * with its default and turns the item_flags text into a bit mask. Ammo names given as "None"
 * become empty, and each SoundData entry goes into the slot of its matching sound category.
 * Because the flags and the sound array are rebuilt on every call, parsing again on the same
 * object keeps neither from the earlier script.
 */
using System;

namespace S2U
{
    /// <summary>What a weapon script says about a weapon class.</summary>
    public class FileWeaponInfo_t
    {
        public bool bParsedScript;
        public bool bLoadedHudElements;

        public string szClassName = "";
        public string szPrintName = "";
        public string szViewModel = "";
        public string szWorldModel = "";
        public string szAnimationPrefix = "";
        public int iSlot;
        public int iPosition;
        public int iMaxClip1;
        public int iMaxClip2;
        public int iDefaultClip1;
        public int iDefaultClip2;
        public int iWeight;
        public int iRumbleEffect;
        public bool bAutoSwitchTo;
        public bool bAutoSwitchFrom;
        public int iFlags;
        public string szAmmo1 = "";
        public string szAmmo2 = "";
        public bool m_bMeleeWeapon;

        /// <summary>Sound names by WeaponParse.pWeaponSoundCategories index.</summary>
        public string[] aShootSounds = new string[WeaponParse.pWeaponSoundCategories.Length];

        public void Parse(KeyValues pKeyValuesData, string szWeaponName)
        {
            bParsedScript = true;
            szClassName = szWeaponName;

            szPrintName = pKeyValuesData.GetString("printname", WeaponParse.WEAPON_PRINTNAME_MISSING);
            szViewModel = pKeyValuesData.GetString("viewmodel");
            szWorldModel = pKeyValuesData.GetString("playermodel");
            szAnimationPrefix = pKeyValuesData.GetString("anim_prefix");
            iSlot = pKeyValuesData.GetInt("bucket", 0);
            iPosition = pKeyValuesData.GetInt("bucket_position", 0);
            iMaxClip1 = pKeyValuesData.GetInt("clip_size", shareddefs.WEAPON_NOCLIP);
            iMaxClip2 = pKeyValuesData.GetInt("clip2_size", shareddefs.WEAPON_NOCLIP);
            // Defaults to the clip size just read, so a script giving only clip_size 30 gets
            // default_clip 30; with no clip size either, both end up as WEAPON_NOCLIP.
            iDefaultClip1 = pKeyValuesData.GetInt("default_clip", iMaxClip1);
            iDefaultClip2 = pKeyValuesData.GetInt("default_clip2", iMaxClip2);
            iWeight = pKeyValuesData.GetInt("weight", 0);
            iRumbleEffect = pKeyValuesData.GetInt("rumble", -1);

            // Flags are names from g_ItemFlags; a plain number is taken as it is.
            iFlags = 0;
            // TryParse writes 0 into iFlags when the text is not a number, so the name loop below
            // ORs onto a cleared mask: "8" gives 8 directly, while "A|B" ORs in the value of every
            // g_ItemFlags entry whose name matches A or B ignoring case, and unknown names add
            // nothing.
            string flags = pKeyValuesData.GetString("item_flags", "");
            if (!string.IsNullOrEmpty(flags) && !int.TryParse(flags, out iFlags))
            {
                foreach (string flag in flags.Split(new[] { '|', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    foreach (itemFlags_t itemFlag in WeaponParse.g_ItemFlags)
                    {
                        if (ConvertUtils.StringEquals(itemFlag.m_pFlagName, flag))
                        {
                            iFlags |= itemFlag.m_iFlagValue;
                        }
                    }
                }
            }

            // Both switches default to on, and any non-zero number turns one on.
            bAutoSwitchTo = pKeyValuesData.GetInt("autoswitchto", 1) != 0;
            bAutoSwitchFrom = pKeyValuesData.GetInt("autoswitchfrom", 1) != 0;
            m_bMeleeWeapon = pKeyValuesData.GetInt("MeleeWeapon", 0) != 0;

            // An ammo type of "None", written or defaulted, becomes empty; the test is
            // case-sensitive, so "none" is kept as a name.
            szAmmo1 = pKeyValuesData.GetString("primary_ammo", "None");
            if (szAmmo1 == "None")
            {
                szAmmo1 = "";
            }

            szAmmo2 = pKeyValuesData.GetString("secondary_ammo", "None");
            if (szAmmo2 == "None")
            {
                szAmmo2 = "";
            }

            // Rebuilt on each parse, so categories the script doesn't list stay null instead of
            // keeping sounds from an earlier call.
            aShootSounds = new string[WeaponParse.pWeaponSoundCategories.Length];
            KeyValues pSoundData = pKeyValuesData.FindKey("SoundData");
            KeyValues[] sounds = pSoundData != null ? pSoundData.GetEverythingInKey() : null;
            if (sounds != null)
            {
                foreach (KeyValues sound in sounds)
                {
                    // Categories match ignoring case; entries with no matching category are
                    // skipped, and a later entry for the same category overwrites an earlier one.
                    int index = Array.FindIndex(WeaponParse.pWeaponSoundCategories, c => ConvertUtils.StringEquals(c, sound.GetName()));
                    if (index != -1)
                    {
                        aShootSounds[index] = sound.GetString();
                    }
                }
            }
        }
    }
}
