using System;
using System.Collections.Generic;
using System.Drawing;
using PvDotNet;
using PvGUIDotNet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PvGUIDotNet.Tests
{
    public class HelperTests
    {
        [Fact]
        public void TrimFilenameDropsTheSourcePrefixOnly()
        {
            Assert.Equal("Timeout reached", Utils.TrimFilename("PvDevice.cpp:123 Timeout reached"));
            Assert.Equal("No prefix here", Utils.TrimFilename("No prefix here"));
            Assert.Equal("PvDevice.cpp:123 ", Utils.TrimFilename("PvDevice.cpp:123 "));
        }
    }
}
