using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// One search result shown as a thumbnail: the camera, the start time, the confidence and a
    /// frame of the result's video. The frames are fetched one result at a time, in the order
    /// the results were started.
    /// </summary>
    public partial class VideoResult : UserControl
    {
        private static Queue<VideoResult> _queue = new Queue<VideoResult>();
        private static VideoResult _current;

        private ServerViqID _cameraID;
        private DateTime _cameraStartTime;
        private DateTime _start;
        private DateTime _end;
        private Movie _movie;

        public VideoResult()
        {
            InitializeComponent();
        }

        public UIIncident Incident { get; private set; }

        /// <summary>
        /// Drops the results still waiting for their frame.
        /// </summary>
        public static void ClearQueues()
        {
            _queue.Clear();
            _current = null;
        }

        /// <summary>
        /// Shows the result and queues the fetch of its frame: the incident's video, else the
        /// camera's recording from start to end. A target id of 0 or more is highlighted.
        /// </summary>
        public void StartVideoResult(UIIncident incident, ServerViqID cameraID, string cameraName, DateTime cameraStartTime,
            DateTime start, DateTime end, int confidence, int id)
        {
            Incident = incident;
            _cameraID = cameraID;
            _cameraStartTime = cameraStartTime;
            _start = start;
            _end = end;

            xCameraName.Text = cameraName;
            xTime.Text = cameraStartTime.ToString("G");
            xConfidence.Text = confidence >= 0 ? confidence + "%" : "";
            if (id >= 0)
            {
                xVideoPlayer.HighlightID = (uint)id;
            }

            _queue.Enqueue(this);
            startNext();
        }

        public void Close()
        {
            if (_queue.Contains(this))
            {
                _queue = new Queue<VideoResult>(_queue.Where(result => result != this));
            }
            if (_movie != null)
            {
                _movie.CloseMovie();
                _movie = null;
            }
            xVideoPlayer.EventPlayerThumbnailObtained -= on_EventPlayerThumbnailObtained;
            xVideoPlayer.Close();
            done();
        }

        private static void startNext()
        {
            if (_current != null || _queue.Count == 0)
            {
                return;
            }
            _current = _queue.Dequeue();
            _current.getThumbnail();
        }

        private void getThumbnail()
        {
            _movie = (Incident != null) ? MovieFactory.CreateFromIncident(Incident)
                                        : MovieFactory.CreateHistorical(_cameraID, _cameraStartTime, _start, _end);
            if (_movie == null)
            {
                done();
                return;
            }
            _movie.LoadFirstHour((readyMovie) =>
            {
                if (_current != this || readyMovie.FirstUrl == "")
                {
                    done();
                    return;
                }
                xVideoPlayer.IsThumbnail = true;
                xVideoPlayer.PreparePlayer(DataManager.GetInstance().FindCamera(_cameraID), true);
                xVideoPlayer.EventPlayerThumbnailObtained += on_EventPlayerThumbnailObtained;
                xVideoPlayer.GetThumbnail(readyMovie.FirstUrl, (float)readyMovie.FirstSegmentSecondWithinMovie,
                    xVideoPlayer.Width, xVideoPlayer.Height);
            });
        }

        private void on_EventPlayerThumbnailObtained(BitmapSource image)
        {
            xVideoPlayer.EventPlayerThumbnailObtained -= on_EventPlayerThumbnailObtained;
            done();
        }

        private void done()
        {
            if (_current == this)
            {
                _current = null;
                startNext();
            }
        }
    }
}
