/*
 * Shows one sensor's SOI image with a title and a control for choosing which alarm input the
 * sensor requires. Assigning Sensor binds the image, listens for Name changes on the SOI and its
 * camera, and for channel cameras or cameras that pass the IsVersion check, loads alarm input
 * names in the background before filling the combo box. The combo box keeps two fixed entries,
 * none and any, ahead of one entry per input. Selection changes are written back into the sensor's
 * AlarmInputRequired and AlarmInputs and reported through AlarmInputChanged. When changes are not
 * allowed, the checkbox and combo are replaced by a text line.
 */
namespace TelviTec.FusionView.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using TelviTec.FusionView.Resources;
    using TelviTec.FusionView.UILogic;
    using TelviTec.FusionView.Utilities;

    using System.Threading;
    using System.Windows.Media;
    using System.Globalization;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Threading;

    /// <summary>
    /// 
    ///  SOI Image User Control
    ///  ----------------------
    ///  
    /// </summary>
    public partial class SoiView : UserControl {

        #region Constants

        /// <summary>
        /// Combo index of the entry that selects every input; index 0 means no alarm input, and
        /// specific inputs start at index 2.
        /// </summary>
        private const int INDEX_ANY_INPUT = 1;

        #endregion

        #region Fields

        /// <summary>
        /// While false, the alarm input is shown as text only and the checkbox and combo stay
        /// hidden.
        /// </summary>
        bool _allowChangeAlarmInput = false;
        /// <summary>
        /// Shared data manager, used to look up a channel's parent camera and the camera for an
        /// SOI.
        /// </summary>
        DataManager _dm = DataManager.GetInstance();
        #endregion

        #region Constructors

        public SoiView() {
        }

        public SoiView(UISensor sensor) {

            InitializeComponent();
            Sensor = sensor;

            // Sensor must be assigned first, since this setter does nothing while Sensor is null.
            // Writing the sensor's own flag back applies the grid visibility, the first combo
            // entry's visibility and the checkbox or combo state.
            this.AlarmInputRequired = sensor.AlarmInputRequired;

            // Handlers are removed on unload so the SOI and camera objects stop calling into a
            // view that is gone.
            this.Unloaded += new RoutedEventHandler(on_Unloaded);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Unsubscribing with a new delegate works because delegates built from the same method and
        /// target compare equal.
        /// </summary>
        void on_Unloaded(object sender, RoutedEventArgs e) {
            if (xSoiImage.Soi != null) {
                xSoiImage.Soi.PropertyChanged -= new PropertyChangedEventHandler(onTreeNodePropertyChanged);
            }

            if (xSoiImage.Camera != null) {
                xSoiImage.Camera.PropertyChanged -= new PropertyChangedEventHandler(onTreeNodePropertyChanged);
            }
        }

        public string Name {
            get { return xSoiViewName.Text; }
        }

        public UICamera Camera {
            get {
                return xSoiImage.Camera;
            }
        }

        public UISoi Soi {
            get {
                return xSoiImage.Soi;
            }
        }

        private UISensor _sensor;

        public UISensor Sensor {
            get {
                return _sensor;
            }
            set {
                // Reassigning the same sensor keeps the existing subscriptions and combo contents.
                if (value == Sensor) {
                    return;
                }

                //detach previous
                if (xSoiImage.Soi != null) {
                    xSoiImage.Soi.PropertyChanged -= new PropertyChangedEventHandler(onTreeNodePropertyChanged);
                }

                if (xSoiImage.Camera != null) {
                    xSoiImage.Camera.PropertyChanged -= new PropertyChangedEventHandler(onTreeNodePropertyChanged);
                }
                //attach new
                if (value != null) {
                    _sensor = value;
                    // Setting the SOI on the image first is what makes xSoiImage.Camera available
                    // to the subscription below.
                    xSoiImage.Soi = value.Soi;

                    xSoiViewName.Text = value.Soi.Name;
                    xAlarmInput.IsChecked = value.AlarmInputRequired;

                    xSoiImage.Soi.PropertyChanged += new PropertyChangedEventHandler(onTreeNodePropertyChanged);
                    if (xSoiImage.Camera != null) {
                        xSoiImage.Camera.PropertyChanged += new PropertyChangedEventHandler(onTreeNodePropertyChanged);
                    }

                    if (_sensor.Soi != null) {
                        // Hidden, unlike Collapsed, keeps the grid's layout space, so the title
                        // row does not shift.
                        if (_sensor.Soi.IsCameraFullFieldOfView && this.AlarmInputRequired == false) {
                            xAlarmInputGrid.Visibility = Visibility.Hidden;
                        }

                        if (Soi.Camera != null && (Soi.Camera.IsChannel || Soi.Camera.IsVersion("3.7.0", "3.99.99"))) {
                            // For these cameras a combo replaces the checkbox; the panel is shown
                            // but not clickable until the names arrive.
                            xAlarmInput.Visibility = Visibility.Collapsed;

                            xAlarmInputPanel.Visibility = Visibility.Visible;
                            xAlarmInputPanel.IsHitTestVisible = false;

                            // Two-slot placeholder, so the array is not null before the background
                            // work replaces it.
                            _alarmInputNames = new string[2];

                            //If this is a channel camera, then get the client camera for soi, which is the vs (video server) camera
                            UICamera vsCamera = null;
                            if (Soi.Camera.IsChannel) {
                                vsCamera = _dm.FindCamera(Soi.Camera.ParentID);
                            }

                            // The key includes the SOI's container id, and the work runs at
                            // below-normal priority with the given timeout.
                            string key = "GetAlarmIO_" + Soi.ID.containerId;
                            int timeout = 100000;

                            MiscUtils.DoThread(
                                key, timeout,
                                delegate {
                                    // With a parent camera, names come from its PSIA alarm IO
                                    // settings and the output names are discarded; otherwise the
                                    // camera's two alarm input names are used.
                                    if (vsCamera != null) {
                                        string[] alarmOutputNames;
                                        TelviTec.FusionView.UILogic.PsiaSettingsProvider.GetAlarmIoNames(vsCamera, out _alarmInputNames, out alarmOutputNames);
                                    } else {
                                        _alarmInputNames = new string[2];
                                        _alarmInputNames[0] = Soi.Camera.AlarmInput1Name;
                                        _alarmInputNames[1] = Soi.Camera.AlarmInput2Name;
                                    }
                                },
                                delegate(Exception ex) {
                                    // The second delegate receives the exception from the first;
                                    // on failure the combo stays unclickable and only an error is
                                    // logged.
                                    if (ex != null) {
                                        Logger.GetInstance().WriteError("Failed to get alarm IO names for {0}", Soi.Camera.ID.ToStringShort());
                                    } else {

                                        if (_alarmInputNames != null) {
                                            if (_alarmInputNames.Length > 0) {
                                                xAlarmInputPanel.IsHitTestVisible = true;
                                                
                                                // Drops names added by an earlier load, keeping the
                                                // two fixed entries, so reloading does not duplicate
                                                // items.
                                                while (xAlarmInputCombo.Items.Count > 2) {
                                                    xAlarmInputCombo.Items.RemoveAt(2);
                                                }

                                                for (int i = 0; i < _alarmInputNames.Length; i++) {
                                                    ComboBoxItem item = new ComboBoxItem();
                                                    item.Content = _alarmInputNames[i];
                                                    
                                                    xAlarmInputCombo.Items.Add(item);
                                                }
                                            }
                                        }

                                        if (_sensor.AlarmInputRequired == true) {
                                            if (_sensor.AlarmInputs != null) {
                                                
                                                // Selecting is allowed when the sensor already lists
                                                // inputs, or when the camera found for the SOI is a
                                                // channel or passes the version check.
                                                bool bEnableSelect = (_sensor.AlarmInputs.Count > 0);
                                                if (!bEnableSelect) {
                                                    UICamera vsCamera2 = _dm.FindCameraForSoi(_sensor.Soi);
                                                    if (null != vsCamera2) {
                                                        if (vsCamera2.IsChannel || Soi.Camera.IsVersion("3.7.0", "3.99.99")) {
                                                            bEnableSelect = true;
                                                        }
                                                    }
                                                }
                                                
                                                if (bEnableSelect) {

                                                    // Zero or several inputs select the any entry; a
                                                    // single input selects its own entry, for example
                                                    // input 1 gives index 3.
                                                    if (_sensor.AlarmInputs.Count > 1 || _sensor.AlarmInputs.Count == 0) {
                                                        xAlarmInputCombo.SelectedIndex = 1;
                                                    } else {
                                                        xAlarmInputCombo.SelectedIndex = _sensor.AlarmInputs[0] + 2;
                                                    }
                                                    
                                                    // Applies the selection to the sensor and fires
                                                    // AlarmInputChanged; the handler returns early while
                                                    // the view is not visible.
                                                    on_AlarmInputSelectionChanged(null, null);
                                                }
                                            }
                                        }

                                        // Once the combo has a selection, the read-only text can
                                        // show the chosen input's name.
                                        if (!_allowChangeAlarmInput) {
                                            showAlarmInputText();
                                        }
                                    }
                                },
                                ThreadPriority.BelowNormal);

                            return;
                        }
                    }

                } else {
                    // A null sensor clears the image and unchecks the box; the handlers on the old
                    // SOI and camera were already detached above.
                    _sensor = null;
                    xSoiImage.Soi = null;
                    xAlarmInput.IsChecked = false;
                }
            }
        }


        /// <summary>
        /// Write-only; turning changes off switches the display to text straight away.
        /// </summary>
        public bool AllowChangeAlarmInput {
            set {
                _allowChangeAlarmInput = value;
                if (_allowChangeAlarmInput == false) {
                    showAlarmInputText();
                }
            }
        }

        public bool AlarmInputRequired {
            get {
                // Reads through to the sensor, so it is false while no sensor is set.
                return Sensor != null ? Sensor.AlarmInputRequired : false;
            }
            set {
                if (Sensor != null) {
                    Sensor.AlarmInputRequired = value;
                    if (xAlarmInputCombo.Items.Count > 0) {
                        // Item 0 is the no-input entry, hidden when the sensor always needs an
                        // alarm input so it cannot be chosen.
                        ComboBoxItem item = xAlarmInputCombo.Items[0] as ComboBoxItem;
                        item.Visibility = Visibility.Visible;
                        if (_sensor.AlarmInputAlways) {
                            item.Visibility = Visibility.Collapsed;
                        }
                    }
                    
                    if (value == true) {
                        xAlarmInputGrid.Visibility = Visibility.Visible;
                    } else {
                        // Turning the requirement off hides the grid only for a full field of view
                        // camera; otherwise its visibility is left unchanged.
                        if (_sensor.Soi.IsCameraFullFieldOfView) {
                            xAlarmInputGrid.Visibility = Visibility.Hidden;
                        }
                    }

                    // The checkbox is used when visible; in combo mode, requiring an input with
                    // none chosen falls back to the any entry.
                    if (xAlarmInput.Visibility == Visibility.Visible) {
                        xAlarmInput.IsChecked = value;
                    } else {
                        if (value == true && xAlarmInputPanel.Visibility == Visibility.Visible) {
                            if (Sensor.AlarmInputs == null || Sensor.AlarmInputs.Count == 0) {
                                xAlarmInputCombo.SelectedIndex = 1;
                            }
                        }
                    }
                }
            }
        }


        #endregion

        #region Public Methods

        /// <summary>
        /// Skipped without an SOI, because building the title reads the sensor's SOI and camera.
        /// </summary>
        public void Refresh() {
            if (Soi != null) {
                AdjustTitle();
            }
        }

        /// <summary>
        /// The tooltip always carries the full name, while the title text may be cut short.
        /// </summary>
        public void AdjustTitle() {
            string fullText = makeFullName();
            this.ToolTip = makeToolTip(fullText);

            adjustTitleText(fullText);
        }

        /// <summary>
        /// Detaches the same handlers as the unload path and also closes the video player.
        /// </summary>
        public void Close() {

            //detach previous
            if (xSoiImage.Soi != null) {
                xSoiImage.Soi.PropertyChanged -= new PropertyChangedEventHandler(onTreeNodePropertyChanged);
            }

            if (xSoiImage.Camera != null) {
                xSoiImage.Camera.PropertyChanged -= new PropertyChangedEventHandler(onTreeNodePropertyChanged);
            }

            xSoiImage.xVideoPlayer.Close();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Full field of view titles name the camera, otherwise the SOI then the camera, each
        /// followed by the rule when set, for example "Zone : Cam : Rule".
        /// </summary>
        private string makeFullName() {
            if (_sensor.Soi.IsCameraFullFieldOfView) {
                if ((_sensor.RuleName == null) || (_sensor.RuleName == string.Empty)) {
                    return _sensor.Soi.Camera.Name;
                } else {
                    return string.Format("{0} : {1}", _sensor.Soi.Camera.Name, _sensor.RuleName);
                }
            } else {
                if ((_sensor.RuleName == null) || (_sensor.RuleName == string.Empty)) {
                    return string.Format("{0} : {1}", _sensor.Soi.Name, _sensor.Soi.Camera.Name);
                } else {
                    return string.Format("{0} : {1} : {2}", _sensor.Soi.Name, _sensor.Soi.Camera.Name, _sensor.RuleName);
                }
            }
        }

        private ToolTip makeToolTip(string text) {
            ToolTip toolTip = new ToolTip();
            toolTip.Content = text;
            return toolTip;
        }

        private void adjustTitleText(string text) {
            xSoiViewName.Text = text;

            // Room for the title, in device-independent units, is 20 smaller while the close
            // button shows.
            double contentSize = xCloseButton.Visibility == Visibility.Visible ? 150 : 170;

            Typeface font = new Typeface(UIText.Get("ComparisonFontFamily"));

            double textSize = getTextWidth(text, font, 11, Brushes.White);
            double stripSize = getTextWidth("...", font, 11, Brushes.White);

            if (textSize > contentSize) {
                // First guess scales the length by the share of room left after the ellipsis, for
                // example 40 characters, 300 wide, 12 for "..." and 150 of room gives 40 * 138 /
                // 300 = 18.
                int adjusted = (int)(text.Length * ((contentSize - stripSize) / textSize));
                double adjustedSize = getTitleWidth(text, adjusted, font, 11, Brushes.White);

                // Steps down one character while too wide, or up until it first overflows and then
                // takes one less, so the result is the longest prefix plus "..." that fits.
                while (true) {
                    if (adjustedSize > contentSize) {
                        adjusted--;
                        adjustedSize = getTitleWidth(text, adjusted, font, 11, Brushes.White);
                        if (adjustedSize <= contentSize) {
                            xSoiViewName.Text = text.Remove(adjusted) + "...";
                            break;
                        }
                    } else {
                        if (adjustedSize <= contentSize) {
                            adjusted++;
                            adjustedSize = getTitleWidth(text, adjusted, font, 11, Brushes.White);
                            if (adjustedSize > contentSize) {
                                xSoiViewName.Text = text.Remove(adjusted - 1) + "...";
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Measures the rendered width at the given size; the brush does not change the width.
        /// </summary>
        private double getTextWidth(string text, Typeface font, double fontSize, Brush brush) {
            FormattedText formattedText =
                new FormattedText(
                    text,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    font,
                    fontSize,
                    brush);

            return formattedText.Width;
        }

        /// <summary>
        /// Width of the first length characters followed by "...".
        /// </summary>
        private double getTitleWidth(string fullText, int length, Typeface font, double fontSize, Brush brush) {
            string title = fullText.Remove(length) + "...";
            return getTextWidth(title, font, fontSize, brush);
        }


        /// <summary>
        /// Has no effect while changes are allowed, so it can be called freely.
        /// </summary>
        private void showAlarmInputText() {
            if (_allowChangeAlarmInput) {
                return;
            }
            xAlarmInput.Visibility = Visibility.Hidden;
            xAlarmInputPanel.Visibility = Visibility.Hidden;
            xAlarmInputInfo.Visibility = Visibility.Visible;

            if (Soi != null && Soi.Camera != null) {
                // For combo-style cameras the text repeats the chosen combo entry and is left
                // unchanged if nothing is selected.
                if (Soi.Camera.IsChannel || Soi.Camera.IsVersion("3.7.0", "3.99.99")) {
                    if (xAlarmInputCombo.SelectedItem != null) {
                        xAlarmInputInfo.Text = UIText.Get("AlarmInput") + ":    " + ((xAlarmInputCombo.SelectedItem as ComboBoxItem).Content as string);
                    }
                    return;
                }
            }
            if (AlarmInputRequired) {
                xAlarmInputInfo.Text = UIText.Get("RequiresAlarmInput");
            } else {
                xAlarmInputInfo.Text = "";
            }

        }

        #endregion

        #region Events

        /// <summary>
        /// Raised with the sensor after its alarm input settings have been changed here.
        /// </summary>
        public event GenericEventHandler<UISensor> AlarmInputChanged;

        /// <summary>
        /// Raised by the close button; the owner decides what closing means.
        /// </summary>
        public event EventHandler<EventArgs> CloseClicked;

        #endregion

        #region Callbacks

        private void xCloseButton_Click(object sender, RoutedEventArgs e) {
            if (CloseClicked != null) {
                CloseClicked(this, new EventArgs());
            }
        }

        private void onAlarmInputChanged(object sender, RoutedEventArgs e) {
            // Unchecked and indeterminate both count as not required.
            _sensor.AlarmInputRequired = xAlarmInput.IsChecked.GetValueOrDefault() && xAlarmInput.IsChecked.HasValue;
            EventsHelper.Fire<UISensor>(AlarmInputChanged, _sensor);
        }

        private string[] _alarmInputNames;
        private void on_AlarmInputSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Selection changes made while hidden or without a sensor are ignored and leave the
            // sensor unchanged.
            if (IsVisible == false || Sensor == null) {
                return;
            }
            // An index of -1 means nothing is selected, and the sensor's inputs are kept as they
            // are.
            if (xAlarmInputCombo.SelectedIndex == -1) {
                return;
            }
            // The input list is rebuilt on every change rather than edited in place.
            Sensor.AlarmInputs.Clear();
            if (xAlarmInputCombo.SelectedIndex == 0) {
                Sensor.AlarmInputRequired = false;
            } else {
                Sensor.AlarmInputRequired = true;
                
                if (xAlarmInputCombo.SelectedIndex == INDEX_ANY_INPUT) {
                    // Any input adds every index, so two names give inputs 0 and 1.
                    for (int i = 0; i < _alarmInputNames.Length; ++i) {
                        Sensor.AlarmInputs.Add(i);
                    }
                } else {
                    // Specific entries map back by offset, so index 3 gives input 1.
                    Sensor.AlarmInputs.Add(xAlarmInputCombo.SelectedIndex - 2);
                }
            }

            EventsHelper.Fire<UISensor>(AlarmInputChanged, _sensor);
        }


        /// <summary>
        /// Only Name changes retitle the view, and only when they come from the SOI or camera
        /// currently shown.
        /// </summary>
        private void onTreeNodePropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "Name") {
                if (((sender == xSoiImage.Soi) || (sender == xSoiImage.Camera))) {
                    Refresh();
                }
            }
        }

        #endregion

    }
}
