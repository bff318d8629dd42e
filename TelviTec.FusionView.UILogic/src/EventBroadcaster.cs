/*
 * Acts as an application-wide static hub: any code calls one of the fire methods, which passes the
 * matching static event and that method's own arguments to EventsHelper.Fire, and the event's
 * subscribers receive them. Publishers and subscribers share only these static events, so neither
 * holds a reference to the other. A handler must be attached before the fire call to see it. The
 * event stays referenced by a static delegate until it is detached.
 */
using System.Windows.Controls;
using System.Windows.Input;

using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Provides methods to fire events.
    /// </summary>
    public class EventBroadcaster
    {
        #region Data members

        private static Logger _log = Logger.GetInstance();

        #endregion

        #region Events

        /// <summary>
        /// Each event's generic arguments fix the payload its fire method sends, so changing a
        /// signature means changing the event, its fire method and every subscriber together.
        /// </summary>
        public static event GenericEventHandler EventInitBeforeFirstLogon;
        public static event GenericEventHandler<object> EventLiveVideoCameraNameChanged;
        public static event GenericEventHandler<UICamera> EventCameraRebooting;
        public static event GenericEventHandler EventKeyboardInputDetected;
        public static event GenericEventHandler EventFileDialogOpen;
        public static event GenericEventHandler<bool> EventPauseLiveVideo;
        /// <summary>
        /// The first flag is the dialog's visibility and the second is makeCellarInaccessible; both
        /// are bool, so callers and handlers must agree on this order.
        /// </summary>
        public static event GenericEventHandler<bool, bool> EventQuasiModalDialogVisibleChanged;
        public static event GenericEventHandler EventPreferencesChanged;
        public static event GenericEventHandler<UserControl> EventPlaybackPanelDockedChanged;
        public static event GenericEventHandler<IMenuRequestor> EventRequestShowContextMenu;
        public static event GenericEventHandler<ServerViqID> EventRequestRefreshTreeNode;
        public static event GenericEventHandler<bool> EventConnectOnDemandChanged;
        /// <summary>
        /// Payload order is camera id, current user, then user group, matching the fire method's
        /// parameters.
        /// </summary>
        public static event GenericEventHandler<ServerViqID, ServerUser, ServerUserGroup> EventCameraLoggedIn;
        /// <summary>
        /// Carries the container name, its index and its new size, in that order.
        /// </summary>
        public static event GenericEventHandler<string, int, System.Windows.Size> EventContainerSizeChanged;
        public static event GenericEventHandler<UITrainingIncident> EventTrainingIncidentAcknowledged;
        public static event GenericEventHandler EventTreeImportCanceled;


        #endregion

        #region Public static methods

        public static void FireEventInitBeforeFirstLogon()
        {
            EventsHelper.Fire(EventInitBeforeFirstLogon);
        }

        public static void FireEventLiveVideoCameraNameChanged(object aLiveVideoCamera)
        {
            EventsHelper.Fire<object>(EventLiveVideoCameraNameChanged, aLiveVideoCamera);
        }

        public static void FireEventCameraRebooting(UICamera camera)
        {
            EventsHelper.Fire<UICamera>(EventCameraRebooting, camera);
        }

        /// <summary>
        /// Its (object, KeyEventArgs) shape matches KeyEventHandler, so it can be attached directly
        /// to a key event. Sender and key data are dropped, and subscribers learn only that input
        /// happened.
        /// </summary>
        public static void FireKeyboardInputDetected(object sender, KeyEventArgs e)
        {
            EventsHelper.Fire(EventKeyboardInputDetected);
        }

        public static void FireEventFileDialogOpen()
        {
            EventsHelper.Fire(EventFileDialogOpen);
        }

        public static void FireEventPauseLiveVideo(bool pause)
        {
            EventsHelper.Fire<bool>(EventPauseLiveVideo, pause);
        }

        /// <summary>
        /// Swapping the two bool arguments still compiles but reverses their meaning for every
        /// handler.
        /// </summary>
        public static void FireEventQuasiModalDialogVisibleChanged(bool isVisible, bool makeCellarInaccessible)
        {
            EventsHelper.Fire<bool, bool>(EventQuasiModalDialogVisibleChanged, isVisible, makeCellarInaccessible);
        }

        public static void FireEventPreferencesChanged()
        {
            EventsHelper.Fire(EventPreferencesChanged);
        }

        public static void FireEventPlaybackPanelDockedChanged(UserControl playbackPanel)
        {
            EventsHelper.Fire<UserControl>(EventPlaybackPanelDockedChanged, playbackPanel);
        }

        public static void FireEventRequestShowContextMenu(IMenuRequestor requestor)
        {
            EventsHelper.Fire<IMenuRequestor>(EventRequestShowContextMenu, requestor);
        }

        public static void FireEventRequestRefreshTreeNode(ServerViqID id)
        {
            EventsHelper.Fire<ServerViqID>(EventRequestRefreshTreeNode, id);
        }

        public static void FireConnectOnDemandChanged(bool connectOnDemand)
        {
            EventsHelper.Fire<bool>(EventConnectOnDemandChanged, connectOnDemand);
        }

        public static void FireEventCameraLoggedIn(ServerViqID cameraId, ServerUser rawCurrentUser, ServerUserGroup rawGroup)
        {
            EventsHelper.Fire<ServerViqID, ServerUser, ServerUserGroup>(EventCameraLoggedIn, cameraId, rawCurrentUser, rawGroup);
        }

        /// <summary>
        /// The string, int and Size are forwarded in parameter order, so handlers read name, index
        /// and size in that sequence.
        /// </summary>
        public static void FireEventContainerSizeChanged(string containerName, int containerIndex, System.Windows.Size size)
        {
            EventsHelper.Fire<string, int, System.Windows.Size>(EventContainerSizeChanged, containerName, containerIndex, size);
        }

        public static void FireEventTrainingIncidentAcknowledged(UITrainingIncident incident)
        {
            EventsHelper.Fire<UITrainingIncident>(EventTrainingIncidentAcknowledged, incident);
        }

        public static void FireEventTreeImportCanceled()
        {
            EventsHelper.Fire(EventTreeImportCanceled);
        }

        #endregion
    }
}
