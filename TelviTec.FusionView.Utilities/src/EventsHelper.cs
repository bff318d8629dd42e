/*
 * Raises event delegates with up to five arguments, either on the calling thread or queued on a
 * WPF dispatcher. The public Fire and Post overloads pack their arguments into an object array and
 * pass them to unsafeFireShell, which decides whether to queue the call on the dispatcher set
 * through UIDispatcher or to run it at once. A queued call goes through a cached delegate that
 * matches the argument count and unpacks the arguments back into unsafeFire. unsafeFire invokes
 * each subscriber in turn and logs any exception, so nothing propagates to the caller.
 */
using System;
using System.Windows.Threading;


namespace TelviTec.FusionView.Utilities
{
    public static class EventsHelper
    {
        /// <summary>
        /// Shared by all callers. When it is null, Fire runs handlers on the calling thread.
        /// </summary>
        public static Dispatcher UIDispatcher
        {
            get { return _uiThreadDispatcher; }
            set { _uiThreadDispatcher = value; }
        }

        // Our max supported arguments is 5 (see below)
        private static readonly int MAX_NUM_ARGS = 5;

        // If you call into UI from anywhere, wpc thread handles call.
        private static Dispatcher _uiThreadDispatcher = null;


        #region Fire/Post

        // INVOKES EVENT DELEGATE ON WPC THREAD
        private static FireDelegate fireForUIThread0 = unsafeFire0;
        /// <summary>
        /// Each field is created once from the matching unsafeFireN method and reused on every
        /// dispatch. The Nth one takes the target delegate plus N arguments, matching case N of the
        /// switch in unsafeFireShell.
        /// </summary>
        private static FireDelegate1 fireForUIThread1 = unsafeFire1;
        private static FireDelegate2 fireForUIThread2 = unsafeFire2;
        private static FireDelegate3 fireForUIThread3 = unsafeFire3;
        private static FireDelegate4 fireForUIThread4 = unsafeFire4;
        private static FireDelegate5 fireForUIThread5 = unsafeFire5;

        // Now here's the basic helper that's going to call all this stuff...
        // NOTE: For this to work, Fire<ArgType...> must be declared below for AT LEAST as many Args as there are
        // in your events.  i.e. if you have an event that is used with 5 params, "Fire<A1, A2, A3, A4, A5>".
        private static void unsafeFireShell(Delegate del, bool mayExecuteDirectly, params object[] args)
        {
            // A null delegate means the event has no subscribers, so nothing is raised.
            if (del == null)
            {
                return;
            }
            // More than MAX_NUM_ARGS arguments has no switch case, so the call is dropped without
            // being logged.
            if (args.Length > MAX_NUM_ARGS)
            {
                return;
            }
            // Initialize shouldInvokeOnUIThread such that it is false if there is no dispatcher
            // and if we may execute directly.
            bool shouldInvokeOnUiThread = true;
            // Fire passes true, so with no dispatcher, or when already on the dispatcher's thread,
            // handlers run at once. Post passes false, so it queues even from the UI thread.
            if (mayExecuteDirectly)
            {
                if (_uiThreadDispatcher == null)
                {
                    shouldInvokeOnUiThread = false;
                }
                else
                {
                    shouldInvokeOnUiThread = !(_uiThreadDispatcher.CheckAccess()); // if we're NOT on WPF UI thread
                }
            }

            if (shouldInvokeOnUiThread)
            {
                // If _uiThreadDispatcher is null here, which only Post can reach, the call throws
                // and is logged below, and the handlers do not run.
                try
                {
                    int argCount = args.Length;
                    // Dispatcher.BeginInvoke takes the first argument separately and the rest as
                    // an array, so the target delegate goes first and the caller's arguments
                    // follow. For example, Fire(handler, a, b) from a worker thread queues
                    // fireForUIThread2(handler, a, b) and returns without waiting.
                    switch (argCount)
                    {
                        case 0:
                            _uiThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, fireForUIThread0, del);
                            break;

                        case 1:
                            _uiThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, fireForUIThread1, del, new object[] { args[0] });
                            break;

                        case 2:
                            _uiThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, fireForUIThread2, del, new object[] { args[0], args[1] });
                            break;

                        case 3:
                            _uiThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, fireForUIThread3, del, new object[] { args[0], args[1], args[2] });
                            break;

                        case 4:
                            _uiThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, fireForUIThread4, del, new object[] { args[0], args[1], args[2], args[3] });
                            break;

                        case 5:
                            _uiThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, fireForUIThread5, del, new object[] { args[0], args[1], args[2], args[3], args[4] });
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Nasty, but we had a case where _uiThreadDispatcher was defined, but for something running
                    // in the engine as opposed to the UI.  The exception takes out the receiver i/f.
                    Logger.GetInstance().WriteError("EventsHelper: Fire failed: " + ex.Message + "\r\n" + Util.GetCallStack(5));
                }
            }
            else
            {
                // Runs synchronously, so handlers finish before Fire returns.
                unsafeFire(del, args); // invokes delegate on the current (calling's) thread
            }
        }

        private static void unsafeFire(Delegate del, params object[] args)
        {
            // Invoking each subscriber separately means a throwing handler is logged and the
            // remaining ones still run.
            Delegate[] subs = del.GetInvocationList();
            foreach (Delegate sub in subs)
            {
                try
                {
                    // DynamicInvoke wraps a handler's exception in a TargetInvocationException,
                    // which is why the inner exception is logged as well.
                    sub.DynamicInvoke(args);
                }
                catch (Exception ex)
                {
                    Logger.GetInstance().WriteError(ex.ToString());
                    if (ex.InnerException != null)
                    {
                        Logger.GetInstance().WriteError("Inner exception: " + ex.InnerException.Message + "\n" + ex.InnerException.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// These unpack the dispatcher's separate arguments back into the params array that
        /// unsafeFire expects.
        /// </summary>
        private static void unsafeFire0(Delegate del) { unsafeFire(del); }

        private static void unsafeFire1(Delegate del, object t) { unsafeFire(del, t); }

        private static void unsafeFire2(Delegate del, object t, object u) { unsafeFire(del, t, u); }

        private static void unsafeFire3(Delegate del, object t, object u, object v) { unsafeFire(del, t, u, v); }

        private static void unsafeFire4(Delegate del, object t, object u, object v, object w) { unsafeFire(del, t, u, v, w); }

        private static void unsafeFire5(Delegate del, object t, object u, object v, object w, object x) { unsafeFire(del, t, u, v, w, x); }

        /// <summary>
        /// Unlike the one- to four-argument Fire overloads, this is not an extension method, so it
        /// is called as EventsHelper.Fire(handler).
        /// </summary>
        public static void Fire(GenericEventHandler del)
        {
            unsafeFireShell(del, true);
        }

        /// <summary>
        /// Usable as handler.Fire(value). On the UI thread, or with no dispatcher set, handlers
        /// finish before this returns; otherwise they are queued.
        /// </summary>
        public static void Fire<T>(this GenericEventHandler<T> del, T t)
        {
            unsafeFireShell(del, true, t);
        }

        public static void Fire<T, U>(this GenericEventHandler<T, U> del, T t, U u)
        {
            unsafeFireShell(del, true, t, u);
        }

        public static void Fire<T, U, V>(this GenericEventHandler<T, U, V> del, T t, U u, V v)
        {
            unsafeFireShell(del, true, t, u, v);
        }

        public static void Fire<T, U, V, W>(this GenericEventHandler<T, U, V, W> del, T t, U u, V v, W w)
        {
            unsafeFireShell(del, true, t, u, v, w);
        }

        /// <summary>
        /// Like the zero-argument form, this is not an extension method.
        /// </summary>
        public static void Fire<T, U, V, W, X>(GenericEventHandler<T, U, V, W, X> del, T t, U u, V v, W w, X x)
        {
            unsafeFireShell(del, true, t, u, v, w, x);
        }

        /// <summary>
        /// Always queued on the dispatcher, so handlers run later, even when this is called from
        /// the UI thread.
        /// </summary>
        public static void Post(GenericEventHandler del)
        {
            unsafeFireShell(del, false);
        }

        public static void Post<T>(GenericEventHandler<T> del, T t)
        {
            unsafeFireShell(del, false, t);
        }

        public static void Post<T, U>(GenericEventHandler<T, U> del, T t, U u)
        {
            unsafeFireShell(del, false, t, u);
        }

        public static void Post<T, U, V>(GenericEventHandler<T, U, V> del, T t, U u, V v)
        {
            unsafeFireShell(del, false, t, u, v);
        }

        public static void Post<T, U, V, W>(GenericEventHandler<T, U, V, W> del, T t, U u, V v, W w)
        {
            unsafeFireShell(del, false, t, u, v, w);
        }

        public static void Post<T, U, V, W, X>(GenericEventHandler<T, U, V, W, X> del, T t, U u, V v, W w, X x)
        {
            unsafeFireShell(del, false, t, u, v, w, x);
        }

        #endregion Fire/Post
    }
}
