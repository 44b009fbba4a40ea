/*
 * Wraps a map sound entity in a Unity AudioSource set up from keyvalues and spawnflags at load:
 * looping unless flagged otherwise, 2D when flagged everywhere, volume from the health key, range
 * from radius. Start can parent it to a named entity and starts playback unless flagged silent.
 * Inputs play, stop, toggle and set volume.
 */
using UnityEngine;
using S2U;

/// <summary>
/// Entity that plays an 3D sound source, either constantly or as a trigger.
/// </summary>
[LINK_ENTITY_TO_CLASS("ambient_generic", typeof(ambient_generic))]
public class ambient_generic : CBaseEntity
{
    [SerializeField, HideInInspector]
    AudioSource ambientSource;

    public enum AmbientGenericEnums
    {
        SF_AMBIENT_SOUND_EVERYWHERE = 1 << 0,
        SF_AMBIENT_SOUND_START_SILENT = 1 << 4,
        SF_AMBIENT_SOUND_NOT_LOOPING = 1 << 5
    }
    /// <summary>
    /// Volume on a 0 to 10 scale, divided by 10 for Unity: 10 gives 1.0, 4 gives 0.4.
    /// </summary>
    [DEFINE_KEYFIELD(FIELD_FLOAT, "health")]
    private float m_volume;
    [DEFINE_KEYFIELD(FIELD_STRING, "message")]
    private string m_message = "";
    [DEFINE_KEYFIELD(FIELD_FLOAT, "radius")]
    private float m_radius;

    public override void OnEntityLoaded(bool loadedFromEditor, string game, int bspVersion)
    {
        base.OnEntityLoaded(loadedFromEditor, game, bspVersion);
        LoadAmbientGeneric();
    }
    public override void Precache(string game, int bspVersion)
    {
        base.Precache(game, bspVersion);
        PrecacheSound(m_message);
    }
    /// <summary>
    /// Loads the AmbientGeneric entity's sound.
    /// </summary>
    void LoadAmbientGeneric()
    {
        ambientSource = gameObject.AddComponent<AudioSource>();
        ambientSource.loop = !HasSpawnFlags(AmbientGenericEnums.SF_AMBIENT_SOUND_NOT_LOOPING);
        // The everywhere flag gives spatialBlend 0, so the sound is 2D and heard at the same level
        // anywhere.
        ambientSource.spatialBlend = HasSpawnFlags(AmbientGenericEnums.SF_AMBIENT_SOUND_EVERYWHERE) ? 0 : 1;
        ambientSource.volume = m_volume / 10; //sheesh
        ambientSource.rolloffMode = AudioRolloffMode.Custom;
        // Radius is in map units and is scaled by worldScale into Unity units.
        ambientSource.maxDistance = m_radius * S2U.SourceConfiguration.worldScale;
    }

    [DEFINE_INPUTFUNC(FIELD_VOID, "PlaySound")]
    public void InputPlaySound(inputdata_t inputdata)
    {
        SourceAudio.EmitSound(ambientSource, m_message);
    }

    [DEFINE_INPUTFUNC(FIELD_VOID, "StopSound")]
    public void InputStopSound(inputdata_t inputdata)
    {
        ambientSource.Stop();
    }

    [DEFINE_INPUTFUNC(FIELD_VOID, "ToggleSound")]
    public void InputToggleSound(inputdata_t inputdata)
    {
        // For a non-looping sound, toggling always plays it again.
        if (!ambientSource.loop) //if the sound isn't looping, just play it.
        {
            ambientSource.Play();
            return;
        }
        if (ambientSource.isPlaying)
        {
            ambientSource.Stop();
        }
        else
        {
            ambientSource.Play();
        }
    }

    [DEFINE_INPUTFUNC(FIELD_FLOAT, "Volume")]
    public void InputVolume(inputdata_t inputdata)
    {
        // Uses the same 0 to 10 scale as the health key.
        ambientSource.volume = (inputdata.value.Float / 10);
    }

    public override void Start()
    {
        base.Start();
        if (ambientSource == null) //prevent worst case scenario
            LoadAmbientGeneric();
        // A non-empty SourceEntityName key names an entity; if one is found, this sound is
        // parented to it and moved to its position.
        if(GetKeyValue("SourceEntityName") != "")
        {
            CBaseEntity spawnParent = SourceEntitySystem.FindEntityByName(null, GetKeyValue("SourceEntityName")); //for HLS entity setup
            if(spawnParent != null)
            {
                this.transform.parent = spawnParent.transform;
                this.transform.position = spawnParent.transform.position;
            }

        }
        if(!HasSpawnFlags(AmbientGenericEnums.SF_AMBIENT_SOUND_START_SILENT))
        {
            SourceAudio.EmitSound(ambientSource, m_message);
        }
    }
}
