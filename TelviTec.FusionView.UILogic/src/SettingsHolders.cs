using System;
using System.Collections.Generic;
using System.Windows.Resources;
using System.Xml;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
#pragma warning disable 1591
    /// <summary>
    /// Each FoundationSettingsHolder stores all of the settings that a given FusionView instance can push down to the DVRs.
    /// 
    /// <para>
    /// The community version supports only one FoundationSettingsHolder.
    /// </para>
    /// </summary>
    [Serializable]
    public class FoundationSettingsHolder
    {
        /// <summary>
        /// The list of the disk settings. The size of each settings holder should match the number of video servers for each DVR
        /// (including the root server).
        /// </summary>
        public List<VideoServerSettingsHolder> SettingHolders
        {
            get
            {
                return _settingHolders;
            }
            set
            {
                _settingHolders = value;
            }
        }

        /// <summary>
        /// The storage capacity which this Profile can push down, in GB.
        /// </summary>
        public int StorageCapacity
        {
            get
            {
                return _storageCapacity;
            }
            set
            {
                _storageCapacity = value;
            }
        }

        /// <summary>
        /// The retention days which can be pushed down by this Profile.
        /// </summary>
        public int RetentionDays
        {
            get
            {
                return _retentionDays;
            }
            set
            {
                _retentionDays = value;
            }
        }

        /// <summary>
        /// Percentage of space allocated to each server.
        /// </summary>
        public List<int> Allocations
        {
            get
            {
                return _allocations;
            }
            set
            {
                _allocations = value;
            }
        }

        /// <summary>
        /// Holds all of the settings for each video server for a DVR. This allows us to push down different settings to different
        /// video servers.
        /// </summary>
        private List<VideoServerSettingsHolder> _settingHolders = new List<VideoServerSettingsHolder>();

        private List<int> _allocations = new List<int>();

        /// <summary>
        /// Contains the total disk space which can be allocated to DVRs which push down this Profile.
        /// </summary>
        private int _storageCapacity;

        /// <summary>
        /// The retention days for this profile.
        /// </summary>
        private int _retentionDays;

        /// <summary>
        /// Global instance of the DataManager.
        /// </summary>
        private DataManager _dm = DataManager.GetInstance();

        private Logger _log = Logger.GetInstance();
    }


    /// <summary>
    /// Each VideoServerSettingsHolder stores all of the settings that can be pushed down to a given video server.
    /// It is serialized out and stored to Admin.xml.
    /// </summary>
    [Serializable]
    public class VideoServerSettingsHolder
    {

        /// <summary>
        /// Sets the <see cref="TelviTec.WebServiceProxy.ServerViqID"/> of the video server whose settings are being referenced by this object.
        /// 
        /// <para>
        /// It also sets the camera IDs of the subcameras.
        /// </para>
        /// </summary>
        /// <param name="vsId"><see cref="TelviTec.WebServiceProxy.ServerViqID"/> of the video server being whose settings are referenced.</param>
        /// <returns>Returns true if the method call is successful otherwise false.</returns>
        public bool SetVideoServerID(ServerViqID vsId)
        {
            UICamera videoServer = _dm.FindCamera(vsId);
            if (videoServer == null)
            {
                Logger.Fail("SetVideoServerID: videoServer is null");
                return false;
            }

            // The first holder is the root server and each later holder maps to one channel, so
            // holders must number exactly one more than the channels. For example, 4 channels need
            // 5 holders. A mismatch returns false before any ID is changed.
            if (videoServer.ChannelIDs.Count != _settingHolders.Count - 1)
            {
                Logger.Fail("Number of channels and setting holders don't match");
                return false;
            }

            // IDs are assigned by position, so holder order must match the server's channel order.
            _settingHolders[0].CameraID = vsId;
            for (int i = 0; i < videoServer.ChannelIDs.Count; i++)
            {
                _settingHolders[i + 1].CameraID = videoServer.ChannelIDs[i];
            }

            return true;
        }

        /// <summary>
        /// A list of <see cref="TelviTec.FusionView.UILogic.CameraSettingsManager"/> instances from which 
        /// camera-specific settings for each of the cameras for a given video server, can be retrieved.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<CameraSettingsManager> SettingsManagers
        {
            // Builds a new list on every read, reopening each camera and reapplying the stored
            // settings. Callers that read this more than once get separate manager objects.
            get
            {
                // Generate the list of Camera Settings Managers.
                List<CameraSettingsManager> settingsManagers = new List<CameraSettingsManager>();
                foreach (CameraSettingsHolder settingHolder in _settingHolders)
                {
                    UICamera cam = _dm.FindCamera(settingHolder.CameraID);
                    // Holders whose CameraID no longer resolves to a camera are dropped silently,
                    // so the returned list can be shorter than SettingHolders and its indexes then
                    // stop lining up.
                    if (cam != null)
                    {
                        CameraSettingsManager settingsManager = new CameraSettingsManager();
                        settingsManager.OpenCamera(cam);
                        settingsManager.ServerEmailRecipients = settingHolder.EmailRecipients;
                        settingsManager.ServerNotificationServers = settingHolder.NotificationServers;
                        foreach (CameraSetting setting in settingHolder.Settings)
                        {
                            // if the string value read from the Admin.xml is "null" then set that value as actual null
                            if (setting.Value == "null")
                                setting.Value = null;

                            settingsManager[setting.Name] = setting.Value;
                        }
                        settingsManagers.Add(settingsManager);
                    }
                }
                return settingsManagers;
            }
            // Appends to the existing holders rather than replacing them, so assigning twice
            // duplicates entries.
            set
            {
                foreach (CameraSettingsManager camSetMgr in value)
                {
                    _settingHolders.Add(new CameraSettingsHolder(camSetMgr));
                }
            }
        }

        private List<CameraSettingsHolder> _settingHolders = new List<CameraSettingsHolder>();

        /// <summary>
        /// A list of the settings holders for the DVR. The order is significant and should be the same
        /// on all DVRs. The first entry is the root server, and the subsequent entries re the camera channels.
        /// </summary>
        public List<CameraSettingsHolder> SettingHolders
        {
            get
            {
                return _settingHolders;
            }
            set
            {
                _settingHolders = value;
            }
        }

        private DataManager _dm = DataManager.GetInstance();

        private static Logger _log = Logger.GetInstance();

        /// <summary>
        /// Obtain the <see cref="TelviTec.FusionView.UILogic.VideoServerSettingsHolder"/> object corresponding to a video server on a DVR. 
        /// </summary>
        /// <param name="videoServer"><see cref="TelviTec.FusionView.UILogic.UICamera"/> object corresponding to a video server on the given DVR.</param>
        /// <returns><see cref="TelviTec.FusionView.UILogic.VideoServerSettingsHolder"/> object corresponding to the given video server.</returns>
        public static VideoServerSettingsHolder MakeVideoServerSettingsHolder(UICamera videoServer)
        {
            // A null server gives null rather than an empty holder.
            if (videoServer == null)
                return null;
            VideoServerSettingsHolder videoServerSettingsHolder = new VideoServerSettingsHolder();
            CyvitixError error = null;

            // Generate the set of Camera Settings Manager objects.  One for the Video Server,
            // the others for each camera in the Video Server
            List<CameraSettingsManager> settingsManagers = new List<CameraSettingsManager>();
            CameraSettingsManager serverSettingsManager = new CameraSettingsManager();
            // The server's manager must come first; SetVideoServerID and the push rely on index 0
            // being the root server.
            settingsManagers.Add(serverSettingsManager); // The first one is always the video server
            serverSettingsManager.OpenCamera(videoServer);

            var ch = videoServer.SubCameras;
            foreach (UICamera childCamera in ch)
            {
                CameraSettingsManager cameraSettingsManager = new CameraSettingsManager();
                settingsManagers.Add(cameraSettingsManager);
                cameraSettingsManager.OpenCamera(childCamera);
            }

            foreach (CameraSettingsManager camSetMgr in settingsManagers)
            {
                // One camera failing to load makes the whole holder null, and the error detail is
                // discarded.
                if (!camSetMgr.LoadAllSettingsFromCamera(out error))
                    return null;
                camSetMgr.LoadEmailRecipientsFromCamera(true);
                camSetMgr.LoadNotificationServersFromCamera(true, false);
            }

            videoServerSettingsHolder.SettingsManagers = settingsManagers;
            
            return videoServerSettingsHolder;
        }

        /// <summary>
        /// Serializes all relevant settings from a Video Server to a VideoServerSettingsHolder object.
        /// This function should push each of these objects.
        /// 
        /// The deserialization process should push these settings back down to the Video Server.
        /// </summary>
        public static CyvitixError PushSettingsHolderToVideoServer(VideoServerSettingsHolder videoServerSettings,
                                                               UICamera videoServer)
        {
            CyvitixError error = null;

            // we don't have point IDs until the videoServerSettings are deserialized
            if (!videoServerSettings.SetVideoServerID(videoServer.ID))
                return new CyvitixError("ErrCameraSettingsWrite", videoServer.Name);

            // SettingsManagers is rebuilt on each access, so it is read once here. Index i is also
            // used to read SettingHolders[i], so nothing is pushed if a holder was dropped for a
            // missing camera.
            List<CameraSettingsManager> settingsManagers = videoServerSettings.SettingsManagers;
            if (settingsManagers.Count != videoServerSettings.SettingHolders.Count)
                return new CyvitixError("ErrCameraSettingsWrite", videoServer.Name);
            for (int i = 0; i < settingsManagers.Count; i++)
            {
                CameraSettingsManager settingManager = settingsManagers[i];
                // Copying into an array means the logging and the push see a fixed snapshot of the
                // holder's settings.
                CameraSetting[] settingList = new CameraSetting[videoServerSettings.SettingHolders[i].Settings.Count];
                videoServerSettings.SettingHolders[i].Settings.CopyTo(settingList);
                try
                {
                    _log.Write("Will PushCameraSettingsArrayToCamera: {0}", settingManager.Camera.ID.ToStringShort());
                    foreach (CameraSetting set in settingList)
                    {
                        _log.Write("  " + set.Name + ": " + set.Value);
                    }

                    settingManager.PushCameraSettingsArrayToCamera(settingList);
                }
                catch (Exception e)
                {
                    _log.WriteError("Exception in PushCameraSettingsArrayToCamera for {0}: {1}", videoServer.Name, e.Message);
                    error = new CyvitixError("ErrCameraSettingsWrite", videoServer.Name);
                    // Stops at the first camera that fails, so later cameras are not pushed. The
                    // error names the server, not the camera that failed.
                    break;
                }
            }

            return error;
        }
    }

    /// <summary>
    /// Each CameraSettingsHolder stores all of the serializable settings for a given camera. This is used in the VideoServerSettingsHolder above.
    /// </summary>
    [Serializable]
    public class CameraSettingsHolder
    {

        /// <summary>
        /// Parameterless constructor needed by XmlSerializer.
        /// </summary>
        public CameraSettingsHolder()
        {
        }

        internal CameraSettingsHolder(CameraSettingsManager settingsManager)
        {
            // Keeps references to the manager's recipient and server lists rather than copies.
            CameraID = settingsManager.Camera.ID;
            EmailRecipients = settingsManager.ServerEmailRecipients;
            NotificationServers = settingsManager.ServerNotificationServers;
            Settings = settingsManager.MakeSerializedSettings();
        }

        private ServerViqID _cameraId;

        /// <summary>
        /// The Cyvitix ID of the camera these settings will be pushed to.
        /// </summary>
        public ServerViqID CameraID
        {
            get
            {
                return _cameraId;
            }
            set
            {
                _cameraId = value;
            }
        }

        private List<UIEmailRecipient> _emailRecipients = new List<UIEmailRecipient>();

        /// <summary>
        /// The Email recipients which will be pushed down to this camera.
        /// </summary>
        public List<UIEmailRecipient> EmailRecipients
        {
            get
            {
                return _emailRecipients;
            }
            set
            {
                _emailRecipients = value;
            }
        }

        private List<UINotificationServerConfig> _notificationServers = new List<UINotificationServerConfig>();

        /// <summary>
        /// The NVR (notification) servers which will be pushed down to this camera.
        /// </summary>
        public List<UINotificationServerConfig> NotificationServers
        {
            get
            {
                return _notificationServers;
            }
            set
            {
                _notificationServers = value;
            }
        }

        private List<CameraSetting> settings = new List<CameraSetting>();

        /// <summary>
        /// The settings which will be pushed down to this camera. Most of the settings are the
        /// H.264 settings, resolution, frame rate and bit rate.
        /// </summary>
        public List<CameraSetting> Settings
        {
            get
            {
                return settings;
            }
            set
            {
                settings = value;
            }
        }

    }

    /// <summary>
    /// Holds a tentative archiving schedule to apply to multiple cameras.  Since multiple cameras can have
    /// different archiving schedules, this class computes the intersection of all the schedules
    /// to determine which settings need to be corrected to apply this schedule to all cameras.
    /// </summary>
    public class ArchiveCameraConfigIntersection
    {
        TelviTec.WebServiceProxy.ArchiverCameraConfiguration _config;
        bool _pediodCommon = true;
        bool _startTimeCommon = true;
        bool _archiveEventsCommon = true;
        bool _archiveNonEventsCommon = true;

        /// <summary>
        /// Construct, taking list of archive configurations as a parameter
        /// </summary>
        /// <param name="idToConfigMap">dictionary mapping camera names to archive configuration structs</param>
        public ArchiveCameraConfigIntersection(Dictionary<ServerViqID, ArchiverCameraConfiguration> idToConfigMap)
        {
            // The first configuration becomes the reference and the others are compared with it.
            // With an empty dictionary _config stays null and every flag stays true.
            foreach (var camConfig in idToConfigMap.Values)
            {
                // The object cast forces a reference comparison, bypassing any == overload on the
                // configuration type.
                if ((object)_config == null)
                    _config = camConfig;
                else
                {
                    if (_config.periodMinutes != camConfig.periodMinutes)
                        _pediodCommon = false;

                    // Start hour and start minute share one flag; a difference in either clears
                    // it.
                    if (_config.startHour != camConfig.startHour)
                        _startTimeCommon = false;

                    if (_config.startMinute != camConfig.startMinute)
                        _startTimeCommon = false;

                    if (_config.archiveEvents != camConfig.archiveEvents)
                        _archiveEventsCommon = false;

                    if (_config.archiveNonEvents != camConfig.archiveNonEvents)
                        _archiveNonEventsCommon = false;
                }
            }
        }

        /// <summary>
        /// Returns true if the archive period is common (or only one camera is selected), otherwise false
        /// </summary>
        /// <returns>true if the archive period is common (or only one camera is selected), otherwise false</returns>
        public bool PediodCommon
        {
            get { return _pediodCommon; }
            set { _pediodCommon = value; }
        }

        /// <summary>
        /// Returns true if the archive start time is common (or only one camera is selected), otherwise false
        /// </summary>
        /// <returns>true if the archive start time is common (or only one camera is selected), otherwise false</returns>
        public bool StartTimeCommon
        {
            get { return _startTimeCommon; }
            set { _startTimeCommon = value; }
        }

        /// <summary>
        /// Returns true if the archive event setting is common (or only one camera is selected), otherwise false
        /// </summary>
        /// <returns>true if the archive event setting is common (or only one camera is selected), otherwise false</returns>
        public bool ArchiveEventsCommon
        {
            get { return _archiveEventsCommon; }
            set { _archiveEventsCommon = value; }
        }

        /// <summary>
        /// Returns true if the archive non-event setting is common (or only one camera is selected), otherwise false
        /// </summary>
        /// <returns>true if the archive non-event setting is common (or only one camera is selected), otherwise false</returns>
        public bool ArchiveNonEventsCommon
        {
            get { return _archiveNonEventsCommon; }
            set { _archiveNonEventsCommon = value; }
        }
    }
#pragma warning restore 1591
}
