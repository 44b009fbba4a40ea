// A small replacement for the RuntimeAudioImporter audio-import add-on, written for this project.
// It keeps only the members the game calls and hands decoding on to NuGet's NAudio.Core (WAV)
// and NLayer (MP3); the decoded interleaved float samples become an engine AudioClip.
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using NLayer;
using UnityEngine;

public abstract class DecoderImporter
{
    public string name;
    public AudioClip audioClip { get; private set; }

    // Decodes the whole file; a malformed file throws the decoder's exception.
    public void Import(byte[] bytes)
    {
        using (var stream = new MemoryStream(bytes, false))
        {
            float[] samples = Decode(stream, out int channels, out int frequency);
            audioClip = AudioClip.Create(name, samples.Length / channels, channels, frequency, false);
            audioClip.SetData(samples, 0);
        }
    }

    protected abstract float[] Decode(Stream stream, out int channels, out int frequency);

    protected static float[] ReadAll(Func<float[], int, int, int> read, int channels)
    {
        var all = new List<float>();
        var buffer = new float[4096 * channels];
        int n;
        while ((n = read(buffer, 0, buffer.Length)) > 0)
        {
            for (int i = 0; i < n; i++) all.Add(buffer[i]);
        }
        // Keep whole frames only, so lengthSamples * channels matches the data.
        all.RemoveRange(all.Count - all.Count % channels, all.Count % channels);
        return all.ToArray();
    }
}

public class NAudioWaveImporter : DecoderImporter
{
    protected override float[] Decode(Stream stream, out int channels, out int frequency)
    {
        using (var reader = new WaveFileReader(stream))
        {
            ISampleProvider provider = reader.ToSampleProvider(); // PCM 8/16/24/32-bit or IEEE float
            channels = provider.WaveFormat.Channels;
            frequency = provider.WaveFormat.SampleRate;
            return ReadAll(provider.Read, channels);
        }
    }
}

public class NAudioMp3Importer : DecoderImporter
{
    protected override float[] Decode(Stream stream, out int channels, out int frequency)
    {
        using (var mpeg = new MpegFile(stream))
        {
            channels = mpeg.Channels;
            frequency = mpeg.SampleRate;
            return ReadAll(mpeg.ReadSamples, channels);
        }
    }
}
