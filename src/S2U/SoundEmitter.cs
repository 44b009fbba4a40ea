/*
 * Loads and plays sounds on entity channels or plain AudioSources. Names ending in .wav or .mp3,
 * or starting with '!' when emitted, are played as files: SourceAudio finds them under "sound/",
 * decodes them and caches the clips until the active scene changes. Other names are looked up as
 * sound scripts in a static dictionary filled by SourceSoundScriptLoader on first use. A script
 * turns its wave names into clips through the same loader, hands them out in order or at random,
 * and draws volume and pitch from its intervals before playback. EmitSound_t carries the settings
 * for one emission.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace S2U
{
    /// <summary>
    /// Pitch is a percentage where 100 plays unchanged; EmitSoundFile divides it by 100.
    /// </summary>
    public class EmitSound_t
    {
        public int m_nChannel;
        public string m_pSoundName;
        public float m_flVolume;
        public soundlevel_t m_SoundLevel;
        public int m_nFlags;
        public int m_nPitch;
        public int m_nSpecialDSP;
        public Vector3 m_pOrigin;
        public float m_flSoundTime;
        public float m_pflSoundDuration;
        public bool m_bEmitCloseCaption;
        public bool m_bWarnOnMissingCloseCaption;
        public bool m_bWarnOnDirectWaveReference;
        public int m_nSpeakerEntity;
        public List<Vector3> m_UtlVecSoundOrigin;

        public EmitSound_t()
        {
            m_nChannel = 0;
            m_pSoundName = "";
            m_flVolume = 1f;
            m_SoundLevel = soundlevel_t.SNDLVL_NONE;
            m_nFlags = 0;
            m_nPitch = 100;
            m_nSpecialDSP = 0;
            m_pOrigin = Vector3.zero;
            m_flSoundTime = 0f;
            m_pflSoundDuration = 0f;
            m_bEmitCloseCaption = true;
            m_bWarnOnMissingCloseCaption = false;
            m_bWarnOnDirectWaveReference = false;
            // Neither constructor sets m_UtlVecSoundOrigin, so it stays null until a caller
            // assigns a list.
            m_nSpeakerEntity = -1;
        }

        public EmitSound_t(CSoundParameters src)
        {
            m_nChannel = src.channel;
            m_pSoundName = src.soundname;
            m_flVolume = src.volume;
            m_SoundLevel = src.soundlevel;
            m_nFlags = 0;
            m_nPitch = src.pitch;
            m_nSpecialDSP = 0;
            m_pOrigin = Vector3.zero;
            // A delay of 0 means no scheduled time; otherwise the time is absolute game time, e.g.
            // 250 ms at Time.time 10 gives 10.25.
            m_flSoundTime = src.delay_msec == 0 ? 0f : Time.time + src.delay_msec / 1000f;
            m_pflSoundDuration = 0f;
            m_bEmitCloseCaption = true;
            m_bWarnOnMissingCloseCaption = false;
            m_bWarnOnDirectWaveReference = false;
            m_nSpeakerEntity = -1;
        }
    }

    public class SourceAudio : MonoBehaviour
    {
        /// <summary>
        /// Single live instance; a second SourceAudio destroys itself in Awake.
        /// </summary>
        private static SourceAudio _inst;
        private static AudioClip _nullSound;

        /// <summary>
        /// Decoded clips keyed by the file name exactly as requested; emptied on every active scene
        /// change.
        /// </summary>
        private Dictionary<string, AudioClip> cachedSounds = new Dictionary<string, AudioClip>();

        /// <summary>
        /// Static, so loaded scripts survive scene changes, unlike cachedSounds.
        /// </summary>
        public static Dictionary<string, SourceSoundScript> m_soundScripts = new Dictionary<string, SourceSoundScript>();

        public static SourceAudio instance
        {
            get
            {
                if (_inst != null)
                {
                    return _inst;
                }
                Init();
                return _inst;
            }
        }

        /// <summary>
        /// AddComponent runs Awake before it returns, so the new component has already registered
        /// itself and hooked scene changes when this assignment happens.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void Init()
        {
            _inst = new GameObject("SourceAudio").AddComponent<SourceAudio>();
        }

        private void Awake()
        {
            if (_inst != null)
            {
                DestroyImmediate(gameObject);
                return;
            }
            _inst = this;
            if (_nullSound == null)
            {
                // A one-sample mono 8 kHz clip returned for empty names and script names, so those
                // callers get a silent clip rather than null.
                _nullSound = AudioClip.Create("S2U_NULLSOUND", 1, 1, 8000, false);
            }
            DontDestroyOnLoad(gameObject);
            SceneManager.activeSceneChanged += (Scene previous, Scene next) =>
            {
                // Clips from the previous scene are decoded again on their next request.
                cachedSounds.Clear();
            };
        }

        /// <summary>
        /// The check is case-sensitive, so "door.WAV" counts as a script name.
        /// </summary>
        private static bool IsSoundScript(string soundName)
        {
            return !soundName.EndsWith(".mp3") && !soundName.EndsWith(".wav");
        }

        public static AudioClip GetSound(string soundName)
        {
            if (instance.cachedSounds.ContainsKey(soundName))
            {
                return instance.cachedSounds[soundName];
            }
            return LoadSound(soundName);
        }

        /// <summary>
        /// Resolves a name to a clip: empty or null gives the silent clip, cached names return at
        /// once, file names are searched and decoded, and script names give the silent clip.
        /// </summary>
        public static AudioClip LoadSound(string soundName)
        {
            if (soundName == "" || soundName == null)
            {
                return _nullSound;
            }
            if (instance.cachedSounds.ContainsKey(soundName))
            {
                return instance.cachedSounds[soundName];
            }
            if (!IsSoundScript(soundName))
            {
                SourceFileSearch search = new SourceFileSearch("sound/" + soundName);
                if (!search.fileFound)
                {
                    S2UDebugging.Write("Couldn't find sound file " + soundName, ConsoleType.Error);
                    // A missing file is not cached, so each later request searches again and logs
                    // again.
                    return null;
                }
                DecoderImporter importer = null;
                // Only .mp3 and .wav reach this branch, so anything not .mp3 is decoded as wave
                // data.
                if (soundName.EndsWith(".mp3"))
                {
                    importer = new NAudioMp3Importer();
                }
                else
                {
                    importer = new NAudioWaveImporter();
                }
                importer.name = soundName;
                importer.Import(search.GetFileBytes());
                AudioClip clip = importer.audioClip;
                instance.cachedSounds[soundName] = clip;
                return clip;
            }
            return _nullSound;
        }

        public static void PrecacheSound(string soundName)
        {
            LoadSound(soundName);
        }

        /// <summary>
        /// An unknown name gets a fresh empty script from GetSoundScript, whose LoadScript loads
        /// nothing.
        /// </summary>
        public static void PrecacheScriptSound(string soundName)
        {
            if (soundName == "")
            {
                return;
            }
            GetSoundScript(soundName).LoadScript();
        }

        /// <summary>
        /// Fills soundParameters from the script and returns false, leaving them untouched, when
        /// there is no script or no name. The int casts truncate, so a pitch start of 150 gives
        /// pitchlow 1, and a drawn pitch of 104.7 becomes 104.
        /// </summary>
        public static bool GetParametersForSoundEx(string soundName, bool isBeingEmitted, SourceSoundScript sc, ref CSoundParameters soundParameters)
        {
            if (sc == null || string.IsNullOrEmpty(soundName))
            {
                return false;
            }
            soundParameters.channel = sc.m_iChannel;
            soundParameters.pitchlow = (int)(sc.pitch.start / 100f);
            soundParameters.pitchhigh = (int)(sc.pitch.range / 100f);
            soundParameters.volume = sc.volume.GetRandom();
            soundParameters.soundname = soundName;
            soundParameters.pitch = (int)sc.pitch.GetRandom();
            return true;
        }

        /// <summary>
        /// Level is 40 + 20·log10(radius / REFERENCE_dB_DISTANCE), truncated to an int: a radius
        /// ten times the reference distance gives 40 + 20 = 60. A non-positive radius or
        /// playEverywhere gives SNDLVL_NONE.
        /// </summary>
        public static soundlevel_t ComputeSoundLevel(float radius, bool playEverywhere)
        {
            soundlevel_t level = soundlevel_t.SNDLVL_NONE;
            if (radius > 0f && !playEverywhere)
            {
                float amplitude = 20f * Mathf.Log10(radius / SoundFlags.REFERENCE_dB_DISTANCE);
                level = (soundlevel_t)(int)(40f + amplitude);
            }
            return level;
        }

        public static void EmitSound(AudioSource aSource, string soundName)
        {
            if (aSource == null || string.IsNullOrEmpty(soundName))
            {
                return;
            }
            EmitSound_t ep = new EmitSound_t();
            ep.m_pSoundName = soundName;
            if (!string.IsNullOrEmpty(ep.m_pSoundName))
            {
                // Files play with the EmitSound_t defaults, volume 1 and pitch 100.
                if (ep.m_pSoundName.EndsWith(".wav") || ep.m_pSoundName.EndsWith(".mp3") || ep.m_pSoundName[0] == '!')
                {
                    EmitSoundFile(aSource, ep);
                    return;
                }
            }
            // An unknown name yields an empty script whose emit name is "", so
            // GetParametersForSoundEx fails and nothing plays.
            EmitSoundScript(aSource, GetSoundScript(ep.m_pSoundName));
        }

        /// <summary>
        /// The volume and pitch in ep are used only for files; the script path takes the script's
        /// own intervals. An empty name falls through to a script lookup, which logs a warning.
        /// </summary>
        public static void EmitSound(CBaseEntity entity, EmitSound_t ep)
        {
            if (entity != null)
            {
                if (!string.IsNullOrEmpty(ep.m_pSoundName))
                {
                    if (ep.m_pSoundName.EndsWith(".wav") || ep.m_pSoundName.EndsWith(".mp3") || ep.m_pSoundName[0] == '!')
                    {
                        EmitSoundFile(entity, ep);
                        return;
                    }
                }
                EmitSoundScript(entity, GetSoundScript(ep.m_pSoundName));
            }
        }

        private static void EmitSoundFile(AudioSource channelEmitter, EmitSound_t ep)
        {
            // Stopping before swapping the clip keeps one sound per channel.
            if (channelEmitter.isPlaying)
            {
                channelEmitter.Stop();
            }
            // 100 becomes a Unity pitch of 1.0, 150 becomes 1.5.
            channelEmitter.pitch = ep.m_nPitch / 100f;
            channelEmitter.volume = ep.m_flVolume;
            channelEmitter.clip = GetSound(ep.m_pSoundName);
            if (channelEmitter != null)
            {
                channelEmitter.Play();
            }
        }

        private static void EmitSoundFile(CBaseEntity entity, EmitSound_t ep)
        {
            // The channel AudioSource comes from the entity by ep.m_nChannel.
            EmitSoundFile(entity.GetEmitChannel(ep.m_nChannel), ep);
        }

        public static void EmitSoundScript(CBaseEntity entity, SourceSoundScript sc)
        {
            // The channel comes from the script's own m_iChannel.
            EmitSoundScript(entity.GetEmitChannel(sc.m_iChannel), sc);
        }

        private static void EmitSoundScript(AudioSource channelEmitter, SourceSoundScript sc)
        {
            if (channelEmitter == null)
            {
                return;
            }
            CSoundParameters soundParameters = new CSoundParameters();
            // The emit name is the script's name, so a script without a name stops here and the
            // channel keeps playing what it had.
            if (!GetParametersForSoundEx(sc.GetEmitSettings().m_pSoundName, true, sc, ref soundParameters))
            {
                return;
            }
            if (channelEmitter.isPlaying)
            {
                channelEmitter.Stop();
            }
            soundParameters.Apply(channelEmitter);
            // GetSound advances the script's clip position each time it is called.
            channelEmitter.clip = sc.GetSound();
            channelEmitter.Play();
        }

        /// <summary>
        /// Loads the manifests once, on first use. An unknown name logs a warning and returns a new
        /// empty script that is not stored, so each request for it warns again. A found script has
        /// LoadScript called before it is returned.
        /// </summary>
        public static SourceSoundScript GetSoundScript(string soundScriptName)
        {
            if (!SourceSoundScriptLoader.loaded)
            {
                SourceSoundScriptLoader.LoadSoundScriptManifests();
            }
            if (!m_soundScripts.ContainsKey(soundScriptName))
            {
                Debug.LogWarning("SoundScript " + soundScriptName + " does not exist!");
                if (m_soundScripts.Count == 0)
                {
                    Debug.LogWarning("Soundscripts were not LOADED!");
                }
                return new SourceSoundScript();
            }
            SourceSoundScript script = m_soundScripts[soundScriptName];
            script.LoadScript();
            return script;
        }
    }

    [System.Serializable]
    public class SourceSoundScript
    {
        public bool m_Loaded;
        public bool m_useRandomSound;
        public int m_iChannel;
        public List<AudioClip> m_Waves;
        /// <summary>
        /// Shared by GetNextSound, where it is the next index to play, and GetRandomSound, where it
        /// is the last index played.
        /// </summary>
        private int curSound;

        public string m_soundScriptName = "";
        public interval_t volume = new interval_t(1f, 0f);
        /// <summary>
        /// Pitch is in percent, 100 being normal.
        /// </summary>
        public interval_t pitch = new interval_t(100f, 0f);
        public List<string> m_waveNames = new List<string>();

        public SourceSoundScript()
        {
            pitch.start = 100f;
        }

        public EmitSound_t GetEmitSettings()
        {
            return new EmitSound_t
            {
                m_pSoundName = m_soundScriptName,
                m_nChannel = m_iChannel,
                m_flVolume = volume.GetRandom(),
                m_nPitch = (int)pitch.GetRandom()
            };
        }

        /// <summary>
        /// Rebuilds m_Waves from m_waveNames through SourceAudio.LoadSound. Missing files return
        /// null and are skipped, so positions in m_Waves need not match m_waveNames; a name without
        /// .wav or .mp3 adds the silent clip.
        /// </summary>
        public void LoadScript()
        {
            if (m_Loaded)
            {
                return;
            }
            m_Waves = new List<AudioClip>();
            for (int i = 0; i < m_waveNames.Count; i++)
            {
                AudioClip clip = SourceAudio.LoadSound(m_waveNames[i]);
                if (clip != null)
                {
                    m_Waves.Add(clip);
                }
            }
        }

        private float GetPitch()
        {
            return pitch.GetRandom();
        }

        private float GetVolume()
        {
            return volume.GetRandom();
        }

        public override string ToString()
        {
            return m_soundScriptName;
        }

        /// <summary>
        /// The normal-volume keywords set a fixed volume with no range; any other text goes to the
        /// interval parser.
        /// </summary>
        public void VolumeFromString(string input)
        {
            if (input == "VOL_NORM" || input == "NORM")
            {
                volume.start = SoundFlags.VOL_NORM;
                volume.range = 0f;
                return;
            }
            volume.FromString(input);
        }

        /// <summary>
        /// Each keyword maps to a fixed pitch constant with range 0; other text is parsed as an
        /// interval.
        /// </summary>
        public void PitchFromString(string input)
        {
            if (input == "NORM" || input == "PITCH_NORM")
            {
                pitch.start = SoundFlags.PITCH_NORM;
                pitch.range = 0f;
            }
            else if (input == "LOW" || input == "PITCH_LOW")
            {
                pitch.start = SoundFlags.PITCH_LOW;
                pitch.range = 0f;
            }
            else if (input == "HIGH" || input == "PITCH_HIGH")
            {
                pitch.start = SoundFlags.PITCH_HIGH;
                pitch.range = 0f;
            }
            else
            {
                pitch.FromString(input);
            }
        }

        /// <summary>
        /// Pitch percent becomes Unity's multiplier, e.g. 120 gives 1.2.
        /// </summary>
        private void ConfigureAudioSource(AudioSource audioSource)
        {
            audioSource.volume = GetVolume();
            audioSource.pitch = GetPitch() / 100f;
        }

        /// <summary>
        /// Plays by name through SourceAudio.EmitSound, so the script registered under
        /// m_soundScriptName is the one played; this object's own intervals are not read here.
        /// </summary>
        public void Play(CBaseEntity entity)
        {
            EmitSound_t ep = new EmitSound_t();
            ep.m_pSoundName = m_soundScriptName;
            ep.m_bWarnOnDirectWaveReference = true;
            SourceAudio.EmitSound(entity, ep);
        }

        /// <summary>
        /// m_Waves is null until LoadScript has run, so it must be called before this.
        /// </summary>
        public void Play(AudioSource audioSource)
        {
            ConfigureAudioSource(audioSource);
            AudioClip clip = GetSound();
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }
            audioSource.clip = clip;
            audioSource.Play();
        }

        public void PlayOneShot(CBaseEntity entity)
        {
            PlayOneShot(entity.GetEmitChannel(m_iChannel));
        }

        /// <summary>
        /// PlayOneShot overlaps whatever the source is already playing; a null source or null clip
        /// plays nothing.
        /// </summary>
        public void PlayOneShot(AudioSource audioSource)
        {
            if (audioSource != null)
            {
                ConfigureAudioSource(audioSource);
                AudioClip clip = GetSound();
                if (clip != null)
                {
                    audioSource.PlayOneShot(clip);
                }
            }
        }

        /// <summary>
        /// Never repeats the last index while two or more clips exist: with curSound 1 and three
        /// clips it picks 0 or 2, and with two clips it alternates. If curSound is past the end
        /// after GetNextSound, any index is accepted.
        /// </summary>
        public AudioClip GetRandomSound()
        {
            AudioClip clip = null;
            if (m_Waves.Count == 0)
            {
                return null;
            }
            if (m_Waves.Count == 1)
            {
                return m_Waves[0];
            }
            int index;
            do
            {
                index = Random.Range(0, m_Waves.Count);
            }
            while (index == curSound);
            clip = m_Waves[index];
            curSound = index;
            return clip;
        }

        public AudioClip GetSound()
        {
            if (m_useRandomSound)
            {
                return GetRandomSound();
            }
            return GetNextSound();
        }

        /// <summary>
        /// Cycles in order and wraps past the end: with three clips the order is 0, 1, 2, 0.
        /// </summary>
        public AudioClip GetNextSound()
        {
            if (m_Waves.Count == 0)
            {
                return null;
            }
            if (curSound >= m_Waves.Count)
            {
                curSound = 0;
            }
            AudioClip clip = m_Waves[curSound];
            curSound++;
            return clip;
        }
    }

    // Builds on Unity's serialization callbacks.
    [System.Serializable]
    public class SerializableDictionary<TKey, TValue> : ObservableDictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Parallel lists: index i of keys and index i of values form one pair.
        /// </summary>
        [SerializeField]
        private List<TKey> keys = new List<TKey>();

        [SerializeField]
        private List<TValue> values = new List<TValue>();

        /// <summary>
        /// Rewrites both lists from the current pairs just before Unity serializes the object.
        /// </summary>
        public void OnBeforeSerialize()
        {
            keys.Clear();
            values.Clear();
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                keys.Add(pair.Key);
                values.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            // Every deserialization rebuilds the pairs from the lists, discarding any previous
            // contents.
            Clear();
            if (keys.Count != values.Count)
            {
                Debug.LogError(string.Format("there are {0} keys and {1} values after deserialization. Make sure that both key and value types are serializable.", keys.Count, values.Count));
            }
            // Only whole pairs are added when the counts differ.
            for (int i = 0; i < keys.Count && i < values.Count; i++)
            {
                Add(keys[i], values[i]);
            }
        }
    }
}
