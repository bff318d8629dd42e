using System;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UISupport
{
    /// <summary>
    /// A Movie of the video the local archiver stored: its reels are the archive's clip files of
    /// the camera for each requested span (VideoArchiveManager; its event clips when isAlarm is
    /// set, else its continuous video), not the server's playlists. The files are local, so it is
    /// no network movie (no export) and no stream is held on the server for them.
    /// </summary>
    public class ArchivedMovie : Movie
    {
        public ArchivedMovie(ServerViqID cameraID, DateTime cameraStartTime, DateTime start, DateTime end, bool isAlarm)
            : base(cameraID, cameraStartTime, start, end, isAlarm)
        {
            IsNetworkMovie = false;
        }

        /// <summary>
        /// The reels lying in the span, or null when there are none.
        /// </summary>
        protected virtual Reel[] getReels(DateTime start, DateTime end)
        {
            return VideoArchiveManager.GetInstance().GetReelsForTimeInterval(_cameraID.ToStringShort(), _isAlarm, start, end);
        }

        protected override void tryRequest(MovieRequest request)
        {
            // Answered after the caller has positioned the movie, as the server's reply is.
            MiscUtils.DoAfterMilliseconds(1, () =>
            {
                Reel[] reels = getReels(request.StartTime, request.EndTime);
                if ((reels == null || reels.Length == 0) && _segment == null)
                {
                    _isEmpty = true;
                    fireEventMovieLoaded();
                    fireEventMovieUpdated(true);
                    return;
                }
                // No reels in a later span make it a known gap.
                receiveReels(reels ?? new Reel[0], request);
            });
        }

        protected override void useReels(Reel[] reels)
        {
        }

        protected override void unuseReels()
        {
        }
    }
}
