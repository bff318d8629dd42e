/*
 * Draws one timeline row per camera plus an all-cameras timeline, places incidents on them as time
 * spots, and offers zoom in and zoom out from a context menu. SetTime is the central step: it
 * stores the window, widens the end when the window reaches the present, passes the window to
 * every visible timeline, then moves the time cursor and the hour labels. Incidents live in
 * per-camera time spot lists that outlast grid rebuilds, and two maps from incident ID to spot let
 * them be deleted later. A one-minute pulse moves the cursor and slides a window that follows the
 * clock. A cleanup request empties the controls and the incident maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;
using TelviTec.WebServiceProxy;


namespace TelviTec.FusionView
{
	public partial class TimelinePanel : UserControl
	{
		public static string DATETIME_FORMAT_HOUR_AM_PM = UIText.Get("DateTimeFormatHourAmPm");
		public static string DATETIME_FORMAT_MONTH_DAY = UIText.Get("DateTimeFormatMonthDay");
		/// <summary>
		/// The full format puts hour and minute on the first line and month and day on the second;
		/// the start label and the end label use it.
		/// </summary>
		public static string DATETIME_FORMAT_FULL = UIText.Get("DateTimeFormatHourMinuteAmPm") + "\r\n" + DATETIME_FORMAT_MONTH_DAY;
		/// <summary>
		/// Width of each hour label; renderTextBlocks centres a label on its hour by subtracting
		/// half of this.
		/// </summary>
		public static double DATETIME_TEXT_MAX_WIDTH = 40.0;


		public delegate void OnIncidentClickHandler(string cameraID, ServerViqID incidentId);
		public delegate void OnMultipleIncidentsClickHandler(string cameraID, List<ServerViqID> multipleIncidentIDs);
		public delegate void OnZoomHandler(bool zoomingIn, bool endTimeCoincidesWithCurrentTime);

		/// <summary>
		/// Each event starts with an empty delegate, so the raise calls in this class need no null
		/// check.
		/// </summary>
		public event OnIncidentClickHandler OnIncidentClick = delegate { };				// OnIncidentClick is invoked when the user clicks on an (enclosed) incident
		public event OnMultipleIncidentsClickHandler OnMultipleIncidentsClick = delegate { };		// OnMultipleIncidentsClick is invoked when the user clicks on a crowded time spot of the same camera
		public event OnZoomHandler OnZoom = delegate { };														// OnZoom is invoked when the user zooms in our out

		private SecurityManager _sm = SecurityManager.GetInstance();

		private DateTime _startTime = DateTime.Now;
		private DateTime _endTime = DateTime.Now.AddHours(-3);
		/// <summary>
		/// The span last passed to SetTime, before augmentEndTime widens _endTime;
		/// advanceTimeCursor reuses it so that sliding keeps the width the user chose.
		/// </summary>
		private TimeSpan _requestedTimeSpan;

		/// <summary>
		/// True when the requested end is in the future or within a minute of now; while true, the
		/// window follows the clock.
		/// </summary>
		private bool _currentTimeWithinRequestedTimeSpan = true;
		/// <summary>
		/// X of the last right click, relative to RightColumnWidthKeeper; zoomCenteringAtMouse
		/// centres on the time at this point.
		/// </summary>
		private double _lastRightMouseX;

		/// <summary>
		/// IDs of the timelines now shown, where "" is the all-cameras timeline; SetTime looks each
		/// one up in _cameraIdToTimeline, so every entry needs a timeline there.
		/// </summary>
		private List<string> _visibleIDs = new List<string>();

		/// <summary>
		/// The key "" maps to AllCamerasTimeline.
		/// </summary>
		private Dictionary<string, TimelineControl> _cameraIdToTimeline = new Dictionary<string, TimelineControl>();

		// This dictionary owns TimeSpot objects
		private Dictionary<string, List<TimelineControl.TimeSpot>> _cameraIdToTimeSpotList = new Dictionary<string, List<TimelineControl.TimeSpot>>();
		private double _timelineHeight;

		// These two dictionaries reference TimeSpot objects in _cameraIdToTimeSpotList
		private Dictionary<string, TimelineControl.TimeSpot> _incidentIdToGlobalTimeSpot = new Dictionary<string, TimelineControl.TimeSpot>();
		/// <summary>
		/// One incident ID maps to its spot on the all-cameras list and to its spot on its camera's
		/// list.
		/// </summary>
		private Dictionary<string, TimelineControl.TimeSpot> _incidentIdToCameraTimeSpot = new Dictionary<string, TimelineControl.TimeSpot>();

		/// <summary>
		/// Written by positionTimeCursor; renderTextBlocks hides hour labels within 70 pixels of
		/// it, so the cursor must be placed first.
		/// </summary>
		private double _timeCursorX;

		/// <summary>
		/// The 48 hour labels built once in the constructor and reused on every render.
		/// </summary>
		private List<TextBlock> _textBlocks = new List<TextBlock>();

		private Logger _log = Logger.GetInstance();

		#region Properties

		public DateTime StartTime { get { return _startTime; } }
		public DateTime EndTime { get { return _endTime; } }

		#endregion


		public TimelinePanel()
		{
			InitializeComponent();

			RightColumnWidthKeeper.Margin = new Thickness(10, 0, 5, 0);

			createTextBlocks();

			var menu = new ContextMenu();

			var menuItem = new MenuItem();
			menuItem.Header = UIText.Get("ZoomIn");
			menuItem.Click += new RoutedEventHandler(menuItemZoomIn_Click);
			menu.Items.Add(menuItem);

			menuItem = new MenuItem();
			menuItem.Header = UIText.Get("ZoomOut");
			menuItem.Click += new RoutedEventHandler(menuItemZoomOut_Click);
			menu.Items.Add(menuItem);

			this.ContextMenu = menu;
			// Records the click position that the zoom menu items centre on.
			this.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(TimelinePanel_MouseRightButtonDown);

			_sm.EventRequestCleanup += new GenericEventHandler(onCleanupRequest);
			Pulse.EventOneMinute += new GenericEventHandler(on_Pulse_EventOneMinute);
		}


		#region Public methods

		/// <summary>
		/// Example: a 9:00 to 13:00 window with ratio 0.5 becomes 11:00 to 13:00. Windows of one
		/// minute or less, or longer than 48 hours, are refused and nothing changes.
		/// </summary>
		public void ZoomKeepingEndTime(double ratio)
		{
			TimeSpan timeSpan = _endTime - _startTime;
			TimeSpan newTimeSpan = new TimeSpan((long)(timeSpan.Ticks * ratio));
			DateTime newStartTime = _endTime - newTimeSpan;
			if(newTimeSpan.TotalMinutes > 1 && newTimeSpan.TotalHours <= 48) {
				this.SetTime(newStartTime, _endTime);
				// The second argument tells listeners whether the end still matches the present to
				// within a minute.
				OnZoom(ratio < 1, withinMinute(_endTime, DateTime.Now));
			}
		}

		/// <summary>
		/// Example: start 9:00 and end 12:00 while it is 12:00 now; the end is within a minute, so
		/// augmentEndTime adds 18 minutes and the end becomes 12:18, while _requestedTimeSpan stays
		/// 3 hours.
		/// </summary>
		public void SetTime(DateTime startTime, DateTime endTime)
		{
			Logger.Assert(true, "TimelinePanel.SetTime: startTime or endTime is null");
			Logger.Assert(endTime >= startTime, "TimelinePanel.SetTime: endTime must be >= startTime");

			_startTime = startTime;
			_endTime = endTime;
			_requestedTimeSpan = _endTime - _startTime;
			// This comes after _requestedTimeSpan is set so that the stored span leaves out the
			// extra tenth.
			_currentTimeWithinRequestedTimeSpan = endTime > DateTime.Now || withinMinute(endTime, DateTime.Now);
			if(_currentTimeWithinRequestedTimeSpan)
				augmentEndTime();

			// Only visible timelines get the new window; a hidden one gets it again when
			// addSeveralTimelines shows it.
			foreach(string camNameId in _visibleIDs) {
				TimelineControl timeline = _cameraIdToTimeline[camNameId];
				timeline.SetTime(_startTime, _endTime);
			}

			StartTimeText.Text = _startTime.ToString(DATETIME_FORMAT_FULL);

			// The cursor goes first because renderTextBlocks reads _timeCursorX.
			positionTimeCursor();
			renderTextBlocks();
		}

		/// <summary>
		/// Known IDs are ignored. Passing "" registers AllCamerasTimeline, because createTimeline
		/// reuses that control for the empty ID.
		/// </summary>
		public void AddTimeline(string cameraID, string cameraName)
		{
			if(_cameraIdToTimeline.ContainsKey(cameraID))
				return;

			TimelineControl newTimeline = createTimeline(cameraID, cameraName);
			addTimelineToGrid(newTimeline);
			addTimelineLabelToGrid(newTimeline);
			setScrollerVisibility();
		}

		/// <summary>
		/// Each timeline appends a new grid row, so the rows follow the order of the list.
		/// </summary>
		public void UpdateTimelines(List<UICamera> sortedCameras)
		{
			clearNonCumulativeTimelines();
			addSeveralTimelines(sortedCameras);
			setScrollerVisibility();
		}

		/// <summary>
		/// Call this after creating or updating incident details.
		/// If a timeline needs to be made visible for the incident, do so.  Return this camera's name ID.
		/// </summary>
		public string AddIncident(UIIncident incident)
		{
			string cameraId = "";

			Logger.Assert(incident != null, "AddIncident: incident is null");

			// Vehicle alarms are never placed and return "".
			if(incident.Activity == (int)UIIncident.ActivityTypes.VehicleAlarm) {
				return "";
			}

			Logger.Assert(incident.ID != null && incident.ID.IsValid(), "AddIncident: invalid incident ID");
			ServerViqID[] cameraIDs = incident.CameraIDs;
			Logger.Assert(cameraIDs != null, "AddIncident: incident.CameraIDs is null");

			DateTime localInceptionTime = getLocalTimeForIncidentStart(incident);

			// Every incident first joins the all-cameras list under the key "", then its camera's
			// list.
			TimelineControl.TimeSpot ts = assignIncidentToCamera("", localInceptionTime, incident);
			_incidentIdToGlobalTimeSpot[incident.ID.ToString()] = ts;
			AllCamerasTimeline.RenderTimeSpot(ts);

			Logger.Assert(cameraIDs.Length == 1);
			// Because of the break, only the first non-null camera ID is used.
			foreach(ServerViqID cid in cameraIDs) {
				if(cid != null) {
					string curCameraIdString = cid.ToString();
					ts = assignIncidentToCamera(curCameraIdString, localInceptionTime, incident);
					_incidentIdToCameraTimeSpot[incident.ID.ToString()] = ts;

					// The spot is stored even if the camera is not shown; a timeline made later
					// shares the same list and shows it.
					if(_visibleIDs.Contains(curCameraIdString)) {
						TimelineControl timeline = _cameraIdToTimeline[curCameraIdString];
						timeline.RenderTimeSpot(ts);
						cameraId = curCameraIdString;
					}
					break;
				}
			}

			// A new incident may arrive after the window's end, so the window is slid if it
			// follows the clock.
			advanceTimeCursor();

			// Returns "" when the incident's camera timeline is not visible.
			return cameraId;
		}

		public TimelineControl GetTimeline(string cameraID)
		{
			if(_cameraIdToTimeline.ContainsKey(cameraID)) {
				return _cameraIdToTimeline[cameraID];
			}
			else {
				return null;
			}
		}

		/// <summary>
		/// Not to be confused with TimelineControl's own DeleteOneIncident
		/// </summary>
		public void DeleteMultipleIncidents(List<string> incidentIdStringList)
		{
			// Used as a set of camera IDs, so each camera is refreshed once however many of its
			// incidents go.
			Dictionary<string, int> affectedCameras = new Dictionary<string, int>();
			foreach(string incidentIdString in incidentIdStringList) {
				DeleteOneIncident(incidentIdString, affectedCameras);
			}

			foreach(string cameraID in affectedCameras.Keys) {
				// The key "" is in the map too, so the all-cameras timeline is refreshed the same
				// way.
				if(_cameraIdToTimeline.ContainsKey(cameraID))
					_cameraIdToTimeline[cameraID].Refresh();
			}
		}

		/// <summary>
		/// Deletes the incident from the timelines but doesn't refresh them.  Stores refs to cameras changed by this
		/// operation, which you need to do yourself afterward.
		/// </summary>
		public void DeleteOneIncident(string incidentIdString, Dictionary<string, int> affectedCameras)
		{
			deleteOneIncidentFromTimeSpotMap(incidentIdString, _incidentIdToGlobalTimeSpot, affectedCameras);
			deleteOneIncidentFromTimeSpotMap(incidentIdString, _incidentIdToCameraTimeSpot, affectedCameras);
		}
		/// <summary>
		/// Removes every copy of the ID from its spot, looping backwards so that RemoveAt does not
		/// shift entries not yet visited. The spot is taken off its camera's list, and the camera
		/// marked affected, only once the spot holds no incidents.
		/// </summary>
		private void deleteOneIncidentFromTimeSpotMap(string incidentIdString, Dictionary<string, TimelineControl.TimeSpot> map, Dictionary<string, int> affectedCameras)
		{
			if(map.ContainsKey(incidentIdString)) {
				TimelineControl.TimeSpot ts = map[incidentIdString];
				for(int i = ts.IncidentIDs.Count - 1; i >= 0; i--) {
					var id = ts.IncidentIDs[i];
					if(id.ToString() == incidentIdString) {
						ts.IncidentIDs.RemoveAt(i);
					}
				}
				map.Remove(incidentIdString);
				if(ts.IncidentIDs.Count == 0 && _cameraIdToTimeSpotList.ContainsKey(ts.CameraId)) {
					List<TimelineControl.TimeSpot> tsList = _cameraIdToTimeSpotList[ts.CameraId];
					if(tsList != null) {
						tsList.Remove(ts);
						affectedCameras[ts.CameraId] = 1;
					}
				}
			}
		}

		#endregion


		#region Private methods

		/// <summary>
		/// Example: a 3-hour window gets 18 more minutes at the end, a tenth of its width.
		/// </summary>
		private void augmentEndTime()		// When caller is interested in 'now', add a bit to _endTime if it's too close to Now
		{
			TimeSpan extraSpan = _endTime - _startTime;		
			extraSpan = TimeSpan.FromTicks(extraSpan.Ticks / 10);
			_endTime += extraSpan;
		}

		/// <summary>
		/// When the clock passes the widened end of a window that follows it, the window becomes
		/// now minus the requested span up to now, and SetTime widens it again. Example: span 3 h,
		/// end 12:18; at 12:19 it becomes 9:19 to 12:19, then ends at 12:37.
		/// </summary>
		private void advanceTimeCursor()
		{
			positionTimeCursor();

			if(_currentTimeWithinRequestedTimeSpan && DateTime.Now > _endTime) { // Advance the start and end of time
				this.SetTime(DateTime.Now - _requestedTimeSpan, DateTime.Now);
			}
		}

		private void positionTimeCursor()
		{
			double canvasWidth = this.RightColumnWidthKeeper.ActualWidth;
			if(canvasWidth <= 0)		// The 1st UI update doesn't have valid values for the actual width
				canvasWidth = 1000;		// Just pick an approximate default.  The next update will put things in their right place.

			// The extra 10 matches the left margin of 10 set on RightColumnWidthKeeper.
			_timeCursorX = TimelineControl.TimeToPlace(DateTime.Now, _startTime, _endTime, canvasWidth);
			TimeCursor.Margin = new Thickness(10 + _timeCursorX, 0, 0, 0);

			// Once now is past the end, the label shows the end pinned to the right edge;
			// otherwise it shows the current time centred under the cursor.
			if(DateTime.Now > this._endTime) {
				EndTimeText.Text = _endTime.ToString(DATETIME_FORMAT_FULL);
				// We can position this one using Canvas.Right because it's obvious where the end of time is, so no worries about overlap with the next text block:
				Canvas.SetLeft(EndTimeText, double.NaN);
				// Clearing Left with NaN lets Right take effect, because a set Left wins over
				// Right on a Canvas.
				Canvas.SetRight(EndTimeText, 0);
			}
			else {
				this.EndTimeText.Text = DateTime.Now.ToString(DATETIME_FORMAT_FULL);
				// Centres the label on the cursor, shifted by the label column width plus the
				// 10-pixel margin.
				double posRight = LeftColumnWidthKeeper.ActualWidth + 10 + _timeCursorX - this.EndTimeText.Width / 2;
				Canvas.SetLeft(this.EndTimeText, posRight);
			}
		}

		/// <summary>
		/// The time spot list is shared by reference, so spots added before the timeline existed
		/// still show. Dictionary.Add throws on a duplicate ID, so callers check first.
		/// </summary>
		private TimelineControl createTimeline(string cameraID, string cameraName)
		{
			TimelineControl timeline;
			if(cameraID == "")
				timeline = this.AllCamerasTimeline;
			else
				timeline = new TimelineControl();
			_timelineHeight = timeline.Height;
			timeline.CameraID = cameraID;
			timeline.CameraName = cameraName;

			if(_cameraIdToTimeSpotList.ContainsKey(cameraID) == false) {
				_cameraIdToTimeSpotList.Add(cameraID, new List<TimelineControl.TimeSpot>());
			}
			timeline.TimeSpotList = _cameraIdToTimeSpotList[cameraID];

			timeline.SetTime(_startTime, _endTime);

			timeline.OnIncidentClick += new TimelineControl.OnIncidentClickHandler(timeline_OnIncidentClick);
			timeline.OnMultipleIncidentsClick += new TimelineControl.OnMultipleIncidentsClickHandler(timeline_OnMultipleIncidentsClick);

			// The cameras timeline does not get added at this time because it would cause too many updates.
			_cameraIdToTimeline.Add(cameraID, timeline);
			return timeline;
		}

		/// <summary>
		/// Per-camera timelines get a new row in column 1; addTimelineLabelToGrid uses the last row
		/// index, so the label must be added right after its timeline.
		/// </summary>
		private void addTimelineToGrid(TimelineControl timeline)
		{
			if(timeline.CameraID != "") {	// All-cameras timeline lives in a different part of the UI.
				this.LayoutRoot.RowDefinitions.Add(new RowDefinition());
				int newRowIndex = this.LayoutRoot.RowDefinitions.Count - 1;
				Grid.SetColumn(timeline, 1);
				Grid.SetRow(timeline, newRowIndex);
				this.LayoutRoot.Children.Add(timeline);
			}
			timeline.Visibility = Visibility.Visible;

			// No duplicate check here; callers skip IDs already visible.
			_visibleIDs.Add(timeline.CameraID);
		}
		private void addTimelineLabelToGrid(TimelineControl timeline)
		{
			if(timeline.CameraID == "")		// All-cameras label lives in a different part of the UI.
				return;
			TextBlock newLabel = new TextBlock();
			newLabel.Height = timeline.Height;
			newLabel.Background = Brushes.White;
			newLabel.Foreground = Brushes.Black;
			newLabel.FontFamily = MiscUtils.GetOurFontFamily();
			newLabel.FontSize = 12;
			newLabel.FontWeight = FontWeights.Bold;
			newLabel.Padding = new Thickness(5, 1, 5, 5);
			newLabel.Text = timeline.CameraName;
			newLabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;

			int newRowIndex = this.LayoutRoot.RowDefinitions.Count - 1;
			Grid.SetColumn(newLabel, 0);
			Grid.SetRow(newLabel, newRowIndex);
			this.LayoutRoot.Children.Add(newLabel);
		}

		private void clearNonCumulativeTimelines()
		{
			// Wipes out the per-camera UI and the visible IDs, not the time spot data
			if(this.LayoutRoot.Children.Count > 0)
				this.LayoutRoot.Children.RemoveRange(0, this.LayoutRoot.Children.Count);
			// Reset to just "" only when more than one ID is listed; a list with one or none is
			// left as it is.
			if(_visibleIDs.Count > 1) {
				_visibleIDs.Clear();
				_visibleIDs.Add("");		// cumulative timeline is always visible
			}
		}

		/// <summary>
		/// Cameras with a null ID are skipped, and a timeline that already exists is reused with
		/// its name updated.
		/// </summary>
		private void addSeveralTimelines(List<UICamera> cameras)
		{
			this.AllCamerasTimeline.SetTime(_startTime, _endTime);
			foreach(UICamera camera in cameras) {
				if(camera != null && camera.ID != null) {
					string cameraIdString = camera.ID.ToString();
					if(_visibleIDs.Contains(cameraIdString))		// already there
						continue;
					TimelineControl timeline = null;
					if(_cameraIdToTimeline.ContainsKey(cameraIdString)) {
						timeline = _cameraIdToTimeline[cameraIdString];
						timeline.CameraName = camera.Name;
					}
					else {
						timeline = createTimeline(cameraIdString, camera.Name);
					}
					if(timeline != null) {
						addTimelineToGrid(timeline);
						addTimelineLabelToGrid(timeline);
						timeline.SetTime(_startTime, _endTime);
						}
				}
			}
		}

		/// <summary>
		/// Creates the camera's list on first use; the spot returned is what the incident maps
		/// store and what deletion searches.
		/// </summary>
		private TimelineControl.TimeSpot assignIncidentToCamera(string cameraID, DateTime time, UIIncident incident)
		{
			if(_cameraIdToTimeSpotList.ContainsKey(cameraID) == false) {
				_cameraIdToTimeSpotList.Add(cameraID, new List<TimelineControl.TimeSpot>());
			}
			List<TimelineControl.TimeSpot> timeSpots = _cameraIdToTimeSpotList[cameraID];

			TimelineControl.TimeSpot ts = TimelineControl.TimeSpot.AddIncidentToTimeSpotList(cameraID, timeSpots, time, incident);
			return ts;
		}

		private void setScrollerVisibility()
		{
			// The scroller shows only when some camera timeline besides the all-cameras one is
			// visible.
			if(_visibleIDs.Count > 1) {
				Scroller.Visibility = Visibility.Visible;
			}
			else {
				Scroller.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Example: window 9:00 to 12:00, click at the middle, 10:30; ratio 0.5 gives 1.5 h, so
		/// 9:45 to 11:15. An end past now is pulled back to now, keeping the width.
		/// </summary>
		private void zoomCenteringAtMouse(double ratio)
		{
			DateTime dateAtMouseX = TimelineControl.PlaceToTime(_lastRightMouseX, _startTime, _endTime, this.RightColumnWidthKeeper.ActualWidth);
			TimeSpan prevTimeSpan = _endTime - _startTime;
			TimeSpan newTimeSpan = new TimeSpan((long)(prevTimeSpan.Ticks * ratio));
			TimeSpan halfNewTimeSpan = new TimeSpan(newTimeSpan.Ticks / 2);
			DateTime newStartTime = dateAtMouseX - halfNewTimeSpan;
			DateTime newEndTime = dateAtMouseX + halfNewTimeSpan;

			DateTime now = DateTime.Now;
			if(newTimeSpan.TotalMinutes > 1 && newTimeSpan.TotalHours <= 48) {
				if(newEndTime > now) {
					newEndTime = now;
					newStartTime = newEndTime - newTimeSpan;
				}
				SetTime(newStartTime, newEndTime);
				OnZoom(ratio < 1, withinMinute(newEndTime, now));
			}
		}

		private bool withinMinute(DateTime a, DateTime b)
		{
			// Strictly under 60 seconds, in either direction.
			return Math.Abs((a - b).TotalSeconds) < 60;
		}

		/// <summary>
		/// Labels whole hours after the start, showing one only when it is more than 70 pixels past
		/// the last shown label, from the right edge and from the cursor. Hidden labels still move
		/// time forward, and the 48 labels cover the 48-hour zoom limit.
		/// </summary>
		private void renderTextBlocks()
		{
			double canvasWidth = this.RightColumnWidthKeeper.ActualWidth;
			if(canvasWidth <= 0)		// The 1st UI update doesn't have valid values for the actual width
				canvasWidth = 1000;		// Just pick an approximate default.  The next update will put things in their right place.

			// Example: a start of 9:47:30 gives a first label at 10:00.
			DateTime time = _startTime.AddMinutes(-_startTime.Minute).AddSeconds(-_startTime.Second).AddHours(1);
			double lastPos = 0;
			int lastHour = this._startTime.Hour;
			foreach(TextBlock tb in _textBlocks) {
				if(time < _endTime) {
					double xOffset = TimelineControl.TimeToPlace(time, _startTime, _endTime, canvasWidth);
					if(xOffset > lastPos + 70 && xOffset <= canvasWidth - 70 && xOffset <= _timeCursorX - 70) {
						tb.Text = time.ToString(DATETIME_FORMAT_HOUR_AM_PM);
						// An hour lower than the last shown one means midnight was passed, so the
						// date is added.
						if(time.Hour < lastHour)
							tb.Text += time.ToString("\r\n" + DATETIME_FORMAT_MONTH_DAY);
						double posRight = LeftColumnWidthKeeper.ActualWidth + 10 + xOffset - tb.MaxWidth / 2;
						Canvas.SetLeft(tb, posRight);
						tb.Visibility = Visibility.Visible;
						lastPos = xOffset;
						lastHour = time.Hour;
					}
					else {
						tb.Visibility = Visibility.Hidden;
					}
					time = time.AddHours(1);
				}
				else {
					tb.Visibility = Visibility.Hidden;
				}
			}
		}

		/// <summary>
		/// The end label starts pinned to the right edge before the first positionTimeCursor call.
		/// </summary>
		private void createTextBlocks()
		{
			Canvas.SetRight(EndTimeText, 0);
			for(int i = 0; i < 48; i++) {
				createOneTextBlock();
			}
		}

		/// <summary>
		/// Each hour label copies the look of StartTimeText so that all time labels match.
		/// </summary>
		private void createOneTextBlock()
		{
			TextBlock tb = new TextBlock();
			tb.Height = this.StartTimeText.Height;
			tb.Width = DATETIME_TEXT_MAX_WIDTH;
			tb.MaxWidth = DATETIME_TEXT_MAX_WIDTH;
			tb.TextAlignment = System.Windows.TextAlignment.Center;
			tb.Background = this.StartTimeText.Background;
			tb.Foreground = this.StartTimeText.Foreground;
			tb.FontFamily = this.StartTimeText.FontFamily;
			tb.FontSize = this.StartTimeText.FontSize;
			tb.FontWeight = this.StartTimeText.FontWeight;
			this._textBlocks.Add(tb);
			TimeCanvas.Children.Add(tb);
		}

		/// <summary>
		/// Returns DateTime.MinValue when the incident has no server start time.
		/// </summary>
		private DateTime getLocalTimeForIncidentStart(UIIncident incident)
		{
			DateTime localTime = DateTime.MinValue;

			if(incident != null && incident.ServerStartTime != null && incident.ServerStartTime.utcDate != null) {
				localTime = incident.ServerStartTime.utcDate ?? DateTime.MinValue;	// Known to be OK from if statement just above

				// Shift the UTC start time by this client's timezone offset so that the incident
				// falls on the timeline as the operator sees it.
				localTime += DateTime.Now - DateTime.UtcNow;
			}

			return localTime;
		}

		#endregion


		#region Event handlers
		
		/// <summary>
		/// The scroller gets whatever height is left after the time canvas and the all-cameras row.
		/// </summary>
		void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Keep the timeline scrolling if it is getting too big to fit all the time start/end labels
			if(ActualHeight > TimeCanvas.Height + AllCamerasTimelineContainer.Height
				) {
				Scroller.MaxHeight = ActualHeight - TimeCanvas.Height - AllCamerasTimelineContainer.Height;
			}
		}

		private void OnDroneSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Center the start time label horizontally under the origin of the time axis
			Canvas.SetLeft(StartTimeText, Math.Max(0, LeftColumnWidthKeeper.ActualWidth - StartTimeText.ActualWidth / 2));

			positionTimeCursor();
			renderTextBlocks();
		}

		private void timeline_OnIncidentClick(string cameraID, ServerViqID incidentID)
		{
			OnIncidentClick(cameraID, incidentID);
		}

		void timeline_OnMultipleIncidentsClick(string cameraID, List<ServerViqID> multipleIncidentIDs)
		{
			OnMultipleIncidentsClick(cameraID, multipleIncidentIDs);
		}

		void TimelinePanel_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			_lastRightMouseX = e.GetPosition(this.RightColumnWidthKeeper).X;
		}

		void menuItemZoomIn_Click(object sender, RoutedEventArgs e)
		{
			// Ratio 0.5 halves the shown span around the clicked time.
			this.zoomCenteringAtMouse(.5);
		}

		void menuItemZoomOut_Click(object sender, RoutedEventArgs e)
		{
			// Ratio 2 doubles the shown span around the clicked time.
			this.zoomCenteringAtMouse(2);
		}

		void on_Pulse_EventOneMinute()
		{
			// Runs once a minute so the cursor moves and a window that follows the clock slides
			// along.
			advanceTimeCursor();
		}

		private void onCleanupRequest()
		{
			foreach(TimelineControl timelineCtrl in _cameraIdToTimeline.Values) {
				timelineCtrl.Cleanup();
			}

			clearNonCumulativeTimelines();
			this.AllCamerasTimeline.Cleanup();

			_cameraIdToTimeline.Clear();
			// "" is added back so that SetTime, which looks up every visible ID, and later
			// AddTimeline calls still find the all-cameras timeline.
			_cameraIdToTimeline.Add("", AllCamerasTimeline);
			_incidentIdToGlobalTimeSpot.Clear();
			_incidentIdToCameraTimeSpot.Clear();
		}

		#endregion

	}
}
