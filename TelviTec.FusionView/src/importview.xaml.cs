/*
 * Code-behind for an import pane hosted as a CameraExplorerClient. It lets the user choose a
 * folder of exported items, which becomes the current import manager and is shown through a new
 * ImportFolder control, or open a saved .mp4 clip in the shared playback window.
 */
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Resources;

using Logger = TelviTec.FusionView.Utilities.Logger;

namespace TelviTec.FusionView
{
    public partial class ImportView : CameraExplorerClient
    {
        private Logger _log = Logger.GetInstance();
        
        private ImportFolder _importFolder;
        
        public ImportView() 
        {
            // Value held by the CameraExplorerClient base, assigned before the XAML content is
            // built.
            _optimumWidth = 884;
            
            InitializeComponent(); 
        }

        private void OnLoaded(object sender, RoutedEventArgs e) { }

        public override void OnCameraNodesSelected(TreeNodesCollection selectedNodes)
        {
            base.OnCameraNodesSelected(selectedNodes);
        }

        private void on_xImportFolderBrowser_Click(object sender, RoutedEventArgs e)
        {
            // The previous folder name and the previous manager's loaded items are cleared before
            // the dialog opens, so cancelling the dialog leaves the pane empty.
            xImportFolderName.Text = "";
            if (ExportedItemsManager.CurrentImportManager != null)
            {
                ExportedItemsManager.CurrentImportManager.ForceClearCollection();
            }
            
            string folder = Misc.OpenFolderDialog(xPleaseChooseFolderText.Text, null, false);
            // An empty result is treated as no folder chosen.
            if (folder != "")
            {
                xImportFolderName.Text = folder;
                
                ExportedItemsManager importManager = ExportedItemsManager.Managers(folder);
                // The folder's manager is made current before its collection is loaded and before
                // the new ImportFolder control is created.
                ExportedItemsManager.CurrentImportManager = importManager;
                if (_importFolder != null)
                {
                    // The old control is removed so that the container only ever holds the control
                    // for the latest folder.
                    xContainerForImportFolder.Children.Remove(_importFolder);
                }
                importManager.ForceLoadCollection();
                _importFolder = new ImportFolder();
                importManager.Refresh(false);
                importManager.RefreshTotalSize();
                xContainerForImportFolder.Children.Add(_importFolder);
            }
        }

        private void on_xOpenSavedClip_Click(object sender, RoutedEventArgs e)
        {
            // Playback of saved clips is supported only for .mp4 files.
            string filename = Misc.OpenFileDialog(UIText.Get("TelviTecView"), null, UIText.Get("FileDialogFilterMP4Files") + "|*.mp4", null);
            // An empty name is treated as a cancelled dialog.
            if (filename == "")
            {
                return;
            }
            PlaybackWindow.GetInstance().OpenSavedClip(filename);
        }
    }
}
