/*
 * Builds throwaway game folders and checks the file layer against them. Game writes a VPK package
 * and loose files into a temp root, then starts a World there. Against that world the tests read
 * keyvalues text, mount packages and search packages, then the mod folder, then the game folder.
 * They also open items through HLLib, fall back to bundled assets on Android, and parse weapon
 * scripts, ammo types and lights.rad. SourceConfiguration.mod, SourceFileSystem.mountedPackages,
 * Application.platform and World.log are shared state; the platform and the loader's map are put
 * back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using S2U;
using S2U.AI;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// An empty CBaseCombatWeapon, so a test can add a weapon component whose className alone
    /// decides which script is read.
    /// </summary>
    public class FilesTestWeapon : CBaseCombatWeapon
    {
    }

    public class FilesTests
    {
        static byte[] B(string s) => Encoding.UTF8.GetBytes(s);

        /// <summary>A fresh world whose game folder "hl2" holds pak01_dir.vpk (files in two folders) and these disk files.</summary>
        static string Game(params string[] diskPathsAndTexts)
        {
            string root = World.TempFolder();
            Directory.CreateDirectory(Path.Combine(root, "hl2"));
            // stored.vmt, picked by inArchive, is written to the archive instead of the dir file,
            // and preloadBytes is passed as 4.
            VpkWriter.Write(Path.Combine(root, "hl2", "pak01_dir.vpk"), new Dictionary<string, byte[]>
            {
                ["scripts/shared.txt"] = B("from package\nsecond line"),
                ["materials/walls/brick.vmt"] = B("LightmappedGeneric { }"),
                ["materials/walls/stored.vmt"] = B("kept in the archive"),
            }, preloadBytes: 4, inArchive: k => k.EndsWith("stored.vmt"));
            // Arguments come in pairs of path and text, relative to the root, with folders created
            // as needed.
            for (int i = 0; i < diskPathsAndTexts.Length; i += 2)
            {
                string path = Path.Combine(root, diskPathsAndTexts[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, diskPathsAndTexts[i + 1]);
            }
            // World.New is given the root, so file lookups start from these folders.
            World.New(root);
            return root;
        }

        [Fact]
        public void KeyValuesTextLoadsIntoThePeerChainThatKeyValuesWalks()
        {
            string path = Path.Combine(World.TempFolder(), "sounds.txt");
            // The sample mixes a line comment, unquoted keys, [$WIN32] conditions, a trailing
            // comment, a nested block, a quoted value holding braces, and a second top-level key
            // whose value is a quoted brace.
            File.WriteAllText(path, "// a comment\n\"Weapon.Single\"\n{\n  channel CHAN_WEAPON [$WIN32]\n  \"volume\" \"0.5\" // trailing\n" +
                "  \"rndwave\" [$WIN32]\n  {\n    \"wave\" \"a.wav\"\n    \"wave\" \"b {x}.wav\"\n  }\n  pitch 90\n}\nLoose \"{\"\n");

            KeyValues first = SourceKeyValuesLoader.Load(path);

            Assert.Equal("Weapon.Single", first.GetName());
            Assert.True(first.isSubkey && first.isMasterKey);
            KeyValues[] inside = first.GetEverythingInKey();
            // The [$WIN32] conditions keep channel and rndwave, and the trailing comment does not
            // stop volume reading 0.5.
            Assert.Equal(new[] { "channel", "volume", "rndwave", "pitch" }, inside.Select(k => k.GetName()));
            Assert.False(inside[0].isMasterKey);
            Assert.Equal("CHAN_WEAPON", inside[0].GetString());
            Assert.Equal(0.5f, first.GetFloat("volume"));
            Assert.True(inside[2].isSubkey);
            Assert.Equal(new[] { "a.wav", "b {x}.wav" }, inside[2].GetEverythingInKey().Select(k => k.GetString()));
            // Loose is reached from the first key by FindKey along the peer chain, and as the last
            // key it has no next.
            KeyValues loose = first.FindKey("Loose");
            Assert.True(loose.isMasterKey && !loose.isSubkey);
            Assert.Equal("{", loose.GetString());
            Assert.Null(loose.GetNext());
            // 5000000000 needs more than 32 bits, so it reads back whole only through the 64-bit
            // getter.
            Assert.Equal(5000000000UL, new KeyValues("seed", "5000000000").GetUint64());
            // A missing file gives null.
            Assert.Null(SourceKeyValuesLoader.Load(Path.Combine(World.TempFolder(), "missing.txt")));
        }

        [Fact]
        public void FileSystemTesterMountsThePackagesOfModAndGameFoldersOnAwake()
        {
            string root = Game();
            Directory.CreateDirectory(Path.Combine(root, "mymod"));
            VpkWriter.Write(Path.Combine(root, "mymod", "pak01_dir.vpk"), new Dictionary<string, byte[]> { ["scripts/mod.txt"] = B("mod package") });
            // The mod is set before the tester is built inside BuildScene.
            SourceConfiguration.mod = "mymod";

            Engine.BuildScene(() => new GameObject("fs").AddComponent<SourceFileSystemTester>());

            Assert.True(SourceFileSystem.initialized);
            // The archive pak01_000.vpk beside the game's dir file is no package of its own.
            Assert.Equal(new[] { "mymod", "hl2" }, SourceFileSystem.mountedPackages.Values
                .Select(p => Path.GetFileName(Path.GetDirectoryName(((SourcePackageFile)p).packagePath))));
            Assert.Equal("mod package", Encoding.UTF8.GetString(new SourceFileSearch("scripts/mod.txt").GetFileBytes()));
        }

        [Fact]
        public void FileSearchLooksInPackagesThenTheModFolderThenTheGameFolder()
        {
            // shared.txt exists in the package and on disk, both.txt in the mod and game folders,
            // and game.txt in the game folder only.
            Game("hl2/scripts/shared.txt", "from disk", "mymod/scripts/both.txt", "mod\r\nfolder",
                "hl2/scripts/both.txt", "game folder", "hl2/scripts/game.txt", "game only");
            SourceConfiguration.mod = "mymod";

            var inPackage = new SourceFileSearch("scripts/shared.txt");
            Assert.True(inPackage.fileFound);
            // The package copy of shared.txt wins over the disk copy.
            Assert.Equal("from package\nsecond line", Encoding.UTF8.GetString(inPackage.GetFileBytes()));
            Assert.Equal(new[] { "from package", "second line" }, inPackage.GetFileStrings());
            // The mod folder wins over the game folder, and its \r\n splits into two lines with no
            // \r left.
            Assert.Equal(new[] { "mod", "folder" }, new SourceFileSearch("scripts/both.txt").GetFileStrings());
            Assert.Equal("game only", Encoding.UTF8.GetString(new SourceFileSearch("scripts/game.txt").GetFileBytes()));

            var nowhere = new SourceFileSearch("scripts/none.txt");
            Assert.False(nowhere.fileFound);
            // A missing file gives fileFound false and null for both bytes and lines.
            Assert.Null(nowhere.GetFileBytes());
            Assert.Null(nowhere.GetFileStrings());
            // FileExists answers for package items and disk files alike.
            Assert.True(SourceFileSystem.FileExists("materials/walls/brick.vmt"));
            Assert.True(SourceFileSystem.FileExists("scripts/game.txt"));
            Assert.False(SourceFileSystem.FileExists("scripts/none.txt"));
        }

        [Theory]
        [InlineData("pak01_dir.vpk")]
        [InlineData("gamedata.bin")] // no package by its name: the first bytes tell
        public void SourcePackageFileReadsItemsThroughHLLib(string name)
        {
            string root = Game();
            string path = Path.Combine(root, "hl2", name);
            // The copy holds the dir file's bytes under a name that is not a VPK name.
            if (name != "pak01_dir.vpk") File.Copy(Path.Combine(root, "hl2", "pak01_dir.vpk"), path);
            var package = new SourcePackageFile { packagePath = path };

            package.Mount();

            Assert.True(package.isMounted);
            // Mount registers the package in mountedPackages under its packageID.
            Assert.Same(package, SourceFileSystem.mountedPackages[package.packageID]);
            // Lookups ignore case and accept backslashes.
            Assert.True(package.FileExists("Materials\\Walls\\Brick.vmt"));
            Assert.Equal("LightmappedGeneric { }", Encoding.UTF8.GetString(package.GetFileBytes(package.GetFilePtr("materials/walls/brick.vmt"))));
            // The walls folder is taken from HLLib's current root, the package just mounted.
            IntPtr walls = HLLib.hlFolderGetItemByPath(HLLib.hlPackageGetRoot(), "materials/walls", HLLib.HLFindType.HL_FIND_FOLDERS);
            // stored.vmt lives in the archive. Its bytes read in full through pak01_dir.vpk but
            // come back null through the copy.
            Assert.Equal(new[] { "LightmappedGeneric { }", name == "pak01_dir.vpk" ? "kept in the archive" : null },
                package.GetAllFilesInFolder(walls).Select(f => package.GetFileBytes(f)).Select(b => b == null ? null : Encoding.UTF8.GetString(b)));
            // A folder path is not a file, so GetFilePtr returns IntPtr.Zero.
            Assert.Equal(IntPtr.Zero, package.GetFilePtr("materials/walls"));
        }

        [Fact]
        public void PackagesThatCannotBeReadAreLoggedAndNotMounted()
        {
            string root = Game();
            string junk = Path.Combine(root, "hl2", "junk.bin");
            File.WriteAllText(junk, "no package here");
            var notPackage = new SourcePackageFile { packagePath = junk };
            // A plain text file is rejected by type, logged, and left unmounted.
            notPackage.Mount();
            Assert.False(notPackage.isMounted);

            string broken = Path.Combine(root, "hl2", "broken_dir.vpk");
            // The loader refuses these bytes, as the logged header error shows, so the package
            // stays closed and finds nothing.
            File.WriteAllBytes(broken, new byte[] { 0x34, 0x12, 0xaa, 0x55, 9, 0, 0, 0, 0, 0, 0, 0 });
            var unreadable = new SourcePackageFile { packagePath = broken };
            unreadable.Mount();
            Assert.Equal(IntPtr.Zero, unreadable.GetFilePtr("scripts/shared.txt"));
            Assert.False(unreadable.isOpen);

            Assert.Contains("Error: Error loading junk.bin:Unsupported package type.", World.log);
            Assert.Contains(World.log, l => l.StartsWith("Error: Error opening " + broken + ":Invalid VPK header"));
        }

        /// <summary>A package never mounted and one mounted, then forgotten, as a new level forgets them.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static List<SourcePackageFile> Packages(string path)
        {
            // NoInlining keeps these locals in this frame, so once the caller clears the returned
            // list nothing holds either package and the test's collection can finalize them.
            var mounted = new SourcePackageFile { packagePath = path };
            mounted.Mount();
            // Taking it out of mountedPackages leaves the returned list as its only holder.
            SourceFileSystem.mountedPackages.Remove(mounted.packageID);
            return new List<SourcePackageFile> { new SourcePackageFile(), mounted };
        }

        [Fact]
        public void HLLibTestOpensThePackageAtItsPath()
        {
            string root = Game();
            List<SourcePackageFile> dropped = Packages(Path.Combine(root, "hl2", "pak01_dir.vpk"));
            // The HLLibTest component gets the dir file's path before the scene is built.
            Engine.BuildScene(() => new GameObject("hllib").AddComponent<HLLibTest>().packagePath = Path.Combine(root, "hl2", "pak01_dir.vpk"));

            Engine.Step();
            // Finalizers of dropped packages run on the collector's thread and leave the bound package alone.
            dropped.Clear();
            // A forced collection and the wait for finalizers make the dropped packages finalize
            // before HLLib is read.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // HLLib's current root still belongs to the package HLLibTest opened, so shared.txt
            // reads in full.
            IntPtr file = HLLib.hlFolderGetItemByPath(HLLib.hlPackageGetRoot(), "scripts/shared.txt", HLLib.HLFindType.HL_FIND_FILES);
            Assert.Equal("from package\nsecond line", Encoding.UTF8.GetString(HLLib.hlGetItemBytes(file)));
        }

        [Fact]
        public void BundledFilesStandInForTheDiskOnPackageOnlyPlatforms()
        {
            Game("hl2/scripts/disk.txt", "on disk");
            // Set to Android so lookups go to bundled files instead of the disk. The finally puts
            // LinuxPlayer back.
            Application.platform = RuntimePlatform.Android;
            try
            {
                var info = new GameObject("bundle").AddComponent<S2UCrossPlatformInfo>();
                // Each path is paired with the TextAsset added at the same position.
                info.filePaths.Add("scripts/bundled.txt");
                info.files.Add(new TextAsset("first\nsecond"));

                // The bundled file is found despite the different case and is read as lines.
                Assert.Equal(new[] { "first", "second" }, new SourceFileSearch("Scripts/Bundled.txt").GetFileStrings());
                Assert.True(SourceFileSystem.FileExists("SCRIPTS/SHARED.TXT"));
                // Package items are still found, but the loose disk file is not.
                Assert.False(SourceFileSystem.FileExists("scripts/disk.txt"));
            }
            finally
            {
                Application.platform = RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>
        /// A weapon script covering each field the next test asserts: bucket and position, one
        /// clip, two ammo types, flags joined with |, switch settings and a SoundData block.
        /// </summary>
        const string WeaponScript = "WeaponData\n{\n\t\"printname\"\t\"#HL2_Pistol\"\n\t\"viewmodel\"\t\"models/weapons/v_pistol.mdl\"\n" +
            "\t\"playermodel\"\t\"models/weapons/w_pistol.mdl\"\n\t\"anim_prefix\"\t\"pistol\"\n\t\"bucket\"\t\"1\"\n\t\"bucket_position\"\t\"2\"\n" +
            "\t\"clip_size\"\t\"18\"\n\t\"primary_ammo\"\t\"Pistol\"\n\t\"secondary_ammo\"\t\"Grenade\"\n\t\"weight\"\t\"2\"\n" +
            "\t\"item_flags\"\t\"ITEM_FLAG_NOAUTORELOAD|ITEM_FLAG_EXHAUSTIBLE\"\n\t\"autoswitchto\"\t\"0\"\n\t\"MeleeWeapon\"\t\"1\"\n" +
            "\tSoundData\n\t{\n\t\t\"reload\"\t\"Weapon_Pistol.Reload\"\n\t\t\"single_shot\"\t\"Weapon_Pistol.Single\"\n\t}\n}\n";

        [Fact]
        public void WeaponPrecacheReadsItsScriptAndResolvesItsAmmoTypes()
        {
            Game("hl2/scripts/weapon_files_pistol.txt", WeaponScript);
            FilesTestWeapon weapon = null;

            // The weapon's className names its script, scripts/weapon_files_pistol.txt, which is
            // read while BuildScene runs.
            Engine.BuildScene(() => (weapon = new GameObject("pistol").AddComponent<FilesTestWeapon>()).className = "weapon_files_pistol");

            Assert.Equal(("#HL2_Pistol", "models/weapons/v_pistol.mdl", "models/weapons/w_pistol.mdl", "pistol"),
                (weapon.GetPrintName(), weapon.GetViewModel(), weapon.GetWorldModel(), weapon.GetAnimPrefix()));
            // With no clip2 key the second clip is WEAPON_NOCLIP, and the default clip equals
            // clip_size 18.
            Assert.Equal((1, 2, 18, 18, shareddefs.WEAPON_NOCLIP, 2), (weapon.GetSlot(), weapon.GetPosition(), weapon.GetMaxClip1(),
                weapon.GetDefaultClip1(), weapon.GetMaxClip2(), weapon.GetWeight()));
            Assert.Equal(shareddefs.ITEM_FLAG_NOAUTORELOAD | shareddefs.ITEM_FLAG_EXHAUSTIBLE, weapon.GetWeaponFlags());
            // autoswitchto 0 turns auto-switching to it off, while autoswitchfrom, absent from the
            // script, stays on.
            Assert.False(weapon.AllowsAutoSwitchTo());
            Assert.True(weapon.AllowsAutoSwitchFrom() && weapon.IsMeleeWeapon());
            // Shoot sounds are looked up by the index of their category in pWeaponSoundCategories.
            Assert.Equal("Weapon_Pistol.Reload", weapon.GetShootSound(Array.IndexOf(WeaponParse.pWeaponSoundCategories, "reload")));
            Assert.Equal("Weapon_Pistol.Single", weapon.GetShootSound(Array.IndexOf(WeaponParse.pWeaponSoundCategories, "single_shot")));
            Assert.Equal(HL2GameRules.GetAmmoDef().Index("Pistol"), weapon.m_iPrimaryAmmoType);
            // Grenade is not a defined ammo type, so the secondary index is -1 and an error is
            // logged.
            Assert.Equal(-1, weapon.m_iSecondaryAmmoType);
            Assert.Contains("S2U: ERROR: Weapon (weapon_files_pistol) using undefined secondary ammo type (Grenade)", World.log);
        }

        [Fact]
        public void WeaponWithoutScriptUsesNoAmmo()
        {
            Game();
            int handle = -1;
            // The lookup fails but still fills handle, whose info reports that no script was
            // parsed.
            Assert.False(WeaponParse.ReadWeaponDataFromFileForSlot("weapon_files_none", ref handle));
            Assert.False(WeaponParse.GetFileWeaponInfoFromHandle(handle).bParsedScript);
            Assert.Contains("Error: S2U: Couldn't find weapon script filescripts/weapon_files_none.txt!", World.log);
        }

        [Fact]
        public void AmmoDefinitionsGiveIndicesAndCharactersCountAndRemoveAmmo()
        {
            Game();
            CAmmoDef ammo = HL2GameRules.GetAmmoDef();
            // The built-in types take indices 0 to 5 in this order, and an unknown name gives -1.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, -1 }, new[] { "AR2", "alyxgun", "Pistol", "SMG1", "357", "XBowBolt", "Grenade" }.Select(ammo.Index));
            // The max carry is passed as the string "30", and MaxCarry returns 30.
            ammo.AddAmmoType("FilesBuckshot", 2, 4, "sk_plr_dmg_buckshot", "sk_npc_dmg_buckshot", "30", 1f, 0, 0, 0);
            int buckshot = ammo.Index("FilesBuckshot");
            Assert.Equal(30, ammo.MaxCarry(buckshot));

            var character = new GameObject("npc").AddComponent<CBaseCombatCharacter>();
            // Ammo is written straight into the private m_iAmmo array at the new type's index.
            World.Field<int[]>(character, "m_iAmmo")[buckshot] = 5;
            character.RemoveAmmo(3, "FilesBuckshot");
            Assert.Equal(2, character.GetAmmoCount("FilesBuckshot"));
            // Removing 8 from the remaining 2 stops at 0.
            character.RemoveAmmo(8, buckshot);
            Assert.Equal(0, character.GetAmmoCount(buckshot));
            Assert.Equal(0, character.GetAmmoCount("Grenade"));
            // The test passes only if this call with an undefined type returns without an
            // exception.
            character.RemoveAmmo(1, "Grenade");
        }

        [Theory]
        [InlineData(20, new[] { "tex/light1 RGBA(255, 128, 0, 255) 2", "tex/light2 RGBA(10, 20, 30, 255) 1" })]
        [InlineData(18, new[] { "tex/light1 RGBA(255, 128, 0, 255) 2" })] // "hdr" is taken for a texture
        public void LightsRadReadsSurfaceLights(int bspVersion, string[] lights)
        {
            // Fields may be split by tabs or runs of spaces. The blank, noshadow and
            // forcetextureshadow lines add no light, and the tex/bad line is logged.
            Game("hl2/lights.rad", "tex/light1 255 128\t0   510\n\nhdr tex/light2 10 20 30 255\nnoshadow tex/light1\n" +
                "forcetextureshadow models/a.mdl\ntex/bad 1 2\n");
            // The loader reads the BSP version from the current map, which is set only for this
            // call and cleared in finally.
            SourceBSPLoader.map = new SourceMap("lit") { header = new bspheader { version = bspVersion } };
            try
            {
                SourceLightsRad.Load();
            }
            finally
            {
                SourceBSPLoader.map = null;
            }

            // Version 20 reads the hdr line as light2, while 18 logs it. The 510 given for light1
            // shows as alpha 255 and a trailing 2.
            Assert.Equal(lights, SourceLightsRad.radLightTextures.Select(l => l.ToString()));
            Assert.Contains("S2U: tex/bad", World.log);
            Assert.Equal(bspVersion <= 18, World.log.Contains("S2U: hdr"));
        }
    }
}
