using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.ControlLib
{
    /// <summary>
    /// A button that lists the PTZ presets of Camera (Home and the named presets 2 to 8) and
    /// moves the camera to the one chosen. It is usable only for a camera supporting presets.
    /// </summary>
    public class GoToPtzPresetButton : ViqButton
    {
        private const int HOME_PRESET = 1;
        private const int LAST_PRESET = 8;
        private UICamera _camera;

        public GoToPtzPresetButton()
        {
            Content = "Presets";
            IsEnabled = false;
        }

        public UICamera Camera
        {
            get { return _camera; }
            set
            {
                _camera = value;
                IsEnabled = value != null && value.IsSupportingPtzPresets;
            }
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (_camera == null)
                return;
            ContextMenu menu = new ContextMenu { PlacementTarget = this };
            menu.Items.Add(presetItem(HOME_PRESET, "Home"));
            for (int presetId = HOME_PRESET + 1; presetId <= LAST_PRESET; presetId++)
            {
                ServerPtzPreset preset = DataManager.GetInstance().FindPtzPreset(_camera.ID, presetId);
                if (preset != null)
                    menu.Items.Add(presetItem(presetId, preset.name));
            }
            menu.IsOpen = true;
        }

        private MenuItem presetItem(int presetId, string name)
        {
            MenuItem item = new ViqMenuItem { Header = name };
            item.Click += (s, e) => WebServiceWrapper.GetInstance().PtzGoToPresetAsync(_camera, presetId);
            return item;
        }
    }
}
