/*
 * A dialog for maintenance actions on one device, addressed by the protocol and address text
 * boxes: testing the HTTP connection, rebooting, opening a log collection window and uploading a
 * firmware image. A firmware upload is checked on the UI thread, and then a background thread
 * sends the file. That thread reports progress through taskInProgress and finishes through
 * taskCompleted; each of these re-posts itself to the stored UI dispatcher before it touches any
 * control or counter. Every HTTP action first calls mayUseSpecialCredentials, and the hosts it
 * registers are unregistered when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.ControlLib;

namespace TelviTec.FusionView
{
	//*******************************************************************************
	public partial class SpecialSettings : Window
	{
		private readonly Logger _log = Logger.GetInstance();
		/// <summary>
		/// Path of the firmware image; it is set by the file browser and then re-read from the file
		/// name box when the upgrade starts.
		/// </summary>
		private string _imageFile = "";

		/// <summary>
		/// Captured in the constructor; because it is static, all instances share it and each new
		/// window overwrites it.
		/// </summary>
		private static Dispatcher _uiThreadDispatcher;
		/// <summary>
		/// Bytes reported by the upload so far; reset to 0 for each upgrade and only changed on the
		/// UI thread.
		/// </summary>
		private long _totalBytesPushed;
		/// <summary>
		/// Divisor for the upload percentage; it starts at 1, which keeps the division nonzero
		/// until an upgrade sets it to the file length.
		/// </summary>
		private long _totalBytesForAllCameras = 1;
		private long _fileLength;
		/// <summary>
		/// Becomes true once the pushed bytes reach the file length; until then the ten-second
		/// pulse leaves the overall progress bar alone.
		/// </summary>
		private bool _atLeastOneFileUploaded;
		/// <summary>
		/// Read by the closing handler to ask for confirmation; cleared by jobCompleted or when the
		/// upload thread fails to start.
		/// </summary>
		private bool _firmwareUpgradeIsInProgress;
		/// <summary>
		/// Host strings registered for special credentials; the set stores repeats only once, and
		/// each entry is unregistered on close.
		/// </summary>
		private HashSet<string> _urlsUsedForSpecialCredentials = new HashSet<string>();

		//*******************************************************************************
		public SpecialSettings()
		{
			InitializeComponent();
			// Making the main application window the owner keeps this dialog tied to it as an
			// owned WPF window.
			Owner = MiscUtils.ApplicationWindow;
			// The constructor runs on the UI thread, so this is the dispatcher that worker-thread
			// callbacks marshal back to.
			_uiThreadDispatcher = Dispatcher.CurrentDispatcher;
			Closing += on_SpecialSettings_Closing;
		}

		//*******************************************************************************
		private bool rebootCamera()
		{
			string response = "";
			// The protocol text is joined directly to the address, so the protocol box must carry
			// its own separator; the trailing slash precedes the path added below.
			string url = xProtocol.Text + xCameraIpAddress.Text + "/";
			if ( xDeviceType.SelectedItem == xDeviceTypeRS )
			{
				// For this device type, Yes uses the whole-system reboot path, No uses the local
				// reboot path, and Cancel returns false without sending anything.
				MessageBoxResult messageBoxResult = CyvitixMessageBox.ShowYesNoCancelQuestionText( UIText.Get( "QuestionRebootAllBlades" ) );
				if ( messageBoxResult == MessageBoxResult.Cancel )
					return false;

				if ( messageBoxResult == MessageBoxResult.Yes )
					url += "PSIA/System/reboot";
				else
					url += "PSIA/VIQ/System/rebootLocal";
			}
			else if ( xDeviceType.SelectedItem == xDeviceTypeVS )
			{
				url += "PSIA/System/reboot";
			}
			else
			{
				// Any other selection, including none, uses the CGI reboot path.
				url += "reboot.cgi";
			}

			_log.WriteInfo( "Started Rebooting {0}", url );
			try
			{
				mayUseSpecialCredentials();
				// Both PSIA-style types get a PUT with an empty body; the others get a plain POST.
				if ( xDeviceType.SelectedItem == xDeviceTypeVS || xDeviceType.SelectedItem == xDeviceTypeRS )
					response = UIHttp.PutXml( url, "", "PUT", false );
				else
					response = UIHttp.SimplePost( url );
				_log.WriteInfo( "Completed Rebooting {0} Response: {1}", url, response );
				// Any response that does not throw counts as success; its content is only logged.
				xResult.Text = string.Format( UIText.Get( "CameraRestarted" ), xCameraIpAddress.Text );
				return true;
			}
			catch ( Exception ex )
			{
				_log.WriteError( "Failed to reboot {0} Exception: {1}", url, ex.Message );
				xResult.Text = string.Format( UIText.Get( "ErrRestartingCamera" ), url, ex.Message );
				return false;
			}
		}

		//*******************************************************************************
		private void jobCompleted( bool success )
		{
			// Runs on the UI thread by way of taskCompleted; unsubscribing stops the progress
			// creep. On failure the bars and the error text set by the caller stay as they are.
			_firmwareUpgradeIsInProgress = false;
			Pulse.EventTenSeconds -= on_Pulse_EventTenSeconds;
			if ( success )
			{
				xFullProgressBar.Value = 100;
				_log.WriteVerbose( "Firmware Upgraded Successfully." );
				xResult.Text = UIText.Get( "FirmwareUpgraded" );
			}
		}

		//*******************************************************************************
		private void on_ContentRendered( object sender, EventArgs e )
		{
			// The 100 ms delay runs after the first render; it then puts the caret at the end of
			// the address and focuses that box.
			MiscUtils.DoAfterMilliseconds( 100 , delegate { xCameraIpAddress.SelectionStart = xCameraIpAddress.Text.Length; xCameraIpAddress.Focus(); } );
		}

		//*******************************************************************************
		private void on_xTestConnection_Click( object sender, RoutedEventArgs e )
		{
			string response = "";
			string url = xProtocol.Text + xCameraIpAddress.Text + "/";
			_log.WriteInfo( "Started Testing HTTP(S) Connection {0}", url );
			try
			{
				mayUseSpecialCredentials();
				// Any POST to the root that does not throw counts as a working connection.
				response = UIHttp.SimplePost( url );
				_log.WriteInfo( "Completed Testing {0} Response: {1}", url, response );
				xResult.Text = xConnectionIsOK.Text;
				xResult.Text += "\r\n";
				string ipAddress = xCameraIpAddress.Text;
				// The address passed to the ARP lookup is whatever Util.Rip returns for ":"; the
				// variable is also passed by ref.
				ipAddress = Util.Rip( ref ipAddress, ":" );
				string macAddress = UIHttp.CallARPtoFindMac( ipAddress );
				// An empty string means no MAC was found, so the camera ID line is omitted.
				if (macAddress != "")
					xResult.Text += UIText.Get( "CameraID" ) + ": " + macAddress;
			}
			catch ( Exception ex )
			{
				_log.WriteError( "Failed to test {0} Exception: {1}", url, ex.Message );
				xResult.Text = xConnectionFailure.Text + ": " + url + " - " + ex.Message;
			}
		}

		//*******************************************************************************
		private void on_xInputFileBrowser_Click( object sender, RoutedEventArgs e )
		{
			// The dialog starts in the Firmware subfolder of the app storage root; null is passed
			// when that folder does not exist.
			string initialDirectory = System.IO.Path.Combine( Config.GetInstance().GetAppStorageRootFolder(), "Firmware" );
			if (!System.IO.Directory.Exists( initialDirectory ))
				initialDirectory = null;
			
			_imageFile = Misc.OpenFileDialog( UIText.Get( "TelviTecView" )
				, null, UIText.Get( "FileDialogFilterFirmwareImages" ) + "|*.image;*.boot", initialDirectory );

			// An empty result means the dialog was cancelled, so the previous file name is kept.
			if ( _imageFile != "" )
				xInputFileName.Text = _imageFile;
		}

		//*******************************************************************************
		private void on_xUpgradeNow_Click( object sender, RoutedEventArgs e )
		{
			string errorMessage = "";

			xResult.Text = "";
			xUploadProgressBar.Value = 0;
			xFullProgressBar.Value = 0;

			// The text box is the source, so a typed path works as well as a browsed one.
			_imageFile = xInputFileName.Text;

			// A path that does not exist leaves the cleared result and bars and does nothing else.
			if ( System.IO.File.Exists( _imageFile ) )
			{

				// Validate the selected file.
				if ( !CameraFirmwareWindow.ValidateFirmwareFile( _imageFile, this, out _fileLength, out errorMessage ) )
				{
					xResult.Text = errorMessage;
					return;
				}

				// validateDeviceType writes its own error text into xResult.
				if ( !validateDeviceType() )
					return;

				// Only one device is upgraded, so the total for all cameras equals this file's
				// length.
				_totalBytesForAllCameras = _fileLength;
				_totalBytesPushed = 0;

				Misc.Enable( xUpgradeNow, false );
				// Credentials are registered before the thread starts, so the upload request can
				// use them.
				mayUseSpecialCredentials();
				_atLeastOneFileUploaded = false;
				Pulse.EventTenSeconds += on_Pulse_EventTenSeconds;

				// Every type except VS uses the maintenance endpoint.
				string url = xProtocol.Text + xCameraIpAddress.Text + "/maintenance/FirmwareUpgrade";
				if ( xDeviceType.SelectedItem == xDeviceTypeVS )
					url = xProtocol.Text + xCameraIpAddress.Text + "/PSIA/System/updateFirmware";

				_log.WriteInfo("Started Uploading {0} to {1}", _imageFile, url);

				_firmwareUpgradeIsInProgress = true;
				startUploadingThread( url );
			}
		}

		//*******************************************************************************
		private bool validateDeviceType()
		{
			// Any file name that does not match a suffix below is treated as SD.
			CameraFirmwareWindow.FirmwareType firmwareType = CameraFirmwareWindow.FirmwareType.SD;
			string firmwareFileName = _imageFile.ToUpper();
			// The comparison is done in uppercase. For example, "fw.vs.image" becomes
			// "FW.VS.IMAGE" and selects VS. The .IMAGE checks need the leading dot, but the BOOT
			// checks do not.
			if ( firmwareFileName.EndsWith( ".MP.IMAGE" ) || firmwareFileName.EndsWith( "MP.BOOT" ) )
				firmwareType = CameraFirmwareWindow.FirmwareType.HD;
			else if ( firmwareFileName.EndsWith( ".VS.IMAGE" ) || firmwareFileName.EndsWith( "VS.BOOT" ) )
				firmwareType = CameraFirmwareWindow.FirmwareType.VS;
			else if ( firmwareFileName.EndsWith( ".RS.IMAGE" ) || firmwareFileName.EndsWith( "RS.BOOT" ) )
				firmwareType = CameraFirmwareWindow.FirmwareType.RS;
			string firmwareTypeName = firmwareType == CameraFirmwareWindow.FirmwareType.RS ? "R-Series" :
				firmwareType == CameraFirmwareWindow.FirmwareType.VS ? "Rialto" :
				firmwareType == CameraFirmwareWindow.FirmwareType.HD ? "iCVR-HD" :
				"iCVR-SD";

			// The file's type must match the selected device type; with nothing selected, every
			// branch counts as a mismatch.
			if ( ( firmwareType == CameraFirmwareWindow.FirmwareType.SD && xDeviceType.SelectedItem != xDeviceTypeSD ) ||
				( firmwareType == CameraFirmwareWindow.FirmwareType.HD && xDeviceType.SelectedItem != xDeviceTypeHD ) ||
				( firmwareType == CameraFirmwareWindow.FirmwareType.VS && xDeviceType.SelectedItem != xDeviceTypeVS ) ||
				( firmwareType == CameraFirmwareWindow.FirmwareType.RS && xDeviceType.SelectedItem != xDeviceTypeRS ) )
			{
				xResult.Text = UIText.Format( "ErrFirmwareOfWrongTypeInTilde", xDeviceType.Text, firmwareTypeName );
				return false;
			}

			return true;
		}

		//*******************************************************************************
		private void on_Pulse_EventTenSeconds()
		{
			// The bar only creeps after all bytes are pushed, while the device is still working on
			// the upgrade.
			if ( _atLeastOneFileUploaded )
			{
				// Each tick closes one twentieth of the remaining gap: 0, then 5, then 9.75, and
				// so on. It never reaches 100 by itself; jobCompleted sets 100 on success.
				double newValue = xFullProgressBar.Value + (100 - xFullProgressBar.Value) / 20;
				xFullProgressBar.Value = newValue;
				_log.WriteInfo( "still upgrading... {0}%", newValue );
				MiscUtils.Refresh( xFullProgressBar );
			}
		}

		//*******************************************************************************
		private void on_xRestart_Click( object sender, RoutedEventArgs e )
		{
			rebootCamera();
		}

		//*******************************************************************************
		private void OnCancel( object sender, RoutedEventArgs e )
		{
			Close();
		}

		//*******************************************************************************
		private void on_SpecialSettings_Closing( object sender, System.ComponentModel.CancelEventArgs e )
		{
			if ( _firmwareUpgradeIsInProgress )
			{
				// Closing during an upgrade goes ahead only if the answer is Yes; any other answer
				// cancels the close.
				MessageBoxResult messageBoxResult = CyvitixMessageBox.ShowQuestion( this, "WarningFirmwareUpgradeIsStillOn" );
				if ( messageBoxResult != MessageBoxResult.Yes )
				{
					e.Cancel = true;
					return;
				}
			}

			// Removing a handler that was never added has no effect, so this is fine when no
			// upgrade ran.
			Pulse.EventTenSeconds -= on_Pulse_EventTenSeconds;

			foreach ( string url in _urlsUsedForSpecialCredentials )
				UIHttp.UnuseSpecialCredentialsForHost( url );
			_urlsUsedForSpecialCredentials.Clear();
		}

		//*******************************************************************************
		private void on_xCollect_Click(object sender, RoutedEventArgs e)
		{
			// The credentials are registered before the log window talks to the device.
			mayUseSpecialCredentials();

			CollectCameraLogsWindow collectCameraLogsWindow = new CollectCameraLogsWindow();
			collectCameraLogsWindow.CameraProtocol = xProtocol.Text.ToLower();
			collectCameraLogsWindow.CameraIpAddress = xCameraIpAddress.Text;
			collectCameraLogsWindow.Owner = this;
			Misc.ShowModeless( collectCameraLogsWindow );
		}

		//*******************************************************************************
		private void startUploadingThread( string url )
		{
			try
			{
				Thread thread = new Thread( new ParameterizedThreadStart( uploadingTask ) );
				// A background thread does not keep the process alive after the last foreground
				// thread ends.
				thread.IsBackground = true;
				thread.Name = "FirmwareUpload-" + url;
				thread.Priority = ThreadPriority.Normal;
				bool isPsia2 = xDeviceType.SelectedItem == xDeviceTypeVS;
				// The control values are read here on the UI thread, because the worker thread
				// must not touch the controls.
				UploadingParameter param = new UploadingParameter( url, _imageFile, isPsia2 );
				thread.Start( param );
			}
			catch ( Exception ex )
			{
				_log.WriteError( "FAILED TO START IMAGE UPLOADING THREAD FOR URL{0}.  EXCEPTION: {1}", url, ex.Message );
				_firmwareUpgradeIsInProgress = false;
			}
		}

		//*******************************************************************************
		public class UploadingParameter
		{
			public string Url;
			public string File;
			public bool IsPsia2;
			public UploadingParameter( string url, string file, bool psia2 )
			{
				Url = url;
				File = file;
				IsPsia2 = psia2;
			}
		}

		//*******************************************************************************
		private void uploadingTask( object obj )
		{
			// Runs on the worker thread; any argument that is not an UploadingParameter ends the
			// thread silently.
			UploadingParameter param = obj as UploadingParameter;
			if ( param == null )
				return;
			string exceptionMessage = "";

			try
			{
				string response = "";
				if ( param.IsPsia2 )
					response = UIHttp.UploadFileToVideoServer( param.Url, param.File, taskInProgress );
				else
					response = UIHttp.UploadFile( param.Url, param.File, "firmware.bin", null, null, null, taskInProgress, "POST" );
				_log.WriteInfo( "Uploaded to {0}  Response: {1}", param.Url, response );
				// A response containing the lowercase word "failed" counts as a failure even
				// without an exception.
				if ( response.Contains( "failed" ) )
					exceptionMessage = UIText.Get( "ErrFirmwareUpgradeFailed" );
			}
			catch ( Exception e )
			{
				exceptionMessage = e.Message;
			}

			// Sleep for a couple of seconds to allow the camera to physically upgrade before pinging it again.
			Thread.Sleep( 2000 );

			// An empty message tells taskCompleted that the upload succeeded.
			taskCompleted( param.Url, param.File, exceptionMessage );
		}

		//*******************************************************************************
		private void taskInProgress( int bytesJustProcessed )
		{
			// Called from the worker thread, it re-posts itself asynchronously with the same byte
			// count, so the counters are only changed on the UI thread.
			if ( !_uiThreadDispatcher.CheckAccess() )
			{
				_uiThreadDispatcher.BeginInvoke( DispatcherPriority.Normal
					, new GenericEventHandler<int>( taskInProgress ), bytesJustProcessed );
				return;
			}

			// Update progress against total size for all cameras.
			_totalBytesPushed += bytesJustProcessed;
			// The division truncates toward zero; for example, 500,000 bytes pushed of 2,000,000
			// gives 25.
			long percent = _totalBytesPushed*100/_totalBytesForAllCameras;
			xUploadProgressBar.Value = percent;

			if ( _totalBytesPushed >= _fileLength )
			{
				_atLeastOneFileUploaded = true;
			}
		}

		//*******************************************************************************
		private void taskCompleted( string url, string file, string message )
		{
			// Uses the same pattern as taskInProgress: off the UI thread it re-posts itself with
			// all three arguments and returns.
			if ( !_uiThreadDispatcher.CheckAccess())
			{
				_uiThreadDispatcher.BeginInvoke( DispatcherPriority.Normal
					, new GenericEventHandler<string, string, string>( taskCompleted ), url, file, message );
				return;
			}

			// A non-empty message marks a failure, whether it came from an exception or from a
			// "failed" response.
			if ( message != "" )
			{
				_log.WriteError( "Failed to upload {0} to {1} Exception: {2}", file, url, message );
				xResult.Text = string.Format( UIText.Get( "ErrUploadingFirmware" ), url, message );
				jobCompleted( false );
			}
			else
			{
				_log.WriteInfo( "Completed Uploading {0} to {1}", file, url );
				jobCompleted( true );
			}
		}

		//*******************************************************************************
		private void mayUseSpecialCredentials()
		{
			string username = xUsername.Text.Trim();
			// A blank username skips registration, so the host keeps whatever credentials UIHttp
			// uses by default.
			if ( username != "" )
			{
				// This key has no trailing slash, unlike the request URLs built elsewhere, and it
				// is the same string later passed to UnuseSpecialCredentialsForHost.
				string url = xProtocol.Text + xCameraIpAddress.Text;
				string password = xPassword.Password.Trim();
				UIHttp.UseSpecialCredentialsForHost( url, username, password );
				_urlsUsedForSpecialCredentials.Add( url );
				_log.WriteVerbose( "Special credentials were used for user: {0} to access url: {1}", username, url );
			}
		}
	}
}
