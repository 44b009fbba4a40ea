/*
 * Holds the value types that sound scripts are read into: channel and level enums, interval_t for
 * fixed or ranged numbers, and CSoundParameters, whose Apply copies its volume and pitch onto an
 * AudioSource.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace S2U
{
    /// <summary>Sound channels by the names that sound scripts give.</summary>
    public enum soundchannel_t
    {
        CHAN_REPLACE = -1,
        CHAN_AUTO = 0,
        CHAN_WEAPON = 1,
        CHAN_VOICE = 2,
        CHAN_ITEM = 3,
        CHAN_BODY = 4,
        CHAN_STREAM = 5,
        CHAN_STATIC = 6,
        CHAN_VOICE_BASE = 7,
        CHAN_USER_BASE = 136
    }

    /// <summary>Sound levels in decibels.</summary>
    public enum soundlevel_t
    {
        SNDLVL_NONE = 0,
        SNDLVL_20dB = 20,
        SNDLVL_25dB = 25,
        SNDLVL_30dB = 30,
        SNDLVL_35dB = 35,
        SNDLVL_40dB = 40,
        SNDLVL_45dB = 45,
        SNDLVL_50dB = 50,
        SNDLVL_55dB = 55,
        /// <summary>
        /// Several names share a value (IDLE and 60dB, NORM and 75dB, TALKING and 80dB, GUNFIRE and
        /// 140dB), so turning one of these values back into a name may give either of the pair.
        /// </summary>
        SNDLVL_IDLE = 60,
        SNDLVL_60dB = 60,
        SNDLVL_65dB = 65,
        SNDLVL_STATIC = 66,
        SNDLVL_70dB = 70,
        SNDLVL_NORM = 75,
        SNDLVL_75dB = 75,
        SNDLVL_80dB = 80,
        SNDLVL_TALKING = 80,
        SNDLVL_85dB = 85,
        SNDLVL_90dB = 90,
        SNDLVL_95dB = 95,
        SNDLVL_100dB = 100,
        SNDLVL_105dB = 105,
        SNDLVL_110dB = 110,
        SNDLVL_120dB = 120,
        SNDLVL_130dB = 130,
        SNDLVL_GUNFIRE = 140,
        SNDLVL_140dB = 140,
        SNDLVL_150dB = 150,
        SNDLVL_180dB = 180
    }

    /// <summary>A value drawn from start to start + range.</summary>
    [Serializable]
    public struct interval_t
    {
        public float start;
        public float range;

        public interval_t(float start, float range)
        {
            this.start = start;
            this.range = range;
        }

        /// <summary>"a" is a fixed value; "a,b" draws from a to b.</summary>
        public interval_t(string value)
        {
            start = 0f;
            range = 0f;
            FromString(value);
        }

        public void FromString(string value)
        {
            string[] parts = value.Split(',');
            start = Convert.ToSingle(parts[0].Trim(), CultureInfo.InvariantCulture);
            // Range is stored as a width, not an end: "0.9,1.1" gives start 0.9 and range about
            // 0.2, while a single number gives range 0; parts beyond the second are ignored.
            range = parts.Length < 2 ? 0f : Convert.ToSingle(parts[1].Trim(), CultureInfo.InvariantCulture) - start;
        }

        public float GetRandom()
        {
            // A zero range returns start without drawing a random number; otherwise the draw
            // covers start to start + range.
            return range == 0f ? start : start + UnityEngine.Random.Range(0f, range);
        }
    }

    /// <summary>The parameters one emission of a sound script plays with.</summary>
    public class CSoundParameters
    {
        public int channel = (int)soundchannel_t.CHAN_AUTO;
        public float volume = 1f;
        /// <summary>
        /// Pitch is a percentage: Apply turns 100 into a pitch of 1 and 150 into 1.5, and it reads
        /// neither pitchlow nor pitchhigh.
        /// </summary>
        public int pitch = 100;
        public int pitchlow = 100;
        public int pitchhigh = 100;
        public soundlevel_t soundlevel = soundlevel_t.SNDLVL_NORM;
        public bool play_to_owner_only;
        public int count;
        public string soundname = "";
        public int delay_msec;

        /// <summary>Sets a source's volume and pitch (a percentage) to these.</summary>
        public void Apply(AudioSource source)
        {
            source.volume = volume;
            source.pitch = pitch / 100f;
        }
    }
}
