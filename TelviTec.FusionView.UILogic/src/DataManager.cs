/*
 * Holds the Viewer client's camera-side state and turns server notifications into camera state
 * changes and client events. Subscribers register through custom event accessors that swap the
 * backing delegate fields with a lock-free compare-and-swap loop, so handlers can be added or
 * removed from any thread without a lock. A modified-object notification is routed by object type
 * to a per-type handler. A camera status notification is mapped to a UICamera state and passed to
 * processCameraStateChange. That method clears rules and requests fresh data or incidents as the
 * new state requires, then hands off to postProcesCameraStateChanged, which raises the modified
 * events, drops region, line and PTZ preset data for cameras that are not online, and raises the
 * state-changed event last.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// DataManager contains TelviTec side data and performs top level business logic for the
    /// Viewer client.  It also manages Viewer side configurations of TelviTec data like groups of cameras.
    /// </summary>
    public partial class DataManager
    {
        public const int HARD_DISK_BOTH_IN_TROUBLE = 0x3E8;
        /// <summary>
        /// Backing delegates for the events declared below. Their accessors replace them only
        /// through Interlocked.CompareExchange, and delegates are immutable, so any read of one of
        /// these fields sees a complete invocation list, never a half-built one.
        /// </summary>
        private GenericEventHandler<UICamera> _eventCameraDeleted;
        private GenericEventHandler<UICamera> _eventCameraModified;
        private GenericEventHandler<UICamera> _eventCameraSettingsModified;
        private GenericEventHandler<UICamera> _eventCameraCreated;
        private GenericEventHandler<string, UICamera, CyvitixError> _eventCameraNameChanged;
        private GenericEventHandler<UICamera> _eventCameraStateChanged;
        private GenericEventHandler<UICameraGroup> _eventCameraGroupDeleted;
        private GenericEventHandler<UIRule> _eventRuleDeleted;
        private GenericEventHandler<UIRule> _eventRuleModified;
        private GenericEventHandler<string, UIRule> _eventRuleNameChanged;
        private GenericEventHandler<UISoi> _eventSoiModified;
        private GenericEventHandler<UISoi> _eventSoiDeleted;
        private GenericEventHandler<ServerViqID, ServerViqID, int> _eventNotificationRuleChanged;
        private GenericEventHandler<ServerViqID> _eventPtzPresetsChanged;
        private static DataManager _dm;
        private UIGrove _cameraGrove;
        private UIDeviceGroup _deviceRootGroup;
        private UILogicalGroup _rootGroup;
        private SecurityManager _sm;
        private Logger _log;
        private GenericEventHandler<UIRule> _eventRuleCreated;
        private GenericEventHandler<UICamera> _eventCameraUpdated;
        private GenericEventHandler<ServerViqID> _eventViqIdAdded;
        private GenericEventHandler<ServerViqID> _eventViqIdRemoved;
        private UICameraGroup _currentGroup2GetRulesFor;
        private Dictionary<string, Thread> _goodMorningThreads;
        private GenericEventHandler<UICamera, AsynchTransactionData, CyvitixError> _eventCameraAddCompleted;
        private GenericEventHandler<List<UIRule>, UICamera, AsynchTransactionData, CyvitixError> _eventCameraRulesReceived;
        private GenericEventHandler<List<UIRule>, UICameraGroup, UICamera, AsynchTransactionData, CyvitixError> _eventGroupRulesReceived;
        private GenericEventHandler<UICamera, AsynchTransactionData, CyvitixError> _eventCameraUpdateCompleted;
        private GenericEventHandler<UICamera> _eventCameraRefreshed;
        private GenericEventHandler<UICamera, ImportCameraInfo, CyvitixError> _eventCameraImportCompleted;
        private GenericEventHandler<ServerViqID, List<ServerPtzPreset>> _eventPtzPresetsReceived;

        /// <summary>
        /// Keeps no handler list of its own: add and remove pass straight through to
        /// _wsw.EventReceivedRecentIncidents, so handlers are invoked by _wsw and stay attached to
        /// that object.
        /// </summary>
        public event GenericEventHandler<List<UIIncident>> EventRecentIncidents
        {
            add
            {
                _wsw.EventReceivedRecentIncidents += value;
            }
            remove
            {
                _wsw.EventReceivedRecentIncidents -= value;
            }
        }

        /// <summary>
        /// A public mutable field, not a property, so every caller reads and changes the same list
        /// instance.
        /// </summary>
        public List<ServerViqID> VisibleCameraIDs;

        /// <summary>
        /// Handlers receive the UICamera; they are stored in _eventCameraDeleted by the
        /// compare-and-swap accessors explained here and repeated by every event below except
        /// EventRecentIncidents.
        /// </summary>
        public event GenericEventHandler<UICamera> EventCameraDeleted
        {
            // Takes a snapshot of the current handler list as the first guess of what the field
            // still holds.
            add { GenericEventHandler<UICamera> current = _eventCameraDeleted;
                GenericEventHandler<UICamera> previous;
                do
                {
                    previous = current;
                    // Delegate.Combine builds a new list with value appended; the snapshot itself
                    // is never changed.
                    GenericEventHandler<UICamera> updated = (GenericEventHandler<UICamera>) Delegate.Combine(previous, value);
                    // Stores the new list only if the field still equals the snapshot, and returns
                    // whatever the field held. Example: this thread reads H1 and builds H1+H2
                    // while another thread stores H1+H3; the exchange writes nothing and returns
                    // H1+H3.
                    current = Interlocked.CompareExchange(ref _eventCameraDeleted, updated, previous);
                }
                // When the returned value differs from the snapshot, another subscriber won the
                // race, so the loop retries from that value; in the example it builds H1+H3+H2,
                // and no handler is lost.
                while (current != previous); }
            // Removal uses the same retry loop, so concurrent add and remove calls cannot
            // overwrite each other.
            remove { GenericEventHandler<UICamera> current = _eventCameraDeleted;
                GenericEventHandler<UICamera> previous;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last occurrence of value; if value is not
                    // subscribed the list comes back unchanged, and removing the only handler
                    // yields null.
                    GenericEventHandler<UICamera> updated = (GenericEventHandler<UICamera>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _eventCameraDeleted, updated, previous);
                }
                while (current != previous); }
        }

        /// <summary>
        /// Raised by postProcesCameraStateChanged for a camera whose state changed, and again for
        /// each of its sub-cameras when it is a video server.
        /// </summary>
        public event GenericEventHandler<UICamera> EventCameraModified
        {
            add { GenericEventHandler<UICamera> current = _eventCameraModified;
                GenericEventHandler<UICamera> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UICamera> updated = (GenericEventHandler<UICamera>) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _eventCameraModified, updated, previous);
                }
                while (current != previous); }
            remove { GenericEventHandler<UICamera> current = _eventCameraModified;
                GenericEventHandler<UICamera> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UICamera> updated = (GenericEventHandler<UICamera>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _eventCameraModified, updated, previous);
                }
                while (current != previous); }

        }

        /// <summary>
        /// Same lock-free accessors, storing into _eventCameraSettingsModified; subscribe here for
        /// camera settings changes rather than general camera modifications.
        /// </summary>
        public event GenericEventHandler<UICamera> EventCameraSettingsModified {
            add { GenericEventHandler<UICamera> current = _eventCameraSettingsModified;
                GenericEventHandler<UICamera> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UICamera> updated = (GenericEventHandler<UICamera>) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _eventCameraSettingsModified, updated, previous);
                }
                while (current != previous); }
            remove { GenericEventHandler<UICamera> current = _eventCameraSettingsModified;
                GenericEventHandler<UICamera> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UICamera> updated = (GenericEventHandler<UICamera>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _eventCameraSettingsModified, updated, previous);
                }
                while (current != previous); }
        }

        /// <summary>
        /// Same lock-free accessors, storing into _eventCameraCreated; handlers receive the
        /// UICamera.
        /// </summary>
        public event GenericEventHandler<UICamera> EventCameraCreated
        {
            add { GenericEventHandler<UICamera> current = _eventCameraCreated;
                GenericEventHandler<UICamera> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UICamera> updated = (GenericEventHandler<UICamera>) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _eventCameraCreated, updated, previous);
                }
                while (current != previous); }
            remove { GenericEventHandler<UICamera> current = _eventCameraCreated;
                GenericEventHandler<UICamera> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UICamera> updated = (GenericEventHandler<UICamera>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _eventCameraCreated, updated, previous);
                }
                while (current != previous); }
        }

        /// <summary>
        /// Handlers receive a string, the UICamera and a CyvitixError, in that order; accessors
        /// update _eventCameraNameChanged with the same retry loop.
        /// </summary>
        public event GenericEventHandler<string, UICamera, CyvitixError> EventCameraNameChanged {
            add { GenericEventHandler<string, UICamera, CyvitixError> current = _eventCameraNameChanged;
                GenericEventHandler<string, UICamera, CyvitixError> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<string, UICamera, CyvitixError> updated = (GenericEventHandler<string, UICamera, CyvitixError>) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _eventCameraNameChanged, updated, previous);
                }
                while (current != previous); }
            remove { GenericEventHandler<string, UICamera, CyvitixError> current = _eventCameraNameChanged;
                GenericEventHandler<string, UICamera, CyvitixError> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<string, UICamera, CyvitixError> updated = (GenericEventHandler<string, UICamera, CyvitixError>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _eventCameraNameChanged, updated, previous);
                }
                while (current != previous); }
        }

        /// <summary>
        /// Raised at the end of postProcesCameraStateChanged, after the modified events and after
        /// region, line and preset data of a camera that is not online has been cleared.
        /// </summary>
        public event GenericEventHandler<UICamera> EventCameraStateChanged
        {
            add { GenericEventHandler<UICamera> current = _eventCameraStateChanged;
                GenericEventHandler<UICamera> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UICamera> updated = (GenericEventHandler<UICamera>) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _eventCameraStateChanged, updated, previous);
                }
                while (current != previous); }
            remove { GenericEventHandler<UICamera> current = _eventCameraStateChanged;
                GenericEventHandler<UICamera> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UICamera> updated = (GenericEventHandler<UICamera>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _eventCameraStateChanged, updated, previous);
                }
                while (current != previous); }
        }

        /// <summary>
        /// Same lock-free accessors, storing into _eventCameraGroupDeleted; handlers receive the
        /// UICameraGroup.
        /// </summary>
        public event GenericEventHandler<UICameraGroup> EventCameraGroupDeleted {
            add { GenericEventHandler<UICameraGroup> current = _eventCameraGroupDeleted;
                GenericEventHandler<UICameraGroup> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UICameraGroup> updated = (GenericEventHandler<UICameraGroup>) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _eventCameraGroupDeleted, updated, previous);
                }
                while (current != previous); }
            remove { GenericEventHandler<UICameraGroup> current = _eventCameraGroupDeleted;
                GenericEventHandler<UICameraGroup> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UICameraGroup> updated = (GenericEventHandler<UICameraGroup>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _eventCameraGroupDeleted, updated, previous);
                }
                while (current != previous); }
        }

        /// <summary>
        /// Same lock-free accessors, storing into _eventRuleDeleted; handlers receive the UIRule.
        /// </summary>
        public event GenericEventHandler<UIRule> EventRuleDeleted {
            add { GenericEventHandler<UIRule> current = _eventRuleDeleted;
                GenericEventHandler<UIRule> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UIRule> updated = (GenericEventHandler<UIRule>) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _eventRuleDeleted, updated, previous);
                }
                while (current != previous); }
            remove { GenericEventHandler<UIRule> current = _eventRuleDeleted;
                GenericEventHandler<UIRule> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UIRule> updated = (GenericEventHandler<UIRule>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _eventRuleDeleted, updated, previous);
                }
                while (current != previous); }
        }

        /// <summary>
        /// Same lock-free accessors, storing into _eventRuleModified; handlers receive the UIRule.
        /// </summary>
        public event GenericEventHandler<UIRule> EventRuleModified {
            add { GenericEventHandler<UIRule> current = _eventRuleModified;
                GenericEventHandler<UIRule> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UIRule> updated = (GenericEventHandler<UIRule>) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _eventRuleModified, updated, previous);
                }
                while (current != previous); }
            remove { GenericEventHandler<UIRule> current = _eventRuleModified;
                GenericEventHandler<UIRule> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UIRule> updated = (GenericEventHandler<UIRule>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _eventRuleModified, updated, previous);
                }
                while (current != previous); }

        }

        /// <summary>
        /// Handlers receive a string and the UIRule; accessors update _eventRuleNameChanged with
        /// the same retry loop.
        /// </summary>
        public event GenericEventHandler<string, UIRule> EventRuleNameChanged
        {
            add { GenericEventHandler<string, UIRule> current = _eventRuleNameChanged;
                GenericEventHandler<string, UIRule> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<string, UIRule> updated = (GenericEventHandler<string, UIRule>) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _eventRuleNameChanged, updated, previous);
                }
                while (current != previous); }
            remove { GenericEventHandler<string, UIRule> current = _eventRuleNameChanged;
                GenericEventHandler<string, UIRule> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<string, UIRule> updated = (GenericEventHandler<string, UIRule>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _eventRuleNameChanged, updated, previous);
                }
                while (current != previous); }
        }
        
        /// <summary>
        /// Same lock-free accessors, storing into _eventSoiModified; handlers receive the UISoi.
        /// </summary>
        public event GenericEventHandler<UISoi> EventSoiModified {
            add { GenericEventHandler<UISoi> current = _eventSoiModified;
                GenericEventHandler<UISoi> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UISoi> updated = (GenericEventHandler<UISoi>) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _eventSoiModified, updated, previous);
                }
                while (current != previous); }
            remove { GenericEventHandler<UISoi> current = _eventSoiModified;
                GenericEventHandler<UISoi> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UISoi> updated = (GenericEventHandler<UISoi>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _eventSoiModified, updated, previous);
                }
                while (current != previous); }
        }

        /// <summary>
        /// Same lock-free accessors, storing into _eventSoiDeleted; handlers receive the UISoi.
        /// </summary>
        public event GenericEventHandler<UISoi> EventSoiDeleted
        {
            add { GenericEventHandler<UISoi> current = _eventSoiDeleted;
                GenericEventHandler<UISoi> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UISoi> updated = (GenericEventHandler<UISoi>) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _eventSoiDeleted, updated, previous);
                }
                while (current != previous); }
            remove { GenericEventHandler<UISoi> current = _eventSoiDeleted;
                GenericEventHandler<UISoi> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<UISoi> updated = (GenericEventHandler<UISoi>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _eventSoiDeleted, updated, previous);
                }
                while (current != previous); }
        }

        /// <summary>
        /// Handlers receive two ServerViqID values and an int, in that order; accessors update
        /// _eventNotificationRuleChanged with the same retry loop.
        /// </summary>
        public event GenericEventHandler<ServerViqID, ServerViqID, int> EventNotificationRuleChanged {
            add { GenericEventHandler<ServerViqID, ServerViqID, int> current = _eventNotificationRuleChanged;
                GenericEventHandler<ServerViqID, ServerViqID, int> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<ServerViqID, ServerViqID, int> updated = (GenericEventHandler<ServerViqID, ServerViqID, int>) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _eventNotificationRuleChanged, updated, previous);
                }
                while (current != previous); }
            remove { GenericEventHandler<ServerViqID, ServerViqID, int> current = _eventNotificationRuleChanged;
                GenericEventHandler<ServerViqID, ServerViqID, int> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<ServerViqID, ServerViqID, int> updated = (GenericEventHandler<ServerViqID, ServerViqID, int>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _eventNotificationRuleChanged, updated, previous);
                }
                while (current != previous); }
        }

        /// <summary>
        /// Handlers receive only the ServerViqID, so they must look up the presets themselves;
        /// accessors update _eventPtzPresetsChanged.
        /// </summary>
        public event GenericEventHandler<ServerViqID> EventPtzPresetsChanged {
            add { GenericEventHandler<ServerViqID> current = _eventPtzPresetsChanged;
                GenericEventHandler<ServerViqID> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<ServerViqID> updated = (GenericEventHandler<ServerViqID>) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _eventPtzPresetsChanged, updated, previous);
                }
                while (current != previous); }
            remove { GenericEventHandler<ServerViqID> current = _eventPtzPresetsChanged;
                GenericEventHandler<ServerViqID> previous;
                do
                {
                    previous = current;
                    GenericEventHandler<ServerViqID> updated = (GenericEventHandler<ServerViqID>) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _eventPtzPresetsChanged, updated, previous);
                }
                while (current != previous); }
        }

        /// <summary>
        /// Dispatches a modified-object notification to one handler chosen by notif.objectType. Any
        /// object type not listed in the switch leaves it without a handler being called.
        /// </summary>
        private void handleModifiedObject(ServerNotification notif)
        {
            switch (notif.objectType)
            {
                case ServerNotification.OBJECT_TYPE.CAMERA:
                    handleModifiedCamera(notif);
                    break;
                case ServerNotification.OBJECT_TYPE.CAMERA_GROUP:
                    handleModifiedCameraGroup(notif);
                    break;
                case ServerNotification.OBJECT_TYPE.RULE:
                    handleModifiedRule(notif);
                    break;
                case ServerNotification.OBJECT_TYPE.ROI:
                    handleModifiedRoi(notif);
                    break;
                case ServerNotification.OBJECT_TYPE.LOI:
                    handleModifiedLoi(notif);
                    break;
                case ServerNotification.OBJECT_TYPE.PTZ_PRESETS:
                    handleModifiedPtzPresets(notif);
                    break;
                // These five object types all share handleModifiedCameraSettings, so adding
                // another settings-like type only needs one more case label in this group.
                case ServerNotification.OBJECT_TYPE.CAMERA_SETTINGS:
                    // Fall to next case
                case ServerNotification.OBJECT_TYPE.COLOR_BASELINE:
                    // Fall to next case
                case ServerNotification.OBJECT_TYPE.SCPARAMS_CHANGE:
                    // Fall to next case
                case ServerNotification.OBJECT_TYPE.BIRTH_TIME_CHANGE:
                    // Fall to next case
                case ServerNotification.OBJECT_TYPE.WDR_CHANGE:
                    handleModifiedCameraSettings(notif);
                    break;
                // These four object types are accepted and end the switch with no action.
                case ServerNotification.OBJECT_TYPE.PERSONALITY_CHANGE:
                    // Fall to next case
                case ServerNotification.OBJECT_TYPE.CAMERA_DEVICE_TYPE_CHANGE:
                    // Fall to next case
                case ServerNotification.OBJECT_TYPE.LAST_MOTION_START_TIME_CHANGE:
                    // Fall to next case
                case ServerNotification.OBJECT_TYPE.SM_STATE_CHANGE:
                    break;
            }
        }

        /// <summary>
        /// Translates a camera start, stop, suspend or running notification into a UICamera state
        /// and then runs the common state-change processing.
        /// </summary>
        private void handleCameraStatusChanged(ServerNotification notif)
        {
            ServerViqID cameraId = notif.objectId;

            UICamera camera = this.FindCamera(cameraId);
            // A notification for a camera not found by FindCamera is dropped without logging.
            if (camera == null)
            {
                return;
            }

            // Captured before the switch overwrites camera.State, so processCameraStateChange can
            // log the transition from old to new.
            int oldCameraState = camera.State;

            switch (notif.notificationType)
            {
                // A started camera is set to UNDEFINED rather than ONLINE;
                // processCameraStateChange then removes its rules and asks for its state again.
                case AsynchEvents.kCAMERASTARTED:
                    camera.State = UICamera.CAMERA_STATE.UNDEFINED;
                    break;
                case AsynchEvents.kCAMERASTOPPED:
                    camera.State = UICamera.CAMERA_STATE.OFFLINE;
                    break;
                case AsynchEvents.kCAMERASUSPENDED:
                    camera.State = UICamera.CAMERA_STATE.PAUSED;
                    break;
                case AsynchEvents.kCAMERARUNNING:
                    camera.State = UICamera.CAMERA_STATE.ONLINE;
                    break;
                // Any other notification type is reported and the method returns early; no state
                // has been assigned at that point, so the camera is left unchanged and no events
                // fire.
                default:
                    Logger.Fail("Unexpected notification type: " + notif.notificationType);
                    return;
            }

            // Example: kCAMERASUSPENDED sets PAUSED, so the next call removes the camera's rules,
            // then raises the modified and state-changed events.
            this.processCameraStateChange(camera, oldCameraState);
        }

        /// <summary>
        /// Applies the side effects of a state that has already been stored in camera.State. With
        /// reGetCamera true (the default), UNDEFINED and ONLINE also ask the server for fresh data;
        /// with false, no UpdateCameraStateAsync or GetCameraAsync request is made. Only UNDEFINED,
        /// ONLINE, PAUSED and OFFLINE are handled; they share the OFFLINE branch through goto case.
        /// </summary>
        private void processCameraStateChange(UICamera camera, int oldCameraState, bool reGetCamera = true)
        {
            if (camera == null)
            {
                Logger.Fail("processCameraStateChange: camera is null");
                return;
            }

            _log.WriteVerbose("processCameraStateChange: camera {0}; {1} state changed {2} ==> {3}", camera.Name, camera.ID.ToStringShort(), UICamera.GetCameraStateString(oldCameraState), UICamera.GetCameraStateString(camera.State));

            // Set before the switch, so the camera is marked initialized even when its state is
            // rejected by the default branch.
            camera.Initialized = true;

            switch (camera.State)
            {
                // Rules are removed before any refresh is requested, so the camera never keeps
                // rules from its earlier session.
                case UICamera.CAMERA_STATE.UNDEFINED:
                    RemoveRulesForCamera(camera);
                    // With reGetCamera true, UNDEFINED waits for UpdateCameraStateAsync and raises
                    // no events now; the break skips postProcesCameraStateChanged.
                    if (reGetCamera)
                    {
                        UpdateCameraStateAsync(camera.ID, true);
                    }
                    else
                    {
                        // Without a refresh there is nothing to wait for, so the client is told of
                        // the UNDEFINED state right away.
                        goto case UICamera.CAMERA_STATE.OFFLINE;
                    }
                    break;
                // ONLINE keeps the camera's rules, unlike UNDEFINED and PAUSED.
                case UICamera.CAMERA_STATE.ONLINE:
                    if (reGetCamera)
                    {
                        // Passes null as the second argument to GetCameraAsync.
                        _wsw.GetCameraAsync(camera.ID, null);
                    }

                    // Active incidents are requested only for cameras whose IsPsia is false;
                    // either way the camera goes on to the common event step.
                    if (!camera.IsPsia)
                    {
                        IncidentManager.GetInstance().GetActiveCameraIncidentsAsync(camera.ID);
                    }

                    goto case UICamera.CAMERA_STATE.OFFLINE;
                // Example: a paused camera loses its rules here, and postProcesCameraStateChanged
                // then clears its regions, lines and presets because PAUSED is not ONLINE.
                case UICamera.CAMERA_STATE.PAUSED:
                    RemoveRulesForCamera(camera);
                    goto case UICamera.CAMERA_STATE.OFFLINE;
                // Every handled state ends here, so all the client events for a state change come
                // from one place.
                case UICamera.CAMERA_STATE.OFFLINE:
                    postProcesCameraStateChanged(camera);
                    break;
                // States outside the four handled ones, such as INCOMPLETE_CONFIGURATION, are only
                // reported; no events are raised for them.
                default:
                    Logger.Fail("Unexpected camera state: " + UICamera.GetCameraStateString(camera.State));
                    break;
            }
        }

        /// <summary>
        /// Raises the client events for a camera whose new state has already been applied. The
        /// order matters: the modified handlers still see the camera's regions and lines, these are
        /// cleared next for any state but ONLINE, and the state-changed handlers run last on the
        /// cleared camera.
        /// </summary>
        private void postProcesCameraStateChanged(UICamera camera)
        {
            // A camera in INCOMPLETE_CONFIGURATION raises no modified events, neither for itself
            // nor for its sub-cameras.
            if (camera.State != UICamera.CAMERA_STATE.INCOMPLETE_CONFIGURATION)
            {
                EventsHelper.Fire<UICamera>(_eventCameraModified, camera);
                
                // A video server's sub-cameras share its state change, so each receives its own
                // modified event after the parent's.
                if (camera.IsVideoServer)
                {
                    foreach (UICamera subCamera in camera.SubCameras) {
                        EventsHelper.Fire<UICamera>(_eventCameraModified, subCamera);
                    }
                }
            }

            // Regions, lines and presets are kept only while the camera is ONLINE; for UNDEFINED,
            // PAUSED and OFFLINE they are discarded and must be fetched again.
            if (camera.State != UICamera.CAMERA_STATE.ONLINE)
            {
                camera.Rois.Clear();
                camera.Lois.Clear();
                // The presets are keyed by camera ID; the entry is dropped rather than emptied, so
                // a later lookup finds no presets at all for this camera.
                _definedPtzPresets.Remove(camera.ID);
            }

            // Raised even when the modified events were skipped, so state-changed subscribers hear
            // about every state change that reaches this method.
            EventsHelper.Fire<UICamera>(_eventCameraStateChanged, camera);
        }
    }
}
