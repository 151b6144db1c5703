/*
 * xUnit tests of BrowserControl, the parameter list with its editors, docked to fill a shown
 * 400x600 form. The constructor connects to the first device of the first interface that PvSystem
 * lists and gives that device's parameter array to the browser. Tests select rows of the list view
 * named listView, set the editor that appears and press the apply button. They then read back both
 * the row's second column and the parameter itself. xUnit builds a new instance, and so a new form
 * and connection, for each test and calls Dispose after it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PvDotNet;
using Xunit;

namespace PvGUIDotNet.Tests
{
    public class BrowserTests : IDisposable
    {
        private Form mForm = new Form { ClientSize = new Size(400, 600) };
        private BrowserControl mBrowser = new BrowserControl { Dock = DockStyle.Fill };
        /// <summary>
        /// The array the browser shows; tests read and set parameters through it directly, to check
        /// what an edit really changed or to make a change come from the device side.
        /// </summary>
        private PvGenParameterArray mParameters;

        public BrowserTests()
        {
            mForm.Controls.Add(mBrowser);
            mForm.Show();
            var system = new PvSystem();
            // Takes interface 0 and device 0 in the order the devices file lists them; with no
            // interface GetInterface gives null and the constructor throws before any test runs.
            PvDeviceInfo gev = system.GetInterface(0).GetDeviceInfo(0);
            mParameters = PvDevice.CreateAndConnect(gev).Parameters;
            mBrowser.SetGenParameterArray(mParameters);
        }

        public void Dispose()
        {
            mForm.Dispose();
        }

        private ListView List
        {
            get { return Ui.Find<ListView>(mBrowser, "listView"); }
        }

        private ListViewItem Row(string aName)
        {
            // Null when no row has this text, which the collapse test relies on; two rows with the
            // same text throw.
            return List.Items.Cast<ListViewItem>().SingleOrDefault(i => i.Text == aName);
        }

        private void SelectRow(string aName)
        {
            // Clearing first leaves exactly one selected row; a name with no row throws on the
            // next line.
            List.SelectedItems.Clear();
            Row(aName).Selected = true;
            Ui.Pump(50);
        }

        /// <summary>Selects the row, sets its editor as the user would, and applies it.</summary>
        private List<string> Edit(string aName, Action aSetEditor)
        {
            SelectRow(aName);
            aSetEditor();
            // Callers read the returned list for what applying reported: the refusal test expects
            // exactly one entry naming the increment, and the other edits ignore it.
            var messages = Ui.Run(() => Ui.Find<Button>(mBrowser, "applyButton").PerformClick());
            Ui.Pump(100);
            return messages;
        }

        [Fact]
        public void ParametersAreListedByCategoryWithTheirValues()
        {
            // Categories are rows of their own: the first category comes first, followed directly
            // by its first parameter.
            Assert.Equal(new[] { "DeviceControl", "DeviceVendorName" }, List.Items.Cast<ListViewItem>().Take(2).Select(i => i.Text));
            // Values carry the parameter's unit after a space; commands, registers and parameters
            // reported as not available show a braced word instead of a value.
            Assert.Equal("640 px", Row("Width").SubItems[1].Text);
            Assert.Equal("0xFF ", Row("EventNotificationMask").SubItems[1].Text);
            Assert.Equal("127.0.10.20", Row("GevCurrentIPAddress").SubItems[1].Text);
            Assert.Equal("02:00:00:00:0a:14", Row("GevMACAddress").SubItems[1].Text);
            Assert.Equal("Mono8", Row("PixelFormat").SubItems[1].Text);
            Assert.Equal("{Command}", Row("DeviceReset").SubItems[1].Text);
            Assert.Equal("{Register}", Row("UserDataRegister").SubItems[1].Text);
            Assert.Equal("{Not available}", Row("AcquisitionFrameRate").SubItems[1].Text);
        }

        [Fact]
        public void EachEditorChangesItsParameterAndTheRow()
        {
            // Each edit goes through the same select, set and apply steps; the text box serves
            // both a string and an IP address parameter, and the combo box both an enumeration and
            // a boolean.
            Edit("Width", () => Ui.Find<NumericUpDown>(mBrowser, "numericUpDown").Value = 1024);
            Edit("DeviceUserID", () => Ui.Find<TextBox>(mBrowser, "textBox").Text = "Dock camera");
            Edit("GevPersistentIPAddress", () => Ui.Find<TextBox>(mBrowser, "textBox").Text = "127.0.10.77");
            Edit("PixelFormat", () =>
            {
                ComboBox combo = Ui.Find<ComboBox>(mBrowser, "comboBox");
                // The combo box lists the enumeration's entries in order, so index 1 is RGB8.
                Assert.Equal(new[] { "Mono8", "RGB8" }, combo.Items.Cast<object>().Select(o => o.ToString()));
                combo.SelectedIndex = 1;
            });
            Edit("ReverseX", () => Ui.Find<ComboBox>(mBrowser, "comboBox").SelectedIndex = 1);

            long value;
            ((PvGenInteger)mParameters.Get("GevPersistentIPAddress")).GetValue(out value);
            Assert.Equal(0x7F000A4D, value);
            ((PvGenInteger)mParameters.Get("Width")).GetValue(out value);
            Assert.Equal(1024, value);
            // The edited row shows the editor's text until the parameter next reports a change.
            Assert.Equal("1024", Row("Width").SubItems[1].Text);
            Assert.Equal("Dock camera", Row("DeviceUserID").SubItems[1].Text);
            Assert.Equal("127.0.10.77", Row("GevPersistentIPAddress").SubItems[1].Text);
            Assert.Equal("RGB8", Row("PixelFormat").SubItems[1].Text);
            // Index 1 of the boolean's combo box shows as True.
            Assert.Equal("True", Row("ReverseX").SubItems[1].Text);

            SelectRow("DeviceReset");
            Button command = Ui.Find<Button>(mBrowser, "commandButton");
            Assert.True(command.Visible);
            bool executed = false;
            // Attached before the click, so only the press below can set the flag, through the
            // command's update event.
            mParameters.Get("DeviceReset").OnParameterUpdate += p => executed = true;
            command.PerformClick();
            Assert.True(executed);

            SelectRow("DeviceVendorName");
            // A read-only parameter gets neither the text editor nor the apply button.
            Assert.False(Ui.Find<TextBox>(mBrowser, "textBox").Visible);
            Assert.False(Ui.Find<Button>(mBrowser, "applyButton").Visible);
        }

        [Fact]
        public void AChangeReportedByTheDeviceRefreshesItsRow()
        {
            ((PvGenFloat)mParameters.Get("ExposureTime")).SetValue(20000);
            // The value was set on the parameter itself, not through the browser, and the row must
            // show it with its unit within 2000 ms.
            Assert.True(Ui.WaitFor(() => Row("ExposureTime").SubItems[1].Text == "20000 us", 2000));
        }

        [Fact]
        public void AValueTheDeviceRefusesIsReportedAndTheRowKeepsItsValue()
        {
            var messages = Edit("GevSCPSPacketSize", () => Ui.Find<NumericUpDown>(mBrowser, "numericUpDown").Value = 1502);
            // The refused 1502 gives exactly one message naming the increment, and the row still
            // reads the earlier 1500 B.
            Assert.Contains("not a multiple of the increment", messages.Single());
            Assert.Equal("1500 B", Row("GevSCPSPacketSize").SubItems[1].Text);
        }

        [Fact]
        public void DoubleClickingACategoryCollapsesAndExpandsIt()
        {
            SelectRow("AnalogControl");
            // Double-clicking the selected category hides its parameters, so the row after it is
            // the next category.
            Ui.Raise(List, "OnDoubleClick");
            Assert.Null(Row("Gain"));
            Assert.Equal("TransportLayerControl", List.Items[Row("AnalogControl").Index + 1].Text);

            SelectRow("AnalogControl");
            Ui.Raise(List, "OnDoubleClick");
            // The category's index is read again because the rows below it changed.
            int index = Row("AnalogControl").Index;
            // Expanding puts the selector back directly above the parameter it selects.
            Assert.Equal(new[] { "GainSelector", "Gain" }, new[] { List.Items[index + 1].Text, List.Items[index + 2].Text });
            Assert.Equal("1 dB", Row("Gain").SubItems[1].Text);
        }

        [Fact]
        public void SelectingARowDescribesItWithBoldValues()
        {
            SelectRow("Gain");
            RichTextBox description = Ui.Find<RichTextBox>(mBrowser, "descriptionControl");
            Assert.StartsWith("Selectors: GainSelector\n\nGain applied", description.Text);
            // \b and \b0 are the RTF switches that turn bold on and off, so the value after the
            // label is bold, while the plain Text holds no markup.
            Assert.Contains(@"Feature Name: \b Gain\b0", description.Rtf);
        }

        [Fact]
        public void AParameterOutsideItsLimitsTurnsTheErrorMarkRed()
        {
            ErrorControl error = Ui.Find<ErrorControl>(mBrowser, "errorControl");
            PictureBox mark = Ui.Find<PictureBox>(error, "pictureBox");
            Image noError = mark.Image;
            // The mark starts with its no-error image and must change within 3000 ms, once the
            // out-of-range DeviceTemperature read is noticed.
            Assert.True(Ui.WaitFor(() => mark.Image != noError, 3000));
            // ToolTip is a non-public instance property, so it is read through reflection.
            string toolTip = (string)typeof(ErrorControl).GetProperty("ToolTip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(error);
            Assert.Equal("[DeviceTemperature] Read error: parameter out of range", toolTip);
            // A pixel of the new image at (8, 8) must be pure red.
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)mark.Image).GetPixel(8, 8).ToArgb());
        }
    }
}
