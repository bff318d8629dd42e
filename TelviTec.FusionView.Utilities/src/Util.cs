using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// Small helpers for text, numbers, bytes, files, XML and threads, free of WPF so that the
    /// WinForms tool and the libraries can use them too.
    /// </summary>
    public static class Util
    {
        public static readonly CultureInfo NeutralCulture = CultureInfo.InvariantCulture;

        // Characters Windows refuses in a file name.
        private const string FORBIDDEN_IN_FILE_NAME = "\\/:*?\"<>|";

        #region Threads

        /// <summary>
        /// Managed id of the GUI thread; the main window sets it before creating any control.
        /// </summary>
        public static int GuiThreadID;

        public static bool IsInGuiThread
        {
            get { return Thread.CurrentThread.ManagedThreadId == GuiThreadID; }
        }

        /// <summary>
        /// True when called from another thread than the one of EventsHelper.UIDispatcher.
        /// </summary>
        public static bool IsInvokeRequired
        {
            get { return EventsHelper.UIDispatcher != null && !EventsHelper.UIDispatcher.CheckAccess(); }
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

        /// <summary>
        /// Name of the method that called the caller of this one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCallingFunctionName()
        {
            StackFrame frame = new StackFrame(2, false);
            MethodBase method = frame.GetMethod();
            return method == null ? "" : method.Name;
        }

        /// <summary>
        /// Does nothing: marks a value as used.
        /// </summary>
        public static void Touch(object o)
        {
        }

        #endregion

        #region Text

        /// <summary>
        /// Never null: null gives "".
        /// </summary>
        public static string Good(this string text)
        {
            return text ?? "";
        }

        /// <summary>
        /// Neutral-culture integer; 0 when the text is no integer.
        /// </summary>
        public static int ParseIntNeutral(this string text)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, NeutralCulture, out value) ? value : 0;
        }

        /// <summary>
        /// Neutral-culture number; NaN when the text is no number.
        /// </summary>
        public static double ParseDoubleNeutral(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, NeutralCulture, out value) ? value : double.NaN;
        }

        /// <summary>
        /// Returns the text before the first separator and leaves the text after it in text.
        /// Without the separator it returns the whole text and leaves "".
        /// </summary>
        public static string Rip(ref string text, string separator)
        {
            int pos = text.IndexOf(separator, StringComparison.Ordinal);
            if (pos < 0)
            {
                string all = text;
                text = "";
                return all;
            }
            string head = text.Substring(0, pos);
            text = text.Substring(pos + separator.Length);
            return head;
        }

        /// <summary>
        /// Like Rip, but without the separator it returns "" and leaves text as it was.
        /// </summary>
        public static string RipIfAny(ref string text, string separator)
        {
            return text.Contains(separator) ? Rip(ref text, separator) : "";
        }

        /// <summary>
        /// Returns the text after the last separator and leaves the text before it in text.
        /// Without the separator it returns the whole text and leaves "".
        /// </summary>
        public static string RipTail(ref string text, string separator)
        {
            int pos = text.LastIndexOf(separator, StringComparison.Ordinal);
            if (pos < 0)
            {
                string all = text;
                text = "";
                return all;
            }
            string tail = text.Substring(pos + separator.Length);
            text = text.Substring(0, pos);
            return tail;
        }

        /// <summary>
        /// Like RipTail, but without the separator it returns "" and leaves text as it was.
        /// </summary>
        public static string RipTailIfAny(ref string text, string separator)
        {
            return text.Contains(separator) ? RipTail(ref text, separator) : "";
        }

        /// <summary>
        /// Returns the first word, up to white space, and leaves the rest without its leading
        /// white space.
        /// </summary>
        public static string RipWord(ref string text)
        {
            text = text.TrimStart();
            int pos = 0;
            while (pos < text.Length && !char.IsWhiteSpace(text[pos]))
                pos++;
            string word = text.Substring(0, pos);
            text = text.Substring(pos).TrimStart();
            return word;
        }

        /// <summary>
        /// Returns the next comma-separated field; a field in double quotes may hold commas and
        /// comes back without its quotes. The comma after the field is consumed too.
        /// </summary>
        public static string RipQuotedString(ref string text)
        {
            string trimmed = text.TrimStart();
            if (!trimmed.StartsWith("\""))
                return Rip(ref text, ",");
            int end = trimmed.IndexOf('"', 1);
            if (end < 0)
            {
                text = "";
                return trimmed.Substring(1);
            }
            string quoted = trimmed.Substring(1, end - 1);
            text = trimmed.Substring(end + 1);
            RipIfAny(ref text, ",");
            return quoted;
        }

        /// <summary>
        /// True when every character of text is in allowedChars (null or "" allows all) and none
        /// is in forbiddenChars (null or "" forbids none).
        /// </summary>
        public static bool ValidateString(string text, string allowedChars, string forbiddenChars)
        {
            foreach (char c in text)
            {
                if (!string.IsNullOrEmpty(allowedChars) && allowedChars.IndexOf(c) < 0)
                    return false;
                if (!string.IsNullOrEmpty(forbiddenChars) && forbiddenChars.IndexOf(c) >= 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True for a non-empty path whose names hold no character Windows forbids; a drive
        /// letter's colon ("c:") is allowed.
        /// </summary>
        public static bool ValidateFileName(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;
            string rest = path.Length >= 2 && path[1] == ':' && char.IsLetter(path[0]) ? path.Substring(2) : path;
            foreach (char c in rest)
                if (c < ' ' || "*?\"<>|:".IndexOf(c) >= 0)
                    return false;
            return true;
        }

        public static string GetRidOfCharactersForbiddenInFileName(string name)
        {
            StringBuilder text = new StringBuilder();
            foreach (char c in name)
                if (c >= ' ' && FORBIDDEN_IN_FILE_NAME.IndexOf(c) < 0)
                    text.Append(c);
            return text.ToString();
        }

        /// <summary>
        /// Reads a time written in neutral culture, such as "2024/05/31 13:45:00". With isUtc the
        /// text is taken as UTC and the result has Kind Utc.
        /// </summary>
        public static DateTime GetTimeFromString(string text, bool isUtc = false)
        {
            if (isUtc)
                return DateTime.Parse(text, NeutralCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            return DateTime.Parse(text, NeutralCulture);
        }

        /// <summary>
        /// ISO 8601 in UTC, such as "2024-05-31T13:45:00Z"; a local time is converted first.
        /// </summary>
        public static string DateTimeToISOString(DateTime time)
        {
            if (time.Kind == DateTimeKind.Local)
                time = time.ToUniversalTime();
            return time.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'", NeutralCulture);
        }

        #endregion

        #region Network

        /// <summary>
        /// Spreads each octet of an IPv4 address to three digits ("10.0.0.2" gives
        /// "010.000.000.002"), so that the spread forms sort and compare in numeric order.
        /// </summary>
        public static string SpreadIP(string ip)
        {
            string[] parts = (ip ?? "").Trim().Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                int octet;
                if (int.TryParse(parts[i], NumberStyles.None, NeutralCulture, out octet))
                    parts[i] = octet.ToString("000", NeutralCulture);
            }
            return string.Join(".", parts);
        }

        /// <summary>
        /// Drops leading zeros of an IPv4 address's octets ("010.000.000.002" gives "10.0.0.2").
        /// Text that is not four numeric octets comes back trimmed and otherwise unchanged.
        /// </summary>
        public static string NormalizeIpAddress(string ip)
        {
            string text = (ip ?? "").Trim();
            string[] parts = text.Split('.');
            if (parts.Length != 4)
                return text;
            for (int i = 0; i < 4; i++)
            {
                int octet;
                if (!int.TryParse(parts[i], NumberStyles.None, NeutralCulture, out octet))
                    return text;
                parts[i] = octet.ToString(NeutralCulture);
            }
            return string.Join(".", parts);
        }

        public static uint Reendian(uint fullword)
        {
            // Not through MiscUtils: its WPF fields keep it from loading under Mono (002).
            return (fullword >> 24) | ((fullword >> 8) & 0xFF00) | ((fullword << 8) & 0xFF0000) | (fullword << 24);
        }

        /// <summary>
        /// A MAC address as six dash-separated pairs: "001122AABBCC" or "00:11:22:AA:BB:CC" gives
        /// "00-11-22-AA-BB-CC". Letter case is kept; text that is no 12-digit MAC comes back as is.
        /// </summary>
        public static string FormatMac(string mac)
        {
            if (mac == null)
                return "";
            string digits = mac.Trim().Replace("-", "").Replace(":", "");
            if (digits.Length != 12)
                return mac;
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < 12; i += 2)
            {
                if (i > 0)
                    text.Append('-');
                text.Append(digits, i, 2);
            }
            return text.ToString();
        }

        #endregion

        #region Bytes

        public static byte[] GetBytes(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        public static string Utf8BytesToString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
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

        /// <summary>
        /// Hex pairs separated by spaces, 16 a line, for logs.
        /// </summary>
        public static string FormatBytes(byte[] bytes)
        {
            if (bytes == null)
                return "";
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                if (i > 0)
                    text.Append(i % 16 == 0 ? "\r\n" : " ");
                text.Append(bytes[i].ToString("x2"));
            }
            return text.ToString();
        }

        /// <summary>
        /// "0A1b" gives { 0x0A, 0x1B }; white space between pairs is ignored.
        /// </summary>
        public static byte[] GetBytesFromHexString(string hex)
        {
            string digits = hex.Replace(" ", "");
            byte[] bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = byte.Parse(digits.Substring(2 * i, 2), NumberStyles.HexNumber, NeutralCulture);
            return bytes;
        }

        /// <summary>
        /// A new array holding first then second; either may be null or empty.
        /// </summary>
        public static byte[] AppendBytes(byte[] first, byte[] second)
        {
            byte[] result = new byte[(first?.Length ?? 0) + (second?.Length ?? 0)];
            first?.CopyTo(result, 0);
            second?.CopyTo(result, first?.Length ?? 0);
            return result;
        }

        public static byte[] Subarray(byte[] bytes, int start, int length)
        {
            byte[] part = new byte[length];
            Array.Copy(bytes, start, part, 0, length);
            return part;
        }

        /// <summary>
        /// Splits bytes at each separator, which the pieces don't keep. Bytes after the last
        /// separator come back in remains (null when there are none).
        /// </summary>
        public static List<byte[]> SplitByteArray(byte[] bytes, byte[] separator, out byte[] remains)
        {
            List<byte[]> pieces = new List<byte[]>();
            int start = 0;
            for (int i = 0; i + separator.Length <= bytes.Length; i++)
            {
                int j = 0;
                while (j < separator.Length && bytes[i + j] == separator[j])
                    j++;
                if (j < separator.Length)
                    continue;
                pieces.Add(Subarray(bytes, start, i - start));
                i += separator.Length - 1;
                start = i + 1;
            }
            remains = start < bytes.Length ? Subarray(bytes, start, bytes.Length - start) : null;
            return pieces;
        }

        public static bool ByteArraysAreEqual(byte[] a, byte[] b)
        {
            return AreArraysEqual(a, b);
        }

        /// <summary>
        /// Same length and equal items; two nulls are equal.
        /// </summary>
        public static bool AreArraysEqual<T>(T[] a, T[] b)
        {
            if (a == b)
                return true;
            if (a == null || b == null || a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (!EqualityComparer<T>.Default.Equals(a[i], b[i]))
                    return false;
            return true;
        }

        #endregion

        #region Files

        public static void CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Deletes the folder with all it holds; a missing folder is no error.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        /// <summary>
        /// Deletes every file and folder inside path, creating path when missing. Returns "" on
        /// success, else the error text.
        /// </summary>
        public static string ClearDirectory(string path)
        {
            try
            {
                CreateDirectory(path);
                DirectoryInfo folder = new DirectoryInfo(path);
                foreach (FileInfo file in folder.GetFiles())
                    file.Delete();
                foreach (DirectoryInfo sub in folder.GetDirectories())
                    sub.Delete(true);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Writes text as UTF-8 (with byte order mark), replacing the file.
        /// </summary>
        public static void StoreTextFile(string fileName, string text)
        {
            File.WriteAllText(fileName, text, Encoding.UTF8);
        }

        /// <summary>
        /// Reads a UTF-8 text file; "" when the file does not exist.
        /// </summary>
        public static string LoadTextFile(string fileName)
        {
            return File.Exists(fileName) ? File.ReadAllText(fileName, Encoding.UTF8) : "";
        }

        /// <summary>
        /// Writes text in the system's ANSI code page, replacing the file.
        /// </summary>
        public static void StoreAnsiTextFile(string fileName, string text)
        {
            File.WriteAllText(fileName, text, Encoding.Default);
        }

        public static string LoadAnsiTextFile(string fileName)
        {
            return File.ReadAllText(fileName, Encoding.Default);
        }

        #endregion

        #region XML

        /// <summary>
        /// XmlSerializer text of obj. suppressNamespace leaves out the xsi/xsd namespace
        /// declarations; omitXmlDeclaration leaves out the "&lt;?xml ...?&gt;" line; defaultNamespace
        /// is handed to the serializer.
        /// </summary>
        public static string SerializeObjectToXmlString(object obj, bool suppressNamespace = false, bool omitXmlDeclaration = false, string defaultNamespace = null)
        {
            XmlSerializer serializer = new XmlSerializer(obj.GetType(), defaultNamespace);
            XmlSerializerNamespaces namespaces = null;
            if (suppressNamespace)
            {
                namespaces = new XmlSerializerNamespaces();
                namespaces.Add("", defaultNamespace ?? "");
            }
            StringWriter writer = new StringWriter(NeutralCulture);
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = omitXmlDeclaration };
            using (XmlWriter xml = XmlWriter.Create(writer, settings))
                serializer.Serialize(xml, obj, namespaces);
            return writer.ToString();
        }

        /// <summary>
        /// The object that XmlSerializer reads from xml, or null when it can't (logged unless
        /// logError is false).
        /// </summary>
        public static object DeserializeObjectFromXmlString(string xml, Type type, bool logError = true)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(type);
                using (StringReader reader = new StringReader(xml))
                    return serializer.Deserialize(reader);
            }
            catch (Exception ex)
            {
                if (logError)
                    Logger.GetInstance().WriteError("Problem deserializing {0}: {1} {2}", type.Name, ex.Message,
                        ex.InnerException == null ? "" : ex.InnerException.Message);
                return null;
            }
        }

        #endregion
    }
}
