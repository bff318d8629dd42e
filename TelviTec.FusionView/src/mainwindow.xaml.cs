/*
 * Runs the application's main window in one of two modes, chosen by MiscUtils.IsMasterProcess. The
 * master process builds every view in code (live video, incidents, rules, search, archive,
 * exports, import, maintenance, teach) and drives logon. An extension process strips the window
 * down to the live video area and remembers its own position. Startup runs through the
 * constructor, OnLoad, the first ContentRendered, and then onContinueInit after a short delay,
 * which wires the manager events and calls doLogon. Logon connects on a worker thread, and the
 * server's logged-on event then triggers initAfterLogin. ProgressController events drive an
 * asymptotic progress bar, and camera tree selections go to the view held in _curView.
 */
#region namespaces
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TelviTec.FusionView.Audio;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using Misc = TelviTec.FusionView.UISupport.Misc;
using ViqButton = TelviTec.FusionView.ControlLib.ViqButton;
using DebugIni = TelviTec.FusionView.Utilities.DebugIni;
using Screen = System.Windows.Forms.Screen;
using Progress = TelviTec.FusionView.Utilities.ProgressController;
#endregion

namespace TelviTec.FusionView
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The view that currently receives camera tree selections. OnLoad sets it to the live
        /// video view, and OnMainViewChanged swaps it when another CameraExplorerClient view
        /// becomes visible. disableViews and updateAccessToControls use it directly, so they rely
        /// on OnLoad having run.
        /// </summary>
        private CameraExplorerClient _curView;
        /// <summary>
        /// Singleton managers fetched in onContinueInit. They stay null until then, and the data,
        /// incident, security and extended view managers stay null in MiniView mode.
        /// </summary>
        private DataManager _dm;
        private SecurityManager _sm;
        private IncidentManager _im;
        private WebServiceWrapper _wsw;
        private ExtendedViewManager _evm;
        /// <summary>
        /// Set first in the constructor so that later handlers have a logger even when construction
        /// stops at the shutdown check that follows.
        /// </summary>
        private readonly Logger _log;
        /// <summary>
        /// Assigned in onContinueInit once App.Init succeeds. OnLocationChanged returns while it is
        /// null, because the position file path comes from it.
        /// </summary>
        private Config _config;
        /// <summary>
        /// These views are created only by the master process constructor and remain null in an
        /// extension process.
        /// </summary>
        internal IncidentsView IncidentsUI;
        internal RulesView RulesUI;
        internal SearchView SearchUI;
        internal ArchiveView ArchiveUI;
        internal ExportedItemsView ExportedItemsUI;
        internal ImportView ImportUI;
        internal MaintenanceView MaintenanceUI;
        internal TeachView TeachUI;
        internal LiveVideoIncidents LiveVideoIncidents;
        internal SearchResults xSearchResults;

        #region user32.dll imports
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        private const int WM_CLOSE = 0x10;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string className, string windowName);

        #endregion user32.dll imports

        /// <summary>
        /// Minimum primary screen resolution. Below either bound, ContentRendered shows a warning,
        /// but startup continues.
        /// </summary>
        private const int MIN_HORZ_RES = 1280;
        private const int MIN_VERT_RES = 768;
        /// <summary>
        /// Duration of each asymptotic progress step. Every step covers half the remaining distance
        /// to 100, so the bar keeps slowing down rather than stopping.
        /// </summary>
        private const int HALF_DISTANCE_DURATION_MILLISECONDS = 10000;
        /// <summary>
        /// Used as a delay in three places: before moving the master window to a second screen,
        /// before hiding a bar that has reached 100, and as the interval passed to DoRarely when
        /// saving the extension's position.
        /// </summary>
        private const int INITIALLY_HIDDEN_MILLISECONDS = 500;
        /// <summary>
        /// Lower bound for the timeline row height in adjustLayout.
        /// </summary>
        private const double MIN_DEFAULT_TIMELINE_PANEL_HEIGHT = 100.0;
        /// <summary>
        /// In update mode, the bar is cleared if no stop arrives within this many seconds of the
        /// first update.
        /// </summary>
        private const int PROGRESS_TIMEOUT_IN_SECONDS = 120;
        private const int REFRESH_DEVICE_STATE_INTERVAL = 3; //minutes
            
        private string _userName = string.Empty;
        /// <summary>
        /// True while the bar shows explicit percentages from onUpdateProgress. Asymptotic start,
        /// complete and stop requests are ignored in this mode, so they cannot overwrite the
        /// reported value.
        /// </summary>
        private bool _progressUpdateMode;
        /// <summary>
        /// Target value of the running progress animation. xProgressBar_ValueChanged starts the
        /// next half-distance step once the bar reaches it.
        /// </summary>
        private double _progressMilestone;

        /// <summary>
        /// The next asymptotic step starts only after the bar has passed this percentage.
        /// </summary>
        private double _progressHiddenUntilPercent = 2.0;

        /// <summary>
        /// Starts with the default siren file. onNewIncident overwrites its SoundLocation with the
        /// file of each matching alarm preference.
        /// </summary>
        private SoundPlayer _soundPlayer;
        /// <summary>
        /// Delay timer between an alarm incident and its sound. It is stopped in its own tick, so
        /// each start gives one sound.
        /// </summary>
        private DispatcherTimer _startSoundTimer;
        private DispatcherTimer _progressTimer;
        /// <summary>
        /// Non-null from the first camera logon until the next logoff or relogon. The logoff and
        /// logon paths use its presence as the sign to save incidents and then wait on
        /// BackupCompleteHandle.
        /// </summary>
        private DispatcherTimer _backupIncidentTimer;
        /// <summary>
        /// Created after a successful master login and dropped in cleanupBeforeLogin, so each
        /// session gets at most one refresh timer.
        /// </summary>
        private DispatcherTimer _refreshDisconnectedDevicesTimer;
        /// <summary>
        /// Previous WindowState, updated in onMainWindowStateChanged. It starts at Minimized, so no
        /// window rectangle is saved until a change into Normal has been recorded.
        /// </summary>
        private WindowState _lastWindowState = WindowState.Minimized;
        /// <summary>
        /// Set on the first change to Normal, so the master's clamping and centering in
        /// onMainWindowStateChanged happens once per process.
        /// </summary>
        private bool windowHasBeenRestored;
        /// <summary>
        /// Number of open quasi-modal dialogs. While it is above zero, the main controls are not
        /// hit-testable.
        /// </summary>
        private int _numQuasiModalDialogsVisible;
        private AutoResetEvent _allExtensionsClosedEvent = new AutoResetEvent(false);
        private List<ServerViqID> _camerasInLogoff = new List<ServerViqID> (); // logoff of which cameras are in progress. I.E. onCameraLoggedOnEvent was not yet called for these cameras

        /// <summary>
        /// The last position record read or written for the extension window. It also supplies the
        /// soft-zoom context window's bounds when that window first renders.
        /// </summary>
        private PersistentWindowPosition _persistentPosition;
        /// <summary>
        /// Created once, in initAfterLogin, and only by an extension process. It stays null in the
        /// master.
        /// </summary>
        private SoftZoomContextWindow _softZoomContextWindow;

        public MainWindow()
        {
            _log = Logger.GetInstance();

            // During a forced shutdown the window is left bare: InitializeComponent never runs, so
            // none of the named controls exist.
            if (Config.ForcingShutdown)
                return;

            // Records the GUI thread and its dispatcher before any view is built, so that code on
            // other threads can marshal back to it.
            Util.GuiThreadID = Thread.CurrentThread.ManagedThreadId;
            EventsHelper.UIDispatcher = Dispatcher.CurrentDispatcher;

            InitializeComponent();

            // Unhandled Windows Forms thread exceptions go to on_Application_ThreadException. It
            // ignores one known focus-restoring failure and rethrows everything else.
            System.Windows.Forms.Application.ThreadException += on_Application_ThreadException;

            // The middle toolbar buttons start disabled. onConnectedToServer enables them once the
            // connection reaches state 3 without being logged off.
            TelviTec.FusionView.UISupport.Misc.Enable(xMidToolbarButtons, false);

            FontFamily = MiscUtils.GetOurFontFamily();
            _soundPlayer = new SoundPlayer {SoundLocation = Path.Combine(Config.GetInstance().GetSoundsDirectory(),"siren.wav")};
            CyvitixMessageBox.MainWindow = this;
            MessageBoxLauncher.Initialize();
            PreviewKeyUp += OnPreviewKeyUp;

            // Version of the entry assembly, appended to the title in both modes.
            String ver = Assembly.GetEntryAssembly().GetName().Version.ToString();

            // When the configuration is not alive, the window keeps only its XAML layout and
            // neither mode's setup runs.
            if (!Config.Alive)
                return;

            if (MiscUtils.IsMasterProcess)
            {
                // The move to a second screen is deferred inside startMainWindowInSecondaryScreen,
                // because the window is not shown yet.
                if ( DebugIni.StartInSecondaryScreen)
                    startMainWindowInSecondaryScreen();

                // Master layout: each view is created here, added to LayoutRoot and placed in the
                // grid. Column 2 holds the main views, and the live incidents strip spans columns
                // 1 and 2 in row 1. The live incidents strip starts visible, TeachView starts
                // Hidden, and the rest start Collapsed.
                xSearchResults = new SearchResults();
                xSearchResults.Margin = new Thickness(6);
                xSearchResults.Visibility = Visibility.Collapsed;
                
                LayoutRoot.Children.Add(xSearchResults);
                Grid.SetRow(xSearchResults, 1);
                Grid.SetColumn(xSearchResults, 2);

                LiveVideoIncidents = new LiveVideoIncidents();
                LiveVideoIncidents.Margin = new Thickness(6);                
                LayoutRoot.Children.Add(LiveVideoIncidents);
                Grid.SetRow(LiveVideoIncidents, 1);
                Grid.SetColumn(LiveVideoIncidents, 1);
                Grid.SetColumnSpan(LiveVideoIncidents, 2);

                IncidentsUI = new IncidentsView();
                IncidentsUI.Margin = new Thickness(4);
                IncidentsUI.Visibility = Visibility.Collapsed;
                
                LayoutRoot.Children.Add(IncidentsUI);
                Grid.SetRowSpan(IncidentsUI, 2);
                Grid.SetColumn(IncidentsUI, 2);

                RulesUI = new RulesView();
                RulesUI.Margin = new Thickness(4);
                RulesUI.Visibility = Visibility.Collapsed;
                LayoutRoot.Children.Add(RulesUI);
                Grid.SetRowSpan(RulesUI, 2);
                Grid.SetColumn(RulesUI, 2);

                SearchUI = new SearchView();
                SearchUI.Visibility = Visibility.Collapsed;
                LayoutRoot.Children.Add(SearchUI);
                Grid.SetColumn(SearchUI, 2);

                ArchiveUI = new ArchiveView();
                ArchiveUI.Margin = new Thickness(4);
                ArchiveUI.Visibility = Visibility.Collapsed;
                LayoutRoot.Children.Add(ArchiveUI);
                Grid.SetRowSpan(ArchiveUI, 2);
                Grid.SetColumn(ArchiveUI, 2);

                ExportedItemsUI = new ExportedItemsView();

                ExportedItemsUI.Margin = new Thickness(4);
                ExportedItemsUI.Visibility = Visibility.Collapsed;
                
                LayoutRoot.Children.Add(ExportedItemsUI);
                Grid.SetRowSpan(ExportedItemsUI, 2);
                Grid.SetColumn(ExportedItemsUI, 2);

                ImportUI = new ImportView();
                ImportUI.Margin = new Thickness(4);
                ImportUI.Visibility = Visibility.Collapsed;
                
                LayoutRoot.Children.Add(ImportUI);
                Grid.SetRowSpan(ImportUI, 2);
                Grid.SetColumn(ImportUI, 2);
                
                MaintenanceUI = new MaintenanceView();
                MaintenanceUI.Visibility = Visibility.Collapsed;
                LayoutRoot.Children.Add(MaintenanceUI);
                Grid.SetRowSpan(MaintenanceUI, 2);
                Grid.SetColumn(MaintenanceUI, 2);

                TeachUI = new TeachView();
                TeachUI.Margin = new Thickness(4, 4, 4, 0);
                TeachUI.Visibility = Visibility.Hidden;
                LayoutRoot.Children.Add(TeachUI);
                Grid.SetRowSpan(TeachUI, 2);
                Grid.SetColumn(TeachUI, 2);
                
                // Every view reports its visibility changes to OnMainViewChanged. This is how
                // showing a view through on_MainMenuButtonChecked makes it the current view.
                IncidentsUI.IsVisibleChanged += OnMainViewChanged;
                RulesUI.IsVisibleChanged += OnMainViewChanged;
                SearchUI.IsVisibleChanged += OnMainViewChanged;
                ArchiveUI.IsVisibleChanged += OnMainViewChanged;
                ExportedItemsUI.IsVisibleChanged += OnMainViewChanged;
                ImportUI.IsVisibleChanged += OnMainViewChanged;
                MaintenanceUI.IsVisibleChanged += OnMainViewChanged;
                TeachUI.IsVisibleChanged += OnMainViewChanged;

                Title += " - " + ver;
            }
            else
            {
                // Extension process: the window stays off the taskbar, is titled with its instance
                // number, and hides the explorer, menus and progress bar. The splitters and status
                // bar are removed from the grid and their fields nulled, so the null-checked label
                // setters skip them. Columns 0 and 1 and row 1 collapse to zero, leaving only the
                // live video area.
                ShowInTaskbar = false;
                Title = String.Format("{0} #{1}", UIText.Get("ExtendedLiveVideo"), MiscUtils.InstanceID) + " - " + ver;
                cameraExplorer.Visibility = Visibility.Hidden;
                xMainPopup.Visibility = Visibility.Hidden;
                MainCommandPopup.Visibility = Visibility.Hidden;
                xMainMenuButtons.Visibility = Visibility.Hidden;
                xProgressBar.Visibility = Visibility.Hidden;
                LayoutRoot.Children.Remove(CameraExplorerSplitter);
                LayoutRoot.Children.Remove(xHorizontalSplitter);
                LayoutRoot.Children.Remove(xStatusBar);
                xEnableSoftZoomContext.Visibility = Visibility.Visible;
                xStatusBar.Children.Clear();
                xConnectionLabel = null;
                xUserLabel = null;
                CameraExplorerSplitter = null;
                xHorizontalSplitter = null;
                xStatusBar = null;
                CameraExplorerColumn.MinWidth = 0;
                LayoutRoot.ColumnDefinitions[0].Width = new GridLength(0);
                LayoutRoot.ColumnDefinitions[1].Width = new GridLength(0);
                LayoutRoot.RowDefinitions[1].Height = new GridLength(0);
            }

            // After a forced restart, the window is hidden behind a 60-step countdown dialog that
            // ticks once per second. The dialog closes and the main window reappears when the user
            // presses OK or when the iteration exceeds TotalCount minus 5, that is 55.
            if (Config.ThisViewWasForcefullyRestarted)
            {
                _log.Write("THIS VIEW WAS FORCEFULLY RESTARTED");
                Hide();
                MessageList messageList = new MessageList();
                messageList.PreText = UIText.Get("ErrViewWillRestart");
                messageList.Image = MessageBoxImage.Error;
                messageList.ShowProgressBar = true;
                messageList.TotalCount = 60;

                MessageListWindow win = new MessageListWindow(messageList, UIText.Get("TelviTecView"));
                win.Show();
                MiscUtils.DoRepeatAfterMilliseconds(1000, messageList.TotalCount, delegate(int iteration, RefBool enough)
                                                                                      {
                                                                                          messageList.SuccessCount = iteration;
                                                                                          if (win.MessageBoxResult == MessageBoxResult.OK ||
                                                                                              iteration > (messageList.TotalCount - 5) )
                                                                                          {
                                                                                              win.Close();
                                                                                              enough.Indeed = true;
                                                                                              Show();
                                                                                          }
                                                                                      });

            }
        }

        /// <summary>
        /// Gives other classes access to the camera explorer declared in XAML.
        /// </summary>
        public CameraExplorer MainCameraExplorer
        {
            get
            {
                return cameraExplorer;
            }
        }

        /// <summary>
        /// Runs once, from onContinueInit, before the first doLogon. It initializes the subsystems,
        /// the master-only incident and search panels and the cursors, then broadcasts that
        /// pre-logon initialization is done and shows the ready-for-login label. A forced shutdown
        /// skips all of it.
        /// </summary>
        private void initBeforeFirstLogon()
        {
            if (Config.ForcingShutdown)
            {
                _log.WriteWarning("In shutdown. Abandon initialization.");
                return;
            }

            UIHttp.Initialize();
            ClipManager.Initialize();
            AudioManager.Initialize();
            TrainingDataExtractor.Initialize();
            LiveVideoUI.Initialize();
            if (MiscUtils.IsMasterProcess)
            {
                LiveVideoIncidents.Initialize();
                IncidentsUI.xPlaybackPanel.Initialize();
                this.xSearchResults.Initialize();
            }
            CustomCursors.InitializeCustomCursors();
            EventBroadcaster.FireEventInitBeforeFirstLogon();
            setUserLabelText(UIText.Get("ReadyForLogin"));
            updateControlsDependingOnPreferences();
        }

        /// <summary>
        /// Syncs the live popup checkbox with the config. It runs after initialization and again
        /// after the preferences dialog closes, since that dialog may change the setting.
        /// </summary>
        private void updateControlsDependingOnPreferences()
        {
            xLivePopupOnAlarmCheckBox.IsChecked = _config.LivePopup;
        }

        /// <summary>
        /// Chooses credentials, then after a 50 ms delay tears down the previous session and passes
        /// them to loginToServer. An extension reuses the security manager's current credentials.
        /// The master uses the stored auto-login settings or, unless reconnecting, remembered
        /// Windows-user credentials or the login dialog; forceLoginWnd bypasses auto-login.
        /// </summary>
        private void doLogon(bool forceLoginWnd = false, bool reConnect = false)
        {
            _log.WriteInfo("doLogon: forceLoginWnd: {0}, reConnect: {1}", forceLoginWnd, reConnect);
            if (Config.ForcingShutdown)
            {
                _log.WriteWarning("In shutdown. Abandon logon.");
                return;
            }

            String logonName = String.Empty;
            String password = String.Empty;

            if (!MiscUtils.IsMasterProcess)
            {
                logonName = _sm.CurrentLoginUsername;
                password = _sm.CurrentLoginPassword;
            }
            else
            {
                if (_sm.AutoLogin)
                {
                    logonName = Properties.Settings.Default.AutoLoginName;
                    password = Properties.Settings.Default.AutoLoginPassword;
                }
            }

            if (MiscUtils.IsMasterProcess && (!_sm.AutoLogin || forceLoginWnd) && !reConnect)
            {
                bool gotCredentials = false;
                if (Config.IsCurrentWindowsUserRemembered)
                {
                    _log.WriteInfo("Logging In for the first time in this View session");
                    gotCredentials = Config.GetTelviTecCredentialsOfCurrentWindowsUser(ref logonName, ref password);
                    if (gotCredentials)
                    {
                        _log.WriteInfo("Logging In using remembered credentials of user {0}", logonName);
                    }
                }

                if (!gotCredentials)
                {
                    LogInWindow getUserCredentialsWindow = new LogInWindow();

                    bool? gotResult = Misc.ShowModalDialog(getUserCredentialsWindow, this);

                    // Cancelling or closing the dialog returns before anything is torn down, so
                    // the current session stays as it was.
                    if (gotResult.GetValueOrDefault() && gotResult == true)
                    {
                        logonName = getUserCredentialsWindow.xLogonName.Text;
                        password = getUserCredentialsWindow.xPassword.Password;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            _log.WriteVerbose("Main Window - before login");

            // Order inside the delayed step: stop the backup timer and save incidents; close the
            // extensions; clean up; wait for the incident backup; subscribe to the login result;
            // log in.
            MiscUtils.DoAfterMilliseconds(50, 
                                          delegate
                                              {
                                                  if (_backupIncidentTimer != null)
                                                  {
                                                      _backupIncidentTimer.Stop();
                                                      _im.SaveIncidents();
                                                  }

                                                  if (MiscUtils.IsMasterProcess && _evm != null && _evm.IsExtendedViewOpen)
                                                  {
                                                      _log.WriteInfo("doLogon: CloseAllExtensions");

                                                      _evm.CloseAllExtensions();
                                                      // Marks the extensions as closed by logon rather
                                                      // than by the user. The completion callback in
                                                      // loginToServer reads this flag to reopen them after
                                                      // the new login.
                                                      Config.ForcedExtendedLiveViewDown = true;
                                                  }


                                                  _log.WriteInfo("doLogon: cleanupBeforeLogin: onLogoff: false");

                                                  cleanupBeforeLogin(false);

                                                  if (_backupIncidentTimer != null)
                                                  {
                                                      _backupIncidentTimer = null;
                                                      // Blocks the GUI thread until the incident backup
                                                      // signals completion, so the new session starts only
                                                      // after incidents are written.
                                                      _im.BackupCompleteHandle.WaitOne();
                                                  }

                                                  // Removing the handler before adding it keeps a
                                                  // single subscription even when doLogon runs
                                                  // repeatedly. The handler also removes itself once
                                                  // it fires.
                                                  _sm.EventUserLoggedOnToServer -= on_EventUserLoggedOnToServer;
                                                  _sm.EventUserLoggedOnToServer += on_EventUserLoggedOnToServer;

                                                  _userName = logonName;

                                                  // On reconnect, the security manager's stored
                                                  // session credentials are used instead of the ones
                                                  // chosen above.
                                                  if (reConnect)
                                                      loginToServer(_sm.CurrentLoginUsername, 
                                                                    _sm.CurrentLoginPassword);
                                                  else
                                                      loginToServer(logonName, password);
                                              } );
        }


        /// <summary>
        /// Connects on a background thread at below-normal priority, and logs in on the GUI thread
        /// when that thread completes. The worker first logs off an existing connection, then calls
        /// ConnectToServer at most twice. After a first failure it restarts the server and retries
        /// once, and it gives up early if the restart fails. The progress started here is stopped
        /// in the completion callback whatever the outcome.
        /// </summary>
        private void loginToServer(String name, String password)
        {
            // we start progress here, but stop it when the login thread completes
            Progress.Start();

            MiscUtils.DoThread("Login", 100000,
                                () =>
                                {
                                    _log.WriteInfo("Login thread started");

                                    if (_wsw.ServerConnected)
                                    {
                                        _log.WriteInfo("Login thread: ServerConnected. _sm.Logoff (fireEvent: true);");
                                        _sm.Logoff(true, true);
                                    }
                                    else
                                    {
                                        _log.WriteInfo("Login thread: Server is not Connected yet");
                                    }

                                    for (int i = 0; i < 2; ++i)
                                    {
                                        _log.WriteInfo("Login thread: calling ConnectToServer. Attempt {0}", i + 1);

                                        if (_wsw.ConnectToServer(true))
                                            break;

                                        if (i > 0)
                                            break;

                                        if (!App.RestartServer())
                                            break;
                                    }
                                },
                                ex =>
                                {
                                    _log.WriteInfo("Login thread completed:  Proceeding in GUI thread.");

                                    Progress.Stop();

                                    // A failed connection without an exception is reported with
                                    // the server-start timeout text; an exception replaces that
                                    // text with its own message. In both cases the application
                                    // stops.
                                    String err = UIText.Get("ErrServerStartTimeout");
                                    if (ex != null)
                                    {
                                        _log.WriteError("Login thread: Exception: " + ex.Message);
                                        err = ex.Message;
                                    }

                                    bool isConnected = _wsw.ServerConnected;

                                    if ( !isConnected)
                                    {
                                        _log.WriteWarning("Login thread: Could not connect. About to stop View...");
                                        CyvitixMessageBox.ShowErrorText(UIText.Format("ErrServerLiteStart", err));
                                        App.StopApp();
                                        return;
                                    }

                                     // The outcome is reported through EventUserLoggedOnToServer,
                                     // which doLogon subscribed to before calling here.
                                     _sm.Login(name, password);

                                     // The master reopens the extended live view on its first
                                     // login if that is configured, or on a later login when the
                                     // logon cleanup had closed it. In both cases the forced-down
                                     // flag is cleared first.
                                     if (MiscUtils.IsMasterProcess)
                                     {
                                         if (!Config.AlreadyLoggedInOnce)
                                         {
                                             Config.AlreadyLoggedInOnce = true;
                                             Config.ForcedExtendedLiveViewDown = false;

                                             if (Config.IsShowExtendedVideo)
                                                 on_ExtendedLiveVideo(null, null);
                                         }
                                         else if (Config.ForcedExtendedLiveViewDown)
                                         {
                                             Config.ForcedExtendedLiveViewDown = false;

                                             if (Config.IsShowExtendedVideo)
                                                 on_ExtendedLiveVideo(null, null);
                                         }
                                     }
                                },
                                ThreadPriority.BelowNormal);
        }

        /// <summary>
        /// Rebuilds the session once the server confirms the login. It clears and reloads the
        /// camera tree, checks archiver status in the master, and hooks the progress events and the
        /// one-minute pulse. The master then prepares incident restoration, while an extension
        /// creates its soft-zoom context window and announces itself to the master. Polling starts
        /// last. cleanupBeforeLogin removes the progress hooks, so additions here must be matched
        /// there.
        /// </summary>
        private void initAfterLogin()
        {
            //To make sure we don't have leftover trees from other servers
            _dm.CleanupCameraTree();

            _log.WriteVerbose("Initializing camera tree");
            cameraExplorer.Initialize();
            cameraExplorer.xCameraTree.UnselectAll();

            if (MiscUtils.IsMasterProcess)
            {
                // A synchronous check at login. Later archiver status changes go through
                // checkArchiverStatusAsync instead.
                ResultString res = checkArchiverStatus();
                showArchiverStatus(res);
            }

            // These handlers are removed in cleanupBeforeLogin. One added here but not removed
            // there would fire once more for every login.
            Progress.EventStartAsymptoticProgress += onStartAsymptoticProgress;
            Progress.EventStartProgressAnimation += onStartProgressAnimation;
            Progress.EventUpdateProgress += onUpdateProgress;
            Progress.EventStopAsymptoticProgress += onStopAsymptoticProgress;
            Progress.EventStopUpdateProgress += onStopUpdateProgress;
            Progress.EventCompleteAsymptoticProgress += onCompleteAsymptoticProgress;
            
            _log.WriteVerbose("calling InitTree");
            cameraExplorer.InitTree();
            cameraExplorer.xCameraTree.AllowNodeEditing = true;

            // Pulse timers are started here and again on the first camera logon, and stopped in
            // cleanupBeforeLogin.
            Pulse.StartPulseTimers();
            Pulse.EventOneMinute += on_EventOneMinute;

            if (MiscUtils.IsMasterProcess)
                _im.PrepareIncidentRestoration();
            else
            {
                // The window is created once per process and reused across logins. Its first
                // render applies the saved bounds.
                if (_softZoomContextWindow == null)
                {
                    _softZoomContextWindow = new SoftZoomContextWindow();
                    _softZoomContextWindow.ContentRendered += on_softZoomContextWindowContentRendered;
                    _softZoomContextWindow.EventSoftZoomContextEnableChanged += on_EventSoftZoomContextEnableChanged;
                }
                // The master records this extension's session only when told, and sends it
                // commands only then.
                _evm.NotifyExtensionStarted(true.ToString());
            }
            
            SearchManager.GetInstance().EventCriterionChanged += on_EventSearchCriterionChanged;

            // Notifications (incidents, camera states, search results, peer-to-peer messages)
            // arrive only while polling runs; cleanupBeforeLogin stops it.
            _wsw.StartPolling(Config.PollingPeriodSecs);
        }

        /// <summary>
        /// Ends the current session's UI: it unhooks the progress handlers, clears the bar, drops
        /// the device refresh timer, stops polling and the pulse timers, disables the views and
        /// resets the camera explorer. doLogon calls it with onLogoff false and onLogOff with true.
        /// The explorer reset also receives true when the server is no longer connected.
        /// </summary>
        private void cleanupBeforeLogin(bool onLogoff)
        {
            _log.WriteInfo("cleanupBeforeLogin: onLogoff: {0}", onLogoff);
            Progress.EventStartAsymptoticProgress -= onStartAsymptoticProgress;
            Progress.EventStartProgressAnimation -= onStartProgressAnimation;
            Progress.EventUpdateProgress -= onUpdateProgress;
            Progress.EventStopAsymptoticProgress -= onStopAsymptoticProgress;
            Progress.EventStopUpdateProgress -= onStopUpdateProgress;
            Progress.EventCompleteAsymptoticProgress -= onCompleteAsymptoticProgress;

            stopProgress();
            

            if (_refreshDisconnectedDevicesTimer != null)
            {
                // Dropping the reference lets on_EventUserLoggedOnToServer create a fresh timer
                // after the next login, since it only creates one while the field is null.
                _refreshDisconnectedDevicesTimer.Tick -= on_refreshDisconnectedDevices;                    
            }
            _refreshDisconnectedDevicesTimer = null;

            if (_wsw != null) _wsw.StopPolling();


            Pulse.StopPulseTimers();

            disableViews();
            cameraExplorer.Reset(onLogoff || !WebServiceWrapper.GetInstance().ServerConnected);
        }

        /// <summary>
        /// Returns the controls to the logged-out state. A non-live current view becomes
        /// hit-testable again, and live video becomes non-hit-testable while quasi-modal dialogs
        /// are open. Live video is selected when the exports view is not shown and neither the
        /// archive nor the search toggle is enabled. In the master, the incidents, rules, password
        /// and user management controls stay disabled until on_CameraLoginStatusChanged enables
        /// them again.
        /// </summary>
        private void disableViews()
        {
            if (_curView != LiveVideoUI)
            {
                _curView.IsHitTestVisible = true;
                if (_numQuasiModalDialogsVisible > 0)
                    LiveVideoUI.IsHitTestVisible = false;
            }

            if ((ExportedItemsToggle.IsChecked != true) &&
                !ArchiveToggle.IsEnabled && !SearchToggle.IsEnabled)
            {
                LiveVideoToggle.IsChecked = true;
            }

            if (MiscUtils.IsMasterProcess)
            {
                IncidentsToggle.IsEnabled = false;
                RulesToggle.IsEnabled = false;

                xChangePassword.IsEnabled = false;
                xUserManagement.IsEnabled = false;
            }
        }

        /// <summary>
        /// Wired to keyboard input, file dialogs and incident acknowledgements, so any of these
        /// silences a playing alarm.
        /// </summary>
        private void stopSound()
        {
            _soundPlayer.Stop();
        }

        /// <summary>
        /// Runs checkArchiverStatus on a worker thread and shows its result in the completion
        /// callback. If the worker reports an exception, that is logged as a timeout and no message
        /// is shown. The lambda writes res on the worker, and the callback reads it afterwards.
        /// </summary>
        private void checkArchiverStatusAsync()
        {
            ResultString res = "";
            MiscUtils.DoThread("getArchiverStatusThread", 60000, () => res = checkArchiverStatus(),
                               ex =>
                               {
                                   if (ex != null)
                                   {
                                       _log.WriteError("Timeout in call to GetArchiverStatus");
                                       return;
                                   }

                                   showArchiverStatus(res);
                               },
                               ThreadPriority.BelowNormal);
        }

        // return OK==false to indicate fatal error
        private ResultString checkArchiverStatus()
        {
            // There are three outcomes. With no status, or any status other than DISK_FULL, the
            // result is OK with an empty message. DISK_FULL with a known store path gives a
            // warning naming the upper-cased drive root; for example, d:\video gives "D:\".
            // DISK_FULL with no configuration or no store path gives an error with OK set to
            // false. A relative store path has an empty root and produces no message.
            ResultString res = "";
            res.OK = true;

            ArchiverStatus a = _wsw.GetArchiverStatus();

            if (a != null && a.statusCode == ArchiverStatusCode.DISK_FULL)
            {
                ArchiverConfiguration c = _wsw.GetArchiverConfiguration();
                if(c!=null && c.storePath!=null)
                {
                    string driveName = Path.GetPathRoot(c.storePath);

                    if(driveName!="")
                    {
                        res.Message = String.Format(UIText.Get("LowDiskSpaceWarning"), driveName.ToUpper());
                    }
                }else
                {
                    Logger.Fail("Archiver Configuration is null.");
                    res.Message = UIText.Get("ErrArchiverConfigurationNull");
                    res.OK = false;
                }
            }


            return res;
        }

        /// <summary>
        /// An empty message shows nothing; otherwise the message is shown as a warning or an error
        /// according to OK.
        /// </summary>
        private void showArchiverStatus(ResultString res)
        {
            if (res.Message != "")
            {
                if (res.OK)
                    CyvitixMessageBox.ShowWarningText(this, res.Message);
                else
                    CyvitixMessageBox.ShowErrorText(this, res.Message);
            }
        }

        /// <summary>
        /// Records till as the milestone that xProgressBar_ValueChanged watches, then animates the
        /// bar's Value from from to till. FillBehavior.Stop releases the animated value when the
        /// animation ends instead of holding till.
        /// </summary>
        private void startProgressAnimation(double from, double till, double milliseconds)
        {
            // we don't want to see progress bar in extended video
            if (MiscUtils.IsMasterProcess)
            {
                _progressMilestone = till;

                Duration duration = new Duration(TimeSpan.FromMilliseconds(milliseconds));
                DoubleAnimation doubleAnimation = new DoubleAnimation(from, till, duration, FillBehavior.Stop);

                xProgressGrid.Visibility = Visibility.Visible;
                xProgressBar.BeginAnimation(RangeBase.ValueProperty, doubleAnimation);
            }
        }

        /// <summary>
        /// In update mode an asymptotic stop is ignored, so explicit percentages are cleared only
        /// by calling stopProgress directly.
        /// </summary>
        private void stopAsymptoticProgress()
        {
            if (_progressUpdateMode)
                return;

            stopProgress();
        }

        /// <summary>
        /// BeginAnimation with null removes any running animation, so the zero assigned next takes
        /// effect. stopProgressTimer nulls the timer before calling back into this method, so the
        /// nested call finds no timer and the recursion ends after one level.
        /// </summary>
        private void stopProgress()
        {
            _progressUpdateMode = false;

            xProgressBar.BeginAnimation(RangeBase.ValueProperty, null);
            xProgressBar.Value = 0;
            xProgressGrid.Visibility = Visibility.Hidden;

            if (_progressTimer != null)
                stopProgressTimer();

            _log.WriteDebug("stopProgress");
        }

        /// <summary>
        /// Entering update mode clears any animation and starts the 120 s timeout once; later
        /// updates only set the value. The bar never shows less than 5, so 0 displays as 5 and 40
        /// as 40. Extension processes ignore updates.
        /// </summary>
        private void updateProgress(double percent)
        {
            if (!MiscUtils.IsMasterProcess)
                return;

            if (!_progressUpdateMode)
            {
                stopProgress();
                _progressUpdateMode = true;

                startProgressTimer();
            }

            xProgressGrid.Visibility = Visibility.Visible;
            xProgressBar.Value = Math.Max(percent, 5);
        }

        /// <summary>
        /// Runs a short animation from 100 to 101 over 500 ms. The value reaching 100 makes
        /// xProgressBar_ValueChanged hide the bar 500 ms later.
        /// </summary>
        private void completeAsymptoticProgress()
        {
            if (_progressUpdateMode)
                return;

            startProgressAnimation(100, 101, 500);
        }

        /// <summary>
        /// Created only when entering update mode, so the timeout counts from the first update, not
        /// the latest one.
        /// </summary>
        private void startProgressTimer()
        {
            _log.WriteDebug("startProgressTimer");
            _progressTimer = new DispatcherTimer();
            _progressTimer.Tick += on_progressTimer_Tick;
            _progressTimer.Interval = TimeSpan.FromSeconds(PROGRESS_TIMEOUT_IN_SECONDS);
            _progressTimer.Start();
        }

        private void stopProgressTimer()
        {
            if (_progressTimer != null)
            {
                _progressTimer.Stop();
                _progressTimer = null;
                stopProgress();
            }
        }

        private void on_progressTimer_Tick(Object sender, EventArgs e)
        {
            _log.WriteDebug("on_progressTimer_Tick");
            stopProgressTimer();
        }

        /// <summary>
        /// Adds a Test button at the bottom of column 0 that fires the ad hoc test event. Marking
        /// AdHocTestStarter afterwards keeps the button from being added a second time.
        /// </summary>
        private void makeButtonToInvokeDebugDashboard()
        {
            if (!AdHocTestStarter.IsInitialized)
            {
                ViqButton xButton = new ViqButton();
                xButton.Content = "Test";
                xButton.VerticalAlignment = VerticalAlignment.Bottom;
                xButton.HorizontalAlignment = HorizontalAlignment.Left;
                xButton.Margin = new Thickness(0, 0, 0, 100);
                Grid.SetColumn(xButton, 0);
                Grid.SetRow(xButton, 1);
                LayoutRoot.Children.Add(xButton);

                xButton.ToolTip = "Ad hoc test";
                xButton.Click 
                    += (sender, e) => AdHocEventThrower.FireEventAdHocTest();

                AdHocTestStarter.SetAdHocTest();
            }
        }

        /// <summary>
        /// The null check matters because an extension process nulls both labels in the
        /// constructor.
        /// </summary>
        private void setConnectionLabelText(String status)
        {
            if (xConnectionLabel != null)
                xConnectionLabel.Text = status;
        }

        private void setUserLabelText(String userName)
        {
            if (xUserLabel != null)
                xUserLabel.Text = userName;
        }

        private void finishMainWindow()
        {
            Config.Finish();
        }

        /// <summary>
        /// Suppresses the LocationChanged event while the window's current size differs from the
        /// size in the saved extension position file, so on_LocationChanged does not store a
        /// position applied midway through a resize. Before the config is loaded the method returns
        /// early, so no LocationChanged is raised. A missing or unreadable file lets the event
        /// through.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            if (_config == null)
                return;

            var positionFile = _config.GetExtendedLiveViewPositionFile();

            if (File.Exists(positionFile))
            {
                try
                {
                    var x = ObjectSerializer<PersistentWindowPosition>.DeSerialize(positionFile);
                    if (x != null)
                    {
                        Rect r = Win32.GetWindowRect(this);

                        // If sizes are different then do not reset position, because this is writing
                        // after size is re-assigned but before position. Then this is the position
                        // windows puts in and ruins what it should be.
                        if (r.Width != x.WindowPosition.Width || r.Height != x.WindowPosition.Height)
                            return;
                    }
                }
                catch (Exception )
                {
                }
            }

            base.OnLocationChanged(e);
        }

        /// <summary>
        /// Only an extension saves its position; the write is handed to MiscUtils.DoRarely under a
        /// fixed key with the 500 ms constant. While the window is maximized, the record is reread
        /// from disk so the stored normal bounds survive and only the state changes. Bounds are
        /// captured only when the window is Normal and was already Normal, so a rectangle taken
        /// mid-transition is not stored. The soft-zoom context window's bounds are saved too.
        /// </summary>
        private void saveWindowPosition()
        {
            if (MiscUtils.IsMasterProcess)
                return;

            MiscUtils.DoRarely(INITIALLY_HIDDEN_MILLISECONDS, "SaveMainWindowPosition",
                () =>
                    {
                        var positionFile = _config.GetExtendedLiveViewPositionFile();

                        try
                        {
                            if (WindowState == WindowState.Maximized)
                                _persistentPosition = ObjectSerializer<PersistentWindowPosition>.DeSerialize(positionFile);

                            if (_persistentPosition == null)
                                _persistentPosition = new PersistentWindowPosition();

                            if (WindowState == WindowState.Normal && WindowState == _lastWindowState)
                                _persistentPosition.WindowPosition = Win32.GetWindowRect(this);

                            _persistentPosition.WindowState = WindowState;

                            if (_softZoomContextWindow != null)
                                _persistentPosition.SoftZoomContextWindowPosition = Win32.GetWindowRect(_softZoomContextWindow);

                            ObjectSerializer<PersistentWindowPosition>.Serialize(_persistentPosition, positionFile);
                        }
                        catch (Exception x)
                        {
                            _log.WriteError("Failed to save MainWindow position. Reason: {0}", x.Message);
                        }
                    }, false);
        }

        /// <summary>
        /// Extension only; it runs once, from onContinueInit. A missing file gives a default
        /// record. The saved bounds are applied and the state is forced to Normal. If the saved
        /// state was Maximized, the window is maximized 5 ms later, so it first sits at its saved
        /// normal bounds and is maximized from there.
        /// </summary>
        private void restoreWindowPosition()
        {
            if (MiscUtils.IsMasterProcess)
                return;
            
            var positionFile = _config.GetExtendedLiveViewPositionFile();

            if (File.Exists(positionFile))
                _persistentPosition = ObjectSerializer<PersistentWindowPosition>.DeSerialize(positionFile);
            else
                _persistentPosition = new PersistentWindowPosition();

            System.Windows.WindowState windowStateToRestore = _persistentPosition.WindowState;

            Left = _persistentPosition.WindowPosition.X;
            Top = _persistentPosition.WindowPosition.Y;
            Width = _persistentPosition.WindowPosition.Width;
            Height = _persistentPosition.WindowPosition.Height;

            WindowState = WindowState.Normal; // restore back from Maximized first

            if (windowStateToRestore == System.Windows.WindowState.Maximized)
            {
                GenericEventHandler restoreToMaximized = () => WindowState = windowStateToRestore;

                int delay = 5; // try 5 ms after
                MiscUtils.DoAfterMilliseconds(delay, restoreToMaximized);
            }
        }

        /// <summary>
        /// Restores the window from minimized, then keeps Topmost on for only 100 ms, which raises
        /// the window above others without leaving it always on top. Used when the master tells an
        /// extension to restore.
        /// </summary>
        public void BringWindowToFront()
        {
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;

            Topmost = true;

            MiscUtils.DoAfterMilliseconds(100, () => Topmost = false);
        }

        // bug 24220
        private void startMainWindowInSecondaryScreen()
        {
            //start main window on secondary monitor if it exists
            MiscUtils.DoAfterMilliseconds(INITIALLY_HIDDEN_MILLISECONDS, () =>
                     {
                         // Runs 500 ms after construction. With two or more screens it takes the
                         // second entry, or the first one when the second lies to its left. It
                         // then moves the window to that screen's working area and maximizes it
                         // there. With a single screen nothing changes.
                         Screen[] screens = Screen.AllScreens;
                         if (screens.Length > 1)
                         {
                             Screen sndScr = screens[1];

                             System.Drawing.Rectangle r = sndScr.WorkingArea;
                             // the outputs may be swapped
                             var primaryScreen = screens[0];
                             var primaryRect = primaryScreen.WorkingArea;
                             if (r.Left < primaryRect.Left)
                                 sndScr = primaryScreen;

                             WindowState = WindowState.Normal;
                             Top = sndScr.WorkingArea.Top;
                             Left = sndScr.WorkingArea.Left;

                             WindowState = WindowState.Maximized;
                         }
                     });
        }

        /// <summary>
        /// Enables or disables the view switch buttons, the main popup, the current view and the
        /// explorer together. The live incidents strip and the search results are first made
        /// hit-testable, and follow accessible only when restrictAccessToSellar is true. The
        /// editing-mode text is hidden when access returns, and left as it is otherwise.
        /// </summary>
        private void updateAccessToControls(bool accessible, bool restrictAccessToSellar)
        {
            Misc.Enable(xViewSwitchButtons, accessible);
            Misc.Enable(xMainPopup, accessible);

            if (accessible)
                xEditingModeText.Visibility = Visibility.Collapsed;

            _curView.IsHitTestVisible = accessible;
            cameraExplorer.xToolBar.IsHitTestVisible = accessible;
            cameraExplorer.xCameraTree.IsHitTestVisible = accessible;
            LiveVideoIncidents.IsHitTestVisible = true;
            xSearchResults.IsHitTestVisible = true;
            
            if (restrictAccessToSellar)
            {
                LiveVideoIncidents.IsHitTestVisible = accessible;
                xSearchResults.IsHitTestVisible = accessible;
            }
        }

        /// <summary>
        /// A one-shot handler: it removes itself first, so a later login result is handled only if
        /// doLogon subscribes again. On success, the master shows or hides the extended live video
        /// button according to the config and starts the 3-minute device refresh timer if none
        /// exists. initAfterLogin follows 50 ms later.
        /// </summary>
        private void on_EventUserLoggedOnToServer(bool success)
        {
            _log.WriteInfo("on_EventUserLoggedOnToServer: success={0}", success);

            _sm.EventUserLoggedOnToServer -= on_EventUserLoggedOnToServer;

            if (!success) return;

            if (MiscUtils.IsMasterProcess)
            {
                if (_config.EnableExtendedLiveVideo)
                {
                    xExtendedLiveVideo.Visibility = Visibility.Visible;
                }
                else
                {
                    xExtendedLiveVideo.Visibility = Visibility.Collapsed;
                }

                if (_refreshDisconnectedDevicesTimer == null)
                {
                    _refreshDisconnectedDevicesTimer = new DispatcherTimer();
                    _refreshDisconnectedDevicesTimer.Interval = new TimeSpan(0, REFRESH_DEVICE_STATE_INTERVAL, 0);
                    _refreshDisconnectedDevicesTimer.Tick += on_refreshDisconnectedDevices;
                    _refreshDisconnectedDevicesTimer.Start();
                }
            }

            setUserLabelText(String.Format(UIText.Get("CurrentUserFormat"), _userName));

            // Waits 50 milliseconds to allow enough time for log off
            // This avoids a race condition
           MiscUtils.DoAfterMilliseconds(50,delegate
                                         { initAfterLogin(); }); 
        }

        /// <summary>
        /// Master only. The first camera logon starts the pulse timers and, once per session, a
        /// 5-minute incident backup timer together with incident restoration. The null check keeps
        /// restoration from starting twice.
        /// </summary>
        private void onUserLogggedOnToFirstCamera()
        {
            if (!MiscUtils.IsMasterProcess)
                return;

            Pulse.StartPulseTimers();

            if (_backupIncidentTimer == null)
            {
                _backupIncidentTimer = new DispatcherTimer();
                _backupIncidentTimer.Interval = new TimeSpan(0, 5, 0); // fire timer every 5 minutes
                _backupIncidentTimer.Tick += on_BackupIncidentTimerTick;
                _backupIncidentTimer.Start();

                _im.StartRestoringIncidents();
            }
        }

        /// <summary>
        /// Handles both camera logon and logoff. It enables the menu items and view toggles again,
        /// gating user management, rules and teach each by its own IsForbidden check, then
        /// refreshes that camera's tree node.
        /// </summary>
        private void on_CameraLoginStatusChanged(ServerViqID cameraId)
        {
            xChangePassword.IsEnabled = true;
            xUserManagement.IsEnabled = !_sm.IsForbidden(4096);

            IncidentsToggle.IsEnabled = true;

            RulesToggle.IsEnabled = !_sm.IsForbidden(64);

            ArchiveToggle.IsEnabled = true;
            ExportedItemsToggle.IsEnabled = true;

            TeachToggle.IsEnabled = !_sm.IsForbidden(4194304);
            setUserLabelText(String.Format(UIText.Get("CurrentUserFormat"), _sm.CurrentLoginUsername));
            cameraExplorer.xCameraTree.RefreshTreeNode(cameraId);
        }

        private void onConnectedToServer(int state, bool isLoggedOff)
        {
            switch (state)
            {
            case 0:
                setConnectionLabelText(UIText.Get("Disconnected"));
                Misc.Enable(xMidToolbarButtons, false);
                break;
            case 1:
                setConnectionLabelText(UIText.Get("Loading"));
                Misc.Enable(xMidToolbarButtons, false);
                break;
            case 2:
                setConnectionLabelText(UIText.Get("Connecting"));
                Misc.Enable(xMidToolbarButtons, false);
                break;
            case 3:
                Misc.Enable(xMidToolbarButtons, !isLoggedOff);

                int i = App.WebServiceUrl.IndexOf(':');
                if (i > 0)
                {
                    String url = App.WebServiceUrl.Substring(i + 3);
                    i = url.IndexOf(':');
                    if (i > 0)
                    {
                        url = url.Substring(0, i);
                        if (url != "")
                        {
                            // Loopback addresses are shown as a localized text and are not looked
                            // up.
                            if (url.ToLower() == "localhost" || url == "127.0.0.1")
                                url = UIText.Get("localhost");
                            else
                            {
                                IPHostEntry entry = Dns.GetHostEntry(url);
                                url = entry.HostName;
                            }

                            setConnectionLabelText(String.Format(UIText.Get("ConnectedTo"), url));
                        }
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Once no camera logins are left, the controls return to the logged-out state.
        /// </summary>
        private void onNoLoggedOnCamerasLeft()
        {
            disableViews();
        }

        /// <summary>
        /// The special key set opens the special settings only for an administrator on at least one
        /// camera, or when no camera is logged in. Ctrl+Shift+Alt+D opens the debug dashboard.
        /// </summary>
        private void OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            
            if (MiscUtils.IsSpecialKeySetPressed(e))
            {
                if (_sm.IsAdministratorOnAtLeastOneCamera ||
                    _sm.NumLoggedInCameras == 0)
                {
                    SpecialSettings specialSettings = new SpecialSettings();
                    Misc.ShowModeless(specialSettings);
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) > 0 && (Keyboard.Modifiers & ModifierKeys.Shift) > 0 && (Keyboard.Modifiers & ModifierKeys.Alt) > 0 && e.Key == Key.D)
            {
                DebugDashboard.LoadDebugIniAndOpen();
            }
        }

        /// <summary>
        /// StaysOpen false lets the popup close on a click outside it.
        /// </summary>
        private void DisplayMainCommandPopup(object sender, RoutedEventArgs e)
        {
            if (!MainCommandPopup.IsOpen)
            {
                MainCommandPopup.IsOpen = true;
                MainCommandPopup.StaysOpen = false;
            }
        }

        /// <summary>
        /// _curView is set before the Alive check, so later handlers find a current view even when
        /// startup stops here. The rest of startup waits for the first ContentRendered.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            _log.WriteInfo("Loading Main window");
            _curView = LiveVideoUI;

            if (!Config.Alive)
                return;

            adjustLayout();

            ContentRendered += MainWindow_ContentRendered;
        }

        /// <summary>
        /// Master only. It splits the combined width of the explorer and view columns so that the
        /// view column gets the widest width any main view needs, but never leaves the explorer
        /// below its minimum width. Both columns are then set as star proportions of that split.
        /// </summary>
        private void adjustLayout()
        {
            if (!MiscUtils.IsMasterProcess)
                return;

            double sumWidth = CameraExplorerColumn.ActualWidth + CurrentViewColumn.ActualWidth;
            double viewWidth = Math.Max(LiveVideoUI.OptimumWidth, IncidentsUI.OptimumWidth);
            viewWidth = Math.Max(viewWidth, RulesUI.OptimumWidth);
            viewWidth = Math.Max(viewWidth, CurrentViewColumn.ActualWidth);
            viewWidth = Math.Max(viewWidth, sumWidth - CameraExplorer.OPTIMAL_WIDTH); // don't let the explorer get wider than 320
            
            if (viewWidth >= sumWidth)
                viewWidth = sumWidth - CameraExplorerColumn.MinWidth;

            if (sumWidth > viewWidth)
            {
                CurrentViewColumn.Width = new GridLength(viewWidth, GridUnitType.Star);
                CameraExplorerColumn.Width = new GridLength(sumWidth - viewWidth, GridUnitType.Star);
            }

            // Gives the video row a 16:9 height for the view width, with at least 100 left for the
            // timeline. Example: viewWidth 1607, screen height 1080 and row 2 at 30 give lowerPart
            // 1050 and upperPart 900 + 83 = 983. The timeline gets max(67, 100) = 100, so the rows
            // become 950* and 100*, unless 950 is below LiveVideoUI.MinHeight.
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            double lowerPart = screenHeight - LayoutRoot.RowDefinitions[2].ActualHeight;
            double upperPart = (viewWidth - 7) / 16 * 9 + 83; // '9/16' the ratio, '83' is title bars
            double tlPart = Math.Max(lowerPart - upperPart, MIN_DEFAULT_TIMELINE_PANEL_HEIGHT);
            if (lowerPart - tlPart < LiveVideoUI.MinHeight)
            {
                upperPart = LiveVideoUI.MinHeight;
                tlPart = lowerPart - upperPart;
            }

            if (tlPart > 0)
            {
                LayoutRoot.RowDefinitions[0].Height = new GridLength(lowerPart - tlPart, GridUnitType.Star);
                LayoutRoot.RowDefinitions[1].Height = new GridLength(tlPart, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Handles the first render only, then unsubscribes itself. It warns about a DPI other than
        /// 96, with OS-specific advice, or else about a primary screen below 1280x768. It then
        /// initializes the UI time zone and maximizes the master.
        /// </summary>
        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            bool splashScreenIsRunning = MiscUtils.CheckSplashScreen();

            Screen mainScreen = Screen.PrimaryScreen;
            int width = mainScreen.Bounds.Width;
            int height = mainScreen.Bounds.Height;
            if (NativeMethods.DPI != 96)
            {
                String os = "";
                if (SysInfo.IsWindowsXP)
                    os = UIText.Get("DpiOnWindowsXP");
                else if (SysInfo.IsWindowsVista)
                    os = UIText.Get("DpiOnWindowsVista");
                else if (SysInfo.IsWindows7)
                    os = UIText.Get("DpiOnWindows7");

                CyvitixMessageBox.ShowWarningText(this,
                                              UIText.Get("WarningScreenDpiIncorrect") + "\r\n\r\n" + os);
            }
            else if (width < MIN_HORZ_RES || height < MIN_VERT_RES)
            {
                CyvitixMessageBox.ShowWarning("WarningScreenResolutionTooLow");
            }

            cameraExplorer.LayoutRoot_SizeChanged(null, null);
            
            _log.WriteInfo("Main window content rendered");

            ContentRendered -= MainWindow_ContentRendered;
            
            UITimeZone.Init();
            _log.WriteInfo("UITimeZone initialized");

            if (MiscUtils.IsMasterProcess)
            {
                WindowState = WindowState.Maximized;
                setConnectionLabelText(UIText.Get("Connecting"));
            }

            // Hook up to size changed event _after_ setting window size
            SizeChanged += onSizeChanged;

            LocationChanged += on_LocationChanged;

            // onContinueInit runs 100 ms later while a splash screen is running, and 10 ms later
            // otherwise.
            int delay = 100;
            if (!splashScreenIsRunning)
                delay = 10;

            // On Windows XP the window renders in software only.
            if (SysInfo.IsWindowsXP)
            {
                var source = PresentationSource.FromVisual(this) as HwndSource;
                var target = source.CompositionTarget;
                target.RenderMode = RenderMode.SoftwareOnly;
            }

            if (Config.ThisViewWasForcefullyRestarted && !Config.IsCurrentWindowsUserRemembered)
            {
                CyvitixMessageBox.ShowErrorText(UIText.Get("ErrViewRestarted"));
            }

            MiscUtils.DoAfterMilliseconds(delay, onContinueInit);
        }

        /// <summary>
        /// The main startup step after the first render. If App.Init fails, startup stops and no
        /// login happens. Otherwise it loads the config and the extension's saved position and
        /// fetches the managers; in MiniView it stops once the web service wrapper is set up. In
        /// normal mode it wires the incident, security, connection, sound and dialog events before
        /// setting up the web service proxy, then initializes and calls doLogon. The cursor is
        /// restored on each of the three exits.
        /// </summary>
        private void onContinueInit()
        {
            Cursor prevCursor = Cursor;
            if (MiscUtils.IsMasterProcess)
                Cursor = Cursors.Wait;

            if (!App.Init())
            {
                Cursor = prevCursor;
                return;
            }
            _log.WriteVerbose("App initialized");

            _config = Config.GetInstance();
            restoreWindowPosition();
            
            if (!DebugIni.MiniView)
            {
                _dm = DataManager.GetInstance();
                _im = IncidentManager.GetInstance();
                _sm = SecurityManager.GetInstance();
                _evm = ExtendedViewManager.GetInstance();

                // Commands an extension receives from the master: restore size, reload the
                // tracking configuration, and reload preferences.
                if (!MiscUtils.IsMasterProcess)
                {
                    _evm.EventRestoreSizeCommand += on_EventRestoreSizeCommand;
                    _evm.EventUpdateIQTrackConfigCommand += on_EventUpdateIQTrackConfigCommand;
                    _evm.EventUpdatePreferencesCommand += on_EventUpdatePreferencesCommand;
                }
                _sm.UpdateDataManager();
            }

            _wsw = WebServiceWrapper.GetInstance();
            _wsw.EventServerRestartRequest += onRestartServer;

            if (DebugIni.QuietAssert)
                Logger.QuietAssert = true;

            if (DebugIni.AdHocTest)
                makeButtonToInvokeDebugDashboard();

            if (DebugIni.MiniView)
            {
                Cursor = prevCursor;
                _log.WriteInfo("MINI VIEW");
                return;
            }

            _im.EventIncidentAdded += onNewIncident;
            _im.TakeAlarmRefreshesFrom(SearchManager.GetInstance());
            _sm.EventUserLoggedOnToFirstCamera += onUserLogggedOnToFirstCamera;
            _sm.EventUserLoggedOnToCamera += on_CameraLoginStatusChanged;
            _sm.EventUserLoggedOffCamera += on_CameraLoginStatusChanged;
            _sm.EventNoLoggedOnCamerasLeft += onNoLoggedOnCamerasLeft;
            _wsw.EventServerConnected += onConnectedToServer;
            
            // The interval is set for each incident in onNewIncident.
            _startSoundTimer = new DispatcherTimer();
            _startSoundTimer.Tick += onSoundTimerTick;
            EventBroadcaster.EventKeyboardInputDetected += stopSound;
            EventBroadcaster.EventFileDialogOpen += stopSound; // for any path, including get report path
            EventBroadcaster.EventQuasiModalDialogVisibleChanged += on_QuasiModalDialogVisibleChanged;

            _im.EventIncidentAckCompleted += on_EventIncidentAcknowledged;
            _im.EventCameraIncidentsAckCompleted += on_EventCameraIncidentsAckCompleted;

            _log.WriteVerbose("bf SetupWebServiceProxy");
            _dm.SetupWebServiceProxy(App.WebServiceUrl, null, null, App.ServerTimeoutSec);
            _log.WriteVerbose("af SetupWebServiceProxy");

            // Archiver status and notification rule changes are handled only by the master.
            if (MiscUtils.IsMasterProcess)
            {
                _wsw.EventArchiverStatusChanged += on_ArchiverStatusChanged;
                _dm.EventNotificationRuleChanged += on_EventNotificationRuleChanged;
            }

            initBeforeFirstLogon();
            Cursor = prevCursor;
            sizeChanged();

            _log.WriteVerbose("onContinueInit: doLogon: forceLoginWnd: false, reConnect: false");
            doLogon();

        }

        /// <summary>
        /// Handles IsVisibleChanged for every view. A view takes over only when it becomes visible,
        /// is a CameraExplorerClient and differs from _curView; any other call only updates whether
        /// tree nodes are selectable. On a switch, the playback window closes, the incidents view
        /// pauses archive video, and the row split is saved when leaving live video or search and
        /// restored when one of them returns. The explorer's spans, selection, permissions and
        /// selection handler are then set for the new view.
        /// </summary>
        private void OnMainViewChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MaintenanceViewPage.EventStartedManagingDevices += on_StartedManagingDevices;
            MaintenanceViewPage.EventFinishedManagingDevices += on_FinishedManagingDevices;

            if (!IsLoaded || !(e.NewValue is bool) || !(bool)e.NewValue || sender == _curView
                || !(sender is CameraExplorerClient))
            {
                // don't allow live view selection if none of the new views is of type CameraExplorerClient
                cameraExplorer.xCameraTree.OverrideNodeNotSelectable = (_curView == null);
                return;
            }

            CameraExplorerClient prevView = _curView;
            _curView = sender as CameraExplorerClient;

            PlaybackWindow.CloseWindow();

            if (prevView == IncidentsUI && IncidentsUI != null)
                IncidentsUI.PauseArchiveVideo();

            if (prevView == LiveVideoUI || prevView == SearchUI)
            {
                double rowHeightRatio = 1;

                // Ratio of the video row to the timeline row; for example, 600 and 200 give 3,
                // which is restored later as 3* over 1*. A zero-height timeline row stores the
                // video row height itself.
                if (LayoutRoot.RowDefinitions[1].ActualHeight != 0)
                {
                    rowHeightRatio = LayoutRoot.RowDefinitions[0].ActualHeight/LayoutRoot.RowDefinitions[1].ActualHeight;
                }
                else
                {
                    rowHeightRatio = LayoutRoot.RowDefinitions[0].ActualHeight;
                }

                prevView.RowHeightRatio = rowHeightRatio;
            }

            if (_curView == LiveVideoUI || _curView == SearchUI)
            {
                LayoutRoot.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);

                double rowHeightRatio = _curView.RowHeightRatio;

                // A negative stored ratio falls back to equal rows.
                if (rowHeightRatio < 0)
                    rowHeightRatio = 1;

                LayoutRoot.RowDefinitions[0].Height = new GridLength(rowHeightRatio, GridUnitType.Star);
                xHorizontalSplitter.Visibility = Visibility.Visible;
            }
            else
            {
                xHorizontalSplitter.Visibility = Visibility.Collapsed;
            }

            if (_curView == LiveVideoUI)
            {
                cameraExplorer.xCameraTree.OverrideNodeNotSelectable = true;
            }
            else
            {
                cameraExplorer.xCameraTree.OverrideNodeNotSelectable = false;
            }

            cameraExplorer.ShowAddCamerasToSearchButton(_curView == SearchUI);

            // The selection handler is detached while the tree selection is set in code. The new
            // view is handed the resulting selection directly near the end, and only then is the
            // handler attached again.
            cameraExplorer.NodeSelectionChanged -= OnCameraExplorerNodeSelected;
            cameraExplorer.Visibility = Visibility.Visible;
            CameraExplorerSplitter.Visibility = Visibility.Visible;

            // A view with no remembered selection gets the tree root selected.
            if (_curView.SelectedCameraTreeNodes.Count > 0)
                cameraExplorer.xCameraTree.SelectTreeNodes(_curView.SelectedCameraTreeNodes);
            else
            {
                List<TreeNode> cameraNodes = new List<TreeNode>();
                cameraNodes.Add(cameraExplorer.xCameraTree.Root);
                cameraExplorer.xCameraTree.SelectTreeNodes(cameraNodes);
            }

            cameraExplorer.xSoftZoomContextPanel.Visibility = Visibility.Visible;
            if (_curView == RulesUI) cameraExplorer.xSoftZoomContextPanel.Visibility = Visibility.Hidden;

            if (_curView == SearchUI)
            {
                xHorizontalSplitter.Visibility = Visibility.Visible;
                Grid.SetRowSpan(cameraExplorer, 2);
                Grid.SetRowSpan(CameraExplorerSplitter, 2);
                Grid.SetColumn(xHorizontalSplitter, 2);
                Grid.SetColumnSpan(xHorizontalSplitter, 1);
            }
            else
            {
                cameraExplorer.Visibility = Visibility.Visible;
                CameraExplorerSplitter.Visibility = Visibility.Visible;
                Grid.SetColumn(xHorizontalSplitter, 1);
                Grid.SetColumnSpan(xHorizontalSplitter, 2);

                if (_curView == LiveVideoUI)
                {
                    Grid.SetRowSpan(cameraExplorer, 1);
                    Grid.SetRowSpan(CameraExplorerSplitter, 1);                    
                }
                else
                {
                    Grid.SetRowSpan(cameraExplorer, 2);
                    Grid.SetRowSpan(CameraExplorerSplitter, 2);                                        
                }
            }
            // Each view has its own permission mask, which is handed to the tree before it
            // refreshes. Search needs a mask only for face searches, the same rule as in
            // on_EventSearchCriterionChanged.
            long reqPermissions = 0;
            if (_curView == RulesUI)
            {
                reqPermissions |= 64;
                reqPermissions |= 2048;
            }
            else if (_curView == SearchUI)
            {
                var type = SearchManager.GetInstance().CriteriaType;
                if (type == SearchType.SearchByFace || type == SearchType.SearchBySimilarFace)
                    reqPermissions |= 512;
            }
            else if (_curView == TeachUI)
            {
                reqPermissions |= 4194304;
            }

            cameraExplorer.xCameraTree.RequiredPermissions = reqPermissions;
            cameraExplorer.xCameraTree.Refresh();
            _curView.OnCameraNodesSelected(cameraExplorer.xCameraTree.SelectedTreeNodes);
            cameraExplorer.NodeSelectionChanged -= OnCameraExplorerNodeSelected;
            cameraExplorer.NodeSelectionChanged += OnCameraExplorerNodeSelected;

            cameraExplorer.updateControls();

            SlidingSoftZoomContext.ExitSoftZoom();
        }

        public void OnCameraTreeDoubleClick(object sender, RoutedEventArgs e)
        {
            if (_curView != null)
                _curView.OnCameraTreeDoubleClick(sender, e);
        }

        public void OnCameraExplorerNodeSelected(object sender, RoutedEventArgs e)
        {
            // Only selection changes that come from a CameraTree are forwarded to the current
            // view.
            if (_curView == null || !(sender is CameraTree))
                return;

            _curView.OnCameraNodesSelected((sender as CameraTree).SelectedTreeNodes);
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("Exit");
            // Close runs OnClosing, which asks for confirmation and can cancel.
            Close();
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("'Help' menu item clicked");
            MainCommandPopup.IsOpen = false;

            AboutWindow helpWindow = new AboutWindow();

            Misc.ShowQuasiModal(helpWindow);
        }

        private void OnPreferences(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("'Prefenerces' menu item clicked");
            MainCommandPopup.IsOpen = false;

            Preferences prefWindow = new Preferences();
            
            Misc.ShowModalDialog(prefWindow, this);

            // The dialog may have changed the live popup setting, so the checkbox is refreshed
            // afterwards.
            updateControlsDependingOnPreferences();
        }

        private void OnReports(object sender, RoutedEventArgs e)
        {
            MainCommandPopup.IsOpen = false;

            Reports reportWindow = new Reports();

            Misc.ShowModalDialog(reportWindow, this);
        }

        private void onChangePassword(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("'Change Password' menu item clicked");
            MainCommandPopup.IsOpen = false;

            ChangeUserPassword changePwdWin = new ChangeUserPassword();

            Misc.ShowModalDialog(changePwdWin, this);
        }

        private void OnUserManagement(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("'User Management' menu item clicked");
            MainCommandPopup.IsOpen = false;

            // For bug #20157: the user management window is opened with a delay, so that
            // the Enter key that may have triggered this does not reach its default button.
            MiscUtils.DoAfterMilliseconds(1000, () =>
                          {
                              // The window opens only if it reports that the user may use it;
                              // otherwise nothing is shown.
                              UserManagement win = new UserManagement();
                              if (win.IsAllowedToUseUserManagement)
                              {
                                  win.Owner = this;
                                  Misc.ShowModalDialog(win);
                              }
                          });
        }

        private void OnLogIn(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("'Login' menu item clicked");
            MainCommandPopup.IsOpen = false;

            // Forgetting the remembered credentials means doLogon(true) cannot reuse them and
            // shows the login dialog.
            Config.ForgetTelviTecCredentialsOfCurrentWindowsUser();
            _log.WriteVerbose("OnLogIn: doLogon: forceLoginWnd: true, reConnect: false");
            doLogon(true);
        }

        /// <summary>
        /// Has two callers. The menu passes a sender and arguments; that path forgets remembered
        /// credentials, closes the extensions and logs off with a true last flag. OnClosing passes
        /// nulls; that path skips those steps and passes false. Both paths save incidents first,
        /// clean up, reset the user label and wait for the incident backup to finish. A null
        /// security manager is checked only on the null path.
        /// </summary>
        private void onLogOff(object sender, RoutedEventArgs e)
        {
            if (sender == null && e == null || Config.ForcingShutdown)
            {
                _log.WriteInfo("Forced LogOff");
            }
            else
            {
                _log.WriteAction("'Logoff' menu item clicked");
                Config.ForgetTelviTecCredentialsOfCurrentWindowsUser();
            }

            MainCommandPopup.IsOpen = false;

            if (_backupIncidentTimer != null)
            {
                // Must stop this timer before setting _backupIncidentTimer to null
                // else it will EXCEPTION when trying to save incidents without a server connection.
                _backupIncidentTimer.Stop();

                _im.SaveIncidents();
            }

            if (sender != null && e != null)
            {
                _log.WriteInfo("onLogOff: CloseAllExtensions");

                _evm.CloseAllExtensions();
            }

            _log.WriteVerbose("onLogOff: cleanupBeforeLogin: onLogoff: true");
            cleanupBeforeLogin(true /*logoff*/);
            
            if (sender != null && e != null)
                _sm.Logoff(false, true);
            else if (_sm != null)
                _sm.Logoff(false,false);

            setUserLabelText(UIText.Get("ReadyForLogin"));

            if (_backupIncidentTimer != null)
            {
                _backupIncidentTimer = null;
                _im.BackupCompleteHandle.WaitOne();
            }
        }

        /// <summary>
        /// Outside a forced shutdown, it asks for confirmation and then saves the position;
        /// answering No cancels the close. An extension also clears IsShowExtendedVideo, so the
        /// master does not reopen it at the next login. After that it shuts down the ActiveX
        /// players, closes the extensions, logs off (master, unless forced) and finishes the
        /// config.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_log == null)
                return;

            if (!Config.ForcingShutdown)
            {
                _log.WriteAction("'Exit' menu item clicked");

                if (MiscUtils.IsMasterProcess)
                {
                    if (CyvitixMessageBox.ShowQuestion("ConfirmExitPrompt") != MessageBoxResult.Yes)
                    {
                        _log.WriteAction("The answer was No");

                        e.Cancel = true;
                        return;
                    }
                }
                else
                {
                    string msg = String.Format(UIText.Get("ConfirmCloseExtensionPrompt"), UIText.Get("ExtendedLiveVideo"));
                    if (CyvitixMessageBox.ShowQuestionText(msg) != MessageBoxResult.Yes)
                    {
                        _log.WriteAction("The answer was No");

                        e.Cancel = true;
                        return;
                    }

                    Config.IsShowExtendedVideo = false;
                }

                _log.WriteAction("The answer was Yes");
                
                saveWindowPosition();
            }
            else
            {
                _log.WriteWarning("FORCING SHUTDOWN...");
            }

            _log.WriteInfo("Main window closing...");

            _log.WriteInfo("Shutting down all and any Player ActiveX...");
            VideoPlayer.WeShallNoMoreUseActiveX();

            if (MiscUtils.IsMasterProcess && _evm != null && _evm.IsExtendedViewOpen)
            {
                _log.WriteInfo("MainWindow.OnClosing: calling _evm.CloseAllExtensions ()");

                _evm.CloseAllExtensions();
            }

            if (!Config.ForcingShutdown && MiscUtils.IsMasterProcess)
            {
                // extended views are closed above, so log off now
                onLogOff(null, null);
            }

            finishMainWindow();
        }

        /// <summary>
        /// For an active incident, each enabled alarm preference matching its activity starts the
        /// delay timer if it is idle and sets the sound file. With several matches, the last
        /// match's file is the one played. An incident with no match plays nothing.
        /// </summary>
        private void onNewIncident(UIIncident incident)
        {
            if (incident.Active == true && _config.AlarmSoundPreferences != null)
            {
              foreach (AlarmSoundPreference alarmSoundPref in _config.AlarmSoundPreferences)
                {
                    if (alarmSoundPref.ActivityType == incident.Activity && alarmSoundPref.Enabled)
                    {
                        // The timer is not restarted while running, so incidents within the
                        // 200 ms delay give one sound.
                        if (!_startSoundTimer.IsEnabled)
                        {
                            _startSoundTimer.Interval = TimeSpan.FromMilliseconds(Constants.StartSoundDelayMilliseconds); // 200 milliseconds delay
                            _startSoundTimer.Start();
                        }
                        _soundPlayer.SoundLocation = alarmSoundPref.SoundFile;
                    }
                }
            }
        }

        /// <summary>
        /// Stops any sound still playing before starting the new one. A missing file is logged and
        /// added as a status item; any other failure is only logged.
        /// </summary>
        private void onSoundTimerTick(Object sender, EventArgs e)
        {
            _startSoundTimer.Stop();
            stopSound();
            try
            {
                _soundPlayer.Play();
            }
            catch (FileNotFoundException)
            {
                _log.WriteError("Cannot play alarm sound: file '" + _soundPlayer.SoundLocation + "' is not found.");
                CyvitixStatus.AddItem(CyvitixStatus.ItemType.AlarmSoundFileMissing, "", "", _soundPlayer.SoundLocation);
            }
            catch (Exception x)
            {
                _log.WriteError("Cannot play alarm sound: Exception: " + x.Message);
            }
        }

        /// <summary>
        /// With reload, the server is restarted first. On success, or when no reload was asked for,
        /// a reconnecting doLogon reuses the current credentials. A failed restart stops the
        /// application.
        /// </summary>
        private void onRestartServer(bool reload)
        {
            _log.WriteInfo("onRestartServer: reload: {0}", reload);

            bool res = true;
            if (reload)
            {
                _log.WriteInfo("About to restart server");

                res = App.RestartServer();
            }

            if (res)
            {
                _log.WriteVerbose("onRestartServer: doLogon: forceLoginWnd: false, reConnect: true");
                doLogon(false, true);
            }
            else
            {
                _log.WriteError("Could not restart server");
                App.StopApp();
            }
        }

        private void onSizeChanged(object sender, SizeChangedEventArgs e)
        {
            sizeChanged();
        }

        private void sizeChanged()
        {
            // Only the incidents view adjusts its controls to the new size.
            if (IncidentsUI != null && _curView == IncidentsUI)
                IncidentsUI.AdjustControls();

            // See TT#27899 - MainWindow restored from Minimized jumps to the right bottom corner of the screen.
            if (WindowState == WindowState.Normal && _lastWindowState == WindowState.Normal)
                saveWindowPosition();
        }

        private void on_LocationChanged(object sender, EventArgs e)
        {
            saveWindowPosition();
        }

        /// <summary>
        /// The first time the window becomes Normal, the master clamps it to the primary screen and
        /// centers it, leaving a 30-unit gap in height. For example, a 2000x1200 window on a
        /// 1920x1080 screen becomes 1920 wide at left 0 and 1050 high at top 0. Leaving the
        /// minimized state forces a redraw. The new state is recorded before saveWindowPosition and
        /// sizeChanged run, so both see a settled Normal state.
        /// </summary>
        private void onMainWindowStateChanged(object sender, EventArgs e)
        {
            _log.WriteAction("onMainWindowStateChanged from {0} to {1}", _lastWindowState, WindowState);

            if (WindowState == WindowState.Normal)
            {
                if (!windowHasBeenRestored)
                {
                    windowHasBeenRestored = true;

                    if (MiscUtils.IsMasterProcess)
                    {
                        double ScreenWidth = SystemParameters.PrimaryScreenWidth;
                        Width = Math.Min(ScreenWidth, Width);
                        if( ! DebugIni.StartInSecondaryScreen)
                            Left = (ScreenWidth - Width) / 2;

                        double ScreenHeight = SystemParameters.PrimaryScreenHeight;
                        double GapToSubtract = 30; // see TT#30943
                        Height = Math.Min(ScreenHeight - GapToSubtract, Height);
                        Top = Math.Max(0, (ScreenHeight - GapToSubtract - Height) / 2);
                    }
                }

                if (_lastWindowState == WindowState.Minimized)
                {
                    MiscUtils.RemindWpfToRedrawWindow(this);
                }
            }

            _lastWindowState = WindowState;
            // Live video is told whether the window can be seen, that is, whether it is not
            // minimized.
            LiveVideoUI.HandleIsVisibleChanged(WindowState != WindowState.Minimized);
            saveWindowPosition();
            sizeChanged();
        }

        private void on_EventOneMinute()
        {
            // Every minute the master rescans foundations, and an extension saves its position.
            if (MiscUtils.IsMasterProcess)
                _dm.ScanFoundations();
            else
                saveWindowPosition();
        }

        private void on_ArchiverStatusChanged()
        {
            checkArchiverStatusAsync();
        }

        private void on_BackupIncidentTimerTick(Object sender, EventArgs e)
        {
            // Fires every 5 minutes while a camera session is active.
            if (_im != null)
                _im.SaveIncidents();
        }

        private void on_EventIncidentAcknowledged(UIIncident incident, CyvitixError err)
        {
            stopSound();
        }

        private void on_EventCameraIncidentsAckCompleted(ServerViqID[] t, CyvitixError u)
        {
            stopSound();
        }

        /// <summary>
        /// Reaching 100 hides the bar 500 ms later. Otherwise, outside update mode, once a visible
        /// bar has passed both 2% and the current milestone, a new 10 s step animates from the
        /// milestone to halfway to 100. Starting from the 0-50 step, the milestones run 50, 75,
        /// 87.5, 93.75, 96.875, 98.4375 and 99.21875, and stop there because the milestone is no
        /// longer below 99.
        /// </summary>
        private void xProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (xProgressBar.Value >= 100)
            {
                MiscUtils.DoAfterMilliseconds(INITIALLY_HIDDEN_MILLISECONDS, () => stopProgress());
            }
            else
            {
                if (!_progressUpdateMode
                    && xProgressBar.Visibility == Visibility.Visible
                    && xProgressBar.Value >= _progressHiddenUntilPercent
                    && xProgressBar.Value >= _progressMilestone
                    && _progressMilestone < 99)
                {
                    double nextMilestone = (100 + _progressMilestone) / 2;
                    startProgressAnimation(_progressMilestone, nextMilestone, HALF_DISTANCE_DURATION_MILLISECONDS);
                }
            }
        }

        /// <summary>
        /// Starts the first asymptotic step, from 0 to 50; ignored in update mode.
        /// </summary>
        private void onStartAsymptoticProgress()
        {
            if (_progressUpdateMode)
                return;

            stopAsymptoticProgress();
            startProgressAnimation(0, 50, HALF_DISTANCE_DURATION_MILLISECONDS);
        }

        /// <summary>
        /// Animations with a custom range are ignored in update mode.
        /// </summary>
        private void onStartProgressAnimation(double from, double till, double milliseconds)
        {
            if (_progressUpdateMode)
                return;

            startProgressAnimation(from, till, milliseconds);
        }

        private void onUpdateProgress(double percent)
        {
            updateProgress(percent);
        }

        private void onStopAsymptoticProgress()
        {
            stopAsymptoticProgress();
        }

        private void onStopUpdateProgress()
        {
            // Clears the bar in either mode.
            stopProgress();
        }

        private void onCompleteAsymptoticProgress()
        {
            if (_progressUpdateMode)
                return;

            completeAsymptoticProgress();
        }

        /// <summary>
        /// Event handler to update our own NotificationRule list we maintain when the server
        /// has removed or added a rule
        /// </summary>
        /// <param name="ruleId"></param>
        /// <param name="cameraId"></param>
        /// <param name="notificationType"></param>
        private void on_EventNotificationRuleChanged(ServerViqID ruleId, ServerViqID cameraId, int notificationType)
        {
            // When no camera id is given, it is rebuilt from the rule's container id. The rule is
            // fetched again only for a known camera that is logged in.
            if (cameraId == null)
                cameraId = ServerViqID.CreateFromShortCameraIdString(ruleId.containerId);

            UICamera c = _dm.FindCamera(cameraId);
            if (c == null || !c.IsLoggedIn)
                return;

            _dm.GetRuleAsync(ruleId, notificationType);
        }

        /// <summary>
        /// Counts dialogs as they open and close. With two open and one closing, the count is 1, so
        /// the form stays inaccessible. A count below zero is reported and reset to 0.
        /// </summary>
        private void on_QuasiModalDialogVisibleChanged(bool isVisible, bool makeCellarInaccessible)
        {
            if (isVisible)
                ++ _numQuasiModalDialogsVisible;
            else
            {
                -- _numQuasiModalDialogsVisible;
                if (_numQuasiModalDialogsVisible < 0)
                {
                    Logger.Fail ("_numQuasiModalDialogsVisible is negative!");
                    _numQuasiModalDialogsVisible = 0;
                }
            }
            bool makeFormInaccessible = (_numQuasiModalDialogsVisible > 0);

            updateAccessToControls(!makeFormInaccessible, makeCellarInaccessible);
        }

        /// <summary>
        /// Ignored until the window is visible. The master hides every view, then shows those whose
        /// toggle is checked. The resulting IsVisibleChanged events let OnMainViewChanged pick the
        /// new current view. Live video also shows the incidents strip, and search also shows its
        /// results.
        /// </summary>
        private void on_MainMenuButtonChecked(object sender, RoutedEventArgs e)
        {
            if (!IsVisible)
                return;

            if (MiscUtils.IsMasterProcess)
            {
                LiveVideoUI.Visibility = Visibility.Hidden;
                LiveVideoIncidents.Visibility = Visibility.Hidden;
                IncidentsUI.Visibility = Visibility.Hidden;
                RulesUI.Visibility = Visibility.Hidden;
                SearchUI.Visibility = Visibility.Hidden;
                this.xSearchResults.Visibility = Visibility.Hidden;
                ArchiveUI.Visibility = Visibility.Hidden;
                ExportedItemsUI.Visibility = Visibility.Hidden;
                ImportUI.Visibility = Visibility.Hidden;
                MaintenanceUI.Visibility = Visibility.Hidden;
                TeachUI.Visibility = Visibility.Hidden;
            }

            if (LiveVideoToggle.IsChecked == true)
            {
                LiveVideoUI.Visibility = Visibility.Visible;
                LiveVideoIncidents.Visibility = Visibility.Visible;
                
            }
            if (IncidentsToggle.IsChecked == true)
            {
                IncidentsUI.Visibility = Visibility.Visible;
            }
            if (RulesToggle.IsChecked == true)
            {
                RulesUI.Visibility = Visibility.Visible;
            }
            if (SearchToggle.IsChecked == true)
            {
                SearchUI.Visibility = Visibility.Visible;
                this.xSearchResults.Visibility = Visibility.Visible;
            }
            if (ArchiveToggle.IsChecked == true)
            {
                ArchiveUI.Visibility = Visibility.Visible;
            }
            if (ExportedItemsToggle.IsChecked == true)
            {
                ExportedItemsUI.Visibility = Visibility.Visible;
            }
            if (ImportToggle.IsChecked == true)
            {
                ImportUI.Visibility = Visibility.Visible;
            }
            if (MaintenanceToggle.IsChecked == true)
            {
                MaintenanceUI.Visibility = Visibility.Visible;
            }
            if (TeachToggle.IsChecked == true)
            {
                TeachUI.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Marks the extended view as wanted, so later logins reopen it. If one is already open, it
        /// is sent a restore-size command. Otherwise an extension process is started from this
        /// assembly's path, with the start and close handlers attached once through
        /// remove-then-add. Error mask 1 is reported as reaching the limit, shown with a count of
        /// 1.
        /// </summary>
        private void on_ExtendedLiveVideo(object sender, RoutedEventArgs e)
        {
            Config.IsShowExtendedVideo = true; // don't restart at new logon sessions

            if (_evm.IsExtendedViewOpen)
            {
                _evm.CommandRestoreSize (1);
                return;
            }

            String path = Assembly.GetExecutingAssembly().Location;
            _evm.EventExtensionStarted -= on_EventExtensionStarted;
            _evm.EventExtensionStarted += on_EventExtensionStarted;
            _evm.EventExtensionClosed -= on_EventExtensionClosed;
            _evm.EventExtensionClosed += on_EventExtensionClosed;

            int errmask = -1;

            if (!_evm.StartExtendedView(path, out errmask))
            {
                if (errmask == 1)
                    CyvitixMessageBox.ShowErrorText(String.Format(UIText.Get("ExtendedLiveViewLimitReached"),
                                                              1));
            }
        }

        private void on_EventExtensionStarted(int extensionId)
        {
            // The tooltip switches to restoring the running extension; on_EventExtensionClosed
            // switches it back to starting one.
            xExtendedLiveVideo.ToolTip = UIText.Get("ToolTipRestoreELV");
        }

        private void on_EventRestoreSizeCommand()
        {
            BringWindowToFront();
        }

        private void on_EventUpdateIQTrackConfigCommand()
        {
            ConfigureAutoZoom.ReLoad();
        }

        private void on_EventUpdatePreferencesCommand()
        {
            // The extension reloads its preferences and debug settings when the master says so.
            _config.Refresh();
            DebugIni.LoadDebugIni();
        }

        private void on_EventExtensionClosed(int extensionId)
        {
            xExtendedLiveVideo.ToolTip = UIText.Get("ToolTipStartELV");
        }

        private void on_EnableSoftZoomContextClick(object sender, RoutedEventArgs e)
        {
            // Only an extension has a soft-zoom context window to toggle.
            if (!MiscUtils.IsMasterProcess)
            {
                _softZoomContextWindow.ToggleSoftZoomContext();
            }                
        }

        private void on_EventSoftZoomContextEnableChanged(bool indeed)
        {
            if (indeed)
                xEnableSoftZoomContext.Content = UIText.Get("DisableSoftZoomContext");
            else
                xEnableSoftZoomContext.Content = UIText.Get("EnableSoftZoomContext");
        }

        private void on_xLivePopupOnAlarmCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Stores the checkbox state and applies it to the live incidents strip immediately.
            _config.LivePopup = xLivePopupOnAlarmCheckBox.IsChecked == true;
            TelviTec.FusionView.LiveVideoIncidents.Me.SetViewAlarmingCameras(_config.LivePopup);
        }

        private void on_EventSearchCriterionChanged(SearchCriteria criteria)
        {
            // Keeps the tree's required permissions in step with the search type while search is
            // the current view.
            if (_curView == SearchUI)
            {
                var type = SearchManager.GetInstance().CriteriaType;
                long reqPermissions = 0;
                if (type == SearchType.SearchByFace || type == SearchType.SearchBySimilarFace)
                    reqPermissions |= 512;
                cameraExplorer.xCameraTree.RequiredPermissions = reqPermissions;
                cameraExplorer.xCameraTree.Refresh();
                cameraExplorer.updateControls();
            }
        }

        /// <summary>
        /// Runs once, then unsubscribes. It applies the saved bounds and keeps them if the window
        /// overlaps any screen. Otherwise the window is shrunk to fit the work area and centered in
        /// it; for example, an 800x600 window in a 1920x1040 work area goes to left 560, top 220.
        /// </summary>
        private void on_softZoomContextWindowContentRendered(object sender, EventArgs e)
        {
            _softZoomContextWindow.ContentRendered -= on_softZoomContextWindowContentRendered;

            _config.GetExtendedLiveViewPositionFile();

            if (_persistentPosition != null)
            {
                _softZoomContextWindow.Left = _persistentPosition.SoftZoomContextWindowPosition.X;
                _softZoomContextWindow.Top = _persistentPosition.SoftZoomContextWindowPosition.Y;
                _softZoomContextWindow.Width = _persistentPosition.SoftZoomContextWindowPosition.Width;
                _softZoomContextWindow.Height = _persistentPosition.SoftZoomContextWindowPosition.Height;
            }

            var ourRect = new System.Drawing.Rectangle((int) _softZoomContextWindow.Left, (int) _softZoomContextWindow.Top,
                                                       (int) _softZoomContextWindow.Width, (int) _softZoomContextWindow.Height);

            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                if (ourRect.IntersectsWith(screen.Bounds))
                    return;
            }

            _softZoomContextWindow.Width = Math.Min(SystemParameters.WorkArea.Width, ourRect.Width);
            _softZoomContextWindow.Height = Math.Min(SystemParameters.WorkArea.Height, ourRect.Height);

            _softZoomContextWindow.Left = (SystemParameters.WorkArea.Width - _softZoomContextWindow.Width) / 2;
            _softZoomContextWindow.Top = (SystemParameters.WorkArea.Height - _softZoomContextWindow.Height) / 2;
        }

        /// <summary>
        /// While devices are being managed, view switching, the main popup, the explorer toolbar
        /// and the camera tree are locked, and the editing-mode text is shown.
        /// </summary>
        private void on_StartedManagingDevices()
        {
            TelviTec.FusionView.UISupport.Misc.Enable(xViewSwitchButtons, false);
            TelviTec.FusionView.UISupport.Misc.Enable(xMainPopup, false);
            xEditingModeText.Visibility = Visibility.Visible;
            cameraExplorer.xToolBar.IsHitTestVisible = false;
            cameraExplorer.xCameraTree.IsHitTestVisible = false;
        }

        private void on_FinishedManagingDevices()
        {
            // Restores full access without restricting the live incidents strip or the search
            // results.
            updateAccessToControls(true, false);
        }

        /// <summary>
        /// Runs every 3 minutes in the master. It requests a state update with true for each
        /// non-channel device that may reconnect and is not busy, and with false for each logged-in
        /// one that is not busy. It then retries initialization for every non-channel device whose
        /// InitState is not zero.
        /// </summary>
        private void on_refreshDisconnectedDevices(Object sender, EventArgs e)
        {
            _log.WriteVerbose("Refreshing disconnected devices");
            List<UICamera> cameras = _dm.AllCameras;

            var disconnectedDevices = cameras.Where(device => !device.IsChannel && device.MayReconnect  && !device.IsBusy);
            if (disconnectedDevices != null)
            {
                foreach (UICamera device in disconnectedDevices)
                {
                    _dm.UpdateCameraStateAsync(device.ID, true);
                }
            }

            _log.WriteVerbose("Refreshing connected devices");

            var connectedDevices = cameras.Where(device => !device.IsChannel && device.State == UICamera.CONNECTED_LOGGED_IN && !device.IsBusy);
            if (connectedDevices != null)
            {
                foreach (UICamera device in connectedDevices)
                {
                    _dm.UpdateCameraStateAsync(device.ID, false);
                }
            }
            var devicesWithFailedInitState = cameras.Where(device => !device.IsChannel && device.InitState != 0).ToList();
            if (devicesWithFailedInitState != null)
            {
                foreach (UICamera device in devicesWithFailedInitState)
                {
                    _dm.RetryDeviceInitState(device);
                }
            }
        }

        private void on_Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // One known failure is ignored: an ArgumentException raised while a WindowsFormsHost
            // restores its focused child. Anything else is rethrown.
            if (isFailureFromFocusedChild(e.Exception))
                return;

            throw e.Exception;
        }

        private bool isFailureFromFocusedChild(Exception e)
        {
            bool retval = false;

            string stackTrace = e.StackTrace;
            // Matches on exception type, source assembly name and a frame in the stack trace text.
            retval = e is ArgumentException && e.Source == "System.Windows.Forms" && stackTrace.IndexOf("System.Windows.Forms.Integration.WindowsFormsHost.RestoreFocusedChild") >= 0;

            return retval;
        }

        private void on_ConnectToCloudChanged(object sender, MouseButtonEventArgs e)
        {
             // Toggles only what is displayed: the check mark, the text copied from one of the two
             // text elements, and the cursor, which shows a hand while not connected.
             if(xConnectedToCloudCheckMark.Visibility == Visibility.Hidden)
             {
                 xConnectedToCloudCheckMark.Visibility = Visibility.Visible;
                 xConnectToCloud.Text = xConnectedToCloudText.Text;
                 xCloudPanel.Cursor = System.Windows.Input.Cursors.Arrow;
             }
             else
             {
                 xConnectedToCloudCheckMark.Visibility = Visibility.Hidden;
                 xConnectToCloud.Text = xConnectToCloudText.Text;
                 xCloudPanel.Cursor = System.Windows.Input.Cursors.Hand;
             }          
        }

        private void on_xCloud_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering while not connected makes the cloud image one unit smaller and shifts it by
            // one. MouseLeave restores 43x29 with the original margin.
            if (xConnectedToCloudCheckMark.Visibility == Visibility.Hidden)
            {
                xCloudImageGrid.Margin = new Thickness(5, 3, 4, 2);
                xCloudImageGrid.Width = 42;
                xCloudImageGrid.Height = 28;
                                      
            }
        }

        private void on_xCloud_MouseLeave(object sender, MouseEventArgs e)
        {
            xCloudImageGrid.Margin = new Thickness(4, 2, 4, 2);
            xCloudImageGrid.Width = 43;
            xCloudImageGrid.Height = 29;
        }
    }
}
