/*
 * Checks the rules under the browser views: how a ParameterData reads and formats a value, how it
 * fills a NumericUpDown and a summary, how a category adds its children to a list view, how bold
 * tags and error tool tips are rendered, and what attributes and images the device tree items get.
 * Parameters come from connecting to device 0 on interface 0. Some tests switch the device list to
 * a file named by the PV_STUB_DEVICES variable. Private fields and properties are reached through
 * reflection to force edge values and to read results.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PvDotNet;
using Xunit;

namespace PvGUIDotNet.Tests
{
    /// <summary>The rules under the jobs: parameter values, the category list, bold tags, error tool tips and the device tree's items.</summary>
    public class RulesTests
    {
        /// <summary>
        /// Each call connects anew and returns only that device's parameter array.
        /// </summary>
        private static PvGenParameterArray Parameters()
        {
            return PvDevice.CreateAndConnect(new PvSystem().GetInterface(0).GetDeviceInfo(0)).Parameters;
        }

        /// <summary>
        /// The parameter is updated before it is returned, so its value, error flag and description
        /// are already read when the test checks them.
        /// </summary>
        private static ParameterData Data(PvGenParameterArray aParameters, string aName, bool aUseDisplayNames = false)
        {
            var pd = new ParameterData(null, aParameters.Get(aName), 1, aUseDisplayNames);
            pd.Update();
            return pd;
        }

        [Fact]
        public void ParameterValuesFollowTheirTypeAndName()
        {
            PvGenParameterArray parameters = Parameters();
            // A value can be shown and flagged as an error at the same time, with its own
            // description.
            ParameterData temperature = Data(parameters, "DeviceTemperature");
            Assert.Equal("95.5 C", temperature.GetValue(false));
            Assert.True(temperature.Error);
            Assert.Equal("Read error: parameter out of range", temperature.ErrorDescription);

            // A parameter that cannot be read gives the placeholder text and does not count as an
            // error.
            ParameterData unavailable = Data(parameters, "AcquisitionFrameRate");
            Assert.Equal("{Not available}", unavailable.GetValue(false));
            Assert.False(unavailable.Error);

            // Address formatting goes by the feature name, whichever name is shown.
            Assert.Equal("Current IP Address", Data(parameters, "GevCurrentIPAddress", true).Name);
            Assert.Equal("127.0.10.20", Data(parameters, "GevCurrentIPAddress", true).GetValue(false));
            // Both the selector and the parameter it selects are marked.
            Assert.True(Data(parameters, "GainSelector").IsSelector);
            Assert.True(Data(parameters, "Gain").IsSelectee);
        }

        [Fact]
        public void AFloatEditorTakesLimitsBeyondDecimalsRangeAsDecimalsOwn()
        {
            PvGenParameterArray parameters = Parameters();
            // The private upper limit of Gain is set to 1e300, far beyond decimal's range of about
            // 7.9e28. Converting that double to decimal would throw OverflowException.
            FieldInfo limit = typeof(PvGenFloat).GetField("mMax", BindingFlags.NonPublic | BindingFlags.Instance);
            limit.SetValue(parameters.Get("Gain"), 1e300);
            using (var upDown = new NumericUpDown())
            {
                Data(parameters, "Gain").ConfigureNumericUpDown(upDown);
                // The maximum is held at decimal.MaxValue instead, and the current value is still
                // set.
                Assert.Equal(decimal.MaxValue, upDown.Maximum);
                Assert.Equal(1, upDown.Value);
            }
        }

        [Fact]
        public void NeedsRefreshUntilTheValueIsReadForDisplay()
        {
            // Update alone leaves the value waiting for a display read. GetValue(true) clears the
            // flag.
            ParameterData width = Data(Parameters(), "Width");
            Assert.True(width.NeedsRefresh);
            width.GetValue(true);
            Assert.False(width.NeedsRefresh);
        }

        [Fact]
        public void IntegerSummaryNamesFullWidthLimitsAndShowsHexLimitsInHex()
        {
            PvGenParameterArray parameters = Parameters();
            // The summary carries <b> tags, which DescriptionControl turns into bold. 0x2180014 is
            // 35127316 written in hex, so an enum entry's value is shown in both bases.
            Assert.Contains("Unbound unsigned 32 bits integer", Data(parameters, "GevCurrentIPAddress").Summary);
            Assert.Contains("Min: <b>0x0</b> Max: <b>0xFFF</b>", Data(parameters, "EventNotificationMask").Summary);
            Assert.Contains("Enum Entry Value: <b>35127316 (0x2180014)</b>", Data(parameters, "PixelFormat").Summary);
        }

        [Fact]
        public void CategoryListsItsChildrenWhenOpenOrForcedAndInsertsThemAfterItself()
        {
            PvGenParameterArray parameters = Parameters();
            // The content is filled by hand, so the category's only children are these two
            // parameters.
            var category = new CategoryData((PvGenCategory)parameters.Get("AnalogControl"), 0, false);
            category.Content.Add(Data(parameters, "GainSelector"));
            category.Content.Add(Data(parameters, "Gain"));

            var items = new List<ListViewItem>();
            // Without forcing, the result is the category plus both children, so a new category
            // counts as open.
            category.AddToList(items, false);
            Assert.Equal(3, items.Count);
            using (var list = new ListView())
            {
                list.Items.Add("before");
                list.Items.AddRange(items.ToArray());
                list.Items.Add("after");
                // Collapse takes the children out of the list view they were added to and leaves
                // "before" and "after" where they were.
                category.Collapse();
                Assert.Equal(new[] { "before", "AnalogControl", "after" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));

                items.Clear();
                // Once collapsed, the category adds only its own item when it is not forced.
                category.AddToList(items, false);
                Assert.Single(items);

                // Expand puts the children straight after the category's item rather than at the
                // end of the list.
                category.Expand(list, false);
                Assert.True(category.Expanded);
                Assert.Equal(new[] { "before", "AnalogControl", "GainSelector", "Gain", "after" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            }
            // With force set to true, a collapsed category lists its children again and is marked
            // expanded.
            category.Collapse();
            items.Clear();
            category.AddToList(items, true);
            Assert.Equal(3, items.Count);
            Assert.True(category.Expanded);
        }

        [Fact]
        public void BoldTagsSwitchBoldOnAndOffAndAnUnclosedTagBoldsTheRest()
        {
            using (var form = new Form())
            {
                var description = new DescriptionControl();
                form.Controls.Add(description);
                form.Show();
                // The tags are dropped from Text. In the RTF, \b starts bold and \b0 ends it, and
                // the space after a control word only ends that word, so "\b0  three" keeps one
                // real space. The unclosed tag leaves "rest" bold to the end.
                description.AddText("one <b>two</b> three <b>rest");
                Assert.Equal("one two three rest", description.Text);
                Assert.Contains(@"one \b two\b0  three \b rest", description.Rtf);
            }
        }

        private static string ErrorToolTip(string aGroup, List<ParameterData> aData)
        {
            using (var error = new ErrorControl())
            {
                error.AddBrowserData(aGroup, aData);
                // ToolTip is not public, so it is read through reflection before the control is
                // disposed.
                return (string)typeof(ErrorControl).GetProperty("ToolTip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(error);
            }
        }

        [Fact]
        public void ErrorToolTipNamesTheGroupAndStopsAfterSixteen()
        {
            PvGenParameterArray parameters = Parameters();
            // The list holds 17 errored parameters behind an error-free Width. Width gives no
            // line, the first 16 errors give one line each, and the 17th is replaced by "...",
            // which makes 17 lines in all.
            var errors = Enumerable.Range(0, 17).Select(i => Data(parameters, "DeviceTemperature")).ToList();
            errors.Insert(0, Data(parameters, "Width"));
            string[] lines = ErrorToolTip("Camera", errors).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(17, lines.Length);
            Assert.Equal("[Camera, DeviceTemperature] Read error: parameter out of range", lines[0]);
            Assert.Equal("...", lines[16]);
        }

        [Fact]
        public void ErrorToolTipBreaksLongLinesAtWhiteSpace()
        {
            PvGenParameterArray parameters = Parameters();
            ParameterData temperature = Data(parameters, "DeviceTemperature");
            // The forced description is 40 four-letter words joined by spaces, 199 characters.
            // With the "[DeviceTemperature] " prefix the line is 219 characters long.
            typeof(ParameterData).GetField("mErrorDescription", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(temperature, string.Join(" ", Enumerable.Repeat("word", 40)));
            // An empty group leaves only the parameter's name in the brackets.
            string[] lines = ErrorToolTip("", new List<ParameterData> { temperature }).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("[DeviceTemperature] word", lines[0]);
            // The 219 characters are split once at a space, so the first line keeps at least 120
            // of them and the second line does not start with the space it was split at.
            Assert.True(lines[0].Length >= 120 && !lines[1].StartsWith(" "));
        }

        /// <summary>Runs the check with the stand-in devices file that these lines make.</summary>
        private static void WithDevices(string aLines, Action<PvSystem> aCheck)
        {
            // The file and the variable are removed in the finally block even when the check
            // fails.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, aLines);
            Environment.SetEnvironmentVariable("PV_STUB_DEVICES", path);
            try
            {
                aCheck(new PvSystem());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PV_STUB_DEVICES", null);
                File.Delete(path);
            }
        }

        private static TreeItemInfoDevice Device(PvSystem aSystem, uint aInterface, uint aDevice, bool aSelectable = true)
        {
            PvInterface iface = aSystem.GetInterface(aInterface);
            // A single flag sets all three of Create's boolean arguments.
            TreeItemInfoDevice item = TreeItemInfoDevice.Create(iface.GetDeviceInfo(aDevice), aSelectable, aSelectable, aSelectable);
            item.Update(iface, iface.GetDeviceInfo(aDevice));
            return item;
        }

        private static string Value(TreeItemInfo aItem, string aName)
        {
            // Single throws when the attribute is missing or appears more than once, so each check
            // also proves the name is unique.
            return aItem.Attributes.Single(a => a.mName == aName).mValue;
        }

        [Fact]
        public void NetworkAdapterFlagsASubnetThatAnotherAdapterShares()
        {
            WithDevices("adapter|02:00:00:00:00:01|A|127.0.30.1/255.255.255.0|127.0.30.254|yes\n" +
                        "adapter|02:00:00:00:00:02|B|127.0.30.2/255.255.255.0|127.0.30.254|no\n" +
                        "adapter|02:00:00:00:00:03|C|0.0.0.0/255.255.255.0|0.0.0.0|no\n", system =>
            {
                var images = new List<int>();
                for (uint i = 0; i < system.InterfaceCount; i++)
                {
                    TreeItemInfoInterface item = TreeItemInfoInterface.Create(system.GetInterface(i));
                    item.Update(system, system.GetInterface(i));
                    images.Add(item.Image);
                    if (i == 0)
                    {
                        // Only the first adapter is checked for the shared-subnet text and the
                        // yellow background.
                        Assert.Equal("127.0.30.1: subnet not unique", Value(item, "IP Address"));
                        Assert.Equal(Color.Yellow, item.Attributes.Single(a => a.mName == "IP Address").BackColor);
                    }
                }
                // Each of the three adapters is expected to get a different image.
                Assert.Equal(new[] { 11, 9, 8 }, images);
            });
        }

        [Fact]
        public void DeviceItemsShowTheirStateInAttributesAndImage()
        {
            PvSystem system = new PvSystem();
            TreeItemInfoDevice gev = Device(system, 0, 0);
            gev.FinalizeUpdate();
            // The same device gets another image when it is created as not selectable.
            Assert.Equal(new object[] { 1, true, "Valid", "Open" }, new object[] { gev.Image, gev.IsReachable, Value(gev, "IP Configuration"), Value(gev, "Access Status") });
            Assert.Equal(25, Device(system, 0, 0, false).Image);

            // The devices are found again with subnet broadcast off and a zero timeout, and device
            // 1 is then expected to be unreachable and invalid on this interface.
            system.SubnetBroadcastEnabled = false;
            system.DetectionTimeout = 0;
            system.Find();
            TreeItemInfoDevice wrongSubnet = Device(system, 0, 1);
            wrongSubnet.FinalizeUpdate();
            Assert.Equal(new object[] { 3, false, "Invalid on this interface", "Unknown" }, new object[] { wrongSubnet.Image, wrongSubnet.IsReachable, Value(wrongSubnet, "IP Configuration"), Value(wrongSubnet, "Access Status") });

            // The device ID is written as two hex digits after 0x.
            Assert.Equal("0x05", Value(Device(system, 0, 2), "Device ID"));
            Assert.Equal(21, Device(system, 2, 0).Image);

            TreeItemInfoDevice usb = Device(system, 2, 1);
            // A second Update on the same item still leaves a single attribute, and the item is
            // not selectable even though it was created as selectable.
            usb.Update(system.GetInterface(2), system.GetInterface(2).GetDeviceInfo(1));
            Assert.Equal(new object[] { 28, false, 1, "Not Enough Power" }, new object[] { usb.Image, usb.Selectable, usb.Attributes.Count, Value(usb, "Status") });

            string index = "";
            // GetIndex fills the ref string with a braced GUID-style key for the device.
            TreeItemInfoDevice.GetIndex(system.GetInterface(2), system.GetInterface(2).GetDeviceInfo(0), ref index);
            Assert.Equal("{6e2c4a10-0000-0000-0000-000000000001}", index);
        }
    }
}
