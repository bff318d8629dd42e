/*
 * Each stream method runs its synchronous counterpart through doAsync, passing a name built from
 * the method name and the camera's short ID, a work delegate and a completion delegate. The work
 * delegate stores its result in a local that both lambdas capture, and the completion delegate
 * fires the matching event with that local, the caller's token and the error it is given. The
 * archiver call goes straight to the proxy's own async method, and the tone calls pass completion
 * delegates that do nothing.
 */
using System;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The asynchronous forms of the stream, archiver and audio calls the controls make.
    /// </summary>
    public partial class WebServiceWrapper
    {
        /// <summary>How long a camera plays its test tone, in seconds.</summary>
        public const int AUDIO_TEST_TONE_SECONDS = 10;

        public void GetAlarmStreamAsync(ServerViqID cameraId, DateTime start, DateTime end, AsynchTransactionData token)
        {
            // Stays null if GetAlarmStream throws, since the assignment never completes, so any
            // event fired after such a throw carries null playlists.
            ServerPlaylist[] playlists = null;
            doAsync("GetAlarmStreamAsync_" + cameraId.ToStringShort(), () => playlists = GetAlarmStream(cameraId, start, end),
                error => EventsHelper.Fire(EventGetAlarmStream, playlists, token, error));
        }

        public void GetHistoricalStreamAsync(ServerViqID cameraId, DateTime start, DateTime end, AsynchTransactionData token)
        {
            ServerPlaylist[] playlists = null;
            doAsync("GetHistoricalStreamAsync_" + cameraId.ToStringShort(), () => playlists = GetHistoricalStream(cameraId, start, end),
                error => EventsHelper.Fire(EventGetHistoricalStream, playlists, token, error));
        }

        public void UpdateStreamAsync(ServerViqID cameraId, string url, DateTime updateTime, AsynchTransactionData token)
        {
            ServerPlaylist[] playlists = null;
            doAsync("UpdateStreamAsync_" + cameraId.ToStringShort(), () => playlists = UpdateStream(cameraId, url, updateTime),
                error => EventsHelper.Fire(EventUpdateStream, playlists, token, error));
        }

        /// <summary>
        /// Completes through on_SetArchiverCameraConfigurationCompleted, which hands the
        /// configuration on with EventSetArchiverCameraConfigurationCompleted.
        /// </summary>
        public void SetArchiverCameraConfigurationAsync(ArchiverCameraConfiguration configuration)
        {
            // The token holds this wrapper and the configuration, which is how the completion
            // handler gets the configuration back to hand on.
            AsynchTransactionData token = new AsynchTransactionData(this, configuration, AsyncTransactionType.Simple, false);
            _wsProxy.setArchiverCameraConfigurationAsync(_sessionID, configuration, token);
        }

        public void StartAudioTestToneAsync(UICamera camera, string speakerId)
        {
            // The tone plays on the given speaker for AUDIO_TEST_TONE_SECONDS, 10 seconds, and the
            // empty completion delegate means no event reports how the call went.
            doAsync("StartAudioTestToneAsync_" + camera.ID.ToStringShort(),
                () => _wsProxy.startAudioTestTone(_sessionID, camera.ID, speakerId, AUDIO_TEST_TONE_SECONDS), error => { });
        }

        public void StopAudioTestToneAsync(UICamera camera, string speakerId)
        {
            doAsync("StopAudioTestToneAsync_" + camera.ID.ToStringShort(),
                () => _wsProxy.stopAudioTestTone(_sessionID, camera.ID, speakerId), error => { });
        }
    }
}
