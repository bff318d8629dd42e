/*
 * Settings panel for basic camera image options: video standard, on-screen title text and
 * location, imager preset and a firmware version display. The constructor tags controls with
 * setting names, and RefreshUI loads stored values from _settingsMgr into the radio buttons and
 * title fields. Event handlers write user choices back one setting at a time through
 * setOneParameter. ApplyChanges compares the standard against its first loaded value to flag a
 * reboot.
 */
using System;
using System.Windows;
using TelviTec.FusionView.Utilities;
using System.Windows.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.ControlLib;

namespace TelviTec.FusionView.Controls
{
    public partial class CameraImageBasics : SettingsControl
    {
        protected override Panel ControlsRoot { get { return LayoutRoot; } }

        /// <summary>
        /// setTitle cuts longer titles to this many characters before writing them.
        /// </summary>
        const int MAX_TEXT_SIZE = 25;

        /// <summary>
        /// Last title written or loaded, so setTitle can skip writing a title that hasn't changed.
        /// </summary>
        string _titleOnCamera = "";

        /// <summary>
        /// Stored values of the standard setting. RefreshUI shows PAL for any value other than "1".
        /// </summary>
        const string STANDARD_NTSC = "1";
        const string STANDARD_PAL = "2";

        /// <summary>
        /// Filled only on the first RefreshUI, so ApplyChanges can spot a standard changed during
        /// this session.
        /// </summary>
        string _originalTvSystem;

        const int PRESET_INDEX_NORMAL = 0;
        const int PRESET_INDEX_INDOOR = 1;
        const int PRESET_INDEX_OUTDOOR = 2;
        const int PRESET_INDEX_FLUORESCENT = 3;
        const int PRESET_INDEX_CUSTOM = 4;
        /// <summary>
        /// Highest preset index that on_PresetChanged forwards. A larger selected index is logged
        /// and not stored.
        /// </summary>
        const int PRESET_INDEX_MAX = 3;

        const int TITLE_LOCATION_INDEX_TOPLEFT = 0;
        const int TITLE_LOCATION_INDEX_TOPRIGHT = 1;
        const int TITLE_LOCATION_INDEX_BOTTOMLEFT = 2;
        const int TITLE_LOCATION_INDEX_BOTTOMRIGHT = 3;
        const int TITLE_LOCATION_INDEX_MAX = 3;

        public CameraImageBasics()
        {
            InitializeComponent();
            rbNTSC.Tag = "Video.Pixim.Basic.Standard";
            rbPAL.Tag = "!Video.Pixim.Basic.Standard";

            comboTitleLocation.Tag = "Video.Pixim.Basic.CameraTitle.Location";
            comboPresets.Tag = "Video.Pixim.Basic.Presets";
            xPiximVersion.Tag = "Video.Pixim.Basic.Firmware.Version";

            _pageName = UIText.Get("VideoPage");

            _initialized = true;
        }

        public override void Init()
        {
            base.Init();
            SettingNames.Add("Video.Pixim.Basic.CameraTitle.Text");
        }

        public override void RefreshUI()
        {
            base.RefreshUI();

            // Later refreshes keep the first value, so a change already written to the settings
            // still counts as a change.
            if (_originalTvSystem == null)
                _originalTvSystem = _settingsMgr["Video.Pixim.Basic.Standard"];

            if (_settingsMgr["Video.Pixim.Basic.Standard"] == STANDARD_NTSC)
                rbNTSC.IsChecked = true;
            else
                rbPAL.IsChecked = true;

            // Checked when the stored title is non-empty. A null or empty title leaves it
            // unchecked.
            cbEnableTitle.IsChecked = !string.IsNullOrEmpty(_settingsMgr["Video.Pixim.Basic.CameraTitle.Text"]);

            _titleOnCamera = tbTitle.Text = Util.Good(_settingsMgr["Video.Pixim.Basic.CameraTitle.Text"]);
        }

        public override void ApplyChanges()
        {
            // For example, if the original was "1" (NTSC) and the user picked PAL, the setting is
            // now "2", so the mismatch raises the reboot flag.
            if (_originalTvSystem != null && _originalTvSystem != _settingsMgr["Video.Pixim.Basic.Standard"])
                CameraSettingsManager.UserChangesRequireReboot = true;
        }

        private void on_StandardChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable. Only true gives "1", and false or null gives "2".
            setOneParameter("Video.Pixim.Basic.Standard", (rbNTSC.IsChecked == true) ? STANDARD_NTSC : STANDARD_PAL);
        }

        private void on_TitleLocationChanged(object sender, SelectionChangedEventArgs args)
        {
            // The index is sent as its decimal string, e.g. bottom-right sends "3".
            if (comboTitleLocation.SelectedIndex <= TITLE_LOCATION_INDEX_MAX)
                setOneParameter("Video.Pixim.Basic.CameraTitle.Location", comboTitleLocation.SelectedIndex.ToString());
            else
                Logger.Fail("Invalid title location");
        }

        private void on_PresetChanged(object sender, SelectionChangedEventArgs args)
        {
            if (comboPresets.SelectedIndex <= PRESET_INDEX_MAX)
                setOneParameter("Video.Pixim.Basic.Presets", comboPresets.SelectedIndex.ToString());
            else
                Logger.Fail("Invalid imager preset value");
        }

        private void on_CameraTitleEnabled(object sender, RoutedEventArgs args)
        {
            // An indeterminate (null) checkbox is treated as unchecked and clears the title.
            if (cbEnableTitle.IsChecked == false || cbEnableTitle.IsChecked == null)
                setTitle(string.Empty);
            else
                setTitle(tbTitle.Text);
        }

        private void setTitle(string title)
        {
            // For example, a 30-character title keeps only its first 25 characters.
            if (title.Length > MAX_TEXT_SIZE)
            {
                title = title.Substring(0, MAX_TEXT_SIZE);
            }

            if (title != _titleOnCamera)
            {
                setOneParameter("Video.Pixim.Basic.CameraTitle.Text", title);
                _titleOnCamera = title;
            }
        }

        private void on_tbTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each edit passes through setTitle, so truncation and the unchanged-title check apply
            // on every keystroke.
            setTitle(tbTitle.Text);
        }
    }
}
