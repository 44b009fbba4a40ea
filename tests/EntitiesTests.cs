/*
 * Runs map entities end to end. Each test starts a fresh World and loads entities from key/value
 * lists the way a map would. It then advances time with Engine.Step or Engine.Run and checks
 * entity state or the inputs that test_probe entities logged in their hits. Outputs are written as
 * target,input,parameter,delay,count strings. To aims one at the probe named "probe", and Said
 * reads back what that probe received, in arrival order. The World, the event queue, player slot 0
 * and SourceGlobalVars.mapLoadType are shared by all the steps of a test.
 */
using System.Linq;
using S2U;
using UnityEngine;
using Xunit;
using static BaseToggle.TOGGLE_STATE;

namespace Tests
{
    public class EntitiesTests
    {
        /// <summary>
        /// Shorthand over World.Send. The value defaults to null for inputs sent without a
        /// parameter, such as FireUser1 or Kill.
        /// </summary>
        static void Send(CBaseEntity e, string input, string value = null) => World.Send(e, input, value);

        /// <summary>An output aimed at the probe: Say with this parameter, or Hit for null.</summary>
        static string To(string word) => word == null ? "probe,Hit,,0,-1" : "probe,Say," + word + ",0,-1";
        /// <summary>
        /// Each hit reads as its parameter, or as its input name when the parameter is null, so
        /// To("x") reads back "x" and To(null) reads back "Hit".
        /// </summary>
        static string[] Said(Probe p) => p.hits.Select(h => h.value ?? h.input).ToArray();
        /// <summary>
        /// A 2 m trigger cube centred at (0, 1, z). The tests place zones at 5, 10, 15, 20 and 24
        /// along z, so none overlap, and a player moved to (0, 1, z) stands inside the zone at z.
        /// </summary>
        static string Zone(float z) => Rig.Brush(new Vector3(0, 1, z), new Vector3(2, 2, 2), true);
        /// <summary>
        /// Prepends the classname pair to the extra keys, so E("logic_relay", "targetname",
        /// "relay") loads classname=logic_relay, targetname=relay, cast to T.
        /// </summary>
        static T E<T>(string cls, params string[] keys) where T : CBaseEntity => World.Load<T>(new[] { "classname", cls }.Concat(keys).ToArray());
        static CBaseEntity E(string cls, params string[] keys) => E<CBaseEntity>(cls, keys);
        static CBaseEntity B(string model, string cls, params string[] keys) => B<CBaseEntity>(model, cls, keys);
        /// <summary>
        /// Same as E but with the model key first, for brush entities whose model Rig.Brush built.
        /// </summary>
        static T B<T>(string model, string cls, params string[] keys) where T : CBaseEntity => World.Load<T>(new[] { "model", model, "classname", cls }.Concat(keys).ToArray());
        /// <summary>
        /// The default name "probe" is the target that To writes into every output string.
        /// </summary>
        static Probe NewProbe(string name = "probe", params string[] more) => E<Probe>("test_probe", new[] { "targetname", name }.Concat(more).ToArray());
        /// <summary>
        /// Converts map coordinates for the asserts by scaling by 0.0254 and swapping the second
        /// and third axes. Map(16, 0, 0) is (0.4064, 0, 0), and Map(0, -128, 40) is (0, 1.016,
        /// -3.2512).
        /// </summary>
        static Vector3 Map(float x, float y, float z) => new Vector3(x, z, y) * 0.0254f;

        [Fact]
        public void EntityIOKeyfieldsOutputsAndSpecialTargets()
        {
            World.New();
            var player = Rig.Player(Vector3.zero);
            var probe = NewProbe();
            // spawnflags 5 is 4 + 1, so HasSpawnFlags(4) holds and HasSpawnFlags(2) does not.
            // Origin 16 0 0 lands at Map(16, 0, 0), and both OnUser3 outputs fire on a single
            // FireUser3.
            Probe src = NewProbe("src", "spawnflags", "5", "origin", "16 0 0", "hammerid", "1",
                "OnUser1", "probe,Hit,,0.5,1", "OnUser3", "!self,Say,self,0,-1", "OnUser3", "!player,SetParent,src,0,-1");
            var relay = E("logic_relay", "targetname", "relay", "hammerid", "2",
                "OnTrigger", "!activator,Say,act,0,-1", "OnTrigger", "!caller,AddOutput,OnUser2:probe:Say:added:0:-1,0,-1");
            Engine.Step();
            Assert.Equal((true, false, Map(16, 0, 0)), (src.HasSpawnFlags(4), src.HasSpawnFlags(2), src.transform.position));

            // Delayed and fire-once: the first FireUser1 arrives after 0.5 s, one sent while it waits never.
            Send(src, "FireUser1");
            Engine.Run(0.4f);
            // Counted at 0.4 s, before the 0.5 s delay of the first FireUser1 has passed.
            int early = probe.hits.Count;
            Send(src, "FireUser1");
            Engine.Run(1.2f);
            Assert.Equal((0, 1), (early, probe.hits.Count));

            Send(src, "FireUser3");
            Engine.Step();
            // FireUser3 sent src a Say from itself, so src is the caller of its own last hit. Its
            // SetParent output also made the player's transform a child of src.
            Assert.Equal((src, src.transform), (src.hits.Last().caller, player.transform.parent));

            // !activator follows the chain; !caller is the relay that fired, which takes a new output.
            SourceEntitySystem.EventQueue.AddEvent(relay, "Trigger", 0f, probe, src);
            Engine.Run(0.04f);
            Assert.Equal(("act", relay), (probe.hits.Last().value, probe.hits.Last().caller));
            // Here src is the activator, so the same !activator output lands on src instead of the
            // probe.
            relay.AcceptInput("Trigger", src, probe);
            Engine.Run(0.04f);
            Assert.Equal("act", src.hits.Last().value);
            // The relay was loaded with no OnUser2, so "added" can only come from the output
            // AddOutput attached above.
            Send(relay, "FireUser2");
            Engine.Step();
            Assert.Equal("added", probe.hits.Last().value);
        }

        [Fact]
        public void EntityIOParentingKillAndDamage()
        {
            World.New();
            var player = Rig.Player(Vector3.zero);
            // child and second name a as their parent, and gc names b. The parent is read only
            // after the first Engine.Step.
            Probe a = NewProbe("a"), child = NewProbe("child", "parentname", "a"), b = NewProbe("b"), grandchild = NewProbe("gc", "parentname", "b");
            Probe second = NewProbe("second", "parentname", "a");
            Engine.Step();
            // Captured before ClearParent, so the assert can show both the parent that parentname
            // gave and the cleared one.
            Transform parent = child.transform.parent;
            Send(child, "ClearParent");
            Assert.Equal((a.transform, null), (parent, child.transform.parent));
            Send(child, "SetParent", "a");
            // child is back under a before the Kill, so it, like second, is moved up rather than
            // destroyed.
            Send(a, "Kill");
            Send(b, "KillHierarchy");
            Engine.Step();
            // Kill keeps the children, moved up; KillHierarchy takes them along.
            Assert.True(a == null && b == null && grandchild == null && child != null && second != null);
            // With a gone, the surviving child ends under the map's entity root.
            Assert.Equal(SourceMap.currentMap.entRoot.transform, child.transform.parent);

            // The player is hurt by the damage as given, healed up to its maximum and dies at zero; an entity taking no damage ignores hits.
            player.TakeDamage(new CTakeDamageInfo(null, null, 30.9f, 0));
            // The tuple is evaluated left to right. 30.9 damage leaves 69 of 100. TakeHealth(50)
            // adds only the 31 that reach the maximum and returns 31. TakeHealth(5) at full health
            // returns 0.
            Assert.Equal((69, 31, 0), (player.GetHealth(), player.TakeHealth(50, 0), player.TakeHealth(5, 0)));
            child.TakeDamage(new CTakeDamageInfo(null, null, 10, 0));
            // child is a probe, which ignores the 10 damage, while 100 damage takes the
            // full-health player to zero.
            player.TakeDamage(new CTakeDamageInfo(null, null, 100, 0));
            Engine.Step();
            // Dying frees player slot 0 as well as destroying the player object.
            Assert.True(player == null && child != null && SourcePlayer.PlayerByIndex(0) == null);
        }

        [Theory]
        [InlineData(MapLoadType.MapLoad_NewGame, "new")]
        [InlineData(MapLoadType.MapLoad_LoadGame, "load")]
        public void LogicAutoFiresOnSpawnThenTheLoadTypeOutput(MapLoadType loadType, string expected)
        {
            World.New();
            // Set before the logic_auto loads, so this value decides whether OnNewGame or
            // OnLoadGame follows OnMapSpawn.
            SourceGlobalVars.mapLoadType = loadType;
            var probe = NewProbe();
            var auto = E("logic_auto", "spawnflags", "1", "hammerid", "1", "OnMapSpawn", To(null), "OnNewGame", To("new"), "OnLoadGame", To("load"));
            // Nothing reaches the probe in the first 0.15 s. By 0.35 s, OnMapSpawn's Hit and then
            // the load-type word have both arrived.
            Engine.Run(0.15f);
            Assert.Empty(probe.hits);
            Engine.Run(0.2f);
            // With spawnflags 1 the logic_auto has removed itself once it fired.
            Assert.True(auto == null);
            Assert.Equal(new[] { "Hit", expected }, Said(probe));
        }

        [Fact]
        public void LogicRelayTriggersWaitsToRefireAndCancels()
        {
            World.New();
            var probe = NewProbe();
            // Its OnTrigger output waits 1 s before reaching the probe, which the round loop below
            // relies on.
            logic_relay relay = E<logic_relay>("logic_relay", "targetname", "relay", "hammerid", "1", "OnTrigger", "probe,Hit,,1,-1", "OnSpawn", To("spawn"));
            // Fire-once, a relay goes only once it has fired OnTrigger; unnamed, its own EnableRefire still reaches it.
            var once = E("logic_relay", "spawnflags", "1", "hammerid", "2", "OnSpawn", "!self,Trigger,,0,-1", "OnTrigger", To("once"));
            // Triggers itself on spawn and again 0.5 s later, so by the end of the test the probe
            // has heard "again" twice.
            E("logic_relay", "hammerid", "3", "OnSpawn", "!self,Trigger,,0,-1", "OnSpawn", "!self,Trigger,,0.5,-1", "OnTrigger", To("again"));
            Engine.Run(0.1f);
            // After 0.1 s the 0.5 s self trigger is still pending, so "again" shows only once
            // here.
            Assert.Equal(new[] { "spawn", "once", "again" }, Said(probe));
            Assert.True(once == null);

            // While waiting to refire a Trigger is dropped; CancelPending drops the queued output and the wait.
            foreach (string[] inputs in new[] { new[] { "Trigger", "Trigger" }, new[] { "Trigger", "CancelPending", "Trigger", "EnableRefire", "Trigger" },
                new[] { "Disable", "Trigger", "Toggle", "Trigger" } })
            {
                foreach (string input in inputs) Send(relay, input);
                // The 1.1 s after each round lets the 1 s delayed output fire before the next
                // round starts.
                Engine.Run(1.1f);
            }
            // Hits per round: Trigger, Trigger gives 1. Trigger, CancelPending, Trigger,
            // EnableRefire, Trigger gives 2, because the cancelled first output is lost. Disable,
            // Trigger, Toggle, Trigger gives 1, because the disabled Trigger is dropped. That
            // makes 4 in all, and the relay ends enabled.
            Assert.Equal((4, 2), (probe.hits.Count(h => h.input == "Hit"), probe.hits.Count(h => h.value == "again")));
            Assert.False(relay.IsDisabled());
        }

        [Fact]
        public void LogicBranchCompareCounterAndTimer()
        {
            World.New();
            var probe = NewProbe();
            // With InitialValue 1: Test gives true, SetValue 0 gives nothing, ToggleTest flips to
            // 1 and gives true, SetValueTest 0 gives false, and SetValueTest "true" gives true.
            var branch = E("logic_branch", "InitialValue", "1", "hammerid", "1", "OnTrue", To("true"), "OnFalse", To("false"));
            // An empty parameter lets the output's own value through. SetValueCompare 7 against 5
            // reads "7" from OnNotEqualTo, then "gt". Compare at 5 gives "eq". After
            // SetCompareValue 6, Compare gives "5" and "lt".
            var compare = E("logic_compare", "CompareValue", "5", "hammerid", "2",
                "OnEqualTo", To("eq"), "OnNotEqualTo", To(""), "OnGreaterThan", To("gt"), "OnLessThan", To("lt"));
            // The counter starts at 3, and Add 2 gives OutValue 5. Add 9 would give 14, which max
            // clamps to 10, and OnHitMax arrives before OutValue 10.
            var counter = E("math_counter", "startvalue", "3", "min", "0", "max", "10", "hammerid", "3", "OutValue", To(""), "OnHitMax", To("max"));
            var timer = E("logic_timer", "targetname", "timer", "hammerid", "4", "OnUser1", To("timer"));
            Engine.Step();

            // Each input gets its own Step before the next one is sent.
            foreach (var (e, input, value) in new[] { (branch, "Test", null), (branch, "SetValue", "0"), (branch, "ToggleTest", null), (branch, "SetValueTest", "0"), (branch, "SetValueTest", "true"),
                (compare, "SetValueCompare", "7"), (compare, "SetValue", "5"), (compare, "Compare", null), (compare, "SetCompareValue", "6"), (compare, "Compare", null),
                (counter, "Add", "2"), (counter, "Add", "9") })
            {
                Send(e, input, value);
                Engine.Step();
            }
            // The timer's FireUser1 is queued directly, with null activator and caller.
            SourceEntitySystem.EventQueue.AddEvent(timer, "FireUser1", 0f, null, null);
            Engine.Run(0.04f);
            Assert.Equal(new[] { "true", "true", "false", "true", "7", "gt", "eq", "5", "lt", "5", "max", "10", "timer" }, Said(probe));
            Assert.DoesNotContain(World.log, l => l.StartsWith("Error") || l.StartsWith("Exception"));
        }

        [Fact]
        public void PointTemplateWithEntityMakerSpawnsWorkingCopies()
        {
            World.New();
            var probe = NewProbe();
            NewProbe("tpl", "origin", "8 0 0", "spawnflags", "4", "hammerid", "2", "OnUser1", To("copy"));
            E("point_template", "targetname", "pt", "Template16", "tpl");
            // The maker's OnUser1 forwards FireUser1 to the name tpl, which is how the test
            // reaches the spawned copies later.
            var maker = E("env_entity_maker", "EntityTemplate", "pt", "origin", "100 0 0", "hammerid", "3", "OnEntitySpawned", To("spawned"), "OnUser1", "tpl,FireUser1,,0,-1");
            var spot = E("info_target", "targetname", "spot", "angles", "0 90 0");
            Engine.Step();
            // Once point_template has taken tpl, no object of that name is left in the scene.
            Assert.Null(GameObject.Find("tpl"));

            // At the maker, and at the target (standing at the world origin) turned as it is.
            Send(maker, "ForceSpawn");
            Send(maker, "ForceSpawnAtEntityOrigin", "spot");
            Engine.Step();
            var copies = Object.FindObjectsOfType<Probe>().Where(p => p.name.StartsWith("SPAWNED_")).ToArray();
            // ForceSpawn places the copy at the template's origin offset from the maker: 100 + 8
            // along x gives Map(108, 0, 0).
            Assert.Equal(Map(108, 0, 0), copies[0].transform.position);
            // At the spot, the 8-unit offset is turned by the spot's rotation, so the copy is
            // compared against the rotated Map(8, 0, 0).
            Assert.True(Vector3.Distance(spot.transform.rotation * Map(8, 0, 0), copies[1].transform.position) < 1e-4f);
            Assert.True(Quaternion.Angle(spot.transform.rotation, copies[1].transform.rotation) < 0.1f);

            // The copies are live entities under the template's name with its keys and outputs; the stored templates answer nothing.
            Send(maker, "FireUser1");
            Engine.Run(0.04f);
            // The two ForceSpawn inputs give two "spawned". The forwarded FireUser1 reaches both
            // copies, and each answers "copy" through the template's own OnUser1.
            Assert.Equal(new[] { "spawned", "spawned", "copy", "copy" }, Said(probe));
            Assert.True(copies.All(c => c.HasSpawnFlags(4)));
            // A Hit queued for the second copy lands only on it, so each copy keeps its own hit
            // list.
            SourceEntitySystem.EventQueue.AddEvent(copies[1], "Hit", 0f, null, null);
            Engine.Step();
            Assert.Equal((0, 1), (copies[0].hits.Count, copies[1].hits.Count));
        }

        [Fact]
        public void TrackTrainFollowsPathTracks()
        {
            World.New();
            var probe = NewProbe();
            // The path runs a to b to c, and b offers d as its alternate. OnTeleport on a and
            // OnPass on the others record which nodes the train reaches.
            path_track a = E<path_track>("path_track", "targetname", "a", "target", "b", "hammerid", "1", "OnTeleport", To("tp-a"));
            E("path_track", "targetname", "b", "target", "c", "altpath", "d", "origin", "64 0 0", "hammerid", "2", "OnPass", To("b"));
            E("path_track", "targetname", "c", "origin", "128 0 0", "hammerid", "3", "OnPass", To("c"));
            E("path_track", "targetname", "d", "origin", "64 64 0", "hammerid", "4", "OnPass", To("d"));
            var train = E<func_tracktrain>("func_tracktrain", "target", "a");
            // Distance in metres from the map point (x, y, 50).
            float Off(float x, float y) => Vector3.Distance(train.transform.position, Map(x, y, 50));

            Engine.Step();
            // After the first Step, a.m_pnext is b. Switching b to its alternate path sends the
            // train from b to d.
            Send(a.m_pnext, "EnableAlternatePath");
            Assert.Same(a, a.m_pnext.GetPrevious());
            // The train fired tp-a at the start, and 1.5 s later it has passed b and reached d.
            Engine.Run(1.5f);
            Assert.True(Off(64, 64) < 0.2f);

            // Back at a, with b on its main path again and the train stopped, it stays within 0.01
            // m of a.
            Send(train, "TeleportToPathTrack", "a");
            Send(a.m_pnext, "DisableAlternatePath");
            Send(train, "Stop");
            Engine.Run(0.3f);
            Assert.True(Off(0, 0) < 0.01f);
            // Resume and two Toggles leave it running. SetSpeedReal 500 is held to 100, which
            // clamped records before the next input.
            Send(train, "Resume");
            Send(train, "Toggle");
            Send(train, "Toggle");
            Send(train, "SetSpeedReal", "500");
            float clamped = train.m_speed;
            // A new speed keeps it moving; it looks at the nodes at its height, so it stays level.
            Send(train, "SetSpeed", "0.6");
            Engine.Run(2.3f);
            // On the second run the train is teleported to a, then passes b on its main path and
            // reaches c.
            Assert.Equal(new[] { "tp-a", "b", "d", "tp-a", "b", "c" }, Said(probe));
            Assert.True(Off(128, 0) < 0.2f && Mathf.Abs(train.transform.forward.y) < 0.01f);
            Send(train, "SetSpeed", "0.5");
            // SetSpeed takes a fraction of that 100, so 0.5 gives 50.
            Assert.Equal((100f, 50f), (clamped, train.m_speed));
        }

        /// <summary>A door of 1 x 2 x 0.1 m whose hinge is the map origin.</summary>
        static BaseDoor Door(float x, params string[] keys) => B<BaseDoor>(Rig.Brush(new Vector3(x, 1, 0), new Vector3(1, 2, 0.1f)), "func_door_rotating", new[] { "distance", "90" }.Concat(keys).ToArray());

        [Fact]
        public void PlayerSpawnsAtItsStartAndRotatingDoorsOpenCloseLockChainAndAnswerIt()
        {
            World.New();
            var probe = NewProbe();
            // A use on door also starts door2 through chainstodoor, as the assert after Unlock
            // shows.
            var door = Door(0.3f, "targetname", "door", "chainstodoor", "door2", "spawnflags", "65536", "hammerid", "1", "OnLockedUse", To(null));
            var door2 = Door(-0.7f, "targetname", "door2");
            // turned is placed with yaw 90, so its opening is measured from its own starting
            // angles, m_vecPosition1.
            var turned = Door(5f, "angles", "0 90 0");
            // A wall from y -0.1 to 1.1 at z = -1, lower than the camera, standing between the
            // player's start and the doors.
            Rig.Brush(new Vector3(0, 0.5f, -1), new Vector3(2, 1.2f, 0.1f));
            E("info_player_start", "origin", "64 0 0");
            // Of the two starts, the one with spawnflags 1 is used. The player placed at z = -9
            // ends at Map(0, -128, 40), about (0, 1.02, -3.25).
            E("info_player_start", "origin", "0 -128 40", "angles", "0 90 0", "spawnflags", "1");
            var player = Rig.Player(new Vector3(0, 0, -9));
            Engine.Run(0.1f);
            Assert.Equal((Map(0, -128, 40), 0f, player), (player.transform.position, Mathf.Round(player.transform.eulerAngles.y), SourcePlayer.PlayerByIndex(0)));

            // A placed door opens by its distance from its placed yaw.
            Send(door, "Open");
            Send(turned, "Open");
            Engine.Run(1f);
            // Opening by distance 90 takes door's yaw from 0 to 270. turned's yaw, less its placed
            // yaw and wrapped into 0 to 360, also reads 270.
            Assert.Equal((TS_AT_TOP, 270f, 270f), (door.toggleState, Mathf.Round(door.transform.eulerAngles.y), Mathf.Round(Mathf.Repeat(turned.transform.eulerAngles.y - turned.m_vecPosition1.y, 360f))));
            // Each of Toggle, Lock, Open and Toggle gets a full second. The door ends closed and
            // stays locked for the use that follows.
            foreach (string input in new[] { "Toggle", "Lock", "Open", "Toggle" }) { Send(door, input); Engine.Run(1f); }
            Assert.Equal(TS_AT_BOTTOM, door.toggleState);

            // E uses what is under the crosshair within 3 units, over the low wall: a locked door fires OnLockedUse.
            player.playerCamera.transform.localPosition = new Vector3(0, 0.6f, 0);
            Input.PressKey(KeyCode.E);
            Engine.Run(0.1f);
            Assert.Empty(probe.hits);
            // From z about -3.25 the first press reaches nothing. Moved 1.3 closer, to about
            // -1.95, the crosshair finds the door.
            player.transform.position += new Vector3(0, 0, 1.3f);
            Input.PressKey(KeyCode.E);
            Engine.Run(0.1f);
            // The locked door answers the use with OnLockedUse and does not move.
            Assert.Equal((1, TS_AT_BOTTOM), (probe.hits.Count, door.toggleState));

            // Unlocked, the use opens it and the door chained to it.
            Send(door, "Unlock");
            Input.PressKey(KeyCode.E);
            Engine.Step();
            // One Step after the press, both the used door and door2 are opening.
            Assert.Equal((TS_GOING_UP, TS_GOING_UP), (door.toggleState, door2.toggleState));
            Send(door, "Close");
            Engine.Run(0.1f);
            Assert.Equal(TS_AT_BOTTOM, door.toggleState);

            // Under the new use rules, the use opens a closing door again.
            Send(door, "Open");
            Engine.Run(0.3f);
            Send(door, "Close");
            Input.PressKey(KeyCode.E);
            Engine.Step();
            Assert.Equal(TS_GOING_UP, door.toggleState);
        }

        [Theory]
        [InlineData("1024", true)]
        [InlineData("0", false)]
        [InlineData("3072", false)]
        [InlineData("256", false)]
        [InlineData("1056", true)]
        public void DoorsOpenOnPlayerTouchAndUseByTheirFlagsTouchAgainAtRestAndLockedAnswer(string flags, bool opens)
        {
            World.New();
            var probe = NewProbe();
            // The player at (0.5, 1, -0.5) stands against the door from the start, so
            // touch-opening flags open it within the first 0.1 s.
            var door = Door(0.5f, "spawnflags", flags, "hammerid", "1", "OnLockedUse", To(null));
            var player = Rig.Player(new Vector3(0.5f, 1, -0.5f));
            Engine.Run(0.1f);
            // Touch opens the door for 1024 and 1056. For 3072 (1024 + 2048) it stays shut and
            // fires OnLockedUse instead. 0 and 256 ignore the touch.
            Assert.Equal((opens, flags == "3072"), (door.toggleState == TS_GOING_UP, probe.hits.Count > 0));
            Send(door, "Close");
            Engine.Run(0.3f);
            // Closed while the player still touches it, a touch-opening door starts opening again
            // within 0.3 s.
            Assert.Equal(opens, door.toggleState == TS_GOING_UP);
            door.Use(player);
            // After Use the door is opening for 1024, 1056 and 256, but not for 0 or 3072.
            Assert.Equal(opens || flags == "256", door.toggleState == TS_GOING_UP);
            // Open and at rest, a toggle door closes on touch.
            Engine.Run(1f);
            // After 1 s the opened doors rest open. Moving the player to the other side, z = 0.5,
            // starts closing only the 1056 (1024 + 32) door.
            player.transform.position = new Vector3(0, 1, 0.5f);
            Engine.Run(0.1f);
            Assert.Equal(flags == "1056", door.toggleState == TS_GOING_DOWN);
        }

        [Fact]
        public void TriggerOnceFiresWhenThePlayerEntersThenIsGoneAndTriggerRemoveRemovesWhatTouches()
        {
            World.New();
            var probe = NewProbe();
            // spawnflags 1 on the trigger_once, and its OnTrigger sends a bare Hit to the probe.
            var trigger = B(Zone(5), "trigger_once", "spawnflags", "1", "hammerid", "1", "OnTrigger", To(null));
            B(Zone(20), "trigger_remove");
            // Both probes spawn with their brushes. inside shares trigger_remove's zone at z = 20,
            // while outside sits at z = 24 with no overlap.
            Probe inside = B<Probe>(Zone(20), "test_probe"), outside = B<Probe>(Zone(24), "test_probe");
            var player = Rig.Player(Vector3.zero);
            Engine.Run(0.1f);
            Assert.True(probe.hits.Count == 0 && inside == null && outside != null);
            // The player starts at the origin, outside every zone. Moved into the zone at z = 5,
            // it fires OnTrigger once and the trigger_once removes itself.
            player.transform.position = new Vector3(0, 1, 5);
            Engine.Run(0.1f);
            Assert.True(probe.hits.Count == 1 && trigger == null);
        }

        [Fact]
        public void TriggerHurtHurtsOverTimeDoublesUpToTheCapHealsAndRadiates()
        {
            World.New();
            var probe = NewProbe();
            B(Zone(5), "trigger_hurt", "damage", "20", "damagecap", "30", "damagemodel", "1", "hammerid", "1", "OnHurtPlayer", To("hurt"),
                "OnStartTouch", To("start"), "OnStartTouchAll", To("all"), "OnEndTouch", To("end"), "OnEndTouchAll", To("endall"));
            B(Zone(10), "trigger_hurt", "damage", "-10", "hammerid", "2", "OnHurtPlayer", To("heal"));
            B(Zone(15), "trigger_hurt", "damage", "10", "damagetype", "262144");
            var gone = B(Zone(5), "test_probe");
            var player = Rig.Player(Vector3.zero);
            void At(float z, float seconds) { player.transform.position = new Vector3(0, 1, z); Engine.Run(seconds); }

            // 20 a second, a round each 0.5 s: 10, then doubled and capped at 30 a second: 15, 15.
            // A toucher destroyed before the player costs the player no round, with another toucher after it.
            At(5, 0.3f);
            // Another toucher, with health 100 and m_takeDamage 2, enters after the player. Then
            // gone, which has been in the zone since spawn, is killed.
            B(Zone(5), "test_probe", "health", "100").m_takeDamage = 2;
            Send(gone, "Kill");
            Engine.Run(0.8f);
            // 0.3 s plus 0.8 s in the zone gives three rounds, 10 + 15 + 15 = 40, so 100 becomes
            // 60.
            Assert.Equal(60, player.GetHealth());
            At(10, 1.1f);
            // Healing at 10 a second in half-second rounds adds 5 three times in 1.1 s: 60 becomes
            // 75, with three "heal".
            Assert.Equal(75, player.GetHealth());
            Assert.Equal(new[] { "start", "all", "start", "hurt", "start", "hurt", "hurt", "end", "heal", "heal", "heal" }, Said(probe));

            // Radiation hurts on its own timer; leaving before it has hurt costs half a second's damage.
            At(15, 0.02f);
            // 0.02 s in the radiation zone and out again costs 5, half of its 10 a second: 75
            // becomes 70.
            At(0, 0.02f);
            Assert.Equal(70, player.GetHealth());
            At(15, 2f);
            // Two seconds of radiation at 10 a second take about 20 more. The range allows for
            // where its timer falls.
            Assert.InRange(player.GetHealth(), 45, 55);
        }

        [Theory]
        [InlineData("33", true)]
        [InlineData("1", false)]
        public void FuncRotatingTurnsHurtsAndPushesByItsFlagAndReadsFanfrictionAndVolume(string flags, bool hurts)
        {
            World.New();
            var fan = B<func_rotating>(Rig.Brush(new Vector3(0, 1, 1), new Vector3(2, 2, 2)), "func_rotating",
                "spawnflags", flags, "fanfriction", "20", "Volume", "5", "maxspeed", "90");
            // The fan is given a starting spin of 50 about y directly on its physics body.
            fan.physicsComponent.angularVelocity = new Vector3(0, 50, 0);
            var player = Rig.Player(new Vector3(0, 1, 0.5f));
            Engine.Run(0.1f);
            // fanfriction is stored as given, 20, while Volume 5 is stored as 0.5.
            Assert.Equal((20f, 0.5f), (World.Field<float>(fan, "m_flFanFriction"), World.Field<float>(fan, "m_flVolume")));
            // Flags 33 is 32 + 1. Only that case hurts the player standing 0.5 m from the fan's
            // centre.
            Assert.Equal(hurts, player.GetHealth() < 100);
            // Pushed away from the fan's centre by the damage, 5.
            Assert.Equal(hurts ? 5f : 0f, Vector3.Dot(player.physicsComponent.velocity, (player.transform.position - fan.transform.position).normalized), 2);
            Engine.Run(1f);
            // After another second the yaw lies between 75 and 85 degrees, whichever flags are
            // set.
            Assert.InRange(fan.transform.eulerAngles.y, 75f, 85f);
        }

        [Fact]
        public void BreakablePlatIllusionaryAndFuncDoorKeys()
        {
            World.New();
            var probe = NewProbe();
            var glass = E<func_breakable>("func_breakable", "health", "50", "hammerid", "1", "OnHealthChanged", To("changed"), "OnBreak", To("break"));
            var plat = E<FuncPlat>("func_plat", "spawnflags", "1", "noise1", "move.wav", "noise2", "stop.wav", "volume", "0", "lip", "8", "wait", "3", "height", "64");
            string model = Rig.Brush(Vector3.zero, Vector3.one);
            MeshRenderer renderer = SourceMap.currentMap.models.Last().AddComponent<MeshRenderer>();
            B(model, "func_illusionary", "parentname", "probe");
            var door = E<func_door>("func_door", "movedir", "0 90 0");
            Engine.Step();

            glass.SetHealth(80);
            // SetHealth does not raise health past the 50 it started with.
            Assert.Equal(50, glass.GetHealth());
            // Hits take health through SetHealth; at zero it breaks and is gone.
            glass.TakeDamage(new CTakeDamageInfo(null, null, 30, 0));
            glass.TakeDamage(new CTakeDamageInfo(null, null, 30, 0));
            Engine.Step();
            // Three "changed" arrive, one from SetHealth and one for each hit (50 to 20 to 0),
            // then "break".
            Assert.Equal(new[] { "changed", "changed", "changed", "break" }, Said(probe));
            // The illusionary's model, parented through parentname, now hangs under the probe.
            Assert.True(glass == null && SourceMap.currentMap.models.Last().transform.parent == probe.transform);
            // A volume key of 0 reads back as 0.85. With height 64 and lip 8, m_flTLength reads
            // 80.
            Assert.Equal(("move.wav", "stop.wav", 0.85f, 8f, 3f, 64f, 80f), (plat.m_NoiseMoving, plat.m_NoiseArrived, plat.m_volume, plat.m_flLip, plat.m_flWait, plat.m_flHeight, plat.m_flTLength));
            // func_plat with spawnflags 1 is a toggle plat, and the illusionary's renderer casts
            // no shadow. func_door takes its movedir through Map to (0, 0, 2.286).
            Assert.Equal((true, UnityEngine.Rendering.ShadowCastingMode.Off, Map(0, 90, 0)), (plat.IsTogglePlat(), renderer.shadowCastingMode, door.m_vecMoveDir));
        }

        [Fact]
        public void LightsTakeColourAndIntensityStepPatternsAndTurnOnAndOff()
        {
            World.New();
            // _light gives colour 255 128 0 and brightness 200, and style 10 picks a step pattern.
            var light = E<BaseLight>("light", "targetname", "lamp", "_light", "255 128 0 200", "style", "10");
            var off = E<BaseLight>("light", "_light", "255 255 255 255", "spawnflags", "1");
            var spot = E<BaseLight>("light_spot", "_light", "255 255 255 255", "_inner_cone", "30", "_cone", "45", "pitch", "-45");
            var zn = E<BaseLight>("light", "_light", "255 255 255 255", "pattern", "zn");
            // Intensity is brightness out of 255 times 3: 200 / 255 * 3 is about 2.35.
            float full = 200 / 255f * 3f;
            // spawnflags 1 makes a light that starts off.
            Assert.Equal((new Color(1, 128 / 255f, 0, 1), full, false), (light.light.color, light.light.intensity, off.light.enabled));
            // light_spot takes the same range as a point light, spotAngle 75 from inner cone 30
            // and cone 45, intensity 0.75, and pitch -45 as an x angle of 45.
            Assert.Equal((LightType.Spot, off.light.range, 75f, 0.75f, 45f), (spot.light.type, spot.light.range, spot.light.spotAngle, spot.light.intensity, spot.transform.eulerAngles.x));

            // Style 10 is "mmam…": 'm' gives the full intensity and 'a' none, a letter each 0.1 s; "zn" gives 2 and 1 + 1/13 of it.
            // Off, the pattern holds; on again, it restarts at its first letter.
            Engine.Run(0.05f);
            // Each row holds the input to send first and the time to run. It then gives whether
            // the lamp is on, its step as a share of full, and zn's intensity over 3.
            foreach (var (input, time, on, step, z) in new[] { ("", 0.1f, true, 1f, 2f), ("", 0.1f, true, 1f, 14 / 13f), ("", 0.1f, true, 0f, 2f), ("", 0.1f, true, 1f, 14 / 13f),
                ("TurnOff", 0.3f, false, 1f, 14 / 13f), ("TurnOn", 0.2f, true, 1f, 14 / 13f) })
            {
                if (input != "") Send(light, input);
                Engine.Run(time);
                // After the first 0.05 s, every run lasts a whole number of 0.1 s letters, so each
                // check falls half-way through a letter and never on a change.
                Assert.Equal((on, step * full, z * 3f), (light.light.enabled, light.light.intensity, zn.light.intensity));
            }
        }

        [Fact]
        public void SkyCameraFollowsTheMainCameraScaledDown()
        {
            World.New();
            // The sky camera stands at map height 160 and scales the world down by 16.
            var sky = E<sky_camera>("sky_camera", "scale", "16", "origin", "0 0 160");
            Camera cam = new GameObject("view") { tag = "MainCamera" }.AddComponent<Camera>();
            cam.transform.position = new Vector3(16, 0, 32);
            cam.transform.eulerAngles = new Vector3(0, 45, 0);
            Engine.Run(0.1f);
            // The main camera's (16, 0, 32) divided by 16 gives (1, 0, 2), added to the sky
            // camera's own origin, and its yaw of 45 is copied.
            Assert.Equal((new Vector3(1, 0, 2) + Map(0, 0, 160), 45f), (sky.transform.position, Mathf.Round(sky.transform.eulerAngles.y)));
            // The main camera is left at depth 0 and clearing depth only.
            Assert.Equal((0f, CameraClearFlags.Depth), (cam.depth, cam.clearFlags));
        }
    }
}
