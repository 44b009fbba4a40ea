using S2U;
using UnityEngine;
/// <summary>
/// This is a file system tester, used to test stuff out.
/// </summary>
public class SourceFileSystemTester : MonoBehaviour {
    public void Awake()
    {
        // Sets up the Source file system when this object wakes.
        SourceFileSystem.Initialize();
    }
    public string findFile = "";
}
