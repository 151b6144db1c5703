/*
 * Shows camera frames scaled into a WinForms control, with fit, 1:1 and stepped zoom, scroll bars,
 * a text overlay and a draggable region of interest (ROI). Display takes the first GenDC image
 * part it finds, or else the buffer's own image, and converts it into a private BGRa8 buffer
 * guarded by mBufferGate. It then either blits at once or invalidates so OnPaint can recompute the
 * layout. UpdateViewArea runs at the start of every paint under mViewPortMutex. From the display
 * mode, zoom and scroll positions it derives mSrcRect (the buffer pixels shown) and mDestRect (the
 * client pixels they fill). DrawStretchImage stretches that mapping with GDI StretchDIBits and
 * then draws the overlay and ROI on the same device context. Mouse handlers convert between client
 * and buffer coordinates through the same two rectangles, so the ROI and the pixel-under-cursor
 * callback follow the last layout.
 */
using eBUSDotNet;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Threading;
using PvDotNet;



namespace PvGUIDotNet
{
    public partial class DisplayEngine : UserControl
    {
        /// <summary>
        /// Standard GDI values for the imported functions: BI_RGB marks uncompressed pixel data,
        /// DIB_RGB_COLORS says the color table holds RGB values, SRCCOPY copies source pixels
        /// unchanged, and COLORONCOLOR makes stretching drop pixels rather than blend them.
        /// </summary>
        public const int BI_RGB = 0;
        public const int DIB_RGB_COLORS = 0;
        public const int SRCCOPY = 0xCC0020;
        public const int COLORONCOLOR = 3;

        private VScrollBar mVScroll = new VScrollBar();
        private HScrollBar mHScroll = new HScrollBar();
        private Color mBackgroundColor = Color.DarkGray;
        /// <summary>
        /// Converts each incoming frame into mDisplayPixel; the Converter property exposes it, so
        /// callers can adjust it.
        /// </summary>
        private PvBufferConverter mConverter = new PvBufferConverter();
        /// <summary>
        /// Every frame must be convertible to this format, and DrawStretchImage describes the
        /// buffer to GDI as 32 bits per pixel to match it.
        /// </summary>
        private PvPixelType mDisplayPixel = PvPixelType.BGRa8;
        /// <summary>
        /// mTextOverlay is what callers set; mEffectiveTextOverlay is the copy taken for each frame
        /// in DisplayImageInternal and is what actually gets drawn.
        /// </summary>
        private string mTextOverlay;
        private string mEffectiveTextOverlay;
        private Mutex mTextOverlayMutex = new Mutex();
        private Color mTextOverlayColor = Color.Lime;
        private Point mTextOverlayOffset;
        private int mTextOverlaySize = 18;

        /// <summary>
        /// Held while mBuffer is converted into and while it is blitted, so a draw never reads a
        /// half-written frame; Clear also takes it before freeing buffers.
        /// </summary>
        private Mutex mBufferGate = new Mutex();
        /// <summary>
        /// Last frame after conversion; its size is mirrored in mBufferWidth and mBufferHeight.
        /// </summary>
        private PvBuffer mBuffer = new PvBuffer();
        /// <summary>
        /// Allocated once with Alloc(1); its image is attached to each GenDC part's memory so GenDC
        /// frames can go through the same conversion path as plain buffers.
        /// </summary>
        private PvBuffer mGenDCDisplayBuffer = new PvBuffer();
        private PvImage mGenDCImage;

        /// <summary>
        /// Guards the zoom, scroll and layout fields. Display holds it through the whole conversion
        /// and OnPaint holds it through layout and drawing, so the two never interleave.
        /// </summary>
        private Mutex mViewPortMutex = new Mutex();
        private Point mCurrentPos = new Point(0, 0);
        /// <summary>
        /// mZoom is screen pixels per buffer pixel. mOldZoom is the zoom from the previous layout;
        /// scroll bars are rebuilt only when the two differ or mUpdateZoomAndScroll is set.
        /// </summary>
        private double mZoom = 1.0;
        private double mOldZoom = 1.0;
        private Font mTextOverlayFont;

        /// <summary>
        /// Zero means no frame is held; painting then fills the background, and the ROI and mouse
        /// paths bail out.
        /// </summary>
        private int mBufferWidth = 0;
        private int mBufferHeight = 0;
        /// <summary>
        /// mClientRect is the client area cached by OnSizeChanged; mDestRect and mSrcRect are the
        /// client and buffer rectangles of the current blit; mDisplayRect is the client minus
        /// visible scroll bars; mBottomRightRect is the square between the two bars.
        /// </summary>
        private Rectangle mClientRect;
        private Rectangle mDestRect;
        private Rectangle mSrcRect;
        private Rectangle mDisplayRect;
        private Rectangle mBottomRightRect;
        /// <summary>
        /// Positions are in zoomed pixels, from 0 up to the range, which is the zoomed image size
        /// minus the destination size. A ratio of position to range carries the relative view
        /// across zoom changes.
        /// </summary>
        private long mHScrollPos;
        private long mVScrollPos;
        private double mHRatio;
        private double mVRatio;
        private int mVScrollRange;
        private int mHScrollRange;
        /// <summary>
        /// Hold the vertical bar width and horizontal bar height from the previous layout. Zero
        /// tells the next layout that the matching bar was not shown, which triggers recentring
        /// when it appears.
        /// </summary>
        private int mHorizScrollOffset;
        private int mVertScrollOffset;
        /// <summary>
        /// ROI in buffer pixels; a zero width or height means no ROI.
        /// </summary>
        private Rectangle mROIRect;

        /// <summary>
        /// FIT scales the whole frame into the client, FULL_RES forces zoom 1, and ZOOMED uses
        /// mZoom as set by the zoom buttons or the wheel.
        /// </summary>
        enum DisplayType
        {
            FIT,
            FULL_RES,
            ZOOMED,
            CENTER_HERE
        };
        private DisplayType mDisplayType;
        /// <summary>
        /// Set when the frame or control size changes so the next layout rebuilds the scroll bars
        /// even if the zoom is unchanged; UpdateViewArea clears it.
        /// </summary>
        private bool mUpdateZoomAndScroll;

        /// <summary>
        /// mControlBrush fills the corner square between the scroll bars; mBackgroundBrush fills
        /// everything outside the image and is replaced whenever BackgroundColor is set.
        /// </summary>
        private SolidBrush mControlBrush = new SolidBrush(Color.Black);
        private SolidBrush mBackgroundBrush = new SolidBrush(Color.Black);
        /// <summary>
        /// Runs every 100 ms only while the control has focus; each tick redraws the ROI outline.
        /// </summary>
        private System.Windows.Forms.Timer mTimer = new System.Windows.Forms.Timer();

        private uint mROISeed;
        /// <summary>
        /// mCreatingROI is armed by CreateROI and consumed by the next mouse-down inside the image.
        /// mCapturedAnchor is the handle being dragged, or ANCHOR_NONE when no drag is in progress.
        /// </summary>
        private bool mCreatingROI;
        private AnchorEnum mCapturedAnchor = AnchorEnum.ANCHOR_NONE;

        /// <summary>
        /// Raised on every mouse move during a drag, with the ROI in buffer pixels.
        /// </summary>
        public delegate void ROIChangedHandler(Rectangle aROI);
        public ROIChangedHandler ROIChanged;

        /// <summary>
        /// Receives the buffer pixel under the cursor, and only when that pixel lies inside the
        /// frame.
        /// </summary>
        public delegate void MouseOverPixelHandler(int aX, int aY);
        public MouseOverPixelHandler MouseOverPixel;

        /// <summary>
        /// Added to the global Trace listeners here and removed again in Dispose.
        /// </summary>
        private TextWriterTraceListener mTraceListener = new TextWriterTraceListener(Console.Out);

        /// <summary>
        /// Wires the scroll bars, mouse and focus events, the ROI timer and the overlay font. The
        /// bars start hidden until UpdateViewArea finds the zoomed frame larger than the client.
        /// </summary>
        public DisplayEngine()
        {
            Trace.Listeners.Add(mTraceListener);
            Debug.AutoFlush = true;
            mHScroll.Visible = false;
            mVScroll.Visible = false;

            this.mHScroll.ValueChanged += new System.EventHandler(OnHScrollBarValueChanged);
            this.mVScroll.ValueChanged += new System.EventHandler(OnVScrollBarValueChanged);
            this.Controls.Add(mHScroll);
            this.Controls.Add(mVScroll);
            this.MouseMove += new MouseEventHandler(OnMouseMove);
            this.MouseDown += new MouseEventHandler(OnMouseDown);
            this.MouseUp += new MouseEventHandler(OnMouseUp);
            this.GotFocus += new EventHandler(OnGotFocus);
            this.LostFocus += new EventHandler(OnLostFocus);

            mBackgroundBrush = new SolidBrush(mBackgroundColor);
            mTimer.Interval = 100;
            mTimer.Tick += new EventHandler(OnTimedEvent);

            CreateFontDC();

            // With double buffering, user painting and the empty OnPaintBackground, all drawing,
            // background included, happens in OnPaint into an off-screen buffer, which avoids
            // flicker.
            SetStyle(ControlStyles.DoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);        
        }

        ~DisplayEngine()
        {
        }

        protected override void Dispose(bool aDisposing)
        {
            // The listener is global, so each display removes its own.
            Trace.Listeners.Remove(mTraceListener);
            base.Dispose(aDisposing);
        }

        /// <summary>
        /// Rectangle is a struct, so the caller's value is left alone and the narrowed copy is
        /// returned; used to make room for scroll bars.
        /// </summary>
        public Rectangle ShrinkWidth(Rectangle aRect, int aAmount)
        {
            aRect.Width -= aAmount;
            return aRect;
        }

        public Rectangle ShrinkHeight(Rectangle aRect, int aAmount)
        {
            aRect.Height -= aAmount;
            return aRect;
        }

        /// <summary>
        /// Hit-tests a client point against nine handle zones around aRect. Corner zones are 12x12
        /// centred on the corners. N and S are 12-pixel bands across the edge, and W and E are 6
        /// pixels wide, all inset by 6 so they do not overlap the corners. The first match in test
        /// order wins. For example, with aRect (100,100,200,100) the point (150,98) falls in the N
        /// band (106,94,188,12). On a rectangle narrower or shorter than 12 the edge bands get a
        /// negative size and never match.
        /// </summary>
        public AnchorEnum AnchorHitTest(Rectangle aRect, int aX, int aY)
        {
            Rectangle lN = new Rectangle(aRect.Left + 6, aRect.Top - 6, aRect.Width - 12, 12);
            Rectangle lW = new Rectangle(aRect.Left - 6, aRect.Top + 6, 6, aRect.Height - 12);
            Rectangle lS = new Rectangle(aRect.Left + 6, aRect.Bottom - 6, aRect.Width - 12, 12);
            Rectangle lE = new Rectangle(aRect.Right - 6, aRect.Top + 6, 6, aRect.Height - 12);
            Rectangle lNW = new Rectangle(aRect.Left - 6, aRect.Top - 6, 12, 12);
            Rectangle lSW = new Rectangle(aRect.Left - 6, aRect.Bottom - 6, 12, 12);
            Rectangle lNE = new Rectangle(aRect.Right - 6, aRect.Top - 6, 12, 12);
            Rectangle lSE = new Rectangle(aRect.Right - 6, aRect.Bottom - 6, 12, 12);
            Rectangle lC = new Rectangle(aRect.Left + aRect.Width / 2 - 6, aRect.Top + aRect.Height / 2 - 6, 12, 12);
            if (lN.Contains(aX, aY))
                return AnchorEnum.ANCHOR_N;
            if (lW.Contains(aX, aY))
                return AnchorEnum.ANCHOR_W;
            if (lS.Contains(aX, aY))
                return AnchorEnum.ANCHOR_S;
            if (lE.Contains(aX, aY))
                return AnchorEnum.ANCHOR_E;
            if (lNW.Contains(aX, aY))
                return AnchorEnum.ANCHOR_NW;
            if (lSW.Contains(aX, aY))
                return AnchorEnum.ANCHOR_SW;
            if (lNE.Contains(aX, aY))
                return AnchorEnum.ANCHOR_NE;
            if (lSE.Contains(aX, aY))
                return AnchorEnum.ANCHOR_SE;
            if (lC.Contains(aX, aY))
                return AnchorEnum.ANCHOR_CENTER;
            return AnchorEnum.ANCHOR_NONE;
        }

        public Rectangle RectSet(int aLeft, int aTop, int aWidth, int aHeight)
        {
            return new Rectangle(aLeft, aTop, aWidth, aHeight);
        }

        /// <summary>
        /// Orders each pair of edges before building the rectangle, so the width and height are
        /// never negative; for example (10,5,2,1) becomes (2,1,8,4).
        /// </summary>
        public Rectangle RectSetLTRB(int aLeft, int aTop, int aRight, int aBottom)
        {
            if (aLeft > aRight)
            {
                int swap = aLeft;
                aLeft = aRight;
                aRight = swap;
            }

            if (aTop > aBottom)
            {
                int swap = aTop;
                aTop = aBottom;
                aBottom = swap;
            }

            return new Rectangle(aLeft, aTop, aRight - aLeft, aBottom - aTop);
        }

        /// <summary>
        /// GDI imports used by DrawStretchImage to scale the 32-bit buffer onto the window's device
        /// context.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int SetStretchBltMode(IntPtr hdc, int mode);

        [DllImport("gdi32.dll")]
        public static extern int StretchDIBits(IntPtr hdc, int xDest, int yDest, int DestWidth, int DestHeight, int xSrc, int ySrc, int SrcWidth, int SrcHeight, IntPtr lpBits, ref BITMAPINFO lpbmi, uint iUsage, uint rop);

        /// <summary>
        /// Holds mViewPortMutex for the whole conversion and draw. GenDC components and their parts
        /// are walked in order, null entries are skipped, and the first part carrying an image is
        /// shown; other parts are ignored.
        /// </summary>
        public PvResult Display(PvBuffer aBuffer)
        {
            mViewPortMutex.WaitOne();
            try
            {
                // First, try to find a GenDCImage in the buffer. If it is there, we will
                // display that. Otherwise, we will display the image from the buffer.
                IPvGenericDataContainer lGenDC = aBuffer.GetGenDC();
                if (lGenDC != null)
                {
                    for (uint i = 0; i < lGenDC.ComponentCount; i++)
                    {
                        IPvGenericDataComponent lComp = lGenDC[i];
                        if (lComp == null)
                        {
                            continue;
                        }

                        for (uint j = 0; j < lComp.PartCount; j++)
                        {
                            IPvGenericDataPart lPart = lComp[j];
                            if (lPart == null)
                            {
                                continue;
                            }

                            IPvGenDCImage lGenDCImage = lPart.GetGenDCImage();
                            if (lGenDCImage != null)
                            {
                                return DisplayGenDCImageInternal(lGenDCImage);
                            }
                        }
                    }
                }

                // Reached when the buffer has no GenDC container or no part in it carries an
                // image; a buffer without an image gives NOT_AVAILABLE and leaves the last frame
                // in place.
                PvImage lImage = aBuffer.GetImage();
                if (lImage == null)
                {
                    return new PvResult(PvResultCode.NOT_AVAILABLE);
                }

                return DisplayImageInternal(aBuffer, lImage);
            }
            finally
            {
                mViewPortMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Validates the frame, records its size, takes a copy of the overlay text, converts the
        /// frame into mBuffer and then redraws. A rejected frame changes nothing.
        /// </summary>
        private PvResult DisplayImageInternal(PvBuffer aBuffer, PvImage aImage)
        {
            uint width = aImage.Width;
            uint height = aImage.Height;            
            ulong size = aImage.EffectiveImageSize;

            if (width == 0 || height == 0 || size == 0)
            {
                return new PvResult(PvResultCode.INVALID_PARAMETER);
            }

            // Checked up front so the converter is never asked for an unsupported pair; the
            // previous frame stays on screen.
            if (!PvBufferConverter.IsConversionSupported(aImage.PixelType, mDisplayPixel))
            {
                return new PvResult(PvResultCode.INVALID_PIXEL_TYPE);
            }

            // Compared before mBufferWidth and mBufferHeight are overwritten. Only a size change
            // needs a new layout.
            bool lSizeChanged = (width != (uint)mBufferWidth) || (height != (uint)mBufferHeight);

            mBufferWidth = (int)width;
            mBufferHeight = (int)height;

            // The text for this frame is fixed here, so a TextOverlay set later first shows with
            // the next frame.
            mTextOverlayMutex.WaitOne();
            mEffectiveTextOverlay = mTextOverlay;
            mTextOverlayMutex.ReleaseMutex();

            CopyToInternalBuffer(aBuffer);

            // Dimensions of image/sizes on our end is the same, all we had to do was convert which does not require a recalc of anything.
            // Force redraw directly withoug wiping our window.
            if (!lSizeChanged)
            {
                DrawStretchImage();
            }
            else
            {
                // A new size means new scroll ranges and rectangles, so the control is invalidated
                // and OnPaint runs UpdateViewArea with the scroll bars forced to rebuild.
                mUpdateZoomAndScroll = true;
                Invalidate();
            }

            return new PvResult(PvResultCode.OK);
        }

        /// <summary>
        /// Wraps a GenDC part's memory in mGenDCImage with Attach and then hands
        /// mGenDCDisplayBuffer to DisplayImageInternal, so GenDC frames share the normal conversion
        /// and draw path.
        /// </summary>
        unsafe private PvResult DisplayGenDCImageInternal(IPvGenDCImage image)
        {
            uint width = image.Width;
            uint height = image.Height;            
            uint size = image.ImageSize;

            if (width == 0 || height == 0 || size == 0)
            {
                return new PvResult(PvResultCode.INVALID_PARAMETER);
            }

            if (!PvBufferConverter.IsConversionSupported(image.PixelType, mDisplayPixel))
            {
                return new PvResult(PvResultCode.INVALID_PIXEL_TYPE);
            }

            // Created lazily on the first GenDC frame; Clear sets mGenDCImage back to null, so the
            // next GenDC frame sets it up again.
            if (mGenDCImage == null)
            {
                mGenDCDisplayBuffer.Alloc(1);
                mGenDCImage = mGenDCDisplayBuffer.GetImage();
            }

            byte* lDataPointer = image.GetDataPointer();
            if (lDataPointer == null)
            {
                return new PvResult(PvResultCode.INVALID_PARAMETER);
            }
            // Width, height, pixel type and padding are taken from the part, so the converter
            // reads the part's rows with its real stride; a failed attach is returned unchanged.
            PvResult lResult = mGenDCImage.Attach(lDataPointer, width, height, image.PixelType, image.PaddingX, image.PaddingY);
            if (!lResult.IsOK)
            {
                return lResult;
            }

            return DisplayImageInternal(mGenDCDisplayBuffer, mGenDCImage);
        }

        /// <summary>
        /// Empties both overlay strings. mBuffer is freed only when it holds data, and its size is
        /// then zeroed so OnPaint paints background only. The GenDC image is dropped and its buffer
        /// freed.
        /// </summary>
        unsafe public void Clear()
        {
            mTextOverlayMutex.WaitOne();
            mTextOverlay = "";
            mEffectiveTextOverlay = "";
            mTextOverlayMutex.ReleaseMutex();

            mBufferGate.WaitOne();
            if (mBuffer != null && mBuffer.GetDataPointer() != null)
            {
                mBuffer.Free();
                mBufferWidth = 0;
                mBufferHeight = 0;
            }
            mGenDCImage = null;
            mGenDCDisplayBuffer.Free();
            mBufferGate.ReleaseMutex();

            Invalidate();
        }

        /// <summary>
        /// Only the mode changes here; the zoom itself is computed during the next paint in
        /// UpdateViewArea.
        /// </summary>
        public void ZoomFit()
        {
            mViewPortMutex.WaitOne();
            mDisplayType = DisplayType.FIT;
            mViewPortMutex.ReleaseMutex();

            Invalidate();
        }

        public void Zoom1To1()
        {
            mViewPortMutex.WaitOne();
            mDisplayType = DisplayType.FULL_RES;
            mViewPortMutex.ReleaseMutex();

            Invalidate();
        }

        /// <summary>
        /// Zooms in by a factor of 1.5, but refuses a step that would leave fewer than 4 buffer
        /// pixels across the client width. For example, with a client 800 wide and mZoom 150, the
        /// next zoom of 225 gives about 3.6 pixels, so nothing changes.
        /// </summary>
        public void ZoomIn()
        {
            mViewPortMutex.WaitOne();

            double lZoom = mZoom * 1.5;

            // Min width of 4 pixels.
            if (mClientRect.Width / lZoom < 4)
            {
                // The mutex is released on the early return as well, since it is not freed by a
                // finally block here.
                mViewPortMutex.ReleaseMutex();
                return;
            }

            mDisplayType = DisplayType.ZOOMED;
            mZoom = lZoom;

            mViewPortMutex.ReleaseMutex();

            Invalidate();
        }

        /// <summary>
        /// Zooms out by a factor of 1.5 with no lower bound here; once the zoomed frame fits the
        /// client, UpdateViewArea switches back to FIT.
        /// </summary>
        public void ZoomOut()
        {
            mViewPortMutex.WaitOne();

            double lZoom = mZoom / 1.5;

            mDisplayType = DisplayType.ZOOMED;
            mZoom = lZoom;

            mViewPortMutex.ReleaseMutex();

            Invalidate();
        }

        /// <summary>
        /// Scrolls so that client point (aX, aY) moves to the centre of the client: new position =
        /// current value + offset from the centre, clamped to 0..range. For example, with a client
        /// 800 wide, HScroll at 100 and aX 600, the position becomes 300. It does nothing while
        /// either axis has no scroll range.
        /// </summary>
        public void CenterHere(int aX, int aY)
        {
            if (mHScrollRange == 0 || mVScrollRange == 0)
            {
                return;
            }

            mViewPortMutex.WaitOne();

            Rectangle lRect = this.ClientRectangle;
            mHScrollPos = mHScroll.Value + (aX - lRect.Width / 2);
            mHScrollPos = Math.Max(0, mHScrollPos);
            mHScrollPos = Math.Min(mHScrollRange, mHScrollPos);

            mVScrollPos = mVScroll.Value + (aY - lRect.Height / 2);
            mVScrollPos = Math.Max(0, mVScrollPos);
            mVScrollPos = Math.Min(mVScrollRange, mVScrollPos);

            // Assigning Value can raise ValueChanged, whose handlers take mViewPortMutex again; a
            // Mutex can be re-entered by the thread that already owns it.
            mHScroll.Value = (int)mHScrollPos;
            mVScroll.Value = (int)mVScrollPos;

            // The ratios are stored so the next layout keeps this view when it rebuilds the bars.
            mHRatio = mHScrollPos / (double)mHScrollRange;
            mVRatio = mVScrollPos / (double)mVScrollRange;

            mViewPortMutex.ReleaseMutex();

            Invalidate();
        }

        /// <summary>
        /// Setting the text does not redraw; it is picked up when the next frame is displayed.
        /// </summary>
        public string TextOverlay
        {
            get
            {
                mTextOverlayMutex.WaitOne();
                string lValue = mTextOverlay;
                mTextOverlayMutex.ReleaseMutex();

                return lValue;
            }
            set
            {
                mTextOverlayMutex.WaitOne();
                mTextOverlay = value;
                mTextOverlayMutex.ReleaseMutex();
            }
        }

        public Color TextOverlayColor
        {
            get
            {
                return mTextOverlayColor;
            }
            set
            {
                mTextOverlayColor = value;
            }
        }

        /// <summary>
        /// Changing the size rebuilds the Tahoma font, and the old font is disposed.
        /// </summary>
        public int TextOverlaySize
        {
            get
            {
                return mTextOverlaySize;
            }
            set
            {
                mTextOverlaySize = value;
                CreateFontDC();
            }
        }

        /// <summary>
        /// Offset in client pixels from the top-left corner of the drawn image, not of the control.
        /// </summary>
        public int TextOverlayOffsetX
        {
            get
            {
                return mTextOverlayOffset.X;
            }
            set
            {
                mTextOverlayOffset.X = value;
            }
        }

        public int TextOverlayOffsetY
        {
            get
            {
                return mTextOverlayOffset.Y;
            }
            set
            {
                mTextOverlayOffset.Y = value;
            }
        }

        /// <summary>
        /// The old brush is disposed and replaced; there is no Invalidate here, so the new colour
        /// appears on the next paint.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                return mBackgroundColor;
            }
            set
            {
                mBackgroundColor = value;
                mBackgroundBrush?.Dispose();
                mBackgroundBrush = new SolidBrush(value);
            }
        }

        public PvBufferConverter Converter
        {
            get { return mConverter; }
        }

        /// <summary>
        /// The last frame after conversion to mDisplayPixel (BGRa8), not the caller's original
        /// buffer.
        /// </summary>
        public PvBuffer InternalBuffer
        {
            get { return mBuffer; }
        }

        /// <summary>
        /// Control's windows message based draw. We override this directly because we want the user
        /// control to manage all its own paint messages. Normally the form tells all child controls 
        /// to repaint themselves.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            mViewPortMutex.WaitOne();

            // Layout is recomputed on every paint, so the rectangles used below match the current
            // size, zoom and scroll positions.
            UpdateViewArea();

            // The four fills cover the margins around mDestRect inside mDisplayRect, so letterbox
            // areas never keep stale pixels when the image shrinks or moves.
            if (mBufferWidth > 0 && mBufferHeight > 0)
            {
                // Paint the Top of the rest of the control background.
                if (mDestRect.Top != 0)
                {
                    e.Graphics.FillRectangle(mBackgroundBrush, new Rectangle(0, 0, mDisplayRect.Width, mDestRect.Top));
                }

                // Paint the Bottom of the rest of the control background.
                e.Graphics.FillRectangle(mBackgroundBrush, new Rectangle(0, mDestRect.Bottom, mDisplayRect.Width, mDisplayRect.Bottom - mDestRect.Bottom));

                // Paint the left of the rest of the control background.
                if (mDestRect.Left != 0)
                {
                    e.Graphics.FillRectangle(mBackgroundBrush, new Rectangle(0, 0, mDestRect.Left, mDisplayRect.Height));
                }

                // Paint the right of the rest of the control background.
                e.Graphics.FillRectangle(mBackgroundBrush, new Rectangle(mDestRect.Right, 0, mDisplayRect.Right - mDestRect.Right, mDisplayRect.Height));

                // First draw the image as it current places. This ensure we have an image to work from.
                DrawStretchImage(e);

                // The frame may have moved under a still cursor, so the pixel under it is reported
                // again.
                FireMouseOverPixel();

                if (mBottomRightRect.Width > 0)
                {
                    e.Graphics.FillRectangle(mControlBrush, new Rectangle(mBottomRightRect.Left, mBottomRightRect.Top, mBottomRightRect.Width, mBottomRightRect.Height));
                }
            }
            else
            {
                // With no frame held, the whole client is background.
                e.Graphics.FillRectangle(mBackgroundBrush, this.ClientRectangle);
            }
            mViewPortMutex.ReleaseMutex();
            
            // The mutex is already released, so Paint event subscribers run without it.
            base.OnPaint(e);
        }

        /// <summary>
        /// Caches the client area and forces the scroll bars to rebuild on the paint that follows.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            mClientRect = RectSetLTRB(this.ClientRectangle.Left, this.ClientRectangle.Top, this.ClientRectangle.Right, this.ClientRectangle.Bottom);
            mUpdateZoomAndScroll = true;
            Invalidate();
        }

        /// <summary>
        /// Removes any ROI and arms creation; the new ROI is started by the next mouse-down inside
        /// the image.
        /// </summary>
        public void CreateROI()
        {
            ClearROI();

            mCreatingROI = true;
        }

        /// <summary>
        /// Also cancels a pending CreateROI.
        /// </summary>
        public void ClearROI()
        {
            mCreatingROI = false;

            // Zero sized ROI means now no ROI.
            mROIRect = RectSet(0, 0, 0, 0);
            Invalidate();
        }

        public Rectangle ROI
        {
            get
            {
                return mROIRect;
            }
            set
            {
                // Stored as given, in buffer pixels, with no clamping to the frame.
                mROIRect = RectSet(value.X, value.Y, value.Width, value.Height);
                Invalidate();
            }
        }

        public VScrollBar VerticalScroll
        {
            get
            {
                return mVScroll;
            }
        }

        public HScrollBar HorizontalScroll
        {
            get
            {
                return mHScroll;
            }
        }

        /// <summary>
        /// Each notch zooms by a factor of 1.1: a positive Delta zooms in, and any other Delta,
        /// zero included, zooms out. The mode becomes ZOOMED before the 4-pixel check, so even a
        /// refused zoom-in leaves ZOOMED set.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs aArgs)
        {
            base.OnMouseWheel(aArgs);

            if (aArgs.Delta > 0)
            {
                mDisplayType = DisplayType.ZOOMED;

                double lZoom = mZoom;
                lZoom *= 1.1;

                // Min width of 4 pixels.
                if (mClientRect.Width / lZoom < 4)
                {
                    return;
                }

                mZoom = lZoom;

                Invalidate();
            }
            else
            {
                mDisplayType = DisplayType.ZOOMED;

                double lZoom = mZoom;
                lZoom /= 1.1;

                mZoom = lZoom;

                Invalidate();
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // do not call the base class for flicker-free draw
        }

        /// <summary>
        /// Uses the paint Graphics when called from OnPaint, or else creates its own and disposes
        /// it at the end. It blits mSrcRect into mDestRect, then draws the overlay and the ROI on
        /// the same HDC.
        /// </summary>
        unsafe internal void DrawStretchImage(PaintEventArgs aArgs = null)
        {
            bool lCreatedG = false;

            Graphics lGraphics = null;
            if (aArgs != null)
            {
                lGraphics = aArgs.Graphics;
            }
            else
            {
                lGraphics = this.CreateGraphics();
                if (lGraphics == null)
                {
                    return;
                }
                lCreatedG = true;
            }

            // Held through the blit so CopyToInternalBuffer cannot rewrite pixels while GDI reads
            // them.
            mBufferGate.WaitOne();

            // Here we just pull out what we need.
            PvImage lBitmap = mBuffer.GetImage();

            IntPtr lHDC = lGraphics.GetHdc();

            // A negative biHeight tells GDI the rows are stored top-down, so the first row in
            // memory is the top of the image; 32 bits with BI_RGB matches the BGRa8 layout.
            BITMAPINFO lBitmapInfo = new BITMAPINFO();
            lBitmapInfo.bmiHeader.biSize = (uint)Marshal.SizeOf(typeof(BITMAPINFOHEADER));
            lBitmapInfo.bmiHeader.biWidth = (int)lBitmap.Width;
            lBitmapInfo.bmiHeader.biHeight = -(int)lBitmap.Height;
            lBitmapInfo.bmiHeader.biPlanes = 1;
            lBitmapInfo.bmiHeader.biBitCount = 32;
            lBitmapInfo.bmiHeader.biCompression = BI_RGB;
            try
            {
                // COLORONCOLOR drops pixels rather than blending when shrinking, which keeps
                // scaling cheap.
                SetStretchBltMode(lHDC, COLORONCOLOR);
            StretchDIBits(lHDC, mDestRect.Left, mDestRect.Top, mDestRect.Width, mDestRect.Height,
                mSrcRect.Left, mSrcRect.Top, mSrcRect.Width, mSrcRect.Height, (IntPtr)lBitmap.GetDataPointer(), ref lBitmapInfo, DIB_RGB_COLORS, SRCCOPY);

            }
            catch
            { 
                // A failed draw leaves the frame as it was. The HDC stays in use for the overlay
                // and the ROI and is released once, below.
            }
            // Released before the overlay and ROI, since neither reads pixel data.
            mBufferGate.ReleaseMutex();

            // The overlay is placed relative to the image's top-left corner on screen, and only
            // when this frame's copy of the text is non-empty.
            if (mEffectiveTextOverlay != null && mEffectiveTextOverlay.Length > 0)
            {
                DrawTextOverlay(lHDC, mDestRect.Top, mDestRect.Left);
            }

            DrawROI(lHDC, true);

            // The HDC is released before the Graphics is disposed, and only a Graphics this method
            // created is disposed.
            lGraphics.ReleaseHdc();
            if (lCreatedG)
            {
                lGraphics.Dispose();
            }
        }

        /// <summary>
        /// Draws through a Graphics built over the given HDC. The colour is rebuilt from R, G and B
        /// alone, so any alpha in TextOverlayColor is ignored and the text is opaque.
        /// </summary>
        internal void DrawTextOverlay(IntPtr aHDC, int aTop, int aLeft)
        {
            Graphics lGraphics = Graphics.FromHdc(aHDC);

            Color lDrawColor = Color.FromArgb(mTextOverlayColor.R, mTextOverlayColor.G, mTextOverlayColor.B);
            SolidBrush lBrush = new SolidBrush(lDrawColor);
            lGraphics.DrawString(mEffectiveTextOverlay, mTextOverlayFont, lBrush, mTextOverlayOffset.X + aLeft, mTextOverlayOffset.Y + aTop);
            lBrush.Dispose();
            lGraphics.Dispose();
        }

        /// <summary>
        /// The old font is disposed before it is replaced; this Font constructor measures the size
        /// in points.
        /// </summary>
        internal void CreateFontDC()
        {
            if (mTextOverlayFont != null)
            {
                mTextOverlayFont.Dispose();
            }

            mTextOverlayFont = new Font("Tahoma", mTextOverlaySize, FontStyle.Regular);
        }

        /// <summary>
        /// The BGRa8 image is reallocated only when the width or height differs, so frames of the
        /// same size reuse its memory; the converter then writes into mBuffer while mBufferGate is
        /// held.
        /// </summary>
        internal void CopyToInternalBuffer(PvBuffer aBuffer)
        {
            mBufferGate.WaitOne();

            // Get the pointer to the PvImage.
            PvImage lSrcImage = aBuffer.GetImage();
            PvImage lBitmap = mBuffer.GetImage();

            // We copy our image but convert it to 32 bit at
            // the same time.  This allows us to only have one
            // bit depth we need to manage when we are drawing to
            // the dialog.

            if ((lBitmap.Width != lSrcImage.Width) ||
                 (lBitmap.Height != lSrcImage.Height))
            {
                lBitmap.Alloc(lSrcImage.Width, lSrcImage.Height, PvPixelType.BGRa8);
            }

            mConverter.Convert(aBuffer, ref mBuffer);

            mBufferGate.ReleaseMutex();
        }


        /// <summary>
        /// A zero range means no horizontal scrolling, so position and ratio are left alone;
        /// otherwise both are recorded for the next layout and a repaint is requested.
        /// </summary>
        internal void OnHScrollBarValueChanged(object sender, System.EventArgs e)
        {
            if (mHScrollRange == 0)
            {
                return;
            }

            mViewPortMutex.WaitOne();
            if (mHScrollRange != 0)
            {
                mHScrollPos = mHScroll.Value;
                mHRatio = mHScrollPos / (double)mHScrollRange;
            }
            mViewPortMutex.ReleaseMutex();
            Invalidate();
        }

        /// <summary>
        /// Vertical counterpart of OnHScrollBarValueChanged, with the same zero-range guard.
        /// </summary>
        internal void OnVScrollBarValueChanged(object sender, System.EventArgs e)
        {
            if (mVScrollRange == 0)
            {
                return;
            }

            mViewPortMutex.WaitOne();
            if (mVScrollRange != 0)
            {
                mVScrollPos = mVScroll.Value;
                mVRatio = mVScrollPos / (double)mVScrollRange;
            }
            mViewPortMutex.ReleaseMutex();
            Invalidate();
        }

        /// <summary>
        /// The ROI timer runs only while the control has focus.
        /// </summary>
        internal void OnGotFocus(Object aSender, EventArgs aArgs)
        {
            mTimer.Enabled = true;
        }

        /// <summary>
        /// The timer stops and a repaint redraws the ROI in its unfocused style: a solid,
        /// half-transparent outline without handles.
        /// </summary>
        internal void OnLostFocus(Object aSender, EventArgs aArgs)
        {
            mTimer.Enabled = false;
            this.Invalidate();
        }

        /// <summary>
        /// Maps the cursor to buffer pixels, clamped into 0..width-1 and 0..height-1; for example,
        /// x 700 on a frame 640 wide becomes 639. It then reports the pixel, updates the cursor
        /// shape and, while a handle is held, resizes or moves the ROI.
        /// </summary>
        internal void OnMouseMove(Object aSender, MouseEventArgs aArgs)
        {
            // Lets get it built.
            Point lPoint = new Point(aArgs.X, aArgs.Y);

            // Clip it to our viewable area in ROI of the image..
            ClientToROI(ref lPoint);
            if (lPoint.X < 0)
            {
                lPoint.X = 0;
            }
            if (lPoint.X >= mBufferWidth)
            {
                lPoint.X = mBufferWidth - 1;
            }
            if (lPoint.Y < 0)
            {
                lPoint.Y = 0;
            }
            if (lPoint.Y >= mBufferHeight)
            {
                lPoint.Y = mBufferHeight - 1;
            }

            FireMouseOverPixel();
            UpdateMouseCursor(aArgs.X, aArgs.Y);

            if (mCapturedAnchor != AnchorEnum.ANCHOR_NONE)
            {
                HandleROIX(lPoint.X);
                HandleROIY(lPoint.Y);
                HandleROIPan(lPoint.X, lPoint.Y);

                // Subscribers get a fresh rectangle built from the ROI's edges.
                if (ROIChanged != null)
                {
                    ROIChanged(Rectangle.FromLTRB(mROIRect.Left,
                                  mROIRect.Top, 
                                  mROIRect.Right,
                                  mROIRect.Bottom));
                }
                Invalidate();
            }
        }

        /// <summary>
        /// In creation mode, a click inside the image starts a 1x1 ROI at that buffer pixel and
        /// grabs the SE handle, so dragging sets the opposite corner; a click outside keeps
        /// creation mode armed. Otherwise a click on one of the ROI's handle zones starts a drag.
        /// </summary>
        internal void OnMouseDown(Object aSender, MouseEventArgs aArgs)
        {
            if (mCreatingROI)
            {
                if (mDestRect.Contains(aArgs.X, aArgs.Y))
                {
                    // Start the creation anchored at the mouse.
                    Point lPoint = new Point(aArgs.X, aArgs.Y);
                    ClientToROI(ref lPoint);

                    mROIRect = RectSet(lPoint.X, lPoint.Y, 1, 1);

                    mCapturedAnchor = AnchorEnum.ANCHOR_SE;
                    // Capturing the mouse keeps move and up events coming while the pointer is
                    // outside the control.
                    this.Capture = true;

                    mCreatingROI = false;
                }
                return;
            }

            if (mROIRect.Width <= 0 || mROIRect.Height <= 0 || mBufferWidth <= 0 || mBufferHeight <= 0)
            {
                return;
            }

            Rectangle lRect = ROIToClient(mROIRect);

            AnchorEnum lAnchor = AnchorHitTest(lRect, aArgs.X, aArgs.Y);
            if (lAnchor != AnchorEnum.ANCHOR_NONE)
            {
                mCapturedAnchor = lAnchor;
                this.Capture = true;
            }
        }

        /// <summary>
        /// Ends any drag and releases the mouse capture taken in OnMouseDown.
        /// </summary>
        internal void OnMouseUp(Object aSender, MouseEventArgs aArgs)
        {
            if (mCapturedAnchor != AnchorEnum.ANCHOR_NONE)
            {
                mCapturedAnchor = AnchorEnum.ANCHOR_NONE;
                this.Capture = false;
            }
        }

        /// <summary>
        /// Each tick redraws the ROI outline directly onto the window.
        /// </summary>
        internal void OnTimedEvent(Object aSource, EventArgs aArgs)
        {
            mROISeed--;
            InvalidateROI();
        }

        /// <summary>
        /// Draws onto a fresh Graphics of the window without invalidating, so the image is not
        /// repainted; handles are left out.
        /// </summary>
        internal void InvalidateROI()
        {
            Graphics lGraphics = this.CreateGraphics();
            IntPtr lHDC = lGraphics.GetHdc();

            DrawROI(lHDC, false);

            lGraphics.ReleaseHdc();
            lGraphics.Dispose();
        }

        /// <summary>
        /// Draws nothing when there is no ROI or no frame. Without focus it draws a solid outline
        /// in half-transparent white. With focus it draws a white dashed outline and, when
        /// aDrawAnchors is set, eight 6x6 handle squares at the corners and edge midpoints plus a
        /// pan symbol in the centre. The squares are smaller than the 12-pixel hit zones in
        /// AnchorHitTest.
        /// </summary>
        internal void DrawROI(IntPtr aHDC, bool aDrawAnchors)
        {
            if (mROIRect.Width <= 0 || mROIRect.Height <= 0)
            {
                return;
            }

            if (mBufferWidth <= 0 || mBufferHeight <= 0)
            {
                return;
            }

            Graphics lGraphics = Graphics.FromHdc(aHDC);

            Rectangle lRect = ROIToClient(mROIRect);
            
            if (!this.Focused)
            {
                Pen lPen = new Pen(Color.FromArgb(128, 255, 255, 255));
                lGraphics.DrawRectangle(lPen, lRect);
                lPen.Dispose();
                lGraphics.Dispose();
                return;
            }

            Pen lPen2 = new Pen(Color.White);
            lPen2.DashStyle = DashStyle.Dash;
            lGraphics.DrawRectangle(lPen2, lRect);

            if (aDrawAnchors)
            {
                Pen lPen = new Pen(Color.FromArgb(128, 255, 255, 255));

                Rectangle lAnchor = new Rectangle(lRect.Left - 3, lRect.Top - 3, 6, 6);
                lGraphics.DrawRectangle(lPen, lAnchor);

                lAnchor = new Rectangle(lRect.Left + lRect.Width / 2 - 3, lRect.Top - 3, 6, 6);
                lGraphics.DrawRectangle(lPen, lAnchor);

                lAnchor = new Rectangle(lRect.Left - 3, lRect.Top + (lRect.Height / 2) - 3, 6, 6);
                lGraphics.DrawRectangle(lPen, lAnchor);

                lAnchor = new Rectangle(lRect.Right - 3, lRect.Top - 3, 6, 6);
                lGraphics.DrawRectangle(lPen, lAnchor);

                lAnchor = new Rectangle(lRect.Left - 3, lRect.Bottom - 3, 6, 6);
                lGraphics.DrawRectangle(lPen, lAnchor);

                lAnchor = new Rectangle(lRect.Left + lRect.Width / 2 - 3, lRect.Bottom - 3, 6, 6);
                lGraphics.DrawRectangle(lPen, lAnchor);

                lAnchor = new Rectangle(lRect.Right - 3, lRect.Top + (lRect.Height / 2) - 3, 6, 6);
                lGraphics.DrawRectangle(lPen, lAnchor);

                lAnchor = new Rectangle(lRect.Right - 3, lRect.Bottom - 3, 6, 6);
                lGraphics.DrawRectangle(lPen, lAnchor);

                // Lets just do one proper Pan symbol.
                int lCenterX = lRect.Left + lRect.Width / 2;
                int lCenterY = lRect.Top + lRect.Height / 2;
                lGraphics.DrawArc(lPen, lCenterX - 5, lCenterY - 5, 10, 10, 180, 360);
                lGraphics.DrawLine(lPen, lCenterX - 5 - 2, lCenterY, lCenterX - 5, lCenterY);
                lGraphics.DrawLine(lPen, lCenterX + 5, lCenterY, lCenterX + 5 + 2, lCenterY);
                lGraphics.DrawLine(lPen, lCenterX, lCenterY - 5 - 2, lCenterX, lCenterY - 5);
                lGraphics.DrawLine(lPen, lCenterX, lCenterY + 5, lCenterX, lCenterY + 5 + 2);
                lPen.Dispose();
            }
            lPen2.Dispose();
            lGraphics.Dispose();
        }

        /// <summary>
        /// Maps a ROI in buffer pixels to client pixels with the scale mDestRect/mSrcRect per axis,
        /// offset by the source origin and the destination origin. The vertical source origin is
        /// taken as mBufferHeight - mSrcRect.Bottom. For example, with source x from 0, destination
        /// x from 0 and scale 0.5, a ROI left edge of 200 lands at client x 100.
        /// </summary>
        internal Rectangle ROIToClient(Rectangle aRect)
        {
            double lDstToSrcW = (double)mDestRect.Width / mSrcRect.Width;
            double lDstToSrcH = (double)mDestRect.Height / mSrcRect.Height;

            double lLeft = (aRect.Left - mSrcRect.Left) * lDstToSrcW;
            double lTop = (aRect.Top - (mBufferHeight - mSrcRect.Bottom)) * lDstToSrcH;
            double lRight = (aRect.Right - mSrcRect.Left) * lDstToSrcW;
            double lBottom = (aRect.Bottom - (mBufferHeight - mSrcRect.Bottom)) * lDstToSrcH;

            lLeft += mDestRect.Left;
            lTop += mDestRect.Top;
            lRight += mDestRect.Left;
            lBottom += mDestRect.Top;

            // Above 1:1 each edge is divided by the scale, rounded and multiplied back, which
            // snaps it to a multiple of the scale; for example, with scale 3 an edge at 100
            // becomes 33 and then 99.
            if (mZoom > 1.0)
            {
                aRect = RectSetLTRB((int)(lLeft / lDstToSrcW + 0.5), (int)(lTop / lDstToSrcH + 0.5),
                                    (int)(lRight / lDstToSrcW + 0.5), (int)(lBottom / lDstToSrcH + 0.5));

                aRect = RectSetLTRB((int)(aRect.Left * lDstToSrcW), (int)(aRect.Top * lDstToSrcH),
                                    (int)(aRect.Right * lDstToSrcW), (int)(aRect.Bottom * lDstToSrcH));
            }
            else
            {
                aRect = Rectangle.FromLTRB((int)lLeft, (int)lTop, (int)lRight, (int)lBottom);
            }
            return aRect;
        }

        /// <summary>
        /// Inverse of ROIToClient for a single point, rounding half up. For example, with
        /// destination left 50, scale 2 and source left 100, x 151 gives 101 / 2 + 100 + 0.5 = 151.
        /// The cast truncates toward zero, and the result can fall outside the frame, so callers
        /// clamp it or check it.
        /// </summary>
        internal void ClientToROI(ref Point aPoint)
        {
            double lDstToSrcW = (double)mDestRect.Width / mSrcRect.Width;
            double lDstToSrcH = (double)mDestRect.Height / mSrcRect.Height;

            aPoint.X = (int)((aPoint.X - mDestRect.Left) / lDstToSrcW + mSrcRect.Left + 0.5);
            aPoint.Y = (int)((aPoint.Y - mDestRect.Top) / lDstToSrcH + (mBufferHeight - mSrcRect.Bottom) + 0.5);
        }

        internal void FireMouseOverPixel()
        {
            if (MouseOverPixel != null)
            {
                // Reads the live cursor position instead of an event argument, so OnPaint can call
                // this method too.
                Point lPoint = PointToClient(Cursor.Position);
                double lH = (double)mDestRect.Width / mSrcRect.Width;
                double lV = (double)mDestRect.Height / mSrcRect.Height;
                // Shifting back by half a screen pixel before ClientToROI adds its 0.5 makes the
                // result the buffer pixel the cursor is inside. For example, with scale 4 and the
                // cursor 6 pixels into the image, the shift gives 4 and thus pixel 1 instead of 2.
                lPoint.X = (int)(lPoint.X - lH / 2 + 0.5);
                lPoint.Y = (int)(lPoint.Y - lV / 2 + 0.5);

                Point lROIpoint = new Point(lPoint.X, lPoint.Y);

                ClientToROI(ref lROIpoint);
                if (lROIpoint.X >= 0 && lROIpoint.Y >= 0 && lROIpoint.X < mBufferWidth && lROIpoint.Y < mBufferHeight)
                {
                    MouseOverPixel(lROIpoint.X, lROIpoint.Y);
                }
            }
        }

        /// <summary>
        /// Returns early only when both frame dimensions are zero or less. During a drag the held
        /// handle sets the cursor even after the pointer leaves its zone; otherwise the ROI's
        /// handle zones are hit-tested.
        /// </summary>
        internal void UpdateMouseCursor(int aX, int aY)
        {
            if (mBufferWidth <= 0 && mBufferHeight <= 0)
            {
                return;
            }

            if (mCreatingROI && mDestRect.Contains(aX, aY))
            {
                Cursor.Current = Cursors.Cross;
                return;
            }

            // Which anchor do we care about?
            AnchorEnum lAnchor = AnchorEnum.ANCHOR_NONE;
            if (mCapturedAnchor != AnchorEnum.ANCHOR_NONE)
            {
                lAnchor = mCapturedAnchor;
            }
            else if (mROIRect.Width > 0 && mROIRect.Height > 0)
            {
                Rectangle lRect = ROIToClient(mROIRect);
                lAnchor = AnchorHitTest(lRect, aX, aY);
            }
            switch (lAnchor)
            {
                case AnchorEnum.ANCHOR_N:
                case AnchorEnum.ANCHOR_S:
                    Cursor.Current = Cursors.SizeNS;
                    break;
                case AnchorEnum.ANCHOR_E:
                case AnchorEnum.ANCHOR_W:
                    Cursor.Current = Cursors.SizeWE;
                    break;
                case AnchorEnum.ANCHOR_NW:
                case AnchorEnum.ANCHOR_SE:
                    Cursor.Current = Cursors.SizeNWSE;
                    break;
                case AnchorEnum.ANCHOR_NE:
                case AnchorEnum.ANCHOR_SW:
                    Cursor.Current = Cursors.SizeNESW;
                    break;
                case AnchorEnum.ANCHOR_CENTER:
                    Cursor.Current = Cursors.SizeAll;
                    break;
                default:
                    Cursor.Current = Cursors.Default;
                    break;
            }
        }

        /// <summary>
        /// Clamps x to 0..width, which includes width because it is an edge coordinate. W-side
        /// handles move the left edge and E-side handles move the right edge; passing the opposite
        /// edge flips the span, so with the right edge at 100, dragging a W handle to 120 gives X
        /// 100 and width 20. When the two edges meet, the width becomes 1 and stays inside the
        /// frame. N, S and CENTER leave X untouched.
        /// </summary>
        internal void HandleROIX(int aX)
        {
            int lLeft = mROIRect.Left;
            int lRight = mROIRect.Right;

            if (aX < 0)
            {
                aX = 0;
            }
            if (aX > mBufferWidth)
            {
                aX = mBufferWidth;
            }

            switch (mCapturedAnchor)
            {
                case AnchorEnum.ANCHOR_NW:
                case AnchorEnum.ANCHOR_SW:
                case AnchorEnum.ANCHOR_W:
                    {
                        if (aX < lRight)
                        {
                            mROIRect.X = aX;
                            mROIRect.Width = lRight - aX;
                        }
                        else if (aX > lRight)
                        {
                            mROIRect.X = lRight;
                            mROIRect.Width = aX - lRight;
                        }
                        else
                        {
                            if (aX >= 1)
                            {
                                mROIRect.X = aX - 1;
                                mROIRect.Width = 1;
                            }
                            else
                            {
                                mROIRect.X = aX;
                                mROIRect.Width = 1;
                            }
                        }
                        break;
                    }

                case AnchorEnum.ANCHOR_NE:
                case AnchorEnum.ANCHOR_E:
                case AnchorEnum.ANCHOR_SE:
                    {
                        if (aX > lLeft)
                        {
                            mROIRect.Width = aX - lLeft;
                        }
                        else if (aX < lLeft)
                        {
                            mROIRect.X = aX;
                            mROIRect.Width = lLeft - aX;
                        }
                        else
                        {
                            if (mBufferWidth - aX >= 1)
                            {
                                mROIRect.Width = 1;
                            }
                            else
                            {
                                mROIRect.X = mROIRect.X - 1;
                                mROIRect.Width = 1;
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Vertical counterpart of HandleROIX: N-side handles move the top edge and S-side handles
        /// move the bottom edge, with the same clamping, flipping and 1-pixel minimum.
        /// </summary>
        internal void HandleROIY(int aY)
        {
            int lTop = mROIRect.Top;
            int lBottom = mROIRect.Bottom;

            if (aY < 0)
            {
                aY = 0;
            }
            if (aY > mBufferHeight)
            {
                aY = mBufferHeight;
            }

            switch (mCapturedAnchor)
            {
                case AnchorEnum.ANCHOR_N:
                case AnchorEnum.ANCHOR_NW:
                case AnchorEnum.ANCHOR_NE:
                    {
                        if (aY < lBottom)
                        {
                            mROIRect.Y = aY;
                            mROIRect.Height = lBottom - aY;
                        }
                        else if (aY > lBottom)
                        {
                            mROIRect.Y = lBottom;
                            mROIRect.Height = aY - lBottom;
                        }
                        else
                        {
                            if (aY >= 1)
                            {
                                mROIRect.Y = aY - 1;
                                mROIRect.Height = 1;
                            }
                            else
                            {
                                mROIRect.Y = aY;
                                mROIRect.Height = 1;
                            }
                        }
                        break;
                    }
                case AnchorEnum.ANCHOR_S:
                case AnchorEnum.ANCHOR_SE:
                case AnchorEnum.ANCHOR_SW:
                    {
                        if (aY > lTop)
                        {
                            mROIRect.Height = aY - lTop;
                        }
                        else if (aY < lTop)
                        {
                            mROIRect.Y = aY;
                            mROIRect.Height = lTop - aY;
                        }
                        else
                        {
                            if (mBufferHeight - aY >= 1)
                            {
                                mROIRect.Height = 1;
                            }
                            else
                            {
                                mROIRect.Y = mROIRect.Y - 1;
                                mROIRect.Height = 1;
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Only for the centre handle: re-centres the ROI on the pointer, keeps its size and pushes
        /// it back inside the frame. For example, with a frame 640 wide, a ROI 100 wide and the
        /// pointer at x 620, the right edge would be 670, so the left edge becomes 540.
        /// </summary>
        internal void HandleROIPan(long aX, long aY)
        {
            if (mCapturedAnchor == AnchorEnum.ANCHOR_CENTER)
            {
                double lLeft = aX - mROIRect.Width / 2.0;
                double lTop = aY - mROIRect.Height / 2.0;
                double lRight = aX + mROIRect.Width / 2.0;
                double lBottom = aY + mROIRect.Height / 2.0;
                if (lLeft < 0)
                {
                    lLeft = 0;
                }
                if (lTop < 0)
                {
                    lTop = 0;
                }
                if (lRight >= mBufferWidth)
                {
                    lLeft = mBufferWidth - mROIRect.Width;
                }
                if (lBottom >= mBufferHeight)
                {
                    lTop = mBufferHeight - mROIRect.Height;
                }
                mROIRect = RectSet((int)lLeft, (int)lTop, mROIRect.Width, mROIRect.Height);
            }
        }

        /// <summary>
        /// Recomputes the layout for the current mode, zoom, scroll and client size. It settles the
        /// zoom, decides which scroll bars are needed and shrinks the target area for them. Per
        /// axis, it either takes a scrolled slice of the buffer or centres the whole scaled frame.
        /// Finally it makes both axes use one scale and saves the state the next call compares
        /// against.
        /// </summary>
        internal void UpdateViewArea()
        {
            // The starting point is the whole client area and the whole buffer.
            mDisplayRect = mClientRect;

            mDestRect = mDisplayRect;
            mSrcRect = RectSet(0, 0, mBufferWidth, mBufferHeight);

            int lHScrollHeight;
            int lVScrollWidth;
            switch (mDisplayType)
            {
                // mBufferWidth in the 1:1 in the X.. so the mZoom value.
                // mBufferHeight same for Y
                case DisplayType.FULL_RES:
                    mZoom = 1.0;
                    break;

                // if we are zoomed (by mouse wheel or zoom buttons) see if that is
                // small enough where we should just render in fit mode.
                case DisplayType.ZOOMED:
                case DisplayType.FIT:
                    if (mDisplayType == DisplayType.ZOOMED)
                    {
                        double dWidth, dHeight;
                        // ZOOMED falls back to FIT when the zoomed frame is no bigger than a
                        // fitted one. dHeight is the frame width when fitted to the client height.
                        // For example, a 1000x1000 frame in an 800x600 client at zoom 0.5 is 500
                        // wide, which is at most 600, so the mode becomes FIT.
                        if ((mBufferWidth * mZoom) < mDestRect.Width)
                        {
                            dHeight = (double)mDestRect.Height / mBufferHeight * mBufferWidth;
                            if ((mBufferWidth * mZoom) <= dHeight)
                            {
                                mDisplayType = DisplayType.FIT;
                            }
                        }
                        else
                        {
                            // Same test along the other axis: dWidth is the frame height when
                            // fitted to the client width.
                            dWidth = (double)mDestRect.Width / mBufferWidth * mBufferHeight;
                            if ((mBufferHeight * mZoom) <= dWidth)
                            {
                                mDisplayType = DisplayType.FIT;
                            }
                        }
                        if (mDisplayType != DisplayType.FIT)
                        {
                            break;
                        }
                    }

                    // calculate zoom when we don't fit on display now.
                    double lHoriz = (double)mBufferWidth / mDestRect.Width;
                    double lVert = (double)mBufferHeight / mDestRect.Height;

                    if (lVert > lHoriz)
                    {
                        lHoriz = lVert;
                    }

                    // Both ratios are zero only when the frame is empty; the previous zoom is then
                    // kept.
                    if (lHoriz != 0.0)
                    {
                        mZoom = 1.0 / lHoriz;
                    }
                    break;
            }
            lHScrollHeight = 0;
            lVScrollWidth = 0;

            // Each bar is needed when the rounded zoomed size exceeds the full client size on its
            // axis; only then are the target rectangles narrowed by the bar.
            if ((int)(mBufferWidth * mZoom + 0.5) > mDestRect.Width)
            {
                lHScrollHeight = mHScroll.Height;
            }
            else
            {
                lHScrollHeight = 0;
            }

            if ((int)(mBufferHeight * mZoom + 0.5) > mDestRect.Height)
            {
                lVScrollWidth = mVScroll.Width;
            }
            else
            {
                lVScrollWidth = 0;
            }

            // set to dest and virt to the window minus whatever scroll bars we have.
            mDestRect = ShrinkWidth(mDestRect, lVScrollWidth);
            mDestRect = ShrinkHeight(mDestRect, lHScrollHeight);
            mDisplayRect = ShrinkWidth(mDisplayRect, lVScrollWidth);
            mDisplayRect = ShrinkHeight(mDisplayRect, lHScrollHeight);

            // The corner square between the bars, which OnPaint fills with mControlBrush; it is
            // empty when no horizontal bar is needed.
            if (lHScrollHeight > 0)
            {
                mBottomRightRect = RectSetLTRB(mClientRect.Right - mVScroll.Width, mClientRect.Bottom - mHScroll.Height,
                    mClientRect.Right, mClientRect.Bottom);
            }
            else
            {
                mBottomRightRect = RectSet(0, 0, 0, 0);
            }

            Rectangle lSrcRect = mSrcRect;
            Rectangle lDestRect = mDestRect;

            if ((int)(mBufferWidth * mZoom + 0.5) > mDestRect.Width)
            {
                if (mDisplayType != DisplayType.FIT)
                {
                    // The bar is rebuilt only on a zoom change or a forced update, so each paint
                    // does not reset the user's scrolling. The range is the zoomed width minus the
                    // client width, and the thumb keeps the previous ratio. For example, a frame
                    // 1000 wide at zoom 2 in a client 800 wide gives range 1200; ratio 0.5 puts
                    // the thumb at 600.
                    if (mZoom != mOldZoom || mUpdateZoomAndScroll)
                    {
                        int lWidthDiff = (int)(mBufferWidth * mZoom - mDestRect.Width);
                        int lTrackPos = (int)(lWidthDiff * mHRatio);
                        int lHorizScrollDelta = mDestRect.Width / 4;

                        mHScrollRange = lWidthDiff;

                        mHScroll.Bounds = new Rectangle(0, mDestRect.Height, mDestRect.Width, mHScroll.Height);
                        mHScroll.Visible = true;
                        mHScroll.Minimum = 0;
                        // WinForms lets the user reach at most Maximum - LargeChange + 1, so
                        // adding the page size lets the thumb reach the full range.
                        mHScroll.Maximum = mHScrollRange + lHorizScrollDelta;
                        mHScroll.SmallChange = 1;
                        mHScroll.LargeChange = lHorizScrollDelta;

                        mHScroll.Value = lTrackPos;
                        mHScrollPos = lTrackPos;

                        // When the horizontal bar was absent in the previous layout
                        // (mVertScrollOffset holds its height from then), the view starts centred
                        // and the ratio is set to match.
                        if ((mVertScrollOffset == 0 && lHScrollHeight != 0) || (mHScrollPos == 0x80000000))
                        {
                            mHScrollPos = (int)(mHScrollRange / 2.0);
                            mHScroll.Value = (int)mHScrollPos;
                            mHRatio = mHScrollPos / (double)mHScrollRange;
                        }
                    }
                }

                // The offset from the centre in zoomed pixels is converted back to buffer pixels
                // around the buffer's centre. For example, with buffer 1000, mZoom 2, dest 800 and
                // the scroll centred (lCenterOffset 0), the source span is 300..700.
                int lCenterOffset = (int)(mHScrollPos - mHScrollRange / 2.0);

                double lBufferWidthZoomed = mSrcRect.Width * mZoom;
                int lLeft = (int)((lBufferWidthZoomed / 2.0 - mDestRect.Width / 2.0 + lCenterOffset) / mZoom + 0.5);
                int lRight = (int)((lBufferWidthZoomed / 2.0 + mDestRect.Width / 2.0 + lCenterOffset) / mZoom + 0.5);

                lSrcRect = RectSetLTRB(lLeft, lSrcRect.Top, lRight, lSrcRect.Bottom);

                // Each source edge is clamped into the frame, and an inverted span falls back to
                // the full width.
                if (lSrcRect.Left < 0 || lSrcRect.Left > mBufferWidth)
                {
                    lSrcRect = RectSetLTRB(0, lSrcRect.Top, lSrcRect.Right, lSrcRect.Bottom);
                }
                if (lSrcRect.Right < 0 || lSrcRect.Right > mBufferWidth)
                {
                    lSrcRect = RectSetLTRB(lSrcRect.Left, lSrcRect.Top, mBufferWidth, lSrcRect.Bottom);
                }
                if (lSrcRect.Right < lSrcRect.Left)
                {
                    lSrcRect = RectSetLTRB(0, lSrcRect.Top, mBufferWidth, lSrcRect.Bottom);
                }
            }
            else
            {
                // The frame fits horizontally, so the bar is hidden and the image is centred; for
                // example, a frame 640 wide at zoom 1 in a client 800 wide is drawn from 80 to
                // 720.
                mHScroll.Visible = false;

                int lLeft = (int)(mDestRect.Width / 2.0 - mSrcRect.Width * mZoom / 2.0 + 0.5);
                int lRight = (int)(mDestRect.Width / 2.0 + mSrcRect.Width * mZoom / 2.0 + 0.5);

                lDestRect = RectSetLTRB(lLeft, lDestRect.Top, lRight, lDestRect.Bottom);
            }

            if ((int)(mBufferHeight * mZoom +0.5) > mDestRect.Height)
            {
                if (mDisplayType != DisplayType.FIT)
                {
                    if (mZoom != mOldZoom || mUpdateZoomAndScroll)
                    {
                        // Vertical counterpart of the horizontal rebuild, with the range and thumb
                        // position rounded to nearest.
                        int lVHeightDiff = (int)(mBufferHeight * mZoom - mDestRect.Height + 0.5);
                        int lVTrackPos = (int)(lVHeightDiff * mVRatio + 0.5);
                        int lVertScrollDelta = mDestRect.Height / 4;

                        mVScrollRange = lVHeightDiff;

                        mVScroll.Bounds = new Rectangle(mDestRect.Width, 0, mVScroll.Width, mDestRect.Height);
                        mVScroll.Visible = true;
                        mVScroll.Minimum = 0;
                        mVScroll.Maximum = mVScrollRange + lVertScrollDelta;
                        mVScroll.SmallChange = 1;
                        mVScroll.LargeChange = lVertScrollDelta;

                        mVScroll.Value = lVTrackPos;
                        mVScrollPos = lVTrackPos;

                        // Centres vertically when the vertical bar was absent in the previous
                        // layout, using mHorizScrollOffset from then.
                        if ((mHorizScrollOffset == 0 && lVScrollWidth != 0) || (mVScrollPos == 0x80000000))
                        {
                            mVScrollPos = mVScrollRange / 2;
                            mVScroll.Value = (int)mVScrollPos;
                            mVRatio = mVScrollPos / (double)mVScrollRange;
                        }
                    }
                }               

                // Unlike the horizontal case, this offset falls as the scroll position rises: with
                // range 400, position 0 gives 200 and position 400 gives -200.
                int lCenterOffset = (int)(mVScrollRange - mVScrollPos) - mVScrollRange / 2;
                double lBufferHeightZoomed = mSrcRect.Height * mZoom;
                int lTop = (int)((lBufferHeightZoomed / 2.0 - mDestRect.Height / 2.0 + lCenterOffset) / mZoom + 0.5);
                int lBottom = (int)((lBufferHeightZoomed / 2.0 + mDestRect.Height / 2.0 + lCenterOffset) / mZoom + 0.5);

                lSrcRect = RectSetLTRB(lSrcRect.Left, lTop, lSrcRect.Right, lBottom);

                if (lSrcRect.Top < 0 || lSrcRect.Top > mBufferHeight)
                {
                    lSrcRect = RectSetLTRB(lSrcRect.Left, 0, lSrcRect.Right, lSrcRect.Bottom);
                }
                if (lSrcRect.Bottom < 0 || lSrcRect.Bottom > mBufferHeight)
                {
                    lSrcRect = RectSetLTRB(lSrcRect.Left, lSrcRect.Top, lSrcRect.Right, mBufferHeight);
                }
                if (lSrcRect.Right < lSrcRect.Left)
                {
                    lSrcRect = RectSetLTRB(lSrcRect.Left, mBufferHeight, lSrcRect.Right, 0);
                }
            }
            else
            {
                // The frame fits vertically, so the bar is hidden and the image is centred between
                // the top and bottom.
                mVScroll.Visible = false;

                int lTop = (int)(mDestRect.Height / 2.0 - mSrcRect.Height * mZoom / 2.0 + 0.5);
                int lBottom = (int)(mDestRect.Height / 2.0 + mSrcRect.Height * mZoom / 2.0 + 0.5);

                lDestRect = RectSetLTRB(lDestRect.Left, lTop, lDestRect.Right, lBottom);
            }

            // Destination pixels per source pixel on each axis; these differ after clamping or
            // rounding along one axis.
            double lDestToSrcW = (double)lDestRect.Width / lSrcRect.Width;
            double lDestToSrcH = (double)lDestRect.Height / lSrcRect.Height;

            // Now check that the scale factor between Src and Dest are the same.
            if (Math.Abs(lDestToSrcW - lDestToSrcH) > 0.05)
            {
                double lScale = lDestToSrcW;
                // Both axes take the width's scale: the source span is sized from the destination,
                // and then the destination from the clamped source.

                int lRight = lSrcRect.Left + (int)(lDestRect.Width / lScale + 2);
                int lBottom = lSrcRect.Top + (int)(lDestRect.Height / lScale + 2);

                lSrcRect = RectSetLTRB(lSrcRect.Left, lSrcRect.Top, lRight, lBottom);

                if (lSrcRect.Right > mBufferWidth)
                { 
                 lSrcRect = RectSetLTRB(lSrcRect.Left, lSrcRect.Top, mBufferWidth, lSrcRect.Bottom);
                }

                if (lSrcRect.Bottom > mBufferHeight)
                {
                    lSrcRect = RectSetLTRB(lSrcRect.Left, lSrcRect.Top, lSrcRect.Right, mBufferHeight);
                }

                lRight = lDestRect.Left + (int)(lSrcRect.Width * lScale + 0.5);
                lBottom = lDestRect.Top + (int)(lSrcRect.Height * lScale + 0.5);

                lDestRect = RectSetLTRB(lDestRect.Left, lDestRect.Top, lRight, lBottom);

                // Once the source reaches the frame's right and bottom edges, the destination is
                // trimmed back into the client area.
                if (lSrcRect.Right == mBufferWidth && lSrcRect.Bottom == mBufferHeight)
                {
                    if (lDestRect.Right > mDestRect.Right)
                    {
                        lDestRect = RectSetLTRB(lDestRect.Left, lDestRect.Top, mDestRect.Right, lDestRect.Bottom);
                    }
                    if (lDestRect.Bottom > mDestRect.Bottom)
                    {
                        lDestRect = RectSetLTRB(lDestRect.Left, lDestRect.Top, lDestRect.Right, mDestRect.Bottom);
                    }
                }
            }

            // Saved so the next layout can tell whether the zoom changed or a bar just appeared;
            // the forced update has now been served.
            mOldZoom = mZoom;
            mDestRect = lDestRect;
            mSrcRect = lSrcRect;
            mHorizScrollOffset = lVScrollWidth;
            mVertScrollOffset = lHScrollHeight;
            mUpdateZoomAndScroll = false;
        }
    }
}
