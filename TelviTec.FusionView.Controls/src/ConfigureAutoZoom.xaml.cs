/*
 * A WPF dialog that edits per-camera auto-zoom settings: a bit mask of target types (person,
 * vehicle, suspicious) and a magnification limit. The settings live in a static, lazily loaded
 * dictionary keyed by short camera ID, which every dialog and static caller shares. Static
 * accessors fill it from the configured XML file on first use and add default entries for unknown
 * cameras. The constructor copies one camera's values into the checkboxes and xMagnificationLimit,
 * the click handlers keep at least one type checked, and OK persists, broadcasts
 * BroadcastCommandUpdateIQTrackConfig and closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    public partial class ConfigureAutoZoom : Window, ICanBeActivatedFromAnotherProcess
    {
        private bool _isActivatedFromAnotherProcess = false;
        public bool IsActivatedFromAnotherProcess
        {
            get
            {
                return _isActivatedFromAnotherProcess;
            }
            set
            {
                _isActivatedFromAnotherProcess = value;
            }
        }


        /// <summary>
        /// One serialized row of the XML file; TargetTypeMask is built from the SERVER_* bit flags
        /// below.
        /// </summary>
        public class ConfigureAutoZoomEntry
        {
            public string CameraID;
            public int TargetTypeMask;
            public int MagnificationLimit;
        }

        private string _shortIdOfEditedCamera;
        /// <summary>
        /// Equals 0x01 | 0x02 = 3; an entry with this mask and limit AUTO_ZOOM_PIXELATION_LIMIT
        /// counts as default and is left out of the file.
        /// </summary>
        private const int DefaultTargetActivityFilterType = SERVER_PERSON_TYPE | SERVER_VEHICLE_TYPE;

        private const int SERVER_PERSON_TYPE = 0x01;
        private const int SERVER_VEHICLE_TYPE = 0x02;
        private const int SERVER_SUSPICIOUS_TYPE = 0x04;
        public const int DefaultObjectTypes = SERVER_PERSON_TYPE | SERVER_VEHICLE_TYPE;
        /// <summary>
        /// Default magnification limit, also used to replace a stored limit of zero.
        /// </summary>
        public const int AUTO_ZOOM_PIXELATION_LIMIT = 4;

        #region data
        /// <summary>
        /// Null means not yet loaded; ReLoad sets it back to null to force a fresh read.
        /// </summary>
        private static Dictionary<string, ConfigureAutoZoomEntry> _cameraIdToConfigureAutoZoomEntry;
        #endregion

        #region methods
        public ConfigureAutoZoom(string shortCameraID, string cameraName)
        {
            InitializeComponent();

            _shortIdOfEditedCamera = shortCameraID;

            // Seeding _objectTypes here means OK without any click saves the stored mask; the
            // monitoredTypes setter only pushes it into the checkboxes.
            _objectTypes = TargetMaskForCamera(shortCameraID);
            monitoredTypes = _objectTypes;


            xMagnificationLimit.Value = MagnificationLimitForCamera(shortCameraID);

            this.Title = string.Format(UIText.Get("ConfigureAutoZoomTitle"), cameraName);
        }


        /// <summary>
        /// Through ensureConfigureAutoZoomEntry, asking about an unknown camera adds a default
        /// entry to the in-memory dictionary, though not to the file.
        /// </summary>
        public static int TargetMaskForCamera(string shortCameraID)
        {
            ConfigureAutoZoomEntry configureAutoZoomEntry = ensureConfigureAutoZoomEntry(shortCameraID);
            return configureAutoZoomEntry.TargetTypeMask;
        }

        public static int MagnificationLimitForCamera(string shortCameraID)
        {
            ConfigureAutoZoomEntry configureAutoZoomEntry = ensureConfigureAutoZoomEntry(shortCameraID);
            return configureAutoZoomEntry.MagnificationLimit;
        }

        /// <summary>
        /// Truncates to 16 bits, then shifts left one place: mask 3 (person|vehicle) gives 6, mask
        /// 4 (suspicious) gives 8; bit 15 is shifted out.
        /// </summary>
        public static ushort ConvertServerTargetTypeMaskToImportantTargetTypes(int serverTargetTypeMask)
        {
            ushort importantTargetTypes = (ushort)serverTargetTypeMask;
            importantTargetTypes = (ushort)(importantTargetTypes << 1);
            return importantTargetTypes;
        }

        /// <summary>
        /// Replaces the camera's entry, then rewrites the whole file from the dictionary. If the
        /// new values equal the defaults, the camera's row disappears from the file and later loads
        /// fall back to defaults.
        /// </summary>
        public static void PersistEntry(string shortCameraID, int targetMask, int magnificationLimit)
        {
            ensureConfigureAutoZoomLoaded();
            ConfigureAutoZoomEntry configureAutoZoomEntry = new ConfigureAutoZoomEntry();
            configureAutoZoomEntry.CameraID = shortCameraID;
            configureAutoZoomEntry.TargetTypeMask = targetMask;
            configureAutoZoomEntry.MagnificationLimit = magnificationLimit;

            _cameraIdToConfigureAutoZoomEntry[shortCameraID] = configureAutoZoomEntry;

            List<ConfigureAutoZoomEntry> nonDefaultCfgEntries = new List<ConfigureAutoZoomEntry>();
            foreach (ConfigureAutoZoomEntry cfgEntry in _cameraIdToConfigureAutoZoomEntry.Values)
            {
                if (cfgEntry.TargetTypeMask != DefaultTargetActivityFilterType ||
                    cfgEntry.MagnificationLimit != AUTO_ZOOM_PIXELATION_LIMIT)
                    nonDefaultCfgEntries.Add(cfgEntry);
            }


            string xmlString = Util.SerializeObjectToXmlString(nonDefaultCfgEntries, false, false, null);

            string configureAutoZoomFile = Config.GetInstance().GetConfigureAutoZoomFile();
            try
            {
                Util.StoreTextFile(configureAutoZoomFile, xmlString);
                _log.WriteInfo("PersistEntryForCamera: saved to file {0}", configureAutoZoomFile);
            }
            catch (Exception ex)
            {
                // The dictionary has already been updated at this point, so a failed save still
                // leaves the new values in memory until ReLoad.
                CyvitixMessageBox.ShowErrorText("Failed to save " + configureAutoZoomFile + " Exception: " + ex.Message);

            }
        }
        #endregion

        #region static methods


        /// <summary>
        /// Discards all in-memory entries, including unsaved defaults and edits whose save failed,
        /// and reads the file again.
        /// </summary>
        public static void ReLoad()
        {
            _cameraIdToConfigureAutoZoomEntry = null;
            ensureConfigureAutoZoomLoaded();
        }

        private static void ensureConfigureAutoZoomLoaded()
        {
            // Only the first call after startup or ReLoad reads the file; later calls reuse the
            // dictionary.
            if (_cameraIdToConfigureAutoZoomEntry == null)
            {
                string configureAutoZoomFile = Config.GetInstance().GetConfigureAutoZoomFile();
                string xmlInString = Util.LoadTextFile(configureAutoZoomFile);

                List<ConfigureAutoZoomEntry> cfgEntries =
                    Util.DeserializeObjectFromXmlString(xmlInString, typeof(List<ConfigureAutoZoomEntry>), false) as List<ConfigureAutoZoomEntry>;

                _cameraIdToConfigureAutoZoomEntry = new Dictionary<string, ConfigureAutoZoomEntry>();
                // If deserialization yields null, the dictionary stays empty and every camera gets
                // defaults; if a camera ID appears twice, the later row wins.
                if (cfgEntries != null)
                {
                    foreach (ConfigureAutoZoomEntry cfgEntry in cfgEntries)
                    {
                        _cameraIdToConfigureAutoZoomEntry[cfgEntry.CameraID] = cfgEntry;
                    }
                }
            }
        }

        static ConfigureAutoZoomEntry ensureConfigureAutoZoomEntry(string shortCameraID)
        {
            ensureConfigureAutoZoomLoaded();

            ConfigureAutoZoomEntry configureAutoZoomEntry = null;
            if (_cameraIdToConfigureAutoZoomEntry.ContainsKey(shortCameraID))
            {
                configureAutoZoomEntry = _cameraIdToConfigureAutoZoomEntry[shortCameraID];

                // Fixes the cached entry in place, so the zero is replaced only in memory until
                // the next PersistEntry.
                if (configureAutoZoomEntry.MagnificationLimit == 0) // should never happen, but be careful
                    configureAutoZoomEntry.MagnificationLimit = AUTO_ZOOM_PIXELATION_LIMIT;

            }
            else
            {
                // Default values are cached so repeated lookups return the same object; they reach
                // the file only if PersistEntry writes non-default values.
                configureAutoZoomEntry = new ConfigureAutoZoomEntry();
                configureAutoZoomEntry.CameraID = shortCameraID;
                configureAutoZoomEntry.TargetTypeMask = DefaultTargetActivityFilterType;
                configureAutoZoomEntry.MagnificationLimit = AUTO_ZOOM_PIXELATION_LIMIT;

                _cameraIdToConfigureAutoZoomEntry[shortCameraID] = configureAutoZoomEntry;
            }

            return configureAutoZoomEntry;
        }

        private static Logger _log = TelviTec.FusionView.Utilities.Logger.GetInstance();
        #endregion

        #region event handlers

        /// <summary>
        /// Mask that OK persists; the click handlers change it only while at least one box is
        /// checked.
        /// </summary>
        int _objectTypes = DefaultObjectTypes;

        /// <summary>
        /// Write-only. A value with none of the three bits set is ignored, leaving the checkboxes
        /// in their XAML state while _objectTypes keeps the stored value.
        /// </summary>
        private int monitoredTypes
        {
            set
            {
                if (((value & SERVER_PERSON_TYPE) != 0) ||
                    ((value & SERVER_VEHICLE_TYPE) != 0) ||
                    ((value & SERVER_SUSPICIOUS_TYPE) != 0))
                {
                    int objTypes = value;

                    xPerson.IsChecked = ((objTypes & SERVER_PERSON_TYPE) != 0);
                    xVehicle.IsChecked = ((objTypes & SERVER_VEHICLE_TYPE) != 0);
                    xSuspicious.IsChecked = ((objTypes & SERVER_SUSPICIOUS_TYPE) != 0);
                }
            }
        }

        /// <summary>
        /// Rebuilds the mask from the checkboxes, e.g. person and suspicious checked gives 0x01 |
        /// 0x04 = 5.
        /// </summary>
        private int getMonitoredTypes()
        {
            int objTypes = 0;

            if (xPerson.IsChecked == true) objTypes |= SERVER_PERSON_TYPE;
            if (xVehicle.IsChecked == true) objTypes |= SERVER_VEHICLE_TYPE;
            if (xSuspicious.IsChecked == true) objTypes |= SERVER_SUSPICIOUS_TYPE;

            return objTypes;
        }


        /// <summary>
        /// Unchecking the last checked box re-checks it and keeps the previous _objectTypes, so the
        /// dialog never produces an empty mask.
        /// </summary>
        private void on_xPerson_Click(object sender, RoutedEventArgs e)
        {
            int objTypes = getMonitoredTypes();
            if (objTypes == 0)
            {
                xPerson.IsChecked = true;
                return;
            }

            _objectTypes = objTypes;
        }

        /// <summary>
        /// Same rule as the person box: the last checked type cannot be cleared.
        /// </summary>
        private void on_xVehicle_Click(object sender, RoutedEventArgs e)
        {
            int objTypes = getMonitoredTypes();
            if (objTypes == 0)
            {
                xVehicle.IsChecked = true;
                return;
            }

            _objectTypes = objTypes;
        }

        /// <summary>
        /// Same rule again for the suspicious box.
        /// </summary>
        private void on_xSuspicious_Click(object sender, RoutedEventArgs e)
        {
            int objTypes = getMonitoredTypes();
            if (objTypes == 0)
            {
                xSuspicious.IsChecked = true;
                return;
            }

            _objectTypes = objTypes;
        }

        /// <summary>
        /// Persisting first updates the shared dictionary before the broadcast goes out; a failed
        /// file save only shows an error box and does not stop the broadcast or the close.
        /// </summary>
        private void on_xOK_Click(object sender, RoutedEventArgs e)
        {
            PersistEntry(_shortIdOfEditedCamera, _objectTypes, xMagnificationLimit.Value);

            ExtendedViewManager extendedViewManager = ExtendedViewManager.GetInstance();
            extendedViewManager.BroadcastCommandUpdateIQTrackConfig();
            this.Close();

        }

        /// <summary>
        /// Nothing is persisted, but a default entry the constructor may have added stays in
        /// memory.
        /// </summary>
        private void xCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
