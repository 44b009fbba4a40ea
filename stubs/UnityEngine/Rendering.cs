// Engine stand-in: textures, materials, meshes, renderers, cameras and lights as plain data.
// Nothing is drawn: the engine's renderer is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14, DXT1 = 10, DXT5 = 12 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
        public int anisoLevel = 1;
    }

    /// <summary>Pixels are kept as RGBA32, row 0 at the bottom as the engine keeps them.</summary>
    public class Texture2D : Texture
    {
        Color32[] pixels;
        byte[] raw;
        public TextureFormat format { get; private set; }
        public bool mipmap { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height; this.format = format; mipmap = mipChain;
            pixels = Enumerable.Repeat(new Color32(205, 205, 205, 255), width * height).ToArray();
        }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public Color[] GetPixels() => pixels.Select(p => (Color)p).ToArray();
        public void SetPixels32(Color32[] colors) { if (colors.Length != pixels.Length) throw new ArgumentException("Array size does not match the texture"); pixels = (Color32[])colors.Clone(); }
        public void SetPixels(Color[] colors) => SetPixels32(colors.Select(c => (Color32)c).ToArray());
        /// <summary>
        /// Coordinates outside the texture are always clamped here, whatever wrapMode holds; the
        /// engine honours the wrap mode instead.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        /// <summary>RGBA32 data sets the pixels; other formats keep the bytes as they are (no decoder here).</summary>
        public void LoadRawTextureData(byte[] data)
        {
            raw = (byte[])data.Clone();
            if (format == TextureFormat.RGBA32 && data.Length >= pixels.Length * 4)
                for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
        }
        public byte[] GetRawTextureData() => raw ?? pixels.SelectMany(p => new[] { p.r, p.g, p.b, p.a }).ToArray();
        /// <summary>
        /// Empty in this stub, while the engine uploads the pixels to the graphics card here.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        public bool Resize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; return true; }
    }

    public class Cubemap : Texture { }
    public class RenderTexture : Texture { public RenderTexture(int w, int h, int depth) { width = w; height = h; } }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        /// <summary>Every name is found: the stand-in has no shader files to miss.</summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var p in source.props) props[p.Key] = p.Value; }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetTexture(string n, Texture t) => props[n] = t;
        public Texture GetTexture(string n) => props.TryGetValue(n, out object v) ? v as Texture : null;
        public bool HasProperty(string n) => props.ContainsKey(n);
        public void SetColor(string n, Color c) => props[n] = c;
        public Color GetColor(string n) => props.TryGetValue(n, out object v) && v is Color c ? c : Color.white;
        public void SetFloat(string n, float f) => props[n] = f;
        public float GetFloat(string n) => props.TryGetValue(n, out object v) && v is float f ? f : 0f;
        public void SetInt(string n, int i) => props[n] = (float)i;
        /// <summary>
        /// Both keyword calls are ignored in this stub; the engine switches the shader keyword on
        /// the material.
        /// </summary>
        public void EnableKeyword(string k) { }
        public void DisableKeyword(string k) { }
    }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        /// <summary>As the engine's: reading hands out a copy, so a mesh changes only by assigning.</summary>
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = value; }
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0], uv2 = new Vector2[0];
        public int[] triangles = new int[0];
        public Color32[] colors32 = new Color32[0];
        Bounds _bounds;
        public Bounds bounds { get => _bounds; set => _bounds = value; }
        public int vertexCount => vertices.Length;
        public int subMeshCount = 1;
        /// <summary>
        /// The submesh index is ignored in this stub and the array replaces all triangles, while
        /// the engine sets only that submesh and checks the indices.
        /// </summary>
        public void SetTriangles(int[] tris, int submesh) => triangles = tris;
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { _bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            _bounds = b;
        }
        /// <summary>
        /// Every normal becomes up in this stub, whereas the engine computes normals from the
        /// triangles.
        /// </summary>
        public void RecalculateNormals() => normals = vertices.Select(_ => Vector3.up).ToArray();
        /// <summary>
        /// Normals and colors32 survive Clear in this stub; the engine clears all vertex data.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Gives the shared mesh itself in this stub; the engine's mesh getter makes and hands out
        /// a copy for this filter.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    namespace Rendering
    {
        public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
        public enum AmbientMode { Skybox, Trilight, Flat, Custom }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        /// <summary>
        /// Gives the shared array in this stub; the engine's materials getter hands out copies of
        /// the materials.
        /// </summary>
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value ?? new Material[0]; }
        public Material sharedMaterial { get => sharedMaterials.FirstOrDefault(); set => sharedMaterials = value == null ? new Material[0] : new[] { value }.Concat(sharedMaterials.Skip(1)).ToArray(); }
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public int lightmapIndex = -1;
        public Vector4 lightmapScaleOffset = new Vector4(1, 1, 0, 0);
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
        public Bounds bounds => GetComponent<MeshFilter>()?.sharedMesh is Mesh m ? new Bounds(transform.TransformPoint(m.bounds.center), Vector3.Scale(m.bounds.size, transform.lossyScale)) : new Bounds(transform.position, Vector3.zero);
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class LineRenderer : Renderer { }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        /// <summary>The camera last rendered; the host sets it, as the engine does while drawing.</summary>
        public static Camera current { get; set; }
        static Camera _main;
        /// <summary>
        /// The engine's Camera.main has no setter and looks only at enabled cameras; this stub
        /// checks any camera found and lets a host override it.
        /// </summary>
        public static Camera main { get => _main ?? Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera"); set => _main = value; }
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = Color.black;
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        public bool orthographic;
        /// <summary>A ray from the camera through a point of its view (0..1 on each axis; 0.5, 0.5 is the centre).</summary>
        public Ray ViewportPointToRay(Vector3 p)
        {
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), w = h * Screen.width / Screen.height;
            Vector3 dir = transform.forward + transform.right * ((p.x * 2f - 1f) * w) + transform.up * ((p.y * 2f - 1f) * h);
            return new Ray(transform.position, dir);
        }
        /// <summary>Marks this camera as the one being rendered (Camera.current), as a render of the frame would.</summary>
        public void Render() { current = this; }
    }

    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f, range = 10f, spotAngle = 30f, bounceIntensity = 1f, shadowStrength = 1f;
        public LightShadows shadows;
        public int cullingMask = -1;
    }

    public class LightmapData
    {
        public Texture2D lightmapColor, lightmapDir, shadowMask;
    }
    public enum LightmapsMode { NonDirectional, CombinedDirectional }
    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps = new LightmapData[0];
        public static LightmapsMode lightmapsMode;
    }

    public static class RenderSettings
    {
        public static Material skybox;
        public static Color ambientLight = Color.black;
        public static Rendering.AmbientMode ambientMode;
        public static bool fog;
        public static Color fogColor;
        public static float ambientIntensity = 1f;
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float r) { }
        public static void DrawLine(Vector3 a, Vector3 b) { }
    }

    public static class Screen
    {
        public static int width = 1280, height = 720;
    }
}
