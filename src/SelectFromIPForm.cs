using System.Windows.Forms;

namespace PvGUIDotNet
{
    /// <summary>
    /// Asks for the IP address of the device to select.
    /// </summary>
    public partial class SelectFromIPForm : Form
    {
        public SelectFromIPForm()
        {
            this.InitializeComponent();
        }

        public string IPAddress
        {
            get
            {
                return ipAddressTextBox.Text.Trim();
            }
        }
    }
}
