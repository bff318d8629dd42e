using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TelviTec.FusionView.Audio
{
    /// <summary>
    /// Called by winmm when a waveIn buffer is filled (uMsg is MM_WIM_DATA).
    /// </summary>
    public delegate void waveInProc(IntPtr hdrvr, int uMsg, int dwUser, int dwParam1, int dwParam2);

    /// <summary>
    /// The PCM format handed to waveInOpen; a class, so it is passed by pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class WAVEFORMATEX
    {
        public UInt16 wFormatTag;
        public UInt16 nChannels;
        public UInt32 nSamplesPerSec;
        public UInt32 nAvgBytesPerSec;
        public UInt16 nBlockAlign;
        public UInt16 wBitsPerSample;
        public UInt16 cbSize;
    }

    /// <summary>
    /// A capture buffer header; pinned by WaveIn and passed to winmm by address.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WAVEHDR
    {
        public IntPtr lpData;
        public UInt32 dwBufferLength;
        public UInt32 dwBytesRecorded;
        public IntPtr dwUser;
        public UInt32 dwFlags;
        public UInt32 dwLoops;
        public IntPtr lpNext;
        public int reserved;
    }

    /// <summary>
    /// The winmm waveIn / waveOut calls the audio classes use.
    /// </summary>
    public static class WaveMethods
    {
        public const int MMSYSERR_NOERROR = 0;
        public const int WAVE_MAPPER = -1;
        public const int CALLBACK_FUNCTION = 0x00030000;
        public const int MM_WIM_DATA = 0x3C0;

        const string WINMM = "winmm.dll";

        [DllImport(WINMM)]
        public static extern int waveInOpen(out IntPtr phwi, int uDeviceID, WAVEFORMATEX lpFormat, waveInProc dwCallback, int dwCallbackInstance, int dwFlags);
        [DllImport(WINMM)]
        public static extern int waveInStart(IntPtr hwi);
        [DllImport(WINMM)]
        public static extern int waveInReset(IntPtr hwi);
        [DllImport(WINMM)]
        public static extern int waveInClose(IntPtr hwi);
        [DllImport(WINMM)]
        public static extern int waveInPrepareHeader(IntPtr hwi, IntPtr pwh, int cbwh);
        [DllImport(WINMM)]
        public static extern int waveInUnprepareHeader(IntPtr hwi, IntPtr pwh, int cbwh);
        [DllImport(WINMM)]
        public static extern int waveInAddBuffer(IntPtr hwi, IntPtr pwh, int cbwh);
        [DllImport(WINMM)]
        public static extern int waveInGetErrorText(int mmrError, StringBuilder pszText, int cchText);
        [DllImport(WINMM)]
        public static extern int waveOutGetVolume(IntPtr hwo, out int dwVolume);
        [DllImport(WINMM)]
        public static extern int waveOutSetVolume(IntPtr hwo, int dwVolume);
    }

    /// <summary>
    /// Text of a winmm result code, for the log and error messages.
    /// </summary>
    public static class MMSYSERR
    {
        public static string GetText(int result)
        {
            StringBuilder text = new StringBuilder(256);
            if (WaveMethods.waveInGetErrorText(result, text, text.Capacity) == WaveMethods.MMSYSERR_NOERROR)
            {
                return string.Format("{0} ({1})", text, result);
            }
            return result.ToString();
        }
    }
}
