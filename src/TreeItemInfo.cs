/*
 * Builds the data behind each node of a tree of interfaces and devices found by a PvSystem scan.
 * Each item holds the node text, an image number, a unique ID, its TreeNode, and a list of named
 * attribute rows, some with a background colour. Static Create methods choose a concrete subclass
 * from the SDK object's type, and static GetIndex methods build a string key for the item. Update
 * copies the IDs and then calls the subclass's UpdateAttributes and then UpdateImage; device items
 * also stamp the current time. GEV items put off a network access-type query until FinalizeUpdate,
 * which rewrites one attribute row. Network adapter items compare subnets across every adapter in
 * the system to flag subnets that are shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PvDotNet;
using System.Drawing;

namespace PvGUIDotNet
{
    /// <summary>
    /// Base for all tree items. IsDevice and IsInterface both return false here and are overridden
    /// in the subclasses, so callers can tell the kinds apart without type tests.
    /// </summary>
    internal class TreeItemInfo
    {
        // The text shown against a node.
        private string mDisplayID = "";

        // The image number used for the display of a specific node.
        private int mImage = 0;

        // The unique ID allows us to identify that a device has changed between rescans, for example.
        private string mUniqueID = "";

        // The TreeNode associated with this item.
        private TreeNode mNode = null;
        public virtual Boolean IsDevice
        {
            get { return false; }
        }

        public virtual Boolean IsInterface
        {
            get { return false; }
        }

        public string DisplayID
        {
            get { return mDisplayID; }
            set { mDisplayID = value; }
        }

        public string UniqueID
        {
            get { return mUniqueID; }
            set { mUniqueID = value; }
        }

        public TreeNode Node
        {
            get { return mNode; }
            set { mNode = value; }
        }

        public int Image
        {
            get { return mImage; }
            set { mImage = value; }
        }
        // A list of attributes used for devices and network adapters               
        private List<AttributePair> mAttributes = new List<AttributePair>();
        /// <summary>
        /// Only a getter is exposed, but the list itself can be changed. Subclasses clear and
        /// refill this same list on each update, so anyone holding the reference sees the new rows.
        /// </summary>
        public List<AttributePair> Attributes
        {
            get { return mAttributes; }
        }
    }

    internal abstract class TreeItemInfoInterface : TreeItemInfo
    {
        public override Boolean IsInterface
        {
            get { return true; }
        }

        public static TreeItemInfoInterface Create(PvInterface aInterface)
        {
            // Any interface whose Type is not GEV gets a USB host controller item, whatever its
            // actual kind.
            if (aInterface.Type == PvInterfaceType.PvInterfaceTypeGEV)
            {
                return new TreeItemInfoNetworkAdapter();
            }
            return new TreeItemInfoUSBHostController();
        }

        /// <summary>
        /// Chooses the key by runtime type. A network adapter is keyed by its MAC. Anything else
        /// goes through an `as` cast, so an interface that is neither kind arrives as null and
        /// leaves aIndex unchanged.
        /// </summary>
        public static void GetIndex(PvInterface aInterface, ref string aIndex)
        {
            if (aInterface is PvNetworkAdapter)
            {
                TreeItemInfoNetworkAdapter.GetIndex((PvNetworkAdapter)aInterface, ref aIndex);
            }
            else
            {
                TreeItemInfoUSBHostController.GetIndex(aInterface as PvUSBHostController, ref aIndex);
            }
        }

        /// <summary>
        /// IDs are set first, then attributes, then the image. Both subclass steps receive the
        /// whole system so the adapter subclass can scan every interface.
        /// </summary>
        public void Update(PvSystem aSystem, PvInterface aInterface)
        {
            DisplayID = aInterface.DisplayID;
            UniqueID = aInterface.UniqueID;
            UpdateAttributes(aSystem, aInterface);
            UpdateImage(aSystem, aInterface);
        }

        protected abstract void UpdateAttributes(PvSystem aSystem, PvInterface aInterface);

        protected abstract void UpdateImage(PvSystem aSystem, PvInterface aInterface);
    }

    internal abstract class TreeItemInfoDevice : TreeItemInfo
    {
        /// <summary>
        /// Fixed at construction. Each subclass's UpdateImage reads it to pick its disabled image.
        /// </summary>
        private Boolean mSelectable;
        private PvDeviceInfoType mType;
        // When the device was last reported, in ticks, so that devices no longer found age out.
        private long mLastTimestamp;

        public TreeItemInfoDevice(Boolean aSelectable)
        {
            mSelectable = aSelectable;
        }

        public override Boolean IsDevice
        {
            get { return true; }
        }

        public Boolean Selectable
        {
            get { return mSelectable; }
        }

        /// <summary>
        /// Left false until a subclass's UpdateAttributes sets it.
        /// </summary>
        public Boolean IsReachable { get; protected set; }

        public PvDeviceInfoType Type
        {
            get { return mType; }
        }

        public long LastTimestamp
        {
            get { return mLastTimestamp; }
        }

        // The index of the interface the device was found under, as a key of the interface map.
        public string InterfaceIndex { get; set; }

        /// <summary>
        /// Plain USB devices are never selectable, as the dialog's OK button treats them.
        /// </summary>
        public static TreeItemInfoDevice Create(PvDeviceInfo aDeviceInfo, Boolean aGEVSelectable, Boolean aU3VSelectable, Boolean aBraverelProtocolSelectable)
        {
            // GEV, protocol and U3V devices each take their own selectability flag. Every other
            // type, USB included, falls to the default and is built with false.
            switch (aDeviceInfo.Type)
            {
                case PvDeviceInfoType.PvDeviceInfoTypeGEV:
                    return new TreeItemInfoGEV(aGEVSelectable);
                case PvDeviceInfoType.PvDeviceInfoTypeBraverelProtocol:
                    return new TreeItemInfoBraverelProtocol(aBraverelProtocolSelectable);
                case PvDeviceInfoType.PvDeviceInfoTypeU3V:
                    return new TreeItemInfoU3V(aU3VSelectable);
                default:
                    return new TreeItemInfoUSB(false);
            }
        }

        /// <summary>
        /// All four typed GetIndex methods are called in turn. The `as` casts hand null to every
        /// one but the matching type, and each typed method writes only when its argument is not
        /// null, so only the matching one sets aIndex. For example, a GEV device ends with the
        /// interface UniqueID followed by its MAC.
        /// </summary>
        public static void GetIndex(PvInterface aInterface, PvDeviceInfo aDeviceInfo, ref string aIndex)
        {
            TreeItemInfoGEV.GetIndex(aInterface, aDeviceInfo as PvDeviceInfoGEV, ref aIndex);
            TreeItemInfoBraverelProtocol.GetIndex(aInterface, aDeviceInfo as PvDeviceInfoBraverelProtocol, ref aIndex);
            TreeItemInfoU3V.GetIndex(aInterface, aDeviceInfo as PvDeviceInfoU3V, ref aIndex);
            TreeItemInfoUSB.GetIndex(aInterface, aDeviceInfo as PvDeviceInfoUSB, ref aIndex);
        }

        /// <summary>
        /// mType is set before UpdateAttributes runs. The timestamp is taken from
        /// DateTime.Now.Ticks, in 100-nanosecond units, on every call.
        /// </summary>
        public void Update(PvInterface aInterface, PvDeviceInfo aDeviceInfo)
        {
            mType = aDeviceInfo.Type;
            DisplayID = aDeviceInfo.DisplayID;
            UniqueID = aDeviceInfo.UniqueID;
            mLastTimestamp = DateTime.Now.Ticks;
            UpdateAttributes(aInterface, aDeviceInfo);
            UpdateImage(aDeviceInfo);
        }

        /// <summary>
        /// Does nothing by default. GEV items override it to run a slower per-device query after
        /// Update has finished.
        /// </summary>
        public virtual void FinalizeUpdate()
        {
        }

        protected abstract void UpdateAttributes(PvInterface aInterface, PvDeviceInfo aDeviceInfo);

        protected abstract void UpdateImage(PvDeviceInfo aDeviceInfo);
    }
    
    internal class TreeItemInfoGEV : TreeItemInfoDevice
    {
        /// <summary>
        /// Holds the device IP only while its configuration is valid and is empty otherwise.
        /// FinalizeUpdate treats empty as the signal to skip its query.
        /// </summary>
        private string mIPAddress = "";
        /// <summary>
        /// Reset by each UpdateAttributes and set by FinalizeUpdate, so the access query runs at
        /// most once per update.
        /// </summary>
        private bool mFinalized = false;
        public TreeItemInfoGEV(Boolean aSelectable)
            : base(aSelectable)
        {
        }

        /// <summary>
        /// The two parts are joined with no separator. An interface UniqueID "X" and MAC "00:11"
        /// give "X00:11".
        /// </summary>
        public static void GetIndex(PvInterface aInterface, PvDeviceInfoGEV aDeviceInfo, ref string aIndex)
        {
            if (aDeviceInfo != null)
            {
                aIndex = aInterface.UniqueID;
                aIndex += aDeviceInfo.MACAddress;
            }
        }

        protected override void UpdateAttributes(PvInterface aInterface, PvDeviceInfo aDeviceInfo)
        {
            PvDeviceInfoGEV aDeviceInfoGEV = aDeviceInfo as PvDeviceInfoGEV;
            PvNetworkAdapter aNetworkAdapter = aInterface as PvNetworkAdapter;
            // Returns before Attributes.Clear, so the earlier rows, IsReachable and mFinalized all
            // stay as they were when either object is not the expected subtype.
            if (aDeviceInfoGEV == null || aNetworkAdapter == null)
                return;

            if (aDeviceInfoGEV.IsConfigurationValid == true)
                mIPAddress = aDeviceInfoGEV.IPAddress;
            else
                mIPAddress = "";

            DisplayID = aDeviceInfoGEV.DisplayID;
            UniqueID = aDeviceInfoGEV.UniqueID;
      
            string aDeviceClass;
            switch (aDeviceInfoGEV.Class)
            {
                case PvDeviceClass.eDeviceClassTransmitter:
                    aDeviceClass = "Transmitter";
                    break;
                case PvDeviceClass.eDeviceClassReceiver:
                    aDeviceClass = "Receiver";
                    break;
                case PvDeviceClass.eDeviceClassTransceiver:
                    aDeviceClass = "Transceiver";
                    break;
                case PvDeviceClass.eDeviceClassPeripheral:
                    aDeviceClass = "Peripheral";
                    break;
                case PvDeviceClass.eDeviceClassUnknown:
                default:
                    aDeviceClass = "Unknown";
                    break;
            }

            // The upper 16 bits give the major number and the lower 16 bits the minor. 0x00020001
            // becomes "2.1".
            string aProtocolVersion = ((aDeviceInfoGEV.GEVVersion >> 16)).ToString() + "." + ((aDeviceInfoGEV.GEVVersion) & 0xFFFF).ToString();
            string aIPConfiguration = aDeviceInfoGEV.IsConfigurationValid == true ? "Valid" : aDeviceInfoGEV.IPAddress == "0.0.0.0" ? "Invalid" : "Invalid on this interface";
            string aReceiverLicenseStatus = aDeviceInfoGEV.IsLicenseValid == true ? "Valid" : "Invalid";

            Attributes.Clear();

            Attributes.Add(new AttributePair("MAC", aDeviceInfoGEV.MACAddress));
            Attributes.Add(new AttributePair("IP", aDeviceInfoGEV.IPAddress, aDeviceInfoGEV.IPAddress != "0.0.0.0" ? Color.White : Color.Yellow));
            // Yellow unless the device mask is non-zero and equals one of the adapter's own masks.
            Attributes.Add(new AttributePair("Subnet Mask", aDeviceInfoGEV.SubnetMask, IsSubnetMaskValid(aNetworkAdapter,aDeviceInfoGEV) ? Color.White : Color.Yellow));
            Attributes.Add(new AttributePair("Default Gateway", aDeviceInfoGEV.DefaultGateway));
            Attributes.Add(new AttributePair("Vendor", aDeviceInfoGEV.VendorName));
            Attributes.Add(new AttributePair("Model", aDeviceInfoGEV.ModelName));
            // FinalizeUpdate later finds this row by the exact name "Access Status" and replaces
            // its value and colour, so the two strings must match.
            Attributes.Add(new AttributePair("Access Status", "Unknown"));
            Attributes.Add(new AttributePair("Manufacturer Info", aDeviceInfoGEV.ManufacturerInfo));
            Attributes.Add(new AttributePair("Version", aDeviceInfoGEV.Version));
            Attributes.Add(new AttributePair("Serial Number", aDeviceInfoGEV.SerialNumber));
            Attributes.Add(new AttributePair("User Defined Name", aDeviceInfoGEV.UserDefinedName));
            Attributes.Add(new AttributePair("Protocol Version", aProtocolVersion));
            Attributes.Add(new AttributePair("IP Configuration", aIPConfiguration, aDeviceInfoGEV.IsConfigurationValid ? Color.White : Color.Red));
            Attributes.Add(new AttributePair("Receiver License", aReceiverLicenseStatus, aDeviceInfoGEV.IsLicenseValid ? Color.White : Color.Red));
            Attributes.Add(new AttributePair("Device Class", aDeviceClass));
            Attributes.Add(new AttributePair("IP Config Options", aDeviceInfoGEV.IPConfigOptionsString));
            Attributes.Add(new AttributePair("Current IP Config", aDeviceInfoGEV.IPConfigCurrentString));

            // Reachability here follows IsConfigurationValid alone.
            IsReachable = aDeviceInfoGEV.IsConfigurationValid;

            mFinalized = false;
            
        }

        /// <summary>
        /// A non-selectable device always shows the disabled image. Otherwise the image is good or
        /// bad according to IsConfigurationValid.
        /// </summary>
        protected override void UpdateImage(PvDeviceInfo aDeviceInfo)
        {
            if (Selectable == false)
            {
                Image = PvDeviceFinderForm.IMG_GEV_DISABLED;
                return;
            }
                 
            Image = aDeviceInfo.IsConfigurationValid == true ? PvDeviceFinderForm.IMG_GEV : PvDeviceFinderForm.IMG_GEV_BAD;
        }

        public override void FinalizeUpdate()
        {
            // Skips the query when there is no valid IP or when this update has already been
            // finalized.
            if (mIPAddress.Length > 0 && mFinalized == false)
            {
                PvAccessType aDeviceAccessType = PvAccessType.eAccessUnknown;
                // The access type starts as eAccessUnknown, so if the call leaves it unchanged the
                // row reads "Unknown".
                PvDeviceGEV.GetAccessType(mIPAddress, ref aDeviceAccessType);

                string aAccessTypeString = "Unknown";
        
                switch (aDeviceAccessType)
                {
                    case PvAccessType.eAccessOpen:
                        aAccessTypeString = "Open";
                        break;
                    case PvAccessType.eAccessControl:
                        aAccessTypeString = "Control";
                        break;
                    case PvAccessType.eAccessReadOnly:
                        aAccessTypeString = "Read-Only";
                        break;
                    case PvAccessType.eAccessExclusive:
                        aAccessTypeString = "Exclusive";
                        break;
                    case PvAccessType.eAccessUnknown:
                        break;
                }

                System.Drawing.Color aBackColor = Color.White;
                // Exclusive and Control access are highlighted yellow. Open, Read-Only and Unknown
                // stay white.
                if (aDeviceAccessType == PvAccessType.eAccessExclusive || aDeviceAccessType == PvAccessType.eAccessControl)
                    aBackColor = Color.Yellow;
                
                // Stops at the first row with that name. If no row matches, nothing changes, yet
                // mFinalized is still set below.
                foreach (AttributePair tCurrentPair in Attributes)
                {
                    if (tCurrentPair.mName == "Access Status")
                    {
                        tCurrentPair.mValue = aAccessTypeString;
                        tCurrentPair.BackColor = aBackColor;
                        break;
                    }
                }
                mFinalized = true;
            }
        }

        private Boolean IsSubnetMaskValid(PvNetworkAdapter aInterface, PvDeviceInfoGEV aDeviceInfo)
        {
            string aDeviceSubnetMask = aDeviceInfo.SubnetMask;

            if ( aDeviceSubnetMask == "0.0.0.0" )
                return false;

            for (uint i = 0; i < aInterface.IPAddressCount; ++i)
            {
                string m = aInterface.GetSubnetMask(i);
                if (aDeviceSubnetMask == m)
                {
                    return true;
                }
            }

            return false;
        }
    }

    internal class TreeItemInfoNetworkAdapter : TreeItemInfoInterface
    {
        public TreeItemInfoNetworkAdapter()
        {

        }

        /// <summary>
        /// A network adapter is keyed by its MAC address alone.
        /// </summary>
        public static void GetIndex(PvNetworkAdapter aInterface, ref string aIndex)
        {
            aIndex = aInterface.MACAddress;
        }

        protected Boolean IsDuplicatedSubnet(PvSystem aSystem, PvNetworkAdapter aInterface, int aIPIndex )
        {
            // Extracting the IP address and the subnet mask from the adapter.
            string aIPAddress = aInterface.GetIPAddress((uint)aIPIndex);
            string aSubnetMask = aInterface.GetSubnetMask((uint)aIPIndex);

            uint aMySubnet = GetSubnet(aIPAddress,aSubnetMask);

            // Make sure that the subnet mask is not 0.0.0.0.
            if (aSubnetMask == "0.0.0.0")
                return false;
            // Otherwise, continue on with the function.
            int aDuplicatedSubnetsCount = 0;
            // Any interface that is not a network adapter is skipped by the null check.
            for (uint i = 0; i < aSystem.InterfaceCount; ++i)
            {
                PvNetworkAdapter aInterface2 = aSystem.GetInterface(i) as PvNetworkAdapter;
                if (aInterface2 != null)
                {
                    for (uint j = 0; j < aInterface2.IPAddressCount; ++j)
                    {
                        // The network number of each entry is recomputed on every call. The work
                        // therefore grows with the total number of IPs in the system for each
                        // entry checked.
                        uint StoredSubnet = GetSubnet(aInterface2.GetIPAddress(j),aInterface2.GetSubnetMask(j));
                        if (aMySubnet == StoredSubnet)
                        {
                            aDuplicatedSubnetsCount++;
                            if (aDuplicatedSubnetsCount > 1)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        protected static uint GetSubnet(string aIP, string aSubnetMask)
        {
            uint aSubnetNum = PvNetworkUtils.IPStrToDWORD(aSubnetMask);
            uint aIPNum = PvNetworkUtils.IPStrToDWORD(aIP);
               return aSubnetNum & aIPNum;
        }
        /// <summary>
        /// Adds two rows per IP, the address then its mask, between Description/MAC and Default
        /// Gateway. With two IPs the names are "IP Address 0", "Subnet Mask 0", "IP Address 1",
        /// "Subnet Mask 1". With one IP there is no suffix.
        /// </summary>
        protected override void UpdateAttributes(PvSystem aSystem, PvInterface aInterface)
        {
            PvNetworkAdapter aNetworkAdapter = aInterface as PvNetworkAdapter;

            Attributes.Clear();
            Attributes.Add(new AttributePair("Description", aNetworkAdapter.Description));
            Attributes.Add(new AttributePair("MAC", aNetworkAdapter.MACAddress));
            // Rises by one per loop pass, so it always equals i. It serves both as the IP index
            // for the duplicate check and as the label suffix.
            int HowManyTimesAdded = 0;
            for (uint i = 0; i < aNetworkAdapter.IPAddressCount; ++i)
            {
                // Extract the relevant component of the current Subnet mask and the IPAddress.
                Boolean DuplicatedSubnet = IsDuplicatedSubnet(aSystem, aNetworkAdapter, HowManyTimesAdded);
                string tCurrentIPAddress = aNetworkAdapter.GetIPAddress(i);
                
                if (DuplicatedSubnet)
                {
                    // The suffix changes only the displayed value. The colour below reads the raw
                    // address again through GetIPAddress(i).
                    tCurrentIPAddress = tCurrentIPAddress + ": subnet not unique";
                }

                string tCurrentIPName = "IP Address";
        	
                if (aNetworkAdapter.IPAddressCount > 1)
                    tCurrentIPName = tCurrentIPName+ " "  + HowManyTimesAdded.ToString();

                // Red for a zero address wins over yellow for a shared subnet; otherwise the row
                // is white.
                Attributes.Add(new AttributePair(tCurrentIPName, tCurrentIPAddress, aNetworkAdapter.GetIPAddress(i) == "0.0.0.0" ? Color.Red : DuplicatedSubnet ? Color.Yellow : Color.White ));

                string tCurrentMask = aNetworkAdapter.GetSubnetMask(i);

                // Provide attribute: 'Subnet Mask: IPAddress'
                tCurrentIPName = "Subnet Mask";

                // If there are more than one IP addresses, add a space for the tags.
                if (aNetworkAdapter.IPAddressCount > 1 )
                    tCurrentIPName = tCurrentIPName + " "  + HowManyTimesAdded.ToString();
                
                // A zero mask is highlighted yellow.
                Attributes.Add(new AttributePair(tCurrentIPName, tCurrentMask, aNetworkAdapter.GetSubnetMask(i) != "0.0.0.0" ? Color.White : Color.Yellow) );
                HowManyTimesAdded += 1;
            }

            Attributes.Add(new AttributePair("Default Gateway", aNetworkAdapter.DefaultGateway));
        }

        /// <summary>
        /// Folds every IP of the adapter into three flags. IPValid fails if any address is zero,
        /// SMValid fails if any mask is zero, and DuplicatedSubnet is set if any entry shares a
        /// subnet. An adapter with no IPs keeps all three at their starting values and gets the
        /// normal image.
        /// </summary>
        protected override void UpdateImage(PvSystem aSystem, PvInterface aInterface)
        {
            PvNetworkAdapter aNetworkAdapter = aInterface as PvNetworkAdapter;

            Image = PvDeviceFinderForm.IMG_INTERFACE;
            Boolean IPValid = true;
            Boolean SMValid = true;
            Boolean DuplicatedSubnet = false;
            int HowManyTimesAdded = 0;
            for (uint i = 0; i < aNetworkAdapter.IPAddressCount; ++i)
            {
                IPValid &= aNetworkAdapter.GetIPAddress(i) != "0.0.0.0";
                SMValid &= aNetworkAdapter.GetSubnetMask(i) != "0.0.0.0";
                DuplicatedSubnet |= IsDuplicatedSubnet(aSystem, aNetworkAdapter, HowManyTimesAdded);
                HowManyTimesAdded++;

            }
            // The driver flag chooses one of two image sets. Within each set, an error for a zero
            // IP wins over a warning for a zero mask or shared subnet, which wins over the normal
            // image.
            if ( aNetworkAdapter.IsBraverelDriverInstalled == true)
            {
                            if (!IPValid)
                            {
                                Image = PvDeviceFinderForm.IMG_EBUS_ERROR;
                            }
                            else if (SMValid == false || DuplicatedSubnet == true)
                            {
                                Image = PvDeviceFinderForm.IMG_EBUS_WARNING;
                            }
                            else
                            {
                                Image = PvDeviceFinderForm.IMG_EBUS;
                            }
            }
            else
            {
                            Image = PvDeviceFinderForm.IMG_INTERFACE;
                            if (!IPValid)
                            {
                                Image = PvDeviceFinderForm.IMG_INTERFACE_ERROR;
                            }
                            else if (SMValid == false || DuplicatedSubnet == true)
                            {
                                Image = PvDeviceFinderForm.IMG_INTERFACE_WARNING;
                            }
                            else
                            {
                                Image = PvDeviceFinderForm.IMG_INTERFACE;
                            }
            }

        }
    }

    internal class TreeItemInfoBraverelProtocol : TreeItemInfoDevice
    {
        public TreeItemInfoBraverelProtocol(Boolean aSelectable)
            : base(aSelectable)
        {
        }

        /// <summary>
        /// Same key form as GEV items: the interface UniqueID followed by the MAC.
        /// </summary>
        public static void GetIndex(PvInterface aInterface, PvDeviceInfoBraverelProtocol aDeviceInfo, ref string aIndex)
        {
            if (aDeviceInfo != null)
            {
                aIndex = aInterface.UniqueID;
                aIndex += aDeviceInfo.MACAddress;
            }
        }

        protected override void UpdateAttributes(PvInterface aInterface, PvDeviceInfo aDeviceInfo)
        {
            PvDeviceInfoBraverelProtocol aPPDeviceInfo = aDeviceInfo as PvDeviceInfoBraverelProtocol;
            if (aPPDeviceInfo == null)
            {
                return;
            }
            // "X2" pads to at least two hex digits, and wider values keep all their digits. 5
            // gives "0x05"; 0x1A3 gives "0x1A3".
            string aDeviceIDString = "0x" + aPPDeviceInfo.DeviceID.ToString("X2");
            string aModuleIDString = "0x" + aPPDeviceInfo.ModuleID.ToString("X2");
            string aSubIDString = "0x" + aPPDeviceInfo.SubID.ToString("X2");
            string aVendorIDString = "0x" + aPPDeviceInfo.VendorID.ToString("X2");
            string aSoftwareMajorVersionString = "0x" + aPPDeviceInfo.SoftwareMajor.ToString("X2");
            string aSoftwareMinorVersionString = "0x" + aPPDeviceInfo.SoftwareMinor.ToString("X2");

            Attributes.Clear();
            Attributes.Add(new AttributePair("MAC", aPPDeviceInfo.MACAddress));
            Attributes.Add(new AttributePair("IP", aPPDeviceInfo.IPAddress));
            Attributes.Add(new AttributePair("Subnet Mask", aPPDeviceInfo.SubnetMask));
            Attributes.Add(new AttributePair("Default Gateway", aPPDeviceInfo.DefaultGateway));
            Attributes.Add(new AttributePair("Device ID", aDeviceIDString));
            Attributes.Add(new AttributePair("Module ID", aModuleIDString));
            Attributes.Add(new AttributePair("Sub ID", aSubIDString));
            Attributes.Add(new AttributePair("Vendor ID", aVendorIDString)); 
            Attributes.Add(new AttributePair("Software Major", aSoftwareMajorVersionString));
            Attributes.Add(new AttributePair("Software Minor", aSoftwareMinorVersionString)); 
            // Reachability follows IsConfigurationValid.
            IsReachable = aPPDeviceInfo.IsConfigurationValid;
        }
        
        /// <summary>
        /// A non-selectable device gets the disabled image. Otherwise the image is good or bad by
        /// configuration validity.
        /// </summary>
        protected override void UpdateImage(PvDeviceInfo aDeviceInfo)
        {
            if (Selectable == false)
            {
                Image = PvDeviceFinderForm.IMG_IPORT_DISABLED;
                return;
            }

            Image = aDeviceInfo.IsConfigurationValid == true ? PvDeviceFinderForm.IMG_IPORT : PvDeviceFinderForm.IMG_IPORT_BAD;
        }
    }

    internal class TreeItemInfoU3V : TreeItemInfoDevice
    {
        public TreeItemInfoU3V(Boolean aSelectable)
            : base(aSelectable)
        {
        }

        /// <summary>
        /// Keyed by DeviceGUID alone, without the interface UniqueID prefix that GEV and USB items
        /// use.
        /// </summary>
        public static void GetIndex(PvInterface aInterface, PvDeviceInfoU3V aDeviceInfo, ref string aIndex)
        {
            if (aDeviceInfo != null)
            {
                aIndex = aDeviceInfo.DeviceGUID;
            }
        }

        protected override void UpdateAttributes(PvInterface aInterface, PvDeviceInfo aDeviceInfo)
        {
            PvDeviceInfoU3V aDeviceInfoU3V = aDeviceInfo as PvDeviceInfoU3V;
            if (aDeviceInfoU3V == null)
            {
                return;
            }
            // Same packing as the GEV protocol version: the upper 16 bits are the major number and
            // the lower 16 bits the minor.
            string aGenCPVersionString = (aDeviceInfoU3V.GenCPVersion >> 16).ToString() + "." + (aDeviceInfoU3V.GenCPVersion & 0xFFFF).ToString();
            string aU3VVersionString = (aDeviceInfoU3V.U3VVersion >> 16).ToString() + "." + (aDeviceInfoU3V.U3VVersion & 0xFFFF).ToString();
            string aMaxPowerString = aDeviceInfoU3V.MaxPower.ToString() + " mA";
            string aUSBSpeedString = "";
            // The default and eUSBSpeedUnknown both give "Unknown". The order of case labels in a
            // C# switch does not change which one matches.
            switch (aDeviceInfoU3V.Speed)
            {
                case PvUSBSpeed.eUSBSpeedLow:
                    aUSBSpeedString = "Low";
                    break;
                case PvUSBSpeed.eUSBSpeedFull:
                    aUSBSpeedString = "Full";
                    break;
                case PvUSBSpeed.eUSBSpeedHigh:
                    aUSBSpeedString = "High";
                    break;
                case PvUSBSpeed.eUSBSpeedSuper:
                    aUSBSpeedString = "Super";
                    break;
                default:
                    aUSBSpeedString = "Unknown";
                    break;
                case PvUSBSpeed.eUSBSpeedUnknown:
                    aUSBSpeedString = "Unknown";
                    break;
            }

            Attributes.Clear();
            Attributes.Add(new AttributePair("Vendor Name", aDeviceInfoU3V.VendorName));
            Attributes.Add(new AttributePair("Model Name", aDeviceInfoU3V.ModelName));
            Attributes.Add(new AttributePair("Version", aDeviceInfoU3V.Version));
            Attributes.Add(new AttributePair("Manufacturer Info", aDeviceInfoU3V.ManufacturerInfo));
            Attributes.Add(new AttributePair("Serial Number", aDeviceInfoU3V.SerialNumber));
            Attributes.Add(new AttributePair("User Defined Name", aDeviceInfoU3V.UserDefinedName));
            Attributes.Add(new AttributePair("Configuration Valid", aDeviceInfoU3V.IsConfigurationValid));
            Attributes.Add(new AttributePair("Receiver License Valid", aDeviceInfoU3V.IsLicenseValid, aDeviceInfoU3V.IsLicenseValid ? Color.White : Color.Red));
            Attributes.Add(new AttributePair("GenCP Version", aGenCPVersionString));
            Attributes.Add(new AttributePair("U3V Version", aU3VVersionString));
            Attributes.Add(new AttributePair("Device GUID", aDeviceInfoU3V.DeviceGUID));
            Attributes.Add(new AttributePair("Family Name", aDeviceInfoU3V.FamilyName));
            Attributes.Add(new AttributePair("U3V Serial Number", aDeviceInfoU3V.U3VSerialNumber));
            Attributes.Add(new AttributePair("Low Speed Supported", aDeviceInfoU3V.IsLowSpeedSupported));
            Attributes.Add(new AttributePair("Full Speed Supported", aDeviceInfoU3V.IsFullSpeedSupported));
            Attributes.Add(new AttributePair("High Speed Supported", aDeviceInfoU3V.IsHighSpeedSupported));
            Attributes.Add(new AttributePair("Super Speed Supported", aDeviceInfoU3V.IsSuperSpeedSupported));
            // Every speed other than Super, Unknown included, is highlighted yellow.
            Attributes.Add(new AttributePair("Speed", aUSBSpeedString, aDeviceInfoU3V.Speed == PvUSBSpeed.eUSBSpeedSuper ? Color.White : Color.Yellow ));
            Attributes.Add(new AttributePair("Max Power", aMaxPowerString));
            Attributes.Add(new AttributePair("Braverel Driver Installed", aDeviceInfoU3V.IsBraverelDriverInstalled, aDeviceInfoU3V.IsBraverelDriverInstalled ? Color.White : Color.Red));

            // U3V devices are always marked reachable.
            IsReachable = true;
        }
        
        /// <summary>
        /// Not selectable gives the disabled image. A missing driver gives the error image, which
        /// wins over the warning for any speed below Super.
        /// </summary>
        protected override void UpdateImage(PvDeviceInfo aDeviceInfo)
        {
            if (Selectable == false)
            {
                Image = PvDeviceFinderForm.IMG_U3V_DISABLED;
                return;
            }

            PvDeviceInfoU3V aDeviceInfoU3V = aDeviceInfo as PvDeviceInfoU3V;

            Image = PvDeviceFinderForm.IMG_U3V;
            if (aDeviceInfoU3V.IsBraverelDriverInstalled == false)
            {
                Image = PvDeviceFinderForm.IMG_U3V_ERROR;
            }
            else if (aDeviceInfoU3V.Speed != PvUSBSpeed.eUSBSpeedSuper)
            {
                Image = PvDeviceFinderForm.IMG_U3V_WARNING;
            }
        }
    }
    internal class TreeItemInfoUSB : TreeItemInfoDevice
    {
        public TreeItemInfoUSB(Boolean aSelectable)
            : base(aSelectable)
        {
        }

        /// <summary>
        /// Keyed by the interface UniqueID followed by the device UniqueID.
        /// </summary>
        public static void GetIndex(PvInterface aInterface, PvDeviceInfoUSB aDeviceInfo, ref string aIndex)
        {
            if (aDeviceInfo != null)
            {
                aIndex = aInterface.UniqueID;
                aIndex += aDeviceInfo.UniqueID;
            }
        }

        protected override void UpdateAttributes(PvInterface aInterface, PvDeviceInfo aDeviceInfo)
        {
            PvDeviceInfoUSB aDeviceInfoUSB = aDeviceInfo as PvDeviceInfoUSB;
            if(aDeviceInfoUSB == null)
            {
                return;
            }

            // eUSBStatusPoint and any unlisted value leave the status as an empty string.
            string aStatus = "";
            PvUSBStatus aUSBStatus = aDeviceInfoUSB.Status;
            switch (aUSBStatus)
            {
                case PvUSBStatus.eUSBStatusUnknown:
                    aStatus = "Unknown";
                    break;
                case PvUSBStatus.eUSBStatusPoint:
                    break;
                case PvUSBStatus.eUSBStatusFailEnumeration:
                    aStatus = "Failed Enumeration";
                    break;
                case PvUSBStatus.eUSBStatusGeneralFailure:
                    aStatus = "General Failure";
                    break;
                case PvUSBStatus.eUSBStatusOvercurrent:
                    aStatus = "Caused Overcurrent";
                    break;
                case PvUSBStatus.eUSBStatusNotEnoughPower:
                    aStatus = "Not Enough Power";
                    break;
                case PvUSBStatus.eUSBStatusNotEnoughBandwidth:
                    aStatus = "Not Enough Bandwidth";
                    break;
                case PvUSBStatus.eUSBStatusHubNestedTooDeeply:
                    aStatus = "Hub Nested Too Deeply";
                    break;
                case PvUSBStatus.eUSBStatusLegacyHub:
                    aStatus = "Legacy Hub";
                    break;
                case PvUSBStatus.eUSBStatusEnumerating:
                    aStatus = "Enumerating";
                    break;
                case PvUSBStatus.eUSBStatusReset:
                    aStatus = "Reset";
                    break;
                default:
                    break;
            }

            Attributes.Clear();
            Attributes.Add(new AttributePair("Status", aStatus));

            // Plain USB devices are always marked reachable.
            IsReachable = true;
        }

        /// <summary>
        /// Plain USB items use only two images, disabled or normal.
        /// </summary>
        protected override void UpdateImage(PvDeviceInfo aDeviceInfo)
        {
            if (Selectable == false)
            {
                Image = PvDeviceFinderForm.IMG_USB_DISABLED;
                return;
            }

            Image = PvDeviceFinderForm.IMG_USB;
        }
    }

    internal class TreeItemInfoUSBHostController : TreeItemInfoInterface
    {
        public TreeItemInfoUSBHostController()
        {
        }

        /// <summary>
        /// The null check matters because TreeItemInfoInterface.GetIndex passes an `as` cast. A
        /// null leaves aIndex unchanged.
        /// </summary>
        public static void GetIndex(PvUSBHostController aInterface, ref string aIndex)
        {
            if (aInterface != null)
            {
                aIndex = aInterface.UniqueID;
            }
        }

        protected override void UpdateAttributes(PvSystem aSystem, PvInterface aInterface)
        {
            PvUSBHostController aUSBHostController = (PvUSBHostController)aInterface;
            if (aUSBHostController == null)
            {
                return;
            }
            // "X04" pads to four hex digits and "X08" to eight. 0x1B gives "0x001B" and
            // "0x0000001B".
            string aUSBVendorID = "0x" + aUSBHostController.VendorID.ToString("X04");
            string aUSBDeviceID = "0x" + aUSBHostController.DeviceID.ToString("X04");
            string aUSBSubsystemID = "0x" + aUSBHostController.SubsystemID.ToString("X08");
            string aUSBRevision = aUSBHostController.Revision.ToString();
            // Starts true and is cleared only in the Super case, so Unknown and any other speed
            // are also highlighted yellow.
            Boolean aNotSuperSpeed = true;
            String aUSBSpeed;
            switch (aUSBHostController.Speed)
            {
                case PvUSBSpeed.eUSBSpeedLow:
                    aUSBSpeed = "Low";
                    break;
                case PvUSBSpeed.eUSBSpeedFull:
                    aUSBSpeed = "Full";
                    break;
                case PvUSBSpeed.eUSBSpeedHigh:
                    aUSBSpeed = "High";
                    break;
                case PvUSBSpeed.eUSBSpeedSuper:
                    aUSBSpeed = "Super";
                    aNotSuperSpeed = false;
                    break;
                default:
                    aUSBSpeed = "Unknown";
                    break;
                case PvUSBSpeed.eUSBSpeedUnknown:
                    aUSBSpeed = "Unknown";
                    break;
            }

            Attributes.Clear();
            Attributes.Add(new AttributePair("Description", aUSBHostController.DisplayID));
            Attributes.Add(new AttributePair("Vendor ID", aUSBVendorID));
            Attributes.Add(new AttributePair("Device ID", aUSBDeviceID));
            Attributes.Add(new AttributePair("Subsystem ID", aUSBSubsystemID));
            Attributes.Add(new AttributePair("Revision", aUSBRevision));
            Attributes.Add(new AttributePair("Speed", aUSBSpeed, aNotSuperSpeed ? Color.Yellow : Color.White));
        }

        /// <summary>
        /// Host controllers always show the hub image, whatever their speed or state.
        /// </summary>
        protected override void UpdateImage(PvSystem aSystem, PvInterface aInterface)
        {
            Image = PvDeviceFinderForm.IMG_HUB;
        }
    }
}
