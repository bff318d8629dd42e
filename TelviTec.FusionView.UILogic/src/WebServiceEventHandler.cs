using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The change codes that WebServiceWrapper's notification events hand on, on the server's
    /// notification types.
    /// </summary>
    public static class WebServiceEventHandler
    {
        /// <summary>
        /// How an archiver camera history entry changed (EventArchiverCameraHistoryChanged): a new
        /// entry, or one whose progress the archiver updated.
        /// </summary>
        public enum ArchiverCameraHistoryInfoEventType
        {
            ADDED = ServerNotificationType.OBJECT_CREATED,
            QUERIED = ServerNotificationType.OBJECT_UPDATED,
        }
    }
}
