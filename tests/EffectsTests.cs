/*
 * xUnit tests that run game code through a stepped frame loop and check screen shake, view punch,
 * flag and vector helpers, an observable dictionary, coroutine results, light falloff and weapon
 * ammo rules. Most tests begin with World.New, then advance time with Engine.Step for one frame or
 * Engine.Run for a span of seconds, and simulate keys with Input.PressKey. Private state such as
 * shake lists and ammo counts is read or written through World.Field by the field's name as a
 * string. Assertions on World.log read the newest entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using S2U;
using S2U.AI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class EffectsTests
    {
        [Fact]
        public void ShakeTestShakesItsObjectInPlaceWithFallingStrengthUntilItsDurationEnds()
        {
            World.New();
            // A fixed seed makes the shake offsets the same on every run, so the thresholds below
            // hold.
            UnityEngine.Random.InitState(1);
            var go = new GameObject("camera");
            go.transform.position = new Vector3(10f, 0f, 0f);
            // The shake list is private to the effects object held by ShakeTest, so it is reached
            // by field name to count active shakes.
            var shakes = World.Field<IList>(World.Field<CViewEffects>(go.AddComponent<ShakeTest>(), "viewEffects"), "m_ShakeList");

            float early = 0f, late = 0f, maxAngle = 0f;
            // Movement in frames 0 to 99 sums into early and in frames 650 to 749 into late, to
            // compare shake strength at start and end.
            for (int frame = 0; frame < 750; frame++)
            {
                Vector3 before = go.transform.position;
                Engine.Step();
                float moved = Vector3.Distance(before, go.transform.position);
                if (frame < 100) early += moved;
                else if (frame >= 650) late += moved;
                // Euler x runs 0 to 360, so min(x, 360 - x) gives the tilt from zero either way;
                // 359.9 counts as 0.1 degrees.
                maxAngle = Math.Max(maxAngle, Math.Min(go.transform.eulerAngles.x, 360f - go.transform.eulerAngles.x));
                // Each frame the object must stay within 0.35 of its start, so the shake only
                // jitters around the rest point and never drifts.
                Assert.True(Vector3.Distance(go.transform.position, new Vector3(10f, 0f, 0f)) < 0.35f);
            }
            Assert.Single(shakes);
            // Early movement must exceed ten times late movement, showing strength falls, while
            // late > 0 shows the shake still runs at frame 749.
            Assert.True(early > 10f * late && late > 0f);
            Assert.True(maxAngle > 0.02f);

            // A further 0.2 seconds ends the shake: the list empties and position and rotation
            // return exactly to their rest values.
            Engine.Run(0.2f);
            Assert.Empty(shakes);
            Assert.Equal(new Vector3(10f, 0f, 0f), go.transform.position);
            Assert.Equal(Vector3.zero, go.transform.eulerAngles);
        }

        [Fact]
        public void ShakeCommandsStopAndRetuneTheLongestShakeAndAtMost32Run()
        {
            World.New();
            var effects = new CViewEffects();
            // Forty starts with durations 1 to 40 are sent, but the list keeps only MAX_SHAKES of
            // them, which the test name puts at 32.
            for (int i = 1; i <= 40; i++)
                effects.Shake(new ScreenShake_t { command = (int)ShakeCommand_t.SHAKE_START, amplitude = 1f, frequency = 10f, duration = i });
            var shakes = World.Field<IList>(effects, "m_ShakeList");
            Assert.Equal(CViewEffects.MAX_SHAKES, shakes.Count);

            effects.Shake(new ScreenShake_t { command = (int)ShakeCommand_t.SHAKE_AMPLITUDE, amplitude = 7f });
            effects.Shake(new ScreenShake_t { command = (int)ShakeCommand_t.SHAKE_FREQUENCY, frequency = 3f });
            // The amplitude and frequency commands change only entry 31, the one the test name
            // calls the longest; entry 30 keeps amplitude 1.
            Assert.Equal(7f, World.Field<float>(shakes[31], "amplitude"));
            Assert.Equal(3f, World.Field<float>(shakes[31], "frequency"));
            Assert.Equal(1f, World.Field<float>(shakes[30], "amplitude"));

            // One stop command empties the whole list.
            effects.Shake(new ScreenShake_t { command = (int)ShakeCommand_t.SHAKE_STOP });
            Assert.Empty(shakes);
        }

        [Fact]
        public void ViewPunchTestKeysPunchTheViewAndThePunchSettlesBackToRest()
        {
            World.New();
            var player = new GameObject("player").AddComponent<ViewPunchTest>();
            player.transform.eulerAngles = new Vector3(0f, 90f, 0f);
            Engine.Step();

            // With yaw 90, key O sets punch (1, 2, 1), and the log shows the view at yaw 92, that
            // is 90 plus the punch's 2.
            Input.PressKey(KeyCode.O);
            Engine.Step();
            Assert.Equal(new Vector3(1f, 2f, 1f), player.GetPunchAngles());
            Assert.Equal("S2U: (1.00, 92.00, 1.00)", World.log[World.log.Count - 1]);
            // Two seconds let the punch settle to zero, and the rotation comes back within 0.1
            // degree of yaw 90.
            Engine.Run(2f);
            Assert.Equal(Vector3.zero, player.GetPunchAngles());
            Assert.True(Quaternion.Angle(player.transform.rotation, Quaternion.Euler(0f, 90f, 0f)) < 0.1f);

            Input.PressKey(KeyCode.T);
            Engine.Step();
            Assert.Equal(new Vector3(0f, 0f, 10f), player.GetPunchAngles());
            Engine.Run(2f);
            Assert.Equal(Vector3.zero, player.GetPunchAngles());
        }

        [Fact]
        public void ViewPunchKicksThroughVelocityAndResetRespectsTolerance()
        {
            World.New();
            var player = new GameObject("player").AddComponent<ViewPunchTest>();
            Engine.Step();
            // Kicking by 2 on x and running 0.1 seconds gives more than 1 on x, so the punch
            // builds over frames rather than at once.
            player.ViewPunch(new Vector3(2f, 0f, 0f));
            Engine.Run(0.1f);
            Assert.True(player.GetPunchAngles().x > 1f);

            // With tolerance 0.5 the reset leaves a punch above 1 alone; with no argument it
            // zeroes both angles and velocity.
            player.ViewPunchReset(0.5f);
            Assert.True(player.GetPunchAngles().x > 1f);
            player.ViewPunchReset();
            Assert.Equal(Vector3.zero, player.GetPunchAngles());
            Assert.Equal(Vector3.zero, player.m_Local.m_vecPunchAngleVel);
        }

        /// <summary>
        /// Cases in binary: 5 is 101 and 4 is 100, so 5 has 4, adding gives 5, removing gives 1; 6
        /// is 110, which shares only 100 with 5, so HasFlag is false, adding gives 7 and removing
        /// gives 1.
        /// </summary>
        [Theory]
        [InlineData(5, 4, true, 5, 1)]
        [InlineData(5, 6, false, 7, 1)]
        public void IntExtensionsTestAddAndRemoveFlags(int value, int flag, bool has, int added, int removed)
        {
            Assert.Equal(has, value.HasFlag(flag));
            Assert.Equal(added, value.AddFlag(flag));
            Assert.Equal(removed, value.RemoveFlag(flag));
        }

        [Fact]
        public void VectorMaAddsTheScaledDirection()
        {
            // VectorMa adds scale times direction: (1, 0, 0) + 2 * (0, 1, -2) = (1, 2, -4).
            Assert.Equal(new Vector3(1f, 2f, -4f), VectorExtensions.VectorMa(new Vector3(1f, 0f, 0f), 2f, new Vector3(0f, 1f, -2f)));
        }

        [Fact]
        public void ObservableDictionaryRaisesItsEventsForEachChange()
        {
            var dict = new ObservableDictionary<string, string>();
            var events = new List<string>();
            dict.KeyValueChanged += a => events.Add("kv " + a.Action + " " + a.Key + "=" + a.Value);
            dict.CollectionChanged += (s, e) => events.Add("cc " + e.Action);
            dict.PropertyChanged += (s, e) => events.Add("pc " + e.PropertyName);

            dict["a"] = "1";
            dict["a"] = "2";
            dict.Add("b", "3");
            // Adding an existing key raises no event and throws nothing, so "b" keeps 3.
            dict.Add("b", "4");
            dict.Remove("a");
            dict["c"] = null;
            dict.Clear();

            // Replacing a value raises no Count change, Remove raises no key-value event, a null
            // value prints as an empty string, and Clear raises Reset.
            Assert.Equal(new[]
            {
                "kv Add a=1", "cc Add", "pc Count",
                "kv Replace a=2", "cc Replace",
                "kv Add b=3", "cc Add", "pc Count",
                "cc Remove", "pc Count",
                "kv Add c=", "cc Add", "pc Count",
                "cc Reset", "pc Count"
            }, events);
            Assert.Empty(dict);
        }

        class Loader : MonoBehaviour
        {
            public object loaded;

            IEnumerator Load()
            {
                // The first yield waits 0.1 seconds; the two strings after it are the values
                // CoroutineWithData can report.
                yield return new WaitForSeconds(0.1f);
                yield return "first";
                yield return "last";
            }

            IEnumerator Start()
            {
                var data = new CoroutineWithData(this, Load());
                // Start waits on the wrapped coroutine, so loaded is set only once Load has run to
                // its end.
                yield return data.coroutine;
                loaded = data.result;
            }
        }

        [Fact]
        public void CoroutineWithDataHandsOnTheLastYieldedValueThroughTheFrameLoop()
        {
            World.New();
            var loader = new GameObject("loader").AddComponent<Loader>();
            // At 0.06 seconds the 0.1 second wait is still running, so nothing is loaded; after
            // 0.2 more the result is the last yielded value, not the first.
            Engine.Run(0.06f);
            Assert.Null(loader.loaded);
            Engine.Run(0.2f);
            Assert.Equal("last", loader.loaded);
        }

        [Fact]
        public void LightmapFalloffCullsByFacingTypeAndRadius()
        {
            World.New();
            var point = new bspworldlight { type = emittype_t.emit_point, radius = 10f };
            Vector3 up = Vector3.up, down = Vector3.down, delta = Vector3.up;
            // As asserted, a point light gives 1 with down and up as the first two vectors and 0
            // when both are up or both are down.
            Assert.Equal(1f, Lightmap.Engine_WorldLightAngle(point, ref down, ref up, ref delta));
            Assert.Equal(0f, Lightmap.Engine_WorldLightAngle(point, ref up, ref up, ref delta));
            Assert.Equal(0f, Lightmap.Engine_WorldLightAngle(point, ref down, ref down, ref delta));

            Vector3 near = new Vector3(0f, 4f, 0f), far = new Vector3(0f, 11f, 0f);
            // Radius 10 at distance 4 gives 1/16, an inverse square; distance 11 is past the
            // radius and gives 0, while with no radius set it gives 1/121; a default spotlight
            // gives 0 at distance 4.
            Assert.Equal(1f / 16f, Lightmap.Engine_WorldLightDistanceFalloff(point, ref near));
            Assert.Equal(0f, Lightmap.Engine_WorldLightDistanceFalloff(point, ref far));
            Assert.Equal(1f / 121f, Lightmap.Engine_WorldLightDistanceFalloff(new bspworldlight { type = emittype_t.emit_point }, ref far));
            Assert.Equal(0f, Lightmap.Engine_WorldLightDistanceFalloff(new bspworldlight { type = emittype_t.emit_spotlight }, ref near));
        }

        /// <summary>
        /// Adds nothing, so the tests below check the base weapon's rules.
        /// </summary>
        class TestWeapon : CBaseCombatWeapon
        {
        }

        [Fact]
        public void WeaponAmmoAndHudHintRulesFollowClipsOwnerAndReserve()
        {
            World.New();
            var weapon = new GameObject("weapon").AddComponent<TestWeapon>();
            // A new weapon with no ammo type counts as having ammo.
            Assert.True(weapon.HasAmmo() && weapon.HasAnyAmmo());

            weapon.m_iPrimaryAmmoType = HL2GameRules.GetAmmoDef().Index("SMG1");
            weapon.GetWpnData().iMaxClip1 = 30;
            // Once it uses SMG1 with a 30 round clip, and has no owner and no clip rounds set, it
            // has no ammo.
            Assert.False(weapon.HasAmmo() || weapon.HasPrimaryAmmo());

            var player = new GameObject("player").AddComponent<CBasePlayer>();
            player.className = "player";
            weapon.SetOwner(player);
            weapon.m_iClip1 = 10;
            // With an owner and 10 in the clip it can be selected, but no reload hint shows while
            // the owner's reserve is 0.
            Assert.True(weapon.CanBeSelected() && weapon.HasPrimaryAmmo());
            Assert.False(weapon.ShouldDisplayReloadHUDHint());

            World.Field<int[]>(player, "m_iAmmo")[weapon.m_iPrimaryAmmoType] = 5;
            // A reserve of 5 with 10 in the clip shows the reload hint, while 15 in the clip does
            // not; the alt-fire hint shows while no secondary ammo type is set.
            Assert.True(weapon.ShouldDisplayReloadHUDHint());
            Assert.True(weapon.ShouldDisplayAltFireHUDHint());
            weapon.m_iClip1 = 15;
            Assert.False(weapon.ShouldDisplayReloadHUDHint());
            weapon.m_iClip1 = 0;
            World.Field<int[]>(player, "m_iAmmo")[weapon.m_iPrimaryAmmoType] = 1;
            // An empty clip still counts as having ammo when the owner holds 1 in reserve.
            Assert.True(weapon.HasAmmo());

            weapon.m_iSecondaryAmmoType = HL2GameRules.GetAmmoDef().Index("AR2");
            // Setting AR2 as secondary ammo, with none of it in the owner's reserve, turns the
            // alt-fire hint off.
            Assert.False(weapon.ShouldDisplayAltFireHUDHint());
        }
    }
}
