/*
 * Drives the discovery window: a Discover click resets the table and starts a discovery round,
 * devices reported through the discovery event become list rows, and a one-second timer advances
 * the progress bar until it stops the round. PrepareTable then marks IP conflicts in red and
 * restores the idle controls. The form and the DeviceDiscovery instance share state: the form
 * holds its own IP-to-MAC map and the list rows, and each Discover click clears both along with
 * the discovery object's map. Once a row is selected, the user can add a temporary IP to that
 * device or open the device; both first check that the IP is routable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TelviTec.FusionView.Utilities;

namespace ConfigureICVRs
{
    public partial class Form1 : Form
    {
        private ListViewItem _selectedItem;
        private ToolTip _toolTip;
        private DeviceDiscovery _discovery;

        /// <summary>
        /// Background colours for the form and buttons; the disabled shade reuses the enabled RGB
        /// at alpha 128, so disabled buttons look faded.
        /// </summary>
        private Color _dialogBkg = Color.FromArgb(82, 105, 130);
        private Color _buttonEnabledBkg = Color.FromArgb(54, 67, 88);
        private Color _buttonDisabledBkg = Color.FromArgb(128, 54, 67, 88);
        /// <summary>
        /// IPs already shown in this discovery round, so repeated discovery events for the same IP
        /// add only one row; cleared on every Discover click.
        /// </summary>
        private Dictionary<String, String> _ipToMacMap = new Dictionary<string, string>();

        private Logger _log = Logger.GetInstance();

        /// <summary>
        /// True while the list is sorted by the IP column; set on each column-header click.
        /// </summary>
        private bool isIPSorted = true;
        
        public Form1()
        {
            _log.InitLog("logs", "log.log", 10, 1000000, false);
            _log.AutoFlush = true;
            _log.WriteInfo("Started");

            // The discovery object and its event are wired before InitializeComponent; the handler
            // only touches controls once an event is raised.
            _discovery = new DeviceDiscovery();
            _discovery.MyForm = this;
            _discovery.EventCameraDiscovered += new DeviceDiscovery.CameraDiscoveredDelegate(on_EventCameraDiscovered);

            InitializeComponent();

            Text = GetProperTitle();

            // Runs after InitializeComponent because the labels and list must exist before their
            // properties can be set.
            xInfoMessage.Text = "Local IP Address: " + _discovery.FirstLocalIP + ", Subnet Mask: " + _discovery.FirstLocalMask;
            xListView.ListViewItemSorter = new ListViewItemIPStringComparer();
            // The bar gains one step per one-second timer tick, so 20 steps give a discovery round
            // of about 20 seconds before the timer stops it.
            xProgressBar.Maximum = 20;
            BackColor = _dialogBkg;

            xAddIpAddress.Text = "Add Temporary\r\nIP Address";
            xAddIpAddress.BackColor = _buttonDisabledBkg;
            xOpenCamera.BackColor = _buttonDisabledBkg;
            xDiscoverIPs.BackColor = _buttonEnabledBkg;
            xCancel.BackColor = _buttonEnabledBkg;
        }

        public static string GetProperTitle()
        {
            // The title is the fixed name plus two spaces and the application's product version in
            // parentheses.
            string productVersion = "Discovery Tool";

            {
                string currentProductVersion = Application.ProductVersion;

                productVersion += "  (Version " + currentProductVersion + ")";

            }
            return productVersion;
        }

        private ListViewItem AddCamera(string ip, string mac)
        {

            ListViewItem item = new ListViewItem();
            item.Text = ip;

            // Column 1 holds the MAC in Util.FormatMac form, so any code that compares a raw MAC
            // against this column formats it first.
            item.SubItems.Add(Util.FormatMac(mac));
            xListView.Items.Add(item);
            return item;
        }


        /// <summary>
        /// Finishes a discovery round: on OK it highlights conflicting entries, otherwise it stops
        /// the timer and reports the discovery message. In both cases it shows the device count and
        /// re-enables the list and the Discover button.
        /// </summary>
        public void PrepareTable()
        {
            DeviceDiscovery.Status discoveryStatus = _discovery.DiscoveryStatus;
            if (discoveryStatus == DeviceDiscovery.Status.OK)
            {
               List<IpMacData> ipMacDataList = _discovery.GetIpMacDataList();
                foreach (var ipMacData in ipMacDataList)
                {
                    // Only entries flagged as conflicts are handled here; other devices were
                    // already added one by one through on_EventCameraDiscovered.
                    if (ipMacData.Conflict)
                    {
                        String ip = ipMacData.Ip.ToLower();
                        bool exists = false;
                        for (int i = 0; i < xListView.Items.Count; i++)
                        {
                            ListViewItem item = xListView.Items[i];
                            if (item.Text.ToLower() == ip)
                            {
                                item.ForeColor = Color.Red;
                                if (item.SubItems[1].Text == Util.FormatMac(ipMacData.Mac))
                                {
                                    exists = true;
                                    break;
                                }
                            }
                        }
                        if (!exists)
                        {
                            ListViewItem item = AddCamera(ipMacData.Ip, ipMacData.Mac);
                            item.ForeColor = Color.Red;
                        }
                    }
                }
            }
            else
            {
                timer1.Stop();
                // Fills the bar so a failed round does not leave it partly drawn.
                xProgressBar.Value = xProgressBar.Maximum;
                if (_discovery.Message != "")
                {
                    MessageBox.Show(this, _discovery.Message);
                }
                else
                {
                    _log.Write("PrepareTable: discoveryStatus is: " + discoveryStatus);
                }
            }

            xFoundSoManyCameras.Text = "Found " + _discovery.GetCameraCount() + " devices";

            xFoundSoManyCameras.Visible = true;
            xProgressLabel.Visible = false;
            xProgressBar.Visible = false;
            xListView.Enabled = true;
            xToOpenCameraUse.Visible = false;
            xDiscoverIPs.Enabled = true;
            Cursor = Cursors.Arrow;
            // Refresh and DoEvents repaint the restored controls at once instead of waiting for
            // the next message-loop pass.
            this.Refresh();

            Application.DoEvents();
        }

        //In case if the IP Address gets changed we should remove an old IP Address and add the new one.
        private void cleanTableOfObsoleteIPs(String mac)
        {
            //Try to remove obsolete rows in main table
            List<string> occupiedIPsInTable = new List<string>();
            List<ListViewItem> candidatesForRemovalFromTable = new List<ListViewItem>();
            List<ListViewItem> itemsToRemove = new List<ListViewItem>();

            // Gathers every row for this MAC and lets the discovery object decide which of their
            // IPs are obsolete; only rows in that candidate set can be removed.
            if (xListView.Items != null)
            {
                foreach (ListViewItem item in xListView.Items)
                {
                    if (item.SubItems[1].Text == mac)
                    {
                        occupiedIPsInTable.Add(item.SubItems[0].Text);
                        candidatesForRemovalFromTable.Add(item);
                    }
                }
                List<string> obsoleteIPs = _discovery.GetObsoleteIPsForMac(mac, occupiedIPsInTable);
                foreach (string obsoleteIp in obsoleteIPs)
                {
                    foreach (ListViewItem item in candidatesForRemovalFromTable)
                    {
                        if (item.SubItems[0].Text == obsoleteIp)
                        {
                            itemsToRemove.Add(item);
                        }
                    }
                }

                // Removal happens in a separate pass because removing items while enumerating
                // xListView.Items would modify the collection mid-loop.
                foreach (var item1 in itemsToRemove)
                {
                    xListView.Items.Remove(item1);
                }
            }
        }

        private void openSelectedCamera()
        {
            if (xListView.SelectedItems != null && xListView.SelectedItems.Count > 0)
            {
                ListViewItem selectedItem = xListView.SelectedItems[0];
                if (selectedItem != null)
                {
                    String validIP = selectedItem.Text;
                    // Routability is checked with the chosen scheme and port before the device is
                    // opened; on failure the user sees every local IP and mask, and nothing is
                    // opened.
                    if (!_discovery.IsRoutable(validIP, xUseHTTPS.Checked, xPort.Text))
                    {
                        MessageBox.Show(this, "Cannot open device: IP Address " + validIP + " is not routable from your Local IP Address(es) / " +
                                              "Subnet Mask(s): " + _discovery.AllLocalIPsAndMasksForDisplay);
                        return;
                    }
                    // The MAC passed on is the formatted text from column 1.
                    String mac = selectedItem.SubItems[1].Text;
                    _discovery.OpenCamera(mac, validIP, xUseHTTPS.Checked, xPort.Text);
                }
            } else
            {
                MessageBox.Show(this, "You should select the device first");
            }
        }

        void on_EventCameraDiscovered(string ip, string mac)
        {
            // The event can be raised off the UI thread; in that case it re-enters itself through
            // Invoke on the form's thread and returns, so list changes only happen on the UI
            // thread.
            if (xListView.InvokeRequired)
            {
                DeviceDiscovery.CameraDiscoveredDelegate a = on_EventCameraDiscovered;
                Invoke(a, new object[] { ip, mac });
                return;
            }
            if (!_ipToMacMap.ContainsKey(ip))
            {
                _ipToMacMap[ip.ToLower()] = mac;
                AddCamera(ip, mac);
            }
        }


        private void xDiscoverIPs_Click(object sender, EventArgs e)
        {
            // Resets the discovery status and both IP-to-MAC maps so that rows from an earlier
            // round cannot suppress or duplicate rows in the new one.
            _discovery.DiscoveryStatus = DeviceDiscovery.Status.Init;
            _ipToMacMap.Clear();
            _discovery.IpToMac.Clear();
            xListView.Items.Clear();
            Cursor = Cursors.WaitCursor;
            xFoundSoManyCameras.Text = "";
            xProgressBar.Value = 0;
            xProgressBar.Visible = true;
            xProgressLabel.Visible = true;
            xFoundSoManyCameras.Visible = false;
            // Disables the list and every action button while discovery runs; PrepareTable
            // re-enables the list and Discover, and selecting a row re-enables the rest.
            xListView.Enabled = false;
            xToOpenCameraUse.Visible = false;
            xDiscoverIPs.Enabled = false;
            xAddIpAddress.Enabled = false;
            xIpAddress.Enabled = false;
            xOpenCamera.Enabled = false;
            timer1.Start();
            this.Refresh();

            // Lets the reset UI paint before StartDiscovery runs on this thread.
            Application.DoEvents();
            _discovery.StartDiscovery();
        }

        private void xListView_DoubleClick(object sender, EventArgs e)
        {
            openSelectedCamera();
        }

        private void xCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Each tick adds one step; the tick after the bar reaches Maximum stops both the timer
            // and discovery.
            if (xProgressBar.Value < xProgressBar.Maximum)
                xProgressBar.Value++;
            else
            {
                timer1.Stop();
                _discovery.StopDiscovery();
            }
        }

        private void xAddIpAddress_Click(object sender, EventArgs e)
        {
            if (xListView.SelectedItems != null && xListView.SelectedItems.Count > 0)
            {
                Cursor = Cursors.WaitCursor;
                this.Refresh();
                Application.DoEvents();
                string ip = xListView.SelectedItems[0].Text;
                string ipToAdd = xIpAddress.Text;
                // Both checks cover a selected row with empty text and an empty IP box.
                if (String.IsNullOrEmpty(ip) || String.IsNullOrEmpty(ipToAdd))
                {
                    Cursor = Cursors.Arrow;
                    MessageBox.Show(this, "You must select a device and type in an IP Address");
                    return;
                }
                string mac = xListView.SelectedItems[0].SubItems[1].Text;
                ipToAdd = ipToAdd.Trim();
                // The occupancy check runs on the trimmed address, before anything is sent to the
                // device.
                if (_discovery.IsIpOccupied(ipToAdd))
                {
                    Cursor = Cursors.Arrow;
                    _log.WriteError("The IP Address that you entered (" + ipToAdd + ") is already occupied");
                    MessageBox.Show(this, "The IP Address that you entered is already occupied");
                    return;
                }
                if (_discovery.AddIpAddress(mac, ipToAdd))
                {
                    // After a successful add, old rows for this MAC are pruned first and then the
                    // new row is added, so the device is not listed at a stale IP.
                    cleanTableOfObsoleteIPs(mac);
                    ListViewItem item = AddCamera(ipToAdd, mac);
                    // Selecting the new row raises SelectedIndexChanged, which clears the IP box;
                    // ipToAdd was already read. Because the list is sorted, the row's position is
                    // unknown, so SelectedIndices[0] locates it for EnsureVisible.
                    item.Selected = true;
                    xListView.EnsureVisible(xListView.SelectedIndices[0]);
                    _log.Write("Added IP Address " + ipToAdd + " to MAC " + Util.FormatMac(mac));
                    MessageBox.Show(this, "Added IP Address " + ipToAdd + " to MAC " + Util.FormatMac(mac) + "\r\n" +
                        "Now will check routability.");

                    // The wait label is brought to the front and repainted explicitly because the
                    // routability check below blocks the UI thread.
                    xPleaseWait.Visible = true;
                    xPleaseWait.BringToFront();
                    xPleaseWait.Refresh();

                    if (!_discovery.IsRoutable(ipToAdd, xUseHTTPS.Checked, xPort.Text))
                    {
                        xPleaseWait.Visible = false;
                        xPleaseWait.Refresh();
                        _log.Write("WARNING: IP Address " + ipToAdd + " is not routable from your Local IP Address(es) / " +
                                              "Subnet Mask(s): " + _discovery.AllLocalIPsAndMasksForDisplay);
                        MessageBox.Show(this, "WARNING: IP Address " + ipToAdd + " is not routable from your Local IP Address(es) / " +
                                              "Subnet Mask(s): " + _discovery.AllLocalIPsAndMasksForDisplay);
                    }
                    // Hides the wait label on the routable path as well.
                    xPleaseWait.Visible = false;
                    xPleaseWait.Refresh();

                }
                Cursor = Cursors.Arrow;
            }
        }

        private void xListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selection is drawn by hand: the previously tracked row gets default colours back and
            // the new one gets highlight colours. The open/add controls are enabled only while a
            // row is selected.
            xIpAddress.Text = "";
            if (_selectedItem != null)
            {
                _selectedItem.BackColor = Color.Transparent;
                _selectedItem.ForeColor = SystemColors.WindowText;
                _selectedItem = null;
            }
            if (xListView.SelectedItems != null && xListView.SelectedItems.Count > 0)
            {
                _selectedItem = xListView.SelectedItems[0];
                _selectedItem.BackColor = SystemColors.Highlight;
                _selectedItem.ForeColor = SystemColors.HighlightText;
                string mac = _selectedItem.SubItems[1].Text;
                xToOpenCameraUse.Visible = true;
                xAddIpAddress.Enabled = true;
                xIpAddress.Enabled = true;
                xOpenCamera.Enabled = true;
            } else
            {
                xToOpenCameraUse.Visible = false;
                xAddIpAddress.Enabled = false;
                xIpAddress.Enabled = false;
                xOpenCamera.Enabled = false;
            }
        }

        private void on_ButtonEnabledChanged(object sender, EventArgs e)
        {
            // Shared EnabledChanged handler for the Discover, Add and Open buttons; it keeps their
            // background in step with their enabled state.
            Button button = sender as Button;
            if (button.Enabled)
                button.BackColor = _buttonEnabledBkg;
            else
                button.BackColor = _buttonDisabledBkg;
        }

        private void xAddIpAddress_MouseEnter(object sender, EventArgs e)
        {
            // A new ToolTip is created on each mouse enter with a 3000 ms automatic delay; leaving
            // drops the reference.
            _toolTip = new ToolTip();
            _toolTip.AutomaticDelay = 3000;

            String tip = "If a device is configured with an IP Address that \r\n" +
                         "is not routable from your PC, you can add a temporary IP Address to the device.\r\n" +
                         "This temporary IP Address should be on the same subnet as your PC.\r\n\r\n" +
                         "After the temporary IP Address is successfully added, \r\n" +
                         "you can select the entry with your temporary IP Address \r\n" +
                         "and click Open Device to configure the device with permanent settings of your choice.\r\n\r\n" +
                         "Note that the temporary IP Address remains in effect only 10 minutes.";
            _toolTip.SetToolTip(xAddIpAddress, tip);
        }

        private void xAddIpAddress_MouseLeave(object sender, EventArgs e)
        {
            _toolTip = null;
        }

        private void xOpenCamera_Click(object sender, EventArgs e)
        {
            openSelectedCamera();
        }

        private void xListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Column 0 sorts by IP and any other column by MAC; assigning ListViewItemSorter
            // re-sorts the list straight away, in the Ascending order set on the list.
            isIPSorted = e.Column == 0;
            if (isIPSorted)
            {
                xListView.ListViewItemSorter = new ListViewItemIPStringComparer();
            }
            else 
            {
                xListView.ListViewItemSorter = new ListViewItemMacStringComparer();
            }
        }
    }
}
