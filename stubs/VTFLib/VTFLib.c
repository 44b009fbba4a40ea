/*
 * VTFLib.c - a small replacement for the native VTFLib library that the C# wrapper
 * src/VTFLibrary/VTFLib.cs binds with DllImport("VTFLib.dll"), written for this
 * project from the VTF 7.x file format and from the wrapper's bindings and callers.
 *
 * It reads VTF files (header, thumbnail, high-res image data), answers the size and
 * offset questions, converts the common formats to RGBA8888 and flips RGBA8888 images.
 * It does not write VTF files, resize, or make mipmaps.
 *
 * Calling convention is cdecl. Every bool crossing the boundary is one byte (the wrapper
 * marshals all of them with MarshalAs(UnmanagedType.U1)). Format numbers follow the
 * wrapper's VTFImageFormat enum. Only the wrapper's entry points are exported; everything
 * else is static. Not thread-safe: the last error is one shared buffer.
 *
 * Build: gcc -shared -fPIC -O2 -o VTFLib.dll.so VTFLib.c (see VTFLib.targets).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>

#if defined(_WIN32)
#define VL_API __declspec(dllexport)
#else
#define VL_API __attribute__((visibility("default")))
#endif

typedef unsigned char vlBool; /* U1 on the C# side */
typedef unsigned int vlUInt;

#define VL_VERSION 100u
#define VL_VERSION_STRING "1.0.0 (S2U replacement)"

/* VTFImageFormat, same values as the wrapper's enum. */
enum {
    FMT_NONE = -1, FMT_RGBA8888 = 0, FMT_ABGR8888, FMT_RGB888, FMT_BGR888, FMT_RGB565, FMT_I8,
    FMT_IA88, FMT_P8, FMT_A8, FMT_RGB888_BLUESCREEN, FMT_BGR888_BLUESCREEN, FMT_ARGB8888,
    FMT_BGRA8888, FMT_DXT1, FMT_DXT3, FMT_DXT5, FMT_BGRX8888, FMT_BGR565, FMT_BGRX5551,
    FMT_BGRA4444, FMT_DXT1_ONEBITALPHA, FMT_BGRA5551, FMT_UV88, FMT_UVWQ8888,
    FMT_RGBA16161616F, FMT_RGBA16161616, FMT_UVLX8888, FMT_R32F, FMT_RGB323232F,
    FMT_RGBA32323232F, FMT_NV_DST16, FMT_NV_DST24, FMT_NV_INTZ, FMT_NV_RAWZ, FMT_ATI_DST16,
    FMT_ATI_DST24, FMT_NV_NULL, FMT_ATI2N, FMT_ATI1N, FMT_COUNT
};

/* Bytes per pixel, or for block formats (4x4 blocks) the negated bytes per block. */
static const int fmt_size[FMT_COUNT] = {
    4, 4, 3, 3, 2, 1, 2, 1, 1, 3, 3, 4, 4, -8, -16, -16, 4, 2, 2, 2, -8, 2, 2, 4,
    8, 8, 4, 4, 12, 16, 2, 3, 4, 4, 2, 3, 4, -16, -8
};

/* ------------------------------------------------------------------ errors, options */

static char last_error[512] = "";

static void set_error(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(last_error, sizeof last_error, fmt, ap);
    va_end(ap);
}

/* VTFLibOption: member order in the wrapper fixes these numbers. Every option is kept as
   one number; the integer, float and boolean accessors read and write the same slot. */
#define OPTION_COUNT 19
static double options[OPTION_COUNT];
static const double option_defaults[OPTION_COUNT] = {
    0,                    /* DXT_QUALITY */
    0.299, 0.587, 0.114,  /* LUMINANCE_WEIGHT_R/G/B */
    0, 0, 255,            /* BLUESCREEN_MASK_R/G/B */
    0, 0, 0,              /* BLUESCREEN_CLEAR_R/G/B */
    2.0, 0.0, 2.25,       /* FP16_HDR_KEY/SHIFT/GAMMA */
    2.0, 0.5, 0.0,        /* UNSHARPEN_RADIUS/AMOUNT/THRESHOLD */
    255, 255,             /* XSHARPEN_STRENGTH/THRESHOLD */
    0                     /* VMT_PARSE_MODE */
};
static int options_set = 0;

static double *option_slot(int option)
{
    if (!options_set) { memcpy(options, option_defaults, sizeof options); options_set = 1; }
    if (option < 0 || option >= OPTION_COUNT) { set_error("Invalid option %d.", option); return NULL; }
    return &options[option];
}

VL_API vlUInt vlGetVersion(void) { return VL_VERSION; }
VL_API const char *vlGetVersionString(void) { return VL_VERSION_STRING; }
VL_API const char *vlGetLastError(void) { return last_error; }

/* Nothing needs setting up; every call works without it. */
VL_API vlBool vlInitialize(void) { option_slot(0); return 1; }
/* Puts the options back to their defaults. */
VL_API void vlShutdown(void) { options_set = 0; }

VL_API vlBool vlGetBoolean(int option) { double *p = option_slot(option); return p && *p != 0; }
VL_API void vlSetBoolean(int option, vlBool value) { double *p = option_slot(option); if (p) *p = value ? 1 : 0; }
VL_API int vlGetInteger(int option) { double *p = option_slot(option); return p ? (int)*p : 0; }
/* The wrapper declares an int result: the value now stored. */
VL_API int vlSetInteger(int option, int value) { double *p = option_slot(option); if (!p) return 0; *p = value; return value; }
VL_API float vlGetFloat(int option) { double *p = option_slot(option); return p ? (float)*p : 0.0f; }
/* The wrapper declares a float result: the value now stored. */
VL_API float vlSetFloat(int option, float value) { double *p = option_slot(option); if (!p) return 0.0f; *p = value; return value; }

/* ------------------------------------------------------------------ VTF file object */

typedef struct {
    int loaded;
    vlUInt major, minor, header_size;
    vlUInt width, height, depth, flags, frames, first_frame, faces, mipmaps;
    float reflectivity[3], bumpmap_scale;
    int format, thumb_format;
    vlUInt thumb_width, thumb_height;
    unsigned char *file;          /* whole file; NULL after a header-only load */
    size_t file_size;
    size_t thumb_offset, image_offset; /* offsets into file */
} VTFFile;

#define TEXTUREFLAGS_ENVMAP 0x4000u
#define RESOURCE_THUMBNAIL  0x000001u /* tag bytes 01 00 00 */
#define RESOURCE_IMAGE      0x000030u /* tag bytes 30 00 00 */

static unsigned rd16(const unsigned char *p) { return p[0] | (p[1] << 8); }
static vlUInt rd32(const unsigned char *p) { return p[0] | (p[1] << 8) | (p[2] << 16) | ((vlUInt)p[3] << 24); }
static float rdf(const unsigned char *p) { vlUInt u = rd32(p); float f; memcpy(&f, &u, 4); return f; }
static vlUInt mip_dim(vlUInt v, vlUInt mip) { v = mip < 32 ? v >> mip : 0; return v ? v : 1; }

/* Bytes of one width x height x depth image in format; 0 for an unknown format. Sizes are
   worked out in 64 bits so that a hostile header cannot wrap them; the API returns 32 bits. */
static uint64_t image_size(uint64_t w, uint64_t h, uint64_t d, int format)
{
    int s;
    if (format < 0 || format >= FMT_COUNT) return 0;
    s = fmt_size[format];
    if (s < 0) return ((w + 3) / 4) * ((h + 3) / 4) * (uint64_t)(-s) * d;
    return w * h * d * (uint64_t)s;
}

/* Bytes of a mip chain of the given top size and level count (at least one level). */
static uint64_t chain_size(vlUInt w, vlUInt h, vlUInt d, vlUInt mips, int format)
{
    uint64_t total = 0;
    vlUInt m;
    if (mips == 0) mips = 1;
    for (m = 0; m < mips; m++) total += image_size(mip_dim(w, m), mip_dim(h, m), mip_dim(d, m), format);
    return total;
}

static uint64_t high_res_size(const VTFFile *f, vlUInt faces)
{
    return chain_size(f->width, f->height, f->depth, f->mipmaps, f->format) * f->frames * faces;
}

static void clear_file(VTFFile *f)
{
    free(f->file);
    memset(f, 0, sizeof *f);
    f->format = f->thumb_format = FMT_NONE;
}

VL_API VTFFile *API_CreateVTFFile(void)
{
    VTFFile *f = (VTFFile *)calloc(1, sizeof *f);
    if (!f) { set_error("Out of memory."); return NULL; }
    clear_file(f);
    return f;
}

VL_API void API_DestroyVTFFile(VTFFile *f)
{
    if (!f) return;
    free(f->file);
    free(f);
}

/* Parses the header in buf (len bytes; file_size is the whole file's length). */
static int parse_header(VTFFile *f, const unsigned char *buf, size_t len, size_t file_size)
{
    vlUInt i, n;
    uint64_t thumb_size, size6;
    int have_image = 0;
    if (len < 64 || memcmp(buf, "VTF\0", 4) != 0) { set_error("Not a VTF file (bad signature)."); return 0; }
    f->major = rd32(buf + 4); f->minor = rd32(buf + 8); f->header_size = rd32(buf + 12);
    if (f->major != 7) { set_error("Unsupported VTF version %u.%u.", f->major, f->minor); return 0; }
    if (f->header_size < 63 || f->header_size > len) { set_error("Bad VTF header size %u.", f->header_size); return 0; }
    f->width = rd16(buf + 16); f->height = rd16(buf + 18);
    f->flags = rd32(buf + 20);
    f->frames = rd16(buf + 24); f->first_frame = rd16(buf + 26);
    for (i = 0; i < 3; i++) f->reflectivity[i] = rdf(buf + 32 + 4 * i);
    f->bumpmap_scale = rdf(buf + 48);
    f->format = (int)rd32(buf + 52);
    f->mipmaps = buf[56];
    f->thumb_format = (int)rd32(buf + 57);
    f->thumb_width = buf[61]; f->thumb_height = buf[62];
    f->depth = (f->minor >= 2 && f->header_size >= 65) ? rd16(buf + 63) : 1;
    if (f->depth == 0) f->depth = 1;
    if (f->frames == 0) f->frames = 1;
    if (f->mipmaps == 0) f->mipmaps = 1;
    if (f->width == 0 || f->height == 0) { set_error("Bad VTF size %ux%u.", f->width, f->height); return 0; }
    if (f->format < 0 || f->format >= FMT_COUNT) { set_error("Unknown image format %d.", f->format); return 0; }
    if (f->thumb_format < 0 || f->thumb_format >= FMT_COUNT || f->thumb_width == 0 || f->thumb_height == 0) {
        f->thumb_format = FMT_NONE; f->thumb_width = f->thumb_height = 0;
    }
    thumb_size = image_size(f->thumb_width, f->thumb_height, 1, f->thumb_format);

    if (f->minor >= 3) {
        /* Resource directory: count at 68, entries of 8 bytes (3-byte tag, flags, offset) from 80. */
        if (f->header_size < 80) { set_error("VTF 7.%u header too short.", f->minor); return 0; }
        n = rd32(buf + 68);
        if (n > (f->header_size - 80) / 8) { set_error("Bad resource count %u.", n); return 0; }
        for (i = 0; i < n; i++) {
            const unsigned char *e = buf + 80 + 8 * i;
            vlUInt tag = e[0] | (e[1] << 8) | (e[2] << 16);
            if (tag == RESOURCE_THUMBNAIL) f->thumb_offset = rd32(e + 4);
            else if (tag == RESOURCE_IMAGE) { f->image_offset = rd32(e + 4); have_image = 1; }
        }
        if (!have_image) { set_error("VTF file has no high-res image resource."); return 0; }
        if (!thumb_size) f->thumb_offset = 0;
    } else {
        /* Thumbnail right after the header, then the high-res mip chain. */
        f->thumb_offset = thumb_size ? f->header_size : 0;
        f->image_offset = f->header_size + thumb_size;
    }

    /* Cube maps have 6 faces; before 7.5 a seventh (sphere map) face may follow. Take 7 if the
       file is long enough to hold it. */
    f->faces = 1;
    if (f->flags & TEXTUREFLAGS_ENVMAP) {
        f->faces = 6;
        size6 = high_res_size(f, 6);
        if (f->minor < 5 && file_size >= f->image_offset + size6 + size6 / 6) f->faces = 7;
    }
    return 1;
}

VL_API vlBool API_Load(VTFFile *f, const char *path, vlBool header_only)
{
    FILE *fp;
    long size;
    unsigned char *buf;
    size_t want;
    if (!f) { set_error("No VTF file object."); return 0; }
    if (!path) { set_error("No file name."); return 0; }
    last_error[0] = '\0';
    clear_file(f);
    fp = fopen(path, "rb");
    if (!fp) { set_error("Cannot open file \"%s\".", path); return 0; }
    if (fseek(fp, 0, SEEK_END) != 0 || (size = ftell(fp)) < 0 || fseek(fp, 0, SEEK_SET) != 0) {
        fclose(fp); set_error("Cannot read file \"%s\".", path); return 0;
    }
    /* The header (with its resource directory) is at most header_size bytes; read it all
       unless only the header is wanted, then read up to 64 KiB. */
    want = header_only && size > 65536 ? 65536 : (size_t)size;
    buf = (unsigned char *)malloc(want ? want : 1);
    if (!buf) { fclose(fp); set_error("Out of memory."); return 0; }
    if (fread(buf, 1, want, fp) != want) { free(buf); fclose(fp); set_error("Cannot read file \"%s\".", path); return 0; }
    fclose(fp);
    if (!parse_header(f, buf, want, (size_t)size)) { free(buf); clear_file(f); return 0; }
    if (!header_only) {
        uint64_t thumb_size = image_size(f->thumb_width, f->thumb_height, 1, f->thumb_format);
        if (f->image_offset + high_res_size(f, f->faces) > (uint64_t)size
            || (thumb_size && f->thumb_offset + thumb_size > (uint64_t)size)) {
            free(buf); clear_file(f); set_error("VTF file \"%s\" is truncated.", path); return 0;
        }
        f->file = buf;
        f->file_size = (size_t)size;
    } else {
        free(buf);
    }
    f->loaded = 1;
    return 1;
}

VL_API vlUInt API_GetVTFWidth(VTFFile *f) { return f ? f->width : 0; }
VL_API vlUInt API_GetVTFHeight(VTFFile *f) { return f ? f->height : 0; }
VL_API vlUInt API_GetVTFDepth(VTFFile *f) { return f ? f->depth : 0; }
VL_API vlUInt API_GetVTFThumbnailWidth(VTFFile *f) { return f ? f->thumb_width : 0; }
VL_API vlUInt API_GetVTFThumbnailHeight(VTFFile *f) { return f ? f->thumb_height : 0; }
VL_API vlUInt API_GetVTFMipmapCount(VTFFile *f) { return f ? f->mipmaps : 0; }
VL_API vlUInt API_GetVTFFaceCount(VTFFile *f) { return f ? f->faces : 0; }
VL_API vlUInt API_GetVTFFrameCount(VTFFile *f) { return f ? f->frames : 0; }
VL_API int API_GetVTFFormat(VTFFile *f) { return f ? f->format : FMT_NONE; }

/* Bytes of all high-res image data: every mip level of every frame and face. */
VL_API vlUInt API_GetVTFSize(VTFFile *f) { return f && f->loaded ? (vlUInt)high_res_size(f, f->faces) : 0; }

/* Offset of one image (slice of a face of a frame at a mip level) from the start of the
   high-res data, as laid out in the file in the given format: mip levels smallest first,
   within each level frames, within each frame faces, within each face slices. Indexes past
   the end are clamped to the last one. */
static uint64_t data_offset(VTFFile *f, vlUInt frame, vlUInt face, vlUInt slice, vlUInt mip, int format)
{
    uint64_t offset = 0;
    vlUInt m, d;
    if (!f || !f->loaded) { set_error("No VTF file loaded."); return 0; }
    if (frame >= f->frames) frame = f->frames - 1;
    if (face >= f->faces) face = f->faces - 1;
    if (mip >= f->mipmaps) mip = f->mipmaps - 1;
    d = mip_dim(f->depth, mip);
    if (slice >= d) slice = d - 1;
    for (m = f->mipmaps - 1; m > mip; m--)
        offset += image_size(mip_dim(f->width, m), mip_dim(f->height, m), mip_dim(f->depth, m), format) * f->frames * f->faces;
    offset += (((uint64_t)frame * f->faces + face) * d + slice)
              * image_size(mip_dim(f->width, mip), mip_dim(f->height, mip), 1, format); /* one slice each */
    return offset;
}

VL_API vlUInt API_VTFComputeDataOffset(VTFFile *f, vlUInt frame, vlUInt face, vlUInt slice, vlUInt mip, int format)
{
    return (vlUInt)data_offset(f, frame, face, slice, mip, format);
}

/* Bytes of a mip chain: the four numbers are width, height, depth and mipmap count, as the
   wrapper's one caller (GetDataTest) passes them, although the binding names them frame,
   face, slice and mipmap level. The file object is not used. */
VL_API vlUInt API_VTFComputeImageSize(VTFFile *f, vlUInt width, vlUInt height, vlUInt depth, vlUInt mipmaps, int format)
{
    (void)f;
    if (format < 0 || format >= FMT_COUNT) { set_error("Unknown image format %d.", format); return 0; }
    return (vlUInt)chain_size(width, height, depth ? depth : 1, mipmaps, format);
}

/* Pointer to one image's data (see API_VTFComputeDataOffset), or NULL. */
VL_API unsigned char *API_GetVTFData(VTFFile *f, vlUInt frame, vlUInt face, vlUInt slice, vlUInt mip)
{
    if (!f || !f->loaded) { set_error("No VTF file loaded."); return NULL; }
    if (!f->file) { set_error("Only the header was loaded."); return NULL; }
    if (frame >= f->frames || face >= f->faces || mip >= f->mipmaps || slice >= mip_dim(f->depth, mip)) {
        set_error("Image index out of range."); return NULL;
    }
    return f->file + f->image_offset + data_offset(f, frame, face, slice, mip, f->format);
}

/* ------------------------------------------------------------------ conversion */

static void rgb565(unsigned c, unsigned char *out)
{
    unsigned r = (c >> 11) & 31, g = (c >> 5) & 63, b = c & 31;
    out[0] = (unsigned char)((r << 3) | (r >> 2));
    out[1] = (unsigned char)((g << 2) | (g >> 4));
    out[2] = (unsigned char)((b << 3) | (b >> 2));
    out[3] = 255;
}

/* Decodes the 8-byte colour part of a DXT block into 16 RGBA pixels. */
static void dxt_colour(const unsigned char *b, int four_colour_only, unsigned char px[16][4])
{
    unsigned char c[4][4];
    unsigned c0 = rd16(b), c1 = rd16(b + 2), i, k;
    vlUInt idx = rd32(b + 4);
    rgb565(c0, c[0]); rgb565(c1, c[1]);
    for (k = 0; k < 3; k++) {
        if (c0 > c1 || four_colour_only) {
            c[2][k] = (unsigned char)((2 * c[0][k] + c[1][k]) / 3);
            c[3][k] = (unsigned char)((c[0][k] + 2 * c[1][k]) / 3);
        } else {
            c[2][k] = (unsigned char)((c[0][k] + c[1][k]) / 2);
            c[3][k] = 0;
        }
    }
    c[2][3] = 255;
    c[3][3] = (c0 > c1 || four_colour_only) ? 255 : 0;
    for (i = 0; i < 16; i++) memcpy(px[i], c[(idx >> (2 * i)) & 3], 4);
}

static void decode_block(const unsigned char *b, int format, unsigned char px[16][4])
{
    unsigned i;
    if (format == FMT_DXT1 || format == FMT_DXT1_ONEBITALPHA) { dxt_colour(b, 0, px); return; }
    dxt_colour(b + 8, 1, px);
    if (format == FMT_DXT3) {
        for (i = 0; i < 16; i++) { unsigned a = (b[i / 2] >> (4 * (i & 1))) & 15; px[i][3] = (unsigned char)(a * 17); }
    } else { /* DXT5 */
        unsigned a[8], a0 = b[0], a1 = b[1];
        uint64_t bits = 0;
        a[0] = a0; a[1] = a1;
        if (a0 > a1) for (i = 1; i < 7; i++) a[i + 1] = ((7 - i) * a0 + i * a1) / 7;
        else { for (i = 1; i < 5; i++) a[i + 1] = ((5 - i) * a0 + i * a1) / 5; a[6] = 0; a[7] = 255; }
        for (i = 0; i < 6; i++) bits |= (uint64_t)b[2 + i] << (8 * i);
        for (i = 0; i < 16; i++) px[i][3] = (unsigned char)a[(bits >> (3 * i)) & 7];
    }
}

/* Byte positions of R, G, B, A within a pixel for the plain formats (-1: absent; absent
   colour reads 0, absent alpha 255). I8 and IA88 repeat the luminance byte into R, G, B. */
typedef struct { int format, bpp, r, g, b, a; } Layout;
static const Layout layouts[] = {
    { FMT_RGBA8888, 4, 0, 1, 2, 3 }, { FMT_ABGR8888, 4, 3, 2, 1, 0 }, { FMT_RGB888, 3, 0, 1, 2, -1 },
    { FMT_BGR888, 3, 2, 1, 0, -1 },  { FMT_ARGB8888, 4, 1, 2, 3, 0 }, { FMT_BGRA8888, 4, 2, 1, 0, 3 },
    { FMT_BGRX8888, 4, 2, 1, 0, -1 }, { FMT_I8, 1, 0, 0, 0, -1 },     { FMT_IA88, 2, 0, 0, 0, 1 },
    { FMT_A8, 1, -1, -1, -1, 0 },
};

static int to_rgba8888(const unsigned char *src, unsigned char *dst, vlUInt w, vlUInt h, int format)
{
    size_t i, n = (size_t)w * h;
    unsigned k;
    if (format == FMT_DXT1 || format == FMT_DXT1_ONEBITALPHA || format == FMT_DXT3 || format == FMT_DXT5) {
        vlUInt bx, by, x, y, block = (vlUInt)-fmt_size[format];
        unsigned char px[16][4];
        for (by = 0; by < (h + 3) / 4; by++)
            for (bx = 0; bx < (w + 3) / 4; bx++, src += block) {
                decode_block(src, format, px);
                for (y = 0; y < 4 && by * 4 + y < h; y++)
                    for (x = 0; x < 4 && bx * 4 + x < w; x++)
                        memcpy(dst + (((size_t)(by * 4 + y) * w) + bx * 4 + x) * 4, px[y * 4 + x], 4);
            }
        return 1;
    }
    for (k = 0; k < sizeof layouts / sizeof layouts[0]; k++) {
        const Layout *l = &layouts[k];
        if (l->format != format) continue;
        for (i = 0; i < n; i++, src += l->bpp, dst += 4) {
            dst[0] = l->r < 0 ? 0 : src[l->r];
            dst[1] = l->g < 0 ? 0 : src[l->g];
            dst[2] = l->b < 0 ? 0 : src[l->b];
            dst[3] = l->a < 0 ? 255 : src[l->a];
        }
        return 1;
    }
    set_error("Conversion from format %d to RGBA8888 is not supported.", format);
    return 0;
}

/* Converts one width x height image. Supported: any format to itself (a copy), and the
   formats in layouts[] plus DXT1/DXT3/DXT5 to RGBA8888. The file object is not used. */
VL_API vlBool API_ConvertVTF(VTFFile *f, const unsigned char *src, unsigned char *dst,
                             vlUInt w, vlUInt h, int src_format, int dst_format)
{
    (void)f;
    if (!src || !dst) { set_error("No source or destination buffer."); return 0; }
    if (src_format < 0 || src_format >= FMT_COUNT || dst_format < 0 || dst_format >= FMT_COUNT) {
        set_error("Unknown image format."); return 0;
    }
    if (src_format == dst_format) { memmove(dst, src, (size_t)image_size(w, h, 1, src_format)); return 1; }
    if (dst_format != FMT_RGBA8888) { set_error("Conversion to format %d is not supported.", dst_format); return 0; }
    return (vlBool)to_rgba8888(src, dst, w, h, src_format);
}

VL_API vlBool API_ConvertVTFToRGBA888(VTFFile *f, const unsigned char *src, unsigned char *dst,
                                      vlUInt w, vlUInt h, int src_format)
{
    return API_ConvertVTF(f, src, dst, w, h, src_format, FMT_RGBA8888);
}

/* Flips an RGBA8888 image upside down in place (swaps row y with row h-1-y). */
VL_API void API_FlipImage(unsigned char *data, vlUInt w, vlUInt h)
{
    size_t row = (size_t)w * 4, y;
    unsigned char *tmp;
    if (!data || !w || h < 2 || !(tmp = (unsigned char *)malloc(row))) return;
    for (y = 0; y < h / 2; y++) {
        unsigned char *a = data + y * row, *b = data + (h - 1 - y) * row;
        memcpy(tmp, a, row); memcpy(a, b, row); memcpy(b, tmp, row);
    }
    free(tmp);
}
