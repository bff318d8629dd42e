/*
 * Partial WPF user control that plays back one item at a time (an alarm incident, a training
 * incident, a recorded movie or a saved clip file) next to an optional live view of the same
 * camera. Each Show method sets its own field among _incident, _trainIncident, _movie and _clip
 * and nulls some of the others. Where both _incident and _trainIncident are set, _incident wins in
 * updateAckButtons, fillIncidentDetail and the click handlers. Buttons are enabled from that state
 * plus SecurityManager privileges, and layout (docked, floating, full screen, column split) is
 * read from and written to PlaybackLayoutData. Initialize must run after the XAML is loaded and
 * before any Show call; Cleanup removes every subscription Initialize adds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using MyOOIData = TelviTec.FusionView.UILogic.DataManager;
using TelviTec.FusionView.Resources;
using TextBlock = System.Windows.Controls.TextBlock;
using UserControl = System.Windows.Controls.UserControl;
using TelviTec.FusionView.Audio;
using TelviTec.WebServiceProxy;
using Button = System.Windows.Controls.Button;

namespace TelviTec.FusionView.Controls
{
	/// <summary>
	/// Interaction logic for PlaybackPanel.xaml
	/// </summary>
	public partial class PlaybackPanel
	{
		/// <summary>
		/// Applied to xLiveCamera.MinWidth in the constructor and again whenever live video is
		/// re-shown; ensureProperColumnWidth adds half the splitter width plus 1 to get the live
		/// column's minimum.
		/// </summary>
		const double MIN_LIVE_VIDEO_WIDTH = 240; //allow small CIF to be shown
		/// <summary>
		/// Applied to xArchiveVideo.MinWidth; with a 4 px splitter the replay column minimum in
		/// ensureProperColumnWidth becomes 352 + 2 + 1 = 355.
		/// </summary>
		const double MIN_PLAYBACK_VIDEO_WIDTH = 352; //allow D1 PAL or D1 full, so as not to be jumpy for D1 video
		/// <summary>
		/// Fixed pixel width that InitLayout gives xButtonsColumn unless a saved clip is shown;
		/// playSavedClip and full screen set that column to 0 instead.
		/// </summary>
		const double BUTTON_COLUMN_WIDTH = 170; //lower value is needed or live video not scrolling smoothly (950X730)
		/// <summary>
		/// Height given to xInfoRow by ShowClip when it has a time-zone note to show; the row is
		/// set to 0 when the note is empty.
		/// </summary>
		const double DEFAULT_INFO_ROW_HEIGHT = 30;
		public const double MIN_PANEL_HEIGHT = 30; // hard code for minheight

		// privileges checked with SecurityManager.IsAllowed
		const long ACKNOWLEDGE_ALARM = 1;
		/// <summary>
		/// Gates the signal button and the manual-output dropdown in
		/// updateVisibilityOfTalkAndSignal and handleSignalButtonForVS.
		/// </summary>
		const long SIGNAL = 1;
		/// <summary>
		/// Required to expose the mark-as-false-alarm button, and checked again to explain a failed
		/// false-alarm acknowledgement.
		/// </summary>
		const long REVIEW_ALARM = 2;
		/// <summary>
		/// Needed to enable View Entire Incident and, together with EVENT_REPORTS, training export.
		/// </summary>
		const long VIEW_ARCHIVE_VIDEO = 4;
		const long LISTEN = 8;
		const long TALK = 16;
		const long CHANGE_OBJECT_OF_INTEREST = 2048;
		const long EVENT_REPORTS = 1048576;
		/// <summary>
		/// Checked before enabling email and save-to-disk for both normal and training incidents.
		/// </summary>
		const long VIEW_LIVE_VIDEO = 2097152;

		/// <summary>
		/// Mark-as-false-alarm is offered, and button captions are set, only for these two object
		/// types; any other type leaves the false-alarm button collapsed.
		/// </summary>
		const int OBJECT_TYPE_PERSON = 1;
		const int OBJECT_TYPE_VEHICLE = 2;
		/// <summary>
		/// Incidents with this activity can show the refresh-object-of-interest button, and
		/// fillIncidentDetail prints the monitored-object text for them instead of the object type.
		/// </summary>
		const int ACTIVITY_MONITOR_OBJECT = 11;
		/// <summary>
		/// Lets View Entire Incident be enabled for this activity even when the incident is not
		/// reviewable.
		/// </summary>
		const int ACTIVITY_LIVE = 103;

		DateTime _lastLiveCameraSizeUpdated = new DateTime(0);
		Logger _log = Logger.GetInstance();
		/// <summary>
		/// Toggled by the Listen button and overwritten by refreshListenButton whenever the live
		/// camera reports its listening state.
		/// </summary>
		bool _weAreListening;

		/// <summary>
		/// Camera of whatever is shown; used for privilege checks, audio, signal outputs and the
		/// live stream. It is replaced by on_EventCameraModified and cleared by on_Close.
		/// </summary>
		UICamera _camera;
		/// <summary>
		/// Set by ShowIncident from IncidentManager.RefreshIncident and refreshed again after
		/// comments, acknowledgement events and completion events.
		/// </summary>
		UIIncident _incident;
		/// <summary>
		/// Set only by ShowTrainingIncident; nothing in this class sets it back to null.
		/// </summary>
		UITrainingIncident _trainIncident = null;
		/// <summary>
		/// Saved clip name passed to ShowClip; while it is non-null InitLayout leaves the buttons
		/// column width unchanged.
		/// </summary>
		string _clip = null;
		bool _isAutoZooming;
		Movie _movie = null;
		/// <summary>
		/// Grid whose Width and Height are changed to resize the panel; taken from Parent in
		/// Initialize or supplied by SetParent. InitLayout, Expand and on_ViewLiveVideoChanged
		/// expect it to be non-null.
		/// </summary>
		Grid _parentGrid;
		bool _isDockable = true;
		bool _isDocked = true;
		/// <summary>
		/// Raw flag; the ShowLiveVideo property ANDs it with IsDockable.
		/// </summary>
		bool _showLiveVideo = true;
		/// <summary>
		/// Live column width divided by replay column width; the property setter keeps it above
		/// zero.
		/// </summary>
		double _lastColumnWidthRatio = 1;
		/// <summary>
		/// Makes InitLayout restore the saved layout only once; docking changes and full screen
		/// clear it so the next InitLayout reapplies the saved data, and refreshLayoutData saves
		/// nothing while it is false.
		/// </summary>
		bool _layoutInitialized;
		bool _fullScreen;
		/// <summary>
		/// False after Collapse. It decides whether HandleParentIsVisibleChanged pauses or resumes
		/// live video and whether refreshLayoutData records the current size.
		/// </summary>
		bool _expanded = true;
		/// <summary>
		/// ShowIncident clears it, and on_xArchiveVideoReadyToPlay sets it once the archive player
		/// can play; email, save and view-clip stay disabled until then.
		/// </summary>
		bool _clipReady;
		IncidentManager _incidentManager;
		ClipManager _cm;
		SecurityManager _sm;
		DataManager _dm;
		WebServiceWrapper _wsw;
		Config _config;

		public PlaybackPanel()
		{
			// Registers this instance with ObjectCounter; the finalizer below removes it, so
			// counts reflect live panels.
			ObjectCounter.Add("PlaybackPanel");
			InitializeComponent();
			
			xLiveCamera.HasMenu = true;
			xLiveCamera.xVideoPlayer.Margin = new Thickness(0);
			xLiveCamera.MinWidth = MIN_LIVE_VIDEO_WIDTH;
			xArchiveVideo.MinWidth = MIN_PLAYBACK_VIDEO_WIDTH;
			// The dropdown's own down and up events activate and deactivate the chosen manual
			// output directly, separately from the main signal button.
			xManual.EventDropDownButtonDown += on_xManual_ButtonDown;
			xManual.EventDropDownButtonUp += on_xManual_ButtonUp;
		}

		~PlaybackPanel() { ObjectCounter.Remove("PlaybackPanel"); }

		#region public

		/// <summary>
		/// Must call this after the xml is set up.
		/// </summary>
		public void Initialize()
		{
			// The manager singletons are cached only here, so any handler that uses _sm, _dm, _cm,
			// _wsw or _incidentManager throws a NullReferenceException if it runs before
			// Initialize.
			_incidentManager = IncidentManager.GetInstance();
			_cm = ClipManager.GetInstance();
			_sm = SecurityManager.GetInstance();
			_dm = DataManager.GetInstance();
			_wsw = WebServiceWrapper.GetInstance();
			_config = Config.GetInstance();
			_parentGrid = Parent as Grid;

			// Every subscription in this block is removed again in Cleanup, which keeps the
			// singletons from holding this panel after it is discarded.
			_dm.EventCameraModified += on_EventCameraModified;
			_incidentManager.EventIncidentAckCompleted += on_EventIncidentAcknowledged;
			_incidentManager.EventIncidentCompleted += on_EventIncidentCompleted;
			xArchiveVideo.OnReadyToPlay += on_xArchiveVideoReadyToPlay;
			xLiveCamera.EventListening += on_LiveCamera_EventListening;
			xArchiveVideo.EventFrameSizeObtained += on_EventFrameSizeObtained;
			xLiveCameraHolder.SizeChanged += on_xLivecameraHolderSizeChanged;
		}
		/// <summary>
		/// Setting this does not clear _showLiveVideo, but ShowLiveVideo reads false while the
		/// panel is not dockable.
		/// </summary>
		public bool IsDockable
		{
			get { return _isDockable; }
			set
			{
				_isDockable = value;
			}
		}
		public bool IsDocked
		{
			get { return _isDocked; }
			set { _isDocked = value; }
		}
		public UIIncident Incident { get { return _incident; } }
		/// <summary>
		/// If not dockable, always return false.
		/// </summary>
		public bool ShowLiveVideo
		{
			// Example: with IsDockable false the getter returns false whatever was stored, and the
			// setter stores false.
			get { return _showLiveVideo && IsDockable; }
			set { _showLiveVideo = IsDockable ? value : false; }
		}
		public double LastColumnWidthRatio
		{
			get { return _lastColumnWidthRatio; }
			set
			{
				// Zero or negative ratios become 1, an even split; for example a live column of 0
				// px gives a ratio of 0, which is stored as 1.
				_lastColumnWidthRatio = value;
				if (_lastColumnWidthRatio <= 0)
					_lastColumnWidthRatio = 1;
			}
		}
		public bool IsFullScreen { get { return _fullScreen; } }
		
		public bool IsAutoZooming
		{
			// The setter sends click-and-track the camera of the current movie first, else of the
			// current incident, else null, then mirrors the flag to the player and the checkbox.
			get { return _isAutoZooming; }
			set
			{
				//set the camera to which archive panel will send the
				ServerViqID cameraId = null;
				if (_movie != null)
				{
					cameraId = _movie.CameraID;
				}
				else if (_incident != null && _incident.Camera != null)
				{
					cameraId = _incident.Camera.ID;
				}
				xArchiveVideo.MyVideoControl.MyVideoPlayer.EnableClickAndTrack(value, cameraId);

				_isAutoZooming = value;
				xArchiveVideo.MyVideoControl.MyVideoPlayer.IsAutoZooming = value;
				xAutoZoom.IsChecked = value;
				// Turning auto-zoom on hides both the zoom and PTZ controls; turning it off makes
				// only the zoom control visible again.
				if (_isAutoZooming)
				{
					xArchiveVideo.MyVideoControl.MyVideoPlayer.HideZoomAndPtzControls();
				}
				else
				{

					xArchiveVideo.MyVideoControl.MyVideoPlayer.xZoomControl.Visibility = Visibility.Visible;
				}
			}
		}
		
		public bool EnableAppearanceHunt
		{
			// Backed by the visibility of the pick-appearance button; ShowIncident passes this
			// value to InitIncidentDisplay to enable hunting in the clip.
			get { return xPickAppearance.Visibility == Visibility.Visible; }
			set
			{
				if (value)
					xPickAppearance.Visibility = Visibility.Visible;
				else
					xPickAppearance.Visibility = Visibility.Collapsed;
			}
		}
		public string CameraName
		{
			get
			{
				// Returns a " - name" suffix for titles, preferring the current camera and then
				// the movie's clip info, else an empty string so nothing is appended.
				if (_camera != null)
					return " - " + _camera.Name;
				if (_movie != null && _movie.ClipInfo != null)
					return " - " + _movie.ClipInfo.CameraName;
				
				return "";
			}
		}
		
		public static void UpdateAckButtons(UIIncident incident,
			Button acknowledge, Button markAsFalseAlarm, Button commentIncident = null)
		{
			// Both buttons are disabled first, so a null incident leaves them disabled while the
			// false-alarm button keeps its earlier state.
			Misc.Enable(acknowledge, false);
			Misc.Enable(commentIncident, false);
			SecurityManager sm = SecurityManager.GetInstance();

			if (incident != null)
			{
				// Privileges are checked against the first camera ID only; an incident with no
				// camera IDs gets neither privilege.
				bool hasAckPri = incident.CameraIDs.Length > 0 && sm.IsAllowed(ACKNOWLEDGE_ALARM, incident.CameraIDs[0]);
				bool hasReviewPri = incident.CameraIDs.Length > 0 && sm.IsAllowed(REVIEW_ALARM, incident.CameraIDs[0]);

				// Mark-as-false-alarm needs the review privilege, a reviewable incident and a
				// person or vehicle object type, all three.
				bool exposeFalseAlarm = hasReviewPri & incident.IsReviewable;
 
				exposeFalseAlarm &= incident.ObjectType == OBJECT_TYPE_PERSON || incident.ObjectType == OBJECT_TYPE_VEHICLE;
				
				// dual auth enablement status
				Misc.Enable(acknowledge, hasAckPri && incident.IsAcknowledgeable);
				// Commenting needs only the acknowledge privilege, not IsAcknowledgeable, so
				// acknowledged incidents can still get comments.
				Misc.Enable(commentIncident, hasAckPri);
				if (exposeFalseAlarm)
				{
					markAsFalseAlarm.Visibility = Visibility.Visible;
				}
				else
				{
					markAsFalseAlarm.Visibility = Visibility.Collapsed;
				}

				// Captions are set even when the button is collapsed. Example: a person incident
				// already marked FalseAlarm shows "MarkAsTruePerson", so the same button reverses
				// the earlier decision.
				if (incident.ObjectType == OBJECT_TYPE_PERSON)
				{
					if (incident.FalseAlarm)
						markAsFalseAlarm.Content = UIText.Get("MarkAsTruePerson");
					else
						markAsFalseAlarm.Content = UIText.Get("MarkAsNotPerson");
				}
				else if (incident.ObjectType == OBJECT_TYPE_VEHICLE)
				{
					if (incident.FalseAlarm)
						markAsFalseAlarm.Content = UIText.Get("MarkAsTrueVehicle");
					else
						markAsFalseAlarm.Content = UIText.Get("MarkAsNotVehicle");
				}
			}
		}

		void updateTrainingButtons()
		{
			// Training incidents never use these four incident-only buttons. This method reads
			// _camera.ID, so _camera must be set, as ShowTrainingIncident does before calling it.
			xAcknowledge.Visibility = Visibility.Collapsed;
			xCommentIncident.Visibility = Visibility.Collapsed;
			xViewEntireIncident.Visibility = Visibility.Collapsed;
			xRefreshObjectOfInterest.Visibility = Visibility.Collapsed;
			Misc.Enable(xEmailIncident, _trainIncident != null && _clipReady && _sm.IsAllowed(VIEW_LIVE_VIDEO, _camera.ID));
			Misc.Enable(xSaveToDisk, _trainIncident != null && _clipReady && _sm.IsAllowed(VIEW_LIVE_VIDEO, _camera.ID));
			// Export for training needs both the archive-video and event-report privileges, but
			// not a ready clip.
			Misc.Enable(xExport, _trainIncident != null && _sm.IsAllowed(VIEW_ARCHIVE_VIDEO, _camera.ID) && _sm.IsAllowed(EVENT_REPORTS, _camera.ID));

			if (_trainIncident != null)
			{
				// Not a privilege here: true only while the training incident is untrained and of
				// person or vehicle type.
				bool hasAckPri = !_trainIncident.Trained;
				if (hasAckPri)
					hasAckPri = _trainIncident.ObjectType == OBJECT_TYPE_PERSON || _trainIncident.ObjectType == OBJECT_TYPE_VEHICLE;

				// Acknowledge, collapsed above, reappears only while IsTP is still undecided
				// (null).
				if (_trainIncident.IsTP == null)
					xAcknowledge.Visibility = Visibility.Visible;
				if (hasAckPri)
					xMarkAsFalseAlarm.Visibility = Visibility.Visible;
				else
					xMarkAsFalseAlarm.Visibility = Visibility.Collapsed;

				// Person captions: IsTP null and untrained gives acknowledge "true person" and
				// false-alarm "not person"; IsTP false makes the false-alarm button offer "true
				// person"; any other state offers "not person".
				if (_trainIncident.ObjectType == OBJECT_TYPE_PERSON)
				{
					if (_trainIncident.IsTP == null && hasAckPri)
					{
						xAcknowledge.Content = UIText.Get("MarkAsTruePerson");
						xMarkAsFalseAlarm.Content = UIText.Get("MarkAsNotPerson");
					}
					else if (_trainIncident.IsTP == false)
						xMarkAsFalseAlarm.Content = UIText.Get("MarkAsTruePerson");
					else
						xMarkAsFalseAlarm.Content = UIText.Get("MarkAsNotPerson");
				}
				else if (_trainIncident.ObjectType == OBJECT_TYPE_VEHICLE)
				{
					if (_trainIncident.IsTP == null && hasAckPri)
					{
						xAcknowledge.Content = UIText.Get("MarkAsTrueVehicle");
						xMarkAsFalseAlarm.Content = UIText.Get("MarkAsNotVehicle");
					}
					else if (_trainIncident.IsTP == null || _trainIncident.IsTP == false)
						xMarkAsFalseAlarm.Content = UIText.Get("MarkAsTrueVehicle");
					else
						xMarkAsFalseAlarm.Content = UIText.Get("MarkAsNotVehicle");
				}
			}
		}

		public void SetParent(Grid parentGrid)
		{
			_parentGrid = parentGrid;
		}

		/// <summary>
		/// If cameras/incidents don't match, empty the other stream storyboard
		/// If camera matches, just show archive video
		/// </summary>
		public void ShowIncident(UIIncident incident)
		{
			// Steps: resolve the camera, refresh the incident, reset the archive display and
			// titles, start live video when needed, expand, then play the clip 300 ms later.
			if (incident == null)
				return;
			//This will ensure correct automatic real time track of the good camera even if we display twice the same event for two different cameras.
			string cameraIdString = incident.PrimaryCameraIdString;

			_log.WriteInfo("SHOW INCIDENT {0}.  Acknowledged: {1}", incident.ID.ToStringShort(), incident.Acknowledged);
			//Custom(in the UI, not in the web service) Activity = -100 represents non-existing FOI_ID
			if (incident.Activity == UIIncident.USER_LOGGED_OFF_ACTIVITY)
			{
				// Leaves the current display unchanged and only tells the user to refresh alarms.
				CyvitixMessageBox.Show("MayNeedRefreshAlarms");
				return;
			}

			bool sameCamera = false;
			// If the incident's primary camera cannot be resolved, the method returns with the
			// previous incident still shown.
			UICamera incidentCamera = incident.GetCamera(cameraIdString);
			if (incidentCamera == null)
				return;

			// For the same camera the live stream keeps running; for a different one it is stopped
			// here before _camera is switched.
			if (_camera != null && _camera.ID == incidentCamera.ID)
			{
				_log.WriteVerbose("ShowIncident: same LiveCamera {0}", _camera.ID);
				sameCamera = true;
			}
			else
			{
				_log.WriteVerbose("ShowIncident: different LiveCamera: old: {0}, new: {1}",
					_camera == null ? "null" : _camera.ID.ToString(), incidentCamera.ID);
				xLiveCamera.StopPlaying();
			}
			_camera = incidentCamera;
			// _incident holds the refreshed copy from IncidentManager, while InitIncidentDisplay
			// below still receives the incident that was passed in.
			_incident = _incidentManager.RefreshIncident(incident);

			_movie = null;
			_clip = null;

			// Near-transparent white (alpha 8 of 255) used as the strip mask for both the archive
			// and live displays.
			Brush stripMask = new SolidColorBrush(Color.FromArgb(8, 255, 255, 255));
			xArchiveVideo.InitIncidentDisplay(incident, incidentCamera.Name, 2, stripMask, EnableAppearanceHunt, _camera.ID);

			xPlaybackTitle.Text = UIText.Get("AlarmClip").ToUpper() +
								  CameraName;
			xLiveTitle.Text = xLiveTitleText.Text.ToUpper() +
							  CameraName;
			
			// The live control is re-initialised with the new camera and title only when the
			// camera changed, so the running stream is not disturbed.
			if (!sameCamera)
				xLiveCamera.DisableIndependentResize(_camera, UIText.Get("LiveView").ToUpper() +
								  " - " + incidentCamera.Name, 2, stripMask);
			xGoToPreset.Visibility = Visibility.Collapsed;
			if (_camera != null && _camera.IsLoggedIn
				&& _camera.IsSupportingPtzPresets)
			{
				//No only available for people who can look who are logged in
				xGoToPreset.Camera = _camera;
				xGoToPreset.Visibility = Visibility.Visible;
			}
			// Reset so email, save and view-clip stay disabled until the archive player raises
			// OnReadyToPlay for this clip.
			_clipReady = false;
			// For a still-active incident, a completion report is requested;
			// on_EventIncidentCompleted then refreshes the incident and re-evaluates export.
			if (_incident.Active == true)
			{
				//Will receive on_EventIncidentCompleted on_EventCompleted
				_incidentManager.RequestIncidentCompletionReport(_incident.ID);
			}
			UpdateControls();
			//only stop and play if current stream is different
			if ((sameCamera == false) || (xLiveCamera.Player.Status != ""))
			{
				// Runs when the camera changed or when the live player shows any status text such
				// as loading or an error, so a clean running stream of the same camera is not
				// restarted.
				playLiveVideo();
			}
			Expand();

			if (DebugIni.DebugAlarm)
				xDebug.Visibility = Visibility.Visible;
			else
				xDebug.Visibility = Visibility.Collapsed;
			// The deferred block reads _incident when it runs, so if another ShowIncident arrives
			// within 300 ms both callbacks play the newer incident.
			MiscUtils.DoAfterMilliseconds(300,
						()=>{
							xArchiveVideo.Stop();
							updateAckButtons();
							playClip();
						});
		}

		public void ShowTrainingIncident(UITrainingIncident incident)
		{
			if (incident == null)
				return;
			// Training incidents carry a short camera ID string, which is resolved through
			// DataManager; an unknown camera ends the call with the old display intact.
			ServerViqID incidentCameraId = ServerViqID.CreateFromShortCameraIdString(incident.CameraID);
			UICamera incidentCamera = DataManager.GetInstance().FindCamera(incidentCameraId);
			if (incidentCamera == null)
				return;

			_camera = incidentCamera;
			_trainIncident = new UITrainingIncident(incident);

			_movie = null;
			// _incident is nulled so updateAckButtons, fillIncidentDetail and the click handlers
			// take the training path.
			_incident = null;
			_clip = null;

			Brush stripMask = new SolidColorBrush(Color.FromArgb(8, 255, 255, 255));
			// Appearance hunting is always disabled for training clips, whatever
			// EnableAppearanceHunt says.
			xArchiveVideo.InitIncidentDisplay(incident, incidentCamera.Name, 2, stripMask, false, _camera.ID);

			xPlaybackTitle.Text = UIText.Get("AlarmClip").ToUpper() +
								  CameraName;
			xLiveTitle.Text = xLiveTitleText.Text.ToUpper() +
							  CameraName;
			xGoToPreset.Visibility = Visibility.Collapsed;
			// Training clips count as ready at once, unlike ShowIncident, so email and save depend
			// only on privileges. No live video is started and the panel is not expanded here.
			_clipReady = true;
			UpdateControls();
			MiscUtils.DoAfterMilliseconds(300,
						() =>
						{
							xArchiveVideo.Stop();
							updateTrainingButtons();
							playTrainingClip();
						});
		}

		/// <summary>
		/// Play only the archive video
		/// </summary>
		public bool ShowMovie(Movie movie, bool enableAppearanceHunt)
		{
			if (movie == null)
				return false;
			// A missing camera is rejected only for network movies; other movies play with _camera
			// null, which hides audio and signal controls.
			_camera = _dm.FindCamera(movie.CameraID);
			if (_camera == null && movie.IsNetworkMovie)
			{
				_log.WriteError("ShowMovie: couldn't find camera {0}", movie.CameraID);
				return false;
			}
			_log.WriteVerbose("PlaybackPanel: ShowMovie {0}", movie.MovieTitle);
			_movie = movie;
			_incident = null;
			_clip = null;
			// Stops the previous archive playback before expanding the panel and starting the
			// movie; returns true once playback has been started.
			xArchiveVideo.Stop();
			Expand();
			playMovie(enableAppearanceHunt);
			return true;
		}

		/// <summary>
		/// Play only the archive video
		/// </summary>
		public void ShowClip(string clip)
		{
			if (clip == null)
				return;
			// Clearing _movie and _incident means CameraName and fillIncidentDetail do not
			// describe the previous item.
			_movie = null;
			_incident = null;
			_clip = clip;
			xArchiveVideo.Stop();
			Expand();

			// show clip info
			fillIncidentDetail();
			// Start time is taken from the first source that works: clip header (UTC converted to
			// camera time), GMT time in the clip name, archive file name, export file name;
			// otherwise an unknown-time note is shown.
			ClipHeaderInfo info = ClipHeaderInfo.GetClipInfo(clip);
			if (info!=null)
			{
				DateTime utc = info.CreationTime; 
				DateTime camera = UITimeZone.GetCameraTimeFromUtc(info.TimeZone, utc);
				xArchiveVideo.xVideoControl.StartTime = camera;
				xIncidentDetailText.Text = "";
				xPlaybackTitle.Text = info.CameraName;
			}
			else
			{
				xPlaybackTitle.Text = clip;
				DateTime gmt = ClipManager.GetInstance().GetGMTTimeFromClipName(clip);
				// DateTime.MinValue is the failure value of the name parsers used here.
				if (gmt > DateTime.MinValue)
				{
					xArchiveVideo.xVideoControl.StartTime = gmt;
					xIncidentDetailText.Text = xTextTimesAreInGMT.Text;
				}
				else
				{
					int channelId;
					int durationMinutes;
                    DateTime start;
                    bool valid = VideoArchiveManager.TryParseArchiveFileName(clip, 
                        out start,
                        out channelId,
                        out durationMinutes);
					if (valid)
					{
						// Example: an archive file starting at 10:00 with 15 minutes of duration
						// is shown with StartTime 10:15.
						xArchiveVideo.xVideoControl.StartTime =
							start.AddMinutes(
								durationMinutes); // show end time
						xIncidentDetailText.Text = "";
					}
					else
					{
						// By the way, exported video stores time in gmt
						DateTime exported = VideoArchiveManager.TryParseExportFileName(clip);
						if (exported > DateTime.MinValue)
						{
							xArchiveVideo.xVideoControl.StartTime = exported;
							xIncidentDetailText.Text = xTextTimesAreInGMT.Text;
						}
						else
							xIncidentDetailText.Text = xTextTimesAreUnknown.Text;
					}
				}
			}

			// The info row collapses to 0 px when there is no note, else it is
			// DEFAULT_INFO_ROW_HEIGHT tall.
			if (xIncidentDetailText.Text == "")
			{
				xInfoRow.Height = new GridLength(0.0);
			}
			else
			{
				xInfoRow.Height = new GridLength(DEFAULT_INFO_ROW_HEIGHT);
			}

			playSavedClip();
		}

		public void UpdateControls()
		{
			// Acknowledge buttons and audio/signal controls are refreshed for every mode; the rest
			// applies only to incidents.
			updateAckButtons();
			updateVisibilityOfTalkAndSignal();
			// THIS COULD BE ACKNOWLEDGE OR A SAVED CLIP PLAYBACK
			if (_incident == null)
				return;
			// All incident privileges below are checked against the first camera ID; a null ID is
			// only logged, not handled further.
			ServerViqID cameraId = _incident.CameraIDs[0];
			if (cameraId== null )
			{
				_log.WriteError("PlaybackPanel:UpdateControls:cameraId is null");
			}
			// The full-event view needs archive privilege and either a reviewable incident or the
			// live activity.
			Misc.Enable(xViewEntireIncident,
				_incident != null && _incident.CameraIDs.Length > 0 && _sm.IsAllowed(VIEW_ARCHIVE_VIDEO, cameraId) &&
				(_incident.IsReviewable || _incident.Activity == ACTIVITY_LIVE));
			
			// Email, save and view-clip also wait for _clipReady, which
			// on_xArchiveVideoReadyToPlay sets and then calls back into this method.
			Misc.Enable(xEmailIncident,
				_incident != null && _incident.IsReviewable && _clipReady &&
				_sm.IsAllowed(VIEW_LIVE_VIDEO, cameraId));
			Misc.Enable(xSaveToDisk,
				_incident != null && _incident.IsReviewable && _clipReady &&
				_sm.IsAllowed(VIEW_LIVE_VIDEO, cameraId));
			Misc.Enable(xViewClip,
				_incident != null && _incident.IsReviewable && _clipReady);
			// Whether export is possible is decided entirely by ExportedItemsManager.CanExport.
			Misc.Enable(xExport,
				_incident != null && ExportedItemsManager.Current.CanExport(_incident));		
			if (_incident != null && _incident.CameraIDs.Length > 0 && _sm.IsAllowed(CHANGE_OBJECT_OF_INTEREST, cameraId) &&
				_incident.Activity == ACTIVITY_MONITOR_OBJECT)
				xRefreshObjectOfInterest.Visibility = Visibility.Visible;
			else
				xRefreshObjectOfInterest.Visibility = Visibility.Collapsed;
		}

		public void HandleParentIsVisibleChanged(bool isVisible)
		{
			// A collapsed panel has already stopped its cameras in Collapse, so visibility changes
			// are ignored until Expand.
			if (_expanded)
			{
				if(isVisible)
				{
					xLiveCamera.Resume();
				}
				else
				{
					xLiveCamera.Pause();
				}
			}
		}

		/// <summary>
		/// These four wrappers let the owning window control playback without reaching into the
		/// child controls.
		/// </summary>
		public void StopArchiveVideo()
		{
			xArchiveVideo.Stop();
		}
		public void PauseArchiveVideo()
		{
			xArchiveVideo.Pause();
		}
		public void ResumeLiveVideo()
		{
			xLiveCamera.Resume();
		}
		public void PauseLiveVideo()
		{
			xLiveCamera.Pause();
		}
		public void InitFloatingLayout()
		{
            // Runs only for a floating panel: restores the live-video choice and the Dock caption
            // from saved data, and skips InitLayout while in full screen.
            if (!IsDocked)
			{
				PlaybackLayoutData plData = PlaybackLayoutData.GetInstance();
				ShowLiveVideo = plData.ShowLiveVideo;
				xViewLiveVideo.IsChecked = ShowLiveVideo;
				xDocked.Content = UIText.Get("Dock");
				xClose.Visibility = Visibility.Collapsed;
				if(!_fullScreen)
					InitLayout();
			}
		}
		/// <summary>
		/// only need to be run once
		/// </summary>
		public void InitLayout()
		{
			// The dock caption and close button are refreshed on every call; everything after the
			// guard runs only until _layoutInitialized is set.
			if (IsDocked)
			{
				xDocked.Content = xUndockText.Text;
				xClose.Visibility = Visibility.Visible;
			}
			else
			{
				xDocked.Content = xDockText.Text;
				xClose.Visibility = Visibility.Collapsed;
			}

			if (_layoutInitialized)
				return;

			PlaybackLayoutData plData = PlaybackLayoutData.GetInstance();
			
			//need to expand so that can correctly get to the layout data in docked mode
			Expand();

			// Saved clips keep whatever column width they had so the clip can be as large as
			// possible.
			if (_clip == null) //allow users to see clip as large as possible
				xButtonsColumn.Width = new GridLength(BUTTON_COLUMN_WIDTH);
			if (IsDockable)
			{
				LastColumnWidthRatio = plData.ColumnWidthRatio;
				xViewLiveVideo.IsChecked = plData.ShowLiveVideo;
				// The saved dockable height is raised to at least 350 and written back into the
				// layout data; e.g. a saved 200 becomes 350.
				plData.DockableSize.Height = Math.Max(350, plData.DockableSize.Height);
				_parentGrid.Height = plData.DockableSize.Height;
				if (IsDocked)
				{
					// When the saved state says undocked but the panel is docked, it collapses and
					// returns without setting _layoutInitialized, so the next call repeats the
					// restore.
					if (!plData.IsDocked)
					{
						Collapse();
						return;
					}
					else
						MaxHeight = plData.DockableSize.Height;
				}
				else
				{
					_parentGrid.Width = plData.DockableSize.Width;
				}
				// A null sender marks the call as programmatic: columns are laid out without
				// changing the parent width, recording a ratio or firing
				// EventShowLiveVideoChanged.
				on_ViewLiveVideoChanged(null, null);
			}
			else
			{
				// Non-dockable panels use the separate playback size and never show live video, so
				// the live toggle and dock button are hidden.
				_parentGrid.Width = plData.PlaybackSize.Width;
				_parentGrid.Height = plData.PlaybackSize.Height;
				ShowLiveVideo = false;
				xViewLiveVideo.IsChecked = false;
				xViewLiveVideo.Visibility = Visibility.Collapsed;
				xDocked.Visibility = Visibility.Collapsed;
			}
            _layoutInitialized = true;
		}
		public void SaveLayoutData()
		{
			// refreshLayoutData does nothing before the layout is initialized, so saving then
			// writes the previously loaded values.
			refreshLayoutData();
			PlaybackLayoutData.Save();
		}
		public void Expand()
		{
			_expanded = true;
			
			// In full screen only _expanded is set; rows and heights are left as full screen
			// arranged them.
			if (!_fullScreen)
			{

				xArchiveVideoHolder.Visibility = Visibility.Visible;
				xAudioButtons.Visibility = Visibility.Visible;
				// Row heights: 20 px title, the video row takes the remaining space, 80 px
				// controls; row 3 is zeroed for dockable panels.
				xContentGrid.RowDefinitions[0].Height = new GridLength(20);
				xContentGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
				xContentGrid.RowDefinitions[2].Height = new GridLength(80);
				if(IsDockable)
					xContentGrid.RowDefinitions[3].Height = new GridLength(0);
				
				if (IsDocked)
				{
					// Docked: the parent height comes from MaxHeight set in InitLayout. Floating:
					// it comes from the saved size and MaxHeight follows it.
					_parentGrid.Height = MaxHeight;
				}
				else
				{
					PlaybackLayoutData plData = PlaybackLayoutData.GetInstance();
					if (IsDockable)
					{
						_parentGrid.Height = plData.DockableSize.Height;
					}
					else
						_parentGrid.Height = plData.PlaybackSize.Height;
					MaxHeight = _parentGrid.Height;
				}
			}
		}
		public void Collapse()
		{
			_expanded = false;
			// Collapsing stops both players, so live and archive playback must be started again by
			// a Show call after Expand.
			closeCameras();

			xArchiveVideoHolder.Visibility = Visibility.Collapsed;
			xAudioButtons.Visibility = Visibility.Collapsed;
			// Rows 0 to 2 are zeroed; row 3 keeps its height, and the parent shrinks to MinHeight.
			for (int i = 0; i < 3; ++i)
				xContentGrid.RowDefinitions[i].Height = new GridLength(0);
			xIncidentDetailText.Text = "";

			if (_parentGrid != null)
				_parentGrid.Height = MinHeight;
		}

		private void closeCameras()
		{
			xArchiveVideo.Stop();
			xLiveCamera.StopPlaying();
		}

		public void Cleanup()
		{
			_dm.EventCameraModified -= on_EventCameraModified;

			_incidentManager.EventIncidentAckCompleted -= on_EventIncidentAcknowledged;
			_incidentManager.EventIncidentCompleted -= on_EventIncidentCompleted;
			xArchiveVideo.OnReadyToPlay -= on_xArchiveVideoReadyToPlay;

			xLiveCamera.EventListening -= on_LiveCamera_EventListening;
			xArchiveVideo.EventFrameSizeObtained -= on_EventFrameSizeObtained;
			xLiveCameraHolder.SizeChanged -= on_xLivecameraHolderSizeChanged;
			// An appearance hunt still running is ended by toggling it with the same arguments
			// used to start it in on_xPickAppearanceClick.
			BoundingBoxHunter hunter = xArchiveVideo.MyVideoControl.MyVideoPlayer.MyAppearanceHunter;
			if (hunter != null && hunter.IsHunting)
			{
				hunter.ToggleHunt(xArchiveVideo.MyVideoControl.MyVideoPlayer.xVideoArea,xArchiveVideoHolder,
					xArchiveVideo.MyVideoControl.MyVideoPlayer, new System.Collections.Generic.List<FrameworkElement> { xAutoZoom, xButtons, xExportForAnyVideoOnly });
			}
			xArchiveVideo.CloseVideo();
			// Cleared before Close is called on the live control.
			xLiveCamera.IsIntendedForManyCameras = false;
			xLiveCamera.Close();
		}



		public void ForceRestoreDown()
		{
			// Null arguments reuse the restore-down handler outside a click.
			on_xRestoreDownClick(null, null);
		}

		#region debug
		public override string ToString()
		{
			string ret = "PlaybackPanel";
			if (Incident != null)
				ret = ret + ": " + Incident.ToString();
			return ret;
		}
		#endregion

		#endregion
		#region private
		//------------control of loading clips, videos--------

		/// <summary>
		/// load clip into video player and play incident clip; 
		/// onlyshow acknowledgement button when clip is already ready to play
		/// </summary>
		private void playClip()
		{
			// View Entire Incident and View Clip swap visibility between playClip and playStream,
			// so each mode offers the other.
			xIncidentButtons.Visibility = Visibility.Visible;
			xExportForAnyVideoOnly.Visibility = Visibility.Collapsed;
			xViewEntireIncident.Visibility = Visibility.Visible;
			xViewClip.Visibility = Visibility.Collapsed;
			// The highlight ID is set before playback starts so the principal actor is marked from
			// the first frame.
			obtainHighlightID(_incident);
			xArchiveVideo.PlayIncidentClip(_incident);
			xPlaybackTitle.Text = UIText.Get("AlarmClip").ToUpper() +
								  CameraName;
			fillIncidentDetail();
		}
		private void playTrainingClip()
		{
			xIncidentButtons.Visibility = Visibility.Visible;
			xExportForAnyVideoOnly.Visibility = Visibility.Collapsed;
			xViewEntireIncident.Visibility = Visibility.Collapsed;
			xViewClip.Visibility = Visibility.Collapsed;
			// Buttons are refreshed here as well as in ShowTrainingIncident's deferred block so
			// captions match IsTP before the clip starts.
			updateTrainingButtons();
			obtainHighlightID(_trainIncident);
			xArchiveVideo.PlayTrainingIncidentClip(_trainIncident);
			xPlaybackTitle.Text = UIText.Get("AlarmClip").ToUpper() +
								  CameraName;
			fillIncidentDetail();
		}

		private void playStream()
		{
			xIncidentButtons.Visibility = Visibility.Visible;
			xExportForAnyVideoOnly.Visibility = Visibility.Collapsed;
			xViewEntireIncident.Visibility = Visibility.Collapsed;
			xViewClip.Visibility = Visibility.Visible;
			// Plays the incident's full stream instead of the short clip and retitles the panel as
			// the full alarm event.
			obtainHighlightID(_incident);
			xArchiveVideo.PlayIncidentStream(_incident);
			xPlaybackTitle.Text = UIText.Get("FullAlarmEvent").ToUpper() +
								  CameraName;
			fillIncidentDetail();
		}
		
		private void playMovie(bool enableAppearanceHunt)
		{
			xIncidentButtons.Visibility = Visibility.Collapsed;
			// The export-any-video button is only made visible here, for network movies.
			if (_movie.IsNetworkMovie) //that means allows export
			{
				xExportForAnyVideoOnly.Visibility = Visibility.Visible;
			}
			xPlaybackTitle.Text = xTextVideoPlayback.Text.ToUpper() + CameraName;
			xArchiveVideo.PlayHistoricalStream(_movie, 4, enableAppearanceHunt);
			fillIncidentDetail();
		}

		private void playSavedClip()
		{
			xIncidentButtons.Visibility = Visibility.Collapsed;
			xExportForAnyVideoOnly.Visibility = Visibility.Collapsed;
			// The buttons column is collapsed; InitLayout leaves it alone while _clip is set.
			xButtonsColumn.Width = new GridLength(0);//allow clip to be as large as possible
			xArchiveVideo.xVideoControl.PlayClip(_clip);
			fillIncidentDetail();
		}

		void obtainHighlightID(UIIncident incident)
		{
			// Each link of the player chain and the incident are checked before setting the
			// highlight; if any is null nothing is highlighted.
			if ((null != xArchiveVideo) &&
				(null != xArchiveVideo.xVideoControl) &&
				(null != xArchiveVideo.xVideoControl.xVideoPlayer) && incident != null)
			{
				// The actor ID string is parsed to an integer and cast to uint for the player.
				xArchiveVideo.xVideoControl.xVideoPlayer.HighlightID =
					(uint)Util.ParseIntNeutral(incident.PrincipalActorID);
			}
		}

		void obtainHighlightID(UITrainingIncident incident)
		{
			if ((null != xArchiveVideo) &&
				(null != xArchiveVideo.xVideoControl) &&
				(null != xArchiveVideo.xVideoControl.xVideoPlayer) && incident != null)
			{
				// Training incidents highlight their TargetID instead of a principal actor ID.
				xArchiveVideo.xVideoControl.xVideoPlayer.HighlightID =
					(uint)Util.ParseIntNeutral(incident.TargetID);
			}
		}
		//-------some ui stuff--------------------
		void updateAckButtons()
		{
			// A normal incident takes precedence over a training incident; with neither set, no
			// button changes.
			if (_incident != null)
				UpdateAckButtons(_incident, xAcknowledge, xMarkAsFalseAlarm, xCommentIncident);
			else if (_trainIncident != null)
				updateTrainingButtons();
		}

		void updateVisibilityOfTalkAndSignal()
		{
			// Talk needs audio output hardware plus the TALK privilege, and listen needs audio
			// input plus LISTEN; the warning text depends only on the hardware.
			bool canTalk = false;
			bool canListen = false;
			string talkToolTip = "";
			string listenToolTip = "";
			xListenTalkWarning.Text = "";
			if (_camera != null)
			{
				if (_camera.HasAudioOutput)
				{
					talkToolTip = UIText.Get("ToolTipForTalkButton");
					canTalk = true;
				}
				xTalk.ToolTip = talkToolTip;
				Misc.Enable(xTalk, canTalk && _sm.IsAllowed(TALK, _camera.ID));

				if (_camera.HasAudioInput)
				{
					listenToolTip = UIText.Get("ToolTipForListenButton");
					canListen = true;
				}
				xListenLive.ToolTip = listenToolTip;
				Misc.Enable(xListenLive, canListen && _sm.IsAllowed(LISTEN, _camera.ID));

				// Example: a camera with audio input but no output gets "AudioOutputNotEnabled".
				if(!canTalk && !canListen)
				{
					xListenTalkWarning.Text = UIText.Get("AudioInputAndOutputNotEnabled");
				}
				else if(!canListen)
				{
					xListenTalkWarning.Text = UIText.Get("AudioInputNotEnabled");
				}
				else if(!canTalk)
				{
					xListenTalkWarning.Text = UIText.Get("AudioOutputNotEnabled");
				}

				// Hidden rather than collapsed, keeping its space; only handleSignalButtonForVS
				// shows it, when outputs exist.
				xManual.Visibility = Visibility.Hidden;
				// Channel cameras query their outputs asynchronously; other cameras with an alarm
				// output show one signal button named after it, or a default name when blank.
				if (_camera.IsChannel) //all VS channels have signal port, as opposed to virtual camera
				{
					handleSignalButtonForVS();
				}
				else if (_camera.HasAlarmOutput)
				{
					string name = _camera.AlarmOutputName.Trim();
					if (name == "")
						name = UIText.Get("AlarmOutputDefaultName");
					xSignalText.Text = name;
					xSignal.Visibility = Visibility.Visible;
					Misc.Enable(xSignal, _sm.IsAllowed(SIGNAL, _camera.ID));
				}
				else
				{
					xSignal.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				xSignal.Visibility = Visibility.Collapsed;
			}
		}

		void handleSignalButtonForVS()
		{
			if (_camera == null)
				return;
			PsiaProxy.ManualOutputs manuals = null;
			PsiaProxy.ManualOutputs nuManuals = null;
			// The signal button stays hidden until the background query completes and reports at
			// least one output.
			xSignal.Visibility = Visibility.Collapsed;
			// The thread gets 199000 ms before giving up; the completion callback reads _camera
			// when it runs, so it uses whatever camera is current then.
			MiscUtils.DoThread("GettingManualAlarmsFor_" + _camera.ID.ToStringShort(),
				199000, // > web service timeout 60s
				() =>
				{
					nuManuals = PsiaProxy.Me.GetCameraManualOutputs(_camera.ID);
				},
				ex =>
				{
					if (ex != null)
					{
						_log.WriteError("updateVisibilityOfTalkAndSignal: GettingManualAlarmsFor_{0}: Exception: {1}",
										_camera.ID.ToStringShort(), ex.Message);
						xSignal.Visibility = Visibility.Collapsed;
					}
					else
					{
						if (xManual.Tag != null)
							manuals = xManual.Tag as PsiaProxy.ManualOutputs;
						// The dropdown is rebuilt only when the fetched outputs differ from the
						// list cached in xManual.Tag, which keeps the user's selection across
						// unchanged refreshes.
						if (!nuManuals.IsSameAs(manuals))
						{
							xManual.Tag = manuals = nuManuals;
							xManual.Clear();
							for (int j = 0; j < manuals.Manual.Length; j++)
							{
								xManual.Add(manuals.Manual[j].ID, manuals.Manual[j].Name);
							}
						}
						if (manuals.Manual.Length > 0)
						{
							xSignal.Visibility = Visibility.Visible;
							xManual.Visibility = Visibility.Visible;
							var isAllowed = _sm.IsAllowed(SIGNAL, _camera.ID);
							Misc.Enable(xSignal, isAllowed);
							Misc.Enable(xManual, isAllowed);
						}
						else
						{
							xSignal.Visibility = Visibility.Collapsed;
						}
					}
				}
				);
		}

		void refreshListenButton(bool listening)
		{
			// Keeps the field and the button caption in step whether the change came from a click
			// or from the live camera.
			_weAreListening = listening;
			if (listening)
				xListenLive.Content = xStopListeningText.Text;
			else
				xListenLive.Content = xListenLiveText.Text;
		}
		#endregion
		#region Events

		void on_Debug_Click(object sender, RoutedEventArgs e)
		{
			if (_incident != null)
			{
				// Shows the incident's debug text in a modeless window; the button is only visible
				// when alarm debugging is on.
				CyvitixMessageBox.ShowModelessText(_incident.DebugMessage);
			}
		}

		void ensureProperColumnWidth()
		{
			// 2010-04-21 change minimum archive video to 352 to be the min width of 4CIF pal
			// then divider(1) + rightMargin(1)...thus + 2
			// otherwise, the video seems smoother without the 2px margin
			double minLeftColumnWidth = xLiveCamera.MinWidth + xVerticalSplitter.Width / 2.0 + 1;
			if(xViewLiveVideo.IsChecked != true)
				minLeftColumnWidth = 0;
			double minRightColumnWidth = xArchiveVideo.MinWidth + xVerticalSplitter.Width / 2.0 + 1;
			// Example: grid 1000 px, buttons 170 px gives 830 px, above 243 + 355. A live column
			// of 200 px then gets 243 star and the replay column 587 star.
			double totalWidthForAdjustment =
				xContentGrid.ActualWidth - xButtonsColumn.Width.Value;
			// Nothing changes when the space cannot fit both minimums, and only one side is
			// corrected per call.
			if (totalWidthForAdjustment > minLeftColumnWidth + minRightColumnWidth)
			{
				if (xLiveVideoColumn.ActualWidth < minLeftColumnWidth)
				{
					xLiveVideoColumn.Width = new GridLength(minLeftColumnWidth, GridUnitType.Star);
					xVideoReplayColumn.Width = new GridLength(totalWidthForAdjustment - minLeftColumnWidth, GridUnitType.Star);
				}else if (xVideoReplayColumn.ActualWidth < minRightColumnWidth)
				{
					xVideoReplayColumn.Width = new GridLength(minRightColumnWidth, GridUnitType.Star);
					xLiveVideoColumn.Width = new GridLength(totalWidthForAdjustment - minRightColumnWidth, GridUnitType.Star);
				}
			}
		}
		void fillIncidentDetail()
		{
			// With no incident of either kind, the detail suffix is cleared so movie and clip
			// titles carry no stale rule text.
			if (_incident == null && _trainIncident == null)
			{
				xPlaybackDetails.Text = "";
				return;
			}
			if (_incident != null)
			{
				// Builds " - rule, activity, " and then appends the object description.
				xPlaybackDetails.Text = String.Format(" - {0}, {1}, ", _incident.RuleName, ConstantToStringConverter.GetActivityString(_incident.Activity));
				if(_incident.Activity == ACTIVITY_MONITOR_OBJECT) //this is ItemMonitor and _incident.ObjectType is wrong
					xPlaybackDetails.Text += UIText.Get("MonitoredObject");
				else
					xPlaybackDetails.Text += ConstantToStringConverter.GetObjectTypeString(_incident.ObjectType);
			}
			else if (_trainIncident != null)
			{
				xPlaybackDetails.Text = ", " + _trainIncident.ObjectTypeString;
			}
		}
		/// <summary>
		/// Now just write the URL in the LiveCameraVideo control and it starts the mjpeg encapsultation
		/// itself and asynchronously.
		/// </summary>
		void playLiveVideo(){
			// Live video starts only for normal incidents with a known camera; movies, clips and
			// training incidents never start it here.
			if (xLiveVideoColumn.Width.Value == 0)//generally the case when floating playback panel
				return;
			if (!ShowLiveVideo)
				return;
			if (_incident != null && _camera != null)
			{
				if (_camera.IsLoggedIn)
				{
					string url = _camera.LoResLiveStreamURL;
					// An empty low-resolution URL shows an error status in the live player instead
					// of playing.
					if (string.IsNullOrEmpty( url ))
					{
						_log.WriteVerbose("playLiveVideo: camera {0} has no Low Res Stream URL", _camera.NameForLog);
						xLiveCamera.Player.Status = UIText.Get("ErrLiveCameraCannotOpenStream");
						return;
					}
					_log.WriteVerbose("playLiveVideo: {0}", _camera.LoResLiveStreamURL);
					// The loading status is set only when nothing plays, so switching cameras
					// under a running stream does not flash it.
					if (!xLiveCamera.Player.IsPlaying)
						xLiveCamera.Player.Status = UIText.Get("Loading") +"...";
					xLiveCamera.PlayLive(_camera.LoResLiveStreamURL);
				}
				else
				{
					// For a camera that is not logged in, the live control only refreshes its
					// status text.
					xLiveCamera.UpdateStatus();
				}
			}
		}
		void refreshLayoutData()
		{
            if (!_layoutInitialized)
				return;
			PlaybackLayoutData plData = PlaybackLayoutData.GetInstance();
			// Dockable: the docked flag is always saved, size and live choice only while expanded,
			// and the column ratio only while live video shows. Non-dockable: only the playback
			// size is saved.
			if (IsDockable)
			{
				plData.IsDocked = IsDocked;
				if (_expanded)
				{
					plData.DockableSize = new Size(_parentGrid.ActualWidth,
												   _parentGrid.ActualHeight);
					plData.ShowLiveVideo = ShowLiveVideo;
					if (ShowLiveVideo)
					{
						//the ratio is last time's ratio
						LastColumnWidthRatio = xLiveVideoColumn.ActualWidth / xVideoReplayColumn.ActualWidth;
						plData.ColumnWidthRatio = LastColumnWidthRatio;
					}
				}
			}
			else
			{
				plData.PlaybackSize = new Size(_parentGrid.ActualWidth, _parentGrid.ActualHeight);
			}
		}

		/// <summary>
		/// Call this when dock or not dock, to make sure that the title shows the right
		/// title for the playbackpanel
		/// </summary>
		void refreshPlaybackTitle()
		{
			string alarmClipString = UIText.Get("AlarmClip").ToUpper();
			// Any title containing the alarm-clip text is reset to it, and any other title becomes
			// the full-alarm-event text, movie and clip titles included.
			if (xPlaybackTitle.Text.Contains(alarmClipString))
			{
				xPlaybackTitle.Text = alarmClipString;
			}
			else
			{
				xPlaybackTitle.Text =
					UIText.Get("FullAlarmEvent").ToUpper();
			}
			xPlaybackTitle.Text += CameraName;
			fillIncidentDetail();
		}

		/// <summary>
		/// There are two cases
		/// 1) The incident is in acknowledgeable state
		/// 2) The state already change to end state with another client already ack
		/// </summary>
		void acknowledgeIncident(string errorKey, bool isFalseAlarm)
		{
			// Starts true, so a failed thread reports through ex and a failed call through the
			// return value.
			bool ok= true;
			if (_incident != null)
			{
				_log.WriteAction("@#@ Acknowledging UIIncident {0}, FalseAlarm: {1}", _incident.ID, isFalseAlarm);
				// The ID is recorded before the thread starts so on_EventFrameSizeObtained cannot
				// auto-acknowledge the same incident again while this request runs.
				_acknowledgingIncidents.Add(_incident.ID);
				MiscUtils.DoThread("AcknowledgeIncident_" + _incident.ID,
					100000, // > web service timeout 60s
					()=>
					{
						// An incident already marked false is acknowledged as true instead, so the
						// false-alarm button reverses the earlier decision.
						if (_incident.FalseAlarm) // Alarm that is already False Alarm, cannot be Acknowledged
						{
							if (isFalseAlarm)
								isFalseAlarm = false;
						}
						ok = _incidentManager.AcknowledgeIncident(_incident, _incident.AcknowledgementNotes, isFalseAlarm);
					},
					ex =>
					{
						// The completion callback reads _incident when it runs; the ID is removed
						// whether the call succeeded or not.
						_acknowledgingIncidents.Remove(_incident.ID);
						if (!ok || ex != null)
						{
							//error is written in AcknowledgeIncident
							string m = UIText.Format(errorKey, _incident.ID.ToString()); 
							// A false-alarm failure without review privilege gets a permission
							// note; otherwise a missing acknowledge privilege gets a note that
							// depends on AutoAckAlarms.
							if (errorKey == "ErrMarkAsFalseAlarm" && !_sm.IsAllowed(REVIEW_ALARM, _incident.CameraIDs[0]))
							{ // 79048: Error message should make it clear to user that they can't make an acknowledgment that is false if they don't have the proper security privilege
								m += "\r\n\r\n" + UIText.Get("ErrYouHaveNoPermissionToMarkAsFalse");
							}
							else if (!_sm.IsAllowed(ACKNOWLEDGE_ALARM, _incident.CameraIDs[0]))
							{
								if (Config.Me.AutoAckAlarms)
									m += "\r\n\r\n" + UIText.Get("ErrYouHaveAutoAcknowledgeButNoPermission");
								else
									m += "\r\n\r\n" + UIText.Get("ErrYouHaveNoPermissionToAcknowledge");
							}	
							_log.WriteError(m);
							CyvitixMessageBox.ShowErrorText(m);
						}
						else
						{
							// On success the local copy is updated directly so the buttons change
							// without waiting for the acknowledgement event.
							_incident.FalseAlarm = isFalseAlarm;
							_incident.Acknowledged = true;
							updateAckButtons();
						}
					});
			}
			else if (_trainIncident != null)
			{
				ServerViqID incidentId = _trainIncident.AlarmID;
				// Example: IsTP false and the false-alarm button pressed, so isFalseAlarm becomes
				// false and IsTP becomes true.
				if (_trainIncident.IsTP != null && _trainIncident.IsTP == false) // Alarm that is already False Alarm, cannot be Acknowledged
				{
					if (isFalseAlarm)
						isFalseAlarm = false;
				}
				// The training state changes and is broadcast before the server call; a later
				// failure is only logged and IsTP is not reverted.
				_trainIncident.IsTP = !isFalseAlarm;
				EventBroadcaster.FireEventTrainingIncidentAcknowledged(_trainIncident);
				updateTrainingButtons();

				_log.WriteAction("@#@ Acknowledging Training Incident {0}, FalseAlarm: {1}", _trainIncident.AlarmID, isFalseAlarm);
				MiscUtils.DoThread("AcknowledgeTrainingIncident_" + incidentId,
					100000, // > web service timeout 60s
					()=>{
						ok = _incidentManager.AcknowledgeIncident(_trainIncident, isFalseAlarm);
					}, 
					ex=>{
						if (!ok || ex != null)
						{
							//error is written in AcknowledgeIncident
							string m = UIText.Format(errorKey, incidentId.ToString()); 
							_log.WriteError(m);
						}
						else
						{
							updateAckButtons();
						}
					});
				
			}
		}
		public void On_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.HeightChanged)
			{
				Size newSize = e.NewSize;
				// MaxHeight only ever grows here, to the largest height seen.
				if (newSize.Height > MaxHeight)
				{
					MaxHeight = e.NewSize.Height;
				}
			}
			// Layout saving is throttled through DoRarely under a fixed key so rapid resizing does
			// not refresh the data on every event.
			MiscUtils.DoRarely(300,
				"RefreshPlaybackPanelLayoutData", () => { refreshLayoutData(); });
		}

		/// <summary>
		/// seperated from stream storyboard, but this storyboard
		/// is also responsible for updating archiveVideo with ack button controls
		/// </summary>
		void on_xViewEntireIncident_Click(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("View Full Alarm Event clicked");
			playStream();
		}

		void on_xViewClip_Click(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("View Clip clicked");
			playClip();
		}

		void on_xAcknowledge_Click(object sender, RoutedEventArgs e)
		{
			// Both buttons share acknowledgeIncident; only the error text key and the false-alarm
			// flag differ.
			const bool isFalseAlarm = false;
			acknowledgeIncident("ErrAcknowledgeIncident", isFalseAlarm);
		}
		
		void on_xMarkAsFalseAlarm_Click(object sender, RoutedEventArgs e)
		{
			const bool isFalseAlarm = true;
			acknowledgeIncident("ErrMarkAsFalseAlarm", isFalseAlarm);
		}
		
		void on_xCommentIncident_Click(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("Comment Alarm clicked");
			if (_incident != null)
			{
				// The incident is fetched again after Open returns so a comment added in the
				// dialog is reflected before the buttons are refreshed.
				new AcknowledgeComment().Open(_incident, MiscUtils.ApplicationWindow);
				_incident = _incidentManager.RefreshIncident(_incident);
			}
			updateAckButtons();
		}

		private void on_xSaveToDisk_Click(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("Save Alarm Clip to Disk clicked");
			String sourceFile = "";
			// Normal incidents get their clip path from ClipManager; training clips live in the
			// training folder of their camera. The save dialog opens only when the file is ready.
			if (_incident != null)
				sourceFile = _cm.GetClipFileNameOnDisk(_incident);
			else if (_trainIncident != null)
				sourceFile = System.IO.Path.Combine(TrainingHelper.GetClipFolder(_trainIncident.CameraID), _trainIncident.ClipName);
			if (sourceFile != "" && _cm.IsClipFileReady(sourceFile) )
				Misc.SaveClipDialog(sourceFile, UIText.Get("TelviTecView"), MiscUtils.ApplicationWindow);
		}

		private void on_xEmailIncident_Click(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("Email Alarm Clip clicked");
			if (_incident != null)
				EmailClientInvoker.EmailIncidentWithClip(_incident);
			else if (_trainIncident != null)
				EmailClientInvoker.EmailTrainingIncidentWithClip(_trainIncident);
		}
		private void on_xExport_Click(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("Export Alarm Event clicked");
			if (_incident != null)
			{
				ExportedItemsManager.Current.Enqueue(_incident, null);
			}
			else if(_movie != null)
			{
				// Movie times are tagged as UTC without conversion.
				DateTime localStart = DateTime.SpecifyKind(_movie.StartTime, DateTimeKind.Utc);
				DateTime localEnd = DateTime.SpecifyKind(_movie.EndTime, DateTimeKind.Utc);

				//Movie CameraStartTime is finally in camera time, but not in UTC time
				TimeSpan offset = _movie.CameraStartTime - localStart;

				// Example: CameraStartTime 09:00 and StartTime 14:00 UTC give an offset of -300
				// minutes.
				ExportedItemsManager.Current.Enqueue(_movie.CameraID, localStart, localEnd, (int)offset.TotalMinutes, null);

			}
			else if (_trainIncident != null)
			{
				// Defined and invoked at once; first tries the incident known locally, and
				// otherwise searches by camera time and ID on a background thread behind a
				// progress window.
				GenericEventHandler getIncidentUnderground = ()=>{
					UIIncident incident = IncidentManager.GetInstance().GetIncidentFromID(_trainIncident.AlarmID);
					if (incident != null)
					{
						ExportedItemsManager.Current.Enqueue(incident, null);
					}
					else
					{
						ProgressWindow progress = ProgressWindow.OpenSimpleAsymptotic(Window.GetWindow(this), UIText.Get("OperationInProgress"), false);
						
						MiscUtils.DoThread("GetIncidentByStartTimeAndID",
							60000, // > web service timeout 20s
							()=>{
								incident = SearchManager.GetInstance().GetIncidentByStartAndID(_camera, _trainIncident.CameraTime, _trainIncident.AlarmID);
							}, 
							ex=>{
								progress.Close();
								if (ex != null)
								{
									// A ThreadAbortException is reported as a timeout of the 60000
									// ms thread limit; other exceptions show their message.
									if(ex is System.Threading.ThreadAbortException)
										CyvitixMessageBox.ShowErrorText(Window.GetWindow(this), UIText.Get("OperationTimedOut"));
									else
										CyvitixMessageBox.ShowErrorText(Window.GetWindow(this), UIText.Get("OperationFailed") + "  " + ex.Message);
								}
								else if (incident == null)
								{
									CyvitixMessageBox.ShowErrorText(Window.GetWindow(this), UIText.Get("SorryEventNotOnCamera"));
								}
								else
								{
									ExportedItemsManager.Current.Enqueue(incident, null);
								}
							});
					}
				};
				getIncidentUnderground();
			}
			
			// Export is disabled after every click, even when nothing was queued;
			// on_EventIncidentCompleted can enable it again.
			Misc.Enable(xExport, false);
		}
		/// <summary>
		/// No button to listen manually. Automatically listen until the button is pushed again
		/// </summary>
		void on_xListenLive_Click(object sender, RoutedEventArgs e)
		{
			// Toggles the local flag first, then asks the live control to match it.
			_weAreListening = !_weAreListening;
			_log.WriteAction("Listen Live clicked.  Now we are listening: {0}", _weAreListening);
			refreshListenButton(_weAreListening);
			xLiveCamera.ForceListen(_weAreListening);
		}
		void on_LiveCamera_EventListening(bool indeed)
		{
			//when a new alarm is received, if we are listening to a different camera, the button changes
			refreshListenButton(indeed);			
		}

		void on_xTalk_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			_log.WriteAction("Talk button pressed");
			if (_camera != null)
			{
				// Press-and-hold talk: audio state messages are shown in the button only after
				// sending starts successfully.
				Misc.TellListenerWeAreTalking(true);//we also have to send some new audio live stream to the Axis camera
				ResultString rs = AudioManagerHelper.StartSendingFromMikeToCamera(_camera);
				if (rs.OK)
				{
					xTalk.Content = rs.Message; // feedback in button
					AudioManager.GetInstance().EventAudioStateChanged += on_EventAudioStateChanged;
				}
				else
					CyvitixMessageBox.ShowErrorText(rs.Message);
			}
		}

		void on_EventAudioStateChanged(string message)
		{
			xTalk.Content = message;
		}

		void on_xTalk_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			_log.WriteAction("Talk button released");
			// Release always stops sending and restores the caption, even if the press failed or
			// _camera was null.
			Misc.TellListenerWeAreTalking(false);
			AudioManager.GetInstance().EventAudioStateChanged -= on_EventAudioStateChanged;
			AudioManager.GetInstance().StopSendingFromMikeToCamera();
			xTalk.Content = xTalkText.Text;
		}

		void on_xSignal_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (_camera != null)
			{
				string manualId = "";
				// Channel cameras activate the output selected in the dropdown; other cameras pass
				// an empty output ID.
				if(_camera.IsChannel)
					manualId = xManual.MainID;

				_log.WriteAction("on_xSignal_MouseLeftButtonDown: {0}", manualId);

				_wsw.ActivateManualAlarmOutputAsync(_camera.ID, manualId);
			}
		}

		void on_xSignal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_camera != null)
			{
				string manualId = "";
				if (_camera.IsChannel)
					manualId = xManual.MainID;

				_log.WriteAction("on_xSignal_MouseLeftButtonUp: {0}", manualId);
				// Releasing sends the matching deactivate for the same output chosen on press.
				_wsw.DeactivateManualAlarmOutputAsync(_camera.ID, manualId);
			}
		}

		void on_xManual_ButtonDown(string ioid, string u)
		{
			// Uses _camera.ID directly; these events come from the dropdown that
			// handleSignalButtonForVS fills for channel cameras.
			_wsw.ActivateManualAlarmOutputAsync(_camera.ID, ioid);
		}

		void on_xManual_ButtonUp(string ioid, string u)
		{
			_wsw.DeactivateManualAlarmOutputAsync(_camera.ID, ioid);
		}

		/// <summary>
		/// Indirectly, a mail from the acknowledge process
		/// </summary>
		void on_EventIncidentAcknowledged(UIIncident incident, CyvitixError err)
		{
			// Ignores errored acknowledgements and any acknowledgement for an incident other than
			// the one shown.
			if (err != null || _incident == null)
				return;
			if (incident != null)
			{
				if (_incident.ID == incident.ID)
				{
					_incident = incident;
					updateAckButtons();
				}
			}
		}
		
		void on_EventIncidentCompleted(ServerViqID incidentID)
		{
			if (_incident != null && incidentID != null)
			{
				if (_incident.ID == incidentID)
				{
					// The completed incident is fetched again so export availability reflects its
					// final state.
					_incident = _incidentManager.RefreshIncident(_incident);
					Misc.Enable(xExport, ExportedItemsManager.Current.CanExport(_incident));
				}
			}
		}

		void on_xRefreshObjectOfInterest_Click(object sender, RoutedEventArgs e)
		{
			// Any failure along the chain (no rule, no object-of-interest ID, or a false result)
			// ends in the same error message; the call runs inside the click handler.
			UIRule rule = _dm.FindOrGetRule(_incident.RuleID);
			if (rule != null)
			{
				ServerViqID soiId = rule.SoiId;
				if (soiId != null)
				{
					bool res = WebServiceWrapper.GetInstance().ResetOOI(soiId);
					if (res)
					{
						_log.WriteAction("Refresh Object of Interest: {0}", soiId);
						return;
					}
				}
			}
			CyvitixMessageBox.ShowError("ErrFailedToRefreshOOI");
		}
		void on_EventFrameSizeObtained(string streamUrl)
		{
			if (_incident != null)
			{
				// Auto-acknowledgement fires only when configured, for an unacknowledged
				// acknowledgeable incident with no request already in flight.
				if (_incident.Acknowledged == false && _incident.IsAcknowledgeable && !_acknowledgingIncidents.Contains(_incident.ID))
				{
					if (Config.GetInstance().AutoAckAlarms)
					{
						const bool isFalseAlarm = false;
						acknowledgeIncident("ErrAcknowledgeIncident", isFalseAlarm);
					}
				}
			}
		}
		
		
		/// <summary>
		/// IDs of incidents whose acknowledgement thread is still running; filled and emptied by
		/// acknowledgeIncident.
		/// </summary>
		HashSet<ServerViqID> _acknowledgingIncidents = new HashSet<ServerViqID>();
		void on_xLivecameraHolderSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Column minimums are enforced first, then the live control is told its size.
			ensureProperColumnWidth();
			if (xLiveVideoColumn.Width.Value < xLiveCamera.MinWidth)
			{
				xLiveCamera.ProcessSizeChanged(e.NewSize.Width, e.NewSize.Height);
			}
			else
			{
				// Normally the live control gets the column's actual width less 3 px and the
				// holder's height.
				xLiveCamera.ProcessSizeChanged(xLiveVideoColumn.ActualWidth - 3,
									 e.NewSize.Height);
			}
		}

		void on_Close(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("Playback Panel Closed");
			// Clears the shown incident and camera without stopping the players; the owner reacts
			// to EventClosePanel.
			_incident = null;
			_camera = null;
			EventsHelper.Fire(EventClosePanel);
		}

		void on_ViewLiveVideoChanged(object sender, RoutedEventArgs e)
		{
			// Unsubscribed so the column changes below do not trigger the resize handler; it is
			// subscribed again only when live video is shown.
			xLiveCameraHolder.SizeChanged -= on_xLivecameraHolderSizeChanged;

			// Full screen always forces the live view off, whatever the checkbox says.
			bool live = xViewLiveVideo.IsChecked == true && !_fullScreen;
			ShowLiveVideo = live;
			_log.WriteAction("Show Live Video: {0}", ShowLiveVideo);
			if (!ShowLiveVideo)
			{
				// A non-null sender means the user toggled the checkbox; only then is the ratio
				// captured and the floating panel narrowed.
				if (sender != null)
					LastColumnWidthRatio = xLiveVideoColumn.ActualWidth / xVideoReplayColumn.ActualWidth;
				xLiveCamera.StopPlaying();
				xAudioButtons.Visibility = Visibility.Collapsed;
				xVerticalSplitter.Visibility = Visibility.Hidden;

				if (!_fullScreen)
				{
					// Docked panels auto-size their width; floating panels shrink by the width the
					// live column had.
					if (IsDocked)
						_parentGrid.Width = double.NaN;
					else if (sender != null)
						_parentGrid.Width -= xLiveVideoColumn.ActualWidth;
				}
				xLiveVideoColumn.Width = new GridLength(0, GridUnitType.Pixel);
				xVideoReplayColumn.Width = new GridLength(1, GridUnitType.Star);
			}
			else //showing live video
			{
				xLiveCamera.MinWidth = MIN_LIVE_VIDEO_WIDTH;
				double xLiveVideoColumnStar = 1 / (1 + LastColumnWidthRatio);
				//fix refresh problem of live stream that got stuck while restoring the alarm
				xLiveVideoColumnStar = double.NaN;
				if (double.IsNaN(xLiveVideoColumnStar))//at initialize, nan
				{
					// With the star value forced to NaN, every show resets the ratio to 1 and
					// splits the columns evenly.
					LastColumnWidthRatio = 1;
					xLiveVideoColumnStar = 0.5;
				}
				xLiveVideoColumn.Width = new GridLength(1 - xLiveVideoColumnStar,
														GridUnitType.Star);
				xVideoReplayColumn.Width = new GridLength(xLiveVideoColumnStar, GridUnitType.Star);

				// Example: a floating panel with a 600 px replay column and ratio 1 grows by 600
				// px when the user turns live video on.
				if (!IsDocked && sender != null)
					_parentGrid.Width +=
						xVideoReplayColumn.ActualWidth*LastColumnWidthRatio;
				
				xVerticalSplitter.Visibility = Visibility.Visible;
				xAudioButtons.Visibility = Visibility.Visible;

				xLiveCameraHolder.SizeChanged += on_xLivecameraHolderSizeChanged;

				playLiveVideo();
			}
			if (sender != null)
				EventsHelper.Fire(EventShowLiveVideoChanged);
		}

		void on_DockedChange(object sender, RoutedEventArgs e)
		{
			// Layout is saved under the current docked state before the flag is flipped; IsDocked
			// itself is not changed here.
			_log.WriteAction("Docked Changed.  Now it becomes: {0}", !IsDocked);
			refreshLayoutData();
			// Cleared so the next InitLayout reapplies the saved layout for the new mode.
			_layoutInitialized = false;
			if (!IsDocked) //now become docked
			{
				EventsHelper.Fire(EventPlaybackPanelDocked);
			}
			// The saved flag is flipped and broadcast; EventPlaybackPanelDocked fires only when
			// the panel is becoming docked.
			PlaybackLayoutData.GetInstance().IsDocked = !IsDocked;
			EventBroadcaster.FireEventPlaybackPanelDockedChanged(this);
			refreshPlaybackTitle();
		}

		void on_xPickAppearanceClick(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("Pick Appearance Clicked");
			// Auto-zoom and appearance hunting exclude each other, so auto-zoom is turned off
			// before a hunt toggles.
			if (xAutoZoom.IsChecked == true)
			{
				xAutoZoom.IsChecked = false;
			}
			BoundingBoxHunter hunter = xArchiveVideo.MyVideoControl.MyVideoPlayer.MyAppearanceHunter;
			if (hunter != null)
			{
				hunter.HuntPurpose = BoundingBoxHunter.HuntFor.Appearance;
				hunter.PickAppearanceButton = xPickAppearance;
				hunter.ToggleHunt(xArchiveVideo.MyVideoControl.MyVideoPlayer.xVideoArea,
					xArchiveVideoHolder, xArchiveVideo.MyVideoControl.MyVideoPlayer, 
					new System.Collections.Generic.List<FrameworkElement> { xAutoZoom, xButtons, xExportForAnyVideoOnly});
			}
		}
		void on_AutoZoomCheckedChanged(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("Auto Zoom changed to: {0}", xAutoZoom.IsChecked == true);
			BoundingBoxHunter hunter = xArchiveVideo.MyVideoControl.MyVideoPlayer.MyAppearanceHunter;
			if (hunter != null)
			{
				// An active appearance hunt is reset before the hunter is switched to
				// click-and-track.
				if(hunter.IsHunting && hunter.HuntPurpose == BoundingBoxHunter.HuntFor.Appearance)
					hunter.ResetHuntingMode();
				hunter.HuntPurpose = BoundingBoxHunter.HuntFor.ClickAndTrack;
			}
			IsAutoZooming = xAutoZoom.IsChecked == true;
		}

		void on_xFullScreenClick(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("Full Screen clicked.");
			// Layout is saved before the columns are zeroed so normal mode can be restored from
			// it.
			refreshLayoutData();
			xLiveCamera.MinWidth = 0;
			xLiveVideoColumn.Width = new GridLength(0);
			xButtonsColumn.Width = new GridLength(0);
			_fullScreen = true;
			// Cleared so the saved layout is applied again on the next InitLayout after leaving
			// full screen.
			_layoutInitialized = false;
			xDocked.Visibility = Visibility.Collapsed;
			xClose.Visibility = Visibility.Collapsed;
			xFullScreen.Visibility = Visibility.Collapsed;
			xRestoreDown.Visibility = Visibility.Visible;
			//never show live video when full screen
			on_ViewLiveVideoChanged(null, null);

			// The owner handles the actual maximizing through EventChangePanelState.
			EventsHelper.Fire(EventChangePanelState, WindowState.Maximized);
		}

		void on_xRestoreDownClick(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("Restore Down clicked.");
			// Restores the header and mode-specific buttons; columns and live video are rebuilt
			// only when InitLayout runs again.
			if (IsDockable)
			{
				xDocked.Visibility = Visibility.Visible;
				if (!IsDocked)
					xClose.Visibility = Visibility.Collapsed;
			}
			xFullScreen.Visibility = Visibility.Visible;
			xRestoreDown.Visibility = Visibility.Collapsed;
			_fullScreen = false;
			if (Incident != null)
			{
				// Button sets by mode: incidents show incident buttons, network movies show the
				// export button, training incidents show incident buttons.
				xIncidentButtons.Visibility = Visibility.Visible;
				xExportForAnyVideoOnly.Visibility = Visibility.Collapsed;
			}
			else if (_movie != null)
			{
				xIncidentButtons.Visibility = Visibility.Collapsed;
				if (_movie.IsNetworkMovie) //that means allows export
				{
					xExportForAnyVideoOnly.Visibility = Visibility.Visible;
				}
			}
			else if (_trainIncident != null)
			{
				xIncidentButtons.Visibility = Visibility.Visible;
			}
			EventsHelper.Fire(EventChangePanelState, WindowState.Normal);
		}

		void on_LiveAutoZoomCheckedChanged(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("Live Auto Zoom changed to: {0}", xLiveAutoZoom.IsChecked == true);
			// Mirrors the live auto-zoom checkbox onto the live control.
			if (xLiveAutoZoom.IsChecked == true)
			{
				xLiveCamera.IsAutoZooming = true;
			}
			else
			{
				xLiveCamera.IsAutoZooming = false;
			}
		}

		void on_xLiveFullScreenClick(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("Live Full Screen clicked");
			LiveVideoFullScreen win = LiveVideoFullScreen.GetInstance();
			// The full-screen window is a singleton and receives this panel's live control.
			win.SetLiveVideoCamera(xLiveCamera);
			win.Show();
			EventsHelper.Fire(EventLiveVideoFullScreen);
		}

		private void on_xArchiveVideoReadyToPlay()
		{
			// Marks the clip ready and re-evaluates the buttons that waited for it.
			_clipReady = true;
			UpdateControls();
		}

		void on_EventCameraModified(UICamera camera)
		{
			// Only updates for the camera being shown; the new object replaces _camera and the
			// audio and signal controls are rebuilt.
			if (camera != null && _camera != null && camera.ID == _camera.ID)
			{
				_camera = camera;
				updateVisibilityOfTalkAndSignal();
			}
		}
		#endregion


		public event GenericEventHandler EventClosePanel;
		public event GenericEventHandler EventPlaybackPanelDocked;
		public event GenericEventHandler EventShowLiveVideoChanged;
		/// <summary>
		/// Raised with Maximized on full screen and Normal on restore down.
		/// </summary>
		public event GenericEventHandler<WindowState> EventChangePanelState;
		public event GenericEventHandler EventLiveVideoFullScreen;

	}
}
