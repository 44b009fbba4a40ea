using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using static HLLib;
using Object = System.Object;

namespace S2U
{
	public abstract class BaseSourcePackageFile
	{
		public bool isFocused
		{
			get => activePackage == packageID;
		}

		public string packageName = "";

		protected uint openArgs = 9u;

		public uint packageID = 99999999u;

		private uint activePackage = uint.MaxValue;

		public bool isMounted = false;

		public bool isOpen = false;

		public HLPackageType packageType;

		public virtual void Mount(){ }

		public virtual void Open(){ }

		/// <summary>
		/// hlPackageClose takes no ID and acts on whichever package is bound, so this one is bound
		/// first.
		/// </summary>
		public void Close()
		{
			Focus();
			if(!isOpen) return;
			hlPackageClose();
			isOpen = false;
		}

		/// <summary>
		/// Packages whose finalizer has run. The bound package is one for the whole library, so the
		/// collector's thread leaves it alone and Focus releases them on the game's thread.
		/// </summary>
		protected static readonly ConcurrentQueue<uint> finalizedPackages = new ConcurrentQueue<uint>();

		~BaseSourcePackageFile()
		{
			finalizedPackages.Enqueue(packageID);
		}

		public void EndMount()
		{
			if(packageType == HLPackageType.HL_PACKAGE_NONE)
			{
				Debug.LogError("Error loading " + packageName + ":Unsupported package type.");
				return;
			}

			// On failure isMounted stays false and nothing is registered.
			if(!hlCreatePackage(packageType, out packageID))
			{
				Debug.LogError("Error loading " + packageName + ":" + hlGetString(HLOption.HL_ERROR_SHORT_FORMATED));
				return;
			}
			else
			{
				// Binding right after creation makes the new package the target of later HLLib
				// calls.
				hlBindPackage(packageID);
				S2UDebugging.Write("Mounted " + packageName + " with ID " + packageID, ConsoleType.Generic);
				isMounted = true;
				SourceFileSystem.mountedPackages.Add(packageID, this);
			}
		}

		public IntPtr[] GetAllFilesInFolder(IntPtr folder)
		{
			var fileIDs = new List<IntPtr>();
			Open();

			var fcount = hlFolderGetCount(folder);

			// Only file items are collected; sub folders are skipped.
			for(uint i = 0; i < fcount; i++)
			{
				if(hlItemGetType(hlFolderGetItem(folder, i)) == HLDirectoryItemType.HL_ITEM_FILE)
				{
					fileIDs.Add(hlFolderGetItem(folder, i));
				}
			}

			return fileIDs.ToArray();
		}

		public byte[] GetFileBytes(IntPtr theFile)
		{
			if(theFile == IntPtr.Zero) return null;

			Focus();
			Open();
			return hlGetItemBytes(theFile);
		}

		public IntPtr GetFilePtr(string fileName)
		{
			if(string.IsNullOrEmpty(fileName)) return IntPtr.Zero;

			Focus();
			Open();
			return hlFolderGetItemByPath(hlPackageGetRoot(), fileName, HLFindType.HL_FIND_FILES);
		}

		public bool FileExists(string file)
		{
			Focus();
			Open();

			if(hlFolderGetItemByPath(hlPackageGetRoot(), file, HLFindType.HL_FIND_FILES) != IntPtr.Zero)
			{
				return true;
			}

			return false;
		}

		public void Focus()
		{
			// Each finalized package binds its own ID before closing and deleting, so a package
			// bound elsewhere is not the one released; an ID that is not a package is passed over.
			while(finalizedPackages.TryDequeue(out uint finalized))
			{
				if(!hlBindPackage(finalized)) continue;
				hlPackageClose();
				hlDeletePackage(finalized);
			}
			if(isFocused) return;
			hlBindPackage(packageID);
		}
	}
}
