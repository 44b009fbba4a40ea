/*
 * On start, opens the package at packagePath through HLLib after creating and binding a package of
 * the type detected from that path, shutting HLLib down on failure or on quit.
 */
using UnityEngine;

public class HLLibTest : MonoBehaviour {
    public string packagePath;
    public string fileToGet;
	// Use this for initialization
	void Start () {
        HLLib.InitializeHLLib();
        uint packageBind;
        if (HLLib.hlCreatePackage(HLLib.hlGetPackageTypeFull(packagePath), out packageBind) == false)
        {
            HLLib.ShutdownHLLib();
            return;
        }
        HLLib.hlBindPackage(packageBind);
        uint flags = 1u;
            flags |= 8u;
        if (HLLib.hlPackageOpenFile(packagePath, flags) == false)
        {
            HLLib.ShutdownHLLib();
            return;
        }
	}

    private void OnApplicationQuit()
    {
        HLLib.ShutdownHLLib();
    }

}
