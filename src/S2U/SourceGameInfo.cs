using UnityEngine;
/// <summary>
/// A place to store information about the game being loaded, can be accessed by everything.
/// </summary>

namespace S2U
{
    [System.Serializable]
    public static class SourceGameInfo
    {
        /// <summary>
        /// Shared by all loaders and reset only by assignment; these values apply until a game is
        /// loaded.
        /// </summary>
        public static string game = "SOURCE TO UNITY";
        public static string title = "SOURCE TO UNITY";
        public static int type = 0;
        public static bool supportsvr = false;
        public static int steamAppID = 0;
    }

}
