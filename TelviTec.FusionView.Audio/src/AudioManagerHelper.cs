/*
 * Logs a talk action for a camera, then passes that camera's address, audio port, tunneling flag,
 * web port, megapixel flag and channel to the shared AudioManager, returning its result unchanged.
 */
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;


namespace TelviTec.FusionView.Audio
{
    public static class AudioManagerHelper
    {
        public static ResultString StartSendingFromMikeToCamera(UICamera camera)
        {
            // The camera is dereferenced here first, so a null camera throws before any audio call
            // is made.
            Logger.GetInstance().WriteAction("Talk button pressed on camera {0}", camera.NameForLog);

            return AudioManager.GetInstance().StartSendingFromMikeToCamera(
                camera.IPAddress,
                camera.AudioOutputPort,
                camera.IsTunnelingRTSPOverHTTP,
                camera.WebPort,
                camera.IsMegapixel,
                camera.Channel);
        }
    }
}
