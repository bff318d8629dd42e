using System;
using System.Collections.Generic;
using System.IO;
using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView.UISupport
{
    /// <summary>
    /// A Movie of an exported item: its reels are the item's exported files (the playlist's media
    /// folder), in their order. A file copied from the archive carries its start and length in its
    /// name, one downloaded from the camera its start (it runs till the next file starts, the last
    /// till the item's end); a name with no time starts at the item's start. The movie spans its
    /// reels; camera time is shifted by the item's time zone offset.
    /// </summary>
    public class ExportedItemMovie : ArchivedMovie
    {
        private Reel[] _files;

        public ExportedItemMovie(ExportedItem item)
            : base(item.Entity.GetServerViqID(), DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, false)
        {
            DateTime start = DateTime.MinValue;
            DateTime end = DateTime.MinValue;
            int offset = 0;
            if (item.Entity is RuleViolation)
            {
                RuleViolation evt = (RuleViolation)item.Entity;
                start = evt.Timestamp; end = evt.EndTimestamp; offset = evt.TZOffset;
            }
            else if (item.Entity is SystemEvent)
            {
                SystemEvent evt = (SystemEvent)item.Entity;
                start = evt.Timestamp; end = evt.EndTimestamp; offset = evt.TZOffset;
            }
            else if (item.Entity is NonEvent)
            {
                NonEvent evt = (NonEvent)item.Entity;
                start = evt.Timestamp; end = evt.EndTimestamp; offset = evt.TZOffset;
            }

            _files = fileReels(item.Playlist, start, end);
            if (_files.Length > 0)
            {
                start = _files[0].StartTime;
                end = _files[_files.Length - 1].EndTime;
                // names the camera in the title where the camera isn't known here
                ClipInfo = ClipHeaderInfo.GetClipInfo(_files[0].Url);
            }
            StartTime = start;
            EndTime = end;
            CameraStartTime = start.AddMinutes(offset);
        }

        protected override Reel[] getReels(DateTime start, DateTime end)
        {
            return Array.FindAll(_files, reel => reel.EndTime > start && reel.StartTime < end);
        }

        private static Reel[] fileReels(Playlist playlist, DateTime itemStart, DateTime itemEnd)
        {
            List<Reel> reels = new List<Reel>();
            if (playlist != null && playlist.Items != null)
            {
                foreach (MediaFile file in playlist.Items)
                {
                    if (file == null)
                        continue;
                    // the file is named "<camera>_<name of the file it was copied from>"
                    string name = Path.GetFileName(file.Path);
                    DateTime start;
                    int milliseconds, offset;
                    DateTime end = DateTime.MinValue;
                    if (VideoArchiveManager.TryParseArchiveFileName(name.Substring(name.IndexOf('_') + 1), out start, out milliseconds, out offset))
                    {
                        end = start.AddMilliseconds(milliseconds);
                    }
                    else
                    {
                        start = VideoArchiveManager.TryParseExportFileName(name);
                        if (start == DateTime.MinValue)
                            start = itemStart;
                    }
                    reels.Add(new Reel(start, end, Path.Combine(playlist.MediaPath, file.Path)));
                }
            }
            for (int i = 0; i < reels.Count; ++i)
            {
                if (reels[i].EndTime == DateTime.MinValue)
                {
                    bool nextStartsLater = i + 1 < reels.Count && reels[i + 1].StartTime > reels[i].StartTime;
                    reels[i].EndTime = nextStartsLater ? reels[i + 1].StartTime : itemEnd;
                }
            }
            return reels.ToArray();
        }
    }
}
