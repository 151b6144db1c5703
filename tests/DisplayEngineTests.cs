/*
 * xUnit tests of DisplayEngine, the image view, docked to fill a shown 320x240 form that each test
 * builds afresh. Frames are made in memory as PvBuffer images filled from a fixed byte list and
 * handed to Display. The control is then drawn into a bitmap, whose pixels are compared with the
 * colours expected at known points. The ROI and pixel-under-cursor tests call the control's mouse
 * handlers directly with made-up event arguments. They set the zoom to 1:1 on a 320x240 image
 * first, so a control point is the same image pixel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using eBUSDotNet;
using PvDotNet;
using Xunit;

namespace PvGUIDotNet.Tests
{
    public class DisplayEngineTests : IDisposable
    {
        private Form mForm = new Form { ClientSize = new Size(320, 240) };
        private DisplayEngine mDisplay = new DisplayEngine { Dock = DockStyle.Fill };

        public DisplayEngineTests()
        {
            mForm.Controls.Add(mDisplay);
            mForm.Show();
            Ui.Pump(100);
        }

        public void Dispose()
        {
            mForm.Dispose();
        }

        /// <summary>A 2x2 RGB8 frame: red, green / blue, white.</summary>
        private static unsafe PvBuffer Frame(uint aWidth = 2, uint aHeight = 2, PvPixelType aType = PvPixelType.RGB8)
        {
            var buffer = new PvBuffer();
            // Alloc sizes the image; the loop then copies at most EffectiveImageSize bytes, so a
            // larger frame gets only its first twelve bytes set and a 2x2 Mono16 frame only eight.
            buffer.GetImage().Alloc(aWidth, aHeight, aType);
            // Three bytes per pixel in R, G, B order with no row padding: bytes 0 to 2 red, 3 to 5
            // green, 6 to 8 blue and 9 to 11 white, so the first row is red then green and the
            // second blue then white.
            byte[] pixels = { 255, 0, 0, 0, 255, 0, 0, 0, 255, 255, 255, 255 };
            byte* p = buffer.GetDataPointer();
            for (int i = 0; i < pixels.Length && i < (int)buffer.GetImage().EffectiveImageSize; i++)
            {
                p[i] = pixels[i];
            }
            return buffer;
        }

        private Bitmap Screen()
        {
            Ui.Pump(100);
            // The bitmap has the control's size, so its pixel coordinates are the control's client
            // coordinates.
            var bitmap = new Bitmap(mDisplay.Width, mDisplay.Height);
            mDisplay.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            return bitmap;
        }

        [Fact]
        public void AFrameIsShownFittedToTheControl()
        {
            Assert.True(mDisplay.Display(Frame()).IsOK);
            using (Bitmap shown = Screen())
            {
                // 2x2 fitted into 320x240 is 240x240, centred from x 40: each pixel is 120 wide.
                Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), shown.GetPixel(100, 60).ToArgb());
                // Nearest-neighbour scaling: no blend next to the border at x 160.
                Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), shown.GetPixel(157, 60).ToArgb());
                // (220, 60) is 180 px past x 40, in the second 120 px column, so green; (100, 180)
                // is in the second row, so blue.
                Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), shown.GetPixel(220, 60).ToArgb());
                Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), shown.GetPixel(100, 180).ToArgb());
                // (10, 120) lies left of the image, which starts at x 40, so the dark grey
                // background shows.
                Assert.Equal(Color.DarkGray.ToArgb(), shown.GetPixel(10, 120).ToArgb());
            }
        }

        [Fact]
        public void AGenDCBufferShowsItsImagePart()
        {
            PvBuffer image = Frame();
            var component = new PvGenericDataComponent();
            component.Parts.Add(new PvGenericDataPart());
            // The component's first part holds no image and the second holds the frame; green at
            // (220, 60) shows that the image part was found past the empty one.
            component.Parts.Add(new PvGenericDataPart(image.GetImage()));
            var container = new PvGenericDataContainer();
            container.Components.Add(component);
            var buffer = new PvBuffer();
            buffer.SetGenDC(container);

            Assert.True(mDisplay.Display(buffer).IsOK);
            using (Bitmap shown = Screen())
            {
                Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), shown.GetPixel(220, 60).ToArgb());
            }
        }

        [Fact]
        public void UnsupportedOrEmptyImagesAreRefused()
        {
            // A Mono16 frame is refused for its pixel type, and a buffer with no image allocated
            // with INVALID_PARAMETER.
            Assert.Equal(PvResultCode.INVALID_PIXEL_TYPE, mDisplay.Display(Frame(2, 2, PvPixelType.Mono16)).Code);
            Assert.Equal(PvResultCode.INVALID_PARAMETER, mDisplay.Display(new PvBuffer()).Code);
        }

        [Fact]
        public void ZoomingPastTheControlBringsScrollBarsThatFitTakesAway()
        {
            mDisplay.Display(Frame(640, 480));
            Screen();
            // 640x480 fits 320x240 at half size, so no scroll bars are needed.
            Assert.False(mDisplay.HorizontalScroll.Visible);

            mDisplay.Zoom1To1();
            Screen();
            // At 1:1 the image is twice the control in each direction, so both bars appear.
            Assert.True(mDisplay.HorizontalScroll.Visible);
            Assert.True(mDisplay.VerticalScroll.Visible);

            mDisplay.ZoomFit();
            // One step in from the fitted zoom already outgrows the control's width; only the
            // horizontal bar is checked.
            mDisplay.ZoomIn();
            Screen();
            Assert.True(mDisplay.HorizontalScroll.Visible);

            mDisplay.ZoomFit();
            Screen();
            // Fitting again takes both bars away.
            Assert.False(mDisplay.HorizontalScroll.Visible);
            Assert.False(mDisplay.VerticalScroll.Visible);
        }

        [Fact]
        public void ClearEmptiesTheView()
        {
            mDisplay.Display(Frame());
            mDisplay.Clear();
            using (Bitmap shown = Screen())
            {
                // (100, 60), red before Clear, shows the background instead.
                Assert.Equal(Color.DarkGray.ToArgb(), shown.GetPixel(100, 60).ToArgb());
            }
        }

        [Fact]
        public void AnchorHitTestFindsEdgesCornersAndCentre()
        {
            var roi = new Rectangle(100, 100, 200, 100);
            // The ROI spans x 100 to 300 and y 100 to 200, with its centre at (200, 150).
            Assert.Equal(AnchorEnum.ANCHOR_N, mDisplay.AnchorHitTest(roi, 150, 100));
            // (97, 150) is 3 px outside the west edge, and (297, 150) below is 3 px inside the
            // east one; both still count as on the edge.
            Assert.Equal(AnchorEnum.ANCHOR_W, mDisplay.AnchorHitTest(roi, 97, 150));
            Assert.Equal(AnchorEnum.ANCHOR_S, mDisplay.AnchorHitTest(roi, 150, 200));
            Assert.Equal(AnchorEnum.ANCHOR_E, mDisplay.AnchorHitTest(roi, 297, 150));
            Assert.Equal(AnchorEnum.ANCHOR_NW, mDisplay.AnchorHitTest(roi, 100, 100));
            Assert.Equal(AnchorEnum.ANCHOR_SE, mDisplay.AnchorHitTest(roi, 300, 200));
            Assert.Equal(AnchorEnum.ANCHOR_CENTER, mDisplay.AnchorHitTest(roi, 200, 150));
            // (150, 150) is inside the ROI but on no edge and not the centre, so it hits no
            // anchor.
            Assert.Equal(AnchorEnum.ANCHOR_NONE, mDisplay.AnchorHitTest(roi, 150, 150));
        }

        [Fact]
        public void DraggingCreatesAnROIThatItsAnchorsResizeAndMove()
        {
            Rectangle reported = Rectangle.Empty;
            // The callback must receive each final ROI; it is checked after the first drag.
            mDisplay.ROIChanged = aROI => reported = aROI;
            mDisplay.Display(Frame(320, 240));
            mDisplay.Zoom1To1();
            Screen();

            // The drag that follows draws a new ROI from (10, 20) to (110, 70), 100 wide and 50
            // high.
            mDisplay.CreateROI();
            mDisplay.OnMouseDown(mDisplay, new MouseEventArgs(MouseButtons.Left, 1, 10, 20, 0));
            mDisplay.OnMouseMove(mDisplay, new MouseEventArgs(MouseButtons.Left, 1, 110, 70, 0));
            mDisplay.OnMouseUp(mDisplay, new MouseEventArgs(MouseButtons.Left, 1, 110, 70, 0));
            Assert.Equal(new Rectangle(10, 20, 100, 50), mDisplay.ROI);
            Assert.Equal(mDisplay.ROI, reported);

            // The west edge crossing the east one flips the ROI.
            mDisplay.OnMouseDown(mDisplay, new MouseEventArgs(MouseButtons.Left, 1, 7, 45, 0));
            // The press at (7, 45) is 3 px left of the west edge at x 10, halfway down; dragging
            // it to x 150, past the east edge at 110, leaves x 110 to 150, 40 wide.
            mDisplay.OnMouseMove(mDisplay, new MouseEventArgs(MouseButtons.Left, 1, 150, 45, 0));
            mDisplay.OnMouseUp(mDisplay, new MouseEventArgs(MouseButtons.Left, 1, 150, 45, 0));
            Assert.Equal(new Rectangle(110, 20, 40, 50), mDisplay.ROI);

            // The centre moves it, kept inside the image.
            mDisplay.OnMouseDown(mDisplay, new MouseEventArgs(MouseButtons.Left, 1, 130, 45, 0));
            // (130, 45) is the centre of the flipped ROI; moving 185 px right would put it at x
            // 295 with its right edge at 335, past the image's 320, so it stops at 320 - 40 = 280.
            mDisplay.OnMouseMove(mDisplay, new MouseEventArgs(MouseButtons.Left, 1, 315, 45, 0));
            mDisplay.OnMouseUp(mDisplay, new MouseEventArgs(MouseButtons.Left, 1, 315, 45, 0));
            Assert.Equal(new Rectangle(280, 20, 40, 50), mDisplay.ROI);

            mDisplay.ClearROI();
            Assert.Equal(Rectangle.Empty, mDisplay.ROI);
        }

        [Fact]
        public void MouseOverPixelReportsTheImagePixelUnderTheCursor()
        {
            Point pixel = Point.Empty;
            mDisplay.MouseOverPixel = (aX, aY) => pixel = new Point(aX, aY);
            mDisplay.Display(Frame(320, 240));
            mDisplay.Zoom1To1();
            Screen();
            // The real cursor is put on the same point as the event, so (50, 60) holds whether the
            // cursor position or the event's coordinates are read.
            Cursor.Position = mDisplay.PointToScreen(new Point(50, 60));
            mDisplay.OnMouseMove(mDisplay, new MouseEventArgs(MouseButtons.None, 0, 50, 60, 0));
            // At 1:1 with the 320x240 image filling the control, control point (50, 60) is image
            // pixel (50, 60).
            Assert.Equal(new Point(50, 60), pixel);
        }
    }
}
