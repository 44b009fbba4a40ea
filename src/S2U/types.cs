using System;
using UnityEngine;

namespace S2U
{
	public enum SourceVectorType
	{
		WORLD = 0,
		STUDIOMDL = 1,
	}

	/// <summary>
	/// Compact RGB color with a shared exponent byte.
	/// </summary>
	public struct RGBExp32
	{
		public byte r;
		public byte g;
		public byte b;
		public sbyte exp; //Actually, a signed integer between -128 to 127.
	}

    public enum AmmoFlags_t
    {
        /// <summary>
        /// Bit flags that may be combined.
        /// </summary>
        AMMO_FORCE_DROP_IF_CARRIED = 0x1,
        AMMO_INTERPRET_PLRDAMAGE_AS_DAMAGE_TO_PLAYER = 0x2,
    }

    public enum AmmoTracer_t
    {
        TRACER_NONE,
        TRACER_LINE,
        TRACER_RAIL,
        TRACER_BEAM,
        TRACER_LINE_AND_WHIZ,
    }

    public static class SoundFlags
    {
        public const float VOL_NORM = 1.0f;

        public const int PITCH_LOW = 95;
        public const int PITCH_NORM = 100;
        public const int PITCH_HIGH = 120;

        public const int MAX_SNDLVL_BITS = 9;
        public const int MIN_SNDLVL_VALUE = 0;
        /// <summary>
        /// 9 bits gives an upper limit of 511.
        /// </summary>
        public const int MAX_SNDLVL_VALUE = ((1 << MAX_SNDLVL_BITS) - 1);

        public const float REFERENCE_dB_DISTANCE = 36;

        public const float ATTN_NONE = 0.0f;
        public const float ATTN_NORM = 0.8f;
        public const float ATTN_IDLE = 2.0f;
        public const float ATTN_STATIC = 1.25f;
        public const float ATTN_RICOCHET = 1.5f;
        public const float ATTN_GUNFIRE = 0.27f;
    }

    /// <summary>
    /// Bit flags; each value occupies its own bit so they can be OR'ed together.
    /// </summary>
    public enum SoundFlags_t
    {
        SND_NOFLAGS         = 0x0,
        SND_CHANGE_VOL    	= 0x1,      // change sound vol
        SND_CHANGE_PITCH  	= 0x2,      // change sound pitch
        SND_STOP          	= 0x4,      // stop the sound
        SND_SPAWNING      	= 0x8,
        SND_DELAY         	= 0x10,     // start a sound after a delay
        SND_STOP_LOOPING  	= 0x20,     // stop all looping sounds on the entity.
        SND_SPEAKER		  	= 0x40,		// being played by a non-speaking entity (CHAN_STATIC)
        SND_SHOULDPAUSE	  	= 0x80,		// this sound pauses when the game is paused
        SND_IGNORE_PHONEMES	= 0x100,
        SND_IGNORE_NAME		= 0x200
    }

    public struct DisplaceNeighbor
    {
        public DisplaceSubNeighbor[] m_SubNeighbors;
    }

    public struct DisplaceSubNeighbor
    {
        public ushort Neighbor_index;
        public char neighbor_orient;
        public char local_span;
        public char neighbor_span;
    }

    public enum MapLoadType
    {
        MapLoad_NewGame = 0,
        MapLoad_LoadGame,
        MapLoad_Transition,
        MapLoad_Background,
    }

    public struct ScreenShake_t
    {
        public int command;
        public float amplitude;
        public float frequency;
        public float duration;
    }

    public enum ShakeCommand_t
    {
        SHAKE_START = 0,
        SHAKE_STOP,
        SHAKE_AMPLITUDE,
        SHAKE_FREQUENCY,
        SHAKE_START_RUMBLEONLY,
        SHAKE_START_NORUMBLE,
    }

    /// <summary>
    /// Global shared by all readers; set it before anything branches on how the map was loaded.
    /// </summary>
    public static class SourceGlobalVars
    {
        public static MapLoadType mapLoadType;
    }

    public enum SourceMoveCollide
    {
        MOVECOLLIDE_DEFAULT = 0,
        MOVECOLLIDE_FLY_BOUNCE = 1,
        MOVECOLLIDE_FLY_CUSTOM = 2,
        MOVECOLLIDE_FLY_SLIDE = 3,
        /// <summary>
        /// COUNT is the number of real modes (0-3). MAX_BITS is a width, not a mode, so it shares
        /// no meaning with the values above it.
        /// </summary>
        MOVECOLLIDE_COUNT = 4,
        MOVECOLLIDE_MAX_BITS = 3,
    }

    public enum WeaponSound_t
    {
        EMPTY = 0,
        SINGLE,
        SINGLE_NPC,
        WPN_DOUBLE,
        DOUBLE_NPC,
        BURST,
        RELOAD,
        RELOAD_NPC,
        MELEE_MISS,
        MELEE_HIT,
        MELEE_HIT_WORLD,
        SPECIAL1,
        SPECIAL2,
        SPECIAL3,
        TAUNT,
        DEPLOY,
        /// <summary>
        /// Must stay last; it equals the number of sound types and can size per-type arrays.
        /// </summary>
        NUM_SHOOT_SOUND_TYPES,
    }

    [System.Serializable]
    public struct bspDispVert
    {
        public Vector3 vec;
        public float dist;
        public float alpha;
    }

    [System.Serializable]
    public struct bspbrush
    {
        public int firstside;
        public int numsides;
        public int contents;
    }

    [System.Serializable]
    public struct bspbrushside
    {
        public ushort planenum;
        public short texinfo;
        public short dispinfo;
        public short bevel;
    }

    public struct bspcubemapsample
    {
        public int[] origin;
        public int size;
    }

    [System.Serializable]
    public struct bspgamelump
    {
        public int id;
        public ushort flags;
        public ushort version;
        public int fileofs;
        public int filelen;
    }

    [System.Serializable]
    public struct bspheader
    {
        public int ident;
        public int version;
        public bsplump[] lumps;
        public int mapRevision;
    }

    [System.Serializable]
    public struct bsplump
    {
        public int fileofs;
        public int filelen;
        public int version;
        public string fourCC;
    }

    [System.Serializable]
    public struct bspmodel
    {
        public Vector3 mins;
        public Vector3 maxs;
        public Vector3 origin;
        public int headnode;
        public int firstface;
        public int numfaces;
    }

    public struct bspplane
    {
        public Vector3 normal;
        public float dist;
        public int type;
    }

    [System.Serializable]
    public struct bsptexinfo
    {
        public Vector3 texvecs;
        public float texoffs;
        public Vector3 texvect;
        public float texofft;
        public Vector3 lightvecs;
        public float lightoffs;
        public Vector3 lightvect;
        public float lightofft;
        public int flags;
        public int texdata;
    }

    public struct bspvis
    {
        public int numclusters;
        public int[][] byteofs;
    }

    public enum emittype_t
    {
        emit_surface = 0,
        emit_point,
        emit_spotlight,
        emit_skylight,
        emit_quakelight,
        emit_skyambient,
    }

    [System.Serializable]
    public struct inputdata_t
    {
        public CBaseEntity pActivator;
        public CBaseEntity pCaller;
        public variant_t value;
        public int nOutputID;
    }

    [System.Serializable]
    public struct mstudioanimblock
    {
        public int datastart;
        public int dataend;
    }

    [System.Serializable]
    public struct studiobone_t
    {
        public string pszName;
        public int sznameindex;
        public int parent;
        public int[] bonecontroller;
        public Vector3 pos;
        public Quaternion quat;
        public Vector3 rot;
        public Vector3 posscale;
        public Vector3 rotscale;
        public float[] poseToBone;
        public Quaternion qAlignment;
        public int flags;
        public int proctype;
        public int procindex;
        public int physicsbone;
        public int surfacepropidx;
        public int contents;
    }

    public struct studioboneweight
    {
        public float[] weight;
        public byte[] bone;
        public byte numbones;
    }

    internal struct studioiface
    {
        public ushort a;
        public ushort b;
        public ushort c;
    }

    internal struct studiovertex
    {
        public studioboneweight BoneWeights;
        public Vector3 vecPosition;
        public Vector3 vecNormal;
        public Vector2 vecTexCoord;
    }

    [System.Serializable]
    public struct template_t
    {
        public int iTemplateIndex;
        public Matrix4x4 matEntityToTemplate;
    }
}

// enums
public enum SourceFieldTypes
{
    FIELD_VOID = 0,         // No type or value
    FIELD_FLOAT,            // Any floating point value
    FIELD_STRING,           // A string ID
    FIELD_VECTOR,           // Any vector, QAngle, or AngularImpulse
    FIELD_QUATERNION,       // A quaternion
    FIELD_INTEGER,          // Any integer or enum
    FIELD_BOOLEAN,          // boolean
    FIELD_SHORT,            // 2 byte integer
    FIELD_CHARACTER,        // a byte
    FIELD_COLOR32,          // 8-bit per channel r,g,b,a (32bit color)
    FIELD_EMBEDDED,         // an embedded object
    FIELD_CUSTOM,           // special type with its own read/write/parse handling

    /// <summary>
    /// Explicit values pin these entries so the ones after them keep their numbers, e.g.
    /// FIELD_POSITION_VECTOR is 16.
    /// </summary>
    FIELD_LIGHT = 12,
    FIELD_CLASSPTR = 13,
    FIELD_EHANDLE = 14,
    FIELD_EDICT = 15,

    FIELD_POSITION_VECTOR,  // A world coordinate
    FIELD_TIME,             // a floating point time
    FIELD_TICK,             // an integer tick count
    FIELD_MODELNAME,        // Engine string that is a model name
    FIELD_SOUNDNAME,        // Engine string that is a sound name

    FIELD_INPUT,            // a list of inputed data fields (all are strings)
    FIELD_FUNCTION,         // A class function pointer (Think, Use, etc)

    FIELD_VMATRIX,          // a vmatrix (output coords are NOT worldspace)

    FIELD_VMATRIX_WORLDSPACE,// A VMatrix that maps some local space to world space
    FIELD_MATRIX3X4_WORLDSPACE, // matrix3x4_t that maps some local space to world space

    FIELD_INTERVAL,         // a start and range floating point interval ( e.g., 3.2->3.6 == 3.2 and 0.4 )
    FIELD_MODELINDEX,       // a model index
    FIELD_MATERIALINDEX,    // a material index

    /// <summary>
    /// Added just before the count so that every earlier numeric value stays the same.
    /// </summary>
    FIELD_VECTOR2D,      // 2 floats

    /// <summary>
    /// Equals the number of field types; keep it last so it stays correct.
    /// </summary>
    FIELD_TYPECOUNT,    // MUST BE LAST
};

public enum USE_TYPE
{
    USE_OFF = 0,
    USE_ON = 1,
    USE_SET = 2,
    USE_TOGGLE = 3,
}

public delegate void KeyValueChangedEventHandler(KeyValueChangedArgs args);
