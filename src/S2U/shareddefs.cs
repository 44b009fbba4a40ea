using System;
using UnityEngine;

namespace S2U
{
    public static class shareddefs
    {
        // Match CBaseEntity.TakeDamageSettings.
        public const int DAMAGE_NO = 0;
        public const int DAMAGE_EVENTS_ONLY = 1;
        public const int DAMAGE_YES = 2;
        public const int DAMAGE_AIM = 3;

        public const int MAX_AMMO_TYPES = 32;
        public const int MAX_AMMO_SLOTS = 32;
        public const int MAX_WEAPONS = 48;

        public const int WEAPON_NOCLIP = -1;
        public const int WEAPON_NOT_CARRIED = 0;

        public const int ITEM_FLAG_SELECTONEMPTY = 1 << 0;
        public const int ITEM_FLAG_NOAUTORELOAD = 1 << 1;
        public const int ITEM_FLAG_NOAUTOSWITCHEMPTY = 1 << 2;
        public const int ITEM_FLAG_LIMITINWORLD = 1 << 3;
        public const int ITEM_FLAG_EXHAUSTIBLE = 1 << 4;
        public const int ITEM_FLAG_DOHITLOCATIONDMG = 1 << 5;
        public const int ITEM_FLAG_NOAMMOPICKUPS = 1 << 6;
        public const int ITEM_FLAG_NOITEMPICKUP = 1 << 7;
    }

    public static class SourceDamageTypes
    {
        public const int DMG_GENERIC = 0;
        public const int DMG_CRUSH = 1 << 0;
        public const int DMG_BULLET = 1 << 1;
        public const int DMG_SLASH = 1 << 2;
        public const int DMG_BURN = 1 << 3;
        public const int DMG_FALL = 1 << 5;
        public const int DMG_BLAST = 1 << 6;
        public const int DMG_CLUB = 1 << 7;
        public const int DMG_SHOCK = 1 << 8;
        public const int DMG_POISON = 1 << 17;
        public const int DMG_RADIATION = 1 << 18;
    }

    public enum SourceSolidType
    {
        SOLID_NONE = 0,
        SOLID_BSP = 1,
        SOLID_BBOX = 2,
        SOLID_OBB = 3,
        SOLID_OBB_YAW = 4,
        SOLID_CUSTOM = 5,
        SOLID_VPHYSICS = 6
    }

    public enum SourceMoveType
    {
        MOVETYPE_NONE = 0,
        MOVETYPE_ISOMETRIC,
        MOVETYPE_WALK,
        MOVETYPE_STEP,
        MOVETYPE_FLY,
        MOVETYPE_FLYGRAVITY,
        MOVETYPE_VPHYSICS,
        MOVETYPE_PUSH,
        MOVETYPE_NOCLIP,
        MOVETYPE_LADDER,
        MOVETYPE_OBSERVER,
        MOVETYPE_CUSTOM
    }

    /// <summary>Damage dealt: who dealt it, with what, how much and of which kinds.</summary>
    public class CTakeDamageInfo
    {
        public CBaseEntity m_hInflictor;
        public CBaseEntity m_hAttacker;
        public float m_flDamage;
        public int m_bitsDamageType;
        public int m_iDamageCustom;

        public CTakeDamageInfo(CBaseEntity pInflictor, CBaseEntity pAttacker, float flDamage, int bitsDamageType, int iKillType = 0)
        {
            m_hInflictor = pInflictor;
            m_hAttacker = pAttacker;
            m_flDamage = flDamage;
            m_bitsDamageType = bitsDamageType;
            m_iDamageCustom = iKillType;
        }

        public float GetDamage() { return m_flDamage; }
        public CBaseEntity GetAttacker() { return m_hAttacker; }
        public CBaseEntity GetInflictor() { return m_hInflictor; }
        public int GetDamageType() { return m_bitsDamageType; }
    }

    /// <summary>A light value from a map key: colour bytes and an integer brightness.</summary>
    [Serializable]
    public struct SourceLight
    {
        public byte r, g, b;
        public int lightIntensity;

        public SourceLight(byte r, byte g, byte b, int lightIntensity)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.lightIntensity = lightIntensity;
        }

        public static implicit operator Color(SourceLight light)
        {
            return new Color32(light.r, light.g, light.b, 255);
        }
    }

    /// <summary>Which game and mod the framework reads, the map format's version, and where the game is installed.</summary>
    [Serializable]
    public class SourceGameProfile
    {
        public string game = "hl2";
        public string mod = "hl2";
        public int bspVersion = 20;
        public string editorPath = "";

        public string GetEditorPath()
        {
            return editorPath;
        }
    }

    public static class SourceConfiguration
    {
        public static string game = "hl2";
        public static string mod = "hl2";
        /// <summary>The folder that holds the game and mod folders.</summary>
        public static string path = "";
        public static bool settingsLoaded;
        /// <summary>Engine metres per map unit (one unit is an inch).</summary>
        public static float worldScale = 0.0254f;
    }

    public static class SourceEngine
    {
        /// <summary>The layer that entities live on; touches are only passed between objects on it.</summary>
        public static int entityLayer = 8;
        /// <summary>Engine metres per map unit.</summary>
        public static float sourceUnit = 0.0254f;
    }

    public enum ConsoleType
    {
        Generic = 0,
        Warning = 1,
        Error = 2
    }

    public static class S2UDebugging
    {
        public static void Write(object message)
        {
            Write(message, ConsoleType.Generic);
        }

        public static void Write(object message, ConsoleType type)
        {
            switch (type)
            {
                case ConsoleType.Warning: Debug.LogWarning("S2U: " + message); break;
                case ConsoleType.Error: Debug.LogError("S2U: " + message); break;
                default: Debug.Log("S2U: " + message); break;
            }
        }
    }

    public struct ScreenFade_t
    {
        public float duration;
        public float holdTime;
        public int fadeFlags;
        public Color32 color;
    }

    public static class Ammo
    {
        public const int INFINITE_AMMO = -2;
    }

    /// <summary>The ammo types by name, in the order they are added.</summary>
    public class CAmmoDef
    {
        class Ammo_t
        {
            public string name;
            public int damageType;
            public int tracerType;
            public string plrDamage, npcDamage, maxCarry;
            public float physicsForceImpulse;
            public int flags, minSplashSize, maxSplashSize;
        }

        readonly System.Collections.Generic.List<Ammo_t> ammoTypes = new System.Collections.Generic.List<Ammo_t>();

        public void AddAmmoType(string name, int damageType, int tracerType, string plrDamageCvar, string npcDamageCvar, string carryCvar, float physicsForceImpulse, int nFlags, int minSplashSize, int maxSplashSize)
        {
            if (Index(name) != -1 || ammoTypes.Count >= shareddefs.MAX_AMMO_TYPES)
            {
                return;
            }

            ammoTypes.Add(new Ammo_t
            {
                name = name, damageType = damageType, tracerType = tracerType, plrDamage = plrDamageCvar, npcDamage = npcDamageCvar,
                maxCarry = carryCvar, physicsForceImpulse = physicsForceImpulse, flags = nFlags, minSplashSize = minSplashSize, maxSplashSize = maxSplashSize
            });
        }

        /// <summary>The index of the ammo type of this name, or -1.</summary>
        public int Index(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return -1;
            }

            return ammoTypes.FindIndex(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The most of this ammo that can be carried. A number given as the carry setting is the
        /// limit; a setting name that no number stands for sets no limit.
        /// </summary>
        public int MaxCarry(int index)
        {
            if (index < 0 || index >= ammoTypes.Count)
            {
                return 0;
            }

            int value;
            return int.TryParse(ammoTypes[index].maxCarry, out value) ? value : int.MaxValue;
        }
    }
}

namespace S2U
{
    /// <summary>A light of the map's world light list, as far as the falloff functions read it.</summary>
    public class bspworldlight
    {
        public emittype_t type;
        public float radius;
    }
}
