/*
 * A WPF control that plays archived incident video in one of three ways: a downloaded incident
 * clip, a local training clip, or a streamed movie built from an incident or passed in for
 * historical playback. For clip playback it asks the clip manager for a file path. If that file is
 * not ready yet, it stores the path in _expectedClip and waits for the manager's saved or failed
 * events. For a streamed incident whose duration is still negative, it refreshes the incident and
 * may subscribe to the incident manager's completion event. sealIncidentDuration then fixes the
 * timeline length and raises EventIncidentSealed. CloseVideo detaches the manager handlers and
 * closes the inner video control.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Resources;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// One little viewer to play a pre-fetched clip or a historical movie
    /// </summary>
    public partial class ArchiveVideoControl : UserControl
    {
        public delegate void OnReadyToPlayHandler();
        /// <summary>
        /// Starts with an empty lambda, so OnReadyToPlay() can be invoked in startPlayingClip and
        /// the stream callback without a null check when no one has subscribed.
        /// </summary>
        public event OnReadyToPlayHandler OnReadyToPlay = () => { };

        /// <summary>
        /// Fired from sealIncidentDuration with the refreshed incident's Duration. It is not fired
        /// when the incident can no longer be found by its ID.
        /// </summary>
        public event GenericEventHandler<int> EventIncidentSealed = null;
        /// <summary>
        /// Forwards only the stream URL from the player's own frame-size event; the width and
        /// height are dropped in on_EventFrameSizeObtained.
        /// </summary>
        public event GenericEventHandler<string> EventFrameSizeObtained = null;

        private VideoPlayer _player = null;
        private WebServiceWrapper _wsw = null;
        /// <summary>
        /// _wsw and _cm are assigned only by the UIIncident overload of InitIncidentDisplay. That
        /// overload must run before PlayIncidentClip and the clip-manager handlers, which use _cm.
        /// </summary>
        private ClipManager _cm = null;

        private UIIncident _incident = null;
        private Movie _movie = null;

        private Logger _log = Logger.GetInstance();
        /// <summary>
        /// Full path of a clip the manager is still saving; an empty string means nothing is
        /// awaited. The clip handlers act only on events whose ClipFullPath equals this value. Each
        /// Play method resets it, so a late event for an earlier request cannot start playback.
        /// </summary>
        private string _expectedClip = "";

        /// <summary>
        /// Set by the Play methods and handed to the inner video control in startPlayingClip just
        /// before a clip plays.
        /// </summary>
        private ServerViqID _cameraID = null;
        private IncidentManager _incidentManager = IncidentManager.GetInstance();

        public ArchiveVideoControl()
        {
            this.InitializeComponent();

            _player = xVideoControl.xVideoPlayer;
            // The player is the inner control's player; its frame-size notifications are re-raised
            // through this control's EventFrameSizeObtained.
            _player.EventFrameSizeObtained += new GenericEventHandler<string, int, int>(on_EventFrameSizeObtained);
        }

        public VideoControl MyVideoControl
        {
            get { return xVideoControl; }
        }

        public double VideoAreaHeight
        {
            get { return xVideoControl.xVideoPlayer.xVideoArea.Height; }
            set { xVideoControl.xVideoPlayer.xVideoArea.Height = value; }
        }

        public bool ShowTitle
        {
            set
            {
                // Hiding the title also removes the inner control's margin. Showing it again does
                // not restore the earlier margin.
                xTitle.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed;
                if (value == false)
                {
                    xVideoControl.Margin = new Thickness(0);
                }
            }
        }

        /// <summary>
        /// Initialize the incident display
        /// </summary>
        /// <param name="incident">incident to be displayed</param>
        /// <param name="cameraName">camera name</param>
        /// <param name="span">size in QCIF</param>
        public void InitIncidentDisplay(UIIncident incident, string cameraName, int span, System.Windows.Media.Brush background, bool enableAppearanceHunt, ServerViqID cameraID)
        {
            _wsw = WebServiceWrapper.GetInstance();
            _cm = ClipManager.GetInstance();

            if (incident != null)
            {
                // With a null incident the start time keeps its previous value, but the title and
                // player state below are still set.
                xVideoControl.StartTime = incident.CameraClipTimeElseStartTime;
            }

            xTitle.Text = UIText.Get("AlarmClip").ToUpper() + " - " + cameraName;
            _player.Title = xTitle.Text;
            _player.Background = background;
            _player.SizeInQcif = span;
            _player.Status = UIText.Get("LoadingAlarmVideo");

            // Appearance hunt is enabled on the player with the cameraID argument, not with an ID
            // taken from the incident.
            if (enableAppearanceHunt)
            {
                _player.EnableAppearanceHunt(cameraID);
            }
        }

        public void InitIncidentDisplay(UITrainingIncident incident, string cameraName, int span, System.Windows.Media.Brush background, bool enableAppearanceHunt, ServerViqID cameraID)
        {
            // Sets the same title and player state as the UIIncident overload, but takes the start
            // time from the training incident's CameraTime. This overload reads incident without a
            // null check.
            xVideoControl.StartTime = incident.CameraTime;

            xTitle.Text = UIText.Get("AlarmClip").ToUpper() + " - " + cameraName;
            _player.Title = xTitle.Text;
            _player.Background = background;
            _player.SizeInQcif = span;
            _player.Status = UIText.Get("LoadingAlarmVideo");
        }

        public void PlayIncidentClip(UIIncident incident)
        {
            // Any running playback is stopped before the new clip state is set up.
            if (_player.IsPlaying == true)
            {
                this.Stop();
            }

            xVideoControl.xCurrentTimeTextBlock.Text = "";

            _incident = incident;
            _expectedClip = "";
            xTitle.Text = UIText.Get("AlarmClip").ToUpper();

            // With a null incident, only the plain "AlarmClip" title remains and nothing is
            // requested or played.
            if (_incident != null)
            {
                _cameraID = _incident.PrimaryCameraID;
                Misc.Enable(xVideoControl.xPanel, true);
                xVideoControl.StartTime = _incident.CameraClipTimeElseStartTime;

                string name = Util.Good(_incident.CameraName);
                xTitle.Text = UIText.Get("AlarmClip").ToUpper() + " - " + name;

                // 사용자 요청으로 시스템 알람 비디오 재생을 일단 차단
                if (_incident.IsReviewable == false)
                {
                    // The status text names the system alarm type. The panel is disabled and the
                    // method returns before any clip is requested.
                    _player.Status = string.Format(UIText.Get("SystemAlarmsCannotBeViewed"), UIIncident.GetSystemAlarmTypeString(_incident.Activity));
                    Misc.Enable(xVideoControl.xPanel, false);
                    return;
                }

                // request clip
                string result = _cm.DemandClip(incident);
                // An empty result from DemandClip is handled as a failed request. A non-empty path
                // leads to one of three outcomes: ready and good plays now, ready but not good
                // shows a corrupted status, not ready waits for the manager's events.
                if (result != "")
                {
                    Boolean bExist = _cm.IsClipFileReady(result);
                    if (bExist == true)
                    {
                        Boolean bGood = _cm.IsClipFileGood(result);
                        if (bGood == true)
                        {
                            _log.WriteInfo("BEGIN PLAYING CLIP: {0}", result);
                            this.startPlayingClip(result);
                        }
                        else
                        {
                            _log.WriteError("CLIP CORRUPTED: {0}", result);
                            _player.Status = UIText.Get("ErrClipCorrupted");
                        }
                    }
                    else
                    {
                        _log.WriteInfo("CLIP FILE WAS NOT READY: {0}", result);
                        _expectedClip = result;
                        // Removing before adding keeps repeated waits from attaching the handlers
                        // twice; delegate equality matches the same target and method, so a new
                        // delegate instance removes the old one. Each handler detaches only itself
                        // on a match, so the other one stays attached until the next wait or
                        // CloseVideo.
                        _cm.EventClipSaved -= new GenericEventHandler<ClipManager.IncidentClipInfo>(on_cm_EventClipSaved);
                        _cm.EventClipSaved += new GenericEventHandler<ClipManager.IncidentClipInfo>(on_cm_EventClipSaved);
                        _cm.EventClipDownloadFailed -= new GenericEventHandler<ClipManager.IncidentClipInfo, string>(on_cm_EventClipDownloadFailed);
                        _cm.EventClipDownloadFailed += new GenericEventHandler<ClipManager.IncidentClipInfo, string>(on_cm_EventClipDownloadFailed);
                        _player.Status = UIText.Get("LoadingAlarmVideo");
                    }
                }
                else
                {
                    // The log message carries the short incident ID, while the on-screen status
                    // formats the same text with both placeholders empty.
                    string incidentIDString = _incident.ID.ToStringShort();
                    _log.WriteError(string.Format(UIText.Get("ErrDownloadClip"), incidentIDString, " - PlayIncidentClip failed"));
                    _player.Status = string.Format(UIText.Get("ErrDownloadClip"), "", "");
                }
            }
        }

        public void PlayTrainingIncidentClip(UITrainingIncident incident)
        {
            if (_player.IsPlaying == true)
            {
                this.Stop();
            }

            xVideoControl.xCurrentTimeTextBlock.Text = "";

            _expectedClip = "";
            xTitle.Text = UIText.Get("AlarmClip").ToUpper();

            if (incident != null)
            {
                _cameraID = ServerViqID.CreateFromShortCameraIdString(incident.CameraID);

                Misc.Enable(xVideoControl.xPanel, true);
                xVideoControl.StartTime = incident.CameraTime;

                // If the camera is not found, the title ends with an empty name after the dash.
                UICamera camera = DataManager.GetInstance().FindCamera(_cameraID);
                string name = "";
                if (camera != null)
                {
                    name = camera.Name;
                }

                xTitle.Text = UIText.Get("AlarmClip").ToUpper() + " - " + name;

                // The training clip path is built from the camera's clip folder and the clip name.
                // It is played directly, without the readiness or corruption checks used for
                // incident clips.
                string clipPath = System.IO.Path.Combine(TrainingHelper.GetClipFolder(incident.CameraID), incident.ClipName);
                _log.WriteInfo("BEGIN PLAYING CLIP: {0}", clipPath);
                this.startPlayingClip(clipPath);
            }
        }

        /// <summary>
        /// Returns the movie right away, while playback starts later in the LoadFirstHour callback.
        /// It returns null for a null incident or when the factory yields none. It still returns
        /// the movie when CheckMovieCamera fails, in which case nothing plays.
        /// </summary>
        public Movie PlayIncidentStream(UIIncident incident)   
        {
            _expectedClip = "";

            if (_player.IsPlaying == true)
            {
                this.Stop();
            }

            if (incident == null)
            {   // for example when someone checked None box
                return null;
            }

            _incident = incident;
            xTitle.Text = UIText.Get("FullAlarmEvent").ToUpper();

            if (_incident != null)
            {
                _cameraID = _incident.PrimaryCameraID;
                string name = Util.Good(_incident.CameraName);
                xTitle.Text = UIText.Get("FullAlarmEvent").ToUpper() + " - " + name;
            }

            _movie = MovieFactory.CreateFromIncident(incident);
            if (_movie != null)
            {
                if (xVideoControl.CheckMovieCamera(_movie) == true)
                {
                    // Runs once the first hour is loaded and replaces _movie with the loaded
                    // instance, so later sealing works on the movie that is actually playing.
                    _movie.LoadFirstHour((readyMovie) => 
                    { 
                        _movie = readyMovie;

                        // A negative duration is treated as not final, so the incident is
                        // refreshed first. After the refresh, -1 means still in progress: the
                        // timeline is unsealed and completion is awaited. Any other negative value
                        // falls back to the movie's current duration. A non-negative value is
                        // sealed at once.
                        if (_incident.Duration < 0)
                        {
                            // sealing operation might be needed
                            _incident = _incidentManager.RefreshIncident(_incident);

                            if (_incident.Duration == -1)
                            {   // duration is -1 meaning still in progress
                                this.unsealIncidentDuration();
                                this.subscribeToEventIncidentCompleted();
                            }
                            else if(_incident.Duration < 0)
                            {   // Some thing else we have not got yet after refresh. We simply sets it to whatever we know so far
                                xVideoControl.Duration = _movie.MovieDuration;
                            }
                            else    // incident duration is determined now
	                        {
                                sealIncidentDuration(_incident.ID);
	                        }
                        }
                        else
                        {
                            xVideoControl.Duration = _incident.Duration;
                        }

                        // The panel is enabled and OnReadyToPlay is raised before PlayMovie is
                        // called.
                        Misc.Enable(xVideoControl.xPanel, true);
                        OnReadyToPlay();
                        xVideoControl.PlayMovie(readyMovie);
                    });
                }
            }

            return _movie;
        }

        /// <summary>
        /// The movie must not be null. Duration is the span between its start and end in seconds;
        /// for example, 10:00 to 10:30 gives 1800. This path does not raise OnReadyToPlay.
        /// </summary>
        public void PlayHistoricalStream(Movie movie, int span, bool enableAppearanceHunt)
        {
            _expectedClip = "";
            _player.StopPlaying();
            xVideoControl.StartTime = movie.CameraStartTime;
            xVideoControl.Duration = (movie.EndTime - movie.StartTime).TotalSeconds;
            _player.SizeInQcif = span;
            if (enableAppearanceHunt && movie.CameraID != null)
            {
                _player.EnableAppearanceHunt(movie.CameraID);
            }
            _movie = movie;
            if (xVideoControl.CheckMovieCamera(_movie) == true)
            {
                _movie.LoadFirstHour((readyMovie) =>
                {
                    Misc.Enable(xVideoControl.xPanel, true);
                    xVideoControl.PlayMovie(readyMovie);
                });
            }
        }

        public void Pause()
        {
            xVideoControl.PauseVideo();
        }

        public void Stop()
        {
            xVideoControl.StopPlaying();
        }

        /// <summary>
        /// Detaches every handler this control may have added to the clip and incident managers,
        /// then drops the movie reference.
        /// </summary>
        public void CloseVideo()
        {
            ClipManager.GetInstance().EventClipSaved -= new GenericEventHandler<ClipManager.IncidentClipInfo>(on_cm_EventClipSaved);
            ClipManager.GetInstance().EventClipDownloadFailed -= new GenericEventHandler<ClipManager.IncidentClipInfo, string>(on_cm_EventClipDownloadFailed);

            _incidentManager.EventIncidentCompleted -= new GenericEventHandler<ServerViqID>(on_EventIncidentCompleted);
            xVideoControl.CloseVideo();
            _movie = null;
        }

        private void startPlayingClip(string clip)
        {
            // An incident that is still active is refreshed. If it remains active, the control
            // subscribes for its completion so the duration can be sealed later.
            if (_incident != null)
            {
                if (_incident.Active == true)
                {
                    _incident = _incidentManager.RefreshIncident(_incident);
                    if (_incident.Active == true)
                    {
                        this.subscribeToEventIncidentCompleted();
                    }
                }
            }

            OnReadyToPlay();
            xVideoControl.CameraID = _cameraID;

            // When the clip header can be read, the start time becomes the header's UTC creation
            // time converted to the camera's time zone. Otherwise the start time set earlier is
            // kept.
            ClipHeaderInfo header = ClipHeaderInfo.GetClipInfo(clip);
            if (header != null)
            {
                DateTime dtUtc = header.CreationTime;
                DateTime camera = UITimeZone.GetCameraTimeFromUtc(header.TimeZone, dtUtc);
                xVideoControl.StartTime = camera;
            }

            xVideoControl.PlayClip(clip);
        }

        private void subscribeToEventIncidentCompleted()
        {
            // Subscribes before asking for the completion report, so a completion raised in
            // response to the request is not missed.
            if (_incident != null)
            {
                _incidentManager.EventIncidentCompleted -= new GenericEventHandler<ServerViqID>(on_EventIncidentCompleted);
                _incidentManager.EventIncidentCompleted += new GenericEventHandler<ServerViqID>(on_EventIncidentCompleted);
                _incidentManager.RequestIncidentCompletionReport(_incident.ID);
            }
        }

        private void unsealIncidentDuration()
        {
            _log.WriteVerbose("unsealIncidentDuration");
            // Duration is first set to -1. If a movie exists, it is marked open-ended and the
            // timeline takes the movie's current duration instead.
            xVideoControl.Duration = -1;
            if (_movie != null)
            {
                _movie.IsOpenEnded = true;
                xVideoControl.Duration = _movie.MovieDuration;
            }
        }

        private void sealIncidentDuration(ServerViqID incidentID)
        {
            // The incident is fetched again by ID, so the sealed length uses the manager's latest
            // Duration.
            _incident = _incidentManager.GetIncidentFromID(incidentID);
            if (_incident != null)
            {
                if (_movie != null)
                {
                    // 카메라 pre-alarm 시간 연장
                    double incidentDurationInSeconds = _incident.Duration;
                    UICamera camera = DataManager.GetInstance().FindCamera(_movie.CameraID);
                    double preAlarm;
                    if (camera != null)
                    {
                        // PreAlarmTime is clamped at zero and divided by 1000. For example,
                        // Duration 20 and PreAlarmTime 5000 give 25 seconds, and EndTime becomes
                        // StartTime plus 25 s. A missing camera adds nothing.
                        preAlarm = Math.Max(0, camera.PreAlarmTime);
                        preAlarm /= 1000.0;
                        incidentDurationInSeconds += preAlarm;
                    }

                    // time line의 max, 동작 움직이는 magenta 길이를 event 종료 시간 + preAlarm 별명으로 맞춤
                    xVideoControl.Duration = incidentDurationInSeconds;
                    _movie.EndTime = _movie.StartTime.AddSeconds(incidentDurationInSeconds);

                    // The order matters: force the update, extend the open-ended movie to the new
                    // end, clear the open-ended flag, then rebuild the reel geometry and refresh
                    // the timeline.
                    _movie.IsForcingUpdate = true;
                    _movie.ExtendOpenEndedMovie(_movie.EndTime);
                    _movie.IsOpenEnded = false;
                    xVideoControl.ForceUpdateReelGeometry();
                    xVideoControl.RefreshTimeline();

                    _log.WriteVerbose("Sealed Incident Duration: {0} for movie: {1}", _incident.Duration, _movie.MovieTitle);
                }

                // The event fires even when no movie is loaded, as long as the incident was found.
                EventsHelper.Fire(EventIncidentSealed, _incident.Duration);
            }
        }

        private void on_cm_EventClipSaved(ClipManager.IncidentClipInfo info)
        {
            // Only the awaited clip is handled. The saved handler is detached and the expectation
            // cleared before playback starts.
            if (info.ClipFullPath == _expectedClip)
            {
                _cm.EventClipSaved -= new GenericEventHandler<ClipManager.IncidentClipInfo>(on_cm_EventClipSaved);
                _expectedClip = "";
                _log.WriteInfo("NOW IT IS READY, SO BEGIN PLAYING CLIP: {0}", info.ClipFullPath);
                this.startPlayingClip(info.ClipFullPath);
            }
        }

        private void on_cm_EventClipDownloadFailed(ClipManager.IncidentClipInfo info, string message)
        {
            // On a matching failure, the failed handler is detached and the expectation cleared.
            // The log message uses the clip URL, while the status shows the manager's message.
            if (info.ClipFullPath == _expectedClip)
            {
                _cm.EventClipDownloadFailed -= new GenericEventHandler<ClipManager.IncidentClipInfo, string>(on_cm_EventClipDownloadFailed);
                _expectedClip = "";
                _log.WriteError(string.Format(UIText.Get("ErrDownloadClip"), info.ClipURL, " - " + message));
                _player.Status = string.Format(UIText.Get("ErrDownloadClip"), " - ", message);
            }
        }

        private void on_EventIncidentCompleted(ServerViqID incidentID)
        {
            // Only the current incident's completion counts. The handler is detached before
            // sealing, so a repeated completion event for the same incident does not seal twice.
            if (_incident != null && incidentID != null && _incident.ID == incidentID)
            {
                _incidentManager.EventIncidentCompleted -= new GenericEventHandler<ServerViqID>(on_EventIncidentCompleted);
                this.sealIncidentDuration(incidentID);
            }
        }

        private void on_EventFrameSizeObtained(string streamUrl, int width, int height)
        {
            // Re-raises the player's frame-size notification with only the stream URL.
            EventsHelper.Fire(EventFrameSizeObtained, streamUrl);
        }
    }
}
