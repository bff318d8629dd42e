/*
 * Sends analytics training data to a camera, or resets its training filter or calibration, on a
 * background thread through MiscUtils.DoThread. Channel cameras are reached by an HTTP PUT to a
 * PSIA path built from BaseUri and the channel number; other cameras go through WebServiceWrapper.
 * Each method reports once through completionEvent: an empty string on success, otherwise a
 * localized error message. A null camera (or a missing file for LoadTrainingFile) is reported at
 * once, before any thread is started. Only LoadTrainingFile shows a progress window, which its
 * completion delegate closes before calling back.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.ControlLib;
using System.Windows;


namespace TelviTec.FusionView.Controls
{
    public class TBESupport
    {
        static private Logger _log = Logger.GetInstance();
        /// <summary>
        /// Path templates filled with the channel number; with Channel 2 the training path becomes
        /// "PSIA/VIQ/Analytics/channels/2/filter", which is then appended to BaseUri after a "/".
        /// </summary>
        const string PSIA_TRAINING       = @"PSIA/VIQ/Analytics/channels/{0}/filter";
        const string PSIA_TRAINING_RESET = @"PSIA/VIQ/Analytics/channels/{0}/filter/factoryReset";
        const string PSIA_CALIBRATION_RESET = @"PSIA/VIQ/Analytics/channels/{0}/calibration/reset";


        // Load Learning/Training Result
        /// <param name="camera"></param>
        /// <param name="fullFileName"></param>
        /// <param name="completionEvent">fires off a string with empty contents if successful, otherwise the error message</param>
        public static void LoadTrainingFile (UICamera camera, string fullFileName, GenericEventHandler<string> completionEvent)
        {
            // Both locals are captured by the work and completion delegates: the work delegate
            // fills response, and the completion delegate turns it into message. Empty message
            // means success.
            string message = "";
            string response = "";

            if ((null != camera) && File.Exists(fullFileName))
            {
                _log.WriteInfo("LoadTrainingFile: camera: {0}, file: {1}", camera.NameForLog, fullFileName);
                 // Create an indeterminate progress window that cannot be closed by the user
                ProgressWindow progressWindow = new ProgressWindow();
                // The window is indeterminate and cannot be cancelled or closed by the user, so it
                // stays up until the completion delegate closes it.
                progressWindow.Title = UIText.Format("UploadingTrainingFile", camera.Name);
                progressWindow.IsCancellable = false;
                progressWindow.IsCloseButtonVisible = false;
                progressWindow.ProgressIsAsymptotic = true;
                progressWindow.HideReport();
                progressWindow.Owner = MiscUtils.ApplicationWindow;
                Misc.ShowModeless(progressWindow);
                // The first delegate does the upload; the second receives the exception it raised,
                // or null, and builds the result message.
                MiscUtils.DoThread("LoadTrainingFile", 5 * 60 * 1000,
                    delegate()
                    {
                        // Load the file into a string
                        string strTrainingData = Util.LoadAnsiTextFile(fullFileName);
                        string Uri = "";
                        if (camera.IsChannel)
                        {
                            Uri = string.Format(PSIA_TRAINING, camera.Channel);
                            Uri = camera.BaseUri + "/" + Uri;
                            // The response text is kept so the completion delegate can look for
                            // "failed" in it.
                            response = UIHttp.PutXml(Uri, strTrainingData, "PUT", false);
                            _log.WriteInfo("Uploaded Training File to {0}  Response: {1}", Uri, response);
                        }
                        else
                        {
                            // This path leaves response empty, so only a thrown exception can be
                            // reported as a failure.
                            WebServiceWrapper.GetInstance().SetAnalyticsFilter(camera, strTrainingData);
                            _log.WriteInfo("Uploaded Training File to {0} ", camera.NameForLog);
                        }
                        // Holds the worker for three more seconds after the upload returns,
                        // keeping the progress window up that long before completion.
                        Thread.Sleep(3000);
                    },
                    delegate(Exception ex)
                    {
                        // An exception takes precedence over the response text; if neither
                        // applies, message stays empty and success is reported.
                        if (null != ex)
                        {
                            message = UIText.Format("ErrUploadingTrainingFile", fullFileName, camera.Name, ex.Message);
                        }
                        else if (response.Contains("failed"))
                        {
                            message = UIText.Format("ErrUploadingTrainingFile", fullFileName, camera.Name, response);
                        }

                        // Closed on both success and failure, before the caller is notified.
                        progressWindow.Close();
                        _log.WriteInfo("LoadTrainingFile: completed: {0}", message);
                        if (null != completionEvent)
                        {
                            completionEvent(message);
                        }
                    },
                    System.Threading.ThreadPriority.BelowNormal);
            }
            else
            {
                // Reports synchronously with an empty camera name, since the camera may be null
                // here.
                _log.WriteError("LoadLearningResultFile: camera is null or file {0} does not exist", fullFileName);
                message = UIText.Format("ErrUploadingTrainingFile", fullFileName, "", UIText.Get("TBEInternalError"));
                if (null != completionEvent)
                {
                    completionEvent(message);
                }
            }
        }

        /// <param name="camera"></param>
        /// <param name="completionEvent">fires off a string with empty contents if successful, otherwise the error message</param>
        public static void ResetCalibration(UICamera camera, GenericEventHandler<string> completionEvent)
        {
            string message = "";
            string response = "";

            // Same pattern as LoadTrainingFile, without a progress window or an extra delay.
            if (null != camera)
            {
                MiscUtils.DoThread("ResetCalibration", 60000,
                    delegate()
                    {
                        string Uri = "";
                        if (camera.IsChannel)
                        {
                            Uri = string.Format(PSIA_CALIBRATION_RESET, camera.Channel);
                            Uri = camera.BaseUri + "/" + Uri;
                            // The reset is a PUT with an empty body; only the response text can
                            // show a device-side failure.
                            response = UIHttp.PutXml(Uri, "", "PUT", false);
                        }
                        else
                        {
                            WebServiceWrapper.GetInstance().ResetCalibration(camera);
                        }
                    },
                    delegate(Exception ex)
                    {
                        if (null != ex)
                        {
                            // camera is non-null here, since the worker only starts after the null
                            // check above.
                            message = UIText.Format("ErrResettingCalibration", camera.Name, ex.Message);
                        }
                        else if (response.Contains("failed"))
                        {
                            message = UIText.Format("ErrResettingCalibration", camera.Name, response);
                        }

                        if (null != completionEvent)
                        {
                            completionEvent(message);
                        }
                    },
                    System.Threading.ThreadPriority.BelowNormal);
            }
            else
            {
                _log.WriteError("ResetCalibration: camera is null");
                // The camera name slot is filled with an empty string because there is no camera
                // to name.
                message = UIText.Format("ErrResettingCalibration", "", UIText.Get("TBEInternalError"));
                if (null != completionEvent)
                {
                    completionEvent(message);
                }
            }
        }


        /// <param name="camera"></param>
        /// <param name="completionEvent">fires off a string with empty contents if successful, otherwise the error message</param>
        public static void ResetTraining(UICamera camera, GenericEventHandler<string> completionEvent)
        {
            string message = "";
            string response = "";

            // Mirrors ResetCalibration, but targets the training filter's factory reset path or
            // the web service's factory filter restore.
            if (null != camera)
            {
                MiscUtils.DoThread("ResetTraining", 60000,
                    delegate()
                    {
                        string Uri = "";
                        if (camera.IsChannel)
                        {
                            Uri = string.Format(PSIA_TRAINING_RESET, camera.Channel);
                            Uri = camera.BaseUri + "/" + Uri;
                            // As with calibration, the response is checked for "failed" after the
                            // worker finishes.
                            response =  UIHttp.PutXml(Uri, "", "PUT", false);
                        }
                        else
                        {
                            // No response is set on this path, so only an exception produces an
                            // error message.
                            WebServiceWrapper.GetInstance().RestoreFactoryAnalyticsFilter(camera);
                        }
                    },
                    delegate(Exception ex)
                    {
                        if (null != ex)
                        {
                            message = UIText.Format("ErrResettingCalibration", camera.Name, ex.Message);
                        }
                        else if (response.Contains("failed"))
                        {
                            message = UIText.Format("ErrResettingCalibration", camera.Name, response);
                        }
                        if (null != completionEvent)
                        {
                            completionEvent(message);
                        }
                    },
                    System.Threading.ThreadPriority.BelowNormal);
            }
            else
            {
                // Null camera: the error is logged and reported at once without starting a thread.
                _log.WriteError("ResetTraining: camera is null");
                message = UIText.Format("ErrResettingCalibration", "", UIText.Get("TBEInternalError"));
                if (null != completionEvent)
                {
                    completionEvent(message);
                }
            }
        }
    }
}
