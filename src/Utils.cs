/*
 * Static helpers for the WinForms UI: a Win32 window-lock import, forced double buffering, lookup
 * by name in a property list, and trimming a source-location prefix from message text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PvDotNet;

namespace PvGUIDotNet
{
    internal class Utils
    {
        [DllImport("user32.dll")]
        public static extern Boolean LockWindowUpdate(IntPtr hWndLock);

        /// <summary>
        /// Does nothing in a terminal server session. Otherwise it sets the non-public
        /// DoubleBuffered property through reflection.
        /// </summary>
        public static void SetDoubleBuffered(Control c)
        {
            if (SystemInformation.TerminalServerSession == true)
            {
                return;
            }

            typeof(Control).GetProperty("DoubleBuffered",
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic).SetValue(c, true, null);
        }

        /// <summary>
        /// Returns the first exact, case-sensitive name match, or null when none is found.
        /// </summary>
        public static PvProperty GetProperty(List<PvProperty> aList, string aName)
        {
            foreach (PvProperty tItem in aList)
            {
                if (tItem.Name == aName)
                {
                    return tItem;
                }
            }

            return null;
        }

        /// <summary>
        /// When ".cpp:" appears after position 0, returns the text after the next space. "a.cpp:12
        /// Error text" gives "Error text". With no such space, or nothing after it, the input is
        /// returned unchanged.
        /// </summary>
        public static string TrimFilename(string aString)
        {
            int tIndex = aString.IndexOf(".cpp:");
            if (tIndex > 0)
            {
                int tLen = aString.Length;
                tIndex = aString.IndexOf(" ", tIndex + 1);
                int tCopyLen = tLen - (tIndex + 1);
                if (tIndex > 0 && tCopyLen > 0)
                {
                    return aString.Substring(tIndex + 1, tCopyLen);
                }
            }

            return aString;
        }
    }
}
