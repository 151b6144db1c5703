using System;
using System.Windows.Forms;

using PvDotNet;

namespace PvGUIDotNet
{
    /// <summary>
    /// Sets the IP address, subnet mask and default gateway of a GEV or Braverel device found
    /// under a network adapter.
    /// </summary>
    public partial class IPConfigurationForm : Form
    {
		private string mMACAddress;

		public IPConfigurationForm(PvDeviceInfo aDeviceInfo, PvNetworkAdapter aNetworkAdapter)
        {
            this.InitializeComponent();

			var gev = aDeviceInfo as PvDeviceInfoGEV;
			var braverel = aDeviceInfo as PvDeviceInfoBraverelProtocol;
			mMACAddress = (gev != null) ? gev.MACAddress : braverel.MACAddress;
			macValueLabel.Text = mMACAddress;
			ipAddressTextBox.Text = (gev != null) ? gev.IPAddress : braverel.IPAddress;
			subnetMaskTextBox.Text = (gev != null) ? gev.SubnetMask : braverel.SubnetMask;
			defaultGatewayTextBox.Text = (gev != null) ? gev.DefaultGateway : braverel.DefaultGateway;
			adapterValueLabel.Text = aNetworkAdapter.Description;
			if ( aNetworkAdapter.IPAddressCount > 0 )
			{
				adapterValueLabel.Text += " (" + aNetworkAdapter.GetIPAddress( 0 ) + " / " + aNetworkAdapter.GetSubnetMask( 0 ) + ")";
			}
        }

		private void okButton_Click(object sender, EventArgs e)
		{
			// A refused or malformed address is reported and the dialog stays open.
			PvResult result = PvDeviceGEV.SetIPConfiguration( mMACAddress, ipAddressTextBox.Text.Trim(), subnetMaskTextBox.Text.Trim(), defaultGatewayTextBox.Text.Trim() );
			if ( !result.IsOK )
			{
				MessageBox.Show( Utils.TrimFilename( result.Description ), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}
			DialogResult = DialogResult.OK;
			Close();
		}
    }
}
