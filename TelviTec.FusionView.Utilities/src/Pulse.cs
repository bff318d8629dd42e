/*
 * Drives app-wide timer events from WPF DispatcherTimers on the dispatcher of the thread that
 * calls StartPulseTimers. It raises a one-second tick, a ten-second event counted from those
 * ticks, and a one-minute event aligned near the clock's minute break. StartPulseTimers acts only
 * while no dispatcher is recorded, so StopPulseTimers must run before it can start again. Closing
 * the main window stops and discards both timers unless the close was cancelled.
 */
using System;
using System.Windows.Threading;
using System.ComponentModel;

namespace TelviTec.FusionView.Utilities
{
    public class Pulse
    {
        public static event GenericEventHandler EventOneSecond
        {
            add { lock (_lockOneSecond) { _eventOneSecond += value; } }
            remove { lock (_lockOneSecond) { _eventOneSecond -= value; } }
        }

        public static event GenericEventHandler EventTenSeconds
        {
            add { lock (_lockTenSeconds) { _eventTenSeconds += value; } }
            remove { lock (_lockTenSeconds) { _eventTenSeconds -= value; } }
        }

        public static event GenericEventHandler EventOneMinute
        {
            add { lock (_lockOneMinute) { _eventOneMinute += value; } }
            remove { lock (_lockOneMinute) { _eventOneMinute -= value; } }
        }

        public static void StartPulseTimers()
        {
            if (_dispatcher == null)
            {
                // Recording the dispatcher marks the pulse as started, and the timers created
                // below run their callbacks on this thread's dispatcher.
                _dispatcher = Dispatcher.CurrentDispatcher;

                // start a one-minute timer to run on the minute break
                DateTime now = DateTime.Now;
                DateTime oneMinuteFromNow = now.AddMinutes(1);
                // Adding a minute and then subtracting the seconds keeps the milliseconds. For
                // example, at 10:15:42.300 this gives 10:16:00.300, so the wait is 18,000 ms.
                DateTime nextMinuteBreak = oneMinuteFromNow.AddSeconds(-oneMinuteFromNow.Second);

                double millisecondsToWait = (nextMinuteBreak - now).TotalMilliseconds;
                if (millisecondsToWait <= MIN_WAIT_TIME_MS)
                {
                    millisecondsToWait = MIN_WAIT_TIME_MS;
                }

                // With the MiniView debug setting on, no one-minute pulse starts and the
                // ten-second count is never reset.
                if (!DebugIni.MiniView)
                {
                    MiscUtils.DoAfterMilliseconds((int)millisecondsToWait,
                        delegate
                        {
                            // reset second count to zero such that one-second events occur on the second boundary
                            _currentSecond = 0;

                            // Skips starting the minute timer when StopPulseTimers ran during the
                            // wait.
                            if (_dispatcher != null)
                            {
                                // The first minute event fires at once at the break, and the timer
                                // then repeats it every minute from there.
                                everyOneMinute(null, null);

                                if (_timerOneMinute == null)
                                {
                                    // This DispatcherTimer constructor starts the timer
                                    // immediately. The else branch reuses a timer kept by
                                    // StopPulseTimers and restarts it.
                                    _timerOneMinute = new DispatcherTimer(
                                        TimeSpan.FromMinutes(1),
                                        DispatcherPriority.Background,
                                        everyOneMinute,
                                        _dispatcher);
                                }
                                else
                                {
                                    _timerOneMinute.Interval = TimeSpan.FromMinutes(1);
                                    _timerOneMinute.Start();
                                }

                                _log.WriteInfo("Started one-minute pulse.");
                            }
                        });
                }

                // start the one-second timer immediately so that events that rely on it can start processing
                if (_timerOneSecond == null)
                {
                    _timerOneSecond = new DispatcherTimer(
                        TimeSpan.FromSeconds(1),
                        DispatcherPriority.Background,
                        everyOneSecond,
                        _dispatcher);
                }
                else
                {
                    _timerOneSecond.Interval = TimeSpan.FromSeconds(1);
                    _timerOneSecond.Start();
                }

                _log.WriteInfo("Started one-second pulse.");

                if (MiscUtils.ApplicationWindow != null)
                {
                    MiscUtils.ApplicationWindow.Closing += new CancelEventHandler(on_MainWindow_Closing);
                }
            }
        }

        /// <summary>
        /// Stops both timers but keeps them, so the next StartPulseTimers restarts the same
        /// objects; clearing _dispatcher is what permits that restart.
        /// </summary>
        public static void StopPulseTimers()
        {
            if (_dispatcher != null)
            {
                if (_timerOneSecond != null)
                {
                    _timerOneSecond.Stop();
                }

                if (_timerOneMinute != null)
                {
                    _timerOneMinute.Stop();
                }

                // Like the start path, this checks ApplicationWindow for null.
                if (MiscUtils.ApplicationWindow != null)
                {
                    MiscUtils.ApplicationWindow.Closing -= new CancelEventHandler(on_MainWindow_Closing);
                }
            }

            _dispatcher = null;
        }

        private static void everyOneSecond(object sender, EventArgs e)
        {
            // _currentSecond is zeroed at the first minute break, so after it the ten-second event
            // falls on ticks 10, 20, 30 and so on. On such a tick the ten-second event is raised
            // before the one-second event.
            _currentSecond++;

            if ((_currentSecond % 10) == 0)
            {
                EventsHelper.Fire(_eventTenSeconds);
            }

            if (_eventOneSecond != null)
            {
                EventsHelper.Fire(_eventOneSecond);
            }
        }

        private static void everyOneMinute(object sender, EventArgs e)
        {
            // The logged count is reset only once, at the first minute break, so it grows by about
            // sixty per minute.
            _log.WriteSystem("Pulse: fire ONE MINUTE: _currentSecond: {0}", _currentSecond);

            EventsHelper.Fire(_eventOneMinute);
        }

        static private void on_MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // If an earlier Closing handler cancelled the close, the timers keep running.
            if (e.Cancel)
            {
                return;
            }

            _log.WriteInfo("MAIN WINDOW CLOSING - Pulse");

            if (_timerOneSecond != null)
            {
                _timerOneSecond.Stop();
                // Nulling the timers makes a later start build new ones. _dispatcher stays set,
                // though, so StartPulseTimers does nothing until StopPulseTimers runs.
                _timerOneSecond = null;
            }

            if (_timerOneMinute != null)
            {
                _timerOneMinute.Stop();
                _timerOneMinute = null;
            }

            _log.WriteInfo("MAIN WINDOW CLOSING - Pulse - done");
        }

        private const double MIN_WAIT_TIME_MS = 100;

        private static GenericEventHandler _eventOneSecond;
        private static GenericEventHandler _eventTenSeconds;
        private static GenericEventHandler _eventOneMinute;

        private static readonly object _lockOneSecond = new object();
        private static readonly object _lockTenSeconds = new object();
        private static readonly object _lockOneMinute = new object();

        private static Dispatcher _dispatcher;
        private static DispatcherTimer _timerOneSecond;
        private static DispatcherTimer _timerOneMinute;

        /// <summary>
        /// Counts one-second ticks and is reset to zero only by the delayed minute-alignment
        /// callback.
        /// </summary>
        private static int _currentSecond = 0;

        private static Logger _log = Logger.GetInstance();
    }
}
