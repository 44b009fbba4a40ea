// The game's scene 0 as its scene file holds it, built by the example in place of the engine's scene
// loader: the settings, the map loader, the player rig, the cameras, the TV, the music, the blood
// particles, the HUD, the zombies and Samuel, and the assets the scene uses (the amogal prefab, the
// clips' lengths and animation events, the music clips and digit sprites).
using System.Linq;
using System.Reflection;
using S2U;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityStandardAssets.Characters.FirstPerson;

namespace Amongolo
{
    /// <summary>
    /// Builds scene 0 in code. Play stores the game folder and map name, registers Build as the
    /// engine's scene 0 and loads it. Build, run for that scene, reads both fields when it makes
    /// the settings object and the map loader. It then makes the player rig, cameras, TV, music
    /// sources, blood particles, HUD and characters through small helpers. Obj creates and places
    /// every object. Npc and Zombie stack clip states onto one animator through State, and the
    /// amogal prefab is registered with Resources once, before everything else.
    /// </summary>
    public static class Scene0
    {
        /// <summary>The folder that holds the game folders (the profile's editor path).</summary>
        public static string gameFolder = "";
        public static string mapName = "amongolo";

        /// <summary>Plays scene 0 as the editor's play mode does: registers its builder and loads it.</summary>
        public static void Play(string gameFolder, string mapName)
        {
            // Play stands in for the editor's play mode, so the editor flag is set first.
            Application.isEditor = true;
            Scene0.gameFolder = gameFolder;
            Scene0.mapName = mapName;
            // The builder has to be registered before LoadScene(0) asks for scene 0.
            Engine.scenes[0] = Build;
            Engine.LoadScene(0);
        }

        public static void Build()
        {
            // Build may run more than once; the lookup keeps the prefab from being registered
            // again.
            if (Resources.Load<GameObject>("amogal") == null)
            {
                Resources.Add("amogal", AmogalPrefab());
            }

            // The scene's lighting settings.
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
            RenderSettings.ambientLight = new Color(0.35f, 0.35f, 0.4f);

            // The profile's mod matches GameFolder.Mod, and editorPath is the folder holding the
            // game folders.
            Obj("S2USettings").AddComponent<S2USettings>().gameProfile = new SourceGameProfile { game = "hl2", mod = "amongolo", editorPath = gameFolder };
            Obj("Map").AddComponent<SourceBSPLoader>().loadSettings = new BSPLoadSettings { mapName = mapName };

            // The player rig: controller and player entity, the eyes with the view model camera and the shotgun.
            GameObject player = Obj("FPSController", new Vector3(0, 1, 0));
            // The rig is put on the entity layer and tagged Player; its eyes are 0.6 above the
            // rig's height of 1, so 1.6 up.
            player.layer = SourceEngine.entityLayer;
            player.tag = "Player";
            CharacterController body = player.AddComponent<CharacterController>();
            body.height = 1.8f;
            body.radius = 0.3f;
            // The controller is added but switched off.
            player.AddComponent<FirstPersonController>().enabled = false;
            player.AddComponent<AmongoloPlayer>().className = "player";

            GameObject eyes = Obj("FirstPersonCharacter", new Vector3(0, 0.6f, 0), player);
            eyes.tag = "MainCamera";
            eyes.AddComponent<Camera>();
            eyes.AddComponent<AudioListener>();
            // The head is a small trigger sphere, so it does not collide with anything.
            SphereCollider head = eyes.AddComponent<SphereCollider>();
            head.radius = 0.1f;
            head.isTrigger = true;
            eyes.AddComponent<CameraWaterCheck>();

            // Depth 1 draws this camera after the eye camera. Clearing only depth keeps the eye
            // camera's image beneath the view model.
            Camera viewModel = Obj("viewModelCamera", Vector3.zero, eyes).AddComponent<Camera>();
            viewModel.depth = 1;
            viewModel.fieldOfView = 54;
            viewModel.clearFlags = CameraClearFlags.Depth;

            // At the eyes: the model's own offset places it, so the sway's rest position is zero.
            GameObject gun = Obj("Shotgun", Vector3.zero, eyes);
            ShotgunClips(gun.AddComponent<Animator>());
            gun.AddComponent<AudioSource>().playOnAwake = false;
            gun.AddComponent<WeaponSwaying>().enabled = false;
            Shotgun shotgun = gun.AddComponent<Shotgun>();
            shotgun.enabled = false;
            // damage is a non-public instance field, so reflection is the only way to set it to 25
            // from here.
            typeof(Shotgun).GetField("damage", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(shotgun, 25);

            // The scene's own camera; its listener is switched on when the player is gone.
            GameObject sceneCamera = Obj("Camera", new Vector3(0, 3, -3));
            // Depth −1 puts this camera below the eye camera in draw order.
            sceneCamera.AddComponent<Camera>().depth = -1;
            sceneCamera.AddComponent<AudioListener>().enabled = false;

            // The object is named "tv" because the tvvideo entity's renderertarget key names it.
            GameObject tv = Obj("tv", new Vector3(0, 1, 8));
            tv.AddComponent<MeshFilter>();
            tv.AddComponent<MeshRenderer>();
            tv.AddComponent<AudioSource>().playOnAwake = false;
            GameObject tvStatic = Obj("static", Vector3.zero, tv);
            tvStatic.AddComponent<MeshRenderer>();
            AudioSource noise = tvStatic.AddComponent<AudioSource>();
            // The static noise is a 2-second clip, looping.
            noise.clip = Clip("tv_static", 2);
            noise.loop = true;

            // Each music object holds a looping clip that only starts when played.
            Music("samuelmusic", "samuel_theme", 30);
            Music("escapemusic", "escape_theme", 40);
            Obj("Blood").AddComponent<ParticleSystem>();

            GameObject hud = Obj("HUD");
            hud.AddComponent<Canvas>();
            AmongoloUI ui = hud.AddComponent<AmongoloUI>();
            // Eleven sprites, with digit_0 to digit_9 at indices 0–9 and digit_blank at index 10.
            Sprite[] sprites = Enumerable.Range(0, 11).Select(i => new Sprite { name = i < 10 ? "digit_" + i : "digit_blank" }).ToArray();
            // Each counter has its own low limit: 25 for health, 2 for ammo and 4 for reserve.
            ui.healthDigits = Digits("health", hud, sprites, 25);
            ui.ammoDigits = Digits("ammo", hud, sprites, 2);
            ui.ammoReserveDigits = Digits("reserve", hud, sprites, 4);
            ui.blackFade = Obj("blackFade", Vector3.zero, hud).AddComponent<Image>();
            ui.blackFade.color = Color.black;
            // "RUN" sits 200 above the canvas centre and starts hidden.
            ui.runText = Obj("runText", new Vector3(0, 200, 0), hud).AddComponent<Text>();
            ui.runText.text = "RUN";
            ui.runText.fontSize = 48;
            ui.runText.enabled = false;

            // Three zombies stand between the spawn and Samuel at z 14, 17 and 21.
            Zombie("zombie1", new Vector3(4, 0, 14));
            Zombie("zombie2", new Vector3(-4, 0, 17));
            Zombie("zombie3", new Vector3(3, 0, 21));

            // Samuel walks at 3 with no stopping distance. Its targetName "samuel" is what the end
            // video's "samuel,Trigger" output names.
            GameObject samuel = Npc("samuel", new Vector3(0, 0, 32), 3f, 0f);
            samuel.AddComponent<Samuel>().targetName = "samuel";
        }

        static GameObject Obj(string name, Vector3 position = default, GameObject parent = null)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                // worldPositionStays false means position below is relative to the parent; without
                // a parent it is a world position.
                go.transform.SetParent(parent.transform, false);
            }
            go.transform.localPosition = position;
            return go;
        }

        /// <summary>
        /// The clip is mono at 8000 Hz, so 30 seconds is 240,000 samples.
        /// </summary>
        static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 8000), 1, 8000, false);

        static void Music(string name, string clip, float seconds)
        {
            AudioSource music = Obj(name).AddComponent<AudioSource>();
            music.clip = Clip(clip, seconds);
            music.loop = true;
            music.playOnAwake = false;
        }

        static DigitHUD Digits(string name, GameObject hud, Sprite[] sprites, int lowLimit)
        {
            GameObject go = Obj(name, Vector3.zero, hud);
            // Each counter takes the shared sprites, yellow as its normal colour and red as its
            // low colour.
            DigitHUD digits = go.AddComponent<DigitHUD>();
            digits.theDigits = sprites;
            digits.lowLimit = lowLimit;
            digits.normalColor = new Color(1f, 0.8f, 0.2f);
            digits.lowColor = Color.red;
            // Three digit images 24 apart, from left to right.
            digits.digits = Enumerable.Range(0, 3).Select(i => Obj("digit" + i, new Vector3(i * 24, 0, 0), go).AddComponent<Image>()).ToArray();
            return digits;
        }

        /// <summary>A walking character on the entity layer: box, navigation agent, animator with idle and walk.</summary>
        static GameObject Npc(string name, Vector3 position, float speed, float stoppingDistance)
        {
            GameObject go = Obj(name, position);
            go.layer = SourceEngine.entityLayer;
            // The box is 0.8 wide and 2 tall, centred 1 up, so it stands on the object's origin.
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.center = new Vector3(0, 1, 0);
            box.size = new Vector3(0.8f, 2, 0.8f);
            NavMeshAgent agent = go.AddComponent<NavMeshAgent>();
            agent.speed = speed;
            agent.stoppingDistance = stoppingDistance;
            Animator animator = go.AddComponent<Animator>();
            State(animator, "Idle", 2f);
            State(animator, "Walk", 1f);
            // Idle is the default state for both NPCs and zombies.
            animator.defaultState = "Idle";
            go.AddComponent<AudioSource>().playOnAwake = false;
            return go;
        }

        static void Zombie(string name, Vector3 position)
        {
            // Zombies walk at 2 and stop 1 short of their target. Their states are added to the
            // Idle and Walk states Npc already made.
            GameObject go = Npc(name, position, 2f, 1f);
            Animator animator = go.GetComponent<Animator>();
            // AttackFrame fires partway through each claw, and EndAttack fires at the clip's end.
            State(animator, "Claw1", 1f, (0.5f, "AttackFrame", null), (1f, "EndAttack", null));
            State(animator, "Claw2", 1.2f, (0.6f, "AttackFrame", null), (1.2f, "EndAttack", null));
            State(animator, "Die", 1.5f);
            // OnWokeUp fires at the very end of the 2.5-second rise.
            State(animator, "Riseup", 2.5f, (2.5f, "OnWokeUp", null));
            go.AddComponent<Zombie>();
        }

        /// <summary>The monster the GameManager lets loose: it rises for 2.5 s (EndMove ends it), then chases.</summary>
        static GameObject AmogalPrefab()
        {
            GameObject go = Obj("amogal");
            go.layer = SourceEngine.entityLayer;
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.center = new Vector3(0, 1.1f, 0);
            box.size = new Vector3(1f, 2.2f, 1f);
            NavMeshAgent agent = go.AddComponent<NavMeshAgent>();
            agent.speed = 3.5f;
            // The agent starts switched off while Emerge plays.
            agent.enabled = false;
            Animator animator = go.AddComponent<Animator>();
            State(animator, "Emerge", 2.5f, (2.5f, "EndMove", null));
            animator.defaultState = "Emerge";
            go.AddComponent<Amogal>();
            return go;
        }

        /// <summary>The shotgun's clips: the shell loop of the reload and the pump after a shot.</summary>
        static void ShotgunClips(Animator animator)
        {
            State(animator, "a_idle", 1f);
            // After a shot, Pump plays the pump. SetCanAttack, passed 1, fires shortly before the
            // clip ends.
            State(animator, "a_fire", 0.9f, (0.35f, "Pump", null), (0.8f, "SetCanAttack", 1));
            State(animator, "a_altfire", 1.2f, (0.5f, "Pump", null), (1.1f, "SetCanAttack", 1));
            // a_reload1 ends by calling CheckReload. a_reload2 inserts a shell and calls it again,
            // and a_reload3 pumps and calls EndReload.
            State(animator, "a_reload1", 0.5f, (0.5f, "CheckReload", null));
            State(animator, "a_reload2", 0.5f, (0.1f, "InsertShellSound", null), (0.2f, "AddShellToClip", null), (0.5f, "CheckReload", null));
            State(animator, "a_reload3", 0.6f, (0.2f, "Pump", null), (0.6f, "EndReload", null));
            State(animator, "a_idle_to_lowered", 0.4f);
            State(animator, "a_lowered_to_idle", 0.4f);
            animator.defaultState = "a_idle";
        }

        static void State(Animator animator, string name, float length, params (float time, string method, object arg)[] events)
        {
            // The first State call makes the controller, named after the animator's object with
            // trailing 1, 2 and 3 trimmed, so zombie1 to zombie3 all get "zombie".
            if (animator.runtimeAnimatorController == null)
            {
                animator.runtimeAnimatorController = new RuntimeAnimatorController { name = animator.name.TrimEnd('1', '2', '3') };
            }

            var state = new Animator.StateInfo { length = length };
            state.events.AddRange(events);
            // A state of the same name replaces any earlier one.
            animator.states[name] = state;
        }
    }
}
