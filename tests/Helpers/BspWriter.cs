using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Tests
{
    // Writes small BSP maps for tests and scripts: a header of 64 lumps (version 19-21), the entity lump
    // (0), the brush models (14; bounds only, "*N" in call order) and the game lump (35) holding the
    // static props "sprp" (version 4-6). Numbers are map units and axes (x forward, y left, z up).
    //   new BspWriter().Model(-512, -512, -64, 512, 512, 256).Entity("classname", "worldspawn")
    //       .Prop("models/box.mdl", new float[] { 0, 0, 0 }).Write(Path.Combine(game, "maps", "a.bsp"));
    // Mdl(...) writes the header of a model file (name and hull bounds), as SourceStudioModel reads it.
    public class BspWriter
    {
        public int version = 20, propVersion = 6;
        readonly List<string[]> entities = new List<string[]>();
        readonly List<float[]> models = new List<float[]>();
        readonly List<string> propNames = new List<string>();
        readonly List<System.Action<BinaryWriter>> props = new List<System.Action<BinaryWriter>>();

        /// <summary>An entity block of keys and values, kept in this order.</summary>
        public BspWriter Entity(params string[] keysAndValues) { entities.Add(keysAndValues); return this; }

        /// <summary>The next brush model: min x y z, max x y z.</summary>
        public BspWriter Model(params float[] minsMaxs) { models.Add(minsMaxs); return this; }

        /// <summary>A static prop; flags 0x10 is "no shadow", solid 0 is not solid.</summary>
        public BspWriter Prop(string model, float[] origin, float[] angles = null, int skin = 0, byte solid = 6,
            byte flags = 0, float fadeMin = -1, float fadeMax = 0, float fadeScale = 1)
        {
            if (!propNames.Contains(model)) propNames.Add(model);
            props.Add(w =>
            {
                foreach (float f in origin.Concat(angles ?? new float[3])) w.Write(f);
                w.Write((ushort)propNames.IndexOf(model)); w.Write((ushort)0); w.Write((ushort)0);
                w.Write(solid); w.Write(flags); w.Write(skin); w.Write(fadeMin); w.Write(fadeMax);
                foreach (float f in origin) w.Write(f);
                if (propVersion >= 5) w.Write(fadeScale);
                if (propVersion >= 6) { w.Write((ushort)0); w.Write((ushort)0); }
            });
            return this;
        }

        public byte[] ToBytes()
        {
            var lumps = new Dictionary<int, byte[]>();
            var text = new StringBuilder();
            foreach (string[] e in entities)
            {
                text.Append("{\n");
                for (int i = 0; i + 1 < e.Length; i += 2) text.Append($"\"{e[i]}\" \"{e[i + 1]}\"\n");
                text.Append("}\n");
            }
            lumps[0] = Encoding.ASCII.GetBytes(text.Append('\0').ToString());
            var m = new BinaryWriter(new MemoryStream());
            foreach (float[] b in models) { foreach (float f in b) m.Write(f); m.Write(new byte[24]); }
            lumps[14] = ((MemoryStream)m.BaseStream).ToArray();

            var sprp = new BinaryWriter(new MemoryStream());
            sprp.Write(propNames.Count);
            foreach (string n in propNames) { var name = new byte[128]; Encoding.ASCII.GetBytes(n).CopyTo(name, 0); sprp.Write(name); }
            sprp.Write(0); sprp.Write(props.Count);
            foreach (var p in props) p(sprp);
            byte[] sprpBytes = ((MemoryStream)sprp.BaseStream).ToArray();

            var file = new BinaryWriter(new MemoryStream());
            file.Write(Encoding.ASCII.GetBytes("VBSP")); file.Write(version);
            int offset = 4 + 4 + 64 * 16 + 4;
            for (int i = 0; i < 64; i++)
            {
                int length = i == 35 ? 4 + 16 + sprpBytes.Length : lumps.TryGetValue(i, out byte[] l) ? l.Length : 0;
                file.Write(length > 0 ? offset : 0); file.Write(length); file.Write(0); file.Write(0);
                offset += length;
            }
            file.Write(1);
            for (int i = 0; i < 64; i++)
            {
                if (lumps.TryGetValue(i, out byte[] l)) file.Write(l);
                if (i != 35) continue;
                file.Write(1); file.Write(('s' << 24) | ('p' << 16) | ('r' << 8) | 'p');
                file.Write((ushort)0); file.Write((ushort)propVersion);
                file.Write((int)file.BaseStream.Position + 8); file.Write(sprpBytes.Length); file.Write(sprpBytes);
            }
            return ((MemoryStream)file.BaseStream).ToArray();
        }

        public void Write(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, ToBytes());
        }

        /// <summary>A model file header: "IDST", version 48, the name at 12, hull min and max at 104.</summary>
        public static void Mdl(string path, string name, float[] hullMin, float[] hullMax)
        {
            var w = new BinaryWriter(new MemoryStream());
            w.Write(Encoding.ASCII.GetBytes("IDST")); w.Write(48); w.Write(0);
            var n = new byte[64]; Encoding.ASCII.GetBytes(name).CopyTo(n, 0); w.Write(n);
            w.Write(160); w.Write(new byte[24]);
            foreach (float f in hullMin.Concat(hullMax)) w.Write(f);
            w.Write(new byte[32]);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, ((MemoryStream)w.BaseStream).ToArray());
        }
    }
}
