/*
 * Exports a device's configuration to XML files and imports such files back onto one or more
 * devices, through the web service wrapper and the camera settings manager. Export builds one
 * ViqDeviceConfigurationExport per device with prepareExportObject. A video server is written as a
 * list, server first and then its channels; any other device is written as a single object.
 * ImportSeveralCameras stores the chosen components, the message list and the progress counters in
 * fields, then on a worker thread matches each device to a file and routes it through importCamera
 * or importVideoServer. Those call the mayImport* methods, each of which acts only when its
 * component was selected, so they rely on ImportSeveralCameras having set the shared fields first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Resources;
using System.IO;
using System.Threading;

namespace TelviTec.FusionView.UILogic
{
    public class UICameraBackup
    {
        /// <summary>
        /// Selectable parts of an import. IpAddressAndPorts and Settings split the setting list in
        /// mayImportSettings, and ConnectionIpAddressAndPorts and StreamingProtocol split the
        /// connection record in mayImportConnectionInfo; each other value gates one mayImport*
        /// method.
        /// </summary>
        public enum Components
        {
            /// <summary>
            /// Selects only the settings whose names isIpAddressOrPortSetting lists; they are
            /// pushed through the settings manager.
            /// </summary>
            IpAddressAndPorts,
            /// <summary>
            /// Selects the ports in the connection record, and the address too when the file's
            /// DeviceID equals the device's own ID.
            /// </summary>
            ConnectionIpAddressAndPorts,
            /// <summary>
            /// Selects connectionOptions in the connection record.
            /// </summary>
            StreamingProtocol,
            /// <summary>
            /// Selects replacing all rules, ROIs and LOIs on the device with those in the file.
            /// </summary>
            ROIsLOIsRules,
            /// <summary>
            /// Selects every setting not listed by isIpAddressOrPortSetting.
            /// </summary>
            Settings,
            /// <summary>
            /// Selects replacing all schedules on the device with the file's holidays.
            /// </summary>
            Holidays,
            /// <summary>
            /// Selects copying the exported rights into the device's Operators group.
            /// </summary>
            OperatorPermissions,
            /// <summary>
            /// Selects replacing the device's users, except the account of the current session.
            /// </summary>
            Users,
        }

        /// <summary>
        /// DeviceType strings written on export and compared on import; capability bits of the
        /// device decide which one applies.
        /// </summary>
        const string DEVICE_TYPE_ICVR = "SD";
        const string DEVICE_TYPE_MEGAPIXEL = "HD";
        const string DEVICE_TYPE_ENCODER = "Encoder";
        const string DEVICE_TYPE_VIDEO_SERVER = "VS";

        private Logger _log = Logger.GetInstance();
        private DataManager _dm = DataManager.GetInstance();
        private WebServiceWrapper _wsw = WebServiceWrapper.GetInstance();
        /// <summary>
        /// Shared by export and import; each use calls OpenCamera first, so the manager works on
        /// the device named by the latest call.
        /// </summary>
        private CameraSettingsManager _settingsMgr = new CameraSettingsManager();
        private SecurityManager _securityMgr = SecurityManager.GetInstance();

        /// <summary>
        /// Set by ImportSeveralCameras and read by the import methods running on the worker thread.
        /// </summary>
        private HashSet<Components> _components;
        private MessageList _messlist;
        private bool _fromFileRatherThanFolder;
        private string _fileOrFolderName;
        private List<UICamera> _cameras;
        /// <summary>
        /// Progress counters shown in the message list: _cameraCount counts each device plus each
        /// of its channels, and _nowProcessing grows as importCamera and importVideoServer reach
        /// each device or channel.
        /// </summary>
        private int _nowProcessing;
        private int _cameraCount;

        /// <summary>
        /// Writes one device's configuration as a single XML object; returns true only when
        /// prepareExportObject produced a record and the file was written, otherwise false.
        /// </summary>
        public bool ExportCamera(UICamera camera, string fullFileName)
        {
            bool status = false;
            // step holds the last stage reached, so the log line says where an exception came
            // from.
            string step = "started";
            try
            {
                ViqDeviceConfigurationExport vi = prepareExportObject(camera);
                if (vi != null)
                {
                    step = "serializing the whole thing";
                    string fileText = Util.SerializeObjectToXmlString(vi, false);
                    step = "writing to file " + fullFileName;
                    Util.StoreTextFile(fullFileName, fileText);
                    status = true;
                }
            }
            catch (Exception ex)
            {
                _log.WriteError("ExportCamera: step {0}: Exception: {1}", step, ex.Message);
            }
            return status;
        }

        /// <summary>
        /// Writes a video server and its channels as one XML list, server first and channels in
        /// ChannelIDs order; importVideoServer reads the list back by these positions.
        /// </summary>
        public bool ExportVideoServer(UICamera videoServer, string fullFileName)
        {
            bool status = true;
            string step = "started";
            try
            {
                List<ViqDeviceConfigurationExport> viList = new List<ViqDeviceConfigurationExport>();
                List<UICamera> cameraList = new List<UICamera>();
                cameraList.Add(videoServer);
                foreach (ServerViqID camId in videoServer.ChannelIDs)
                {
                    UICamera channel = _dm.FindCamera(camId);
                    // Channel IDs not found in DataManager are left out of the list.
                    if (channel != null)
                    {
                        cameraList.Add(channel);
                    }
                }

                foreach (UICamera camera in cameraList)
                {
                    ViqDeviceConfigurationExport vi = prepareExportObject(camera);
                    // One failed entry aborts the whole export, so no file is written and false is
                    // returned.
                    if (vi == null)
                    {
                        status = false;
                        break;
                    }
                    else
                    {
                        viList.Add(vi);
                    }
                }

                if (status)
                {
                    step = "serializing the whole thing";
                    string fileText = Util.SerializeObjectToXmlString(viList, false);
                    step = "writing to file " + fullFileName;
                    Util.StoreTextFile(fullFileName, fileText);
                }
            }
            catch (Exception ex)
            {
                _log.WriteError("ExportVideoServer: step {0}: Exception: {1}", step, ex.Message);
                status = false;
            }
            return status;
        }

        /// <summary>
        /// Builds the export record for one device, or returns null after logging the failing step
        /// if anything throws. Connection info, rules, holidays and users are gathered only for a
        /// device that is not a channel; ROIs, LOIs and settings are gathered for every device.
        /// </summary>
        private ViqDeviceConfigurationExport prepareExportObject(UICamera camera)
        {
            string step = "started";
            ViqDeviceConfigurationExport vi = new ViqDeviceConfigurationExport();

            try
            {
                vi.DeviceConfigurationExportVersion = "1.0";

                step = "camera.ConvertToRaw";
                ServerCamera rawCamera = camera.ConvertToRaw();

                // A missing id or data leaves the matching fields null in the record.
                if (rawCamera.id != null)
                {
                    vi.DeviceID = rawCamera.id.ToStringShort();
                }
                if (rawCamera.data != null)
                {
                    vi.DeviceName = rawCamera.data.name;
                    vi.DeviceDescription = rawCamera.data.description;
                }
                // Channels skip this block, so their records keep ConnectionInfo, Rules, Holidays
                // and Users null and OperatorPermissions zero.
                if (!camera.IsChannel)
                {
                    // DeviceType starts as the SD value and is replaced by the first capability
                    // bit found, tested in the order 0x2000, 0x1, 0x20.
                    vi.DeviceType = DEVICE_TYPE_ICVR;
                    if ((rawCamera.capabilities & 0x00002000) != 0)
                    {
                        vi.DeviceType = DEVICE_TYPE_VIDEO_SERVER;
                    }
                    else if ((rawCamera.capabilities & 0x00000001) != 0)
                    {
                        vi.DeviceType = DEVICE_TYPE_ENCODER;
                    }
                    else if ((rawCamera.capabilities & 0x00000020) != 0)
                    {
                        vi.DeviceType = DEVICE_TYPE_MEGAPIXEL;
                    }

                    step = "getting ConnectionInfo";
                    vi.ConnectionInfo = rawCamera.cameraConnection;

                    step = "getting rules";
                    // A failure while reading rules aborts the export for any device except a
                    // video server, whose record keeps an empty rule list.
                    try
                    {
                        List<UIRule> ruleList = _wsw.GetCameraRules(camera.ID);
                        vi.Rules = new List<RawRule>();
                        foreach (UIRule rule in ruleList)
                        {
                            RawRule raw = rule.ConvertToRaw();
                            vi.Rules.Add(raw);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!camera.IsVideoServer)
                        {
                            throw ex;
                        }
                        // ignore error from video server which does not support Rules
                    }

                    step = "getting holidays";
                    vi.Holidays = new List<UIHoliday>();
                    // Only the first schedule returned is exported. Its entries become holidays,
                    // and a missing start or end date is replaced with the current time.
                    ServerSchedule[] schedAry = _wsw.GetAllSchedules(camera);
                    if (schedAry != null && schedAry.Length > 0)
                    {
                        ServerSchedule sched = schedAry[0];
                        if (sched != null && sched.data != null && sched.data.scheduleEntries != null)
                        {
                            foreach (ServerScheduleEntry holiday in sched.data.scheduleEntries)
                            {
                                DateTime startDate = holiday.startDate ?? DateTime.Now;
                                DateTime endDate = holiday.endDate ?? DateTime.Now;
                                string name = holiday.name;
                                UIHoliday h = new UIHoliday(startDate, endDate, name);
                                vi.Holidays.Add(h);
                            }
                        }
                    }

                    step = "getting users";
                    exportUsers(camera, vi);
                }

                step = "getting rois and lois";
                // ROIs and LOIs are the raw arrays from ConvertToRaw, taken for channels as well.
                vi.ROIs = rawCamera.rois;
                vi.LOIs = rawCamera.lois;

                step = "getting settings";
                // The main settings are loaded from the device first. Email recipients and
                // notification servers are loaded only after that load succeeds, and all of it is
                // serialized afterwards.
                _settingsMgr.OpenCamera(camera);
                if (_settingsMgr.LoadAllSettingsFromCamera(out CyvitixError err))
                {
                    step = "getting email recipients";
                    _settingsMgr.LoadEmailRecipientsFromCamera(false);

                    step = "getting notification servers";
                    _settingsMgr.LoadNotificationServersFromCamera(false, false);

                    step = "serializing settings";
                    vi.Settings = _settingsMgr.MakeSerializedSettings();
                }
                else
                {
                    // When the settings load fails, the detailed error is logged if one came back,
                    // and the method throws so that the whole record becomes null.
                    if (err != null)
                    {
                        err.LogError();
                    }
                    throw new Exception("LoadAllSettingsFromCamera failed");
                }
            }
            catch (Exception ex)
            {
                _log.WriteError("prepareExportObject for {0}: step {1}: Exception: {2}", camera.ID, step, ex.Message);
                return null;
            }

            return vi;
        }

        /// <summary>
        /// Serialized form of one device's configuration; these public fields are what goes into
        /// the XML file and what import reads back.
        /// </summary>
        public class ViqDeviceConfigurationExport
        {
            public string DeviceConfigurationExportVersion;
            public string DeviceID;
            public string DeviceName;
            public string DeviceDescription;
            public string DeviceType;
            public ServerCameraConnection ConnectionInfo;
            public ServerRoi[] ROIs;
            public ServerLoi[] LOIs;
            public List<RawRule> Rules;
            public List<CameraSetting> Settings;
            public List<UIHoliday> Holidays;
            public long OperatorPermissions;
            public List<ExportedUser> Users;
        }

        /// <summary>
        /// One user as read from a device. Password holds the value from the device's user record,
        /// and import marks it as not clear text.
        /// </summary>
        public class ExportedUser
        {
            public string Name;
            public string Password;
            public string FullName;
            public string GroupName;
        }

        /// <summary>
        /// Starts the import on a background thread and returns before it finishes; progress and
        /// results reach the user only through messlist. If cameras, components or messlist is
        /// null, it logs and does nothing.
        /// </summary>
        public void ImportSeveralCameras(List<UICamera> cameras, bool fromFileRatherThanFolder, string fileOrFolderName, HashSet<Components> components, MessageList messlist)
        {
            if (cameras == null || components == null || messlist == null)
            {
                _log.WriteError("ImportSeveralCameras: invalid parameters: components is null: {0}, messList is null: {1}, cameras is null: {2}", components == null, messlist == null, cameras == null);
                return;
            }

            _cameras = cameras;
            _components = components;
            _messlist = messlist;

            // The indeterminate progress bar and the hidden OK button stay until the completion
            // delegate restores them.
            _messlist.ProgressIsIndeterminate = true;
            _messlist.ShowProgressBar = true;
            _messlist.HideOKButton = true;

            _fromFileRatherThanFolder = fromFileRatherThanFolder;
            _fileOrFolderName = fileOrFolderName;
            _nowProcessing = 0;
            _cameraCount = 0;
            foreach (UICamera camera in cameras)
            {
                _cameraCount++;
                // Example: two devices, one of them a video server with four channels, give 1 + 1
                // + 4 = 6, and the limit passed to DoThread is then 600000.
                _cameraCount += camera.ChannelIDs.Count;    // number of channels
            }
            _messlist.PreText = UIText.Format("ImportingDeviceConfigurations", _nowProcessing, _cameraCount);

            MiscUtils.DoThread("ImportingDeviceConfigurations", 100000 * _cameraCount, delegate {
                // File mode: the same file is offered to every selected device, and
                // importCameraIfFileCompatible decides for each device whether it applies.
                if (_fromFileRatherThanFolder)
                {
                    string viString = Util.LoadTextFile(_fileOrFolderName);
                    if (viString == "")
                    {
                        _messlist.AddMessage("", "", "", UIText.Format("DeviceImportFileAbsentOrInvalid", _fileOrFolderName));
                    }

                    // The content is tried first as a single device record and, if that yields
                    // null, as a list, which is the form a video server export takes.
                    ViqDeviceConfigurationExport vi = Util.DeserializeObjectFromXmlString(viString, typeof(ViqDeviceConfigurationExport), false) as ViqDeviceConfigurationExport;
                    List<ViqDeviceConfigurationExport> viList = null;

                    if (vi == null)
                    {
                        viList = Util.DeserializeObjectFromXmlString(viString, typeof(List<ViqDeviceConfigurationExport>), false) as List<ViqDeviceConfigurationExport>;
                        if (viList == null)
                        {
                            _messlist.AddMessage("", "", "", UIText.Format("DeviceImportFileInvalid", _fileOrFolderName));
                            return;
                        }
                    }

                    foreach (UICamera camera in _cameras)
                    {
                        if (vi != null)
                        {
                            importCameraIfFileCompatible(camera, vi);
                        }
                        else if (viList != null)
                        {
                            importCameraIfFileCompatible(camera, viList);
                        }
                    }
                }
                else
                {
                    // Folder mode: each device gets the file whose DeviceID equals its own short
                    // ID; a device without such a file gets a message and is skipped.
                    Dictionary<string, object> files = getImportFilesFromFolder(_fileOrFolderName, _messlist);

                    foreach (UICamera camera in _cameras)
                    {
                        string deviceId = camera.ID.ToStringShort();
                        if (files.ContainsKey(deviceId))
                        {
                            importCameraIfFileCompatible(camera, files[deviceId]);
                        }
                        else
                        {
                            _messlist.AddMessage(camera.Name, "", "", UIText.Get("DeviceImportNoFileForCamera"));
                            _log.WriteError(UIText.Get("DeviceImportNoFileForCamera") + "  " + camera.Name);
                        }
                    }
                }
            }, delegate(Exception ex) {
                // This completion delegate reports a ThreadAbortException as a timeout and any
                // other exception as a failure. In every case it then restores the progress bar
                // and OK button and sets the completion text.
                if (ex is ThreadAbortException)
                {
                    _messlist.PreText = UIText.Get("OperationTimedOut") + ".";
                    _log.WriteError(_messlist.PreText);
                }
                else if (ex != null)
                {
                    _messlist.PreText = UIText.Get("OperationFailed") + ". " + UIText.Get("Exception") + ": " + ex.Message;
                    _log.WriteError(_messlist.PreText);
                }
                _messlist.ShowProgressBar = false;
                _messlist.ProgressIsIndeterminate = false;
                _messlist.HideOKButton = false;
                _messlist.PostText = UIText.Get("ExportStatusCompleted");
            }, ThreadPriority.BelowNormal);
        }

        /// <summary>
        /// Sends one device to importCamera or importVideoServer when the configuration fits it,
        /// otherwise adds an incompatible-file message. A single record fits a device that is not a
        /// video server only when DeviceType matches its capability bits, tested as 0x1, then 0x20,
        /// else SD. A list fits only a video server.
        /// </summary>
        private void importCameraIfFileCompatible(UICamera camera, object config)
        {
            bool match = true;
            ViqDeviceConfigurationExport vi = config as ViqDeviceConfigurationExport;
            if (vi != null && !camera.IsVideoServer)
            {
                if ((camera.Capabilities & 0x00000001) != 0)
                {
                    // Model = Encoder
                    if (vi.DeviceType != DEVICE_TYPE_ENCODER) match = false;
                }
                else if ((camera.Capabilities & 0x00000020) != 0)
                {
                    if (vi.DeviceType != DEVICE_TYPE_MEGAPIXEL) match = false;
                }
                else
                {
                    // Model = iCVR
                    if (vi.DeviceType != DEVICE_TYPE_ICVR) match = false;
                }

                if (match)
                {
                    importCamera(camera, vi);
                }
            }
            else
            {
                // Anything other than a single record for a device that is not a video server is
                // expected to be a list here.
                List<ViqDeviceConfigurationExport> viList = config as List<ViqDeviceConfigurationExport>;
                Logger.Assert(viList != null, "importCameraIfFileCompatible: viList is null");
                if (camera.IsVideoServer)
                {
                    importVideoServer(camera, viList);
                }
                else
                {
                    // only video server camera can accept file containing a list of configurations, not multiple configurations permitted for camera channel or iCVR
                    match = false;
                }
            }

            if (!match)
            {
                _messlist.AddMessage(camera.Name, camera.ID.ToStringShort(), "", UIText.Format("DeviceImportFileIncompatible", _fileOrFolderName));
                _log.WriteError("Import configuration failed: camera {0}, {1} incompatible with {2}", camera.Name, camera.ID.ToStringShort(), _fileOrFolderName);
            }
        }

        /// <summary>
        /// Reads each top-level .xml file in the folder and returns the contents keyed by device
        /// ID, each value being either a single record or a list. A list is keyed by its first
        /// entry's DeviceID, which in a video server export is the server itself. When two files
        /// carry the same ID, the one read later replaces the earlier.
        /// </summary>
        private Dictionary<string, object> getImportFilesFromFolder(string folderName, MessageList messlist)
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            try
            {
                string[] files = Directory.GetFiles(folderName, "*.xml", SearchOption.TopDirectoryOnly);
                if (files != null && files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        string viString = Util.LoadTextFile(file);
                        // When parsing as a single record throws, the file is parsed again as a
                        // list; a list that comes back null or empty is left out.
                        try
                        {
                            ViqDeviceConfigurationExport vi = Util.DeserializeObjectFromXmlString(viString, typeof(ViqDeviceConfigurationExport), false) as ViqDeviceConfigurationExport;
                            if (vi != null)
                            {
                                string deviceId = vi.DeviceID;
                                ret[deviceId] = vi;
                            }
                        }
                        catch
                        {
                            List<ViqDeviceConfigurationExport> viList = Util.DeserializeObjectFromXmlString(viString, typeof(List<ViqDeviceConfigurationExport>), false) as List<ViqDeviceConfigurationExport>;
                            if (viList != null && viList.Count > 0)
                            {
                                string deviceId = viList[0].DeviceID;
                                ret[deviceId] = viList;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure outside the per-file parse, such as a folder that cannot be listed, is
                // logged and shown, and the files collected so far are still returned.
                _log.WriteError("getImportFilesFromFolder: Exception: {0}", ex.Message);
                messlist.AddMessage("", "", "", ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Imports a list into a video server. Entry 0 goes to the server for connection info,
        /// settings, holidays, operator permissions and users, and entry i + 1 goes to channel i
        /// for ROIs, LOIs, rules and settings. An exception stops the remaining server steps and
        /// channels and is reported in the message list.
        /// </summary>
        private void importVideoServer(UICamera videoServer, List<ViqDeviceConfigurationExport> viList)
        {
            try
            {
                _nowProcessing++;

                // The list needs one entry per channel plus one. Example: four channels need five
                // entries, so a list of four is rejected before anything on the device changes.
                if (viList.Count < videoServer.ChannelIDs.Count + 1)
                {
                    _messlist.AddMessage(videoServer.Name, "", "", UIText.Get("OperationFailed"));
                    _log.WriteError("importVideoServer: {0}: configuration list length {1} is shorter than required {2}", videoServer.NameForLog, viList.Count, videoServer.ChannelIDs.Count + 1);
                    return;
                }

                _messlist.PreText = UIText.Format("ImportingDeviceConfigurations", _nowProcessing, _cameraCount);
                _messlist.AddMessage(videoServer.Name, videoServer.ID.ToStringShort(), videoServer.IPAddress, " ");

                _log.WriteVerbose("importvideoServer: Begin: {0}", videoServer.NameForLog);

                ViqDeviceConfigurationExport viVsSettings = viList[0];
                mayImportConnectionInfo(videoServer, viVsSettings);
                mayImportSettings(videoServer, viVsSettings);
                mayImportHolidays(videoServer, viVsSettings);
                mayImportOperatorPermissions(videoServer, viVsSettings);
                mayImportUsers(videoServer, viVsSettings);

                for (int i = 0; i < videoServer.ChannelIDs.Count; i++)
                {
                    // The counter advances for each channel ID even when the channel is not found,
                    // so the shown count stays in step with _cameraCount.
                    _nowProcessing++;
                    ServerViqID camId = videoServer.ChannelIDs[i];
                    UICamera channel = DataManager.GetInstance().FindCamera(camId);
                    if (channel != null)
                    {
                        _messlist.PreText = UIText.Format("ImportingDeviceConfigurations", _nowProcessing, _cameraCount);
                        _messlist.AddMessage(channel.Name, videoServer.ID.ToStringShort(), videoServer.IPAddress, " ");

                        _log.WriteVerbose("importvideoServer: Begin importing channel: {0}", channel.NameForLog);

                        // Channel i takes entry i + 1, because entry 0 belongs to the server.
                        ViqDeviceConfigurationExport viChannelSettings = viList[i + 1];
                        mayImportROIsLOIsRules(channel, viChannelSettings);
                        mayImportSettings(channel, viChannelSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                _messlist.AddMessage(videoServer.Name, "", "", UIText.Get("OperationFailed") + ". " + UIText.Get("Exception") + ": " + ex.Message);
                _log.WriteError("importVideoServer: {0} Exception: {1}", videoServer.NameForLog, ex.Message);
            }
        }

        /// <summary>
        /// Imports a single record into one device, running the component steps in this order. An
        /// exception from any step skips the steps after it and is reported in the message list.
        /// </summary>
        private void importCamera(UICamera camera, ViqDeviceConfigurationExport vi)
        {
            try
            {
                _nowProcessing++;
                _messlist.PreText = UIText.Format("ImportingDeviceConfigurations", _nowProcessing, _cameraCount);
                _messlist.AddMessage(camera.Name, camera.ID.ToStringShort(), camera.IPAddress, " ");

                _log.WriteVerbose("importCamera: Begin: {0}", camera.NameForLog);

                mayImportConnectionInfo(camera, vi);
                mayImportROIsLOIsRules(camera, vi);
                mayImportSettings(camera, vi);
                mayImportHolidays(camera, vi);
                mayImportOperatorPermissions(camera, vi);
                mayImportUsers(camera, vi);
            }
            catch (Exception ex)
            {
                _messlist.AddMessage(camera.Name, "", "", UIText.Get("OperationFailed") + ". " + UIText.Get("Exception") + ": " + ex.Message);
                _log.WriteError("importCamera: {0} Exception: {1}", camera.NameForLog, ex.Message);
            }
        }

        /// <summary>
        /// Rewrites the device's connection record when the connection address and ports or the
        /// streaming protocol is selected. It starts from the device's current values, so an
        /// unselected part is sent back unchanged.
        /// </summary>
        private void mayImportConnectionInfo(UICamera camera, ViqDeviceConfigurationExport vi)
        {
            bool ipAddr = _components.Contains(Components.ConnectionIpAddressAndPorts);
            bool streamingProtocol = _components.Contains(Components.StreamingProtocol);
            if (ipAddr || streamingProtocol)
            {
                _log.WriteVerbose("mayImportConnectionInfo: camera: {0}", camera.NameForLog);
                ServerCameraConnection connection = new ServerCameraConnection();
                connection.address = camera.IPAddress;
                connection.controlPort = camera.ControlPort;
                connection.webPort = camera.WebPort;
                connection.rtspPort = camera.RtspPort;
                connection.audioOutputPort = camera.AudioOutputPort;
                connection.connectionOptions = camera.ConnectionOptions;
                if (ipAddr)
                {
                    // The address is taken only from a file exported from this same device, so one
                    // file imported into several devices does not give them all one address. The
                    // ports are taken either way.
                    if (vi.DeviceID == camera.ID.ToStringShort())
                    {
                        connection.address = vi.ConnectionInfo.address;
                    }
                    else
                    {
                        _log.WriteError("mayImportConnectionInfo: importing Camera {0}: File is from another camera. Skipping IP Address", camera.ID.ToStringShort());
                    }
                    connection.controlPort = vi.ConnectionInfo.controlPort;
                    connection.webPort = vi.ConnectionInfo.webPort;
                    connection.rtspPort = vi.ConnectionInfo.rtspPort;
                    connection.audioOutputPort = vi.ConnectionInfo.audioOutputPort;
                }
                if (streamingProtocol)
                {
                    connection.connectionOptions = vi.ConnectionInfo.connectionOptions;
                }
                // A rejected update is only logged, and the import goes on with the next
                // component.
                try
                {
                    _wsw.UpdateCameraConnection(camera, connection);
                }
                catch (Exception ex)
                {
                    _log.WriteError("mayImportConnectionInfo: UpdateCameraConnection failed: {0} Exception: {1}", camera.ID.ToStringShort(), ex.Message);
                }
            }
        }

        /// <summary>
        /// Fetches the device from the web service, then on the GUI thread copies it into the
        /// instance DataManager holds. The delegate reassigns camera to that instance, and the
        /// caller uses the returned value for its ROI and LOI lists.
        /// </summary>
        private UICamera forceRefreshCamera(UICamera camera)
        {
            UICamera freshCamera = _wsw.GetCamera(camera.ID);
            MiscUtils.DoInGuiThread(delegate { camera = _dm.FindCamera(camera.ID); camera.UpdateFrom(freshCamera); });
            return camera;
        }

        /// <summary>
        /// Replaces the rules, ROIs and LOIs on the device with those from the record. Existing
        /// rules are deleted first, then ROIs and LOIs are replaced, and the rules are added last.
        /// New ROIs and LOIs receive new IDs from the device; mapSoiId links each object ID from
        /// the file to its new ID so the added rules can point at them.
        /// </summary>
        private void mayImportROIsLOIsRules(UICamera camera, ViqDeviceConfigurationExport vi)
        {
            CyvitixError error = null;
            Dictionary<string, ServerViqID> mapSoiId = new Dictionary<string, ServerViqID>();

            if (_components.Contains(Components.ROIsLOIsRules))
            {
                _log.WriteVerbose("mayImportROIsLOIsRules: refreshing camera: {0}", camera.NameForLog);
                camera = forceRefreshCamera(camera);

                _log.WriteVerbose("mayImportROIsLOIsRules: getting Rules on camera: {0}", camera.NameForLog);
                List<UIRule> ruleList = _wsw.GetCameraRules(camera.ID);

                _log.WriteVerbose("mayImportROIsLOIsRules: deleting Rules on camera: {0}", camera.NameForLog);
                foreach (UIRule rule in ruleList)
                {
                    // Errors are logged per rule, and the loop goes on to the next rule.
                    _dm.DeleteRule(rule, out error);
                    if (error != null)
                    {
                        error.LogError();
                    }
                }

                _log.WriteVerbose("mayImportROIsLOIsRules: deleting ROI on camera: {0}", camera.NameForLog);
                // Server deletions iterate a copy of the list; the local model's list is emptied
                // afterwards on the GUI thread.
                List<UIRoi> forRemoval = new List<UIRoi>();
                foreach (UIRoi roi in camera.Rois)
                {
                    forRemoval.Add(roi);
                }
                foreach (UIRoi roi in forRemoval)
                {
                    _log.WriteVerbose("mayImportROIsLOIsRules: deleting ROI: {0}", roi.Name);
                    _wsw.DeleteRoi(roi);
                }

                _log.WriteVerbose("mayImportROIsLOIsRules: removing ROI", new object[0]);
                MiscUtils.DoInGuiThread(delegate
                {
                    while (camera.Rois.Count > 0)
                    {
                        _log.WriteVerbose("mayImportROIsLOIsRules: removing ROI: {0}", camera.Rois[0].Name);
                        camera.RemoveRoi(camera.Rois[0]);
                    }
                });

                _log.WriteVerbose("mayImportROIsLOIsRules: adding ROI on camera: {0}", camera.NameForLog);
                foreach (ServerRoi raw in vi.ROIs ?? new ServerRoi[0])
                {
                    string oldId = raw.id.objectId;
                    UIRoi roi = new UIRoi(raw);
                    // The ROI is read back after adding, so the ID kept in the map is the one the
                    // device reports.
                    ServerViqID id = _wsw.AddRoi(camera, roi);
                    roi = _wsw.GetRoi(id);
                    id = roi.ID;
                    // Example: a file ROI with objectId "7" is stored in the map under "7" with
                    // its new device ID, and a rule whose sensor SoiId has objectId "7" is later
                    // given that new ID.
                    mapSoiId[oldId] = id;
                }

                _log.WriteVerbose("mayImportROIsLOIsRules: deleting LOI on camera: {0}", camera.NameForLog);
                foreach (UILoi loi in camera.Lois)
                {
                    // A failure deleting one LOI is ignored, so the remaining LOIs are still
                    // removed.
                    try
                    {
                        _wsw.DeleteLoi(loi);
                    }
                    catch { }
                }
                MiscUtils.DoInGuiThread(delegate
                {
                    while (camera.Lois.Count > 0)
                    {
                        camera.RemoveLoi(camera.Lois[0]);
                    }
                });

                _log.WriteVerbose("mayImportROIsLOIsRules: adding LOI on camera: {0}", camera.NameForLog);
                foreach (ServerLoi raw in vi.LOIs ?? new ServerLoi[0])
                {
                    string oldId = raw.id.objectId;
                    UILoi loi = new UILoi(raw);
                    ServerViqID id = _wsw.AddLoi(camera, loi);
                    loi = _wsw.GetLoi(id);
                    id = loi.ID;
                    mapSoiId[oldId] = id;
                }

                _log.WriteVerbose("mayImportROIsLOIsRules: adding Rules on camera: {0}", camera.NameForLog);
                // Each rule is cloned with its sensor ID remapped by makeNewRuleForNewSOI. Add
                // errors are logged, and the next rule is still tried.
                foreach (RawRule rawRule in vi.Rules ?? new List<RawRule>())
                {
                    RawRule raw = makeNewRuleForNewSOI(rawRule, mapSoiId);
                    UIRule newRule = new UIRule(raw);
                    _dm.AddRule(camera.ID, newRule, out error);
                    if (error != null)
                    {
                        error.LogError();
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the record's settings to the device, filtered by component: names listed by
        /// isIpAddressOrPortSetting pass only with IpAddressAndPorts, all others only with
        /// Settings. A record whose Settings is null is skipped.
        /// </summary>
        private void mayImportSettings(UICamera camera, ViqDeviceConfigurationExport vi)
        {
            bool ipAddr = _components.Contains(Components.IpAddressAndPorts);
            bool settings = _components.Contains(Components.Settings);
            if ((ipAddr || settings) && vi.Settings != null)
            {
                _log.WriteVerbose("mayImportSettings: camera: {0}", camera.NameForLog);
                List<CameraSetting> importList = new List<CameraSetting>();
                _settingsMgr.OpenCamera(camera);

                foreach (CameraSetting pair in vi.Settings)
                {
                    bool isIpAddress = isIpAddressOrPortSetting(pair);
                    if ((isIpAddress && ipAddr) || (!isIpAddress && settings))
                    {
                        importList.Add(pair);
                    }
                }

                _settingsMgr.LoadEmailRecipientsFromCamera(false);  // load from camera before trying to import
                _settingsMgr.LoadNotificationServersFromCamera(false, false);

                _settingsMgr.PushCameraSettingsArrayToCamera(importList.ToArray());     // actual import happens here!
            }
        }

        /// <summary>
        /// Deletes every schedule on the device before the single AddSchedule call with the
        /// record's holidays, so the device's old schedules are gone whatever the imported list
        /// holds.
        /// </summary>
        private void mayImportHolidays(UICamera camera, ViqDeviceConfigurationExport vi)
        {
            if (_components.Contains(Components.Holidays))
            {
                _log.WriteVerbose("mayImportHolidays: camera: {0}", camera.NameForLog);
                ServerSchedule[] allscheds = _wsw.GetAllSchedules(camera);
                if (allscheds != null)
                {
                    foreach (ServerSchedule sched in allscheds)
                    {
                        _wsw.DeleteSchedule(camera, sched.id);
                    }
                }
                _wsw.AddSchedule(camera, vi.Holidays);
            }
        }

        /// <summary>
        /// Copies the exported Operators rights into the first group on the device named Operators;
        /// nothing changes if there is no such group.
        /// </summary>
        private void mayImportOperatorPermissions(UICamera camera, ViqDeviceConfigurationExport vi)
        {
            if (_components.Contains(Components.OperatorPermissions))
            {
                _log.WriteVerbose("mayImportOperatorPermissions: camera: {0}", camera.NameForLog);

                ServerUserGroup[] allGrp = _wsw.GetCameraUserGroups(camera.ID);
                foreach (ServerUserGroup uGroup in allGrp)
                {
                    if (uGroup != null && uGroup.data != null && uGroup.data.name == "Operators")
                    {
                        uGroup.data.rights = vi.OperatorPermissions;
                        _wsw.UpdateUserGroup(uGroup);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Fills Users and OperatorPermissions from the device's Supervisors and Operators groups,
        /// taking the first group of each name. If either group is missing it logs and throws,
        /// which makes prepareExportObject return null.
        /// </summary>
        private void exportUsers(UICamera camera, ViqDeviceConfigurationExport vi)
        {
            // This initial value is replaced with the Operators rights below whenever both groups
            // exist; otherwise the method throws.
            vi.OperatorPermissions = (long)0xffffffff;

            ServerUserGroup[] allGrp = _wsw.GetCameraUserGroups(camera.ID);
            List<ServerUser> allUser = _wsw.GetAllCameraUsers(camera.ID);

            ServerUserGroup grpSupervisors = null;
            ServerUserGroup grpOperators = null;
            {
                foreach (ServerUserGroup uGroup in allGrp)
                {
                    if (uGroup != null && uGroup.data != null && uGroup.data.name == "Supervisors" && grpSupervisors == null)
                    {
                        grpSupervisors = uGroup;
                    }
                    if (uGroup != null && uGroup.data != null && uGroup.data.name == "Operators" && grpOperators == null)
                    {
                        grpOperators = uGroup;
                    }
                }
            }
            if (grpOperators != null && grpSupervisors != null)
            {
                vi.Users = new List<ExportedUser>();
                vi.OperatorPermissions = grpOperators.data.rights;

                foreach (ServerUser user in allUser)
                {
                    // Users without data are left out of the export.
                    if (user.data != null)
                    {
                        ExportedUser expUser = new ExportedUser();
                        expUser.Name = user.data.name;
                        expUser.FullName = user.data.fullName;
                        expUser.Password = user.data.password;
                        ServerViqID gid = user.groupId;
                        // A user is matched to Supervisors by group objectId; every other user,
                        // whatever its group, is exported as Operators.
                        if (gid.objectId == grpSupervisors.id.objectId)
                        {
                            expUser.GroupName = "Supervisors";
                        }
                        else
                        {
                            expUser.GroupName = "Operators";
                        }
                        vi.Users.Add(expUser);
                    }
                }
            }
            else
            {
                _log.WriteError("Could not get user groups from camera {0}", camera.NameForLog);
                throw new Exception(UIText.Get("ErrCopyUsersAndRights"));
            }
        }

        /// <summary>
        /// Replaces the device's users with the exported ones while keeping the account of the
        /// current session. It runs only if that account appears in the device's user list, with
        /// names compared after trimming and upper-casing; otherwise the device's users are left
        /// untouched.
        /// </summary>
        private void mayImportUsers(UICamera camera, ViqDeviceConfigurationExport vi)
        {
            if (_components.Contains(Components.Users))
            {
                _log.WriteVerbose("mayImportUsers: camera: {0}", camera.NameForLog);
                List<UICameraUser> users = _securityMgr.GetUsersForCamera(camera.ID);
                UICameraUser cuser = _securityMgr.GetCurrentUserOnCamera(camera.ID);

                bool ok = false;
                if (users != null && cuser != null)
                {
                    foreach (UICameraUser currUser in users)
                    {
                        if (currUser.Name.Trim().ToUpper() == cuser.Name.Trim().ToUpper())
                        {
                            ok = true;
                        }
                    }
                }
                if (ok)
                {
                    foreach (UICameraUser user in users)
                    {
                        // Every other user is deleted first, and then the exported users are
                        // added.
                        if (user.Name.Trim().ToUpper() != cuser.Name.Trim().ToUpper())
                        {
                            _securityMgr.DeleteUser(user.Name, new List<UICamera>() { camera });
                        }
                    }
                    foreach (ExportedUser expUser in vi.Users)
                    {
                        // An exported user with the current account's name is skipped. Example:
                        // current "Admin" and exported " admin " both become "ADMIN", so the
                        // current account's password and group stay as they are.
                        if (expUser.Name.Trim().ToUpper() != cuser.Name.Trim().ToUpper())
                        {
                            UICameraUser user = new UICameraUser();
                            user.Name = expUser.Name;
                            user.FullName = expUser.FullName;
                            // The password is stored as exported and marked as not clear text; the
                            // group is supervisor only when GroupName is "Supervisors".
                            user.RawUser.data.password = expUser.Password;
                            user.RawUser.data.clearTextPassword = false;
                            bool supervisor = (expUser.GroupName == "Supervisors");
                            _securityMgr.AddUser(user, supervisor, new List<UICamera>() { camera });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Names of the device settings treated as address or port settings, matched exactly and
        /// with case; mayImportSettings ties these to IpAddressAndPorts and all others to Settings.
        /// </summary>
        private bool isIpAddressOrPortSetting(CameraSetting pair)
        {
            if (pair.Name == "Network.Address.StaticIP" ||
                pair.Name == "Network.Address.HostNameValue" ||
                pair.Name == "Network.HTTP.Port" ||
                pair.Name == "Network.HTTP.HTTPSPort" ||
                pair.Name == "Network.Control.Port" ||
                pair.Name == "Network.RTSP.Port" ||
                pair.Name == "Network.AudioOutput.Port")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a clone of the rule in which the sensor SoiId is replaced by the new ID when its
        /// old objectId is in the map. A rule without a sensor or SoiId, or with an unmapped ID,
        /// keeps its original value.
        /// </summary>
        private RawRule makeNewRuleForNewSOI(RawRule oldRule, Dictionary<string, ServerViqID> mapSoiId)
        {
            RawRule newRule = oldRule.Clone();
            if (newRule.Sensor != null && newRule.Sensor.SoiId != null)
            {
                string oldSoiId = newRule.Sensor.SoiId.objectId;
                if (mapSoiId.ContainsKey(oldSoiId))
                {
                    newRule.Sensor.SoiId = mapSoiId[oldSoiId];
                }
            }
            return newRule;
        }
    }
}
