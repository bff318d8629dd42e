using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView
{
    public partial class ArchiveSchedule : Window
    {
        private    List<ServerViqID> _cameraIDs;
        private    Dictionary<ServerViqID, ArchiverCameraConfiguration> _idToConfigMap;
        private    List<UICamera> _cameras = new List<UICamera>();
        private    ArchiveCameraConfigIntersection _configIntersection;
        private    List<ArchiverCameraConfiguration> _configsToSave;    // configs that need to be saved
        private     List<CyvitixError> _saveErrors;
        private    WebServiceWrapper _wsw;
        private    DataManager _dm;
        private    SecurityManager _sm;

        public event GenericEventHandler<ArchiverCameraConfiguration> EventArchiveScheduleUpdated;

        public ArchiveSchedule(List<UICamera> cameras)
        {
            InitializeComponent();

            xStartTime.ValueChanged += on_StartTimeValueChanged;

           
            _dm = DataManager.GetInstance();            
            _wsw = WebServiceWrapper.GetInstance();           
            _sm = SecurityManager.GetInstance();
          
            _wsw.EventSetArchiverCameraConfigurationCompleted += on_SetArchiverCameraConfigurationCompleted;
          
            bool anyRelevantCameras = false;
            _cameraIDs = new List<ServerViqID>();            
            foreach (UICamera cam in cameras)
            {
                // Video servers and channels are skipped. So are cameras the user does not
                // administer. If none remain, the controls and OK stay disabled.
                if (!cam.IsVideoServer && !cam.IsChannel && _sm.IsAdministratorOnCamera(cam.ID))
                {
                    anyRelevantCameras = true;
                    _cameraIDs.Add(cam.ID);
                    addCamera(cam);
                }
            }

            // This must run after _cameraIDs is filled, because getKnownCameraConfigs filters the
            // server list by it.
            calculateConfigIntersection();
            updateControls();            
            // disable controls
            Misc.Enable(xControls, anyRelevantCameras);
            xOK.IsEnabled = anyRelevantCameras;
        }

        // period in minute
        public int PeriodInMinutes
        {
            get
            {
                 if  (x12Hours.IsChecked == true)
                     return 720;
                 else if (x24Hours.IsChecked == true)
                    return 1440;
                 else if (xCustom.IsChecked == true)
                     {
                         ComboBoxItem item = xCustomPeriod.SelectedItem as ComboBoxItem;
                         if (item != null)
                         {
                             try
                             {
                                 return int.Parse(item.Tag as string);
                             }
                             catch { }
                         }
                     }
                 // Fallback of 1440 minutes (24 hours) when no period option is checked, or when
                 // the custom item has no Tag that parses as an integer.
                 return 1440;
            }   
        }
        public int StartHour
        {
           get
           {
               return xStartTime.Value.Hour;
           }
        }

        public int StartMinute
        {
            get
            {
                return xStartTime.Value.Minute;
            }
        }             
        private void calculateConfigIntersection()
        {
            getKnownCameraConfigs();

            foreach (ServerViqID id in _cameraIDs)
            {
                if (!_idToConfigMap.ContainsKey(id))
                {
                    ArchiverCameraConfiguration cfg = new ArchiverCameraConfiguration();
                    cfg.cameraId = id;
                    // A camera with no stored configuration gets a default of one day (1440
                    // minutes). That way every selected camera has an entry in the intersection.
                    cfg.periodMinutes = Constants.SECONDS_PER_DAY / 60;                    
                    _idToConfigMap[id] = cfg;
                }
            }
           
            // The intersection records, for each field, whether all selected cameras share the
            // same value.
            _configIntersection = new ArchiveCameraConfigIntersection(_idToConfigMap);           
        }

        private void updateControls()
        {
            // Init to unknown state.
            xEventsVideo.IsChecked = false;
            xNonEventsVideo.IsChecked = false;
            x12Hours.IsChecked = false;
            x24Hours.IsChecked = false;
            xCustom.IsChecked = false;
            xStartTime.Value = new DateTime();  

            if (_configIntersection != null)
            {
                // Get single config value, all expected to be identical after intersection.
                ArchiverCameraConfiguration configObj = null;
                // Any non-null entry serves as the reference value. Its fields are used below only
                // where the intersection says they are common.
                foreach (ArchiverCameraConfiguration acc in _idToConfigMap.Values)
                {
                    if (acc != null)
                    {
                        configObj = acc;
                        break;
                    }
                }
                if (configObj == null)
                    return;
                // A box is checked only when all cameras agree and the shared value is true.
                // Otherwise it starts unchecked and gets a problem marker.
                xEventsVideo.IsChecked = _configIntersection.ArchiveEventsCommon && configObj.archiveEvents;
                xNonEventsVideo.IsChecked = _configIntersection.ArchiveNonEventsCommon && configObj.archiveNonEvents;

                if (_configIntersection.PediodCommon)
                {                    
                    // For example, 720 gives 12 h 0 m and selects "12 hours". 1440 selects "24
                    // hours". 90 gives 1 h 30 m and goes to the custom list.
                    int hours = configObj.periodMinutes / 60;
                    int minutes = configObj.periodMinutes % 60;
                    if ((hours == 12 || hours == 24) && minutes == 0)
                    {
                        if (hours == 24)
                            x24Hours.IsChecked = true;
                        else
                            x12Hours.IsChecked = true;
                    }
                    else
                    {
                        xCustom.IsChecked = true;
                        // Custom list items carry their period in minutes as a string Tag, so the
                        // match is a string comparison.
                        string s = configObj.periodMinutes.ToString();
                        xCustomPeriod.SelectedItem = null;
                        for (int i = 0; i < xCustomPeriod.Items.Count; ++i)
                        {
                            ComboBoxItem item = xCustomPeriod.Items[i] as ComboBoxItem;
                            if (item.Tag as string == s)
                            {
                                xCustomPeriod.SelectedItem = item;
                                break;
                            }
                        }
                        // A period that is in neither the fixed options nor the custom list is
                        // shown as 24 hours.
                        if (xCustomPeriod.SelectedItem == null)
                        {
                            xCustom.IsChecked = false;
                            x24Hours.IsChecked = true;
                        }
                    }
                }

                if (_configIntersection.StartTimeCommon)
                {
                    // Only the hour and minute matter. The date part is a placeholder that the
                    // TimeSelector displays without meaning.
                    DateTime t = new DateTime(1000, 1, 1, configObj.startHour, configObj.startMinute, 0);
                    xStartTime.Value = t;                    
                }
                else
                {
                    xStartTime.Value = new DateTime();
                    // Dimmed to show that the cameras disagree. on_StartTimeValueChanged restores
                    // full opacity once the user picks a time.
                    xStartTime.Opacity = 0.5;                   
                }
                validateConfig();
            }

        }
        private void getKnownCameraConfigs()
        {
            // Fetches every camera's archiver configuration and keeps only those for the cameras
            // shown in this dialog.
            ArchiverCameraConfiguration[] configs = _wsw.GetArchiverCameraConfigurations();
            _idToConfigMap = new Dictionary<ServerViqID, ArchiverCameraConfiguration>();            
            foreach (ArchiverCameraConfiguration cfg in configs)
            {
                if (_cameraIDs.Contains(cfg.cameraId))
                {
                    _idToConfigMap[cfg.cameraId] = cfg;
                }
            }
        }

        /// <summary>
        /// Marks every field where the cameras differ and disables OK until each one is resolved.
        /// When several fields differ, focus ends on the last one checked.
        /// </summary>
        private void validateConfig()
        {
            bool hasProblem = false;

            xEventsVideoProblem.Visibility = Visibility.Collapsed;
            xNonEventsVideoProblem.Visibility = Visibility.Collapsed;
            x12HoursProblem.Visibility = Visibility.Collapsed;
            x24HoursProblem.Visibility = Visibility.Collapsed;            
            xStartTimeProblem.Visibility = Visibility.Collapsed;
            xProblemPrompt.Visibility = Visibility.Collapsed;
            // OK is re-enabled here and disabled again below only if a problem remains.
            xOK.IsEnabled = true;

            if (!_configIntersection.ArchiveEventsCommon)
            {
                xEventsVideoProblem.Visibility = Visibility.Visible;                
                hasProblem = true;
                xEventsVideo.Focus();
            }
            if (!_configIntersection.ArchiveNonEventsCommon)
            {
                xNonEventsVideoProblem.Visibility = Visibility.Visible;
                hasProblem = true;
                xNonEventsVideo.Focus();
                
            }
            // don't bother checking period or start time if not scheduled
            if (xEventsVideo.IsChecked == true || xNonEventsVideo.IsChecked == true)
            {
                if (!_configIntersection.PediodCommon)
                {
                    x12HoursProblem.Visibility = Visibility.Visible;
                    x24HoursProblem.Visibility = Visibility.Visible;                    
                    hasProblem = true;
                }
                if (!_configIntersection.StartTimeCommon)
                {
                    xStartTimeProblem.Visibility = Visibility.Visible;                
                    hasProblem = true;
                    xStartTime.Focus();
                }
            }

            if (hasProblem)
            {
                xProblemPrompt.Visibility = Visibility.Visible;
                xOK.IsEnabled = false;
            }
        }

        private void addCamera(UICamera camera)
        {
            // Duplicate cameras are added only once.
            if (!_cameras.Contains(camera))
            {
                _cameras.Add(camera);
                ArchiveScheduleListBoxItem item = new ArchiveScheduleListBoxItem(camera);
                ListBoxItem listitem = new ListBoxItem();
                listitem.Content = item;
                xCameras.Items.Add(listitem);

            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // If saves are still pending, the subscription stays alive after the window closes so
            // the completion handler can collect results. That handler unsubscribes itself once
            // the last pending config has reported.
            if (_configsToSave == null || _configsToSave.Count == 0)
            {
                _wsw.EventSetArchiverCameraConfigurationCompleted -= on_SetArchiverCameraConfigurationCompleted;
            }
        }

        private void xOK_Click(object sender, RoutedEventArgs e)
        {
            // The list is rebuilt on each save. Each config is added before its async call so the
            // completion handler can find and remove it.
            _configsToSave = new List<ArchiverCameraConfiguration>();
            List<ArchiverCameraConfiguration> cfgs = new List<ArchiverCameraConfiguration>();
            foreach (ListBoxItem item in xCameras.Items)
            {
                ArchiveScheduleListBoxItem acItem = item.Content as ArchiveScheduleListBoxItem;
                if (acItem != null)
                {
                    // Only cameras left checked in the list are saved. A camera with no entry in
                    // the map is skipped.
                    if (acItem.IsChecked)
                    {
                        if (acItem.Camera != null)
                        {
                            ArchiverCameraConfiguration cfg;
                            if (_idToConfigMap.TryGetValue(acItem.Camera.ID, out cfg))
                            {
                                cfgs.Add(cfg);
                            }
                        }
                        
                    }
                }
            }
            // checked camera configurations
            foreach (ArchiverCameraConfiguration cfg in cfgs)
            {                
                // A stored period of 0 is treated as unset and replaced by one day (86400 / 60 =
                // 1440 minutes). It is later overwritten if the period is common.
                if (cfg.periodMinutes == 0)
                    cfg.periodMinutes = Constants.SECONDS_PER_DAY / 60;

                // Only fields that are common to all cameras, or that the user has set, are
                // written. A field that still differs keeps each camera's own value. With both
                // video boxes unchecked, validation lets period and start time stay mixed.
                if (_configIntersection.PediodCommon)
                {
                    cfg.periodMinutes = PeriodInMinutes;
                }
                if (_configIntersection.StartTimeCommon)
                {
                    cfg.startHour = StartHour;
                    cfg.startMinute = StartMinute;
                }
                if (_configIntersection.ArchiveEventsCommon)
                {
                    cfg.archiveEvents = xEventsVideo.IsChecked == true;
                }
                if (_configIntersection.ArchiveNonEventsCommon)
                {
                    cfg.archiveNonEvents = xNonEventsVideo.IsChecked == true;
                }
                this._configsToSave.Add(cfg);
                // A synchronous failure only shows a message. The config stays in _configsToSave,
                // so the completion handler will not see the count reach zero for it.
                try
                {
                    // save                    
                    _wsw.SetArchiverCameraConfigurationAsync(cfg);
                }
                catch (CyvitixException ex)
                {
                    CyvitixMessageBox.Show(ex.Error, false);
                }
            }
            Close();
        }

        private void xCameras_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection keeps list rows from staying highlighted. Cameras are chosen
            // through each item's check box.
            xCameras.SelectedIndex = -1;
        }

        /// <summary>
        /// Picking a period means one value will now apply to all cameras, so the difference is
        /// resolved.
        /// </summary>
        private void on_PeriodClick(object sender, RoutedEventArgs e)
        {
            _configIntersection.PediodCommon = true;
            validateConfig();
        }
        
        /// <summary>
        /// Clicking sets one shared value for all cameras.
        /// </summary>
        private void xNonEventsVideo_Click(object sender, RoutedEventArgs e)
        {
            _configIntersection.ArchiveNonEventsCommon = true;
            validateConfig();
        }

        /// <summary>
        /// Clicking sets one shared value for all cameras.
        /// </summary>
        private void xEventsVideo_Click(object sender, RoutedEventArgs e)
        {
            _configIntersection.ArchiveEventsCommon = true;
            validateConfig();
        }

        private void on_StartTimeValueChanged(object sender, EventArgs e)
        {
            _configIntersection.StartTimeCommon = true;
            xStartTime.Opacity = 1.0;
            // Unsubscribe after the first change so that later edits don't redo the work. The
            // start time then counts as common for the rest of the dialog's life.
            xStartTime.ValueChanged -= on_StartTimeValueChanged;            
            validateConfig();
        }
     
        private void on_SetArchiverCameraConfigurationCompleted(ArchiverCameraConfiguration config, CyvitixError err)
        {            
            // Completions for configs this dialog did not submit belong to other dialogs.
            if (config == null || _configsToSave == null || !_configsToSave.Contains(config))
                return;
            Logger.Assert(config != null);
            Logger.Assert(_configsToSave.Contains(config));
            if (err != null)
            {
                // Errors accumulate across all pending saves and are reported once at the end.
                if (_saveErrors == null)
                {
                    _saveErrors = new List<CyvitixError>();
                }
                _saveErrors.Add(err);
            }
            else
            {
                // The event is raised only for configs the server accepted.
                EventsHelper.Fire(EventArchiveScheduleUpdated, config);
            }
            _configsToSave.Remove(config);
            if (_configsToSave.Count == 0)
            {
                if (_saveErrors != null)
                {
                    // Only the first error is shown, even when several saves failed.
                    CyvitixMessageBox.Show(_saveErrors[0], false);
                }                
                // This is the last pending save, so this handler is no longer needed; detaching
                // here pairs with the conditional detach in Window_Closed.
                _wsw.EventSetArchiverCameraConfigurationCompleted -= on_SetArchiverCameraConfigurationCompleted;
            }
        }

    }
}
