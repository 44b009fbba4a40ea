/*
 * Reads lights.rad into an array of texture names, each with a colour and an intensity. Load
 * collapses whitespace, skips shadow directives, allows an ldr or hdr prefix token on BSP versions
 * above 18, and logs lines that fail to parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace S2U
{
    static class SourceLightsRad
    {
        static readonly string lightsFile = "lights.rad";
        /// <summary>
        /// Keeps its previous value, null before any load, when lights.rad is not found, because
        /// Load returns before assigning it.
        /// </summary>
        public static SurfaceLightTexture[] radLightTextures;
        public class SurfaceLightTexture
        {
            public string texture;
            public Color32 color;
            public float intensity;
            public override string ToString()
			{
				return String.Format("{0} {1} {2}", texture, color, intensity);
			}
            public SurfaceLightTexture(string tex, Color32 col, float intens)
            {
                texture = tex;
                color = col;
                intensity = intens;
            }
        }
        

        public static void Load()
        {
            var fileSearch = new SourceFileSearch(lightsFile);
            if (!fileSearch.fileFound)
            {
                return;
            }
            var fileStrings = fileSearch.GetFileStrings();
            fileStrings = (from x in fileStrings where !String.IsNullOrEmpty(x) select x).ToArray();
            var r = new Regex(@"\s+");
            var lightStrings = new List<SurfaceLightTexture>();
            for (var i = 0; i < fileStrings.Length; i++)
            {
                // Runs of whitespace become single spaces so Split gives one token per field; a
                // line with leading whitespace still yields an empty first token.
                var lightStringElements = r.Replace(fileStrings[i], " ").Split(' ');
                var offset = 0;
                // For BSP versions above 18, a first token starting with ldr or hdr shifts every
                // field by one. With no map loaded, or an older version, that token is read as the
                // texture name.
                if (SourceBSPLoader.map != null &&  SourceBSPLoader.map.header.version > 18)
                {
                    if (lightStringElements[0].StartsWith("ldr") ||
                     lightStringElements[0].StartsWith("hdr"))
                    {
                        offset++;
                    }
                }
                if (lightStringElements[0].StartsWith("forcetextureshadow") ||
                    lightStringElements[0].StartsWith("noshadow"))
                {
                    //shadow directives, skip over these
                    continue;
                }
                try
                {
                    // Fields are texture, red, green, blue and brightness; alpha is fixed at 255
                    // and brightness is divided by 255. Example: "tex 255 128 0 200" gives colour
                    // (255,128,0,255) and intensity about 0.784.
                    var light = new SurfaceLightTexture(lightStringElements[0 + offset],
                    new Color32((byte)int.Parse(lightStringElements[1 + offset]),
                    (byte)int.Parse(lightStringElements[2 + offset]),
                    (byte)int.Parse(lightStringElements[3 + offset]),
                    255),
                    float.Parse(lightStringElements[4 + offset]) / 255.0f);
                    lightStrings.Add(light);
                }

                catch
                {
                    // A missing field or bad number logs up to five tokens of the line and moves
                    // on; the bound on j stops reading past the end of a short line.
                    for (var j = offset; j <= 4 + offset && j < lightStringElements.Length; j++)
                    {
                        S2UDebugging.Write(lightStringElements[j], ConsoleType.Generic);
                    }
                }
            }
            radLightTextures = lightStrings.ToArray();
        }
    }
}
