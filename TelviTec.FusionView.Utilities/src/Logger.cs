/*
 * Writes numbered, time-stamped log records to a file in a log directory, either through the
 * process-wide Trace listener collection or through a direct StreamWriter, and starts a new file
 * when the current one grows past a size limit. A single shared instance comes from GetInstance,
 * and InitLog must succeed before any record is written, because writeCommon and writeImmediate
 * drop records while _initialized is false. Every public Write method checks its level switch or
 * static category flags, then calls writeImmediate, which flushes, or writeCommon, which does not.
 * Both build the record in prepareMessage, which also checks the file size from time to time. When
 * the file is full, openNextLogFile either keeps the later half of the file or moves to the next
 * number in a cycle kept in a small counter file. The stream, writer and listener fields are
 * shared by these paths and are swapped under lock(this).
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace TelviTec.FusionView.Utilities
{
    #region Log

    /// <summary>
    /// The constructor is protected, so code outside derived types gets the instance through
    /// GetInstance. The virtual header, continuation, level and message builders let a subclass
    /// change the file layout.
    /// </summary>
    public class Logger : IDisposable
    {
        #region Members

        /// <summary>
        /// Chooses the output path: true sends records through Trace.WriteLine to a listener on the
        /// file, and false writes them to _fileWriter. InitLog sets it, and it is read on every
        /// write and flush.
        /// </summary>
        private bool _useTraceToWrite = true;
        /// <summary>
        /// Source file names are padded to this width in each record so that the columns line up.
        /// Longer names are not cut.
        /// </summary>
        const int FILE_NAME_LENGTH = 25;
        public const long KILOBYTE = 1024;
        /// <summary>
        /// Uses a 12-hour clock with milliseconds and an AM/PM marker. It is formatted with the
        /// en-US culture held in _cultureInfo, so the text does not change with the machine's
        /// regional settings.
        /// </summary>
        const string TIME_FORMAT = "MM/dd/yyyy hh:mm:ss.fff tt";
        /// <summary>
        /// Record type markers placed after the thread id. Records of type Any get no marker, and
        /// writeCommon always uses Any, so markers appear only on the writeImmediate path.
        /// </summary>
        const string PREFIX_ERROR = "*** ";
        const string PREFIX_ACTION = "^^^ ";
        const string PREFIX_DEBUG = ".";
        /// <summary>
        /// Extension of the file that stores the last log number used. That file sits beside the
        /// logs and is named from the base file name.
        /// </summary>
        const string LOGCOUNTER_EXTENSION = ".dat";
        protected enum MessageType { Any, Error, Action, Debug };
        /// <summary>
        /// InDebugMode gates WriteDebug, WriteSysDebug and every WriteDebug category method. Each
        /// DoLog flag adds a further gate for one category. All of them are static, so they apply
        /// to every instance and are printed by writeLogLevel.
        /// </summary>
        public static bool InDebugMode = false;
        public static bool DoLogSystem = true;
        public static bool DoLogTree = true;
        public static bool DoLogCamera = true;
        public static bool DoLogVideo = true;
        public static bool DoLogIncident = true;
        public static bool DoLogSearch = true;
        public static bool DoLogRule = true;
        public static bool DoLogPSIA = true;
        /// <summary>
        /// The shared instance. GetInstance creates it, and StopLog disposes and clears it. The
        /// static Fail overloads return without doing anything while it is null.
        /// </summary>
        protected static Logger _log = null;
        private static bool _quietAssert = false;
        /// <summary>
        /// Number of records between checks of the file size on disk. With 50, checkFileSize
        /// returns early for counter values 0 to 49 and checks on the 51st record, then resets the
        /// counter to 0.
        /// </summary>
        private int _checkSizeInterval = 50;
        /// <summary>
        /// Static, so all instances share it. prepareMessage prints it with five digits and wraps
        /// it from 65000 back to 1.
        /// </summary>
        private static int _recordNumber = 1;
        private string _logfileName;
        private string _baseLogFileName;
        /// <summary>
        /// Highest file number in the cycle. readLogFileCounter goes back to 1 once the next number
        /// would pass this value.
        /// </summary>
        private int _maxNumFiles = 50;
        /// <summary>
        /// Size limit in kilobytes. checkFileSize compares it times KILOBYTE with the file length,
        /// so 1350 means 1,382,400 bytes.
        /// </summary>
        private int _maxFileLength = 1350;
        /// <summary>
        /// Created with no name and set to Verbose, so every level check passes until Level is
        /// changed.
        /// </summary>
        protected TraceSwitch _ts;
        /// <summary>
        /// When true, Write, WriteInfo and the other methods go through writeImmediate, which adds
        /// the type marker and flushes after each record. When false, they go through writeCommon,
        /// which leaves flushing to the writer or listener.
        /// </summary>
        private bool _autoFlush = false;
        private int _checkSizeCounter = 0;
        private CultureInfo _cultureInfo = new CultureInfo("en-US");
        private bool _truncateLogWhenFull = false;
        private string _logDirectory;
        private TextWriterTraceListener _fileListener = null;
        private StreamWriter _fileWriter = null;
        private FileStream _fileStream = null;
        private string _logFileFullName;
        /// <summary>
        /// Set only after InitLog has opened the stream and the writer or listener. It is cleared
        /// by Dispose and by a failed rollover, after which records are quietly dropped.
        /// </summary>
        protected bool _initialized = false;
        /// <summary>
        /// Extra lines written after the column header at the start of each file. The logging-level
        /// summary is written only when this list is set.
        /// </summary>
        private List<string> _header = null;
        /// <summary>
        /// Called with the full path of the closed file, but only when rolling to a new numbered
        /// file, not in truncate mode.
        /// </summary>
        private ClosingLogFileDelegate _logFileClosed;
        /// <summary>
        /// ASCII encoding that writes "." for any character it cannot encode, instead of throwing.
        /// It is used only by the StreamWriter that InitLog creates.
        /// </summary>
        private Encoding _loggerEncoding = null;

        /// <summary>
        /// Shows the failure to create the log directory, since there is no log file yet to record
        /// it in.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int MessageBox(int hWnd, 
               String text, String caption, uint type);
        
        #endregion Members
        #region Properties
        public string LogDirectory
        {
            get { return _logDirectory; }
        }

        public string FullLogFileName
        {
            get { return _logFileFullName; }
        }
        
        /// <summary>
        /// The getter reports Off until InitLog succeeds, but the setter changes the switch
        /// directly, so a level set before InitLog is kept.
        /// </summary>
        public TraceLevel Level
        {
            get {
                if (_initialized)
                {
                    return _ts.Level;
                }
                else
                {
                    return TraceLevel.Off;
                }
            }
            set { _ts.Level = value; }
        }

        /// <summary>
        /// Reads the switch whether or not the log is initialized. This is the level text that
        /// writeLogLevel prints.
        /// </summary>
        public string LevelName
        {
            get
            {
                switch (_ts.Level)
                {
                    case TraceLevel.Error:
                        return "Error";
                    case TraceLevel.Info:
                        return "Info";
                    case TraceLevel.Verbose:
                        return "Verbose";
                    case TraceLevel.Warning:
                        return "Warning";
                    default:
                        return "Off";
                }
            }
        }

        public bool AutoFlush
        {
            set {
                lock (this)
                {
                    _autoFlush = value;
                } 
            }
        }

        /// <summary>
        /// If TruncateLogWhenFull == true, just the latest half of data in the log will be
		/// retained when its size reached a user defined max.  If it is false, the event ClosingLogFile is generated
		/// every time we start a new log file, e.g., after the old one is full.
		/// </summary>
        public bool TruncateLogWhenFull
        {
			set
			{
				lock (this)
				{
					_truncateLogWhenFull = value; 
				}
			}
        }

        public int CheckSizeInterval
        {
            set {
                lock (this) {
                    _checkSizeInterval = value;
                }
            }
        }

        /// <summary>
        /// Read each time a file is started, so it must be set before InitLog to appear in the
        /// first file, and a later change shows up at the next rollover.
        /// </summary>
        public List<string> Header
        {
            set
            {
                _header = value;
            }
        }

        /// <summary>
        /// When set, Assert and Fail still write their record but skip Debug.Assert and Debug.Fail.
        /// </summary>
        public static bool QuietAssert
        {
            set { _quietAssert = value; }
        }
        #endregion Properties
        #region Constructor/Destructor
        protected Logger()
        {
            // A null switch name is used, so the level comes only from code through Level.
            _ts = new TraceSwitch(null, null);
            _ts.Level = TraceLevel.Verbose;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~Logger()
        {
            // Dispose closes the file handles and suppresses finalization, so this runs only when
            // Dispose was never called.
            Dispose();
        }
        #endregion Constructor/Destructor
        #region Operation
        /// <summary>
        /// Get an instance of Logger
        /// </summary>
        public static Logger GetInstance()
        {
            // Double-checked locking on the type object: the first test avoids the lock once the
            // instance exists, and the second stops two threads from each creating one.
            if (_log == null)
            {
                lock (typeof(Logger))
                {
                    if (_log == null)
                    {
                        _log = new Logger();
                    }
                }
            }

            return _log;
        }

        /// <summary>
        /// Initialize the log.
        /// </summary>
        public void InitLog(string logDirectory, string logfileName, int maxNumFiles, int maxFileLength, bool useTraceToWrite)
        {
            // Only the first successful call takes effect. Later calls return at once, without
            // changing directory, limits or mode, until Dispose clears _initialized.
            lock (this)
            {
                if (_initialized)
                {
                    return;
                }

                _loggerEncoding = Encoding.GetEncoding("us-ascii",
                    new EncoderReplacementFallback("."),
                    new DecoderReplacementFallback("."));
                _useTraceToWrite = useTraceToWrite;
                _logDirectory = logDirectory;
                _maxNumFiles = maxNumFiles;
                _maxFileLength = maxFileLength;
                // If creating the directory fails, the error is shown in a message box and
                // _logDirectory becomes empty. Path.Combine then gives just the file name, so the
                // log is opened relative to the current directory.
                if (!Directory.Exists(_logDirectory))
                {
                    try
                    {
                        Util.CreateDirectory(_logDirectory);
                    }
                    catch (Exception e)
                    {
                        MessageBox(0, "                                    " +
                            e.Message + "                                 \n" + e.StackTrace, "", 0);
                        _logDirectory = "";
                    }
                }

                // _logDirectory, _baseLogFileName and _maxNumFiles must all be set before
                // readLogFileCounter, because it builds the counter path from them and wraps with
                // the limit.
                _baseLogFileName = Path.GetFileNameWithoutExtension(logfileName);
                // The chosen number is saved at once, so the next start uses the one after it. If
                // the counter file holds 7, the log is "app8.log" and the file now holds 8; if it
                // holds 50 with a limit of 50, the number wraps to 1.
                int nextLogNumber = readLogFileCounter();
                writeLogFileCounter(nextLogNumber);
                string fileCount = nextLogNumber.ToString();
                // GetExtension keeps the leading dot, so "app.log" with number 3 becomes
                // "app3.log".
                string extension = Path.GetExtension(logfileName);
                if (extension == null)
                {
                    extension = "log";
                }
                _logfileName = _baseLogFileName + fileCount + extension;
                // Releases handles left over from an earlier session before the new file is
                // opened.
                if (_fileListener != null)
                {
                    Trace.Listeners.Remove(_fileListener);
                    _fileListener.Close();
                    _fileListener = null;
                }
                if (_fileWriter != null)
                {
                    _fileWriter.Close();
                    _fileWriter = null;
                }
                if (_fileStream != null)
                {
                    _fileStream.Close();
                }
                try
                {
                    _logFileFullName = Path.Combine(_logDirectory, _logfileName);
                    // FileMode.Create overwrites an existing file with the same number, which is
                    // how the cycle of numbers reuses old file names.
                    _fileStream = new FileStream(_logFileFullName, FileMode.Create);
                    if (_useTraceToWrite)
                    {
                        // The listener is added to the global Trace.Listeners, so any
                        // Trace.WriteLine in the process also lands in this file.
                        _fileListener = new TextWriterTraceListener(_fileStream);
                        Trace.Listeners.Add(_fileListener);
                    }
                    else
                    {
                        _fileWriter = new StreamWriter(_fileStream, _loggerEncoding);
                    }
                    // The header is written straight to the FileStream right after the writer or
                    // listener is created. No record has been buffered yet, so the header comes
                    // first in the file.
                    _initialized = true;
                    writeLogHeader(_fileStream);
                }
                catch (Exception e)
                {
                    // On failure the logger stays uninitialized and later records are dropped. The
                    // only trace of the error is this Trace line.
                    Trace.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Flushes and disposes the shared instance, then clears it. After this, IsRunning returns
        /// false and GetInstance creates a new, uninitialized instance that needs InitLog again.
        /// </summary>
        public void StopLog()
        {
            lock (this)
            {
                if (_log != null)
                {
                    Flush();
                    _log.Dispose();
                    _log = null;
                }
            }
        }

        public bool IsRunning()
        {
            // Reports only whether the shared instance exists, not whether InitLog succeeded.
            bool running = false;
            lock (this)
            {
                if (_log != null)
                {
                    running = true;
                }
            }
            return running;
        }

        /// <summary>
        /// Dispose the log instance.
        /// </summary>
        public void Dispose()
        {
            // The listener or writer is closed before the stream, so buffered text reaches the
            // file. IOExceptions are sent to Trace and any other exception is ignored. Later calls
            // do nothing because _initialized is then false.
            lock (this)
            {
                try
                {
                    if (_initialized)
                    {
                        if (_fileListener != null)
                        {
                            Trace.Listeners.Remove(_fileListener);
                            _fileListener.Close();
                        }
                        if (_fileWriter != null)
                        {
                            _fileWriter.Close();
                        }
                        _fileStream.Close();
                        _fileListener = null;
                        _fileWriter = null;
                        _fileStream = null;
                        _initialized = false;
                    }
                }
                catch (IOException e)
                {
                    Trace.WriteLine(e.Message);
                }
                catch
                {
                }
                GC.SuppressFinalize(this);
            }
        }

        public void WriteError(string format, params object[] args)
        {
            // Always uses writeImmediate, so errors get the "*** " marker and are flushed even
            // when AutoFlush is off.
            if (_ts.TraceError)
            {
                writeImmediate(MessageType.Error, format, args);
            }
        }

        /// <summary>
        /// Flush.
        /// </summary>
        public void Flush()
        {
            if (_initialized)
            {
                // Trace.Flush flushes every registered listener, not only this logger's file.
                if (_useTraceToWrite)
                {
                    Trace.Flush();
                }
                else
                {
                    try
                    {
                        _fileWriter.Flush();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// No level check: the record is written whenever the log is initialized.
        /// </summary>
        public void Write(string format, params object[] args)
        {
            if (_autoFlush)
            {
                writeImmediate(MessageType.Any, format, args);
            }
            else
            {
                writeCommon(format, args);
            }
        }

        public void WriteDebug(string format, params object[] args)
        {
            // Checks only InDebugMode, not the switch level. The "." marker appears only when
            // AutoFlush is on.
            if (InDebugMode)
            {
                if (_autoFlush)
                {
                    writeImmediate(MessageType.Debug, format, args);
                }
                else
                {
                    writeCommon(format, args);
                }
            }
        }

        /// <summary>
        /// Log PSIA Discovery communication and Image server connect, sync, and streaming
        /// </summary>
        public void WriteSysDebug(string format, params object[] args)
        {
            // Needs debug mode, the system flag and the Verbose level all at once.
            if (InDebugMode && DoLogSystem && _ts.TraceVerbose)
            {
                if (_autoFlush)
                {
                    writeImmediate(MessageType.Debug, format, args);
                }
                else
                {
                    writeCommon(format, args);
                }
            }
        }

        public void WriteSystem(string format, params object[] args)
        {
            // Unlike WriteSysDebug, this does not need InDebugMode.
            if (DoLogSystem && _ts.TraceVerbose)
            {
                if (_autoFlush)
                {
                    writeImmediate(MessageType.Any, format, args);
                }
                else
                {
                    writeCommon(format, args);
                }
            }
        }

        public void WriteVerbose(string format, params object[] args)
        {
            if (_ts.TraceVerbose)
            {
                if (_autoFlush)
                {
                    writeImmediate(MessageType.Any, format, args);
                }
                else
                {
                    writeCommon(format, args);
                }
            }
        }

        public void WriteWarning(string format, params object[] args)
        {
            if (_ts.TraceWarning)
            {
                if (_autoFlush)
                {
                    writeImmediate(MessageType.Any, format, args);
                }
                else
                {
                    writeCommon(format, args);
                }
            }
        }

        public void WriteInfo(string format, params object[] args)
        {
            if (_ts.TraceInfo)
            {
                if (_autoFlush)
                {
                    writeImmediate(MessageType.Any, format, args);
                }
                else
                {
                    writeCommon(format, args);
                }
            }
        }

        public void WriteAction(string format, params object[] args)
        {
            // Uses the Info level. The "^^^ " marker is added only on the writeImmediate path,
            // that is, when AutoFlush is on.
            if (_ts.TraceInfo)
            {
                if (_autoFlush)
                {
                    writeImmediate(MessageType.Action, format, args);
                }
                else
                {
                    writeCommon(format, args);
                }
            }
        }

        public void WriteDebugTree(string format, params object[] args)
        {
            // The category debug methods from here to WriteDebugPsia share one pattern:
            // InDebugMode, their own DoLog flag and the Verbose level must all be true.
            if (InDebugMode && DoLogTree && _ts.TraceVerbose)
            {
                if (_autoFlush)
                {
                    writeImmediate(MessageType.Debug, format, args);
                }
                else
                {
                    writeCommon(format, args);
                }
            }
        }

        public void WriteDebugCamera(string format, params object[] args)
        {
            if (InDebugMode && DoLogCamera && _ts.TraceVerbose)
            {
                if (_autoFlush)
                {
                    writeImmediate(MessageType.Debug, format, args);
                }
                else
                {
                    writeCommon(format, args);
                }
            }
        }

        public void WriteDebugVideo(string format, params object[] args)
        {
            if (InDebugMode && DoLogVideo && _ts.TraceVerbose)
            {
                if (_autoFlush)
                {
                    writeImmediate(MessageType.Debug, format, args);
                }
                else
                {
                    writeCommon(format, args);
                }
            }
        }

        public void WriteDebugIncident(string format, params object[] args)
        {
            if (InDebugMode && DoLogIncident && _ts.TraceVerbose)
            {
                if (_autoFlush)
                {
                    writeImmediate(MessageType.Debug, format, args);
                }
                else
                {
                    writeCommon(format, args);
                }
            }
        }

        public void WriteDebugSearch(string format, params object[] args)
        {
            if (InDebugMode && DoLogSearch && _ts.TraceVerbose)
            {
                if (_autoFlush)
                {
                    writeImmediate(MessageType.Debug, format, args);
                }
                else
                {
                    writeCommon(format, args);
                }
            }
        }

        public void WriteDebugRule(string format, params object[] args)
        {
            if (InDebugMode && DoLogRule && _ts.TraceVerbose)
            {
                if (_autoFlush)
                {
                    writeImmediate(MessageType.Debug, format, args);
                }
                else
                {
                    writeCommon(format, args);
                }
            }
        }

        public void WriteDebugPsia(string format, params object[] args)
        {
            if (InDebugMode && DoLogPSIA && _ts.TraceVerbose)
            {
                if (_autoFlush)
                {
                    writeImmediate(MessageType.Debug, format, args);
                }
                else
                {
                    writeCommon(format, args);
                }
            }
        }


        /// <summary>
        /// Writes the stack trace at this point as a flushed error record, then raises Debug.Assert
        /// unless QuietAssert is set.
        /// </summary>
        public static void Assert(bool condition)
        {
            if (!condition)
            {
                StackTrace st = new StackTrace();
                // Uses _log directly, so the record is written only through the shared instance.
                _log.writeImmediate(MessageType.Error, "Assert\n{0}", st.ToString());
                if (_quietAssert)
                {
                    // Do not call Debug.Assert, as it will cause unmanaged
                    // code to run, crashing outside try/catch, which we
                    // need in order to test.
                }
                else
                {
                    Debug.Assert(false);
                }
            }
        }

        public static void Assert(bool condition, string msg)
        {
            if (!condition)
            {
                StackTrace st = new StackTrace();
                _log.writeImmediate(MessageType.Error, "{0}\n{1}", msg, st.ToString());
                if (_quietAssert)
                {
                    // Do not call Debug.Assert, as it will cause unmanaged
                    // code to run, crashing outside try/catch, which we
                    // need in order to test.
                }
                else
                {
                    Debug.Assert(false, msg);
                }
            }
        }

        /// <summary>
        /// Writes the formatted message and the full exception text, including its stack trace, as
        /// one flushed error record.
        /// </summary>
        public static void Fail(Exception ex, string format, params object[] args)
        {
            if (_log == null)
            {
                return;             // We can't say what's wrong if we have no log file.
            }
            // Formatting is done once, so the same text goes to the log and to Debug.Fail.
            string mesg = safeStringFormat(format, args);
            _log.writeImmediate(MessageType.Error, "{0}\n{1}", mesg, ex.ToString());
            if (_quietAssert)
            {
                // Do not call Debug.Fail, as it will cause unmanaged
                // code to run, crashing outside try/catch, which we
                // need in order to test.
            }
            else
            {
                Debug.Fail(mesg);
            }
        }

        public static void Fail(string format, params object[] args)
        {
            if (_log == null)
            {
                return;             // We can't say what's wrong if we have no log file.
            }
            StackTrace st = new StackTrace();
            string mesg = safeStringFormat(format, args);
            _log.writeImmediate(MessageType.Error, "{0}\n{1}", mesg, st.ToString());
            if (_quietAssert)
            {
                // Do not call Debug.Fail, as it will cause unmanaged
                // code to run, crashing outside try/catch, which we
                // need in order to test.
            }
            else
            {
                Debug.Fail(mesg);
            }
        }

        public static void Fail()
        {
            if (_log == null)
            {
                return;             // We can't say what's wrong if we have no log file.
            }
            StackTrace st = new StackTrace();
            // The record holds only the stack trace of this call.
            _log.writeImmediate(MessageType.Error, "Fail condition in {0}\n", st.ToString());
            if (_quietAssert)
            {
                // Do not call Debug.Fail, as it will cause unmanaged
                // code to run, crashing outside try/catch, which we
                // need in order to test.
            }
            else
            {
                Debug.Fail("");
            }
        }

        public void WriteLogLevel()
        {
            // Writes straight to the FileStream, bypassing any text waiting in the writer or
            // listener, so the summary can land ahead of records written earlier but not yet
            // flushed.
            writeLogLevel(_fileStream);
        }

        protected void writeCommon(string format, params object[] args)
        {
            // Every record from this path is tagged Any, so no type marker is added. In Trace mode
            // no lock is taken here.
            if (_initialized)
            {
                string msg = prepareMessage(MessageType.Any, format, args);
                if (_useTraceToWrite)
                {
                    Trace.WriteLine(msg);
                }
                else
                {
                    // The lock keeps this write from interleaving with openNextLogFile swapping
                    // _fileWriter.
                    lock (this)
                    {
                        if (_fileWriter != null)
                        {
                            _fileWriter.WriteLine(msg);
                        }
                    }
                }
            }
        }

        protected void writeImmediate(MessageType type, string format, params object[] args)
        {
            if (_initialized)
            {
                // prepareMessage runs before the lock, so a size check inside it may already have
                // moved to a new file.
                string msg = prepareMessage(type, format, args);
                if (_useTraceToWrite)
                {
                    Trace.WriteLine(msg);
                    Flush();
                }
                else
                {
                    lock (this)
                    {
                        if (_fileWriter != null)
                        {
                            _fileWriter.WriteLine(msg);
                            Flush();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write continuation.
        /// </summary>
        protected virtual void writeContinuation(FileStream fileStream)
        {
            // The first bytes of a file started by a rollover, written before the column header.
            string s = "CONTINUATION\r\n\r\n";
            byte[] d = Encoding.ASCII.GetBytes(s);
            fileStream.Write(d, 0, d.Length);
        }

        /// <summary>
        /// Write Log Header.
        /// </summary>
        protected virtual void writeLogHeader(FileStream fileStream)
        {
            // The column header is written every time. The _header lines and the level summary
            // follow only when Header was set.
            string logHeader = " ID\t\t\t Time \t\t\t\t\t Location \t\t\t\t Message\r\n";
            byte[] d = Encoding.ASCII.GetBytes(logHeader);
            fileStream.Write(d, 0, d.Length);
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            if (_header != null)
            {
                foreach (string s in _header)
                {
                    string s2 = s + "\r\n";
                    // s2.Length is used as the byte count. With ASCII encoding there is one byte
                    // per character, so the two match.
                    fileStream.Write(asciiEncoding.GetBytes(s2), 0, s2.Length);
                }
                writeLogLevel(fileStream);
            }
        }

        protected virtual void writeLogLevel(FileStream fileStream)
        {
            // Lists the switch level and every static category flag, so the file records which
            // messages it could contain.
            string logLevel = String.Format("\r\nLOGGING LEVEL: {0}, InDebugMode: {1}, DoLogSystem: {2}, DoLogTree: {3}, DoLogCamera: {4},\r\n", LevelName, InDebugMode, DoLogSystem, DoLogTree, DoLogCamera);
            logLevel += String.Format("DoLogVideo: {0}, DoLogRule: {1}, DoLogIncident: {2}, DoLogSearch: {3}, DoLogPSIA {4}\r\n\r\n", DoLogVideo, DoLogRule, DoLogIncident, DoLogSearch, DoLogPSIA);
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            fileStream.Write(asciiEncoding.GetBytes(logLevel), 0, logLevel.Length);
        }

        protected void writeLogFileCounter(int counter)
        {
            char[] trim = { '-', '_' };
            // A base name of "app_" gives "app.dat" in the log directory, because trailing '-' and
            // '_' are trimmed.
            string logfileCounterName = _logDirectory + "\\" + _baseLogFileName.TrimEnd(trim) + LOGCOUNTER_EXTENSION;

            StreamWriter sw = null;

            try
            {
                sw = System.IO.File.CreateText(logfileCounterName);
                sw.WriteLine(Convert.ToString(counter));
            }
            catch (Exception)
            {
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }
        }

        protected int readLogFileCounter()
        {
            char[] trim = { '-', '_' };
            string logfileCounterName = _logDirectory + "\\" + _baseLogFileName.TrimEnd(trim) + LOGCOUNTER_EXTENSION;
            bool fileExistsFlag = System.IO.File.Exists(logfileCounterName);
            // Returns 1 when the counter file is missing or cannot be read or parsed. Otherwise it
            // returns the stored number plus one.
            int output = 1;

            if (fileExistsFlag == true)
            {
                StreamReader sr = null;

                try
                {
                    sr = new StreamReader(logfileCounterName);

                    String line = sr.ReadLine();
                    output = Convert.ToInt32(line) + 1;
                    if (output > _maxNumFiles)
                    {
                        output = 1;
                    }
                }
                catch
                {
                }
                finally
                {
                    if (sr != null)
                    {
                        sr.Close();
                    }
                }
            }
            return output;
        }

        protected void checkFileSize()
        {
            // Runs on every record from prepareMessage. The counter is updated outside the lock.
            if (_checkSizeCounter++ < _checkSizeInterval)
            {
                return;
            }

            // Reads the size on disk, so text still held in writer or listener buffers is not
            // counted until it is flushed.
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(_logFileFullName);
            _checkSizeCounter = 0;
            lock (this)
            {
                if (fileInfo.Length >= _maxFileLength * KILOBYTE)
                {
                    openNextLogFile();
                }
            }
        }

        protected void closeLogFile()
        {
            lock (this)
            {
                try
                {
                    if (_fileListener != null)
                    {
                        Trace.Listeners.Remove(_fileListener);
                        _fileListener.Close();
                    }
                    if (_fileWriter != null)
                    {
                        _fileWriter.Close();
                    }
                    _fileStream.Close();
                    // Pauses 100 ms after closing before any file operation that follows.
                    Thread.Sleep(100);
                }
                catch (Exception)
                {
                }
                // The handles are cleared even if closing failed, so openNextLogFile starts from
                // empty fields.
                _fileListener = null;
                _fileWriter = null;
                _fileStream = null;
				// The event gets the path of the file just closed, before openNextLogFile changes
				// _logFileFullName.
				if (!_truncateLogWhenFull && _logFileClosed != null)
				{
					_logFileClosed(_logFileFullName);
				}
            }
        }

        protected void openNextLogFile()
        {
            FileStream newStream = null;
            TextWriterTraceListener newListener = null;
            StreamWriter newWriter = null;

            lock (this)
            {
                try
                {
                    if (_fileWriter != null)
                    {
                        // This trailer is written only in writer mode. In Trace mode the old file
                        // ends without it.
                        _fileWriter.WriteLine("TO BE CONTINUED");
                        _fileWriter.Flush();
                    }

                    closeLogFile();

					// Truncate mode keeps one file name: the full file is moved to ".tmp", its
					// later half is read, the temporary file is deleted, and the same name is
					// written again with the continuation line, header and kept half.
					if (_truncateLogWhenFull)
					{
						string tmpFile = _logFileFullName + ".tmp";
						if (System.IO.File.Exists(tmpFile))
						{
							System.IO.File.Delete(tmpFile);
						}

						System.IO.File.Move(_logFileFullName, tmpFile);

						FileInfo fi = new FileInfo(tmpFile);
						FileStream fs = fi.OpenRead();
						// For a 1,400,000-byte file, start is 700,000 and length is 700,000; the
						// buffer holds 700,010 bytes, of which 700,000 are filled.
						long start = fs.Seek(fi.Length / 2, SeekOrigin.Begin);
						int length = (int)(fi.Length - start);

						byte[] buffer = new byte[length + 10];	// +10 to be safe - to find line break w/o check size
						fs.Read(buffer, 0, length);
						fs.Close();
						fi.Delete();

						int linePos = 0;
						// Looks for the first line break within the first 1000 bytes so that the
						// kept text starts on a whole record. If none is found, linePos stays 0
						// and the partial first line is kept.
						for (int i = 0; i < 1000; i++)
						{
							if (buffer[i] == '\n')
							{
								linePos = i + 1;
								break;
							}
						}

						newStream = new FileStream(_logFileFullName, FileMode.Create);
						writeContinuation(newStream);
			            writeLogHeader(newStream);
						newStream.Write(buffer, linePos, length - linePos);
						newStream.Flush();
					}
					else
					{
                        // _logFileFullName is the full path name.  The directory
                        // part has not changed, but the logs are incrementally
                        // numbered to avoid being overwritten, and _logFileFullName
                        // is of the form /path/foo347.log, where the number is just
                        // periodically cycled.
                        string directory = System.IO.Path.GetDirectoryName(_logFileFullName);
                        // Numbering mode keeps the directory and extension, takes the next number
                        // from the counter file and saves it, so "logs\app7.log" becomes
                        // "logs\app8.log", or wraps to 1 past _maxNumFiles.
                        string extension = System.IO.Path.GetExtension(_logFileFullName);
                        int nextLogNumber = readLogFileCounter();
                        writeLogFileCounter(nextLogNumber);
                        _logFileFullName = Path.Combine(directory, this._baseLogFileName + nextLogNumber.ToString() + extension);

                        newStream = new FileStream(_logFileFullName, FileMode.Create);
						writeContinuation(newStream);
						writeLogHeader(newStream);
					}

					// The new listener or writer is only created here. It is put into the fields
					// after the try block, so a failure leaves no half-set state.
					if (_useTraceToWrite)
                    {
                        newListener = new TextWriterTraceListener(newStream);
                    }
                    else
                    {
                        newWriter = new StreamWriter(newStream);
                    }
                }
                catch (Exception)
                {
                    // Any failure turns logging off. The handles are already null from
                    // closeLogFile, so later records are dropped until the log is set up again.
                    _initialized = false;
                    return;
                }
                _fileStream = newStream;
                if (newListener != null)
                {
                    _fileListener = newListener;
                    // The new listener is registered with Trace only after the old one was removed
                    // in closeLogFile, so records do not go to both files.
                    Trace.Listeners.Add(_fileListener);
                }
                _fileWriter = newWriter;
            }
        }

        protected virtual string prepareMessage(MessageType type, string format, params object[] args)
        {
            // The time is taken before the size check, so a record started just before a rollover
            // keeps that moment's time.
            string dateTime = DateTime.Now.ToString(TIME_FORMAT, _cultureInfo);
            // May roll over to a new file, so this record is written to the new file.
            checkFileSize();

            StringBuilder msg = new StringBuilder(_recordNumber.ToString("00000"));

            if (++_recordNumber > 65000)
            {
                _recordNumber = 1;
            }

            msg.Append(" ");

	        // Time stamp
		    msg.Append(dateTime);
            msg.Append("  ");

            // File and Line number
            StackFrame st = new StackFrame(3, true);
            string fileName = st.GetFileName();
            if (fileName != null)
            {
                msg.Append(Path.GetFileName(fileName).PadRight(FILE_NAME_LENGTH));
                msg.Append(":");
                msg.Append(st.GetFileLineNumber().ToString().PadLeft(4));
            }
            else
            {
                // A fallback label used in place of the file and line when no source file is
                // known.
                msg.Append("Unknown file           ");
            }
            msg.Append("  ");

            // The format "00" pads ids below 10 to two digits; larger ids print in full.
            msg.Append(Thread.CurrentThread.ManagedThreadId.ToString("00"));
            msg.Append("  ");
            // Add log message prefix
            if (type == MessageType.Error)
            {
                msg.Append(PREFIX_ERROR);
            }
            else if (type == MessageType.Action)
            {
                msg.Append(PREFIX_ACTION);
            }
            else if (type == MessageType.Debug)
            {
                msg.Append(PREFIX_DEBUG);
            }
            // the caller string
            msg.Append(safeStringFormat(format, args));
            return msg.ToString();
        }

        /// <summary>
        /// This is the same as a String.Format, except if that fails for any reason (usually
        /// mis-matched % vars versus actual args count, or null in the args), it returns
        /// the actual writeMsg format, plus the args list.  So you don't get exceptions when
        /// logging.
        /// </summary>
        private static string safeStringFormat(string format, params object[] args)
        {
            // On any formatting error, it returns the format text with each argument added after
            // ", ". For example, ("x={0} y={1}", 5) gives "x={0} y={1}, 5".
            try
            {
                return string.Format(format, args);
            }
            catch (Exception)
            {
            }

            string result = format;
            foreach (object obj in args)
            {
                result = result + ", " + obj;
            }
            return result;
        }

        #endregion Operation
        #region Event Handlers

        public event ClosingLogFileDelegate EventLogFileClosed
        {
            // The handlers are stored in _logFileClosed, which closeLogFile calls directly, not
            // through this event.
            add { this._logFileClosed += value; }
            remove { this._logFileClosed -= value; }
        }

        #endregion Event Handlers
    }
    #endregion Log
}
