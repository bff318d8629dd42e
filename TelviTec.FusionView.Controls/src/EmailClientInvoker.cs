/*
 * Builds a message for the Simple MAPI call MAPISendMail from a subject, a body and at most one
 * file. The two Email methods make the subject and the clip's path from an incident and pass them
 * to SendMail. SendMail copies the file's description into unmanaged memory, points the message at
 * it, makes the call and frees that memory whether the call succeeds, fails or throws. Failures
 * are logged and reported as false, not thrown.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Opens a new message in the user's e-mail program (Simple MAPI) with a subject, a text and
    /// a file attached; the call returns when the user has sent or dropped the message.
    /// </summary>
    public static class EmailClientInvoker
    {
        /// <summary>
        /// Logon UI lets MAPI ask the user to log on if needed; the dialog flag shows the message
        /// for editing instead of sending it at once.
        /// </summary>
        private const int MAPI_LOGON_UI = 0x1;
        private const int MAPI_DIALOG = 0x8;
        private const int SUCCESS_SUCCESS = 0;

        /// <summary>
        /// The fields must keep Simple MAPI's order and ANSI strings, since MAPISendMail reads this
        /// layout directly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            /// <summary>
            /// A position of -1 tells MAPI not to place the attachment inside the body text.
            /// </summary>
            public int position = -1;
            public string path;
            public string name;
            public IntPtr type;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        public static void EmailIncidentWithClip(UIIncident incident)
        {
            string clip = ClipManager.GetInstance().GetClipFileNameOnDisk(incident);
            SendMail(UIText.Get("AlarmClip") + " - " + incident.CameraName, incident.RuleName, clip);
        }

        public static void EmailTrainingIncidentWithClip(UITrainingIncident incident)
        {
            string clip = Path.Combine(TrainingHelper.GetClipFolder(incident.CameraID), incident.ClipName);
            SendMail(UIText.Get("AlarmClip"), "", clip);
        }

        /// <summary>
        /// The file is attached only if it exists. Returns false if the e-mail program couldn't
        /// be opened or reported an error.
        /// </summary>
        public static bool SendMail(string subject, string body, string attachmentPath)
        {
            MapiMessage message = new MapiMessage();
            message.subject = subject;
            message.noteText = body;

            // Stays zero when nothing is attached, so the finally block frees only a block that
            // was allocated.
            IntPtr file = IntPtr.Zero;
            if (!string.IsNullOrEmpty(attachmentPath) && File.Exists(attachmentPath))
            {
                MapiFileDesc desc = new MapiFileDesc();
                desc.path = attachmentPath;
                desc.name = Path.GetFileName(attachmentPath);
                // Copied to unmanaged memory because the message holds the file list as a pointer;
                // the string fields become ANSI copies owned by that block.
                file = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiFileDesc)));
                Marshal.StructureToPtr(desc, file, false);
                message.fileCount = 1;
                message.files = file;
            }

            try
            {
                // A zero session makes MAPI log on by itself, and a zero window leaves the dialog
                // without an owner.
                int result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                if (result != SUCCESS_SUCCESS)
                {
                    Logger.GetInstance().WriteError("EmailClientInvoker.SendMail: MAPI error {0}", result);
                }
                return result == SUCCESS_SUCCESS;
            }
            catch (Exception ex)
            {
                Logger.GetInstance().WriteError("EmailClientInvoker.SendMail: " + ex.Message);
                return false;
            }
            finally
            {
                if (file != IntPtr.Zero)
                {
                    // Frees the ANSI strings that StructureToPtr allocated before the block itself
                    // is released.
                    Marshal.DestroyStructure(file, typeof(MapiFileDesc));
                    Marshal.FreeHGlobal(file);
                }
            }
        }
    }
}
