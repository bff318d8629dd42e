/*
 * Holds one joystick reading that joyGetPosEx fills through a pointer, so the thirteen uint fields
 * must keep this sequential order to match the native layout.
 */
using System.Runtime.InteropServices;

namespace ZenlaTia
{
    /// <summary>
    /// Win32 JOYINFOEX, filled by winmm's joyGetPosEx.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct joyinfoex_tag
    {
        /// <summary>
        /// Must hold sizeof(joyinfoex_tag) before each call; Poll sets it every time.
        /// </summary>
        public uint dwSize;
        public uint dwFlags;
        public uint dwXpos;
        public uint dwYpos;
        public uint dwZpos;
        public uint dwRpos;
        public uint dwUpos;
        public uint dwVpos;
        public uint dwButtons;
        public uint dwButtonNumber;
        public uint dwPOV;
        public uint dwReserved1;
        public uint dwReserved2;
    }
}
