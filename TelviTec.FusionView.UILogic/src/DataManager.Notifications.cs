/*
 * Turns server change notifications about cameras, camera settings and abilities, rules, ROIs,
 * LOIs and PTZ presets into updates of the in-memory camera tree and rule set, then raises
 * DataManager events so listeners can follow. Each handler switches on the notification type.
 * Additions and modifications that need fresh server data fetch it through MiscUtils.DoThread: a
 * work delegate fills a captured local and a completion delegate applies it. Repeated modification
 * notices go through MiscUtils.DoRarely under a per-object key. Tree walks lock
 * _allTreeNodeObjects with Monitor, and the public events use compare-and-swap add and remove
 * accessors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using System.Windows.Forms;
using TelviTec.FusionView.Utilities;
using TelviTec.PSIA;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    public partial class DataManager
    {
        /// <summary>
        /// Shared wrapper instance taken from WebServiceWrapper.GetInstance; the ROI, LOI and
        /// camera reads below and the EventCameraDeleted subscription all go through it.
        /// </summary>
        private WebServiceWrapper _wsw = WebServiceWrapper.GetInstance();
        /// <summary>
        /// The constructor gives this rule manager a back-reference to this DataManager, so it is
        /// only wired up once construction runs past the MiniView check.
        /// </summary>
        private DataManager.RuleManager _ruleManager = new DataManager.RuleManager();
        private ThreadSafeDictionary<ServerViqID, UICamera> _soiID2CameraMap = new ThreadSafeDictionary<ServerViqID, UICamera>();
        /// <summary>
        /// Plain Dictionary, not a thread-safe one; in this file every walk of it is wrapped in
        /// Monitor.Enter/Exit on the dictionary itself, and new code that touches it should take
        /// the same lock.
        /// </summary>
        private Dictionary<ServerViqID, TreeNodeObject> _allTreeNodeObjects = new Dictionary<ServerViqID, TreeNodeObject>();
        private ThreadSafeList<ServerViqID> _deletedCameraIDs = new ThreadSafeList<ServerViqID>();
        /// <summary>
        /// Public and thread-safe, unlike most of the state here, so other classes may read or
        /// change it directly.
        /// </summary>
        public ThreadSafeList<ServerViqID> CamerasInProgress = new ThreadSafeList<ServerViqID>();
        private ThreadSafeDictionary<ServerViqID, List<ServerPtzPreset>> _definedPtzPresets = new ThreadSafeDictionary<ServerViqID, List<ServerPtzPreset>>();
        private HashSet<ServerViqID> _idsOfFoundations = new HashSet<ServerViqID>();
        private Dictionary<ServerViqID, int> _foundationDiskState = new Dictionary<ServerViqID, int>();
        private Dictionary<ServerViqID, int> _foundationDiskInTrouble = new Dictionary<ServerViqID, int>();

        /// <summary>
        /// Private, so instances come only from inside DataManager; the last step stores this
        /// instance in the static _dm.
        /// </summary>
        private DataManager()
        {
            // In MiniView mode the constructor returns at once, so _log, _sm, the rule manager
            // back-reference, every event subscription and the static _dm assignment are all
            // skipped, and later code cannot rely on them.
            if (DebugIni.MiniView)
            {
                return;
            }
            this._goodMorningThreads = new Dictionary<string, Thread>();
            this._log = Logger.GetInstance();
            this._log.WriteInfo("Starting data manager", new object[0]);
            // Must run before any notification can reach the rule manager, since it calls back
            // into this DataManager.
            this._ruleManager.DataManager = this;
            this._sm = SecurityManager.GetInstance();
            this._sm.EventRequestCleanup += new GenericEventHandler(this.onCleanupRequest);
            this._sm.EventCameraUserInfoObtained += new GenericEventHandler<ServerViqID, CyvitixError>(this.on_EventCameraUserInfoObtained);
            this._wsw.EventCameraDeleted += new GenericEventHandler<ServerViqID>(this.on_EventCameraDeleted);
            // _dm is assigned only after all subscriptions are in place.
            this.subscribeToWrapperEvents();
            DataManager._dm = this;
        }

        private void handleModifiedCamera(ServerNotification notif)
        {
            // Looked up once, before any thread starts; the completion delegate below reads this
            // captured value, not a fresh lookup.
            UICamera existingCamera = this.FindCamera(notif.objectId);
            switch (notif.notificationType)
            {
                case ServerNotification.OBJECT_ADDED:
                    {
                        // The key is built per camera, so concurrent verifications of different
                        // cameras use different keys.
                        string key = "VerifyCamera_" + notif.objectId.ToStringShort();
                        int wait = 100000;
                        GenericEventHandler read = delegate
                        {
                            // GetCameraLocal is only called when isCameraDeleted reports the
                            // camera as deleted; otherwise the work delegate does nothing and the
                            // completion runs with whatever exception value DoThread supplies.
                            if (this.isCameraDeleted(notif.objectId))
                            {
                                this._wsw.GetCameraLocal(notif.objectId);
                            }
                        };
                        GenericEventHandler<Exception> completion = delegate(Exception ex)
                        {
                            // A non-null exception is taken as confirmation that the camera is
                            // really gone, so it is logged and nothing is created.
                            if (ex != null)
                            {
                                this._log.WriteInfo("handleModifiedCamera: verifified that {0} is deleted", new object[]
							{
								notif.objectId.ToStringShort()
							});
                                return;
                            }
                            // handleCameraAppeared runs for every successful verification, even
                            // when the camera is already known; only the creation steps below
                            // depend on existingCamera.
                            this.handleCameraAppeared(notif.objectId);
                            if (existingCamera != null)
                            {
                                return;
                            }
                            // With DontAutoDiscover set, an unknown camera is announced through
                            // handleCameraAppeared but never built into the tree.
                            if (DebugIni.DontAutoDiscover)
                            {
                                this._log.WriteVerbose("handleModifiedCamera: DebugIni.DontAutoDiscover: dont create camera {0}", new object[]
							{
								notif.objectId.ToStringShort()
							});
                                return;
                            }
                            this._log.WriteVerbose("handleModifiedCamera: camera {0} created", new object[]
						{
							notif.objectId.ToStringShort()
						});
                            this.GetCameraEssentialsAsync(this, notif.objectId, notif.notificationType);
                        };
                        MiscUtils.DoThread(key, wait, read, completion, ThreadPriority.BelowNormal);
                        break;
                    }
                case ServerNotification.OBJECT_DELETED:
                    {
                        // A delete for a camera the tree never held is ignored.
                        if (existingCamera == null)
                        {
                            return;
                        }
                        Dictionary<ServerViqID, TreeNodeObject> obj;
                        // Explicit Monitor.Enter/Exit on the dictionary is the same locking as
                        // lock(_allTreeNodeObjects); the finally releases it even on the return
                        // inside try.
                        Monitor.Enter(obj = this._allTreeNodeObjects);
                        try
                        {
                            // Only the first group whose AllCameraIDs contains the id loses the
                            // camera, because of the break; the camera is then removed from the
                            // manager while the lock is still held.
                            foreach (TreeNodeObject tn in this._allTreeNodeObjects.Values)
                            {
                                UIDeviceGroup g = tn as UIDeviceGroup;
                                if (g != null && g.AllCameraIDs.Contains(notif.objectId))
                                {
                                    g.Remove(existingCamera);
                                    break;
                                }
                            }
                            this.RemoveCamera(existingCamera.ID);
                            return;
                        }
                        finally
                        {
                            Monitor.Exit(obj);
                        }
                    }
                case ServerNotification.OBJECT_MOVED:
                    {
                        if (existingCamera == null)
                        {
                            return;
                        }
                        // FindCameraGroup may return a non-device group or nothing; in either case
                        // the as-cast yields null, the move is skipped and only an assert is
                        // raised.
                        UIDeviceGroup newParentGroup = this.FindCameraGroup(notif.newParentId) as UIDeviceGroup;
                        if (newParentGroup != null)
                        {
                            this._cameraGrove.Move(existingCamera, newParentGroup);
                        }
                        else
                        {
                            Logger.Assert(false, string.Format("New parent group for moved camera {0} not found", existingCamera.Name));
                        }
                        // The modified event is fired whether or not the move happened.
                        EventsHelper.Fire(this._eventCameraModified, existingCamera);
                        break;
                    }
                case ServerNotification.OBJECT_MODIFIED:
                    {
                        if (existingCamera == null)
                        {
                            return;
                        }
                        this._log.WriteVerbose("Received camera {0} updated notification. Will call GetCameraEssentialsAsync", new object[]
					{
						notif.objectId.ToStringShort()
					});
                        bool includeFirstCall = true;
                        // Bursts of modify notices for one camera share this key and the 10000
                        // wait passed to DoRarely; includeFirstCall is true and goes to the same
                        // call, and each permitted call re-reads the camera through
                        // GetCameraEssentialsAsync.
                        int wait = 10000;
                        string key = "handleModifiedCamera" + notif.objectId.ToStringShort();
                        MiscUtils.DoRarely(wait, key, delegate
					{
						this._log.WriteVerbose("handleModifiedCamera: camera {0} updated. Calling GetCameraEssentialsAsync", new object[]
						{
							notif.objectId.ToStringShort()
						});
						this.GetCameraEssentialsAsync(this, notif.objectId, notif.notificationType);
					}, includeFirstCall);
                        break;
                    }
                default:
                    break;
            }
        }

		private void handleModifiedCameraSettings(ServerNotification notif)
		{
			ServerViqID objId = notif.objectId;
			string containerId = objId.containerId;
			string channelId = objId.channelId;
			// The settings object's id carries the camera in its container id, so the camera id is
			// rebuilt from that short string and then given the notification's channel. Example: a
			// container id naming a video server plus channel 2 finds that server's channel-2
			// camera.
			ServerViqID cameraId = ServerViqID.CreateFromShortCameraIdString(containerId);
			cameraId.channelId = channelId;
			
			UICamera camera = FindCamera(cameraId);
            
            _log.WriteDebugCamera("handleModifiedCameraSettings: camera: {0}, {1}, camera found: {2}", cameraId.ToStringShort(), notif.ToString(), !(camera == null));

			if (camera != null)
			{
				if (notif.objectType == ServerNotificationObjectType.PTZ)
				{
					// PTZ changes are handled against the container-level id without a channel,
					// unlike the channel-specific lookup above.
					ServerViqID videoServerId = ServerViqID.CreateFromShortCameraIdString(containerId);
					handleModifiedPTZness(videoServerId);
				}
				else
				{
					// For video servers only AUDIO notices are acted on; every other settings type
					// is dropped. Non-server cameras fire the modified event for any non-PTZ type.
					if (camera.IsVideoServer)
					{
						if (notif.objectType == ServerNotificationObjectType.AUDIO)
						{
							bool includeFirstCall = true;
							int wait = 20000;
							// Debounced per video server with a 20000 wait, so a burst of audio
							// notices for one server leads to fewer refreshes of its subcameras.
							string key = "handleModifiedCameraSettings" + camera.ID.ToStringShort();
							MiscUtils.DoRarely(wait, key, delegate
							{
								updateSubcamerasAudioCapability(camera, notif.ToString());
							}, includeFirstCall);
						}
					}
					else
					{
						EventsHelper.Fire(this._eventCameraModified, camera);
					}
				}
			}
		}

        private void handleCameraAbilitiesChanged(ServerNotification notif)
        {
            UICamera cam = this.FindCamera(notif.objectId);
            if (cam == null)
            {
                return;
            }
            string deviceStateEncoded = notif.parameter;
            // The device state arrives as XML in the notification parameter; without it there is
            // nothing to apply.
            if (deviceStateEncoded == null)
            {
                Logger.Fail("CAMERA_STATE notification for {0} came with null parameter", new object[]
			{
				notif.objectId
			});
                return;
            }
            this._log.WriteSystem("Received CAMERA_STATE notification for {0}", new object[]
		{
			notif.objectId.ToStringShort()
		});
            // The as-cast turns both a failed parse and an object of another type into null, and
            // then the abilities are left unchanged without any log entry.
            CyvitixDeviceState dstate = Util.DeserializeObjectFromXmlString(deviceStateEncoded, typeof(CyvitixDeviceState), false) as CyvitixDeviceState;
            if (dstate != null)
            {
                cam.UpdateAbilities(dstate);
            }
        }

        private void updateSubcamerasAudioCapability(UICamera camera, string notifToString)
        {
            // Keyed per camera with a 60000 wait. The refresh and the events for every subcamera
            // happen inside the work delegate, and the completion delegate does nothing with the
            // exception.
            MiscUtils.DoThread("UpdateSubcamerasAudioCapability-" + camera.ID.ToStringShort(), 60000, delegate
            {
                // Audio capability is refreshed once for the whole camera before its subcameras
                // are announced, so listeners see the updated Capabilities.
                PsiaProxy.Me.UpdateSubcamerasAudioCapability(camera);
                foreach (UICamera sc in camera.SubCameras)
                {
                    this._log.WriteDebugCamera("handleModifiedCameraSettings: fire EventCameraModified: camera: {0}, {1}, capabilities: {2}", new object[]
					{
						camera.ID.ToStringShort(),
						notifToString,
						sc.Capabilities
					});
                    // Each subcamera gets the settings-modified event and then the general
                    // modified event, in that order.
                    EventsHelper.Fire(this._eventCameraSettingsModified, sc);
                    EventsHelper.Fire(this._eventCameraModified, sc);
                }
            }, delegate(Exception ex)
            {
            }, ThreadPriority.BelowNormal);
        }

        private void handleModifiedCameraGroup(ServerNotification notif)
        {
        }

        private void handleModifiedRule(ServerNotification notif)
        {
            // Looked up once; each case below decides from this result whether the notice is new,
            // stale or a duplicate.
            UIRule r = this.FindRule(notif);
            switch (notif.notificationType)
            {
                case ServerNotification.OBJECT_ADDED:
                    // An add for a rule that is already known is a duplicate and is ignored.
                    if (r != null)
                    {
                        return;
                    }
                    // A rule with a parent is only announced if that parent camera is known here;
                    // a rule without a parent is always announced.
                    if (notif.parentId != null)
                    {
                        UICamera c = this.FindCamera(notif.parentId);
                        if (c == null)
                        {
                            return;
                        }
                    }
                    // Only an event is fired here, and the rule is not read from the server. The
                    // added case passes 1 and the modified case passes 2, so subscribers tell the
                    // two apart by that value.
                    EventsHelper.Fire(this._eventNotificationRuleChanged, notif.objectId, notif.parentId, 1);
                    break;
                case ServerNotification.OBJECT_DELETED:
                    if (r == null)
                    {
                        return;
                    }
                    // The rule leaves the rule manager before listeners hear of the deletion, so
                    // handlers of _eventRuleDeleted no longer find it there.
                    this._ruleManager.RemoveRule(r);
                    EventsHelper.Fire(this._eventRuleDeleted, r);
                    break;
                case ServerNotification.OBJECT_MOVED:
                    Logger.Fail("Impossible: a rule has been moved", new object[0]);
                    break;
                case ServerNotification.OBJECT_MODIFIED:
                    if (r == null)
                    {
                        return;
                    }
                    EventsHelper.Fire(this._eventNotificationRuleChanged, notif.objectId, notif.parentId, 2);
                    break;
                default:
                    break;
            }
        }

        private void handleModifiedRoi(ServerNotification notif)
        {
            UICamera parentCamera = null;
            // If the ROI is not found by id, a second lookup from the notification's other data is
            // tried before deciding the case.
            UIRoi modifiedRoi = this.FindRoi(notif.objectId);
            if (modifiedRoi == null)
            {
                modifiedRoi = this.findRoiByNotification(notif);
            }
            switch (notif.notificationType)
            {
                case ServerNotification.OBJECT_ADDED:
                    // An add for an ROI that is already known is ignored, so repeated add notices
                    // do not create duplicates.
                    if (modifiedRoi != null)
                    {
                        return;
                    }
                    this.handleRoiCreated(notif);
                    break;
                case ServerNotification.OBJECT_DELETED:
                    if (modifiedRoi == null)
                    {
                        return;
                    }
                    // The ROI is detached from its camera if one is found, and its rules are
                    // removed in any case before the deletion event fires.
                    parentCamera = this.FindCameraForSoi(modifiedRoi);
                    if (parentCamera != null)
                    {
                        parentCamera.RemoveRoi(modifiedRoi);
                    }
                    this.RemoveRulesForSoi(modifiedRoi);
                    EventsHelper.Fire<UISoi>(this._eventSoiDeleted, modifiedRoi);
                    break;
                case ServerNotification.OBJECT_MOVED:
                    Logger.Fail("Impossible: ROI has been moved", new object[0]);
                    break;
                case ServerNotification.OBJECT_MODIFIED:
                    // Passed through even when modifiedRoi is null; handleRoiModified then returns
                    // without fetching anything.
                    this.handleRoiModified(notif, modifiedRoi);
                    break;
                default:
                    break;
            }
        }

        private void handleRoiCreated(ServerNotification notif)
        {
            // These locals are captured by both delegates: the work delegate fills newRoi and the
            // completion reads it, so the result passes from one to the other through the closure.
            UIRoi newRoi = null;
            UICamera parentCamera = null;
            MiscUtils.DoThread("GetRoi_" + notif.objectId, 100000, delegate
            {
                newRoi = this._wsw.GetRoi(notif.objectId);
            }, delegate(Exception ex)
            {
                // Only a null result is checked; the exception argument is not looked at, so a
                // failed read shows up as a null ROI.
                if (newRoi == null)
                {
                    Logger.Fail("Couldn't get newly created ROI", new object[0]);
                    return;
                }
                // The parent id is cloned before its channel is overwritten, so the notification's
                // own parentId stays unchanged; the channel comes from the fetched ROI, which
                // picks the channel camera that owns it.
                ServerViqID channelOid = notif.parentId.Clone();
                channelOid.channelId = newRoi.ID.channelId;
                parentCamera = this.FindCamera(channelOid);
                if (parentCamera == null)
                {
                    return;
                }
                // Added to the camera and then recorded through RememberSoi with that camera; no
                // event is fired here.
                parentCamera.AddRoi(newRoi);
                this.RememberSoi(newRoi, parentCamera);
            }, ThreadPriority.BelowNormal);
        }

        private void handleRoiModified(ServerNotification notif, UIRoi knownRoi)
        {
            // Only ROIs already in memory are refreshed; for an unknown one nothing is fetched.
            if (knownRoi == null)
            {
                return;
            }
            UIRoi modifiedRoi = null;
            MiscUtils.DoThread("GetRoi_" + notif.objectId, 100000, delegate
            {
                modifiedRoi = this._wsw.GetRoi(notif.objectId);
            }, delegate(Exception ex)
            {
                if (modifiedRoi == null)
                {
                    Logger.Fail("Couldn't get updated ROI", new object[]
				{
					notif.objectId
				});
                    return;
                }
                // The known instance is updated in place instead of being replaced, so every
                // reference to it sees the new values and the event carries that same object.
                knownRoi.UpdateFrom(modifiedRoi);
                EventsHelper.Fire<UISoi>(this._eventSoiModified, knownRoi);
            }, ThreadPriority.BelowNormal);
        }

        private void handleModifiedLoi(ServerNotification notif)
        {
            UICamera parentCamera = null;
            // Same lookup order as for ROIs: by id first, then from the notification.
            UILoi modifiedLoi = this.FindLoi(notif.objectId);
            if (modifiedLoi == null)
            {
                modifiedLoi = this.findLoiByNotification(notif);
            }
            switch (notif.notificationType)
            {
                case ServerNotification.OBJECT_ADDED:
                    if (modifiedLoi != null)
                    {
                        return;
                    }
                    // handleLoiCreated fetches the LOI and attaches it to its camera.
                    this.handleLoiCreated(notif);
                    break;
                case ServerNotification.OBJECT_DELETED:
                    if (modifiedLoi == null)
                    {
                        return;
                    }
                    // Mirrors the ROI delete: detach from the camera if found, drop rules for this
                    // LOI, then fire the shared SOI-deleted event.
                    parentCamera = this.FindCameraForSoi(modifiedLoi);
                    if (parentCamera != null)
                    {
                        parentCamera.RemoveLoi(modifiedLoi);
                    }
                    this.RemoveRulesForSoi(modifiedLoi);
                    EventsHelper.Fire<UISoi>(this._eventSoiDeleted, modifiedLoi);
                    break;
                case ServerNotification.OBJECT_MOVED:
                    Logger.Fail("Impossible: LOI has been moved", new object[0]);
                    break;
                case ServerNotification.OBJECT_MODIFIED:
                    this.handleLoiModified(notif, modifiedLoi);
                    break;
                default:
                    break;
            }
        }

        private void handleLoiCreated(ServerNotification notif)
        {
            UILoi newLoi = null;
            UICamera parentCamera = null;
            // The work delegate fills the captured newLoi and the completion consumes it, so both
            // run against the same local.
            MiscUtils.DoThread("GetLoi_" + notif.objectId, 100000, delegate
            {
                newLoi = this._wsw.GetLoi(notif.objectId);
            }, delegate(Exception ex)
            {
                if (newLoi == null)
                {
                    Logger.Fail("Couldn't get newly created LOI", new object[0]);
                    return;
                }
                // Cloned so the notification's parentId is not changed; the channel is taken from
                // the fetched LOI to find the owning channel camera.
                ServerViqID channelOid = notif.parentId.Clone();
                channelOid.channelId = newLoi.ID.channelId;
                parentCamera = this.FindCamera(channelOid);
                if (parentCamera == null)
                {
                    return;
                }
                parentCamera.AddLoi(newLoi);
                this.RememberSoi(newLoi, parentCamera);
            }, ThreadPriority.BelowNormal);
        }

        private void handleLoiModified(ServerNotification notif, UILoi knownLoi)
        {
            // Unknown LOIs are not fetched; only ones already held are refreshed.
            if (knownLoi == null)
            {
                return;
            }
            UILoi modifiedLoi = null;
            MiscUtils.DoThread("GetLoi_" + notif.objectId, 100000, delegate
            {
                modifiedLoi = this._wsw.GetLoi(notif.objectId);
            }, delegate(Exception ex)
            {
                if (modifiedLoi == null)
                {
                    Logger.Fail("Couldn't get updated LOI", new object[]
				{
					notif.objectId
				});
                    return;
                }
                // Updated in place so existing references stay valid, and the event reports the
                // known instance.
                knownLoi.UpdateFrom(modifiedLoi);
                EventsHelper.Fire<UISoi>(this._eventSoiModified, knownLoi);
            }, ThreadPriority.BelowNormal);
        }

        private void handleModifiedPtzPresets(ServerNotification notif)
        {
            ServerViqID cameraId = notif.objectId;
            // The preset notice is matched to the camera through its container id only, without a
            // channel.
            ServerViqID cameraServerId = ServerViqID.CreateFromShortCameraIdString(cameraId.containerId);
            UICamera camera = FindCamera(cameraServerId);
			Logger.Assert(!(camera == null), "PTZ presets modified for null camera " + cameraServerId);
			
			this._log.WriteVerbose("PTZ Presets for camera {0} changed", new object[] { cameraServerId});
			// A camera that is not logged in gets no refresh and no event, even though the notice
			// is logged.
			if (camera != null && camera.IsLoggedIn)
			{
				if (camera.IsSupportingPtzPresets)
				{
					// The change event is fired right after ptzGetPresetsAsync returns; nothing
					// shown here waits for the new preset list before listeners are told.
					this.ptzGetPresetsAsync(cameraServerId);
					EventsHelper.Fire(this._eventPtzPresetsChanged, cameraServerId);
				}
				else
				{
					Logger.Fail("PTZ presets modified for camera " + cameraServerId + " that doesn't support presets", new object[0]);
				}
			}
        }

        private void addedRuleReadCompleted(UIRule newRule)
        {
            if (newRule == null)
            {
                Logger.Fail("Couldn't get newly created rule", new object[0]);
                return;
            }
            // Unlike the change path, a new rule is only handed to the rule manager and no event
            // is fired here.
            this._ruleManager.AddRule(newRule);
        }

        private void changedRuleReadCompleted(UIRule modifiedRule)
        {
            if (modifiedRule == null)
            {
                Logger.Fail("Could not get modified rule", new object[0]);
                return;
            }
            UIRule knownRule = this.FindRule(modifiedRule.ID);
            if (knownRule == null)
            {
                // A change for an unknown rule is treated as an addition instead of being dropped.
                Logger.Fail("on_ChangedRuleReadCompleted - no known rule: adding modified rule as new", new object[0]);
                this._ruleManager.AddRule(modifiedRule);
                return;
            }
            // If the fetched rule equals the held one, no update or event happens, so repeated
            // identical notices cause no UI traffic.
            if (modifiedRule.Equals(knownRule))
            {
                return;
            }
            // The old name must be read before UpdateRuleFrom, because the comparison below needs
            // the name the rule had before the change.
            string oldName = knownRule.Name;
            this._ruleManager.UpdateRuleFrom(modifiedRule);
            EventsHelper.Fire(this._eventRuleModified, knownRule);
            // The rename event fires only when the name really changed, after the general modified
            // event, and carries the previous name together with the updated known rule.
            if (oldName != modifiedRule.Name)
            {
                EventsHelper.Fire(this._eventRuleNameChanged, oldName, knownRule);
            }
        }

        private GenericEventHandler<UICamera> _eventSoisChanged;
        private GenericEventHandler<ServerViqID> _eventCameraWakingUpChanged;

        /// <summary>
        /// Backed by _eventRuleCreated. Add and remove read the current delegate, build the
        /// combined or reduced list and swap it in with Interlocked.CompareExchange. If another
        /// thread changed the field in between, the swap fails, the loop retries with the newer
        /// value, and no subscription is lost. The same pattern is used by the events below.
        /// </summary>
        public event GenericEventHandler<UIRule> EventRuleAdded
        {
            add
            {
                GenericEventHandler<UIRule> current = this._eventRuleCreated;
                GenericEventHandler<UIRule> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UIRule> updated = (GenericEventHandler<UIRule>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange<GenericEventHandler<UIRule>>(ref this._eventRuleCreated, updated, previous);
                }
                while (current != previous);
            }
            remove
            {
                GenericEventHandler<UIRule> current = this._eventRuleCreated;
                GenericEventHandler<UIRule> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UIRule> updated = (GenericEventHandler<UIRule>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange<GenericEventHandler<UIRule>>(ref this._eventRuleCreated, updated, previous);
                }
                while (current != previous);
            }
        }

        public event GenericEventHandler<UICamera> EventSoisChanged
        {
            add
            {
                GenericEventHandler<UICamera> current = this._eventSoisChanged;
                GenericEventHandler<UICamera> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UICamera> updated = (GenericEventHandler<UICamera>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange<GenericEventHandler<UICamera>>(ref this._eventSoisChanged, updated, previous);
                }
                while (current != previous);
            }
            remove
            {
                GenericEventHandler<UICamera> current = this._eventSoisChanged;
                GenericEventHandler<UICamera> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UICamera> updated = (GenericEventHandler<UICamera>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange<GenericEventHandler<UICamera>>(ref this._eventSoisChanged, updated, previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// Backed by _eventViqIdRemoved, not by a field named after the event.
        /// </summary>
        public event GenericEventHandler<ServerViqID> EventTreeNodeObjectDeleted
        {
            add
            {
                GenericEventHandler<ServerViqID> current = this._eventViqIdRemoved;
                GenericEventHandler<ServerViqID> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<ServerViqID> updated = (GenericEventHandler<ServerViqID>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange<GenericEventHandler<ServerViqID>>(ref this._eventViqIdRemoved, updated, previous);
                }
                while (current != previous);
            }
            remove
            {
                GenericEventHandler<ServerViqID> current = this._eventViqIdRemoved;
                GenericEventHandler<ServerViqID> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<ServerViqID> updated = (GenericEventHandler<ServerViqID>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange<GenericEventHandler<ServerViqID>>(ref this._eventViqIdRemoved, updated, previous);
                }
                while (current != previous);
            }
        }

        public event GenericEventHandler<ServerViqID> EventCameraWakingUpChanged
        {
            add
            {
                GenericEventHandler<ServerViqID> current = this._eventCameraWakingUpChanged;
                GenericEventHandler<ServerViqID> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<ServerViqID> updated = (GenericEventHandler<ServerViqID>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange<GenericEventHandler<ServerViqID>>(ref this._eventCameraWakingUpChanged, updated, previous);
                }
                while (current != previous);
            }
            remove
            {
                GenericEventHandler<ServerViqID> current = this._eventCameraWakingUpChanged;
                GenericEventHandler<ServerViqID> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<ServerViqID> updated = (GenericEventHandler<ServerViqID>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange<GenericEventHandler<ServerViqID>>(ref this._eventCameraWakingUpChanged, updated, previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// Builds a new list on each call, under the lock, so callers may iterate or change it
        /// freely; later changes to the tree do not show up in a list already returned.
        /// </summary>
        public List<UICamera> AllCameras
        {
            get
            {
                List<UICamera> tn = new List<UICamera>();
                Dictionary<ServerViqID, TreeNodeObject> obj;
                Monitor.Enter(obj = this._allTreeNodeObjects);
                try
                {
                    foreach (TreeNodeObject node in this._allTreeNodeObjects.Values)
                    {
                        if (node is UICamera)
                        {
                            tn.Add(node as UICamera);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(obj);
                }
                return tn;
            }
        }

        public List<UICamera> IndependentDevices
        {
            get
            {
                // Takes that snapshot and drops channels and foundations, leaving only stand-alone
                // cameras.
                return (from x in this.AllCameras
                        where !x.IsChannel && !x.IsFoundation
                        select x).ToList<UICamera>();
            }
        }

        public List<UICameraGroup> AllGroups
        {
            get
            {
                // MiscUtils.CheckGUI is called before the lock is taken, which ties this property
                // to the same calling rules, unlike AllCameras.
                MiscUtils.CheckGUI();
                List<UICameraGroup> tn = new List<UICameraGroup>();
                Dictionary<ServerViqID, TreeNodeObject> obj;
                Monitor.Enter(obj = this._allTreeNodeObjects);
                try
                {
                    foreach (TreeNodeObject node in this._allTreeNodeObjects.Values)
                    {
                        if (node is UICameraGroup)
                        {
                            tn.Add(node as UICameraGroup);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(obj);
                }
                return tn;
            }
        }

        public DataManager.FilteredRuleGroupCollection FilteredRuleGroups
        {
            get
            {
                // Passes the rule manager's collection through directly, with no copy.
                return this._ruleManager.FilteredRuleGroups;
            }
        }

        public TreeNode RootCameraTreeNode
        {
            get
            {
                return this._cameraGrove.Root;
            }
        }

        public Dictionary<ServerViqID, UICamera> CamerasFromCamerasXml { get; set; }
    }
}
