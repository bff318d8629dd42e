using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UISupport;
using FV = TelviTec.FusionView;
using FVU = TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView.Controls
{
	// ------------------------------------------------------------------------
	public partial class CollectCameraLogsWindow : Window
	{
		// --------------------------------------------------------------------
		public CollectCameraLogsWindow()
		{
			// The camera label is set by CameraIpAddress and CameraName, so set those only after
			// this call has created xCameraLabel.
			InitializeComponent();
		}

		// --------------------------------------------------------------------
		// Webserver retrieval post is like so:
		// http://<camera-ip>/maintenance/LogRetrieval?full=yes
		private const string LOG_RETRIEVAL_URL_SUFFIX = "/maintenance/LogRetrieval";

		/// <summary>
		/// Appended as a query string only when "Collect all logs" is checked, e.g.
		/// ".../maintenance/LogRetrieval?full=yes".
		/// </summary>
		private const string COLLECT_ALL_LOGS = "?full=yes";

		// 2 hour timeout on getting the logs.  This is to ensure that we clean up if there is some problem like:
		// (CUS-1878) You click [CollectLogs], the logs are being poked into the Siren directory, but somehow (rasing mast or something) the camera decides that it doesn't like you anymore.  You turn on HTTP
		// logging and you see all these:
		// FV -> C: GET /Cameras HTTP/1.0
		// then C closes the connection (FIN)
		// FV -> C: GET /Cameras HTTP/1.0
		// then C closes the connection (FIN)
		// You will wait forever while FV keeps trying the downloads
		private const int TIMEOUT_SECONDS = (60 * 60) * 2;

		private MultifileDownloader _downloader;
		/// <summary>
		/// Only the completion event sets this true, and only when the downloader returns an empty
		/// message. Each Collect Now resets it.
		/// </summary>
		private bool _downloadSucceeded = false;

		private string _cameraProtocol = "";
		private string _cameraIpAddress = "";
		private string _cameraName = "";
		private string _message = "";
		private string _targetFolder = "";
		private string _zipFile = "";

		// --------------------------------------------------------------------
		private Logger _log = Logger.GetInstance();

		// --------------------------------------------------------------------
		public string CameraProtocol
		{
			get
			{
				return _cameraProtocol;
			}
			set
			{
				_cameraProtocol = value;
			}
		}

		// --------------------------------------------------------------------
		public string CameraIpAddress
		{
			get
			{
				return _cameraIpAddress;
			}
			set
			{
				_cameraIpAddress = value;

				// The name wins over the IP in the label whichever is set first. The IP fills the
				// label only while no name has been given.
				if (_cameraName == "")
				{
					xCameraLabel.Text = _cameraIpAddress;
				}
			}
		}

		// --------------------------------------------------------------------
		public string CameraName
		{
			get
			{
				return _cameraName;
			}
			set
			{
				_cameraName = value;

				xCameraLabel.Text = _cameraName;
			}
		}

		// --------------------------------------------------------------------
		private void on_ContentRendered(object sender, EventArgs e)
		{
		}

		// --------------------------------------------------------------------
		private void on_xClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		// --------------------------------------------------------------------
		private void badNews(string message)
		{
			_message = message;
			_log.WriteError(_message);
		}

		// --------------------------------------------------------------------
		private void on_xOutputFolderBrowser_Click(object sender, RoutedEventArgs e)
		{
			string szFolder = Misc.OpenFolderDialog(xPleaseChooseFolderText.Text, null, true);

			xOutputFolderName.Text = szFolder;
		}

		// --------------------------------------------------------------------
		private void on_xCollectNow_Click(object sender, RoutedEventArgs e)
		{
			_downloadSucceeded = false;

			// Both are cleared so that text appended with "\n" later in this run doesn't follow a
			// message from the previous run.
			xMessage.Text = _message = "";

			_targetFolder = xOutputFolderName.Text;

			string dataCameraLogsFolder = "";

			// See if the target folder name is ok
			if (string.IsNullOrEmpty(_targetFolder) || !Directory.Exists(_targetFolder))
			{
				CyvitixMessageBox.ShowErrorText(this, xPleaseChooseFolderText.Text);
				return;
			}

			try
			{
				// Build log retrieval url
				string url = _cameraProtocol + this.CameraIpAddress + LOG_RETRIEVAL_URL_SUFFIX;

				if (xCollectAllLogs.IsChecked == true)
				{
					url += COLLECT_ALL_LOGS;
				}

				// Finally, we're good to go
				this.Cursor = Cursors.Wait;

				xMessage.Text = xPleaseWaitText.Text;

				_log.WriteAction("Collect Now clicked.");

				string dataFolder = Config.GetInstance().GetDataFolder();

				// Ensure that the Siren folder exists
				if (dataFolder != "" && !Directory.Exists(dataFolder))
				{
					Util.CreateDirectory(dataFolder);
				}

				// Now make sure the camera log folder exists
				dataCameraLogsFolder = Path.Combine(dataFolder, "CameraLogs");

				if (Directory.Exists(dataFolder) && !Directory.Exists(dataCameraLogsFolder))
				{
					Util.CreateDirectory(dataCameraLogsFolder);
				}

				if (!Directory.Exists(dataCameraLogsFolder))
				{
					this.Cursor = Cursors.Arrow;

					_log.WriteError("Failed to ensure existence of folder: " + dataCameraLogsFolder);

					CyvitixMessageBox.ShowErrorText(UIText.Get("OperationFailed") + ". " + UIText.Get("LogDetails"));

					// Done as there is no where to write the logs, can't continue.
					Close();

					return;
				}
				else
				{
					// The folder is cleared so that the file count and zip below cover this run
					// only. A clearing error is only logged, so older files could still be zipped.
					string err = Util.ClearDirectory(dataCameraLogsFolder);

					if (err != "")
					{
						_log.WriteError("CollectCameraLogs: Failed to clear directory {0}.  Exception: {1}",
							dataCameraLogsFolder, err);
					}
				}

				// Possibly (just possibly) this could have changes to make this system
				// file friendly too.
				string niceCameraName = this.CameraIpAddress.ToUpper();
				niceCameraName = Util.GetRidOfCharactersForbiddenInFileName(niceCameraName);
				niceCameraName = "CameraLogs-" + niceCameraName + ".zip";

				// Set the destination which we'll zip up and store (company request)
				_zipFile = Path.Combine(_targetFolder, niceCameraName);

				// Handlers are attached before the thread starts so no progress or completion call
				// is missed. The completion delegate detaches them.
				_downloader = new MultifileDownloader(url, dataCameraLogsFolder, TIMEOUT_SECONDS);
				_downloader.EventCameraFileDownloading += this.on_EventCameraFileDownloading;
				_downloader.EventMultiFileDownloadCompleted += this.on_EventMultiFileDownloadCompleted;
			}
			catch (Exception ex)
			{
				this.Cursor = Cursors.Arrow;
				CyvitixMessageBox.ShowErrorText(ex.Message);
				this.Close();

				return;
			}

			// The thread limit equals the download timeout, 7,200,000 ms. The second delegate runs
			// once the work ends, with a null exception on normal completion.
			MiscUtils.DoThread(
				"CollectingCameraLogs",
				TIMEOUT_SECONDS * 1000,
				delegate
				{
					// The archiver is resumed only if this code paused it. A pause set elsewhere
					// is left in place.
					bool paused = ClipManager.GetInstance().PauseArchiver;

					// Interesting, see bug #1093 Collect camera logs screwed up the archive status display.  It also says that 
					// the clips aren't written to disk if we pause it.  What a hassle!
					//
					// Now we trun back on the pause archiving - this was causing a great deal of trouble with BVT tests since 
					// some of the tests to download last week's data.  That would then initiate archiving.  This in turn
					// could take a very long time.  This is a candidate for a better solution that wouldn't stop the archiver, but
					// instead would know that the requested clips were the ones already being archived.
					if (!paused)
					{
						ClipManager.GetInstance().PauseArchiver = true;
					}

					try
					{
						_downloader.DoDownload();
					}
					finally
					{
						if (!paused)
						{
							ClipManager.GetInstance().PauseArchiver = false;
						}
					}
				},
				delegate(Exception ex)
				{ 
					if (ex != null)
					{
						// An aborted thread is reported as the timeout.
						if (ex is System.Threading.ThreadAbortException)
						{
							_log.WriteError("Collect Now: {0}", xTimeoutText.Text);
							_message = xTimeoutText.Text;
						}
						else
						{
							_log.WriteError("Collect Now: Exception: {0}", ex.Message);
							// No counts are known after an exception, so both are shown as 0.
							_message = string.Format(xFailureText.Text, 0, 0);
						}
					}

					// Make sure we have at least one file in the destination folder
					int numFiles = MiscUtils.CountFiles(new DirectoryInfo(dataCameraLogsFolder));

					// A zip is made whenever any file arrived, even after a failure or timeout, so
					// partial logs still reach the user.
					if (numFiles > 0)
						{
							// Let's zip it up for the customer
							try
							{
								MiscUtils.ZipFolder(dataCameraLogsFolder, _zipFile, null);

								// Tell the user things went well if a more serious error didn't occur above and downloading succeeded.
								if (_message == "" && _downloadSucceeded)
								{
									_message = xSuccessText.Text;
								}
								else
								{
									_message += "\n" + xStillSomeLogsText.Text;
								}

								string fileJustTheName = Path.GetFileName(_zipFile);
								_message += "\n" + String.Format(xZipFileNameText.Text, fileJustTheName);
							}
							catch (Exception zipEx)
							{
								_log.WriteError("Collect Now: Failed to zip logs. Exception: {0}", zipEx.Message);
								_message += "\n" + xZipFailedText.Text;
							}
						}
						else
						{
							// CUS-3719 SQA-Bug: Collect Camera Logs is not correct if there is no data
							_message += "\n" + xNoLogsText.Text;
						}

					_log.WriteVerbose("Collect Now: Message: {0}", _message);

					xMessage.Text = _message;

					_downloader.EventCameraFileDownloading -= this.on_EventCameraFileDownloading;
					_downloader.EventMultiFileDownloadCompleted -= this.on_EventMultiFileDownloadCompleted;
					this.Cursor = Cursors.Arrow;

					_log.WriteInfo("Downloading log files completed.");
				},
				System.Threading.ThreadPriority.BelowNormal);
		}

		// --------------------------------------------------------------------
		private void on_EventCameraFileDownloading(string pureFile)
		{
			xMessage.Text = xPleaseWaitText.Text + "\r\n" + string.Format(xDownloadingText.Text, pureFile);
		}

		// --------------------------------------------------------------------
		private void on_EventMultiFileDownloadCompleted(string message, int succeeded, int failed)
		{
			// If we get a message back, we weren't so successful, so build the message
			if (message == "")
			{
				// An empty message from the downloader means success. Otherwise the counts and
				// detail replace any message set so far.
				_downloadSucceeded = true;
			}
			else
			{
				_message = String.Format(xFailureText.Text, succeeded, failed) + "\r\n" + message;
			}
		}
	}
}
