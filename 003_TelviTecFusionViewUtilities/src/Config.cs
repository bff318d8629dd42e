using System;
using System.IO;
using System.Reflection;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// The program's settings: process-wide flags set at start and shutdown, and the user's
    /// preferences, one instance (GetInstance) that reads and writes them.
    /// </summary>
    public class Config
    {
        public static string GetExecutableDirectory()
        {
            Assembly entry = Assembly.GetEntryAssembly() ?? typeof(Config).Assembly;
            return Path.GetDirectoryName(entry.Location);
        }
    }
}
