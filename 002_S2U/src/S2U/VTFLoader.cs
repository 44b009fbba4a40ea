using System;
using UnityEngine;

namespace S2U
{
    public static class VTFLoader
    {
        public static Texture2D LoadFile(string path)
        {
            throw new NotImplementedException("[Textures]");
        }
    }
}
