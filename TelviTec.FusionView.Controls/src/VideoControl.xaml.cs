using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// A video player with its controls: play/pause, a timeline showing the movie's reels, and
    /// the camera time of the frame shown. It plays a recorded movie or a clip file.
    /// </summary>
    public partial class VideoControl : UserControl
    {
        private const string PLAY = "\u25B6";
        private const string PAUSE = "\u275A\u275A";

        private Movie _movie;
        private DateTime _startTime = DateTime.MinValue;
        private double _duration = -1;
        private bool _isPlaying;

        public VideoControl()
        {
            InitializeComponent();
            xVideoPlayer.EventTimeChanged += on_EventTimeChanged;
        }

        public VideoPlayer MyVideoPlayer
        {
            get { return xVideoPlayer; }
        }

        public ServerViqID CameraID { get; set; }

        /// <summary>
        /// The camera time at second 0 of the timeline.
        /// </summary>
        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                showTime(0);
            }
        }

        /// <summary>
        /// The timeline's length in seconds; -1 while unknown.
        /// </summary>
        public double Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                xTimeline.Maximum = Math.Max(0, value);
            }
        }

        /// <summary>
        /// A network movie can be played only from a camera the program knows; a local movie
        /// (imported, or of a deleted camera) also without one.
        /// </summary>
        public bool CheckMovieCamera(Movie movie)
        {
            if (movie != null && (!movie.IsNetworkMovie || movie.CameraID != null && DataManager.GetInstance().FindCamera(movie.CameraID) != null))
            {
                return true;
            }
            xVideoPlayer.Status = UIText.Get("UnknownCameraName");
            return false;
        }

        public void PlayMovie(Movie movie)
        {
            _movie = movie;
            CameraID = movie.CameraID;
            movie.ClaimOwnershipOfTheMovie();
            movie.StartWatchingMovie();
            ForceUpdateReelGeometry();
            xVideoPlayer.PlayLocalMovie(movie.MovieTitle, movie.GetReelString());
            showPlaying(true);
        }

        public void PlayClip(string clip)
        {
            _movie = null;
            xReels.Data = null;
            xVideoPlayer.PlayLocalMovie(clip, clip);
            showPlaying(true);
        }

        public void PauseVideo()
        {
            xVideoPlayer.Pause();
            showPlaying(false);
        }

        public void StopPlaying()
        {
            xVideoPlayer.StopPlaying();
            showPlaying(false);
        }

        public void CloseVideo()
        {
            StopPlaying();
            if (_movie != null)
            {
                _movie.CloseMovie();
                _movie = null;
            }
            xReels.Data = null;
            xCurrentTimeTextBlock.Text = "";
        }

        /// <summary>
        /// Draws the movie's reels (the stretches that have video) under the timeline.
        /// </summary>
        public void ForceUpdateReelGeometry()
        {
            xReels.Data = (_movie == null) ? null : _movie.GetReelGeometry(xTimeline.ActualWidth, xReels.Height);
        }

        public void RefreshTimeline()
        {
            xVideoPlayer.RefreshTimeline(Duration);
        }

        private void showPlaying(bool isPlaying)
        {
            _isPlaying = isPlaying;
            xPlayPause.Content = isPlaying ? PAUSE : PLAY;
        }

        private void showTime(double second)
        {
            xCurrentTimeTextBlock.Text = (_startTime == DateTime.MinValue) ? "" : _startTime.AddSeconds(second).ToString("G");
        }

        private void on_EventTimeChanged(double second)
        {
            if (_movie != null)
            {
                _movie.WatchMovie(second);
            }
            if (!xTimeline.IsMouseCaptureWithin)
            {
                xTimeline.Value = second;
            }
            showTime(second);
        }

        private void on_PlayPauseClick(object sender, RoutedEventArgs e)
        {
            if (_isPlaying)
            {
                PauseVideo();
            }
            else
            {
                xVideoPlayer.Resume(1);
                showPlaying(true);
            }
        }

        private void on_TimelineDragCompleted(object sender, DragCompletedEventArgs e)
        {
            xVideoPlayer.Seek(xTimeline.Value, 1);
            showTime(xTimeline.Value);
        }
    }
}
