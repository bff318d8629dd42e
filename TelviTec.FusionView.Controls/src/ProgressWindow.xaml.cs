using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    ///   This window is much like a dialog while waiting for a file transfer. It presents a progress report,
    ///   as well as the option to cancel the operation. The transfer takes place in a background thread,
    ///   and the postback provides the exception and cancellation reason when the transfer completes.
    ///   If the Cancel or Close button is clicked, EventProgressCanceled is fired once the operation is no longer in progress.
    ///   <para>
    ///     If there is no delegate call-back while the transfer is being processed,
    ///     property change events can be provided. The events rely on the data context being this
    ///     object. The constructor can accept a context that is another object implementing
    ///     INotifyPropertyChanged that implements the properties for ProgressMaximum,
    ///     ProgressValue, and IsCancellable. The default constructor sets the DataContext
    ///     to the instance of this object.
    ///   </para>
    /// </summary>

    public partial class ProgressWindow : Window, IMakeProgress, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event GenericEventHandler EventProgressCanceled;

        private bool _autoClose;
        private bool _isCancellable;
        private bool _isIndeterminate;
        private int _maximum;
        private Visibility _visibility;
        private int _value;
        private Thread _processThread;
        private bool _isAsymptotic;
        private double _characteristicTime = 40;
        private bool _shouldQuit;

        private Logger _log;

        public delegate void ProcessCompletionDelegate(Exception processException, bool interrupted);

        public delegate bool ProcessDelegate();

        public ProgressWindow()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this window.
            DataContext = this;
            InitializeComponent();
            _log = Logger.GetInstance();
        }

        public ProgressWindow(INotifyPropertyChanged context)
        {
            // The context must provide ProgressMaximum, ProgressValue and IsCancellable for the
            // bindings to work.
            DataContext = context;
            InitializeComponent();
            _log = Logger.GetInstance();
        }

        public ProgressWindow(Window owner, string title, bool isCancellable = false, bool isAsymptotic = false)
        {
            // Fill the data context here.
            DataContext = this;
            InitializeComponent();
            _log = Logger.GetInstance();

            Owner = owner;
            Title = title;

            if (isCancellable)
            {
                // Cancellable windows hide Close, which through its setter also turns AutoClose
                // on.
                IsCancellable = true;
                IsCloseButtonVisible = false;
            }
            else
            {
                IsCancellable = false;
                IsCancelButtonVisible = false;
            }

            if (isAsymptotic)
            {
                IsCloseButtonVisible = false;
                ProgressIsAsymptotic = true;
                HideReport();
            }
        }

        public bool AutoClose
        {
            get { return _autoClose; }
            set
            {
                _autoClose = value;
                NotifyPropertyChanged("AutoClose");
            }
        }

        /// <summary>
        ///   Enables a Cancel Button, and the "IsCancellable" property change will be triggered.
        /// </summary>
        public bool IsCancellable
        {
            get { return _isCancellable; }
            set
            {
                _isCancellable = value;
                NotifyPropertyChanged("IsCancellable");
            }
        }

        public Visibility ProgressVisibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                NotifyPropertyChanged("ProgressVisibility");
            }
        }

        public bool ProgressIsIndeterminate
        {
            get { return _isIndeterminate; }
            set
            {
                _isIndeterminate = value;
                NotifyPropertyChanged("ProgressIsIndeterminate");
                // Indeterminate mode uses a maximum of 1, so the bar counts as running until
                // ProgressValue reaches 1.
                if (value)
                {
                    ProgressMaximum = 1;
                }
            }
        }

        public int ProgressMaximum
        {
            get { return _maximum; }
            set
            {
                _maximum = value;
                NotifyPropertyChanged("ProgressMaximum");
                NotifyPropertyChanged("InProgress");
            }
        }

        public int ProgressValue
        {
            get { return _value; }
            set
            {
                _value = value;
                _log.WriteVerbose("FileTransferProgressWindow: ProgressValue: {0}", _value);
                ProgressChanged();
            }
        }

        public bool ProgressIsAsymptotic
        {
            get { return _isAsymptotic; }
            set
            {
                _isAsymptotic = value;
                // Always unhook first, so setting true twice does not subscribe the ticker twice.
                Pulse.EventOneSecond -= on_EventOneSecond;

                if (_isAsymptotic)
                {
                    // The asymptotic bar works on a fixed scale of 100000, so the numeric report
                    // means little and is hidden.
                    ProgressMaximum = 100000;
                    Pulse.EventOneSecond += on_EventOneSecond;
                }
            }
        }

        public double CharacteristicTime
        {
            get { return _characteristicTime; }
            set
            {
                _characteristicTime = value;
            }
        }

        public bool InProgress
        {
            // Reads false once a quit is requested or the value reaches the maximum. With both at
            // 0 it is already false, so a window that is never given a maximum counts as finished.
            get { return (_shouldQuit == false) && (ProgressValue < ProgressMaximum); }
        }

        /// <summary>
        ///   Shows the close button. This also makes an effect on the AutoClose property.
        /// </summary>
        public bool IsCloseButtonVisible
        {
            get { return (xClose.Visibility == Visibility.Visible); }
            set 
            {
                xClose.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                // Hiding Close turns AutoClose on, so the window closes itself when progress
                // completes. Showing Close turns it off.
                AutoClose = !value;
                NotifyPropertyChanged("IsCloseButtonVisible");
                if (this.IsVisible)
                {
                    bool wantCloseButton = true;

                    // The system-menu close stays available unless both Cancel and Close are
                    // hidden.
                    if (!value && xCancel.Visibility != Visibility.Visible)
                    {
                        wantCloseButton = false;
                    }

                    Win32.ShowWindowSystemMenu(this, wantCloseButton);
                }
            }
        }

        public bool IsCancelButtonVisible
        {
            get { return (xCancel.Visibility == Visibility.Visible); }
            set
            {
                xCancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;

                if (this.IsVisible)
                {
                    bool wantCloseButton = true;

                    if (!value && xClose.Visibility != Visibility.Visible)
                    {
                        wantCloseButton = false;
                    }

                    Win32.ShowWindowSystemMenu(this, wantCloseButton);
                }
            }
        }

        public static ProgressWindow OpenSimpleAsymptotic(Window owner, string title, bool isCancellable = false)
        {
            ProgressWindow ret = new ProgressWindow(owner, title, isCancellable, isAsymptotic: true);

            Misc.ShowModeless(ret);

            return ret;
        }



        public bool ProgressIncrement()
        {
            ProgressValue++;
            // The worker should stop when this returns true. That only happens after a cancellable
            // Cancel.
            return _shouldQuit;
        }

        /// <summary>
        ///   Hides the report section.
        /// </summary>
        public void HideReport()
        {
            xReportPanel.Visibility = Visibility.Hidden;
        }

        public void RenameCloseButton(string newName)
        {
            xClose.Content = newName;
        }

        /// <summary>
        ///   Starts a thread of the shown window to perform a transfer.
        /// </summary>
        public void Show(ProcessDelegate process, ProcessCompletionDelegate completion)
        {
            // Let the thread to call show
            _processThread = new Thread(() =>
                                            {
                                                // Perform the runnable.
                                                Exception exception = null;
                                                var interrupted = false;
                                                try
                                                {
                                                    // The process returns its own interrupted flag. A
                                                    // thrown exception always counts as interrupted.
                                                    interrupted = process();
                                                }
                                                catch (Exception ex)
                                                {
                                                    exception = ex;
                                                    interrupted = true;
                                                }

                                                // Post back to the completion delegate with the result.
                                                Dispatcher.Invoke(completion, exception, interrupted);
                                            });
            // Cleared before the thread starts, so a cancel from an earlier run does not stop this
            // one.
            _shouldQuit = false;
            _processThread.Start();
            Show();
        }

        /// <summary>
        ///   Performs the cancellation.
        /// </summary>
        public void Cancel()
        {
            // The handler ignores its arguments, so nulls are passed.
            on_xCancelOrClose_Click(null, null);
        }

        #region UI Event Handlers

        private void on_xCancelOrClose_Click(object sender, RoutedEventArgs e)
        {
            if (InProgress)
            {
                // Cancel this in progress operation.
                AutoClose = true;
                // A non-cancellable operation is not stopped. It stays in progress, and the
                // AutoClose set above closes the window when it finishes. A cancellable one
                // becomes not-in-progress at once, so the check below fires the event and closes
                // now.
                _shouldQuit = IsCancellable;
            }

            // If the procedure has completed already then close this panel.
            if (!InProgress)
            {
                EventsHelper.Fire(EventProgressCanceled);
                Close();
            }
        }

        private void on_EventOneSecond()
        {
            double characteristicMsec;
            characteristicMsec = _characteristicTime;
            // Zero would divide by zero, so it falls back to the default of 40.
            if (characteristicMsec == 0)
            {
                characteristicMsec = 40;
            }

            // Each tick closes 1/CharacteristicTime of the remaining gap. With 40: 0 -> 2500 ->
            // 4937. The int cast drops fractions, so once the gap is under CharacteristicTime the
            // step is 0. The bar stalls just below the maximum and never ends InProgress on its
            // own.
            ProgressValue = ProgressValue + (int)((ProgressMaximum - ProgressValue) / characteristicMsec);
        }

        private void on_WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unhook the ticker
            Pulse.EventOneSecond -= on_EventOneSecond;
        }

        private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                bool wantSystemMenuClose = true;

                if ((xClose.Visibility != Visibility.Visible) && (xCancel.Visibility != Visibility.Visible))
                {
                    wantSystemMenuClose = false;
                }

                Win32.ShowWindowSystemMenu(this, wantSystemMenuClose);
            }
        }
        #endregion

        #region Private Functions

        private void ProgressChanged()
        {
            NotifyPropertyChanged("ProgressValue");
            NotifyPropertyChanged("InProgress");
            if (!InProgress && AutoClose)
            {
                // Close is queued rather than called inline, so it runs after the setter and its
                // notifications return. Send is the highest dispatcher priority.
                Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                       new SendOrPostCallback(_ =>
                                                                  {
                                                                      Close();
                                                                  }
                                           ), null);
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
