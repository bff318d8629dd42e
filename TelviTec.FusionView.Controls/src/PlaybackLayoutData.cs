using System;
using System.IO;
using System.Windows;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// The playback panel's layout as the user last left it (docked or floating, sizes, window
    /// places, live video beside the playback), kept in the config folder between sessions.
    /// </summary>
    public class PlaybackLayoutData
    {
        private const string FILE_NAME = "PlaybackLayout.xml";

        private static PlaybackLayoutData _instance;

        public bool IsDocked = true;
        public bool ShowLiveVideo;
        public double ColumnWidthRatio = 1;
        public Size DockableSize = new Size(800, 350);
        public Size PlaybackSize = new Size(640, 480);
        public Point DockableWindowLocation;
        public Point PlaybackWindowLocation;

        /// <summary>
        /// The saved layout, read once; the defaults when none was saved or it can't be read.
        /// </summary>
        public static PlaybackLayoutData GetInstance()
        {
            if (_instance == null)
            {
                string file = getFile();
                try
                {
                    if (File.Exists(file))
                    {
                        _instance = ObjectSerializer<PlaybackLayoutData>.DeSerialize(file);
                    }
                }
                catch (Exception ex)
                {
                    Logger.GetInstance().WriteError("PlaybackLayoutData: cannot read {0}: {1}", file, ex.Message);
                }
                if (_instance == null)
                {
                    _instance = new PlaybackLayoutData();
                }
            }
            return _instance;
        }

        public static void Save()
        {
            string file = getFile();
            try
            {
                ObjectSerializer<PlaybackLayoutData>.Serialize(GetInstance(), file);
            }
            catch (Exception ex)
            {
                Logger.GetInstance().WriteError("PlaybackLayoutData: cannot write {0}: {1}", file, ex.Message);
            }
        }

        private static string getFile()
        {
            return Path.Combine(Config.GetInstance().GetConfigFolder(), FILE_NAME);
        }
    }
}
