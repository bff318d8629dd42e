/*
 * Turns a list of possibly overlapping time ranges into back-to-back segments, each with a
 * constant count of ranges active across it. The constructor does all the work. It first sums +1
 * at each start and -1 at each end, per timestamp, in a sorted list. It then sweeps those
 * timestamps in order, closing the current segment and opening a new one wherever the running
 * count changes. Intervals exposes the result.
 */
using System;
using System.Collections.Generic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// One segment of the result. NumActiveRules holds from StartTime to EndTime, and EndTime is
    /// filled in when the next change point closes the segment.
    /// </summary>
    public class CameraRulesLoadInterval
    {
        public DateTime StartTime;
        public DateTime EndTime;
        public int NumActiveRules;
    }

    public class CameraRulesLoadIntervals
    {
        private List<CameraRulesLoadInterval> _intervals = new List<CameraRulesLoadInterval>();
        public CameraRulesLoadIntervals(List<UITimeInterval> timeIntervals)
        {
            // Create an array of time intervals, with one entry for each change in concurrent rule activity
            SortedList<DateTime, int> styleChanges = new SortedList<DateTime, int>();

            foreach (UITimeInterval range in timeIntervals)
            {
                // Ranges that share a timestamp add into one entry. A start and an end at the same
                // moment cancel to zero, so that moment is skipped later and no segment boundary
                // appears there.
                if (!styleChanges.ContainsKey(range.StartTime))
                {
                    styleChanges.Add(range.StartTime, 1);
                }
                else
                {
                    styleChanges[range.StartTime] = styleChanges[range.StartTime] + 1;
                }
                if (!styleChanges.ContainsKey(range.EndTime))
                {
                    styleChanges.Add(range.EndTime, -1);
                }
                else
                {
                    styleChanges[range.EndTime] = styleChanges[range.EndTime] - 1;
                }
            }
            CameraRulesLoadInterval interval = null;
            foreach (DateTime time in styleChanges.Keys)
            {
                // Worked example: ranges [1,5] and [3,7] give changes 1:+1, 3:+1, 5:-1, 7:-1. The
                // sweep produces segments [1,3] with 1 rule, [3,5] with 2 and [5,7] with 1. At 7
                // the count reaches 0, so no segment is opened.
                if (styleChanges[time] != 0)
                {
                    // interval is null before the first change and after the count drops to zero.
                    // Times when no range is active therefore produce no segment and leave a gap
                    // between segments.
                    if (interval == null)
                    {
                        Logger.Assert(styleChanges[time] > 0, "Unexpected change in camera load");
                        interval = new CameraRulesLoadInterval();
                        interval.StartTime = time;
                        interval.NumActiveRules = styleChanges[time];
                        _intervals.Add(interval);
                    }
                    else
                    {
                        interval.EndTime = time;
                        int activeRules = interval.NumActiveRules + styleChanges[time];
                        Logger.Assert(activeRules >= 0, "Negative camera load");
                        if (activeRules > 0)
                        {
                            interval = new CameraRulesLoadInterval();
                            interval.StartTime = time;
                            interval.NumActiveRules = activeRules;
                            _intervals.Add(interval);
                        }
                        else
                        {
                            interval = null; //the current interval ends where it already ended, and the next one will start with the next interval
                        }
                    }
                }
            }
        }

        public List<CameraRulesLoadInterval> Intervals { get { return _intervals; } }
    }
}
