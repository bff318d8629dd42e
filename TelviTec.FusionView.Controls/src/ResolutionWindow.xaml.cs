using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    public partial class RatesWindow : Window
    {
        /// <summary>
        /// Sentinel upper bound for "any" ranges. One billion still fits in an int, so lo..ALL
        /// pairs never overflow.
        /// </summary>
        private const int ALL = 1000 * 1000 * 1000; // 1 bln (regardless of memory limitations)
        /// <summary>
        /// Source and sink of every setting. Values are read from it in the constructor and written
        /// back to it only in on_xDone_Click.
        /// </summary>
        private CameraSettingsManager _settingsMgr;

        // macroses for Param indices
        private const int NUM_PARAMS            = 12;
        /// <summary>
        /// Index into _labels, _values, _cell, _currentInd and the second dimension of _rules. Each
        /// block of four is resolution, frame rate and bit rate, in the order recording, minimum,
        /// standby, live.
        /// </summary>
        private const int ALARM_RESOLUTION      = 0;
        private const int ALARM_MIN_RESOLUTION  = 1; // <<== extra: for Gen5 only
        private const int NONALARM_RESOLUTION   = 2;
        private const int MOBILE_RESOLUTION     = 3;
        private const int ALARM_FRAMERATE       = 4;
        private const int ALARM_MIN_FRAMERATE   = 5; // <<== extra: for Gen5 only
        private const int NONALARM_FRAMERATE    = 6;
        private const int MOBILE_FRAMERATE      = 7;
        private const int ALARM_BITRATE         = 8;
        private const int ALARM_MIN_BITRATE     = 9; // <<== extra: for Gen5 only
        private const int NONALARM_BITRATE      = 10;
        private const int MOBILE_BITRATE        = 11;

        // macroses for Cell columns
        private const int HIGH_RECORDING_COLUMN = 0;
        /// <summary>
        /// Column positions in every header and body grid. hideColumn zeroes a column by these
        /// indices, so they must match the XAML column order.
        /// </summary>
        private const int LOW_RECORDING_COLUMN  = 1;
        private const int ECONOMY_COLUMN        = 2;
        private const int JPEG_COLUMN           = 3;

        /// <summary>
        /// Used only by logBadValue to report settings that could not be parsed or matched.
        /// </summary>
        private readonly Logger _log = Logger.GetInstance();

        // labels of all possible values to choose from, per each param
        private string[][] _labels;

        // hard-coded values per each param (group radio)
        private int[][] _values;

        // pointers to Grid's Cells that exist.
        private RadioButton[][] _cell;

        // used when drawing the matrix: to know which cell should be ON/OFF:
        private int[] _currentInd;   // this is a POINTER  for each Param

        // a matrix of sizes: unit = [Rule, Param], 2 sizes: range
        private Size[,] _rules;

        // a single rule that matches the selected resolution - which may define allowed other resolutions!
        private int _currentRuleInd;

        // camera settings
        private int _hiRes;
        /// <summary>
        /// Recording values as read from, and later written to, the settings. Resolutions hold the
        /// packed code from PsiaSettingsProvider.Res.
        /// </summary>
        private int _hiFramerate;
        private int _hiBitrate;

        // aka end/non-alarm/recording minimal profile:
        private int _loRes;
        /// <summary>
        /// Standby values. They are written back under the NonAlarm setting names.
        /// </summary>
        private int _loFramerate;
        private int _loBitrate;

        // aka extra/economy/live minimal profile:
        private int _recordingMinFramerate;
        /// <summary>
        /// Minimum recording values are read and written only when the camera is Psia2.
        /// </summary>
        private int _recordingMinBitrate;
        /// <summary>
        /// Live values. They go to the setting names returned by GetJpeg*SettingName.
        /// </summary>
        private int _mobileRes;
        private int _mobileFramerate;
        private int _mobileBitrate;

        /// <summary>
        /// Background of the first radio created in makeMatrix. normalizeRadio restores it after
        /// reddenRadio has painted a radio red.
        /// </summary>
        private Brush _radioBackground;

        /// <summary>
        /// presentMjpegRatherThanJpeg returns early while this is false, so it does nothing until
        /// the constructor has run InitializeComponent.
        /// </summary>
        private bool _initialized = false;

        // Periodic JPEG.
        private bool _showingPeriodicJpeg;
        /// <summary>
        /// Stored in seconds, while the NumericUpDown shows minutes. The conversions are at the
        /// read in obtainCurrentSettings and the write in on_xDone_Click.
        /// </summary>
        private int _jpegPeriodInSeconds;
        private int _jpegQuality;
        private int _nativeWidth;
        private int _nativeHeigth;

        public RatesWindow(CameraSettingsManager settingsManager, int nativeWidth, int nativeHeight)
        {
            // The flag is set right after the XAML objects exist, so that later calls may touch
            // them.
            InitializeComponent();
            _initialized = true;
            _settingsMgr = settingsManager;
            _nativeWidth = nativeWidth;
            _nativeHeigth = nativeHeight;

            // Free-entry mode replaces the whole rule matrix. No tables are built and none of the
            // matrix methods run, so the constructor must return here.
            if (DebugIni.AllowAllRates)
            {
                // hide the other instruction (non-debug one)
                xInstruction.Visibility = Visibility.Collapsed;

                // hide the normal body
                xMainBody.Visibility = Visibility.Collapsed;
                
                // show the debug instruction
                xAlternativeInstruction.Visibility = Visibility.Visible;
                
                // show the alternative body
                xAlternativeBody.Visibility = Visibility.Visible;

                // Fills the combo boxes and text boxes directly from the raw setting strings.
                obtainCurrentSettingsForAllowAllRates();
                return;
            }

            // Psia2 cameras show the minimum-recording column, use the alternative header texts
            // and allow snapshot periods up to 1440 minutes instead of the 120 set in XAML. All
            // other cameras lose the minimum column.
            if (_settingsMgr.Camera.IsPsia2)
            {
                xHiQProfileName.Text = xHiQProfileNameForVSText.Text;
                xHiQResolutionName.Text = xHiQResolutionNameForVSText.Text;
                xHiQFramerateName.Text = xHiQFramerateNameForVSText.Text;
                xHiQBitrateName.Text = xHiQBitrateNameForVSText.Text;
                this.xJpegPeriod.Max = 1440;
                this.xJpegPeriod.Width = 50;
            }
            else
            {
                hideColumn(LOW_RECORDING_COLUMN);
                xMainBody.Width = 600;
            }

            // Selects the tables (_labels, _values, _rules) by camera kind and native size.
            // Exactly one init method must leave all three arrays with NUM_PARAMS rows before
            // makeMatrix.
            if (_settingsMgr.Camera.IsPsia2)
            {
                if (_settingsMgr.Camera.IsIpCamera)
                {
                    // Sizes above 1080p are reported to the operator as unsupported.
                    if ((_nativeWidth > 1920) || (_nativeHeigth > 1080)) // Nativ resolution greater than 1080 p. Not supported!
                    {
                        CyvitixMessageBox.ShowErrorText(this, UIText.Format("UnsupportedIpCameraResolution", _nativeWidth, _nativeHeigth));
                        Loaded += delegate { Close(); };
                    }

                    if ((_nativeWidth == 1280) && (_nativeHeigth == 1024)) // Nativ resolution 1280 x 1024
                    {
                        initForRialtoIp1024p();
                    }
                    else if ((_nativeWidth == 1280) && (_nativeHeigth == 720)) // Nativ resolution 720 p
                    {
                        initForRialtoIp720p();
                    }

                    // Otherwise, sizes strictly above 800 x 600 and up to 1920 x 1080 get the
                    // generic halves-and-quarters tables.
                    else if ((_nativeWidth > 800) && (_nativeWidth <= 1920) && (_nativeHeigth > 600) && (_nativeHeigth <= 1080)) // Nativ resolution between 800 x 600 and 1920 x 1080
                    {
                        initForRialtoIpBig(_nativeWidth, _nativeHeigth);
                    }
                    else if ((_nativeWidth == 800) && (_nativeHeigth == 600)) // Nativ resolution 800 x 600
                    {
                        initForRialtoIp800x600();
                    }
                    else if ((_nativeWidth == 720) && (_nativeHeigth == 480)) // Nativ resolution 720 x 480 (NTSC)
                    {
                        initForRialtoIp720x480();
                    }
                    else if ((_nativeWidth == 704) && (_nativeHeigth == 480)) // Nativ resolution 704 x 480 (NTSC)
                    {
                        initForRialtoIp704x480();
                    }
                    else if ((_nativeWidth == 640) && (_nativeHeigth == 480)) // Nativ resolution 640 x 480 (VGA)
                    {
                        initForRialtoIpVGA();
                    }
                    else if ((_nativeWidth < 320 || _nativeHeigth < 240))
                    {
                        initForDefaultIpCamera(_nativeWidth, _nativeHeigth);
                    }
                    else
                    {
                        bool ALLOW_QUARTER = true;
                        initForDefaultIpCamera(_nativeWidth, _nativeHeigth, ALLOW_QUARTER);
                    }
                }
                else
                {
                    initForVideoServer();
                }
            }
            else if (_settingsMgr.Camera.IsMegapixel)
            {
                initForMegapixel();
            }
            else
            {
                // Non-megapixel cameras have no live column. The JPEG column is hidden and the
                // body narrowed to fit.
                initForNonMegapixel();

                // This instruction is not applicable and may mislead customers
                // So we present a different one
                this.xInstruction.Text = this.xInstructionForNonMegapixel.Text;
                // And disable word wrapping to see the whole text in the middle of screen
                this.xInstruction.Width = double.NaN;
                    
                // And remove the empty but occupied space (with the Jpeg column):
                hideColumn(JPEG_COLUMN);
                xMainBody.Width = 400;
            }

            // Must follow the table setup, because rows and radios are sized from _labels.
            makeMatrix();

            // _currentInd must exist before obtainCurrentSettings fills it, and its values are
            // needed before the radios are checked.
            _currentInd = new int[NUM_PARAMS];
            obtainCurrentSettings();
            initialCheckAndEnableButtonsFromCameraSettings();

            // When the camera has no JPEG mode setting, the MJPEG/JPEG toggle is hidden.
            if (String.IsNullOrEmpty(_settingsMgr["Streaming.Jpeg.Mode"]))
            {
                xMjpeg.Visibility = xJpeg.Visibility = Visibility.Hidden;
            }

            // Sets the toggle and column texts from the mode read in obtainCurrentSettings, then
            // evaluates the rules once so the Done state is right on opening.
            xMjpeg.IsChecked = !_showingPeriodicJpeg;
            presentMjpegRatherThanJpeg(!_showingPeriodicJpeg);
            updateUI();
        }

        /// <summary>
        /// Turns a size code into display text of the form "W x H". The result is compared against
        /// the JPEG radio captions, so the spacing must match theirs.
        /// </summary>
        public static string CodeToNiceResolution(string code)
        {
            Int32 res = PsiaSettingsProvider.CodeToRes(code);
            string nice = PsiaSettingsProvider.ResWidth(res) + " x " + PsiaSettingsProvider.ResHeight(res);
            return nice;
        }

        /// <summary>
        /// Tables for a video server: fixed 704 x 480 recording, standby and live at full or half
        /// size. Bit rate values are in kbps, like the labels.
        /// </summary>
        private void initForVideoServer()
        {
            _labels = new[] {
                new[] { "704 x 480" },                       // 0 alarm Resolution
                new[] { "" },                                // 1 Dmin (gen5)
                new[] { "704 x 480", "352 x 240" },          // 2 standby Resolution
                new[] { "704 x 480", "352 x 240" },          // 3 health Resolution
                /* ---- */
                new[] { "30", "15", "10", "5", "2" },        // 4 alarm Framerate
                new[] { "15", "10", "5", "2"},               // 5 Fmin (gen5)
                new[] { "15", "10", "5", "2", "1" },         // 6 standby Framerate
                new[] { "5", "2", "1" },                     // 7 health Framerate
                /* ---- */
                new[] { "1 Mbps", "750 Kbps", "500 Kbps", "250 Kbps" }, // 8 alarm Bitrate
                new[] { "750 Kbps", "500 Kbps", "250 Kbps"},            // 9 Bmin (gen5)
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps" },// 10 standby Bitrate
                new[] { "500 Kbps", "250 Kbps" }               // 11 health Bitrate
            };

            // Each row must have the same length and order as its _labels row. A radio's grid row
            // is used as the index into this row. Filler entries are zero.
            _values = new[] {
                new[] { res(704, 480) },
                new int[1],
                new[] { res(704, 480), res(352, 240) },
                new[] { res(704, 480), res(352, 240) },
                //------
                new[] { 30, 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2, 1 },
                new[] { 5, 2, 1 },
                //------
                new[] { 1000, 750, 500, 250 },
                new[] { 750, 500, 250 },
                new[] { 750, 500, 250, 100 },
                new[] { 500, 250 }
            };

            // A single rule, so findRuleForResolution either returns 0 or -1.
            _rules = new Size[1, 12];
            _rules[0, ALARM_RESOLUTION]     = range(res(704, 480));   // only possible alarm Resolution       704 x 480
            _rules[0, ALARM_MIN_RESOLUTION] = any;                    // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_RESOLUTION]  = range(res(352, 240), res(704, 480));  // standby Resolution range  352..704
            _rules[0, MOBILE_RESOLUTION]    = range(res(352, 240), res(704, 480));  // health Resolution range   352..704
            _rules[0, ALARM_FRAMERATE]      = any;
            _rules[0, ALARM_MIN_FRAMERATE]  = any;                    // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_FRAMERATE]   = range(1, 15);
            _rules[0, MOBILE_FRAMERATE]     = range(1, 5);
            _rules[0, ALARM_BITRATE]        = any;
            _rules[0, ALARM_MIN_BITRATE]    = any;                    // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_BITRATE]     = range(50, 750);
            _rules[0, MOBILE_BITRATE]       = range(250, 500);

            // Only the 704 x 480 and 352 x 240 JPEG radios are shown. The third JPEG row is
            // collapsed.
            xJpegResolutionGrid.RowDefinitions[2].Height = new GridLength(0);
            x1280x720.Visibility = Visibility.Hidden;
            x960x540.Visibility = Visibility.Hidden;
            x480x270.Visibility = Visibility.Hidden;
            x704x480.Visibility = Visibility.Visible;
            x352x240.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Generic tables for sizes between 800 x 600 and 1080p, using integer halves and quarters.
        /// For example, 1600 x 900 gives 800 x 450 and 400 x 225.
        /// </summary>
        private void initForRialtoIpBig(Int32 width = 1920, Int32 height = 1080)
        {
            _labels = new[] {
                new[] { width + " x " + height },                                   // 0 alarm Resolution
                new[] { "" },                                               // 1 Dmin (gen5)
                new[] { width + " x " + height, (width/2) + " x " + (height/2), (width/4) + " x " + (height/4) },                      // 2 standby Resolution
                new[] { (width/2) + " x " + (height/2), (width/4) + " x " + (height/4) },                      // 3 health Resolution
                /* ---- */
                new[] { "30", "15", "10", "5", "2" },       // 4 alarm Framerate
                new[] { "15", "10", "5", "2"},              // 5 Fmin (gen5)
                new[] { "15", "10", "5", "2", "1" },        // 6 standby Framerate
                new[] { "5", "2", "1" },                    // 7 health Framerate
                /* ---- */
                new[] { "6 Mbps", "4.5 Mbps", "3 Mbps", "2 Mbps", "1 Mbps", "750 Kbps" }, // 8 alarm Bitrate
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps"},            // 9 Bmin (gen5)
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps" },// 10 standby Bitrate
                new[] { "500 Kbps" }                    // 11 health Bitrate
            };

            // These codes are reused in both the values and the rules, so labels, values and rules
            // stay consistent for any width and height.
            int alarmRes = res(width, height);
            int nonalarmRes = res(width / 2, height / 2);
            int healthRes = res(width / 4, height / 4);

            _values = new[] {
                new[] { alarmRes },
                new int[1],
                new[] { alarmRes, nonalarmRes, healthRes },
                new[] { nonalarmRes, healthRes },
                //------
                new[] { 30, 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2, 1 },
                new[] { 5, 2, 1 },
                //------
                new[] { 6000, 4500, 3000, 2000, 1000, 750 },
                new[] { 750, 500, 250, 100, 50 },
                new[] { 750, 500, 250, 100, 50 },
                new[] { 500 }
            };

            // Six rules, one per pairing of standby and live resolution. The first rule whose
            // resolution ranges all hold is used.
            _rules = new Size[6, 12];

            // Rule 0:
            _rules[0, ALARM_RESOLUTION]     = range(alarmRes);   // only possible alarm Resolution
            _rules[0, ALARM_MIN_RESOLUTION] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_RESOLUTION]  = range(nonalarmRes); // standby Resolution range
            _rules[0, MOBILE_RESOLUTION]    = range(healthRes);  // health Resolution range
            _rules[0, ALARM_FRAMERATE]      = any;
            _rules[0, ALARM_MIN_FRAMERATE]  = any;
            _rules[0, NONALARM_FRAMERATE]   = any;
            _rules[0, MOBILE_FRAMERATE]     = any;
            _rules[0, ALARM_BITRATE]        = any;
            _rules[0, ALARM_MIN_BITRATE]    = any;
            _rules[0, NONALARM_BITRATE]     = any;
            _rules[0, MOBILE_BITRATE]       = any;

            // Rule 1:
            _rules[1, ALARM_RESOLUTION]     = range(alarmRes);   // only possible alarm Resolution
            _rules[1, ALARM_MIN_RESOLUTION] = any;                // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[1, NONALARM_RESOLUTION]  = range(healthRes);  // standby Resolution range
            _rules[1, MOBILE_RESOLUTION]    = range(healthRes);  // health Resolution range
            _rules[1, ALARM_FRAMERATE]      = any;
            _rules[1, ALARM_MIN_FRAMERATE]  = any;                // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[1, NONALARM_FRAMERATE]   = any;
            _rules[1, MOBILE_FRAMERATE]     = any;
            _rules[1, ALARM_BITRATE]        = any;
            _rules[1, ALARM_MIN_BITRATE]    = any;                // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[1, NONALARM_BITRATE]     = any;
            _rules[1, MOBILE_BITRATE]       = any;

            _rules[2, ALARM_RESOLUTION]     = range(alarmRes);   // only possible alarm Resolution
            _rules[2, ALARM_MIN_RESOLUTION] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[2, NONALARM_RESOLUTION]  = range(nonalarmRes); // standby Resolution range
            _rules[2, MOBILE_RESOLUTION]    = range(nonalarmRes); // health Resolution range
            _rules[2, ALARM_FRAMERATE]      = any;
            _rules[2, ALARM_MIN_FRAMERATE]  = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[2, NONALARM_FRAMERATE]   = any;
            _rules[2, MOBILE_FRAMERATE]     = any;
            _rules[2, ALARM_BITRATE]        = any;
            _rules[2, ALARM_MIN_BITRATE]    = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[2, NONALARM_BITRATE]     = any;
            _rules[2, MOBILE_BITRATE]       = any;

            _rules[3, ALARM_RESOLUTION]     = range(alarmRes);   // only possible alarm Resolution
            _rules[3, ALARM_MIN_RESOLUTION] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[3, NONALARM_RESOLUTION]  = range(healthRes);  // standby Resolution range
            _rules[3, MOBILE_RESOLUTION]    = range(nonalarmRes); // health Resolution range
            _rules[3, ALARM_FRAMERATE]      = any;
            _rules[3, ALARM_MIN_FRAMERATE]  = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[3, NONALARM_FRAMERATE]   = any;
            _rules[3, MOBILE_FRAMERATE]     = any;
            _rules[3, ALARM_BITRATE]        = any;
            _rules[3, ALARM_MIN_BITRATE]    = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[3, NONALARM_BITRATE]     = any;
            _rules[3, MOBILE_BITRATE]       = any;

            _rules[4, ALARM_RESOLUTION]     = range(alarmRes);   // only possible alarm Resolution
            _rules[4, ALARM_MIN_RESOLUTION] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[4, NONALARM_RESOLUTION]  = range(alarmRes);   // standby Resolution range
            _rules[4, MOBILE_RESOLUTION]    = range(healthRes);  // health Resolution range
            _rules[4, ALARM_FRAMERATE]      = any;
            _rules[4, ALARM_MIN_FRAMERATE]  = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[4, NONALARM_FRAMERATE]   = any;
            _rules[4, MOBILE_FRAMERATE]     = any;
            _rules[4, ALARM_BITRATE]        = range(750, 6000);
            _rules[4, ALARM_MIN_BITRATE]    = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[4, NONALARM_BITRATE]     = any;
            _rules[4, MOBILE_BITRATE]       = any;

            _rules[5, ALARM_RESOLUTION]     = range(alarmRes);   // only possible alarm Resolution
            _rules[5, ALARM_MIN_RESOLUTION] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[5, NONALARM_RESOLUTION]  = range(alarmRes);   // standby Resolution range
            _rules[5, MOBILE_RESOLUTION]    = range(nonalarmRes); // health Resolution range
            _rules[5, ALARM_FRAMERATE]      = any;
            _rules[5, ALARM_MIN_FRAMERATE]  = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[5, NONALARM_FRAMERATE]   = any;
            _rules[5, MOBILE_FRAMERATE]     = any;
            _rules[5, ALARM_BITRATE]        = range(750, 6000);
            _rules[5, ALARM_MIN_BITRATE]    = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[5, NONALARM_BITRATE]     = any;
            _rules[5, MOBILE_BITRATE]       = any;

            // The first JPEG row (the 1280 x 720 radio) is collapsed. The other two radios are
            // relabelled to the half and quarter sizes.
            xJpegResolutionGrid.RowDefinitions[0].Height = new GridLength(0);
            x960x540.Content = (width/2) + " x " + (height/2);
            x480x270.Content = (width/4) + " x " + (height/4);
        }

        /// <summary>
        /// 720p tables. Standby can be full, half or quarter size; live can be half or quarter
        /// size.
        /// </summary>
        private void initForRialtoIp720p()
        {
            _labels = new[] {
                new[] { "1280 x 720" },      // 0 alarm Resolution
                new[] { "" },                // 1 Dmin (gen5)
                new[] { "1280 x 720", "640 x 360", "320 x 180" }, // 2 standby Resolution
                new[] { "640 x 360", "320 x 180" }, // 3 health Resolution
                /* ---- */
                new[] { "30", "15", "10", "5", "2" }, // 4 alarm Framerate
                new[] { "15", "10", "5", "2" },       // 5 Fmin
                new[] { "15", "10", "5", "2", "1" },  // 6 standby Framerate
                new[] { "5", "2", "1" },              // 7 health Framerate
                /* ---- */
                new[] { "6 Mbps", "4.5 Mbps", "3 Mbps", "2 Mbps", "1 Mbps", "750 Kbps" }, // 8 alarm Bitrate
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps"},     // 9 Bmin
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps" },    // 10 standby Bitrate
                new[] { "500 Kbps" }              // 11 health Bitrate
            };

            _values = new[] {
                new[] { res(1280, 720) },
                new int[1],
                new[] { res(1280, 720), res(640, 360), res(320, 180) },
                new[] { res(640, 360), res(320, 180) },
                //------
                new[] { 30, 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2, 1 },
                new[] { 5, 2, 1 },
                //------
                new[] { 6000, 4500, 3000, 2000, 1000, 750 },
                new[] { 750, 500, 250, 100, 50 }, 
                new[] { 750, 500, 250, 100, 50 },  
                new[] { 500 }    
            };

            // Each rule fixes the standby and live resolution pair and limits the recording bit
            // rate to 750..6000.
            _rules = new Size[6, 12];

            // Rule 0:
            _rules[0, ALARM_RESOLUTION]     = range(res(1280, 720));    // only possible alarm Resolution
            _rules[0, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_RESOLUTION]  = range(res(640, 360));     // standby Resolution range
            _rules[0, MOBILE_RESOLUTION]    = range(res(320, 180));     // health Resolution range
            _rules[0, ALARM_FRAMERATE]      = any;
            _rules[0, ALARM_MIN_FRAMERATE]  = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_FRAMERATE]   = any;
            _rules[0, MOBILE_FRAMERATE]     = any;
            _rules[0, ALARM_BITRATE]        = range(750, 6000);
            _rules[0, ALARM_MIN_BITRATE]    = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_BITRATE]     = any;
            _rules[0, MOBILE_BITRATE]       = any;

            // Rule 1:
            _rules[1, ALARM_RESOLUTION]     = range(res(1280, 720));    // only possible alarm Resolution
            _rules[1, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[1, NONALARM_RESOLUTION]  = range(res(320, 180));     // standby Resolution range
            _rules[1, MOBILE_RESOLUTION]    = range(res(320, 180));     // health Resolution range
            _rules[1, ALARM_FRAMERATE]      = any;
            _rules[1, ALARM_MIN_FRAMERATE]  = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[1, NONALARM_FRAMERATE]   = any;
            _rules[1, MOBILE_FRAMERATE]     = any;
            _rules[1, ALARM_BITRATE]        = range(750, 6000);
            _rules[1, ALARM_MIN_BITRATE]    = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[1, NONALARM_BITRATE]     = any;
            _rules[1, MOBILE_BITRATE]       = any;

            _rules[2, ALARM_RESOLUTION]     = range(res(1280, 720));    // only possible alarm Resolution
            _rules[2, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[2, NONALARM_RESOLUTION]  = range(res(640, 360));     // standby Resolution range
            _rules[2, MOBILE_RESOLUTION]    = range(res(640, 360));     // health Resolution range
            _rules[2, ALARM_FRAMERATE]      = any;
            _rules[2, ALARM_MIN_FRAMERATE]  = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[2, NONALARM_FRAMERATE]   = any;
            _rules[2, MOBILE_FRAMERATE]     = any;
            _rules[2, ALARM_BITRATE]        = range(750, 6000);
            _rules[2, ALARM_MIN_BITRATE]    = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[2, NONALARM_BITRATE]     = any;
            _rules[2, MOBILE_BITRATE]       = any;

            _rules[3, ALARM_RESOLUTION]     = range(res(1280, 720));    // only possible alarm Resolution
            _rules[3, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[3, NONALARM_RESOLUTION]  = range(res(320, 180));     // standby Resolution range
            _rules[3, MOBILE_RESOLUTION]    = range(res(640, 360));     // health Resolution range
            _rules[3, ALARM_FRAMERATE]      = any;
            _rules[3, ALARM_MIN_FRAMERATE]  = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[3, NONALARM_FRAMERATE]   = any;
            _rules[3, MOBILE_FRAMERATE]     = any;
            _rules[3, ALARM_BITRATE]        = range(750, 6000);
            _rules[3, ALARM_MIN_BITRATE]    = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[3, NONALARM_BITRATE]     = any;
            _rules[3, MOBILE_BITRATE]       = any;

            _rules[4, ALARM_RESOLUTION]     = range(res(1280, 720));    // only possible alarm Resolution
            _rules[4, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[4, NONALARM_RESOLUTION]  = range(res(1280, 720));    // standby Resolution range
            _rules[4, MOBILE_RESOLUTION]    = range(res(320, 180));     // health Resolution range
            _rules[4, ALARM_FRAMERATE]      = any;
            _rules[4, ALARM_MIN_FRAMERATE]  = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[4, NONALARM_FRAMERATE]   = any;
            _rules[4, MOBILE_FRAMERATE]     = any;
            _rules[4, ALARM_BITRATE]        = range(750, 6000);
            _rules[4, ALARM_MIN_BITRATE]    = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[4, NONALARM_BITRATE]     = any;
            _rules[4, MOBILE_BITRATE]       = any;

            _rules[5, ALARM_RESOLUTION]     = range(res(1280, 720));    // only possible alarm Resolution
            _rules[5, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[5, NONALARM_RESOLUTION]  = range(res(1280, 720));    // standby Resolution range
            _rules[5, MOBILE_RESOLUTION]    = range(res(640, 360));     // health Resolution range
            _rules[5, ALARM_FRAMERATE]      = any;
            _rules[5, ALARM_MIN_FRAMERATE]  = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[5, NONALARM_FRAMERATE]   = any;
            _rules[5, MOBILE_FRAMERATE]     = any;
            _rules[5, ALARM_BITRATE]        = range(750, 6000);
            _rules[5, ALARM_MIN_BITRATE]    = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[5, NONALARM_BITRATE]     = any;
            _rules[5, MOBILE_BITRATE]       = any;

            // The 1280 x 720 caption is hidden here because 720p live is not offered; only 640 x
            // 360 and 320 x 180 are shown.
            xJpegResolutionGrid.RowDefinitions[2].Height = new GridLength(0);
            x1280x720.Visibility = Visibility.Hidden;
            x960x540.Visibility = Visibility.Hidden;
            x480x270.Visibility = Visibility.Hidden;
            x640x360.Visibility = Visibility.Visible;
            x320x180.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 1280 x 1024 tables, built the same way as for 720p, using 640 x 512 and 320 x 256.
        /// </summary>
        private void initForRialtoIp1024p()
        {
            _labels = new[] {
                new[] { "1280 x 1024" },      // 0 alarm Resolution
                new[] { "" },                 // 1 Dmin (gen5)
                new[] { "1280 x 1024", "640 x 512", "320 x 256" }, // 2 standby Resolution
                new[] { "640 x 512", "320 x 256" }, // 3 health Resolution
                /* ---- */
                new[] { "30", "15", "10", "5", "2" }, // 4 alarm Framerate
                new[] { "15", "10", "5", "2"},       // 5 Fmin
                new[] { "15", "10", "5", "2", "1" },  // 6 standby Framerate
                new[] { "5", "2", "1" },              // 7 health Framerate
                /* ---- */
                new[] { "6 Mbps", "4.5 Mbps", "3 Mbps", "2 Mbps", "1 Mbps", "750 Kbps" }, // 8 alarm Bitrate
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps"},     // 9 Bmin
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps" },    // 10 standby Bitrate
                new[] { "500 Kbps" }              // 11 health Bitrate
            };

            _values = new[] {
                new[] { res(1280, 1024) },
                new int[1],
                new[] { res(1280, 1024), res(640, 512), res(320, 256) },
                new[] { res(640, 512), res(320, 256) },
                //------
                new[] { 30, 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2, 1 },
                new[] { 5, 2, 1 },
                //------
                new[] { 6000, 4500, 3000, 2000, 1000, 750 },
                new[] { 750, 500, 250, 100, 50 },
                new[] { 750, 500, 250, 100, 50 },
                new[] { 500 }    
            };

            _rules = new Size[6, 12];

            // Rule 0:
            _rules[0, ALARM_RESOLUTION]     = range(res(1280, 1024));   // only possible alarm Resolution
            _rules[0, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_RESOLUTION]  = range(res(640, 512));     // standby Resolution range
            _rules[0, MOBILE_RESOLUTION]    = range(res(320, 256));     // health Resolution range
            _rules[0, ALARM_FRAMERATE]      = any;
            _rules[0, ALARM_MIN_FRAMERATE]  = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_FRAMERATE]   = any;
            _rules[0, MOBILE_FRAMERATE]     = any;
            _rules[0, ALARM_BITRATE]        = range(750, 6000);
            _rules[0, ALARM_MIN_BITRATE]    = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_BITRATE]     = any;
            _rules[0, MOBILE_BITRATE]       = any;

            // Rule 1:
            _rules[1, ALARM_RESOLUTION]     = range(res(1280, 1024));   // only possible alarm Resolution
            _rules[1, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[1, NONALARM_RESOLUTION]  = range(res(320, 256));     // standby Resolution range
            _rules[1, MOBILE_RESOLUTION]    = range(res(320, 256));     // health Resolution range
            _rules[1, ALARM_FRAMERATE]      = any;
            _rules[1, ALARM_MIN_FRAMERATE]  = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[1, NONALARM_FRAMERATE]   = any;
            _rules[1, MOBILE_FRAMERATE]     = any;
            _rules[1, ALARM_BITRATE]        = range(750, 6000);
            _rules[1, ALARM_MIN_BITRATE]    = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[1, NONALARM_BITRATE]     = any;
            _rules[1, MOBILE_BITRATE]       = any;

            _rules[2, ALARM_RESOLUTION]     = range(res(1280, 1024));   // only possible alarm Resolution
            _rules[2, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[2, NONALARM_RESOLUTION]  = range(res(640, 512));     // standby Resolution range
            _rules[2, MOBILE_RESOLUTION]    = range(res(640, 512));     // health Resolution range
            _rules[2, ALARM_FRAMERATE]      = any;
            _rules[2, ALARM_MIN_FRAMERATE]  = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[2, NONALARM_FRAMERATE]   = any;
            _rules[2, MOBILE_FRAMERATE]     = any;
            _rules[2, ALARM_BITRATE]        = range(750, 6000);
            _rules[2, ALARM_MIN_BITRATE]    = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[2, NONALARM_BITRATE]     = any;
            _rules[2, MOBILE_BITRATE]       = any;

            _rules[3, ALARM_RESOLUTION]     = range(res(1280, 1024));   // only possible alarm Resolution
            _rules[3, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[3, NONALARM_RESOLUTION]  = range(res(320, 256));     // standby Resolution range
            _rules[3, MOBILE_RESOLUTION]    = range(res(640, 512));     // health Resolution range
            _rules[3, ALARM_FRAMERATE]      = any;
            _rules[3, ALARM_MIN_FRAMERATE]  = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[3, NONALARM_FRAMERATE]   = any;
            _rules[3, MOBILE_FRAMERATE]     = any;
            _rules[3, ALARM_BITRATE]        = range(750, 6000);
            _rules[3, ALARM_MIN_BITRATE]    = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[3, NONALARM_BITRATE]     = any;
            _rules[3, MOBILE_BITRATE]       = any;

            _rules[4, ALARM_RESOLUTION]     = range(res(1280, 1024));    // only possible alarm Resolution
            _rules[4, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[4, NONALARM_RESOLUTION]  = range(res(1280, 1024));    // standby Resolution range
            _rules[4, MOBILE_RESOLUTION]    = range(res(320, 256));     // health Resolution range
            _rules[4, ALARM_FRAMERATE]      = any;
            _rules[4, ALARM_MIN_FRAMERATE]  = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[4, NONALARM_FRAMERATE]   = any;
            _rules[4, MOBILE_FRAMERATE]     = any;
            _rules[4, ALARM_BITRATE]        = range(750, 6000);
            _rules[4, ALARM_MIN_BITRATE]    = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[4, NONALARM_BITRATE]     = any;
            _rules[4, MOBILE_BITRATE]       = any;

            _rules[5, ALARM_RESOLUTION]     = range(res(1280, 1024));    // only possible alarm Resolution
            _rules[5, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[5, NONALARM_RESOLUTION]  = range(res(1280, 1024));    // standby Resolution range
            _rules[5, MOBILE_RESOLUTION]    = range(res(640, 512));     // health Resolution range
            _rules[5, ALARM_FRAMERATE]      = any;
            _rules[5, ALARM_MIN_FRAMERATE]  = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[5, NONALARM_FRAMERATE]   = any;
            _rules[5, MOBILE_FRAMERATE]     = any;
            _rules[5, ALARM_BITRATE]        = range(750, 6000);
            _rules[5, ALARM_MIN_BITRATE]    = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[5, NONALARM_BITRATE]     = any;
            _rules[5, MOBILE_BITRATE]       = any;

            xJpegResolutionGrid.RowDefinitions[2].Height = new GridLength(0);
            x1280x720.Visibility = Visibility.Hidden;
            x960x540.Visibility = Visibility.Hidden;
            x480x270.Visibility = Visibility.Hidden;
            x640x512.Visibility = Visibility.Visible;
            x320x256.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 800 x 600 tables. One rule allows standby and live from 400 x 300 to 800 x 600, standby
        /// at 1..15 fps and 50..750 kbps, and live at 1..5 fps and 250..500 kbps.
        /// </summary>
        private void initForRialtoIp800x600()
        {
            _labels = new[] {
                new[] { "800 x 600" },      // 0 alarm Resolution
                new[] { "" },                 // 1 Dmin (gen5)
                new[] { "800 x 600", "400 x 300" }, // 2 standby Resolution
                new[] { "800 x 600", "400 x 300" }, // 3 health Resolution
                /* ---- */
                new[] { "30", "15", "10", "5", "2" }, // 4 alarm Framerate
                new[] { "15", "10", "5", "2"},       // 5 Fmin
                new[] { "15", "10", "5", "2", "1" },  // 6 standby Framerate
                new[] { "5", "2", "1" },              // 7 health Framerate
                /* ---- */
                new[] { "1 Mbps", "750 Kbps", "500 Kbps", "250 Kbps" }, // 8 alarm Bitrate
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps"},     // 9 Bmin
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps" },    // 10 standby Bitrate
                new[] { "500 Kbps" }              // 11 health Bitrate
            };

            _values = new[] {
                new[] { res(800, 600) },
                new int[1],
                new[] { res(800, 600), res(400, 300) },
                new[] { res(800, 600), res(400, 300) },
                //------
                new[] { 30, 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2, 1 },
                new[] { 5, 2, 1 },
                //------
                new[] { 1000, 750, 500, 250 },
                new[] { 750, 500, 250, 100, 50 },
                new[] { 750, 500, 250, 100, 50 },
                new[] { 500 }    
            };

            // Resolution ranges compare packed codes, so the range is valid only as far as Res
            // orders the sizes by magnitude.
            _rules = new Size[1, 12];

            _rules[0, ALARM_RESOLUTION] = range(res(800, 600));   // only possible alarm Resolution
            _rules[0, ALARM_MIN_RESOLUTION] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_RESOLUTION] = range(res(400, 300), res(800, 600)); // standby Resolution range
            _rules[0, MOBILE_RESOLUTION] = range(res(400, 300), res(800, 600));  // health Resolution range
            _rules[0, ALARM_FRAMERATE] = any;
            _rules[0, ALARM_MIN_FRAMERATE] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_FRAMERATE] = range(1, 15);
            _rules[0, MOBILE_FRAMERATE] = range(1, 5);
            _rules[0, ALARM_BITRATE] = any;
            _rules[0, ALARM_MIN_BITRATE] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_BITRATE] = range(50, 750);
            _rules[0, MOBILE_BITRATE] = range(250, 500);

            xJpegResolutionGrid.RowDefinitions[2].Height = new GridLength(0);
            x1280x720.Visibility = Visibility.Hidden;
            x960x540.Visibility = Visibility.Hidden;
            x480x270.Visibility = Visibility.Hidden;
            x800x600.Visibility = Visibility.Visible;
            x400x300.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 720 x 480 tables, laid out like the 800 x 600 tables.
        /// </summary>
        private void initForRialtoIp720x480()
        {
            _labels = new[] {
                new[] { "720 x 480" },      // 0 alarm Resolution
                new[] { "" },                 // 1 Dmin (gen5)
                new[] { "720 x 480", "360 x 240" }, // 2 standby Resolution
                new[] { "720 x 480", "360 x 240" }, // 3 health Resolution
                /* ---- */
                new[] { "30", "15", "10", "5", "2" }, // 4 alarm Framerate
                new[] { "15", "10", "5", "2"},       // 5 Fmin
                new[] { "15", "10", "5", "2", "1" },  // 6 standby Framerate
                new[] { "5", "2", "1" },              // 7 health Framerate
                /* ---- */
                new[] { "1 Mbps", "750 Kbps", "500 Kbps", "250 Kbps" }, // 8 alarm Bitrate
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps"},     // 9 Bmin
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps" },    // 10 standby Bitrate
                new[] { "500 Kbps" }              // 11 health Bitrate
            };

            _values = new[] {
                new[] { res(720, 480) },
                new int[1],
                new[] { res(720, 480), res(360, 240) },
                new[] { res(720, 480), res(360, 240) },
                //------
                new[] { 30, 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2, 1 },
                new[] { 5, 2, 1 },
                //------
                new[] { 1000, 750, 500, 250 },
                new[] { 750, 500, 250, 100, 50 },
                new[] { 750, 500, 250, 100, 50 },
                new[] { 500 }    
            };

            _rules = new Size[1, 12];

            _rules[0, ALARM_RESOLUTION] = range(res(720, 480));   // only possible alarm Resolution
            _rules[0, ALARM_MIN_RESOLUTION] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_RESOLUTION] = range(res(360, 240), res(720, 480)); // standby Resolution range
            _rules[0, MOBILE_RESOLUTION] = range(res(360, 240), res(720, 480));  // health Resolution range
            _rules[0, ALARM_FRAMERATE] = any;
            _rules[0, ALARM_MIN_FRAMERATE] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_FRAMERATE] = range(1, 15);
            _rules[0, MOBILE_FRAMERATE] = range(1, 5);
            _rules[0, ALARM_BITRATE] = any;
            _rules[0, ALARM_MIN_BITRATE] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_BITRATE] = range(50, 750);
            _rules[0, MOBILE_BITRATE] = range(250, 500);

            xJpegResolutionGrid.RowDefinitions[2].Height = new GridLength(0);
            x1280x720.Visibility = Visibility.Hidden;
            x960x540.Visibility = Visibility.Hidden;
            x480x270.Visibility = Visibility.Hidden;
            x720x480.Visibility = Visibility.Visible;
            x360x240.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 704 x 480 tables. Only the resolutions are limited; frame rates and bit rates are
        /// unconstrained.
        /// </summary>
        private void initForRialtoIp704x480()
        {
            _labels = new[] {
                new[] { "704 x 480" },      // 0 alarm Resolution
                new[] { "" },                 // 1 Dmin (gen5)
                new[] { "704 x 480", "352 x 240" }, // 2 standby Resolution
                new[] { "704 x 480", "352 x 240" }, // 3 health Resolution
                /* ---- */
                new[] { "30", "15", "10", "5", "2" }, // 4 alarm Framerate
                new[] { "15", "10", "5", "2"},       // 5 Fmin
                new[] { "15", "10", "5", "2", "1" },  // 6 standby Framerate
                new[] { "5", "2", "1" },              // 7 health Framerate
                /* ---- */
                new[] { "1 Mbps", "750 Kbps", "500 Kbps", "250 Kbps" }, // 8 alarm Bitrate
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps"},     // 9 Bmin
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps" },    // 10 standby Bitrate
                new[] { "500 Kbps" }              // 11 health Bitrate
            };

            _values = new[] {
                new[] { res(704, 480) },
                new int[1],
                new[] { res(704, 480), res(352, 240) },
                new[] { res(704, 480), res(352, 240) },
                //------
                new[] { 30, 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2, 1 },
                new[] { 5, 2, 1 },
                //------
                new[] { 1000, 750, 500, 250 },
                new[] { 750, 500, 250, 100, 50 },
                new[] { 750, 500, 250, 100, 50 },
                new[] { 500 }    
            };

            _rules = new Size[1, 12];

            _rules[0, ALARM_RESOLUTION]     = range(res(704, 480));   // only possible alarm Resolution
            _rules[0, ALARM_MIN_RESOLUTION] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_RESOLUTION]  = range(res(352, 240), res(704, 480)); // standby Resolution range
            _rules[0, MOBILE_RESOLUTION]    = range(res(352, 240), res(704, 480));  // health Resolution range
            _rules[0, ALARM_FRAMERATE]      = any;
            _rules[0, ALARM_MIN_FRAMERATE]  = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_FRAMERATE]   = any;
            _rules[0, MOBILE_FRAMERATE]     = any;
            _rules[0, ALARM_BITRATE]        = any;
            _rules[0, ALARM_MIN_BITRATE]    = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_BITRATE]     = any;
            _rules[0, MOBILE_BITRATE]       = any;

            xJpegResolutionGrid.RowDefinitions[2].Height = new GridLength(0);
            x1280x720.Visibility = Visibility.Hidden;
            x960x540.Visibility = Visibility.Hidden;
            x480x270.Visibility = Visibility.Hidden;
            x720x480.Visibility = Visibility.Hidden;
            x360x240.Visibility = Visibility.Hidden;
            x704x480.Visibility = Visibility.Visible;
            x352x240.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// VGA tables. Only the resolutions are limited; frame rates and bit rates are
        /// unconstrained.
        /// </summary>
        private void initForRialtoIpVGA()
        {
            _labels = new[] {
                new[] { "640 x 480" },      // 0 alarm Resolution
                new[] { "" },                 // 1 Dmin (gen5)
                new[] { "640 x 480", "320 x 240" }, // 2 standby Resolution
                new[] { "640 x 480", "320 x 240" }, // 3 health Resolution
                /* ---- */
                new[] { "30", "15", "10", "5", "2" }, // 4 alarm Framerate
                new[] { "15", "10", "5", "2"},       // 5 Fmin
                new[] { "15", "10", "5", "2", "1" },  // 6 standby Framerate
                new[] { "5", "2", "1" },              // 7 health Framerate
                /* ---- */
                new[] { "1 Mbps", "750 Kbps", "500 Kbps", "250 Kbps" }, // 8 alarm Bitrate
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps"},     // 9 Bmin
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps" },    // 10 standby Bitrate
                new[] { "500 Kbps" }              // 11 health Bitrate
            };

            _values = new[] {
                new[] { res(640, 480) },
                new int[1],
                new[] { res(640, 480), res(320, 240) },
                new[] { res(640, 480), res(320, 240) },
                //------
                new[] { 30, 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2, 1 },
                new[] { 5, 2, 1 },
                //------
                new[] { 1000, 750, 500, 250 },
                new[] { 750, 500, 250, 100, 50 },
                new[] { 750, 500, 250, 100, 50 },
                new[] { 500 }    
            };

            _rules = new Size[1, 12];

            _rules[0, ALARM_RESOLUTION]     = range(res(640, 480)); // only possible alarm Resolution
            _rules[0, ALARM_MIN_RESOLUTION] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_RESOLUTION]  = range(res(320, 240), res(640, 480)); // standby Resolution range
            _rules[0, MOBILE_RESOLUTION]    = range(res(320, 240), res(640, 480));  // health Resolution range
            _rules[0, ALARM_FRAMERATE]      = any;
            _rules[0, ALARM_MIN_FRAMERATE]  = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_FRAMERATE]   = any;
            _rules[0, MOBILE_FRAMERATE]     = any;
            _rules[0, ALARM_BITRATE]        = any;
            _rules[0, ALARM_MIN_BITRATE]    = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_BITRATE]     = any;
            _rules[0, MOBILE_BITRATE]       = any;

            xJpegResolutionGrid.RowDefinitions[2].Height = new GridLength(0);
            x1280x720.Visibility = Visibility.Hidden;
            x960x540.Visibility = Visibility.Hidden;
            x480x270.Visibility = Visibility.Hidden;
            x720x480.Visibility = Visibility.Hidden;
            x360x240.Visibility = Visibility.Hidden;
            x704x480.Visibility = Visibility.Hidden;
            x352x240.Visibility = Visibility.Hidden;
            x640x480.Visibility = Visibility.Visible;
            x320x240.Visibility = Visibility.Visible;
        }
        
        /// <summary>
        /// Fallback for any other size. Everything is allowed, and the only resolution is the
        /// native size, plus its integer half when allowQuarter is set.
        /// </summary>
        private void initForDefaultIpCamera(Int32 width, Int32 height, bool allowQuarter = false)
        {
            _labels = new[] {
                new[] { width +  " x " + height },                       // 0 alarm Resolution
                new[] { "" },                                // 1 Dmin (gen5)
                new[] { width + " x " + height },          // 2 standby Resolution
                new[] { width + " x " + height },          // 3 health Resolution
                /* ---- */
                new[] { "30", "15", "10", "5", "2" },        // 4 alarm Framerate
                new[] { "15", "10", "5", "2"},               // 5 Fmin
                new[] { "15", "10", "5", "2", "1" },         // 6 standby Framerate
                new[] { "5", "2", "1" },                     // 7 health Framerate
                /* ---- */
                new[] { "1 Mbps", "750 Kbps", "500 Kbps", "250 Kbps" }, // 8 alarm Bitrate
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps"},     // 9 Bmin
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps" },    // 10 standby Bitrate
                new[] { "500 Kbps"}                    // 11 health Bitrate
            };

            _values = new[] {
                new[] { res(width, height) },
                new int[1],
                new[] { res(width, height) },
                new[] { res(width, height) },
                //------
                new[] { 30, 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2 },
                new[] { 15, 10, 5, 2, 1 },
                new[] { 5, 2, 1 },
                //------
                new[] { 1000, 750, 500, 250 },
                new[] { 750, 500, 250, 100, 50 },
                new[] { 750, 500, 250, 100, 50 },
                new[] { 500 }
            };

            // For example, 1024 x 768 adds 512 x 384 to both the standby and the live lists.
            if (allowQuarter)
            {
                _labels[2] = new[] { width +  " x " + height, width/2 + " x " + height/2 };
                _labels[3] = new[] { width +  " x " + height, width/2 + " x " + height/2 };
                _values[2] = new[] { res(width, height), res(width/2, height/2)};
                _values[3] = new[] { res(width, height), res(width/2, height/2)};
            }

            _rules = new Size[1, 12];
            _rules[0, ALARM_RESOLUTION] = any;   // only possible alarm Resolution
            _rules[0, ALARM_MIN_RESOLUTION] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_RESOLUTION] = any; // standby Resolution range
            _rules[0, MOBILE_RESOLUTION] = any;  // health Resolution range
            _rules[0, ALARM_FRAMERATE] = any;
            _rules[0, ALARM_MIN_FRAMERATE] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_FRAMERATE] = any;
            _rules[0, MOBILE_FRAMERATE] = any;
            _rules[0, ALARM_BITRATE] = any;
            _rules[0, ALARM_MIN_BITRATE] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_BITRATE] = any;
            _rules[0, MOBILE_BITRATE] = any;

            // All fixed JPEG captions are hidden. xOneForAll, in the middle row, is shown with the
            // native size as its caption.
            xJpegResolutionGrid.RowDefinitions[0].Height = new GridLength(0);
            xJpegResolutionGrid.RowDefinitions[2].Height = new GridLength(0);
            x1280x720.Visibility = Visibility.Hidden;
            x960x540.Visibility = Visibility.Hidden;
            x480x270.Visibility = Visibility.Hidden;
            x720x480.Visibility = Visibility.Hidden;
            x360x240.Visibility = Visibility.Hidden;
            x704x480.Visibility = Visibility.Hidden;
            x352x240.Visibility = Visibility.Hidden;
            x640x480.Visibility = Visibility.Hidden;
            x320x240.Visibility = Visibility.Hidden;
            xOneForAll.Visibility = Visibility.Visible;
            xOneForAll.Content = width + " x " + height;
        }

        /// <summary>
        /// Megapixel tables. The labels 7.5 and 2.5 map to the integer values 7 and 2, and those
        /// integers are what get written back.
        /// </summary>
        private void initForMegapixel()
        {
            _labels = new[] {
                new[] { "1920 x 1080", "1280 x 720" },              // 0 alarm Resolution
                new[] { "" },                                       // 1 Dmin (gen5)
                new[] { "1920 x 1080", "1280 x 720", "960 x 540", "480 x 270"}, // 2 standby Resolution
                new[] { "960 x 540" , "480 x 270" },                // 3 health Resolution

                new[] { "30", "15", "10", "7.5", "5", "2.5" },      // 4 alarm Framerate
                new[] { "" },                                       // 5 Fmin (gen5)
                new[] { "15", "10", "5", "2.5", "1" },              // 6 standby Framerate
                new[] { "5", "2", "1" },                            // 7 health Framerate

                /* ---- */
                new[] { "6 Mbps", "4.5 Mbps", "3 Mbps", "2 Mbps", "1 Mbps", "750 Kbps" },   // 8 alarm Bitrate
                new[] { "" },                                                               // 9 Bmin (gen5)
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps", "50 Kbps" },        // 10 standby Bitrate
                new[] { "500 Kbps", "250 Kbps" }        // 11 health Bitrate
            };

            // The minimum row holds a non-zero filler value, but its label is empty, so its radio
            // stays hidden.
            _values = new[]{
                new[] { res(1920, 1080), res(1280, 720)},      // 0 alarm Resolution
                new int[]   { 4 },                              // 1 Dmin (gen5)
                new[]   { res(1920, 1080), res(1280, 720), res(960, 540), res(480, 270)}, // 2 standby Resolution
                new[] { res(960, 540), res(480, 270) },        // 3 health Resolution

                new[] { 30, 15, 10, 7, 5, 2 },                  // 4 alarm Framerate
                new int[1],                                     // 5 Fmin (gen5)
                new[] { 15, 10, 5, 2, 1 },                      // 6 standby Framerate
                new[] { 5, 2, 1 },                              // 7 health Framerate

                new[] { 6000, 4500, 3000, 2000, 1000, 750 },    // 8 alarm Bitrate
                new int[1],                                     // 9 Bmin (gen5)
                new[] { 750, 500, 250, 100, 50 },               // 10 standby Bitrate
                new[] { 500, 250 }                              // 11 health Bitrate
            };

            // Ten rules. findRuleForResolution takes the first match, so when ranges overlap, the
            // order decides which frame-rate and bit-rate limits apply.
            _rules = new Size[10, NUM_PARAMS];

            // Rule 0:
            _rules[0, ALARM_RESOLUTION] = range(res(1920, 1080));           // only possible alarm Resolution
            _rules[0, ALARM_MIN_RESOLUTION] = any;                               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_RESOLUTION] = range(res(960, 540));            // standby Resolution range
            _rules[0, MOBILE_RESOLUTION] = range(res(480, 270));             // health Resolution range
            _rules[0, ALARM_FRAMERATE] = any;
            _rules[0, ALARM_MIN_FRAMERATE] = any;
            _rules[0, NONALARM_FRAMERATE] = range(1, 10);
            _rules[0, MOBILE_FRAMERATE] = range(1, 5);
            _rules[0, ALARM_BITRATE] = any;
            _rules[0, ALARM_MIN_BITRATE] = any;
            _rules[0, NONALARM_BITRATE] = range(250, 750);
            _rules[0, MOBILE_BITRATE] = range(250, 500);

            // Rule 1:
            _rules[1, ALARM_RESOLUTION] = range(res(1920, 1080));           // only possible alarm Resolution
            _rules[1, ALARM_MIN_RESOLUTION] = any;                               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[1, NONALARM_RESOLUTION] = range(res(480, 270));     // standby Resolution range
            _rules[1, MOBILE_RESOLUTION] = range(res(480, 270));      // health Resolution range
            _rules[1, ALARM_FRAMERATE] = any;
            _rules[1, ALARM_MIN_FRAMERATE] = any;
            _rules[1, NONALARM_FRAMERATE] = range(1, 10);
            _rules[1, MOBILE_FRAMERATE] = range(1, 5);
            _rules[1, ALARM_BITRATE] = any;
            _rules[1, ALARM_MIN_BITRATE] = any;
            _rules[1, NONALARM_BITRATE] = range(50, 750);
            _rules[1, MOBILE_BITRATE] = range(250, 500);

            // Rule 2:
            _rules[2, ALARM_RESOLUTION]     = range(res(1280, 720));    // only possible alarm Resolution
            _rules[2, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[2, NONALARM_RESOLUTION]  = range(res(960, 540));     // standby Resolution range
            _rules[2, MOBILE_RESOLUTION]    = range(res(480, 270));     // health Resolution range
            _rules[2, ALARM_FRAMERATE]      = any;
            _rules[2, ALARM_MIN_FRAMERATE]  = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[2, NONALARM_FRAMERATE]   = range(1, 15);
            _rules[2, MOBILE_FRAMERATE]     = range(1, 5);
            _rules[2, ALARM_BITRATE]        = range(750, 4500);
            _rules[2, ALARM_MIN_BITRATE]    = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[2, NONALARM_BITRATE]     = range(250, 750);
            _rules[2, MOBILE_BITRATE]       = range(250, 500);

            // Rule 3:
            _rules[3, ALARM_RESOLUTION]     = range(res(1280, 720));    // only possible alarm Resolution
            _rules[3, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[3, NONALARM_RESOLUTION]  = range(res(480, 270));     // standby Resolution range
            _rules[3, MOBILE_RESOLUTION]    = range(res(480, 270));     // health Resolution range
            _rules[3, ALARM_FRAMERATE]      = any;
            _rules[3, ALARM_MIN_FRAMERATE]  = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[3, NONALARM_FRAMERATE]   = range(1, 15);
            _rules[3, MOBILE_FRAMERATE]     = range(1, 5);
            _rules[3, ALARM_BITRATE]        = range(750, 4500);
            _rules[3, ALARM_MIN_BITRATE]    = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[3, NONALARM_BITRATE]     = range(50, 750);
            _rules[3, MOBILE_BITRATE]       = range(250, 500);

            // Rule 4:
            _rules[4, ALARM_RESOLUTION]     = range(res(1280, 720), res(1920, 1080));    // only possible alarm Resolution
            _rules[4, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[4, NONALARM_RESOLUTION]  = range(res(1280, 720), res(1920, 1080));     // standby Resolution range
            _rules[4, MOBILE_RESOLUTION]    = range(res(480, 270));     // health Resolution range
            _rules[4, ALARM_FRAMERATE]      = any;
            _rules[4, ALARM_MIN_FRAMERATE]  = any;
            _rules[4, NONALARM_FRAMERATE]   = range(1, 2);
            _rules[4, MOBILE_FRAMERATE]     = range(1, 5);
            _rules[4, ALARM_BITRATE]        = range(750, 4500);
            _rules[4, ALARM_MIN_BITRATE]    = any;
            _rules[4, NONALARM_BITRATE]     = range(250, 750);
            _rules[4, MOBILE_BITRATE]       = range(250, 500);

            // Rule 5:
            _rules[5, ALARM_RESOLUTION]     = range(res(1920, 1080));    // only possible alarm Resolution
            _rules[5, ALARM_MIN_RESOLUTION] = any;                      // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[5, NONALARM_RESOLUTION]  = range(res(960, 540));     // standby Resolution range
            _rules[5, MOBILE_RESOLUTION]    = range(res(960, 540));     // health Resolution range
            _rules[5, ALARM_FRAMERATE]      = any;
            _rules[5, ALARM_MIN_FRAMERATE]  = any;
            _rules[5, NONALARM_FRAMERATE]   = range(1, 10);
            _rules[5, MOBILE_FRAMERATE]     = range(1, 1);
            _rules[5, ALARM_BITRATE]        = any;
            _rules[5, ALARM_MIN_BITRATE]    = any;
            _rules[5, NONALARM_BITRATE]     = range(250, 750);
            _rules[5, MOBILE_BITRATE]       = range(250, 500);

            // Rule 6:
            _rules[6, ALARM_RESOLUTION] = range(res(1920, 1080));           // only possible alarm Resolution
            _rules[6, ALARM_MIN_RESOLUTION] = any;                               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[6, NONALARM_RESOLUTION] = range(res(480, 270));     // standby Resolution range
            _rules[6, MOBILE_RESOLUTION] = range(res(960, 540));             // health Resolution range
            _rules[6, ALARM_FRAMERATE] = any;
            _rules[6, ALARM_MIN_FRAMERATE] = any;
            _rules[6, NONALARM_FRAMERATE] = range(1, 10);
            _rules[6, MOBILE_FRAMERATE] = range(1, 1);
            _rules[6, ALARM_BITRATE] = any;
            _rules[6, ALARM_MIN_BITRATE] = any;
            _rules[6, NONALARM_BITRATE] = range(50, 750);
            _rules[6, MOBILE_BITRATE] = range(250, 500);

            // Rule 7:
            _rules[7, ALARM_RESOLUTION] = range(res(1280, 720));           // only possible alarm Resolution
            _rules[7, ALARM_MIN_RESOLUTION] = any;                               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[7, NONALARM_RESOLUTION] = range(res(960, 540));     // standby Resolution range
            _rules[7, MOBILE_RESOLUTION] = range(res(960, 540));             // health Resolution range
            _rules[7, ALARM_FRAMERATE] = any;
            _rules[7, ALARM_MIN_FRAMERATE] = any;
            _rules[7, NONALARM_FRAMERATE] = range(1, 15);
            _rules[7, MOBILE_FRAMERATE] = range(1, 1);
            _rules[7, ALARM_BITRATE] = range(750, 4500);
            _rules[7, ALARM_MIN_BITRATE] = any;
            _rules[7, NONALARM_BITRATE] = range(250, 750);
            _rules[7, MOBILE_BITRATE] = range(250, 500);

            // Rule 8:
            _rules[8, ALARM_RESOLUTION] = range(res(1280, 720));           // only possible alarm Resolution
            _rules[8, ALARM_MIN_RESOLUTION] = any;                               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[8, NONALARM_RESOLUTION] = range(res(480, 270));     // standby Resolution range
            _rules[8, MOBILE_RESOLUTION] = range(res(960, 540));             // health Resolution range
            _rules[8, ALARM_FRAMERATE] = any;
            _rules[8, ALARM_MIN_FRAMERATE] = any;
            _rules[8, NONALARM_FRAMERATE] = range(1, 15);
            _rules[8, MOBILE_FRAMERATE] = range(1, 1);
            _rules[8, ALARM_BITRATE] = range(750, 4500);
            _rules[8, ALARM_MIN_BITRATE] = any;
            _rules[8, NONALARM_BITRATE] = range(50, 750);
            _rules[8, MOBILE_BITRATE] = range(250, 500);

            // Rule 9:
            _rules[9, ALARM_RESOLUTION] = range(res(1280, 720), res(1920, 1080));           // only possible alarm Resolution
            _rules[9, ALARM_MIN_RESOLUTION] = any;                               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[9, NONALARM_RESOLUTION] = range(res(1280, 720), res(1920, 1080));     // standby Resolution range
            _rules[9, MOBILE_RESOLUTION] = range(res(960, 540));             // health Resolution range
            _rules[9, ALARM_FRAMERATE] = any;
            _rules[9, ALARM_MIN_FRAMERATE] = any;
            _rules[9, NONALARM_FRAMERATE] = range(1, 2);
            _rules[9, MOBILE_FRAMERATE] = range(1, 1);
            _rules[9, ALARM_BITRATE] = range(750, 4500);
            _rules[9, ALARM_MIN_BITRATE] = any;
            _rules[9, NONALARM_BITRATE] = range(250, 750);
            _rules[9, MOBILE_BITRATE] = range(250, 500);

            // The recording bit rate list is replaced as a whole. Labels and values must keep the
            // same length and order.
            if (Config.SupportExtraBitratesForHd || DebugIni.UseExtraBitratesForHd)
            {
                _labels[8] = new[] { "6 Mbps", "4.5 Mbps", "4.25 Mbps", "4.0 Mbps", "3.75 Mbps", "3 Mbps", "2 Mbps", "1 Mbps", "750 Kbps" };
                _values[8] = new[] { 6000, 4500, 4250,   4000,   3750,   3000,   2000,   1000,   750 };
            }
        }

        /// <summary>
        /// Non-megapixel tables. The minimum and live rows are empty fillers, and their JPEG column
        /// is hidden by the constructor.
        /// </summary>
        private void initForNonMegapixel()
        {
            _labels = new[] {
                new[] { "704 x 480" },                       // 0 alarm Resolution
                new[] { "" },                                // 1 Dmin (gen5)
                new[] { "704 x 480" },          // 2 standby Resolution
                new[] { "" },                                // 3 health Resolution
                /* ---- */
                new[] { "30", "15", "10", "5" },        // 4 alarm Framerate
                new[] { "" },               // 5 Fmin (gen5)
                new[] { "5", "2" },         // 6 standby Framerate
                new[] { "" },                     // 7 health Framerate
                /* ---- */
                new[] { "750 Kbps", "500 Kbps", "250 Kbps", "100 Kbps" }, // 8 alarm Bitrate
                new[] { "" },                                  // 9 Bmin (gen5)
                new[] { "100 Kbps", "50 Kbps" },                    // 10 standby Bitrate
                new[] { "" }                               // 11 health Bitrate
            };

            _values = new[] {
                new[] { res(704, 480) },
                new int[1],
                new[] { res(704, 480) },
                new int[1],
                //------
                new[] { 30, 15, 10, 5 },
                new int[1],
                new[] { 5, 2 },
                new int[1],
                //------
                new[] { 750, 500, 250, 100 },
                new int[1],
                new[] { 100, 50 },
                new int[1]
            };

            // With one rule and "any" live resolution, the rule matches only while recording and
            // standby stay at 704 x 480.
            _rules = new Size[1, NUM_PARAMS];
            _rules[0, ALARM_RESOLUTION] = range(res(704, 480));   // not used; just for show
            _rules[0, ALARM_MIN_RESOLUTION] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_RESOLUTION] = range(res(704, 480)); // standby not used; just for show
            _rules[0, MOBILE_RESOLUTION] = any;                  // health not used
            _rules[0, ALARM_FRAMERATE] = new Size(0, ALL);       // any matter
            _rules[0, ALARM_MIN_FRAMERATE] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_FRAMERATE] = new Size(0, ALL);    // any matter
            _rules[0, MOBILE_FRAMERATE] = new Size(0, ALL);      // any matter
            _rules[0, ALARM_BITRATE] = new Size(0, ALL);      // any matter
            _rules[0, ALARM_MIN_BITRATE] = any;               // <<== extra: for Gen5 only because we don`t have granular flexibility on this list
            _rules[0, NONALARM_BITRATE] = new Size(0, ALL);      // any matter
            _rules[0, MOBILE_BITRATE] = new Size(0, ALL);      // any matter
        }

        /// <summary>
        /// A rule range is carried in a Size: Width is the lower bound and Height the upper, both
        /// inclusive.
        /// </summary>
        private Size range(int lo, int hi)
        {
            return new Size(lo, hi);
        }

        /// <summary>
        /// A range holding only lo. For example, range(5) accepts 5 and nothing else.
        /// </summary>
        private Size range(int lo)
        {
            return new Size(lo, lo);
        }

        /// <summary>
        /// 0..ALL. Zero is included here, but valInRange still keeps zero-valued cells disabled.
        /// </summary>
        private Size any
        {
            get { return range(0, ALL); }
        }

        private static int res(int width, int height)
        {
            return PsiaSettingsProvider.Res(width, height);
        }

        /// <summary>
        /// Builds the radio matrix. Each param becomes one radio group, laid out in one column of
        /// the resolution, frame-rate or bit-rate grid, with one radio per row.
        /// </summary>
        private void makeMatrix()
        {
            // calculate max height(rows) from all 4 column arrays
            int maxResRows = Math.Max(Math.Max(Math.Max(_labels[ALARM_RESOLUTION].Length, _labels[ALARM_MIN_RESOLUTION].Length), _labels[NONALARM_RESOLUTION].Length), _labels[MOBILE_RESOLUTION].Length);
            int maxFpsRows = Math.Max(Math.Max(Math.Max(_labels[ALARM_FRAMERATE].Length, _labels[ALARM_MIN_FRAMERATE].Length), _labels[NONALARM_FRAMERATE].Length), _labels[MOBILE_FRAMERATE].Length);
            int maxBitRows = Math.Max(Math.Max(Math.Max(_labels[ALARM_BITRATE].Length, _labels[ALARM_MIN_BITRATE].Length), _labels[NONALARM_BITRATE].Length), _labels[MOBILE_BITRATE].Length);
            // add Rows
            for (int rowInd = 0; rowInd < maxResRows; rowInd++) {
                RowDefinition newRow = new RowDefinition();
                newRow.Height = new GridLength(24);
                xResolutionGrid.RowDefinitions.Add(newRow);
            }
            for (int rowInd = 0; rowInd < maxFpsRows; rowInd++) {
                RowDefinition newRow = new RowDefinition();
                newRow.Height = new GridLength(24);
                xFramerateGrid.RowDefinitions.Add(newRow);
            }
            for (int rowInd = 0; rowInd < maxBitRows; rowInd++) {
                RowDefinition newRow = new RowDefinition();
                newRow.Height = new GridLength(24);
                xBitrateGrid.RowDefinitions.Add(newRow);
            }
            //
            _cell = new RadioButton[NUM_PARAMS][];
            for (int paramInd = 0; paramInd < NUM_PARAMS; paramInd++) {
                // The radio array has the label length. A values row that is longer than its
                // labels row has entries with no radio.
                _cell[paramInd] = new RadioButton[_labels[paramInd].Length];
                for (int lineInd = 0; lineInd < _labels[paramInd].Length; lineInd++) {
                    RadioButton radio = new RadioButton();
                    radio.Content = _labels[paramInd][lineInd];
                    // Empty labels mark filler entries. They are Hidden rather than Collapsed, so
                    // they keep their cell while drawRule skips them.
                    if (radio.Content as string == "") {
                        radio.Visibility = Visibility.Hidden;   // hide away filler radios so that they don`t stretch columns
                    }
                    // on_radio_Click and enforce50kbps parse the group name back into the param
                    // index, so it must stay the bare number.
                    radio.GroupName = paramInd + "";      // e.g. "" + 3 = "3"  (if paramInd eq 3)
                    radio.Click += on_radio_Click;

                    // Recording params keep column 0, and each other kind is shifted one column to
                    // the right of its predecessor.
                    int columnInd = 0;
                    if (paramInd ==ALARM_MIN_RESOLUTION ||
                        paramInd ==ALARM_MIN_FRAMERATE  ||
                        paramInd ==ALARM_MIN_BITRATE)           columnInd = HIGH_RECORDING_COLUMN + 1;
                    else if (paramInd ==NONALARM_RESOLUTION ||
                             paramInd ==NONALARM_FRAMERATE  ||
                             paramInd ==NONALARM_BITRATE)       columnInd = LOW_RECORDING_COLUMN + 1;
                    else if (paramInd ==MOBILE_RESOLUTION ||
                             paramInd ==MOBILE_FRAMERATE  ||
                             paramInd ==MOBILE_BITRATE)         columnInd = ECONOMY_COLUMN + 1;
                    // The row equals the index into _values. Click handlers read it back with
                    // Grid.GetRow, so a radio must never be moved to another row.
                    Grid.SetRow(radio, lineInd);
                    Grid.SetColumn(radio, columnInd);
                    Grid target = xResolutionGrid;
                    if (paramInd == ALARM_FRAMERATE ||
                        paramInd == ALARM_MIN_FRAMERATE ||
                        paramInd == NONALARM_FRAMERATE ||
                        paramInd == MOBILE_FRAMERATE)
                    {
                        target = xFramerateGrid;
                    }
                    else if (paramInd == ALARM_BITRATE ||
                        paramInd == ALARM_MIN_BITRATE ||
                        paramInd == NONALARM_BITRATE ||
                        paramInd == MOBILE_BITRATE)
                    {
                        target = xBitrateGrid;
                    }
                    target.Children.Add(radio);       // add this radio to dom tree

                    _cell[paramInd][lineInd] = radio;     // add this radio into my point _cell matrix var

                    if (_radioBackground == null) {
                        _radioBackground = radio.Background;
                    }
                }
            }
        }

        /// <summary>
        /// Zero width is applied to all eight grids, so header, body and profile columns stay
        /// aligned.
        /// </summary>
        private void hideColumn(int col)
        {
            xResolutionHeaderGrid.ColumnDefinitions[col].Width = new GridLength(0);
            xResolutionGrid.ColumnDefinitions[col].Width = new GridLength(0);
            xOuterResolutionGrid.ColumnDefinitions[col].Width = new GridLength(0);
            xFramerateHeaderGrid.ColumnDefinitions[col].Width = new GridLength(0);
            xFramerateGrid.ColumnDefinitions[col].Width = new GridLength(0);
            xBitrateHeaderGrid.ColumnDefinitions[col].Width = new GridLength(0);
            xBitrateGrid.ColumnDefinitions[col].Width = new GridLength(0);
            xProfileGrid.ColumnDefinitions[col].Width = new GridLength(0);
        }

        /// <summary>
        /// Switches the live column between MJPEG (rate radios) and periodic JPEG (size radios,
        /// period and quality) and swaps the header texts to match.
        /// </summary>
        private void presentMjpegRatherThanJpeg(bool indeed)
        {
            if (!_initialized)
            {
                return;
            }

            if (indeed)
            {
                xJpegResolutionGrid.Visibility = Visibility.Collapsed;
                xJpegQualityPanel.Visibility = Visibility.Collapsed;
                xJpegPeriodPanel.Visibility = Visibility.Collapsed;
                xExtraFrameRate.Text = xMjpegFrameRate.Text;
                xExtraBitRate.Text = xMjpegBitRate.Text;
            }
            else
            {
                xJpegResolutionGrid.Visibility = Visibility.Visible;
                xJpegQualityPanel.Visibility = Visibility.Visible;
                xJpegPeriodPanel.Visibility = Visibility.Visible;
                xExtraFrameRate.Text = xJpegFramePeriod.Text;
                xExtraBitRate.Text = xJpegQualityText.Text;
            }

            showMjpegRadioButtons(indeed);
        }

        /// <summary>
        /// The live radios are made Hidden in JPEG mode. That keeps the layout and also makes
        /// drawRule skip them.
        /// </summary>
        private void showMjpegRadioButtons(bool indeed)
        {
            List<int> recordingParams = new List<int>();
            recordingParams.Add(MOBILE_RESOLUTION);
            recordingParams.Add(MOBILE_FRAMERATE );
            recordingParams.Add(MOBILE_BITRATE);

            foreach (int paramIndex in recordingParams)
            {
                int upper = _cell[paramIndex].Length;
                for (int buttonNumber = 0; buttonNumber < upper; ++buttonNumber)
                {
                    // This also unhides filler radios with empty labels. They show no text.
                    _cell[paramIndex][buttonNumber].Visibility = indeed ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Looks up a JPEG size radio by caption text in "W x H" form. Returns null when none
        /// matches.
        /// </summary>
        private RadioButton findRadioByNiceMobileRes(string niceMobileRes)
        {
            foreach (Object uiElement in xJpegResolutionGrid.Children)
            {
                RadioButton radio = uiElement as RadioButton;
                if (radio != null)
                {
                    string content = radio.Content as string;
                    if (content != null && content == niceMobileRes)
                    {
                        return radio;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the checked JPEG size radio, or null when none is checked.
        /// </summary>
        private RadioButton findRadioOnInMobileRes()
        {
            foreach (Object uiElement in xJpegResolutionGrid.Children)
            {
                RadioButton radio = uiElement as RadioButton;
                if (radio != null)
                {
                    if (radio.IsChecked == true)
                    {
                        return radio;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Reads every setting into the fields and maps each onto a row index. Values not found in
        /// the tables map to row 0.
        /// </summary>
        private void obtainCurrentSettings()
        {
            bool isMegapixel = _settingsMgr.Camera.IsMegapixel;
            bool isPsia2 = _settingsMgr.Camera.IsPsia2;
            _showingPeriodicJpeg = _settingsMgr.IsPeriodicJpeg();

            string imageSize = _settingsMgr["Streaming.ImageSize.Alarm"]; // e.g. "D1"
            _hiRes = PsiaSettingsProvider.CodeToRes(imageSize);

            imageSize = _settingsMgr["Streaming.ImageSize.NonAlarm"]; // e.g. "HALF_D1"
            _loRes = PsiaSettingsProvider.CodeToRes(imageSize);
            
            string jpegResolution = _settingsMgr[_settingsMgr.GetJpegResolutionSettingName()]; // e.g. QVGA
            _mobileRes = PsiaSettingsProvider.CodeToRes(jpegResolution);

            // If no fixed JPEG radio shows this size, xOneForAll is relabelled with it, so the
            // current size is always checked.
            string uiResolution = CodeToNiceResolution(jpegResolution); // e.g. 320 x 240
            RadioButton radioByNiceMobileRes = findRadioByNiceMobileRes(uiResolution);
            if (radioByNiceMobileRes == null)
            {
                radioByNiceMobileRes = xOneForAll;
                xOneForAll.Content = uiResolution;
            }
            radioByNiceMobileRes.IsChecked = true;

            // A live width above 960 is logged as bad for megapixel cameras outside periodic JPEG
            // mode, but is still used.
            if (!_showingPeriodicJpeg && (PsiaSettingsProvider.ResWidth(_mobileRes) > 960))
            {
                if (isMegapixel)
                {
                    logBadValue(_settingsMgr.GetJpegResolutionSettingName());
                }
            }
            
            // On a parse failure TryParse leaves 0, and findIndexForValue then selects row 0.
            if (!int.TryParse(_settingsMgr["Streaming.FrameRate.Alarm"], out _hiFramerate))
            {
                logBadValue("Streaming.FrameRate.Alarm");
            }

            if (!int.TryParse(_settingsMgr["Streaming.FrameRate.NonAlarm"], out _loFramerate))
            {
                logBadValue("Streaming.FrameRate.NonAlarm");
            }

            if (!int.TryParse(_settingsMgr[_settingsMgr.GetJpegFramerateSettingName()], out _mobileFramerate))
            {
                if (isMegapixel) { // moot for quazar
                    logBadValue(_settingsMgr.GetJpegFramerateSettingName());
                }
            }

            if (!int.TryParse(_settingsMgr["Streaming.BitRate.Alarm"], out _hiBitrate))
            {
                logBadValue("Streaming.BitRate.Alarm");
            }

            if (!int.TryParse(_settingsMgr["Streaming.BitRate.NonAlarm"], out _loBitrate))
            {
                logBadValue("Streaming.BitRate.NonAlarm");
            }

            if (!int.TryParse(_settingsMgr[_settingsMgr.GetJpegBitrateSettingName()], out _mobileBitrate))
            {
                if (isMegapixel) { // moot for quasar
                    logBadValue(_settingsMgr.GetJpegBitrateSettingName());
                }
            }

            if (isPsia2)
            {
                if (!int.TryParse(_settingsMgr["Streaming.Recording.Min.FrameRate"], out _recordingMinFramerate))
                {
                    logBadValue("Streaming.Recording.Min.FrameRate");
                }
                if (!int.TryParse(_settingsMgr["Streaming.Recording.Min.BitRate"], out _recordingMinBitrate))
                {
                    logBadValue("Streaming.Recording.Min.BitRate");
                }

                // Zero or unmatched minimums select row 0, which is the highest minimum in each
                // table.
                findIndexForValue(ALARM_MIN_FRAMERATE, _recordingMinFramerate);
                findIndexForValue(ALARM_MIN_BITRATE, _recordingMinBitrate);
            }

            findIndexForValue(ALARM_RESOLUTION, _hiRes);
            findIndexForValue(NONALARM_RESOLUTION, _loRes);
            findIndexForValue(MOBILE_RESOLUTION, _mobileRes);
            findIndexForValue(ALARM_FRAMERATE, _hiFramerate);
            findIndexForValue(NONALARM_FRAMERATE, _loFramerate);
            findIndexForValue(MOBILE_FRAMERATE, _mobileFramerate);
            findIndexForValue(ALARM_BITRATE, _hiBitrate);
            findIndexForValue(NONALARM_BITRATE, _loBitrate);
            findIndexForValue(MOBILE_BITRATE, _mobileBitrate);

            //Moot for video server:
            Misc.Enable(xAlarmProfile, (_settingsMgr.Camera.IsMegapixel || _settingsMgr.Camera.IsPsia2));
            Misc.Enable(xNonAlarmProfile, (_settingsMgr.Camera.IsMegapixel || _settingsMgr.Camera.IsPsia2));
                

            if (!Misc.SetComboByTag(xAlarmProfile, _settingsMgr["Streaming.Profile.Alarm"]))  // e.g. "MAIN"
            {
                if (isMegapixel) { // moot for quasar
                    logBadValue("Streaming.Profile.Alarm");
                }
            }

            if (!Misc.SetComboByTag(xNonAlarmProfile, _settingsMgr["Streaming.Profile.NonAlarm"]))
            {
                if (isMegapixel) { // moot for quasar
                    logBadValue("Streaming.Profile.NonAlarm");
                }
            }

            if (_showingPeriodicJpeg)
            {
                xJpeg.IsChecked = true;
            }
            else
            {
                xMjpeg.IsChecked = true;
            }
            
            // The setting is in seconds and the control in whole minutes. For example, 300 gives
            // 5, and 90 truncates to 1.
            if (!int.TryParse(_settingsMgr["Streaming.Jpeg.Periodic.FramePeriod"], out this._jpegPeriodInSeconds))
            {
                if (isMegapixel)
                {
                    logBadValue("Streaming.Jpeg.Periodic.FramePeriod");
                }
            }
            else
            {
                this.xJpegPeriod.Value = this._jpegPeriodInSeconds / 60;
            }

            if (!int.TryParse(_settingsMgr["Streaming.Jpeg.Periodic.Quality"], out this._jpegQuality))
            {
                if (isMegapixel)
                {
                    logBadValue("Streaming.Jpeg.Periodic.Quality");
                }
            }
            else
            {
                this.xJpegQuality.Value = this._jpegQuality;
            }
        }

        /// <summary>
        /// Free-entry mode. The strings are copied as they are, without conversion. Resolution tags
        /// have the form "W,H".
        /// </summary>
        private void obtainCurrentSettingsForAllowAllRates()
        {
            if (!Misc.SetComboByTag(xAltAlarmResolution, _settingsMgr["Streaming.ImageSize.Alarm"]))        // e.g. "1280,720"
            {
                logBadValue("Streaming.ImageSize.Alarm");
            }
            if (!Misc.SetComboByTag(xAltNonAlarmResolution, _settingsMgr["Streaming.ImageSize.NonAlarm"]))  // e.g. "960,540", or not exist at all...
            {
                logBadValue("Streaming.ImageSize.NonAlarm");
            }
            if (!Misc.SetComboByTag(xAltMobileResolution, _settingsMgr["Streaming.ImageSize.Mobile"]))    // e.g. "320,184"
            {
                logBadValue("Streaming.ImageSize.Mobile");
            }

            // new values:
            xAltAlarmFramerate.Text = _settingsMgr["Streaming.FrameRate.Alarm"];
            xAltNonAlarmFramerate.Text = _settingsMgr["Streaming.FrameRate.NonAlarm"];
            xAltMobileFramerate.Text = _settingsMgr["Streaming.FrameRate.Mobile"];
            
            xAltAlarmBitrate.Text = _settingsMgr["Streaming.BitRate.Alarm"];
            xAltNonAlarmBitrate.Text = _settingsMgr["Streaming.BitRate.NonAlarm"];
            xAltMobileBitrate.Text = _settingsMgr["Streaming.BitRate.Mobile"];

        }

        // to find proper index even if value is not in a list
        private void findIndexForValue(int param, int val)
        {
            _currentInd[param] = 0;
            if (val != 0)
            { // Profile: Periodic Jpeg has no Profile
                // we only deal with explicitly allowed values (see data tables above)
                for (int testInd = 0; testInd < _values[param].Length; testInd++)
                {
                    if (_values[param][testInd] == val)
                    {
                        _currentInd[param] = testInd;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the rule from the current resolutions, redraws, and sets Done. Done requires every
        /// value to fit that rule and, on Psia2, each minimum to be no greater than its recording
        /// value.
        /// </summary>
        private void updateUI()
        {
            // When no rule matches (-1), drawRule disables all rate radios and Done stays
            // disabled.
            _currentRuleInd = findRuleForResolution();// e.g. = 0, or -1 if no rule matches

            drawRule();
            // Draw when DONE button must be Enabled
            TelviTec.FusionView.UISupport.Misc.Enable(xDone, areCurValuesAllFitRule(_currentRuleInd));

            // Runs after drawRule, because it re-enables the standby frame-rate radios that
            // drawRule may have disabled.
            enforce50kbps();
            xMessage.Visibility = Visibility.Hidden;
            bool boundariesOk = enforceMinMax();
            if (!boundariesOk)
            {
                xMessage.Visibility = Visibility.Visible;
                TelviTec.FusionView.UISupport.Misc.Enable(xDone, false);
            }
        }

        /// <summary>
        /// Enables radios allowed by the current rule. With a group name, only that group is
        /// redrawn.
        /// </summary>
        private void drawRule(string forThisGroupOnly = "")
        {   // Draw all radios in a matrix
            // Loop through _cell matrix and draw buttons
            for (int paramIndex = 0; paramIndex < NUM_PARAMS; paramIndex++) {
                // Loop through all param values and set button state appropriately
                for (int lineIndex = 0; lineIndex < _labels[paramIndex].Length; lineIndex++) {

                    // Resolutions are always enabled, so the operator can switch to another
                    // resolution set and with it another rule.
                    bool valInRuleVal = ((_currentRuleInd >= 0 && valInRange(_currentRuleInd, lineIndex, paramIndex))
                        || (paramIndex==ALARM_RESOLUTION || paramIndex==ALARM_MIN_RESOLUTION || paramIndex==NONALARM_RESOLUTION)
                        || paramIndex ==MOBILE_RESOLUTION);                       // always present a value for resolutions
                    RadioButton radio = _cell[paramIndex][lineIndex];

                    if (forThisGroupOnly != "") {
                        if (forThisGroupOnly != radio.GroupName) {
                            continue;
                        }
                    }
                    // Enable radio if it is in the range
                    if (radio.Visibility != Visibility.Hidden) {
                        TelviTec.FusionView.UISupport.Misc.Enable(radio, valInRuleVal);
                        // A checked radio that is not hit-test visible is painted red, showing a
                        // current value that the rule does not allow.
                        if (radio.IsChecked==true && !radio.IsHitTestVisible) {
                            reddenRadio(radio);
                        } else {
                            normalizeRadio(radio);
                        }
                    }
                }
            }
        }

        private void disableWholeGroup(int param)
        {
            for (int lineInd = 0; lineInd < _labels[param].Length; lineInd++) {
                RadioButton radio = _cell[param][lineInd];
                if (radio != null) {
                    TelviTec.FusionView.UISupport.Misc.Enable(radio, false);
                }
            }
        }

        private void reddenRadio(RadioButton radio)
        {
            radio.Background = Brushes.Red;
            radio.Foreground = Brushes.Red;
            radio.FontWeight = FontWeights.UltraBold;
        }

        private void normalizeRadio(RadioButton radio)
        {
            radio.Background = _radioBackground;
            radio.Foreground = Brushes.White;
            radio.FontWeight = FontWeights.Normal;
        }

        private void normalizeWholeGroup(int param)
        {
            for (int lineInd = 0; lineInd < _labels[param].Length; lineInd++) {
                RadioButton radio = _cell[param][lineInd];
                if (radio != null) {
                    normalizeRadio(radio);
                }
            }
        }

        /// <summary>
        /// Checks the radio at each param's row index. Must run after obtainCurrentSettings and
        /// makeMatrix.
        /// </summary>
        private void initialCheckAndEnableButtonsFromCameraSettings()
        {
            for (int paramIndex = 0; paramIndex < NUM_PARAMS; paramIndex++) {
                RadioButton radio = _cell[paramIndex][_currentInd[paramIndex]];  // _currentInd[paramIndex] => cell index from _values matrix
                if (radio != null) {
                    radio.IsChecked = true;
                }
            }
            // _currentRuleInd is still 0 here. updateUI, called later in the constructor,
            // recomputes it.
            TelviTec.FusionView.UISupport.Misc.Enable(xDone, areCurValuesAllFitRule(_currentRuleInd));
        }

        /// <summary>
        /// Returns the first rule whose recording, standby and live resolution ranges all contain
        /// the current values, or -1 when none does.
        /// </summary>
        private int findRuleForResolution()
        {
            int firstRule = -1;   // start with unmatching solution
            // Find row in rules array that matches current resolutions
            for (int ruleInd = 0; ruleInd <= _rules.GetUpperBound(0); ++ruleInd) {
                if (curValInRange(ruleInd, ALARM_RESOLUTION) &&
                    curValInRange(ruleInd, NONALARM_RESOLUTION) &&
                    curValInRange(ruleInd, MOBILE_RESOLUTION))
                {
                    firstRule = ruleInd;
                    break;
                }
            }
            return firstRule;
        }

        private int curVal(int param) // param=framerate etc.
        {
            if (param >= 0) {
                return _values[param][_currentInd[param]];
            }
            return -1;
        }

        /// <summary>
        /// Inclusive range test on the currently selected value. ruleInd -1 always fails.
        /// </summary>
        private bool curValInRange(int ruleInd, int param)
        {
            return ruleInd >= 0
                && _rules[ruleInd, param].Width <= curVal(param)
                && curVal(param) <= _rules[ruleInd, param].Height;
        }

        /// <summary>
        /// Same test for a candidate row. Zero values, which are fillers, never pass, so their
        /// radios stay disabled.
        /// </summary>
        private bool valInRange(int ruleInd, int valInd, int param)
        {
            return ruleInd >= 0
                && _rules[ruleInd, param].Width <= _values[param][valInd]
                && _values[param][valInd] >0                                    // exclude zero values Bug#20916
                && _values[param][valInd] <= _rules[ruleInd, param].Height;
        }
                
        /// <summary>
        /// Counts the params that fit. In periodic JPEG mode the live params count as fitting
        /// without being tested.
        /// </summary>
        private int curValuesFitRule(int ruleInd)
        {
            int fitsCount = 0;
            for (int paramInd = 0; paramInd < NUM_PARAMS; paramInd++) {
                if (_showingPeriodicJpeg) {
                    if (paramInd == MOBILE_RESOLUTION ||
                        paramInd == MOBILE_FRAMERATE  ||
                        paramInd == MOBILE_BITRATE) {
                        // mobile params have nothing to do with Periodic JPEG; do not even check them
                        ++fitsCount;
                        continue;
                    }
                }
                if (curValInRange(ruleInd, paramInd)) {
                    ++fitsCount;
                }
            }
            return fitsCount;
        }
        
        /// <summary>
        /// True only when all twelve params fit. ALARM_MIN rows use "any" in every table, so zero
        /// fillers pass here.
        /// </summary>
        private bool areCurValuesAllFitRule(int ruleInd)
        {
            return curValuesFitRule(ruleInd) == NUM_PARAMS;
        }

        private void logBadValue(string name)
        {
            _log.WriteError("Camera: {0}: setting {1} has invalid value {2}", _settingsMgr.Camera.ID.ToStringShort(), name, _settingsMgr[name]);
        }

        /// <summary>
        /// For cameras that are neither megapixel nor Psia2: while standby is 50 kbps, standby
        /// frame rate is limited to 2 or 1 fps, and 2 is forced unless 1 is already checked.
        /// </summary>
        private void enforce50kbps()
        {
            if (_settingsMgr.Camera.IsMegapixel || _settingsMgr.Camera.IsPsia2) {
                return;
            }

            RadioButton radio50k = findCellIndexByValue(NONALARM_BITRATE, 50);
            RadioButton radio33fps = findCellIndexByValue(NONALARM_FRAMERATE, 2);
            RadioButton radio25fps = findCellIndexByValue(NONALARM_FRAMERATE, 1);
            if (radio50k != null && radio33fps != null) {
                if (radio50k.IsChecked == true) { // 50kbps radio option is checked (NONALARM_BITRATE)
                    // disable all others
                    disableWholeGroup(NONALARM_FRAMERATE);
                    RadioButton checkedRadio = null;
                    if (radio25fps != null && radio25fps.IsChecked == true) {
                        checkedRadio = radio25fps;
                    } else {
                        radio33fps.IsChecked = true;
                        checkedRadio = radio33fps;
                    }
                    TelviTec.FusionView.UISupport.Misc.Enable(radio33fps, true);
                    if (radio25fps != null) {
                        TelviTec.FusionView.UISupport.Misc.Enable(radio25fps, true);
                    }

                    // _currentInd is updated from the radio's row, because setting IsChecked from
                    // code does not raise on_radio_Click.
                    int param = 0;
                    if (int.TryParse(checkedRadio.GroupName, out param)) {
                        int index = Grid.GetRow(checkedRadio);
                        _currentInd[param] = index;
                    }
                } else {
                    string param = NONALARM_FRAMERATE + "";
                    drawRule(param);
                }
            }
        }

        /// <summary>
        /// Returns the radio for the first row whose value equals value, or null when the value is
        /// not in the table.
        /// </summary>
        private RadioButton findCellIndexByValue(int type, int value)
        {
            RadioButton radio = null;
            int count = _values[type].Length;
            for (int i = 0; i < count; i++) {
                int x = _values[type][i];
                if (x == value) {
                    radio = _cell[type][i];
                    break;
                }
            }
            return radio;
        }

        /// <summary>
        /// Psia2 only. For example, a minimum of 15 fps against a recording rate of 10 fps returns
        /// false and disables Done.
        /// </summary>
        private bool enforceMinMax()
        {
            // this is ruled out specifically for Gen5
            if (_settingsMgr.Camera.IsPsia2) {
                // frameratemin <= frameratemax
                // bitratemin <= bitratemax
                if (curVal(ALARM_MIN_FRAMERATE) > curVal(ALARM_FRAMERATE) || curVal(ALARM_MIN_BITRATE) > curVal(ALARM_BITRATE)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the radio for val and moves the row index to it. When val is not listed, nothing
        /// changes.
        /// </summary>
        private void imposeValue(int param, int val)
        { // used to set default values for minimum profile only
            // sets radios in matrix
            RadioButton radio = findCellIndexByValue(param, val);
            if (radio != null) {

                normalizeWholeGroup(param);

                radio.IsChecked = true;

                // update other settings sliders
                int index = Grid.GetRow(radio);
                _currentInd[param] = index;
            }
        }

        /// <summary>
        /// On entering JPEG mode, checks the first visible default size in this order, and resets
        /// the period to 1 minute and the quality to 5.
        /// </summary>
        private void imposeJpegSnapshotDefaults()
        {
            if (x960x540.Visibility == Visibility.Visible)
            {
                x960x540.IsChecked = true;
            }
            else if (x704x480.Visibility == Visibility.Visible)
            {
                x704x480.IsChecked = true;
            }
            else if (x720x480.Visibility == Visibility.Visible)
            {
                x720x480.IsChecked = true;
            }
            else if (x640x480.Visibility == Visibility.Visible)
            {
                x640x480.IsChecked = true;
            }
            else if (x320x240.Visibility == Visibility.Visible)
            {
                x320x240.IsChecked = true;
            }
            
            this.xJpegPeriod.Value = 1;
            this.xJpegQuality.Value = 5;
        }

        #region events

        /// <summary>
        /// Records the clicked row for its group and re-evaluates everything.
        /// </summary>
        private void on_radio_Click(Object sender, RoutedEventArgs e)
        {
            RadioButton clicked = sender as RadioButton;
            if (sender != null) {
                int param = 0;
                if (int.TryParse(clicked.GroupName, out param)) {
                    int index = Grid.GetRow(clicked);
                    _currentInd[param] = index;

                    updateUI();
                }
            }
        }

        /// <summary>
        /// Writes the dialog state into the settings manager. Profiles and the JPEG mode are
        /// written in both free-entry and normal mode.
        /// </summary>
        private void on_xDone_Click(Object sender, RoutedEventArgs e)
        {
            if (DebugIni.AllowAllRates)
            {
                // I just copy the values from the command boxes into the camera settings map....

                if (this.xAltAlarmResolution.SelectedItem != null) {
                    this._settingsMgr["Streaming.ImageSize.Alarm"] = ((this.xAltAlarmResolution.SelectedItem as ComboBoxItem).Tag as String);
                }
                if (this.xAltNonAlarmResolution.SelectedItem != null)
                {
                    this._settingsMgr["Streaming.ImageSize.NonAlarm"] = ((this.xAltNonAlarmResolution.SelectedItem as ComboBoxItem).Tag as String);
                }
                if (this.xAltMobileResolution.SelectedItem != null)
                {
                    this._settingsMgr["Streaming.ImageSize.Mobile"] = ((this.xAltMobileResolution.SelectedItem as ComboBoxItem).Tag as String);
                }

                this._settingsMgr["Streaming.FrameRate.Alarm"] = this.xAltAlarmFramerate.Text;
                this._settingsMgr["Streaming.BitRate.Alarm"] = this.xAltAlarmBitrate.Text;

                this._settingsMgr["Streaming.FrameRate.NonAlarm"] = this.xAltNonAlarmFramerate.Text;
                this._settingsMgr["Streaming.BitRate.NonAlarm"] = this.xAltNonAlarmBitrate.Text;

                this._settingsMgr["Streaming.FrameRate.Mobile"] = this.xAltMobileFramerate.Text;
                this._settingsMgr["Streaming.BitRate.Mobile"] = this.xAltMobileBitrate.Text;
            }
            else
            {
                // Values come from the row indices, not from the radios, so _currentInd must
                // always match what is checked.
                _hiRes = curVal(ALARM_RESOLUTION);
                _loRes = curVal(NONALARM_RESOLUTION);

                if (this._showingPeriodicJpeg)
                {
                    RadioButton radioForMobileRes = findRadioOnInMobileRes();
                    if (radioForMobileRes != null)
                    {
                        String content = radioForMobileRes.Content as String;
                        if (content != null)
                        {
                            // Captions such as "320 x 240" become "320x240" before going to
                            // CodeToRes.
                            String niceRes = content.Replace(" ", "");
                            _mobileRes = PsiaSettingsProvider.CodeToRes(niceRes);
                        }
                    }
                }
                else
                {
                    _mobileRes = curVal(MOBILE_RESOLUTION);
                }

                _hiFramerate = curVal(ALARM_FRAMERATE);
                _loFramerate = curVal(NONALARM_FRAMERATE);
                _mobileFramerate = curVal(MOBILE_FRAMERATE);

                _hiBitrate = curVal(ALARM_BITRATE);
                _loBitrate = curVal(NONALARM_BITRATE);
                _mobileBitrate = curVal(MOBILE_BITRATE);

                if (_settingsMgr.Camera.IsPsia2)
                {
                    _recordingMinFramerate = curVal(ALARM_MIN_FRAMERATE);
                    _recordingMinBitrate = curVal(ALARM_MIN_BITRATE);
                }

                _settingsMgr["Streaming.ImageSize.Alarm"] = PsiaSettingsProvider.ResToCode(_hiRes);
                _settingsMgr["Streaming.ImageSize.NonAlarm"] = PsiaSettingsProvider.ResToCode(_loRes);
                _settingsMgr[_settingsMgr.GetJpegResolutionSettingName()] = PsiaSettingsProvider.ResToCode(_mobileRes);
                _settingsMgr["Streaming.FrameRate.Alarm"] = _hiFramerate + "";
                _settingsMgr["Streaming.FrameRate.NonAlarm"] = _loFramerate + "";
                _settingsMgr[_settingsMgr.GetJpegFramerateSettingName()] = _mobileFramerate + "";
                _settingsMgr["Streaming.BitRate.Alarm"] = _hiBitrate + "";
                _settingsMgr["Streaming.BitRate.NonAlarm"] = _loBitrate + "";
                _settingsMgr[_settingsMgr.GetJpegBitrateSettingName()] = _mobileBitrate + "";

                if (_settingsMgr.Camera.IsPsia2)
                {
                    _settingsMgr["Streaming.Recording.Min.FrameRate"] = _recordingMinFramerate + "";
                    _settingsMgr["Streaming.Recording.Min.BitRate"] = _recordingMinBitrate + "";
                }
            }

            if (xAlarmProfile.SelectedItem != null)
            {
                _settingsMgr["Streaming.Profile.Alarm"] = (xAlarmProfile.SelectedItem as ComboBoxItem).Tag as String;
            }

            if (xNonAlarmProfile.SelectedItem != null)
            {
                _settingsMgr["Streaming.Profile.NonAlarm"] = (xNonAlarmProfile.SelectedItem as ComboBoxItem).Tag as String;
            }
            
            if (_showingPeriodicJpeg)
            {
                _settingsMgr["Streaming.Jpeg.Mode"] = "1";
                
                // Minutes back to seconds. For example, 5 becomes 300.
                _jpegPeriodInSeconds = this.xJpegPeriod.Value * 60;
                _jpegQuality = this.xJpegQuality.Value;

                _settingsMgr["Streaming.Jpeg.Periodic.FramePeriod"] = this._jpegPeriodInSeconds + "";
                _settingsMgr["Streaming.Jpeg.Periodic.Quality"] = this._jpegQuality + "";
            }
            else
            {
                _settingsMgr["Streaming.Jpeg.Mode"] = "0";
            }

            Close();
        }

        private void on_xCancel_Click(Object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void on_xMjpegOrJpeg_Click(object sender, RoutedEventArgs e)
        {
            // Re-applies the mode. Switching to JPEG overwrites the size, period and quality with
            // defaults.
            this._showingPeriodicJpeg = xJpeg.IsChecked == true;
            this.presentMjpegRatherThanJpeg(!_showingPeriodicJpeg);
            if (_showingPeriodicJpeg)
            {
                this.imposeJpegSnapshotDefaults();
            }
        }

        #endregion events
    }
}
