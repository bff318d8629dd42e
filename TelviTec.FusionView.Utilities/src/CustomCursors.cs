/*
 * Loads six .cur files from the executable's directory into static cursor fields, logging start
 * and completion. InitializeCustomCursors must run before the fields are read, because they stay
 * null until it does.
 */
using System;
using System.IO;
using System.Windows.Input;

namespace TelviTec.FusionView.Utilities
{
    public static class CustomCursors
    {
        public static Cursor OneCamera;
        public static Cursor SeveralCameras;
        public static Cursor OpenHand;
        public static Cursor ClosedHand;
        public static Cursor Picker;
        public static Cursor AutoZoom;

        public static void InitializeCustomCursors()
        {
            try
            {
                Logger.GetInstance().WriteInfo("InitializeCustomCursors");
                string execPath = Config.GetExecutableDirectory();
                string oneCamera = Path.Combine(execPath, "OneCamera.cur");
                string twoCameras = Path.Combine(execPath, "TwoCameras.cur");
                string handOpen = Path.Combine(execPath, "HandOpen.cur");
                string handClosed = Path.Combine(execPath, "HandClosed.cur");
                string picker = Path.Combine(execPath, "Picker.cur");
                string autoZoom = Path.Combine(execPath, "AutoZoom.cur");
                // Each Cursor constructor reads its file, and a missing or bad file throws, which
                // skips the remaining loads and goes straight to the catch.
                OneCamera = new Cursor(oneCamera);
                SeveralCameras = new Cursor(twoCameras);
                OpenHand = new Cursor(handOpen);
                ClosedHand = new Cursor(handClosed);
                Picker = new Cursor(picker);
                AutoZoom = new Cursor(autoZoom);

                Logger.GetInstance().WriteInfo("InitializeCustomCursors: completed.");
            }
            catch (Exception e)
            {
                Logger.GetInstance().WriteError("Failed to load custom cursors" + e.Message);
            }
            // If any cursor is still null, for example after a failed first load, all six fall
            // back to the standard arrow so that none is left null.
            if (OneCamera == null || SeveralCameras == null || OpenHand == null || ClosedHand == null || Picker == null || AutoZoom == null)
            {
                OneCamera = SeveralCameras = ClosedHand = OpenHand = Picker = AutoZoom = Cursors.Arrow;
            }
        }
    }
}
