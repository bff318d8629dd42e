/*
 * The memory properties call GlobalMemoryStatusEx through memoryStatus on each read, so two reads
 * are two separate snapshots; the other properties read Environment. The version checks require
 * the NT platform and compare the major version and, unless -1 is passed, the minor one.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// Facts about the machine for the log header and for the checks that depend on the Windows
    /// version or the machine's size. Memory is in megabytes; it reads 0 where Windows' memory
    /// call isn't there.
    /// </summary>
    public static class SysInfo
    {
        /// <summary>
        /// Field order and sizes follow Windows' MEMORYSTATUSEX, which the call fills by position;
        /// Sequential layout keeps that order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX status);

        public static string OsVersion
        {
            get { return Environment.OSVersion.VersionString; }
        }

        public static string CpuId
        {
            get { return Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? ""; }
        }

        public static int NumberOfProcessors
        {
            get { return Environment.ProcessorCount; }
        }

        public static int TotalPhysicalMemory
        {
            // Bytes shifted right by 20 are whole megabytes, rounded down: 8589934592 >> 20 =
            // 8192.
            get { return (int)(memoryStatus().ullTotalPhys >> 20); }
        }

        public static int FreePhysicalMemory
        {
            get { return (int)(memoryStatus().ullAvailPhys >> 20); }
        }

        public static bool IsWindowsXP
        {
            // A minor of -1 lets any minor version of major 5 match.
            get { return isWindows(5, -1); }
        }

        public static bool IsWindowsVista
        {
            get { return isWindows(6, 0); }
        }

        public static bool IsWindows7
        {
            get { return isWindows(6, 1); }
        }

        /// <summary>
        /// Writes the process's memory use to the log, marked with where.
        /// </summary>
        public static void LogMemory(string where)
        {
            // Sizes are shifted to whole megabytes as in the properties; free physical memory
            // comes from a fresh memoryStatus call.
            Process process = Process.GetCurrentProcess();
            Logger.GetInstance().WriteInfo("Memory {0}: working set {1} MB, private {2} MB, managed {3} MB, free physical {4} MB",
                where, process.WorkingSet64 >> 20, process.PrivateMemorySize64 >> 20, GC.GetTotalMemory(false) >> 20, FreePhysicalMemory);
        }

        // minor -1 matches any minor version.
        private static bool isWindows(int major, int minor)
        {
            OperatingSystem os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version.Major == major && (minor < 0 || os.Version.Minor == minor);
        }

        private static MEMORYSTATUSEX memoryStatus()
        {
            MEMORYSTATUSEX status = new MEMORYSTATUSEX();
            // GlobalMemoryStatusEx needs dwLength set to the structure's size before the call.
            status.dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            // An exception from the call, such as a missing entry point, is swallowed, and the
            // call's bool result is ignored, so on failure the zeroed structure comes back and the
            // memory properties read 0.
            try
            {
                GlobalMemoryStatusEx(ref status);
            }
            catch (Exception)
            {
            }
            return status;
        }
    }
}
