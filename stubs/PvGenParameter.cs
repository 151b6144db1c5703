// Stand-in for the camera SDK's GenICam parameters. A stand-in device's parameters come from
// parameters.txt beside this assembly (format at its top). Writes check access and limits, then
// raise the parameter's update event.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PvDotNet
{
    public enum PvGenType { Integer, Float, Enumeration, Boolean, String, Command, Register, Category }
    public enum PvGenNameSpace { Standard, Custom }
    public enum PvGenVisibility { Beginner, Expert, Guru, Invisible }
    public enum PvGenRepresentation { Linear, Logarithmic, Boolean, PureNumber, HexNumber, IPV4Address, MACAddress }

    public delegate void OnParameterUpdateHandler(PvGenParameter aParameter);

    public class PvGenParameter
    {
        internal string mName, mDisplayName, mToolTip, mDescription, mAccess;
        internal PvGenType mType;
        internal PvGenNameSpace mNameSpace;
        internal PvGenVisibility mVisibility;
        internal Dictionary<string, string> mAttributes;
        internal List<PvGenParameter> mSelected = new List<PvGenParameter>();
        internal List<PvGenParameter> mSelecting = new List<PvGenParameter>();

        public event OnParameterUpdateHandler OnParameterUpdate;

        /// <summary>Name of the category this parameter belongs to; empty for a category.</summary>
        public string Category { get; internal set; }
        public string Name { get { return mName; } }
        public bool Streamable { get; internal set; }
        public bool Available { get { return mAccess != "NA"; } }
        public bool Readable { get { return Available && mAccess != "WO"; } }
        public bool Writable { get { return Available && mAccess != "RO"; } }

        public PvResult GetName(out string aName) { aName = mName; return Ok(); }
        public PvResult GetDisplayName(out string aName) { aName = mDisplayName; return Ok(); }
        public PvResult GetToolTip(out string aToolTip) { aToolTip = mToolTip; return Ok(); }
        public PvResult GetDescription(out string aDescription) { aDescription = mDescription; return Ok(); }
        public PvResult GetNameSpace(ref PvGenNameSpace aNameSpace) { aNameSpace = mNameSpace; return Ok(); }
        public PvResult GetVisibility(ref PvGenVisibility aVisibility) { aVisibility = mVisibility; return Ok(); }
        public PvResult GetType(ref PvGenType aType) { aType = mType; return Ok(); }

        /// <summary>The parameters that this one selects.</summary>
        public PvResult GetSelectedParameters(ref PvGenParameterList aList) { aList = new PvGenParameterList(mSelected); return Ok(); }

        /// <summary>The parameters that select this one.</summary>
        public PvResult GetSelectingParameters(ref PvGenParameterList aList) { aList = new PvGenParameterList(mSelecting); return Ok(); }

        internal static PvResult Ok()
        {
            return new PvResult(PvResultCode.OK);
        }

        internal PvResult ReadResult()
        {
            return Readable ? Ok() : new PvResult(PvResultCode.ACCESS_DENIED, mName + " is not readable");
        }

        internal void CheckWritable()
        {
            if (!Writable)
            {
                throw new PvException(PvResultCode.ACCESS_DENIED, mName + " is not writable");
            }
        }

        internal static void CheckRange(bool aInRange, string aMessage)
        {
            if (!aInRange)
            {
                throw new PvException(PvResultCode.INVALID_PARAMETER, aMessage);
            }
        }

        /// <summary>Raises the update event of this parameter and of those it selects, whose values follow it.</summary>
        internal void Changed()
        {
            OnParameterUpdate?.Invoke(this);
            foreach (PvGenParameter selected in mSelected)
            {
                selected.OnParameterUpdate?.Invoke(selected);
            }
        }

        internal string Attribute(string aKey, string aDefault = "")
        {
            string value;
            return mAttributes.TryGetValue(aKey, out value) ? value : aDefault;
        }

        internal static long ToLong(string aText)
        {
            return aText.StartsWith("0x") ? long.Parse(aText.Substring(2), NumberStyles.HexNumber) : long.Parse(aText, CultureInfo.InvariantCulture);
        }

        internal static double ToDouble(string aText)
        {
            return double.Parse(aText, CultureInfo.InvariantCulture);
        }
    }

    public class PvGenCategory : PvGenParameter
    {
    }

    public class PvGenInteger : PvGenParameter
    {
        internal long mValue, mMin, mMax, mIncrement;

        public PvResult GetValue(out long aValue) { aValue = mValue; return ReadResult(); }
        public PvResult GetMin(out long aMin) { aMin = mMin; return Ok(); }
        public PvResult GetMax(out long aMax) { aMax = mMax; return Ok(); }
        public PvResult GetIncrement(out long aIncrement) { aIncrement = mIncrement; return Ok(); }
        public PvResult GetUnit(out string aUnit) { aUnit = Attribute("unit"); return Ok(); }

        public PvResult GetRepresentation(ref PvGenRepresentation aRepresentation)
        {
            aRepresentation = (PvGenRepresentation)Enum.Parse(typeof(PvGenRepresentation), Attribute("repr", "Linear"));
            return Ok();
        }

        public PvResult SetValue(long aValue)
        {
            CheckWritable();
            CheckRange(aValue >= mMin && aValue <= mMax, mName + ": " + aValue + " is outside " + mMin + ".." + mMax);
            CheckRange((aValue - mMin) % mIncrement == 0, mName + ": " + aValue + " is not a multiple of the increment " + mIncrement + " from " + mMin);
            mValue = aValue;
            Changed();
            return Ok();
        }
    }

    public class PvGenFloat : PvGenParameter
    {
        internal double mValue, mMin, mMax;

        public PvResult GetValue(out double aValue) { aValue = mValue; return ReadResult(); }
        public PvResult GetMin(out double aMin) { aMin = mMin; return Ok(); }
        public PvResult GetMax(out double aMax) { aMax = mMax; return Ok(); }
        public PvResult GetUnit(out string aUnit) { aUnit = Attribute("unit"); return Ok(); }

        public PvResult SetValue(double aValue)
        {
            CheckWritable();
            CheckRange(aValue >= mMin && aValue <= mMax, mName + ": " + aValue + " is outside " + mMin + ".." + mMax);
            mValue = aValue;
            Changed();
            return Ok();
        }
    }

    public class PvGenBoolean : PvGenParameter
    {
        internal bool mValue;

        public PvResult GetValue(out bool aValue) { aValue = mValue; return ReadResult(); }

        public PvResult SetValue(bool aValue)
        {
            CheckWritable();
            mValue = aValue;
            Changed();
            return Ok();
        }
    }

    public class PvGenString : PvGenParameter
    {
        internal string mValue;

        public PvResult GetValue(out string aValue) { aValue = mValue; return ReadResult(); }
        public PvResult GetMaxLength(out long aLength) { aLength = ToLong(Attribute("maxlen", "64")); return Ok(); }

        public PvResult SetValue(string aValue)
        {
            CheckWritable();
            long maxLength;
            GetMaxLength(out maxLength);
            CheckRange(aValue.Length <= maxLength, mName + ": longer than " + maxLength + " characters");
            mValue = aValue;
            Changed();
            return Ok();
        }
    }

    public class PvGenCommand : PvGenParameter
    {
        internal bool mDone = true;

        public PvResult IsDone(out bool aDone) { aDone = mDone; return Ok(); }

        /// <summary>A stand-in command completes at once.</summary>
        public PvResult Execute()
        {
            CheckWritable();
            // Both update events fire inside Execute, so a caller polling IsDone never sees false
            // here, unlike a real device command that can still be running after Execute returns.
            mDone = false;
            Changed();
            mDone = true;
            Changed();
            return Ok();
        }
    }

    public class PvGenRegister : PvGenParameter
    {
        public PvResult GetLength(out long aLength) { aLength = ToLong(Attribute("length", "4")); return Ok(); }
    }

    public class PvGenEnumEntry
    {
        internal string mName;
        internal long mValue;
        internal PvGenParameter mEnum;

        public bool Available { get; internal set; }
        public PvResult GetName(out string aName) { aName = mName; return PvGenParameter.Ok(); }
        /// <summary>
        /// The display name is the entry's name and the description is empty in this stub, where
        /// the SDK reads both from the device's GenICam description.
        /// </summary>
        public PvResult GetDisplayName(out string aName) { aName = mName; return PvGenParameter.Ok(); }
        public PvResult GetDescription(out string aDescription) { aDescription = ""; return PvGenParameter.Ok(); }
        public PvResult GetValue(out long aValue) { aValue = mValue; return PvGenParameter.Ok(); }
        public PvResult GetNameSpace(ref PvGenNameSpace aNameSpace) { return mEnum.GetNameSpace(ref aNameSpace); }
        public PvResult GetVisibility(ref PvGenVisibility aVisibility) { return mEnum.GetVisibility(ref aVisibility); }
    }

    public class PvGenEnum : PvGenParameter
    {
        internal List<PvGenEnumEntry> mEntries = new List<PvGenEnumEntry>();
        internal long mValue;

        public PvResult GetValue(out long aValue) { aValue = mValue; return ReadResult(); }

        public PvResult GetValue(out string aValue)
        {
            PvGenEnumEntry entry;
            GetEntryByValue(mValue, out entry);
            aValue = entry != null ? entry.mName : "";
            return ReadResult();
        }

        public PvResult GetEntriesCount(out long aCount) { aCount = mEntries.Count; return Ok(); }
        public PvResult GetEntryByIndex(long aIndex, out PvGenEnumEntry aEntry) { aEntry = mEntries[(int)aIndex]; return Ok(); }

        public PvResult GetEntryByValue(long aValue, out PvGenEnumEntry aEntry)
        {
            aEntry = mEntries.FirstOrDefault(e => e.mValue == aValue);
            return aEntry != null ? Ok() : new PvResult(PvResultCode.NOT_FOUND, mName + ": no entry has the value " + aValue);
        }

        public PvResult SetValue(long aValue)
        {
            CheckWritable();
            CheckRange(mEntries.Any(e => e.mValue == aValue && e.Available), mName + ": no available entry has the value " + aValue);
            mValue = aValue;
            Changed();
            return Ok();
        }
    }

    public class PvGenParameterList
    {
        private List<PvGenParameter> mItems;

        public PvGenParameterList()
            : this(new List<PvGenParameter>())
        {
        }

        internal PvGenParameterList(List<PvGenParameter> aItems)
        {
            mItems = aItems;
        }

        public uint PvSize { get { return (uint)mItems.Count; } }
        public PvGenParameter GetItem(uint aIndex) { return mItems[(int)aIndex]; }
    }

    /// <summary>A device's parameters, categories included, in file order.</summary>
    public class PvGenParameterArray
    {
        private List<PvGenParameter> mItems = new List<PvGenParameter>();

        public uint Count { get { return (uint)mItems.Count; } }
        public PvGenParameter Get(uint aIndex) { return mItems[(int)aIndex]; }
        public PvGenParameter Get(string aName) { return mItems.FirstOrDefault(p => p.Name == aName); }

        /// <summary>Reads the parameters file: one parameter a line, kind|name|display name|category|tool tip|description|key=value;...</summary>
        internal static PvGenParameterArray Load(string aPath)
        {
            var array = new PvGenParameterArray();
            var selects = new Dictionary<PvGenParameter, string>();
            foreach (string line in File.ReadAllLines(aPath).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                string[] f = line.Split('|');
                PvGenParameter p = Create(f[0]);
                p.mName = f[1];
                p.mDisplayName = f[2];
                p.Category = f[3];
                p.mToolTip = f[4];
                p.mDescription = f[5];
                p.mAttributes = f[6].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(a => a[0].Trim(), a => a[1].Trim());
                p.mAccess = p.Attribute("access", "RW");
                p.mNameSpace = (PvGenNameSpace)Enum.Parse(typeof(PvGenNameSpace), p.Attribute("namespace", "Standard"));
                p.mVisibility = (PvGenVisibility)Enum.Parse(typeof(PvGenVisibility), p.Attribute("visibility", "Beginner"));
                p.Streamable = p.Attribute("streamable") == "yes";
                Fill(p, p.Attribute("value"));
                selects[p] = p.Attribute("selected");
                array.mItems.Add(p);
            }
            foreach (var pair in selects)
            {
                foreach (string name in pair.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    PvGenParameter selected = array.Get(name.Trim());
                    pair.Key.mSelected.Add(selected);
                    selected.mSelecting.Add(pair.Key);
                }
            }
            return array;
        }

        private static PvGenParameter Create(string aKind)
        {
            switch (aKind)
            {
                case "category": return new PvGenCategory { mType = PvGenType.Category };
                case "integer": return new PvGenInteger { mType = PvGenType.Integer };
                case "float": return new PvGenFloat { mType = PvGenType.Float };
                case "enum": return new PvGenEnum { mType = PvGenType.Enumeration };
                case "boolean": return new PvGenBoolean { mType = PvGenType.Boolean };
                case "string": return new PvGenString { mType = PvGenType.String };
                case "command": return new PvGenCommand { mType = PvGenType.Command };
                case "register": return new PvGenRegister { mType = PvGenType.Register };
            }
            throw new FormatException("Unknown parameter kind: " + aKind);
        }

        /// <summary>Sets a parameter's value (and an integer's or float's limits, an enumeration's entries) from the file.</summary>
        internal static void Fill(PvGenParameter aParameter, string aValue)
        {
            PvGenInteger integer = aParameter as PvGenInteger;
            if (integer != null)
            {
                integer.mValue = PvGenParameter.ToLong(aValue);
                integer.mMin = PvGenParameter.ToLong(integer.Attribute("min", long.MinValue.ToString()));
                integer.mMax = PvGenParameter.ToLong(integer.Attribute("max", long.MaxValue.ToString()));
                integer.mIncrement = PvGenParameter.ToLong(integer.Attribute("inc", "1"));
            }
            PvGenFloat real = aParameter as PvGenFloat;
            if (real != null)
            {
                real.mValue = PvGenParameter.ToDouble(aValue);
                real.mMin = PvGenParameter.ToDouble(real.Attribute("min", "-1e300"));
                real.mMax = PvGenParameter.ToDouble(real.Attribute("max", "1e300"));
            }
            PvGenEnum enumeration = aParameter as PvGenEnum;
            if (enumeration != null)
            {
                // entries=Name:Value,... with a leading '!' on an entry that is not available
                foreach (string entry in enumeration.Attribute("entries").Split(','))
                {
                    string[] nameValue = entry.Trim().Split(':');
                    enumeration.mEntries.Add(new PvGenEnumEntry { mEnum = enumeration, mName = nameValue[0].TrimStart('!'), mValue = PvGenParameter.ToLong(nameValue[1]), Available = !nameValue[0].StartsWith("!") });
                }
                enumeration.mValue = enumeration.mEntries.First(e => e.mName == aValue).mValue;
            }
            if (aParameter is PvGenBoolean)
            {
                ((PvGenBoolean)aParameter).mValue = aValue == "true";
            }
            if (aParameter is PvGenString)
            {
                ((PvGenString)aParameter).mValue = aValue;
            }
        }
    }

    /// <summary>Stand-in for a connected device: only its parameters.</summary>
    public class PvDevice
    {
        public PvGenParameterArray Parameters { get; private set; }

        /// <summary>Opens a found device; a network device's address parameters take its current IP and MAC.</summary>
        public static PvDevice CreateAndConnect(PvDeviceInfo aDeviceInfo)
        {
            // Every device loads the same parameters file afresh, whatever its model, so values
            // written on one connection are gone on the next; the SDK instead takes the parameters
            // from the connected device's own GenICam description and values.
            var device = new PvDevice { Parameters = PvGenParameterArray.Load(DeviceFile.PathOf("parameters.txt", null)) };
            PvDeviceInfoGEV gev = aDeviceInfo as PvDeviceInfoGEV;
            if (gev != null)
            {
                PvGenParameterArray.Fill(device.Parameters.Get("GevCurrentIPAddress"), PvNetworkUtils.IPStrToDWORD(gev.IPAddress).ToString());
                PvGenParameterArray.Fill(device.Parameters.Get("GevMACAddress"), ((long)PvNetworkUtils.MACStrToQuad(gev.MACAddress)).ToString());
            }
            return device;
        }
    }
}
