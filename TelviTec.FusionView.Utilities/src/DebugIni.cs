/*
 * LoadDebugIni sets the public static fields by reflection: the text before a line's first '='
 * names the field, ignoring case, and the text after it is converted by that field's type. Until
 * it runs, and for any field no line names, readers see the initializer's value. When a name
 * appears on several lines, the last one wins.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// Developer switches read from debug.ini beside the executable, one "Name=Value" a line
    /// (';' or '#' starts a comment). A missing file or name leaves the switch at its default.
    /// </summary>
    public static class DebugIni
    {
        public static bool AdHocTest;
        public static bool AllowAllRates;
        public static bool AllowSecondInstance;
        public static bool AnalyticsDebug;
        public static bool AutoLogin;
        public static bool BatchAcknowledgeTBE;
        public static bool DebugAlarm;
        /// <summary>
        /// Starts as NaN and stays so unless debug.ini sets it; any comparison with NaN is false.
        /// </summary>
        public static double DiskSpaceTooLow = double.NaN;
        public static bool DontAutoDiscover;
        public static bool DontLogSystem;
        public static bool DontReboot;
        public static bool DontShowAlarmingCameras;
        public static bool DontShowOtherLiveCameras;
        public static bool EnableConnectOnDemand;
        public static string FakeResolution = "";
        public static bool LimitVisibleCameras;
        public static bool LogDebug;
        public static bool MiniView;
        public static bool NoArchiveClipDownload;
        public static bool NoIncidentNotify;
        public static string Password = "";
        public static bool PreservePlaylists;
        public static bool QuietAssert;
        public static bool SearchFeedback;
        public static bool ShowExtendedCameraInfo;
        public static bool ShowPlayerDebug;
        public static bool ShowPolling;
        public static bool StartInSecondaryScreen;
        public static bool UseAlarmOutputForHealth;
        public static bool UseExtraBitratesForHd;
        public static string Username = "";

        public static void LoadDebugIni()
        {
            string path = Path.Combine(Config.GetExecutableDirectory(), "debug.ini");
            if (!File.Exists(path))
                return;
            foreach (string line in File.ReadAllLines(path))
            {
                string text = line.Trim();
                int equal = text.IndexOf('=');
                // equal <= 0 skips lines with no '=' and lines that begin with it, which would
                // give an empty name; a comment line is skipped even when it holds '='.
                if (equal <= 0 || text.StartsWith(";") || text.StartsWith("#"))
                    continue;
                // With IgnoreCase, "logdebug=1" sets LogDebug; a name that matches no public
                // static field is skipped without notice.
                FieldInfo field = typeof(DebugIni).GetField(text.Substring(0, equal).Trim(),
                    BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (field == null)
                    continue;
                // Only the first '=' splits, so "Password=a=b" stores "a=b".
                string value = text.Substring(equal + 1).Trim();
                // Only "1" or "true" in any case gives true; "0", "yes" or an empty value gives
                // false. A double is read in invariant culture, so "0,5" makes double.Parse throw
                // out of LoadDebugIni, and the lines after it are not read.
                if (field.FieldType == typeof(bool))
                    field.SetValue(null, value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase));
                else if (field.FieldType == typeof(double))
                    field.SetValue(null, double.Parse(value, CultureInfo.InvariantCulture));
                else
                    field.SetValue(null, value);
            }
        }
    }
}
