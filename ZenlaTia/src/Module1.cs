using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ZenlaTia
{
    /// <summary>
    /// The native helpers that JoystickManager and Win32Raw call: memory, process exit, the
    /// joystick controller's life and the event that turns its reading on and off.
    /// </summary>
    unsafe internal static class Module1
    {
        // Bits of joyinfoex_tag.dwButtons that ProcessJoyInfo reads as the hat direction.
        public const uint JOY_POVFORWARD = 0x01;
        public const uint JOY_POVBACKWARD = 0x02;
        public const uint JOY_POVRIGHT = 0x04;
        public const uint JOY_POVLEFT = 0x08;
        public const uint JOY_POVFORWARDLEFT = 0x10;
        public const uint JOY_POVFORWARDRIGHT = 0x20;
        public const uint JOY_POVBACKWARDLEFT = 0x40;
        public const uint JOY_POVBACKWARDRIGHT = 0x80;

        public const uint JOY_RETURNALL = 0xFF;
        public const uint JOYSTICKID1 = 0;

        /// <summary>
        /// Set while EventJoystickPosition has subscribers: the controller reads only then.
        /// </summary>
        public static readonly ManualResetEvent evt_c_joystickposition = new ManualResetEvent(false);

        private static Thread _pollThread;

        [DllImport("winmm.dll")]
        public static extern uint joyGetPosEx(uint joystickId, joyinfoex_tag* info);

        public static void SetEvent(ManualResetEvent evt) { evt.Set(); }

        public static void ResetEvent(ManualResetEvent evt) { evt.Reset(); }

        public static void exit(int code) { Environment.Exit(code); }

        public static void* @new(ulong size) { return Marshal.AllocHGlobal((IntPtr)(long)size).ToPointer(); }

        public static void delete(void* p) { Marshal.FreeHGlobal((IntPtr)p); }

        public static JoystickController* ConstructJoystickController(JoystickController* pJC)
        {
            pJC->Running = 1;
            IntPtr p = (IntPtr)pJC;
            _pollThread = new Thread(() => JoystickController.Poll((JoystickController*)p));
            _pollThread.IsBackground = true;
            _pollThread.Name = "Joystick";
            _pollThread.Start();
            return pJC;
        }

        /// <summary>
        /// Stops the reading thread and waits for it, so the memory can be freed afterwards.
        /// </summary>
        public static void DestructJoystickController(JoystickController* pJC)
        {
            pJC->Running = 0;
            if (_pollThread != null)
                _pollThread.Join();
            _pollThread = null;
        }
    }
}
