/*
 * Holds the state of one chosen camera bridge: the bridge object, the templates and XML IDs
 * offered for it, the current choices and a status text. Port and Type start as -1 cast to their
 * enums, and Reset leaves them and Bridge untouched.
 */
using System;
using System.Collections.Generic;
using PvDotNet;

namespace PvGUIDotNet
{
    /// <summary>
    /// Stores the selected camera bridge information.
    /// </summary>
    class CameraBridge
    {
        public PvCameraBridge Bridge;
        public string SelectedTemplate;
        public string SelectedXMLID;
        public string Path;
        public string CameraID;
        public PvDeviceSerial Port = unchecked((PvDeviceSerial)(-1));
        public PvCameraBridgeType Type = unchecked((PvCameraBridgeType)(-1));
        public List<string> Templates = new List<string>();
        public List<string> XMLIDs = new List<string>();
        public string Status;

        public void Reset()
        {
            try
            {
                // Any exception from Disconnect is swallowed, including the one a null Bridge
                // raises, so the clearing below still runs.
                Bridge.Disconnect();
            }
            catch (Exception)
            {
            }

            Templates.Clear();
            XMLIDs.Clear();
            SelectedTemplate = "";
            SelectedXMLID = "";
            Path = "";
            CameraID = "";
            Status = "";
        }
    }
}
