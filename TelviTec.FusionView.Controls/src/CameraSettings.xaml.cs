/*
 * Hosts the camera settings window, which shows a set of SettingsControl pages for one camera or
 * for a device with channel subcameras and writes edited values back through CameraSettingsManager
 * objects. The constructor builds one manager per device in _allSettingsManagers (foundation
 * first, then one per found channel), points every page at the selected manager and gates the
 * controls by the user's permissions. Page toggles go through displayPage, which for
 * channel-specific pages switches the shared _settingsMgr to the selected subcamera and otherwise
 * to the foundation. Saving, rebooting, resetting to defaults and backup or restore run on worker
 * threads and come back to the GUI thread to close progress UI and show results. Static flags on
 * CameraSettingsManager and on this class carry state between calls, so the constructor resets
 * them first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

using TelviTec.FusionView.Resources;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.Controls
{
	/// <summary>
	/// Interaction logic for CameraSettings.xaml
	/// </summary>
	public partial class CameraSettings : Window, ICanBeActivatedFromAnotherProcess, IRequirePauseLiveVideo
	{
		/// <summary>
		/// Shared by every instance and by the static OpenCameraSettings, which runs before any
		/// window exists.
		/// </summary>
		private static Logger _log = Logger.GetInstance();

		/// <summary>
		/// Permission value passed to SecurityManager.IsAllowed; it gates writing settings, the
		/// Defaults and OK buttons and every editable page.
		/// </summary>
		private const long PermissionSettingsWrite = 256L;
		/// <summary>
		/// Permission value that gates backup to file and the firmware page.
		/// </summary>
		private const long PermissionOtherConfigure = 8192L;
		/// <summary>
		/// Shared by the backup and restore file dialogs, so both see the same extensions.
		/// </summary>
		private const string SettingsFileDialogFilter = "Camera Settings Files|*.settings|All Files|*.*";

		// if there are subcameras, one of these will have some info about the subcamera selected
		public static int SelectedSubcameraIndex = -1;		// -1 means: Display "Please select a camera";
		/// <summary>
		/// Radio buttons for the subcameras, created in preparePresentation only when the camera
		/// sits under a foundation; it stays null for a plain camera. The slot index follows the
		/// position in ChannelIDs, while each button's Tag counts only the subcameras that were
		/// found.
		/// </summary>
		private RadioButton[] _subCameras;

		// These are references to some of the cameras of the list 
		// above, or to some cameras found somewhere else, i.e. not part of the list     
		private List<CameraSettingsManager> _allSettingsManagers = new List<CameraSettingsManager>();
		/// <summary>
		/// Asked for every permission check, both in the constructor and in on_PreviewKeyUp.
		/// </summary>
		private SecurityManager _sm = SecurityManager.GetInstance();
		/// <summary>
		/// Remembers which page was last shown for each camera; calculateChanges validates only
		/// that page and on_EventLeavingSettingsPage reads it to decide what to validate.
		/// </summary>
		private Dictionary<UICamera, UserControl> _cameraToCurrentPage = new Dictionary<UICamera, UserControl>();

		// _allPages temporarily holds all display-pages.
		private UserControl[] _allPages;
		/// <summary>
		/// Set by displayPage before the channel check runs, so it can name a page that is not yet
		/// visible when "please select a camera" is shown.
		/// </summary>
		private UserControl _currentPage;

		/// <summary>
		/// Starts true, so the window asks for live video to pause unless a caller clears the flag.
		/// </summary>
		private bool _requirePauseLiveVideo = true;
		public bool IsEncoder
		{
			get { return _isEncoder; }
		}

		public bool IsActivatedFromAnotherProcess
		{
			get { return _isActivatedFromAnotherProcess; }
			set { _isActivatedFromAnotherProcess = value; }
		}

		public bool RequirePauseLiveVideo
		{
			get { return _requirePauseLiveVideo; }
			set { _requirePauseLiveVideo = value; }
		}

		/// <summary>
		/// The manager currently shown; every page's SettingsManager follows it. It starts null and
		/// stays null when preparePresentation finds no foundation, which the constructor treats as
		/// failure.
		/// </summary>
		private CameraSettingsManager _settingsMgr;
		/// <summary>
		/// Set once the window has been closed, so delayed completion delegates do not call Close a
		/// second time.
		/// </summary>
		private bool _windowClosed;
		private bool _isActivatedFromAnotherProcess;

		/// <summary>
		/// Backup or restore worker; the progress window's Closing handler aborts it, and
		/// completeOperationThread clears it on the GUI thread.
		/// </summary>
		private Thread _operationThread;
		private ProgressWindow _progressWindow;
		private System.Windows.Input.Cursor _cursorToRestore;
		
		private DataManager _dm = DataManager.GetInstance();

		private bool _isEncoder;

		/// <summary>
		/// Static, so only one player exists at a time; the constructor replaces it and the Closing
		/// handler closes it.
		/// </summary>
		public static VideoPlayer TheVideoPlayer;
		public static System.Windows.Controls.Grid TheVideoPlayerContainer;

		/// <summary>
		/// Lets selectedCameraChanged re-run the channel page toggle on the first subcamera
		/// selection only.
		/// </summary>
		private bool _subcameraWasSelectedAtLeastOnce;
		/// <summary>
		/// Set by the Closing handler when no button and no internal call closed the window;
		/// on_EventLeavingSettingsPage checks it to skip validation while closing.
		/// </summary>
		private bool _isClosedByX;

		/// <summary>
		/// Any exception while building or showing the window is logged and shown as a read error,
		/// so the caller never receives it.
		/// </summary>
		public static void OpenCameraSettings(UICamera camera, Window owner, bool isActivatedFromAnotherProcess = false)
		{
			try
			{
				CameraSettings settingsWindow = new CameraSettings(camera, owner);
				settingsWindow.IsActivatedFromAnotherProcess = isActivatedFromAnotherProcess;
				Misc.ShowQuasiModal(settingsWindow);
			}
			catch (Exception ex)
			{
				_log.WriteError("OpenCameraSettings: Exception: {0} \r\n{1}", ex.Message, ex.StackTrace);
				CyvitixMessageBox.ShowErrorText(UIText.Format("ErrReadingSettings", "", "", ex.Message) + "\r\n\r\n" + UIText.Get("LogDetails"));
			}
		}

		/// <summary>
		///      This window is not resizable.
		///      CameraSettings ctor will adjust its width for Rialto cameras, or for Common Settings.
		/// </summary>
		public CameraSettings(UICamera camera, Window owner)
		{
			// A null camera only logs and returns, so InitializeComponent never runs and the
			// window is left without content.
			if (camera == null)
			{
				Logger.GetInstance().WriteError("CameraSettings: camera is null");
				return;
			}

			// It is critically important to set these 2 flags to initial values
			// Failure to do so could lead to unexpected catastrophes
			CameraSettingsManager.UserChangesRequireReboot = false; 
			// -1 makes channel-specific pages show the "please select a camera" prompt until a
			// subcamera radio button is clicked or preparePresentation matches the launched
			// channel.
			SelectedSubcameraIndex = -1;

			// Must exist before InitializeComponent, because the XAML pages may reach the static
			// player while they load.
			TheVideoPlayer = new VideoPlayer();

			InitializeComponent();
			Cursor = System.Windows.Input.Cursors.Arrow;
			Owner = MiscUtils.ApplicationWindow;
			// Apply starts disabled; SettingsControl.ApplyButton is handed this button below, so
			// the pages can enable it.
			Misc.Enable(xApply, false);

			// Fills _allSettingsManagers and sets _settingsMgr; it has to run before the loop
			// below, which points every page at _settingsMgr.
			preparePresentation(camera);

			if (_settingsMgr == null)
			{
				Logger.GetInstance().WriteError("CameraSettings: Camera: {0}. preparePresentation failed.", camera.NameForLog);
				return;
			}

			// The list is static and shared, so names recorded by an earlier window would
			// otherwise still count as changed.
			CameraSettingsManager.CommonSettingsAlreadyChanged.Clear();

			_settingsMgr.IsCameraMegapixel = camera.IsMegapixel;
			_log.WriteVerbose("CameraSettings:Camera: {0} _isEncoder: {1} is megapixel: {2}, is video server or channel: {3}", camera.Name, _isEncoder, camera.IsMegapixel, (camera.IsVideoServer || camera.IsChannel));

			CameraVideoFrame.UserCanSeeCameraImageSpecial = false;	// by default, don't show it

			foreach (UIElement child in SettingsPages.Children)
			{
				if (child is SettingsControl)
				{
					(child as SettingsControl).SettingsManager = _settingsMgr;

				}
			}

			_isEncoder = camera.IsEncoder;
			if(_isEncoder)
			{
				VideoSettingsToggle.Visibility = Visibility.Collapsed;
				EncoderSettingsToggle.Visibility = Visibility.Visible;
			}
			else
			{
				VideoSettingsToggle.Visibility = Visibility.Visible;
				EncoderSettingsToggle.Visibility = Visibility.Collapsed;
			}

            // Backup or Restore permission in XML means you can backup or restore
            Misc.Enable(XferFromCameraToFileButton, _sm.IsAllowed(PermissionOtherConfigure, camera.ID));
            // Write permission in XML means you can write settings for this foundation or for subcameras
            Misc.Enable(XferFromFileToCameraButton, _sm.IsAllowed(PermissionSettingsWrite, camera.ID));
            // Defaults and OK need the same write permission as restoring from a file.
            Misc.Enable(DefaultButton, _sm.IsAllowed(PermissionSettingsWrite, camera.ID));
            Misc.Enable(xOK, _sm.IsAllowed(PermissionSettingsWrite, camera.ID));

            // Only buttons still hit-test visible after the permission checks are handed to the
            // pages, so a page cannot later switch on a button the user may not use.
            List<UIElement> elementsToDisable = new List<UIElement>();
            if (XferFromCameraToFileButton.IsHitTestVisible)
            {
                elementsToDisable.Add(XferFromCameraToFileButton);
            }
            if (XferFromFileToCameraButton.IsHitTestVisible)
            {
                elementsToDisable.Add(XferFromFileToCameraButton);
            }
            if (DefaultButton.IsHitTestVisible)
            {
                elementsToDisable.Add(DefaultButton);
            }
            if (xOK.IsHitTestVisible)
            {
                elementsToDisable.Add(xOK);
            }
 
            SettingsControl.ElementsToDisable = elementsToDisable;
            SettingsControl.ApplyButton = xApply;
            SettingsControl.Hider = xHider;	// this is used to block access to controls in any of the SettingsControl instances when changes are scheduled
                                            // See SettingsControl.IndicateChangesScheduled().

            if (camera.IsChannel)
			{
                // Setting IsChecked raises the toggle's Checked handler, so this also shows the
                // first page through displayPage: a channel opens on the encoder page, everything
                // else on the network page.
                EncoderSettingsToggle.IsChecked = true;
			}
			else
			{
                NetworkSettingsToggle.IsChecked = true;
			}

			// Subscribed after the first page is shown, so closing cleanup runs only for a fully
			// built window.
			Closing += on_CameraSettings_Closing;

			// Can't do this from InitializeComponent as it may be raised from the window grid creation also
			EventBroadcaster.FireEventPauseLiveVideo(true);

            // Checked against _settingsMgr.Camera, which for a channel is the selected subcamera;
            // each editable page is then enabled or disabled as a whole through its LayoutRoot.
            bool canWriteSettings = _sm.IsAllowed(PermissionSettingsWrite, _settingsMgr.Camera.ID);
            Misc.Enable(xNetworkSettings.xBasicSettings.LayoutRoot, canWriteSettings);
            Misc.Enable(xNetworkSettings.xAdvancedSettings.LayoutRoot, canWriteSettings);
            Misc.Enable(xVideoSettingsFrame.xBasicSettings.LayoutRoot, canWriteSettings);
            Misc.Enable(xVideoSettingsFrame.xAdvancedSettings.LayoutRoot, canWriteSettings);
            Misc.Enable(xVideoSettingsFrame.xNethraSettings.LayoutRoot, canWriteSettings);
            Misc.Enable(xVideoSettingsFrame.xNethraAdvancedSettings.LayoutRoot, canWriteSettings);
            Misc.Enable(xAudioSettings.LayoutRoot, canWriteSettings);
            Misc.Enable(xIoSettings.LayoutRoot, canWriteSettings);
            Misc.Enable(xStorageSettings.LayoutRoot, canWriteSettings);
            Misc.Enable(xTimeSettings.LayoutRoot, canWriteSettings);
            Misc.Enable(xAnalyticsSettings.LayoutRoot, canWriteSettings);
            Misc.Enable(xEncoderSettingsFrame.xEncoderSettings.LayoutRoot, canWriteSettings);
            Misc.Enable(xEncoderSettingsFrame.xPtzSettings.LayoutRoot, canWriteSettings);
            Misc.Enable(xEmailSettings.LayoutRoot, canWriteSettings);
            Misc.Enable(xFtpSettings.LayoutRoot, canWriteSettings);
            // _settingsMgr.Camera is the VS or a foundation - not a subcamera
            Misc.Enable(xFirmwareSettings.LayoutRoot, _sm.IsAllowed(PermissionOtherConfigure, _settingsMgr.Camera.ID));

			// The event is static on SettingsControl, so removing before adding keeps a single
			// subscription even if this handler was left attached.
			_log.WriteVerbose("@@@ CameraSettings ctor: subscribing for EventLeavingSettingsPage");
			SettingsControl.EventLeavingSettingsPage -= new GenericEventHandler<SettingsControl, bool>(on_EventLeavingSettingsPage);
			SettingsControl.EventLeavingSettingsPage += new GenericEventHandler<SettingsControl, bool>(on_EventLeavingSettingsPage);

			// These three pages edit values shared by every camera under the device;
			// on_EventCommonSettingChanged copies each change into all managers.
			xEncoderSettingsFrame.xPtzSettings.EventCommonSettingChanged += on_EventCommonSettingChanged;
			xEncoderSettingsFrame.xEncoderSettings.EventCommonSettingChanged += on_EventCommonSettingChanged;
			xStorageSettings.EventCommonSettingChanged += on_EventCommonSettingChanged;
			xStorageSettings.EventApplyStorageSettingsToAllCameras += on_EventApplyStorageSettingsToAllCameras;

			// Screen fitting waits for ContentRendered because only then are Left, Top, Width and
			// Height final.
			ContentRendered += CameraSettings_ContentRendered;
		}

		/// <summary>
		/// Copies the storage settings of settingsMgr into every subcamera manager and saves them
		/// with force set, so values equal to the camera's are written too.
		/// </summary>
		private void on_EventApplyStorageSettingsToAllCameras(CameraSettingsManager settingsMgr)
		{
			string channel = "UNKNOWN";
			if ((settingsMgr != null) && (this._settingsMgr.Camera != null))
			{
				channel = "" + this._settingsMgr.Camera.Channel;
			}
			_log.WriteVerbose("on_EventApplyStorageSettingsToAllCameras starting with channel: " + channel);

			// With one manager or no setting names, changedSettingsManagers stays null and
			// saveSettingsAsync falls back to calculateChanges.
			if ((settingsMgr != null) && (this._allSettingsManagers != null))
			{
				List<string> settingNames = this.xStorageSettings.SettingNames;
				List<CameraSettingsManager> changedSettingsManagers = null;
				if ((settingNames != null) && (this._allSettingsManagers.Count > 1))
				{
					foreach (string settingName in settingNames)
					{
						string val = settingsMgr[settingName];
						_log.WriteVerbose("    " + settingName + ": " + val);
					}
					changedSettingsManagers = new List<CameraSettingsManager>();
					foreach (CameraSettingsManager sm in this._allSettingsManagers)
					{
						// Index 0 is the foundation and is skipped; the source manager is added to
						// the save list but not copied onto itself. With a foundation and four
						// channels where channel 2 is the source, four managers are saved and
						// three receive copies.
						if (sm != this._allSettingsManagers[0])
						{
							changedSettingsManagers.Add(sm);
							if (sm != settingsMgr)
							{
								_log.WriteVerbose("    Copying into channel: " + sm.Camera.Channel);
								foreach (string settingName in settingNames)
								{
									sm[settingName] = settingsMgr[settingName];
								}
							}
						}
					}
				}
				bool force = true;
				// saveSettingsAsync returns true here unless validation failed, because
				// closeWindow is false; Apply is disabled only when no reboot is pending.
				if ((saveSettingsAsync(changedSettingsManagers, force) == true) && (CameraSettingsManager.UserWantsToReboot == false))
				{
					Misc.Enable(this.xApply, false);
					Misc.Enable(this.xStorageSettings.xApplyToAllCameras, false);
					MiscUtils.RemindWpfToRedrawWindow(this);
				}
			}
		}

		/// <summary>
		/// Uses the first screen the window overlaps and keeps a 40-pixel margin: on a 1080-pixel
		/// screen a 1200-pixel window shrinks to 1040 and Top is clamped to 0 or more. When it
		/// fits, the vertical scroll bar is hidden instead.
		/// </summary>
		void CameraSettings_ContentRendered(object sender, EventArgs e)
		{
			// Probably the window can't fit on screens to its left and to its right
			System.Drawing.Rectangle myBounds = new System.Drawing.Rectangle((int)this.Left, (int)this.Top, (int)this.Width, (int)this.Height);
			foreach (var screen in System.Windows.Forms.Screen.AllScreens)
			{
				if (myBounds.IntersectsWith(screen.Bounds))
				{
					if ((screen.Bounds.Height - 40) < this.Height)
					{
						this.Height = screen.Bounds.Height - 40;
						this.Top = Math.Max(this.Top, 0);
					}
					else
					{
						this.xScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Re-reads every editable page from its manager; completeOperationThread calls it after a
		/// failed backup or restore. The firmware page is not part of this list.
		/// </summary>
		private void RefreshUI()
		{
			xNetworkSettings.RefreshUI();
			xVideoSettingsFrame.RefreshUI();
			xAudioSettings.RefreshUI();
			xIoSettings.RefreshUI();
			xStorageSettings.RefreshUI();
			xTimeSettings.RefreshUI();
			xAnalyticsSettings.RefreshUI();
			xEncoderSettingsFrame.RefreshUI();
			xEmailSettings.RefreshUI();
			xFtpSettings.RefreshUI();
		}

		/// <summary>
		/// Pushes the edits of every page into the managers they currently point at;
		/// calculateChanges uses it only when there is a single manager.
		/// </summary>
		private void ApplyChanges()
		{
			_log.WriteVerbose("applying changes in any of the pages");
			xNetworkSettings.ApplyChanges();
			xVideoSettingsFrame.ApplyChanges();
			xAudioSettings.ApplyChanges();
			xIoSettings.ApplyChanges();
			xStorageSettings.ApplyChanges();
			xTimeSettings.ApplyChanges();
			xAnalyticsSettings.ApplyChanges();
			xEncoderSettingsFrame.ApplyChanges();
			xEmailSettings.ApplyChanges();
			xFtpSettings.ApplyChanges();
		}

		/// <summary>
		/// Returns true when nothing is pending or the user agrees to lose the changes; the backup
		/// and restore buttons stop when it returns false.
		/// </summary>
		private bool DiscardAnyChanges()
		{
			MessageBoxResult res;

			// All CameraSettingsManagers are in _allSettingsManagers
			// The first one in the list is the camera or the RSeries foundation, the second one is firts subcamera, etc..
			//   _allSettingsManagers[0].Camera is the RSeries foundation, not subcamera
			//   _allSettingsManagers[0].Camera is never null, even if the camera was launched from playback.  
			bool userSettingsAreDifferentFromCameraSettings = false;
			// Any one manager with unsaved edits is enough to ask; email and FTP pages track their
			// own changes, so they are checked separately.
			foreach (CameraSettingsManager sm in _allSettingsManagers)
			{
				if (sm.UserSettingsAreDifferentFromCameraSettings)
				{
					userSettingsAreDifferentFromCameraSettings = true;
					break;
				}
			}
			if (userSettingsAreDifferentFromCameraSettings)
			{
				res = CyvitixMessageBox.ShowWarningQuestion(this, "AllChangesWillBeLostQuestion");
			}
			else
			{
				if (xEmailSettings.HaveChangesBeenMade || xFtpSettings.HaveChangesBeenMade)
				{
					res = CyvitixMessageBox.ShowWarningQuestion(this, "AllChangesWillBeLostQuestion");
				}
				else
				{
					return true;
				}
			}
			return (res == MessageBoxResult.Yes);
		}

		/// <summary>
		/// Asks at most once: once UserWantsToReboot is set, later saves skip the question.
		/// </summary>
		private void getRebootConfirmation()
		{
			if (CameraSettingsManager.UserChangesRequireReboot)
			{
				_log.WriteVerbose("User changes require reboot");
				if (!CameraSettingsManager.UserWantsToReboot)
				{
					if (CyvitixMessageBox.ShowQuestion("RebootCameraNowQuestion") == MessageBoxResult.Yes)
					{
						CameraSettingsManager.UserWantsToReboot = true;
					}
				}
			}
		}

		/// <summary>
		/// The reboot targets a non-channel manager; when several qualify, the last one in the list
		/// wins, and with none _settingsMgr is used.
		/// </summary>
		private void rebootCameraIfNeeded()
		{
			// the reboot will target the VS, not subcamera, hence finding a CameraSettingsManager that is not a channel
			CameraSettingsManager cameraSettingsManager = _settingsMgr;
			foreach (CameraSettingsManager s in _allSettingsManagers)
			{
				if (!(s.Camera).IsChannel)
				{
					cameraSettingsManager = s;
				}
			}

			// UserChangesRequireReboot is cleared at the end whether or not a reboot was started,
			// so the next save starts from a clean state.
			if (CameraSettingsManager.UserWantsToReboot)
			{
				_log.WriteVerbose("rebootCameraIfNeeded: Will reboot camera");
				if (cameraSettingsManager.Camera == null)
				{
					_log.WriteError("rebootCameraIfNeeded: but there is no camera");
					CameraSettingsManager.UserChangesRequireReboot = false;
					return;
				}
				UICamera camera = cameraSettingsManager.Camera;
				// Alarm monitoring is suspended during the reboot; rebootCamera turns it back on
				// when the HTTP call returns.
				camera.IsMonitoringAlarms = false;
				camera.PresentAsRebooting();
				string threadName = "Reboot_" + camera.ID.ToStringShort();
				// The reboot thread gets 60000 ms; its completion delegate closes this window if
				// it is still open.
				int timeout = 60000;
				GenericEventHandler worker = delegate
				{
					rebootCamera(camera);
				};
				GenericEventHandler<Exception> res = delegate(Exception ex)
				{
					MiscUtils.LogException("rebootCameraIfNeeded", ex);
					if (!this._windowClosed)
					{
						_log.WriteVerbose("Settings window was not yet closed.  Forcing Close...");
						_closedByItself = true;
						Close();
						this._windowClosed = true;
					}
				};

				MiscUtils.DoThread(threadName, timeout, worker, res, ThreadPriority.BelowNormal);
			}
			CameraSettingsManager.UserChangesRequireReboot = false;
		}

		/// <summary>
		/// Runs on a worker thread: fires the rebooting event, sends the reboot request, then shows
		/// the result on the GUI thread. On failure the camera is marked accessible again.
		/// </summary>
		private void rebootCamera(UICamera camera)
		{
			if (camera != null)
			{
				_log.WriteInfo("CameraSettings.rebootCamera: will reboot immediately");
				EventBroadcaster.FireEventCameraRebooting(camera);

				ResultString response = UIHttp.RebootCamera(camera, false);

				MiscUtils.DoInGuiThread(delegate
				{
					if (response.OK)
					{
						CyvitixMessageBox.ShowModelessText(response.Message);
					}
					else
					{
						camera.Accessible = true;
						CyvitixMessageBox.ShowErrorText(response.Message);
					}
					camera.IsMonitoringAlarms = true;

				});
			}
		}

		/// <summary>
		/// An empty string from ValidateChanges means valid; on any other text the page's toggle is
		/// checked, so the failing page is shown along with the message.
		/// </summary>
		private bool validateOnePage(SettingsControl page, RadioButton radio, ref string message)
		{
			message = page.ValidateChanges();

			if (message != "")
			{
				radio.IsChecked = true;
				return false;
			}
			return true;
		}

		/// <summary>
		/// The &amp;&amp; chain stops at the first failing page, so message holds that page's text
		/// and its toggle is the one left checked.
		/// </summary>
		private bool validateAllPages()
		{
			string message = "";
			_log.WriteVerbose("validating all pages");
			bool result = validateOnePage(xNetworkSettings, NetworkSettingsToggle, ref message);
			result = result && validateOnePage(xVideoSettingsFrame, VideoSettingsToggle, ref message);
			result = result && validateOnePage(xAudioSettings, AudioSettingsToggle, ref message);
			result = result && validateOnePage(xIoSettings, IOSettingsToggle, ref message);
			result = result && validateOnePage(xStorageSettings, StorageSettingsToggle, ref message);
			result = result && validateOnePage(xTimeSettings, TimeSettingsToggle, ref message);
			result = result && validateOnePage(xAnalyticsSettings, AnalyticsSettingsToggle, ref message);
			result = result && validateOnePage(xEncoderSettingsFrame, EncoderSettingsToggle, ref message);
			result = result && validateOnePage(xEmailSettings, EmailSettingsToggle, ref message);
			result = result && validateOnePage(xFtpSettings, FtpSettingsToggle, ref message);

			if (!result)
			{
				CyvitixMessageBox.ShowErrorText(this, message);
			}
			return result;
		}

		/// <summary>
		/// Builds _allSettingsManagers and chooses the initial _settingsMgr. For a channel or
		/// device it adds the foundation's manager first and then one per found channel; for a
		/// plain camera it adds a single manager.
		/// </summary>
		private void preparePresentation(UICamera camera)
		{
			// The go-to-common button is hidden unless the camera is a subfoundation;
			// on_xGoToCommon_Click checks the same condition again.
			if (!camera.IsSubFoundation)
			{
				xGoToCommon.Visibility = Visibility.Hidden;
			}

			// Fixed list of every page shown by displayPage and given all managers by
			// imposeSettingsManagers; every entry must be a SettingsControl.
			_allPages = new UserControl[]
			{
				xEncoderSettingsFrame, xStorageSettings, xAnalyticsSettings, xNetworkSettings, xVideoSettingsFrame,
				xAudioSettings, xIoSettings, xTimeSettings,
				xFirmwareSettings, xEmailSettings, xFtpSettings
			};

			// Rialto will fill out their SettingsManager in more elaborate ways below
			xRialtoHeader.Visibility = Visibility.Collapsed;

			// The window is widened by the camera column's width before the foundation is looked
			// up, so it is widened even when no foundation is found.
			if (camera.IsVideoServer || camera.IsChannel)
			{
				Width += xCamerasColumn.Width.Value;

				ServerViqID rialtoID = UICamera.GetTopDeviceID(camera.ID);
				UICamera rialtoFoundation = _dm.FindCamera(rialtoID);

				// Without a foundation no manager is created and _settingsMgr stays null, which
				// the constructor logs and treats as failure.
				if (rialtoFoundation != null)
				{
					Height = 800;

					Title += " - " + rialtoFoundation.Name;

					xRialtoHeader.Visibility = Visibility.Visible;
					_subCameras = new RadioButton[4];

					_cameraToCurrentPage[rialtoFoundation] = xNetworkSettings;
					CameraSettingsManager mgr = new CameraSettingsManager();
					mgr.OpenCamera(rialtoFoundation);
					_allSettingsManagers.Add(mgr);

					CameraSettingsManager theSettingsMgr = mgr;
					// Launched on the foundation itself: the common-to-device panel is shown
					// instead of the subcamera list, and theSettingsMgr stays the foundation's.
					if (rialtoID == camera.ID)	// rialto foundation is menu'ed from video-frame-settings ("foam") 
												// or 217x, 417x, or 617x is menu'ed from site.tree
					{
						xCommonToDevice.Visibility = Visibility.Visible;
						xSubcamerasPanel.Visibility = Visibility.Collapsed;
					}

					// Channels that FindCamera cannot resolve are skipped without a manager or
					// button, so manager positions can differ from ChannelIDs positions.
					for (int i = 0; i < rialtoFoundation.ChannelIDs.Count; i++)
					{
						ServerViqID channelID = rialtoFoundation.ChannelIDs[i];
						UICamera subcamera = _dm.FindCamera(channelID);

						if (subcamera != null)
						{
							_cameraToCurrentPage[subcamera] = xEncoderSettingsFrame;
							mgr = new CameraSettingsManager();
							mgr.OpenCamera(subcamera);
							_allSettingsManagers.Add(mgr);

							RadioButton r = createSubcameraRadioButton(subcamera);
							// The Tag is the subcamera's manager index minus one: the first
							// channel added makes Count 2 and gets Tag 0, which
							// on_xSubcamera_Click maps back to _allSettingsManagers[Tag + 1].
							r.Tag = _allSettingsManagers.Count - 2;
							xSubcameras.Children.Add(r);
							_subCameras[i] = r;
							// When the launched camera is this channel, its button starts checked
							// and its manager becomes the initial selection.
							if (subcamera.ID == camera.ID)	// this subcamera is the one that we have menu'ed from site.tree
							{
								SelectedSubcameraIndex = _allSettingsManagers.Count - 2;
								r.IsChecked = true;
								xCommonToDevice.Visibility = Visibility.Collapsed;
								xSubcamerasPanel.Visibility = Visibility.Visible;
								theSettingsMgr = mgr;
							}
						}
					}

					// Every page receives the full manager list before selectedCameraChanged sets
					// the shown manager.
					imposeSettingsManagers();
					selectedCameraChanged(theSettingsMgr);
				}
			}
			else
			{
				// Single-camera path: one manager, which is both _allSettingsManagers[0] and
				// _settingsMgr.
				_settingsMgr = new CameraSettingsManager();
				_settingsMgr.OpenCamera(camera);
				_allSettingsManagers.Add(_settingsMgr);

				foreach (UIElement child in SettingsPages.Children)
				{
					if (child is SettingsControl)
					{
						(child as SettingsControl).SettingsManager = _settingsMgr;

					}
				}

				_cameraToCurrentPage[_settingsMgr.Camera] = xNetworkSettings;
				imposeSettingsManagers();
				Title += " - " + camera.Name;
			}
		}

		/// <summary>
		/// Hands the full manager list to each page; the cast throws if a page in _allPages is not
		/// a SettingsControl.
		/// </summary>
		private void imposeSettingsManagers()
		{
			foreach (UserControl ctrl in _allPages)
			{
				SettingsControl f = (SettingsControl) ctrl;
				f.ImposeSettingsManagers(_allSettingsManagers);
			}
		}

		/// <summary>
		/// Returns the index of the last checked button in _subCameras, or -1 when none is checked.
		/// </summary>
		private int getSelectedSubcamera()
		{
			int theOne = -1;

			for (int i = 0; i < _subCameras.Length; i++)
			{
				if (_subCameras[i].IsChecked == true)
				{
					theOne = i;
				}
			}
			return theOne;
		}

		/// <summary>
		/// Returns false when no subcamera is selected yet, which makes displayPage stop before
		/// showing the page. For a camera that is not a video server it changes nothing and returns
		/// true.
		/// </summary>
		private bool channelSpecificButtonClick(UserControl goodPage)
		{
			if (!_allSettingsManagers[0].Camera.IsVideoServer)
			{
				return true;
			}

			_log.WriteVerbose("@@@ channelSpecificButtonClick: it is under videoserver: {0} goodPage: {1}", _allSettingsManagers[0].Camera.NameForLog, goodPage.Name);

			// No subcamera chosen: the previous page is hidden and the prompt and subcamera list
			// are shown instead of the requested page.
			if (SelectedSubcameraIndex < 0)
			{
				string curPageName = "";
				if (_currentPage != null)
				{
					_currentPage.Visibility = Visibility.Collapsed;
					curPageName = _currentPage.Name;
				}
				_log.WriteVerbose("@@@ channelSpecificButtonClick: SelectedSubcameraIndex < 0, goodPage: {0}, currentPageName: {1}", goodPage.Name, curPageName);
				xPleaseSelectCamera.Visibility = Visibility.Visible;
				xCommonToDevice.Visibility = Visibility.Collapsed;
				xSubcamerasPanel.Visibility = Visibility.Visible;
				return false;
			}
			_log.WriteVerbose("@@@ channelSpecificButtonClick: b4 selectedCameraChanged");
			// SelectedSubcameraIndex counts subcameras, so its manager is one position later
			// because the foundation is at 0.
			selectedCameraChanged(_allSettingsManagers[SelectedSubcameraIndex + 1]);
			xPleaseSelectCamera.Visibility = Visibility.Collapsed;
			xCommonToDevice.Visibility = Visibility.Collapsed;
			xSubcamerasPanel.Visibility = Visibility.Visible;

			return true;
		}

		/// <summary>
		/// Device-wide pages always show the foundation's manager, so leaving a channel page
		/// switches _settingsMgr back to index 0.
		/// </summary>
		private void vsSpecificButtonClick()
		{
			if (!_allSettingsManagers[0].Camera.IsVideoServer)
			{
				return;
			}

			_log.WriteVerbose("@@@ channelSpecificButtonClick: it is videoserver: {0}", _allSettingsManagers[0].Camera.NameForLog);

			selectedCameraChanged(_allSettingsManagers[0]);
			xPleaseSelectCamera.Visibility = Visibility.Collapsed;
			xCommonToDevice.Visibility = Visibility.Visible;
			xSubcamerasPanel.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// All buttons share one GroupName, so checking one unchecks the others.
		/// </summary>
		private RadioButton createSubcameraRadioButton(UICamera camera)
		{
			RadioButton r = new RadioButton();
			r.Style = Resources["SubCameraSelector"] as Style;
			r.Width = 210;
			r.Content = camera.Name;
			r.GroupName = "xSubcamerasGroup";
			r.Click += new RoutedEventHandler(on_xSubcamera_Click);

			return r;
		}


		/// <summary>
		/// Entry point of every page toggle: hides other pages, switches the shown manager as the
		/// page requires, records the page for that camera and shows it.
		/// </summary>
		private void displayPage(UserControl goodPage, bool isChannelSpecific = false)
		{
			_log.WriteAction("@@@ Settings Click on Page: {0} for camera {1}", goodPage.Name, _settingsMgr.Camera.ID.ToStringShort());
			_currentPage = goodPage;
			// Only visible pages are collapsed; _currentPage is skipped even if it is already
			// visible.
			foreach (UserControl page in _allPages)
			{
				if ((page != null) && (page != _currentPage))
				{
					if (page.Visibility == Visibility.Visible)
					{
						page.Visibility = Visibility.Collapsed;
					}
				}
			}

			// Channel-specific pages are encoder, storage and analytics; their toggle handlers
			// pass true.
			if (isChannelSpecific)
			{
				_log.WriteVerbose("@@@ displayPage: it isChannelSpecific: {0}", _currentPage.Name);
				if (!channelSpecificButtonClick(_currentPage))
				{
					return;
				}
			}
			else
			{
				vsSpecificButtonClick();
			}

			// Recorded after any manager switch, so the entry belongs to the camera whose settings
			// the page now shows.
			_cameraToCurrentPage[_settingsMgr.Camera] = _currentPage;

			SettingsControl.Hider.Visibility = Visibility.Visible;
			_currentPage.Visibility = Visibility.Visible;
			xApply.Visibility = Visibility.Visible;
		}

		private void on_xSubcamera_Click(object sender, RoutedEventArgs e)
		{
			RadioButton s = sender as RadioButton;

			if (s != null)
			{
				xPleaseSelectCamera.Visibility = Visibility.Collapsed;
				// The Tag was set as an int in preparePresentation; the bounds check keeps Tag + 1
				// inside _allSettingsManagers.
				int index = (int)s.Tag;
				_log.WriteAction("Settings Click on Subcamera. Index: {0} current page: {1}", index, this._currentPage.Name);
				if ((0 <= index) && (index < (this._allSettingsManagers.Count - 1)))
				{
					SelectedSubcameraIndex = index;
					CameraSettingsManager csm = this._allSettingsManagers[SelectedSubcameraIndex + 1];
					if (csm != null)
					{
						selectedCameraChanged(csm);
					}
				}
			}
		}

		/// <summary>
		/// Only the page currently shown for the selected camera is validated. Returns null after
		/// showing a validation error. Returns an empty list after showing a CyvitixException.
		/// </summary>
		private List<CameraSettingsManager> calculateChanges()
		{
			// Returns null after a validation error, an empty list after a CyvitixException, and
			// otherwise the managers whose edits must be saved.
			string errMessage;
			List<CameraSettingsManager> changedSettingsManagers = new List<CameraSettingsManager>();

			// Only the page last recorded for the selected camera is validated, not every page.
			errMessage = (_cameraToCurrentPage[_settingsMgr.Camera] as SettingsControl).ValidateChanges();
			if (!String.IsNullOrEmpty(errMessage))
			{
				CyvitixMessageBox.ShowErrorText(this, errMessage);
				return null;
			}
			
			try
			{
				// With two or more managers, only the network, IO and time pages are applied, once
				// for each non-channel manager, by pointing the page at that manager first;
				// channel managers only re-check whether a reboot is needed.
				if (_allSettingsManagers.Count < 2)
				{
					ApplyChanges();
				}
				else
				{
					foreach (CameraSettingsManager sm in _allSettingsManagers)
					{
						if (!sm.Camera.IsChannel)
						{
							xNetworkSettings.SettingsManager = sm;
							xNetworkSettings.ApplyChanges();
							xIoSettings.SettingsManager = sm;
							xIoSettings.ApplyChanges();
							xTimeSettings.SettingsManager = sm;
							xTimeSettings.ApplyChanges();
						}
						else
						{
							sm.CheckIfRebootRequired();
						}
					}
				}

				// A non-channel manager with no setting differences is still saved when email or
				// FTP changed or a parameter was forced, since those saves run only for
				// non-channel cameras.
				foreach (CameraSettingsManager sm in _allSettingsManagers)
				{
					if (sm.UserSettingsAreDifferentFromCameraSettings)
					{
						changedSettingsManagers.Add(sm);
					}
					else if (!sm.Camera.IsChannel)
					{
						if (this.xEmailSettings.HaveChangesBeenMade || this.xFtpSettings.HaveChangesBeenMade
							|| sm.WasParameterForced)
						{
							changedSettingsManagers.Add(sm);
						}
					}
				}
			}
			catch (CyvitixException ve)
			{
				// The error is shown and the list emptied, so the save path treats it as "nothing
				// to save" rather than as a validation failure.
				CyvitixMessageBox.Show(ve.Error, true);
				changedSettingsManagers.Clear();
			}
			return changedSettingsManagers;
		}

		/// <summary>
		/// Guards against overlapping saves; it is cleared on every exit, including inside the
		/// worker on a save error and in the completion delegate.
		/// </summary>
		private bool _saveSettingsIsInProgress;

		/// <summary>
		/// Returns false on a validation error, true when nothing needs saving or a save is already
		/// running, and otherwise !closeWindow, because with closeWindow set the completion
		/// delegate does the closing. OK therefore closes at once only when there was nothing to
		/// save.
		/// </summary>
		private bool saveSettingsAsync(List<CameraSettingsManager> changedSettingsManagers = null, bool force = false, bool closeWindow = false, bool openCommonRseriesSettings = false)
		{
			if (_saveSettingsIsInProgress)
			{
				_log.WriteInfo("saveSettingsAsync: bailed out since another saveSettingsAsync is already in progress.");
				return true;
			}
			_saveSettingsIsInProgress = true;
			// Callers that already know the managers to save pass them; everyone else gets
			// calculateChanges.
			if (changedSettingsManagers == null)
			{
				changedSettingsManagers = calculateChanges();
			}
			if (changedSettingsManagers == null)
			{ 
				_saveSettingsIsInProgress = false;
				return false;	// there are errors in settings, we cannot close this window
			}

			// A pending reboot forces the save path to run even when no setting changed, so the
			// reboot question and the reboot still happen.
			if ((changedSettingsManagers.Count == 0) && !CameraSettingsManager.UserChangesRequireReboot)
			{
				_saveSettingsIsInProgress = false;
				return true;	// no changed, no problem.  We can close this window if this is what we are told to do
			}
			// OK stays disabled until the completion delegate runs.
			Misc.Enable(xOK, false);
			getRebootConfirmation();

			// Filled by the worker for a video server and read on the GUI thread afterwards to
			// enable or disable the channels.
			bool[] enabledness = null;
			UICamera vs = null;
			if (_allSettingsManagers != null && _allSettingsManagers.Count > 0
				&& _allSettingsManagers[0].Camera != null && _allSettingsManagers[0].Camera.IsVideoServer)
			{
				vs = _allSettingsManagers[0].Camera;
			}

			InfoMessageWindow.ShowMessageOnTop(UIText.Get("OperationIsInProgress") + "...");

			CyvitixError error = null;

			// The timeout grows with the work: three managers to save allow 300000 ms.
			MiscUtils.DoThread("SavingCameraSettings_" + _allSettingsManagers[0].Camera.ID.ToStringShort(), 
				100000 * changedSettingsManagers.Count, 
				delegate
				{
					_log.WriteVerbose("saveSettingsAsync: Thread started");

					// It is necessary to let the GUI update to show busy animation controls and the message box
					Thread.Sleep(500);

					for (int i = 0; i < changedSettingsManagers.Count; i++)
					{
						CameraSettingsManager csm = changedSettingsManagers[i];

						// Each manager pushes its edits and saves in list order; the first save
						// error stops the loop by throwing, so later managers are not saved.
						csm.ApplyChanges(null, force, false);
						error = changedSettingsManagers[i].Save();
						if (error != null)
						{
							_saveSettingsIsInProgress = false;
							throw new CyvitixException(error);
						}
						UICamera camera = changedSettingsManagers[i].Camera;
						// Email, FTP and imager saves run only for non-channel cameras; the email
						// and FTP pages are controls, so their saves are marshalled to the GUI
						// thread.
						if (!camera.IsChannel)
						{
							MiscUtils.DoInGuiThread(delegate
							{
								xEmailSettings.SaveChanges();
								xFtpSettings.SaveChanges();
							});
							if (!camera.IsVideoServer && !camera.IsChannel && !camera.IsMegapixel)
							{
								changedSettingsManagers[i].SaveImager();
							}
						}
					}

					// Read after saving, so the enabled state reflects the values just written.
					if (vs != null)
					{
						enabledness = PsiaSettingsProvider.GetEnabledness(vs);
					}
				},
	
			delegate(Exception ex)
				{
					// Runs on the GUI thread after the worker ends, clearing the progress message
					// and re-enabling OK before any result is shown.
					_log.WriteVerbose("CameraSettingsSave: back in GUI");
					CameraSettingsManager.UserWasAskedToReboot = false;
					_saveSettingsIsInProgress = false;
					InfoMessageWindow.CloseMessage();
					Misc.Enable(xOK, true);
					// A ThreadAbortException is reported as a timeout.
					if (ex is System.Threading.ThreadAbortException)
					{
						CyvitixMessageBox.ShowError("OperationTimedOut");
					}
					else if (ex != null)
					{
						// Any other exception, including the one thrown for a save error, is
						// reported as a generic save error carrying the exception message.
						error = new CyvitixError("ErrCameraSettingsSave", _allSettingsManagers[0].Camera.Name);
						error.InnerErrorDescription = UIText.Format("ErrCameraSettingsSave", ex.Message);
					}
					// On an error the window stays open and no reboot or close happens.
					if (error != null)
					{
						CyvitixMessageBox.Show(error, true);
						return;
					}

					// Enabling channels and rebooting run only after a successful save; a reboot
					// the user accepted also closes the window.
					handleEnabledness(enabledness);
					rebootCameraIfNeeded();
					if (closeWindow || CameraSettingsManager.UserWantsToReboot)
					{
						_closedByButton = true;
						Close();
					}

					// Reached after the window was closed, so the common settings open as a
					// separate window.
					if (openCommonRseriesSettings)
					{
						doOpenCommonRseriesSettings();
					}
				},
				ThreadPriority.BelowNormal
			);
			// The caller closes immediately only when this returns true; with closeWindow set the
			// completion delegate closes instead.
			return !closeWindow;
		}

		/// <summary>
		/// enabledness[i] belongs to the channel at manager index i + 1; the loop stops at the
		/// shorter of the two, so with five managers and four flags it covers indexes 0 to 3.
		/// </summary>
		private void handleEnabledness(bool[] enabledness)
		{
			if (enabledness != null)
			{
				for (int sub = 0; (sub < _allSettingsManagers.Count - 1) && (sub < enabledness.Length); sub++)
				{
					enableCamera(_allSettingsManagers[sub + 1].Camera, enabledness[sub]);
				}
			}
		}

		/// <summary>
		/// Enabling re-attaches the channel to the tree and restores incidents only if it was
		/// disabled before; disabling removes its node and marks it disabled.
		/// </summary>
		private void enableCamera(UICamera camera, bool indeed)
		{
			bool wasPreviouslyEnabled = camera.IsEnabled;
			camera.IsEnabled = indeed;
			if (indeed)
			{
				DataManager.GetInstance().ReAttachChannelToTree(camera);
				if (!wasPreviouslyEnabled)
				{
					IncidentManager.GetInstance().RestoreIncidentsForCamera(camera.ID);
				}
			}
			else
			{
                DataManager dm = DataManager.GetInstance();
                ServerViqID camID = camera.ID;
                bool setCameraAsDisabled = true;
                dm.RemoveCameraNode(camID, setCameraAsDisabled);
			}
		}

		/// <summary>
		/// Checks the toggle for a page, whose Checked handler then calls displayPage; the firmware
		/// page has no branch and reaches Logger.Fail.
		/// </summary>
		private void showPage(SettingsControl page)
		{
			if (page == xNetworkSettings)
			{
				NetworkSettingsToggle.IsChecked = true;
			}
			else if (page == xEncoderSettingsFrame)
			{
				EncoderSettingsToggle.IsChecked = true;
			}
			else if (page == xVideoSettingsFrame)
			{
				VideoSettingsToggle.IsChecked = true;
			}
			else if (page == xAudioSettings)
			{
				AudioSettingsToggle.IsChecked = true;
			}
			else if (page == xIoSettings)
			{
				IOSettingsToggle.IsChecked = true;
			}
			else if (page == xStorageSettings)
			{
				StorageSettingsToggle.IsChecked = true;
			}
			else if (page == xTimeSettings)
			{
				TimeSettingsToggle.IsChecked = true;
			}
			else if (page == xAnalyticsSettings)
			{
				AnalyticsSettingsToggle.IsChecked = true;
			}
			else if (page == xEmailSettings)
			{
				EmailSettingsToggle.IsChecked = true;
			}
			else if (page == xFtpSettings)
			{
				FtpSettingsToggle.IsChecked = true;
			}
			else
			{
				Logger.Fail("showPage: unexpected page type {0}", page.GetType());
			}
		}

		#region Events

		/// <summary>
		/// Set only by Cancel; on_EventLeavingSettingsPage skips validation while it is set.
		/// </summary>
		private bool _closedByCancel;	// distinct from _closedByItself
		/// <summary>
		/// Set when OK, Cancel or a finished save closes the window, so the Closing handler does
		/// not treat the close as the X button.
		/// </summary>
		private bool _closedByButton;	// flag used to determine how the window got closed.
		/// <summary>
		/// Set when a worker completion closes the window; the Closing handler then logs instead of
		/// marking it as closed by X.
		/// </summary>
		private bool _closedByItself;

		// Cancel button
		private void on_xCancel_Click(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("Cancel button clicked");

			// Close this, don't try to commit any changes
			_closedByCancel = true;

			// if user clicked the X button then on_CameraSettings_Closing
			// will execute rebootCameraIfNeeded(), hence we need to guard against
			// rebooting camera twice.
			//
			// Also if user clicked the Cancel button, but we ABSOLUTELY MUST
			// reboot because something was lost on camera then,
			// we need to also remember not to reboot the camera twice. 
			_closedByButton = true;

			// This is a user choice to ignore changes and close.
			if (CameraSettingsManager.UserAbsolutelyMustReboot)
			{
				// In this branch Close is not called here; rebootCameraIfNeeded starts the reboot
				// only if UserWantsToReboot is set, and its completion delegate then closes the
				// window.
				_log.WriteInfo("Even though Cancel button was clicked, there is still a need to reboot.");
				rebootCameraIfNeeded();
			}
			else
			{
				Close();
			}
		}

		// OK button
		private void on_xOK_Click(object sender, RoutedEventArgs e)
		{
			// saveSettingsAsync returns true only when nothing had to be saved or a save was
			// already running; otherwise the window closes from the save's completion delegate.
			_log.WriteAction("OK button clicked");
			bool closeWindow = true;
			if (saveSettingsAsync(null, false, closeWindow))
			{
				_closedByButton = true;
				Close();
			}
		}

		// Apply button
		private void xApply_Click(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("Apply button clicked");
			bool closeWindow = false;
			// With closeWindow false this is true after every save that passed validation,
			// including one still running on its thread.
			if (saveSettingsAsync(null, false, closeWindow))
			{
				// no harm in clearing the IsEnappled flag here ...
				// if all goes well, we don't want the user to tap 
				// on the Apply button again before any operations are over 
				Misc.Enable(xApply, false);
				MiscUtils.RemindWpfToRedrawWindow(this);
			}
		}

		private void XferFromFileToCameraButton_Click(object sender, RoutedEventArgs e)
		{
			// The restore reloads the camera from the file, so unsaved edits would be lost.
			if (!DiscardAnyChanges())
			{
				return;
			}

			OpenFileDialog dlg = new OpenFileDialog();

			// if Restoring file not found, use Backup dialog'scurrent path
			string path = _settingsMgr.SettingsFilePath;
			// Starts in the folder of the manager's settings file; when that file no longer exists
			// only the file name is cleared, not the folder.
			dlg.InitialDirectory = Path.GetDirectoryName(path);
			dlg.FileName = Path.GetFileName(path);
			dlg.Filter = SettingsFileDialogFilter;

			// A path File.Exists cannot check is treated like a missing file.
			try
			{
				if (!File.Exists(path))
				{
					path = "";
				}
			}
			catch (Exception)
			{
				path = "";
			}

			if (path == "")
			{
				dlg.FileName = "";
			}
			doBackupOrRestore(dlg, true);
		}

		private void XferFromCameraToFileButton_Click(object sender, RoutedEventArgs e)
		{
			if (!DiscardAnyChanges())
			{
				return;
			}

			// Backup proposes the manager's settings file path; the dialog may overwrite it.
			SaveFileDialog dlg = new SaveFileDialog();

			dlg.InitialDirectory = Path.GetDirectoryName(_settingsMgr.SettingsFilePath);
			dlg.FileName = Path.GetFileName(_settingsMgr.SettingsFilePath);
			dlg.Filter = SettingsFileDialogFilter;

			doBackupOrRestore(dlg, false);
		}

		/// <summary>
		/// Shows the dialog, confirms a restore, then runs the transfer on a background thread
		/// while a cancellable progress window is shown and this window ignores input.
		/// </summary>
		private void doBackupOrRestore(FileDialog dlg, bool restoring)
		{
			EventBroadcaster.FireEventFileDialogOpen();

			if (dlg.ShowDialog(this) == true)
			{
				if (restoring)
				{
					if (CyvitixMessageBox.ShowQuestion(this, "FromBackupSettingsQuestion") != MessageBoxResult.Yes)
					{
						return;
					}
				}

				// The cursor is restored by completeOperationThread on completion, or by
				// on_progressWindowClosing on cancel.
				this._cursorToRestore = this.Cursor;
				this.Cursor = System.Windows.Input.Cursors.Wait;

				_progressWindow = new ProgressWindow();
				if (restoring)
				{
					_progressWindow.Title = UIText.Get("RestoringDeviceSettings");
				}
				else
				{
					_progressWindow.Title = UIText.Get("SavingDeviceSettings");
				}
				_progressWindow.IsCancellable = true;
				_progressWindow.ProgressIsAsymptotic = true;
				_progressWindow.HideReport();
				_progressWindow.RenameCloseButton(UIText.Get("Cancel"));
				_progressWindow.Owner = this;
				// Closing the progress window with its Cancel button aborts the worker through
				// this handler.
				_progressWindow.Closing += new CancelEventHandler(on_progressWindowClosing);

				Misc.ShowModeless(_progressWindow);

				UICamera camera = _settingsMgr.Camera;

				// A channel is replaced by its foundation only for the thread name; the worker
				// reads the managers directly.
				if (camera.IsChannel)
				{
					UICamera rialtoFoundation = _dm.FindCamera(camera.ParentID);
					if (rialtoFoundation != null)
					{
						camera = rialtoFoundation;
					}
				}

				if (restoring)
				{
					_operationThread = new Thread(restoreSettingsThread);
					_operationThread.Name = "RestoreSettings_" + camera.ID;
				}
				else
				{
					_operationThread = new Thread(backupSettingsThread);
					_operationThread.Name = "BackupSettings_" + camera.ID;
				}
				// Background, so an unfinished transfer does not keep the process alive.
				_operationThread.IsBackground = true;
				_operationThread.Priority = ThreadPriority.Normal;
				_operationThread.Start(dlg.FileName);

				// Input is blocked until completeOperationThread or on_progressWindowClosing turns
				// it back on.
				this.IsHitTestVisible = false;
			}
		}

		/// <summary>
		/// Called from a worker; everything runs on the GUI thread. The Closing handler is removed
		/// before the progress window closes so that closing it here does not abort the thread.
		/// </summary>
		private void completeOperationThread(CyvitixError err, bool closeIfOk = false)
		{
			MiscUtils.DoInGuiThread(delegate
			{
				_operationThread = null;
				_progressWindow.Closing -= new CancelEventHandler(on_progressWindowClosing);
				_progressWindow.Close();
				_progressWindow = null;
				if (this._cursorToRestore != null)
				{
					this.Cursor = this._cursorToRestore;
					this._cursorToRestore = null;
				}
				// A failed transfer re-reads the pages so they show the managers' current values.
				if (err != null)
				{
					RefreshUI();		// restoring settings
				}
				this.IsHitTestVisible = true;
				if (err != null)
				{
					bool force = true;
					CyvitixMessageBox.Show(this, err, force);
				}
				// closeIfOk is false for restore and for an aborted backup, so only a successful
				// backup closes the window here.
				if (err == null)
				{
					if (closeIfOk)
					{
						_closedByItself = true;
						Close();
						_windowClosed = true;
					}
				}
			}
			);
		}

		/// <summary>
		/// Runs on the operation thread with the chosen path as param. A single manager restores
		/// from its own file format; several managers restore from a serialized
		/// VideoServerSettingsHolder.
		/// </summary>
		private void restoreSettingsThread(object param)
		{
			CyvitixError err = null;
			bool aborted = false;
			string name = _allSettingsManagers[0].Camera.Name;
			try
			{
				string path = param as string;
				// For a single camera the camera is re-read after the transfer, so the manager
				// matches what was written.
				if (_allSettingsManagers.Count == 1)
				{
					if (!_settingsMgr.TransferFromFileToCamera(path))
					{
						Logger.GetInstance().WriteError("TransferFromFileToCamera for {0} failed", name);
						err = new CyvitixError("ErrCameraSettingsWrite", name);
					}
					else
					{
						_settingsMgr.LoadAllSettingsFromCamera(out err);
					}
				}
				else
				{
					// The holder's device ID is replaced with this device's ID before each manager
					// pushes its settings.
					VideoServerSettingsHolder videoServerSettings = ObjectSerializer<VideoServerSettingsHolder>.DeSerialize("VideoServerSettingsHolder", path);
					if (videoServerSettings == null)
					{
						Logger.GetInstance().WriteError("After deserialization videoServerSettings == null for {0}", name);
						err = new CyvitixError("ErrCameraSettingsWrite", name);
						return;
					}

					videoServerSettings.SetVideoServerID(_allSettingsManagers[0].Camera.ID);

					for (int i = 0; i < videoServerSettings.SettingsManagers.Count; i++)
					{
						CameraSettingsManager cameraSettingsManager = videoServerSettings.SettingsManagers[i];

						// A failed push for any manager ends the restore with an error; managers
						// pushed before it keep their new settings.
						CameraSetting[] arr = new CameraSetting[videoServerSettings.SettingHolders[i].Settings.Count];
						videoServerSettings.SettingHolders[i].Settings.CopyTo(arr); 
						
						try
						{
							_log.Write("Will PushCameraSettingsArrayToCamera: {0}", cameraSettingsManager.Camera.ID.ToStringShort());
							foreach (CameraSetting s in arr)
							{
								_log.Write("  " + s.Name + ": " + s.Value);
							}
							cameraSettingsManager.PushCameraSettingsArrayToCamera(arr);
						}
						catch (Exception ex)
						{
							Logger.GetInstance().WriteError("Exception in PushCameraSettingsArrayToCamera for {0}: {1}", name, ex.Message);
							err = new CyvitixError("ErrCameraSettingsWrite", name);
							return;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// An abort from the progress window's Cancel is not an error, and the finally
				// block skips the reboot for it.
				if (ex is System.Threading.ThreadAbortException)
				{
					aborted = true;
					return;
				}
				Logger.GetInstance().WriteError("Exception in restoreSettingsThread for {0}: {1}", name, ex.Message);
				err = new CyvitixError("ErrCameraSettingsWrite", name);
				err.InnerErrorDescription = ex.Message;
			}
			finally
			{
				// The returns inside try still reach here, so the progress UI is always torn down.
				completeOperationThread(err);
				// A successful restore forces a reboot without asking, by setting both reboot
				// flags before calling rebootCameraIfNeeded.
				if (err == null && !aborted)
				{
					CameraSettingsManager.UserChangesRequireReboot = true;
					CameraSettingsManager.UserWantsToReboot = true;
					rebootCameraIfNeeded();
				}
			}
		}

		/// <summary>
		/// Reads current values from the camera before writing the file, so the backup reflects the
		/// device, not unsaved edits.
		/// </summary>
		private void backupSettingsThread(object param)
		{
			CyvitixError err = null;
			bool aborted = false;
			string name = _allSettingsManagers[0].Camera.Name;
			try
			{
				// With several managers every one is loaded, including email recipients and
				// notification servers, and all are serialized together into one holder file.
				if (_allSettingsManagers.Count > 1)
				{
					foreach (CameraSettingsManager sm in _allSettingsManagers)
					{
						// A failed load returns with err set; the finally block then reports it
						// and the window stays open.
						if (!sm.LoadAllSettingsFromCamera(out err))
						{
							return;
						}
						sm.LoadEmailRecipientsFromCamera(true);
						sm.LoadNotificationServersFromCamera(true, true);
						// no need to call LoadImagerSettingsFromCamera. 
					}

					VideoServerSettingsHolder videoServerSettings = new VideoServerSettingsHolder();
					videoServerSettings.SettingsManagers = _allSettingsManagers;

					ObjectSerializer<VideoServerSettingsHolder>.Serialize(videoServerSettings, param as string);
				}
				else
				{
					if (_settingsMgr.LoadAllSettingsFromCamera(out err))
					{
						_settingsMgr.LoadEmailRecipientsFromCamera(false);
						_settingsMgr.LoadNotificationServersFromCamera(false, false);
						// no need to call LoadImagerSettingsFromCamera. 
						_settingsMgr.SaveToFile(param as string);
					}
				}
			}
			catch (Exception ex)
			{
				if (ex is System.Threading.ThreadAbortException)
				{
					aborted = true;
					return;
				}
				Logger.GetInstance().WriteError("Exception in backupSettingsThread for {0}: {1}", name, ex.Message);
				err = new CyvitixError("ErrCameraSettingsBackup", name);
				err.InnerErrorDescription = ex.Message;
			}
			finally
			{
				// A successful backup closes the window; an abort leaves it open.
				bool closeIfOk = !aborted;
				completeOperationThread(err, closeIfOk);
			}
		}

		/// <summary>
		/// After confirmation, resets the first manager's camera to factory defaults on a thread
		/// with a 300000 ms timeout and reboots it on success; the window closes in every outcome.
		/// </summary>
		private void DefaultButton_Click(object sender, RoutedEventArgs e)
		{
			if (CyvitixMessageBox.ShowQuestion(this, "DefaultSettingsQuestion") == MessageBoxResult.Yes)
			{
				CyvitixError err = null;
				CameraSettingsManager settingsManager = _allSettingsManagers[0];

				UICamera camera = settingsManager.Camera;
				if (camera == null)
				{
					Logger.GetInstance().WriteError("DefaultButton_Click: there is no camera");
					return;
				}

				camera.IsMonitoringAlarms = false;
				camera.PresentAsRebooting();
				InfoMessageWindow.ShowMessageOnTop(UIText.Get("OperationIsInProgress") + "...");
				bool ok = false;
				MiscUtils.DoThread("RestoringSettingsToFactoryDefaults", 300000,
						delegate
						{
							ok = settingsManager.ResetToDefault(out err);
							if (ok)
							{
								rebootCamera(camera);
							}
						},
					delegate(Exception ex)
						{
							InfoMessageWindow.CloseMessage();
							// On failure the rebooting state and alarm monitoring are restored
							// here; on success rebootCamera handles them.
							if (!ok)	// if track was 'Okay', rebootCamera probably launched another thread to rebootCamera
							{
							camera.IsMonitoringAlarms = true;
							camera.Rebooting = false;
							}
							// The window closes in every outcome; an error is then shown with this
							// window as owner.
							_closedByItself = true;	// don't try to send settings to camera
							this.Close();
							this._windowClosed = true;
							if (ex != null)
							{
								err = new CyvitixError("ErrCameraSettingsDefault", camera.Name, ex.Message);
							}
							if (err != null)
							{
								CyvitixMessageBox.Show(this, err, true);
							}
						},
					ThreadPriority.BelowNormal
				);
			}
		}

		/// <summary>
		/// Each time the window becomes visible the pages are initialized and the manager's email
		/// recipients and notification servers are cleared, so they are fetched again.
		/// </summary>
		private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((e.NewValue is Boolean) && ((Boolean)e.NewValue == true))
			{
				xNetworkSettings.Init();
				xVideoSettingsFrame.Init();
				xAudioSettings.Init();
				xIoSettings.Init();
				xStorageSettings.Init();
				xTimeSettings.Init();
				xAnalyticsSettings.Init();
				xEncoderSettingsFrame.Init();
				_settingsMgr.ServerEmailRecipients = null;
				_settingsMgr.ServerNotificationServers = null;
			}
		}

		private void NetworkSettingsToggle_Checked(object sender, RoutedEventArgs e)
		{
			displayPage(xNetworkSettings);
		}

		private void VideoSettingsToggle_Checked(object sender, RoutedEventArgs e)
		{
			displayPage(xVideoSettingsFrame);
		}

		/// <summary>
		/// Encoder, storage and analytics pass true so displayPage routes through
		/// channelSpecificButtonClick.
		/// </summary>
		private void EncoderSettingsToggle_Checked(object sender, RoutedEventArgs e)
		{
			bool isChannelSpecific = true;
			displayPage(xEncoderSettingsFrame, isChannelSpecific);
		}

		private void AudioSettingsToggle_Checked(object sender, RoutedEventArgs e)
		{
			displayPage(xAudioSettings);
		}

		private void IOSettingsToggle_Checked(object sender, RoutedEventArgs e)
		{
			displayPage(xIoSettings);
		}

		private void StorageSettingsToggle_Checked(object sender, RoutedEventArgs e)
		{
			bool isChannelSpecific = true;
			displayPage(xStorageSettings, isChannelSpecific);
		}

		private void TimeSettingsToggle_Checked(object sender, RoutedEventArgs e)
		{
			displayPage(xTimeSettings);
		}

		private void AnalyticsSettingsToggle_Checked(object sender, RoutedEventArgs e)
		{
			bool isChannelSpecific = true;
			displayPage(xAnalyticsSettings, isChannelSpecific);
		}

		private void FirmwareSettingsToggle_Checked(object sender, RoutedEventArgs e)
		{
			displayPage(xFirmwareSettings);
		}

		private void EmailSettingsToggle_Checked(object sender, RoutedEventArgs e)
		{
			displayPage(xEmailSettings);
		}

		private void FtpSettingsToggle_Checked(object sender, RoutedEventArgs e)
		{
			displayPage(xFtpSettings);
		}

		/// <summary>
		/// Only when the special key set is pressed and the user is administrator on the shown
		/// camera: on the video page it reveals hidden options, on the analytics page with a camera
		/// selected it opens the special analytics window.
		/// </summary>
		private void on_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (MiscUtils.IsSpecialKeySetPressed(e))
			{
				if (_sm.IsAdministratorOnCamera(_settingsMgr.Camera.ID))
				{
					// Megapixel cameras get the advanced options box; others get the special
					// toggle and may see the special camera image.
					if (VideoSettingsToggle.IsChecked == true)
					{
						if (_settingsMgr.Camera.IsMegapixel)
						{
							xVideoSettingsFrame.xNethraAdvancedSettings.xAdvancedOptionsBox.Visibility = Visibility.Visible;
						}
						else
						{
							xVideoSettingsFrame.xSpecialToggle.Visibility = Visibility.Visible;
							CameraVideoFrame.UserCanSeeCameraImageSpecial = true;
						}
					}
					else if ((AnalyticsSettingsToggle.IsChecked == true) && (xPleaseSelectCamera.Visibility == Visibility.Collapsed))
					{
						// The special window edits the same manager, so the page re-checks its
						// changed state afterwards.
						this.xAnalyticsSettings.ProcessTilde();
						AnalyticsSpecialWindow asw = new AnalyticsSpecialWindow(_settingsMgr);
						Misc.ShowModalDialog(asw);
						this.xAnalyticsSettings.ForceUpdateChangedStatus();
					}
				}
			}
		}

		/// <summary>
		/// Works out how the window is closing, then tears down pages, the video player and the
		/// live-video pause. A close by X reboots only when a reboot is absolutely required.
		/// </summary>
		private void on_CameraSettings_Closing(object sender, CancelEventArgs e)
		{
			// Neither a button nor an internal close set its flag, so the X button closed the
			// window.
			if (!_closedByButton)
			{
				if (_closedByItself)
				{
					_log.WriteInfo("Settings Window closing");
				}
				else
				{
					_isClosedByX = true;
					_log.WriteAction("Window closed by x button");
				}
			}

			// Removed first so page teardown below cannot start validation.
			SettingsControl.EventLeavingSettingsPage -= new GenericEventHandler<SettingsControl, bool>(on_EventLeavingSettingsPage);
			this.Visibility = Visibility.Hidden; // this allows playback view to display non-blinking white clock without camera settings flickering behind it

			// The email, FTP and firmware pages get no Finish call.
			xVideoSettingsFrame.Finish();
			xStorageSettings.Finish();
			xNetworkSettings.Finish();
			xAudioSettings.Finish();
			xIoSettings.Finish();
			xTimeSettings.Finish();
			xAnalyticsSettings.Finish();
			xEncoderSettingsFrame.Finish();
			this._windowClosed = true;
			// When the PTZ camera menu was shown, PauseAnalyticsAsync is called with false for the
			// shown camera.
			if (xEncoderSettingsFrame.xPtzSettings.CameraMenuDisplayed)
			{
				WebServiceWrapper.GetInstance().PauseAnalyticsAsync(_settingsMgr.Camera, false);
			}
			TheVideoPlayer.Close();

			EventBroadcaster.FireEventPauseLiveVideo(false);
			// Cancel and OK set _closedByButton, so this reboot runs only for a close by X.
			if (_isClosedByX)
			{
				if (CameraSettingsManager.UserAbsolutelyMustReboot)
				{
					_log.WriteInfo("Even though X button was clicked, there is still a need to reboot.");
					rebootCameraIfNeeded();
				}
			}
		}

		/// <summary>
		/// Makes settingsMgr the shown manager and repoints every page at it. The leaving-page
		/// event is detached meanwhile, so repointing does not trigger validation.
		/// </summary>
		private void selectedCameraChanged(CameraSettingsManager settingsMgr)
		{
			// (in case this is subCameraSelection due to a tap on a subcameras radio button in the subcamera list, do to preserve current page w/o advancing)
			// direct call displayPage here, as tapping on a subcameras list button does NOT doutilize the Settings category Toggle Button
			SettingsControl.EventLeavingSettingsPage -= new GenericEventHandler<SettingsControl, bool>(on_EventLeavingSettingsPage);

			try
			{
				UICamera c = settingsMgr.Camera;

				// Only the first subcamera selection re-runs the checked channel toggle, so a
				// channel page chosen before any subcamera was selected gets displayed.
				if (!_subcameraWasSelectedAtLeastOnce && SelectedSubcameraIndex >= 0)
				{
					_subcameraWasSelectedAtLeastOnce = true;

					// It was someone else who clicked the Storage/Analytics/Encoder toggle button
					// just now, and this CameraSettings.selectedCameraChanged() has been called
					// in the middle of bad, bad timing.
					//
					// We need to quickly re-issue the Storage/Analytics/Encoder toggle button click
					// so that the gui does not display a page that another camera requires
					if (EncoderSettingsToggle.IsChecked == true)
					{
						EncoderSettingsToggle_Checked(null, null);
					}
					else if (StorageSettingsToggle.IsChecked == true)
					{
						StorageSettingsToggle_Checked(null, null);
					}
					else if (AnalyticsSettingsToggle.IsChecked == true)
					{
						AnalyticsSettingsToggle_Checked(null, null);
					}
				}

				// Assigned after the re-run above, so that re-run still sees the previous manager.
				_settingsMgr = settingsMgr;

				foreach (UIElement child in SettingsPages.Children)
				{
					if (child is SettingsControl)
					{
						(child as SettingsControl).SettingsManager = _settingsMgr;
					}
				}

				// The visible page reloads for the new camera without going through displayPage.
				if (_currentPage is SettingsControl)
				{
					(_currentPage as SettingsControl).HandleCameraSelectionChanged();
				}
			}
			finally
			{
				// In finally, so the subscription comes back even if the switch throws; removing
				// first avoids a double subscription.
				_log.WriteVerbose("@@@ selectedCameraChanged: subscribing for EventLeavingSettingsPage");
				SettingsControl.EventLeavingSettingsPage -= new GenericEventHandler<SettingsControl, bool>(on_EventLeavingSettingsPage);
				SettingsControl.EventLeavingSettingsPage += new GenericEventHandler<SettingsControl, bool>(on_EventLeavingSettingsPage);
			}
		}
		
		/// <summary>
		/// Raised by pages when their visibility changes; with isVisible false it validates the
		/// page being left and, on an error, brings the user back to it.
		/// </summary>
		private void on_EventLeavingSettingsPage(SettingsControl page, bool isVisible)
		{
			// Closing by Cancel or X discards edits, so leaving a page must not validate.
			if (_closedByCancel || _isClosedByX)
			{
				return;
			}

			// Only the leaving event (isVisible false) is handled.
			if(_settingsMgr == null || isVisible)
			{
				return;
			}

			// The camera's recorded page must be a SettingsControl, since ValidateChanges and
			// SubPages are used.
			if(!(_cameraToCurrentPage[_settingsMgr.Camera] is SettingsControl))
			{
				return;
			}

			SettingsControl currentPage = _cameraToCurrentPage[_settingsMgr.Camera] as SettingsControl;

			_log.WriteVerbose("@@@ on_EventLeavingSettingsPage: from {0} to {1}.", ((FrameworkElement)currentPage).Name, ((FrameworkElement)page).Name);

			// Validates when the recorded page itself is left and has no subpages, or when one of
			// its subpages is left.
			if ((page == currentPage && currentPage.SubPages.Count == 0) || currentPage.SubPages.Contains(page))
			{
				string errMessage = currentPage.ValidateChanges();

				if (!String.IsNullOrEmpty(errMessage))
				{
                    // Don't ask: this delay is required
                    int delayMilliseconds = 1000;
                    // travelToDesiredPage runs one second later on a delayed callback, not inside
                    // this event.
                    MiscUtils.DoAfterMilliseconds(delayMilliseconds, delegate
					{
						travelToDesiredPage(currentPage, page, errMessage);
					});
				}
			}
		}

		/// <summary>
		/// Returns to the page with errors and shows errMessage. Leaving events are suppressed
		/// meanwhile, so showing pages does not re-enter validation, and the previous suppression
		/// value is restored even on an exception.
		/// </summary>
		private void travelToDesiredPage(SettingsControl currentPage, SettingsControl page, string errMessage = "")
		{
			// Saved instead of reset to false, so a caller that had already suppressed events
			// keeps that state.
			bool temp = SettingsControl.SuppressFireEventLeavingSettingsPage;
			SettingsControl.SuppressFireEventLeavingSettingsPage = true;
			try
			{
				// whatever page we are on, try to leave it right away
				if (page == currentPage)
				{
					// the current page is not allowed to display, the error dialog
					// is shown, and the user then inquired to head back to the bad page
					// if he indeed chose to do so, this is where it happens
					_log.WriteVerbose("@@@ travelToDesiredPage: page is same as current. Showing {0}", ((FrameworkElement)page).Name);
					showPage(page);
				}
				else
				{
					_log.WriteVerbose("@@@ travelToDesiredPage: page is different from current. First showing current: {0}.  Then will show: {1}.",
						currentPage.Name, ((FrameworkElement)page).Name);
					// page different from current
					// first show the current page, but this time we are not going to
					// be subject to blocking others because setting already changed by arriving this far
					showPage(currentPage);
					_log.WriteVerbose("@@@ travelToDesiredPage: page was different from current ({0}). Now showing page {1}",
						currentPage.Name, ((FrameworkElement)page).Name);
					currentPage.ShowPage(page);
				}

				// Show error message if any
				if (errMessage != "")
				{
					CyvitixMessageBox.ShowErrorText(this, errMessage);
				}
			}
			catch (Exception ex)
			{
				_log.WriteError("@@@ travelToDesiredPage: Exception: {0}.", ex.Message);
			}
			finally
			{
				SettingsControl.SuppressFireEventLeavingSettingsPage = temp;
			}
		}

		/// <summary>
		/// Runs when the progress window closes before completeOperationThread removes this
		/// handler, that is on the user's Cancel; the worker is aborted and its finally block still
		/// runs.
		/// </summary>
		private void on_progressWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// If meanwhile somebody tapped on the X button to close the window
			// Need to stop the thread.  
			if (_operationThread != null)
			{
				_operationThread.Abort();
			}

			_operationThread = null;

			if (this._cursorToRestore != null)
			{
				this.Cursor = this._cursorToRestore;
				this._cursorToRestore = null;
			}

			this.IsHitTestVisible = true;
		}

		// The are the three control values that are common to all cameras under the VS.
		// They are represented in the Common Settings page.
		void on_EventCommonSettingChanged(string name, string val)
		{
			// The value is written into every manager, foundation and subcameras, so whichever
			// manager is saved carries it.
			foreach (CameraSettingsManager sm in this._allSettingsManagers)
			{
				sm[name] = val;
			}
			// Each name is recorded once.
			if (!CameraSettingsManager.CommonSettingsAlreadyChanged.Contains(name))
			{
				CameraSettingsManager.CommonSettingsAlreadyChanged.Add(name);
			}
		}

		/// <summary>
		/// Opens the foundation settings for the shown camera's foundation; callers close this
		/// window first.
		/// </summary>
		private void doOpenCommonRseriesSettings()
		{
			// Common settings are only for the whole foundation, not for subcameras
			UICamera foundation = _settingsMgr.Camera.MyFoundation;
			FoundationSettings.OpenFoundationSettings(foundation);
		}

		private void on_xGoToCommon_Click(object sender, RoutedEventArgs e)
		{
			// Only a subfoundation has a common settings page to go to.
			if (_settingsMgr == null || _settingsMgr.Camera == null || !_settingsMgr.Camera.IsSubFoundation)
			{
				return;
			}

			MessageBoxResult toGotoCommon;
			// A validation error shows its message and stays on this window.
			List<CameraSettingsManager> changedSettingsManagers = this.calculateChanges();
			if (changedSettingsManagers == null)
			{
				return;
			}
			// Pending changes ask Yes/No/Cancel: Yes saves and closes, No falls through to close
			// without saving, Cancel stays. When a reboot is pending, Yes saves and reboots
			// without opening the common settings.
			if ((changedSettingsManagers.Count > 0) || CameraSettingsManager.UserChangesRequireReboot)
			{
				if (CameraSettingsManager.UserChangesRequireReboot)
				{
					toGotoCommon = CyvitixMessageBox.ShowYesNoCancelQuestionText(UIText.Get("QuestionRebootThenSwitchToCommonSettings"));
					if (toGotoCommon == MessageBoxResult.Yes)
					{
						bool closeWindow = true;
						this.saveSettingsAsync(null, false, closeWindow);
						return;
					}
				}
				else
				{
					toGotoCommon = CyvitixMessageBox.ShowYesNoCancelQuestionText(UIText.Get("QuestionSwitchToCommonSettings"));
					if (toGotoCommon == MessageBoxResult.Yes)
					{
						bool closeWindow = true;
						bool openCommonRseriesSettings = true;
						this.saveSettingsAsync(null, false, closeWindow, openCommonRseriesSettings);
						return;
					}
				}

				if (toGotoCommon == MessageBoxResult.Cancel)
				{
					return;
				}
			}
			// Reached when nothing is pending or the user chose No; edits are discarded and the
			// common settings open.
			Close();
			doOpenCommonRseriesSettings();
		}

		#endregion
	}
}
