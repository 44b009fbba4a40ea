using System;
using System.Collections.Generic;
using UnityEngine;

namespace S2U
{
    /// <summary>
    /// A loaded map: its header, its root object (named after the map) with the children "models"
    /// (the brush models by index) and "props", and the root that point entities go under.
    /// </summary>
    public class SourceMap
    {
        public static SourceMap currentMap;

        public string name = "";
        public bspheader header;
        public GameObject root;
        public GameObject modelsRoot;
        public GameObject propsRoot;
        public GameObject entRoot;
        public List<GameObject> models = new List<GameObject>();

        public SourceMap(string name)
        {
            this.name = name;
            root = new GameObject(name);
            modelsRoot = new GameObject("models");
            modelsRoot.transform.SetParent(root.transform, false);
            propsRoot = new GameObject("props");
            propsRoot.transform.SetParent(root.transform, false);
            entRoot = new GameObject("entities");
            entRoot.transform.SetParent(root.transform, false);
        }
    }

    /// <summary>Loads maps/&lt;mapName&gt;.bsp through the file system as its settings say.</summary>
    public class SourceBSPLoader : MonoBehaviour
    {
        public static SourceMap map;

        public BSPLoadSettings loadSettings = BSPLoadSettings.Default;

        private void Start()
        {
            throw new NotImplementedException("[Maps]");
        }
    }
}
