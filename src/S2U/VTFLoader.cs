using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using VTFLibrary;

namespace S2U
{
    public static class VTFLoader
    {
        /// <summary>
        /// The texture of a VTF file under the game's materials folder (the path holds the
        /// extension), found on disk or in a package, or null when it is found nowhere or cannot
        /// be read. The native library reads files by name, so the bytes go through a temp file.
        /// </summary>
        public static Texture2D LoadFile(string path)
        {
            SourceFileSearch search = new SourceFileSearch("materials/" + path);
            if (!search.fileFound)
            {
                return null;
            }

            string tempFile = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(tempFile, search.GetFileBytes());

                VTFLib.VTFFile file = new VTFLib.VTFFile();
                if (!file.Load(tempFile))
                {
                    S2UDebugging.Write("VTFLoader: cannot load " + path + ": " + VTFLib.vlGetLastError(), ConsoleType.Warning);
                    return null;
                }

                int width = (int)file.GetWidth();
                int height = (int)file.GetHeight();
                byte[] pixels = new byte[width * height * 4];
                IntPtr dest = Marshal.AllocHGlobal(pixels.Length);
                try
                {
                    if (!file.ConvertToRGBA8888(file.GetData(), dest))
                    {
                        S2UDebugging.Write("VTFLoader: cannot convert " + path + ": " + VTFLib.vlGetLastError(), ConsoleType.Warning);
                        return null;
                    }

                    // VTF rows run top to bottom; the engine keeps row 0 at the bottom.
                    file.FlipImage(dest);
                    Marshal.Copy(dest, pixels, 0, pixels.Length);
                }
                finally
                {
                    Marshal.FreeHGlobal(dest);
                }

                Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
                texture.name = Path.GetFileNameWithoutExtension(path);
                texture.LoadRawTextureData(pixels);
                texture.Apply();
                texture.filterMode = SourceGraphics.textureFilterMode;
                SourceGraphics.loadedTextures.Add(texture);
                return texture;
            }
            finally
            {
                File.Delete(tempFile);
            }
        }
    }
}
