/*
 * Logger variant driven by its own trace switch. It writes no file header, formats messages
 * without using their type, and calls checkFileSize before every message. Construction initializes
 * the file and writes a start banner, and StopLog writes a stop banner and then disposes.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Diagnostics.Contracts;

namespace TelviTec.FusionView.Utilities
{
    public class SpecializedLogger : Logger
    {
        public SpecializedLogger()
            : base()
        {
        }

        public SpecializedLogger(string logDirectory, string logfileName, int maxNumFiles, int maxFileLength)
            : base()
        {
            _ts = new TraceSwitch("IncidentLogLevelSwitch", "Incident log switch");
            // InitLog below sets AutoFlush back to true, so after construction the file flushes
            // automatically.
            AutoFlush = false;
            InitLog(logDirectory, logfileName, maxNumFiles, maxFileLength);
            Write(string.Format("*************** Logging started at {0} *****************\r\n", DateTime.Now.ToString()));
        }

        ~SpecializedLogger()
        {
            Dispose();
        }

        public void InitLog(string logDirectory, string logfileName, int maxNumFiles, int maxFileLength)
        {
            lock (this)
            {
                _initialized = false;
                base.InitLog(logDirectory, logfileName, maxNumFiles, maxFileLength, false);
                // These are set after the base call so that they take precedence over whatever it
                // configured.
                TruncateLogWhenFull = false;
                AutoFlush = true;
            }
        }

        public void StopLog()
        {
            Write(string.Format("*************** Logging stopped at {0} *****************", DateTime.Now.ToString()));
            Dispose();
        }

        protected override void writeLogHeader(FileStream fileStream)
        {
        }

        protected override string prepareMessage(MessageType type, string format, params object[] args)
        {
            checkFileSize();
            return string.Format(format, args);
        }
    }
}
