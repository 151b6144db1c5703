/*
 * Runs a window that shows a generated test image and, beside it, the parameters of a device the
 * user picks. A 100 ms timer redraws one reused 640x480 RGB8 buffer with a moving colour ramp and
 * hands it to the DisplayEngine. The menu items call the display's zoom, ROI and clear actions.
 * The ROIChanged and MouseOverPixel handlers each store one half of the status text, and
 * ShowStatus joins the two halves. Device Selection connects to the chosen device and passes its
 * parameter array to the BrowserControl.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PvDotNet;
using PvGUIDotNet;

namespace PvGUIDotNetExample
{
    /// <summary>
    /// The library's example: a display fed with test frames, the device selection dialog and the
    /// selected device's parameters in a browser.
    /// </summary>
    class MainForm : Form
    {
        private DisplayEngine mDisplay = new DisplayEngine();
        private BrowserControl mBrowser = new BrowserControl();
        private ToolStripStatusLabel mStatus = new ToolStripStatusLabel();
        private PvBuffer mBuffer = new PvBuffer();
        private Timer mTimer = new Timer();
        private int mFrame;
        /// <summary>
        /// Both start empty so the status line can be joined before either display handler has run.
        /// </summary>
        private string mPixel = "", mROI = "";

        public MainForm()
        {
            Text = "PvGUIDotNet Example";
            ClientSize = new Size(1100, 640);

            var menu = new MenuStrip();
            menu.Items.Add("Device Selection...", null, (s, e) => SelectDevice());
            menu.Items.Add("Zoom Fit", null, (s, e) => mDisplay.ZoomFit());
            menu.Items.Add("Zoom 1:1", null, (s, e) => mDisplay.Zoom1To1());
            menu.Items.Add("Zoom In", null, (s, e) => mDisplay.ZoomIn());
            menu.Items.Add("Zoom Out", null, (s, e) => mDisplay.ZoomOut());
            menu.Items.Add("Create ROI", null, (s, e) => { mDisplay.CreateROI(); mDisplay.Focus(); });
            menu.Items.Add("Clear ROI", null, (s, e) => mDisplay.ClearROI());
            menu.Items.Add("Clear", null, (s, e) => mDisplay.Clear());

            var status = new StatusStrip();
            status.Items.Add(mStatus);

            mDisplay.Dock = DockStyle.Fill;
            mDisplay.TextOverlaySize = 14;
            mDisplay.ROIChanged = aROI => { mROI = "ROI " + aROI.X + "," + aROI.Y + " " + aROI.Width + "x" + aROI.Height; ShowStatus(); };
            mDisplay.MouseOverPixel = (aX, aY) => { mPixel = "Pixel " + aX + "," + aY; ShowStatus(); };
            mBrowser.Dock = DockStyle.Right;
            mBrowser.Width = 400;

            // Docking is laid out from the last added control back to the first, so the menu and
            // status strip claim their edges, the browser takes its right strip, and the Fill
            // display takes what is left.
            Controls.Add(mDisplay);
            Controls.Add(mBrowser);
            Controls.Add(status);
            Controls.Add(menu);
            MainMenuStrip = menu;

            // The buffer is allocated once here, and every tick redraws this same buffer, which
            // ShowFrame walks as three bytes per pixel, row after row.
            mBuffer.GetImage().Alloc(640, 480, PvPixelType.RGB8);
            mTimer.Interval = 100;
            mTimer.Tick += (s, e) => ShowFrame();
            mTimer.Start();
        }

        private void ShowStatus()
        {
            mStatus.Text = mPixel + "   " + mROI;
        }

        /// <summary>Draws a moving colour ramp with a grid into the buffer and displays it.</summary>
        private unsafe void ShowFrame()
        {
            PvImage image = mBuffer.GetImage();
            byte* p = image.GetDataPointer();
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++, p += 3)
                {
                    // White lines fall on every 64th column and row, for example x = 0, 64, 128
                    // and so on up to 576.
                    bool grid = x % 64 == 0 || y % 64 == 0;
                    // The byte cast wraps, so the ramp scrolls 4 steps a frame: at x = 200 and
                    // frame 20, 200 + 80 = 280 stores 24.
                    p[0] = grid ? (byte)255 : (byte)(x + mFrame * 4);
                    p[1] = grid ? (byte)255 : (byte)(y / 2);
                    // For x up to 639, x / 3 reaches 213, so this channel stays between 255 and
                    // 42.
                    p[2] = grid ? (byte)255 : (byte)(255 - x / 3);
                }
            }
            mDisplay.TextOverlay = "Frame " + mFrame++;
            mDisplay.Display(mBuffer);
        }

        private void SelectDevice()
        {
            using (var finder = new PvDeviceFinderForm())
            {
                if (finder.ShowDialog(this) != DialogResult.OK || finder.Selected == null)
                {
                    return;
                }
                PvDevice device = PvDevice.CreateAndConnect(finder.Selected);
                mBrowser.SetGenParameterArray(device.Parameters);
                Text = "PvGUIDotNet Example - " + finder.Selected.DisplayID;
            }
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
