using System;
using System.Threading;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// One piece of work run on a background thread: MiscUtils.DoThread builds it and StartNeedle
    /// starts it. The completion handler gets null or the exception, fired through EventsHelper so
    /// it runs back in the GUI thread when a dispatcher is set. A positive timeout aborts the thread.
    /// </summary>
    public class Needle
    {
        private readonly string _name;
        private readonly int _timeoutInMilliseconds;
        private readonly GenericEventHandler _work;
        private readonly GenericEventHandler<Exception> _done;
        private readonly ThreadPriority _priority;

        public Needle(string name, int timeoutInMilliseconds, GenericEventHandler work, GenericEventHandler<Exception> done, ThreadPriority priority)
        {
            _name = name;
            _timeoutInMilliseconds = timeoutInMilliseconds;
            _work = work;
            _done = done;
            _priority = priority;
        }

        public static void StartNeedle(Needle needle)
        {
            Thread thread = new Thread(needle.run);
            thread.IsBackground = true;
            thread.Name = needle._name;
            thread.Priority = needle._priority;
            thread.Start();
            if (needle._timeoutInMilliseconds > 0)
            {
                // A thread-pool timer, so the timeout fires whether or not a dispatcher pumps.
                Timer timer = null;
                timer = new Timer(o =>
                {
                    timer.Dispose();
                    if (thread.IsAlive)
                        thread.Abort();
                }, null, needle._timeoutInMilliseconds, Timeout.Infinite);
            }
        }

        private void run()
        {
            Exception result = null;
            try
            {
                _work();
            }
            catch (ThreadAbortException ex)
            {
                Thread.ResetAbort();
                result = ex;
            }
            catch (Exception ex)
            {
                result = ex;
            }
            EventsHelper.Fire(_done, result);
        }
    }
}
