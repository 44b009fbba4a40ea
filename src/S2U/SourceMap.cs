/*
 * Builds a scene from a map file. SourceMap creates the root object with its "models", "props" and
 * "entities" children. When the scene starts, SourceBSPLoader reads the file bytes, parses the
 * header's lump table and then seeks to each lump it needs. Models must load before entities,
 * because hiding trigger brushes indexes the list that LoadModels fills. Static props reach
 * BasePropStatic as text key pairs, in the same form the entity lump gives them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace S2U
{
    /// <summary>
    /// A loaded map: its header, its root object (named after the map) with the children "models"
    /// (the brush models by index) and "props", and the root that point entities go under.
    /// </summary>
    public class SourceMap
    {
        /// <summary>
        /// Static, so the map stays reachable after loading; SourceBSPLoader sets this and its own
        /// map field to the same object.
        /// </summary>
        public static SourceMap currentMap;

        public string name = "";
        public bspheader header;
        public GameObject root;
        public GameObject modelsRoot;
        public GameObject propsRoot;
        public GameObject entRoot;
        public List<GameObject> models = new List<GameObject>();

        public SourceMap(string name)
        {
            this.name = name;
            root = new GameObject(name);
            modelsRoot = new GameObject("models");
            modelsRoot.transform.SetParent(root.transform, false);
            propsRoot = new GameObject("props");
            propsRoot.transform.SetParent(root.transform, false);
            entRoot = new GameObject("entities");
            entRoot.transform.SetParent(root.transform, false);
        }
    }

    /// <summary>
    /// Loads maps/&lt;mapName&gt;.bsp through the file system as its settings say: the header, the brush
    /// models (each "*N" with a mesh of its bounds), the static props, then the entities.
    /// </summary>
    public class SourceBSPLoader : MonoBehaviour
    {
        public static SourceMap map;

        public BSPLoadSettings loadSettings = BSPLoadSettings.Default;

        /// <summary>
        /// Indices into the header's lump table, and the number of entries that table holds.
        /// </summary>
        const int LUMP_ENTITIES = 0, LUMP_MODELS = 14, LUMP_GAME_LUMP = 35, HEADER_LUMPS = 64;
        /// <summary>
        /// The four characters are packed with 's' in the highest byte and compared with each game
        /// lump id as ReadInt32 returns it.
        /// </summary>
        const int GAMELUMP_STATIC_PROPS = ('s' << 24) | ('p' << 16) | ('r' << 8) | 'p';
        const int STATIC_PROP_NO_SHADOW = 0x10;

        /// <summary>
        /// Open only while Start runs; the using block disposes it once entities are loaded.
        /// </summary>
        BinaryReader reader;

        /// <summary>Runs after the scene's objects have woken, so map entities can find them.</summary>
        private void Start()
        {
            // Stored before any loading step runs, so it is already in place when the map's parts
            // load.
            SourceGlobalVars.mapLoadType = loadSettings.mapLoadType;
            byte[] bytes = new SourceFileSearch("maps/" + loadSettings.mapName + ".bsp").GetFileBytes();
            if (bytes == null)
            {
                // Returns before a SourceMap is made, so map and currentMap keep whatever they
                // held.
                S2UDebugging.Write("Couldn't find map " + loadSettings.mapName, ConsoleType.Error);
                return;
            }

            SourceMap.currentMap = map = new SourceMap(loadSettings.mapName);
            using (reader = new BinaryReader(new MemoryStream(bytes)))
            {
                // The header comes first: Seek positions the reader from map.header, and every
                // lump read after it depends on that table.
                map.header = ReadHeader();
                SourceLightsRad.Load();
                // Models load before entities because LoadEntities hides trigger brushes by
                // indexing map.models.
                LoadModels();
                if (loadSettings.loadProps)
                {
                    LoadStaticProps();
                }

                if (loadSettings.loadEntities)
                {
                    bsplump lump = Seek(LUMP_ENTITIES);
                    // The entity lump is text; its filelen bytes are read from the lump's offset
                    // in one piece and decoded as UTF-8.
                    LoadEntities(Encoding.UTF8.GetString(reader.ReadBytes(lump.filelen)));
                }
            }
        }

        bspheader ReadHeader()
        {
            // The header sits at the start of the stream: two ints, then 64 lump entries of
            // offset, length, version and a four-character code (16 bytes each), then the
            // revision.
            var header = new bspheader { ident = reader.ReadInt32(), version = reader.ReadInt32(), lumps = new bsplump[HEADER_LUMPS] };
            for (int i = 0; i < HEADER_LUMPS; i++)
            {
                header.lumps[i] = new bsplump { fileofs = reader.ReadInt32(), filelen = reader.ReadInt32(), version = reader.ReadInt32(), fourCC = Encoding.ASCII.GetString(reader.ReadBytes(4)) };
            }

            header.mapRevision = reader.ReadInt32();
            return header;
        }

        bsplump Seek(int lump)
        {
            // Moves to the lump's offset and returns its entry, so the caller knows how many bytes
            // follow.
            reader.BaseStream.Position = map.header.lumps[lump].fileofs;
            return map.header.lumps[lump];
        }

        /// <summary>A map position in engine axes and metres.</summary>
        Vector3 ReadVector()
        {
            // C# evaluates arguments left to right, so the floats are read as x, y, z before
            // MapToEngine swaps y and z.
            return ConvertUtils.MapToEngine(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        /// <summary>
        /// Each model "*N" goes under "models" with its collider; its renderer is on a piece below it,
        /// where LoadLightmap looks. Pieces are static until an entity takes the model.
        /// </summary>
        void LoadModels()
        {
            bsplump lump = Seek(LUMP_MODELS);
            // Each model record is 48 bytes, three vectors (36) and three ints (12), so a lump of
            // 960 bytes holds 20 models, named *0 to *19.
            for (int i = 0; i < lump.filelen / 48; i++)
            {
                var model = new bspmodel { mins = ReadVector(), maxs = ReadVector(), origin = ReadVector(), headnode = reader.ReadInt32(), firstface = reader.ReadInt32(), numfaces = reader.ReadInt32() };
                var modelObject = new GameObject("*" + i);
                modelObject.transform.SetParent(map.modelsRoot.transform, false);
                modelObject.transform.localPosition = model.origin;

                // One mesh is shared by the renderer on the child piece and by the collider on the
                // model object itself.
                Mesh mesh = BoxMesh(modelObject.name, model.mins, model.maxs);

                var piece = new GameObject(modelObject.name + " mesh");
                piece.transform.SetParent(modelObject.transform, false);
                piece.isStatic = true;
                piece.AddComponent<MeshFilter>().sharedMesh = mesh;
                piece.AddComponent<MeshRenderer>();
                if (loadSettings.createColliders)
                {
                    modelObject.AddComponent<MeshCollider>().sharedMesh = mesh;
                }

                map.models.Add(modelObject);
            }
        }

        /// <summary>A box mesh between two corners, in whichever order they come.</summary>
        public static Mesh BoxMesh(string name, Vector3 a, Vector3 b)
        {
            Vector3 min = Vector3.Min(a, b), max = Vector3.Max(a, b);
            var vertices = new Vector3[8];
            for (int v = 0; v < 8; v++)
            {
                // The bits of v pick the corner: bit 0 chooses x, bit 1 y and bit 2 z, so v = 5
                // (binary 101) gives (max.x, min.y, max.z).
                vertices[v] = new Vector3((v & 1) == 0 ? min.x : max.x, (v & 2) == 0 ? min.y : max.y, (v & 4) == 0 ? min.z : max.z);
            }

            var mesh = new Mesh { name = name, vertices = vertices };
            // Twelve triangles, two for each of the box's six faces, over the eight corners
            // indexed as above.
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// The game lump "sprp": the model names, the leaves, then the props (version 4 ends with the
        /// lighting origin, 5 adds the fade scale, 6 the DX levels), each a BasePropStatic under "props".
        /// </summary>
        void LoadStaticProps()
        {
            bsplump lump = Seek(LUMP_GAME_LUMP);
            // A lump shorter than four bytes has no count and yields no game lumps; each directory
            // entry that follows is 16 bytes.
            int count = lump.filelen >= 4 ? reader.ReadInt32() : 0;
            var gameLumps = new List<bspgamelump>();
            for (int i = 0; i < count; i++)
            {
                gameLumps.Add(new bspgamelump { id = reader.ReadInt32(), flags = reader.ReadUInt16(), version = reader.ReadUInt16(), fileofs = reader.ReadInt32(), filelen = reader.ReadInt32() });
            }

            foreach (bspgamelump gameLump in gameLumps)
            {
                // Only the static prop lump is read; all other game lumps are passed over.
                if (gameLump.id != GAMELUMP_STATIC_PROPS)
                {
                    continue;
                }

                reader.BaseStream.Position = gameLump.fileofs;
                var names = new string[reader.ReadInt32()];
                for (int i = 0; i < names.Length; i++)
                {
                    // Each name is a fixed 128-byte field, and text after the first zero byte is
                    // dropped.
                    names[i] = Encoding.ASCII.GetString(reader.ReadBytes(128)).Split('\0')[0];
                }

                int leaves = reader.ReadInt32();
                // Leaf entries are two bytes each and are skipped, not stored.
                reader.BaseStream.Position += leaves * 2;
                int props = reader.ReadInt32();
                // The record size comes from the lump's remaining bytes, not from the version: 3
                // props in the last 180 bytes give 60 bytes each, and each record is read from
                // start + i × size, so the fields left unread are skipped.
                long start = reader.BaseStream.Position, size = props > 0 ? (gameLump.fileofs + gameLump.filelen - start) / props : 0;
                for (int i = 0; i < props; i++)
                {
                    reader.BaseStream.Position = start + i * size;
                    string origin = ReadNumbers(3), angles = ReadNumbers(3);
                    int type = reader.ReadUInt16();
                    reader.BaseStream.Position += 4;
                    int solid = reader.ReadByte(), flags = reader.ReadByte(), skin = reader.ReadInt32();
                    string fadeMin = ReadNumbers(1), fadeMax = ReadNumbers(1);
                    reader.BaseStream.Position += 12;
                    // Before version 5 the record has no fade scale, so "1" is used.
                    string fadeScale = gameLump.version >= 5 ? ReadNumbers(1) : "1";

                    SourceStudioModel model = SourceFileSystem.GetModel(names[type]);
                    // A missing model still gets an empty object named after it, so the prop
                    // entity exists; a collider is requested only when colliders are enabled and
                    // the prop's solid byte is non-zero.
                    GameObject prop = model != null ? model.GetInstance(map.propsRoot, loadSettings.createColliders && solid != 0).gameObject : new GameObject(names[type]);
                    prop.transform.SetParent(map.propsRoot.transform, false);
                    var entity = prop.AddComponent<BasePropStatic>();
                    // Keys go in as text pairs. Here "model" holds the index into the name table,
                    // not the name, and origin and angles stay in map units and axes.
                    string[] keys = { "classname", "prop_static", "origin", origin, "angles", angles, "model", type.ToString(), "skin", skin.ToString(),
                        "solid", solid.ToString(), "disableshadows", (flags & STATIC_PROP_NO_SHADOW) != 0 ? "1" : "0",
                        "fademindist", fadeMin, "fademaxdist", fadeMax, "fadescale", fadeScale };
                    for (int k = 0; k < keys.Length; k += 2)
                    {
                        entity.keyvalues.Add(keys[k], keys[k + 1]);
                    }

                    entity.OnEntityLoaded(false, SourceConfiguration.game, S2USettings.Inst.gameProfile.bspVersion);
                }
            }
        }

        /// <summary>The next floats as the map writes them in its keys, "x y z".</summary>
        string ReadNumbers(int count)
        {
            var numbers = new string[count];
            for (int i = 0; i < count; i++)
            {
                // The "R" format writes enough digits to read back the same float, and the
                // invariant culture keeps '.' as the decimal mark.
                numbers[i] = reader.ReadSingle().ToString("R", CultureInfo.InvariantCulture);
            }

            return string.Join(" ", numbers);
        }

        /// <summary>
        /// Each { "key" "value" ... } block goes to SourceEntityLoader with its keys in file order.
        /// Trigger brushes are hidden unless showTriggers is set.
        /// </summary>
        void LoadEntities(string text)
        {
            List<string> entity = null;
            for (int i = 0; i < text.Length; i++)
            {
                // Each '{' starts a fresh list; characters outside quotes, such as newlines, are
                // skipped.
                if (text[i] == '{')
                {
                    entity = new List<string>();
                }
                else if (text[i] == '"' && entity != null)
                {
                    // Jumping i to the closing quote means a brace inside a quoted value neither
                    // opens nor closes an entity.
                    int end = text.IndexOf('"', i + 1);
                    // Keys and values alternate in the list: even indices hold keys and odd
                    // indices hold values.
                    entity.Add(text.Substring(i + 1, end - i - 1));
                    i = end;
                }
                else if (text[i] == '}' && entity != null)
                {
                    SourceEntityLoader.Load(entity, false);
                    int classname = entity.IndexOf("classname");
                    // The model index comes from the first value with its star stripped, so "*3"
                    // turns off the renderers under map.models[3]; the model's collider is left in
                    // place.
                    if (!loadSettings.showTriggers && entity[0] == "model" && classname >= 0 && entity[classname + 1].StartsWith("trigger_"))
                    {
                        foreach (MeshRenderer renderer in map.models[int.Parse(entity[1].Substring(1))].GetComponentsInChildren<MeshRenderer>())
                        {
                            renderer.enabled = false;
                        }
                    }

                    entity = null;
                }
            }
        }
    }
}
