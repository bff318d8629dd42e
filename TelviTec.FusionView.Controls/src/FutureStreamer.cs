/*
 * Sets up a second VideoPlayer that copies an existing player's RTSP transport and size settings,
 * opens and pauses it on a URI and time range, and exposes it with its URI and starting second.
 */
namespace TelviTec.FusionView.Controls
{
    public class FutureStreamer
    {
        private string _uri;
        private double _startSecond;
        private float _speedScale;

        private VideoPlayer _origPlayer;
        private VideoPlayer _player;

        public FutureStreamer( VideoPlayer origPlayer, string uri, double startSecond, double endSecond, float speedScale )
        {
            _uri          = uri;
            _startSecond  = startSecond;
            _speedScale   = speedScale;

            _origPlayer   = origPlayer;
            _player       = new VideoPlayer();
            // The transport flags and size are copied before OpenPause, so the new player opens
            // with the original's settings; endSecond is passed to OpenPause but not stored.
            _player.IsForFutureStreamer = true;

            _player.IsInterleavingRTSPOverTCP = _origPlayer.IsInterleavingRTSPOverTCP;
            _player.IsTunnelingRTSPOverHTTP = _origPlayer.IsTunnelingRTSPOverHTTP;
            _player.Width = _origPlayer.Width;
            _player.Height = _origPlayer.Height;
            _player.OpenPause( _uri, _startSecond, endSecond );
        }

        /// <summary>
        /// Wraps the constructor, so the returned player has already had OpenPause called.
        /// </summary>
        public static FutureStreamer PrepareFutureStreamer(VideoPlayer origPlayer, string uri, double startSecond, double endSecond, float speedScale)
        {
            FutureStreamer f = new FutureStreamer(origPlayer, uri, startSecond, endSecond, speedScale);

            return f;
        }

        public string VideoName
        {
            get { return _uri; }
        }

        public double StartingSecond
        {
            get { return _startSecond; }
        }

        public VideoPlayer Player
        {
            get { return _player; }
        }
    }
}
