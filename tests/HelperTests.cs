/*
 * Checks the small GUI helpers: frame pacing, combo item text, the camera bridge's reset,
 * attribute colours, trimming of source prefixes from messages and lookup of a property by name.
 * Test parallelization is turned off for the whole assembly, so these tests never run alongside
 * the ones that set an environment variable or show forms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using PvDotNet;
using PvGUIDotNet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PvGUIDotNet.Tests
{
    public class HelperTests
    {
        [Fact]
        public void FPSStabilizerShowsTheFirstFrameThenWaitsForTheInterval()
        {
            // A new stabilizer accepts its first frame at once and refuses a second call made
            // straight after it. The test expects a 110 ms sleep to be long enough for a rate of
            // 10.
            var stabilizer = new FPSStabilizer();
            Assert.True(stabilizer.IsTimeToDisplay(10));
            Assert.False(stabilizer.IsTimeToDisplay(10));
            Thread.Sleep(110);
            Assert.True(stabilizer.IsTimeToDisplay(10));

            // After Reset the next call is accepted at once, as a first frame would be.
            stabilizer.Reset();
            Assert.True(stabilizer.IsTimeToDisplay(10));
        }

        [Fact]
        public void IntComboItemTextCombinesValueAndSuffix()
        {
            // A value alone gives its digits, and a suffix is joined after one space. With true as
            // the third argument only the text is shown and the value stays out of it.
            Assert.Equal("9600", new IntComboItem(9600).ToString());
            Assert.Equal("9600 bps", new IntComboItem(9600, "bps").ToString());
            Assert.Equal("Auto", new IntComboItem(0, "Auto", true).ToString());
            Assert.Equal(9600u, new IntComboItem(9600, "bps").Value);
        }

        [Fact]
        public void CameraBridgeResetClearsEverythingEvenWhenDisconnectThrows()
        {
            // Every string and both lists start filled, so that each field Reset clears can be
            // seen.
            var bridge = new CameraBridge { SelectedTemplate = "T", SelectedXMLID = "X", Path = "P", CameraID = "C", Status = "S" };
            bridge.Templates.Add("T");
            bridge.XMLIDs.Add("X");
            bridge.Reset();
            Assert.Empty(bridge.Templates);
            Assert.Empty(bridge.XMLIDs);
            Assert.Equal(new[] { "", "", "", "", "" }, new[] { bridge.SelectedTemplate, bridge.SelectedXMLID, bridge.Path, bridge.CameraID, bridge.Status });
        }

        [Fact]
        public void AttributePairTextTurnsWhiteOnlyOnKnownRed()
        {
            // Color equality in System.Drawing also compares whether a colour is named, so only
            // Color.Red turns the text white. FromArgb(255, 0, 0) has the same ARGB value but
            // keeps black text.
            Assert.Equal(Color.White, new AttributePair("IP", "0.0.0.0", Color.Red).ForeColor);
            Assert.Equal(Color.Black, new AttributePair("IP", "0.0.0.0", Color.FromArgb(255, 0, 0)).ForeColor);
            Assert.Equal(Color.Black, new AttributePair("Mask", "0.0.0.0", Color.Yellow).ForeColor);
            Assert.Equal("True", new AttributePair("Valid", true, Color.White).mValue);
        }

        [Fact]
        public void TrimFilenameDropsTheSourcePrefixOnly()
        {
            // Only a leading "file:line " prefix that has text after it is removed. Text with no
            // prefix, or a prefix with nothing after it, comes back unchanged.
            Assert.Equal("Timeout reached", Utils.TrimFilename("PvDevice.cpp:123 Timeout reached"));
            Assert.Equal("No prefix here", Utils.TrimFilename("No prefix here"));
            Assert.Equal("PvDevice.cpp:123 ", Utils.TrimFilename("PvDevice.cpp:123 "));
        }

        [Fact]
        public void GetPropertyReturnsTheFirstExactMatchOrNull()
        {
            // The match is case-sensitive, so "port" is passed over. Of the two "Port" entries the
            // earlier one is returned, and Assert.Same checks that by reference.
            var first = new PvProperty("Port");
            var list = new List<PvProperty> { new PvProperty("port"), first, new PvProperty("Port") };
            Assert.Same(first, Utils.GetProperty(list, "Port"));
            Assert.Null(Utils.GetProperty(list, "Baud"));
        }
    }
}
