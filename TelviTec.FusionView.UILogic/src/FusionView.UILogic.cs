using System.ComponentModel;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
	/// <summary>
	/// Container class for the Maintenance Connection Info sub-page (Discovery, etc.) data.
	/// </summary>
	public class MaintenanceConnectionInfo : MaintenancePageData
	{
		private MaintenanceBasicNetworkSettings _settings;

		/// <summary>
		/// Used only by Clone, which assigns the camera and settings itself. This path only sets up
		/// the logger.
		/// </summary>
		private MaintenanceConnectionInfo()
		{
			_log = Logger.GetInstance();
		}

		/// <summary>
		/// Creates an instance of a MaintenanceConnectionInfo class.
		/// </summary>
		/// <param name="camera">The UI Camera object for this window.</param>
		public MaintenanceConnectionInfo(UICamera camera) :
			base(camera)
		{
			// creates basic network settings
			_settings = new MaintenanceBasicNetworkSettings(camera);

			_camera.PropertyChanged += new PropertyChangedEventHandler(on_CameraPropertyChanged);
			_settings.PropertyChanged += new PropertyChangedEventHandler(on_SettingsPropertyChanged);

			// Raise the camera-backed values once so bindings created before construction pick up
			// the current state.
			NotifyCameraPropertiesChanged();
			// The fetch starts only after the handler is attached, so results that arrive as
			// change events are forwarded to the page.
			_settings.GetSettings();
		}

		/// <summary>
		/// Creates an instance of a MaintenanceConnectionInfo class with passed-in network settings.
		/// </summary>
		/// <param name="camera">The UI Camera object for this window.</param>
		/// <param name="settings">A pre-fetched &amp; configured network settings object.</param>
		public MaintenanceConnectionInfo(UICamera camera, MaintenanceBasicNetworkSettings settings) :
			base(camera)
		{
			// The caller's object is used as is, not copied, and no fetch is started. It is
			// assumed to already hold data.
			_settings = settings;

			_camera.PropertyChanged += new PropertyChangedEventHandler(on_CameraPropertyChanged);
			_settings.PropertyChanged += new PropertyChangedEventHandler(on_SettingsPropertyChanged);

			NotifyCameraPropertiesChanged();
		}

		/// <summary>
		/// Produces a copy of the Connection Information object.
		/// </summary>
		public MaintenanceConnectionInfo Clone()
		{
			// The copy shares the camera but owns a cloned settings object. The private
			// constructor subscribes to nothing, so the copy raises no change notifications of its
			// own.
			var newInfo = new MaintenanceConnectionInfo() { _camera = _camera, _settings = _settings.Clone() };
			return newInfo;
		}

		/// <summary>
		/// Updates the internal Basic Network Settings cache with an externally provided copy.
		/// </summary>
		public void UpdateSettings(MaintenanceBasicNetworkSettings settings)
		{
			// Detach the old settings from their own sources and from this page before replacing
			// them, so the discarded object can no longer raise notifications into this page.
			_settings.Unsubscribe();
			_settings.PropertyChanged -= new PropertyChangedEventHandler(on_SettingsPropertyChanged);

			// A private copy is kept so later edits to the caller's object do not reach this page
			// without another call here.
			_settings = settings.Clone();

			_settings.PropertyChanged += new PropertyChangedEventHandler(on_SettingsPropertyChanged);

			// Every settings-backed property is announced at once, because the new copy may differ
			// in any field and no individual change events will fire for the swap itself.
			notifySettingsPropertiesChanged();
		}

		/// <summary>
		/// Gets the Basic Network Settings object.
		/// </summary>
		public MaintenanceBasicNetworkSettings Settings
		{
			get { return _settings; }
		}

		#region Exposed Data - General (Read-Only)

		/// <summary>The current assigned IP address.</summary>
		public string ExternalIPAddress
		{
			get { return _camera.IPAddress; }
		}

		/// <summary>The current assigned IP address as a sortable int..</summary>
		public uint SortableExternalIPAddress
		{
			get { return _camera.SortableIpAddress; }
		}

		/// <summary>The camera's Control Port Number.</summary>
		/// <remarks>Not used for Foundation.</remarks>
		public string ExternalControlPort
		{
			// Foundation cameras show an empty string. Other cameras show "-" when the control
			// port is 0, otherwise the number.
			get { return (_camera.IsFoundation) ? "" : ((_camera.ControlPort == 0) ? "-" : _camera.ControlPort.ToString()); }
		}

		/// <summary>The external (http) web port.</summary>
		public int ExternalWebPort
		{
			get { return _camera.WebPort; }
		}

		/// <summary>The external RTSP control port.</summary>
		public int ExternalRtspPort
		{
			get { return _camera.RtspPort; }
		}

		/// <summary>The external audio input port.</summary>
		/// <remarks>Not used for Foundation.</remarks>
		public string ExternalAudioPort
		{
			// Foundation cameras show an empty string. Other cameras show "-" when no audio port
			// is used.
			get { return (_camera.IsFoundation) ? "" : _camera.UsesAudioPort ? _camera.AudioOutputPort.ToString() : ("-"); }
		}

		/// <summary>The current streaming protocol.</summary>
		/// <remarks>Not used for Foundation</remarks>
		public string StreamingProtocol
		{
			get { return (_camera.IsFoundation) ? "" : _camera.StreamingProtocol; }
		}

		/// <summary>The current assigned state property.</summary>
		public string DeviceState
		{
			get { return _camera.StateText; }
		}
		#endregion

		#region Exposed Data - Settings

		/// <summary>The IP address reported by the camera's settings.</summary>
		/// <remarks>Not used for Foundation.</remarks>
		public string InternalIPAddress
		{
			get { return (_camera.IsFoundation) ? "" : _settings.IPAddress; }
		}

		/// <summary>The IP address reported by the camera's settings as a sortable int..</summary>
		public uint SortableInternalIPAddress
		{
			// Unlike InternalIPAddress, this value is not blanked for Foundation cameras, so
			// sorting still uses the reported address.
			get { return UIHttp.IpAddressToBinary(_settings.IPAddress); }
		}

		/// <summary>The Control Port Number reported by the camera's settings.</summary>
		/// <remarks>Not used for Foundation.</remarks>
		public string InternalControlPort
		{
			get { return (_camera.IsFoundation) ? "" : _settings.ControlPort; }
		}

		/// <summary>The (http) web port reported by the camera's settings.</summary>
		/// <remarks>Not used for Foundation.</remarks>
		public string InternalWebPort
		{
			get { return (_camera.IsFoundation) ? "" : _settings.WebPort; }
		}

		/// <summary>The RTSP control port reported by the camera's settings.</summary>
		/// <remarks>Not used for Foundation.</remarks>
		public string InternalRtspPort
		{
			get { return (_camera.IsFoundation) ? "" : _settings.RtspPort; }
		}

		/// <summary>The audio port reported by the camera's settings.</summary>
		/// <remarks>Not used for Foundation.</remarks>
		public string InternalAudioPort
		{
			get { return (_camera.IsFoundation) ? "" : _settings.AudioPort; }
		}

		/// <summary>Whether or not the camera uses HTTPS or HTTP.</summary>
		public string HttpsEnabled
		{
			get { return _settings.HttpsEnabled; }
		}

		/// <summary>Whether the settings can be modified.</summary>
		public string CanModifySettings
		{
			get { return _settings.CanModify; }
		}
		#endregion

		/// <summary>
		/// Called by the window to dispose of the page's resources.
		/// </summary>
		public override void Unsubscribe()
		{
			// The settings object stops its own work first. The handlers are then removed so that
			// nothing arriving during teardown is forwarded.
			_settings.Unsubscribe();

			base.Unsubscribe();

			// Removal works with a new delegate instance because delegates to the same method on
			// the same target compare equal.
			_camera.PropertyChanged -= new PropertyChangedEventHandler(on_CameraPropertyChanged);
			_settings.PropertyChanged -= new PropertyChangedEventHandler(on_SettingsPropertyChanged);
		}

		/// <summary>
		/// Called by the window to trigger fetching of Settings-specific data.
		/// </summary>
		public override void GetSettings()
		{
			_settings.GetSettings();
		}

		/// <summary>
		/// Called by the window to initiate notifications that our camera-based data have changed.
		/// </summary>
		public void NotifyCameraPropertiesChanged()
		{
			// DeviceName and DeviceID are raised here, but neither property is declared in this
			// class.
			NotifyPropertyChanged("DeviceName");
			NotifyPropertyChanged("DeviceID");
			NotifyPropertyChanged("ExternalIPAddress");
			NotifyPropertyChanged("ExternalWebPort");
			NotifyPropertyChanged("ExternalRtspPort");
			NotifyPropertyChanged("ExternalAudioPort");
			NotifyPropertyChanged("StreamingProtocol");
		}

		/// <summary>
		/// Camera property names are mapped to this page's names. For example, "Name" becomes
		/// "DeviceName" and "StateText" becomes "DeviceState". Names not listed here are ignored.
		/// </summary>
		private void on_CameraPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Name":
					NotifyPropertyChanged("DeviceName");
					break;

				case "IPAddress":
					NotifyPropertyChanged("ExternalIPAddress");
					break;

				case "ControlPort":
					NotifyPropertyChanged("ExternalControlPort");
					break;

				case "WebPort":
					NotifyPropertyChanged("ExternalWebPort");
					break;

				case "RtspPort":
					NotifyPropertyChanged("ExternalRtspPort");
					break;

				case "AudioOutputPort":
					NotifyPropertyChanged("ExternalAudioPort");
					break;

				case "StreamingProtocol":
					NotifyPropertyChanged("StreamingProtocol");
					break;

				case "StateText":
					NotifyPropertyChanged("DeviceState");
					break;
			}
		}

		/// <summary>
		/// Initiates notifications that the settings data have changed.
		/// </summary>
		private void notifySettingsPropertiesChanged()
		{
			NotifyPropertyChanged("InternalIPAddress");
			NotifyPropertyChanged("InternalControlPort");
			NotifyPropertyChanged("InternalWebPort");
			NotifyPropertyChanged("InternalRtspPort");
			NotifyPropertyChanged("InternalAudioPort");
			NotifyPropertyChanged("HttpsEnabled");
			NotifyPropertyChanged("WebPort");
			NotifyPropertyChanged("CanModifySettings");
		}

		/// <summary>
		/// Settings names are mapped to their "Internal" counterparts. Unlisted names are ignored.
		/// </summary>
		private void on_SettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "IPAddress":
					NotifyPropertyChanged("InternalIPAddress");
					break;

				case "ControlPort":
					NotifyPropertyChanged("InternalControlPort");
					break;

				case "WebPort":
					NotifyPropertyChanged("InternalWebPort");
					break;

				case "RtspPort":
					NotifyPropertyChanged("InternalRtspPort");
					break;

				case "AudioPort":
					NotifyPropertyChanged("InternalAudioPort");
					break;

				// A change to HTTPS also raises "WebPort", since the shown web port may depend on
				// the protocol.
				case "HttpsEnabled":
					NotifyPropertyChanged("HttpsEnabled");
					NotifyPropertyChanged("WebPort");
					break;

				case "CanModify":
					NotifyPropertyChanged("CanModifySettings");
					break;
			}
		}
	}
}
