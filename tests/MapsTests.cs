using System.IO;
using System.Linq;
using S2U;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;
using Xunit;

namespace Tests
{
    public class MapsTests
    {
        /// <summary>
        /// Map units become scene units through this factor, so 64 map units are expected at 64 * S
        /// = 1.6256.
        /// </summary>
        const float S = 0.0254f;

        /// <summary>A game folder with models/box.mdl (hull 0..16, 0..8, 0..32) and the map, loaded as scene 0 loads it.</summary>
        static SourceMap LoadMap(BspWriter bsp, BSPLoadSettings settings = null)
        {
            string game = World.TempFolder();
            // The tests expect this hull's bounds max at (16 * S, 32 * S, 8 * S). The map's z of
            // 32 lands on the scene's y, and y lands on z.
            BspWriter.Mdl(Path.Combine(game, "hl2", "models", "box.mdl"), "box.mdl", new float[] { 0, 0, 0 }, new float[] { 16, 8, 32 });
            // The first test reads this entry back as texture lights/white with intensity 2, which
            // is 510 / 255.
            File.WriteAllText(Path.Combine(game, "hl2", "lights.rad"), "hdr lights/white 255 128 0 510\n");
            bsp.Write(Path.Combine(game, "hl2", "maps", "small.bsp"));
            World.New(game);
            settings = settings ?? BSPLoadSettings.Default;
            settings.mapName = "small";
            Engine.BuildScene(() => new GameObject("loader").AddComponent<SourceBSPLoader>().loadSettings = settings);
            // SourceMap.currentMap is only read after half a second of frames, so the loader has
            // finished.
            Engine.Run(0.5f);
            return SourceMap.currentMap;
        }

        /// <summary>
        /// Model 0 spans the whole map and model 1 is the trigger brush. With the axes swapped, the
        /// trigger's expected bounds max is (64, 16, 32) * S.
        /// </summary>
        static BspWriter SmallMap() => new BspWriter()
            .Model(-512, -512, -64, 512, 512, 256).Model(0, 0, 0, 64, 32, 16)
            .Entity("model", "*1", "classname", "trigger_once", "hammerid", "4")
            .Entity("classname", "logic_auto", "hammerid", "1", "OnMapSpawn", "counter,Add,2,0,-1", "OnLoadGame", "counter,Add,5,0,-1")
            .Entity("classname", "math_counter", "targetname", "counter", "origin", "64 0 0", "max", "100", "hammerid", "2")
            .Prop("models/box.mdl", new float[] { 128, 0, 0 }, skin: 2, flags: 0x10, fadeMin: 100, fadeMax: 200, fadeScale: 0.5f);

        [Fact]
        public void MapLoadsHeaderBrushModelsAndEntitiesWithTheSettingsLoadType()
        {
            var settings = BSPLoadSettings.Default;
            // This load type is what lets OnLoadGame fire alongside OnMapSpawn.
            settings.mapLoadType = MapLoadType.MapLoad_LoadGame;
            SourceMap map = LoadMap(SmallMap(), settings);

            Assert.Same(map, SourceBSPLoader.map);
            Assert.Equal((20, 64), (map.header.version, map.header.lumps.Length));
            var lightmap = new GameObject().AddComponent<LoadLightmap>();
            lightmap.map = GameObject.Find("small");
            Assert.Equal(new[] { "*0 mesh", "*1 mesh" }, lightmap.GetModels().Select(t => t.name));
            Assert.All(lightmap.GetModels(), t => Assert.NotNull(t.GetComponent<MeshRenderer>()));

            GameObject brush = map.models[1];
            Assert.NotNull(brush.GetComponent<trigger_once>());
            Bounds bounds = brush.GetComponent<MeshCollider>().sharedMesh.bounds;
            Assert.Equal(Vector3.zero, bounds.min);
            Assert.Equal(new Vector3(64 * S, 16 * S, 32 * S), bounds.max);

            var counter = (math_counter)SourceEntitySystem.FindEntityByName(null, "counter");
            Assert.Same(map.entRoot.transform, counter.transform.parent);
            Assert.Equal(new Vector3(64 * S, 0, 0), counter.transform.position);
            Assert.Equal(7f, (float)World.Field<SourceOutput>(counter, "m_OutValue").Get());
            Assert.Equal(MapLoadType.MapLoad_LoadGame, SourceGlobalVars.mapLoadType);

            // The trigger's renderer is hidden by default once its trigger_once component exists.
            Assert.False(brush.GetComponentInChildren<MeshRenderer>().enabled);

            // SourceLightsRad is read by reflection from its static radLightTextures array.
            var rad = (System.Array)typeof(SourceMap).Assembly.GetType("S2U.SourceLightsRad").GetField("radLightTextures").GetValue(null);
            Assert.Equal(("lights/white", 2f), (World.Field<string>(rad.GetValue(0), "texture"), World.Field<float>(rad.GetValue(0), "intensity")));
        }

        [Theory]
        [InlineData(4, 1f)]
        [InlineData(5, 0.5f)]
        [InlineData(6, 0.5f)]
        public void StaticPropsBecomeBasePropStaticsUnderProps(int version, float fadeScale)
        {
            var bsp = SmallMap();
            bsp.propVersion = version;
            SourceMap map = LoadMap(bsp.Prop("models/other.mdl", new float[] { 0, 64, 0 }, solid: 0));

            var props = map.propsRoot.GetComponentsInChildren<BasePropStatic>();
            Assert.Equal(2, props.Length);
            BasePropStatic prop = props[0];
            Assert.Equal((0, 2, 6, true, 100f, 200f, fadeScale), (prop.model, prop.skin, prop.solid, prop.disableShadows, prop.fadeMinDist, prop.fadeMaxDist, prop.fadeScale));
            Assert.Equal(new Vector3(128 * S, 0, 0), prop.transform.position);
            Assert.Equal(new Vector3(16 * S, 32 * S, 8 * S), prop.GetComponent<MeshFilter>().sharedMesh.bounds.max);
            Assert.True(prop.GetComponent<BoxCollider>().enabled);
            // models/other.mdl is never written to the game folder, so the second prop gets model
            // index 1 but no mesh.
            Assert.Equal((1, 0), (props[1].model, props[1].solid));
            Assert.Null(props[1].GetComponent<MeshFilter>());
        }

        [Theory]
        [InlineData(false, false, false, false)]
        [InlineData(true, false, false, true)]
        public void LoadSettingsSwitchesLeaveOutWhatTheyTurnOff(bool entities, bool props, bool colliders, bool showTriggers)
        {
            var settings = new BSPLoadSettings { loadEntities = entities, loadProps = props, createColliders = colliders, showTriggers = showTriggers };
            SourceMap map = LoadMap(SmallMap(), settings);

            Assert.Equal(entities, map.models[1].GetComponent<trigger_once>() != null);
            Assert.Equal(entities, map.entRoot.transform.childCount > 0);
            Assert.Equal(props, map.propsRoot.transform.childCount > 0);
            Assert.Equal(colliders, map.models[0].GetComponent<MeshCollider>() != null);
            // This stays enabled in both rows. With entities off, no trigger component hides it,
            // and with entities on, showTriggers keeps it shown.
            Assert.True(map.models[1].GetComponentInChildren<MeshRenderer>().enabled);
        }

        [Theory]
        [InlineData("prop_dynamic")]
        [InlineData("prop_dynamic_override")]
        [InlineData("cycler")]
        public void ModelEntitiesInstanceTheirModel(string className)
        {
            // An empty map is loaded only so that the game folder with box.mdl is in place.
            LoadMap(new BspWriter());
            var entity = World.Load<CBaseEntity>("classname", className, "model", "models/box.mdl", "origin", "0 0 64");
            Engine.Step();

            var mesh = entity.GetComponentsInChildren<MeshFilter>().Single();
            Assert.Same(entity.transform, mesh.transform.parent);
            Assert.Equal(new Vector3(16 * S, 32 * S, 8 * S), mesh.sharedMesh.bounds.max);
            // Only cycler gets a BoxCollider for its model.
            Assert.Equal(className == "cycler", mesh.GetComponent<BoxCollider>() != null);
        }

        [Fact]
        public void StartFacingZeroAnglesWalksThePlayerAlongTheMapsX()
        {
            LoadMap(new BspWriter().Entity("classname", "info_player_start", "origin", "64 0 40", "angles", "0 0 0"));
            SourcePlayer player = Rig.Player(Vector3.zero);
            // The player is placed at the start during this run, before the controller starts
            // moving it.
            Engine.Run(0.1f);
            player.gameObject.AddComponent<FirstPersonController>();
            Input.SetAxis("Vertical", 1);
            Engine.Run(1f);
            // The start origin 64 0 40 maps to (64 * S, 40 * S, 0). The extra 5 on x is one second
            // of forward input along the map's x.
            Assert.True(Vector3.Distance(new Vector3(64 * S + 5, 40 * S, 0), player.transform.position) < 0.01f);
        }

        [Fact]
        public void SetModelCallsReplaceTheEntitysModel()
        {
            LoadMap(new BspWriter());
            var entity = World.Load<CBaseEntity>("classname", "info_target", "origin", "0 0 64");
            Engine.Step();
            var crate = new GameObject("crate");
            Resources.Add("crate", crate);

            Assert.True(entity.SetModel("models/box.mdl"));
            GameObject studio = entity.entityModel;
            Assert.NotNull(studio.GetComponentInChildren<MeshFilter>());
            // A failed SetModel or SetModelResource returns false and leaves the current model in
            // place.
            Assert.False(entity.SetModel("models/missing.mdl"));
            Assert.False(entity.SetModelResource("missing"));
            Assert.Same(studio, entity.entityModel);

            Assert.True(entity.SetModelResource("crate"));
            // Unity destroys objects at the end of the frame, so the old model only reads as
            // destroyed after a step.
            Engine.Step();
            Assert.False(studio);
            Assert.Equal("crate(Clone)", entity.entityModel.name);
            Assert.Same(entity.transform, entity.entityModel.transform.parent);

            // Passing null removes the model and still returns true; the entity itself survives.
            Assert.True(entity.SetModelGameObject(null));
            Engine.Step();
            Assert.False(entity.entityModel);
            Assert.True(entity);
        }
    }
}
