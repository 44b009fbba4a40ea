/*
 * Drives scene 0 of the example game over one shared game folder and checks its behaviour one job
 * per test. Each test calls Play (or PlayArmed) to reset static game state and load the scene. It
 * then moves time forward with Engine.Run or Engine.Step, and sends input through Program.Command
 * or entity inputs through Fire. Finally it asserts on scene objects, on static flags, and on the
 * text lines gathered in World.log and World.audio. Later steps often depend on the earlier
 * timings, so the times in each test add up to the moment being checked.
 */
using System.Linq;
using Amongolo;
using S2U;
using UnityEngine;
using UnityEngine.AI;
using UnityStandardAssets.Characters.FirstPerson;
using Xunit;

namespace Tests
{
    /// <summary>The game's jobs, each seen in scene 0 as the example builds it over the example's game folder.</summary>
    public class GameTests
    {
        /// <summary>
        /// Static, so every test in this class shares one folder: the game files are written only
        /// on the first Play, and files a test adds later, such as other.bsp, stay there for the
        /// tests that follow.
        /// </summary>
        static string folder;

        /// <summary>
        /// Expression-bodied, so it is looked up again on every access; after a scene reload it
        /// gives the new player rather than a reference held from before.
        /// </summary>
        static AmongoloPlayer Player => (AmongoloPlayer)SourcePlayer.PlayerByIndex(0);
        /// <summary>
        /// Goes through Player on each access, so it follows the current player's shotgun.
        /// </summary>
        static Shotgun Gun => Player.shotgunWep;
        static GameObject Find(string name) => Engine.FindAny(name);
        /// <summary>
        /// Looked up by name on each access; if zombie1 is not found, the GetComponent call on a
        /// null result throws.
        /// </summary>
        static Zombie Zombie1 => Find("zombie1").GetComponent<Zombie>();

        /// <summary>Plays scene 0 over a fresh copy of the example's game folder.</summary>
        static void Play()
        {
            // The folder is written once; later calls skip straight to World.New with the same
            // path.
            if (folder == null)
            {
                folder = World.TempFolder();
                GameFolder.Write(folder);
            }
            World.New(folder);
            // These statics outlive a scene, so one test's values would leak into the next; for
            // example, the death test sets creepyTVSequence to true and the CleanEvil test leaves
            // Amogal.mobile set.
            SourceConfiguration.settingsLoaded = false;
            GameManager.creepyTVSequence = false;
            Amogal.mobile = false;
            // The cached sound scripts are dropped only when the cache has no Amongal.Angry entry,
            // so a cache built without the game's scripts is not reused.
            if (!SourceAudio.m_soundScripts.ContainsKey("Amongal.Angry"))
                World.ForgetSoundScripts();
            // Called only after the statics above are reset, so the scene starts from those
            // values.
            Scene0.Play(folder, "amongolo");
        }

        /// <summary>
        /// The optional value is for inputs that take a parameter, such as the duration string
        /// "1.5" given to DoTvStatic; targets like "!player" are passed on unchanged to the name
        /// lookup.
        /// </summary>
        static void Fire(string target, string input, string value = null) => World.Send(SourceEntitySystem.FindEntityByName(null, target), input, value);

        /// <summary>Plays until the fade has cleared and the player is enabled, standing before zombie1.</summary>
        static void PlayArmed()
        {
            Play();
            // At 3.6 s the fade has reached alpha 0 and the weapon is enabled, as the fade test
            // checks at 0.6 + 3 s.
            Engine.Run(3.6f);
            // Puts the player at z 9, facing zombie1 at z 14; the shots then land at (4.00, 1.60,
            // 13.60).
            Player.transform.position = new Vector3(4, 1, 9);
        }

        [Fact]
        public void TheMapsTriggersRunTheGameInputs()
        {
            Play();
            Engine.Run(3.6f);
            // Walking forward for 1.3 s after the fade reaches the map trigger that starts the
            // creepy TV sequence and keeps the gun disabled.
            Program.Command("axis Vertical 1");
            Engine.Run(1.3f);
            Program.Command("axis Vertical 0");
            Assert.True(GameManager.creepyTVSequence);
            Assert.False(Gun.enabled);
            // After a further 6.7 s Amogal is loose, the run text shows, the gun is back, and the
            // escape music plays.
            Engine.Run(6.7f);
            Assert.NotNull(Object.FindObjectOfType<Amogal>());
            Assert.True(AmongoloUI.inst.runText.enabled && Gun.enabled);
            Assert.True(Find("escapemusic").GetComponent<AudioSource>().isPlaying);

            Program.Command("axis Vertical 1");
            // Walking on for 4.4 s reaches the trigger that clears the zombies and Amogal, hides
            // the run text, stops the music, and lowers the gun.
            Engine.Run(4.4f);
            Assert.Empty(Object.FindObjectsOfType<Zombie>());
            Assert.Null(Object.FindObjectOfType<Amogal>());
            Assert.False(AmongoloUI.inst.runText.enabled || Find("escapemusic").GetComponent<AudioSource>().isPlaying);
            Assert.Equal("a_idle_to_lowered", Gun.wepAnimator.currentState);
        }

        [Fact]
        public void FadeClearsThenThePlayerMoves()
        {
            Play();
            Engine.Run(0.6f);
            UnityEngine.UI.Image fade = AmongoloUI.inst.blackFade;
            // At 0.6 s the fade is still nearly opaque and the controller is off, but the navmesh
            // on gm has already been built.
            Assert.InRange(fade.canvasAlpha, 0.9f, 0.99f);
            Assert.False(Player.GetComponent<FirstPersonController>().enabled);
            Assert.Contains("[navmesh] built on gm", World.log);
            Assert.True(Find("gm").GetComponents<NavMeshSurface>().Last().built);

            Engine.Run(3f);
            Assert.Equal(0f, fade.canvasAlpha);
            Assert.True(Gun.enabled && Gun.GetComponent<WeaponSwaying>().enabled);
            // The axis stays at 1 during the one-second wait, and the walk ends with z between 4.9
            // and 5.1.
            Program.Command("axis Vertical 1");
            Program.Command("wait 1");
            Assert.InRange(Player.transform.position.z, 4.9f, 5.1f);
        }

        [Fact]
        public void TvStaticShowsForItsTime()
        {
            Play();
            Engine.Run(0.2f);
            Assert.False(Find("tv/static").activeSelf);
            // The value is the duration: static shows 0.1 s later and is gone 1.5 s after that.
            Fire("gm", "DoTvStatic", "1.5");
            Engine.Run(0.1f);
            Assert.True(Find("tv/static").activeSelf);
            Engine.Run(1.5f);
            Assert.False(Find("tv/static").activeSelf);
        }

        [Fact]
        public void MusicInputsPlayAndStopTheMusic()
        {
            Play();
            Engine.Run(0.2f);
            Fire("gm", "PlayEscapeMusic");
            // Both tracks can play at once, and stopping the escape music leaves the Samuel music
            // playing.
            Fire("gm", "PlaySamuelMusic");
            Engine.Run(1f);
            Assert.True(Find("escapemusic").GetComponent<AudioSource>().isPlaying);
            Assert.True(Find("samuelmusic").GetComponent<AudioSource>().isPlaying);
            Fire("gm", "StopEscapeMusic");
            Assert.False(Find("escapemusic").GetComponent<AudioSource>().isPlaying);
            // The stop is also logged as a line in World.audio.
            Assert.Contains("[audio] escapemusic stops escape_theme", World.audio);
        }

        [Fact]
        public void CreepyTvSequenceHaltsZombiesUntilAmogalIsUncaged()
        {
            Play();
            Engine.Run(0.1f);
            // Places the player 5 units from zombie1 so that it alerts, which the zombie_alert
            // sound confirms.
            Player.transform.position = new Vector3(4, 1, 9);
            Fire("gm", "StartCreepyTVSequence");
            Engine.Run(1f);
            Assert.Contains(World.audio, a => a.Contains("plays npc/zombie/zombie_alert"));
            // While the sequence runs the alerted zombie stays exactly at z 14 instead of chasing.
            Assert.Equal(14f, Zombie1.transform.position.z, 2);

            Fire("gm", "UncageAmongal");
            Engine.Run(1f);
            Assert.False(GameManager.creepyTVSequence);
            Assert.True(Player.GetComponent<FirstPersonController>().enabled);
            // Once Amogal is uncaged the sequence flag clears, the controller is back, and the
            // zombie moves in past z 12.5.
            Assert.True(Zombie1.transform.position.z < 12.5f);
            Amogal amogal = Object.FindObjectOfType<Amogal>();
            // Amogal appears at z = -120 × 0.0254 = -3.048, turned 180 degrees about y.
            Assert.Equal(new Vector3(0, 0, -120 * 0.0254f), amogal.transform.position);
            Assert.Equal(180f, amogal.transform.eulerAngles.y, 2);
        }

        [Fact]
        public void CleanEvilRemovesZombiesAndAmogal()
        {
            Play();
            Engine.Run(0.1f);
            Fire("gm", "UncageAmongal");
            // Three seconds is past the moment Amogal becomes mobile; the Amogal test shows it is
            // still immobile at 2 s and mobile at 3 s.
            Engine.Run(3f);
            Assert.True(Amogal.mobile);
            Fire("gm", "CleanEvil");
            // A single step is enough for CleanEvil to remove every zombie and Amogal and to clear
            // the mobile flag.
            Engine.Step();
            Assert.Empty(Object.FindObjectsOfType<Zombie>());
            Assert.Null(Object.FindObjectOfType<Amogal>());
            Assert.False(Amogal.mobile);
        }

        [Fact]
        public void ToggleRunTextAndAdjustAmbientLight()
        {
            Play();
            // The ambient light is not black right after loading, but it is black within 0.3 s.
            Assert.NotEqual(Color.black, RenderSettings.ambientLight);
            Engine.Run(0.3f);
            Assert.Equal(Color.black, RenderSettings.ambientLight);
            // Each ToggleRunText flips the run text, so two calls return it to hidden.
            Fire("gm", "ToggleRunText");
            Assert.True(AmongoloUI.inst.runText.enabled);
            Fire("gm", "ToggleRunText");
            Assert.False(AmongoloUI.inst.runText.enabled);
        }

        [Fact]
        public void WhenThePlayerIsGoneStaticShowsAndSceneZeroLoadsAgain()
        {
            Play();
            Engine.Run(0.2f);
            var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            // Set true only so the test can see that losing the player clears it.
            GameManager.creepyTVSequence = true;
            Object.Destroy(Player.gameObject);
            Engine.Run(0.1f);
            Assert.True(Find("tv/static").activeSelf);
            Assert.True(Find("Camera").GetComponent<AudioListener>().enabled);
            Assert.False(GameManager.creepyTVSequence);
            // After 3.4 s in all the same scene is still active; by 7.1 s scene 0 has loaded again
            // with a new player, and the fallback camera's listener is off once more.
            Engine.Run(3.3f);
            Assert.Equal(scene, UnityEngine.SceneManagement.SceneManager.GetActiveScene());
            Engine.Run(3.7f);
            Assert.NotEqual(scene, UnityEngine.SceneManagement.SceneManager.GetActiveScene());
            Assert.NotNull(Player);
            Assert.False(Find("Camera").GetComponent<AudioListener>().enabled);
        }

        [Fact]
        public void PlayerInputsLowerAndRaiseTheWeapon()
        {
            PlayArmed();
            Animator animator = Gun.wepAnimator;
            Fire("!player", "DisableWeapon");
            Assert.False(Gun.enabled);
            Assert.Equal("a_idle_to_lowered", animator.currentState);
            Fire("!player", "EnableWeapon");
            Assert.True(Gun.enabled);
            Assert.Equal("a_lowered_to_idle", animator.currentState);
            // PlayHolsterAnim only plays the lowering clip, so unlike DisableWeapon it leaves the
            // gun enabled.
            Fire("!player", "PlayHolsterAnim");
            Assert.True(Gun.enabled);
            Assert.Equal("a_idle_to_lowered", animator.currentState);
        }

        [Fact]
        public void HudShowsThreeDigitsInTheLowColourAtOrUnderTheLimit()
        {
            Play();
            Engine.Run(0.1f);
            // Health 25 shows as "blank 2 5" in the low colour, red. The clip shows its full 8
            // with two leading blanks in the normal orange, and 123 reserve shells fill all three
            // digits.
            Player.health = 25;
            Gun.ammoShells = 123;
            Engine.Step();
            // Each digit is read from its sprite name with the first six characters cut off.
            string Digits(string hud) => string.Join(" ", Find("HUD/" + hud).GetComponent<DigitHUD>().digits.Select(d => d.sprite.name.Substring(6)));
            Assert.Equal("blank 2 5", Digits("health"));
            Assert.Equal("blank blank 8", Digits("ammo"));
            Assert.Equal("1 2 3", Digits("reserve"));
            Assert.Equal(Color.red, Find("HUD/health/digit0").GetComponent<UnityEngine.UI.Image>().color);
            Assert.Equal(new Color(1f, 0.8f, 0.2f), Find("HUD/ammo/digit2").GetComponent<UnityEngine.UI.Image>().color);
        }

        [Theory]
        [InlineData("mouse 0", "a_fire", 7, 100, 0.9f)]
        [InlineData("mouse 1", "a_altfire", 6, 75, 1.2f)]
        public void ShotgunHurtsTheEntityUnderTheCrosshair(string button, string clip, int shells, int health, float pumped)
        {
            PlayArmed();
            Program.Command(button);
            Engine.Step();
            Assert.Equal(clip, Gun.wepAnimator.currentState);
            Assert.Equal(shells, Gun.ammoClip);
            Assert.Equal(health, Zombie1.health);
            // Either shot emits 5 blood particles at the hit point on the zombie in front.
            Assert.Equal(5, Find("Blood").GetComponent<ParticleSystem>().particleCount);
            Assert.Contains("[particles] Blood emits 5 at (4.00, 1.60, 13.60)", World.log);
            Assert.False(Gun.canAttack);
            Engine.Run(pumped);
            Assert.True(Gun.canAttack);
            Assert.Contains(World.audio, a => a.Contains("plays one shot weapons/shotgun/shotgun_cock.wav"));
        }

        [Fact]
        public void ReloadLoopsShellsIntoTheClipUntilFull()
        {
            PlayArmed();
            // With 5 of 8 in the clip, three shells load within 2.7 s, one reload sound each, and
            // the reserve falls from 20 to 17.
            Gun.ammoClip = 5;
            Program.Command("key R");
            Engine.Run(2.5f);
            Assert.True(Gun.reloading);
            Assert.Equal(3, World.audio.Count(a => a.Contains("plays one shot weapons/shotgun/shotgun_reload")));
            Engine.Run(0.2f);
            Assert.Equal((8, 17), (Gun.ammoClip, Gun.ammoShells));
            Assert.True(Gun.canAttack && !Gun.reloading);
        }

        [Fact]
        public void EmptyClipReloadsByItself()
        {
            PlayArmed();
            // Firing the last shell starts a1_reload1 by itself within 0.85 s. A full refill of 8
            // leaves 20 − 8 = 12 in reserve.
            Gun.ammoClip = 1;
            Program.Command("mouse 0");
            Engine.Run(0.85f);
            Assert.Equal("a_reload1", Gun.wepAnimator.currentState);
            Engine.Run(5f);
            Assert.Equal((8, 12), (Gun.ammoClip, Gun.ammoShells));
        }

        [Fact]
        public void ClickingAfterEightTenthsOfASecondCancelsTheReload()
        {
            PlayArmed();
            Gun.ammoClip = 2;
            Program.Command("key R");
            Engine.Run(0.5f);
            // A click 0.5 s into the reload does not stop it, since the gun is still reloading at
            // 1.0 s. The click after that cancels it with two shells loaded: 4 in the clip and 18
            // in reserve.
            Program.Command("mouse 0");
            Engine.Run(0.5f);
            Assert.True(Gun.reloading);
            Program.Command("mouse 0");
            Engine.Run(1.2f);
            Assert.Equal((4, 18), (Gun.ammoClip, Gun.ammoShells));
            Assert.False(Gun.reloading);
        }

        [Fact]
        public void WeaponSwaysWithTheMouseAndEasesBackToRest()
        {
            PlayArmed();
            // Each frame sends mouse X 5 and then steps once.
            void Sway(int frames) { for (int i = 0; i < frames; i++) { Program.Command("axis Mouse X 5"); Engine.Step(); } }
            Sway(1);
            // One frame moves the gun to x -0.036; 50 frames settle at -0.3, and without input it
            // returns to 0 within 1 s.
            Assert.Equal(-0.036f, Gun.transform.localPosition.x, 3);
            Sway(49);
            Assert.Equal(-0.3f, Gun.transform.localPosition.x, 2);
            Engine.Run(1f);
            Assert.Equal(0f, Gun.transform.localPosition.x, 2);

            // Lowered while swayed, the weapon keeps the rest it started with.
            Sway(10);
            WeaponSwaying sway = Gun.GetComponent<WeaponSwaying>();
            sway.enabled = false;
            sway.enabled = true;
            Engine.Run(1f);
            Assert.Equal(0f, Gun.transform.localPosition.x, 2);
        }

        [Fact]
        public void ZombieSeesChasesAndClawsThePlayer()
        {
            // At z 9 the player is seen within 1 s and zombie1 starts walking; 2.6 s later it
            // claws once, leaving the player at health 90.
            Play();
            Engine.Run(0.1f);
            Player.transform.position = new Vector3(4, 1, 9);
            Engine.Run(1f);
            Assert.True(World.Field<bool>(Zombie1, "isAlert"));
            Assert.True(Zombie1.GetComponent<Animator>().GetBool("walking"));
            Engine.Run(2.6f);
            Assert.StartsWith("Claw", Zombie1.GetComponent<Animator>().currentState);
            Assert.Single(World.audio, a => a.Contains("plays one shot npc/zombie/claw_strike1.wav"));
            Assert.Equal(90f, Player.health);
        }

        [Fact]
        public void ZombieCriesInPainDiesAndRisesNearThePlayerWhileAmogalIsLoose()
        {
            Play();
            Engine.Run(0.1f);
            // 100 damage only hurts zombie1 and makes it cry out; 25 more, 125 in all, kills it
            // and disables its box collider.
            Zombie1.TakeDamage(new CTakeDamageInfo(null, null, 100, 2));
            Assert.Contains(World.audio, a => a.Contains("plays npc/zombie/zombie_pain"));
            Zombie1.TakeDamage(new CTakeDamageInfo(null, null, 25, 2));
            Assert.Equal(2, World.audio.Count(a => a.Contains("plays npc/zombie/zombie_pain")));
            Assert.Equal("Die", Zombie1.GetComponent<Animator>().currentState);
            Assert.False(Zombie1.GetComponent<BoxCollider>().enabled);
            // One hit kills an unalerted zombie too, and it rises as well.
            Zombie zombie3 = Find("zombie3").GetComponent<Zombie>();
            zombie3.TakeDamage(new CTakeDamageInfo(null, null, 125, 2));

            // Zombies rise only while Amogal is loose; 0.5 s later zombie1 is still dead.
            Amogal.mobile = true;
            Engine.Run(0.5f);
            Assert.Equal("Die", Zombie1.GetComponent<Animator>().currentState);
            // Moving the player to z 16, near zombie1, and waiting 3 s brings both zombies back,
            // with zombie1's navmesh agent on and its health restored to 125.
            Player.transform.position = new Vector3(4, 1, 16);
            Engine.Run(3f);
            Assert.True(Zombie1.isAlive && Zombie1.GetComponent<NavMeshAgent>().enabled && zombie3.isAlive);
            Assert.Equal(125f, Zombie1.health);
        }

        [Fact]
        public void AmogalLoopsItsMusicChasesAfterEndMoveAndKillsOnTouch()
        {
            Play();
            Engine.Run(0.1f);
            Fire("gm", "UncageAmongal");
            Engine.Run(2f);
            Amogal amogal = Object.FindObjectOfType<Amogal>();
            // By 2 s the angry sound loops on the static channel, while Amogal still stands at
            // -3.048 and is not yet mobile.
            Assert.Contains("[audio] EMITTER_CHAN_STATIC plays amongolo/amogal_angry.wav (3.00 s, loop, volume 1.00)", World.audio);
            Assert.False(Amogal.mobile);
            Assert.Equal(-120 * 0.0254f, amogal.transform.position.z, 3);
            Engine.Run(1f);
            // By 3 s it is mobile and has moved past z -2.5, and by 6 s its touch has removed the
            // player.
            Assert.True(Amogal.mobile && amogal.transform.position.z > -2.5f);
            Engine.Run(3f);
            Assert.Null(Player);
            // Destroying Amogal clears the static mobile flag after one step.
            Object.Destroy(amogal.gameObject);
            Engine.Step();
            Assert.False(Amogal.mobile);
        }

        [Fact]
        public void SamuelFollowsAfterTriggerAndKillsOnTouch()
        {
            Play();
            Engine.Run(0.1f);
            // With the player at z 27, samuel stays at z 32 until its Trigger input, and it
            // catches the player within 2 s.
            Player.transform.position = new Vector3(0, 1, 27);
            Engine.Run(1f);
            Assert.Equal(32f, Find("samuel").transform.position.z);
            Fire("samuel", "Trigger");
            Engine.Run(2f);
            Assert.Null(Player);
        }

        [Fact]
        public void TvVideoPlaysOnTheTvThenFiresOnVideoEndedAndGoes()
        {
            Play();
            Engine.Run(0.1f);
            Fire("tvvideo", "PlayVideo");
            // The video is drawn on the tv object; after 5.1 s its entity is removed and static
            // shows, and 1.6 s later Amogal is present.
            Assert.Contains(World.audio, a => a.StartsWith("[video] tvvideo plays") && a.EndsWith("amogal_tape.mp4 on tv"));
            Engine.Run(5.1f);
            Assert.Null(SourceEntitySystem.FindEntityByName(null, "tvvideo"));
            Assert.True(Find("tv/static").activeSelf);
            Engine.Run(1.6f);
            Assert.NotNull(Object.FindObjectOfType<Amogal>());
        }

        [Fact]
        public void NearPlaneVideoHidesTheViewModelThenRemovesTheCamera()
        {
            Play();
            Engine.Run(0.1f);
            Fire("endvideo", "PlayVideo");
            // The view-model camera is hidden at once. The video then plays on the near plane of
            // FirstPersonCharacter, whose camera is removed after 5.1 s, once the Samuel music has
            // started.
            Assert.False(Find("FPSController/FirstPersonCharacter/viewModelCamera").activeSelf);
            Assert.Contains(World.audio, a => a.StartsWith("[video] endvideo plays") && a.EndsWith("samuel.mp4 CameraNearPlane of FirstPersonCharacter"));
            Engine.Run(5.1f);
            Assert.Null(Find("FPSController/FirstPersonCharacter").GetComponent<Camera>());
            Assert.Null(SourceEntitySystem.FindEntityByName(null, "endvideo"));
            Assert.True(Find("samuelmusic").GetComponent<AudioSource>().isPlaying);
        }

        [Fact]
        public void AddedWaterTriggerIsSeenByTheCameraAndTheInspectorShowsIt()
        {
            Play();
            Engine.Run(0.1f);
            // Adding several components under the same name builds them on one pool object, which
            // Inspect then lists together.
            Program.Command("add Water name=pool position=0,0,20");
            Program.Command("add BoxCollider name=pool isTrigger=true size=4,4,4");
            Program.Command("add Ladder name=pool");
            CameraWaterCheck check = Find("FPSController/FirstPersonCharacter").GetComponent<CameraWaterCheck>();
            Engine.Step();
            // The check is read after a step each time the player moves; it is true only while the
            // player stands inside the 4-unit trigger at z 20.
            Assert.False(check.IsUnderwater());
            Player.transform.position = new Vector3(0, 1, 20);
            Engine.Step();
            Assert.True(check.IsUnderwater());
            Player.transform.position = new Vector3(0, 1, 0);
            Engine.Step();
            Assert.False(check.IsUnderwater());
            string shown = Program.Inspect("pool");
            Assert.Contains("  Water\n", shown);
            Assert.Contains("  Ladder\n", shown);
            // Inspect indents components by two spaces and fields by four, with vectors given to
            // two decimals.
            Assert.Contains("    size = (4.00, 4.00, 4.00)\n", shown);
        }

        [Fact]
        public void AddSetsFieldsBeforeTheComponentWakesWithNestedSettingsAndTextures()
        {
            Play();
            Engine.Run(0.1f);
            // Writes one 64-unit model and one prop into the shared folder's hl2/maps as
            // other.bsp, with a one-pixel lightmap texture beside it.
            new BspWriter().Model(0, 0, 0, 64, 64, 64).Prop("models/crate.mdl", new float[3]).Write(System.IO.Path.Combine(folder, "hl2", "maps", "other.bsp"));
            VtfWriter.Save(folder, "materials/other_lightmap.vtf", VtfWriter.Rgba(1, 1, 10, 20, 30, 255));
            // The unknown nested field nosuch makes the whole add fail, so no Map2 exists
            // afterwards.
            Program.Command("add SourceBSPLoader name=Map2 loadSettings.mapName=other loadSettings.loadProps=false loadSettings.nosuch=1");
            Assert.Null(Find("Map2"));
            // With loadProps false the props node stays empty; the model's mesh takes lightmap
            // index 0 from the LoadLightmap added two lines later.
            Program.Command("add SourceBSPLoader name=Map2 loadSettings.mapName=other loadSettings.loadProps=false");
            Program.Command("add ParticleSystemRenderer name=Blood");
            // Blood receives its renderer in one add and its material in a second, and the
            // particle material is then named wall.
            Program.Command("add ParticleSystemSourceMaterial name=Blood materialName=amongolo/wall");
            Engine.Step();
            Program.Command("add LoadLightmap lightmapcolor=other_lightmap.vtf");
            Engine.Step();
            Assert.Equal("wall", Find("Blood").GetComponent<ParticleSystemRenderer>().material.name);
            Assert.Equal(0, Find("other/props").transform.childCount);
            Assert.Equal(0, Find("other/models/*0/*0 mesh").GetComponent<MeshRenderer>().lightmapIndex);
            Assert.Equal("other_lightmap", LightmapSettings.lightmaps[0].lightmapColor.name);
        }
    }
}
