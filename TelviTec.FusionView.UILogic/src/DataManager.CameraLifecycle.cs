using System.Collections.Generic;
using System.Threading;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Resources;
using System;

//		Project: Business Logic Layer
//		Purpose: wrapper for webservice R/W
namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// wrapper for webservice R/W
    /// </summary>
    public partial class DataManager
    {
        /// <summary>
        /// firing this event adds a camera to the model
        /// </summary>
        public event GenericEventHandler<UICamera, AsynchTransactionData, CyvitixError> EventAddCamera;

        /// <summary>
        /// firing this event retrieves a list of rules that uses camera and other cameras that are not yet in the local cache
        /// </summary>
        public event GenericEventHandler<List<UIRule>, UICamera, AsynchTransactionData, CyvitixError> EventGetCameraRules;

        /// <summary>
        /// firing this event retrieves a list of rules that uses a camera group and other cameras that are not yet in the local cache
        /// </summary>
        public event GenericEventHandler<List<UIRule>, UICameraGroup, UICamera, AsynchTransactionData, CyvitixError>
            EventGetCameraRulesFor_GetRulesForCameraGroup;
        
        /// <summary>
        /// firing this event changes the connection information of a camera
        /// </summary>
        public event GenericEventHandler<UICamera, AsynchTransactionData, CyvitixError> EventUpdateCameraConnection;

        /// <summary>
        /// Fires when the video server reports a rule engine status of armed.
        /// </summary>
        public event GenericEventHandler<UICamera> EventRuleEngineArmed;
        
        /// <summary>
        /// Fires when a camera import attempt is successful
        /// Subscribe to this event will receive the ViqId of the VideoServer or Foundation
        /// that was passed as a target in the ImportCameraAsync call and a confirmed 
        /// ImportCameraInfo.
        /// </summary>
        public event GenericEventHandler<UICamera, ImportCameraInfo, CyvitixError>
            EventImportCameraCompleted;

        /// <summary>
        /// firing this event indicates that the list of PTZ presets for some camera has changed
        /// </summary>
        public event GenericEventHandler<ServerViqID, List<ServerPtzPreset>> EventPtzCameraPresetsChanged;

        // -----------------------------------------------------------------

        /// <summary>
        /// if the videoServer info indicates a foundation, may ensure existence of corresponding UIFoundation
        /// </summary>
        private void mayHatchFoundation(UICamera videoServer) {
            if (videoServer.IsVideoServer && videoServer.ChassisID != "") {
                ServerViqID foundationID = ServerViqID.CreateFromShortCameraIdString(videoServer.ChassisID);
                UICamera foundation = FindCamera(foundationID);
                _log.WriteDebugCamera("mayHatchFoundation: from {0}: chassis: {1}: {2}", videoServer.NameForLog,
                    videoServer.ChassisID, foundation == null ? "WAS NOT YET" : "WAS ALREADY");
                // The chassis id is already held by a device that is not a foundation. The
                // conflict is reported and no foundation is hatched or updated.
                if (foundation != null && !foundation.IsFoundation) {
                    reportMacAddressConflict(videoServer.ChassisID, foundation.CameraType, foundation.IPAddress,
                        "R-Series", UIText.Get("NonApplicable"));
                    return;
                }
                if (foundation == null) {
                    // HatchFoundation may return null, and then nothing is registered or fired.
                    foundation = videoServer.HatchFoundation();
                    if (foundation != null) {
                        // A new foundation inherits the state and initialized flag of the video
                        // server that revealed it.
                        foundation.State = videoServer.State;
                        foundation.Initialized = videoServer.Initialized;
                        lock (_allTreeNodeObjects) {
                            _allTreeNodeObjects[foundation.ID] = foundation;
                        }
                        lock (_idsOfFoundations) {
                            _idsOfFoundations.Add(foundation.ID);
                        }
                        // The EventFoundationHatched is fired at this point
                        // becuase Foundation is not added to the blade when
                        // UILogic is processing EventDiscovery_Appeared.  It is
                        // added at this point in the code.
                        videoServer.FireEventFoundationHatched();
                        _log.WriteDebugCamera("mayHatchFoundation: added {0} to _allTreeNodeObjects", foundation.ID);
                    }
                }
                else if (!foundation.BladeIds.Contains(videoServer.MacAddress)) {
                    mayAddBlade(foundation, videoServer);
                }
                // Runs after every pass with a chassis id, including the pass that only hatched or
                // only found the foundation.
                ScanFoundations();
            }
        }

        /// <summary>
        /// adds a new VideoServer to a foundation, melting away existing blade assigned to same slot
        /// </summary>
        private void mayAddBlade(UICamera foundation, UICamera videoServer) {
            // A negative slot marks a blade that has been detached from a chassis, so it cannot
            // claim a slot here.
            if (videoServer.SlotId < 0) {
                _log.WriteError("mayHatchFoundation: videoServer: {0} has bad slot: {1}",
                    videoServer.NameForLog, videoServer.SlotId);
                return;
            }
            UICamera found = null;
            foreach (UICamera blade in foundation.Blades) {
                // Blades with a bad slot are logged and skipped, so they can never be melted away
                // by a newcomer.
                if (blade.SlotId < 0) {
                    _log.WriteError("mayHatchFoundation: blade: {0} has bad slot: {1}", blade.NameForLog, blade.SlotId);
                } else if (blade.SlotId == videoServer.SlotId) {
                    found = blade;
                    break;
                }
            }
            if (found != null) {
                _log.WriteInfo("mayHatchFoundation: blade: {0} and videoServer: {1} contest same slot: {2}",
                    found.NameForLog, videoServer.NameForLog, found.SlotId);
                // The displaced blade loses its chassis and slot and leaves BladeIds, and its sub
                // cameras leave the grove. The server query that follows decides whether it is
                // kept or removed.
                found.ChassisID = "";
                found.SlotId = -1;
                foundation.BladeIds.Remove(found.MacAddress);
                foreach (UICamera cam in found.SubCameras) {
                    _cameraGrove.DeleteNode(cam.ID, false, false);
                }
                // we should have verify by GetCameraAsync, which if not found will remove that blade
                _wsw.GetCameraAsync(found.ID, null);
            }
            // Runs whether or not a slot was contested, so the new video server always ends up in
            // BladeIds.
            foundation.BladeIds.Add(videoServer.MacAddress);
        }

        /// <summary>
        /// subordinate cameras of a known VideoServer are added as child nodes here
        /// </summary>
        private void handleAttachingKnownVideoServer(UICamera videoServer) {
            if (videoServer.IsVideoServer) {
                if (!videoServer.Initialized) {
                    _log.WriteDebugTree("WAS NOT VIDEO SERVER BUT NOW IS: {0}", videoServer.ID.ToStringShort());
                }
                // if the videoServer references a foundation, add/update the foundation.
                mayHatchFoundation(videoServer);
                // The return value is discarded.
                _cameraGrove.FindNode(videoServer.ID);
                // add child nodes to the video server
                List<UICamera> channels = videoServer.HatchChannels();
                foreach (UICamera channel in channels) {
                    // Channels copy state and initialized from their video server before they are
                    // attached and cached.
                    channel.State = videoServer.State;
                    channel.Initialized = videoServer.Initialized;
                    UICamera attached = attachCameraToTree(channel, null, false, true);
                    lock (_allTreeNodeObjects) {
                        _allTreeNodeObjects[channel.ID] = attached;
                    }
                }
            }
        }

        /// <summary>
        /// this process forces a UI update event for some camera id which, as yet, is not known by this application
        /// </summary>
        private void checkIfUnknownCameraValid(ServerViqID cameraId) {
            // Invalid ids are dropped without any server call.
            if (!ServerViqID.IsValid(cameraId)) {
                // we should not ask the video server about this
                return;
            }
            // is the id already in the tree?
            if (FindCamera(cameraId) == null) {
                // no one knows about it
                UICamera camera = null;
                // The lookup runs on a named background thread at below normal priority. The
                // callback treats an exception or a null camera as proof of deletion.
                MiscUtils.DoThread("CheckUnknownCamera_" + cameraId.ToStringShort(), 100000, () => {
                    camera = _wsw.GetCamera(cameraId);
                }, (ex) => {
                    if (ex == null && camera != null) {
                        // The id is removed from the deleted set before the camera is attached, so
                        // isCameraDeleted no longer reports it.
                        handleCameraAppeared(cameraId);
                        _log.WriteVerbose("forceCameraToTree for {0}: found valid camera {1}", cameraId, camera.Name);
                        attachCameraToTree(camera, null, false, true);
                    } else {
                        _log.WriteVerbose("checkIfUnknownCameraValid for {0}: verified that camera is deleted", cameraId);
                    }
                }, ThreadPriority.BelowNormal);
            }
        }

        /// <summary>fires the EventRuleAdded event</summary>
        private void ruleAdded(UIRule rule) {
            EventsHelper.Fire(_eventRuleCreated, rule);
        }

        /// <summary>
        /// abort any wait on the part of testing or good morning milestone
        /// </summary>
        private void abortGoodMorning(ServerViqID cameraId) {
            if (cameraId == null) {
                return;
            }
            string idString = cameraId.ToStringShort();
            lock (_goodMorningThreads) {
                if (_goodMorningThreads.ContainsKey(idString)) {
                    _log.WriteVerbose("Aborting GoodMorming for {0}", idString);
                    // Thread.Abort raises ThreadAbortException in the target thread. The aborted
                    // event fires only for ids that had a thread.
                    _goodMorningThreads[idString].Abort();
                    EventsHelper.Fire(_eventCameraWakingUpChanged, cameraId);
                }
                // Removing a missing key is harmless, so this runs unconditionally.
                _goodMorningThreads.Remove(idString);
            }
        }

        /// <summary>
        /// handles store of deleted camera ids, and abortion of GoodMorning, etc
        /// </summary>
        private void handleCameraDeleted(ServerViqID cameraId) {
            // Repeated deletes of the same id are ignored, so GoodMorning is aborted at most once
            // per deletion.
            if (!_deletedCameraIDs.Contains(cameraId)) {
                _log.WriteDebugCamera("Adding {0} to _deletedCameraIDs", cameraId.ToStringShort());
                _deletedCameraIDs.Add(cameraId);
                abortGoodMorning(cameraId);
            }
        }

        /// <summary>
        /// handles store of deleted camera ids
        /// </summary>
        private void handleCameraAppeared(ServerViqID cameraId) {
            if (_deletedCameraIDs.Contains(cameraId)) {
                _log.WriteDebugCamera("Removing {0} from _deletedCameraIDs", cameraId.ToStringShort());
            }
            // Remove is called even when the id is absent; the check above only controls logging.
            _deletedCameraIDs.Remove(cameraId);
        }

        /// <summary>
        /// tells whether we know a camera has less than 100% chance that it still exists
        /// </summary>
        private bool isCameraDeleted(ServerViqID cameraId) {
            return _deletedCameraIDs.Contains(cameraId);
        }

        /// <summary>
        /// appends part of the camera id to the raw name of the known camera
        /// </summary>
        private void makeUniqueCameraName(UICamera camera) {
            UICamera known = FindCamera(camera.ID);
            if (known == null) {
                known = camera;
            }
            // Uses the short id from character 8 on, so a short id under 8 characters throws here
            // and one of exactly 8 adds an empty " ()". The new name is set on the cached camera
            // when one exists, else on the argument.
            string suffix = string.Format(" ({0})", camera.ID.ToStringShort().Substring(8));
            known.Name = camera.RawName + suffix;
        }

        private bool isSomeBladeInDefaultVsFolder(UICamera foundation) {
            // if any blade has some view in its default vs, that blade may not dissolve
            foreach (UICamera blade in foundation.Blades) {
                // Counts are per blade. One blade whose sub cameras all sit in its default folder,
                // with at least one there, makes the result true. A blade with no sub cameras
                // never does.
                int inDefaultVs = 0, everythingElse = 0;
                string defaultVs = blade.DefaultRialtoName;
                foreach (UICamera cam in blade.SubCameras) {
                    TreeNode node = UICameraTree.Me.FindParentNode(cam.ID);
                    // A parent node whose tag is not a UILogicalGroup counts as outside the
                    // default folder. FindParentNode returning null would throw here.
                    UILogicalGroup vs = node.Tag as UILogicalGroup;
                    if (vs != null && vs.Name == defaultVs) {
                        inDefaultVs++;
                    } else {
                        everythingElse++;
                    }
                }
                if (inDefaultVs > 0 && everythingElse == 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// handler for EventCameraDeleted of the data manager
        /// </summary>
        private void on_EventCameraDeleted(ServerViqID cameraId) {
            RemoveCamera(cameraId);
            // Preset lists are dropped silently here; no EventPtzCameraPresetsChanged fires for
            // deleted cameras.
            _definedPtzPresets.Remove(cameraId);
        }

        /// <summary>
        /// handler for EventGetCameraCompleted of the data manager
        /// </summary>
        private void on_EventGetCameraCompleted_LoggedIn(UICamera camera) {
            if (camera.IsSupportingPtzPresets) {
                // current project is always up to date on all cameras that support PTZ presets, 
                // even when zero the set is empty
                if (!camera.IsVideoServer) {
                    // Presets are requested only once per camera. A cached list, even an empty
                    // one, suppresses a new request.
                    if (!_definedPtzPresets.ContainsKey(camera.ID)) {
                        // may now hope to ask server for that presets list
                        ptzGetPresetsAsync(camera.ID);
                    }
                } else {
                    // A video server itself holds no presets. Only its known PTZ channels without
                    // a cached list are queried.
                    foreach (ServerViqID id in camera.ChannelIDs) {
                        UICamera channel = FindCamera(id);
                        if (channel != null && channel.IsPtz && !_definedPtzPresets.ContainsKey(id)) {
                            ptzGetPresetsAsync(id);
                        }
                    }
                }
            } else {
                // project must forget about that all known PTZ presets, 
                // because camera may not operate any preset any more
                if (_definedPtzPresets.ContainsKey(camera.ID)) {
                    _definedPtzPresets.Remove(camera.ID);
                    // The change event fires with a null list, and only when a list was actually
                    // cached.
                    EventsHelper.Fire(EventPtzCameraPresetsChanged, camera.ID, null);
                } else {
                    _definedPtzPresets.Remove(camera.ID);
                }
            }
        }

        /// <summary>
        /// handler for EventCameraUserInfoObtained of this wrapper
        /// </summary>
        private void on_EventCameraUserInfoObtained(ServerViqID cameraId, CyvitixError err) {
            if (err == null) {
                UICamera camera = FindCamera(cameraId);
                if (camera == null) {
                    // was deleted
                    return;
                }
                // Channels are skipped; rules are requested for their parent camera only.
                if (!camera.IsChannel) {
                    GetCameraRulesAsync(this, camera);
                }
            }
        }

        /// <summary>
        /// called when the UI wants the data manager to forget everything it knows
        /// </summary>
        private void onCleanupRequest() {
            // GoodMorning threads are aborted and cleared under their lock before the rule manager
            // and caches are reset.
            lock (_goodMorningThreads) {
                foreach (Thread thread in _goodMorningThreads.Values) {
                    thread.Abort();
                }
                _goodMorningThreads.Clear();
            }
            _ruleManager.Init();
            lock (_allTreeNodeObjects) {
                _allTreeNodeObjects.Clear();
            }
            _soiID2CameraMap.Clear();
            _cameraGrove.Cleanup();
            _deletedCameraIDs.Clear();
            // Clearing the root group makes the next GetRootDeviceGroup call work it out again.
            _deviceRootGroup = null;
        }

        /// <summary>
        /// asks for a rule of the given type
        /// </summary>
        public void GetRuleAsync(ServerViqID ruleID, int type) {
            getRuleAsync(ruleID, type);
        }

        /// <summary>
        /// asks for the rules that use the camera
        /// </summary>
        public bool GetCameraRulesAsync(object caller, UICamera camera) {
            _log.WriteDebugRule("--> GetCameraRulesAsync for {0}", camera == null ? "NULL" : camera.ID.ToStringShort());
            AsynchTransactionData transaction = new AsynchTransactionData(caller, camera,
                AsyncTransactionType.GetCameraRulesAsync, false);
            return getCameraRules(camera, transaction);
        }

        /// <summary>
        /// asks for the essentials of a video server, or else for the whole camera
        /// </summary>
        public void GetCameraEssentialsAsync(object caller, ServerViqID cameraId, int type) {
            AsynchTransactionData transaction = null;
            UICamera camera = FindCamera(cameraId);
            // The lighter essentials call is used only for a cached video server with type 2.
            // Anything else, including uncached ids, falls back to a full camera fetch.
            if (camera != null && camera.IsVideoServer && type == ServerNotification.OBJECT_MODIFIED) {
                transaction = new AsynchTransactionData(caller, type,
                    AsyncTransactionType.GetVideoServerEssentialsAsync, false);
                _wsw.GetVideoServerEssentialsAsync(cameraId, transaction);
                return;
            }
            transaction = new AsynchTransactionData(caller, type, AsyncTransactionType.GetCameraAsync, false);
            _wsw.GetCameraAsync(cameraId, transaction);
        }

        /// <summary>
        /// adds a camera with the given connection information
        /// </summary>
        public void AddCameraAsync(object caller, ServerCameraConnection connectionInfo) {
            AsynchTransactionData transaction = new AsynchTransactionData(caller, connectionInfo,
                AsyncTransactionType.AddCameraAsync, false);
            _wsw.AddCameraAsync(connectionInfo, transaction);
        }

        /// <summary>
        /// imports a camera into the root device group, unless the id names a channel
        /// </summary>
        public void ImportCameraAsync(ImportCameraInfo info, List<string> channelNames = null) {
            // Ids that carry a channel part are ignored, so no import call is made and no
            // completion event is raised for them.
            if (info.CameraID.channelId == null) {
                _wsw.ImportCameraAsync(info, GetRootDeviceGroup().ID, channelNames);
            }
        }

        /// <summary>
        /// changes the connection information of a camera
        /// </summary>
        public void UpdateCameraConnectionAsync(object caller, UICamera camera, ServerCameraConnection connectionInfo) {
            AsynchTransactionData transaction = new AsynchTransactionData(caller, camera,
                AsyncTransactionType.Simple, false);
            // The new connection travels as Parameter2, while the transaction payload stays the
            // camera.
            transaction.Parameter2 = connectionInfo;
            _wsw.UpdateCameraConnectionAsync(camera, connectionInfo, transaction);
        }
    }
}
