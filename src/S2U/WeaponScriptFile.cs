/*
 * Keeps a cache of parsed weapon scripts keyed by integer slot, plus name tables for item flags
 * and sound categories. ReadWeaponDataFromFileForSlot finds or creates the slot for a class name
 * and returns early when that script was already parsed. Otherwise it loads scripts/<name>.txt as
 * KeyValues and passes them to FileWeaponInfo_t.Parse. Callers read the result back through
 * GetFileWeaponInfoFromHandle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace S2U
{
    /// <summary>
    /// Pairs a flag's text name with its shareddefs value.
    /// </summary>
    public struct itemFlags_t
    {
        public string m_pFlagName;
        public int m_iFlagValue;
        public itemFlags_t( string m_pFlagName, int m_iFlagValue )
        {
            this.m_pFlagName = m_pFlagName;
            this.m_iFlagValue = m_iFlagValue;
        }
    }
    public static class WeaponParse
    {

        /// <summary>
        /// Keys run from 0 to Count-1 because each new entry is added with the current Count as its
        /// key.
        /// </summary>
        static Dictionary<int, FileWeaponInfo_t> m_WeaponInfoDatabase = new Dictionary<int, FileWeaponInfo_t>();

        public static itemFlags_t[] g_ItemFlags = new itemFlags_t[]
        {
            new itemFlags_t("ITEM_FLAG_SELECTONEMPTY",			shareddefs.ITEM_FLAG_SELECTONEMPTY),
            new itemFlags_t("ITEM_FLAG_NOAUTORELOAD",			shareddefs.ITEM_FLAG_NOAUTORELOAD),
            new itemFlags_t("ITEM_FLAG_NOAUTOSWITCHEMPTY",		shareddefs.ITEM_FLAG_NOAUTOSWITCHEMPTY),
            new itemFlags_t("ITEM_FLAG_LIMITINWORLD",			shareddefs.ITEM_FLAG_LIMITINWORLD),
            new itemFlags_t("ITEM_FLAG_EXHAUSTIBLE",			shareddefs.ITEM_FLAG_EXHAUSTIBLE),
            new itemFlags_t("ITEM_FLAG_DOHITLOCATIONDMG",		shareddefs.ITEM_FLAG_DOHITLOCATIONDMG),
            new itemFlags_t("ITEM_FLAG_NOAMMOPICKUPS",			shareddefs.ITEM_FLAG_NOAMMOPICKUPS),
            new itemFlags_t("ITEM_FLAG_NOITEMPICKUP",			shareddefs.ITEM_FLAG_NOITEMPICKUP)

        };


        /// <summary>
        /// Sixteen sound category names in a fixed order.
        /// </summary>
        public static string[] pWeaponSoundCategories = new string[]
        {
            "empty",
            "single_shot",
            "single_shot_npc",
            "double_shot",
            "double_shot_npc",
            "burst",
            "reload",
            "reload_npc",
            "melee_miss",
            "melee_hit",
            "melee_hit_world",
            "special1",
            "special2",
            "special3",
            "taunt",
            "deploy",

        };
        public static readonly string WEAPON_PRINTNAME_MISSING = "!!! Missing printname on weapon";
        /// <summary>
        /// A linear search by class name over every slot. An unknown name gets a new slot keyed by
        /// the old Count, e.g. with slots 0 to 2 the new one is 3.
        /// </summary>
        public static int FindWeaponInfoSlot(string name)
        {
            // See if it's already loaded.
            int slot = -1;
            foreach (var w in m_WeaponInfoDatabase)
            {
                if (w.Value.szClassName == name)
                {
                    slot = w.Key;
                    break;
                }
            }
            if (slot != -1)
            {
                return slot;
            }


            //Couldn't find it, so make room for a new one.
            // The slot holds the class name at once, so a script that fails to load reuses it.
            FileWeaponInfo_t pStart = new FileWeaponInfo_t { szClassName = name };
            m_WeaponInfoDatabase.Add(m_WeaponInfoDatabase.Count, pStart);
            return m_WeaponInfoDatabase.Count - 1;
        }

        public static FileWeaponInfo_t GetFileWeaponInfoFromHandle(int handle)
        {
            // Any handle outside 0 to Count-1, including -1, gives null.
            if (handle < 0 || handle >= m_WeaponInfoDatabase.Count())
                return null;

            if (handle == -1)
                return null;

            return m_WeaponInfoDatabase[handle];
        }

        public static bool ReadWeaponDataFromFileForSlot(string szWeaponName, ref int phandle)
        {
            // The handle is written before anything can fail, so the caller always holds an
            // existing slot.
            phandle = FindWeaponInfoSlot(szWeaponName);
            FileWeaponInfo_t pFileInfo = GetFileWeaponInfoFromHandle(phandle);
            // Scripts already parsed are served from the cache without touching the file system.
            if (pFileInfo.bParsedScript)
            {
                return true;
            }

            // The path comes from the class name, e.g. weapon_smg1 reads scripts/weapon_smg1.txt.
            string sz = "scripts/" + szWeaponName + ".txt";
            var file = new SourceFileSearch(sz);
            if (!file.fileFound)
            {
                S2UDebugging.Write("Couldn't find weapon script file" + sz + "!", ConsoleType.Error);
                return false;
            }

            KeyValues pKV = SourceKeyValuesLoader.Load( new SourceFileSearch(sz).GetFileBytes());

            S2UDebugging.Write("Is everything okay?", ConsoleType.Generic);
            // A file that does not load as KeyValues returns false without parsing, which leaves
            // the slot holding only its class name.
            if (pKV == null)
            {
                return false;
            }

            pFileInfo.Parse(pKV, szWeaponName);
            return true;
        }
    }
}
