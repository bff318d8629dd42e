/*
 * Holds the state and events of the web service wrapper, creates its single shared instance on
 * demand, and provides a helper for logging camera ids. GetInstance builds the instance on its
 * first call under a lock, and every later call returns that same object. LogCameraIds turns each
 * id into its short string form and passes the list on to LogCameraIdStrings.
 */
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    public partial class WebServiceWrapper
    {
        private string _sessionID = "";

        private ListDictionary _cameraStateNotificationsDict = new ListDictionary();

        // Camera polling
        private ManualResetEvent _pollingInEffect = new ManualResetEvent(true);

        // this are only for cameras that this wrapper know were incapable of something. It's just to reduce the about of
        // logging we have to do, because of NVR limitations.
        private Dictionary<string, int> _incapableCameras = new Dictionary<string, int>();

        public event GenericEventHandler<List<ServerVideoSearchResult>, List<CyvitixError>, ServerCameraSearchStatus[], int, CyvitixError> EventVideoSearchResults;
        public event GenericEventHandler<ServerNotification> EventObjectModified;
        public event GenericEventHandler<ServerNotification> EventCameraStatusChanged;
        public event GenericEventHandler<ServerNotification> EventCameraAbilitiesChanged;
        
        public event GenericEventHandler<ServerUser, ServerUserGroup, int> EventUserModified;
        public event GenericEventHandler<ServerUserGroup, int> EventUserGroupModified;
        public event GenericEventHandler<ServerViqID, long> EventRightsModified;
        public event GenericEventHandler<ServerViqID, ServerViqID> EventUserDeleted;

        public event GenericEventHandler<bool> EventServerRestartRequest;
        public event GenericEventHandler<int, bool> EventServerConnected;
        public event GenericEventHandler EventArchiverStatusChanged;
        public event GenericEventHandler<ServerViqID, ServerViqID, int> EventArchiverCameraHistoryChanged;
        public event GenericEventHandler<ServerViqID> EventCameraDeleted;
        public event GenericEventHandler<ServerNotification> EventPeerToPeerMessage;

        /// <summary>
        /// The constructor is private, so the only way to get an instance is through GetInstance.
        /// </summary>
        private WebServiceWrapper()
        {
            // The lock object is created once per instance, here in the constructor.
            _sessionIdLocker = new object();
        }

        /// <summary>
        /// Gets a singleton instance of the web service wrapper class.
        /// </summary>
        public static WebServiceWrapper GetInstance()
        {
            // This first check skips the lock on every call after the instance exists.
            if (_webServiceWrapper == null)
            {
                lock (typeof(WebServiceWrapper))
                {
                    // The check is repeated inside the lock because two threads can both see null
                    // above. Only the first thread to enter creates the instance.
                    if (_webServiceWrapper == null)
                    {
                        _webServiceWrapper = new WebServiceWrapper();
                    }
                }
            }
            return _webServiceWrapper;
        }

        public static void LogCameraIds(string title, List<ServerViqID> list)
        {
            // A null list is logged with its title, and LogCameraIdStrings is not called.
            if (list == null)
            {
                _log.WriteVerbose(title + " - the list is null");
                return;
            }

            // The strings keep the list's order. For example, three ids give three short strings
            // in the same sequence.
            List<string> stringList = list.Select(x => x.ToStringShort()).ToList();
            LogCameraIdStrings(title, stringList);
        }
    }
}
