/*
 * Reads Valve texture files through a native library loaded from VTFLib.dll and turns their pixels
 * into Unity textures. The private nested x64 class declares the native exports. VTFLib exposes
 * the library-wide calls as static methods, and VTFFile wraps one native file object whose handle
 * it passes to the file-level exports. A typical path is to construct a VTFFile, call Load with a
 * path, query size and format, then call GetDataTest, which converts the top image to RGBA8888,
 * reverses its rows and uploads it into a Texture2D. The enums cross the native boundary as plain
 * integers, so their declaration order fixes the numbers the library sees.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;


namespace VTFLibrary
{
    public static class VTFLib
    {   
        
        /// <summary>
        /// Forwards straight to the native export with no checks, so the value is whatever the
        /// library reports.
        /// </summary>
        public static uint vlGetVersion() { return x64.vlGetVersion(); }


        /// <summary>
        /// The native side hands back a pointer to an ANSI string. PtrToStringAnsi copies it into a
        /// managed string, and nothing here frees the native memory. A zero pointer yields
        /// string.Empty rather than null, so callers can use the result without a null test.
        /// </summary>
        public static String vlGetVersionString() {
            IntPtr ptr = x64.vlGetVersionString();
            if(ptr != IntPtr.Zero)
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
            else
            {
                return string.Empty;
                    }
        }
        /// <summary>
        /// Same pattern as vlGetVersionString. A zero pointer from the library becomes an empty
        /// string, so an empty result cannot be told apart from a library that returned no message.
        /// </summary>
        public static String vlGetLastError(){
            IntPtr ptr = x64.vlGetLastError();
            if(ptr != IntPtr.Zero)
            {

                return Marshal.PtrToStringAnsi(ptr);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The Boolean crosses as a single byte because the import is marked U1, and it is returned
        /// unchanged.
        /// </summary>
        public static Boolean vlInitialize() { return x64.vlInitialize(); }
        public static void vlShutdown() { x64.vlShutdown(); }
        /// <summary>
        /// The option is sent as its enum integer, so VTFLibOption must keep the library's
        /// numbering for the right setting to be read.
        /// </summary>
        public static Boolean vlGetBoolean(VTFLibOption Option) { return x64.vlGetBoolean(Option); }
        public static int vlGetInteger(VTFLibOption Option) { return x64.vlGetInteger(Option); }

        /* ***************** VTFFile Object Functions *****************/
        public static IntPtr vlVtfCreate() { return x64.API_CreateVTFFile(); }
        /// <summary>
        /// Private, so in the shown code it is reached only from the VTFFile finalizer. A zero
        /// handle is skipped, so an object whose creation returned no handle is never passed to the
        /// native destroy call.
        /// </summary>
        private static void vlVtfDestroy(IntPtr vtfFile) {
            if(vtfFile != IntPtr.Zero)
            {
                x64.API_DestroyVTFFile(vtfFile);
            }
        }

        /// <summary>
        /// Members take implicit values from zero in declaration order. For example,
        /// VTFLIB_DXT_QUALITY is 0 and VTFLIB_VMT_PARSE_MODE is 18. Inserting or reordering members
        /// changes the integers sent to vlGetBoolean and vlGetInteger.
        /// </summary>
        public enum VTFLibOption
        {
            VTFLIB_DXT_QUALITY,
            VTFLIB_LUMINANCE_WEIGHT_R,
            VTFLIB_LUMINANCE_WEIGHT_G,
            VTFLIB_LUMINANCE_WEIGHT_B,
            VTFLIB_BLUESCREEN_MASK_R,
            VTFLIB_BLUESCREEN_MASK_G,
            VTFLIB_BLUESCREEN_MASK_B,
            VTFLIB_BLUESCREEN_CLEAR_R,
            VTFLIB_BLUESCREEN_CLEAR_G,
            VTFLIB_BLUESCREEN_CLEAR_B,
            VTFLIB_FP16_HDR_KEY,
            VTFLIB_FP16_HDR_SHIFT,
            VTFLIB_FP16_HDR_GAMMA,
            VTFLIB_UNSHARPEN_RADIUS,
            VTFLIB_UNSHARPEN_AMOUNT,
            VTFLIB_UNSHARPEN_THRESHOLD,
            VTFLIB_XSHARPEN_STRENGTH,
            VTFLIB_XSHARPEN_THRESHOLD,
            VTFLIB_VMT_PARSE_MODE
        }
        /// <summary>
        /// Values run from 0 for IMAGE_FORMAT_RGBA8888 to 38 for IMAGE_FORMAT_ATI1N, which makes
        /// IMAGE_FORMAT_COUNT 39. IMAGE_FORMAT_NONE is pinned to -1. The enum is both returned by
        /// API_GetVTFFormat and passed as the source and destination format of conversions, so its
        /// numbering must match the library's.
        /// </summary>
        public enum VTFImageFormat
        {
            IMAGE_FORMAT_RGBA8888,
            IMAGE_FORMAT_ABGR8888,
            IMAGE_FORMAT_RGB888,
            IMAGE_FORMAT_BGR888,
            IMAGE_FORMAT_RGB565,
            IMAGE_FORMAT_I8,
            IMAGE_FORMAT_IA88,
            IMAGE_FORMAT_P8,
            IMAGE_FORMAT_A8,
            IMAGE_FORMAT_RGB888_BLUESCREEN,
            IMAGE_FORMAT_BGR888_BLUESCREEN,
            IMAGE_FORMAT_ARGB8888,
            IMAGE_FORMAT_BGRA8888,
            IMAGE_FORMAT_DXT1,
            IMAGE_FORMAT_DXT3,
            IMAGE_FORMAT_DXT5,
            IMAGE_FORMAT_BGRX8888,
            IMAGE_FORMAT_BGR565,
            IMAGE_FORMAT_BGRX5551,
            IMAGE_FORMAT_BGRA4444,
            IMAGE_FORMAT_DXT1_ONEBITALPHA,
            IMAGE_FORMAT_BGRA5551,
            IMAGE_FORMAT_UV88,
            IMAGE_FORMAT_UVWQ8888,
            IMAGE_FORMAT_RGBA16161616F,
            IMAGE_FORMAT_RGBA16161616,
            IMAGE_FORMAT_UVLX8888,
            IMAGE_FORMAT_R32F,
            IMAGE_FORMAT_RGB323232F,
            IMAGE_FORMAT_RGBA32323232F,
            IMAGE_FORMAT_NV_DST16,
            IMAGE_FORMAT_NV_DST24,
            IMAGE_FORMAT_NV_INTZ,
            IMAGE_FORMAT_NV_RAWZ,
            IMAGE_FORMAT_ATI_DST16,
            IMAGE_FORMAT_ATI_DST24,
            IMAGE_FORMAT_NV_NULL,
            IMAGE_FORMAT_ATI2N,
            IMAGE_FORMAT_ATI1N,
            IMAGE_FORMAT_COUNT,
            IMAGE_FORMAT_NONE = -1
        }
        /// <summary>
        /// Like the other enums here, the trailing _COUNT member equals the number of real members
        /// before it; here KERNEL_FILTER_COUNT is 6.
        /// </summary>
        public enum VTFKernelFilter
        {
            KERNEL_FILTER_4X,
            KERNEL_FILTER_3X3,
            KERNEL_FILTER_5X5,
            KERNEL_FILTER_7X7,
            KERNEL_FILTER_9X9,
            KERNEL_FILTER_DUDV,
            KERNEL_FILTER_COUNT
        }
            
        /// <summary>
        /// HEIGHT_CONVERSION_METHOD_COUNT works out to 8, one past
        /// HEIGHT_CONVERSION_METHOD_COLORSPACE at 7.
        /// </summary>
        public enum VTFHeightConversionMethod
        {
            HEIGHT_CONVERSION_METHOD_ALPHA,
            HEIGHT_CONVERSION_METHOD_AVERAGE_RGB,
            HEIGHT_CONVERSION_METHOD_BIASED_RGB,
            HEIGHT_CONVERSION_METHOD_RED,
            HEIGHT_CONVERSION_METHOD_GREEN,
            HEIGHT_CONVERSION_METHOD_BLUE,
            HEIGHT_CONVERSION_METHOD_MAX_RGB,
            HEIGHT_CONVERSION_METHOD_COLORSPACE,
            HEIGHT_CONVERSION_METHOD_COUNT
        }
        /// <summary>
        /// MIPMAP_FILTER_POINT is 0 and MIPMAP_FILTER_KAISER is 13, so MIPMAP_FILTER_COUNT is 14.
        /// </summary>
        public enum VTFMipmapFilter
        {
            MIPMAP_FILTER_POINT,
            MIPMAP_FILTER_BOX,
            MIPMAP_FILTER_TRIANGLE,
            MIPMAP_FILTER_QUADRATIC,
            MIPMAP_FILTER_CUBIC,
            MIPMAP_FILTER_CATROM,
            MIPMAP_FILTER_MITCHELL,
            MIPMAP_FILTER_GAUSSIAN,
            MIPMAP_FILTER_SINC,
            MIPMAP_FILTER_BESSEL,
            MIPMAP_FILTER_HANNING,
            MIPMAP_FILTER_HAMMING,
            MIPMAP_FILTER_BLACKMAN,
            MIPMAP_FILTER_KAISER,
            MIPMAP_FILTER_COUNT
        }
        /// <summary>
        /// NORMAL_ALPHA_RESULT_COUNT is 4.
        /// </summary>
        public enum VTFNormalAlphaResult
        {
            NORMAL_ALPHA_RESULT_NOCHANGE,
            NORMAL_ALPHA_RESULT_HEIGHT,
            NORMAL_ALPHA_RESULT_BLACK,
            NORMAL_ALPHA_RESULT_WHITE,
            NORMAL_ALPHA_RESULT_COUNT
        }
        /// <summary>
        /// RESIZE_SET is 3 and RESIZE_COUNT is 4.
        /// </summary>
        public enum VTFResizeMethod
        {
            RESIZE_NEAREST_POWER2,
            RESIZE_BIGGEST_POWER2,
            RESIZE_SMALLEST_POWER2,
            RESIZE_SET,
            RESIZE_COUNT
        }
        /// <summary>
        /// SHARPEN_FILTER_NONE is 0 and SHARPEN_FILTER_WARPSHARP is 18, so SHARPEN_FILTER_COUNT is
        /// 19.
        /// </summary>
        public enum VTFSharpenFilter
        {
            SHARPEN_FILTER_NONE,
            SHARPEN_FILTER_NEGATIVE,
            SHARPEN_FILTER_LIGHTER,
            SHARPEN_FILTER_DARKER,
            SHARPEN_FILTER_CONTRASTMORE,
            SHARPEN_FILTER_CONTRASTLESS,
            SHARPEN_FILTER_SMOOTHEN,
            SHARPEN_FILTER_SHARPENSOFT,
            SHARPEN_FILTER_SHARPENMEDIUM,
            SHARPEN_FILTER_SHARPENSTRONG,
            SHARPEN_FILTER_FINDEDGES,
            SHARPEN_FILTER_CONTOUR,
            SHARPEN_FILTER_EDGEDETECT,
            SHARPEN_FILTER_EDGEDETECTSOFT,
            SHARPEN_FILTER_EMBOSS,
            SHARPEN_FILTER_MEANREMOVAL,
            SHARPEN_FILTER_UNSHARP,
            SHARPEN_FILTER_XSHARPEN,
            SHARPEN_FILTER_WARPSHARP,
            SHARPEN_FILTER_COUNT
        }

        /// <summary>
        /// Groups texture-creation settings: format, flags, mipmap, resize, gamma, normal-map,
        /// sphere-map and reflectivity. Every field is private and the class declares no other
        /// members, so each field keeps its default value, apart from the two arrays.
        /// </summary>
        public sealed class SVTFCreateOptions
        {
            private VTFImageFormat ImageFormat;
            private uint uiFlags;
            private uint uiStartFrame;

            private float sBumpScale;
            private Boolean bMipmaps;
            private VTFMipmapFilter MipmapFilter;
            private VTFSharpenFilter MipmapSharpenFilter;
            private Boolean bThumbnail;
            private Boolean bReflectivity;
            private Boolean bResize;
            private VTFResizeMethod ResizeMethod;
            private VTFMipmapFilter ResizeFilter;
            private VTFSharpenFilter ResizeSharpenFilter;
            private uint uiResizeWidth;
            private uint uiResizeHeight;
            private Boolean bResizeClamp;
            private uint uiResizeClampWidth;
            private uint uiResizeClampHeight;
            private Boolean bGammaCorrection;
            private uint sGammaCorrection;
            private Boolean bNormalMap;
            private VTFKernelFilter KernelFilter;
            private VTFHeightConversionMethod HeightConversionMethod;
            private VTFNormalAlphaResult NormalAlphaResult;
            private Byte bNormalMinimumZ;
            private float sNormalScale;
            private Boolean bNormalWrap;
            private Boolean bNormalInvertX;
            private Boolean bNormalInvertY;
            private Boolean bNormalInvertZ;
            private Boolean bSphereMap;
            /// <summary>
            /// The only fields with initializers: uiVersion always has length 2 and sReflectivity
            /// length 3.
            /// </summary>
            private uint[] uiVersion = new uint[2];
            private float[] sReflectivity = new float[3];



        }

        /// <summary>
        /// Owns exactly one native file object for its lifetime. There is no Dispose, so the native
        /// object is released only when the garbage collector runs the finalizer.
        /// </summary>
        public sealed class VTFFile
        {
            /* ***************** VTFFile Fields *****************/

            IntPtr filePointer;
            
            /// <summary>
            /// The handle from vlVtfCreate is stored without a check. The zero test happens only
            /// later, in vlVtfDestroy.
            /// </summary>
            public VTFFile()
            {
                filePointer = VTFLib.vlVtfCreate();
            }
            /// <summary>
            /// Runs on the finalizer thread at a time the garbage collector chooses, and releases
            /// the native object through the zero-checked vlVtfDestroy.
            /// </summary>
            ~VTFFile()
            {
                VTFLib.vlVtfDestroy(filePointer);
            }

            /// <summary>
            /// Each getter asks the native object on every call and caches nothing, so results
            /// always reflect the most recent Load.
            /// </summary>
            public VTFImageFormat GetFormat() { return x64.API_GetVTFFormat(filePointer); }

            /// <summary>
            /// Used by the flip and conversion methods below to size their buffers and loops.
            /// </summary>
            public uint GetWidth() { return x64.API_GetVTFWidth(filePointer); }
            public uint GetHeight() { return x64.API_GetVTFHeight(filePointer); }
            public uint GetSize() { return x64.API_GetVTFSize(filePointer); }
            public uint GetDepth() { return x64.API_GetVTFDepth(filePointer); }
            public uint GetMipmapCount() { return x64.API_GetVTFMipmapCount(filePointer); }
            public uint GetFaceCount() { return x64.API_GetVTFFaceCount(filePointer); }
            public uint GetFrameCount() { return x64.API_GetVTFFrameCount(filePointer); }

            /// <summary>
            /// Thumbnail dimensions come from a separate native query and are independent of
            /// GetWidth and GetHeight.
            /// </summary>
            public uint GetThumbnailWidth() { return x64.API_GetVTFThumbnailWidth(filePointer); }
            public uint GetThumbnailHeight() { return x64.API_GetVTFThumbnailHeight(filePointer); }

            /// <summary>
            /// Returns the same array instance it was given, not a copy. A row is w bytes, four a
            /// pixel.
            /// </summary>
            public byte[] FlipImageUnityVer(byte[] rgba8888data)
            {
                // w is the row length in bytes, not pixels; a 256-pixel-wide image gives w = 1024.
                uint w = this.GetWidth() * 4;
                uint h = this.GetHeight();

                // Every byte column swaps row y with row h - y - 1. y stops below h / 2, so each
                // pair is swapped exactly once. With h = 5, rows 0 and 4 swap, then rows 1 and 3,
                // and row 2 stays put. An array shorter than w * h bytes throws
                // IndexOutOfRangeException partway, after some bytes have already moved.
                for(uint x = 0; x < w; x++)
                {
                    for (uint y = 0; y < h / 2; y++)
                    {
                        byte temp = rgba8888data[x + y * w];
                        byte mirrored = rgba8888data[x + (h - y - 1) * w];
                        rgba8888data[x + y * w] = mirrored; rgba8888data[x + (h - y - 1) * w] = temp;
                    }
                }
                return rgba8888data;
            }

            /// <summary>
            /// Reverses rows in place inside an unmanaged buffer. The size comes from the loaded
            /// file, so the buffer must hold at least width * height * 4 bytes.
            /// </summary>
            public void FlipImage(IntPtr rgba8888Data)
            {
                x64.API_FlipImage(rgba8888Data, this.GetWidth(), this.GetHeight());
            }

            /// <summary>
            /// The source format is always the loaded file's own format, so lpSource must hold data
            /// in that format at the file's width and height. lpDest must be large enough for
            /// destFormat at the same size. The returned Boolean is the native result.
            /// </summary>
            public Boolean Convert(IntPtr lpSource, IntPtr lpDest, VTFImageFormat destFormat)
            {
                return x64.API_ConvertVTF(this.filePointer, lpSource, lpDest, this.GetWidth(), this.GetHeight(), this.GetFormat(), destFormat);
            }

            /* This is basically the same as above */
            public Boolean ConvertToRGBA8888(IntPtr lpSource, IntPtr lpDest)
            {
                // Identical to Convert with destFormat fixed to IMAGE_FORMAT_RGBA8888, so lpDest
                // needs width * height * 4 bytes.
                return x64.API_ConvertVTF(this.filePointer, lpSource, lpDest, this.GetWidth(), this.GetHeight(), this.GetFormat(), VTFImageFormat.IMAGE_FORMAT_RGBA8888);
            }

            /// <summary>
            /// Frame, face, slice and mipmap level are all zero, which selects the top-level image.
            /// </summary>
            public IntPtr GetData() { return x64.API_GetVTFData(filePointer, 0, 0, 0, 0); }

            /// <summary>
            /// Builds a Texture2D from the top-level image at full resolution and ignores the other
            /// frames, faces and mipmaps.
            /// </summary>
            public Texture2D GetDataTest()
            {
                
                // For a 1024x1024 image the array holds 1024 * 1024 * 4 = 4194304 bytes.
                byte[] dataTestArray = new byte[this.GetWidth() * this.GetHeight() * 4];

                // The first image, whatever its format, is converted to RGBA8888 in a native
                // buffer of exactly dataTestArray.Length bytes, then copied out.
                IntPtr rgba8888Data = Marshal.AllocHGlobal(dataTestArray.Length);
                // Conversion must finish before the copy reads the buffer. The Boolean it returns
                // is not checked here.
                this.ConvertToRGBA8888(this.GetData(), rgba8888Data);
                Marshal.Copy(rgba8888Data, dataTestArray, 0, dataTestArray.Length);
                // Freed only after Marshal.Copy, since the managed array now holds its own copy.
                Marshal.FreeHGlobal(rgba8888Data);

                // Texture2D raw data begins with the bottom row, so reversing the rows here keeps
                // the image from appearing upside down.
                dataTestArray = FlipImageUnityVer(dataTestArray);

                // The texture is created as RGBA32 with no mip chain, so LoadRawTextureData expects
                // 4 bytes a pixel. For example, 512x512 gives 1048576 bytes.
                Texture2D finalTexture = new Texture2D((int)this.GetWidth(), (int)this.GetHeight(), TextureFormat.RGBA32, false);
                // The array length must match what the texture expects for RGBA32 at this size, or
                // LoadRawTextureData rejects it.
                finalTexture.LoadRawTextureData(dataTestArray);
                // Apply uploads the CPU-side pixels to the GPU; without it the texture would not
                // show the loaded data.
                finalTexture.Apply();


                return finalTexture;
            }

            /// <summary>
            /// The path is marshalled as an ANSI LPStr. bHeaderOnly defaults to false, which asks
            /// for the full image data. The Boolean is the native result.
            /// </summary>
            public Boolean Load(string cFileName, Boolean bHeaderOnly = false) { return x64.API_Load(filePointer, cFileName, bHeaderOnly); }
           /// <summary>
           /// Forwards the four image indices and a format with this object's handle; the offset is
           /// computed natively.
           /// </summary>
           public uint ComputeDataOffset(uint uiFrame, uint uiFace, uint uiSlice, uint uiMipMapLevel, VTFLib.VTFImageFormat ImageFormat)
            { return x64.API_VTFComputeDataOffset(filePointer, uiFrame, uiFace, uiSlice, uiMipMapLevel, ImageFormat); }
            /// <summary>
            /// Same arguments as ComputeDataOffset, but asks for the byte size of the selected
            /// image in the given format.
            /// </summary>
            public uint ComputeImageSize(uint uiFrame, uint uiFace, uint uiSlice, uint uiMipMapLevel, VTFLib.VTFImageFormat ImageFormat)
            { return x64.API_VTFComputeImageSize(filePointer, uiFrame, uiFace, uiSlice, uiMipMapLevel, ImageFormat); }



        }

        /// <summary>
        /// Each entry binds to VTFLib.dll by an explicit EntryPoint with the Cdecl convention.
        /// Boolean returns and parameters are marked U1 so they cross as one byte instead of the
        /// default four-byte BOOL.
        /// </summary>
        private static class x64
        {
            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "vlGetVersion")]
            public static extern uint vlGetVersion();

            /// <summary>
            /// Declared as IntPtr rather than string, which keeps the marshaller from freeing the
            /// native buffer; the wrappers copy it with PtrToStringAnsi.
            /// </summary>
            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "vlGetVersionString")]
            public static extern IntPtr vlGetVersionString();

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "vlGetLastError")]
            public static extern IntPtr vlGetLastError();

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "vlInitialize")]
            [return: MarshalAs(UnmanagedType.U1)]
            public static extern Boolean vlInitialize();

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "vlShutdown")]
            public static extern void vlShutdown();

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "vlGetBoolean")]
            [return: MarshalAs(UnmanagedType.U1)]
            public static extern Boolean vlGetBoolean(VTFLibOption Option);

            /// <summary>
            /// The U1 parameter attribute sends the Boolean as one byte, matching the return
            /// marshalling of vlGetBoolean.
            /// </summary>
            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "vlSetBoolean")]
            public static extern void vlSetBoolean(VTFLibOption Option, [MarshalAs(UnmanagedType.U1)] Boolean blValue);

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "vlGetInteger")]
            public static extern int vlGetInteger(VTFLibOption Option);

            /// <summary>
            /// Returns an int, which this declaration passes back unchanged.
            /// </summary>
            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "vlSetInteger")]
            public static extern int vlSetInteger(VTFLibOption Option, int iValue);

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "vlGetFloat")]
            public static extern float vlGetFloat(VTFLibOption Option);

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "vlSetFloat")]
            public static extern float vlSetFloat(VTFLibOption Option, float sValue);

            /// <summary>
            /// The returned pointer is the handle that every file-level export below takes as its
            /// first argument.
            /// </summary>
            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_CreateVTFFile")]
            public static extern IntPtr API_CreateVTFFile();

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_DestroyVTFFile")]
            public static extern void API_DestroyVTFFile(IntPtr filePointer);

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_GetVTFWidth")]
            public static extern uint API_GetVTFWidth(IntPtr filePointer);
            
            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_GetVTFHeight")]
            public static extern uint API_GetVTFHeight(IntPtr filePointer);

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_GetVTFThumbnailWidth")]
            public static extern uint API_GetVTFThumbnailWidth(IntPtr filePointer);

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_GetVTFThumbnailHeight")]
            public static extern uint API_GetVTFThumbnailHeight(IntPtr filePointer);

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_VTFComputeDataOffset")]
            public static extern uint API_VTFComputeDataOffset(IntPtr filePointer, uint uiFrame, uint uiFace, uint uiSlice, uint uiMipMapLevel, VTFImageFormat ImageFormat);
            
            /// <summary>
            /// The four indices pick frame, face, slice and mipmap level; GetData passes all zeros.
            /// </summary>
            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_GetVTFData")]
            public static extern IntPtr API_GetVTFData(IntPtr filePointer, uint uiFrame, uint uiFace, uint uiSlice, uint uiMipMapLevel);

            /// <summary>
            /// The native integer is mapped straight onto VTFImageFormat, so -1 comes back as
            /// IMAGE_FORMAT_NONE.
            /// </summary>
            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_GetVTFFormat")]
            public static extern VTFImageFormat API_GetVTFFormat(IntPtr filePointer);

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_GetVTFSize")]
            public static extern uint API_GetVTFSize(IntPtr filePointer);

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_GetVTFMipmapCount")]
            public static extern uint API_GetVTFMipmapCount(IntPtr filePointer);

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_GetVTFFaceCount")]
            public static extern uint API_GetVTFFaceCount(IntPtr filePointer);

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_GetVTFFrameCount")]
            public static extern uint API_GetVTFFrameCount(IntPtr filePointer);

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_GetVTFDepth")]
            public static extern uint API_GetVTFDepth(IntPtr filePointer);

            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_VTFComputeImageSize")]
            public static extern uint API_VTFComputeImageSize(IntPtr filePointer, uint uiFrame, uint uiFace, uint uiSlice, uint uiMipMapLevel, VTFImageFormat ImageFormat);

            // Flips the image along the y-axis
            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_FlipImage")]
            public static extern void API_FlipImage(IntPtr lpImageDataRGBA8888, uint uiWidth, uint uiHeight);


            // CONVERTING AN IMAGE TO A DIFFERENT FORMAT - Loaded image will be the source data
            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_ConvertVTF")]
            [return: MarshalAs(UnmanagedType.U1)]
            public static extern Boolean API_ConvertVTF(IntPtr filePointer, IntPtr lpSource, IntPtr lpDest, uint uiWidth, uint uiHeight, VTFImageFormat SourceFormat, VTFImageFormat DestFormat); 


            /// <summary>
            /// Unlike API_ConvertVTF it takes no destination format, only the source format.
            /// </summary>
            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_ConvertVTFToRGBA888")]
            [return: MarshalAs(UnmanagedType.U1)]
            public static extern Boolean API_ConvertVTFToRGBA888(IntPtr filePointer, IntPtr lpSource, IntPtr lpDest, uint uiWidth, uint uiHeight, VTFImageFormat SourceFormat); 



            // Load a vtf file data
            [DllImport("VTFLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "API_Load")] [return: MarshalAs(UnmanagedType.U1)]
            public static extern Boolean API_Load(IntPtr filePointer, [MarshalAs(UnmanagedType.LPStr)] string cFileName, [MarshalAs(UnmanagedType.U1)] Boolean bHeaderOnly = false);



        }
    }
}
