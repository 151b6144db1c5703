/*
 * xUnit tests of PvDeviceFinderForm, the device selection dialog, run against the devices that
 * PvSystem reads from its devices file. Each test opens the dialog modally with a callback that
 * works it. The callback checks whether the form it gets is one of the dialogs the finder opens,
 * IPConfigurationForm or SelectFromIPForm, and fills that in; otherwise it works the finder
 * itself. Tree nodes are found by the start of their text, since a device node can carry an
 * address after its model name. Values are read from the second column of the device and interface
 * list views. The IP test changes a device's address for the whole process and puts it back in a
 * finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PvDotNet;
using Xunit;

namespace PvGUIDotNet.Tests
{
    public class DeviceFinderTests
    {
        private static TreeNode Node(Form aForm, string aTextStart)
        {
            // Searches the top-level nodes and their direct children only, which holds interfaces
            // and the devices under them, and gives the first whose text starts with the prefix,
            // or null.
            return Ui.Find<TreeView>(aForm, "treeView").Nodes.Cast<TreeNode>()
                .SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>()))
                .FirstOrDefault(n => n.Text.StartsWith(aTextStart));
        }

        private static void Select(Form aForm, string aTextStart)
        {
            // Fails with the prefix and "never listed" when the wait returns false; the node is
            // then looked up again to be selected.
            Assert.True(Ui.WaitFor(() => Node(aForm, aTextStart) != null), aTextStart + " never listed");
            Ui.Find<TreeView>(aForm, "treeView").SelectedNode = Node(aForm, aTextStart);
        }

        private static string Row(Form aForm, string aList, string aName)
        {
            // Single throws unless exactly one row has the name; the second column holds the
            // value.
            return Ui.Find<ListView>(aForm, aList).Items.Cast<ListViewItem>().Single(i => i.Text == aName).SubItems[1].Text;
        }

        [Fact]
        public void OkReturnsTheSelectedDeviceAndOnlyASelectableOneEnablesIt()
        {
            using (var finder = new PvDeviceFinderForm())
            {
                // Both start true so the asserts below fail if the callback never gets to read the
                // button.
                bool okForInterface = true, okForUsb = true;
                string access = "", adapterIP = "";
                DialogResult result = DialogResult.None;
                Ui.Run(() => result = finder.ShowDialog(), f =>
                {
                    // OK must stay disabled on the USB camera and on the Loopback interface node,
                    // and is pressed once GV-1000 is selected.
                    Select(f, "USB camera");
                    okForUsb = Ui.Find<Button>(f, "okButton").Enabled;
                    Select(f, "Loopback");
                    okForInterface = Ui.Find<Button>(f, "okButton").Enabled;
                    Select(f, "GV-1000");
                    access = Row(f, "deviceListView", "Access Status");
                    // Selecting a device also fills the interface list, here with its adapter's
                    // address.
                    adapterIP = Row(f, "interfaceListView", "IP Address");
                    Ui.Find<Button>(f, "okButton").PerformClick();
                });
                Assert.Equal(DialogResult.OK, result);
                Assert.False(okForUsb);
                Assert.False(okForInterface);
                Assert.Equal("Open", access);
                Assert.Equal("127.0.10.1", adapterIP);
                Assert.Equal("02:00:00:00:0a:14", ((PvDeviceInfoGEV)finder.Selected).MACAddress);

                // The dialog lets go of its refresh lock once it has closed.
                var refreshing = (Mutex)typeof(PvDeviceFinderForm).GetField("mRefreshing", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(finder);
                bool free = false;
                // A Mutex can be entered again by a thread that owns it, so the check runs on a
                // new thread; WaitOne(0) returns at once and is true only when no thread holds the
                // mutex.
                var other = new Thread(() => free = refreshing.WaitOne(0));
                other.Start();
                other.Join();
                Assert.True(free);
            }
        }

        [Fact]
        public void DoubleClickSelectsASelectableDeviceOnly()
        {
            using (var finder = new PvDeviceFinderForm())
            {
                bool openAfterUsb = false;
                Ui.Run(() => finder.ShowDialog(), f =>
                {
                    Select(f, "USB camera");
                    // A double-click on the USB camera leaves the dialog open, while one on the
                    // U3V device UV-500 closes it with OK and makes it the selection.
                    Ui.Raise(Ui.Find<TreeView>(f, "treeView"), "OnDoubleClick");
                    openAfterUsb = f.Visible;
                    Select(f, "UV-500");
                    Ui.Raise(Ui.Find<TreeView>(f, "treeView"), "OnDoubleClick");
                });
                Assert.True(openAfterUsb);
                Assert.Equal(DialogResult.OK, finder.DialogResult);
                Assert.IsType<PvDeviceInfoU3V>(finder.Selected);
            }
        }

        [Fact]
        public void SetIPAddressMovesAnUnreachableDeviceIntoItsAdaptersSubnet()
        {
            try
            {
                // Starts true so the assert below fails if the callback never looks.
                bool listedBefore = true;
                string configuration = "";
                var messages = Ui.Run(() => new PvDeviceFinderForm().ShowDialog(), f =>
                {
                    if (f is IPConfigurationForm)
                    {
                        // "127.0.10" has only three parts, and the dialog must stay open on it
                        // until a full address is given.
                        Ui.Find<TextBox>(f, "ipAddressTextBox").Text = "127.0.10";
                        Ui.Find<Button>(f, "okButton").PerformClick();
                        Assert.True(f.Visible);
                        Ui.Find<TextBox>(f, "ipAddressTextBox").Text = "127.0.10.31";
                        Ui.Find<Button>(f, "okButton").PerformClick();
                        return;
                    }
                    Select(f, "GV-1000");
                    // GV-2000 is hidden until unreachable devices are shown, since its address
                    // starts outside the adapter's subnet and reads as invalid on this interface.
                    listedBefore = Node(f, "GV-2000") != null;
                    Ui.Find<CheckBox>(f, "showUnreachableCheckBox").Checked = true;
                    Select(f, "GV-2000");
                    Assert.Equal("Invalid on this interface", Row(f, "deviceListView", "IP Configuration"));
                    Ui.Find<Button>(f, "ipConfigurationButton").PerformClick();
                    // Once the new address is set, the node text carries it and the IP
                    // configuration turns Valid.
                    Assert.True(Ui.WaitFor(() => Node(f, "GV-2000 - 127.0.10.31") != null));
                    // Only waits: the assert on configuration below is what fails, with the text
                    // actually shown.
                    Ui.WaitFor(() => Row(f, "deviceListView", "IP Configuration") == "Valid");
                    configuration = Row(f, "deviceListView", "IP Configuration");
                    f.Close();
                });
                Assert.False(listedBefore);
                // Exactly one message over the whole run.
                Assert.Single(messages);
                Assert.Equal("Valid", configuration);
            }
            finally
            {
                // SetIPConfiguration keeps a forced address until the process ends, so GV-2000
                // gets back the address the other tests expect, whether or not this test passed.
                PvDeviceGEV.SetIPConfiguration("02:00:00:00:14:1e", "127.0.20.30", "255.255.255.0", "127.0.20.254");
            }
        }

        [Fact]
        public void SelectFromIPAddressFindsADeviceOrSaysItCouldNot()
        {
            using (var finder = new PvDeviceFinderForm())
            {
                // One address per opening of SelectFromIPForm: the first matches no device, the
                // second the Braverel protocol device.
                var addresses = new[] { "127.0.10.99", "127.0.10.40" };
                int asked = 0;
                var messages = Ui.Run(() => finder.ShowDialog(), f =>
                {
                    if (f is SelectFromIPForm)
                    {
                        Ui.Find<TextBox>(f, "ipAddressTextBox").Text = addresses[asked++];
                        Ui.Find<Button>(f, "okButton").PerformClick();
                        return;
                    }
                    Select(f, "Loopback");
                    Ui.Find<Button>(f, "selectFromIPAddressButton").PerformClick();
                    // A second press is needed because the first lookup finds nothing and leaves
                    // the finder open.
                    Ui.Find<Button>(f, "selectFromIPAddressButton").PerformClick();
                });
                // The failed lookup gives the only message; the successful one closes the finder
                // with OK.
                Assert.Equal(new[] { "Could not find device." }, messages);
                Assert.Equal(DialogResult.OK, finder.DialogResult);
                Assert.Equal("127.0.10.40", ((PvDeviceInfoBraverelProtocol)finder.Selected).IPAddress);
            }
        }

        [Fact]
        public void OkOnADeviceWithAnInvalidConfigurationWarns()
        {
            using (var finder = new PvDeviceFinderForm())
            {
                bool openAfterOk = false;
                DialogResult result = DialogResult.None;
                var messages = Ui.Run(() => result = finder.ShowDialog(), f =>
                {
                    // GV-2000 is listed only with unreachable devices shown.
                    Ui.Find<CheckBox>(f, "showUnreachableCheckBox").Checked = true;
                    Select(f, "GV-2000");
                    Ui.Find<Button>(f, "okButton").PerformClick();
                    // Looked at once the dialog's own loop has run on.
                    var later = new System.Windows.Forms.Timer { Interval = 300 };
                    // Disposing it in its first tick makes the timer fire once; it then checks the
                    // finder stayed open after the warning, and cancels it.
                    later.Tick += (s, e) =>
                    {
                        later.Dispose();
                        openAfterOk = f.Visible;
                        Ui.Find<Button>(f, "cancelButton").PerformClick();
                    };
                    later.Start();
                });
                Assert.Contains("does not have a valid IP configuration", messages.Single());
                Assert.True(openAfterOk);
                Assert.Equal(DialogResult.Cancel, result);
                // Cancel leaves no selection, even though GV-2000 was selected when OK was
                // pressed.
                Assert.Null(finder.Selected);
            }
        }
    }
}
