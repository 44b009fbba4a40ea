using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace S2U
{
    public static class ConvertUtils
    {
        /// <summary>
        /// "x y z" as a vector. Converted, a map position (x, y, z up, in units) becomes engine axes
        /// (x, z, y) in metres: map x on engine x, map y on engine z, map z on engine y (up);
        /// unconverted, the three numbers stay as they are, as angles need.
        /// </summary>
        public static Vector3 StringToVector(string s, bool convert = true)
        {
            string[] parts = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            float x = ToFloat(parts[0]), y = ToFloat(parts[1]), z = ToFloat(parts[2]);
            if (!convert)
            {
                return new Vector3(x, y, z);
            }

            return MapToEngine(x, y, z);
        }

        /// <summary>A map position (x, y, z up, in units) in engine axes and metres: (x, z, y) × worldScale.</summary>
        public static Vector3 MapToEngine(float x, float y, float z)
        {
            return new Vector3(x, z, y) * SourceConfiguration.worldScale;
        }

        /// <summary>"r g b" bytes as a colour of the given alpha.</summary>
        public static Color32 stringToColor(string s, byte alpha)
        {
            string[] parts = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return new Color32(Convert.ToByte(parts[0], CultureInfo.InvariantCulture), Convert.ToByte(parts[1], CultureInfo.InvariantCulture), Convert.ToByte(parts[2], CultureInfo.InvariantCulture), alpha);
        }

        public static bool StringEquals(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public static float ToFloat(string s)
        {
            return Convert.ToSingle(s, CultureInfo.InvariantCulture);
        }

        /// <summary>A copy of the texture turned a quarter turn (clockwise as seen), or null for null.</summary>
        public static Texture2D rotateTexture(Texture2D tex, bool clockwise)
        {
            if (tex == null)
            {
                return null;
            }

            int w = tex.width, h = tex.height;
            Color32[] source = tex.GetPixels32();
            Color32[] rotated = new Color32[source.Length];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Row 0 is the bottom; the copy is h wide and w high.
                    int nx = clockwise ? y : h - 1 - y;
                    int ny = clockwise ? w - 1 - x : x;
                    rotated[ny * h + nx] = source[y * w + x];
                }
            }

            Texture2D result = new Texture2D(h, w, TextureFormat.RGBA32, false);
            result.name = tex.name;
            result.SetPixels32(rotated);
            result.Apply();
            result.wrapMode = tex.wrapMode;
            result.filterMode = tex.filterMode;
            SourceGraphics.loadedTextures.Add(result);
            return result;
        }
    }

    public static class MathUtils
    {
        const float BULLET_MASS_GRAINS_TO_KG = 0.0000647989f;
        const float BULLET_IMPULSE_EXAGGERATION = 3.5f;

        /// <summary>The push of a bullet of this many grains at this many feet a second.</summary>
        public static float BULLET_IMPULSE(float grains, float ftpersec)
        {
            return ftpersec * 12f * grains * BULLET_MASS_GRAINS_TO_KG * BULLET_IMPULSE_EXAGGERATION;
        }

        /// <summary>1 over the squared length, never more than 1.</summary>
        public static float InvRSquared(Vector3 v)
        {
            return 1f / Mathf.Max(1f, Vector3.Dot(v, v));
        }

        /// <summary>Moves an angle in degrees toward a target by at most step, the short way round.</summary>
        public static float MoveToValueEuler(float current, float target, float step)
        {
            float delta = Mathf.Repeat(target - current + 180f, 360f) - 180f;
            if (Mathf.Abs(delta) <= step)
            {
                return target;
            }

            return current + Mathf.Sign(delta) * step;
        }

        /// <summary>Map units a second as metres a second.</summary>
        public static float SourceUnitsToMS(int units)
        {
            return units * SourceEngine.sourceUnit;
        }
    }

    public static class SourceUtil
    {
        /// <summary>An empty sound name takes the default.</summary>
        public static void ValidateSoundName(ref string name, string defaultName)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = defaultName;
            }
        }
    }

    public static class SourceGraphics
    {
        public static FilterMode textureFilterMode = FilterMode.Bilinear;
        /// <summary>Textures the framework has loaded; the filter mode applies to them and to those it will load.</summary>
        public static readonly List<Texture2D> loadedTextures = new List<Texture2D>();

        public static void SetTextureFilterMode(FilterMode mode)
        {
            textureFilterMode = mode;
            loadedTextures.RemoveAll(t => t == null);
            foreach (Texture2D texture in loadedTextures)
            {
                texture.filterMode = mode;
            }
        }
    }
}
