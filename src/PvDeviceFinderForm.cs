/*
 * Runs a modal device picker that discovers devices through PvSystem on a background thread and
 * shows them in a tree, with each device node under its interface node. ThreadProc repeatedly runs
 * Find while holding mRefreshing, then passes every interface and device to OnDeviceFound.
 * OnDeviceFound updates the interface and device maps under mMapsGate and posts OnRefreshData to
 * the UI thread. OnRefreshData brings tree nodes in line with the maps and drops devices not
 * updated for over 2000 ms. Tree selection drives both attribute lists and the OK and IP buttons,
 * and closing with OK resolves the selected node into Selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using PvDotNet;

namespace PvGUIDotNet
{
    public partial class PvDeviceFinderForm : Form
    {
		/// <summary>
		/// Indices into imageList: the values 0 to 28 line up with the 29 image keys set in
		/// InitializeComponent, so adding an image means adding both at the same position.
		/// </summary>
		internal const int IMG_IPORT = 0;
		internal const int IMG_GEV = 1;
		internal const int IMG_IPORT_BAD = 2;
		internal const int IMG_GEV_BAD = 3;
		internal const int IMG_BRAVEREL = 4;
		internal const int IMG_INTERFACE = 5;
		internal const int IMG_SYSTEM = 6;
		internal const int IMG_EBUS = 7;
		internal const int IMG_INTERFACE_ERROR = 8;
		internal const int IMG_INTERFACE_WARNING = 9;
		internal const int IMG_EBUS_ERROR = 10;
		internal const int IMG_EBUS_WARNING = 11;
		internal const int IMG_GEV_WARNING = 12;
		internal const int IMG_HUB = 13;
		internal const int IMG_HUB_EBUS = 14;
		internal const int IMG_HUB_WARNING = 15;
		internal const int IMG_HUB_ERROR = 16;
		internal const int IMG_USB = 17;
		internal const int IMG_USB_EBUS = 18;
		internal const int IMG_USB_WARNING = 19;
		internal const int IMG_USB_ERROR = 20;
		internal const int IMG_U3V = 21;
		internal const int IMG_U3V_EBUS = 22;
		internal const int IMG_U3V_WARNING = 23;
		internal const int IMG_U3V_ERROR = 24;
		internal const int IMG_GEV_DISABLED = 25;
		internal const int IMG_IPORT_DISABLED = 26;
		internal const int IMG_U3V_DISABLED = 27;
		internal const int IMG_USB_DISABLED = 28;

		//// MEMBERS
		private PvSystem         mSystem = new PvSystem();
		private System.Drawing.Font    mFontBold;
		/// <summary>
		/// Set by StopThread and by FormClosing on OK, and polled by ThreadProc's loop and by
		/// OnDeviceFound, so later callbacks return before touching the maps.
		/// </summary>
		private bool             mStopThread;
		private Thread           mThread;
		/// <summary>
		/// Created in Load. ThreadProc holds it around each Find, and UI handlers hold it while
		/// they read the selection or show a dialog. ThreadProc only tries it with a zero timeout,
		/// so no new Find starts while a handler holds it.
		/// </summary>
		private System.Threading.Mutex        mRefreshing;
		/// <summary>
		/// Guards mInterfaceMap and mDeviceMap between the discovery thread and the UI thread. A
		/// Mutex can be re-entered by its owning thread, which matters because OnRefreshData calls
		/// UpdateSelection while already holding it.
		/// </summary>
		private System.Threading.Mutex        mMapsGate = new System.Threading.Mutex();
		/// <summary>
		/// Reset in Load, and set either by FormClosing on OK or by the select-from-IP path.
		/// </summary>
		private PvDeviceInfo     mSelection;
		/// <summary>
		/// Filled only by RefreshInterfaces. OnDeviceFound updates existing entries here but never
		/// adds any.
		/// </summary>
		private Dictionary<string, TreeItemInfoInterface> mInterfaceMap = new Dictionary<string, TreeItemInfoInterface>();
		/// <summary>
		/// Entries are added in OnDeviceFound and removed by the aging pass in OnRefreshData.
		/// </summary>
		private Dictionary<string, TreeItemInfoDevice>    mDeviceMap = new Dictionary<string, TreeItemInfoDevice>();
		/// <summary>
		/// The visibility flags are read at load time to filter interfaces and set button
		/// visibility, and again on each discovery callback. The selectable flags are read when a
		/// device item is created and on each selection change.
		/// </summary>
		private bool             mGEVVisible = true;
		private bool             mU3VVisible = true;
		private bool             mBraverelProtocolVisible = true;
		private bool             mGEVSelectable = true;
		private bool             mU3VSelectable = true;
		/// <summary>
		/// Unlike the other kinds, Braverel devices are not selectable unless this is set.
		/// </summary>
		private bool             mBraverelProtocolSelectable;
		/// <summary>
		/// Mirrors the checkbox. ThreadProc sets SubnetBroadcastEnabled to its negation, and
		/// OnRefreshData only adds nodes for unreachable devices while it is true.
		/// </summary>
		private bool             mShowUnreachable;
		/// <summary>
		/// Posted with BeginInvoke from the discovery thread, and run with Invoke from the checkbox
		/// handler.
		/// </summary>
		internal RefreshData     mRefreshData;

		//// CONSTRUCTION
		public PvDeviceFinderForm()
        {
            this.InitializeComponent();

            // Initialize variables
            mRefreshData = new RefreshData(this.OnRefreshData);
            // Needs InitializeComponent to have run first, because it copies treeView's font.
            mFontBold = new Font(this.treeView.Font, FontStyle.Bold);
        }

		//// ACCESSORS
		public PvDeviceInfo Selected
		{
			// Stays null until a device is resolved when the dialog closes with OK.
			get
			{
				return mSelection;
			}
		}
		public bool GEVVisible
		{
			get
			{
				return mGEVVisible;
			}
			set
			{
				mGEVVisible = value;
			}
		}
		public bool GEVSelectable
		{
			get
			{
				return mGEVSelectable;
			}
			set
			{
				mGEVSelectable = value;
			}
		}
		public bool BraverelProtocolVisible
		{
			get
			{
				return mBraverelProtocolVisible;
			}
			set
			{
				mBraverelProtocolVisible = value;
			}
		}
		public bool BraverelProtocolSelectable
		{
			get
			{
				return mBraverelProtocolSelectable;
			}
			set
			{
				mBraverelProtocolSelectable = value;
			}
		}
		public bool U3VVisible
		{
			get
			{
				return mU3VVisible;
			}
			set
			{
				mU3VVisible = value;
			}
		}
		public bool U3VSelectable
		{
			get
			{
				return mU3VSelectable;
			}
			set
			{
				mU3VSelectable = value;
			}
		}

		//// IMPLEMENTATION
		private void PvDeviceFinderWnd_Load(object sender, EventArgs e)
        {
			// Initialize Members
			mSelection = null;
			// Setting Checked to the value it already has raises no CheckedChanged, so this does
			// not trigger a refresh here.
			showUnreachableCheckBox.Checked = mShowUnreachable;

			// Subscribed before the thread starts, so callbacks raised during the first Find reach
			// the maps.
			mSystem.OnDeviceFound += new OnDeviceFoundHandler(OnDeviceFound);

            // Initialize list tree
            RefreshInterfaces();

			// Create thread
			mStopThread = false;
			// Must exist before the thread starts, since ThreadProc's first step is WaitOne(0) on
			// it.
			mRefreshing = new Mutex();
			mThread = new Thread(ThreadProc);
			// The form travels inside an object array because ThreadProc is static and takes a
			// single object parameter.
			object[] pparams = { this };
			mThread.Start(pparams);

			//// Disable IP configuration if there is no GEV and no Braverel
			ipConfigurationButton.Visible = (mGEVVisible || mBraverelProtocolVisible);
			// Both buttons act only on network devices, so they are hidden when neither GEV nor
			// Braverel devices are visible.
			selectFromIPAddressButton.Visible = (mGEVVisible || mBraverelProtocolVisible);

			//// OK button will be handled on selection
			okButton.Enabled = false;
        }
		/// <summary>
		/// Rebuilds the top-level nodes from mSystem's interfaces, filtered by visibility. It
		/// clears the tree but not the map, so an entry with the same index is overwritten.
		/// Example: with 3 interfaces, one of them U3V, and mU3VVisible false, two nodes are added.
		/// </summary>
		void RefreshInterfaces()
		{
            treeView.Nodes.Clear();

            // Enumerate interfaces
            PvInterface iface = null;
            for ( uint i = 0; i < mSystem.InterfaceCount; ++i )
            {
				// Fill interface
				iface = mSystem.GetInterface( i );

				//// Filter interface types
				switch ( iface.Type )
				{
					case PvInterfaceType.PvInterfaceTypeU3V:
						{
							if ( !mU3VVisible )
							{
								// Inside the switch, continue moves the for loop to the next
								// interface and skips the add below.
								continue;
							}
						}
						break;
					case PvInterfaceType.PvInterfaceTypeGEV:
						{
							// A network interface stays listed if either GEV or Braverel devices are
							// visible, since both are found under it.
							if ( !mGEVVisible && !mBraverelProtocolVisible )
							{
								continue;
							}
						}
						break;
					// Interface types other than U3V and GEV are always listed.
					default:
						break;
				}

				// Add it to tree and map and fill item
				TreeItemInfoInterface ii = TreeItemInfoInterface.Create(iface);
				// Updated before the node is created, because the node's image comes from
				// ii.Image.
				ii.Update( mSystem, iface );

				TreeNode node = treeView.Nodes.Add( iface.UniqueID, iface.DisplayID, ii.Image, ii.Image );
				node.Tag = ii;
				// Two-way link between node and item: UpdateSelection goes from node to item
				// through Tag, and OnRefreshData goes from item to node through Node.
				ii.Node = node;
				node.ImageIndex = node.SelectedImageIndex = ii.Image;

				string index = "";
                TreeItemInfoInterface.GetIndex( iface, ref index );
				// Device items store this same index as their InterfaceIndex, and it is used later
				// to find their parent node.
				mInterfaceMap[index] = ii;
            }

			// Expand all
			treeView.ExpandAll();
		}
		/// <summary>
		/// Runs on the discovery thread, both as PvSystem's OnDeviceFound handler and when
		/// ThreadProc calls it directly. A null device only refreshes the interface item.
		/// </summary>
		void OnDeviceFound(PvDotNet.PvInterface aInterface, PvDeviceInfo aDeviceInfo, ref bool aIgnore )
		{
			// Returning before taking the gate lets shutdown proceed without waiting on the maps.
			if ( mStopThread )
			{
				return;
			}

			// Every return after this point must release the gate. The early returns in the switch
			// below each release it explicitly, so any new case has to do the same.
			mMapsGate.WaitOne();

			//// Update Interface
			string interfaceIndex = "";
			TreeItemInfoInterface.GetIndex( aInterface, ref interfaceIndex );
			if ( mInterfaceMap.ContainsKey( interfaceIndex ) )
			{
				var ii = mInterfaceMap[interfaceIndex];
				ii.Update( mSystem, aInterface );
			}

			//// Update Device if this is not the interface notification
			if ( aDeviceInfo != null )
			{
				// USB devices share the U3V visibility flag. Device types not named here are never
				// filtered.
				switch ( aDeviceInfo.Type )
				{
					case PvDeviceInfoType.PvDeviceInfoTypeGEV:
						{
							if ( !mGEVVisible )
							{
								mMapsGate.ReleaseMutex();
								return;
							}
						}
						break;
					case PvDeviceInfoType.PvDeviceInfoTypeBraverelProtocol:
						{
							if ( !mBraverelProtocolVisible )
							{
								mMapsGate.ReleaseMutex();
								return;
							}
						}
						break;
					case PvDeviceInfoType.PvDeviceInfoTypeUSB:
					case PvDeviceInfoType.PvDeviceInfoTypeU3V:
						{
							if ( !mU3VVisible )
							{
								mMapsGate.ReleaseMutex();
								return;
							}
						}
						break;
					default:
						break;
				}

				// Add to or find in map
				string index = "";
				TreeItemInfoDevice.GetIndex( aInterface, aDeviceInfo, ref index);

				TreeItemInfoDevice di = null;
				// The selectable flags are fixed into the item when it is created. An existing
				// entry is reused so its tree node survives across passes.
				if ( !mDeviceMap.ContainsKey( index ))
				{
					di = TreeItemInfoDevice.Create( aDeviceInfo, mGEVSelectable, mU3VSelectable, mBraverelProtocolSelectable);
					mDeviceMap[index] = di;
				}
				else
				{
					di = mDeviceMap[index];
				}

				// update
				di.Update( aInterface, aDeviceInfo);

				// Mark Interface index
				di.InterfaceIndex = interfaceIndex;
			}

			mMapsGate.ReleaseMutex();

			// The gate is released first, and BeginInvoke queues OnRefreshData without waiting, so
			// this thread never blocks on the UI thread, which takes the same gate.
			BeginInvoke( mRefreshData );
		}
		/// <summary>
		/// Updates in place when the row count matches, writing only the cells that differ.
		/// Otherwise it rebuilds all rows between BeginUpdate and EndUpdate. Example: 5 rows and 6
		/// attributes leads to clear-and-add, while 5 rows and 5 attributes edits only the changed
		/// cells.
		/// </summary>
		void UpdateListView( ListView aListView, List< AttributePair > aAttributes ) 
		{
            // Compare list items to not update anything needlessly
            if ( aListView.Items.Count == aAttributes.Count )
			{
				// The list count is the same, we need to check each item to see if it's different
                for (int i = 0; i < aListView.Items.Count; ++i)
                {
                    ListViewItem lvi       = aListView.Items[i];
                    AttributePair newValue = aAttributes[i];
					if (lvi.Text != newValue.mName)
					{
						lvi.Text = newValue.mName;
					}

                    // SubItems[1] is the value column, and every row built below has it.
                    if (lvi.SubItems[1].Text != newValue.mValue)
                    {
                        lvi.SubItems[1].Text = newValue.mValue;
                    }

                    if ( lvi.BackColor != newValue.BackColor )
                    {
                        lvi.BackColor = newValue.BackColor;
                    }
                    if ( lvi.ForeColor != newValue.ForeColor )
                    {
                        lvi.ForeColor = newValue.ForeColor;
                    }
                }
            }
            else
            {
				var lviList = new List<ListViewItem>();
				foreach ( var pair in aAttributes )
				{
					var lvi = new ListViewItem( pair.mName );
					lvi.SubItems.Add( pair.mValue );
					lvi.BackColor = pair.BackColor;
					lvi.ForeColor = pair.ForeColor;
                    lviList.Add( lvi );
				}
                aListView.BeginUpdate();
                aListView.Items.Clear();
                aListView.Items.AddRange( lviList.ToArray() );
                aListView.EndUpdate();
			}
		}
		/// <summary>
		/// Called on AfterSelect and from OnRefreshData whenever the selected node's item changes.
		/// It fills both lists from the shared items and recomputes the button states.
		/// </summary>
		void UpdateSelection()
		{
			bool selected = false;
			bool GEVselected = false;

			// Both flags start true, so any path that does not fill a list empties it further
			// down.
			bool interfaceClear = true;
			bool deviceClear = true;

			var node = treeView.SelectedNode;
			if ( node != null )
			{
				// The items' attributes are also written by the discovery thread.
				mMapsGate.WaitOne();

				var ti = node.Tag as TreeItemInfo;
				if ( ti != null )
				{
					//// Update device
					if (ti.IsDevice)
					{
						var di = (TreeItemInfoDevice)ti;

						//// We will deal with interface within the device
						deviceClear = false;

						//// Finalize update
						di.FinalizeUpdate();

						//// determine if this device can be selected
						switch ( di.Type )
						{
							case PvDeviceInfoType.PvDeviceInfoTypeGEV:
							{
								selected = mGEVSelectable;
								// Only GEV and Braverel devices enable IP configuration. USB falls
								// to default and is never selectable here.
								GEVselected = mGEVSelectable;
							}
							break;
							case PvDeviceInfoType.PvDeviceInfoTypeU3V:
							{
								selected = mU3VSelectable;
							}
							break;
							// Braverel devices, like GEV devices, enable IP configuration.
							case PvDeviceInfoType.PvDeviceInfoTypeBraverelProtocol:
							{
								selected = mBraverelProtocolSelectable;
								GEVselected = mBraverelProtocolSelectable;
							}
							break;
							default:
							break;
						}

						//// process device list
						UpdateListView( deviceListView, ti.Attributes );
					}

					//// Update interface
					TreeItemInfoInterface ii = (ti.IsInterface) ? (TreeItemInfoInterface)ti : mInterfaceMap[((TreeItemInfoDevice)ti).InterfaceIndex];
                    // For a device node, this is the parent interface found through
                    // InterfaceIndex.
                    if ( ii != null )
                    {
						interfaceClear = false;
						UpdateListView( interfaceListView, ii.Attributes );
                    }
				}
				mMapsGate.ReleaseMutex();
			}

			//// Clear items if needed
			if ( interfaceClear )
			{
				interfaceListView.Items.Clear();
			}
			if ( deviceClear )
			{
				deviceListView.Items.Clear();
			}

			//// Update buttons
			ipConfigurationButton.Enabled = GEVselected;
			// Interface nodes and non-selectable device kinds leave OK disabled.
			okButton.Enabled = selected;
        }
		/// <summary>
		/// Loops until mStopThread is set. Each pass that gets mRefreshing without waiting runs
		/// Find, then replays the results into OnDeviceFound. When a UI handler holds the mutex,
		/// the loop retries immediately.
		/// </summary>
		internal static void ThreadProc(object aParameters)
		{
			var param = (object[])aParameters;
			var pform = (PvDeviceFinderForm)param[0];

            while (!pform.mStopThread)
            {
                // Refresh
                if (pform.mRefreshing.WaitOne(0))
                {
                    pform.mSystem.DetectionTimeout = 1000;
                    // Showing unreachable devices turns subnet broadcast off, and hiding them
                    // turns it on.
                    pform.mSystem.SubnetBroadcastEnabled = !pform.mShowUnreachable;
                    pform.mSystem.Find();
                    // Released before the replay, so UI handlers can take it while the maps are
                    // being updated.
                    pform.mRefreshing.ReleaseMutex();
					// Checked again because Find can block for up to the detection timeout.
					if (pform.mStopThread )
					{
						break;
					}

                    // Go through all interfaces and add their device
					PvInterface iface = null;
                    for (uint i = 0; i < pform.mSystem.InterfaceCount; ++i)
                    {
						iface = pform.mSystem.GetInterface( i );
                        bool stop = false;
						// A null device comes first, so each interface item is refreshed even when
						// it has no devices.
						pform.OnDeviceFound( iface, null, ref stop);

                        for (uint j = 0; j < iface.DeviceCount; j++)
                        {
							pform.OnDeviceFound( iface, iface.GetDeviceInfo( j ), ref stop );
                        }
                    }
                }
            }
		}
		/// <summary>
		/// Runs on the UI thread under the gate, in four passes: sync interface nodes, add or sync
		/// device nodes, age out stale devices, then re-sync device images.
		/// </summary>
		void OnRefreshData()
		{
			mMapsGate.WaitOne();
            //// Refresh interfaces
	        foreach (var pair in mInterfaceMap) {
		        var ii = pair.Value;

                // If interface image and node image are not the same we need to update
                if (ii.Image != ii.Node.ImageIndex )
                {
                    ii.Node.ImageIndex = ii.Node.SelectedImageIndex = ii.Image;
                }

				if (ii.Node.Text != ii.DisplayID)
				{
					ii.Node.Text = ii.DisplayID;
				}

				//// Check if item is selected and update accordingly
				if (ii.Node == treeView.SelectedNode)
				{
					UpdateSelection();
				}

				//// Auto expand
				if (!ii.Node.IsExpanded)
				{
					ii.Node.Expand();
				}
			}

			//// Refresh Device Map
			foreach (var pair in mDeviceMap)
			{
				var di = pair.Value;

				////  Check if node is in the TreeView
				if ( di.Node == null )
				{

					// Unreachable devices stay in the map without a node until they are shown or
					// aged out.
					if (di.IsReachable || mShowUnreachable)
					{
						//// Add it
						var node = mInterfaceMap[di.InterfaceIndex].Node.Nodes.Add( di.UniqueID, di.DisplayID, di.Image, di.Image );
						node.Tag = di;
						di.Node = node;
					}
				}

                if (di.Node != null)
                {
                    //// If image has changed
                    if (di.Image != di.Node.ImageIndex)
                    {
                        di.Node.ImageIndex = di.Node.SelectedImageIndex = di.Image;
                    }

                    //// If node Display ID is not matching, update TreeView
                    if (di.Node.Text != di.DisplayID)
                    {
                        di.Node.Text = di.DisplayID;
                    }

                    //// Check if item is selected and update accordingly
                    if (di.Node == treeView.SelectedNode)
                    {
                        UpdateSelection();
                    }
                }
			}

			//// Age and remove
            var remove = new List< string >();
			// Keys are collected first and removed after the loop, because a Dictionary cannot be
			// modified while it is being enumerated.
			foreach (var pair in mDeviceMap )
			{
				TreeItemInfoDevice di = pair.Value;

				//// Check if we must delete
				if ((DateTime.Now.Ticks-di.LastTimestamp)/10000>2000)
				{
					//// Remove from tree
					if ( di.Node != null)
					{
						di.Node.Remove();
					}

					//// Stage remove from map
                    remove.Add(pair.Key);
				}
			}

			//// Remove from map
			foreach ( var it in remove )
			{
				mDeviceMap.Remove(it);
			}

			//// After removal update everything
			foreach (var pair in mDeviceMap)
			{
				TreeItemInfoDevice di = pair.Value;

				//// update image after update to make sure user can see when it transitions from one state to another
				//// If image has changed
                if ( di.Node != null && di.Node.ImageIndex != di.Image )
                {
                    di.Node.ImageIndex = di.Node.SelectedImageIndex = di.Image;
                }
			}

			mMapsGate.ReleaseMutex();
		}
		/// <summary>
		/// Maps the selected node back to live mSystem objects by matching UniqueIDs. A device node
		/// yields the device and its interface, and an interface node yields a null device with the
		/// interface. If nothing matches, it returns false. It reads mSystem without the gate, and
		/// its callers hold mRefreshing instead.
		/// </summary>
		bool GetSelection( out PvDeviceInfo aDI, out PvInterface aInterface)
		{
			//// Init
			aDI = null;
			aInterface = null;

			var node = treeView.SelectedNode;
			if ( node != null )
			{
				var ti = node.Tag as TreeItemInfo;
				if ( ti != null )
				{
					//// Find 
					if (ti.IsDevice )
					{
						var tid = (TreeItemInfoDevice)ti;

						string DUID = ti.UniqueID;
						string interfaceUID = mInterfaceMap[tid.InterfaceIndex].UniqueID;

                        PvInterface iface = null;
						for (uint i=0; i<mSystem.InterfaceCount; i++)
						{
							iface = mSystem.GetInterface( i );
							if (iface.UniqueID == interfaceUID)
							{
                                PvDeviceInfo di = null;
								for (uint j=0; j<iface.DeviceCount; j++)
								{
									di = iface.GetDeviceInfo( j );
									if (di.UniqueID == DUID)
									{
										aDI = di;
										aInterface = iface;
										return true;
									}
								}
							}
						}
					}

                    //// Find 
					if ( ti.IsInterface )
					{
                        var tid = (TreeItemInfoInterface)ti;

						string interfaceUID = tid.UniqueID;

                        PvInterface iface = null;
						for (uint i=0; i<mSystem.InterfaceCount; i++)
						{
                            iface = mSystem.GetInterface( i );
							if (iface.UniqueID == interfaceUID)
							{
                                aDI = null;
                                aInterface = iface;
                                return true;
							}
						}
					}
				}
			}
			return false;
		}

		//// UI Feedback
		private void showUnreachableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
			mShowUnreachable = showUnreachableCheckBox.Checked;
            // Invoke on the UI thread runs the refresh at once, so the new setting applies to
            // existing map entries immediately.
            Invoke( mRefreshData );
        }

        private void treeView_DoubleClick(object sender, EventArgs e)
        {
			var node = treeView.SelectedNode;
			if ( node != null )
			{
				var di = node.Tag as TreeItemInfoDevice;
				// Only selectable device items close the dialog. FormClosing then resolves and
				// validates the selection.
				if ( di != null && di.Selectable )
				{
					DialogResult = DialogResult.OK;
					Close();
				}
			}
        }

        //// FORM WORK - Cleanup and end of modal dialog
		private void StopThread()
        {
			// The flag is set first so the loop and callbacks exit. Join then waits for any Find
			// in progress to finish.
			mStopThread = true;
			if ( mThread != null )
			{
				mThread.Join();
			}
			mThread = null;
        }
        private void PvDeviceFinderWnd_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Unsubscribed before the thread stops and before the maps are cleared.
			mSystem.OnDeviceFound -= OnDeviceFound;

            StopThread();
		
			mInterfaceMap.Clear();
			mDeviceMap.Clear();
		}
        private void PvDeviceFinderWnd_FormClosing(object sender, FormClosingEventArgs e)
        {
			// Closing other than by OK skips validation entirely.
			if ( DialogResult != DialogResult.OK )
			{
				return;
			}

			mRefreshing.WaitOne();

			// A selection already set by the select-from-IP path skips the tree lookup.
			if ( mSelection == null )
			{
				PvInterface     pvInterface = null;
				PvDeviceInfo    selectedDevice = null;

				// Closing is cancelled when the node no longer resolves to a live interface.
				if ( !GetSelection( out selectedDevice, out pvInterface ) || ( pvInterface == null ) )
				{
					e.Cancel = true;
					mRefreshing.ReleaseMutex();
					return;
				}

                // GEV device must have a valid configuration
                if ((selectedDevice != null) && !selectedDevice.IsConfigurationValid)
                {
                    MessageBox.Show("Under the network interface, this device does not have a valid IP configuration.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                    mRefreshing.ReleaseMutex();
                    return;
                }

                mSelection = selectedDevice;
            }
            // Ends the discovery loop. FormClosed later joins the thread.
            mStopThread = true;
            mRefreshing.ReleaseMutex();
        }
        private void ForceIP()
        {
			// Held for the whole modal IP dialog, so no new Find runs while a device is being
			// configured.
			mRefreshing.WaitOne();

            // IP configuration applies only to a GEV or Braverel device under a network adapter.
            if ( GetSelection( out PvDeviceInfo aDI, out PvInterface anInterface) && (anInterface is PvNetworkAdapter ) && ((aDI is PvDeviceInfoGEV) || (aDI is PvDeviceInfoBraverelProtocol)))
			{
				var ipConfigurationForm = new IPConfigurationForm(aDI, (PvNetworkAdapter)anInterface);
				ipConfigurationForm.ShowDialog();
			}
			mRefreshing.ReleaseMutex();
        }
		private void forceIpMenuItem_Click(object sender, EventArgs e)
		{
			//// Select the GEV
			var node = treeView.SelectedNode;
			if (node == null)
			{
				return;
			}
			// Repeats the check from contextMenuStrip_Opening before acting.
			bool gevSelectable = false;
			if ( node.Tag is TreeItemInfoGEV )
			{
				gevSelectable = mGEVSelectable;
			}
			if ( node.Tag is TreeItemInfoBraverelProtocol )
			{
				gevSelectable = mBraverelProtocolSelectable;
			}
			if ( gevSelectable )
			{
				ForceIP();
			}
		}
		private void ipConfigurationButton_Click(object sender, EventArgs e)
		{
			ForceIP();
		}
		private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			bool enableIPConfigItem = false;

			//// Select node
			var node = treeView.SelectedNode;
			if ( node != null )
			{
				if ( node.Tag is TreeItemInfoGEV)
				{
					enableIPConfigItem = mGEVSelectable;
				}
				if ( node.Tag is TreeItemInfoBraverelProtocol )
				{
					enableIPConfigItem = mBraverelProtocolSelectable;
				}
			}

			forceIpMenuItem.Enabled = enableIPConfigItem;
		}
		private void treeView_MouseClick(object sender, MouseEventArgs e)
		{
			if ( MouseButtons.Right == e.Button )
			{
				// The node under the pointer is selected first, so the menu acts on it, and
				// AfterSelect refreshes the lists.
				treeView.SelectedNode = treeView.GetNodeAt( e.X, e.Y );
				if ( treeView.SelectedNode != null )
				{
					contextMenuStrip.Show( treeView, e.Location );
				}
			}
		}

		private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			UpdateSelection();
		}

		private void selectFromIPAddressButton_Click(object sender, EventArgs e)
		{
			// StopThread is safe to call while this is held, because ThreadProc only tries the
			// mutex with a zero timeout and so can exit. The WaitOne in the FormClosing raised by
			// Close re-enters the mutex on this same thread.
			mRefreshing.WaitOne();
			var form = new SelectFromIPForm();
			if (form.ShowDialog() == DialogResult.OK)
			{
				PvDeviceInfo pDeviceInfo;
				mSystem.FindDevice(form.IPAddress, out pDeviceInfo);

				if (pDeviceInfo != null)
				{
					StopThread();
					mSelection = pDeviceInfo;
					DialogResult = DialogResult.OK;
					Close();
				}
				else
				{
					MessageBox.Show("Could not find device.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			mRefreshing.ReleaseMutex();
		}
    }
}
