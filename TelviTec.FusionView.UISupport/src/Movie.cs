/*
 * Keeps a playback window of one camera's recorded video, StartTime to EndTime, as a time-sorted
 * array of reels and a set of known empty gaps, both filled from asynchronous web service replies.
 * LoadFirstHour asks for at most the first hour. on_PlaylistsReady matches each reply to this
 * movie through its token, and receiveReels normalizes the new reels, merges them in, records gaps
 * and fires the loaded and updated events. The player then calls WatchMovie with a movie-relative
 * second over and over, which moves the current time and reel index. Near a reel edge it asks for
 * more data, either an update extending a reel (keyed by its url in _outstandingRequests) or a new
 * hour (keyed by an empty string). _subscriberCount counts owners, and CloseMovie releases the
 * reel urls once it drops to zero.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;
using TelviTec.WebServiceProxy;


namespace TelviTec.FusionView.UISupport
{
    /// <summary>
    /// 
    /// This class allows servicing Movie (AKA Archive or Investigation) playback.
    /// A Movie is a continuos space-time multi-camera video experience. 
    /// An operator chooses spatial scope and temporal scope and then MovieView sets it on the vieport
    /// and it displays motion across cameras withing the specified space and time.
    /// 
    /// A Movie consists of Reels. A Reel is a portion of a continuos uninterrupted video. 
    /// Reels are produced by NetDVR by combining one or several VPV files that constitute one database
    /// record and represent unbrokeness. In other words, one VPV file or several that never were 
    /// brouken are stratched into a Reel long video piece.
    /// 
    /// Several Reels may be combined into a Hour which is a Reel comparable by duration to one hour.
    /// This is a granularity convenient for operator as well as for Fusion View which keeps its history 
    /// in the Cashe and does not want to duplicate it.
    /// 
    /// _currentSegmentInd
    /// 
    /// Index in the array of reels of the most recent hour. 
    /// This is the next variable we use for video playback and it identifies in what segment
    /// the current time sits.
    /// This is initially 0 and then gets adjusted to point to the first hour. 
    /// </summary>
    public class Movie
    {
        /// -- constructor --------------------------------------------------------------------------------------------------
        public
            Movie(
            ServerViqID cameraID,
            DateTime cameraStartTime,
            DateTime start,
            DateTime end,
            bool isAlarm
        )
        {
            // The public constructor marks the movie as a network movie; the protected
            // parameterless constructor leaves this flag false and every time at
            // DateTime.MinValue.
            IsNetworkMovie = true;

            _cameraID = cameraID;
            // CameraStartTime is the camera-clock counterpart of StartTime; CameraEndTime and
            // CurrentCameraTime add offsets measured from _startTime to it, so mayCorrectStartTime
            // moves both together.
            CameraStartTime = cameraStartTime;
            StartTime = start;
            EndTime = end;
            _isAlarm = isAlarm;
        }

        /// -- interface ------------------------------------------------------------------------------------------
        public ServerViqID CameraID
        {
            get { return _cameraID; }
            set { _cameraID = value; }
        }
        public DateTime CameraStartTime
        {
            get { return _cameraStartTime; }
            set { _cameraStartTime = value; }
        }

        public DateTime CameraEndTime
        {
            // Camera clock start plus the movie length; for example a movie 10:00-10:30 with
            // camera start 09:58 gives 10:28.
            get { return _cameraStartTime + (_endTime - _startTime); }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }
        public DateTime EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }
        public bool IsNetworkMovie
        {
            get { return _isNetworkMovie; }
            set { _isNetworkMovie = value; }
        }
        public bool IsAlarm
        {
            get { return _isAlarm; }
        }
        public bool IsOpenEnded
        {
            get { return _isOpenEnded; }
            set
            {
                // Setting true pulls EndTime to the current UTC time but keeps the movie at least
                // 10 seconds long; setting false leaves EndTime where it was.
                _isOpenEnded = value;
                if (_isOpenEnded)
                {
                    EndTime = DateTime.UtcNow;
                    // Example: start 12:00:00 and now 12:00:04 gives 12:00:04 <= 12:00:10, so
                    // EndTime becomes 12:00:10.
                    if (_endTime <= _startTime.AddSeconds(10.0))
                    {
                        EndTime = _startTime.AddSeconds(10.0);
                    }
                }
                logReels("IsOpenEnded changed", _segment);
            }
        }

        public bool IsMultiReel
        {
            // True only with two or more reels; SkipToNextGoodReel uses it to tell a backward jump
            // to the last reel from a one-step move.
            get { return (_segment != null) && (_segment.Length > 1); }
        }
        public bool IsThereOutstandingRequest
        {
            // Counts both pending reel updates (keyed by reel url) and the single pending new-hour
            // request (keyed by the empty string).
            get { return (_outstandingRequests.Count > 0); }
        }
        public bool IsForcingUpdate
        {
            get { return _isForcingUpdate; }
            set { _isForcingUpdate = value; }
        }



        public bool IsReady
        {
            // Becomes true once the first reply has supplied at least one reel.
            get { return (_segment != null) && (_segment.Length > 0); }
        }
        public bool WeAreInSegment
        {
            get { return _weAreInSegment; }
        }
        public bool WeAreInGap
        {
            get { return _weAreInGap; }
        }
        public bool WeWereInGap
        {
            get { return _weWereInGap; }
        }
        public bool WaitForUpdate
        {
            get { return _waitForUpdate; }
            set { _waitForUpdate = value; }
        }
        public bool IsEmpty
        {
            get { return _isEmpty; }
        }

        public bool TheEnd
        {
            get { return _theEnd; }
        }

        public DateTime CurrentCameraTime
        {
            // Shifts the movie-clock offset of _currentTime onto the camera clock; for example
            // current 10:05 in a movie starting 10:00 with camera start 09:58 gives 10:03.
            get { return (_cameraStartTime + (_currentTime - _startTime)); }
        }

        public DateTime CurrentTime
        {
            get { return (_currentTime); }
        }
        public string FirstUrl
        {
            get
            {
                string url = "";
                // Returns an empty string until reels exist.
                if ((_segment != null) && (_segment.Length > 0) && _segment[0] != null)
                {
                    url = _segment[0].Url;
                }
                return url;
            }
        }

        public double FirstSegmentSecondWithinMovie
        {
            get
            {
                // Seconds from the first reel's start to the movie start, for example reel
                // 10:00:00 and movie 10:05:30 give 330; when the reel starts after the movie start
                // the offset stays 0.
                double secondWithinMovie = 0.0;
                if ((_segment != null) && (_segment.Length > 0) && _segment[0] != null)
                {
                    DateTime reelStartTime = _segment[0].StartTime;
                    if (reelStartTime <= _startTime)
                    {
                        secondWithinMovie = (_startTime - reelStartTime).TotalSeconds;
                    }
                    else
                    {
                        secondWithinMovie = 0.0;
                    }
                }
                return (secondWithinMovie);
            }
        }
        public string CurrentUrl
        {
            get
            {
                string url = "";
                // The url is given only when the current time lies inside the current reel, both
                // ends included; an empty string means the current time sits in a gap or outside
                // the reels.
                if (_segment != null &&
                    (_currentSegmentInd < _segment.Length) &&
                    (_segment[_currentSegmentInd] != null) &&
                    (_currentTime >= _segment[_currentSegmentInd].StartTime) &&
                    (_currentTime <= _segment[_currentSegmentInd].EndTime))
                {
                    url = _segment[_currentSegmentInd].Url;
                }
                return url;
            }
        }
        public double CurrentSegmentSecond
        {
            get
            {
                // Seconds into the current reel, clamped to 0 when the current time is still
                // before the reel's start; there is no clamp at the reel end.
                double second = 0.0;
                if (_segment != null &&
                    (_currentSegmentInd < _segment.Length) &&
                    (_segment[_currentSegmentInd] != null))
                {
                    DateTime segmentStart = _segment[_currentSegmentInd].StartTime;
                    second = (_currentTime - segmentStart).TotalSeconds;
                    if (second < 0.0)
                    {
                        second = 0.0;
                    }
                }
                return second;
            }
        }
        public double CurrentSegmentStartingSecond
        {
            get
            {
                double second = 0.0;
                if (_segment != null &&
                    (_currentSegmentInd < _segment.Length) &&
                    (_segment[_currentSegmentInd] != null))
                {
                    DateTime segmentStart = _segment[_currentSegmentInd].StartTime;
                    // Offset of the current reel's start from the movie start; it is negative when
                    // the first reel began before StartTime.
                    second = (segmentStart - _startTime).TotalSeconds;
                }
                return second;
            }
        }
        public double CurrentSecond
        {
            get
            {
                // Movie-relative second, the inverse of the AddSeconds done by WatchMovie.
                double second = (_currentTime - _startTime).TotalSeconds;
                
                return second;
            }
        }
        public Reel CurrentReel
        {
            get
            {
                Reel reel = null;
                if (_segment != null && (_currentSegmentInd < _segment.Length))
                {
                    reel = _segment[_currentSegmentInd];
                }
                return reel;
            }
        }

        public Reel PriorAdjacentReel
        {
            get
            {
                Reel priorReel = null;
                // The previous reel counts as adjacent when at most 1 second separates it from the
                // current one; overlapping reels give a negative gap and so also count.
                if (_segment != null &&
                    (_currentSegmentInd < _segment.Length) &&
                    (_currentSegmentInd > 0))
                {
                    // if the prior reel is close enough
                    if ((_segment[_currentSegmentInd].StartTime - _segment[_currentSegmentInd-1].EndTime).TotalSeconds <= 1.0)
                    {
                        priorReel = _segment[_currentSegmentInd-1];
                    }
                }
                return priorReel;
            }
        }

        public Reel NextAdjacentReel
        {
            get
            {
                Reel nextReel = null;
                // The upper bound is Length - 1 so that index + 1 stays inside the array; the same
                // 1-second adjacency rule as PriorAdjacentReel applies.
                if (_segment != null &&
                    (_currentSegmentInd < _segment.Length -1))
                {
                    // if the next reel is close enough
                    if ((_segment[_currentSegmentInd + 1].StartTime - _segment[_currentSegmentInd].EndTime).TotalSeconds <= 1.0)
                    {
                        nextReel = _segment[_currentSegmentInd + 1];
                    }
                }
                return nextReel;
            }
        }

        public string MovieTitle
        {
            get
            {
                // Used in log lines; it shows movie-clock times, not camera-clock times.
                string camera =
                    (_cameraID != null)
                        ? _cameraID.ToStringShort()
                        : "Unknown camera";
                return
                        "<<" + camera +" : " + _startTime.ToString("M/d/y H:mm:ss") +
                        " - " + _endTime.ToString("M/d/y H:mm:ss") + ">>";
            }
        }

        public string MovieTitleForUsers
        {
            get
            {
                // The readable camera name comes from DataManager; with no id or no matching
                // camera the title is just the camera-clock time range.
                string camera = "";
                if (_cameraID != null)
                {
                    UICamera uiCamera = DataManager.GetInstance().FindCamera(_cameraID);
                    if (uiCamera != null)
                    {
                        camera = uiCamera.Name;
                    }
                }
                if (!string.IsNullOrEmpty(camera)) camera += " - ";

                // The date format string is looked up through UIText under the key given.
                return  camera +
                    CameraStartTime.ToString(UIText.Get("DateTimeFormatFullShort")) +
                    " - " + CameraEndTime.ToString(UIText.Get("DateTimeFormatFullShort"));
            }
        }

        public double MovieDuration
        {
            // Length in seconds; getAllReelsGeometry and getCurrentReelGeometry draw nothing when
            // this is not positive.
            get { return ((_endTime - _startTime).TotalSeconds); }
        }

        public float SpeedScale
        {
            get { return _speedScale; }
            set { _speedScale = value; }
        }

        public double ClockSecondsTillEdgeOfReel
        {
            get
            {
                // 120000 is returned when there are no reels or the speed is zero; otherwise the
                // result is wall-clock seconds until playback at the current speed reaches the
                // reel edge in its direction of travel.
                double seconds = 120000.0;
                if (_segment != null &&(_currentSegmentInd < _segment.Length))
                {
                    double secondsDuration = -1.0;
                    if (_speedScale > 0)
                    {
                        // Forward: seconds left in the reel divided by speed, for example 30
                        // seconds left at speed 2 gives 15.
                        TimeSpan reelDuration =
                            _segment[_currentSegmentInd].EndTime - _currentTime;
                        secondsDuration = reelDuration.TotalSeconds;
                        seconds = (secondsDuration) / _speedScale;
                    }
                    else if (_speedScale < 0)
                    {
                        // Rewind: seconds already played in the reel divided by the speed's
                        // magnitude, for example 40 seconds at speed -4 gives 10.
                        secondsDuration =
                            (_currentTime - _segment[_currentSegmentInd].StartTime).TotalSeconds;
                        seconds = secondsDuration / -_speedScale;
                    }
                }
                return seconds;
            }
        }
        public ClipHeaderInfo ClipInfo
        {
            get { return _clipInfo; }
            set { _clipInfo = value; }
        }

        /// ------ loading event subscription contract ---------------------------------------------------------------
        //
        // user must provide a handler that will be called when LoadFirstHour() is done.  
        // if persistant connection then LoadFirstHour is also reentered and the next hour loaded 
        public virtual void LoadFirstHour(GenericEventHandler<Movie> onLoaded)
        {
            // Resetting the latest requested end restarts the tail-gap checks in areWeInProvenGap
            // and IsGapSignificant, which compare against it.
            _latestRequestedEndTime = DateTime.MinValue;
            _currentTime = _startTime;

            // cancel subscriptions of potential and unlikely previous clients 
            eventMovieLoaded = null;
            eventMovieLoaded -= onLoaded;
            eventMovieLoaded += onLoaded;
            // subscribeToEvents first unsubscribes, so repeated loads never attach the reply
            // handler twice.
            subscribeToEvents();

            // if segment array already exist the hour was loaded already
            if (_segment != null)
            {
                // Here the handler is called before LoadFirstHour returns, with the reels already
                // in memory.
                fireEventMovieLoaded();
                return;
            }

            try
            {
                // The first request covers at most one hour and is clipped to EndTime; for example
                // a movie 10:00-10:20 asks for 10:00-10:20 only.
                DateTime firstHourEnd = _startTime.AddHours(1.0);
                if (firstHourEnd > _endTime)
                {
                    firstHourEnd = _endTime;
                }

                MovieRequest request = new MovieRequest(_startTime, firstHourEnd);

                // The flag makes tryRequest pick the alarm stream call and skip setting
                // WaitForUpdate.
                request.IsAlarm = _isAlarm;
                if (_isAlarm)
                {
                    _log.WriteVerbose("Creating Alarm Movie: {0}",
                                      MovieTitle);
                }
                else
                {
                    _log.WriteVerbose("Creating Historic Movie: {0} - first hour till: {1}",
                                      MovieTitle, firstHourEnd.ToString());
                }
                // tryRequest only schedules the call, so positionAtStart runs while _segment is
                // still null and WatchMovie then just sets the current time to StartTime.
                tryRequest(request);
                positionAtStart();
            }
            catch (Exception e)
            {
                _log.WriteError("Creating Movie: Exception: " + e.Message);
                // On failure the handler is detached, so this caller is not notified for this
                // attempt.
                eventMovieLoaded -= onLoaded;
            }
        }

        /// <summary>
        /// Adds an owner without adding a handler; each owner, whether added here or through
        /// SubscribeToEventMovieUpdated, is balanced by one CloseMovie call.
        /// </summary>
        public void ClaimOwnershipOfTheMovie()
        {
            ++_subscriberCount;
        }

        public void SubscribeToEventMovieUpdated(GenericEventHandler<Movie, bool> handler)
        {
            try
            {
                if (eventMovieUpdated != null)
                {
                    // A handler is treated as already subscribed when both its method and its
                    // target instance match an entry in the invocation list.
                    Delegate[] invocationList = eventMovieUpdated.GetInvocationList();
                    foreach (Delegate d in invocationList)
                    {
                        if (d.Method == handler.Method &&
                            d.Target == handler.Target)
                        {
                            // A duplicate subscription returns here, so it adds no handler and no
                            // owner count.
                            return;
                        }
                    }
                }
                eventMovieUpdated += handler;
                ++_subscriberCount;
            }
            catch (Exception e)
            {
                _log.WriteError("SubscribeToEventMovieUpdated: Exception: " + e.Message);
            }
        }

        public void StartWatchingMovie()
        {
            // Restarts playback bookkeeping at the first reel and drops the pending-request keys,
            // so new update or new-hour requests are not blocked by earlier ones; the current time
            // is left unchanged.
            _theEnd = false;
            _currentSegmentInd = 0;
            _outstandingRequests.Clear();
            subscribeToEvents();
        }

        /// <summary>
        /// Returns true only when the current reel still covers the requested time, so the player
        /// can keep the same reel; false means the end was passed or the current reel or gap state
        /// changed and must be read again.
        /// </summary>
        public bool WatchMovie(double currentSecond)
        {
            _theEnd = false;
            bool continue_watching = false;
            _weWereInGap = false;

            // Example: start 10:00:00 and currentSecond 95.5 give 10:01:35.5; times past EndTime
            // end the movie and negative seconds are clamped to StartTime.
            DateTime newTime = _startTime.AddSeconds(currentSecond);
            if (newTime > _endTime)
            {
                _theEnd = true;
                _weAreInGap = false;
                return (false);
            }
            if (newTime < _startTime)
            {
                newTime = _startTime;
            }

            _currentTime = newTime;
            // With no reels yet only _currentTime changes and false is returned.
            if (_segment != null && (_currentSegmentInd < _segment.Length) && (_segment[_currentSegmentInd] != null))
            {
                DateTime start = _segment[_currentSegmentInd].StartTime;
                DateTime end = _segment[_currentSegmentInd].EndTime;

                // Reels are treated as half-open here: the end instant itself is outside.
                if (start <= newTime && newTime < end)
                {   /// if we can continue
                    continue_watching = true;
                    if (_speedScale > 0)
                    {
                        TimeSpan restAfterSecond = end - newTime;
                        // Within RED_ZONE_SECONDS (120) of the reel end the code asks for data 50
                        // minutes past that end; produceNewHour then chooses between extending
                        // this reel and creating a new hour. Example: end 10:30:00 and time
                        // 10:28:30 leave 90 seconds, so 11:20 is passed.
                        if (restAfterSecond.TotalSeconds < RED_ZONE_SECONDS &&
                            end != DateTime.MinValue && end != DateTime.MaxValue)
                        {
                            produceNewHour(_currentSegmentInd, end.AddMinutes(50.0), true);
                        }
                    }
                    else
                    {
                        // Zero speed also falls into this branch; within 120 seconds of the reel
                        // start the earlier neighbour is prepared.
                        TimeSpan restAfterSecond = newTime - start;
                        if (restAfterSecond.TotalSeconds < RED_ZONE_SECONDS)
                        {
                            mayPreparePreviousHour();
                        }
                    }
                }
                else
                {
                    // if we are rewinding and are just short from the edge of the reel
                    if (_speedScale < 0 && start <= newTime)
                    {
                        // Rewinding from just past the end of the last reel: under one second past
                        // is absorbed by placing the current time half a second before the end,
                        // for example end 10:30:00 and time 10:30:00.7 give 10:29:59.5.
                        TimeSpan afterReelEnd = newTime - end;

                        // should be less than 0.5, but it makes a problem on the other end, where count doew not start from zero
                        if ((afterReelEnd.TotalSeconds < 1) && (_currentSegmentInd == _segment.Length - 1))
                        {
                            _log.WriteVerbose("Almost within last reel and rewinding.  Let it slide. Time: {0}",
                                                newTime.ToString());
                            _currentTime = end.AddSeconds(-0.50);
                            continue_watching = true;
                            return continue_watching;
                        }
                    }
                    _log.WriteVerbose("Cannot continue. Current Second: {0}  Will jump to {1}",
                        currentSecond, newTime.ToString());
                    // locateSegment may move the index to the latest reel starting at or before
                    // the time even when the time lies in the space after that reel.
                    _weAreInSegment = locateSegment(newTime);
                    if (!_weAreInSegment)
                    {
                        _log.WriteVerbose("we are not within any segment");
                        // A known gap, or a space between reels under MIN_GAP_SECONDS, needs no
                        // request; any other uncovered time triggers a visible (non-quiet) fetch
                        // from the current index toward that time.
                        _weAreInGap = areWeInGap(newTime);
                        if (!_weAreInGap)
                        {
                            _log.WriteVerbose("we are not within any gap. _currentSegmentInd: {0}",
                                _currentSegmentInd);
                            produceNewHour(_currentSegmentInd, newTime, false);
                        }
                    }
                }
            }
            return continue_watching;
        }

        /// <summary>
        /// Moves to the next reel in the direction of playback, landing on its start going forward
        /// or its end going backward, and returns false when either end of the reel array is
        /// passed.
        /// </summary>
        public bool SkipToNextGoodReel(bool rightEdgeReached)
        {
            _log.WriteVerbose("SkipToNextGoodReel in movie {0}", MovieTitle);
            _weWereInGap = _weAreInGap = false;

            // Current time in a known gap before the first reel: jump straight to the first reel's
            // start.
            if (_segment != null && _segment.Length > 0 &&
                _currentSegmentInd <= 0 &&
                _currentTime <= _segment[0].StartTime &&
                areWeInGap(_currentTime))
            {
                _log.WriteVerbose("SkipToNextGoodReel: we were in gap before even the 1st reel. _currentTime: {0}",
                                  _currentTime);
                _currentSegmentInd = 0;
                _currentTime = _segment[0].StartTime;
                return true;
            }


            // Forward or paused playback on the last reel, or no reels at all, ends the movie at
            // EndTime.
            if ((_segment == null)
                || (_segment.Length <= 0)
                || (_currentSegmentInd >= _segment.Length - 1 && _speedScale >= 0) // if we rereached because of full playback rate, cannot move back !
                )
            {
                _log.WriteVerbose("SkipToNextGoodReel: end reached.");
                _theEnd = true;
                _currentTime = _endTime;
                return false;
            }

            // The sign of SpeedScale gives the direction; zero counts as forward.
            int increment = 1;
            if (_speedScale < 0)
            {
                increment = -1;
            }

            // When rewinding with rightEdgeReached the index stays put, so the current reel is
            // replayed from its end.
            if (!rightEdgeReached || increment >= 0)
            {
                // Rewinding from beyond the last reel's end goes to the last reel rather than one
                // step back from the current index.
                if (IsMultiReel && _segment != null && _segment.Length > 0 &&
                    _currentTime >= _segment[_segment.Length - 1].EndTime
                    && _speedScale < 0)
                {
                    _currentSegmentInd = _segment.Length - 1;
                }
                else
                {
                    _currentSegmentInd += increment;
                }
            }


            // Stepping back past the first reel ends the movie at StartTime.
            if (_currentSegmentInd < 0)
            {
                _currentSegmentInd = 0;
                _log.WriteVerbose("SkipToNextGoodReel: left end reached.");
                _theEnd = true;
                _currentTime = _startTime;
                return false;
            }

            if (increment > 0)
            {
                _currentTime = _segment[_currentSegmentInd].StartTime;
            }
            else
            {
                _currentTime = _segment[_currentSegmentInd].EndTime;
            }

            // if an immidiate give is just short to the right side
            DateTime probeTime = _currentTime.AddSeconds(increment * -2);
            _weWereInGap = areWeInGap(probeTime);

            _log.WriteVerbose("SkipToNextGoodReel: _currentSegmentInd became: {0} reel: {1}",
                _currentSegmentInd, _segment[_currentSegmentInd].Url);
            return true;
        }

        /// <summary>
        /// Only the first reel whose url matches exactly is used; an unknown url leaves index and
        /// time unchanged.
        /// </summary>
        public void ImposeReel(string url, double secondWithinReel)
        {
            if (_segment != null)
            {
                for (int i = 0; i < _segment.Length; ++i)
                {
                    if (_segment[i].Url == url)
                    {
                        _currentSegmentInd = i;
                        _currentTime = _segment[i].StartTime.AddSeconds(secondWithinReel);
                        _log.WriteVerbose("imposing reel {0} on movie {1}", _segment[i], MovieTitle);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the current reel's url and, through the ref arguments, its playable span in
        /// seconds measured from that reel's own start; the ref values are left untouched when
        /// there is no current reel.
        /// </summary>
        public string GetCurrentReelString(ref double startingSecond, ref double endingSecond)
        {
            string result = "";
            if (_segment != null && (_segment.Length > 0) &&
                (_currentSegmentInd >= 0) && (_currentSegmentInd < _segment.Length))
            {
                Reel reel = _segment[_currentSegmentInd];
                DateTime movieStart = reel.StartTime;
                // Measured from the reel's own start this is always 0; only the first reel is
                // moved to the movie start.
                startingSecond = (reel.StartTime - movieStart).TotalSeconds;
                if (_currentSegmentInd == 0)
                {
                    // Example: first reel 10:00-10:45 and movie start 10:05 give startingSecond
                    // 300.
                    startingSecond = (StartTime - movieStart).TotalSeconds;
                }
                endingSecond = (reel.EndTime - movieStart).TotalSeconds;
                // Only the last reel is trimmed, and only when the movie ends before the reel
                // does; for example a movie ending 10:30 on that reel gives endingSecond 1800.
                if (
                    (_currentSegmentInd == _segment.Length - 1)
                    && (EndTime < reel.EndTime)
                 )
                {
                    endingSecond = (EndTime - movieStart).TotalSeconds;
                }
                result = reel.Url;
            }
            return (result);
        }

        /// <summary>
        /// Serializes all reels as url,start,end entries joined by semicolons, with seconds
        /// relative to the first reel's start and three decimals in invariant culture. Example:
        /// reels A 10:00-10:20 and B 10:25-10:50 with movie 10:05-10:40 give
        /// A,300.000,1200.000;B,1500.000,2400.000.
        /// </summary>
        public string GetReelString()
        {
            string result = "";
            if (_segment != null && (_segment.Length > 0))
            {
                DateTime movieStart = _segment[0].StartTime;
                for (int i = 0; i < _segment.Length; ++i)
                {
                    Reel reel = _segment[i];
                    double startingSecond = (reel.StartTime - movieStart).TotalSeconds;
                    if (i == 0)
                    {
                        startingSecond = (StartTime - movieStart).TotalSeconds;
                    }
                    double endingSecond = (reel.EndTime - movieStart).TotalSeconds;
                    // Unlike GetCurrentReelString, the last reel's end is always replaced by the
                    // movie end, even when the movie ends later than the reel.
                    if (i == _segment.Length - 1)
                    {
                        endingSecond = (EndTime - movieStart).TotalSeconds;
                    }
                    if (result != "")
                    {
                        result += ";";
                    }
                    result += (reel.Url + "," + startingSecond.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + "," +
                                endingSecond.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            return result;
        }

        /// <summary>
        /// Virtual hook; the base version draws every reel.
        /// </summary>
        public virtual Geometry GetReelGeometry(double width, double height)
        {
            return getAllReelsGeometry(width, height);
        }

        /// <summary>
        /// Only the first reel with a matching url is changed, its end set from its start plus the
        /// new duration.
        /// </summary>
        public void UpdateReelDuration(string url, double durationInSeconds)
        {
            if (_segment != null && _segment.Length > 0)
            {
                for (int i = 0; i < _segment.Length; ++i)
                {
                    if (_segment[i].Url == url)
                    {
                        DateTime oldEnd = _segment[i].EndTime;
                        double oldDuration = (_segment[i].EndTime - _segment[i].StartTime).TotalSeconds;
                        _segment[i].EndTime = _segment[i].StartTime.AddSeconds(durationInSeconds);
                        _log.WriteVerbose("UpdateReelDuration: old: {0} new: {1} reel: {2}", 
                            oldDuration.ToString("F2"), durationInSeconds, _segment[i]);
                        // Gaps are keyed by their start, so a gap that began at the old reel end
                        // is re-keyed to begin at the new end; for example reel end 10:20:00
                        // moving to 10:20:05 turns gap 10:20:00-10:25:00 into 10:20:05-10:25:00,
                        // while the gap end is kept.
                        if (_gaps != null && _gaps.ContainsKey(oldEnd) && !_gaps.ContainsKey(_segment[i].EndTime))
                        {
                            MovieGap gap = _gaps[oldEnd];
                            _gaps.Remove(oldEnd);
                            gap.StartTime = _segment[i].EndTime;
                            _gaps[gap.StartTime] = gap;
                            _log.WriteVerbose("Also updated gap: now gap is: {0} - {1}",
                                gap.StartTime, gap.EndTime);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the movie is open-ended; EndTime only grows and never goes past one
        /// hour after StartTime.
        /// </summary>
        public void ExtendOpenEndedMovie(DateTime newUtcEnd)
        {
            if (IsOpenEnded)
            {
                TimeSpan movieSpan = newUtcEnd - _startTime;
                // Example: start 12:00 and new end 12:10 give EndTime 12:10, while a new end of
                // 13:30 is capped at 13:00.
                if (movieSpan.TotalSeconds > 3600.0)
                {
                    EndTime = StartTime.AddSeconds(3600.0);
                }
                else if (StartTime + movieSpan > EndTime)
                {
                    EndTime = StartTime + movieSpan;
                }
                // Requests are throttled to EndTime moves of more than
                // MIN_SEC_BETWEEN_OPENENDED_UPDATES (2) seconds; _lastExtended starts at MinValue,
                // so the first call always passes, and IsForcingUpdate bypasses the limit.
                if ((EndTime - _lastExtended).TotalSeconds > MIN_SEC_BETWEEN_OPENENDED_UPDATES ||
                    IsForcingUpdate)
                {
                    _log.WriteVerbose("ExtendOpenEndedMovie: new EndTime: {0}", EndTime);
                    _lastExtended = EndTime;
                    // Reads _segment at the current index, so reels must already be loaded.
                    produceNewHour(_currentSegmentInd, EndTime, true);
                }
            }
        }
        public bool IsSecondWithinMovie(double second)
        {
            // Valid seconds run from 0 to the movie length, both ends included.
            if ((second < 0.0) ||
                (_startTime.AddSeconds(second) > _endTime))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks one second ahead in the direction of travel and reports whether that instant lies
        /// in a known gap, or in the unreceived tail after the last reel, lasting at least
        /// MIN_GAP_SECONDS.
        /// </summary>
        public bool IsGapSignificant(double second)
        {
            DateTime time = _startTime.AddSeconds(second);
            if (time > _endTime)
            {
                _log.WriteVerbose("IsGapSignificant: time: {0} is even beyond end of movie: {1}",
                    time, _endTime);
                return false;
            }
            if (time < _startTime)
            {
                time = _startTime;
            }

            if (_speedScale < 0) // rewind
            {
                time = time.AddSeconds(-1.0);
            }
            else
            {
                time = time.AddSeconds(1.0); // lookup into future
            }

            // 0. simple check of official knowledge 
            foreach (MovieGap gap in _gaps.Values)
            {
                if (gap.StartTime <= time && time < gap.EndTime)
                {
                    TimeSpan gapSpan = gap.EndTime - gap.StartTime;
                    if (gapSpan.TotalSeconds >= MIN_GAP_SECONDS)
                    {
                        _log.WriteVerbose("IsGapSignificant: time: {0} is within real gap: {1} - {2}",
                            time, gap.StartTime, gap.EndTime);
                        return true;
                    }
                    else
                    {
                        _log.WriteVerbose(
                            "IsGapSignificant: time: " +
                            time + " is within insignificant gap: " +
                            gap.StartTime + " - " + gap.EndTime);
                        return false;
                    }
                }
            }

            // we may discover that our necessary knowledge is not current 
            // because within past playback activity new reels were generated.
            if (_segment.Length > 0)
            {
                DateTime endOfLastReel = _segment[_segment.Length - 1].EndTime;
                double tailGapSize = 0;

                // Both sides are compared at whole seconds, as reel times are rounded down on
                // arrival. Example: last reel ends 10:30:00, latest request ends 10:45:00 and
                // probe 10:31:00.4 rounds to 10:31:00, giving a 900-second tail.
                if (endOfLastReel < roundTimeDown(time) && time <= _latestRequestedEndTime)
                {
                    TimeSpan tailSpan = _latestRequestedEndTime - endOfLastReel;
                    tailGapSize = tailSpan.TotalSeconds;
                }
                else if (endOfLastReel < roundTimeDown(time) && _speedScale < 0) // rewind
                {
                    // When rewinding, the tail is measured to the movie end instead of the latest
                    // request end.
                    tailGapSize = (_endTime - endOfLastReel).TotalSeconds;
                }

                if (tailGapSize >= MIN_GAP_SECONDS)
                {
                    _log.WriteVerbose("IsGapSignificant: time: {0} is within tail gap: {1} gap size: {2}",
                        time, endOfLastReel, tailGapSize);
                    return true;
                }
            }
            return false;
        }

        public void StopMovie(bool rightEdge)
        {
            // we are going to come back to this movie,
            // but it will be brought actual or renewed in some center way
            if (rightEdge)
            {
                _weAreInGap = false;
                _theEnd = false;
                _currentTime = _endTime;
                locateSegment(_currentTime);
                return;
            }

            _weAreInGap = false;
            _theEnd = false;
            _currentTime = _startTime;
            _currentSegmentInd = 0;
        }

        /// <summary>
        /// Always drops the loaded handler; only the last owner clears the update subscribers and
        /// hands every used url back to StreamManager.
        /// </summary>
        public virtual void CloseMovie()
        {
            _log.WriteVerbose("Closing movie {0}", MovieTitle);

            forgetEventMovieLoaded();
            --_subscriberCount;
            if (_subscriberCount <= 0)
            {
                eventMovieUpdated = null;
                unuseReels();
            }
        }
        /// <summary>
        /// Dumps the whole reel array to the log.
        /// </summary>
        public virtual void LogReels()
        {
            logReels("MOVIE REELS", _segment);
        }

        /// <summary>
        /// Virtual hook that does nothing in the base class.
        /// </summary>
        public virtual void MayTraceSecond(double currentSecond)
        {
        }

        /// -- construction ---------------------------------------------------------------------------------------
        //  protected to forbit average user to directly create a movie
        protected Movie()
        {
        }

        /// -- private ----------------------------------------------------------------------------------------------
        ///
        protected void subscribeToEvents()
        {
            // The web service wrapper is a shared instance, so every subscribed movie receives
            // every reply; on_PlaylistsReady keeps only those whose token names this movie.
            unsubscribeFromEvents();

            // Update replies are always needed; alarm and historical replies are chosen by the
            // movie type.
            _wsw.EventUpdateStream += on_PlaylistsReady;
            if (_isAlarm)
            {
                _wsw.EventGetAlarmStream += on_PlaylistsReady;
            }
            else
            {
                _wsw.EventGetHistoricalStream += on_PlaylistsReady;
            }            
        }

        /// <summary>
        /// Detaches from all three events whatever the movie type, so switching type cannot leave a
        /// stale subscription.
        /// </summary>
        protected void unsubscribeFromEvents()
        {
            _wsw.EventGetHistoricalStream -= on_PlaylistsReady;
            _wsw.EventUpdateStream -= on_PlaylistsReady;
            _wsw.EventGetAlarmStream -= on_PlaylistsReady;
        }

        /// <summary>
        /// Resets the index before WatchMovie so the lookup starts from the first reel.
        /// </summary>
        protected void positionAtStart()
        {
            _currentSegmentInd = 0;
            WatchMovie(0.0);
        }
        /// <summary>
        /// Notifies the single LoadFirstHour client.
        /// </summary>
        protected void fireEventMovieLoaded()
        {
            eventMovieLoaded.Fire(this);
        }
        /// <summary>
        /// IsForcingUpdate is cleared before notifying, so one forced update bypasses the throttles
        /// only once.
        /// </summary>
        protected void fireEventMovieUpdated(bool quietUpdate)
        {
            IsForcingUpdate = false;
            eventMovieUpdated.Fire(this, quietUpdate);
        }
        /// <summary>
        /// Detaches the LoadFirstHour client so later loads do not notify it.
        /// </summary>
        protected void forgetEventMovieLoaded()
        {
            eventMovieLoaded = null;
        }
        /// <summary>
        /// Scans from the last reel back and takes the first reel starting at or before the time;
        /// index and current time are set even when the time lies after that reel's end, and true
        /// is returned only if it lies inside. Example: reels 10:00-10:20 and 10:25-10:50 with time
        /// 10:22 give index 0 and false; a time before the first reel changes nothing.
        /// </summary>
        private bool locateSegment(DateTime time)
        {
            bool inSegment = false;
            int i = _segment.Length - 1;
            for (; i >= 0; --i)
            {
                DateTime start = _segment[i].StartTime;
                DateTime end = _segment[i].EndTime;
                if (time >= start)
                {
                    if (time < end)
                    {
                        inSegment = true;
                    }
                    _currentTime = time;
                    _currentSegmentInd = i;
                    break;
                }
            }
            return inSegment;
        }

        /// <summary>
        /// A time counts as a gap when it is in a proven gap or in a space between two reels
        /// shorter than MIN_GAP_SECONDS; larger unknown spaces between reels return false, so
        /// WatchMovie requests data for them.
        /// </summary>
        private bool areWeInGap(DateTime time)
        {
            if (areWeInProvenGap(time))
            {
                return true;
            }

            if (_segment != null && _segment.Length > 0)
            {
                for (int i = 1; i < _segment.Length; ++i)
                {
                    if (_segment[i - 1].EndTime <= time && time < _segment[i].StartTime)
                    {
                        double gap = (_segment[i].StartTime - _segment[i - 1].EndTime).TotalSeconds;
                        if (gap < MIN_GAP_SECONDS)
                        {
                            _log.WriteVerbose(
                                "In negligible gap between: {0} and {1} time: {2} gapSize: {3}",
                                _segment[i - 1].EndTime, _segment[i].StartTime, time, gap);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Proven gaps are the recorded ones plus the space after the last reel that has already
        /// been requested, or any time after the last reel while rewinding.
        /// </summary>
        private bool areWeInProvenGap(DateTime time)
        {
            // 0. simple check of official knowledge
            foreach (MovieGap gap in _gaps.Values)
            {
                if (gap.StartTime <= time && time < gap.EndTime)
                {
                    return true;
                }
            }

            // we may discover that our necessary knowledge is not current
            // because within past playback activity new reels were generated.
            if (_segment != null && _segment.Length > 0)
            {
                DateTime endOfLastReel = _segment[_segment.Length - 1].EndTime;
                double tailGapSize = (_endTime - endOfLastReel).TotalSeconds;
                // A tail shorter than MIN_GAP_SECONDS up to the movie end is not treated as a gap,
                // so playback can run to the end.
                if (endOfLastReel <= time && tailGapSize < MIN_GAP_SECONDS)
                {
                    _log.WriteVerbose("In negligible tail gap. endOfLastReel: {0} time: {1} tailGapSize: {2}",
                        endOfLastReel, time, tailGapSize);
                    return false;
                }

                // The tail after the last reel only counts once the server has been asked up to
                // that time, since discoverGaps never records a gap after the last reel.
                if (endOfLastReel < roundTimeDown(time) && time <= _latestRequestedEndTime)
                {
                    _log.WriteVerbose("In tail gap. endOfLastReel: {0} time: {1} _latestRequestedEndTime: {2}",
                        endOfLastReel, time, _latestRequestedEndTime);
                    return true;
                }

                if (endOfLastReel < roundTimeDown(time) && _speedScale < 0) // rewind
                {
                    _log.WriteVerbose("In tail gap rewinding. endOfLastReel: {0} time: {1} _latestRequestedEndTime: {2}",
                        endOfLastReel, time, _latestRequestedEndTime);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Called when rewinding near a reel start; only acts when more than 1 second separates the
        /// previous reel from the current one.
        /// </summary>
        protected virtual void mayPreparePreviousHour()
        {
            if (_currentSegmentInd > 0)
            {
                int earlierInd = _currentSegmentInd - 1;
                DateTime thisReelStart = _segment[_currentSegmentInd].StartTime;
                DateTime earlierReelEnd = _segment[earlierInd].EndTime;
                double gap = (thisReelStart - earlierReelEnd).TotalSeconds;
                if (gap > 1.0)
                {
                    // One second before the current reel is the instant the rewind will reach
                    // next.
                    DateTime lookAhead = thisReelStart.AddSeconds(-1.0);
                    if (!areWeInProvenGap(lookAhead))
                    {
                        // Unknown ground before this reel: extend the earlier reel or create an
                        // hour toward it.
                        produceNewHour(earlierInd, lookAhead, true);
                    }
                    else
                    {
                        // The instant is already a proven gap, so the unknown span left of that
                        // gap is requested instead, limited to its last hour; for example
                        // 08:00-10:15 becomes 09:15-10:15.
                        Reel unknownArea =
                            getUnknowAreaBeforeGap(earlierReelEnd, lookAhead);
                        if (unknownArea != null)
                        {
                            if ((unknownArea.EndTime - unknownArea.StartTime).TotalSeconds > 3600.0)
                            {
                                unknownArea.StartTime = unknownArea.EndTime.AddSeconds(-3600.0);
                            }
                            mayRequestCreate(unknownArea.StartTime, unknownArea.EndTime);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides between extending the given reel and creating a new hour, measured from that
        /// reel's end; nothing is requested when the reel end is DateTime.MaxValue.
        /// </summary>
        protected virtual void produceNewHour(int segmentInd, DateTime time, bool isQuietUpdate)
        {
            DateTime hourStart = _segment[segmentInd].EndTime;
            if (hourStart < DateTime.MaxValue) // this is open ended reel
            {
                TimeSpan durationToNewTime = time - hourStart;
                // Targets less than an hour past the reel end, including times before it, extend
                // the reel while it is still updatable.
                if (durationToNewTime.TotalSeconds < 3600 && isReelUpdatable(segmentInd))
                {
                    mayRequestUpdate(segmentInd, isQuietUpdate);
                    return;
                }

                // else
                int newHours = (int)(durationToNewTime.TotalSeconds / 3600);
                DateTime newHourStart = hourStart.AddHours(newHours);
                DateTime newHourEnd = makeHourEnd(segmentInd, newHourStart);
                mayRequestCreate(newHourStart, newHourEnd);
            }
        }

        private void mayRequestUpdate(int segmentInd, bool isQuietUpdate)
        {
            // The update asks for reel data from one second after the reel end up to the hour end;
            // only the url and the end time are sent, and the start is used for the local checks.
            DateTime lookAhead = _segment[segmentInd].EndTime;
            if (lookAhead < DateTime.MaxValue) // this is open ended reel
            {
                string url = _segment[segmentInd].Url;
                DateTime hourEnd = makeHourEnd(segmentInd, lookAhead);
                MovieRequest request = new MovieRequest(url, lookAhead.AddSeconds(1.0), hourEnd);

                // The range is shrunk away from known gaps; an empty range or a pending update for
                // the same url stops the request.
                checkAgainstGaps(request);
                if (request.StartTime < request.EndTime && !_outstandingRequests.ContainsKey(url))
                {
                    // see if we had a good update recently
                    double recentInterval = MIN_SEC_BETWEEN_UPDATES;
                    if (IsOpenEnded)
                    {
                        recentInterval = MIN_SEC_BETWEEN_OPENENDED_UPDATES;
                    }
                    // Without a history entry the interval is taken as twice the limit, so the
                    // first update always passes.
                    double intervalFromLastUpdate = recentInterval * 2.0;
                    if (_historyOfGoodUpdates.ContainsKey(url))
                    {
                        // MongoDB clock can drive us crazy
                        DateTime utc = _historyOfGoodUpdates[url];

                        // History is recorded with DateTime.Now in on_PlaylistsReady, so local
                        // time is compared with local time.
                        DateTime now = DateTime.Now;
                        intervalFromLastUpdate = (now - utc).TotalSeconds;

                    }

                    // Updates for a url are throttled to one per 10 seconds (2 for open-ended
                    // movies) after the last good quiet update, unless forcing.
                    if (intervalFromLastUpdate > recentInterval || IsForcingUpdate)
                    {
                        _outstandingRequests[url] = request;
                        request.IsQuietUpdate = isQuietUpdate;
                        tryRequest(request);
                    }
                }
            }
        }

        /// <summary>
        /// The empty-string key allows only one new-hour request in flight; further calls are
        /// dropped until receiveReels removes the key.
        /// </summary>
        private void mayRequestCreate(DateTime newHourStart, DateTime newHourEnd)
        {
            // These requests keep IsAlarm false, so tryRequest sends them as historical requests.
            MovieRequest request = new MovieRequest(newHourStart, newHourEnd);

            if (!_outstandingRequests.ContainsKey(""))
            {
                _outstandingRequests[""] = request;

                _log.WriteVerbose("New Hour for Movie: {0} - currentSegmentInd: {1} newHourStart: {2} newHourEnd: {3}",
                                  MovieTitle, _currentSegmentInd, newHourStart, newHourEnd);
                tryRequest(request);
            }
        }

        /// <summary>
        /// A reel can be extended by updates only while it spans less than 11 hours 45 minutes.
        /// </summary>
        protected virtual bool isReelUpdatable(int segmentInd)
        {
            if (_segment != null && 0 <= segmentInd && segmentInd < _segment.Length)
            {
                TimeSpan reelSpan = _segment[segmentInd].EndTime - _segment[segmentInd].StartTime;
                TimeSpan maxBufferedSpan = new TimeSpan(11, 45, 0);
                if (reelSpan < maxBufferedSpan)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Makes at most MAX_TRIALS_GETTING_PLAYLISTS (3) attempts per request object; each call
        /// counts one, and calls past the limit do nothing.
        /// </summary>
        protected virtual void tryRequest(MovieRequest request)
        {
            // we must save these detailes for others
            request.Trial++;
            if (request.Trial <= MAX_TRIALS_GETTING_PLAYLISTS)
            {
                // The first attempt goes out after 1 ms, retries after
                // MILLISECONDS_BETWEEN_RETRIES (2000).
                int ms = 1;
                if (request.Trial > 1)
                {
                    ms = MILLISECONDS_BETWEEN_RETRIES;
                }
                else if (!request.IsQuietUpdate && !request.IsAlarm)
                {
                    _log.WriteVerbose("--- movie will request update");
                    // Only the first attempt of a visible, non-alarm request raises WaitForUpdate.
                    WaitForUpdate = true;
                }

                GenericEventHandler getReels = () =>
                {
                    string RequestType = "request to get playlists";
                    try
                    {
                        // The token carries this movie and the request, so on_PlaylistsReady can
                        // recognize the reply and recover the request.
                        AsynchTransactionData token =
                            new AsynchTransactionData(
                                this,
                                request,
                                AsyncTransactionType.Update, // does not matter
                                false
                            );

                        // Alarm requests take precedence; otherwise a url means a reel update and
                        // no url means a new historical window.
                        if (request.IsAlarm)
                        {
                            RequestType = "GetAlarmStreamAsync";

                            _log.WriteVerbose("Getting an hour for Alarm Movie: {0} hour start: {1} hour end: {2}",
                                           MovieTitle, request.StartTime, request.EndTime);
                            _wsw.GetAlarmStreamAsync(
                                _cameraID,
                                MiscUtils.UtcForJava(request.StartTime), // Java wants ticks since Jan 1st 1970
                                MiscUtils.UtcForJava(request.EndTime),
                                token
                            );
                        }
                        else if (!string.IsNullOrEmpty(request.Url))
                        {
                            RequestType = "UpdateStreamAsync";

                            _log.WriteVerbose(
                                "Updating Movie: {0} url: {1} " +
                                "\r\n endOfSegment: {2} endOfUpdate: {3}",
                                MovieTitle, request.Url,
                                request.StartTime.ToString(PRECISE_TIME_FORMAT),
                                request.EndTime.ToString(PRECISE_TIME_FORMAT)
                            );
                            _wsw.UpdateStreamAsync(
                                _cameraID,
                                request.Url,
                                MiscUtils.UtcForJava(request.EndTime),
                                token
                            );
                        }
                        else
                        {
                            RequestType = "GetHistoricalStreamAsync";

                            _log.WriteVerbose("Getting an hour for Movie: {0} hour start: {1} hour end: {2}",
                                           MovieTitle, request.StartTime, request.EndTime);
                            _wsw.GetHistoricalStreamAsync(
                                _cameraID,
                                MiscUtils.UtcForJava(request.StartTime), // Java wants ticks since Jan 1st 1970
                                MiscUtils.UtcForJava(request.EndTime),
                                token
                            );
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed call is only logged; no retry is scheduled from here.
                        _log.WriteError("Failure in " + RequestType +
                            " Exception: " + e.Message);
                    }
                    return;
                };

                // The call runs later through MiscUtils.DoAfterMilliseconds rather than inside
                // this method.
                MiscUtils.DoAfterMilliseconds(ms, getReels);
            }            
        }

        /// <summary>
        /// An hour after the start, cut one second before the next reel starts and then at the
        /// movie end; example: start 10:30 and next reel at 11:10 give 11:09:59.
        /// </summary>
        private DateTime makeHourEnd(int segmentInd, DateTime hourStart)
        {
            DateTime newHourEnd = hourStart.AddHours(1.0);
            if (segmentInd < _segment.Length - 1)
            {
                DateTime endLimit = _segment[segmentInd + 1].StartTime;
                if (newHourEnd >= endLimit)
                {
                    newHourEnd = endLimit.AddSeconds(-1.0);
                }
            }
            if (newHourEnd > _endTime)
            {
                newHourEnd = _endTime;
            }
            return newHourEnd;
        }

        /// <summary>
        /// A start inside a gap moves one second past its end, and an end inside a gap moves one
        /// second before its start; this can leave start after end, which mayRequestUpdate checks.
        /// </summary>
        private void checkAgainstGaps(MovieRequest request)
        {
            foreach (MovieGap gap in _gaps.Values)
            {
                if (gap.StartTime <= request.StartTime && request.StartTime < gap.EndTime)
                {
                    request.StartTime = gap.EndTime.AddSeconds(1.0);
                }
                if (gap.StartTime <= request.EndTime && request.EndTime < gap.EndTime)
                {
                    request.EndTime = gap.StartTime.AddSeconds(-1.0);
                }
            }
        }

        /// <summary>
        /// Two-pointer merge of two time-sorted reel arrays into one sorted array; returns null
        /// when either input is null.
        /// </summary>
        private Reel[] mergeReels(Reel[] oldArray, Reel[] newArray)
        {
            Reel[] result = null;
            if (oldArray != null && newArray != null)
            {
                List<Reel> reels = new List<Reel>();
                int oi = 0;
                int ni = 0;
                while (oi < oldArray.Length || ni < newArray.Length)
                {
                    if (oi >= oldArray.Length)
                    {
                        reels.Add(newArray[ni++]);
                    }
                    else if (ni >= newArray.Length)
                    {
                        reels.Add(oldArray[oi++]);
                    }
                    else
                    {
                        DateTime oldStart = oldArray[oi].StartTime;
                        DateTime newStart = newArray[ni].StartTime;
                        DateTime oldStop = oldArray[oi].EndTime;
                        DateTime newStop = newArray[ni].EndTime;
                        // Disjoint spans: the earlier one is emitted first.
                        if (oldStart < newStart && oldStop <= newStart)
                        {
                            reels.Add(oldArray[oi++]);
                        }
                        else if (newStart < oldStart && newStop <= oldStart)
                        {
                            reels.Add(newArray[ni++]);
                        }
                        else if (newStart <= oldStart && oldStop <= newStop)
                        {
                            oi++;
                        }
                        else if (oldStart <= newStart && newStop <= oldStop)
                        {
                            ni++;
                        }
                        else if (newStart < oldStart)
                        {
                            reels.Add(newArray[ni++]);
                        }
                        else if (oldStart < newStart)
                        {
                            reels.Add(oldArray[oi++]);
                        }
                        else
                        {
                            oi++;
                        }
                    }
                }
                result = reels.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Records empty spans, keyed by their start, that the reply shows inside the requested
        /// range; spans of 1 second or less are ignored.
        /// </summary>
        private void discoverGaps(Reel[] reels, MovieRequest request)
        {
            if (reels != null && request != null)
            {
                // An empty reply makes the whole request one gap.
                if (reels.Length == 0)
                {
                    _gaps[request.StartTime] =
                        new MovieGap(request.StartTime, request.EndTime);
                    return;
                }
                // first check the gap from the requested start time
                TimeSpan headSpan = reels[0].StartTime - request.StartTime;
                // Head gap between the requested start and the first reel.
                if (headSpan.TotalSeconds > 1)
                {
                    _gaps[request.StartTime] =
                        new MovieGap(request.StartTime, reels[0].StartTime);
                }

                for (int i = 0; i < reels.Length; ++i)
                {
                    DateTime start = reels[i].EndTime;
                    // The space after each reel runs to the next reel's start, or for the last
                    // reel to the request end.
                    DateTime end = i + 1 >= reels.Length ? request.EndTime : reels[i + 1].StartTime;
                    TimeSpan span = end - start;
                    if (span.TotalSeconds > 1 && reels.Length > 0)
                    {
                        // do not want to make a hassle cutting reels into pieces
                        // also take the gap only if there is another reel later
                        DateTime lastReelStart = reels[reels.Length - 1].StartTime;
                        // Only spaces followed by a reel starting more than 1 second later are
                        // kept, so the tail after the last reel is never recorded;
                        // areWeInProvenGap covers it with _latestRequestedEndTime.
                        if ((lastReelStart - start).TotalSeconds > 1)
                        {
                            // The span is then clipped to the request: kept whole if inside,
                            // replaced by the request if it covers it, or cut at the request's
                            // start or end when it overhangs one side.
                            if (request.StartTime <= start && start <= request.EndTime &&
                                request.StartTime <= end && end <= request.EndTime)
                            {
                                _gaps[start] = new MovieGap(start, end);
                            }
                            // external limits are wider
                            else if (start <= request.StartTime && request.EndTime <= end)
                            {
                                _gaps[request.StartTime] = new MovieGap(request.StartTime, request.EndTime);
                            }
                            // external limits assume right
                            else if (start <= request.StartTime && end <= request.EndTime)
                            {
                                _gaps[request.StartTime] = new MovieGap(request.StartTime, end);
                            }
                            // internal limits sit on the left
                            else if (request.StartTime <= start && request.EndTime <= end)
                            {
                                _gaps[start] = new MovieGap(start, request.EndTime);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Normalizes an incoming reel batch and installs it; called from on_PlaylistsReady with
        /// the request the reply answers.
        /// </summary>
        protected void receiveReels(Reel[] reels, MovieRequest request)
        {
            // Urls are registered with StreamManager before any reel is weeded out.
            useReels(reels);
            roundReelTimeDown(reels);
            reels = weedOutReels(reels);
            logReels("received reels", reels);

            // Keeps the furthest end ever requested, which bounds the proven tail gap.
            if (request.EndTime > _latestRequestedEndTime)
            {
                _latestRequestedEndTime = request.EndTime;
            }

            if (_segment == null)
            {
                _segment = reels;
                // On the first batch, reels ending before StartTime are dropped and StartTime is
                // advanced to the first reel before gaps are computed from the corrected start.
                mayThrowAwayExtraReels();
                mayCorrectStartTime();
                MovieRequest wholeRequest = new MovieRequest(StartTime, request.EndTime);
                discoverGaps(_segment, wholeRequest);
                _weAreInSegment = locateSegment(_currentTime);
                // The first batch fires loaded and then a quiet update.
                fireEventMovieLoaded();

                // initial signal that news is here 
                fireEventMovieUpdated(true);
            }
            else
            {
                // Later batches are merged, gaps are rediscovered for the request's range, and the
                // update is fired with the request's quietness.
                _segment = mergeReels(_segment, reels);
                discoverGaps(_segment, request);
                _weAreInSegment = locateSegment(_currentTime);
                fireEventMovieUpdated(request.IsQuietUpdate);
            }

            if (request != null)
            {
                // Frees the pending slot: the reel url for updates, or the empty string for new
                // hours.
                _outstandingRequests.Remove(request.Url);
                _log.WriteDebug("Remain _outstandingRequests: {0}", _outstandingRequests.Count);
            }
            logReels("current reels of movie", _segment);
        }

        /// <summary>
        /// Reels are compared at whole-second precision everywhere else, so both ends are truncated
        /// on arrival.
        /// </summary>
        protected void roundReelTimeDown(Reel[] reels)
        {
            if (reels != null)
            {
                foreach (Reel reel in reels)
                {
                    reel.StartTime = roundTimeDown(reel.StartTime);
                    reel.EndTime = roundTimeDown(reel.EndTime);
                }
            }
        }
                
        /// <summary>
        /// Drops the sub-second part and keeps the DateTimeKind; for example 10:15:07.850 becomes
        /// 10:15:07.
        /// </summary>
        protected DateTime roundTimeDown(DateTime time)
        {
            time = new DateTime(time.Year, time.Month, time.Day,
                time.Hour, time.Minute, time.Second, time.Kind);
            return time;
        }

        /// <summary>
        /// Keeps only reels longer than MIN_GAP_SECONDS that are not contained in an immediate
        /// neighbour; a single-reel array is returned as is, and the original array is returned
        /// when nothing is dropped. Example: 10:00-10:30 followed by 10:05-10:10 drops the second.
        /// </summary>
        protected Reel[] weedOutReels(Reel[] reels)
        {
            if (reels != null && reels.Length > 1)
            {
                // contained reels may cause wrong computing movie size
                // in geometry and in corresoding UI dependent geometry -dependent stuff
                List<Reel> keptReels = new List<Reel>();
                for (int i = 0; i < reels.Length; ++i)
                {
                    if ((reels[i].EndTime - reels[i].StartTime).TotalSeconds > MIN_GAP_SECONDS)
                    {
                        bool isContained = false;
                        if (i < reels.Length - 1)
                        {
                            isContained |=
                                (reels[i + 1].StartTime <= reels[i].StartTime &&
                                 reels[i].EndTime <= reels[i + 1].EndTime);
                        }
                        if (i > 0)
                        {
                            isContained |=
                                (reels[i - 1].StartTime <= reels[i].StartTime &&
                                 reels[i].EndTime <= reels[i - 1].EndTime);
                        }
                        if (!isContained)
                        {
                            keptReels.Add(reels[i]);
                        }
                    }
                }

                if (keptReels.Count < reels.Length)
                {
                    reels = keptReels.ToArray();
                }
            }
            return reels;
        }
        /// <summary>
        /// Reels ending before StartTime are assumed to lead the sorted array, so that many reels
        /// are cut from the front.
        /// </summary>
        protected void mayThrowAwayExtraReels()
        {
            if (_segment != null)
            {
                int extraReelCount = 0;
                for (int i = 0; i < _segment.Length; ++i)
                {
                    if (_segment[i].EndTime < StartTime)
                    {
                        extraReelCount++;
                    }
                }
                if (extraReelCount > 0)
                {
                    int newReelsCount = _segment.Length - extraReelCount;
                    // When every reel would be cut, the error is logged and the array is kept
                    // whole.
                    if (newReelsCount <= 0)
                    {
                        _log.WriteError(
                            "mayThrowAwayExtraReels: _segment.Length: " +
                            _segment.Length + " but extraReelCount: " + extraReelCount);
                        return;
                    }
                    Reel[] trimmedReels = new Reel[newReelsCount];
                    Array.Copy(_segment, extraReelCount, trimmedReels, 0, newReelsCount);
                    _segment = trimmedReels;
                    _log.WriteVerbose(
                        "mayThrowAwayExtraReels: _segment.Length now is: {0} " +
                        "after we removed extra {1} reels from the beginning",
                        _segment.Length, extraReelCount);
                }
            }
        }

        /// <summary>
        /// When the first reel starts after StartTime, StartTime moves to it and CameraStartTime
        /// moves by the same amount, so camera-clock properties stay aligned; EndTime is not moved,
        /// so the movie gets shorter. Example: start 10:00:00 and first reel 10:00:12 shift both by
        /// 12 seconds.
        /// </summary>
        protected void mayCorrectStartTime()
        {
            if (_segment != null && _segment.Length > 0)
            {
                if (_segment[0].StartTime > StartTime)
                {
                    TimeSpan advance = _segment[0].StartTime - StartTime;
                    double oldSeconds = advance.TotalSeconds;
                    StartTime = _segment[0].StartTime;
                    CameraStartTime = CameraStartTime.AddSeconds(oldSeconds);
                    _log.WriteVerbose(
                        "Advanced Movie Start Time by {0} seconds to {1} (camera time: {2})",
                        oldSeconds, StartTime, CameraStartTime);
                }
            }
        }

        /// <summary>
        /// Each url is registered with StreamManager once per movie; _urls is used as a set, its
        /// value always 1.
        /// </summary>
        protected virtual void useReels(Reel[] reels)
        {
            if (reels != null)
            {
                foreach (Reel reel in reels)
                {
                    string url = reel.Url;
                    if (!_urls.ContainsKey(url))
                    {
                        _urls[url] = 1;
                        StreamManager.GetInstance().UseUrl(_cameraID, url);
                    }
                }
            }
        }
        /// <summary>
        /// Hands every url this movie registered back to StreamManager in one call; _urls itself is
        /// not cleared.
        /// </summary>
        protected virtual void unuseReels()
        {
            // memory is cheap now
            List<string> reelUrls = new List<string>();
            foreach (string s in _urls.Keys)
            {
                reelUrls.Add(s);
            }
            StreamManager.GetInstance().UnuseCameraUrls(_cameraID, reelUrls);
        }

        /// <summary>
        /// Logs the title and then one line per reel, or a note when the array is null.
        /// </summary>
        private void logReels(string title, Reel[] reels)
        {
            _log.WriteVerbose("{0}: {1}", title, MovieTitle);
            if (reels != null)
            {
                foreach (Reel reel in reels)
                {
                    _log.WriteVerbose("  {0}", reel);
                }
            }
            else
            {
                _log.WriteVerbose("  reel array is null");
            }
        }

        /// <summary>
        /// Draws one rectangle per reel on a horizontal scale where the whole movie spans width,
        /// each as tall as height; returns null when there are no reels or the duration is not
        /// positive.
        /// </summary>
        private Geometry getAllReelsGeometry(double width, double height)
        {
            GeometryGroup result = null;
            if (_segment != null && _segment.Length > 0 && MovieDuration > 0)
            {
                double movieDuration = MovieDuration;
                result = new GeometryGroup();
                result.FillRule = FillRule.Nonzero;
                for (int i = 0; i < _segment.Length; ++i)
                {
                    // by measure units of movie time (what we call reel time)
                    Reel reel = _segment[i];
                    double left = (reel.StartTime - _startTime).TotalSeconds;
                    double duration = (reel.EndTime - reel.StartTime).TotalSeconds;
                    // A reel starting before the movie start is cut at the left edge.
                    if (left < 0.0)
                    {
                        duration += left;
                        left = 0.0;
                    }
                    if (duration > 0.0)
                    {
                        if (i > 0)
                        {
                            double gap = (reel.StartTime - _segment[i - 1].EndTime).TotalSeconds;
                            // A space under MIN_GAP_SECONDS after the previous reel is absorbed by
                            // stretching this reel left, so small gaps do not show.
                            if (gap < MIN_GAP_SECONDS)
                            {
                                left -= gap;
                                duration += gap;
                            }
                        }
                        if (i == _segment.Length - 1)
                        {
                            // Likewise a short leftover after the last reel is absorbed up to the
                            // movie end.
                            double gap = (_endTime - reel.EndTime).TotalSeconds;
                            if (gap < MIN_GAP_SECONDS)
                            {
                                duration += gap;
                            }
                        }

                        // by viewport measure units
                        left = left * width / movieDuration;
                        duration = duration * width / movieDuration;
                        // A reel that scales to zero or less is still drawn 1 unit wide.
                        if (duration <= 0.0)
                        {
                            duration = 1.0;
                        }

                        Rect rect = new Rect(left, 0.0, duration, height);
                        RectangleGeometry rectGeometry = new RectangleGeometry(rect);
                        result.Children.Add(rectGeometry);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Same scaling as getAllReelsGeometry for the current reel alone, without absorbing small
        /// gaps or a minimum width.
        /// </summary>
        private Geometry getCurrentReelGeometry(double width, double height)
        {
            RectangleGeometry result = null;
            if (_segment != null && _segment.Length > 0 && MovieDuration > 0)
            {
                Reel reel = CurrentReel;
                if (reel != null)
                {
                    // by measure units of movie time (what we call reel time)
                    double left = (reel.StartTime - _startTime).TotalSeconds;
                    double duration = (reel.EndTime - reel.StartTime).TotalSeconds;
                    if (left < 0.0)
                    {
                        duration += left;
                        left = 0.0;
                    }
                    if (duration > 0.0)
                    {
                        // by viewport measure units
                        left = left * width / MovieDuration;
                        duration = duration * width / MovieDuration;
                        Rect rect = new Rect(left, 0.0, duration, height);
                        result = new RectangleGeometry(rect);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds unreceived ground left of a known gap: the right end is pulled back to the start
        /// of any known gap containing time, then the latest reel ending at least leftLimit and
        /// more than MIN_GAP_SECONDS before that right end gives the span. Example: leftLimit
        /// 10:00, time 10:59:59 in gap 10:40-11:00, reel ending 10:00 give 10:00-10:40.
        /// </summary>
        private Reel getUnknowAreaBeforeGap(DateTime leftLimit, DateTime time)
        {
            Reel unknownArea = null;

            // to the right end
            DateTime rightEnd = time;

            // -1. widen the gap area if there is another gap to right
            foreach (MovieGap gap in _gaps.Values)
            {
                if (gap.StartTime <= time && time < gap.EndTime)
                {
                    if (gap.StartTime < rightEnd)
                    {
                        rightEnd = gap.StartTime;
                    }
                }
            }

            // 0. check if there is some artificial gap
            //    we must try filling it if there is unknown area on the left
            if (_segment != null && _segment.Length > 0)
            {
                for (int i = _segment.Length - 1; i >= 0; --i)
                {
                    if (_segment[i].EndTime < leftLimit)
                    {
                        break;
                    }
                    if (_segment[i].EndTime < rightEnd)
                    {
                        double gap = (rightEnd - _segment[i].EndTime).TotalSeconds;
                        if (gap > MIN_GAP_SECONDS)
                        {
                            // The reel with an empty url only carries the time span back to the
                            // caller.
                            unknownArea = new Reel(_segment[i].EndTime, rightEnd, "");
                            break;
                        }
                    }
                }
            }
            return unknownArea;
        }

        /// <summary>
        /// Shared handler for historical, alarm and update replies; replies whose token names
        /// another movie are ignored.
        /// </summary>
        private void on_PlaylistsReady(
            ServerPlaylist[] playlists, AsynchTransactionData token, CyvitixError viqError)
        {
            _log.WriteVerbose("Movie.on_PlaylistsReady:  Playlists present: {0}",
                playlists != null);

            if (token.IsCaller(this))
            {
                _log.WriteVerbose("Movie.on_PlaylistsReady:  will fetch the request");
                MovieRequest request = null;
                if (token != null)
                {
                    request = token.Parameter as MovieRequest;
                }

                if (playlists == null)
                {
                    // A server error on a movie with no reels yet marks it empty and fires loaded
                    // so the LoadFirstHour client is not left waiting.
                    if (viqError != null)
                    {
                        _log.WriteError("Movie {0} {1}", MovieTitle, viqError.FullErrorDescription);

                        // in case of non empty movie, we simply remain silent 
                        if (_segment == null)
                        {
                            _isEmpty = true;
                            fireEventMovieLoaded();
                        }
                    }
                }
                else if (playlists.Length <= 0)
                {
                    _log.WriteWarning("Playlists are not ready yet");
                    if (request != null)
                    {
                        // An empty playlist array is retried while attempts remain; after the last
                        // one a movie with no reels is marked empty and both events fire.
                        if (request.Trial < MAX_TRIALS_GETTING_PLAYLISTS)
                        {
                            tryRequest(request);
                        }
                        else if (_segment == null)
                        {
                            _isEmpty = true;
                            fireEventMovieLoaded();
                            fireEventMovieUpdated(true);
                        }
                    }
                }
                else
                {
                    if (request != null)
                    {
                        Reel[] newReels = Reel.ArrayFromServerPlaylists(playlists);
                        // Only quiet updates record the local time of a good reply, which
                        // mayRequestUpdate uses to throttle that url.
                        if (request.IsQuietUpdate)
                        {
                            _historyOfGoodUpdates[request.Url] = DateTime.Now;
                        }

                        receiveReels(newReels, request);
                    }
                    else
                    {
                        _log.WriteError("on_PlaylistsReady: Movie Request is null");
                    }
                }
            }
        }


        /// ------- movie start / end time management ------------------------------
        protected ServerViqID _cameraID;
        /// <summary>
        /// Clock of the recording camera matching _startTime, kept in step by mayCorrectStartTime.
        /// </summary>
        protected DateTime _cameraStartTime;


        // camera
        protected DateTime _startTime;
        protected DateTime _endTime;
        protected DateTime _currentTime;
        // contigous reels reresenting uninterrupted video recording
        protected Reel[] _segment;
        /// <summary>
        /// Index into _segment of the reel used for playback; locateSegment, SkipToNextGoodReel and
        /// ImposeReel move it.
        /// </summary>
        protected int _currentSegmentInd;
        protected bool _isAlarm;
        protected bool _isOpenEnded;
        protected bool _weAreInSegment;
        protected bool _weAreInGap;
        protected bool _weWereInGap;
        protected bool _waitForUpdate;

        // not enough data curently present
        protected Dictionary<string, int> _urls = new Dictionary<string, int>();
        /// <summary>
        /// Known empty spans keyed by gap start; a gap with the same start replaces the earlier
        /// one.
        /// </summary>
        protected Dictionary<DateTime, MovieGap> _gaps = new Dictionary<DateTime, MovieGap>();
        /// <summary>
        /// Pending requests keyed by reel url for updates and by the empty string for new hours,
        /// limiting each key to one request in flight.
        /// </summary>
        protected Dictionary<string, MovieRequest> _outstandingRequests =
            new Dictionary<string, MovieRequest>();
        /// <summary>
        /// Local time of the last good quiet update per reel url.
        /// </summary>
        protected Dictionary<string, DateTime> _historyOfGoodUpdates = new Dictionary<string, DateTime>();
        protected bool _theEnd;
        protected bool _isNetworkMovie;
        protected int _subscriberCount;
        /// <summary>
        /// Furthest end of any request that has been answered.
        /// </summary>
        protected DateTime _latestRequestedEndTime;
        /// <summary>
        /// EndTime at the last open-ended extension request, used for its 2-second throttle.
        /// </summary>
        protected DateTime _lastExtended;
        protected bool _isForcingUpdate;
        protected bool _isEmpty;
        /// <summary>
        /// Playback rate; the sign gives direction, with negative meaning rewind, and the magnitude
        /// scales ClockSecondsTillEdgeOfReel.
        /// </summary>
        protected float _speedScale = 1.0f;
        protected ClipHeaderInfo _clipInfo;

        // background data retrieving mechanism
        protected WebServiceWrapper _wsw = WebServiceWrapper.GetInstance();
        protected Logger _log = Logger.GetInstance();

        // subscribed for the loadind completion of the first hour
        protected event GenericEventHandler<Movie> eventMovieLoaded;
        // subscribed for the updating of the current hour
        protected event GenericEventHandler<Movie, bool> eventMovieUpdated;

        /// ------- class constants ---------------------------------- 
        // the STOP point on the right end is 2 minutes distant from IMPOS records mechanism 
        public const int RED_ZONE_SECONDS = 120;
        /// <summary>
        /// Besides RED_ZONE_SECONDS, the constants read here are MAX_TRIALS_GETTING_PLAYLISTS,
        /// MILLISECONDS_BETWEEN_RETRIES, MIN_GAP_SECONDS and the two update intervals.
        /// </summary>
        public const int INFRA_RED_ZONE_SECONDS = 30;
        public const int NORMAL_CLIP_DURATION_SECONDS = 9;
        public const int UNENDED_ALARM_DURATION_SECONDS = 300;
        public const int MAX_TRIALS_GETTING_PLAYLISTS = 3;
        public const int MILLISECONDS_BETWEEN_RETRIES = 2000;
        /// <summary>
        /// Shortest span, in seconds, treated as a real gap in gap checks, reel weeding and
        /// drawing.
        /// </summary>
        public const int MIN_GAP_SECONDS = 2;
        public const int MIN_SEC_BETWEEN_UPDATES = 10;
        public const int MIN_SEC_BETWEEN_OPENENDED_UPDATES = 2;
        public const string PRECISE_TIME_FORMAT = "M/d/yy HH:mm:ss.fff";

        /// -- utility ----------------------------
        public class MovieRequest
        {
            /// <summary>
            /// Empty for window requests; a reel url makes tryRequest send an update of that reel.
            /// </summary>
            public string Url = "";
            public DateTime StartTime;
            public DateTime EndTime;
            public bool IsQuietUpdate;
            public bool IsAlarm;
            /// <summary>
            /// Number of attempts tryRequest has made with this request object.
            /// </summary>
            public int Trial;
            public MovieRequest(DateTime startTime, DateTime endTime)
            {
                StartTime = startTime;
                EndTime = endTime;
            }

            public MovieRequest(string url, DateTime startTime, DateTime endTime)
            {
                Url = url;
                StartTime = startTime;
                EndTime = endTime;
            }
        }

        /// <summary>
        /// An empty span of the movie, start included and end excluded in the membership checks.
        /// </summary>
        public class MovieGap
        {
            public DateTime StartTime;

            public DateTime EndTime;

            public MovieGap(DateTime startTime, DateTime endTime)
            {
                StartTime = startTime;
                EndTime = endTime;
            }
        }
    }
}
