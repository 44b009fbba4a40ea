using System.Collections.Generic;
using System.IO;
using System.Linq;
using S2U;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SoundTests
    {
        const string Manifest = "game_sounds_manifest\n{\n\t\"precache_file\"\t\"scripts/test_sounds.txt\"\n}\n";
        /// <summary>
        /// Test.Single's pitch "90,110" is expected as start 90, range 20. Test.Cycle's two plain
        /// waves play in turn. RotDoorSound.DefaultMove is what the door precache resolves to for
        /// BSP version 20.
        /// </summary>
        const string Script =
            "// test sounds\n" +
            "\"Test.Single\"\n{\n\t\"channel\"\t\"CHAN_WEAPON\"\n\t\"volume\"\t\"0.5\"\n\t\"pitch\"\t\"90,110\"\n\t\"wave\"\t\"test/a.wav\"\n}\n" +
            "\"Test.Random\"\n{\n\t\"channel\" \"CHAN_VOICE\"\n\t\"rndwave\"\n\t{\n\t\t\"wave\" \"test/a.wav\"\n\t\t\"wave\" \"test/b.wav\"\n\t\t\"wave\" \"test/c.mp3\"\n\t}\n}\n" +
            "\"Test.Cycle\"\n{\n\t\"wave\" \"test/a.wav\"\n\t\"wave\" \"test/b.wav\"\n}\n" +
            "\"RotDoorSound.DefaultMove\"\n{\n\t\"wave\" \"test/b.wav\"\n}\n";

        // 0.25 s stereo at 8 kHz, 0.5 s mono at 8 kHz, three silent MP3 frames.
        static readonly byte[] A = AudioFiles.Wav(Enumerable.Range(0, 4000).Select(i => (short)(i % 2 == 0 ? 1000 : -2000)).ToArray(), 2, 8000);
        /// <summary>
        /// 4000 shorts give 2000 frames per channel for A, so 0.25 s. For mono B they give 0.5 s.
        /// </summary>
        static readonly byte[] B = AudioFiles.Wav(new short[4000], 1, 8000);
        /// <summary>
        /// Three MP3 frames of 1152 samples each give 3456 samples at 44100 Hz.
        /// </summary>
        static readonly byte[] C = AudioFiles.Mp3(3, 1, 44100);

        /// <summary>A game folder with three sounds, the manifest and its script; the script registry starts empty.</summary>
        static string NewGame()
        {
            string folder = World.TempFolder();
            var files = new Dictionary<string, byte[]>
            {
                ["sound/test/a.wav"] = A, ["sound/test/b.wav"] = B, ["sound/test/c.mp3"] = C,
                ["scripts/game_sounds_manifest.txt"] = System.Text.Encoding.ASCII.GetBytes(Manifest),
                ["scripts/test_sounds.txt"] = System.Text.Encoding.ASCII.GetBytes(Script),
            };
            foreach (var f in files)
            {
                string path = Path.Combine(folder, "hl2", f.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, f.Value);
            }
            World.New(folder);
            // Scripts are forgotten here so that every test parses the manifest from this folder.
            World.ForgetSoundScripts();
            return folder;
        }

        [Theory]
        [InlineData("test/a.wav", 2, 8000, 2000)]
        [InlineData("test/c.mp3", 1, 44100, 3 * 1152)]
        public void SoundFilesDecodeIntoClips(string name, int channels, int rate, int samples)
        {
            NewGame();
            AudioClip clip = SourceAudio.LoadSound(name);
            Assert.Equal((channels, rate, samples), (clip.channels, clip.frequency, clip.samples));
            // For A, the length is 2000 / 8000 = 0.25 s.
            Assert.Equal(samples / (float)rate, clip.length, 4);
            var data = new float[4];
            clip.GetData(data, 0);
            // Samples are scaled by 1/32768, so 1000 becomes about 0.0305. The silent MP3 decodes
            // to zeros.
            float[] expected = channels == 2 ? new[] { 1000 / 32768f, -2000 / 32768f, 1000 / 32768f, -2000 / 32768f } : new float[4];
            Assert.Equal(expected, data);
        }

        [Fact]
        public void SoundsAreCachedUntilTheSceneChanges()
        {
            string folder = NewGame();
            // An empty name and a script name passed to GetSound both give the null clip. A
            // missing file gives null and a log line.
            Assert.Equal("S2U_NULLSOUND", SourceAudio.LoadSound("").name);
            Assert.Equal("S2U_NULLSOUND", SourceAudio.GetSound("Test.Single").name);
            Assert.Null(SourceAudio.GetSound("test/none.wav"));
            Assert.Contains(World.log, l => l.Contains("Couldn't find sound file test/none.wav"));

            SourceAudio.PrecacheSound("test/a.wav");
            AudioClip a = SourceAudio.GetSound("test/a.wav");
            // The clip is deleted after precaching, so both calls below must be served from the
            // cache.
            File.Delete(Path.Combine(folder, "hl2/sound/test/a.wav"));
            Assert.Same(a, SourceAudio.GetSound("test/a.wav"));
            Assert.Same(a, SourceAudio.LoadSound("test/a.wav"));

            Engine.scenes[0] = () => { };
            // A scene load empties the cache.
            Engine.LoadScene(0);
            Assert.Null(SourceAudio.GetSound("test/a.wav"));
        }

        [Fact]
        public void ManifestScriptsBecomeSoundScripts()
        {
            NewGame();
            SourceSoundScript single = SourceAudio.GetSoundScript("Test.Single");
            Assert.Equal((int)soundchannel_t.CHAN_WEAPON, single.m_iChannel);
            Assert.Equal((0.5f, 0f), (single.volume.start, single.volume.range));
            // The source pitch is later expected between 0.9 and 1.1, which is these values
            // divided by 100.
            Assert.Equal((90f, 20f), (single.pitch.start, single.pitch.range));
            Assert.Equal(new[] { SourceAudio.GetSound("test/a.wav") }, single.m_Waves);

            SourceSoundScript random = SourceAudio.GetSoundScript("Test.Random");
            Assert.True(random.m_useRandomSound);
            // Substring(5) strips the "test/" prefix from the clip names.
            Assert.Equal(new[] { "a.wav", "b.wav", "c.mp3" }, random.m_Waves.Select(c => c.name.Substring(5)));

            // A missing script comes back as an object with an empty name rather than null.
            Assert.Equal("", SourceAudio.GetSoundScript("Test.None").m_soundScriptName);
            Assert.Contains(World.log, l => l.Contains("SoundScript Test.None does not exist!"));
        }

        [Fact]
        public void ScriptsPlayAndPlayOneShotOnASource()
        {
            NewGame();
            AudioSource source = new GameObject("speaker").AddComponent<AudioSource>();
            SourceAudio.GetSoundScript("Test.Single").Play(source);
            Assert.Equal("test/a.wav", source.clip.name);
            Assert.Equal(0.5f, source.volume);
            Assert.InRange(source.pitch, 0.9f, 1.1f);
            Assert.True(source.isPlaying);

            SourceAudio.GetSoundScript("Test.Cycle").PlayOneShot(source);
            Assert.Equal("test/a.wav", source.clip.name);
            Assert.Equal(new[] { "[audio] speaker plays test/a.wav (0.25 s, volume 0.50)", "[audio] speaker plays one shot test/a.wav (0.25 s, volume 1.00)" }, World.audio);
        }

        [Fact]
        public void RandomWavesNeverRepeatAndPlainWavesCycle()
        {
            NewGame();
            SourceSoundScript random = SourceAudio.GetSoundScript("Test.Random");
            var picks = Enumerable.Range(0, 30).Select(_ => random.GetSound().name).ToList();
            // Over 30 picks no clip follows itself, and all three appear.
            Assert.All(picks.Zip(picks.Skip(1)), p => Assert.NotEqual(p.First, p.Second));
            Assert.Equal(3, picks.Distinct().Count());

            SourceSoundScript cycle = SourceAudio.GetSoundScript("Test.Cycle");
            Assert.Equal(new[] { "test/a.wav", "test/b.wav", "test/a.wav" }, Enumerable.Range(0, 3).Select(_ => cycle.GetSound().name));
        }

        [Theory]
        [InlineData("test/b.wav", soundchannel_t.CHAN_AUTO, "test/b.wav", 1f)]
        [InlineData("Test.Single", soundchannel_t.CHAN_WEAPON, "test/a.wav", 0.5f)]
        [InlineData("!HG_ALERT", soundchannel_t.CHAN_AUTO, "S2U_NULLSOUND", 1f)]
        public void EntitiesEmitFilesScriptsAndSentencesOnTheirChannels(string sound, soundchannel_t channel, string clip, float volume)
        {
            NewGame();
            var entity = World.Load<CBaseEntity>("classname", "info_target", "hammerid", "1");
            entity.EmitSound(sound);
            AudioSource source = entity.GetEmitChannel((int)channel);
            // Each channel gets its own child source named EMITTER_ plus the channel name.
            Assert.Equal(("EMITTER_" + channel, entity.transform, clip, volume), (source.name, source.transform.parent, source.clip.name, source.volume));
            Assert.True(source.isPlaying);
            // Emitting again on the same channel stops the clip that is already playing there.
            entity.EmitSound(sound);
            Assert.Contains($"[audio] EMITTER_{channel} stops {clip}", World.audio);
        }

        [Theory]
        [InlineData(360f, false, 60)]
        [InlineData(18f, false, 33)]
        [InlineData(0f, false, 0)]
        [InlineData(360f, true, 0)]
        public void SoundLevelFollowsRadius(float radius, bool everywhere, int level)
        {
            // The cast truncates the level. Radius 0, or a sound heard everywhere, gives level 0.
            Assert.Equal(level, (int)SourceAudio.ComputeSoundLevel(radius, everywhere));
        }

        [Fact]
        public void AmbientGenericLoopsFromStartAndTakesInputs()
        {
            NewGame();
            var parent = World.Load<CBaseEntity>("classname", "info_target", "targetname", "speaker", "origin", "64 0 0", "hammerid", "1");
            // Health 10 is full volume, as the Volume input of 5 later gives 0.5. Radius 100
            // becomes maxDistance in scene units, and SourceEntityName parents the sound to
            // speaker.
            var ambient = World.Load<ambient_generic>("classname", "ambient_generic", "message", "test/a.wav", "health", "10", "radius", "100", "spawnflags", "0", "SourceEntityName", "speaker", "hammerid", "2");
            AudioSource source = ambient.GetComponent<AudioSource>();
            Assert.Equal((true, 1f, 100f * SourceConfiguration.worldScale), (source.loop, source.spatialBlend, source.maxDistance));

            Engine.Run(1f);
            Assert.True(source.isPlaying);
            Assert.Same(parent.transform, ambient.transform.parent);
            Assert.Equal(parent.transform.position, ambient.transform.position);

            World.Send(ambient, "Volume", "5");
            Assert.Equal(0.5f, source.volume);
            ambient.AcceptInput("ToggleSound", null, null);
            Assert.False(source.isPlaying);
            ambient.AcceptInput("ToggleSound", null, null);
            Assert.True(source.isPlaying);
            ambient.AcceptInput("StopSound", null, null);
            Assert.False(source.isPlaying);
        }

        [Fact]
        public void AmbientGenericStartSilentEverywhereAndNotLooping()
        {
            NewGame();
            // Spawnflags 49 sets bits 1, 16 and 32. Together they give a sound that is not
            // looping, not spatial and silent at start.
            var ambient = World.Load<ambient_generic>("classname", "ambient_generic", "message", "Test.Cycle", "health", "10", "spawnflags", "49", "hammerid", "1");
            AudioSource source = ambient.GetComponent<AudioSource>();
            Engine.Run(0.1f);
            Assert.Equal((false, 0f, false), (source.loop, source.spatialBlend, source.isPlaying));

            ambient.AcceptInput("PlaySound", null, null);
            Assert.Equal("test/a.wav", source.clip.name);
            // A.wav lasts 0.25 s, so it is still playing at 0.2 s and over by 0.3 s because it
            // does not loop.
            Engine.Run(0.2f);
            Assert.True(source.isPlaying);
            Engine.Run(0.1f);
            Assert.False(source.isPlaying);
        }

        [Theory]
        [InlineData(20, "test/b.wav")]
        [InlineData(18, "doors/func_door_rotating/default_move.wav")]
        public void DoorsPrecacheTheirSounds(int bspVersion, string cached)
        {
            string folder = NewGame();
            // For version 18 the door loads this file path directly, so b.wav is copied there.
            File.Copy(Path.Combine(folder, "hl2/sound/test/b.wav"), Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "hl2/sound/doors/func_door_rotating")).FullName, "default_move.wav"));
            S2USettings.Inst.gameProfile.bspVersion = bspVersion;
            World.Load<func_door_rotating>("classname", "func_door_rotating", "distance", "90", "hammerid", "1");
            Assert.True(World.Field<Dictionary<string, AudioClip>>(SourceAudio.instance, "cachedSounds").ContainsKey(cached));
        }

        [Theory]
        [InlineData(1024 | 2048, true)]
        [InlineData(1024 | 2048 | 4096, false)]
        public void LockedDoorPlaysItsLockedSoundWhenUsedOrTouchedAndUnlockedItsUnlockedSound(int spawnflags, bool heard)
        {
            // With 1024 | 2048 the locked sound plays on Use and on Touch. Adding 4096 silences
            // both.
            NewGame();
            var door = World.Load<func_door_rotating>("classname", "func_door_rotating", "distance", "90", "spawnflags", spawnflags.ToString(), "locked_sound", "test/a.wav", "unlocked_sound", "test/b.wav", "hammerid", "1");
            Engine.Step();
            door.Use();
            Assert.Equal(heard, door.GetComponent<AudioSource>().isPlaying);
            door.Touch(World.Load<SourcePlayer>("classname", "player"));
            World.Send(door, "Unlock");
            door.Use();
            // Use and Touch while locked each play a.wav once, and after Unlock the next Use plays
            // b.wav.
            Assert.Equal(heard ? 2 : 0, World.audio.Count(l => l.EndsWith("plays one shot test/a.wav (0.25 s, volume 1.00)")));
            Assert.Equal(heard, World.audio.Any(l => l.EndsWith("plays one shot test/b.wav (0.50 s, volume 1.00)")));
        }
    }
}
