/*
 * Stores one camera's placement in a live-video output layout (ID, display name, slot, span) and
 * keeps a static, process-wide list of these placements that is read from and written to the
 * layout file named by the configuration. LoadLiveVideoOutputLayout replaces the list with the
 * file's deserialized contents. RecordLiveVideoOutputLayout adopts a caller's list and writes it
 * at once through SaveLiveVideoOutputLayout. Load returns the stored list instance itself, so a
 * caller's changes to that list are what the next save writes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TelviTec.FusionView
{
    /// <summary>
    /// Marked serializable so that ObjectSerializer can write and read lists of these objects as
    /// the layout file.
    /// </summary>
    [Serializable()]
    public class LiveVideoCameraInfo
    {
        //
        // Data
        //

        static private List<LiveVideoCameraInfo>    _layout           = new List<LiveVideoCameraInfo>();
        /// <summary>
        /// Fetched again on each load and save, so the file path always comes from the current
        /// configuration instance.
        /// </summary>
        static private Utilities.Config             _preferencesConfig;

        static private Utilities.Logger             _log              = Utilities.Logger.GetInstance();


        public String CameraID   = "";
        public String CameraName = "";
        public int      Slot;
        public int      Span;

        //
        // Methods
        //

        // Use the empty constructor to set the attributes directly
        public LiveVideoCameraInfo() {}

        public LiveVideoCameraInfo(String cameraIdString, String cameraName, int slot, int span)
        {
            CameraID = cameraIdString;
            CameraName = cameraName;
            Slot = slot;
            Span = span;
        }

        public static List<LiveVideoCameraInfo> LoadLiveVideoOutputLayout()
        {
            _preferencesConfig = Utilities.Config.GetInstance();
            String filePath = _preferencesConfig.GetLiveVideoLayoutFile();
            // When the file is absent, the current list is kept and returned unchanged.
            if (File.Exists(filePath))
            {
                try
                {
                    _layout = Utilities.ObjectSerializer<List<LiveVideoCameraInfo>>.DeSerialize(filePath);
                }
                catch (Exception e)
                {
                    _log.WriteError("Failed to deserialize {0} .Exception: {1}", filePath, e.Message);
                    // Null here is replaced by an empty list just below, so a corrupt file
                    // produces an empty layout rather than an exception.
                    _layout = null;
                }
            }
            if (_layout == null)
            {
                _layout = new List<LiveVideoCameraInfo>();
            }
            _log.WriteInfo("LOAD VIDEO LAYOUT: Number of cameras: {0}", _layout.Count);
            return _layout;
        }

        public static void SaveLiveVideoOutputLayout()
        {
            // The list is null only after a failed save, which clears it; further saves are
            // skipped until Load or Record puts a list back.
            if (_layout == null)
            {
                return;
            }
            _preferencesConfig = Utilities.Config.GetInstance();
            String filePath = _preferencesConfig.GetLiveVideoLayoutFile();
            try
            {
                Utilities.ObjectSerializer<List<LiveVideoCameraInfo>>.Serialize(_layout, filePath);
            }
            catch (Exception e)
            {
                _log.WriteError("Failed to serialize {0} .Exception: {1}", filePath, e.Message);
                _layout = null;
            }
        }

        public static void RecordLiveVideoOutputLayout(List<LiveVideoCameraInfo> list)
        {
            // A null argument is recorded and saved as an empty layout.
            _layout = list;
            if (_layout == null)
            {
                _layout = new List<LiveVideoCameraInfo>();
            }
            SaveLiveVideoOutputLayout();
        }
    }
}
