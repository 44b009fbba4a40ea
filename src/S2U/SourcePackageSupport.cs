/*
 * Wraps HLLib packages in two kinds: one opened from a file path and one opened from a memory
 * buffer. For a file package, Mount checks the package-support flag, initializes HLLib on first
 * use, identifies the package type, then calls EndMount. Open in both kinds focuses the package
 * first, because HLLib acts on the bound package, then opens it. On failure Open logs HLLib's
 * error string and returns.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

namespace S2U
{
    public class SourcePackageFile : BaseSourcePackageFile
    {
        public string packagePath = "";
        IntPtr bufferPtr;
        uint bufferSize;

        /// <summary>
        /// The finalizer leaves the package to Focus, which binds it first on the game's thread,
        /// because close and delete act on the currently bound HLLib package.
        /// </summary>
        ~SourcePackageFile()
        {
            finalizedPackages.Enqueue(packageID);
        }

        public override void Mount()
        {
            if (!SourceFileSystem.enablePackageSupport)
                return;
            if (!HLLib.initialized)
            {
                HLLib.InitializeHLLib();
            }

            if (isMounted)
                return;

            if (String.IsNullOrEmpty(packagePath))
                return;

            packageName = System.IO.Path.GetFileName(packagePath);

            // The type is first guessed from the file name. Only when that gives HL_PACKAGE_NONE
            // and the file exists are up to eight leading bytes copied into unmanaged memory, so
            // HLLib can identify the package from its content.
            packageType = HLLib.hlGetPackageTypeFromName(packagePath);
            if (packageType == HLLib.HLPackageType.HL_PACKAGE_NONE && System.IO.File.Exists(packagePath))
            {
                System.IO.FileStream stream = null;
                try
                {
                    byte[] data = new byte[8];
                    // ReadWrite sharing lets the probe read a file that other handles keep open
                    // for writing.
                    stream = new System.IO.FileStream(packagePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                    int size = stream.Read(data, 0, data.Length);
                    if (size > 0)
                    {
                        IntPtr ptr = Marshal.AllocHGlobal(size);
                        try
                        {
                            // Only the bytes actually read are copied and passed, so a file
                            // shorter than eight bytes is probed with fewer.
                            Marshal.Copy(data, 0, ptr, size);
                            packageType = HLLib.hlGetPackageTypeFromMemory(ptr, (uint)size);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(ptr);
                        }
                    }
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }
            }

            // EndMount runs even when the type is still HL_PACKAGE_NONE.
            EndMount();
        }

        public override void Open()
        {
            if (!isFocused)
                Focus();

            if (isOpen)
                return;

            // On failure isOpen stays false, so a later Open call tries again.
            if (!HLLib.hlPackageOpenFile(packagePath, openArgs))
            {
                Debug.LogError("Error opening " + packagePath + ":" + HLLib.hlGetString(HLLib.HLOption.HL_ERROR_SHORT_FORMATED));
                return;
            }

            isOpen = true;
        }
    }

    public class SourcePackageMemory : BaseSourcePackageFile
    {
        IntPtr bufferPtr;
        uint bufferSize;

        public override void Open()
        {

            if (!isFocused)
                Focus();

            if (isOpen)
                return;

            // The buffer pointer and size go to HLLib as they are. Mount here does nothing, so the
            // buffer fields must already be set before Open.
            if (!HLLib.hlPackageOpenMemory(bufferPtr, bufferSize, openArgs))
            {
                Debug.LogError("Error opening " + packageName + ":" + HLLib.hlGetString(HLLib.HLOption.HL_ERROR_SHORT_FORMATED));
                return;
            }

            isOpen = true;
        }

        public override void Mount()
        {

        }
    }
}
