// Stand-in for the camera SDK's device discovery. No camera is on these machines: the interfaces
// and devices come from a plain text file (devices.txt beside this assembly, or the file that the
// PV_STUB_DEVICES environment variable names), read again on every Find. Nothing is sent on any
// network.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace PvDotNet
{
    public delegate void OnDeviceFoundHandler(PvInterface aInterface, PvDeviceInfo aDeviceInfo, ref bool aIgnore);

    public static class PvNetworkUtils
    {
        public static string IPDWORDToStr(uint aIP)
        {
            return string.Join(".", new[] { aIP >> 24, (aIP >> 16) & 0xFF, (aIP >> 8) & 0xFF, aIP & 0xFF });
        }

        /// <summary>Dotted text to the big-endian 32-bit value; malformed text throws.</summary>
        public static uint IPStrToDWORD(string aIP)
        {
            string[] parts = (aIP ?? "").Trim().Split('.');
            byte b;
            if (parts.Length != 4 || parts.Any(p => !byte.TryParse(p, NumberStyles.None, CultureInfo.InvariantCulture, out b)))
            {
                throw new PvException(PvResultCode.INVALID_PARAMETER, "Invalid IP address: " + aIP);
            }
            return parts.Aggregate(0u, (acc, p) => (acc << 8) | byte.Parse(p, CultureInfo.InvariantCulture));
        }

        public static string MACQuadToStr(long aMAC)
        {
            return string.Join(":", Enumerable.Range(0, 6).Select(i => ((aMAC >> (40 - 8 * i)) & 0xFF).ToString("x2")));
        }

        /// <summary>Six colon- or dash-separated hex bytes to the 48-bit value; malformed text throws.</summary>
        public static ulong MACStrToQuad(string aMAC)
        {
            string[] parts = (aMAC ?? "").Trim().Split(':', '-');
            byte b;
            if (parts.Length != 6 || parts.Any(p => p.Length != 2 || !byte.TryParse(p, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)))
            {
                throw new PvException(PvResultCode.INVALID_PARAMETER, "Invalid MAC address: " + aMAC);
            }
            return parts.Aggregate(0ul, (acc, p) => (acc << 8) | byte.Parse(p, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }
    }

    public class PvSystem
    {
        private List<PvInterface> mInterfaces;

        public PvSystem()
        {
            mInterfaces = DeviceFile.Load(false);
        }

        public event OnDeviceFoundHandler OnDeviceFound;

        public uint DetectionTimeout { get; set; } = 1000;
        /// <summary>With subnet broadcast, network devices outside their adapter's subnet do not answer.</summary>
        public bool SubnetBroadcastEnabled { get; set; }

        public uint InterfaceCount
        {
            get { return (uint)mInterfaces.Count; }
        }

        /// <summary>Null past the end.</summary>
        public PvInterface GetInterface(uint aIndex)
        {
            List<PvInterface> interfaces = mInterfaces;
            return aIndex < interfaces.Count ? interfaces[(int)aIndex] : null;
        }

        /// <summary>Waits out the detection timeout, as a discovery pass does, then reports each device found.</summary>
        public PvResult Find()
        {
            Thread.Sleep((int)DetectionTimeout);
            mInterfaces = DeviceFile.Load(SubnetBroadcastEnabled);
            foreach (PvInterface iface in mInterfaces)
            {
                foreach (PvDeviceInfo info in iface.Devices)
                {
                    bool ignore = false;
                    // The handler's aIgnore is read by nothing here, so a device it marks to
                    // ignore stays listed under its interface, whereas in the SDK setting it
                    // leaves the device out.
                    OnDeviceFound?.Invoke(iface, info, ref ignore);
                }
            }
            return new PvResult(PvResultCode.OK);
        }

        /// <summary>Finds a network device by its IP address; aDeviceInfo is null when none has it.</summary>
        public PvResult FindDevice(string aIPAddress, out PvDeviceInfo aDeviceInfo)
        {
            aDeviceInfo = DeviceFile.DeviceAt(aIPAddress);
            return new PvResult(aDeviceInfo != null ? PvResultCode.OK : PvResultCode.NOT_FOUND);
        }
    }

    public abstract class PvInterface
    {
        internal List<PvDeviceInfo> Devices = new List<PvDeviceInfo>();

        public abstract PvInterfaceType Type { get; }
        public string UniqueID { get; internal set; }
        public string DisplayID { get; internal set; }

        public uint DeviceCount
        {
            get { return (uint)Devices.Count; }
        }

        public PvDeviceInfo GetDeviceInfo(uint aIndex)
        {
            return Devices[(int)aIndex];
        }
    }

    public class PvNetworkAdapter : PvInterface
    {
        internal List<string> IPAddresses = new List<string>();
        internal List<string> SubnetMasks = new List<string>();

        public override PvInterfaceType Type { get { return PvInterfaceType.PvInterfaceTypeGEV; } }
        public string MACAddress { get; internal set; }
        public string Description { get; internal set; }
        public string DefaultGateway { get; internal set; }
        public bool IsBraverelDriverInstalled { get; internal set; }

        public uint IPAddressCount
        {
            get { return (uint)IPAddresses.Count; }
        }

        public string GetIPAddress(uint aIndex)
        {
            return IPAddresses[(int)aIndex];
        }

        public string GetSubnetMask(uint aIndex)
        {
            return SubnetMasks[(int)aIndex];
        }

        /// <summary>An address is valid on this adapter when it is set and lies in one of its subnets.</summary>
        internal bool Fits(string aIP)
        {
            uint ip = PvNetworkUtils.IPStrToDWORD(aIP);
            for (int i = 0; i < IPAddresses.Count; i++)
            {
                uint mask = PvNetworkUtils.IPStrToDWORD(SubnetMasks[i]);
                if (ip != 0 && (ip & mask) == (PvNetworkUtils.IPStrToDWORD(IPAddresses[i]) & mask))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class PvUSBHostController : PvInterface
    {
        public override PvInterfaceType Type { get { return PvInterfaceType.PvInterfaceTypeU3V; } }
        public uint VendorID { get; internal set; }
        public uint DeviceID { get; internal set; }
        public uint SubsystemID { get; internal set; }
        public uint Revision { get; internal set; }
        public PvUSBSpeed Speed { get; internal set; }
    }

    public abstract class PvDeviceInfo
    {
        public abstract PvDeviceInfoType Type { get; }
        public string UniqueID { get; internal set; }
        public string DisplayID { get; internal set; }
        public bool IsConfigurationValid { get; internal set; }
        public bool IsLicenseValid { get; internal set; }
        public string VendorName { get; internal set; }
        public string ModelName { get; internal set; }
        public string Version { get; internal set; }
        public string ManufacturerInfo { get; internal set; }
        public string SerialNumber { get; internal set; }
        public string UserDefinedName { get; internal set; }
        internal string[] Fields;
    }

    public class PvDeviceInfoGEV : PvDeviceInfo
    {
        public override PvDeviceInfoType Type { get { return PvDeviceInfoType.PvDeviceInfoTypeGEV; } }
        public string MACAddress { get; internal set; }
        public string IPAddress { get; internal set; }
        public string SubnetMask { get; internal set; }
        public string DefaultGateway { get; internal set; }
        public PvDeviceClass Class { get; internal set; }
        public uint GEVVersion { get; internal set; }
        public string IPConfigOptionsString { get; internal set; }
        public string IPConfigCurrentString { get; internal set; }
    }

    public class PvDeviceInfoBraverelProtocol : PvDeviceInfo
    {
        public override PvDeviceInfoType Type { get { return PvDeviceInfoType.PvDeviceInfoTypeBraverelProtocol; } }
        public string MACAddress { get; internal set; }
        public string IPAddress { get; internal set; }
        public string SubnetMask { get; internal set; }
        public string DefaultGateway { get; internal set; }
        public uint DeviceID { get; internal set; }
        public uint ModuleID { get; internal set; }
        public uint SubID { get; internal set; }
        public uint VendorID { get; internal set; }
        public uint SoftwareMajor { get; internal set; }
        public uint SoftwareMinor { get; internal set; }
    }

    public class PvDeviceInfoU3V : PvDeviceInfo
    {
        public override PvDeviceInfoType Type { get { return PvDeviceInfoType.PvDeviceInfoTypeU3V; } }
        public string DeviceGUID { get; internal set; }
        public string FamilyName { get; internal set; }
        public string U3VSerialNumber { get; internal set; }
        public uint GenCPVersion { get; internal set; }
        public uint U3VVersion { get; internal set; }
        public uint MaxPower { get; internal set; }
        public PvUSBSpeed Speed { get; internal set; }
        public bool IsLowSpeedSupported { get; internal set; }
        public bool IsFullSpeedSupported { get; internal set; }
        public bool IsHighSpeedSupported { get; internal set; }
        public bool IsSuperSpeedSupported { get; internal set; }
        public bool IsBraverelDriverInstalled { get; internal set; }
    }

    public class PvDeviceInfoUSB : PvDeviceInfo
    {
        public override PvDeviceInfoType Type { get { return PvDeviceInfoType.PvDeviceInfoTypeUSB; } }
        public PvUSBStatus Status { get; internal set; }
    }

    /// <summary>Stand-in for a GigE Vision device's network-level calls.</summary>
    public static class PvDeviceGEV
    {
        /// <summary>The access state that the devices file gives the device at this address.</summary>
        public static PvResult GetAccessType(string aIPAddress, ref PvAccessType aAccessType)
        {
            PvDeviceInfo info = DeviceFile.DeviceAt(aIPAddress);
            aAccessType = info != null ? DeviceFile.AccessOf(info) : PvAccessType.eAccessUnknown;
            return new PvResult(info != null ? PvResultCode.OK : PvResultCode.NOT_FOUND);
        }

        /// <summary>
        /// Sets the IP configuration of the network device with this MAC address, as later Finds
        /// report it (held until the process ends, as a device holds a forced address until it is
        /// power cycled).
        /// </summary>
        public static PvResult SetIPConfiguration(string aMACAddress, string aIP, string aSubnetMask, string aGateway)
        {
            try
            {
                // Each address must be well formed, and the device must be one the file holds.
                string[] config = new[] { aIP, aSubnetMask, aGateway }.Select(a => PvNetworkUtils.IPDWORDToStr(PvNetworkUtils.IPStrToDWORD(a))).ToArray();
                if (!DeviceFile.Devices().Any(d => d.UniqueID == aMACAddress))
                {
                    return new PvResult(PvResultCode.NOT_FOUND, "No device with MAC address " + aMACAddress);
                }
                lock (DeviceFile.ForcedIP)
                {
                    DeviceFile.ForcedIP[aMACAddress] = config;
                }
                return new PvResult(PvResultCode.OK);
            }
            catch (PvException ex)
            {
                return ex.Result;
            }
        }
    }
}
