/*
 * Runs the audio settings page for a camera, in one of two layouts. Ordinary cameras get enable
 * boxes and one input and one output gain slider. Video servers get master enable boxes, two input
 * and two output gain sliders, and a 4x4 matrix of checkboxes that routes audio per channel
 * camera. The SettingsManager setter picks the layout and, for video servers, fills the channel
 * list and adds suffixed setting names; RefreshUI then loads the stored values into the controls.
 * Event handlers write changes back through _settingsMgr or setOneParameter. Showing the page
 * starts the shared video player and listening; hiding it stops both.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using Res = TelviTec.FusionView.Resources;
using TelviTec.FusionView.UISupport;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for CameraAudio.xaml
    /// </summary>
    public partial class CameraAudio : SettingsControl
    {
        /// <summary>
        /// Channel cameras in the same order as the items of xLiveVideoName, so a combo index
        /// selects its camera; slots past the last found camera stay null.
        /// </summary>
        private UICamera[] _kid = new UICamera[4]; // "kid" cameras, where camera itself is the "mom"
        /// <summary>
        /// Taken from CameraSettings.TheVideoPlayer at construction; playLiveVideo moves this one
        /// player into xPreviewLive from whatever container held it before.
        /// </summary>
        private VideoPlayer _videoPlayer;
        /// <summary>
        /// Rows are the four channel cameras; columns are input 1, input 2, output 1, output 2.
        /// This is the same layout as IOUsageMatrix.Check, which RefreshUI and
        /// on_EnableAudioIO_Click copy element by element.
        /// </summary>
        private System.Windows.Controls.CheckBox[,] _audio;
        /// <summary>
        /// Always the non-video-server panel, even while the video-server layout is the one shown.
        /// </summary>
        protected override Panel ControlsRoot
        {
            get { return xControlsForNonVS; }
        }

        public CameraAudio()
        {
            InitializeComponent();

            // because of the Lunacy the size is determined by their background brush
            xControlsForNonVS.Background = Brushes.Transparent;
            xControlsForVS.Background = Brushes.Transparent;

            // on_EnableAudioIO_Click maps a checkbox's Grid row and column, each minus one, back
            // into this array, so the XAML grid placement must follow this ordering.
            _audio = new System.Windows.Controls.CheckBox[,] {
				{ xCamera0Input1, xCamera0Input2, xCamera0Output1, xCamera0Output2},
				{ xCamera1Input1, xCamera1Input2, xCamera1Output1, xCamera1Output2},
				{ xCamera2Input1, xCamera2Input2, xCamera2Output1, xCamera2Output2},
				{ xCamera3Input1, xCamera3Input2, xCamera3Output1, xCamera3Output2}
			};

            // Set Tag properties for name-value pairs. These don't have to be ordered by settings
            // name; the order of display is determined by ordering in SettingNames.
            EnableAudioInput.Tag = "Audio.Input.Enable";
            EnableAudioOutput.Tag = "Audio.Output.Enable";
            xAudioInputVolume.Tag = "Audio.Input.Gain";
            xAudioOutputVolume.Tag = "Audio.Output.Gain";

            // start to keep copy of embedded VideoPlayer, if there is one
            _videoPlayer = CameraSettings.TheVideoPlayer;

            // Visibility drives playback: the handler starts the preview when the page is shown
            // and stops it when the page is hidden.
            this.IsVisibleChanged += on_IsVisibleChanged;

            _pageName = Res.UIText.Get("AudioPage");
            _initialized = true;
        }

        public override CameraSettingsManager SettingsManager
        {
            set
            {
                // The layout choice below reads _currentCamera after the base setter has run.
                base.SettingsManager = value;
                if (_currentCamera.IsVideoServer)
                {
                    xControlsForNonVS.Visibility = Visibility.Collapsed;
                    xControlsForVS.Visibility = Visibility.Visible;
                    xLiveVideoName.Visibility = Visibility.Visible;
                    fillFamily();
                    // Prevents the five extra names from being added again when a manager is set a
                    // second time; only the first of them is tested.
                    if (!SettingNames.Contains(SuffixedName.Make("Audio.Input.Gain", "0")))
                    {
                        SettingNames.Add(SuffixedName.Make("Audio.Input.Gain", "0"));
                        SettingNames.Add(SuffixedName.Make("Audio.Input.Gain", "1"));
                        SettingNames.Add(SuffixedName.Make("Audio.Output.Gain", "0"));
                        SettingNames.Add(SuffixedName.Make("Audio.Output.Gain", "1"));
                        SettingNames.Add("Audio.Enable");
                    }
                }
                else
                {
                    xControlsForVS.Visibility = Visibility.Collapsed;
                    xControlsForNonVS.Visibility = Visibility.Visible;
                    xLiveVideoName.Visibility = Visibility.Collapsed;
                }
            }
        }

        public override void RefreshUI()
        {
            if (_currentCamera.IsVideoServer)
            {
                // Only the exact string "true" checks the box; any other value, including null,
                // leaves it unchecked.
                xEnableVSAudioInput.IsChecked = _settingsMgr["Audio.Input.Enable"] == "true";
                xEnableVSAudioOutput.IsChecked = _settingsMgr["Audio.Output.Enable"] == "true";
                // The master boxes gate their sliders and matrix columns, so enabling follows the
                // loading of the boxes.
                masterListenEnabled(xEnableVSAudioInput.IsChecked == true);
                masterTalkEnabled(xEnableVSAudioOutput.IsChecked == true);

                fillVolume(xAudioInput1Volume, SuffixedName.Make("Audio.Input.Gain", "0"));
                fillVolume(xAudioInput2Volume, SuffixedName.Make("Audio.Input.Gain", "1"));
                fillVolume(xAudioOutput1Volume, SuffixedName.Make("Audio.Output.Gain", "0"));
                fillVolume(xAudioOutput2Volume, SuffixedName.Make("Audio.Output.Gain", "1"));

                // "Audio.Enable" holds the whole routing matrix as XML; if the result is not an
                // IOUsageMatrix, the as-cast gives null and the checkboxes keep their previous
                // state.
                string xmlString = _settingsMgr["Audio.Enable"];
                PsiaSettingsProvider.IOUsageMatrix iom = Util.DeserializeObjectFromXmlString(xmlString, typeof(PsiaSettingsProvider.IOUsageMatrix)) as PsiaSettingsProvider.IOUsageMatrix;
                if (iom != null)
                {
                    for (int i = 0; i <= _audio.GetUpperBound(0); i++)
                    {
                        for (int j = 0; j <= _audio.GetUpperBound(1); j++)
                        {
                            // Relies on Check having at least four rows of four entries.
                            _audio[i, j].IsChecked = iom.Check[i][j];
                        }
                    }
                }

                // Boost is read only for cameras that pass IsVersion("4.3.0"); masterTalkEnabled
                // gates the boost panel with the two-argument overload.
                if (_currentCamera.IsVersion("4.3.0"))
                {
                    xVolumeBoost.IsChecked = _settingsMgr["Audio.Output.Boost"] == "true";
                }
            }
            else
            {
                base.RefreshUI();
                fillVolume(xAudioInputVolume, "Audio.Input.Gain");
                fillVolume(xAudioOutputVolume, "Audio.Output.Gain");
            }


            // A stored channel selection takes precedence: if the index changes, SelectionChanged
            // plays that channel when the page is visible; otherwise the camera itself plays when
            // the page is showing.
            if (CameraSettings.SelectedSubcameraIndex >= 0)
            {
                xLiveVideoName.SelectedIndex = CameraSettings.SelectedSubcameraIndex;
            }
            else if (IsVisible)
            {
                playLiveVideo(_currentCamera);
            }

        }

        public override void Finish()
        {
            base.Finish();
        }

        /// <summary>
        /// Accepts only whole numbers inside the slider's range; with a range of 0 to 100, "50"
        /// sets 50, while "abc", "150" or "-1" leave the slider unchanged and log the stored value.
        /// </summary>
        private void fillVolume(Slider slider, string settingName)
        {
            string str = _settingsMgr[settingName];
            int vol = 0;
            if (int.TryParse(str, out vol)
                && vol >= slider.Minimum && vol <= slider.Maximum)
            {
                slider.Value = vol;
            }
            else
            {
                logBadValue(settingName);
            }
        }

        private void fillFamily()
        {
            System.Collections.Generic.List<WebServiceProxy.ServerViqID> ids = _currentCamera.ChannelIDs;
            if (ids != null)
            {
                // Items are added only while the combo is empty, so this runs once per control
                // instance. A channel with no found camera adds no combo item, and _kid is filled
                // by combo index.
                TextBlock[] familyNameTBs = new TextBlock[] { xCamera0Name, xCamera1Name, xCamera2Name, xCamera3Name };
                if (xLiveVideoName.Items.Count == 0)
                {
                    // Takes at most four channels, matching the four matrix rows and name boxes.
                    for (int i = 0; i < ids.Count && i < 4; i++)
                    {
                        UICamera kid = DataManager.GetInstance().FindCamera(ids[i]);
                        if (kid != null)
                        {
                            // Indexing by Items.Count instead of i keeps _kid aligned with the
                            // combo items when a channel is skipped; for example, if only channels
                            // 0 and 2 are found, they land in _kid[0] and _kid[1]. The name boxes
                            // use i, so they stay aligned with channels.
                            _kid[xLiveVideoName.Items.Count] = kid;
                            familyNameTBs[i].Text = kid.Name;

                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = kid.Name;
                            xLiveVideoName.Items.Add(item);
                        }
                    }
                }
            }
        }

        private void playLiveVideo(UICamera camera)
        {
            // The preview is sized to the xPreviewLive panel; SizeInQcif is fixed at 2.
            _videoPlayer.SetSize(xPreviewLive.Width, xPreviewLive.Height);
            _videoPlayer.SizeInQcif = 2;
            if (CameraSettings.TheVideoPlayerContainer != null)
            {
                // A WPF element can have only one parent, so the player must leave its previous
                // container before xPreviewLive.Children.Add, which would otherwise throw.
                CameraSettings.TheVideoPlayerContainer.Children.Remove(CameraSettings.TheVideoPlayer);
            }
            CameraSettings.TheVideoPlayerContainer = xPreviewLive;
            xPreviewLive.Children.Add(_videoPlayer);
            _videoPlayer.PreparePlayer(_currentCamera, true);
            _videoPlayer.PlayLiveUnlessAlreadyPlaying(camera.LoResLiveStreamURL);
            // Turns listening on in both the xListen control and the player, so audio is heard
            // with the preview; on_IsVisibleChanged turns both off again.
            Misc.Listen(true, xListen);
            _videoPlayer.Listening = true;
            _videoPlayer.IsControllingPTZ = false;
            // PTZ cameras get a non-zoomable preview; all others can zoom.
            if (camera.IsPtz)
            {
                _videoPlayer.IsZoomable = false;
            }
            else
            {
                _videoPlayer.IsZoomable = true;
            }
        }

        /// <summary>
        /// Enables or disables the input sliders and columns 0 and 1 (the inputs) of every matrix
        /// row.
        /// </summary>
        private void masterListenEnabled(bool indeed)
        {
            Misc.Enable(xAudioInput1Volume, indeed);
            Misc.Enable(xAudioInput2Volume, indeed);
            for (int i = 0; i <= _audio.GetUpperBound(0); i++)
            {
                Misc.Enable(_audio[i, 0], indeed);
                Misc.Enable(_audio[i, 1], indeed);
            }
        }
        private void masterTalkEnabled(bool indeed)
        {
            Misc.Enable(xAudioOutput1Volume, indeed);
            Misc.Enable(xAudioOutput2Volume, indeed);
            // The boost panel is usable only while output is enabled and the camera passes the
            // version check.
            Misc.Enable(xVolumeBoostPanel, indeed && _currentCamera.IsVersion("4.3.0", ""));
            for (int i = 0; i <= _audio.GetUpperBound(0); i++)
            {
                Misc.Enable(_audio[i, 2], indeed);
                Misc.Enable(_audio[i, 3], indeed);
            }
        }
        private void logBadValue(string name)
        {
            _log.WriteError("Camera: {0}: setting {1} has invalid value {2}",
                                    _currentCamera.ID.ToStringShort(), name, _settingsMgr[name]);
        }

        // When CameraAudio is shown, start the video stream and listen for audio
        private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When Config.Alive is false, visibility changes are ignored entirely.
            if (!Config.Alive)
            {
                return;
            }
            UpdateChangedStatus();

            _log.WriteVerbose("CameraAudio: on_IsVisibleChanged: this.IsVisible: {0}", this.IsVisible);
            if (this.IsVisible)
            {
                playLiveVideo(_currentCamera);
            }
            else
            {
                // Listening is switched off before playback stops, reversing the order used in
                // playLiveVideo.
                _videoPlayer.Listening = false;
                Misc.Listen(false, xListen);
                _videoPlayer.StopPlaying();
            }
        }
        // ======//
        // camera handlers
        private void on_EnableAudioInput_Click(object sender, RoutedEventArgs e)
        {
            // Enabling audio input requires accepting a warning; on Cancel the box is unchecked
            // again.
            if (EnableAudioInput.IsChecked == true)
            {
                if (!MessageBoxWindow.Show(Res.UIText.Get("WarningMessageBoxTitle"), Res.UIText.Get("AudioWarning"),
                    Res.UIText.Get("IAccept"), Res.UIText.Get("Cancel")))
                {
                    EnableAudioInput.IsChecked = false;
                }
            }
        }

        private void on_xTestCameraSpeaker_Click(object sender, RoutedEventArgs e)
        {
            // The single-output layout passes an empty channel string; the video-server buttons
            // below pass "0" and "1".
            WebServiceWrapper.GetInstance().StartAudioTestToneAsync(_currentCamera, "");
        }
        private void on_xStopTestCameraSpeaker_Click(object sender, RoutedEventArgs e)
        {
            WebServiceWrapper.GetInstance().StopAudioTestToneAsync(_currentCamera, "");
        }

        private void on_xAudioInputVolume_Changed(object sender, RoutedEventArgs e)
        {
            // Adding 0.5 before the cast rounds non-negative values to the nearest integer, so
            // 49.6 becomes 50 rather than 49.
            int value = (int)(xAudioInputVolume.Value + 0.5);
            setOneParameter("Audio.Input.Gain", value.ToString());
        }
        private void on_xAudioOutputVolume_Changed(object sender, RoutedEventArgs e)
        {
            int value = (int)(xAudioOutputVolume.Value + 0.5);
            setOneParameter("Audio.Output.Gain", value.ToString());
        }
        private void on_xAudioInput1Volume_Changed(object sender, RoutedEventArgs e)
        {
            int value = (int)(xAudioInput1Volume.Value + 0.5);
            setOneParameter(SuffixedName.Make("Audio.Input.Gain", "0"), value.ToString());
        }
        private void on_xAudioInput2Volume_Changed(object sender, RoutedEventArgs e)
        {
            int value = (int)(xAudioInput2Volume.Value + 0.5);
            setOneParameter(SuffixedName.Make("Audio.Input.Gain", "1"), value.ToString());
        }
        private void on_xAudioOutput1Volume_Changed(object sender, RoutedEventArgs e)
        {
            int value = (int)(xAudioOutput1Volume.Value + 0.5);
            setOneParameter(SuffixedName.Make("Audio.Output.Gain", "0"), value.ToString());
        }
        private void on_xAudioOutput2Volume_Changed(object sender, RoutedEventArgs e)
        {
            int value = (int)(xAudioOutput2Volume.Value + 0.5);
            setOneParameter(SuffixedName.Make("Audio.Output.Gain", "1"), value.ToString());
        }

        private void on_xTestCameraSpeaker1_Click(object sender, RoutedEventArgs e)
        {
            WebServiceWrapper.GetInstance().StartAudioTestToneAsync(_currentCamera, "0");
        }
        private void on_xStopTestCameraSpeaker1_Click(object sender, RoutedEventArgs e)
        {
            WebServiceWrapper.GetInstance().StopAudioTestToneAsync(_currentCamera, "0");
        }
        private void on_xTestCameraSpeaker2_Click(object sender, RoutedEventArgs e)
        {
            WebServiceWrapper.GetInstance().StartAudioTestToneAsync(_currentCamera, "1");
        }
        private void on_xStopTestCameraSpeaker2_Click(object sender, RoutedEventArgs e)
        {
            WebServiceWrapper.GetInstance().StopAudioTestToneAsync(_currentCamera, "1");
        }

        /// <summary>
        /// Input columns of a row act like radio buttons. A box at Grid row 2, column 1 gives row
        /// 1, col 0, get = |0 - 1| = 1, so checking camera 1's input 1 clears its input 2; column 2
        /// gives col 1 and clears column 0. Output columns are not exclusive.
        /// </summary>
        private void on_EnableAudioIO_Click(object sender, RoutedEventArgs e)
        {
            int row, col, get;
            PsiaSettingsProvider.IOUsageMatrix iom;

            // crossbar-style radio button matrix
            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
                if (cb.IsChecked == true)
                {
                    // Columns above 2 hold outputs, which may both be checked.
                    if (Grid.GetColumn(cb) <= 2)
                    {
                        row = Grid.GetRow(cb) - 1;
                        col = Grid.GetColumn(cb) - 1;
                        get = Math.Abs(col - 1);
                        _audio[row, get].IsChecked = false;
                    }
                }
            }
            // Rebuilt from all 16 boxes on every click, including unchecking, so the stored XML
            // always mirrors the whole grid.
            iom = new PsiaSettingsProvider.IOUsageMatrix();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    iom.Check[i][j] = _audio[i, j].IsChecked == true;
                }
            }
            _settingsMgr["Audio.Enable"] = Util.SerializeObjectToXmlString(iom, false, false, null);
            UpdateChangedStatus();
        }

        private void on_xLiveVideoName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = xLiveVideoName.SelectedIndex;
            // An index of -1 (no selection) is ignored, as are empty _kid slots and clicks while
            // the page is hidden.
            if (0 <= index && index < 4)
            {
                UICamera camera = _kid[index];
                if (camera != null && IsVisible)
                {
                    playLiveVideo(camera);
                }
            }
        }

        /// <summary>
        /// Unlike the ordinary layout's input box, this writes the setting directly and updates the
        /// gated controls, after the warning has had a chance to revert the box.
        /// </summary>
        private void on_EnableVSAudioInput_Click(object sender, RoutedEventArgs e)
        {
            if (xEnableVSAudioInput.IsChecked == true)
            {
                if (!MessageBoxWindow.Show(Res.UIText.Get("WarningMessageBoxTitle"), Res.UIText.Get("AudioWarning"),
                    Res.UIText.Get("IAccept"), Res.UIText.Get("Cancel")))
                {
                    xEnableVSAudioInput.IsChecked = false;
                }
            }
            _settingsMgr["Audio.Input.Enable"] = xEnableVSAudioInput.IsChecked == true ? "true" : "false";
            masterListenEnabled(xEnableVSAudioInput.IsChecked == true);
            UpdateChangedStatus();
        }

        private void on_EnableVSAudioOutput_Click(object sender, RoutedEventArgs e)
        {
            // Output enable asks for no confirmation; the setting is written at once and the
            // output controls are gated.
            _settingsMgr["Audio.Output.Enable"] = xEnableVSAudioOutput.IsChecked == true ? "true" : "false";
            masterTalkEnabled(xEnableVSAudioOutput.IsChecked == true);
            UpdateChangedStatus();
        }

        private void on_xVolumeBoost_Click(object sender, RoutedEventArgs e)
        {
            // The boost setting is stored as the string "true" or "false", matching how RefreshUI
            // reads it.
            string value = xVolumeBoost.IsChecked == true ? "true" : "false";
            setOneParameter("Audio.Output.Boost", value);
        }
    }
}
