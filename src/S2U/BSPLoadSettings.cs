using UnityEngine;

namespace S2U
{
    /// <summary>
    /// Serializable lets Unity save these settings and edit them in the inspector.
    /// </summary>
    [System.Serializable]
    public class BSPLoadSettings
    {
        public string mapName;

        [Header("Load Settings")][Space(20)]
        public MapLoadType mapLoadType;
        public bool loadTextures = true;
        public bool loadLightmaps = true;
        public bool loadDisplacements = true;
        public bool loadProps = true;
        public bool loadEntities = true;
        public bool createColliders = true;
        public bool showTriggers = false;

        /// <summary>
        /// Builds a fresh instance on each read, so changes stay local; every flag starts true
        /// except showTriggers.
        /// </summary>
        public static BSPLoadSettings Default
        {
            get
            {
                return new BSPLoadSettings();
            }
        }
    }
}
