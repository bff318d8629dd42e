using System;
using System.Collections.Generic;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// A stretch of continuous recorded video of one camera, from StartTime to EndTime, played
    /// from Url (a server playlist entry or an archived file). A Movie is a row of reels.
    /// </summary>
    public class Reel
    {
        public Reel(DateTime startTime, DateTime endTime, string url)
        {
            StartTime = startTime;
            EndTime = endTime;
            Url = url;
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// One reel per playlist entry that has both times, in the server's order.
        /// </summary>
        public static Reel[] ArrayFromServerPlaylists(ServerPlaylist[] playlists)
        {
            List<Reel> reels = new List<Reel>();
            if (playlists != null)
            {
                foreach (ServerPlaylist playlist in playlists)
                {
                    if (playlist != null && playlist.fileStartTime.HasValue && playlist.endTime.HasValue)
                    {
                        reels.Add(new Reel(playlist.fileStartTime.Value, playlist.endTime.Value, playlist.url));
                    }
                }
            }
            return reels.ToArray();
        }

        public override string ToString()
        {
            return string.Format("{0:G} - {1:G} {2}", StartTime, EndTime, Url);
        }
    }
}
