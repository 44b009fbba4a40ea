// Own code replacing the outside HLLib package library (a wrapper of a native library): it reads
// VPK directory packages (*_dir.vpk, header versions 1 and 2, with their name_NNN.vpk
// archives) in managed code, behind the same global static API the project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

public static class HLLib
{
    public enum HLPackageType { HL_PACKAGE_NONE = 0, HL_PACKAGE_VPK = 1 }
    public enum HLOption { HL_ERROR_SHORT_FORMATED = 1 }
    public enum HLDirectoryItemType { HL_ITEM_NONE = 0, HL_ITEM_FOLDER = 1, HL_ITEM_FILE = 2 }
    [Flags] public enum HLFindType { HL_FIND_FILES = 1, HL_FIND_FOLDERS = 2, HL_FIND_ALL = 3 }

    const uint VpkSignature = 0x55aa1234;
    const ushort DirArchiveIndex = 0x7fff;
    const uint NoPackage = uint.MaxValue;

    sealed class Item
    {
        public string Name;
        public bool IsFolder;
        public Package Owner;
        public IntPtr Handle;
        // Folder contents, in tree order, plus case-insensitive lookups by name.
        public List<Item> Items;
        public Dictionary<string, Item> Folders, Files;
        // File entry.
        public byte[] Preload;
        public ushort ArchiveIndex;
        public uint Offset, Length;
    }

    sealed class Package
    {
        public HLPackageType Type;
        public bool IsOpen;
        public string Path;        // dir file path, null when opened from memory
        public byte[] Memory;      // copy of the package when opened from memory
        public long DataStart;     // where the data of archive index 0x7fff starts in the dir file
        public Item Root;
        public List<Item> Handles = new List<Item>();
    }

    static readonly object sync = new object();
    static readonly Dictionary<uint, Package> packages = new Dictionary<uint, Package>();
    static readonly Dictionary<IntPtr, Item> items = new Dictionary<IntPtr, Item>();
    static uint nextPackageId;
    static long nextItemHandle = 1;
    // The one bound package of the library, whatever thread binds it.
    static uint bound = NoPackage;
    static string lastError = "";

    public static bool initialized { get; private set; }

    public static void InitializeHLLib()
    {
        lock (sync) { initialized = true; lastError = ""; }
    }

    /// <summary>Closes and deletes every package; handles given out before become invalid.</summary>
    public static void ShutdownHLLib()
    {
        lock (sync)
        {
            foreach (var id in new List<uint>(packages.Keys)) hlDeletePackage(id);
            bound = NoPackage;
            initialized = false;
        }
    }

    static bool Fail(string error) { lastError = error; return false; }

    public static string hlGetString(HLOption option)
    {
        lock (sync) return option == HLOption.HL_ERROR_SHORT_FORMATED ? lastError : "";
    }

    // ---- package type detection ----

    /// <summary>From the name: any *.vpk except an archive (name_NNN.vpk) is a VPK package.</summary>
    public static HLPackageType hlGetPackageTypeFromName(string name)
    {
        if (string.IsNullOrEmpty(name)) return HLPackageType.HL_PACKAGE_NONE;
        string file = System.IO.Path.GetFileName(name);
        if (!file.EndsWith(".vpk", StringComparison.OrdinalIgnoreCase)) return HLPackageType.HL_PACKAGE_NONE;
        return Regex.IsMatch(file, @"_\d{3}\.vpk$", RegexOptions.IgnoreCase) ? HLPackageType.HL_PACKAGE_NONE : HLPackageType.HL_PACKAGE_VPK;
    }

    /// <summary>From the first bytes of a package: the VPK signature 0x55aa1234 (little endian).</summary>
    public static HLPackageType hlGetPackageTypeFromMemory(IntPtr buffer, uint size)
    {
        if (buffer == IntPtr.Zero || size < 4) return HLPackageType.HL_PACKAGE_NONE;
        return (uint)Marshal.ReadInt32(buffer) == VpkSignature ? HLPackageType.HL_PACKAGE_VPK : HLPackageType.HL_PACKAGE_NONE;
    }

    /// <summary>From the name, and failing that from the first bytes of the file.</summary>
    public static HLPackageType hlGetPackageTypeFull(string path)
    {
        var type = hlGetPackageTypeFromName(path);
        if (type != HLPackageType.HL_PACKAGE_NONE || string.IsNullOrEmpty(path) || !File.Exists(path)) return type;
        try
        {
            var head = new byte[8];
            int n;
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) n = fs.Read(head, 0, 8);
            return n >= 4 && BitConverter.ToUInt32(head, 0) == VpkSignature ? HLPackageType.HL_PACKAGE_VPK : HLPackageType.HL_PACKAGE_NONE;
        }
        catch (IOException) { return HLPackageType.HL_PACKAGE_NONE; }
        catch (UnauthorizedAccessException) { return HLPackageType.HL_PACKAGE_NONE; }
    }

    // ---- package lifetime and binding ----

    public static bool hlCreatePackage(HLPackageType type, out uint packageID)
    {
        lock (sync)
        {
            packageID = NoPackage;
            if (type != HLPackageType.HL_PACKAGE_VPK) return Fail("Unsupported package type.");
            packageID = nextPackageId++;   // ids are never reused, so a stale id stays invalid
            packages[packageID] = new Package { Type = type };
            return true;
        }
    }

    /// <summary>Binds a package as the target of later calls. An unknown id fails and leaves the
    /// bound package as it was.</summary>
    public static bool hlBindPackage(uint packageID)
    {
        lock (sync)
        {
            if (packages.ContainsKey(packageID)) { bound = packageID; return true; }
            return Fail("Invalid package.");
        }
    }

    /// <summary>Closes the bound package (no-op when none is bound or it is not open).</summary>
    public static void hlPackageClose()
    {
        lock (sync) { if (packages.TryGetValue(bound, out var p)) Close(p); }
    }

    /// <summary>Closes and removes a package. Unknown or already deleted ids are ignored.</summary>
    public static void hlDeletePackage(uint packageID)
    {
        lock (sync)
        {
            if (!packages.TryGetValue(packageID, out var p)) return;
            Close(p);
            packages.Remove(packageID);
            if (bound == packageID) bound = NoPackage;
        }
    }

    static void Close(Package p)
    {
        foreach (var it in p.Handles) items.Remove(it.Handle);
        p.Handles.Clear();
        p.Root = null; p.Memory = null; p.Path = null; p.IsOpen = false;
    }

    // ---- opening ----

    /// <summary>Opens the bound package from a VPK dir file; mode flags are accepted and ignored
    /// (access is always read-only). The archives name_NNN.vpk are looked for beside it.</summary>
    public static bool hlPackageOpenFile(string fileName, uint mode)
    {
        lock (sync)
        {
            if (!packages.TryGetValue(bound, out var p)) return Fail("No package bound.");
            Close(p);
            byte[] head;
            try
            {
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The header and the tree that it sizes, as far as the file holds them; Parse checks them.
                    var br = new BinaryReader(fs);
                    byte[] start = br.ReadBytes(12);
                    long size = start.Length < 12 ? start.Length : (BitConverter.ToUInt32(start, 4) == 2 ? 28 : 12) + (long)BitConverter.ToUInt32(start, 8);
                    fs.Position = 0;
                    head = br.ReadBytes((int)Math.Min(size, fs.Length));
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return Fail("Error opening file " + fileName + ": " + e.Message);
            }
            if (!Parse(p, head)) return false;
            p.Path = fileName;
            return true;
        }
    }

    /// <summary>Opens the bound package from a VPK dir image in memory (copied). Files stored in
    /// archives cannot be read then, only those in the dir image itself.</summary>
    public static bool hlPackageOpenMemory(IntPtr data, uint size, uint mode)
    {
        lock (sync)
        {
            if (!packages.TryGetValue(bound, out var p)) return Fail("No package bound.");
            Close(p);
            if (data == IntPtr.Zero || size == 0) return Fail("Invalid memory buffer.");
            var copy = new byte[size];
            Marshal.Copy(data, copy, 0, (int)size);
            if (!Parse(p, copy)) return false;
            p.Memory = copy;
            return true;
        }
    }

    static bool Parse(Package p, byte[] b)
    {
        if (b.Length < 12 || BitConverter.ToUInt32(b, 0) != VpkSignature) return Fail("Invalid VPK signature.");
        uint version = BitConverter.ToUInt32(b, 4), treeSize = BitConverter.ToUInt32(b, 8);
        int pos = version == 2 ? 28 : 12;
        if ((version != 1 && version != 2) || pos + (long)treeSize > b.Length) return Fail("Invalid VPK header.");
        int end = pos + (int)treeSize;
        var root = NewItem(p, "root", true);
        try
        {
            for (string ext; (ext = ReadString(b, ref pos, end)) != "";)
                for (string dir; (dir = ReadString(b, ref pos, end)) != "";)
                {
                    var folder = root;
                    if (dir != " ")
                        foreach (var part in dir.Split('/', '\\'))
                            if (part.Length > 0) folder = SubFolder(folder, part);
                    for (string name; (name = ReadString(b, ref pos, end)) != "";)
                    {
                        if (pos + 18 > end) throw new InvalidDataException();
                        var f = NewItem(p, ext == " " ? name : name + "." + ext, false);
                        ushort preload = BitConverter.ToUInt16(b, pos + 4);
                        f.ArchiveIndex = BitConverter.ToUInt16(b, pos + 6);
                        f.Offset = BitConverter.ToUInt32(b, pos + 8);
                        f.Length = BitConverter.ToUInt32(b, pos + 12);
                        if (BitConverter.ToUInt16(b, pos + 16) != 0xffff) throw new InvalidDataException();
                        pos += 18;
                        if (pos + preload > end) throw new InvalidDataException();
                        f.Preload = new byte[preload];
                        Buffer.BlockCopy(b, pos, f.Preload, 0, preload);
                        pos += preload;
                        folder.Items.Add(f);
                        folder.Files[f.Name] = f;
                    }
                }
        }
        catch (InvalidDataException)
        {
            Close(p);
            return Fail("Invalid VPK directory tree.");
        }
        p.Root = root;
        p.DataStart = end;
        p.IsOpen = true;
        return true;
    }

    static string ReadString(byte[] b, ref int pos, int end)
    {
        int start = pos;
        while (pos < end && b[pos] != 0) pos++;
        if (pos >= end) throw new InvalidDataException();
        return Encoding.UTF8.GetString(b, start, pos++ - start);
    }

    static Item SubFolder(Item parent, string name)
    {
        if (parent.Folders.TryGetValue(name, out var f)) return f;
        f = NewItem(parent.Owner, name, true);
        parent.Items.Add(f);
        parent.Folders[name] = f;
        return f;
    }

    static Item NewItem(Package p, string name, bool folder)
    {
        var it = new Item { Name = name, IsFolder = folder, Owner = p, Handle = new IntPtr(nextItemHandle++) };
        if (folder)
        {
            it.Items = new List<Item>();
            it.Folders = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase);
            it.Files = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase);
        }
        items[it.Handle] = it;
        p.Handles.Add(it);
        return it;
    }

    // ---- folders and items ----

    /// <summary>The root folder of the bound, open package, or IntPtr.Zero.</summary>
    public static IntPtr hlPackageGetRoot()
    {
        lock (sync) return packages.TryGetValue(bound, out var p) && p.Root != null ? p.Root.Handle : IntPtr.Zero;
    }

    static Item Get(IntPtr handle) => handle != IntPtr.Zero && items.TryGetValue(handle, out var it) ? it : null;

    public static uint hlFolderGetCount(IntPtr folder)
    {
        lock (sync) { var f = Get(folder); return f != null && f.IsFolder ? (uint)f.Items.Count : 0u; }
    }

    public static IntPtr hlFolderGetItem(IntPtr folder, uint index)
    {
        lock (sync)
        {
            var f = Get(folder);
            return f != null && f.IsFolder && index < f.Items.Count ? f.Items[(int)index].Handle : IntPtr.Zero;
        }
    }

    /// <summary>Finds an item below a folder by a path of names separated by '/' or '\',
    /// case-insensitively; the last name must be of a kind allowed by find.</summary>
    public static IntPtr hlFolderGetItemByPath(IntPtr folder, string path, HLFindType find)
    {
        lock (sync)
        {
            var f = Get(folder);
            if (f == null || !f.IsFolder || path == null) return IntPtr.Zero;
            var parts = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return (find & HLFindType.HL_FIND_FOLDERS) != 0 ? f.Handle : IntPtr.Zero;
            for (int i = 0; i < parts.Length - 1; i++)
                if (!f.Folders.TryGetValue(parts[i], out f)) return IntPtr.Zero;
            string last = parts[parts.Length - 1];
            if ((find & HLFindType.HL_FIND_FILES) != 0 && f.Files.TryGetValue(last, out var file)) return file.Handle;
            if ((find & HLFindType.HL_FIND_FOLDERS) != 0 && f.Folders.TryGetValue(last, out var sub)) return sub.Handle;
            return IntPtr.Zero;
        }
    }

    public static HLDirectoryItemType hlItemGetType(IntPtr item)
    {
        lock (sync)
        {
            var it = Get(item);
            return it == null ? HLDirectoryItemType.HL_ITEM_NONE : it.IsFolder ? HLDirectoryItemType.HL_ITEM_FOLDER : HLDirectoryItemType.HL_ITEM_FILE;
        }
    }

    /// <summary>The whole content of a file item (preload bytes followed by the stored data), or
    /// null for a folder, an invalid handle or a read error (see hlGetString).</summary>
    public static byte[] hlGetItemBytes(IntPtr item)
    {
        lock (sync)
        {
            var f = Get(item);
            if (f == null || f.IsFolder) { Fail("Invalid file item."); return null; }
            var p = f.Owner;
            var result = new byte[f.Preload.Length + (long)f.Length];
            Buffer.BlockCopy(f.Preload, 0, result, 0, f.Preload.Length);
            if (f.Length == 0) return result;
            long offset = f.Offset;
            string source = p.Path;
            if (f.ArchiveIndex == DirArchiveIndex)
            {
                offset += p.DataStart;
                if (p.Memory != null)
                {
                    if (offset + f.Length > p.Memory.Length) { Fail("File data out of range: " + f.Name); return null; }
                    Buffer.BlockCopy(p.Memory, (int)offset, result, f.Preload.Length, (int)f.Length);
                    return result;
                }
            }
            else
            {
                if (p.Path == null) { Fail("Archive data not available for a package opened from memory: " + f.Name); return null; }
                string prefix = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(p.Path) ?? "", System.IO.Path.GetFileNameWithoutExtension(p.Path));
                if (prefix.EndsWith("_dir", StringComparison.OrdinalIgnoreCase)) prefix = prefix.Substring(0, prefix.Length - 4);
                source = prefix + "_" + f.ArchiveIndex.ToString("000") + ".vpk";
            }
            try
            {
                using (var fs = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    if (offset + f.Length > fs.Length) { Fail("File data out of range: " + f.Name); return null; }
                    fs.Position = offset;
                    int at = f.Preload.Length, n;
                    while (at < result.Length && (n = fs.Read(result, at, result.Length - at)) > 0) at += n;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Fail("Error reading " + source + ": " + e.Message);
                return null;
            }
            return result;
        }
    }
}
