/*
 * A single-instance modeless window that finds items in the camera tree by name, IP address, MAC
 * address or URL, with the queries carried out by DataManager. Open creates the window once, and
 * closing it only collapses it, so a later Open shows the same instance with its state intact. On
 * Locate, name and MAC text is first turned into a regular expression. If nothing matches, an
 * error is shown; a single match is revealed directly in the main window's camera tree; several
 * matches are listed, sorted, with icons, and selecting one reveals that node. The Locate button
 * is enabled only while the active input field is nonempty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView
{
    public partial class LocateDevice : Window
    {
        /// <summary>
        /// The one instance; it survives closing because on_Closing cancels the close and only
        /// hides the window.
        /// </summary>
        private static LocateDevice _me;

        private CameraTree _cameraTree;
        private DataManager             _dm;

        private Brush _selectedBkgBrush     = MiscUtils.OurHighlightBrush;
        private Brush _unselectedBkgBrush   = new SolidColorBrush(Colors.Transparent);

        private LocateDevice()
        {
            InitializeComponent();

            MainWindow mainWindow = MiscUtils.ApplicationWindow as MainWindow;
            if (mainWindow != null)
            {
                // Taken from the main window's camera explorer; it stays null when the application
                // window is of another type.
                _cameraTree = mainWindow.cameraExplorer.xCameraTree;
            }
            // Prefills the IP field with a partial address for the user to complete.
            xIpAddress.Address = "192.168..";

            _dm = DataManager.GetInstance();

            // Restores focus to the active input each time the hidden window is shown again.
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(on_IsVisibleChanged);
        }

        public static void Open()
        {
            // Only the first call creates and shows the window; later calls just make it visible
            // again.
            if (_me == null)
            {
                _me = new LocateDevice();
                Misc.ShowModeless(_me);
                return;
            }
            _me.Visibility = Visibility.Visible;
        }

        private string createRegularExpression(string pattern)
        {
            // We take the pattern and extract the characters.
            // We then split the pattern at that character, and insert the necessary characters for a regular expression.
            // E.g. if there was a ' ' then we insert ".*" .
            for (int index = 0; index < pattern.Length; ++index)
            {
                // Letters and digits pass through unchanged; every other character is rewritten,
                // and the index then skips past the inserted text. Worked example: "ab c" becomes
                // "ab.*c" (the index moves from 2 to 3, then the loop step moves it to 4, the
                // 'c'). "a.b" becomes "a[.]b" (the index moves from 1 to 3, then to 4). A '*'
                // becomes an escaped literal.
                char ch = pattern[index];
                if (!Char.IsLetterOrDigit(ch))
                {
                    string prefix = pattern.Substring(0, index);
                    string suffix = pattern.Substring(index + 1);
                    switch (ch)
                    {
                        case ' ':
                            pattern = String.Format("{0}{1}{2}", prefix, ".*", suffix);
                            index += 1;
                            continue;
                        case '*':
                            pattern = String.Format("{0}{1}{2}", prefix, "\\*", suffix);
                            index += 1;
                            continue;
                        default:
                            pattern = String.Format("{0}[{1}]{2}", prefix, ch, suffix);
                            // The break leaves only the switch, so the loop's ++index still runs,
                            // just as it does after continue.
                            index += 2; // since we added 2 characters
                            break;
                    }
                }
            }
            return pattern;
        }

        private void presentMultipleMatchingObjects(List<TreeNodeObject> matchingObjects)
        {
            xLocatedPanel.Visibility = Visibility.Visible;

            List<String> sortedList = new List<string>();
            Dictionary<String, TreeNodeObject> nodeDictionary = new Dictionary<string, TreeNodeObject>();
            foreach (TreeNodeObject node in matchingObjects)
            {
                // Name plus short ID keeps entries with the same name apart, and sorting these
                // keys orders the list by name, then by ID.
                String uniqueKey = node.Name + "_" + node.ID.ToStringShort();
                sortedList.Add(uniqueKey);
                nodeDictionary[uniqueKey] = node;
            }
            sortedList.Sort();

            foreach (String key in sortedList)
            {
                TreeNodeObject node = nodeDictionary[key];
                addMatchingObject(node);
            }
        }

        private void addMatchingObject(TreeNodeObject matchingObject)
        {
            Image imageIcon = createMatchingObjectIcon(matchingObject);
            imageIcon.Margin = new Thickness(0, 0, 10, 0);

            StackPanel content = new StackPanel();
            content.Orientation = Orientation.Horizontal;
            content.Children.Add(imageIcon);

            TextBlock textIcon = new TextBlock();
            textIcon.Text = matchingObject.Name;
            content.Children.Add(textIcon);

            ListBoxItem item = new ListBoxItem();
            item.Content = content;
            // The Tag carries the node so that on_SelectionChanged can reveal it in the tree.
            item.Tag = matchingObject;
            xLocatedObjects.Items.Add(item);

            item.Selected += new RoutedEventHandler(on_ItemSelected);
            item.Unselected += new RoutedEventHandler(on_ItemUnselected);
        }

        private Image createMatchingObjectIcon(TreeNodeObject matchingObject)
        {
            // Anything that is not a UICamera gets the folder icon.
            String resourceString = @"FolderClosed.png"; // default is the "folder"

            UICamera camera = matchingObject as UICamera;
            if (camera != null)
            {
                resourceString = @"StaticCameraBase.png"; // Default: It's an IP camera ...
                // The checks run in order, so a video server wins over PTZ, and PTZ wins over
                // channel.
                if (camera.IsVideoServer)
                {
                    resourceString = @"VideoServerBase.png";
                }else if (camera.IsPtz)
                {
                    resourceString = @"PTZCameraBase.png";
                }else if (camera.IsChannel)
                {
                    resourceString = @"VideoChannelBase.png";
                }
            }

            BitmapImage imageSource = new BitmapImage();
            imageSource.BeginInit();
            // Loads the image from the Images folder of the FusionView.UIResources assembly.
            imageSource.UriSource = new Uri(@"pack://application:,,,/FusionView.UIResources;component/Images/" + resourceString, UriKind.Absolute);
            imageSource.EndInit();

            Image retVal = new Image();
            retVal.Source = imageSource;
            return retVal;
        }

        private void paintListBoxItem(ListBoxItem item, bool isSelected)
        {
            if (item == null)
            {
                return;
            }

            // Items whose content is not a StackPanel, unlike those built by addMatchingObject,
            // are left unpainted.
            StackPanel panel = item.Content as StackPanel;
            if (panel == null)
            {
                return;
            }
            panel.Background = isSelected ? _selectedBkgBrush : _unselectedBkgBrush;

            foreach (UIElement element in panel.Children)
            {
                if (element is TextBlock)
                {
                    (element as TextBlock).Foreground = new SolidColorBrush(isSelected ? Colors.White : Colors.Black);
                }
            }
        }

        private void setFocus()
        {
            Activate();

            // The indices follow the order of the xLocateBy items; the URL entry (index 3)
            // receives no focus here.
            switch (xLocateBy.SelectedIndex)
            {
                case 0: // LocateBy.Name
                    xName.Focus();
                    break;
                case 1: // Locate IP Address
                    xIpAddress.Focus(); break;
                case 2: // Locate by MAC Address
                    xMacAddress.Focus();
                    break;
                default:
                    break;
            }
        }

        // EVENTS /////////////////////////////////////////////////////////////////////////////////

        private void on_LocateByChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes made while the window is hidden are ignored.
            if ( ! IsVisible)
            {
                return;
            }

            //
            // Hide all edit fields, then show the ones we need
            //

            xNamePanel.Visibility = Visibility.Collapsed;
            xIpAddressPanel.Visibility = Visibility.Collapsed;
            xMacAddressPanel.Visibility = Visibility.Collapsed;
            xUrlPanel.Visibility = Visibility.Collapsed;

            switch (xLocateBy.SelectedIndex)
            {
                case 0: // LocateBy.Name
                    xNamePanel.Visibility = Visibility.Visible;
                    xName.Focus();
                    // Called with null event args only so that the Locate button's enabled state
                    // is re-evaluated for the field now shown.
                    on_TextChanged(xName, null);
                    break;
                case 1: // LocateBy Ip Address 
                    xIpAddressPanel.Visibility = Visibility.Visible;
                    xIpAddress.Focus();
                    on_IpAddressChanged(xIpAddress);
                    break;
                case 2:
                    xMacAddressPanel.Visibility = Visibility.Visible;
                    xMacAddress.Focus();
                    on_TextChanged(xMacAddress, null);
                    break;
                case 3:
                    xUrlPanel.Visibility = Visibility.Visible;
                    xUrl.Focus();
                    on_TextChanged(xUrl, null);
                    break;
                default:
                    // Resetting the index raises this handler again, which then shows the name
                    // field.
                    xLocateBy.SelectedIndex = 0;
                    break;
            }
        }

        private void on_Locate(object sender, RoutedEventArgs e)
        {
            // Earlier results are hidden and cleared before each search.
            xLocatedPanel.Visibility = Visibility.Hidden;
            xLocatedObjects.Items.Clear();

            List<TreeNodeObject> matchingObjects = null;

            if (xLocateBy.SelectedIndex == 0) // LocateBy.Name
            {
                String pattern = xName.Text;
                // An empty name leaves matchingObjects null, so the no-match message is shown.
                if (!String.IsNullOrEmpty(pattern))
                {
                    pattern = createRegularExpression(pattern);
                    matchingObjects = _dm.FindMatchingTreeNodeObjectsByName(pattern);
                }
            }
            else if (xLocateBy.SelectedIndex == 1) // Locate by Ip Address
            {
                // The address is normalized before the lookup.
                String ipAddr = Util.NormalizeIpAddress(xIpAddress.Address);
                matchingObjects = _dm.FindDevicesByIpAddress(ipAddr, false);                
            }
            else if (xLocateBy.SelectedIndex == 2)
            {
                string pattern = createRegularExpression(xMacAddress.Text);
                matchingObjects = _dm.FindMatchingDevicesByMacAddress(pattern);
            }
            else if (xLocateBy.SelectedIndex == 3)
            {
                // The URL text goes to the same IP lookup, with the flag set to true.
                matchingObjects = _dm.FindDevicesByIpAddress(xUrl.Text, true);
            }

            if (matchingObjects == null || matchingObjects.Count == 0)
            {
                CyvitixMessageBox.ShowErrorText(xNoMatchesFound.Text);
                return;
            }

            if (matchingObjects.Count == 1)
            {
                // A single match skips the list and is revealed in the tree at once.
                _cameraTree.ShowTreeNode(matchingObjects[0], false, true);
                return;
            }

            presentMultipleMatchingObjects(matchingObjects);
        }

        private void on_ItemSelected(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            paintListBoxItem(item, true);
        }

        private void on_ItemUnselected(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            paintListBoxItem(item, false);
        }

        private void on_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true; // Do not close the window. There should be only one instance of this object (single instance is guaranteed in Open())
            // Collapsing keeps the instance and its last results, which Open shows again.
            Visibility = Visibility.Collapsed;
        }

        private void on_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // A null sender, or a field that is not a TextBox, disables Locate.
            Misc.Enable(xLocate, textBox != null && textBox.Text.Length > 0);
        }

        private void on_IpAddressChanged(IPAddressBox sender)
        {
            Misc.Enable(xLocate, ! String.IsNullOrEmpty(sender.Address));
        }

        private void on_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The visibility check stops the clearing of the items in on_Locate, or a selection
            // made while the list is hidden, from moving the tree.
            if (xLocatedObjects.IsVisible && xLocatedObjects.SelectedItem != null)
            {
                ListBoxItem item = xLocatedObjects.SelectedItem as ListBoxItem;
                TreeNodeObject node = item.Tag as TreeNodeObject;
                _cameraTree.ShowTreeNode(node, false, true);
            }
        }

        private void on_ContentRendered(object sender, EventArgs e)
        {
            // Gives the input field focus on first display; on_IsVisibleChanged covers later
            // reopenings.
            setFocus();
        }

        private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
            {
                return;
            }
            setFocus();
        }
    }
}
