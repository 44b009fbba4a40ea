// Engine stand-in: audio clips hold their samples; an AudioSource plays a clip for its length over
// game time (looping when asked). No sound is made: the output says on the console what it plays.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }
        public bool SetData(float[] d, int offsetSamples) { Array.Copy(d, 0, data, offsetSamples * channels, Math.Min(d.Length, data.Length - offsetSamples * channels)); return true; }
        public bool GetData(float[] d, int offsetSamples) { Array.Copy(data, offsetSamples * channels, d, 0, Math.Min(d.Length, data.Length - offsetSamples * channels)); return true; }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AnimationCurveMode { }
    public enum AudioSourceCurveType { CustomRolloff, SpatialBlend, ReverbZoneMix, Spread }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        /// <summary>
        /// Values between keys follow a straight line from one key to the next, while Unity's
        /// curves follow the keys' tangents, so results between keys can differ.
        /// </summary>
        public float Evaluate(float t)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time) return Mathf.Lerp(keys[i - 1].value, keys[i].value, (t - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            return keys[keys.Length - 1].value;
        }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
    }
    [Serializable]
    public struct Keyframe { public float time, value; public Keyframe(float t, float v) { time = t; value = v; } }

    public class AudioSource : Behaviour
    {
        /// <summary>What the stand-in's audio output says; the host or a test may redirect it.</summary>
        public static Action<string> output = Console.WriteLine;
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f, spread;
        public bool loop, playOnAwake = true, mute;
        public int priority = 128;
        public AudioRolloffMode rolloffMode;
        float startedAt = -1f, pausedFor;
        readonly List<float> oneShotEnds = new List<float>();

        void Awake() { }
        void OnEnable() { if (playOnAwake && clip != null && !isPlaying) Play(); }
        void OnDisable() { startedAt = -1f; oneShotEnds.Clear(); }

        public float time { get => isPlaying ? Elapsed() : 0f; set { if (startedAt >= 0) startedAt = Time.time - value / Math.Max(pitch, 0.01f); } }
        float Elapsed() { float e = (Time.time - startedAt) * Math.Abs(pitch == 0 ? 1 : pitch); return loop && clip != null && clip.length > 0 ? e % clip.length : e; }
        public bool isPlaying
        {
            get
            {
                if (oneShotEnds.Any(e => e > Time.time)) return true;
                if (startedAt < 0 || clip == null) return false;
                return loop || (Time.time - startedAt) * Math.Abs(pitch == 0 ? 1 : pitch) < clip.length;
            }
        }
        public void Play()
        {
            if (clip == null) return;
            startedAt = Time.time;
            output?.Invoke($"[audio] {gameObject.name} plays {clip.name} ({clip.length:F2} s{(loop ? ", loop" : "")}, volume {volume:F2})");
        }
        /// <summary>
        /// The delay is ignored and the clip starts at once, while Unity starts it after the given
        /// number of seconds.
        /// </summary>
        public void PlayDelayed(float delay) => Play();
        public void PlayOneShot(AudioClip c, float volumeScale = 1f)
        {
            if (c == null) return;
            oneShotEnds.Add(Time.time + c.length / Math.Max(Math.Abs(pitch), 0.01f));
            output?.Invoke($"[audio] {gameObject.name} plays one shot {c.name} ({c.length:F2} s, volume {volume * volumeScale:F2})");
        }
        public void Stop()
        {
            if (startedAt >= 0 && clip != null) output?.Invoke($"[audio] {gameObject.name} stops {clip.name}");
            startedAt = -1f;
        }
        /// <summary>
        /// Pausing resets playback like Stop, so a later Play starts from zero, while Unity keeps
        /// the position for UnPause.
        /// </summary>
        public void Pause() => Stop();
        /// <summary>
        /// Does nothing, so a custom curve has no effect, while Unity stores it on the source.
        /// </summary>
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { }
        public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume = 1f) => output?.Invoke($"[audio] plays {c?.name} at {position}");
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }
}
