/*
 * A settings page that holds an encoder sub-page and a PTZ sub-page, each selected by its own
 * toggle, and passes the settings manager and each lifecycle call on to both. The PTZ toggle is
 * enabled only when the "PTZ.Enabled" setting reads "true" and the current camera is not an IP
 * camera. The encoder page's cbPtz check box is set to match, and that page's PTZ state event also
 * enables or disables the toggle. Becoming visible reruns the camera-selection handling.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
	public partial class EncoderFrame : SettingsControl
	{
		public EncoderFrame()
		{
			InitializeComponent();
			Background = Brushes.Transparent;
			// Keeps the PTZ toggle enabled or disabled in step with the encoder page's PTZ state.
			xEncoderSettings.EventPtzStateChanged += new GenericEventHandler<bool>(on_PtzStateChanged);
			IsVisibleChanged += new DependencyPropertyChangedEventHandler(on_IsVisibleChanged);
			_subPages.Add(xEncoderSettings);
			_subPages.Add(xPtzSettings);
		}

		public override CameraSettingsManager SettingsManager
		{
			set
			{
				base.SettingsManager = value;
				xEncoderSettings.SettingsManager = value;
				xPtzSettings.SettingsManager = value;
			}
		}

		public override void Init()
		{
			xEncoderSettings.Init();
			xPtzSettings.Init();
		}

		public override void Finish()
		{
			xEncoderSettings.EventPtzStateChanged -= new GenericEventHandler<bool>(on_PtzStateChanged);
			xEncoderSettings.Finish();
			xPtzSettings.Finish();
		}

		public override string ValidateChanges()
		{
			string err = xEncoderSettings.ValidateChanges();
			// Validation stops at the first page with an error and checks its toggle so that page
			// is shown; an encoder error means the PTZ page is not validated.
			if (err != "")
			{
				xBasicsToggle.IsChecked = true;
				return err;
			}

			err = xPtzSettings.ValidateChanges();
			if (err != "")
			{
				xPtzToggle.IsChecked = true;
				return err;
			}

			return "";
		}

		public override void ApplyChanges()
		{
			xEncoderSettings.ApplyChanges();
			xPtzSettings.ApplyChanges();
		}

		public override void HandleCameraSelectionChanged()
		{
			base.HandleCameraSelectionChanged();
			xEncoderSettings.RefreshUI();
			xPtzSettings.RefreshUI();
			// The setting must be exactly the string "true" and the camera must not be an IP
			// camera.
			bool ptz = _settingsMgr["PTZ.Enabled"] == "true" && _currentCamera.IsIpCamera != true;
			Misc.Enable(xPtzToggle, ptz);
			// RefreshedInternally is raised only while cbPtz is set from code, then lowered at
			// once.
			xEncoderSettings.RefreshedInternally = true;
			xEncoderSettings.cbPtz.IsChecked = ptz;
			xEncoderSettings.RefreshedInternally = false;
		}

		public override void RefreshUI()
		{
			bool on = _settingsMgr["PTZ.Enabled"] == "true";
			// An IP camera gets the IP camera caption on the basics toggle, and PTZ is forced off.
			if (_currentCamera.IsIpCamera == true)
			{
				xBasicsToggle.Content = xIpCameraText.Text;
				on = false;
			}
			// With PTZ off, the basics toggle is checked instead of the PTZ one.
			if (on == false)
			{
				xPtzToggle.IsChecked = false;
				xBasicsToggle.IsChecked = true;
			}
			Misc.Enable(xPtzToggle, on);
			xEncoderSettings.RefreshedInternally = true;
			xEncoderSettings.cbPtz.IsChecked = on;
			xEncoderSettings.RefreshedInternally = false;
			xEncoderSettings.RefreshUI();
			xPtzSettings.RefreshUI();
		}

		public override void ShowPage(SettingsControl page)
		{
			_log.WriteVerbose("@@@ EncoderFrame.ShowPage {0}.", page.Name);
			// Any other page leaves both toggles unchanged.
			if (page == xEncoderSettings)
			{
				xBasicsToggle.IsChecked = true;
			}
			else if (page == xPtzSettings)
			{
				xPtzToggle.IsChecked = true;
			}
		}

		private void on_PtzStateChanged(bool on)
		{
			Misc.Enable(xPtzToggle, on);
		}

		private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Does nothing unless Config.Alive is true.
			if (IsVisible == true && Config.Alive == true)
			{
				HandleCameraSelectionChanged();
			}
		}
	}
}
