/*
 * Shows live-video display preferences as check boxes and exposes the chosen values through
 * read-only properties. The constructor seeds private fields from the Config singleton. The boxes
 * are filled the first time the control becomes visible, not in the constructor. Event handlers
 * then copy each box's state back into its field, and nothing here writes to Config. The five
 * bounding-box flags are stored as "show" values, while Config and the public properties use
 * "hide" values, so each is negated on the way in and again on the way out.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UISupport;
using System.Windows.Media;

namespace TelviTec.FusionView
{
    public partial class PreferencesLiveVideo : UserControl
    {
        /// <summary>
        /// These initializers only hold until the constructor replaces every one of them with a
        /// value from Config.
        /// </summary>
        private bool _showPersonBBoxes = true;
        private bool _showVehicleBBoxes = true;
        private bool _showSuspiciousBBoxes = true;
        private bool _showOccludedBBoxes = true;
        private bool _showMissingBBoxes = true;
        private bool _showThickBoxOnCulprit;
        private bool _showRODsInThumbnails;
        private bool _showCalibrationStatus = true;
        private bool _showObjectLabels;

        private bool _iframeQCIFs = true;
        private bool _enableExtendedLiveVideo = false;

        private bool _hiQMidStandard;
        private bool _hiQMidHD;

        private bool _hiQLargeStandard = true;
        private bool _hiQLargeHD = true;

        /// <summary>
        /// Stays false until initControls has copied every field into its box. OnSelectionChanged
        /// returns early before then, and the mid-size quality handlers skip their machine check.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Read only in the constructor. Later edits to Config after construction are not picked up
        /// here.
        /// </summary>
        private Config _config = Config.GetInstance();

        public PreferencesLiveVideo()
        {
            // Config holds "hide" flags, so a true HidePersonBBoxes there becomes false here and
            // leaves the person box unchecked.
            _showPersonBBoxes = !_config.HidePersonBBoxes;
            _showVehicleBBoxes = !_config.HideVehicleBBoxes;
            _showSuspiciousBBoxes = !_config.HideSuspiciousBBoxes;
            _showOccludedBBoxes = !_config.HideOccludedBBoxes;
            _showMissingBBoxes = !_config.HideMissingBBoxes;
            _showThickBoxOnCulprit = _config.ShowThickBoxOnCulprit;
            _showRODsInThumbnails = _config.ShowRODsInThumbnails;
            _showCalibrationStatus = _config.ShowCalibrationStatus;
            _showObjectLabels = _config.ShowObjectLabels;

            _enableExtendedLiveVideo = _config.EnableExtendedLiveVideo;

            _iframeQCIFs = _config.IFrameSmallSizeLiveCameras;

            _hiQMidStandard = _config.HighQualityMidsizeLiveCameras;
            _hiQMidHD = _config.HighQualityMidsizeLiveCamerasHD;

            _hiQLargeStandard = _config.HighQualityLargeLiveCameras;
            _hiQLargeHD = _config.HighQualityLargeLiveCamerasHD;

            // The boxes exist after this call but still hold their XAML defaults. initControls
            // fills them later.
            InitializeComponent();

            Background = Brushes.Transparent;
        }

        /// <summary>
        /// Negates the stored "show" flag back into Config's "hide" sense. A value that was never
        /// edited comes back equal to what Config held.
        /// </summary>
        public bool HidePersonBBoxes
        {
            get { return !_showPersonBBoxes; }
        }

        public bool HideVehicleBBoxes
        {
            get { return !_showVehicleBBoxes; }
        }

        public bool HideSuspiciousBBoxes
        {
            get { return !_showSuspiciousBBoxes; }
        }

        public bool HideOccludedBBoxes
        {
            get { return !_showOccludedBBoxes; }
        }

        public bool HideMissingBBoxes
        {
            get { return !_showMissingBBoxes; }
        }

        public bool ShowThickBoxOnCulprit
        {
            get { return _showThickBoxOnCulprit; }
        }

        public bool ShowRODsInThumbnails
        {
            get { return _showRODsInThumbnails; }
        }

        public bool ShowCalibrationStatus
        {
            get { return _showCalibrationStatus; }
        }

        public bool ShowObjectLabels
        {
            get { return _showObjectLabels; }
        }

        public bool EnableExtendedLiveVideo
        {
            get { return _enableExtendedLiveVideo; }
        }

        public bool IFrameQCIFs
        {
            get { return _iframeQCIFs; }
        }

        public bool HiQMidStandard
        {
            get { return _hiQMidStandard; }
        }

        public bool HiQLargeStandard
        {
            get { return _hiQLargeStandard; }
        }

        public bool HiQMidHD
        {
            get { return _hiQMidHD; }
        }

        public bool HiQLargeHD
        {
            get { return _hiQLargeHD; }
        }

        /// <summary>
        /// Copies every field into its box. The "show all" box is checked only when all five
        /// bounding-box flags are true. For example, if only the missing flag is false, it stays
        /// unchecked and the five individual boxes stay editable.
        /// </summary>
        private void initControls()
        {
            xShowPersonCheckBox.IsChecked = _showPersonBBoxes;
            xShowVehicleCheckBox.IsChecked = _showVehicleBBoxes;
            xShowSuspiciousCheckBox.IsChecked = _showSuspiciousBBoxes;
            xShowOccludedCheckBox.IsChecked = _showOccludedBBoxes;
            xShowMissingCheckBox.IsChecked = _showMissingBBoxes;
            ShowAllCheckBox.IsChecked = (_showPersonBBoxes && _showVehicleBBoxes && _showSuspiciousBBoxes && _showOccludedBBoxes && _showMissingBBoxes);
            xShowThickBoxOnCulprit.IsChecked = _showThickBoxOnCulprit;
            xShowRODsInThumbnails.IsChecked = _showRODsInThumbnails;
            xShowCalibrationStatus.IsChecked = _showCalibrationStatus;
            xShowObjectLabels.IsChecked = _showObjectLabels;

            xIFrameQCIFs.IsChecked = _iframeQCIFs;

            xEnableExtendedLiveVideo.IsChecked = _enableExtendedLiveVideo;

            xHiQMidStandard.IsChecked = _hiQMidStandard;
            xHiQMidHD.IsChecked = _hiQMidHD;

            xHiQLargeStandard.IsChecked = _hiQLargeStandard;
            xHiQLargeHD.IsChecked = _hiQLargeHD;
            
            // Set last, after every box already holds its stored value.
            _isInitialized = true;
        }

        /// <summary>
        /// Does its work only on the first change that leaves the control visible. Later changes,
        /// and changes to hidden, return at once, so edits made since are not overwritten with
        /// stale field values.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_isInitialized || !IsVisible)
            {
                return;
            }

            initControls();
            // Called directly with null arguments to apply the enabled or disabled state of the
            // individual boxes. The method never reads its arguments.
            OnSelectionChanged(null, null);
        }

        /// <summary>
        /// Rebuilds the five bounding-box flags from the boxes instead of toggling them. Every flag
        /// is cleared first, then set again from "show all" or from each individual box that is
        /// checked.
        /// </summary>
        private void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized)
                return;

            _showPersonBBoxes = false;
            _showVehicleBBoxes = false;
            _showSuspiciousBBoxes = false;
            _showOccludedBBoxes = false;
            _showMissingBBoxes = false;

            // When "show all" is checked, all five flags and boxes are forced on. For example, if
            // vehicle was unchecked, checking "show all" checks vehicle too, and it stays checked
            // after "show all" is cleared.
            if (ShowAllCheckBox.IsChecked == true)
            {
                _showPersonBBoxes = true;
                _showVehicleBBoxes = true;
                _showSuspiciousBBoxes = true;
                _showOccludedBBoxes = true;
                _showMissingBBoxes = true;
                xShowPersonCheckBox.IsChecked = true;
                xShowVehicleCheckBox.IsChecked = true;
                xShowSuspiciousCheckBox.IsChecked = true;
                xShowOccludedCheckBox.IsChecked = true;
                xShowMissingCheckBox.IsChecked = true;
            }
            else
            {
                if (xShowPersonCheckBox.IsChecked == true)
                {
                    _showPersonBBoxes = true;
                }

                if (xShowVehicleCheckBox.IsChecked == true)
                {
                    _showVehicleBBoxes = true;
                }

                if (xShowSuspiciousCheckBox.IsChecked == true)
                {
                    _showSuspiciousBBoxes = true;
                }

                if (xShowOccludedCheckBox.IsChecked == true)
                {
                    _showOccludedBBoxes = true;
                }

                if (xShowMissingCheckBox.IsChecked == true)
                {
                    _showMissingBBoxes = true;
                }
            }

            // The individual boxes are passed true only when "show all" is exactly false. A null
            // IsChecked from a three-state box also passes false.
            Misc.Enable(xShowPersonCheckBox, ShowAllCheckBox.IsChecked == false);
            Misc.Enable(xShowVehicleCheckBox, ShowAllCheckBox.IsChecked == false);
            Misc.Enable(xShowSuspiciousCheckBox, ShowAllCheckBox.IsChecked == false);
            Misc.Enable(xShowOccludedCheckBox, ShowAllCheckBox.IsChecked == false);
            Misc.Enable(xShowMissingCheckBox, ShowAllCheckBox.IsChecked == false);
        }

        private void onShowRODsChanged(object sender, RoutedEventArgs e)
        {
            // Comparing with true turns a null IsChecked into false. The other single-box handlers
            // below do the same.
            _showRODsInThumbnails = xShowRODsInThumbnails.IsChecked == true;
        }
        private void on_xShowCalibrationStatus_Changed(object sender, RoutedEventArgs e)
        {
            _showCalibrationStatus = xShowCalibrationStatus.IsChecked == true;
        }
        private void on_xShowObjectLabels_Changed(object sender, RoutedEventArgs e)
        {
            _showObjectLabels = xShowObjectLabels.IsChecked == true;
        }

        /// <summary>
        /// Takes the box's value, but after initialization a checked box is reverted to unchecked
        /// when Misc.IsStrongMachine() returns false. For example, checking it on such a machine
        /// leaves both the box and the field false.
        /// </summary>
        private void on_xHiQMid_Click(object sender, RoutedEventArgs e)
        {
            _hiQMidStandard = xHiQMidStandard.IsChecked == true;

            // Before initialization the stored value is accepted unchecked. This lets a true value
            // loaded from Config pass through initControls.
            if (_isInitialized && _hiQMidStandard && !Misc.IsStrongMachine())
            {
                _hiQMidStandard = false;
                xHiQMidStandard.IsChecked = false;
            }
        }

        /// <summary>
        /// Same rule as the mid-size standard handler, applied to the HD box and its own field.
        /// </summary>
        private void on_xHiQMidHD_Click(object sender, RoutedEventArgs e)
        {
            _hiQMidHD = xHiQMidHD.IsChecked == true;

            if (_isInitialized && _hiQMidHD && !Misc.IsStrongMachine())
            {
                _hiQMidHD = false;
                xHiQMidHD.IsChecked = false;
            }
        }

        /// <summary>
        /// Reads both large-size boxes at once, so a click on either refreshes both fields. There
        /// is no machine check on this path.
        /// </summary>
        private void on_xHiQLarge_Click(object sender, RoutedEventArgs e)
        {
            _hiQLargeStandard = xHiQLargeStandard.IsChecked == true;
            _hiQLargeHD = xHiQLargeHD.IsChecked == true;
        }

        private void on_xEnableExtendedLiveVideo_Changed(object sender, RoutedEventArgs e)
        {
            _enableExtendedLiveVideo = xEnableExtendedLiveVideo.IsChecked == true;
        }

        private void on_xIFrameQCIFs_Changed(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Only this handler updates the thick-box field after construction. The value is read back
        /// through ShowThickBoxOnCulprit.
        /// </summary>
        private void on_xShowThickBoxOnCulprit_Changed(object sender, RoutedEventArgs e)
        {
            _showThickBoxOnCulprit = xShowThickBoxOnCulprit.IsChecked == true;
        }
    }
}
