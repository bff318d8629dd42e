/*
 * StartPerformanceThread starts one background thread, and StopPerformanceThread sets _stop and
 * joins it. The loop writes a line, then waits up to a minute on _stop, so a Set ends the wait at
 * once and the thread exits without writing another line.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// While started (the LogPerf setting), a background thread writes the process's CPU time,
    /// memory, thread and handle counts to the log once a minute.
    /// </summary>
    public class PerfMonitor
    {
        private const int PERIOD_MILLISECONDS = 60000;

        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private Thread _thread;

        public void StartPerformanceThread()
        {
            // A Start while the thread runs does nothing, so at most one thread logs.
            if (_thread != null)
                return;
            // Reset lets a Start after a Stop work: an event still set would end the loop after
            // its first line.
            _stop.Reset();
            _thread = new Thread(run) { IsBackground = true, Name = "PerfMonitor", Priority = ThreadPriority.BelowNormal };
            _thread.Start();
        }

        public void StopPerformanceThread()
        {
            if (_thread == null)
                return;
            _stop.Set();
            _thread.Join();
            _thread = null;
        }

        private void run()
        {
            TimeSpan lastCpu = TimeSpan.Zero;
            DateTime lastTime = DateTime.Now;
            do
            {
                Process process = Process.GetCurrentProcess();
                TimeSpan cpu = process.TotalProcessorTime;
                DateTime now = DateTime.Now;
                // CPU time used since the last line, over the elapsed time on all cores: 1500 ms
                // over 60000 ms on 4 cores gives 100 × 1500 / 240000 = 0.6 %. Math.Max keeps the
                // divisor at 1 ms or more.
                double cpuPercent = 100.0 * (cpu - lastCpu).TotalMilliseconds
                    / Math.Max(1.0, (now - lastTime).TotalMilliseconds * Environment.ProcessorCount);
                lastCpu = cpu;
                lastTime = now;
                Logger.GetInstance().WriteInfo("Perf: CPU {0:0.0}%, working set {1} MB, private {2} MB, managed {3} MB, threads {4}, handles {5}",
                    cpuPercent, process.WorkingSet64 >> 20, process.PrivateMemorySize64 >> 20,
                    GC.GetTotalMemory(false) >> 20, process.Threads.Count, process.HandleCount);
            }
            while (!_stop.WaitOne(PERIOD_MILLISECONDS));
        }
    }
}
