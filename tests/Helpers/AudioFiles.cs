using System;
using System.IO;
using System.Text;

namespace Tests
{
    // Builds small audio files in memory for tests.
    public static class AudioFiles
    {
        // A 16-bit PCM WAV file; samples are interleaved, samples.Length / channels frames.
        public static byte[] Wav(short[] samples, int channels = 2, int sampleRate = 44100)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            int dataBytes = samples.Length * 2;
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + dataBytes);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt ")); w.Write(16);
            w.Write((short)1); w.Write((short)channels); w.Write(sampleRate);
            w.Write(sampleRate * channels * 2); w.Write((short)(channels * 2)); w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(dataBytes);
            foreach (short s in samples) w.Write(s);
            w.Flush();
            return ms.ToArray();
        }

        // Silent MPEG-1 Layer III at 128 kbit/s: each frame is a header plus zeroed side info and
        // main data, and decodes to 1152 zero samples per channel. sampleRate: 32000, 44100 or 48000.
        // NLayer rejects a lone frame (it looks for a second header to sync), so frames >= 2.
        public static byte[] Mp3(int frames, int channels = 2, int sampleRate = 44100)
        {
            int rateIndex = sampleRate == 44100 ? 0 : sampleRate == 48000 ? 1 : sampleRate == 32000 ? 2
                : throw new ArgumentException("MPEG-1 rates are 32000, 44100 or 48000", nameof(sampleRate));
            if (frames < 2) throw new ArgumentException("NLayer needs at least 2 frames", nameof(frames));
            if (channels != 1 && channels != 2) throw new ArgumentException("1 or 2 channels", nameof(channels));
            int frameBytes = 144 * 128000 / sampleRate; // no padding
            var data = new byte[frames * frameBytes];
            for (int f = 0; f < frames; f++)
            {
                int o = f * frameBytes;
                data[o] = 0xFF;
                data[o + 1] = 0xFB;                                   // MPEG-1, Layer III, no CRC
                data[o + 2] = (byte)(0x90 | rateIndex << 2);          // 128 kbit/s, rate, no padding
                data[o + 3] = (byte)(channels == 1 ? 0xC0 : 0x00);    // mono or stereo
            }
            return data;
        }
    }
}
