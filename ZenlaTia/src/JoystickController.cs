using System.Threading;

namespace ZenlaTia
{
    /// <summary>
    /// The native joystick reader that JoystickManager allocates: while it runs, a background
    /// thread reads joystick 1 through joyGetPosEx whenever Module1.evt_c_joystickposition is set
    /// (that is, while EventJoystickPosition has subscribers) and hands each reading to
    /// JoystickManager.ProcessJoyInfo.
    /// </summary>
    public struct JoystickController
    {
        public byte Running;

        internal const int POLL_MILLISECONDS = 100;

        unsafe internal static void Poll(JoystickController* pJC)
        {
            joyinfoex_tag info = new joyinfoex_tag();
            while (pJC->Running != 0)
            {
                if (!Module1.evt_c_joystickposition.WaitOne(POLL_MILLISECONDS) || pJC->Running == 0)
                    continue;
                info.dwSize = (uint)sizeof(joyinfoex_tag);
                info.dwFlags = Module1.JOY_RETURNALL;
                if (Module1.joyGetPosEx(Module1.JOYSTICKID1, &info) == 0)
                    JoystickManager.Instance.ProcessJoyInfo(&info);
                Thread.Sleep(POLL_MILLISECONDS);
            }
        }
    }
}
