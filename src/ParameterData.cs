/*
 * Keeps a display-ready text copy of one PvDotNet device parameter, with its read, write and
 * availability flags and any read error, for a list in a browser control. Update reads the
 * parameter and publishes the result under mMutex, because OnParameterChanged calls it from the
 * parameter's update event while UI code reads the same fields. After each Update, NeedsRefresh
 * compares the current state with the snapshot that GetValue(true) took when the item was last
 * drawn. When they differ, a NotifyUpdate call is queued on the control with BeginInvoke. The
 * Configure methods fill an editor control from the live parameter. The Apply methods write the
 * control back, cache the entered text through SetValue and redraw it with UpdateDisplay. Release
 * unsubscribes the event and drops all references.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using PvDotNet;

namespace PvGUIDotNet
{
    /// <summary>
    /// Several fields used here are not declared in this class and come from BrowserData: mName,
    /// mLevel, mToolTip, mDisplayName, mNameSpace, mTypeString, mUseDisplayNames and mListViewItem.
    /// </summary>
    internal class ParameterData : BrowserData
    {
        private BrowserControl mBrowserControl;
        private PvGenParameter mParameter;
        /// <summary>
        /// SetError and ResetError always set this and mError together while holding mMutex, so an
        /// error flag never shows with a stale description.
        /// </summary>
        private string mErrorDescription = "";
        private bool mError = false;
        /// <summary>
        /// Holds the cached text shown for the value. Depending on the case it is a formatted
        /// reading, a placeholder such as "{Command}" or "{Not available}", or the text last
        /// entered through an Apply method.
        /// </summary>
        private string mValue = "";
        private PvGenType mType = (PvGenType)999;
        private bool mReadable = false;
        private bool mWritable = false;
        private bool mAvailable = false;
        /// <summary>
        /// The mLast* fields are the snapshot taken by GetValue(true), and NeedsRefresh compares
        /// the current fields against them. SetValue also writes the old value here, so an edit
        /// that changes the text shows up as a pending refresh.
        /// </summary>
        private string mLastValue = "";
        private string mLastErrorDescription = "";
        private bool mLastError = false;
        private bool mLastReadable = false;
        private bool mLastWritable = false;
        private bool mLastAvailable = false;
        private bool mIsIPAddress = false;
        private bool mIsMACAddress = false;
        /// <summary>
        /// These two strings, like the name space, are fixed at construction and only used to build
        /// Summary.
        /// </summary>
        private string mVisibility = "";
        private string mStreamable = "";
        private bool mVisible = false;
        /// <summary>
        /// Stays false until the first Update. Until then GetValue returns an empty string instead
        /// of the initial mValue.
        /// </summary>
        private bool mContentValid = false;
        /// <summary>
        /// mSelectors holds the parameters that select this one and mSelectees the ones this one
        /// selects. Both are filled once by the constructor and checked by IsSelector, IsSelectee
        /// and Summary.
        /// </summary>
        private PvGenParameterList mSelectors = new PvGenParameterList();
        private PvGenParameterList mSelectees = new PvGenParameterList();
        /// <summary>
        /// Guards the value, error and flag fields shared between Update (run from the update
        /// event) and the UI readers. A Mutex can be taken again by the thread that owns it, and
        /// each WaitOne needs its own ReleaseMutex.
        /// </summary>
        private Mutex mMutex = new Mutex();
        /// <summary>
        /// A one-element argument array holding this object. It is built once and passed to
        /// BeginInvoke, so NotifyUpdate receives the ParameterData that changed.
        /// </summary>
        private object[] mNotifyParams;

        /// <summary>
        /// Reads the parameter's static metadata once: names, tooltip, name space, visibility,
        /// streamable flag, type and selector links. It does not read the value, so ContentValid
        /// stays false until Update runs.
        /// </summary>
        public ParameterData(BrowserControl aBrowserControl, PvGenParameter aParameter, int aLevel, bool aUseDisplayNames)
        {
            mBrowserControl = aBrowserControl;
            mParameter = aParameter;
            mUseDisplayNames = aUseDisplayNames;

            mName = "";
            // The shown name follows the display-name setting.
            if (mUseDisplayNames)
            {
                aParameter.GetDisplayName(out mName);
            }
            else
            {
                aParameter.GetName(out mName);
            }

            mLevel = aLevel;

            mParameter.GetToolTip(out mToolTip);

            mParameter.GetDisplayName(out mDisplayName);
            PvGenNameSpace nameSpace = (PvGenNameSpace)999;
            mParameter.GetNameSpace(ref nameSpace);
            // The name space and visibility are kept as their enum names, for example the text of
            // PvGenVisibility's member, and shown only in Summary.
            mNameSpace = nameSpace.ToString();
            PvGenVisibility visibility = (PvGenVisibility)999;
            mParameter.GetVisibility(ref visibility);
            mVisibility = visibility.ToString();
            mStreamable = mParameter.Streamable.ToString();

            // mType is kept for the Type property. The switch only fills mTypeString for the seven
            // listed types, and any other type leaves it as BrowserData holds it.
            mParameter.GetType(ref mType);
            switch (mType)
            {
                case PvGenType.Integer:
                    mTypeString = "Integer";
                    break;
                case PvGenType.Enumeration:
                    mTypeString = "Enumeration";
                    break;
                case PvGenType.Boolean:
                    mTypeString = "Boolean";
                    break;
                case PvGenType.String:
                    mTypeString = "String";
                    break;
                case PvGenType.Command:
                    mTypeString = "Command";
                    break;
                case PvGenType.Float:
                    mTypeString = "Float";
                    break;
                case PvGenType.Register:
                    mTypeString = "Register";
                    break;
                default:
                    break;
            }

            // Address handling is chosen by exact feature name, whichever name is shown, so a
            // parameter with any other name is shown as a plain integer.
            string featureName = mParameter.Name;
            mIsMACAddress =
                featureName == "GevMACAddress";
            // Subnet masks, gateways and multicast or stream destinations are in this list too.
            // They are 32-bit values and are read and written in the same dotted form as
            // addresses.
            mIsIPAddress =
                featureName == "IPAddress" ||
                featureName == "LocalIPAddress" ||
                featureName == "DeviceIPAddress" ||
                featureName == "GevCurrentIPAddress" ||
                featureName == "GevCurrentSubnetMask" ||
                featureName == "GevCurrentDefaultGateway" ||
                featureName == "GevPersistentIPAddress" ||
                featureName == "GevPersistentSubnetMask" ||
                featureName == "GevPersistentDefaultGateway" ||
                featureName == "GevMCDA" ||
                featureName == "GevSCDA" ||
                featureName == "MulticastIPAddress" ||
                featureName == "SourceIPAddress" ||
                featureName == "SourceSCDA" ||
                featureName == "GevPrimaryApplicationIPAddress";

            // The selection lists are read only here, so Summary and IsSelector reflect the
            // relations as they were at construction.
            mParameter.GetSelectedParameters(ref mSelectees);
            mParameter.GetSelectingParameters(ref mSelectors);

            mNotifyParams = new object[] { this };
            // From here on, parameter updates call OnParameterChanged. Release has to remove this
            // handler before the object is dropped.
            mParameter.OnParameterUpdate += OnParameterChanged;
        }

        public object[] NotifyParams
        {
            get { return mNotifyParams; }
        }

        /// <summary>
        /// Reads the availability flags and the value into locals first. It then stores them in one
        /// locked step at the end, so a reader never sees a new value with old flags. The error
        /// state is set separately through SetError or ResetError before that final store.
        /// </summary>
        public void Update()
        {
            bool available = false;
            bool readable = false;
            bool writable = false;
            string value = "";
            bool done = false;

            try
            {
                available = mParameter.Available;
                readable = mParameter.Readable;
                writable = mParameter.Writable;

                // Commands have no value. The text shows whether the last Execute has completed,
                // and is carried in the local value so that a readable command keeps it.
                if (mParameter as PvGenCommand != null)
                {
                    (mParameter as PvGenCommand).IsDone(out done);
                    // The command text is written to mValue under the lock right away because the
                    // unreadable branch below returns early and publishes only the flags.
                    mMutex.WaitOne();

                    if (done)
                    {
                        mValue = "{Command}";
                    }
                    else
                    {
                        mValue = "{Executing}";
                    }
                    value = mValue;
                    mMutex.ReleaseMutex();
                }

                // An unreadable parameter keeps its cached text, such as a command's placeholder,
                // unless it is also unavailable. In that case the text becomes "{Not available}".
                // Any earlier error is cleared, and the early return skips the final store of the
                // local value.
                if (!readable)
                {
                    mMutex.WaitOne();
                    mAvailable = available;
                    mReadable = readable;
                    mWritable = writable;

                    if (!mAvailable)
                    {
                        mValue = "{Not available}";
                    }
                    mContentValid = true;
                    // ResetError takes mMutex again while it is already held here. This works
                    // because this thread owns the mutex, and the lock is fully released only
                    // after the matching ReleaseMutex below.
                    ResetError();
                    mMutex.ReleaseMutex();
                    return;
                }

                // Collects at most one message for the type's read. An empty string at the end
                // means the read succeeded and the error is cleared.
                string error = "";

                // The type checks are separate if statements, not else-if, and each block only
                // runs when the cast matches. On a failed read the value stays empty while the
                // error text is set.
                if (mParameter as PvGenBoolean != null)
                {
                    bool read = false;
                    PvResult res = (mParameter as PvGenBoolean).GetValue(out read);

                    if (res.IsOK)
                    {
                        value = read.ToString();
                    }
                    else
                    {
                        error = "Read error: " + Utils.TrimFilename(res.Description);
                    }
                }

                if (mParameter as PvGenEnum != null)
                {
                    long read = 0;
                    PvResult res = (mParameter as PvGenEnum).GetValue(out read);
                    if (res.IsOK)
                    {
                        PvGenEnumEntry enumEntry = null;
                        // The numeric value is mapped back to its entry so that the list shows a
                        // name. For example, raw value 2 is shown as the name or display name of
                        // the entry whose value is 2.
                        res = (mParameter as PvGenEnum).GetEntryByValue(read, out enumEntry);

                        if (res.IsOK)
                        {
                            if (mUseDisplayNames)
                            {
                                enumEntry.GetDisplayName(out value);
                            }
                            else
                            {
                                enumEntry.GetName(out value);
                            }
                        }
                        else
                        {
                            error = "Read error: " + Utils.TrimFilename(res.Description);
                        }
                    }
                    else
                    {
                        error = "Read error: " + Utils.TrimFilename(res.Description);
                    }
                }

                if (mParameter as PvGenFloat != null)
                {
                    double read = 0.0;
                    PvResult res = (mParameter as PvGenFloat).GetValue(out read);

                    if (res.IsOK)
                    {
                        string unit = "";
                        (mParameter as PvGenFloat).GetUnit(out unit);
                        // For example, a reading of 12.5 with unit "ms" gives "12.5 ms". An empty
                        // unit leaves a trailing space.
                        value = read + " " + unit;

                        double min = double.MinValue, max = double.MaxValue;
                        (mParameter as PvGenFloat).GetMin(out min);
                        (mParameter as PvGenFloat).GetMax(out max);

                        // An out-of-range reading keeps its text but is flagged as an error. For
                        // example, 150 with max 100 shows "150 ms" with the range error.
                        if (read < min || read > max)
                        {
                            error = "Read error: parameter out of range";
                        }
                    }
                    else
                    {
                        error = "Read error: " + Utils.TrimFilename(res.Description);
                    }
                }

                if (mParameter as PvGenInteger != null)
                {
                    long read = 0;
                    PvResult res = (mParameter as PvGenInteger).GetValue(out read);
                    if (res.IsOK)
                    {
                        if (mIsMACAddress)
                        {
                            // MAC addresses are formatted from the full 64-bit value.
                            value = PvNetworkUtils.MACQuadToStr(read);
                        }
                        else if (mIsIPAddress)
                        {
                            // IP values are cast to uint, so only the low 32 bits are formatted as
                            // a dotted address.
                            value = PvNetworkUtils.IPDWORDToStr((uint)read);
                        }
                        else
                        {
                            PvGenRepresentation representation = (PvGenRepresentation)999;
                            (mParameter as PvGenInteger).GetRepresentation(ref representation);

                            // With a hexadecimal representation, 255 is shown as "0xFF". Otherwise
                            // it is shown in decimal.
                            if (representation == PvGenRepresentation.HexNumber)
                            {
                                value = "0x" + read.ToString("X");
                            }
                            else
                            {
                                value = read.ToString();
                            }

                            string unit = "";
                            (mParameter as PvGenInteger).GetUnit(out unit);
                            // Only plain integers get a unit. For example, 100 with unit "us"
                            // gives "100 us", while address text has no unit.
                            value += " " + unit;
                        }
                    }
                    else
                    {
                        error = "Read error: " + Utils.TrimFilename(res.Description);
                    }

                    long min = 0, max = 0;
                    (mParameter as PvGenInteger).GetMin(out min);
                    (mParameter as PvGenInteger).GetMax(out max);
                    // The limits are fetched whatever the result, but they are only compared after
                    // a successful read, so a failed read keeps its own message. Address
                    // parameters go through this range check too.
                    if (res.IsOK && (read < min || read > max))
                    {
                        error = "Read error: parameter out of range";
                    }
                }

                if (mParameter as PvGenString != null)
                {
                    string read = "";
                    PvResult res = (mParameter as PvGenString).GetValue(out read);
                    if (res.IsOK)
                    {
                        (mParameter as PvGenString).GetValue(out value);
                    }
                    else
                    {
                        error = "Read error: " + Utils.TrimFilename(res.Description);
                    }
                }

                if (mParameter as PvGenRegister != null)
                {
                    // Registers have no text form, so a fixed placeholder is shown instead of
                    // their bytes.
                    value = "{Register}";
                }

                if (error.Length <= 0)
                {
                    ResetError();
                }
                else
                {
                    SetError(error);
                }
            }
            catch (PvException ex)
            {
                // Any SDK exception from the calls above ends up here. Locals not yet filled keep
                // their defaults (false flags, empty value), and they are still stored by the
                // block below.
                SetError("Read error: " + Utils.TrimFilename(ex.Message));
            }

            // Publishes everything read in this pass together and marks the content valid,
            // including after an exception.
            mMutex.WaitOne();
            mAvailable = available;
            mReadable = readable;
            mWritable = writable;
            mValue = value;
            mContentValid = true;
            mMutex.ReleaseMutex();
        }

        public bool IsSelector
        {
            // True when this parameter selects at least one other parameter.
            get { return mSelectees.PvSize != 0; }
        }

        public bool IsSelectee
        {
            // True when at least one other parameter selects this one.
            get { return mSelectors.PvSize != 0; }
        }

        private void ResetError()
        {
            mMutex.WaitOne();
            mError = false;
            mErrorDescription = "";
            mMutex.ReleaseMutex();
        }

        private void SetError(string aDescription)
        {
            mMutex.WaitOne();
            mError = true;
            mErrorDescription = aDescription;
            mMutex.ReleaseMutex();
        }

        /// <summary>
        /// While an error description is present, it replaces the parameter's own tooltip on the
        /// list item. Clearing the error restores the tooltip on the next call.
        /// </summary>
        public void UpdateToolTip()
        {
            string errorDescription;

            mMutex.WaitOne();
            errorDescription = mErrorDescription;
            mMutex.ReleaseMutex();

            if (mListViewItem != null)
            {
                mListViewItem.ToolTipText = errorDescription.Length > 0 ? errorDescription : mToolTip;
            }
        }

        public bool Error
        {
            get { return mError; }
        }

        public string ErrorDescription
        {
            get
            {
                string result;

                mMutex.WaitOne();
                result = mErrorDescription;
                mMutex.ReleaseMutex();

                return result;
            }
        }

        /// <summary>
        /// Returns an empty string until the first Update. With aForDisplay true, it also stores
        /// the current state as the drawn snapshot, which clears NeedsRefresh until something
        /// changes again. Callers that only need the text pass false so the snapshot stays as it
        /// was.
        /// </summary>
        public string GetValue(bool aForDisplay)
        {
            mMutex.WaitOne();
            if (!mContentValid)
            {
                mMutex.ReleaseMutex();
                return "";
            }

            if (aForDisplay)
            {
                mLastValue = mValue;
                mLastError = mError;
                mLastErrorDescription = mErrorDescription;
                mLastReadable = mReadable;
                mLastWritable = mWritable;
                mLastAvailable = mAvailable;
            }

            string value = mValue;
            mMutex.ReleaseMutex();

            return value;
        }

        /// <summary>
        /// Caches text entered through an editor without rereading the device. Moving the old value
        /// into mLastValue makes NeedsRefresh report the change.
        /// </summary>
        private void SetValue(string aValue)
        {
            mMutex.WaitOne();
            mLastValue = mValue;
            mValue = aValue;
            mMutex.ReleaseMutex();
        }

        /// <summary>
        /// Builds the description text, with &lt;b&gt; tags for emphasis and \n line breaks. The
        /// order is: selector names, description, type-specific limits, general details, then one
        /// block per enumeration entry.
        /// </summary>
        public override string Summary
        {
            get
            {
                string details = "";
                string fullDetails = "";

                if (mSelectors.PvSize > 0)
                {
                    fullDetails += "Selectors: ";
                    PvGenParameter selectingParameter = null;
                    for (uint i = 0; i < mSelectors.PvSize; i++)
                    {
                        selectingParameter = mSelectors.GetItem(i);
                        fullDetails = fullDetails + "<b>" + selectingParameter.Name + "</b>, ";
                    }
                    // Removes the final ", " left by the loop. For example, "Selectors: <b>A</b>,
                    // <b>B</b>, " becomes "Selectors: <b>A</b>, <b>B</b>".
                    fullDetails = fullDetails.Substring(0, fullDetails.Length - 2);
                    fullDetails += "\n\n";
                }

                string description = "";
                mParameter.GetDescription(out description);
                fullDetails += description;
                if (description.Length > 0)
                {
                    fullDetails += "\n";
                }

                PvGenType type = (PvGenType)999;
                mParameter.GetType(ref type);

                switch (type)
                {
                    case PvGenType.Enumeration:
                        {
                            PvGenEnum enumerationParameter = mParameter as PvGenEnum;
                            PvGenEnumEntry enumerationEntry = null;
                            long enumerationEntriesCount = 0;

                            enumerationParameter.GetEntriesCount(out enumerationEntriesCount);
                            // Every entry is listed, including unavailable ones, unlike
                            // ConfigureCombo, which skips them.
                            for (long i = 0; i < enumerationEntriesCount; i++)
                            {
                                enumerationParameter.GetEntryByIndex(i, out enumerationEntry);

                                string displayName = "";
                                enumerationEntry.GetDisplayName(out displayName);
                                string entryDetails = "<b>" + displayName + "</b>\n";

                                enumerationEntry.GetDescription(out description);
                                if (description.Length > 0)
                                {
                                    entryDetails += description;
                                    entryDetails += "\n";
                                }
                                entryDetails += "\n";

                                string name = "";
                                enumerationEntry.GetName(out name);
                                long value = 0;
                                enumerationEntry.GetValue(out value);
                                // The value is written both ways. For example, entry value 10 is
                                // shown as "10 (0xA)".
                                string namevalue = "Enum Entry Name: <b>" + name + "</b>\nEnum Entry Value: <b>" + value.ToString() + " (0x" + value.ToString("X") + ")</b>\n";
                                entryDetails += namevalue;

                                PvGenNameSpace nameSpace = (PvGenNameSpace)999;
                                enumerationEntry.GetNameSpace(ref nameSpace);
                                PvGenVisibility visibility = (PvGenVisibility)999;
                                enumerationEntry.GetVisibility(ref visibility);
                                string uniqueNameVisibility = "Name Space: <b>" + nameSpace.ToString() + "</b>\nVisibility:<b>" + visibility.ToString() + "</b>\n";
                                entryDetails += uniqueNameVisibility;

                                details += entryDetails;
                                details += "\n";
                            }
                        }
                        break;

                    case PvGenType.String:
                        {
                            fullDetails += "\n";
                            PvGenString stringParameter = mParameter as PvGenString;
                            long lengthMax = 0;
                            stringParameter.GetMaxLength(out lengthMax);
                            string maximumLength = "Max Length: <b>" + lengthMax.ToString() + "</b> bytes\n";
                            fullDetails += maximumLength;
                        }
                        break;

                    case PvGenType.Integer:
                        {
                            fullDetails += "\n";
                            PvGenInteger integerParameter = mParameter as PvGenInteger;

                            PvGenRepresentation representation = (PvGenRepresentation)999;
                            integerParameter.GetRepresentation(ref representation);

                            long minimum = long.MinValue;
                            long maximum = long.MaxValue;
                            integerParameter.GetMin(out minimum);
                            integerParameter.GetMax(out maximum);

                            string minmax;
                            // Limits that exactly match a common integer width are shown as a
                            // width label instead of numbers. The 64-bit pair is checked first.
                            // For example, min int.MinValue and max int.MaxValue give "Unbound
                            // signed 32 bits integer", while min 0 and max 1000 give "Min: 0 Max:
                            // 1000", or hexadecimal numbers for a hex representation.
                            if (maximum == long.MaxValue && minimum == long.MinValue)
                            {
                                minmax = "Unbound signed 64 bits integer\n";
                            }
                            else if (maximum == int.MaxValue && minimum == int.MinValue)
                            {
                                minmax = "Unbound signed 32 bits integer\n";
                            }
                            else if (maximum == uint.MaxValue && minimum == 0)
                            {
                                minmax = "Unbound unsigned 32 bits integer\n";
                            }
                            else if (maximum == short.MaxValue && minimum == short.MinValue)
                            {
                                minmax = "Unbound signed 16 bits integer\n";
                            }
                            else if (maximum == ushort.MaxValue && minimum == 0)
                            {
                                minmax = "Unbound unsigned 16 bits integer\n";
                            }
                            else if (representation == PvGenRepresentation.HexNumber)
                            {
                                minmax = "Min: <b>0x" + minimum.ToString("X") + "</b> Max: <b>0x" + maximum.ToString("X") + "</b>\n";
                            }
                            else
                            {
                                minmax = "Min: <b>" + minimum.ToString() + "</b> Max: <b>" + maximum.ToString() + "</b>\n";
                            }
                            fullDetails += minmax;

                            long increment = 1;
                            integerParameter.GetIncrement(out increment);
                            string incr = "Increment: <b>" + increment.ToString() + "</b>\n";
                            fullDetails += incr;
                        }
                        break;

                    case PvGenType.Float:
                        {
                            fullDetails += "\n";
                            PvGenFloat floatParameter = mParameter as PvGenFloat;
                            double maximum = double.MaxValue;
                            double minimum = double.MinValue;
                            floatParameter.GetMax(out maximum);
                            floatParameter.GetMin(out minimum);

                            string minmax = "Min: <b>" + minimum.ToString() + "</b> Max: <b>" + maximum.ToString() + "</b>\n";
                            fullDetails += minmax;
                        }
                        break;

                    case PvGenType.Register:
                        {
                            fullDetails += "\n";
                            PvGenRegister registerParameter = mParameter as PvGenRegister;
                            long length = 0;
                            registerParameter.GetLength(out length);
                            string lengthText = "Length: <b>" + length.ToString() + "</b> bytes\n";
                            // Registers can't be edited in this browser, so only their byte length
                            // is shown.
                            fullDetails += "This feature can only be accessed programmatically.\n";
                            fullDetails += lengthText;
                        }
                        break;
                }

                fullDetails += "\n";
                // Uses mName, which is the display name or the feature name depending on the
                // setting, unlike the selector list above, which always uses feature names.
                string generalDetails = "Feature Name: <b>" + mName + "</b>\nType: <b>" + mTypeString +
                    "</b>\nName Space: <b>" + mNameSpace + "</b>\nVisibility: <b>" + mVisibility +
                    "</b>\nStreamable: <b>" + mStreamable + "</b>\n";
                fullDetails += generalDetails;

                // The enumeration entry blocks go after the general details, separated by a blank
                // line.
                if (details.Length > 0)
                {
                    fullDetails += "\n";
                    fullDetails += details;
                }

                return fullDetails;
            }
        }

        public bool IsReadable
        {
            get { return mReadable; }
        }

        public bool IsWritable
        {
            get { return mWritable; }
        }

        public bool IsAvailable
        {
            get { return mAvailable; }
        }

        /// <summary>
        /// Compares the current value, error flag and access flags with the snapshot from
        /// GetValue(true). A change in the error description alone, with the flag unchanged, does
        /// not count.
        /// </summary>
        public bool NeedsRefresh
        {
            get
            {
                bool value;

                mMutex.WaitOne();
                value = mValue != mLastValue ||
                    mError != mLastError ||
                    mReadable != mLastReadable ||
                    mWritable != mLastWritable ||
                    mAvailable != mLastAvailable;
                mMutex.ReleaseMutex();

                return value;
            }
        }

        public PvGenType Type
        {
            get { return mType; }
        }

        public bool IsIPAddress
        {
            get { return mIsIPAddress; }
        }

        public bool IsMACAddress
        {
            get { return mIsMACAddress; }
        }

        public bool ContentValid
        {
            get { return mContentValid; }
        }

        public bool Visible
        {
            get { return mVisible; }
            set { mVisible = value; }
        }

        /// <summary>
        /// An unreadable parameter just shows the cached text, such as "{Not available}".
        /// Otherwise, address integers and strings are reread from the device. Any other type
        /// leaves the text box unchanged.
        /// </summary>
        public void ConfigureTextBox(TextBox aTextBox)
        {
            if (!IsReadable)
            {
                aTextBox.Text = mValue;
                return;
            }

            if (mParameter as PvGenInteger != null)
            {
                // A feature name is in at most one of the two address lists, so only one of these
                // two blocks sets the text. On a failed read, the cached text from the last Update
                // is shown instead.
                if (IsIPAddress)
                {
                    long read = 0;
                    PvResult res = (mParameter as PvGenInteger).GetValue(out read);
                    if (res.IsOK)
                    {
                        aTextBox.Text = PvNetworkUtils.IPDWORDToStr((uint)read);
                    }
                    else
                    {
                        aTextBox.Text = GetValue(false);
                    }
                }
                if (IsMACAddress)
                {
                    long read = 0;
                    PvResult res = (mParameter as PvGenInteger).GetValue(out read);
                    if (res.IsOK)
                    {
                        aTextBox.Text = PvNetworkUtils.MACQuadToStr(read);
                    }
                    else
                    {
                        aTextBox.Text = GetValue(false);
                    }
                }
            }

            PvGenString stringParameter = mParameter as PvGenString;
            if (stringParameter != null)
            {
                try
                {
                    string read = "";
                    stringParameter.GetValue(out read);
                    aTextBox.Text = read;
                }
                catch (System.Exception)
                {
                    // An exception while reading falls back to the cached text, so the box still
                    // shows the last known value.
                    aTextBox.Text = GetValue(false);
                }
            }
        }

        /// <summary>
        /// Converts the text back to the parameter's type: dotted addresses and MAC text to
        /// integers, strings as they are. It then caches the text as typed and redraws the list
        /// item. Other types are ignored.
        /// </summary>
        public void ApplyTextBox(TextBox aTextBox)
        {
            if (mParameter as PvGenInteger != null)
            {
                if (IsIPAddress)
                {
                    (mParameter as PvGenInteger).SetValue((long)PvNetworkUtils.IPStrToDWORD(aTextBox.Text));
                    SetValue(aTextBox.Text);
                    UpdateDisplay();
                }
                if (IsMACAddress)
                {
                    (mParameter as PvGenInteger).SetValue((long)PvNetworkUtils.MACStrToQuad(aTextBox.Text));
                    SetValue(aTextBox.Text);
                    UpdateDisplay();
                }
            }

            if (mParameter as PvGenString != null)
            {
                (mParameter as PvGenString).SetValue(aTextBox.Text);
                SetValue(aTextBox.Text);
                UpdateDisplay();
            }
        }

        /// <summary>
        /// Sets limits, step, hexadecimal mode and value for integer and float parameters. If a
        /// limit call throws, the limits not yet fetched keep their defaults, such as long.MinValue
        /// and long.MaxValue.
        /// </summary>
        public void ConfigureNumericUpDown(NumericUpDown aUpDown)
        {
            PvGenInteger integerParameter = mParameter as PvGenInteger;
            if (integerParameter != null)
            {
                long minimum = long.MinValue;
                long maximum = long.MaxValue;
                long increment = 1;
                try
                {
                    integerParameter.GetMin(out minimum);
                    integerParameter.GetMax(out maximum);
                    integerParameter.GetIncrement(out increment);
                }
                catch (System.Exception)
                {
                }

                aUpDown.DecimalPlaces = 0;
                PvGenRepresentation representation = (PvGenRepresentation)999;
                integerParameter.GetRepresentation(ref representation);
                aUpDown.Hexadecimal = (representation == PvGenRepresentation.HexNumber);
                aUpDown.Minimum = minimum;
                aUpDown.Maximum = maximum;
                aUpDown.Increment = increment;

                long read = 0;
                PvResult res = integerParameter.GetValue(out read);
                if (!res.IsOK)
                {
                    // The cached text only parses when it is a bare number. Text with a unit or an
                    // error placeholder gives 0.
                    string s = GetValue(false);
                    decimal d = 0;
                    if (decimal.TryParse(s, out d))
                    {
                        read = (long)d;
                    }
                    else
                    {
                        read = 0;
                    }
                }
                // Widens the range to include the reading, because setting NumericUpDown.Value
                // outside its Minimum and Maximum throws. For example, with max 100 and a reading
                // of 120, Maximum becomes 120.
                if (aUpDown.Maximum < read)
                {
                    aUpDown.Maximum = read;
                }
                if (aUpDown.Minimum > read)
                {
                    aUpDown.Minimum = read;
                }
                aUpDown.Value = read;
            }

            PvGenFloat floatParameter = mParameter as PvGenFloat;
            if (floatParameter != null)
            {
                double minimum = double.MinValue;
                double maximum = double.MaxValue;
                try
                {
                    floatParameter.GetMin(out minimum);
                    floatParameter.GetMax(out maximum);
                }
                catch (System.Exception)
                {
                }

                // Floats are edited with three decimals and a step of 1. The limits are converted
                // to decimal, and a limit at or beyond decimal's range becomes decimal's own limit.
                aUpDown.DecimalPlaces = 3;
                aUpDown.Hexadecimal = false;
                aUpDown.Minimum = minimum <= (double)decimal.MinValue ? decimal.MinValue : (decimal)minimum;
                aUpDown.Maximum = maximum >= (double)decimal.MaxValue ? decimal.MaxValue : (decimal)maximum;
                aUpDown.Increment = 1;

                try
                {
                    double read = 0.0;
                    floatParameter.GetValue(out read);
                    // Casting a huge double to decimal, or a value outside the control's range,
                    // throws. The catch then falls back to the cached text.
                    aUpDown.Value = (decimal)read;
                }
                catch (System.Exception)
                {
                    string s = GetValue(false);
                    decimal d = 0;
                    if (decimal.TryParse(s, out d))
                    {
                        aUpDown.Value = d;
                    }
                    else
                    {
                        aUpDown.Value = 0;
                    }
                }
            }
        }

        /// <summary>
        /// The integer path casts the decimal to long, which drops any fraction. Either way, the
        /// cached text becomes the control's value without a unit until the next Update reformats
        /// it.
        /// </summary>
        public void ApplyNumericUpDown(NumericUpDown aUpDown)
        {
            PvGenInteger integerParameter = mParameter as PvGenInteger;
            if (integerParameter != null)
            {
                integerParameter.SetValue((long)aUpDown.Value);
                SetValue(aUpDown.Value.ToString());
                UpdateDisplay();
            }

            PvGenFloat floatParameter = mParameter as PvGenFloat;
            if (floatParameter != null)
            {
                floatParameter.SetValue((double)aUpDown.Value);
                SetValue(aUpDown.Value.ToString());
                UpdateDisplay();
            }
        }

        public void ConfigureButton(Button aButton)
        {
            PvGenCommand command = mParameter as PvGenCommand;
            if (command != null)
            {
                // The button caption is the shown name, which is the display name or the feature
                // name depending on the setting.
                aButton.Text = Name;
            }
        }

        public void ApplyButton(Button aButton)
        {
            PvGenCommand command = mParameter as PvGenCommand;
            if (command != null)
            {
                // Only starts the command. Later Update calls show "{Executing}" until the command
                // reports it is done, and then "{Command}".
                command.Execute();
            }
        }

        /// <summary>
        /// Rebuilds the items each time. Booleans always get "False" at index 0 and "True" at index
        /// 1. Enumerations get one item per available entry, so an item's index need not match the
        /// entry's index, and each item carries its own value.
        /// </summary>
        public void ConfigureCombo(ComboBox aComboBox)
        {
            aComboBox.Items.Clear();

            PvGenBoolean booleanParameter = mParameter as PvGenBoolean;
            if (booleanParameter != null)
            {
                aComboBox.Items.Add("False");
                aComboBox.Items.Add("True");
                try
                {
                    bool read = false;
                    booleanParameter.GetValue(out read);
                    aComboBox.SelectedIndex = read ? 1 : 0;
                }
                catch (System.Exception)
                {
                    string s = GetValue(false);
                    aComboBox.SelectedIndex = (s.ToLower() == "true") ? 1 : 0;
                }
            }

            PvGenEnum enumParameter = mParameter as PvGenEnum;
            if (enumParameter != null)
            {
                string str = "";
                try
                {
                    enumParameter.GetValue(out str);
                }
                catch (System.Exception)
                {
                    // The cached fallback matches an entry below only when it equals the feature
                    // name. With display names on, it usually doesn't, and no item is selected.
                    str = GetValue(false);
                }

                PvGenEnumEntry entry = null;
                long count = 0;
                enumParameter.GetEntriesCount(out count);
                for (long i = 0; i < count; i++)
                {
                    enumParameter.GetEntryByIndex(i, out entry);
                    if (entry.Available)
                    {
                        string displayName = "";
                        string name = "";
                        long value = 0;

                        entry.GetDisplayName(out displayName);
                        entry.GetName(out name);
                        entry.GetValue(out value);

                        // The item shows the display name or the name, depending on the setting.
                        // The current value is matched by name, not by the shown text.
                        EnumEntryComboItem item = new EnumEntryComboItem(mUseDisplayNames ? displayName : name,
                            value, name);
                        int index = aComboBox.Items.Add(item);
                        if (name == str)
                        {
                            aComboBox.SelectedIndex = index;
                        }
                    }
                }
            }
        }

        public void ApplyCombo(ComboBox aComboBox)
        {
            PvGenBoolean booleanParameter = mParameter as PvGenBoolean;
            if (booleanParameter != null)
            {
                // Index 1 is "True", as built by ConfigureCombo. Any other index, including -1 for
                // no selection, writes false.
                booleanParameter.SetValue(aComboBox.SelectedIndex == 1);
                SetValue(aComboBox.SelectedIndex == 1 ? "True" : "False");
                UpdateDisplay();
            }

            PvGenEnum enumParameter = mParameter as PvGenEnum;
            if (enumParameter != null)
            {
                if (aComboBox.SelectedItem != null)
                {
                    EnumEntryComboItem entry = aComboBox.SelectedItem as EnumEntryComboItem;
                    if (entry != null)
                    {
                        // Writes the selected item's ValueInt to the device and caches its
                        // ValueString as the shown text.
                        enumParameter.SetValue(entry.ValueInt);
                        SetValue(entry.ValueString);
                        UpdateDisplay();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing once the control is gone or has no window handle, because BeginInvoke needs
        /// one. Update runs on the thread that raised the event, and only the list notification is
        /// queued to the control's thread.
        /// </summary>
        void OnParameterChanged(PvGenParameter aParameter)
        {
            if (mBrowserControl != null && mBrowserControl.IsHandleCreated)
            {
                Update();

                // Notifies only when the state differs from what was last drawn and the parameter
                // has a list item.
                if (NeedsRefresh && ListViewItem != null)
                {
                    mBrowserControl.BeginInvoke(mBrowserControl.NotifyUpdate, mNotifyParams);
                }
            }
        }

        /// <summary>
        /// Removes the event handler first, while mParameter is still set. Afterwards, methods that
        /// use mParameter, mSelectors or the list item can no longer run.
        /// </summary>
        public void Release()
        {
            mParameter.OnParameterUpdate -= OnParameterChanged;
            mBrowserControl = null;
            mParameter = null;
            mSelectors = null;
            mSelectees = null;
            mNotifyParams = null;
            mListViewItem = null;
        }

        /// <summary>
        /// Only defers to BrowserData.
        /// </summary>
        public override void AddToList(List<ListViewItem> aList, bool aForceAll)
        {
            base.AddToList(aList, aForceAll);
        }

        /// <summary>
        /// Writes the cached value into sub-item 1 of the list item without taking a display
        /// snapshot. After an Apply, NeedsRefresh therefore stays true until the next
        /// GetValue(true). mListViewItem must be set before this is called.
        /// </summary>
        public void UpdateDisplay()
        {
            mListViewItem.SubItems[1].Text = GetValue(false);
        }
    }
}
