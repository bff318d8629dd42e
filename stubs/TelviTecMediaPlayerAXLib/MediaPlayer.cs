// STAND-IN: TelviTecMediaPlayerAXLib, the vendor's ActiveX video player (a renderer), which can't
// be had here. This plain stand-in decodes and draws nothing: it keeps what it is told (source,
// position, speed, settings), runs a clock while playing and reports state, time and reel
// edges through the events the host (011's WinFormsImage) relays. Frame events are never raised.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TelviTecMediaPlayerAXLib
{
    public enum MovieState
    {
        NotReady,
        Running,
        NoData,
        MovieError,
        MovieFailedToOpen,
        MovieTerminated,
        MovieState_MetadataExtracted
    }

    public class MediaPlayer : Control
    {
        const int TICK_MILLISECONDS = 250;

        Timer _clock = new Timer();
        string _url = "";
        double _start;
        double _end = double.MaxValue;

        public MediaPlayer()
        {
            BackColor = Color.Black;
            _clock.Interval = TICK_MILLISECONDS;
            _clock.Tick += on_clockTick;
        }

        public event Action<MovieState> StateChanged;
        public event Action<double> TimeChanged;
        public event Action<string, double> DurationChanged;
        public event Action<string, bool, double> EdgeReached;
        public event Action<string, int, int> FrameSizeObtained;
        public event Action<byte[], int, int> FrameReady;
        public event Action<byte[], int, int> ThumbnailObtained;
        public event Action<byte[], int, int, RectangleF> ObjectPicked;
        public event Action<int, RectangleF> MetadataChanged;
        public event Action<RectangleF> CropChanged;

        public double Position { get; private set; }
        public float Speed { get; set; } = 1.0f;
        public int FrameWidth { get; private set; }
        public bool IsAutoZooming { get; set; }

        public bool RtspOverTcp { get; set; }
        public bool RtspOverHttp { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public uint HighlightID { get; set; }
        public ushort ImportantTargetTypes { get; set; }
        public bool AudioEnabled { get; set; }
        public bool BufferingEnabled { get; set; }
        public bool SelectionEnabled { get; set; }

        public string LogLevel { get; set; } = "Info";
        public bool FlushLog { get; set; }

        /// <summary>
        /// Nothing is decoded, so nothing is logged.
        /// </summary>
        public void SetLogFile(string folder, string prefix)
        {
        }

        /// <summary>
        /// A source is a stream url, or reels "url,start,end;..." played from the first start to
        /// the last end (seconds).
        /// </summary>
        public void Open(string source)
        {
            _clock.Stop();
            _url = source ?? "";
            _start = 0.0;
            _end = double.MaxValue;
            string[] reels = _url.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string[] first = reels.Length > 0 ? reels[0].Split(',') : new string[0];
            string[] last = reels.Length > 0 ? reels[reels.Length - 1].Split(',') : new string[0];
            double start, end;
            if (first.Length == 3 && last.Length == 3 &&
                double.TryParse(first[1], out start) && double.TryParse(last[2], out end))
            {
                _url = first[0];
                _start = start;
                _end = end;
            }
            Position = _start;
            setState(MovieState.NotReady);
        }

        public void Play()
        {
            if (_url != "")
            {
                _clock.Start();
                setState(MovieState.Running);
            }
        }

        public void Pause()
        {
            _clock.Stop();
        }

        public void Stop()
        {
            _clock.Stop();
            _url = "";
            setState(MovieState.MovieTerminated);
        }

        public void Seek(double second)
        {
            Position = second;
            TimeChanged?.Invoke(Position);
        }

        public void ReportTime()
        {
            TimeChanged?.Invoke(Position);
        }

        /// <summary>
        /// The end of the movie moved (an open-ended movie grew).
        /// </summary>
        public void SetEnd(double second)
        {
            _end = second;
        }

        /// <summary>
        /// An empty crop is the whole frame.
        /// </summary>
        public void SetCrop(RectangleF crop)
        {
            CropChanged?.Invoke(crop);
        }

        /// <summary>
        /// Soft zoom: 1 in, -1 out, 0 stop. With no frames the crop stays as it is.
        /// </summary>
        public void Zoom(int direction)
        {
        }

        /// <summary>
        /// With no frames there is no context window to show.
        /// </summary>
        public void ShowContextWindow(bool indeed, double width, double height)
        {
        }

        /// <summary>
        /// Nothing is decoded, so there is no thumbnail: NoData, then an empty result.
        /// </summary>
        public void GetThumbnail(string url, float time, double width, double height)
        {
            setState(MovieState.NoData);
            ThumbnailObtained?.Invoke(null, 0, 0);
        }

        /// <summary>
        /// Nothing is decoded, so no metadata can be extracted.
        /// </summary>
        public void ExtractMetadata(string clipUrl, string metadataFileUrl, string frameFileUrl, uint objectId)
        {
            setState(MovieState.MovieError);
        }

        /// <summary>
        /// No clip is read, so the header is empty.
        /// </summary>
        public void GetClipInfo(string url, out string clipHeader, out UInt32 formattedTimeSinceEpoch)
        {
            clipHeader = "";
            formattedTimeSinceEpoch = 0;
        }

        public void Shutdown()
        {
            _clock.Stop();
            Dispose();
        }

        void setState(MovieState state)
        {
            StateChanged?.Invoke(state);
        }

        void on_clockTick(object sender, EventArgs e)
        {
            Position += Speed * TICK_MILLISECONDS / 1000.0;
            TimeChanged?.Invoke(Position);
            bool rightEdge = Speed > 0 && Position >= _end;
            if (rightEdge || (Speed < 0 && Position <= _start))
            {
                _clock.Stop();
                EdgeReached?.Invoke(_url, rightEdge, Position);
            }
        }
    }
}
