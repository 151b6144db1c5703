// Stand-in for the camera SDK: reads the stand-in interfaces and devices from the devices file
// (format at the top of devices.txt).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PvDotNet
{
    internal static class DeviceFile
    {
        /// <summary>IP, subnet mask and gateway set by MAC address through PvDeviceGEV.SetIPConfiguration.</summary>
        internal static readonly Dictionary<string, string[]> ForcedIP = new Dictionary<string, string[]>();

        internal static string PathOf(string aFileName, string aVariable)
        {
            string path = aVariable != null ? Environment.GetEnvironmentVariable(aVariable) : null;
            return !string.IsNullOrEmpty(path) ? path : Path.Combine(Path.GetDirectoryName(typeof(DeviceFile).Assembly.Location), aFileName);
        }

        /// <summary>Reads the interfaces and the devices under them; with aSubnetOnly, network devices outside their adapter's subnets are left out.</summary>
        internal static List<PvInterface> Load(bool aSubnetOnly)
        {
            var interfaces = new List<PvInterface>();
            // Devices come from this text file, read afresh on each call, rather than from the
            // network and USB discovery that the SDK performs; the PV_STUB_DEVICES environment
            // variable can name another file.
            string[] lines = File.ReadAllLines(PathOf("devices.txt", "PV_STUB_DEVICES"));
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] f = line.Split('|').Select(s => s.Trim()).ToArray();
                try
                {
                    if (f[0] == "adapter" || f[0] == "usbhost")
                    {
                        interfaces.Add(ParseInterface(f));
                        continue;
                    }
                    PvInterface iface = interfaces.Last();
                    PvDeviceInfo info = ParseDevice(f, iface as PvNetworkAdapter);
                    if (!aSubnetOnly || info.IsConfigurationValid || IPOf(info) == null)
                    {
                        iface.Devices.Add(info);
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("devices file, line " + (n + 1) + " skipped: " + ex.Message);
                }
            }
            return interfaces;
        }

        /// <summary>Every device that the file holds, whatever its subnet.</summary>
        internal static IEnumerable<PvDeviceInfo> Devices()
        {
            return Load(false).SelectMany(i => i.Devices);
        }

        private static PvInterface ParseInterface(string[] f)
        {
            if (f[0] == "adapter")
            {
                // adapter|MAC|description|ip/mask[,ip/mask...]|gateway|driver installed
                var adapter = new PvNetworkAdapter { UniqueID = f[1], MACAddress = f[1], DisplayID = f[2], Description = f[2], DefaultGateway = f[4], IsBraverelDriverInstalled = Yes(f[5]) };
                foreach (string pair in f[3].Split(','))
                {
                    string[] ipMask = pair.Split('/');
                    adapter.IPAddresses.Add(ipMask[0].Trim());
                    adapter.SubnetMasks.Add(ipMask[1].Trim());
                }
                return adapter;
            }
            // usbhost|id|description|vendor id|device id|subsystem id|revision|speed
            return new PvUSBHostController { UniqueID = f[1], DisplayID = f[2], VendorID = Number(f[3]), DeviceID = Number(f[4]), SubsystemID = Number(f[5]), Revision = Number(f[6]), Speed = Speed(f[7]) };
        }

        private static PvDeviceInfo ParseDevice(string[] f, PvNetworkAdapter aAdapter)
        {
            // An address set through PvDeviceGEV.SetIPConfiguration is kept in ForcedIP by MAC
            // address and replaces the file's address, mask and gateway on every later read, where
            // the SDK sends the new configuration to the device itself.
            string[] ip = f.Length > 4 && ForcedIP.ContainsKey(f[1]) ? ForcedIP[f[1]] : f.Skip(2).Take(3).ToArray();
            switch (f[0])
            {
                case "gev":
                    // gev|MAC|ip|mask|gateway|vendor|model|version|serial|user name|manufacturer info|class|GEV version|license valid|IP config options|current IP config|access
                    return new PvDeviceInfoGEV
                    {
                        Fields = f, UniqueID = f[1], MACAddress = f[1], IPAddress = ip[0], SubnetMask = ip[1], DefaultGateway = ip[2],
                        DisplayID = f[6] + " - " + ip[0], IsConfigurationValid = aAdapter.Fits(ip[0]),
                        VendorName = f[5], ModelName = f[6], Version = f[7], SerialNumber = f[8], UserDefinedName = f[9], ManufacturerInfo = f[10],
                        Class = (PvDeviceClass)Enum.Parse(typeof(PvDeviceClass), "eDeviceClass" + f[11]), GEVVersion = Version(f[12]),
                        IsLicenseValid = Yes(f[13]), IPConfigOptionsString = f[14], IPConfigCurrentString = f[15]
                    };
                case "braverel":
                    // braverel|MAC|ip|mask|gateway|name|device id|module id|sub id|vendor id|software major|software minor|access
                    return new PvDeviceInfoBraverelProtocol
                    {
                        Fields = f, UniqueID = f[1], MACAddress = f[1], IPAddress = ip[0], SubnetMask = ip[1], DefaultGateway = ip[2],
                        DisplayID = f[5] + " - " + ip[0], IsConfigurationValid = aAdapter.Fits(ip[0]),
                        DeviceID = Number(f[6]), ModuleID = Number(f[7]), SubID = Number(f[8]), VendorID = Number(f[9]), SoftwareMajor = Number(f[10]), SoftwareMinor = Number(f[11])
                    };
                case "u3v":
                    // u3v|GUID|vendor|model|version|serial|user name|manufacturer info|family|U3V serial|GenCP version|U3V version|max power (mA)|speed|supported speeds|driver installed|license valid|configuration valid
                    return new PvDeviceInfoU3V
                    {
                        Fields = f, UniqueID = f[1], DeviceGUID = f[1], DisplayID = f[3] + " - " + f[5],
                        VendorName = f[2], ModelName = f[3], Version = f[4], SerialNumber = f[5], UserDefinedName = f[6], ManufacturerInfo = f[7],
                        FamilyName = f[8], U3VSerialNumber = f[9], GenCPVersion = Version(f[10]), U3VVersion = Version(f[11]), MaxPower = Number(f[12]), Speed = Speed(f[13]),
                        IsLowSpeedSupported = f[14].Contains("Low"), IsFullSpeedSupported = f[14].Contains("Full"),
                        IsHighSpeedSupported = f[14].Contains("High"), IsSuperSpeedSupported = f[14].Contains("Super"),
                        IsBraverelDriverInstalled = Yes(f[15]), IsLicenseValid = Yes(f[16]), IsConfigurationValid = Yes(f[17])
                    };
                case "usb":
                    // usb|id|description|status
                    return new PvDeviceInfoUSB { Fields = f, UniqueID = f[1], DisplayID = f[2], IsConfigurationValid = true, Status = (PvUSBStatus)Enum.Parse(typeof(PvUSBStatus), "eUSBStatus" + f[3]) };
            }
            throw new FormatException("unknown kind '" + f[0] + "'");
        }

        /// <summary>The network device that the file gives this IP address; null when none has it.</summary>
        internal static PvDeviceInfo DeviceAt(string aIPAddress)
        {
            return Devices().FirstOrDefault(d => IPOf(d) == aIPAddress);
        }

        /// <summary>The IP address of a network device; null for a USB one.</summary>
        internal static string IPOf(PvDeviceInfo aInfo)
        {
            return (aInfo as PvDeviceInfoGEV)?.IPAddress ?? (aInfo as PvDeviceInfoBraverelProtocol)?.IPAddress;
        }

        internal static PvAccessType AccessOf(PvDeviceInfo aInfo)
        {
            return (PvAccessType)Enum.Parse(typeof(PvAccessType), "eAccess" + aInfo.Fields.Last());
        }

        private static bool Yes(string aText)
        {
            return aText == "yes";
        }

        private static uint Number(string aText)
        {
            return aText.StartsWith("0x") ? uint.Parse(aText.Substring(2), NumberStyles.HexNumber) : uint.Parse(aText, CultureInfo.InvariantCulture);
        }

        /// <summary>"major.minor" to major in the upper 16 bits and minor in the lower.</summary>
        private static uint Version(string aText)
        {
            string[] parts = aText.Split('.');
            return (Number(parts[0]) << 16) | Number(parts[1]);
        }

        private static PvUSBSpeed Speed(string aText)
        {
            return (PvUSBSpeed)Enum.Parse(typeof(PvUSBSpeed), "eUSBSpeed" + aText);
        }
    }
}
