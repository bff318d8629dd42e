/*
 * Application class of a WPF client that reads its settings, starts logging and decides whether
 * this process is the master view or an extended view. OnStartup reads settings, parses the
 * command line, refuses a second master instance through a named mutex, starts the log and
 * subscribes StopApp and RestartView to the stop and restart events. Init is a separate public
 * step that starts an optional local Windows service and the data, search and incident managers.
 * RestartView and the unhandled-exception handlers both lead to StopApp, which a static flag lets
 * run once, and OnExit then logs off, stops the service and closes the logs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.ServiceProcess;
using System.IO;
using System.Text;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;
using Xceed.Wpf.DataGrid;
using TelviTec.FusionView.Controls;

namespace TelviTec.FusionView
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application  
    {
        /// <summary>
        /// Name of the system-wide mutex that isAlreadyRunning creates; every master process uses
        /// the same name, so only the first one to create it continues.
        /// </summary>
        public const string TELVITEC_VIEW_MUTEX_NAME = "TelviTec_View_Mutex";
        /// <summary>
        /// These three defaults hold only until readConfiguration overwrites them from settings;
        /// Init then passes them to DataManager and SearchManager.
        /// </summary>
        static int _maxBatchSize = 50;
        static int _maxSearchTimeMinutes = 30;
        static int _maxTotalSize = 10000;
        /// <summary>
        /// Name of the Windows service that loadLiteServer starts and unloadLiteServer stops.
        /// </summary>
        const string SERVER_LITE_CONTROL_SERVICE = "LiteServerControlService";
        /// <summary>
        /// Despite the name, this limit is used both when waiting for the service to start and when
        /// waiting for it to stop.
        /// </summary>
        const int SERVER_LITE_CONTROL_SERVICE_START_MAX_SECONDS = 120;
        static readonly Logger _log = Logger.GetInstance();

        /// <summary>
        /// Starts signaled; testThread sets it again from a background thread.
        /// </summary>
        AutoResetEvent _ev = new AutoResetEvent(true);

        // configurable fields
        static string _webServiceUrl;
        static int _serverTimeoutSec;
        static bool _autoLogin = false;
        /// <summary>
        /// True only when the LoadServer setting is on and this is the master process; it decides
        /// whether Init starts the service and whether OnExit stops it.
        /// </summary>
        static bool _loadServer = false;
        static string _javaHome;
        static string _serverFolder;
        static bool _perfLog;
        static string _appStorageRootFolder;
        /// <summary>
        /// First header line, built in initLog and reused at the top of every crash report; before
        /// initLog runs it is null, and string concatenation then treats it as empty.
        /// </summary>
        static string _minimalHeader;

        /// <summary>
        /// All configurable fields above are copied out of this settings object by
        /// readConfiguration and readAppStorageRootFolder.
        /// </summary>
        static TelviTec.FusionView.Properties.Settings _appSettings = TelviTec.FusionView.Properties.Settings.Default;

        string _logFolder;
        string _logFileName;
        int _logMaxNumberOfFiles;
        int _logMaxFileLength;

        static PerfMonitor _performanceMonitor;


        #region Virtual event for Debugging
        void doAtTheVeryBeginning ()
        {       // strictly for development debugging purposes
        }
        #endregion Virtual event for Debugging

        #region static properties
        public static Logger Log { get { return _log; } }
        public static App Instance { get { return (Current as App); } }
        public static string WebServiceUrl { get { return _webServiceUrl; } }
        public static int ServerTimeoutSec { get { return _serverTimeoutSec; } }
        public static bool DoPerfLog { get { return _perfLog; } }
        static DataManager _dm;
        /// <summary>
        /// Set by the first StopApp call so later calls do nothing.
        /// </summary>
        static bool _isShuttingDown = false;
        #endregion static properties

        #region threading stuff
        /// <summary>
        /// Held in a static field for the life of the application once OnStartup subscribes it to
        /// the stop event.
        /// </summary>
        static GenericEventHandler _stopDelegate;

        public static ExportedItemsManager ExportedItemsManager { get { return ExportedItemsManager.Current; } }
        public static ExportedItemsManager CurrentImportManager { get { return ExportedItemsManager.CurrentImportManager; } }
        /// <summary>
        /// Runs the work delegate on a new background thread with the given name and priority and
        /// returns at once; a background thread does not keep the process alive at exit, and any
        /// exception from the work ends the thread quietly.
        /// </summary>
        public static void DoThreadButOnlyTheNonGuiPart(string threadName, int timeoutInMilliseconds,
                                                        GenericEventHandler toBeDoneInThread,
                                                        GenericEventHandler<System.Exception> toBeDoneBackInGuiThread,
                                                        ThreadPriority priority = ThreadPriority.BelowNormal)
        {
            new Thread(() =>
            {
                try
                {
                    toBeDoneInThread();
                }
                catch (ThreadAbortException)
                {
                    // Cancels the automatic rethrow of a thread abort at the end of this catch, so
                    // an aborted job ends like any other.
                    Thread.ResetAbort();
                }
                catch (Exception)
                {
                }
            })
            { IsBackground = true, Name = threadName, Priority = priority }.Start();
        }

        /// <summary>
        /// Body of the thread started by createThread: a one-millisecond pause, then it signals
        /// _ev.
        /// </summary>
        void testThread()
        {
            Thread.Sleep(1);
            _ev.Set();
        }

        void createThread()
        {
            new Thread(testThread)
            {
                IsBackground = true,
            }.Start();
        }
        #endregion

        /// <summary>
        /// Takes the storage root from settings; when the value contains the WISEMETA marker,
        /// everything before the last "c:" is dropped, so "WISEMETA;c:\Store" becomes "c:\Store",
        /// while a value already starting with "c:" (position 0) is kept as is.
        /// </summary>
        void readAppStorageRootFolder()
        {
            _appStorageRootFolder = _appSettings.AppStorageRootFolder;
            if (_appStorageRootFolder.Contains("WISEMETA")) // backward compatibility for WISE
            {
                int pos = _appStorageRootFolder.LastIndexOf("c:");
                if (pos > 0)
                    _appStorageRootFolder = _appStorageRootFolder.Substring(pos);
            }

            // Published to Config so other code reads the same root that initLog and Init combine
            // with their log folders.
            Config.AppStorageRootFolder = _appStorageRootFolder;
        }

        /// <summary>
        /// Copies settings into static fields and Config; it must run before initLog, which builds
        /// its paths from _appStorageRootFolder and the log fields set here.
        /// </summary>
        void readConfiguration()
        {
            readAppStorageRootFolder();

            _webServiceUrl = _appSettings.CyvitixWebServiceUrl;
            Config.PollingPeriodSecs = _appSettings.PollingPeriod;

            _autoLogin = _appSettings.AutoLogin;

            // First computed here for the default case; OnStartup recomputes it after the command
            // line may have changed the instance ID.
            _loadServer = _appSettings.LoadServer && MiscUtils.IsMasterProcess;
            _serverFolder = _appSettings.ServerLiteFolder;

            _logFolder = _appSettings.LogFolder;
            _logFileName = _appSettings.LogFileName;
            _logMaxNumberOfFiles = _appSettings.LogMaxNumberOfFiles;
            _logMaxFileLength = _appSettings.LogMaxFileLength;


            _serverTimeoutSec = _appSettings.ServerTimeout;

            _maxBatchSize = _appSettings.SearchMaxBatchSize;
            _maxSearchTimeMinutes = _appSettings.SearchMaxTimeMin;
            _maxTotalSize = _appSettings.SearchMaxTotalSize;

            _autoLogin = _appSettings.AutoLogin;
            _javaHome = _appSettings.JavaHome;

            _perfLog = _appSettings.LogPerf;
        }

        /// <summary>
        /// Starts the log under the storage root, writes a header describing the build, machine,
        /// memory and network, and finally initializes Config.
        /// </summary>
        void initLog()
        {
            string logFolder = Path.Combine(_appStorageRootFolder, _logFolder);

            if (!MiscUtils.IsMasterProcess)
            {
                // Extended views get a prefixed file name so they never share the master's log
                // file; instance 3 with "View.log" writes "Ext3-View.log".
                _logFileName = string.Format("Ext{0}-{1}", MiscUtils.InstanceID, _logFileName);
            }

            _log.InitLog(logFolder, _logFileName, _logMaxNumberOfFiles, _logMaxFileLength, false);
            _log.AutoFlush = true;

            // The level comes from the LogLevelSwitch entry in the application configuration file;
            // without such an entry a TraceSwitch reports Off.
            TraceSwitch LogLevelSwitch = new TraceSwitch("LogLevelSwitch", "Telvitec log switch");
            _log.Level = LogLevelSwitch.Level;

            Assembly executingAssembly = Assembly.GetEntryAssembly();
            // The executable path is rebuilt from the startup folder and assembly name so its last
            // write time can go into the header.
            string exeFilename = Path.Combine(System.Windows.Forms.Application.StartupPath, executingAssembly.GetName().Name + ".exe");

            FileInfo exeFileInfo = new FileInfo(exeFilename);

            List<string> header = new List<string>();
            _minimalHeader = string.Format("CyvaNia version {0} {1} - {2}", executingAssembly.GetName().Version, exeFileInfo.LastWriteTime, exeFilename);
            header.Add(_minimalHeader);
            string machineInfo = String.Format("Machine: {0}, OS: {1}, User Domain: {2}, .NET: {3} ",
                                               Environment.MachineName,
                                               SysInfo.OsVersion,
                                               Environment.UserDomainName,
                                               Environment.Version.ToString());
            header.Add(machineInfo);
            header.Add("CPU: " + SysInfo.CpuId + " - Number of Processors: " + SysInfo.NumberOfProcessors);
            header.Add("Physical memory. Total: " + SysInfo.TotalPhysicalMemory.ToString("0.00") + " MB, free: " + SysInfo.FreePhysicalMemory.ToString("0.00") + " MB");
            // Joins all local addresses with ", "; two addresses give "a, b", and none gives an
            // empty string after the label.
            string ipAddr = "";
            var ipAddresses = UIHttp.GetLocalIpAddresses();
            foreach (var ip in ipAddresses)
            {
                if (ipAddr.Length > 0)
                {
                    ipAddr += ", ";
                }
                ipAddr += ip;
            }
            header.Add("Local IP Address(es): " + ipAddr);
            header.Add("Started on: " + System.DateTime.Now);

            foreach (String line in header)
            {
                _log.Write(line);
            }
            // The same header lines are both written now and handed to the logger.
            _log.Header = header;
            _log.WriteLogLevel();
            {
                Config instance = Config.GetInstance();
                instance.Initialize();
            }
        }

        #region Application Startup and Exit

        /// <summary>
        /// Order matters: exception handlers are hooked first, settings are read before arguments
        /// are parsed, the single-instance check runs before the log is started, and the stop and
        /// restart subscriptions come only after logging works.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);

            readConfiguration();

            DebugIni.LoadDebugIni();

            // Expected form: EXTENDEDVIEW, instance id, user name, master session id; the password
            // comes on standard input. Fewer than four arguments leave this a master process.
            if (e.Args.Length > 0)
            {
                if (e.Args[0] == "RESTARTINGVIEW")
                {
                    Config.ThisViewWasForcefullyRestarted = true;
                }
                else if (e.Args[0] == "EXTENDEDVIEW" && e.Args.Length >= 4)
                {
                    int instId = 0;
                    MiscUtils.ConvertTextToInt32(e.Args[1], out instId);
                    MiscUtils.InstanceID = instId;
                    MiscUtils.MasterSessionID = e.Args[3];
                    // Recomputed because the instance and session IDs set just above change the
                    // result of the master check read here.
                    _loadServer = _appSettings.LoadServer && MiscUtils.IsMasterProcess;
                }
            }

            // A restarted view skips the mutex check because RestartView starts it before the old
            // process has stopped, so the old process may still hold the mutex.
            if (MiscUtils.IsMasterProcess && !Config.ThisViewWasForcefullyRestarted)
            {
                if(isAlreadyRunning())
                {
                    StopApp();
                    return;
                }
            }

            try
            {
                initLog();

                // change first param from 32769 to 0 to debug access violation: http://support.microsoft.com/kb/824344
                NativeMethods.SetErrorMode(32769 + 6);          // http://msdn.microsoft.com/en-us/library/ms680621(v=vs.85).aspx
            }
            catch (Exception ex)
            {
                // A failure while starting the log or setting the error mode is shown to the user
                // and stops the app before any event subscription happens.
                CyvitixMessageBox.ShowErrorText(UIText.Get("ErrInitializationFailed") + ": " + ex.Message);
                StopApp();
                return;
            }

            // From here on, MiscUtils.ThrowStopEvent, which Init and UnhandledException both call,
            // ends in StopApp.
            _stopDelegate = new GenericEventHandler(StopApp);

            MiscUtils.SubscribeToStopEvent(_stopDelegate);
            MiscUtils.SubscribeToRestartViewEvent(new GenericEventHandler(RestartView));

            // The user name comes from the EXTENDEDVIEW command line at position 2, the password
            // from the first line of standard input, where ExtendedViewManager writes it.
            if (MiscUtils.IsMasterProcess == false)
            {
                // Only an extended view takes credentials this way; e.Args has at least four
                // entries here because an extended view is set up only in the EXTENDEDVIEW branch
                // above.
                SecurityManager security = SecurityManager.GetInstance();
                security.CurrentLoginUsername = e.Args[2];
                // ReadLine blocks until the launching process writes a line, and returns null if
                // standard input is closed first.
                security.CurrentLoginPassword = Console.In.ReadLine();
            }

            // Raises the priority of the UI thread that runs OnStartup.
            System.Threading.Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;

            if (_appSettings.CultureString != "") // fr-CA 
            {
                try
                {
                    _log.WriteInfo("Setting CurrentCulture to {0}", _appSettings.CultureString);
                    // Only the formatting culture changes; an unknown culture name throws, is
                    // logged and the previous culture stays.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(_appSettings.CultureString);
                }
                catch
                {
                    _log.WriteInfo("Setting CurrentCulture Failed. Ignoring");
                }
            }

            Licenser.LicenseKey = "<XCEED_LICENSE_KEY>";

            if (DoPerfLog)
            {
                // The monitor exists only when performance logging is on, which is why OnExit
                // checks for null before stopping it.
                _performanceMonitor = new PerfMonitor();
                _performanceMonitor.StartPerformanceThread();
            }

            doAtTheVeryBeginning();
        }

        /// <summary>
        /// Shutdown order: log off, stop the local service if this process started it, stop the
        /// incident log, run the base handler, stop the performance thread, then close the main log
        /// last so the steps before it can still write.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            _log.WriteInfo("OnExit...");
            SecurityManager.GetInstance().LogoffSilent();

            _log.Write("TelviTec client is exiting...");

            if (_loadServer)
            {
                unloadLiteServer();
            }

            _log.WriteInfo("Stopping Incident Log...");
            IncidentManager.StopIncidentLog();

            base.OnExit(e);

            if (_performanceMonitor != null && DoPerfLog)
            {
                _performanceMonitor.StopPerformanceThread();
            }

            _log.WriteInfo("Stopping log...");
            // One-second pause before StopLog, so writes issued during shutdown can still reach
            // the log.
            Thread.Sleep(1000);
            _log.StopLog();
        }

        #endregion

        #region Starting and Stopping

        /// <summary>
        /// Returns false only when the service was required and could not be started; in that case
        /// the stop event has already been raised, so the caller only needs to stop its own work.
        /// </summary>
        public static bool Init()
        {
            _log.WriteInfo("App.Init - Beginning application initialization");

            IncidentManager.IncidentLogDir = Path.Combine(_appStorageRootFolder, _appSettings.IncidentLogFolder);
            IncidentManager.IncidentLogFileName = _appSettings.IncidentLogFileName;
            IncidentManager.MaxNumberOfIncidentLogFiles = _appSettings.IncidentLogMaxNumberOfFiles;
            IncidentManager.MaxIncidentLogFileLength = _appSettings.IncidentLogMaxFileLength;
            // The service is started before the managers below, and only in a master process with
            // LoadServer on.
            if (_loadServer == true)
            {
                _log.WriteVerbose("App.Init - B4 loadLiteServer");
                if (!loadLiteServer())
                {
                    _log.WriteVerbose("App.Init - B4 ThrowStopEvent");
                    MiscUtils.ThrowStopEvent();
                    return false;
                }
                _log.WriteVerbose("App.Init - af loadLiteServer");
            }

            // In MiniView mode the data, search and security managers are not configured and the
            // incident log is not started, but the video player and debug dashboard still are.
            if (DebugIni.MiniView == false)
            {
                _dm = DataManager.GetInstance();
                // The same batch size goes to both the data manager and the search manager.
                _dm.SetupSearchConstraints(_maxBatchSize, _maxTotalSize, _maxSearchTimeMinutes);
                SearchManager _sm = SearchManager.GetInstance();
                _sm.MaxBatchSize = _maxBatchSize;
                SecurityManager secMgr = SecurityManager.GetInstance();
                secMgr.AutoLogin = _autoLogin;

                IncidentManager.StartIncidentLog();
            }

            _log.WriteVerbose("App.Init - InitActiveX: {0}", _appStorageRootFolder);
            VideoPlayer.InitActiveX(_appStorageRootFolder);

            DebugDashboard.RefreshDebugIniDependencies();

            return true;
        }

        /// <summary>
        /// Works only on Windows XP; elsewhere it shows an error and returns false without touching
        /// the service.
        /// </summary>
        public static bool RestartServer()
        {
            if (!SysInfo.IsWindowsXP)
            {
                _log.WriteInfo("RestartServer: cannot restart server because OS is not Windows XP");
                CyvitixMessageBox.ShowErrorText(UIText.Get("ErrCannotStartCyvitixService"));
                return false;
            }
            _log.WriteInfo("Stopping server...");
            unloadLiteServer();
            // Two-second pause between stopping and starting the service; unloadLiteServer has
            // already waited up to 120 seconds for the stopped state.
            Thread.Sleep(2000);
            _log.WriteInfo("Starting server...");
            if (!loadLiteServer())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This will close View down and then start it back up by starting a new
        /// instance of the .exe which will launch including all the stuff we need.
        /// </summary>
        public static void RestartView()
        {
            _log.WriteInfo("RESTARTING VIEW");
            // The new process gets the RESTARTINGVIEW argument, which OnStartup turns into
            // Config.ThisViewWasForcefullyRestarted so it skips the single-instance check while
            // this process is still closing.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = System.Reflection.Assembly.GetExecutingAssembly().Location,
                Arguments = "RESTARTINGVIEW"
            });
            _log.WriteInfo("STOPPING THIS VIEW");
            StopApp();
        }

        /// <summary>
        /// Stops the entire application (all windows).
        /// </summary>
        public static void StopApp()
        {
            // Idempotent: the first call stops polling, marks Config as shutting down and no
            // longer alive, and requests shutdown; any later call returns at once.
            if (!_isShuttingDown)
            {
                _isShuttingDown = true;

                WebServiceWrapper ws = WebServiceWrapper.GetInstance();
                ws.StopPolling();

                _log.WriteWarning("About to stop View...");

                Config.ForcingShutdown = true;
                // With Alive false, CurrentDomain_UnhandledException stops reporting exceptions
                // and just waits.
                Config.Alive = false;

                // Explicit shutdown mode makes the following Shutdown call the single thing that
                // ends the application, whatever windows are still open.
                Current.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
                Current.Shutdown(); //don't use Exit() it doesnt fire the VideoPlayer Close handler
            }
        }
        #endregion

        #region lite server control (static)
        /// <summary>
        /// Stops the service only if it is Running and waits up to 120 seconds for Stopped; any
        /// other state is logged as already stopped, and all errors, including a missing service or
        /// a timeout, are logged and never thrown.
        /// </summary>
        private static void unloadLiteServer()
        {
            ServiceController sc = new ServiceController(SERVER_LITE_CONTROL_SERVICE);
            try
            {
                if (sc.Status.Equals(ServiceControllerStatus.Running))
                {
                    _log.WriteInfo("Service {0} was running.  Will try to Stop it...", SERVER_LITE_CONTROL_SERVICE);
                    TimeSpan timeout = TimeSpan.FromSeconds(SERVER_LITE_CONTROL_SERVICE_START_MAX_SECONDS);
                    sc.Stop();
                    // WaitForStatus throws a timeout exception when the limit passes, which lands
                    // in the catch below.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    _log.WriteInfo("Service {0} stopped successfully.", SERVER_LITE_CONTROL_SERVICE);
                }
                else
                {
                    _log.WriteInfo("Service {0} was already stopped.", SERVER_LITE_CONTROL_SERVICE);
                }
            }
            catch (Exception ex)
            {
                _log.WriteError("Exception while trying to stop the Service: {0}", ex.ToString());
            }
        } // unloadLiteServer

        /// <summary>
        /// Starts the service when it is Stopped or StopPending and waits up to 120 seconds for
        /// Running; every other state counts as running and returns true. Any exception is logged,
        /// shown to the user and turned into false.
        /// </summary>
        private static bool loadLiteServer()
        {
            ServiceController sc = new ServiceController(SERVER_LITE_CONTROL_SERVICE);
            try
            {
                if (sc.Status.Equals(ServiceControllerStatus.Stopped) ||
                    sc.Status.Equals(ServiceControllerStatus.StopPending))
                {
                    _log.WriteInfo("Service {0} was stopped.  Will try to Start it...", SERVER_LITE_CONTROL_SERVICE);
                    TimeSpan timeout = TimeSpan.FromSeconds(SERVER_LITE_CONTROL_SERVICE_START_MAX_SECONDS);
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    _log.WriteInfo("Service {0} started successfully.", SERVER_LITE_CONTROL_SERVICE);
                }
                else
                {
                    _log.WriteInfo("Service {0} was already running.", SERVER_LITE_CONTROL_SERVICE);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.WriteError("Exception while trying to start the Service: {0}", ex.ToString());
                CyvitixMessageBox.ShowErrorText(UIText.Get("ErrCannotStartCyvitixService"));
                return false;
            }
        }  // loadLiteServer

        #endregion

        /// <summary>
        /// Returns true when another master instance already holds the mutex, after telling the
        /// user; the AllowSecondInstance debug setting turns the check off.
        /// </summary>
        private static bool isAlreadyRunning()
        {
            if (DebugIni.AllowSecondInstance)
                return false;

            // True means this process created the mutex and is the first instance.
            bool firstone = Win32.CreateMutex(TELVITEC_VIEW_MUTEX_NAME);

            if (!firstone)
            {
                MiscUtils.CheckSplashScreen();
                // Five-second pause after the splash-screen check and before the system-modal
                // warning.
                Thread.Sleep(5000);
                string caption = UIText.Get("WarningMessageBoxTitle");
                string msg = UIText.Get("WarnAlreadyRunning");
                Win32.SystemModalMessageBox(msg, caption);
                return true;
            }

            return false;
        }

        #region Unhandled Exception Catcher
        /// <summary>
        /// This gets called when something unhandled happens on the main UI thread.
        /// This would be in all helt breaks loose cases.  At the moment when this happens
        /// we dont bother to spit back up to the GUI, nor do we attempt to recover...
        /// we just dump the error and bail usually.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // don't need to do anything because the app is already terminating
            if (!Config.Alive)
            {
                // During shutdown the exception is not reported; the handler just waits ten
                // seconds before returning.
                Thread.Sleep(10000);
                return;
            }

            // This gets called when some code that is running on a thread other than the main UI thread throws an exception.
            var ex = (Exception)e.ExceptionObject;
            UnhandledException(ex); // in case there is some rare condition where our thread throws an unhandled exception that bypasses our exception handling
        }

        /// <summary>
        /// Master process only: extension processes are killed first, because killing the current
        /// process ends this code.
        /// </summary>
        private static void RudelyKillAll()
        {
            if (MiscUtils.IsMasterProcess)
            {
                // need to shut down the extended view from the master view
                ExtendedViewManager evm = ExtendedViewManager.GetInstance();
                if (evm != null)
                {
                    evm.RudelyKillAllExtensions();
                }
            }

            try
            {
                // get the current process
                Process currentProcess = Process.GetCurrentProcess();

                // if the process is not null
                if (currentProcess != null && currentProcess.HasExited == false)
                {
                    // kill the process
                    currentProcess.Kill();

                    // wait for the process to have exited
                    currentProcess.WaitForExit();
                }
            }
            catch (Exception)
            {
            }
        }

        static void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var ex = e.Exception;
            UnhandledException(ex);
            // Marking it handled keeps the dispatcher running; whether the app then stops is
            // decided inside UnhandledException through the stop event.
            e.Handled = true; // don't let the app crash just because we did this
        }

        /// <summary>
        /// Builds a report with the thread name, header, time, exception and inner exception, logs
        /// it, and unless a known harmless case applies, shows it on the GUI thread and raises the
        /// stop event.
        /// </summary>
        static void UnhandledException(Exception ex)
        {
            // Starts true so that if building the report throws, the finally block still raises
            // the stop event.
            bool abortTermination = true; // abort by default. we'll decide otherwise for some special cases
            try
            {
                MiscUtils.CheckSplashScreen();

                string threadName = Thread.CurrentThread.Name;
                if (threadName == null)
                {
                    // Unnamed threads are reported by managed ID, e.g. "Unhandled exception in 7
                    // thread".
                    threadName = "" + Thread.CurrentThread.ManagedThreadId;
                }
                string caption = "Unhandled exception in " + threadName + " thread. Please contact CyvaNia developers with the following information:";
                string text = _minimalHeader + "\nTime: " + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                if (!MiscUtils.IsMasterProcess)
                {
                    text += "\nExtendedLiveVideo";
                }

                StringBuilder exceptionMessage = new StringBuilder("");
                exceptionMessage.Append(ex.Message);
                exceptionMessage.Append(" \n   ");
                exceptionMessage.Append(ex.GetType().ToString());
                exceptionMessage.Append(" \n");
                exceptionMessage.Append(ex.StackTrace);

                string innerExcMessage = "";
                if (ex.InnerException != null)
                {
                    innerExcMessage = "Inner exception:" + ex.InnerException + " \n" + ex.InnerException.StackTrace;
                }

                string fullError = caption + "\n\n" + text + "\n" + exceptionMessage + "\n" + innerExcMessage;

                // Cases are checked in order: an access exception still terminates but with a
                // short message; an exception from outside our code at the known Xceed frame, or a
                // quota error, does not terminate.
                if (ex is CyvitixAccessException)
                {
                    fullError = text + "\n\n" + ex.Message + "\n\n" + UIText.Get("TheApplicationHasToBeTerminated");
                }
                else if (!isItEvenOurs(ex) && isItOurFriendXceed(ex))
                {
                    // The Xceed case only logs the full report; no message box is shown.
                    abortTermination = false;
                    _log.WriteError("Exception in Xceed.  Will NOT abort.");
                }
                else if (!isItEvenOurs(ex) && isItQuotaExceeded(ex))
                {
                    abortTermination = false;
                    _log.WriteError("Microsoft Exception: Not enough quota is available to process this command.  Will NOT abort.");
                    fullError = text + "\n\n" + ex.Message + "\n\n" + UIText.Get("MicrosoftAdviseToDealWithQuota");

                    // The quota message is shown on the GUI thread, but the app keeps running.
                    GenericEventHandler d = () =>
                    {
                        CyvitixMessageBox.ShowErrorText(fullError);
                    };
                    MiscUtils.DoInGuiThread(d);
                }

                // Logged in every case, including the two that do not terminate.
                _log.WriteError(fullError);

                if (abortTermination)
                {
                    try
                    {
                        // Extended views are closed before the message box is shown; a failure to
                        // close them is logged and the box is still shown.
                        GenericEventHandler o = () =>
                            {
                                try
                                {
                                    ExtendedViewManager evm = ExtendedViewManager.GetInstance();
                                    if (evm != null && evm.IsExtendedViewOpen)
                                    {
                                        _log.WriteInfo("UnhandledException: calling evm.CloseAllExtensions ()");
                                        evm.CloseAllExtensions();
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    _log.WriteError("UnhandledException: failed to CloseAllExtensions: Exception: {0}", ex2.Message);
                                }

                                CyvitixMessageBox.ShowErrorText(fullError);
                            };

                        MiscUtils.DoInGuiThread(o);
                    }
                    catch (Exception messageBoxEx)
                    {
                        _log.WriteError("Could not display message box from unhandled exception handler: {0}", messageBoxEx.Message);
                    }
                    Thread.Sleep(5);
                }
            }
            finally
            {
                // Runs even if building or showing the report threw, so a terminating case always
                // reaches StopApp.
                if (abortTermination == true)
                {
                    _log.WriteInfo("Closing - ThrowStopEvent");
                    MiscUtils.ThrowStopEvent();
                }
            }
        }

        /// <summary>
        /// Counts an exception as ours when the trace portion kept by Util.Rip still contains
        /// "TelviTec"; the Xceed and quota exemptions apply only when this is false.
        /// </summary>
        static bool isItEvenOurs(Exception ex)
        {
            string trace = ex.StackTrace;
            // Any frame mentioning TelviTec in the kept part of the trace counts as ours.
            trace = Util.Rip(ref trace, "TelviTec.FusionView.App.Main"); // we are interested in the trace portion before main startup
            return trace.Contains("TelviTec");
        }
        static bool isItOurFriendXceed(Exception ex)
        {
            string trace = ex.StackTrace;
            // Matches one specific frame of the Xceed data grid, not any Xceed exception.
            return trace.Contains("Xceed.Wpf.DataGrid.DataGridCollectionView.RemoveSourceItem");
        }
        static bool isItQuotaExceeded(Exception ex)
        {
            // Matches by message text, so it depends on this exact English wording.
            return ex.Message.Contains("Not enough quota is available to process this command");
        }

        static void application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
        }
        #endregion Unhandled Exception Catcher
    }
}
