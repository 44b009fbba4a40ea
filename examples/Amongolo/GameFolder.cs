// The script that makes the example's game folder (run by `--make-map DIR`): the map (a BSP v20 file
// with the floor and walls, two trigger brushes and the entities the game names), the sound scripts
// and the sounds they name (short tones), a skybox of blank textures, and one package holding the
// map's materials and the zombie's sounds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Amongolo
{
    /// <summary>
    /// Writes the example's game folder under DIR/amongolo. Write puts the map built by Map first,
    /// then the sound manifest and one sound script built from Sounds, synthesising a tone for each
    /// wave with Wav. Waves under npc/ and the three materials (a VMT and a Vtf texture each) are
    /// gathered in a path-to-bytes dictionary, which Vpk packs into pak01_dir.vpk last. The other
    /// waves and the six skybox faces go out as loose files through Put. Map lays out the BSP lumps
    /// from Brushes and Entities, and Crc32 serves Vpk's directory entries.
    /// </summary>
    public static class GameFolder
    {
        /// <summary>The mod folder that the scene's game profile reads (its game folder is hl2).</summary>
        public const string Mod = "amongolo";

        // Sound script name, channel, then the waves (more than one: a random choice) with their length and pitch.
        static readonly (string script, string channel, string[] waves, float seconds, int hz)[] Sounds =
        {
            ("Weapon_Shotgun.Single", "CHAN_WEAPON", new[] { "weapons/shotgun/shotgun_fire.wav" }, 0.4f, 220),
            ("Weapon_Shotgun.Double", "CHAN_WEAPON", new[] { "weapons/shotgun/shotgun_dbl_fire.wav" }, 0.5f, 180),
            ("Weapon_Shotgun.Special1", "CHAN_ITEM", new[] { "weapons/shotgun/shotgun_cock.wav" }, 0.3f, 600),
            ("Weapon_Shotgun.Reload", "CHAN_ITEM", new[] { "weapons/shotgun/shotgun_reload1.wav", "weapons/shotgun/shotgun_reload2.wav" }, 0.2f, 800),
            ("Zombie.Pain", "CHAN_VOICE", new[] { "npc/zombie/zombie_pain1.wav", "npc/zombie/zombie_pain2.wav" }, 0.5f, 300),
            ("Zombie.Alert", "CHAN_VOICE", new[] { "npc/zombie/zombie_alert1.wav", "npc/zombie/zombie_alert2.wav" }, 0.6f, 250),
            ("Zombie.Moan", "CHAN_VOICE", new[] { "npc/zombie/moan1.wav" }, 1.5f, 120),
            ("Zombie.Attack", "CHAN_VOICE", new[] { "npc/zombie/zo_attack1.wav" }, 0.5f, 350),
            ("Zombie.AttackHit", "CHAN_WEAPON", new[] { "npc/zombie/claw_strike1.wav" }, 0.2f, 900),
            ("Zombie.AttackMiss", "CHAN_WEAPON", new[] { "npc/zombie/claw_miss1.wav" }, 0.2f, 1000),
            ("Amongal.Angry", "CHAN_STATIC", new[] { "amongolo/amogal_angry.wav" }, 3f, 90),
        };

        /// <summary>
        /// Every path is relative to DIR/Mod. Put creates any missing folders, so the order of
        /// writes only matters for the package, which must come after all its entries are gathered.
        /// </summary>
        public static void Write(string dir)
        {
            // The mod folder sits directly in DIR, matching the profile's mod name "amongolo" so
            // the loader finds maps/amongolo.bsp there.
            string mod = Path.Combine(dir, Mod);
            Put(mod, "maps/amongolo.bsp", Map());
            // The manifest only names the script file that is written once every sound block has
            // been appended.
            Put(mod, "scripts/game_sounds_manifest.txt", Encoding.ASCII.GetBytes("\"game_sounds_manifest\"\n{\n\t\"precache_file\"\t\"scripts/game_sounds_amongolo.txt\"\n}\n"));
            var scripts = new StringBuilder();
            var package = new Dictionary<string, byte[]>();
            // One script block per Sounds entry, plus one generated wave file per listed wave.
            foreach (var s in Sounds)
            {
                scripts.Append($"\"{s.script}\"\n{{\n\t\"channel\"\t\"{s.channel}\"\n\t\"volume\"\t\"VOL_NORM\"\n\t\"pitch\"\t\"PITCH_NORM\"\n");
                // A single wave becomes a plain "wave" key, and several become an "rndwave" block
                // listing each one. For example, Zombie.Pain gets two wave lines inside rndwave.
                scripts.Append(s.waves.Length == 1 ? $"\t\"wave\"\t\"{s.waves[0]}\"\n" : "\t\"rndwave\"\n\t{\n" + string.Concat(s.waves.Select(w => $"\t\t\"wave\"\t\"{w}\"\n")) + "\t}\n");
                scripts.Append("}\n\n");
                for (int i = 0; i < s.waves.Length; i++)
                {
                    // Each later wave of the same script is 40 Hz higher, so the variants differ.
                    // For example, Zombie.Pain's two waves are tones of 300 and 340 Hz, each 0.5 s
                    // long.
                    byte[] wav = Wav(s.seconds, s.hz + 40 * i);
                    // Only the zombie's waves (paths under npc/) go into the package. The shotgun
                    // and amongal waves are written as loose files under sound/.
                    if (s.waves[i].StartsWith("npc/")) package["sound/" + s.waves[i]] = wav;
                    else Put(mod, "sound/" + s.waves[i], wav);
                }
            }
            Put(mod, "scripts/game_sounds_amongolo.txt", Encoding.ASCII.GetBytes(scripts.ToString()));
            // Six 4×4 faces of grey 90, named by the worldspawn's skyname "sky_amongolo" plus a
            // side suffix.
            foreach (string side in new[] { "bk", "dn", "ft", "lf", "rt", "up" })
            {
                Put(mod, $"materials/skybox/sky_amongolo{side}.vtf", Vtf(4, 90));
            }
            // Each material gets a VMT naming its own path as base texture and an 8×8 texture.
            // That size matches the 8×8 width and height Map writes into each texture data entry.
            foreach (var (material, gray) in new[] { ("amongolo/floor", 70), ("amongolo/wall", 120), ("tools/toolstrigger", 200) })
            {
                package[$"materials/{material}.vmt"] = Encoding.ASCII.GetBytes($"\"LightmappedGeneric\"\n{{\n\t\"$basetexture\"\t\"{material}\"\n}}\n");
                package[$"materials/{material}.vtf"] = Vtf(8, (byte)gray);
            }
            // Dictionary entries keep insertion order here, so the zombie sounds come before the
            // materials in the tree.
            Put(mod, "pak01_dir.vpk", Vpk(package));
        }

        static void Put(string mod, string path, byte[] data)
        {
            // Path.Combine keeps path's forward slashes; Directory.CreateDirectory creates every
            // missing level and accepts folders that already exist.
            string full = Path.Combine(mod, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllBytes(full, data);
        }

        /// <summary>A tone as 8-bit mono PCM at 8 kHz, fading out.</summary>
        static byte[] Wav(float seconds, int hz)
        {
            // One byte per sample at 8000 samples a second; for example, 0.4 s gives 3200 samples.
            int n = (int)(seconds * 8000);
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // The RIFF size counts everything after this field: "WAVE", the 24-byte fmt chunk and
            // the 8-byte data header make 36, plus the n sample bytes.
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + n);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt ")); w.Write(16);
            // The fmt chunk: PCM format 1, one channel, 8000 Hz, 8000 bytes a second, one-byte
            // blocks, 8 bits a sample.
            w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(n);
            // Samples are unsigned around 128, with amplitude 40 falling linearly to 0 by the end.
            // Halfway through a 220 Hz tone the peak is about 128 ± 20, so values stay well inside
            // 0–255.
            for (int i = 0; i < n; i++) w.Write((byte)(128 + 40 * (1f - (float)i / n) * Math.Sin(2 * Math.PI * hz * i / 8000)));
            return ms.ToArray();
        }

        /// <summary>A VTF 7.2 texture of one RGBA8888 image, no mipmaps and no thumbnail, all one grey.</summary>
        static byte[] Vtf(int size, byte gray)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Signature, version 7.2 as major and minor, then the header size 80, which the
            // padding below fills up to.
            w.Write(Encoding.ASCII.GetBytes("VTF\0")); w.Write(7u); w.Write(2u); w.Write(80u);
            // Width and height are the same, followed by flags 0, one frame, and first frame 0.
            w.Write((ushort)size); w.Write((ushort)size); w.Write(0u); w.Write((ushort)1); w.Write((ushort)0);
            // Reflectivity is the grey as three 0–1 floats between padding, followed by a bump
            // scale of 1.
            w.Write(new byte[4]); w.Write(gray / 255f); w.Write(gray / 255f); w.Write(gray / 255f); w.Write(new byte[4]); w.Write(1f);
            // Image format 0, one mip level, 0xFFFFFFFF for no low-resolution image and its zero
            // size, then depth 1.
            w.Write(0u); w.Write((byte)1); w.Write(0xFFFFFFFFu); w.Write((byte)0); w.Write((byte)0); w.Write((ushort)1);
            // The fields above take 65 bytes, so 15 zero bytes bring the pixel data to offset 80.
            w.Write(new byte[80 - ms.Length]);
            // Four bytes a pixel, opaque grey. An 8×8 texture gets 256 bytes of pixel data.
            for (int i = 0; i < size * size; i++) w.Write(new[] { gray, gray, gray, (byte)255 });
            return ms.ToArray();
        }

        /// <summary>A VPK version 2 directory file with every file's data after the tree (archive index 0x7fff).</summary>
        static byte[] Vpk(Dictionary<string, byte[]> files)
        {
            // The tree and the file data are built separately, because the header needs both
            // lengths before either is written.
            var tree = new MemoryStream(); var tw = new BinaryWriter(tree);
            var data = new MemoryStream();
            // Every tree string is NUL-terminated. An empty string is the single NUL that ends a
            // level.
            void Str(string s) { tw.Write(Encoding.ASCII.GetBytes(s)); tw.Write((byte)0); }
            // The tree nests extension, then directory, then file name. For example,
            // "materials/amongolo/wall.vtf" is filed under "vtf", then "materials/amongolo", then
            // "wall".
            foreach (var byExt in files.GroupBy(f => Path.GetExtension(f.Key).TrimStart('.')))
            {
                Str(byExt.Key);
                // Path.GetDirectoryName uses the platform separator, so backslashes are turned
                // back into the forward slashes the tree stores.
                foreach (var byDir in byExt.GroupBy(f => Path.GetDirectoryName(f.Key).Replace('\\', '/')))
                {
                    Str(byDir.Key);
                    foreach (var f in byDir)
                    {
                        Str(Path.GetFileNameWithoutExtension(f.Key));
                        // The entry's CRC, no preload bytes, and archive index 0x7fff, so the data
                        // is read from this file after the tree.
                        tw.Write(Crc32(f.Value)); tw.Write((ushort)0); tw.Write((ushort)0x7fff);
                        // The offset is relative to the start of the data section, followed by the
                        // length and the 0xffff entry terminator.
                        tw.Write((uint)data.Length); tw.Write((uint)f.Value.Length); tw.Write((ushort)0xffff);
                        data.Write(f.Value, 0, f.Value.Length);
                    }
                    // Ends this directory's file list.
                    Str("");
                }
                // Ends this extension's directory list.
                Str("");
            }
            // Ends the extension list, and so the whole tree.
            Str("");
            var ms = new MemoryStream(); var w = new BinaryWriter(ms);
            // The 28-byte header: signature, version 2, tree size, data size, and three zero
            // section sizes. The data section then starts right after header and tree.
            w.Write(0x55aa1234u); w.Write(2u); w.Write((uint)tree.Length); w.Write((uint)data.Length); w.Write(0u); w.Write(0u); w.Write(0u);
            w.Write(tree.ToArray()); w.Write(data.ToArray());
            return ms.ToArray();
        }

        static uint Crc32(byte[] data)
        {
            // CRC-32 with the reflected polynomial 0xedb88320, starting from all ones and inverted
            // at the end.
            uint crc = 0xffffffff;
            foreach (byte b in data)
            {
                crc ^= b;
                // Shifts one bit at a time. Whenever the low bit is set, the polynomial is XORed
                // in.
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xedb88320 : crc >> 1;
            }
            return ~crc;
        }

        /// <summary>
        /// The map's entities in the order the map loader reads them: a brush entity's "model" key
        /// first, every entity's "hammerid" last but for its outputs. Positions are map units
        /// (x forward, y left, z up, 1 unit = 1 inch).
        /// </summary>
        public static readonly string[][] Entities =
        {
            new[] { "classname", "worldspawn", "skyname", "sky_amongolo", "mapversion", "1", "hammerid", "1" },
            new[] { "classname", "info_player_start", "origin", "0 0 40", "angles", "0 90 0", "spawnflags", "1", "hammerid", "2" },
            new[] { "classname", "amon_gamemanager", "targetname", "gm", "origin", "0 0 0", "hammerid", "3" },
            new[] { "classname", "info_target", "targetname", "amogalnode", "origin", "0 -120 0", "hammerid", "4" },
            new[] { "classname", "logic_auto", "spawnflags", "1", "origin", "0 0 16", "hammerid", "5", "OnMapSpawn", "gm,AdjustAmbientLight,,0,-1" },
            new[] { "model", "*1", "classname", "trigger_once", "targetname", "trig_tv", "spawnflags", "1", "hammerid", "6",
                "OnTrigger", "gm,StartCreepyTVSequence,,0,-1", "OnTrigger", "!player,DisableWeapon,,0,-1",
                "OnTrigger", "gm,DoTvStatic,0.5,0,-1", "OnTrigger", "tvvideo,PlayVideo,,0.5,-1" },
            new[] { "classname", "amongolo_unity_video", "targetname", "tvvideo", "renderertarget", "tv", "videofile", "amogal_tape.mp4", "playontv", "1", "origin", "0 315 40", "hammerid", "7",
                "OnVideoEnded", "gm,DoTvStatic,1.5,0,-1", "OnVideoEnded", "gm,UncageAmongal,,1.5,-1", "OnVideoEnded", "gm,PlayEscapeMusic,,1.5,-1",
                "OnVideoEnded", "gm,ToggleRunText,,1.5,-1", "OnVideoEnded", "!player,EnableWeapon,,1.5,-1" },
            new[] { "model", "*2", "classname", "trigger_once", "targetname", "trig_exit", "spawnflags", "1", "hammerid", "8",
                "OnTrigger", "gm,StopEscapeMusic,,0,-1", "OnTrigger", "gm,ToggleRunText,,0,-1", "OnTrigger", "gm,CleanEvil,,0,-1",
                "OnTrigger", "!player,PlayHolsterAnim,,0,-1", "OnTrigger", "endvideo,PlayVideo,,0.5,-1" },
            new[] { "classname", "amongolo_unity_video", "targetname", "endvideo", "videofile", "samuel.mp4", "playontv", "0", "origin", "0 1100 40", "hammerid", "9",
                "OnVideoEnded", "gm,PlaySamuelMusic,,0,-1", "OnVideoEnded", "samuel,Trigger,,0,-1" },
        };

        // Boxes in map units (min, max) and their material: model 0 is the world, 1 and 2 the triggers.
        static readonly (int model, string material, float[] min, float[] max)[] Brushes =
        {
            (0, "amongolo/floor", new float[] { -320, -160, -16 }, new float[] { 320, 1440, 0 }),
            (0, "amongolo/wall", new float[] { -320, -176, 0 }, new float[] { 320, -160, 160 }),
            (0, "amongolo/wall", new float[] { -320, 1440, 0 }, new float[] { 320, 1456, 160 }),
            (0, "amongolo/wall", new float[] { 320, -176, 0 }, new float[] { 336, 1456, 160 }),
            (0, "amongolo/wall", new float[] { -336, -176, 0 }, new float[] { -320, 1456, 160 }),
            (1, "tools/toolstrigger", new float[] { -128, 192, 0 }, new float[] { 128, 240, 80 }),
            (2, "tools/toolstrigger", new float[] { -320, 1024, 0 }, new float[] { 320, 1064, 80 }),
        };

        /// <summary>
        /// The map as a BSP version 20 file: entities, planes, texture data and infos, vertices, faces
        /// (one quad a box side, wound clockwise seen from the front, no lightmap), edges, surface
        /// edges, models, an empty game lump and the texture name strings.
        /// </summary>
        public static byte[] Map()
        {
            // Lumps are keyed by lump number and created on first use. Each L call wraps the same
            // stream, whose position stays at its end, so writes append.
            var lumps = new Dictionary<int, MemoryStream>();
            BinaryWriter L(int i) => new BinaryWriter(lumps.TryGetValue(i, out MemoryStream s) ? s : lumps[i] = new MemoryStream());
            // Distinct keeps first appearance, so floor is 0, wall 1 and toolstrigger 2. That
            // index appears in the string table, texture data and texture info.
            string[] materials = Brushes.Select(b => b.material).Distinct().ToArray();
            var names = new MemoryStream();
            foreach (string m in materials)
            {
                // Lump 44 holds each name's offset into the names blob: 0, then 15 for the
                // 14-character "amongolo/floor" plus its NUL.
                L(44).Write((int)names.Length);
                names.Write(Encoding.ASCII.GetBytes(m + "\0"));
                BinaryWriter td = L(2);
                // One texture data entry per material: reflectivity 0.5 grey, the name's index,
                // and 8×8 as both size and view size.
                td.Write(0.5f); td.Write(0.5f); td.Write(0.5f); td.Write(Array.IndexOf(materials, m)); td.Write(8); td.Write(8); td.Write(8); td.Write(8);
                // Three texture infos per material, one per axis the face points along, so a
                // face's texinfo is material × 3 + axis.
                for (int axis = 0; axis < 3; axis++)
                {
                    BinaryWriter ti = L(6);
                    // s and t are the two axes across a face along axis. For the floor's top (axis
                    // 2), s is x and t is y.
                    int s = (axis + 1) % 3, t = (axis + 2) % 3;
                    // The texture vectors at 0.125 come first, then the lightmap vectors at
                    // 0.0625, each with s before t. An 8-texel texture at 1/8 texel a unit repeats
                    // every 64 units.
                    foreach (float scale in new[] { 0.125f, 0.0625f })
                        foreach (int a in new[] { s, t })
                        {
                            for (int c = 0; c < 3; c++) ti.Write(c == a ? scale : 0f);
                            ti.Write(0f);
                        }
                    // Tool materials get the 0x80 and 0x400 surface flag bits; every other
                    // material gets none.
                    ti.Write(m.StartsWith("tools/") ? 0x80 | 0x400 : 0);
                    ti.Write(Array.IndexOf(materials, m));
                }
            }
            // Lump 43 is the names blob that lump 44's offsets point into.
            L(43).Write(names.ToArray());

            // Running totals that give each face its first vertex, first surface edge and its own
            // index.
            int vertices = 0, surfedges = 0, faces = 0;
            L(12).Write(0); // edge 0 is never used: a surface edge's sign gives its direction
            // Model 0 is the world and models 1 and 2 the triggers named "*1" and "*2" by the
            // entities. Each model's faces are contiguous, starting at firstFace.
            for (int model = 0; model <= Brushes.Max(b => b.model); model++)
            {
                int firstFace = faces;
                // The bounds start inverted, so the first box's min and max replace them.
                float[] mins = { float.MaxValue, float.MaxValue, float.MaxValue }, maxs = { float.MinValue, float.MinValue, float.MinValue };
                foreach (var b in Brushes.Where(b => b.model == model))
                {
                    for (int c = 0; c < 3; c++) { mins[c] = Math.Min(mins[c], b.min[c]); maxs[c] = Math.Max(maxs[c], b.max[c]); }
                    for (int axis = 0; axis < 3; axis++)
                        foreach (int sign in new[] { 1, -1 })
                        {
                            // at is the plane's position on axis: the box's max for the face
                            // pointing +axis, its min for the one pointing −axis.
                            int s = (axis + 1) % 3, t = (axis + 2) % 3;
                            float at = sign > 0 ? b.max[axis] : b.min[axis];
                            BinaryWriter pl = L(1);
                            // One plane per face, so a face's plane index equals its face index.
                            // The floor's bottom (min z −16, pointing down) gets normal (0,0,−1)
                            // and distance 16.
                            for (int c = 0; c < 3; c++) pl.Write(c == axis ? (float)sign : 0f);
                            pl.Write(sign * at); pl.Write(axis);
                            // Counter-clockwise seen from the front, then reversed.
                            var quad = sign > 0
                                ? new[] { (b.min[s], b.min[t]), (b.max[s], b.min[t]), (b.max[s], b.max[t]), (b.min[s], b.max[t]) }
                                : new[] { (b.min[s], b.min[t]), (b.min[s], b.max[t]), (b.max[s], b.max[t]), (b.max[s], b.min[t]) };
                            // Each face writes four new vertices, in clockwise order after the
                            // reversal, with none shared between faces.
                            foreach (var (u, v) in quad.Reverse())
                            {
                                var p = new float[3]; p[axis] = at; p[s] = u; p[t] = v;
                                foreach (float c in p) L(3).Write(c);
                            }
                            for (int k = 0; k < 4; k++)
                            {
                                // Edge k runs from vertex k to vertex k+1, wrapping from the
                                // fourth back to the first.
                                L(12).Write((ushort)(vertices + k)); L(12).Write((ushort)(vertices + (k + 1) % 4));
                                // Surface edge j points at edge j + 1, the one written for it past
                                // the unused edge 0. A positive value keeps the edge's written
                                // direction.
                                L(13).Write(surfedges + k + 1);
                            }
                            BinaryWriter f = L(7);
                            // Plane index, side 0, no node flag, the first surface edge and the 4
                            // edges.
                            f.Write((ushort)(faces)); f.Write((byte)0); f.Write((byte)0); f.Write(surfedges); f.Write((short)4);
                            // The texinfo for this material and axis; the floor's top is 0 × 3 + 2
                            // = 2.
                            f.Write((short)(Array.IndexOf(materials, b.material) * 3 + axis)); f.Write((short)-1); f.Write((short)-1);
                            // No light styles, no lightmap offset, then the face's area. The
                            // floor's top is 640 × 1600 = 1,024,000 square units.
                            f.Write(new byte[] { 255, 255, 255, 255 }); f.Write(-1); f.Write((b.max[s] - b.min[s]) * (b.max[t] - b.min[t]));
                            // Zeroed lightmap extents, the face as its own original face, and no
                            // primitives or smoothing groups.
                            f.Write(new byte[16]); f.Write(faces); f.Write((ushort)0); f.Write((ushort)0); f.Write(0u);
                            // Each box side adds 4 vertices, 4 surface edges and 1 face; seven
                            // boxes make 42 faces and 168 vertices.
                            vertices += 4; surfedges += 4; faces++;
                        }
                }
                // Each model entry is its bounds, a zero origin, head node 0, and its face range.
                // The world spans (−336, −176, −16) to (336, 1456, 160).
                BinaryWriter md = L(14);
                foreach (float c in mins.Concat(maxs)) md.Write(c);
                md.Write(0f); md.Write(0f); md.Write(0f); md.Write(0); md.Write(firstFace); md.Write(faces - firstFace);
            }
            // The game lump holds only a count of 0.
            L(35).Write(0);
            // Each entity is a brace block of quoted key-value lines in array order, and a NUL
            // ends the whole text.
            L(0).Write(Encoding.ASCII.GetBytes(string.Concat(Entities.Select(e =>
                "{\n" + string.Concat(Enumerable.Range(0, e.Length / 2).Select(i => $"\"{e[2 * i]}\" \"{e[2 * i + 1]}\"\n")) + "}\n")) + "\0"));

            var file = new MemoryStream();
            var w = new BinaryWriter(file);
            // The header is "VBSP" and version 20, followed by a zeroed table of 64 16-byte lump
            // entries and map revision 1, 1036 bytes in all.
            w.Write(Encoding.ASCII.GetBytes("VBSP")); w.Write(20);
            w.Write(new byte[64 * 16]); w.Write(1);
            var table = new List<(int offset, int length)>();
            for (int i = 0; i < 64; i++)
            {
                while (file.Length % 4 != 0) w.Write((byte)0);
                // Lumps never written get a zero length at the current offset. Each lump begins on
                // a 4-byte boundary after the padding.
                byte[] data = lumps.TryGetValue(i, out MemoryStream s) ? s.ToArray() : new byte[0];
                table.Add(((int)file.Length, data.Length));
                w.Write(data);
            }
            // The directory sits right after the 8-byte identity and version, so it is overwritten
            // in place.
            file.Position = 8;
            // Each lump gets its offset, its length, version 0 and an identifier of 0.
            foreach (var (offset, length) in table) { w.Write(offset); w.Write(length); w.Write(0); w.Write(0); }
            return file.ToArray();
        }
    }
}
