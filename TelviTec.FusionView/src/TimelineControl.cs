namespace TelviTec.FusionView 
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using System.Windows;
    using System.Resources;
    using System.Windows.Interop;
    using System.Windows.Shapes;
    using System.Windows.Resources;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using TelviTec.FusionView;
	using TelviTec.WebServiceProxy;
    using TelviTec.FusionView.Utilities;
	using TelviTec.FusionView.UILogic;
    using TelviTec.FusionView.Resources;
	using System.IO.IsolatedStorage;
    using System.Windows.Media.Animation;

    public partial class TimelineControl : System.Windows.Controls.UserControl
    {
        const double _barHeight = 8;
        const int extraHeightAboveBaseline = 4;
        String _cameraID = "";
        String _cameraName = "";
        DateTime _startTime = DateTime.Now;
        /// <summary>
        /// This initial end lies DEFAULT_VISIBLE_HOURS before the start, giving a reversed range
        /// until SetTime is called.
        /// </summary>
        DateTime _endTime = DateTime.Now.AddHours(-DEFAULT_VISIBLE_HOURS);
        System.TimeSpan _atomTimeSpan;

        // The width of the timeline when in standard form.
        double _baselineWidth = DEFAULT_BASELINE_WIDTH;
        bool _busyResizing;
        List<System.Windows.Shapes.Line> _barlist = new List<System.Windows.Shapes.Line>();
        System.Windows.Shapes.Line _startBar = new System.Windows.Shapes.Line();
        System.Windows.Shapes.Line _endBar = new System.Windows.Shapes.Line();
        Dictionary<DateTime, Button> _timeToButton = new System.Collections.Generic.Dictionary<System.DateTime, System.Windows.Controls.Button>();
        List<TimeSpot> _timeSpots;			// Sorted from EARLIEST to LATEST.
        List<Button>[] _buttonPool;
        System.Windows.Style[] _buttonStyle;
		Logger _log = Logger.GetInstance();

        public delegate void OnIncidentClickHandler(string cameraID, ServerViqID incidentId);
        public event OnIncidentClickHandler OnIncidentClick;

        public delegate void OnMultipleIncidentsClickHandler(string cameraID, List<ServerViqID> multipleIncidentIDs);
        public event OnMultipleIncidentsClickHandler OnMultipleIncidentsClick;

        // These are used to render different types of incident.
        public const int STYLE_MULTIPLE = 0;        // Multiple Incidents
        public const int STYLE_VIOLATION = 1;       // Single Incident of any type with a recognition engine
        public const int STYLE_DISCONNECTED = 2;    // Camera Disconnected
        public const int STYLE_OTHER_SYSTEM_ALARM = 3;  // Video Signal Loss
        public const int LAST_STYLE = 3;            // Always equals the largest STYLE_ constant above

        // This is the number of hours we keep incident data for.
        public const int MAX_HOURS = 48;

        // # hours
        public const int TEMPORARY_GMT_CORRECTION = 0;

        // # hours
        public const int DEFAULT_VISIBLE_HOURS = 3;

        // # pixels
        public const double TIMELINE_LEFT_MARGIN = 10;
        public const double TIMELINE_RIGHT_MARGIN = 5;

        public const double SAFE_DISTANCE_BETWEEN_BARS = 70;

        // The size of each timeline button.
        public const double ATOM_WIDTH = 12;

        public const double DEFAULT_BASELINE_WIDTH = 1000;


        // -- Publics ------------------------

        public TimelineControl()
        {
            InitializeComponent();

            // Prep the button pools.
            _buttonPool = new List<Button>[LAST_STYLE+1];
            _buttonStyle = new Style[LAST_STYLE+1];
            for (int style = 0; style <= LAST_STYLE; ++style)
            {
                _buttonPool[style] = new List<Button>();
                _buttonStyle[style] = null;
            }

            // Acquire all the styles we'll need.
            try {
                _buttonStyle[STYLE_MULTIPLE] = this.FindResource("MultipleIncidentsButtonStyle") as System.Windows.Style;
                _buttonStyle[STYLE_VIOLATION] = this.FindResource("ViolationButtonStyle") as System.Windows.Style;
                _buttonStyle[STYLE_DISCONNECTED] = this.FindResource("CameraDisconnectedButtonStyle") as System.Windows.Style;
                _buttonStyle[STYLE_OTHER_SYSTEM_ALARM] = this.FindResource("VideoSignalLossButtonStyle") as System.Windows.Style;
            }
            catch (Exception e) {
                _log.WriteError("Failed to find resources for button styles. Exception: {0}", e.Message);
            }

            this.Loaded += OnLoaded;
            this.SizeChanged += TimelineControl_SizeChanged;
            this.TimelineCanvas.Margin = new System.Windows.Thickness(
                TIMELINE_LEFT_MARGIN, 0, TIMELINE_RIGHT_MARGIN, 0);
        }


        // -- Loaded ------------------------
        // The control is loaded.

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Line up the baseline so the bar and ball are centered
            // within the height of this control.
		    System.Windows.Controls.Canvas.SetTop(baseline, this.Height/2);

            // Ticks created by an earlier layout pass follow the baseline to its new top.
            foreach (Line bar in _barlist) {
                System.Windows.Controls.Canvas.SetTop(bar, System.Windows.Controls.Canvas.GetTop(baseline) - extraHeightAboveBaseline);
            }
        }

        public string CameraID
        {
            set {
                _cameraID = value;
            }
            get {
                return _cameraID;
            }
        }
        public string CameraName
        {
            set {
                _cameraName = value;
            }
            get {
                return _cameraName;
            }
        }
        public DateTime StartTime
        {
            get {
                return _startTime;
            }
        }
        public DateTime EndTime
        {
            get {
                return _endTime;
            }
        }

        public List<TimeSpot> TimeSpotList
        {
            get {
                return _timeSpots;
            }

            set {
                _timeSpots = value;
            }
        }

        // Map a time between two end-time to an offset between two endpoints.
        public static double TimeToPlace(System.DateTime time, System.DateTime startTime, 
                                System.DateTime endTime, double width)
        {
            Logger.Assert(true, "TimelineControl.TimeToPlace: startTime or endTime is null");

            // A reversed range maps every time to the left end rather than to a negative offset.
            if (endTime < startTime) {
                return 0;
            }

            if (width < 0)
                width = 0;

            System.TimeSpan distance, span;
            double dticks, spanticks;

            // How long is this time from our start time?
            distance = time - startTime;
            dticks = distance.Ticks;

            // How long is this timeline?
            span = endTime - startTime;
            spanticks = span.Ticks;

            double result = 0;
            if (spanticks > 0) {
                // Linear in ticks. A time halfway through the span lands at width/2, and times
                // outside the span give offsets below 0 or beyond width, with no clamping.
                result = width * dticks / spanticks;
            }

            return result;
        }

        public static System.DateTime PlaceToTime(double x, System.DateTime startTime,
                                    System.DateTime endTime, double width)
        {
            Logger.Assert(true, "TimelineControl.PlaceToTime: startTime or endTime is null");
            Logger.Assert(endTime >= startTime, "TimelineControl.PlaceToTime: endTime must be >= startTime");

            // A zero-width timeline cannot divide by width, so every x maps to the start time.
            if (width <= 0) {
                return startTime;
            }

            if (x < 0) 
                x = 0;

            System.TimeSpan span = endTime - startTime;
            double spanTicks = span.Ticks;
            // x is clamped only below. An x past width yields a time after endTime.
            double ticksIntoSpan = spanTicks * x / width;
            System.TimeSpan distanceFromStartTime = new System.TimeSpan((long)ticksIntoSpan);
            System.DateTime result = startTime + distanceFromStartTime;

            return result;
        }

        public void SetTime(System.DateTime startTime, System.DateTime endTime) {
            Logger.Assert(true, "TimelineControl.SetTime: startTime or endTime is null");
            Logger.Assert(endTime >= startTime, "TimelineControl.SetTime: endTime must be >= startTime");

            _startTime = startTime;
            _endTime = endTime;
            // The atom span must be recomputed before spots are rendered, because grouping depends
            // on it.
            adjustAtomTimeSpan();
            // While hidden, nothing is redrawn; the new range shows up at the next render.
            if (this.Visibility == Visibility.Visible) {
                renderBars();
                renderSpots();
            }
        }

        public void RenderTimeSpot(TimeSpot spot)
        {
            renderOneSpot(spot, false);
        }

        public void Refresh() {
            renderSpots();
        }

        public void Cleanup() {
            // Buttons go back to their pools for reuse. The caller's TimeSpot list is cleared too,
            // since TimeSpotList holds that same list, not a copy.
            foreach (Button button in _timeToButton.Values) {
                returnButtonToPool(button);
            }
            _timeToButton.Clear();
            if (_timeSpots != null) {
                _timeSpots.Clear();
            }
        }

        void adjustAtomTimeSpan()
        {
            _atomTimeSpan = _endTime - _startTime;
            // With a zero or negative width the atom stays the whole visible span, so every
            // visible spot falls into at most one or two buckets.
            if (_baselineWidth > 0) {
                // One atom is the stretch of time covered by ATOM_WIDTH pixels. For example, a 3
                // hour span on a 1000 pixel baseline gives 3h * 12 / 1000, about 130 seconds per
                // marker.
                _atomTimeSpan = System.TimeSpan.FromTicks((long)(_atomTimeSpan.Ticks * ATOM_WIDTH / _baselineWidth));
            }
        }

        List<ServerViqID> collectIncidents(List<TimeSpot> spotList)
        {
            List<ServerViqID> result = new List<ServerViqID>();

            foreach (TimeSpot spot in spotList) {
                result.AddRange(spot.IncidentIDs);
            }

            return result;
        }

        void renderBars()
        {
            // If the bars have never been rendered, make them first!
            if (_barlist.Count <= 0) {
                createBars();
            }

            // Time of the first Bar	
		    System.DateTime timeOfFirstBar = _startTime.AddMinutes(-_startTime.Minute).AddSeconds(-_startTime.Second).AddHours(1);
		
		    // Position of the first Bar	
		    double lastLeft = 0;

            foreach (Line bar in _barlist) {
                // Only MAX_HOURS tick lines exist, so a span longer than MAX_HOURS hours is left
                // without ticks past the last line.
                if (timeOfFirstBar < _endTime) {
		            // Where does this bar go?
                    double left = TimeToPlace(timeOfFirstBar, _startTime, _endTime, _baselineWidth);

		            // If the bar is too close to its predecessor or out of the range of the Timeline, make it invisible.
                    if (left <= lastLeft + SAFE_DISTANCE_BETWEEN_BARS || left > _baselineWidth - SAFE_DISTANCE_BETWEEN_BARS) {
				        bar.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else {
                        System.Windows.Controls.Canvas.SetLeft(bar, left);
                        bar.Visibility = System.Windows.Visibility.Visible;
                        lastLeft = left;
                    }

                    timeOfFirstBar = timeOfFirstBar.AddHours(1);
                }
                else {
				    bar.Visibility = System.Windows.Visibility.Hidden;
                }
            }

            baseline.X2 = _baselineWidth;
		    System.Windows.Controls.Canvas.SetLeft(_startBar, 0);
		    _startBar.Visibility = System.Windows.Visibility.Visible;
		    System.Windows.Controls.Canvas.SetLeft(_endBar, _baselineWidth);
		    _endBar.Visibility = System.Windows.Visibility.Visible;
        }

        void renderSpots()
        {
            // Remove the old spots in our time window.
            Button symbol;
            foreach (System.DateTime time in _timeToButton.Keys)
            {
                symbol = _timeToButton[time];
                returnButtonToPool(symbol);
            }
            _timeToButton.Clear();

            // Put the new spots in our time window.
            if (_timeSpots != null) {
                // When _timeSpots is empty the loop has nothing to do, so this condition does not
                // change the result.
                if (_timeSpots.Count > 0 || (_cameraID == "")) {
                    foreach (TimeSpot spot in _timeSpots) {
                            renderOneSpot(spot, true);
                    }
                }
            }
        }

        void renderOneSpot(TimeSpot spot, bool weKnowItIsUnique)
        {
            Button symbol = null;

            // Spots at or before the first atom after _startTime are skipped, so a marker never
            // straddles the left end; spots exactly at _endTime are kept.
            if (_startTime + _atomTimeSpan < spot.Time &&
                         spot.Time <= _endTime)
            {
                // Display this timespot 
                DateTime granular = granularTime(spot.Time);
                if (_timeToButton.ContainsKey(granular))
                {
                    symbol = _timeToButton[granular];

                    // Since this is a revised symbol, add the new incident to this symbol's
                    // tag, which is a list of TimeSpots.
                    List<TimeSpot> tagList = symbol.Tag as List<TimeSpot>;
                    Logger.Assert(tagList != null, "Incident Symbol's tag must be a list of TimeSpots");

                    // On a full re-render each spot is added to a bucket once, so the Contains
                    // scan is skipped. Single renders from RenderTimeSpot may repeat a spot and
                    // need the check.
                    if (weKnowItIsUnique || !tagList.Contains(spot)) {
                        tagList.Add(spot);
                    }

                    // A bucket becomes a multiple marker once it holds two spots, or one spot
                    // carrying several incidents.
                    if (tagList.Count > 1 || spot.IncidentIDs.Count > 1) {
                        symbol = turnButtonIntoMultipleIncidents(symbol, granular);

                        // Redraw the button to be on the timeline.
                        positionButton(symbol, TimeToPlace(granular, _startTime, _endTime, _baselineWidth));
                    }
                }
                else {
                    // Make a new button for this spot.

                    // Multiple Timespots at one time?
                    if (spot.IncidentIDs.Count > 1) {
                        // A null incident selects the multiple-incidents style.
                        symbol = obtainIncidentButton(null);
                        if (symbol != null) {
                            string t = spot.Time.ToString();
                            symbol.ToolTip = makeToolTip(UIText.Get("MultipleIncidents") +"\r\n" + t );
                        }
                    }

                    // Single Timespot
                    else if (spot.IncidentIDs.Count == 1) {
                        UIIncident incident = IncidentManager.GetInstance().GetIncidentFromID(spot.IncidentIDs[0]);
                        // ** incident could be null if we are in the wrong site.
                        if (incident != null) {
                            symbol = obtainIncidentButton(incident);
                        }
                    }

                    if (symbol != null) {
                        // Give the button its data!
                        List<TimeSpot> tagList = new List<TimeSpot>();
                        tagList.Add(spot);
                        symbol.Tag = tagList;

                        // Locate this new button on the Timeline Canvas.
                        positionButton(symbol, TimeToPlace(granular, _startTime, _endTime, _baselineWidth));

                        // Add this incident marker to the canvas so it will appear on the timeline.
                        this.TimelineCanvas.Children.Add(symbol);
                        symbol.Visibility = System.Windows.Visibility.Visible;

                        // Save this button off so we can remove it when we no 
                        // longer need it.
                        _timeToButton.Add(granular, symbol);
                    }
                }
            }
        }

        DateTime granularTime(DateTime time)
        {
            // Truncate the time to be a multiple of _atomTimeSpan.
            long t = time.Ticks;
            // Flooring the absolute ticks to a multiple of _atomTimeSpan puts every spot in the
            // same atom under one dictionary key, which is how close alarms merge. If
            // _atomTimeSpan is zero (start equals end) this modulo throws DivideByZeroException.
            t -= t % _atomTimeSpan.Ticks;
            time = new System.DateTime(t);

            return time;
        }

        void retireOldSpots()
        {
            if (_timeSpots != null) {
                // Remove old timespots.
                while (_timeSpots.Count > 0 && _timeSpots[0].Time < _endTime.AddHours(-MAX_HOURS)) {
                    _timeSpots.RemoveAt(0);
                }
            }
        }

        void positionButton(System.Windows.Controls.Button button, double x) {
            if (button != null) {
                // Move the incident button on the timeline.
                System.Windows.Controls.Canvas.SetLeft(button, System.Windows.Controls.Canvas.GetLeft(baseline) + x - button.Width / 2);
                double Top = System.Windows.Controls.Canvas.GetTop(baseline);
                System.Windows.Controls.Canvas.SetTop(button, Top - button.Height / 2);
            }
        }

        void resizeSpots(double ratio)
        {
            double x;
            double newx;

            foreach (System.Windows.Controls.Button button in _timeToButton.Values) {
                x = System.Windows.Controls.Canvas.GetLeft(button);
                // Scales stored left positions in place. These include the half-width centring
                // offset, so they drift slightly from where positionButton would put them.
                newx = x * ratio;
                System.Windows.Controls.Canvas.SetLeft(button, newx);
            }
        }


        // -- Button Pool ------------------------
        // The timeline reuses its buttons by keeping a pool for each time of incident.
        // These routines manage the button pool.

        System.Windows.Controls.Button createIncidentButton(int styleCode) {
            var result = new Button();
            if (styleCode == STYLE_MULTIPLE) {
                // The multiple-incidents marker is one pixel narrower than the other markers.
                result.Width = ATOM_WIDTH - 1;
                result.Height = ATOM_WIDTH;
            }
            else {
                result.Width = ATOM_WIDTH;
                result.Height = ATOM_WIDTH;
            }
            switch (styleCode)
            {
                case STYLE_MULTIPLE:
                    result.Style = _buttonStyle[STYLE_MULTIPLE];
                    break;
                case STYLE_VIOLATION:
                    result.Style = _buttonStyle[STYLE_VIOLATION];
                    break;
                case STYLE_DISCONNECTED:
                    result.Style = _buttonStyle[STYLE_DISCONNECTED];
                    break;
                case STYLE_OTHER_SYSTEM_ALARM:
                    result.Style = _buttonStyle[STYLE_OTHER_SYSTEM_ALARM];
                    break;
                default:
                    break;
            }
            return result;
        }

		Button obtainIncidentButton(UIIncident incident) {
			// What button version do we need?
			Button result;
			int which = STYLE_VIOLATION;
			if (incident == null)
				which = STYLE_MULTIPLE;
			else if (incident.SystemAlarm) {
                int activity = incident.Activity;
                if (activity == ServerIncidentActivityType.CAMERA_DISCONNECTED) {
                    which = STYLE_DISCONNECTED;
                }
                else {
                    which = STYLE_OTHER_SYSTEM_ALARM;
                }
            }

            // Do we have one lurking about in the pool?
            List<Button> pool = _buttonPool[which];
            // Buttons are reused from the pool for their style; a new one is created only when
            // that pool is empty.
            if (pool.Count <= 0) {
                result = createIncidentButton(which);
            }
            else {
                result = pool[0];
                pool.RemoveAt(0);
            }

            // Update the tooltip to be appropriate.
            if (incident == null) {
                result.ToolTip = makeToolTip(UIText.Get("MultipleIncidents"));
            }
            else {
                result.ToolTip = makeToolTip(incident.ToStringForUsers());
            }
            
            // Hook up the events.
			result.Click += on_button_Click;

			return result;
		}

        void returnButtonToPool(Button button) {
            // Take it off the canvas.
            this.TimelineCanvas.Children.Remove(button);

            // Delete event references.
            button.Click -= on_button_Click;
            button.Tag = null;

            // Is this one of the fancy styles?
            int styleIndex = STYLE_VIOLATION;
            if (button.Style == _buttonStyle[STYLE_MULTIPLE])
                styleIndex = STYLE_MULTIPLE;
            else if (button.Style == _buttonStyle[STYLE_VIOLATION])
                styleIndex = STYLE_VIOLATION;
            else if (button.Style == _buttonStyle[STYLE_DISCONNECTED])
                styleIndex = STYLE_DISCONNECTED;
            else if (button.Style == _buttonStyle[STYLE_OTHER_SYSTEM_ALARM])
                styleIndex = STYLE_OTHER_SYSTEM_ALARM;

            // Put this into its pool so it can be recycled.
            List<Button> pool = _buttonPool[styleIndex];
            pool.Add(button);
        }

        Button turnButtonIntoMultipleIncidents(Button button, DateTime time)
        {
            Button newButton = button;

            // Is this a spot in our time window?
            if (button.Style != _buttonStyle[STYLE_MULTIPLE]) {
                // Return the old button to the pool
                newButton = obtainIncidentButton(null);
                List<TimeSpot> tList = button.Tag as List<TimeSpot>;
                newButton.Tag = tList;
                returnButtonToPool(button);

                // Replaces the dictionary entry so later cleanup returns the new button, not the
                // pooled one.
                _timeToButton[time] = newButton;
                newButton.ToolTip = makeToolTip(UIText.Get("MultipleIncidents") + "\r\n" + time.ToString());
                this.TimelineCanvas.Children.Add(newButton);
            }
            return newButton;
        }

        ToolTip makeToolTip(string text)
        {
            const int MAX_TOOLTIP_WIDTH = 200;

            // This is the content we will display in the tooltip
            var toolTipContent = new TextBlock() {
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = MAX_TOOLTIP_WIDTH,
                Text = text
            };

            // This is the tooltip our button inherits
            var result = new ToolTip() {
                Content = toolTipContent
            };

            return result;
        }


        // -- Timeline Graphic Component initialization ------------------------
        // These routines handle creating up the timeline's ticks and spot-buttons.

        void createBars()
        {
            // Update the baseline width.
            baseline.X2 = _baselineWidth;
		
            _barlist.Clear();

		    // One tick per hour of kept data. The start and end bars come from createOneBar as
		    // well, so they also go into _barlist and are positioned along with the hourly ticks
		    // in renderBars.
		    for (int i = 0; i < MAX_HOURS; i++)
            {
			    createOneBar();
            }

            _startBar = createOneBar();
            System.Windows.Controls.Canvas.SetLeft(_startBar, 0);

            _endBar = createOneBar();
            System.Windows.Controls.Canvas.SetLeft(_endBar, _baselineWidth);
        }
		


        System.Windows.Shapes.Line createOneBar()
        {
		    Line bar = new System.Windows.Shapes.Line();
    
		    bar.X1 = 0;
		    bar.X2 = 0;
		    bar.Y1 = 0;
		    bar.Y2 = _barHeight;
		    bar.Width = 1;
		    bar.Stroke = baseline.Stroke;

		    // Ticks reach extraHeightAboveBaseline pixels above the baseline and the rest of
		    // _barHeight below it. This reads the baseline top; OnLoaded moves existing ticks when
		    // it positions the baseline.
		    System.Windows.Controls.Canvas.SetTop(bar, System.Windows.Controls.Canvas.GetTop(baseline) - extraHeightAboveBaseline);

		    TimelineCanvas.Children.Add(bar);
    		
            _barlist.Add(bar);

		    return bar;
        }

        void on_button_Click(object sender, RoutedEventArgs e)
        {
            Button symbol = sender as Button;
            if (symbol != null)
            {
                List<TimeSpot> spotList = symbol.Tag as List<TimeSpot>;
                if (spotList != null)
                {
                    // A single spot holding a single incident reports that one ID; anything else
                    // reports the flattened list of every ID in the group.
                    if (spotList.Count == 1 && spotList[0].IncidentIDs.Count == 1) {
                        if (this.OnIncidentClick != null)
                            this.OnIncidentClick( _cameraID, spotList[0].IncidentIDs[0]);
                    }
                    else if (this.OnMultipleIncidentsClick != null)
                    {
                        this.OnMultipleIncidentsClick(_cameraID, collectIncidents(spotList));
                    }
                }
            }
        }

        void TimelineControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
			if (false == _busyResizing)
			{
				// Laying out bars and buttons can raise SizeChanged again; the flag drops those
				// nested calls so the handler does not recurse.
				_busyResizing = true;

				// The canvas margins are subtracted so the baseline fits between the left and
				// right insets set in the constructor.
				double width = this.ActualWidth - TimelineCanvas.Margin.Left - TimelineCanvas.Margin.Right;

				_baselineWidth = width;

				// Bars are placed before the atom span is recomputed, but renderSpots must follow
				// adjustAtomTimeSpan so spots regroup with the new width.
				renderBars();
				adjustAtomTimeSpan();
				renderSpots();

				_busyResizing = false;
			}
        }


        // -- Mechanism ------------------------

        public class TimeSpot: IEquatable<TimeSpot>, IComparable<TimeSpot> 
        {
            public TimeSpot(System.DateTime time)
            {
                _time = time;
            }

            public DateTime Time
            {
                get {
                    return _time;
                }
            }

            public string CameraId
            {
                get { return _cameraId; }
                set { _cameraId = value; }
            }

            public static TimeSpot AddIncidentToTimeSpotList(
                string cameraId, 
                List<TimeSpot> timeSpots,
                DateTime time, 
                UIIncident incident)
            {
                TimeSpot spot = new TimeSpot(time);

                // Works only while timeSpots stays sorted by time; equality and ordering compare
                // Time alone, so two spots at the same instant count as one.
                int at = timeSpots.BinarySearch(spot);

                if (at < 0) {
                    // Put this new timespot in its proper place in the list and fig
                    // it has only one incident ID in it.
                    at = ~at;
                    timeSpots.Insert(at, spot);
                    spot.AddIncident(incident);
                    spot.CameraId = cameraId;
                }
                else {
                    // We already have a TimeSpot on timeSpots at this time!
                    spot = timeSpots[at];

                    int index = spot.findIncidentIndexInList(incident);
                    if (index >= 0) {
                        // Replaces a matching ID in place, so re-adding the same incident does not
                        // duplicate it.
                        spot.IncidentIDs[index] = incident.ID;
                    }
                    else {
                        spot.AddIncident(incident);
                    }
                    if (spot.CameraId != cameraId) {
                        Logger.GetInstance().WriteError(
                            "Spot already belongs to camera " + spot.CameraId + " but is wanted by camera " + cameraId);
                    }
                }
                return spot;
            }

             int findIncidentIndexInList(UIIncident incident)
            {
                ServerViqID incidentID = incident.ID;
                Logger.Assert(incidentID != null, "findIncidentIndexInList: id must not be null");
                Logger.Assert(incidentID.IsValid(), "findIncidentIndexInList: id must be valid");
                
                // An invalid ID is never matched, so it is appended as a new entry.
                if (incidentID != null && incidentID.IsValid())
				{
					return _incidentIDs.IndexOf(incidentID);
				}

                return -1;
            }

            public void AddIncident(UIIncident incident)
            {
                _incidentIDs.Add(incident.ID);
            }

            public List<ServerViqID> IncidentIDs
            {
                get {
                    return _incidentIDs;
                }
            }

            System.DateTime _time;
            string _cameraId;
            List<ServerViqID> _incidentIDs = new List<ServerViqID>();

            bool IEquatable<TimeSpot>.Equals(TimeSpot other)
            {
                return this.Time.Equals(other.Time);
            }

            int IComparable<TimeSpot>.CompareTo(TimeSpot other)
            {
                return this.Time.CompareTo(other.Time);
            }
        }
    }
}
