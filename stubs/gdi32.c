/* Stand-in for the two gdi32 calls that DisplayEngine makes, for Mono on machines without
 * Windows' gdi32: SetStretchBltMode and StretchDIBits, drawn through libgdiplus. Mapped for
 * Mono only, by the dllmap in PvGUIDotNet.dll.config. Handles top-down 32-bit BI_RGB DIBs, as DisplayEngine hands them. */
#include <stdint.h>
#include <stdlib.h>

typedef struct {
    uint32_t biSize; int32_t biWidth; int32_t biHeight; uint16_t biPlanes; uint16_t biBitCount;
    uint32_t biCompression; uint32_t biSizeImage; int32_t biXPelsPerMeter; int32_t biYPelsPerMeter;
    uint32_t biClrUsed; uint32_t biClrImportant;
} BITMAPINFOHEADER;

/* libgdiplus' flat API, as far as it is used here. */
int GdipCreateFromHDC(void *hdc, void **graphics);
int GdipDeleteGraphics(void *graphics);
int GdipSetInterpolationMode(void *graphics, int mode);
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
int GdipDisposeImage(void *image);
int GdipDrawImageRectRectI(void *graphics, void *image, int dstx, int dsty, int dstwidth, int dstheight,
                           int srcx, int srcy, int srcwidth, int srcheight, int srcUnit,
                           void *imageAttributes, void *callback, void *callbackData);

#define COLORONCOLOR 3
#define PixelFormat32bppRGB 0x00022009
#define UnitPixel 2
#define InterpolationModeNearestNeighbor 5
#define InterpolationModeBilinear 3

static int stretch_mode = 1;

int SetStretchBltMode(void *hdc, int mode)
{
    int previous = stretch_mode;
    (void)hdc;
    stretch_mode = mode;
    return previous;
}

/* Returns the number of source lines drawn, 0 on failure. As in GDI, ySrc is measured from the
 * DIB's bottom edge. COLORONCOLOR scales by nearest neighbour, done here since libgdiplus always
 * smooths; other modes leave the scaling to libgdiplus. */
int StretchDIBits(void *hdc, int xDest, int yDest, int destWidth, int destHeight, int xSrc, int ySrc,
                  int srcWidth, int srcHeight, void *bits, const BITMAPINFOHEADER *bmi,
                  unsigned int usage, unsigned int rop)
{
    void *graphics = NULL, *bitmap = NULL;
    uint32_t *scaled = NULL;
    int width = bmi->biWidth, height = abs(bmi->biHeight), top, lines = srcHeight, drawn = 0;
    (void)usage; (void)rop;
    if (bits == NULL || bmi->biBitCount != 32 || bmi->biHeight >= 0 || destWidth <= 0 || destHeight <= 0
        || GdipCreateFromHDC(hdc, &graphics) != 0)
        return 0;
    top = height - ySrc - srcHeight;
    if (stretch_mode == COLORONCOLOR && (scaled = malloc((size_t)destWidth * destHeight * 4)) != NULL) {
        for (int y = 0; y < destHeight; y++) {
            int sy = top + (int)((long long)y * srcHeight / destHeight);
            for (int x = 0; x < destWidth; x++) {
                int sx = xSrc + (int)((long long)x * srcWidth / destWidth);
                sx = sx < 0 ? 0 : sx >= width ? width - 1 : sx;
                sy = sy < 0 ? 0 : sy >= height ? height - 1 : sy;
                scaled[(size_t)y * destWidth + x] = ((const uint32_t *)bits)[(size_t)sy * width + sx];
            }
        }
        bits = scaled;
        width = srcWidth = destWidth;
        height = srcHeight = destHeight;
        xSrc = top = 0;
    }
    if (GdipCreateBitmapFromScan0(width, height, width * 4, PixelFormat32bppRGB, bits, &bitmap) == 0) {
        if (GdipDrawImageRectRectI(graphics, bitmap, xDest, yDest, destWidth, destHeight, xSrc,
                                   top, srcWidth, srcHeight, UnitPixel, NULL, NULL, NULL) == 0)
            drawn = lines;
        GdipDisposeImage(bitmap);
    }
    free(scaled);
    GdipDeleteGraphics(graphics);
    return drawn;
}
