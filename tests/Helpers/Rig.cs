using System.Collections.Generic;
using S2U;
using UnityEngine;

namespace Tests
{
    /// <summary>A map entity for tests that records the inputs it takes.</summary>
    [LINK_ENTITY_TO_CLASS("test_probe", typeof(Probe))]
    public class Probe : CBaseEntity
    {
        public readonly List<(string input, string value, CBaseEntity activator, CBaseEntity caller)> hits = new List<(string, string, CBaseEntity, CBaseEntity)>();

        [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "Hit")]
        public void InputHit(inputdata_t d) => hits.Add(("Hit", null, d.pActivator, d.pCaller));

        [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_STRING, "Say")]
        public void InputSay(inputdata_t d) => hits.Add(("Say", d.value.String, d.pActivator, d.pCaller));
    }

    /// <summary>What a level holds besides entity keys: brush models and the player rig.</summary>
    public static class Rig
    {
        /// <summary>A brush model of the current map with a box collider (or a mesh one, as triggers have); returns its "model" key.</summary>
        public static string Brush(Vector3 center, Vector3 size, bool mesh = false)
        {
            var models = SourceMap.currentMap.models;
            if (models.Count == 0) models.Add(new GameObject("world"));
            var go = new GameObject("model" + models.Count);
            if (mesh) go.AddComponent<MeshCollider>().sharedMesh = new Mesh { bounds = new Bounds(center, size) };
            else { var box = go.AddComponent<BoxCollider>(); box.center = center; box.size = size; }
            models.Add(go);
            return "*" + (models.Count - 1);
        }

        /// <summary>The player rig as the game's scene holds it: a controller on the entity layer with a camera.</summary>
        public static SourcePlayer Player(Vector3 at)
        {
            SourcePlayer player = null;
            Engine.BuildScene(() =>
            {
                var go = new GameObject("player") { layer = SourceEngine.entityLayer };
                go.transform.position = at;
                go.AddComponent<CharacterController>();
                new GameObject("camera").AddComponent<Camera>().transform.SetParent(go.transform, false);
                player = go.AddComponent<SourcePlayer>();
            });
            return player;
        }
    }
}
