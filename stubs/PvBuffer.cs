// Stand-in for the camera SDK's buffers, images and pixel conversion, over unmanaged memory so
// that the pointers handed out stay valid while the buffer holds them.
using System;
using System.Runtime.InteropServices;
using eBUSDotNet;

namespace PvDotNet
{
    public class PvBuffer
    {
        private PvImage mImage = new PvImage();
        private IPvGenericDataContainer mGenDC;

        public PvImage GetImage()
        {
            return mImage;
        }

        /// <summary>The GenDC container handed to this buffer; null for a plain image buffer.</summary>
        public IPvGenericDataContainer GetGenDC()
        {
            return mGenDC;
        }

        public void SetGenDC(IPvGenericDataContainer aGenDC)
        {
            mGenDC = aGenDC;
        }

        /// <summary>Allocates a payload of aSize bytes that holds no image yet.</summary>
        public PvResult Alloc(uint aSize)
        {
            return mImage.AllocBytes(0, 0, PvPixelType.Mono8, aSize);
        }

        public void Free()
        {
            mImage.Free();
            mGenDC = null;
        }

        unsafe public byte* GetDataPointer()
        {
            return mImage.GetDataPointer();
        }
    }

    public class PvImage
    {
        private IntPtr mData = IntPtr.Zero;
        private bool mOwned;

        public uint Width { get; private set; }
        public uint Height { get; private set; }
        public PvPixelType PixelType { get; private set; }
        public uint PaddingX { get; private set; }
        public uint PaddingY { get; private set; }

        public static uint BytesPerPixel(PvPixelType aType)
        {
            switch (aType)
            {
                case PvPixelType.Mono8: return 1;
                case PvPixelType.Mono16: return 2;
                case PvPixelType.RGB8:
                case PvPixelType.BGR8: return 3;
                default: return 4;
            }
        }

        /// <summary>Bytes of one line, padding included.</summary>
        public uint Stride
        {
            get { return Width * BytesPerPixel(PixelType) + PaddingX; }
        }

        /// <summary>The pixel bytes, without padding.</summary>
        public ulong EffectiveImageSize
        {
            get { return (ulong)Width * Height * BytesPerPixel(PixelType); }
        }

        public PvResult Alloc(uint aWidth, uint aHeight, PvPixelType aPixelType)
        {
            return AllocBytes(aWidth, aHeight, aPixelType, aWidth * aHeight * BytesPerPixel(aPixelType));
        }

        internal PvResult AllocBytes(uint aWidth, uint aHeight, PvPixelType aPixelType, uint aSize)
        {
            Free();
            mData = Marshal.AllocHGlobal((int)Math.Max(aSize, 1));
            mOwned = true;
            Set(aWidth, aHeight, aPixelType, 0, 0);
            return new PvResult(PvResultCode.OK);
        }

        /// <summary>Points this image at memory that the caller owns and keeps valid.</summary>
        unsafe public PvResult Attach(byte* aData, uint aWidth, uint aHeight, PvPixelType aPixelType, uint aPaddingX, uint aPaddingY)
        {
            if (aData == null)
            {
                return new PvResult(PvResultCode.INVALID_PARAMETER);
            }
            Free();
            mData = (IntPtr)aData;
            Set(aWidth, aHeight, aPixelType, aPaddingX, aPaddingY);
            return new PvResult(PvResultCode.OK);
        }

        public void Free()
        {
            if (mOwned)
            {
                Marshal.FreeHGlobal(mData);
            }
            mData = IntPtr.Zero;
            mOwned = false;
            Set(0, 0, PixelType, 0, 0);
        }

        unsafe public byte* GetDataPointer()
        {
            return (byte*)mData;
        }

        private void Set(uint aWidth, uint aHeight, PvPixelType aPixelType, uint aPaddingX, uint aPaddingY)
        {
            Width = aWidth;
            Height = aHeight;
            PixelType = aPixelType;
            PaddingX = aPaddingX;
            PaddingY = aPaddingY;
        }

        ~PvImage()
        {
            Free();
        }
    }

    /// <summary>Converts Mono8, RGB8, BGR8, RGBa8 and BGRa8 into BGRa8 (alpha 255).</summary>
    public class PvBufferConverter
    {
        public static bool IsConversionSupported(PvPixelType aSource, PvPixelType aDestination)
        {
            // Mono16 and every destination other than BGRa8 give false in this stub, though the
            // SDK's converter supports many more pixel type pairs.
            return aDestination == PvPixelType.BGRa8 && aSource != PvPixelType.Mono16;
        }

        unsafe public PvResult Convert(PvBuffer aSource, ref PvBuffer aDestination)
        {
            PvImage src = aSource.GetImage();
            PvImage dst = aDestination.GetImage();
            if (!IsConversionSupported(src.PixelType, PvPixelType.BGRa8))
            {
                return new PvResult(PvResultCode.INVALID_PIXEL_TYPE);
            }
            if (dst.Width != src.Width || dst.Height != src.Height || dst.PixelType != PvPixelType.BGRa8)
            {
                dst.Alloc(src.Width, src.Height, PvPixelType.BGRa8);
            }
            uint bpp = PvImage.BytesPerPixel(src.PixelType);
            bool rgbOrder = src.PixelType == PvPixelType.RGB8 || src.PixelType == PvPixelType.RGBa8;
            for (uint y = 0; y < src.Height; y++)
            {
                byte* s = src.GetDataPointer() + y * src.Stride;
                byte* d = dst.GetDataPointer() + y * dst.Stride;
                for (uint x = 0; x < src.Width; x++, s += bpp, d += 4)
                {
                    // Mono repeats its one byte; the colour types pick their blue, green and red bytes.
                    d[0] = bpp == 1 ? s[0] : s[rgbOrder ? 2 : 0];
                    d[1] = bpp == 1 ? s[0] : s[1];
                    d[2] = bpp == 1 ? s[0] : s[rgbOrder ? 0 : 2];
                    d[3] = 255;
                }
            }
            return new PvResult(PvResultCode.OK);
        }
    }
}

namespace eBUSDotNet
{
    public interface IPvGenericDataContainer
    {
        uint ComponentCount { get; }
        IPvGenericDataComponent this[uint aIndex] { get; }
    }

    public interface IPvGenericDataComponent
    {
        uint PartCount { get; }
        IPvGenericDataPart this[uint aIndex] { get; }
    }

    public interface IPvGenericDataPart
    {
        /// <summary>The image of an image part; null for any other part.</summary>
        IPvGenDCImage GetGenDCImage();
    }

    public interface IPvGenDCImage
    {
        uint Width { get; }
        uint Height { get; }
        uint ImageSize { get; }
        PvDotNet.PvPixelType PixelType { get; }
        uint PaddingX { get; }
        uint PaddingY { get; }
        unsafe byte* GetDataPointer();
    }

    /// <summary>A GenDC container that a caller fills with components and hands to PvBuffer.SetGenDC.</summary>
    public class PvGenericDataContainer : IPvGenericDataContainer
    {
        public System.Collections.Generic.List<IPvGenericDataComponent> Components = new System.Collections.Generic.List<IPvGenericDataComponent>();
        public uint ComponentCount { get { return (uint)Components.Count; } }
        public IPvGenericDataComponent this[uint aIndex] { get { return Components[(int)aIndex]; } }
    }

    public class PvGenericDataComponent : IPvGenericDataComponent
    {
        public System.Collections.Generic.List<IPvGenericDataPart> Parts = new System.Collections.Generic.List<IPvGenericDataPart>();
        public uint PartCount { get { return (uint)Parts.Count; } }
        public IPvGenericDataPart this[uint aIndex] { get { return Parts[(int)aIndex]; } }
    }

    /// <summary>A GenDC part over a PvImage's memory; a part made without an image holds other data.</summary>
    public class PvGenericDataPart : IPvGenericDataPart, IPvGenDCImage
    {
        private PvDotNet.PvImage mImage;

        public PvGenericDataPart(PvDotNet.PvImage aImage = null)
        {
            mImage = aImage;
        }

        public IPvGenDCImage GetGenDCImage() { return mImage != null ? this : null; }
        public uint Width { get { return mImage.Width; } }
        public uint Height { get { return mImage.Height; } }
        public uint ImageSize { get { return mImage.Stride * mImage.Height + mImage.PaddingY; } }
        public PvDotNet.PvPixelType PixelType { get { return mImage.PixelType; } }
        public uint PaddingX { get { return mImage.PaddingX; } }
        public uint PaddingY { get { return mImage.PaddingY; } }
        unsafe public byte* GetDataPointer() { return mImage.GetDataPointer(); }
    }
}
