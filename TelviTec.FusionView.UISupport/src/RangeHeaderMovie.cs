using System;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UISupport
{
    /// <summary>
    /// The Movie MovieFactory makes for a channel camera (one whose ID has a channelId); it plays
    /// the reels as Movie does.
    /// </summary>
    public class RangeHeaderMovie : Movie
    {
        public RangeHeaderMovie(ServerViqID cameraID, DateTime cameraStartTime, DateTime start, DateTime end, bool isAlarm)
            : base(cameraID, cameraStartTime, start, end, isAlarm)
        {
        }
    }
}
