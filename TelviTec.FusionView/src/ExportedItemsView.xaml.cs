/*
 * Code-behind for a view that lists exported items and lets the user clear them, copy all or
 * selected items to a chosen folder, or zip them and hand the zip to the mail client. Clearing
 * first closes the playback window and then runs the manager call after a delay. Each long
 * operation goes through a ProgressWindow: the view sets a maximum from file counts, supplies a
 * work delegate that advances the bar once per progress callback, and gets a completion callback
 * with any exception and an interrupted flag. Emailing selected items chains two such runs: a copy
 * into a staging folder under the data folder, then, on success, a zip of that folder and the mail
 * call. Becoming visible triggers a refresh of the exported items manager.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.Resources;
using System.IO;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView
{
	public partial class ExportedItemsView : CameraExplorerClient
	{
	    /// <summary>
	    /// Shared logger used by every handler here to record button clicks, failures and
	    /// completion states.
	    /// </summary>
	    private Logger _log = Logger.GetInstance();

		public ExportedItemsView()
		{
            // Assigned before InitializeComponent, so the value is already in place while the XAML
            // content is built.
            _optimumWidth = 884d;
		    InitializeComponent();
		}

        private void OnLoaded(object sender, RoutedEventArgs e)
		{
		}

        public override void OnCameraNodesSelected(TreeNodesCollection selectedNodes)
        {
            base.OnCameraNodesSelected(selectedNodes);
        }

        /// <summary>
        /// After its first run this handler detaches itself from LayoutRoot.SizeChanged, so it runs
        /// once per attachment rather than on every resize.
        /// </summary>
        private void doInitialAdjustments(object sender, SizeChangedEventArgs e)
        {
            this.LayoutRoot.SizeChanged -= new SizeChangedEventHandler(this.doInitialAdjustments);
        }

        // ----------------------------------------------------------------------------------------------------
		private void OnClearSelected(object sender, RoutedEventArgs e)
		{
		    // The click is logged before any work, so it is recorded even if a later step fails.
		    _log.WriteAction("ExportedItemsView: Clear Selected button clicked");
            // close playback window as it references the exported video
            TelviTec.FusionView.Controls.PlaybackWindow.CloseWindow();

            // The clear is queued to run 10 ms later instead of inline, so it comes after the
            // request to close the playback window that uses the exported video.
            MiscUtils.DoAfterMilliseconds(10,
                delegate()
                    {
                        App.ExportedItemsManager.ClearSelected();
                    });
        }

        // ----------------------------------------------------------------------------------------------------
		private void OnClearAll(object sender, RoutedEventArgs e)
		{
            _log.WriteAction("ExportedItemsView: Clear All button clicked");
            // close playback window as it references the exported video
            PlaybackWindow.CloseWindow();

            // Clear All waits 1000 ms before clearing, a longer delay than the 10 ms used for
            // Clear Selected.
            MiscUtils.DoAfterMilliseconds(1000,                
                delegate()
                    {
                        App.ExportedItemsManager.Clear();
                    });
        }

        // ----------------------------------------------------------------------------------------------------
        private void on_xCopyAllTo_Click(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("ExportedItemsView: Copy To button clicked");
            // Passing false makes performCopy leave its three item lists null and size the
            // progress bar from the whole export folder.
            bool useSelectedItems = false;
            performCopy(useSelectedItems);
        }

        // ----------------------------------------------------------------------------------------------------
        private void on_xCopySelectedTo_Click(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("ExportedItemsView: Copy Selected To button clicked");
            // Passing true makes performCopy gather the selected items and their files before
            // copying.
            bool useSelectedItems = true;
            performCopy(useSelectedItems);
        }

        
        // ----------------------------------------------------------------------------------------------------
        private void performCopy(bool selectedOnly=false)
        {
            // The folder chooser is seeded with the recently used export folders from the shared
            // config.
            FolderChooser dlg = new FolderChooser(Config.GetInstance().RecentExportFolders);
            // ShowModalDialog returns a nullable bool; only an explicit true continues, so a
            // cancel or a null result skips the copy and leaves the recent folder list alone.
            if (Misc.ShowModalDialog(dlg) == true)
            {
                // The chosen folder is stored as the most recent export folder before the copy
                // starts, so it is kept even if the copy later fails or is cancelled.
                Config.GetInstance().SetMostRecentExportFolder(dlg.SelectedFolder);

                // If copying only the selected items, we must gather the primary and additional files corresponding to only the selected items.
                ExportedItems selectedItems = null;
                // In the copy-all case these lists stay null and are handed to CopyTo as null.
                List<string> selectedFilesInMedia = null;
                List<string> filesInExportFolder = null;
                if (selectedOnly)
                {
                    // The selected items are resolved against the target folder before the copy
                    // runs, on the UI thread, rather than inside the work delegate.
                    selectedItems = App.ExportedItemsManager.GetGoodSelectedExportedItems(dlg.SelectedFolder);
                    selectedFilesInMedia = App.ExportedItemsManager.GetSelectedFilesInMedia();
                    filesInExportFolder = App.ExportedItemsManager.GetFilesInExportFolder();
                }

                // Start the copy operation in the background - uses progress window to provide user feedback
                var progress = new ProgressWindow()
                {
                    Title = UIText.Get("CopyingExportedItems"),
                    Owner = Application.Current.MainWindow,
                    AutoClose = true,
                    IsCancellable = true
                };

                // The progress maximum is an upper bound on files copied. Example: 5 files under
                // resources, 3 selected media files and 2 export folder files give 5 + 3 + 2 + 1 =
                // 11, the extra one being the evidence file.
                if (selectedOnly)
                {
                    // Must calculate the maximum # of a files that we could possibly copy in the selected folder operation.
                    string sourceResourcesFolder = System.IO.Path.Combine(App.ExportedItemsManager.ExportedItems.Path, @"resources");
                    int primaryFileCount = MiscUtils.CountFiles(new DirectoryInfo(sourceResourcesFolder));
                    primaryFileCount += (selectedFilesInMedia.Count + filesInExportFolder.Count + 1); // we need the +1 to account for an exported item evidence file.
                    progress.ProgressMaximum = primaryFileCount;
                }
                else
                {
                    // otherwise copy all to be copied count files count.
                    progress.ProgressMaximum = MiscUtils.CountFiles(new DirectoryInfo(App.ExportedItemsManager.ExportedItems.Path));
                }
                // The delegate captures dlg, the three lists and progress; each file CopyTo
                // reports calls ProgressIncrement, and its return value is handed back to the
                // ProgressWindow.
                ProgressWindow.ProcessDelegate copyDelegate =
                    delegate()
                    {
                        return App.ExportedItemsManager.CopyTo(dlg.SelectedFolder, selectedItems, selectedFilesInMedia, filesInExportFolder,
                            new MiscUtils.ProgressDelegate(() => progress.ProgressIncrement()));
                    };
                // Show runs the copy delegate and then calls onCopyCompletion with the outcome;
                // AutoClose is set, so a successful copy shows no further message here.
                progress.Show(copyDelegate, onCopyCompletion);
            }
        }

        private void onCopyCompletion(Exception processException, bool interrupted)
        {
            // The exception is checked first, so a run that both failed and was interrupted is
            // reported as a failure, with the exception message and its inner exception in the
            // error box.
            if (processException != null)
            {
                _log.WriteVerbose(@"ExportedItemsView - CopyTo ProcessCompletion called with exception status: {0} - inner: {1}", processException.Message, processException.InnerException);
                MessageBox.Show(Application.Current.MainWindow, string.Format("{0}{1} - {2}", UIText.Get("ErrUnexpectedExportException"),
                                                                                            processException.Message, processException.InnerException), UIText.Get("CopyFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (interrupted)
            {
                // A cancelled copy gets only a warning; nothing already copied is removed here.
                _log.WriteVerbose(@"ExportedItemsView - CopyTo ProcessCompletion called with incomplete status");
                MessageBox.Show(Application.Current.MainWindow, UIText.Get("ExportOperationCanceled"), UIText.Get("CopyInterrupted"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // ----------------------------------------------------------------------------------------------------
        private void on_xEmailSelected_Click(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("ExportedItemsView: Email Selected button clicked");

            // The data folder is created if missing, because the staging folder is built inside
            // it.
            string fileStageParentFolder = Config.GetInstance().GetDataFolder();
            if (!Directory.Exists(fileStageParentFolder))
            {
                Util.CreateDirectory(fileStageParentFolder);
            }

            // clear out any files left from last time.
            string stagingFolder = Path.Combine(fileStageParentFolder, "SelectedExport");
            // The staging folder is created if missing before it is cleared.
            if (!Directory.Exists(stagingFolder))
            {
                Util.CreateDirectory(stagingFolder);
            }

            // ClearDirectory returns a string; a non-empty result is treated as the error text,
            // logged, shown as an error, and the email flow stops before anything is copied.
            string result = Util.ClearDirectory(stagingFolder);
            if (result != "")
            {
                _log.WriteError("ExportedItemsView: Failed to clear directory {0}.  Exception: {1}", stagingFolder, result);
                CyvitixMessageBox.ShowError(Application.Current.MainWindow, "FailedPreparingSelectedExportedItems");
                return;
            }

            // Now copy the selected items to the staging area - uses progress window to provide user feedback
            var selectedItems = App.ExportedItemsManager.GetGoodSelectedExportedItems(stagingFolder);
            // Selected items are resolved against the staging folder, not a user-chosen folder,
            // since the copy lands there before zipping.
            var selectedFilesInMedia = App.ExportedItemsManager.GetSelectedFilesInMedia();
            var filesInExportFolder = App.ExportedItemsManager.GetFilesInExportFolder();

            var progress = new ProgressWindow()
            {
                Title = UIText.Get("PreparingSelectedExportedItems"),
                Owner = Application.Current.MainWindow,
                AutoClose = true,
                IsCancellable = true
            };

            // Must calculate the maximum # of a files that we could possibly copy in the selected folder operation.
            string sourceResourcesFolder = System.IO.Path.Combine(App.ExportedItemsManager.ExportedItems.Path, @"resources");
            int primaryFileCount = MiscUtils.CountFiles(new DirectoryInfo(sourceResourcesFolder));
            // Same upper bound as the selected copy in performCopy: resource files plus selected
            // media files plus export folder files plus one evidence file.
            primaryFileCount += (selectedFilesInMedia.Count + filesInExportFolder.Count + 1); // we need the +1 to account for an exported item evidence file.
            progress.ProgressMaximum = primaryFileCount;
            ProgressWindow.ProcessDelegate copyDelegate =
                delegate()
                {
                    return App.ExportedItemsManager.CopyTo(stagingFolder, selectedItems, selectedFilesInMedia, filesInExportFolder,
                        new MiscUtils.ProgressDelegate(() => progress.ProgressIncrement()));
                };
            // On completion onStagingCompletion decides whether to go on to zipping; the zip only
            // starts after the staging copy has finished.
            progress.Show(copyDelegate, onStagingCompletion);
        }

        private void onStagingCompletion(Exception processException, bool interrupted)
        {
            if (processException != null)
            {
                // The failure dialog uses the preparing title rather than the copy failed title
                // used by onCopyCompletion.
                _log.WriteVerbose(@"ExportedItemsView - Preparing selected items for zip called with exception status: {0} - inner: {1}", processException.Message, processException.InnerException);
                MessageBox.Show(Application.Current.MainWindow, string.Format("{0}{1} - {2}", UIText.Get("ErrUnexpectedExportException"),
                                                                                             processException.Message, processException.InnerException), UIText.Get("PreparingSelectedExportedItems"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (interrupted)
            {
                _log.WriteVerbose(@"ExportedItemsView - Preparing selected items for zip called with incomplete status");
                MessageBox.Show(Application.Current.MainWindow, UIText.Get("ExportOperationCanceled"), UIText.Get("CopyInterrupted"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                // Note:  Need to zip the previously staged folder, rather than the user selected export folder.
                string fileStageParentFolder = Config.GetInstance().GetDataFolder();
                // This path must match the staging folder built in on_xEmailSelected_Click, since
                // the zip is read from here; changing the folder name in one place only would zip
                // the wrong or an empty folder.
                string folderToBeZippedAndEmailed = System.IO.Path.Combine(fileStageParentFolder, "SelectedExport");
                performZipAndEmail(folderToBeZippedAndEmailed);
            }
        }

        // ----------------------------------------------------------------------------------------------------
        private void on_xEmailAll_Click(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("ExportedItemsView: Email All button clicked");
            // Email All skips staging and zips the whole export folder directly.
            performZipAndEmail(App.ExportedItemsManager.ExportedItems.Path);
        }

        private void performZipAndEmail(string folderToBeZippedAndEmailed)
        {
            // Need the path to the folder where we can place the intermediary zip file containing all the selected contents.
            string fileStageParentFolder = Config.GetInstance().GetDataFolder();
            if (!Directory.Exists(fileStageParentFolder))
            {
                Util.CreateDirectory(fileStageParentFolder);
            }
            // The zip is always written to the same file name in the data folder, so each email
            // run writes over the same path.
            string dataFile = System.IO.Path.Combine(fileStageParentFolder, @"ExportedVideo.zip");

            // Since the operation may take some time to complete, we use a progress window to keep the UI responsive and provide user feedback.
            var progress = new ProgressWindow
            {
                Title = UIText.Get("CompressingExportedItems"),
                Owner = Application.Current.MainWindow,
                AutoClose = true,
                IsCancellable = true
            };

            // The progress maximum is the number of files under the folder being zipped, and
            // ZipFolder advances the bar through its progress callback.
            progress.ProgressMaximum = MiscUtils.CountFiles(new DirectoryInfo(folderToBeZippedAndEmailed));
            ProgressWindow.ProcessDelegate compressDelegate = 
                delegate()
                    {
                        return MiscUtils.ZipFolder(folderToBeZippedAndEmailed, dataFile,
                            new MiscUtils.ProgressDelegate(() => progress.ProgressIncrement()));
                    };

            // The completion delegate captures dataFile, so the mail step attaches the same zip
            // path the compress step wrote.
            ProgressWindow.ProcessCompletionDelegate compressCompletionDelegate =
                delegate(Exception processException, bool interrupted)
                {
                     // Only the exception message is shown and logged here; the inner exception is
                     // not included, unlike the copy completion handlers.
                     if (processException != null)
                     {
                         _log.WriteVerbose(@"ExportedItemsView - ZipFolder (for Email) ProcessCompletion called with exception status: {0}",
                             processException.Message);
                         MessageBox.Show(Application.Current.MainWindow, UIText.Get("ErrAttachmentPreparationsException")
                                                                            + processException.Message, UIText.Get("AttachmentPreparationFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
                     }
                     else if (interrupted)
                     {
                         _log.WriteVerbose(@"ExportedItemsView - ZipFolder (for Email) ProcessCompletion called with incomplete status");
                         MessageBox.Show(Application.Current.MainWindow, UIText.Get("AttachmentPreparationCanceled"), UIText.Get("AttachmentPreparationInterrupted"), MessageBoxButton.OK, MessageBoxImage.Warning);
                     }
                     else
                     {
                         // Out happy path work is finally done.  We now have the exported items in a single
                         // file that can be email attached an emailed.
                         CyvitixMessageBox.ShowModelessText(UIText.Get("EmailEditorBusyPrompt"));
                         // The modeless prompt stays open while SendMail runs and is closed after
                         // it returns; the subject and body are localized texts and the zip is the
                         // attachment.
                         EmailClientInvoker.SendMail(UIText.Get("TelviTecViewExportedVideo"), UIText.Get("ExportEmailText"), dataFile);
                         CyvitixMessageBox.CloseModeless();
                     }
                };

            // Show starts compression and then runs the completion delegate with the outcome.
            progress.Show(compressDelegate, compressCompletionDelegate);
        }
     
        private void  on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The refresh runs each time the view becomes visible; becoming hidden does nothing.
            if (this.IsVisible == true)
            {
                // Refresh methods are really forgiving of not doing work if the refresh already in progress.
                App.ExportedItemsManager.Refresh(true);
            }
        }      
	}
}
