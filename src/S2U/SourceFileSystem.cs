using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

namespace S2U
{
    // A file search result, this also handles searches for files in cross platform
    // asset bundles.
    public struct SourceFileSearch
    {
        public bool fileFound
        {
            get
            {
                return foundInPackage || fileStr != null || crossPlatformAsset != null;
            }
        }

        // Found inside a source package sytem.
        bool foundInPackage;
        // Found inside a source package system.
        SourceFilePackageSearchResult packageSearchResult;
        // Found in an operating system.
        string fileStr;

        // Cross platform assets, when exporting for cross platform, these are assets
        // that are loaded at runtime outside of the resource system, with the file path
        // information being provided at build time in the file settings.
        public TextAsset crossPlatformAsset;

        public SourceFileSearch(string fileName)
        {
            this.fileStr = null;
            this.foundInPackage = false;
            this.packageSearchResult = null;
            this.crossPlatformAsset = null;

            Search(fileName);
        }

        /// <summary>
        /// Search order: packages first. On VPK platforms the bundled cross-platform assets come
        /// next, and the disk is never tried. Elsewhere the disk is tried. Names are lowercased
        /// only on VPK platforms.
        /// </summary>
        public void Search(string fileName)
        {
            if(!SourceFileSystem.initialized)
            {
                SourceFileSystem.Initialize();
            }
            // Lowercasing on VPK platforms keeps package and asset lookups independent of case.
            if(S2UCrossPlatform.IsVPKPlatform())
            {
                fileName = fileName.ToLower();
            }

            packageSearchResult = SourceFileSystem.SearchFilePackage(fileName);
            if(packageSearchResult.found)
            {
                this.fileStr = null;
                this.foundInPackage = true;
                this.crossPlatformAsset = null;
                return;
            } else
            {
                if(S2UCrossPlatform.IsVPKPlatform())
                {
                    this.fileStr = null;
                    this.foundInPackage = false;
                    this.crossPlatformAsset = S2UCrossPlatformInfo.inst.GetFile(fileName);
                    return;
                }

                string strRes = SourceFileSystem.SearchFileOS(fileName);

                if(!string.IsNullOrEmpty(strRes))
                {
                    this.fileStr = strRes;
                    this.foundInPackage = false;
                    
                    this.crossPlatformAsset = null;
                    return;
                }
            }


            this.foundInPackage = false;
            this.fileStr = null;
            this.crossPlatformAsset = null;
        }

        /// <summary>
        /// Reads from the same source Search chose. Returns null when nothing was found.
        /// </summary>
        public byte[] GetFileBytes()
        {
            if(foundInPackage)
            {
                return packageSearchResult.GetFilePackage().GetFileBytes(packageSearchResult.GetFilePointer());
            } else
            {
                if(!string.IsNullOrEmpty(fileStr))
                {
                    return File.ReadAllBytes(fileStr);
                } else
                {
                    if(crossPlatformAsset != null)
                    {
                        return crossPlatformAsset.bytes;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Package data is decoded by StreamReader, which detects the encoding or falls back to
        /// UTF-8. Asset text is split only on the current platform's newline sequence.
        /// </summary>
        public string[] GetFileStrings()
        {
            if(!foundInPackage)
            {
                if(!string.IsNullOrEmpty(fileStr))
                {
                    return File.ReadAllLines(fileStr);
                }
                else
                {
                    if(crossPlatformAsset != null)
                    {
                        return crossPlatformAsset.text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    }
                }
                // Not found in any source.
                return null;
            }

            List<string> strings = new List<string>();
            using (var stream = new MemoryStream(GetFileBytes()))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    while (!reader.EndOfStream)
                    {
                        strings.Add(reader.ReadLine());
                    }
                }
            }

            return strings.ToArray();
        }
    }

    /// <summary>
    /// A null file pointer means not found. The default constructor always produces a not-found
    /// result.
    /// </summary>
    public class SourceFilePackageSearchResult
    {
        public bool found
        {
            get
            {
                if (filePtr != IntPtr.Zero)
                {
                    return true;
                }

                return false;
            }
        }

        BaseSourcePackageFile filePackage;
        IntPtr filePtr = IntPtr.Zero;

        public SourceFilePackageSearchResult()
        {
        }

        public SourceFilePackageSearchResult(BaseSourcePackageFile filePackage, IntPtr filePtr)
        {
            this.filePtr = filePtr;
            this.filePackage = filePackage;
        }

        public IntPtr GetFilePointer()
        {
            return filePtr;
        }

        public BaseSourcePackageFile GetFilePackage()
        {
            return filePackage;
        }
    }

    /// <summary>
    /// Finds the game's files: in the mounted packages of the mod and game folders first, then on
    /// disk in the mod folder, then in the game folder.
    /// </summary>
    public static class SourceFileSystem
    {
        public static bool initialized;
        public static bool enablePackageSupport = true;
        public static Dictionary<uint, BaseSourcePackageFile> mountedPackages = new Dictionary<uint, BaseSourcePackageFile>();

        /// <summary>Mounts the *_dir.vpk packages of the mod and game folders under SourceConfiguration.path.</summary>
        public static void Initialize()
        {
            initialized = true;
            if (!enablePackageSupport)
            {
                return;
            }

            foreach (string folder in new[] { SourceConfiguration.mod, SourceConfiguration.game })
            {
                string dir = Path.Combine(SourceConfiguration.path, folder ?? "");
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(dir))
                {
                    continue;
                }

                string[] packages = Directory.GetFiles(dir, "*_dir.vpk");
                Array.Sort(packages, StringComparer.Ordinal);
                foreach (string package in packages)
                {
                    bool mounted = false;
                    foreach (BaseSourcePackageFile file in mountedPackages.Values)
                    {
                        mounted |= file is SourcePackageFile pf && pf.packagePath == package;
                    }

                    if (!mounted)
                    {
                        new SourcePackageFile { packagePath = package }.Mount();
                    }
                }

                if (SourceConfiguration.mod == SourceConfiguration.game)
                {
                    break;
                }
            }
        }

        public static SourceFilePackageSearchResult SearchFilePackage(string fileName)
        {
            foreach (BaseSourcePackageFile package in mountedPackages.Values)
            {
                IntPtr file = package.GetFilePtr(fileName);
                if (file != IntPtr.Zero)
                {
                    return new SourceFilePackageSearchResult(package, file);
                }
            }

            return new SourceFilePackageSearchResult();
        }

        /// <summary>The full path of the file in the mod folder, else in the game folder, else null.</summary>
        public static string SearchFileOS(string fileName)
        {
            foreach (string folder in new[] { SourceConfiguration.mod, SourceConfiguration.game })
            {
                if (string.IsNullOrEmpty(folder))
                {
                    continue;
                }

                string path = Path.Combine(SourceConfiguration.path, folder, fileName);
                if (File.Exists(path))
                {
                    return path;
                }
            }

            return null;
        }

        public static bool FileExists(string fileName)
        {
            return !string.IsNullOrEmpty(fileName) && new SourceFileSearch(fileName).fileFound;
        }

        /// <summary>The model of this name, or null when it is found nowhere.</summary>
        public static SourceStudioModel GetModel(string modelName)
        {
            SourceStudioModel model = new SourceStudioModel();
            return !string.IsNullOrEmpty(modelName) && model.Load(modelName) ? model : null;
        }

        /// <summary>
        /// The material of a VMT file under the materials folder (".vmt" added when missing), or
        /// null when it is found nowhere: the shader of its first key's name, and its $basetexture
        /// as the main texture.
        /// </summary>
        public static Material GetMaterial(string materialName)
        {
            if (!materialName.EndsWith(".vmt", StringComparison.OrdinalIgnoreCase))
            {
                materialName += ".vmt";
            }

            SourceFileSearch search = new SourceFileSearch("materials/" + materialName);
            if (!search.fileFound)
            {
                return null;
            }

            KeyValues shader = SourceKeyValuesLoader.Load(search.GetFileBytes());
            if (shader == null)
            {
                return null;
            }

            Material material = new Material(Shader.Find(shader.GetName()));
            material.name = Path.GetFileNameWithoutExtension(materialName);
            foreach (KeyValues key in shader.GetEverythingInKey())
            {
                if (ConvertUtils.StringEquals(key.GetName(), "$basetexture"))
                {
                    material.mainTexture = VTFLoader.LoadFile(key.GetString().Replace('\\', '/') + ".vtf");
                }
            }

            return material;
        }
    }

    public static class S2UCrossPlatform
    {
        /// <summary>Platforms with no game folder on disk: they have only packages and bundled files.</summary>
        public static bool IsVPKPlatform()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.WebGLPlayer:
                case RuntimePlatform.Switch:
                case RuntimePlatform.PS4:
                case RuntimePlatform.XboxOne:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>The text files bundled at build time that stand in for the disk on platforms that only have packages.</summary>
    public class S2UCrossPlatformInfo : MonoBehaviour
    {
        public static S2UCrossPlatformInfo inst;

        public List<string> filePaths = new List<string>();
        public List<TextAsset> files = new List<TextAsset>();

        private void Awake()
        {
            inst = this;
        }

        public TextAsset GetFile(string fileName)
        {
            int index = filePaths.FindIndex(p => string.Equals(p, fileName, StringComparison.OrdinalIgnoreCase));
            return index == -1 ? null : files[index];
        }
    }
}
