using System.IO;
using System.Text;

namespace Tests
{
    // Writes small VTF 7.2 files: an 80-byte header, no thumbnail, one mipmap, one frame, then the
    // image data as given (rows top to bottom, or 4x4 blocks for DXT). Format numbers are VTF's:
    // 0 RGBA8888, 3 BGR888, 5 I8, 12 BGRA8888, 13 DXT1, 15 DXT5.
    public static class VtfWriter
    {
        public static byte[] Vtf(int width, int height, int format, params byte[] data)
        {
            var ms = new MemoryStream(); var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("VTF\0")); w.Write(7u); w.Write(2u); w.Write(80u);
            w.Write((ushort)width); w.Write((ushort)height); w.Write(0u); w.Write((ushort)1); w.Write((ushort)0);
            w.Write(new byte[4]); w.Write(new byte[12]); w.Write(new byte[4]); w.Write(1f);
            w.Write(format); w.Write((byte)1); w.Write(-1); w.Write((byte)0); w.Write((byte)0); w.Write((ushort)1);
            w.Write(new byte[80 - 65]);
            w.Write(data);
            return ms.ToArray();
        }

        /// <summary>An RGBA8888 file; the pixels are given as r, g, b, a bytes, top row first.</summary>
        public static byte[] Rgba(int width, int height, params byte[] rgba) => Vtf(width, height, 0, rgba);

        public static void Save(string gameFolder, string path, byte[] bytes)
        {
            string full = Path.Combine(gameFolder, "hl2", path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllBytes(full, bytes);
        }
    }
}
