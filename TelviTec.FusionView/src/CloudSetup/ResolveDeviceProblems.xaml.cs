/*
 * A control that lists the cameras needing attention in one of three modes (login, reconnect,
 * force login), starts the chosen operation and tracks which devices are still in progress.
 * Setting ResolveType shows the matching panels and rebuilds the list, and showing the control in
 * reconnect mode starts reconnects for the listed devices straight away. Each started device ID
 * goes into _processingDeviceIDs. Completion events, failures and closed dialogs all funnel into
 * operationWithDeviceCompleted. On the GUI thread it drops that ID, advances the progress window,
 * removes the device's rows and rebuilds the list. Once nothing is pending and, outside force
 * login, the list is empty, EventProblemsResolved is raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using TelviTec.FusionView.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.CloudSetup
{
	public partial class ResolveDeviceProblems : UserControl
	{
		#region Private attributes

		/// <summary>
		/// Shared application singletons; the manager events subscribed in the constructor are
		/// removed again in on_Closed.
		/// </summary>
		DataManager         _dm = DataManager.GetInstance();
		SecurityManager     _sm = SecurityManager.GetInstance();
		WebServiceWrapper   _wsw = WebServiceWrapper.GetInstance();
		Logger              _log = Logger.GetInstance();

		/// <summary>
		/// Rebuilt from the data manager on every list update; each problem parent device is
		/// followed by its channels.
		/// </summary>
		ObservableCollection<UICamera> _problemDevices = new ObservableCollection<UICamera>();
		/// <summary>
		/// Device IDs with an operation in flight; operationWithDeviceCompleted removes an entry
		/// and advances the progress bar once per removal.
		/// </summary>
		List<ServerViqID>              _processingDeviceIDs = new List<ServerViqID>();
		string                         _progressTitle = "";
		/// <summary>
		/// Set from the login dialog and cleared when the pending set empties; while it is empty in
		/// login mode, completion callbacks return early as if the login was cancelled.
		/// </summary>
		string                         _userName;
		eResolveType                   _resolveType;
		/// <summary>
		/// Created per batch of operations; reset to null when the window closes, or when reconnect
		/// mode finds nothing to do.
		/// </summary>
		ProgressWindow                 _progress;

		#endregion

		#region public events

		public event GenericEventHandler EventProblemsResolved;

		#endregion

		#region public constructor

		public ResolveDeviceProblems()
		{
			InitializeComponent();

			IsVisibleChanged += on_IsVisibleChanged;
			_sm.EventUserLoggedOnToCamera += operationWithDeviceCompleted;
			_dm.EventCameraWakingUpChanged += on_EventCameraWakingUpChanged;
		}
		#endregion

		#region public properties

		public eResolveType ResolveType
		{
			get { return _resolveType; }
			// The reconnect handler is detached before it may be attached again, so assigning the
			// same mode repeatedly leaves at most one subscription.
			set
			{
				_resolveType = value;
				_wsw.EventReconnectCamera -= on_EventReconnectCamera;

				// hide all the login controls first
				xLogin.Visibility = Visibility.Collapsed;
				xLoginPanel.Visibility = Visibility.Collapsed;
				xReconnectPanel.Visibility = Visibility.Collapsed;
				xForceLogin.Visibility = Visibility.Collapsed;
				xForceLoginPanel.Visibility = Visibility.Collapsed;
				xDevices.SelectionMode = SelectionMode.Extended;
				switch (value)
				{
					case eResolveType.eReconnect:
						xReconnectPanel.Visibility = Visibility.Visible;
						_wsw.EventReconnectCamera += on_EventReconnectCamera;
						// Reconnect starts by itself when the control becomes visible, so the
						// button row is collapsed.
						xButtonRow.Height = new System.Windows.GridLength(0);
						break;
					case eResolveType.eLogin:
						xLogin.Visibility = Visibility.Visible;
						xLoginPanel.Visibility = Visibility.Visible;
						// Use default multi select
						break;
					case eResolveType.eForceLogin:
						xForceLogin.Visibility = Visibility.Visible;
						xForceLoginPanel.Visibility = Visibility.Visible;
						// Force login works on a single device, so only one row can be selected.
						xDevices.SelectionMode = SelectionMode.Single;
						break;
				}

				// The list depends on the mode, so it is rebuilt with the new filter.
				updateDeviceListBox();
			}
		}

		public string ProgressTitle
		{
			get { return _progressTitle; }
			set { _progressTitle = value; }
		}

		public ObservableCollection<UICamera> ProblemDevices
		{
			get { return _problemDevices; }
		}
		#endregion

		#region continued init stuff (cause we can't call InitializeComponent() twice)

		/// <summary>
		/// Rebuilds the ListBoxItems from scratch and keeps the selection by remembering the tagged
		/// cameras by reference and reselecting matching items afterwards.
		/// </summary>
		private void updateDeviceListBox()
		{
			initProblemDevices();  // build the _problemDevices list.

			// first, save the selected items
			List<UICamera> selected = new List<UICamera>();
			foreach(ListBoxItem item in xDevices.SelectedItems)
			{
				UICamera device = item.Tag as UICamera;
				if(device != null)
					selected.Add(device);
			}

			// The selection has to be captured before this line, because clearing the items
			// discards it.
			xDevices.Items.Clear();

			foreach(UICamera device in _problemDevices)
			{
				var lbi = new ListBoxItem();
				lbi.Tag = device;
				lbi.Content = device.DeviceName;
				// Channels appear under their server but are dimmed and cannot be clicked or
				// selected.
				lbi.Opacity = device.IsChannel ? Constants.OpacityDisabled : 1.0;
				lbi.IsHitTestVisible = device.IsChannel ? false : true;
				xDevices.Items.Add(lbi);
			}

			// restore selected items
			foreach (ListBoxItem item in xDevices.Items)
			{
				if (selected.Contains(item.Tag as UICamera))
					item.IsSelected = true;
			}

		}

		/// <summary>
		/// Only parent devices are tested; a qualifying video server pulls its channels in right
		/// behind it, e.g. a server with two channels gives server, channel 1, channel 2. Channel
		/// IDs that FindCamera cannot resolve are skipped.
		/// </summary>
		private void initProblemDevices()
		{
			_problemDevices.Clear();
			foreach(UICamera device in _dm.AllCameras)
			{
				if (device.IsChannel)
					continue;

				if (isProblemDevice(device))
				{
					_problemDevices.Add(device);
					if (device.IsVideoServer)
					{
						for (int i = 0; i < device.NumChannels; ++i)
						{
							UICamera channel = _dm.FindCamera(device.ChannelIDs[i]);
							if (channel != null)
								_problemDevices.Add(channel);
						}
					}
				}
			}
		}

		/// <summary>
		/// Login mode: the login failed, or the user is logged in without administrator rights.
		/// Reconnect mode: disconnected and not busy. Force login mode: busy. Anything else is not
		/// a problem.
		/// </summary>
		private bool isProblemDevice(UICamera device)
		{
			switch (_resolveType)
			{
				case eResolveType.eLogin:
					if (device.HasLoginFailed || (device.IsLoggedIn && !_sm.IsAdministratorOnCamera(device.ID)))
						return true;
					break;
				case eResolveType.eReconnect:
					if (device.IsDisconnected && !device.IsBusy)
						return true;
					break;
				case eResolveType.eForceLogin:
					if (device.IsBusy)
						return true;
					break;
			}

			return false;
		}

		private void allProblemsResolved()
		{
			// tell anyone who is listening that we're done
			EventsHelper.Fire(EventProblemsResolved);
		}
		#endregion

		#region internal utilities

		/// <summary>
		/// Runs the login on a background thread. A false return from StartGoodMorningCamera, or an
		/// exception reported to the completion callback, counts as done immediately; otherwise
		/// completion arrives through EventUserLoggedOnToCamera or the waking-up event.
		/// </summary>
		private void loginToCamera(ServerViqID deviceId, string userName, string password)
		{
			MiscUtils.DoThread("LoginToCamera_" + deviceId.ToStringShort(), 100000,
				// do on a thread
				() =>
				{
					if (!_sm.StartGoodMorningCamera(deviceId, userName, password, true))
					{
						_log.Write("!@! StartGoodMorningCamera {0} returned false", deviceId.ToStringShort());
						operationWithDeviceCompleted(deviceId);
					}
				},
				// on completion - presumably an error occurred if this is called.
				(ex) =>
				{
					if (ex != null)
						operationWithDeviceCompleted(deviceId);
				},
				System.Threading.ThreadPriority.BelowNormal
				);
		}

		/// <summary>
		/// A fresh window per batch, owned by the hosting window; its Closed handler clears
		/// _progress so a closed window is not reused.
		/// </summary>
		private void prepareProgressWindow()
		{
			_progress = new ProgressWindow();
			_progress.IsCloseButtonVisible = true;
			_progress.AutoClose = true;
			_progress.IsCancellable = true;
			_progress.Owner = Window.GetWindow(this);
			if (!String.IsNullOrEmpty(ProgressTitle))
				_progress.Title = ProgressTitle;
			_progress.Closed += on_ProgressClosed;
		}
		#endregion

		#region event handlers

		/// <summary>
		/// Selected parent devices are marked pending before the dialog opens, skipping any whose
		/// parent ID is already pending; if the dialog is cancelled they are unmarked again.
		/// </summary>
		void on_Login(object sender, RoutedEventArgs e)
		{
			List<UICamera> devicesToLoginTo = new List<UICamera>();
			foreach(ListBoxItem item in xDevices.SelectedItems)
			{
				UICamera device = item.Tag as UICamera;
				if (!device.IsChannel && device != null && !_processingDeviceIDs.Contains(device.ParentID))
				{
					_processingDeviceIDs.Add(device.ParentID);
					devicesToLoginTo.Add(device);
				}
			}

			{ // prompt for password and user name
				LoginToCamera dlg = new LoginToCamera(devicesToLoginTo, false);
				if (Misc.ShowModalDialog(dlg, Window.GetWindow(this)) == true)
				{
					prepareProgressWindow();
					// The maximum is the whole pending count, so entries still open from an
					// earlier batch are included.
					_progress.ProgressMaximum = _processingDeviceIDs.Count;
					Misc.ShowModeless(_progress);

					// Kept in a field so that completion callbacks can tell a login is under way.
					_userName = dlg.UserName;
					string password = dlg.Password;

					foreach (UICamera device in devicesToLoginTo)
					{
						_log.Write("!@! devicesToLoginTo: {0}", device.ID.ToStringShort());
						loginToCamera(device.ID, _userName, password);
					}
				}
				else
				{
					foreach (UICamera device in devicesToLoginTo)
						_processingDeviceIDs.Remove(device.ParentID);
				}
			}
		}

		/// <summary>
		/// For a pending device, waking up having finished, or the device having vanished, counts
		/// as completion.
		/// </summary>
		private void on_EventCameraWakingUpChanged(ServerViqID deviceId)
		{
			if (_processingDeviceIDs.Contains(deviceId))
			{
				UICamera device = _dm.FindCamera(deviceId);
				if (device == null || !_dm.IsCameraWakingUp(device))
				{
					// it's no longer waking up.  We're done
					operationWithDeviceCompleted(deviceId);
				}
			}
		}

		/// <summary>
		/// Any reconnect result for a pending device, error or not, finishes it.
		/// </summary>
		private void on_EventReconnectCamera(UICamera device, CyvitixError error)
		{
			if (device != null && _processingDeviceIDs.Contains(device.ID))
			{
				operationWithDeviceCompleted(device.ID);
			}
		}

		/// <summary>
		/// Can be called from worker threads, so the work is marshalled to the GUI thread. Removal
		/// and the progress step happen only for a pending ID, so duplicate notifications advance
		/// progress once. Example: two pending; the first completes, giving 1/2 and a rebuilt list;
		/// the second gives 2/2, clears _userName and, if the list is now empty, raises
		/// EventProblemsResolved.
		/// </summary>
		private void operationWithDeviceCompleted(ServerViqID deviceId)
		{
			_log.Write("!@! operationWithDeviceCompleted {0}. Called from {1}", deviceId.ToStringShort(), Util.GetCallStack(6));

			MiscUtils.DoInGuiThread(() => // wait so the login response paramaters can be updated.
			{
				// did we cancel while logging in?
				if (this._resolveType == eResolveType.eLogin && string.IsNullOrEmpty(this._userName))
					return;

				if (_processingDeviceIDs.Contains(deviceId))
				{
					_processingDeviceIDs.Remove(deviceId);
					if (_progress != null)
						_progress.ProgressValue++;

					// Iterates backwards so removing an item does not skip the next one.
					for (int i = xDevices.Items.Count - 1; i >= 0; --i)
					{
						ListBoxItem item = xDevices.Items[i] as ListBoxItem;
						UICamera device = item.Tag as UICamera;
						if (device.ParentID == deviceId)
							xDevices.Items.Remove(item);
					}
				}

				// The list is rebuilt even for IDs that were not pending, so it reflects the
				// devices' current state.
				updateDeviceListBox();
				if (_processingDeviceIDs.Count == 0)
				{
					_userName = "";
					// close the dialog if there is nothing left on multiple login.
					// ForceLogin works a bit differently.  It only deals with one camera at a time.
					if (_resolveType != eResolveType.eForceLogin && xDevices.Items.Count == 0)
						allProblemsResolved();
				}
			});
		}

		/// <summary>
		/// Replaces the pending set with the selected device's parent ID and opens the review
		/// dialog; completion is handled when that dialog closes.
		/// </summary>
		private void on_ForceLogin(object sender, RoutedEventArgs e)
		{
			UICamera device = null;
			ListBoxItem item = xDevices.SelectedItem as ListBoxItem;
			if (item != null)
				device = item.Tag as UICamera;

			if (device != null)
			{
				_processingDeviceIDs.Clear();
				_processingDeviceIDs.Add(device.ParentID);
				ReviewCameraConnections dlg = new ReviewCameraConnections(device, true);
				dlg.Closed += on_forceLoginDlgClosed;
				dlg.IsActivatedFromAnotherProcess = false;
				// want to make sure this is on top and users cannot change context.
				Misc.ShowQuasiModal(dlg);
			}
		}

		/// <summary>
		/// Closing the dialog completes the pending device, which rebuilds the list from the busy
		/// flags; if no rows remain, the problems are reported as resolved.
		/// </summary>
		private void on_forceLoginDlgClosed(object sender, EventArgs e)
		{
			// no point to continue on if we're no longer doing forceLogin
			if (_resolveType != eResolveType.eForceLogin)
				return;

			if (_processingDeviceIDs.Count > 0)
				operationWithDeviceCompleted(_processingDeviceIDs[0]);  // this fixes CVI-4345 (Disconnected camera fails to be listed as a problem)

			if (xDevices.Items.Count == 0)
				allProblemsResolved();
		}

		/// <summary>
		/// Hiding the control closes any progress window. Showing it rebuilds the list and, in
		/// reconnect mode, counts each listed parent device and starts an asynchronous reconnect
		/// for those not already pending.
		/// </summary>
		private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!this.IsVisible)
			{
				if(_progress != null)
					_progress.Close();
				return;
			}
			updateDeviceListBox();

			if (_resolveType != eResolveType.eReconnect)
				return;

			prepareProgressWindow();
			foreach (UICamera device in _problemDevices)
			{
				if (device.IsChannel)
					continue;

				_progress.ProgressMaximum += 1;
				if (device != null && !_processingDeviceIDs.Contains(device.ParentID))
				{
					_processingDeviceIDs.Add(device.ParentID);
					_sm.ReconnectCameraAsync(device);
				}
			}

			// present the progress window only if we have things to work on.
			MiscUtils.DoAfterMilliseconds(100, () =>
				{
					if (_progress.ProgressMaximum > 0)
						Misc.ShowModeless(_progress);
					else
						_progress = null;
				});
		}

		void on_ProgressClosed(object sender, EventArgs e)
		{
			// The handler is detached and the field cleared, so later operations create a new
			// window.
			_progress.Closed -= on_ProgressClosed;
			_progress = null;
		}

		private void on_Closed(object sender, EventArgs e)
		{
			_sm.EventUserLoggedOnToCamera -= operationWithDeviceCompleted;
			_dm.EventCameraWakingUpChanged -= on_EventCameraWakingUpChanged;
		}
		/// <summary>
		/// The action buttons are enabled only while the control is visible and at least one row is
		/// selected.
		/// </summary>
		private void on_DeviceSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			Misc.Enable(xActionButtons, false);
			if (IsVisible)
			{
				if (xDevices.SelectedItems.Count > 0)
					Misc.Enable(xActionButtons, true);
			}
		}
		#endregion
	}
}
