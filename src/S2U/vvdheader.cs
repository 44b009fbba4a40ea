using System.Runtime.InteropServices;

namespace S2U
{
    /// <summary>
    /// vertex and skindata file header This file contains the vertexes, indices, and skindata to associate bone
    ///  weights with vertexes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [System.Serializable]
    public struct vvdheader
    {
        /// <summary>
        /// The array fields are plain references, so Sequential layout alone cannot map this struct
        /// straight onto file bytes; each array must be filled separately.
        /// </summary>
        public char[] id;
        public int version;
        public int checksum;

        public int numLODs; // how many LODs there are in an entire set, meaning all mdls.
        public int[] numLODVertexes; // MAX_NUM_LODS

        public int numFixup;

        public int fixupTableStart;
        public int vertexDataStart;
        public int tangentDataStart;
    };
}
