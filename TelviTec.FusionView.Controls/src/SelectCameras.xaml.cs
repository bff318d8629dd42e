/*
 * Shows a checkable list of cameras built from the given IDs and, on OK, rewrites that same list
 * object with only the checked IDs, so the caller reads the result from its own list after the
 * window closes. The constructor resolves each ID through the shared DataManager and records a
 * name-to-ID map, which on_OK uses to turn checked entries back into IDs.
 */
using System.Xml.Serialization;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Utilities;
using TelviTec.PSIA;
using Misc = TelviTec.FusionView.UISupport.Misc;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for SelectCameras.xaml
    /// </summary>
    public partial class SelectCameras : System.Windows.Window
    {
        List<TelviTec.WebServiceProxy.ServerViqID> _cameraIDs;

        public SelectCameras(List<TelviTec.WebServiceProxy.ServerViqID> cameraIDs)
        {
            InitializeComponent();

            _cameraIDs = cameraIDs;

            // Field initializers run before this body, so _dm and _nameToIdMap are already set
            // here; IDs with no matching camera get no list entry.
            foreach (TelviTec.WebServiceProxy.ServerViqID cameraId in _cameraIDs)
            {
                UICamera camera = _dm.FindCamera(cameraId);

                if (camera != null)
                {
                    _nameToIdMap[camera.Name] = cameraId;
                    
                    ArchiveScheduleListBoxItem item = new ArchiveScheduleListBoxItem(
                        camera
                    );

                    ListBoxItem listBoxitem = new ListBoxItem ();
                    listBoxitem.Content = item;

                    this.xCameras.Items.Add (listBoxitem);
                }
            }
        }

        private Dictionary<string, TelviTec.WebServiceProxy.ServerViqID> _nameToIdMap = new Dictionary<string, TelviTec.WebServiceProxy.ServerViqID>();

        DataManager _dm = DataManager.GetInstance();


        void on_OK(object sender, RoutedEventArgs e)
        {
            // The list is cleared before re-adding, so IDs that were unchecked or never found in
            // the constructor are dropped; closing without OK leaves the list untouched.
            _cameraIDs.Clear();

            foreach (ListBoxItem listBoxitem in this.xCameras.Items)
            {
                ArchiveScheduleListBoxItem item = listBoxitem.Content as ArchiveScheduleListBoxItem;
                if (item.IsChecked)
                {
                    // IDs are recovered by camera name through _nameToIdMap, which the constructor
                    // filled.
                    _cameraIDs.Add(_nameToIdMap[item.Camera.Name]);
                }
            }

            this.Close();
        }

        private void xUnselectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListBoxItem listBoxitem in this.xCameras.Items)
            {
                ArchiveScheduleListBoxItem item = listBoxitem.Content as ArchiveScheduleListBoxItem;
                // Only clears check marks; the caller's list changes only when OK is pressed.
                item.IsChecked = false;
            }
        }
    }
}
