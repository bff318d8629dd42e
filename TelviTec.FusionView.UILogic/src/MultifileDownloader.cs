/*
 * Downloads a multipart HTTP response and saves each part as a file in a target folder. DoDownload
 * reads the stream in 4 KB chunks. processBuffer splits each chunk on '\n' and carries a partial
 * line over to the next chunk. processCompletedLines treats the first line as the boundary and
 * collects the lines between boundaries. At each boundary, tryShipFile checks the part's two
 * header lines, takes the file name from the second, and hands the body to saveFile, which writes
 * it only if the path stays inside the target folder. Counts of saved and failed parts, plus the
 * last error text, are reported through EventMultiFileDownloadCompleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    public class MultifileDownloader
    {
        private Logger _log = Logger.GetInstance();

        private string _url;
        private string _targetFolder;
        private int _timeout;

        private byte[] _boundary;
        private byte[] _endingLine;
        private byte[] _newLine = { (byte)'\n' };
        private byte[] _dashDash = Util.GetBytes("--");

        /// <summary>
        /// _lineQueue holds complete lines not yet classified. _fileLines holds the current part's
        /// lines, from its header lines up to just before the next boundary.
        /// </summary>
        private List<byte[]> _lineQueue = new List<byte[]>();
        private List<byte[]> _fileLines = new List<byte[]>();

        /// <summary>
        /// Last error text. badNews and the exception handler overwrite it, so only the most recent
        /// failure is reported; empty means no error was recorded.
        /// </summary>
        private string _message = "";
        private int _succeeded;
        private int _failed;

        public event GenericEventHandler<string> EventCameraFileDownloading;
        public event GenericEventHandler<string, int, int> EventMultiFileDownloadCompleted;

        public MultifileDownloader(string url, string targetFolder, int timeout)
        {
            _url = url;
            _targetFolder = targetFolder;
            _timeout = timeout;
        }

        public void DoDownload()
        {
            if (_url == null || _url == "")
            {
                _log.WriteError("MultiFileDownload: URL is empty or null.");
                // The completion event still fires on this early exit, with zero counts, so
                // listeners hear of the finished call.
                EventsHelper.Fire(EventMultiFileDownloadCompleted,
                    UIText.Format("ErrInvalidParameter", "DownloadFile:URL"), 0, 0);
                return;
            }

            byte[] buffer = new byte[4096];
            byte[] incompleteLine = null;
            // Clears state from any earlier call, so the first line of this stream becomes the
            // boundary and the counts start at zero.
            reset();

            HttpWebRequest request = UIHttp.MakeWebRequestForDownload(_url, _timeout, true, true, "*/*");
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    int numRead = 0;
                    do
                    {
                        numRead = stream.Read(buffer, 0, buffer.Length);
                        if (numRead > 0)
                            incompleteLine = processBuffer(incompleteLine, buffer, numRead);
                    }
                    while (numRead > 0);
                }
                // A last line with no trailing '\n' is still queued, so a part that ends the
                // stream is not lost.
                if (incompleteLine != null)
                    _lineQueue.Add(incompleteLine);
                // The queued tail must be classified before shipping, because tryShipFile only
                // looks at _fileLines.
                processCompletedLines();
                tryShipFile(); // Ship the last file.
            }
            catch (Exception e)
            {
                // Parts saved before the exception keep their counts, and the exception text
                // replaces any earlier message.
                _message = e.Message;
                _log.WriteError("MultiFileDownload: URL: {0}, Exception: {1}.", _url, _message);
            }
            if (_message == null)
                _message = "";

            _log.WriteVerbose("MultiFileDownloadCompleted: {0} --- '{1}', succeeded: {2}, failed: {3}",
                _url, _message, _succeeded, _failed);

            EventsHelper.Fire(EventMultiFileDownloadCompleted, _message, _succeeded, _failed);
        }

        private void reset()
        {
            _fileLines.Clear();
            _lineQueue.Clear();
            _failed = _succeeded = 0;
            _boundary = null;  // reset the separator; it could have been changed/updated.
            _endingLine = null;
        }

        /// <summary>
        /// Break the given data into multiple lines.  The array is expected to be have a length
        /// of 4K, but we do the extra work just to make sure it doesn't have extra data in it.
        /// </summary>
        private byte[] processBuffer(byte[] incompleteLine, byte[] buffer, int count)
        {
            byte[] justData = buffer;
            if (count < buffer.Length)
                justData = Util.Subarray(buffer, 0, count);

            byte[] incompleteLineRemains;
            // Example: incompleteLine "x" and data "ab\ncd" give the list ["ab"] with remains
            // "cd". The merge below makes the first line "xab", and "cd" is returned for the next
            // chunk. With no '\n' in the data, the list is empty and the remains are appended to
            // incompleteLine instead.
            List<byte[]> list = Util.SplitByteArray(justData, _newLine, out incompleteLineRemains);
            if (incompleteLine != null)
            {
                if (list.Count > 0)
                {
                    list[0] = Util.AppendBytes(incompleteLine, list[0]);
                    incompleteLine = null;
                }
                else if (incompleteLineRemains != null)
                {
                    incompleteLine = Util.AppendBytes(incompleteLine, incompleteLineRemains);
                    incompleteLineRemains = null;
                }
            }
            if (incompleteLineRemains != null)
                incompleteLine = incompleteLineRemains;

            if (list.Count > 0)
            {
                _lineQueue.AddRange(list);
                processCompletedLines();
            }
            return incompleteLine;
        }

        private void processCompletedLines()
        {
            while (_lineQueue.Count > 0)
            {
                byte[] line = _lineQueue[0];
                _lineQueue.RemoveAt(0);

                // We don't even know the separator yet, so it should be at start of the stream.
                if (_boundary == null)
                {
                    _boundary = line;
                    // The closing line is the boundary followed by "--", and either form ends the
                    // current part.
                    _endingLine = Util.AppendBytes(_boundary, _dashDash);
                }
                // End of one file we've just downloaded.
                else if (Util.ByteArraysAreEqual(line, _boundary) || Util.ByteArraysAreEqual(line, _endingLine))
                    tryShipFile();
                else
                    _fileLines.Add(line);
            }
        }

        private void tryShipFile()
        {
            // Parts with fewer than three lines are dropped without counting as failed. The first
            // two lines must be the headers; the third is removed along with them and is not
            // checked.
            if (_fileLines.Count >= 3)
            {
                string s1 = Util.Utf8BytesToString(_fileLines[0]);
                string s2 = Util.Utf8BytesToString(_fileLines[1]);

                if (!s1.StartsWith("Content-type:") || !s2.StartsWith("Content-Disposition:"))
                {
                    badNews("Possible corruption during transmission over the network");
                    _failed++;
                }
                else
                {
                    Util.Rip(ref s2, "filename="); // Can ripping out filename= fail?  Sure - if the CGI script is changed.
                    string pureFile = s2;
                    // Drops the two header lines and the line after them, leaving only the body in
                    // _fileLines.
                    _fileLines.RemoveRange(0, 3);

                    EventsHelper.Fire(EventCameraFileDownloading, pureFile);
                    saveFile(pureFile, _fileLines);
                }
            }
            // Cleared in every case, including after a rejected part, so the next part starts
            // empty.
            _fileLines.Clear();
        }

        private void saveFile(string pureFile, List<byte[]> lines)
        {
            try
            {
                string path = Path.Combine(_targetFolder, pureFile);
                // Example: target folder C:\out and name ..\x.jpg combine to C:\x.jpg, which fails
                // the check and counts as a failure without writing anything.
                if (!isInsideTargetFolder(path))
                {
                    badNews("Invalid file name '" + pureFile + "'");
                    _failed++;
                    return;
                }
                // FileMode.Create overwrites an existing file with the same name.
                using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create)))
                {
                    // Each line is written followed by '\n', so the saved file ends with a newline
                    // even if the part's last line had none.
                    foreach (var bytes in lines)
                    {
                        // We could have written to the image file incrementally, but it doesn't matter at all, in the current settings.
                        writer.Write(bytes);
                        writer.Write(_newLine); // Put back the newline, which was stripped off in code above.
                    }
                    writer.Close();
                }
                _succeeded++;
            }
            catch (Exception e)
            {
                badNews("Failure during writing a file '" + pureFile + "' Exception: " + e.Message);
                _failed++;
            }
        }

        private bool isInsideTargetFolder(string path)
        {
            // An empty target folder falls back to the current directory. The trailing separator
            // keeps a sibling such as C:\output2 from matching C:\output, and the comparison
            // ignores case.
            string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(_targetFolder) ? "." : _targetFolder);
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFolder += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        private void badNews(string message)
        {
            _message = message;
            _log.WriteError(_message);
        }
    }
}
