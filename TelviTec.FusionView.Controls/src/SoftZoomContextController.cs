using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// This class mediates between requestor of the softzoom and the providers of the soft zoom.
    /// </summary>
    public class SoftZoomContextController
    {
        /// <summary>
        /// Enter SoftZoom
        /// </summary>
        /// <param name="cameraName"></param>
        /// <param name="videoPlayer"></param>
        public static void EnterSoftZoom(string cameraName, VideoPlayer videoPlayer)
        {
            // The master process shows soft zoom in a sliding panel, and other processes use a
            // separate window. IsMasterProcess is read on every call, so an exit reaches the
            // provider that handled the enter only while that test gives the same answer.
            if (MiscUtils.IsMasterProcess)
            {
                SlidingSoftZoomContext.EnterSoftZoom(cameraName, videoPlayer);
            }
            else
            {
				SoftZoomContextWindow.EnterSoftZoom(cameraName, videoPlayer);
            }
        }

        /// <summary>
        /// Exit Zoom
        /// </summary>
        /// <param name="requestor">Playback panel requesting to exit soft zoom</param>
        public static void ExitSoftZoom(VideoPlayer requestor)
        {
            if (MiscUtils.IsMasterProcess)
            {
                SlidingSoftZoomContext.ExitSoftZoom(requestor);
            }
            else
            {
				SoftZoomContextWindow.ExitSoftZoom(requestor);
            }
        }

        /// <summary>
        /// Exit Soft zoom, no specific requestor
        /// </summary>
        public static void ExitSoftZoom()
        {
            if( MiscUtils.IsMasterProcess )
            {
                SlidingSoftZoomContext.ExitSoftZoom();
            }
            else
            {
				SoftZoomContextWindow.ExitSoftZoom();
            }
        }
    }
}
