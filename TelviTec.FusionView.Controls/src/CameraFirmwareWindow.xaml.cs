/*
 * Runs a modeless window that pushes one firmware file to a set of cameras and tracks how each
 * upgrade ends. The static UpgradeSeveralCameras entry point normalises the camera list, reserves
 * each device ID in a set shared by all such windows, locks the cameras and shows the window. The
 * user then picks a file and clicks upgrade, which runs family, size, downgrade and non-FLIR
 * checks before queuing every camera. getBusy starts up to MAX_THREADS background upload threads,
 * and each thread posts byte counts and a final result back to the UI dispatcher through
 * taskInProgress and taskCompleted. A ten-second pulse advances the overall bar and refills free
 * thread slots, and the Closing handler releases the ID reservations, unlocks cameras and resumes
 * archiving.
 */
namespace TelviTec.FusionView.Controls
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using Microsoft.Win32;
    using TelviTec.FusionView.Resources;
    using TelviTec.FusionView.UILogic;
    using TelviTec.FusionView.UISupport;
    using TelviTec.FusionView.Utilities;

    /// <summary>
    /// Interaction logic for CameraFirmwareWindow.xaml
    /// </summary>
    public partial class CameraFirmwareWindow : Window
    {
        /// <summary>
        /// Counts upgrade windows open across the process. It is incremented only once a window has
        /// been shown, decremented in the Closing handler, and checked against MAX_UPGRADE_WINDOWS
        /// before a new window is built.
        /// </summary>
        private static int _numberOfOpenUpgradeWindows = 0;
        public const int MAX_UPGRADE_WINDOWS = 5;
        /// <summary>
        /// Upper bound on concurrent upload threads in one window; getBusy compares
        /// _threadPool.Count against it.
        /// </summary>
        public const int MAX_THREADS = 5;
        /// <summary>
        /// Short device IDs reserved by any open upgrade window, so the same device cannot be
        /// queued in two windows at once. ensureUniqueness fills it, and the Closing handler
        /// removes this window's IDs.
        /// </summary>
        private static HashSet<string> _allDeviceIds = new HashSet<string>();
        private Logger _log = Logger.GetInstance();
        private WebServiceWrapper _wsw;
        private DataManager _dm;
        private List<UICamera> _cameras = new List<UICamera>();
        /// <summary>
        /// Static, so each new window overwrites it with the dispatcher of the thread that
        /// constructs it. taskInProgress and taskCompleted use it to move work from upload threads
        /// back to that thread.
        /// </summary>
        private static Dispatcher _uiThreadDispatcher;
        /// <summary>
        /// Sum of the bytes reported by all upload threads of this window, changed only on the
        /// dispatcher thread.
        /// </summary>
        private long _totalBytesPushed;
        /// <summary>
        /// Byte length of the chosen firmware file, set through ValidateFirmwareFile's out
        /// parameter.
        /// </summary>
        private long _fileLength;
        /// <summary>
        /// Upload threads keyed by short camera ID. An entry is added before its thread starts and
        /// removed in taskCompleted, so the count is the number of busy slots.
        /// </summary>
        private Dictionary<string, Thread> _threadPool = new Dictionary<string, Thread>();
        /// <summary>
        /// Cameras still waiting for a free thread slot; getBusy takes them from the front.
        /// </summary>
        private List<UICamera> _cameraQueue = new List<UICamera>();
        private List<UICamera> _camerasThatStartedToBeUpgraded = new List<UICamera>();
        /// <summary>
        /// Cameras whose upload succeeded; the Closing handler leaves these locked while it unlocks
        /// the rest.
        /// </summary>
        private HashSet<UICamera> _camerasThatCompletedUpgrade = new HashSet<UICamera>();
        private int _camerasUpgraded;
        private int _camerasInProgress;
        private int _camerasFailed;
        private string _imageFile = "";
        /// <summary>
        /// Starts at 1 rather than 0, so the percentage division in taskInProgress cannot divide by
        /// zero before a run sets it to file length times camera count.
        /// </summary>
        private long _totalBytesForAllCameras = 1;
        /// <summary>
        /// Quoted, comma-separated camera names built by addFailedCamera and shown by jobCompleted.
        /// </summary>
        private string _failedCameras = "";
        /// <summary>
        /// Set once the running byte total reaches one file length. Until then the pulse handler
        /// leaves the full progress bar alone.
        /// </summary>
        private bool _atLeastOneFileUploaded;

        #region Constructor
        /// <summary>
        /// Stores the constructing thread's dispatcher in the shared static and hooks Closing, so
        /// the same cleanup runs however the window is closed.
        /// </summary>
        public CameraFirmwareWindow()
        {
            InitializeComponent();
            _uiThreadDispatcher = Dispatcher.CurrentDispatcher;
            _wsw = WebServiceWrapper.GetInstance();
            _dm = DataManager.GetInstance();
            this.Closing += new System.ComponentModel.CancelEventHandler(on_CameraFirmwareWindow_Closing);
        }
        #endregion

        #region Public
        /// <summary>
        /// Wraps a single camera in a list and returns null under the same conditions as
        /// UpgradeSeveralCameras.
        /// </summary>
        public static Window UpgradeOneCamera(UICamera camera, Window owner)
        {
            return UpgradeSeveralCameras(new List<UICamera> { camera }, owner);
        }
        /// <summary>
        /// Returns the shown window, or null when too many windows are open, the list is null or
        /// empty, or ensureUniqueness leaves no camera. removeBlades changes the caller's list in
        /// place before ensureUniqueness builds a new one.
        /// </summary>
        public static Window UpgradeSeveralCameras(List<UICamera> cameras, Window owner)
        {
            // With MAX_UPGRADE_WINDOWS at 5, four open windows still allow one more, and a fifth
            // open window blocks the next.
            if (_numberOfOpenUpgradeWindows >= CameraFirmwareWindow.MAX_UPGRADE_WINDOWS)
            {
                CyvitixMessageBox.ShowError("TooManyUpgradeFirmwareWindows");
                return null;
            }

            CameraFirmwareWindow upgrader = null;
            if (cameras != null && cameras.Count > 0)
            {
                // Remove cameras that are blades in foundations.
                // Keep foundations.
                removeBlades(cameras);

                // The main thread prepares whatever it can to be ready for what the BG threads will be doing.
                cameras = ensureUniqueness(cameras, owner);
                // A null result means the user aborted or a lone camera is already being upgraded
                // elsewhere. In both cases no window is created and no camera has been locked yet.
                if (cameras == null || cameras.Count == 0)
                {
                    return null;
                }

                // Each kept camera is announced as rebooting, stops alarm monitoring and becomes
                // inaccessible before the window exists. taskCompleted or the Closing handler
                // later undoes this for each camera.
                foreach (UICamera camera in cameras)
                {
                    // In preparation for the reboot that is sure to follow,
                    EventBroadcaster.FireEventCameraRebooting(camera);

                    // Stop monitoring alarms.
                    camera.IsMonitoringAlarms = false;

                    // Lock this camera until after the firmware upgrade is complete.
                    camera.Accessible = false;
                    
                }

                upgrader = new CameraFirmwareWindow();
                upgrader.Owner = owner;
                upgrader._cameras = cameras;
                upgrader.xCamerasTotal.Text = "" + cameras.Count;
                {
                    string allcameras = UICamera.GetStringOfCameraNames(cameras);
                    upgrader.xCameras.Text = allcameras;
                    {
                        // Blades of any foundation in the list are shown separately, since
                        // upgrading the foundation affects them; the group box collapses when
                        // there are none.
                        List<UICamera> blades = collectBlades(cameras);
                        {
                            string bladenames;
                            if (blades.Count > 0)
                            {
                                bladenames = UICamera.GetStringOfCameraNames(blades);
                                upgrader.xAffectedDevices.Text = bladenames;
                            }
                            else
                            {
                                upgrader.xAffectedDevicesGroupBox.Visibility = Visibility.Collapsed;
                            }
                            // After showing, Height is fixed to the measured ActualHeight, and
                            // that height also sizes the cascade rectangle.
                            Misc.ShowModeless(upgrader);
                            upgrader.Height = upgrader.ActualHeight;

                            // Cascade this new window.
                            Cascader.Cascade(upgrader, "CameraFirmwareWindow", new Point(MiscUtils.ApplicationWindow.Left + 400, MiscUtils.ApplicationWindow.Top + 10), new Rect(130, 130, 700, upgrader.Height) );

                            // This is an Upgrade Firmware window.
                            _numberOfOpenUpgradeWindows++;
                        }
                    }
                }
            }
            return upgrader;
        }
        /// <summary>
        /// Checks the chosen file by extension and size, and reports its length through fileLength.
        /// A .BOOT file passes only if the user answers Yes to the bootloader warning; it gets no
        /// size check, and message stays empty whichever way the user answers. An .IMAGE file
        /// passes only at 1,000,000 bytes or more, and any other extension fails with the
        /// invalid-file text. FileInfo.Length throws for a missing file, and the upgrade click
        /// checks File.Exists before calling.
        /// </summary>
        public static bool ValidateFirmwareFile(string imageFile, Window parent, out long fileLength, out string message)
        {
            message = "";
            FileInfo fi = new FileInfo(imageFile);
            fileLength = fi.Length;
            // ToUpper makes the extension test case-insensitive, so a name ending in .Boot counts
            // as a boot file.
            if (fi.Extension.ToUpper() == ".BOOT")
            {
                MessageBoxResult answer = CyvitixMessageBox.ShowWarningQuestion(parent, "BootloaderWarningQuestion");
                if (answer != MessageBoxResult.Yes)
                {
                    return false;
                }
            }
            else if (fi.Extension.ToUpper() != ".IMAGE" || fileLength < 1000000L)
            {
                message = UIText.Get("ErrInvalidFirmwareFile");
                return false;
            }
            return true;
        }
        #endregion

        #region Private
        // Remove cameras that are blades in foundations.
        // Keep foundations.
        private static void removeBlades(List<UICamera> cameras)
        {
            // Replaces any foundation or sub-foundation entry with the foundation itself and drops
            // all of that foundation's blades from the list. For example, [B1, X], where B1 is a
            // sub-foundation of F and F has blades B1 and B2, becomes [X, F]. F is appended once,
            // even when several of its blades were listed.
            List<UICamera> bladesToRemove = new List<UICamera>();
            List<UICamera> foundationsToAdd = new List<UICamera>();
            foreach (UICamera camera in cameras)
            {
                // A foundation entry also goes through MyFoundation, so its own blades are removed
                // too.
                if (camera.IsSubFoundation || camera.IsFoundation)
                {
                    UICamera foundation = camera.MyFoundation;
                    foreach (UICamera blade in foundation.Blades)
                    {
                        if (!bladesToRemove.Contains(blade))
                        {
                            bladesToRemove.Add(blade);
                        }
                    }
                    if (!foundationsToAdd.Contains(foundation))
                    {
                        foundationsToAdd.Add(foundation);
                    }
                }
            }
            // Removal waits until after the scan, because List throws if it is changed while a
            // foreach is enumerating it.
            foreach (UICamera blade in bladesToRemove)
            {
                cameras.Remove(blade);
            }
            foreach (UICamera foundation in foundationsToAdd)
            {
                if (!cameras.Contains(foundation))
                {
                    cameras.Add(foundation);
                }
            }
        }
        /// <summary>
        /// Gathers the distinct blades of every foundation entry, for display only. Sub-foundations
        /// need no expansion here, because removeBlades has already replaced them with their
        /// foundations.
        /// </summary>
        private static List<UICamera> collectBlades(List<UICamera> cameras)
        {
            List<UICamera> blades = new List<UICamera>();
            foreach (UICamera device in cameras)
            {
                if (device.IsFoundation)
                {
                    UICamera foundation = device.MyFoundation;
                    foreach (UICamera camera in foundation.Blades)
                    {
                        if (!blades.Contains(camera))
                        {
                            blades.Add(camera);
                        }
                    }
                }
            }
            return blades;
        }
        /// <summary>
        /// Builds a new list without cameras whose short ID another open window has reserved, then
        /// reserves the IDs of the cameras it kept. With several cameras, each busy one raises a
        /// question: any answer other than No skips that camera and continues, and No aborts with
        /// null. With a single camera the warning is shown and null is returned whatever the
        /// answer. IDs are reserved only after the whole list passes, so an abort reserves nothing.
        /// </summary>
        private static List<UICamera> ensureUniqueness(List<UICamera> cameras, Window owner)
        {
            List<UICamera> cleanList = new List<UICamera>();
            foreach (UICamera camera in cameras)
            {
                string theID = camera.ID.ToStringShort();
                if (_allDeviceIds.Contains(theID))
                {
                    if (cameras.Count > 1)
                    {
                        MessageBoxResult ans = CyvitixMessageBox.ShowWarningQuestionText(owner, UIText.Format("DeviceAlreadyUpgradingButThereAreOthers", camera.NameForLog));
                        if (ans != MessageBoxResult.No)
                        {
                            continue;
                        }
                        return null;
                    }
                    CyvitixMessageBox.ShowWarningQuestionText(owner, UIText.Format("DeviceAlreadyUpgrading", camera.NameForLog));
                    return null;
                }
                cleanList.Add(camera);
            }
            foreach (UICamera camera in cleanList)
            {
                string theID = camera.ID.ToStringShort();
                _allDeviceIds.Add(theID);
            }
            return cleanList;
        }
        /// <summary>
        /// Derives the firmware family from the upper-cased file name suffix. It returns an error
        /// text naming up to three cameras of another family, or an empty string when all cameras
        /// fit. Any name that matches no suffix, including a .BOOT file without a family marker,
        /// counts as SD.
        /// </summary>
        private static string validateFirmwareType(string imageFile, List<UICamera> cameras)
        {
            string msg = "";
            FirmwareType type = FirmwareType.SD;  // Default when no suffix.

            imageFile = imageFile.ToUpper();
            // The .IMAGE tests require a dot before the family marker, but the .BOOT tests match
            // the bare marker, so a name ending in XMP.BOOT also maps to HD.
            if (imageFile.EndsWith(".MP.IMAGE") || imageFile.EndsWith("MP.BOOT"))
            {
                type = FirmwareType.HD;
            }
            else if (imageFile.EndsWith(".VS.IMAGE") || imageFile.EndsWith("VS.BOOT"))
            {
                type = FirmwareType.VS;
            }
            else if (imageFile.EndsWith(".RS.IMAGE") || imageFile.EndsWith("RS.BOOT"))
            {
                type = FirmwareType.RS;
            }
            else if (imageFile.EndsWith(".NAS.IMAGE") || imageFile.EndsWith("NAS.BOOT"))
            {
                type = FirmwareType.NAS;
            }

            // This display name only fills the wrong-type error message.
            string typeName;
            switch (type)
            {
                case FirmwareType.NAS:
                    typeName = "NAS";
                    break;
                case FirmwareType.RS:
                    typeName = "R-Series";
                    break;
                case FirmwareType.VS:
                    typeName = "Rialto";
                    break;
                case FirmwareType.HD:
                    typeName = "iCVR-HD";
                    break;
                case FirmwareType.SD:
                    typeName = "iCVR-SD";
                    break;
                default:
                    typeName = "";
                    break;
            }

            string unfitCameras = getIncompleteListOfUnfitCameras(type, cameras);
            if (unfitCameras != "")
            {
                msg = UIText.Format("ErrFirmwareOfWrongType", unfitCameras, typeName);
            }

            return msg;
        }
        /// <summary>
        /// Returns the names of cameras whose hardware kind does not match properType, separated by
        /// commas, and after three names appends " ... " and stops. Five unfit cameras A to E give
        /// "A, B, C ... ". A null list or a list where every camera fits gives an empty string.
        /// </summary>
        private static string getIncompleteListOfUnfitCameras(FirmwareType properType, List<UICamera> cameras)
        {
            string list = "";
            if (cameras != null)
            {
                int count = 0;
                foreach (UICamera camera in cameras)
                {
                    bool isProper = false;
                    // Foundation kinds accept RS or NAS firmware. The tests run in this order, so
                    // a camera flagged both as foundation and megapixel is judged as a foundation.
                    if (camera.IsFoundation || camera.IsSubFoundation)
                    {
                        isProper = (properType == FirmwareType.RS || properType == FirmwareType.NAS);
                    }
                    else if (camera.IsMegapixel)
                    {
                        isProper = (properType == FirmwareType.HD);
                    }
                    else if (camera.IsVideoServer)
                    {
                        isProper = (properType == FirmwareType.VS);
                    }
                    else
                    {
                        isProper = (properType == FirmwareType.SD);
                    }

                    if (!isProper)
                    {
                        count++;
                        if (count > 3)
                        {
                            list += " ... ";
                            break;
                        }
                        if (count > 1)
                        {
                            list += ", ";
                        }
                        list += camera.Name;
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns false when a downgrade must not or will not go ahead, and true with no prompt
        /// when no camera is affected or the list is null or empty. A boot file that is not newer
        /// than some camera's bootloader is refused outright with an error box. For an image file
        /// the user gets a Yes/No warning; its wording and name list cover the cameras that need a
        /// reformat when there are any, and all affected cameras otherwise. Only Yes continues.
        /// </summary>
        private static bool isDowngradeOK(Window parent, string imageFile, List<UICamera> cameras)
        {
            bool retVal = true;
            if (cameras != null && cameras.Count > 0)
            {
                long imageVersion = getImageFileVersion(imageFile);
                List<UICamera> camerasWithLaterVersion = getCamerasThatMayGetDowngraded(imageFile, cameras);
                if (camerasWithLaterVersion.Count > 0)
                {
                    string stillleftovers = "";
                    string format = "";
                    string bigMessage = "";
                    if (System.IO.Path.GetExtension(imageFile).ToUpper() == ".BOOT")
                    {
                        stillleftovers = getUpToFiveCameraNames(camerasWithLaterVersion);
                        // Format arguments are the affected count, the total camera count and the
                        // indented name list.
                        bigMessage = String.Format(UIText.Get("DowngradeBootForbidden"), "" + camerasWithLaterVersion.Count, "" + cameras.Count, stillleftovers);
                        CyvitixMessageBox.ShowErrorText(bigMessage);
                        return false;
                    }
                    else 
                    {
                        List<UICamera> willBeDowngradedWithReformat = getCamerasThatWillBeDowngradedWithReformat(camerasWithLaterVersion, imageVersion);
                        if (willBeDowngradedWithReformat.Count > 0)
                        {
                            stillleftovers = getUpToFiveCameraNames(willBeDowngradedWithReformat);
                            format = UIText.Get("DowngradeWithReformatWarning");
                        }
                        else
                        {
                            stillleftovers = getUpToFiveCameraNames(camerasWithLaterVersion);
                            format = UIText.Get("DowngradeWarning");
                        }
                        bigMessage = String.Format(format, "" + camerasWithLaterVersion.Count, "" + cameras.Count, stillleftovers);
                        MessageBoxResult answer = CyvitixMessageBox.ShowWarningQuestionText(parent, bigMessage);
                        if (answer != MessageBoxResult.Yes)
                        {
                            return false;
                        }
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Lists the cameras this file would downgrade. A .BOOT file is compared with the NAS
        /// bootloader version when its name ends in NAS.BOOT and with the bootloader version
        /// otherwise, and an equal version counts. An .IMAGE file is compared with the firmware
        /// version, and only a strictly lower image version counts. If the extension is neither, or
        /// the name parses to version 0, every camera is returned, so the caller warns about all of
        /// them.
        /// </summary>
        private static List<UICamera> getCamerasThatMayGetDowngraded(string imageFile, List<UICamera> cameras)
        {
            imageFile = imageFile.ToUpper();
            List<UICamera> camerasWithLaterVersion = new List<UICamera>();
            if (!string.IsNullOrEmpty(imageFile) && cameras != null && cameras.Count > 0)
            {
                bool isBootloader = false;
                bool isNasBoot = false;
                String extension = System.IO.Path.GetExtension(imageFile).ToUpper();
                if (extension == ".BOOT")
                {
                    isBootloader = true;
                    if(imageFile.EndsWith("NAS.BOOT"))
                    {
                        isNasBoot = true;
                    }
                }
                long imageVersion = getImageFileVersion(imageFile);
                if ((extension != ".IMAGE" && extension != ".BOOT") || imageVersion == 0)
                {
                    camerasWithLaterVersion.AddRange(cameras);
                    return camerasWithLaterVersion;
                }

                foreach (UICamera camera in cameras)
                {
                    long cameraVersion = MiscUtils.ParseEssentialVersion(camera.FirmwareVersion);
                    if (isNasBoot)
                    {
                        cameraVersion = MiscUtils.ParseEssentialVersion(camera.NasBootloaderVersion);
                    }
                    else if (isBootloader)
                    {
                        cameraVersion = MiscUtils.ParseEssentialVersion(camera.BootloaderVersion);
                    }
                    if (isBootloader)
                    {
                        // Because the test is less-or-equal, a boot file at the same version as
                        // the installed bootloader is listed, and isDowngradeOK then refuses it.
                        if (imageVersion <= cameraVersion)
                        {
                            camerasWithLaterVersion.Add(camera);
                        }
                    }
                    else
                    {
                        if (imageVersion < cameraVersion)
                        {
                            camerasWithLaterVersion.Add(camera);
                        }
                    }
                }
            }
            return camerasWithLaterVersion;
        }
        /// <summary>
        /// From cameras whose firmware is strictly above imageVersion, picks those with firmware
        /// below 2.1.1 or in the range from 3.0.0 up to but not including 3.1.1. It also picks
        /// those whose version differs from the image outside the bits that
        /// isMinorVersionDifference ignores. A camera not strictly above imageVersion is never
        /// listed.
        /// </summary>
        private static List<UICamera> getCamerasThatWillBeDowngradedWithReformat(List<UICamera> cameras, long imageVersion)
        {
            List<UICamera> willBeReformatted = new List<UICamera>();

            long range1Low = MiscUtils.ParseEssentialVersion("2.1.1");
            long range2Low = MiscUtils.ParseEssentialVersion("3.0.0");
            long rangeHigh = MiscUtils.ParseEssentialVersion("3.1.1");

            foreach (UICamera camera in cameras)
            {
                long cameraVersion = MiscUtils.ParseEssentialVersion(camera.FirmwareVersion);
                if (cameraVersion > imageVersion)
                {
                    // Either condition alone puts the camera on the reformat list.
                    bool isWithinAcrossVersionBoundary = (cameraVersion < range1Low || (range2Low <= cameraVersion && cameraVersion < rangeHigh));
                    bool isNotWithinSameMinorVersion = !isMinorVersionDifference(cameraVersion, imageVersion);
                    if (isWithinAcrossVersionBoundary || isNotWithinSameMinorVersion)
                    {
                        willBeReformatted.Add(camera);
                    }
                }
            }
            return willBeReformatted;
        }
        /// <summary>
        /// Parses a version from the file name without its extension, after passing it through
        /// Util.RipIfAny with an underscore. getCamerasThatMayGetDowngraded treats a result of 0 as
        /// an unknown version.
        /// </summary>
        private static long getImageFileVersion(string imageFile)
        {
            string filename = System.IO.Path.GetFileNameWithoutExtension(imageFile);
            Util.RipIfAny(ref filename, "_");
            long imageVersion = MiscUtils.ParseEssentialVersion(filename);
            return imageVersion;
        }
        /// <summary>
        /// True when a and b are equal after their low 16 bits and their sign bit are cleared, so
        /// versions differing only in those low bits compare as equal.
        /// </summary>
        private static bool isMinorVersionDifference(long a, long b)
        {
            long mask = 0x7FFFFFFFFFFF0000L;
            a &= mask;
            b &= mask;
            return (a == b);
        }
        /// <summary>
        /// Builds one indented line for each of the first five cameras, then one ". . ." line if a
        /// sixth exists. Seven cameras give five names and the ellipsis. Exactly five give five
        /// names and no ellipsis, because the loop ends before the counter is checked at 0 with a
        /// camera left.
        /// </summary>
        private static string getUpToFiveCameraNames(List<UICamera> cameras)
        {
            string stillleftovers = "";
            int upTo5Cameras = 5;
            foreach (UICamera camera in cameras)
            {
                if (upTo5Cameras > 0)
                {
                    stillleftovers += "\r\n    " + camera.Name;
                }
                else if (upTo5Cameras == 0)
                {
                    stillleftovers += "\r\n    . . .";
                    break;
                }
                upTo5Cameras--;
            }
            return stillleftovers;
        }

        /// <summary>
        /// Returns true without asking when the list is null or empty, the file name contains FLIR
        /// in any case, the file is a .BOOT, or the parsed version is at least 2.6.3 and below
        /// 3.0.0, or at least 4.6.3. Otherwise, if any camera reports IsFLIR, the user is warned
        /// with a count and up to five names, only Yes continues, and the answer is logged.
        /// </summary>
        private static bool isNonFlirOK(Window parent, string imageFile, List<UICamera> cameras)
        {
            if (cameras != null && cameras.Count > 0)
            {
                bool isFLIR = imageFile.ToUpper().Contains("FLIR");
                if (isFLIR)
                {
                    return true;
                }
                if (System.IO.Path.GetExtension(imageFile).ToUpper() == ".BOOT")
                {
                    return true;
                }

                long imageVersion = getImageFileVersion(imageFile);

                if (MiscUtils.ParseEssentialVersion("2.6.3") <= imageVersion && imageVersion < MiscUtils.ParseEssentialVersion("3.0.0"))
                {
                    return true;
                }
                if (MiscUtils.ParseEssentialVersion("4.6.3") <= imageVersion)
                {
                    return true;
                }

                List<UICamera> camerasWithFLIR = getCamerasThatHaveFLIR(cameras);
                if (camerasWithFLIR.Count > 0)
                {
                    string stillleftovers = getUpToFiveCameraNames(camerasWithFLIR);
                    string format = UIText.Get("NonFLIRFirmwareWarning");
                    string bigMessage = String.Format(format, "" + camerasWithFLIR.Count, "" + cameras.Count, stillleftovers);
                    MessageBoxResult answer = CyvitixMessageBox.ShowWarningQuestionText(parent, bigMessage);
                    if (answer != MessageBoxResult.Yes)
                    {
                        Logger.GetInstance().WriteAction("The answer was No");
                        return false;
                    }
                    Logger.GetInstance().WriteAction("The answer was Yes");
                }
            }
            return true;
        }
        /// <summary>
        /// A null list yields an empty result rather than an exception.
        /// </summary>
        private static List<UICamera> getCamerasThatHaveFLIR(List<UICamera> cameras)
        {
            List<UICamera> camerasWithFLIR = new List<UICamera>();
            if (cameras != null)
            {
                foreach (UICamera camera in cameras)
                {
                    if (camera.IsFLIR)
                    {
                        camerasWithFLIR.Add(camera);
                    }
                }
            }
            return camerasWithFLIR;
        }
        /// <summary>
        /// Starts uploads from the front of the queue until MAX_THREADS are running or the queue is
        /// empty. It runs when an upgrade starts and on every pulse. taskCompleted frees a slot but
        /// does not call this, so with more than five cameras the later ones start on a following
        /// pulse.
        /// </summary>
        private void getBusy()
        {
            while (_threadPool.Count < MAX_THREADS && _cameraQueue.Count > 0)
            {
                UICamera camera = _cameraQueue[0];
                _cameraQueue.RemoveAt(0);
                pushFileToOneCamera(camera);
            }
        }
        /// <summary>
        /// An empty URL, which getFirmwarePushUrl returns for a foundation without a usable blade,
        /// is recorded at once as a failure through taskCompleted. That still takes the camera out
        /// of the in-progress count.
        /// </summary>
        private void pushFileToOneCamera(UICamera camera)
        {
            string url = getFirmwarePushUrl(camera);
            if (url != "")
            {
                this._log.WriteInfo("Started Uploading {0} to {1}", this._imageFile, url);
                startUploadingThread(camera, url);
            }
            else
            {
                _log.WriteError("Cannot upload firmware to empty URL.  Camera: {0}", camera.NameForLog);
                taskCompleted(camera, "", this._imageFile, UIText.Format("CannotUpgradeDisconnectedDevice", camera.NameForLog));
            }
        }
        /// <summary>
        /// Builds the upload endpoint from the camera's HTTPS flag, IP address and web port. For a
        /// foundation it uses a good blade's settings, and with no such blade it shows an error box
        /// and returns an empty string. A WebPort of 0 drops the port part, so the protocol's
        /// default port is used.
        /// </summary>
        private string getFirmwarePushUrl(UICamera camera)
        {
            string url = "";
            if (camera.IsFoundation)
            {
                string cameraname = camera.NameForLog;
                // Send the firmware upgrade request to a blade with good comms, not to the (offline) foundation itself.
                camera = camera.AnyGoodBlade;
                if (camera == null)
                {
                    _log.WriteError("getFirmwarePushUrl: Cannot upload firmware to R-Series with no good blade.  Device: {0}", cameraname);

                    CyvitixMessageBox.ShowErrorText(UIText.Format("CannotUpgradeDisconnectedDevice", cameraname));
                    return "";
                }
            }

            string protocol = camera.IsHTTPS ? "https://" : "http://";
            string address = camera.IPAddress;
            string port = ":" + camera.WebPort;
            if (port == ":0")
            {
                port = "";
            }
            url = protocol + address + port + "/maintenance/FirmwareUpgrade";

            return url;
        }
        /// <summary>
        /// Appends the camera's name, quoted and comma-separated, or the unknown-name text for a
        /// null camera or an empty name. The duplicate test searches the accumulated text, so a
        /// name already contained anywhere in it is not appended again.
        /// </summary>
        private void addFailedCamera(UICamera camera)
        {
            string name = "";

            if (camera == null || string.IsNullOrEmpty(camera.Name))
            {
                name = UIText.Get("UnknownCameraName");
            }
            else
            {
                name = camera.Name;
            }

            if (!this._failedCameras.Contains(name))
            {
                if (this._failedCameras != "")
                {
                    this._failedCameras += ", ";
                }
                this._failedCameras += "\"" + name + "\"";
            }
        }
        /// <summary>
        /// Ends a run once no camera is left in progress: it stops the pulse updates, swaps the
        /// progress panel for the result text, and fills the bar only when nothing failed. On
        /// failure, the last per-camera error already in xResult is followed by the failed label
        /// and names, plus a partial-success note when some cameras succeeded.
        /// </summary>
        private void jobCompleted()
        {
            Pulse.EventTenSeconds -= new GenericEventHandler(this.on_Pulse_EventTenSeconds);
            this.xProgressPanel.Visibility = Visibility.Collapsed;
            this.xResult.Visibility = Visibility.Visible;
            if (this._camerasFailed <= 0)
            {
                this.xFullProgressBar.Value = 100.0;
                _log.WriteVerbose("Firmware Upgraded and Camera(s) Rebooted Successfully.", new object[0]);
                this.xResult.Text = UIText.Get("FirmwareUpgraded");
            }
            else
            {
                TextBlock result = this.xResult;
                result.Text = result.Text + "\r\n\r\n" + this.xTextCamerasFailed.Text + " ";
                this.xResult.Text = this.xResult.Text + this._failedCameras;
                if (this._camerasUpgraded > 0)
                {
                    TextBlock partialResult = this.xResult;
                    partialResult.Text = partialResult.Text + "\r\n\r\n" + UIText.Get("FirmwareUpgradedOnSomeCameras");
                }
            }
            this._threadPool.Clear();
        }
        #endregion

        #region Event Handlers
        #region xInputFileBrowser_Click()
        /// <summary>
        /// Resets the result area and opens the file dialog in the app storage Firmware folder, or
        /// with no start folder when that folder is missing. The text box changes only when the
        /// dialog returns a non-empty path, so an empty return keeps the previous entry.
        /// </summary>
        private void on_xInputFileBrowser_Click(object sender, RoutedEventArgs e)
        {
            this.xResult.Text = "";
            this.xResult.Visibility = Visibility.Collapsed;
            this.xProgressPanel.Visibility = Visibility.Visible;
            string toFirmwareFolder = System.IO.Path.Combine(Config.GetInstance().GetAppStorageRootFolder(), "Firmware");
            if (!Directory.Exists(toFirmwareFolder))
            {
                toFirmwareFolder = null;
            }
            _imageFile = Misc.OpenFileDialog(UIText.Get("TelviTecView"), null, UIText.Get("FileDialogFilterFirmwareImages") + "|*.image;*.boot", toFirmwareFolder);
            if (_imageFile != "")
            {
                this.xInputFileName.Text = _imageFile;
            }
        }
        #endregion
        #region xUpgradeNow_Click()
        /// <summary>
        /// Validates the choice and starts a run. The result area is shown during the checks so
        /// their messages are visible; a missing file or an empty camera list leaves that area
        /// empty and does nothing more. The checks run in this order, and any one of them stops the
        /// run: family match, then extension and size (which also set _fileLength), then downgrade
        /// confirmation, then the FLIR confirmation. After that the counters are reset, the button
        /// is disabled, archiving is paused, the queue is filled and the pulse is hooked, and
        /// getBusy starts the first uploads.
        /// </summary>
        private void on_xUpgradeNow_Click(object sender, RoutedEventArgs e)
        {
            this._log.WriteAction("Upgrade Now button clicked", new object[0]);
            string msg = "";
            this.xResult.Text = "";
            this.xUploadProgressBar.Value = 0.0;
            this.xFullProgressBar.Value = 0.0;
            this._imageFile = this.xInputFileName.Text;
            if (string.IsNullOrEmpty(this._imageFile))
            {
                CyvitixMessageBox.ShowError("PleaseSelectImageFile");
                return;
            }

            this.xResult.Visibility = Visibility.Visible;
            this.xProgressPanel.Visibility = Visibility.Collapsed;
            if (File.Exists(this._imageFile) && this._cameras != null && this._cameras.Count > 0)
            {
                // Verify that all have the same type (SD, HD or VS) as the selected image file.
                msg = validateFirmwareType(this._imageFile, this._cameras);
                if (msg != "")
                {
                    this.xResult.Text = msg;
                    return;
                }

                // Verify that the image file is a proper size.
                if (!ValidateFirmwareFile(this._imageFile, this, out this._fileLength, out msg))
                {
                    xResult.Text = msg;
                    return;
                }

                // Ensure user understands the consequences of a downgrade (reformatting each unit or getting stuck unable to upgrade)
                if (!isDowngradeOK(this, this._imageFile, this._cameras))
                {
                    this.xResult.Text = "";
                    return;
                }

                if (!isNonFlirOK(this, this._imageFile, this._cameras))
                {
                    this.xResult.Text = "";
                    return;
                }

                // Example: a 40,000,000-byte file sent to 3 cameras gives 120,000,000 bytes as the
                // 100 percent mark of the upload bar.
                this._totalBytesForAllCameras = this._fileLength * (long)this._cameras.Count;
                this._totalBytesPushed = 0L;
                this._camerasUpgraded = (this._camerasFailed = 0);
                // Every camera counts as in progress from the start, queued ones included, so
                // jobCompleted waits until each has reported through taskCompleted.
                this._camerasInProgress = this._cameras.Count;
                this.xCamerasUpgraded.Text = "" + this._camerasUpgraded;
                this.xCamerasInProgress.Text = "" + this._camerasInProgress;
                this.xCamerasFailed.Text = "" + this._camerasFailed;
                this.xCamerasTotal.Text = "" + this._cameras.Count;
                Misc.Enable(this.xUpgradeNow, false);
                this._cameraQueue.Clear();
                this._cameraQueue.AddRange(this._cameras);
                this._log.WriteInfo("Upgrading cameras: {0}", UICamera.GetStringOfCameraIDs(this._cameras));
                // Archiving stays paused until the Closing handler switches it back on.
                ClipManager.GetInstance().PauseArchiver = true;
                this.xResult.Visibility = Visibility.Collapsed;
                this.xProgressPanel.Visibility = Visibility.Visible;
                this._atLeastOneFileUploaded = false;
                Pulse.EventTenSeconds += new GenericEventHandler(this.on_Pulse_EventTenSeconds);
                this.getBusy();
            }
        }
        #endregion
        #region on_Pulse_EventTenSeconds()
        /// <summary>
        /// Every ten seconds, once a file length of bytes has been sent, moves the full bar one
        /// twentieth of the remaining way to 100. From 0 it reads 5, then 9.75, then about 14.26,
        /// and it never reaches 100 through this step alone. It also calls getBusy, so queued
        /// cameras take any freed thread slots.
        /// </summary>
        private void on_Pulse_EventTenSeconds()
        {
            if (this._atLeastOneFileUploaded)
            {
                double value = this.xFullProgressBar.Value + (100.0 - this.xFullProgressBar.Value) / 20.0;
                this.xFullProgressBar.Value = value;
                this._log.WriteInfo("still upgrading... {0}%", value);
                MiscUtils.Refresh(this.xFullProgressBar);
            }
            this.getBusy();
        }
        #endregion
        #region xDone_Click()
        private void on_xDone_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
        #region CameraFirmwareUpgrader_Closing()
        /// <summary>
        /// Runs on every close of the window. While cameras are still in progress the user must
        /// confirm, and a Yes unlocks all cameras, upgraded ones included. Afterwards, cameras not
        /// in _camerasThatCompletedUpgrade are unlocked, alarm monitoring resumes for every camera,
        /// their IDs leave the shared set, archiving resumes and the open-window count drops.
        /// </summary>
        private void on_CameraFirmwareWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_camerasInProgress > 0)
            {
                MessageBoxResult answer = CyvitixMessageBox.ShowQuestion(this, "WarningFirmwareUpgradeIsStillOn");
                if (answer != MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
                foreach (UICamera camera in _cameras)
                {
                    if (camera != null)
                    {
                        camera.Accessible = true;  // Unlock the camera.
                    }
                }
            }

            // Needed when the window closes mid-run, because jobCompleted, which also unhooks the
            // pulse, has not run yet.
            Pulse.EventTenSeconds -= new GenericEventHandler(this.on_Pulse_EventTenSeconds);

            foreach (UICamera camera in _cameras)
            {
                if (camera != null)
                {
                    if (!_camerasThatCompletedUpgrade.Contains(camera))
                    {
                        camera.Accessible = true;  // Unlock the camera.
                    }
                    camera.IsMonitoringAlarms = true;
                    string theID = camera.ID.ToStringShort();
                    _allDeviceIds.Remove(theID);
                }
            }

            ClipManager.GetInstance().PauseArchiver = false;
            
            // This is no longer an open Upgrade Firmware window.
            _numberOfOpenUpgradeWindows--;
        }
        #endregion
        #endregion

        #region Bg Threads
        /// <summary>
        /// Registers the thread under the camera's short ID and records the camera before starting,
        /// so getBusy sees the slot as taken. If creating or starting the thread throws, the error
        /// is shown and the camera is finished as failed through taskCompleted.
        /// </summary>
        private void startUploadingThread(UICamera camera, string url)
        {
            try
            {
                Thread theThread = new Thread(uploadingTask);
                theThread.IsBackground = true;  // Don't keep process running.
                theThread.Name = "FirmwareUpload-" + camera.ID.ToStringShort();
                theThread.Priority = ThreadPriority.Normal;  // Don't interfere with live or archiving.
                _threadPool[camera.ID.ToStringShort()] = theThread;
                _camerasThatStartedToBeUpgraded.Add(camera);
                UploadingParameter parms = new UploadingParameter(camera, url, this._imageFile);
                theThread.Start(parms);  // Start Uploading!
            }
            catch (Exception ex)
            {
                _log.WriteError("FAILED TO START IMAGE UPLOADING THREAD {0} FOR URL {1}.  EXCEPTION: {2}", camera.ID.ToStringShort(), url, ex.Message);
                this.xResult.Text = String.Format(UIText.Get("ErrUploadingFirmware"), camera.Name, ex.Message);
                taskCompleted(camera, url, this._imageFile, ex.Message);
            }
        }
        /// <summary>
        /// Background thread body: uploads the file by POST to the camera URL, with taskInProgress
        /// as the progress callback. A thrown exception, or a response containing "failed", becomes
        /// the error message, and an empty message means success. After a two-second wait the
        /// outcome goes to taskCompleted, which hands it to the dispatcher thread.
        /// </summary>
        private void uploadingTask(Object obj)
        {
            UploadingParameter parms = obj as UploadingParameter;
            if (parms == null)
            {
                return;
            }

            string errorMessage = "";
            string response = "";

            try
            {
                _log.WriteInfo("Uploading to {0}", parms.Url);

                // UploadingFile
                response = UIHttp.UploadFile(parms.Url, parms.File, "firmware.bin", null, null, null, new GenericEventHandler<int>(taskInProgress), "POST");

                _log.WriteInfo("Uploaded to {0}  Response: {1}", parms.Url, response);
                if (response.Contains("failed"))
                {
                    errorMessage = UIText.Get("ErrFirmwareUpgradeFailed");
                }

            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }

            // The camera needs some time to reboot.
            Thread.Sleep(2000);

            taskCompleted(parms.Camera, parms.Url, parms.File, errorMessage);
        }
        /// <summary>
        /// Called from upload threads with byte counts; it re-posts itself to the dispatcher, so
        /// the totals and the bar change only on that thread. Example: with 3 cameras and a
        /// 2,000,000-byte file the total is 6,000,000, so 3,000,000 bytes pushed sets the bar to
        /// 50.
        /// </summary>
        private void taskInProgress(int bytesJustProcessed)
        {
            if (!_uiThreadDispatcher.CheckAccess())
            {
                // Ensure the UI work happens on the UI thread.
                _uiThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, new GenericEventHandler<int>(taskInProgress), bytesJustProcessed);
                return;
            }

            _totalBytesPushed += bytesJustProcessed;
            long percent = (_totalBytesPushed * 100) / _totalBytesForAllCameras;
            xUploadProgressBar.Value = percent;
            // The total sums bytes from all cameras, so this becomes true once the combined count
            // reaches one file length, even if no single upload has finished.
            if (_totalBytesPushed >= _fileLength)
            {
                // At least one camera is definitely still undergoing firmware upgrade...
                // UNLESS the yellow bar somehow exceeds its max.
                _atLeastOneFileUploaded = true;
            }
        }
        /// <summary>
        /// Records one camera's outcome on the dispatcher thread. A non-empty message counts as a
        /// failure: it is shown, the name joins the failed list and the camera is unlocked. An
        /// empty message counts as a success: the camera stays locked and presents as rebooting.
        /// Either way alarm monitoring resumes, the in-progress count drops, jobCompleted runs when
        /// that count reaches zero, and the thread slot is freed.
        /// </summary>
        private void taskCompleted(UICamera camera, string url, string file, string message)
        {
            if (!_uiThreadDispatcher.CheckAccess())
            {
                // Ensure the UI work happens on the UI thread.
                _uiThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, new GenericEventHandler<UICamera,string,string,string>(taskCompleted), camera, url, file, message);
                return;
            }

            // The success marker is an empty string, as set by uploadingTask; pushFileToOneCamera
            // and startUploadingThread pass non-empty text for their failures.
            if (message != "")
            {
                _log.WriteError("Failed to upload {0} to {1} Exception: {2}", file, url, message);
                xResult.Text = String.Format(UIText.Get("ErrUploadingFirmware"), camera.Name, message);
                addFailedCamera(camera);
                _camerasFailed++;
                xCamerasFailed.Text = "" + _camerasFailed;
                camera.Accessible = true;
            }
            else
            {
                _log.WriteInfo("Completed Uploading {0} to {1}", file, url);
                _camerasUpgraded++;
                xCamerasUpgraded.Text = "" + _camerasUpgraded;
                _camerasThatCompletedUpgrade.Add(camera);

                // From now on until we get a ChangesInCameras,
                // Start and End will return DateTime.MinValue,
                // IsRecording will return false.
                camera.PresentAsRebooting();
            }
            camera.IsMonitoringAlarms = true;
            _camerasInProgress--;
            xCamerasInProgress.Text = "" + _camerasInProgress;
            _camerasThatStartedToBeUpgraded.Remove(camera);

            if (_camerasInProgress <= 0)
            {
                jobCompleted();
            }

            _threadPool.Remove(camera.ID.ToStringShort());
        }

        /// <summary>
        /// Carries camera, URL and file path into the upload thread as the single object argument
        /// that Thread.Start accepts.
        /// </summary>
        public class UploadingParameter
        {
            public UICamera Camera;
            public string Url;
            public string File;
            public UploadingParameter(UICamera camera, string url, string file)
            {
                Camera = camera;
                Url = url;
                File = file;
            }
        }

        /// <summary>
        /// Firmware family parsed from the file name suffix by validateFirmwareType and matched
        /// against camera kinds in getIncompleteListOfUnfitCameras.
        /// </summary>
        public enum FirmwareType
        {
            SD,
            HD,
            VS,
            RS,
            NAS
        }

        #endregion
    }
}
