/*
 * A modal WPF window for the settings of a device made of several blades, each a UICamera. The
 * constructor builds one CameraSettingsManager per blade in blade order and binds the storage,
 * time and firmware pages to those managers. It uses _settingsMgr, the first logged-in blade's
 * manager, for permissions and page bookkeeping. OK and Apply go through saveSettingsAsync, which
 * collects the changed managers with calculateChanges and saves them on a worker thread. When that
 * thread returns to the GUI, changed blades are rebooted if the user asked for it. Backup, restore
 * and factory reset also run on worker threads and report back through the GUI thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Threading;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;
using Microsoft.Win32;
using TelviTec.PSIA;

namespace TelviTec.FusionView.Controls
{
	/// <summary>
	/// This class has to be very general and very extensible
	/// </summary>
	public partial class FoundationSettings : Window, ICanBeActivatedFromAnotherProcess, IRequirePauseLiveVideo
	{
		/// <summary>
		/// Permission values passed to SecurityManager.IsAllowed. SettingsPermission gates
		/// backup/restore, OK and the storage and time pages, while FirmwarePermission gates only
		/// the firmware page.
		/// </summary>
		private const long SettingsPermission = 256;
		private const long FirmwarePermission = 8192;

		private static Logger _log = Logger.GetInstance();

		/// <summary>
		/// Holds one manager per blade, in the same order as _foundation.Blades, and is filled by
		/// preparePresentation. It is handed to the three pages and walked by calculateChanges,
		/// DiscardAnyChanges and on_EventCommonSettingChanged.
		/// </summary>
		private List<CameraSettingsManager> _allSettingsManagers = new List<CameraSettingsManager>();
		/// <summary>
		/// Set by saveSettingsAsync to the managers that had changes, then read by
		/// rebootBladesIfNeeded after the save thread has finished.
		/// </summary>
		private List<CameraSettingsManager> _changedSettingsManagers = new List<CameraSettingsManager>();
		/// <summary>
		/// Builds the window and shows it modally over the application window. Any exception from
		/// construction or display is logged and shown as a settings-read error, so callers need no
		/// try block of their own.
		/// </summary>
		public static void OpenFoundationSettings(UICamera camera)
		{
			try
			{
				FoundationSettings wndSettings = new FoundationSettings(camera);
				Misc.ShowModalDialog(wndSettings, MiscUtils.ApplicationWindow);
			}
			catch (Exception e)
			{
				_log.WriteError("OpenFoundationSettings: Exception: {0} \r\n{1}", e.Message, e.StackTrace);
				CyvitixMessageBox.ShowErrorText(UIText.Format("ErrReadingSettings", "", "", e.Message) + "\r\n\r\n" + UIText.Get("LogDetails"));
			}
		}

		private UICamera _foundation;
		private UserControl[] _allPages;
		private UserControl _currentPage;
		private CameraSettingsManager _settingsMgr;
		private SecurityManager _sm = SecurityManager.GetInstance();
		private bool _isActivatedFromAnotherProcess = false;
		/// <summary>
		/// Remembers the page last displayed for each blade camera. displayPage and the constructor
		/// write it, and calculateChanges and on_EventLeavingSettingsPage read it to decide which
		/// page to validate.
		/// </summary>
		private Dictionary<UICamera, UserControl> _cameraToCurrentPage = new Dictionary<UICamera,UserControl>();
		private bool _requirePauseLiveVideo = true;
		private DataManager _dm = DataManager.GetInstance();
		/// <summary>
		/// These three fields exist only while a backup or restore runs: doBackupOrRestore sets
		/// them, and completeOperationThread or on_progressWindowClosing clears them.
		/// </summary>
		private Thread _operationThread;
		private ProgressWindow _progressWindow;
		private Cursor _cursorToRestore;
		public static Grid TheVideoPlayerContainer;
		/// <summary>
		/// Lets selectedCameraChanged re-run the storage toggle handler once, on the first
		/// selection made while SelectedSubcameraIndex is 0 or more.
		/// </summary>
		private bool _subcameraWasSelectedAtLeastOnce = false;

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

		public FoundationSettings(UICamera camera)
		{
			// A null camera is logged and the constructor returns before InitializeComponent, so
			// nothing else in the window is set up.
			if (camera == null)
			{
				_log.WriteError("FoundationSettings: camera is null");
				return;
			}
			_foundation = camera;
			InitializeComponent();
			Cursor = Cursors.Arrow;
			Owner = MiscUtils.ApplicationWindow;

			Misc.Enable(xApply, false);

			// AnyGoodBlade is read before preparePresentation sets _settingsMgr. If no blade is
			// logged in or no good blade exists, backup/restore and OK are disabled and an error
			// is shown. The rest of setup is then skipped, including the Closing handler and the
			// pause of live video.
			UICamera camera4security = camera.AnyGoodBlade;
			preparePresentation(camera);
			if (_settingsMgr == null || camera4security == null)
			{
				Misc.Enable(xBackupRestoreButtons, false);
				Misc.Enable(xOK, false);
				CyvitixMessageBox.ShowError(this, "SorryAllBladesDisconnected");
				return;
			}
			_log.WriteVerbose("CameraSettings:Camera: {0}", camera.Name);
			// This manager is opened on the whole device, not on a blade. The time and firmware
			// pages start bound to it, and calculateChanges later rebinds the time page to each
			// non-channel blade manager in turn.
			CameraSettingsManager settingsManager = new CameraSettingsManager();
			settingsManager.OpenCamera(_foundation);
			xStorageSettings.ImposeSettingsManagers(_allSettingsManagers);
			xTimeSettings.ImposeSettingsManagers(_allSettingsManagers);
			xFirmwareSettings.ImposeSettingsManagers(_allSettingsManagers);
			xTimeSettings.SettingsManager = settingsManager;
			xFirmwareSettings.SettingsManager = settingsManager;

			// Backup/restore permission is checked against the device's own ID, while OK
			// permission is checked against the ID of AnyGoodBlade.
			Misc.Enable(xBackupRestoreButtons, _sm.IsAllowed(SettingsPermission, camera.ID));
			Misc.Enable(xOK, _sm.IsAllowed(SettingsPermission, camera4security.ID));

			// Only the buttons still hit-test visible after the permission checks above are handed
			// to SettingsControl.ElementsToDisable.
			List<UIElement> elements = new List<UIElement>();
			if (xBackupRestoreButtons.IsHitTestVisible)
				elements.Add(xBackupRestoreButtons);
			if (xOK.IsHitTestVisible)
				elements.Add(xOK);
			SettingsControl.ElementsToDisable = elements;
			SettingsControl.ApplyButton = xApply;
			SettingsControl.Hider = xHider;
			xHider.Visibility = Visibility.Collapsed;
			Closing += new CancelEventHandler(on_CameraSettings_Closing);
			// Live video is paused here and resumed in on_CameraSettings_Closing. Because both
			// happen only on this path, the early returns above neither pause nor resume it.
			EventBroadcaster.FireEventPauseLiveVideo(true);

			// Page permissions use the camera of _settingsMgr, which is the first logged-in blade,
			// not the device.
			bool generalIsAllowed = _sm.IsAllowed(SettingsPermission, _settingsMgr.Camera.ID);
			Misc.Enable(xStorageSettings.LayoutRoot, generalIsAllowed);
			Misc.Enable(xTimeSettings.LayoutRoot, generalIsAllowed);
			Misc.Enable(xFirmwareSettings.LayoutRoot, _sm.IsAllowed(FirmwarePermission, _settingsMgr.Camera.ID));
			// Records the storage page as current for the first logged-in blade, so
			// calculateChanges validates it even before any displayPage call.
			_cameraToCurrentPage[_settingsMgr.Camera] = xStorageSettings;

			// This is a static event on SettingsControl. It is detached in
			// on_CameraSettings_Closing and detached around the switch in selectedCameraChanged.
			SettingsControl.EventLeavingSettingsPage += new GenericEventHandler<SettingsControl, bool>(on_EventLeavingSettingsPage);
			this.ContentRendered += new EventHandler(CameraSettings_ContentRendered);
			xStorageSettings.EventAllocationsLoaded += new GenericEventHandler(on_EventAllocationsLoaded);
		}

		/// <summary>
		/// Runs when the storage page reports its allocations are loaded. If that page is the
		/// current one, it becomes visible and the shared Hider is hidden. displayPage sets the
		/// Hider visible again on every page change.
		/// </summary>
		private void on_EventAllocationsLoaded()
		{
			if (_currentPage == xStorageSettings)
			{
				xStorageSettings.Visibility = Visibility.Visible;
				SettingsControl.Hider.Visibility = Visibility.Hidden;
			}
		}

		private void CameraSettings_ContentRendered(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The storage page refreshes against the whole device, while the time page refreshes from
		/// the manager it is currently bound to.
		/// </summary>
		private void RefreshUI()
		{
			xStorageSettings.RefreshUI(_foundation);
			xTimeSettings.RefreshUI();
		}

		private void ApplyChanges()
		{
			_log.WriteVerbose("applying changes in any of the pages");
			xTimeSettings.ApplyChanges();
		}

		/// <summary>
		/// Returns true when no blade manager differs from its camera, or when the user answers Yes
		/// to losing the changes. The scan stops at the first differing manager. Backup and restore
		/// both abort when this returns false.
		/// </summary>
		private bool DiscardAnyChanges()
		{
			bool thereAreSomeChanges = false;
			foreach (CameraSettingsManager settingsMgr in _allSettingsManagers)
			{
				if (settingsMgr.UserSettingsAreDifferentFromCameraSettings)
				{
					thereAreSomeChanges = true;
					break;
				}
			}
			if (thereAreSomeChanges)
			{
				MessageBoxResult answer = CyvitixMessageBox.ShowWarningQuestion(this, "AllChangesWillBeLostQuestion");
				return answer == MessageBoxResult.Yes;
			}
			return true;
		}

		/// <summary>
		/// Asks only when the static UserChangesRequireReboot flag is set and the user has not
		/// already agreed. A Yes sets the static UserWantsToReboot flag, which the save thread's
		/// ten-second wait and rebootBladeIfNeeded both read.
		/// </summary>
		private void getRebootConfirmation()
		{
			if (CameraSettingsManager.UserChangesRequireReboot)
			{
				_log.WriteVerbose("User changes require reboot");
				if (CameraSettingsManager.UserWantsToReboot == false)
				{
					MessageBoxResult result = CyvitixMessageBox.ShowQuestion("RebootCameraNowQuestion");
					if (result == MessageBoxResult.Yes)
						CameraSettingsManager.UserWantsToReboot = true;
				}
			}
		}

		private void rebootBladesIfNeeded()
		{
			for (int i = 0; i < _changedSettingsManagers.Count; i++)
				rebootBladeIfNeeded(_changedSettingsManagers[i]);
		}

		/// <summary>
		/// Does nothing unless the user agreed to reboot. The camera is marked as rebooting with
		/// alarm monitoring off before rebootBlade starts on a below-normal thread, and any
		/// exception from that thread is only logged.
		/// </summary>
		private void rebootBladeIfNeeded(CameraSettingsManager changedSettingsMgr)
		{
			if (CameraSettingsManager.UserWantsToReboot)
			{
				_log.WriteVerbose("rebootCameraIfNeeded: Will reboot camera");
				if (changedSettingsMgr.Camera == null)
				{
					_log.WriteError("rebootCameraIfNeeded: but there is no camera");
					return;
				}
				// Copied into a local so the thread lambda keeps this manager's camera.
				UICamera poorCamera = changedSettingsMgr.Camera;
				poorCamera.IsMonitoringAlarms = false;
				poorCamera.PresentAsRebooting();
				MiscUtils.DoThread("Reboot_" + poorCamera.ID.ToStringShort(), 10000, () => rebootBlade(poorCamera), (ex) => MiscUtils.LogException("FoundationSettings.rebootCameraIfNeeded", ex), ThreadPriority.BelowNormal);
			}
		}

		/// <summary>
		/// Runs off the GUI thread and sends the HTTP reboot. Back on the GUI thread, a success
		/// message is shown modelessly; on failure the camera is marked accessible again and the
		/// error is shown. In both cases alarm monitoring is switched back on.
		/// </summary>
		private void rebootBlade(UICamera poorCamera)
		{
			if (poorCamera != null)
			{
				_log.WriteInfo("CameraSettings.rebootCamera: will reboot immediately");
				EventBroadcaster.FireEventCameraRebooting(poorCamera);
				ResultString response = UIHttp.RebootCamera(poorCamera, false);
				MiscUtils.DoInGuiThread(() =>
				{
					if (response.OK)
						CyvitixMessageBox.ShowModelessText(response.Message);
					else
					{
						poorCamera.Accessible = true;
						CyvitixMessageBox.ShowErrorText(response.Message);
					}
					poorCamera.IsMonitoringAlarms = true;
				});
			}
		}

		/// <summary>
		/// Same flow as rebootBlade but shows no message. It is used after a restore and after a
		/// factory reset, and it runs on the calling worker thread until the HTTP reply arrives.
		/// </summary>
		private void rebootCameraSilently(UICamera poorCamera)
		{
			if (poorCamera != null)
			{
				_log.WriteInfo("CameraSettings.rebootCamera: will reboot immediately");
				EventBroadcaster.FireEventCameraRebooting(poorCamera);
				ResultString response = UIHttp.RebootCamera(poorCamera, false);
				MiscUtils.DoInGuiThread(() =>
				{
					if (response.OK == false)
					{
						poorCamera.Accessible = true;
					}
					poorCamera.IsMonitoringAlarms = true;
				});
			}
		}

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

		private bool validateAllPages()
		{
			string message = "";
			_log.WriteVerbose("validating all pages");
			if (!validateOnePage(xTimeSettings, TimeSettingsToggle, ref message))
			{
				CyvitixMessageBox.ShowErrorText(this, message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds an 18-pixel-high Grid whose first child is the TextBlock with the device name.
		/// on_CameraItemSelected and on_CameraItemUnselected depend on that layout. itm.Width is
		/// still unset (NaN) here, so the grid's width is left to layout.
		/// </summary>
		private ListBoxItem createCameraListBoxItem(UICamera camera)
		{
			ListBoxItem itm = new ListBoxItem();

			itm.Padding = new Thickness(0);
			Grid gr = new Grid();
			gr.Height = 18;
			gr.Width = itm.Width;
			TextBlock txt = new TextBlock();
			txt.Text = camera.DeviceName;
			txt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			txt.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			txt.Margin = new Thickness(6, 0, 0, 0);
			gr.Children.Add(txt);
			itm.Content = gr;
			itm.Selected += new RoutedEventHandler(on_CameraItemSelected);
			itm.Unselected += new RoutedEventHandler(on_CameraItemUnselected);
			return itm;
		}

		/// <summary>
		/// Creates one manager per blade and one list item tagged with that blade. _settingsMgr
		/// ends up as the manager of the first blade whose state is CONNECTED_LOGGED_IN, or null if
		/// none is. Example: with blades A disconnected, B logged in and C logged in, _settingsMgr
		/// is B's manager.
		/// </summary>
		private void preparePresentation(UICamera foundation)
		{
			// The pages displayPage switches between: it collapses every visible page in this
			// array except the chosen one.
			_allPages = new UserControl[] { xStorageSettings, xTimeSettings, xFirmwareSettings };
			Title = Title + " - " + foundation.Name;
			_settingsMgr = null;
			foreach (UICamera blade in foundation.Blades)
			{
				CameraSettingsManager csm = new CameraSettingsManager();
				csm.OpenCamera(blade);
				_allSettingsManagers.Add(csm);
				_log.WriteVerbose("FoundationSettings.preparePresentation: added {0} settings manager for {1}", csm == null ? "NULL" : "", blade.NameForLog);
				ListBoxItem itm = createCameraListBoxItem(blade);
				itm.Tag = blade;
				this.xBlades.Items.Add(itm);
				if (blade.State == UICamera.CONNECTED_LOGGED_IN && _settingsMgr == null)
					_settingsMgr = csm;
			}
		}

		/// <returns>
		/// 	null: cancel the whole thing
		/// 	empty list: there were no changes
		/// 	non empty list: there were some changes
		/// </returns>
		private List<CameraSettingsManager> calculateChanges()
		{
			// The page last shown for the current blade is validated first. A message there is
			// shown and null is returned, which cancels the save.
			List<CameraSettingsManager> changed = new List<CameraSettingsManager>();
			SettingsControl currentPage = null;
			if (_cameraToCurrentPage.ContainsKey(_settingsMgr.Camera))
			{
				_log.WriteVerbose("FoundationSettings.calculateChanges: _settingsMgr.Camera: {0}", _settingsMgr.Camera.ID.ToStringShort());
				currentPage = _cameraToCurrentPage[_settingsMgr.Camera] as SettingsControl;
				if (currentPage != null)
				{
					_log.WriteVerbose("FoundationSettings.calculateChanges: currentPage: {0}", currentPage.Name);
					string msg = currentPage.ValidateChanges();
					_log.WriteVerbose("FoundationSettings.calculateChanges: ValidateChanges: {0}", msg);
					if (string.IsNullOrEmpty(msg) == false)
					{
						CyvitixMessageBox.ShowErrorText(this, msg);
						return null;
					}
				}
			}
			// For each non-channel blade, the time page is rebound to that blade's manager and its
			// ApplyChanges runs. Channel managers only check whether a reboot is needed. The time
			// page stays bound to the last non-channel manager afterwards.
			try
			{
				foreach (CameraSettingsManager settingsMgr in _allSettingsManagers)
				{
					if (settingsMgr.Camera.IsChannel == false)
					{
						_log.WriteVerbose("FoundationSettings.calculateChanges: b4 xTimeSettings.ApplyChanges: {0}", settingsMgr.Camera.ID.ToStringShort());
						xTimeSettings.SettingsManager = settingsMgr;
						xTimeSettings.ApplyChanges();
					}
					else
					{
						settingsMgr.CheckIfRebootRequired();
					}
				}
				// The second pass collects every manager whose user settings differ from the
				// camera, keeping blade order.
				foreach (CameraSettingsManager settingsMgr in _allSettingsManagers)
				{
					if (settingsMgr.UserSettingsAreDifferentFromCameraSettings)
					{
						_log.WriteVerbose("FoundationSettings.calculateChanges: added {0}", settingsMgr.Camera.NameForLog);
						changed.Add(settingsMgr);
					}
				}
			}
			catch (CyvitixException e)
			{
				// A CyvitixException is shown and an empty list is returned, which callers treat
				// as "no changes".
				CyvitixMessageBox.Show(e.Error, true);
				changed.Clear();
			}
			return changed;
		}

		/// <summary>
		/// Guards saveSettingsAsync against running twice. It is cleared on every exit: both early
		/// returns, the thread's error path and the GUI callback.
		/// </summary>
		private bool _saveSettingsIsInProgress;
		/// <returns>
		/// false: no changes, nothing will be sent, a thread not created
		/// true: some changes (not necessarily cameraSettings)
		/// </returns>
		private bool saveSettingsAsync(List<CameraSettingsManager> changedSettingsManagers = null, bool force = false, bool closeWindow = false)
		{
			if (_saveSettingsIsInProgress)
			{
				_log.WriteInfo("saveSettingsAsync: bailed out since another saveSettingsAsync is already in progress.");
				return true;
			}
			_saveSettingsIsInProgress = true;
			// Called before calculateChanges, so the device-specific preparation is done before
			// the time page's values are applied to the blade managers.
			xTimeSettings.PrepareApplyFoundationSpecific();
			if (changedSettingsManagers == null)
				changedSettingsManagers = calculateChanges();
			if (changedSettingsManagers == null)
			{
				_saveSettingsIsInProgress = false;
				return false;
			}
			if (changedSettingsManagers.Count == 0)
			{
				_saveSettingsIsInProgress = false;
				return true;
			}
			_changedSettingsManagers = changedSettingsManagers;
			Misc.Enable(xOK, false);
			// Asked before the thread starts, so the thread's ten-second wait and the reboot step
			// both see the answer.
			getRebootConfirmation();
			InfoMessageWindow.ShowMessageOnTop(UIText.Get("OperationIsInProgress") + "...", null);
			CyvitixError err = null;
			// The thread name uses the first blade's ID, and the budget grows by 100000 for each
			// changed manager. Inside the thread, managers are applied and saved in order, and the
			// first Save error stops the rest by throwing.
			MiscUtils.DoThread("SavingCameraSettings_" + _allSettingsManagers[0].Camera.ID.ToStringShort(), (100000 * changedSettingsManagers.Count),
			() => {
				_log.WriteVerbose("saveSettingsAsync: Thread started");
				Thread.Sleep(500);
				for (int i = 0; i < changedSettingsManagers.Count; i++)
				{
					CameraSettingsManager csm = changedSettingsManagers[i];
					csm.ApplyChanges(null, force, false);
					err = changedSettingsManagers[i].Save();
					if (err != null)
					{
						_saveSettingsIsInProgress = false;
						throw new CyvitixException(err);
					}
				}
				if (CameraSettingsManager.UserWantsToReboot)
					Thread.Sleep(10000);
			},
			(ex)
			=>
			{
				// Runs on the GUI thread. It clears the guard, closes the progress message and
				// re-enables OK. An error from Save or a wrapped exception is shown and stops
				// here, with no reboot and no close. Otherwise changed blades are rebooted, and
				// the window closes when OK was used or a reboot was requested.
				_log.WriteVerbose("CameraSettingsSave: back in GUI");
				_saveSettingsIsInProgress = false;
				InfoMessageWindow.CloseMessage();
				Misc.Enable(xOK, true);
				if (ex is ThreadAbortException)
					CyvitixMessageBox.ShowError("OperationTimedOut");
				else if (ex != null)
				{
					err = new CyvitixError("ErrCameraSettingsSave", _allSettingsManagers[0].Camera.Name);
					err.InnerErrorDescription = UIText.Format("ErrCameraSettingsSave", ex.Message);
				}
				if (err != null)
				{
					CyvitixMessageBox.Show(err, true);
					return;
				}
				rebootBladesIfNeeded();
				if (closeWindow || CameraSettingsManager.UserWantsToReboot)
				{
					_closedByButton = true;
					Close();
				}
			}, ThreadPriority.BelowNormal);
			return !closeWindow;
		}

		/// <summary>
		/// Only the time page can be shown this way; any other page is reported through
		/// Logger.Fail.
		/// </summary>
		private void showPage(SettingsControl page)
		{
			if (page == xTimeSettings)
				this.TimeSettingsToggle.IsChecked = true;
			else
				Logger.Fail("showPage: unexpected page type {0}", page.GetType());
		}

		#region buttons' event handlers

		/// <summary>
		/// These two flags only choose which log line on_CameraSettings_Closing writes.
		/// </summary>
		private bool _closedByButton = false;
		private bool _closedByItself = false;

		private void on_xCancel_Click(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("Cancel button clicked");
			_closedByButton = true;
			Close();
		}

		private void on_xOK_Click(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("OK button clicked");
			bool closeWindow = true;
			// A true result means nothing was pending, or a save was already running, so the
			// window closes at once. False means validation failed, or the save thread will close
			// the window itself.
			if (saveSettingsAsync(null, false, closeWindow))
			{
				_closedByButton = true;
				Close();
			}
		}

		private void on_xApply_Click(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("Apply button clicked");
			if (saveSettingsAsync(null, false, false))
			{
				Misc.Enable(xApply, false);
				MiscUtils.RemindWpfToRedrawWindow(this);
			}
		}
		#endregion

		private void XferFromFileToCameraButton_Click(object sender, RoutedEventArgs e)
		{
			// Pending edits must be discarded first, because a restore replaces the blades'
			// settings.
			if (!DiscardAnyChanges())
				return;
			OpenFileDialog dlgOpenFile = new OpenFileDialog();
			string originalName = _settingsMgr.SettingsFilePath;
			// The dialog starts in the folder of the current manager's settings file. The file
			// name is cleared when that file does not exist or the existence check throws.
			dlgOpenFile.InitialDirectory = Path.GetDirectoryName(originalName);
			dlgOpenFile.FileName = Path.GetFileName(originalName);
			dlgOpenFile.Filter = "Camera Settings Files|*.settings|All Files|*.*";
			try
			{
				if (File.Exists(originalName) == false)
					originalName = "";
			}
			catch (Exception)
			{
				originalName = "";
			}
			if (originalName == "")
				dlgOpenFile.FileName = "";
			doBackupOrRestore(dlgOpenFile, true);
		}

		private void XferFromCameraToFileButton_Click(object sender, RoutedEventArgs e)
		{
			if (!DiscardAnyChanges())
				return;
			SaveFileDialog dlgSaveFile = new SaveFileDialog();
			dlgSaveFile.InitialDirectory = Path.GetDirectoryName(_settingsMgr.SettingsFilePath);
			dlgSaveFile.FileName = Path.GetFileName(_settingsMgr.SettingsFilePath);
			dlgSaveFile.Filter = "Camera Settings Files|*.settings|All Files|*.*";
			doBackupOrRestore(dlgSaveFile, false);
		}

		/// <summary>
		/// Once the dialog is accepted and, for a restore, confirmed, a wait cursor and a
		/// cancellable progress window owned by this window appear. The chosen file name is passed
		/// to a background thread, and this window ignores input until completeOperationThread or
		/// on_progressWindowClosing restores it.
		/// </summary>
		private void doBackupOrRestore(FileDialog dlg, bool restoring)
		{
			EventBroadcaster.FireEventFileDialogOpen();
			if (dlg.ShowDialog(this) == true)
			{
				if (restoring)
				{
					if (CyvitixMessageBox.ShowQuestion(this, "FromBackupSettingsQuestion") != MessageBoxResult.Yes)
						return;
				}
				_cursorToRestore = this.Cursor;
				this.Cursor = Cursors.Wait;
				_progressWindow = new ProgressWindow();
				if (restoring)
					_progressWindow.Title = UIText.Get("RestoringDeviceSettings");
				else
					_progressWindow.Title = UIText.Get("SavingDeviceSettings");
				_progressWindow.IsCancellable = true;
				_progressWindow.ProgressIsAsymptotic = true;
				_progressWindow.HideReport();
				_progressWindow.RenameCloseButton(UIText.Get("Cancel"));
				_progressWindow.Owner = this;
				_progressWindow.Closing += on_progressWindowClosing;
				Misc.ShowModeless(_progressWindow);
				if (restoring)
				{
					_operationThread = new Thread(new ParameterizedThreadStart(restoreSettingsThread));
					_operationThread.Name = "RestoreSettings_" + _foundation.MacAddress;
				}
				else
				{
					_operationThread = new Thread(new ParameterizedThreadStart(backupSettingsThread));
					_operationThread.Name = "BackupSettings_" + _foundation.MacAddress;
				}
				// As a background thread it does not keep the process alive if the application
				// exits while it runs.
				_operationThread.IsBackground = true;
				_operationThread.Priority = ThreadPriority.Normal;
				_operationThread.Start(dlg.FileName);
				this.IsHitTestVisible = false;
			}
		}

		/// <summary>
		/// Marshals cleanup to the GUI thread. The Closing handler is detached before Close so that
		/// on_progressWindowClosing, which aborts _operationThread, does not run for this close.
		/// The UI is refreshed and the error shown only when err is set.
		/// </summary>
		private void completeOperationThread(CyvitixError err)
		{
			MiscUtils.DoInGuiThread(() => {
				_operationThread = null;
				_progressWindow.Closing -= on_progressWindowClosing;
				_progressWindow.Close();
				_progressWindow = null;
				if (_cursorToRestore != null)
				{
					this.Cursor = _cursorToRestore;
					_cursorToRestore = null;
				}
				if (err != null)
				{
					RefreshUI();
				}
				this.IsHitTestVisible = true;
				if (err != null)
					CyvitixMessageBox.Show(this, err, true);
			});
		}

		/// <summary>
		/// Reads the backup file and checks that the blade count matches the file. It pushes each
		/// holder to the blade at the same index, stopping at the first error, then sends the
		/// storage volume. Every return inside the try still runs the finally block.
		/// </summary>
		private void restoreSettingsThread(object param)
		{
			string fn = null;
			CyvitixError err = null;
			string foundationName = _foundation.Name;
			GenericEventHandler closeWindow = () =>
			{
				_closedByItself = true;
				Close();
			};
			try
			{
				fn = param as string;
				FoundationSettingsHolder foundationSettings = ObjectSerializer<FoundationSettingsHolder>.DeSerialize("FoundationSettingsHolder", fn);
				if (foundationSettings == null)
				{
					_log.WriteError("After deserialization FoundationSettingsHolder == null for {0}", foundationName);
					err = new CyvitixError("FailedToProcessRSeriesBackupFile", foundationName);
					return;
				}
				List<VideoServerSettingsHolder> serverSettingsHolders = foundationSettings.SettingHolders;
				if (serverSettingsHolders == null)
				{
					err = new CyvitixError("FailedToProcessRSeriesBackupFile", foundationName);
					return;
				}
				// Example: a device with 3 blades and a file holding 2 holders gives
				// BladesMismatchBackupFile with 3 and 2, and nothing is pushed.
				if (_foundation.Blades.Count != serverSettingsHolders.Count)
				{
					err = new CyvitixError("BladesMismatchBackupFile", _foundation.Blades.Count, serverSettingsHolders.Count);
					return;
				}
				for (int i = 0; i < serverSettingsHolders.Count; i++)
				{
					err = VideoServerSettingsHolder.PushSettingsHolderToVideoServer(serverSettingsHolders[i], _foundation.Blades[i]);
					if (err != null)
						return;
				}
				imposeStorage(foundationSettings.Allocations, foundationSettings.StorageCapacity, foundationSettings.RetentionDays);
			}
			catch (Exception ex)
			{
				if (ex is ThreadAbortException)
					err = new CyvitixError("OperationTimedOut");
				else
				{
					_log.WriteError("Exception in restoreSettingsThread for {0}: {1}", foundationName, ex.Message);
					err = new CyvitixError("ErrCameraSettingsWrite", foundationName);
					err.InnerErrorDescription = ex.Message;
				}
			}
			finally
			{
				// On success, each blade is rebooted silently from this worker thread, one after
				// another, and then the window is closed on the GUI thread.
				completeOperationThread(err);
				if (err == null)
				{
					foreach (UICamera blade in _foundation.Blades)
						rebootCameraSilently(blade);
					MiscUtils.DoInGuiThread(closeWindow);
				}
			}
		}

		/// <summary>
		/// A capacity of 0 or less from obtainStorage means the storage volume could not be read.
		/// Blade holders are then collected in blade order, the first null holder stops the loop,
		/// and the file is written only when every blade succeeded.
		/// </summary>
		private void backupSettingsThread(object param)
		{
			CyvitixError err = null;

			try
			{
				FoundationSettingsHolder foundationSettings = new FoundationSettingsHolder();
				foundationSettings.Allocations = new List<int>();
				int retentionDays = 0;
				foundationSettings.StorageCapacity = obtainStorage(foundationSettings.Allocations, ref retentionDays);
				if (foundationSettings.StorageCapacity <= 0)
					err = new CyvitixError("ErrCameraSettingsRead", _foundation.Name);
				else
				{
					foundationSettings.RetentionDays = retentionDays;
					foreach (UICamera blade in _foundation.Blades)
					{
						VideoServerSettingsHolder serverSettings = VideoServerSettingsHolder.MakeVideoServerSettingsHolder(blade);
						if (serverSettings == null)
						{
							err = new CyvitixError("ErrCameraSettingsRead", blade.Name);
							break;
						}
						foundationSettings.SettingHolders.Add(serverSettings);
					}
					if (err == null)
					{
						ObjectSerializer<FoundationSettingsHolder>.Serialize(foundationSettings, param as string);
					}
				}
			}
			catch (Exception ex)
			{
				if (ex is ThreadAbortException)
					err = new CyvitixError("OperationTimedOut");
				else
				{
					_log.WriteError("Exception in backupSettingsThread for {0}: {1}", _foundation.Name, ex.Message);
					err = new CyvitixError("ErrCameraSettingsRead", _foundation.Name);
					err.InnerErrorDescription = ex.Message;
				}
			}
			finally
			{
				completeOperationThread(err);
			}
		}

		/// <summary>
		/// Reads the volume list from AnyGoodBlade and uses only the first volume. It returns that
		/// volume's capacity, and 0 when any piece is missing. allocations gets one entry per
		/// sub-camera, blade by blade, so blades with 2 and 1 sub-cameras give 3 entries.
		/// </summary>
		private int obtainStorage(List<int> allocations, ref int retentionDays)
		{
			if (allocations != null)
			{
				UICamera blade = _foundation.AnyGoodBlade;
				if (blade != null)
				{
					CyvitixVideoStorageList list = PsiaSettingsProvider.Load(blade, "PSIA/CYVITIX/System/Storage/volumes", typeof(CyvitixVideoStorageList)) as CyvitixVideoStorageList;
					if (list != null)
					{
						var volumes = list.CyvitixVideoStorage;
						if (volumes != null && volumes.Length > 0)
						{
							CyvitixVideoStorage volume = volumes[0];
							if (volume.allocations != null && volume.allocations.CyvitixAllocation != null)
							{
								// key is "deviceId-channelId" and the value is the allocation
								SortedList<string, int> allocationsAlphabetical = new SortedList<string, int>();
								string channelPlusDeviceId;
								foreach (CyvitixAllocation allocation in volume.allocations.CyvitixAllocation)
								{
									// Example: deviceId "00:1A:2B:3C:4D:5E" with channel 2 gives
									// the key "001a2b3c4d5e-2". A repeated key keeps the last
									// amount.
									channelPlusDeviceId = allocation.deviceId.ToLower().Replace(":", "") + "-" + allocation.channelId;
									allocationsAlphabetical[channelPlusDeviceId] = allocation.amount;
								}
								// save allocations in the same order as blades in _foundation to avoid mismatch later
								foreach (UICamera b in _foundation.Blades)
								{
									foreach (UICamera subCamera in b.SubCameras)
									{
										int value;
										// The lookup matches only when b.MacAddress is written in
										// the same lower-case, colon-free form. A missing key
										// leaves value at 0, so the sub-camera still gets an
										// entry.
										allocationsAlphabetical.TryGetValue(b.MacAddress + "-" + subCamera.Channel.ToString(), out value);
										allocations.Add(value);
									}
								}
								retentionDays = volume.retentionDays;
								return volume.capacity;
							}
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Rebuilds volume 0 and sends it to AnyGoodBlade. The Specified flags make capacity and
		/// retentionDays part of the serialized request. Allocations are matched to sub-cameras by
		/// position, in the order obtainStorage used, and each is tagged with the blade's
		/// MacAddress.
		/// </summary>
		private void imposeStorage(List<int> allocations, int capacity, int retentionDays)
		{
			CyvitixVideoStorage volume = new CyvitixVideoStorage();
			volume.capacity = capacity;
			volume.retentionDays = retentionDays;
			volume.retentionDaysSpecified = volume.capacitySpecified = true;
			CyvitixAllocationList cyvitixAllocationList = new CyvitixAllocationList();
			cyvitixAllocationList.CyvitixAllocation = new CyvitixAllocation[allocations.Count];
			int k = 0;
			foreach (UICamera blade in _foundation.Blades)
			{
				foreach (UICamera subCamera in blade.SubCameras)
				{
					CyvitixAllocation cyvitixAllocation = new CyvitixAllocation();
					cyvitixAllocation.deviceId = blade.MacAddress;
					cyvitixAllocation.channelId = subCamera.Channel.ToString();
					// A device with more sub-cameras than saved allocations makes this index
					// throw, which restoreSettingsThread reports as ErrCameraSettingsWrite.
					cyvitixAllocation.amount = allocations[k];
					cyvitixAllocationList.CyvitixAllocation[k] = cyvitixAllocation;
					k++;
				}
			}
			volume.allocations = cyvitixAllocationList;
			PsiaSettingsProvider.Send(_foundation.AnyGoodBlade, "PSIA/CYVITIX/System/Storage/volumes/0", volume);
		}

		private void DefaultButton_Click(object sender, RoutedEventArgs e)
		{
			// After a Yes, every sub-camera is shown as rebooting with alarms off before the
			// worker thread starts. One manager is reopened on each blade in turn, and blades that
			// reset successfully are rebooted silently from the worker.
			if (CyvitixMessageBox.ShowQuestion(this, "DefaultSettingsQuestion") == MessageBoxResult.Yes)
			{
				CyvitixError err = null;
				foreach (UICamera blade in _foundation.Blades)
				{
					foreach (UICamera subCamera in blade.SubCameras)
					{
						subCamera.IsMonitoringAlarms = false;
						subCamera.PresentAsRebooting();
					}
				}
				InfoMessageWindow.ShowMessageOnTop(UIText.Get("OperationIsInProgress") + "...", null);
				MiscUtils.DoThread("RestoringSettingsToFactoryDefaults", 300000,
				() =>
				{
					CameraSettingsManager csm = new CameraSettingsManager();
					bool reboot;
					foreach (UICamera blade in _foundation.Blades)
					{
						csm.OpenCamera(blade);
						CyvitixError bladeErr;
						reboot = csm.ResetToDefault(out bladeErr);
						// A blade that reports an error or no reboot is shown as accessible
						// again, and the blades after it are still reset.
						if ((reboot == false) || bladeErr != null)
						{
							// Only the first blade error is kept for the final message.
							if (err == null)
								err = bladeErr;
							// Copied into a local so the GUI lambda refers to this blade and not
							// to the loop variable.
							UICamera failedBlade = blade;
							MiscUtils.DoInGuiThread(() =>
							{
								foreach (UICamera subCamera in failedBlade.SubCameras)
								{
									subCamera.Accessible = true;
									subCamera.IsMonitoringAlarms = true;
								}
							});
							continue;
						}
						rebootCameraSilently(blade);
					}
				},
				(ex) =>
				{
					// The window closes whether or not the reset succeeded. An exception from the
					// thread replaces any blade error in the message shown afterwards.
					InfoMessageWindow.CloseMessage();
					_closedByItself = true;
					Close();
					if (ex != null)
						err = new CyvitixError("ErrCameraSettingsDefault", _foundation.Name, ex.Message);
					if (err != null)
						CyvitixMessageBox.Show(this, err, true);
				}, ThreadPriority.BelowNormal);
			}
		}

		private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Every time the window is shown with a blade manager, the pages are re-initialised,
			// the lists on _settingsMgr are cleared, and the checked page is displayed again.
			if (e.NewValue is bool && ((bool)e.NewValue == true) && _settingsMgr != null)
			{
				xStorageSettings.Init();
				xTimeSettings.Init();
				_settingsMgr.ServerEmailRecipients = null;
				_settingsMgr.ServerNotificationServers = null;
				RefreshUI();
				if (StorageSettingsToggle.IsChecked == true)
					displayPage(xStorageSettings);
				else if (TimeSettingsToggle.IsChecked == true)
					displayPage(xTimeSettings);
				else if (FirmwareSettingsToggle.IsChecked == true)
					displayPage(xFirmwareSettings);
			}
		}

		private void StorageSettingsToggle_Checked(object sender, RoutedEventArgs e)
		{
			// The null test covers Checked firing before xStorageSettings has been assigned.
			if (xStorageSettings != null)
			{
				displayPage(xStorageSettings);
				SettingsControl.Hider.Visibility = Visibility.Hidden;
			}
		}

		private void TimeSettingsToggle_Checked(object sender, RoutedEventArgs e)
		{
			// Time can only be edited while every blade is logged in. Otherwise an error is shown
			// and the storage toggle is checked instead.
			foreach (UICamera blade in _foundation.Blades)
			{
				if (blade.IsLoggedIn == false)
				{
					CyvitixMessageBox.ShowErrorText(UIText.Get("SorryNotAllBladesConnected") + "\n\n" + UIText.Get("CannotEditTimeIfBladesDisconnected"));
					StorageSettingsToggle.IsChecked = true;
					return;
				}
			}
			displayPage(xTimeSettings);
		}

		private void FirmwareSettingsToggle_Checked(object sender, RoutedEventArgs e)
		{
			displayPage(xFirmwareSettings);
		}

		private void on_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (MiscUtils.IsSpecialKeySetPressed(e))
			{
				_sm.IsAdministratorOnCamera(_settingsMgr.Camera.ID);
			}
		}

		/// <summary>
		/// Collapses every other visible page and records the chosen page for the current blade. It
		/// then shows the Hider, the page and the Apply button.
		/// </summary>
		private void displayPage(UserControl goodPage, bool isChannelSpecific = false)
		{
			_log.WriteAction("Settings Click on Page: {0} for camera {1}", goodPage.Name, _settingsMgr.Camera.ID.ToStringShort());
			_currentPage = goodPage;

			foreach (UserControl page in _allPages)
			{
				if (page != null && page != _currentPage && page.Visibility == Visibility.Visible)
					page.Visibility = Visibility.Collapsed;
			}
			_cameraToCurrentPage[_settingsMgr.Camera] = _currentPage;
			SettingsControl.Hider.Visibility = Visibility.Visible;
			_currentPage.Visibility = Visibility.Visible;
			this.xApply.Visibility = Visibility.Visible;
		}

		private void on_CameraSettings_Closing(object sender, CancelEventArgs e)
		{
			if (_closedByButton == false)
			{
				if (_closedByItself)
					_log.WriteInfo("Settings Window closing");
				else
					_log.WriteAction("Window closed by x button");
			}
			// Detaching the static event keeps a closed window from validating pages. The pages
			// are then finished and live video resumed.
			SettingsControl.EventLeavingSettingsPage -= new GenericEventHandler<SettingsControl, bool>(on_EventLeavingSettingsPage);
			Visibility = Visibility.Hidden;
			xStorageSettings.Finish();
			xTimeSettings.Finish();
			EventBroadcaster.FireEventPauseLiveVideo(false);
		}

		public static int SelectedSubcameraIndex = -1;

		/// <summary>
		/// The leaving-page handler is detached during the switch, so pages hidden or shown here
		/// are not validated. The finally block re-attaches it even on an exception. Every
		/// SettingsControl in SettingsPages is rebound to the new manager.
		/// </summary>
		private void selectedCameraChanged(CameraSettingsManager settingsMgr)
		{
			SettingsControl.EventLeavingSettingsPage -= new GenericEventHandler<SettingsControl, bool>(on_EventLeavingSettingsPage);
			try
			{
				UICamera camera = settingsMgr.Camera;
				if (_subcameraWasSelectedAtLeastOnce == false && SelectedSubcameraIndex >= 0)
				{
					_subcameraWasSelectedAtLeastOnce = true;
					if (StorageSettingsToggle.IsChecked == true)
						StorageSettingsToggle_Checked(null, null);
				}
				_settingsMgr = settingsMgr;
				foreach (UIElement elem in SettingsPages.Children)
				{
					if (elem is SettingsControl)
						(elem as SettingsControl).SettingsManager = _settingsMgr;
				}
				if (_currentPage is SettingsControl)
					(_currentPage as SettingsControl).HandleCameraSelectionChanged();
			}
			finally
			{
				SettingsControl.EventLeavingSettingsPage += new GenericEventHandler<SettingsControl, bool>(on_EventLeavingSettingsPage);
			}
		}

		/// <summary>
		/// Acts only when a page becomes hidden. It validates when the leaving page is the recorded
		/// page and has no sub-pages, or is one of that page's sub-pages; the &amp;&amp; binds
		/// before the ||. On a validation message, the user is sent back to the page, or to its
		/// parent and then the sub-page.
		/// </summary>
		private void on_EventLeavingSettingsPage(SettingsControl page, bool isVisible)
		{
			if (_settingsMgr == null)
				return;
			if (isVisible == true)
				return;
			if ((_cameraToCurrentPage[_settingsMgr.Camera] is SettingsControl) == false)
				return;
			SettingsControl parentPage = _cameraToCurrentPage[_settingsMgr.Camera] as SettingsControl;
			if (page == parentPage && parentPage.SubPages.Count == 0 ||
					parentPage.SubPages.Contains(page))
			{
				string msg = parentPage.ValidateChanges();
				if (string.IsNullOrEmpty(msg) == false)
				{
					CyvitixMessageBox.ShowErrorText(this, msg);
					if (page == parentPage)
					{
						showPage(page);
					}
					else
					{
						showPage(parentPage);
						parentPage.ShowPage(page);
					}
				}
			}
		}

		/// <summary>
		/// Runs when the user closes the progress window. The worker thread is aborted, and its
		/// catch records OperationTimedOut. The cursor and input are restored here.
		/// </summary>
		private void on_progressWindowClosing(object sender, CancelEventArgs e)
		{
			if (_operationThread != null)
				_operationThread.Abort();
			_operationThread = null;
			if (_cursorToRestore != null)
			{
				this.Cursor = _cursorToRestore;
				_cursorToRestore = null;
			}
			this.IsHitTestVisible = true;
		}

		/// <summary>
		/// Writes the value into every blade manager under the given name and records the name once
		/// in the static CommonSettingsAlreadyChanged list.
		/// </summary>
		private void on_EventCommonSettingChanged(string name, string val)
		{
			foreach (CameraSettingsManager csm in _allSettingsManagers)
				csm[name] = val;
			if (CameraSettingsManager.CommonSettingsAlreadyChanged.Contains(name) == false)
				CameraSettingsManager.CommonSettingsAlreadyChanged.Add(name);
		}

		/// <summary>
		/// Selecting a blade opens that blade's own settings through
		/// CameraSettings.OpenCameraSettings, with this window as the second argument.
		/// </summary>
		private void on_xBlades_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListBoxItem item = xBlades.SelectedItem as ListBoxItem;
			if (item != null)
			{
				UICamera camera = item.Tag as UICamera;
				if (camera != null)
				{
					CameraSettings.OpenCameraSettings(camera, this, false);
				}
			}
		}

		/// <summary>
		/// Depends on the Grid-then-TextBlock layout from createCameraListBoxItem. The selected
		/// item gets the highlight brush and white text, and on_CameraItemUnselected reverses this
		/// to a transparent background and black text.
		/// </summary>
		private void on_CameraItemSelected(object sender, RoutedEventArgs e)
		{
			ListBoxItem tsi = sender as ListBoxItem;
			if (tsi != null)
			{
				Grid gr = tsi.Content as Grid;
				if (gr != null)
				{
					gr.Background = MiscUtils.OurHighlightBrush;
					TextBlock txt = gr.Children[0] as TextBlock;
					txt.Foreground = new SolidColorBrush(Colors.White);
				}
			}
		}

		private void on_CameraItemUnselected(object sender, RoutedEventArgs e)
		{
			ListBoxItem tsi = sender as ListBoxItem;
			if (tsi != null)
			{
				Grid gr = tsi.Content as Grid;
				if (gr != null)
				{
					gr.Background = new SolidColorBrush(Colors.Transparent);
					TextBlock txt = gr.Children[0] as TextBlock;
					txt.Foreground = new SolidColorBrush(Colors.Black);
				}
			}
		}
	}
}
