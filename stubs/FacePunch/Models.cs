// Plain stand-in for the outside model importer (FacePunch's mesh baker and the studio model reader):
// a full model importer would outgrow every caller, so this reads the model file's header (name and
// hull bounds) and gives the parent a box mesh of those bounds.
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace FacePunch
{
}

namespace FacePunch.MeshBaker
{
    /// <summary>What an instanced model is made of.</summary>
    public class ModelComponents
    {
        public GameObject gameObject;
        public MeshFilter meshFilter;
        public MeshRenderer meshRenderer;
        public Collider collider;
    }
}

namespace S2U
{
    using FacePunch.MeshBaker;

    public class SourceStudioModel
    {
        public string name = "";
        public string fileName = "";
        public Vector3 hullMin, hullMax;
        public bool loaded;

        /// <summary>
        /// Reads the header of models/....mdl through the file system: its name and hull bounds.
        /// False for a file found nowhere, and logged for one that is no model.
        /// </summary>
        public bool Load(string modelName)
        {
            fileName = modelName;
            byte[] bytes = new SourceFileSearch(modelName).GetFileBytes();
            if (bytes == null)
            {
                return loaded = false;
            }

            if (bytes.Length < 128 || Encoding.ASCII.GetString(bytes, 0, 4) != "IDST")
            {
                S2UDebugging.Write("Couldn't read model " + modelName, ConsoleType.Error);
                return loaded = false;
            }

            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                reader.BaseStream.Position = 12;
                name = Encoding.ASCII.GetString(reader.ReadBytes(64)).TrimEnd('\0');
                reader.BaseStream.Position = 104;
                hullMin = ReadVector(reader);
                hullMax = ReadVector(reader);
            }

            return loaded = true;
        }

        static Vector3 ReadVector(BinaryReader reader)
        {
            return ConvertUtils.MapToEngine(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        /// <summary>A child of the parent with a box mesh of the hull bounds; with colliders, a box collider of them too.</summary>
        public ModelComponents GetInstance(GameObject parent, bool generateColliders = false)
        {
            var model = new GameObject(string.IsNullOrEmpty(name) ? fileName : Path.GetFileName(name));
            model.transform.SetParent(parent.transform, false);

            Mesh mesh = SourceBSPLoader.BoxMesh(model.name, hullMin, hullMax);

            var components = new ModelComponents { gameObject = model };
            components.meshFilter = model.AddComponent<MeshFilter>();
            components.meshFilter.sharedMesh = mesh;
            components.meshRenderer = model.AddComponent<MeshRenderer>();
            if (generateColliders)
            {
                BoxCollider box = model.AddComponent<BoxCollider>();
                box.center = mesh.bounds.center;
                box.size = mesh.bounds.size;
                components.collider = box;
            }

            return components;
        }
    }
}
