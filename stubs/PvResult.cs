// Stand-in for the camera SDK: results, exceptions and the SDK's enumerations, called members only.
using System;

namespace PvDotNet
{
    public enum PvResultCode { OK, NOT_FOUND, NOT_AVAILABLE, ACCESS_DENIED, INVALID_PARAMETER, INVALID_PIXEL_TYPE }

    public class PvResult
    {
        public PvResult(PvResultCode aCode, string aDescription = "")
        {
            Code = aCode;
            Description = aDescription.Length > 0 ? aDescription : aCode.ToString();
        }

        public PvResultCode Code { get; private set; }
        public string Description { get; private set; }
        public bool IsOK { get { return Code == PvResultCode.OK; } }
        public override string ToString() { return Description; }
    }

    public class PvException : Exception
    {
        public PvException(PvResultCode aCode, string aDescription)
            : base(aDescription)
        {
            Result = new PvResult(aCode, aDescription);
        }

        public PvResult Result { get; private set; }
    }

    public enum PvInterfaceType { PvInterfaceTypeGEV, PvInterfaceTypeU3V }
    public enum PvDeviceInfoType { PvDeviceInfoTypeGEV, PvDeviceInfoTypeBraverelProtocol, PvDeviceInfoTypeU3V, PvDeviceInfoTypeUSB }
    public enum PvDeviceClass { eDeviceClassUnknown, eDeviceClassTransmitter, eDeviceClassReceiver, eDeviceClassTransceiver, eDeviceClassPeripheral }
    public enum PvAccessType { eAccessUnknown, eAccessOpen, eAccessControl, eAccessReadOnly, eAccessExclusive }
    public enum PvUSBSpeed { eUSBSpeedUnknown, eUSBSpeedLow, eUSBSpeedFull, eUSBSpeedHigh, eUSBSpeedSuper }
    public enum PvUSBStatus
    {
        eUSBStatusUnknown, eUSBStatusPoint, eUSBStatusFailEnumeration, eUSBStatusGeneralFailure, eUSBStatusOvercurrent,
        eUSBStatusNotEnoughPower, eUSBStatusNotEnoughBandwidth, eUSBStatusHubNestedTooDeeply, eUSBStatusLegacyHub,
        eUSBStatusEnumerating, eUSBStatusReset
    }
    public enum PvPixelType { Mono8, RGB8, BGR8, RGBa8, BGRa8, Mono16 }
    public enum PvCameraBridgeType { PvCameraBridgeTypeCameraLink, PvCameraBridgeTypeSerial }
    public enum PvDeviceSerial { PvDeviceSerial0, PvDeviceSerial1, PvDeviceSerialBulk0 }

    /// <summary>Stand-in: a camera bridge with no link to a real serial camera.</summary>
    public class PvCameraBridge
    {
        /// <summary>
        /// Disconnect does nothing here and always returns OK, while the SDK's PvCameraBridge ends
        /// its link to the serial camera.
        /// </summary>
        public PvResult Disconnect()
        {
            return new PvResult(PvResultCode.OK);
        }
    }

    /// <summary>Stand-in: a named property.</summary>
    public class PvProperty
    {
        public PvProperty(string aName)
        {
            Name = aName;
        }

        public string Name { get; private set; }
    }
}
