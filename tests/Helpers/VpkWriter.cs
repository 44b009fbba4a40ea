using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Tests
{
    // Writes small VPK packages for tests: a dir file (header version 1 or 2) and, for the files
    // selected by inArchive, their data in the archive name_000.vpk beside it ("pak01_dir.vpk" ->
    // "pak01_000.vpk"). Other files keep their data in the dir file after the tree (archive index
    // 0x7fff). The first preloadBytes bytes of every file go into the tree as preload data.
    // Keys of files are paths like "materials/a.vmt" ('/' separated; no extension and root allowed).
    public static class VpkWriter
    {
        public static void Write(string dirPath, Dictionary<string, byte[]> files, int version = 2,
            int preloadBytes = 0, Func<string, bool> inArchive = null)
        {
            var tree = new MemoryStream(); var tw = new BinaryWriter(tree);
            var dirData = new MemoryStream(); var archive = new MemoryStream();
            void Str(string s) { tw.Write(Encoding.UTF8.GetBytes(s)); tw.Write((byte)0); }
            var entries = files.Select(kv =>
            {
                string path = kv.Key.Replace('\\', '/'); int slash = path.LastIndexOf('/');
                string dir = slash < 0 ? " " : path.Substring(0, slash), file = path.Substring(slash + 1);
                int dot = file.LastIndexOf('.');
                return (ext: dot < 0 ? " " : file.Substring(dot + 1), dir, name: dot < 0 ? file : file.Substring(0, dot), key: kv.Key, data: kv.Value);
            }).ToList();
            foreach (var byExt in entries.GroupBy(e => e.ext))
            {
                Str(byExt.Key);
                foreach (var byDir in byExt.GroupBy(e => e.dir))
                {
                    Str(byDir.Key);
                    foreach (var e in byDir)
                    {
                        Str(e.name);
                        int pre = Math.Min(preloadBytes, e.data.Length);
                        bool arch = inArchive != null && inArchive(e.key);
                        var target = arch ? archive : dirData;
                        tw.Write(Crc32(e.data)); tw.Write((ushort)pre); tw.Write((ushort)(arch ? 0 : 0x7fff));
                        tw.Write((uint)target.Length); tw.Write((uint)(e.data.Length - pre)); tw.Write((ushort)0xffff);
                        tw.Write(e.data, 0, pre);
                        target.Write(e.data, pre, e.data.Length - pre);
                    }
                    Str("");
                }
                Str("");
            }
            Str("");
            tw.Flush();
            using (var w = new BinaryWriter(File.Create(dirPath)))
            {
                w.Write(0x55aa1234u); w.Write((uint)version); w.Write((uint)tree.Length);
                if (version == 2) { w.Write((uint)dirData.Length); w.Write(0u); w.Write(0u); w.Write(0u); }
                w.Write(tree.ToArray()); w.Write(dirData.ToArray());
            }
            if (archive.Length > 0)
            {
                string prefix = Path.Combine(Path.GetDirectoryName(dirPath) ?? "", Path.GetFileNameWithoutExtension(dirPath));
                if (prefix.EndsWith("_dir")) prefix = prefix.Substring(0, prefix.Length - 4);
                File.WriteAllBytes(prefix + "_000.vpk", archive.ToArray());
            }
        }

        public static uint Crc32(byte[] data)
        {
            uint crc = 0xffffffff;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xedb88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
