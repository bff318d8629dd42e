using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Reflection;
using System.Threading;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// Small helpers for text, numbers, bytes, files and threads, free of WPF so that the
    /// WinForms tool and the libraries can use them too.
    /// </summary>
    public static class Util
    {
        public static readonly CultureInfo NeutralCulture = CultureInfo.InvariantCulture;

        /// <summary>
        /// True when called from another thread than the one of EventsHelper.UIDispatcher.
        /// </summary>
        public static bool IsInvokeRequired
        {
            get { return EventsHelper.UIDispatcher != null && !EventsHelper.UIDispatcher.CheckAccess(); }
        }

        public static double ParseDoubleNeutral(string text)
        {
            return double.Parse(text, NumberStyles.Float, NeutralCulture);
        }

        /// <summary>
        /// Lower-case hex digits, two a byte: { 0x0A, 0xFF } gives "0aff".
        /// </summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            StringBuilder text = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                text.Append(b.ToString("x2"));
            return text.ToString();
        }

        public static void CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// The calling methods, one a line, skipping this one; at most depth frames.
        /// </summary>
        public static string GetCallStack(int depth)
        {
            StackTrace trace = new StackTrace(1, false);
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < trace.FrameCount && i < depth; i++)
            {
                MethodBase method = trace.GetFrame(i).GetMethod();
                if (method != null)
                    text.AppendLine(method.DeclaringType + "." + method.Name);
            }
            return text.ToString();
        }
    }
}
