/*
 * Hosts a dialog that attaches an IP camera to one channel of a video server, validating the
 * stream on a scratch channel before writing it to the real one. On first render, `init` fills a
 * vendor/model combo from a built-in table and restores any URL, port and streaming method already
 * set on the public properties. The user picks a model, which pre-fills path, port and allowed
 * transports, then presses Attach. `doAttach` runs a background thread that probes the camera,
 * checks that the combined resolution load of all channels stays within limits (possibly asking to
 * reset other cameras), and commits the settings. Back on the GUI thread it either reports one
 * error or starts live preview, and the progress window closes on the first frame or after a
 * minute.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.Threading;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.ControlLib;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.Controls
{
    //***********************************************************************
    /// <summary>
    /// Interaction logic for AttachCameraWindow.xaml
    /// </summary>
    //***********************************************************************
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public partial class AttachCameraWindow : Window
    {
        /// <summary>
        /// Shared logger; the attach worker writes a verbose line at each stage so a stalled attach
        /// can be traced.
        /// </summary>
        private Logger  _log = Logger.GetInstance();
        /// <summary>
        /// Separator between vendor and model in both the combo item text and the `_models` keys,
        /// e.g. "Sony" and "SNC-CH180" become "Sony - SNC-CH180"; `fromModelNameToCombo` only
        /// searches the combo when the saved model contains it.
        /// </summary>
        public const string VENDOR_MODEL_DELIMITER = " - ";
        /// <summary>
        /// Scheme taken from a parsed camera URL in `init`; `buildStreamURL` overwrites it with
        /// "rtsp" before composing a URL.
        /// </summary>
        private string _protocol = "";

        /// <summary>
        /// The camera being attached; its `Channel` is the target channel and its `ParentID`
        /// locates the server.
        /// </summary>
        private UICamera _camera;
        /// <summary>
        /// Server that owns the camera channel; null when `FindCamera` found nothing, which
        /// `on_xAttach_Click` rejects before any attach.
        /// </summary>
        private UICamera _videoServer;
        /// <summary>
        /// Set only at the end of `init`, so selection changes that `init` itself triggers in the
        /// model combo do not run `processModelChange` and wipe the restored URL fields.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Non-null only while an attach is in progress; `closeProgress` nulls it, and the reset
        /// dialogs check it before hiding or showing it.
        /// </summary>
        private ProgressWindow _progressWindow;
        /// <summary>
        /// Written by the GUI-thread cancel handler and polled by the worker thread between steps,
        /// so a cancel takes effect at the next check rather than at once.
        /// </summary>
        private bool _attachCanceled = false;
        /// <summary>
        /// Port to suggest when HTTP streaming is chosen: 0 when no table model applies, 554 (the
        /// standard RTSP port) when the model has no port of its own, otherwise the model's port.
        /// </summary>
        private int _defaultPortForRtspOverHttp = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="AttachCameraWindow"/> class.
        /// </summary>
        /// <param name="camera">The camera.</param>
        public AttachCameraWindow(UICamera camera, Window owner)
        {
            // Named controls from the XAML are only available after this call.
            this.InitializeComponent();

            _camera = camera;
            ServerViqID parentId = _camera.ParentID;
            // Lookup may return null; the window still opens, and the null is caught when Attach
            // is pressed.
            _videoServer = DataManager.GetInstance().FindCamera(parentId);

            xStreamOverUDP.ToolTip = UIText.Get("ToolTipStreamOverUDP");
            xStreamOverTCP.ToolTip = UIText.Get("ToolTipStreamOverTCP");
            xStreamOverHTTP.ToolTip = UIText.Get("ToolTipStreamOverHTTP");

            // Starts with the UDP tooltip; `fromStreamOverToCombo` replaces it with the selected
            // item's tooltip during `init`.
            xStreamingMethod.ToolTip = UIText.Get("ToolTipStreamOverUDP");

            Owner = owner;
        }

        /// <summary>
        /// True once a stream URL was restored successfully or a live preview was started.
        /// </summary>
        public bool IsCameraAttached { get; set; }
        /// <summary>
        /// "Vendor - Model" text of the selected table row, or "" when the user chose the free-form
        /// URL entry.
        /// </summary>
        public string IpCameraModel { get; set; }
        public string IpCameraURL { get; set; }
        /// <summary>
        /// One of "TCP", "UDP" or "HTTP"; any other value is shown as TCP.
        /// </summary>
        public string IpCameraStreamOver { get; set; }
        public bool IsIpCameraPtzHTTPS { get; set; }
        public bool IsIpCameraUseIpCameraTime { get; set; }
        /// <summary>
        /// Port for the PTZ web interface; 0 leaves the field blank and values below 1 typed by the
        /// user are rejected on Attach.
        /// </summary>
        public int IpCameraPtzWebPort { get; set; }
        public string IpCameraColorType { get; set; }
        public int IpCameraWidth { get; set; }
        public int IpCameraHeight { get; set; }
        /// <summary>
        /// Filled from the server after an attach attempt that passed the probe and resolution
        /// checks.
        /// </summary>
        public bool[] Enabledness { get; set; }
        /// <summary>
        /// Per-channel resolution levels read back from the server at the end of the same attach
        /// attempt.
        /// </summary>
        public int[] ResolutionLevels { get; set; }

        /// <summary>
        /// Runs once from `on_ContentRendered`; the caller must set the public properties before
        /// the window is shown.
        /// </summary>
        private void init()
        {
            // Without a live config nothing is filled and `_initialized` stays false, so model
            // changes are never processed.
            if (!Config.Alive)
            {
                return;
            }
            this.initTable();
            // The model is chosen before the URL is parsed, so it sees the caller's URL even if
            // parsing then fails and clears it.
            this.fromModelNameToCombo();

            this.xStreamUrlHost.Text = "rtsp://";
            this.xStreamUrlPort.Text = "";
            this.xStreamUrlPath.Text = "";
            this.xPtzWebPort.Text = "";


            if (!String.IsNullOrWhiteSpace(this.IpCameraURL))
            {
                try
                {
                    // Throws on a malformed URL, which lands in the catch below and resets the
                    // camera to the unattached state.
                    Uri u = new Uri(this.IpCameraURL);
                    this.IsCameraAttached = true;
                    this.xStreamFullURL.Text = IpCameraURL;
                    _protocol = u.Scheme;
                    xStreamUrlHost.Text = u.Host;
                    // `Uri.Port` is -1 for a scheme with no known default and no explicit port, so
                    // the box is left blank in that case.
                    xStreamUrlPort.Text = u.Port <= 0 ? "" : String.Format("{0}", u.Port);
                    string path = Util.Good(u.PathAndQuery);
                    // A path of "/live.sdp" is shown as "live.sdp" because `buildStreamURL` adds
                    // the slash back when composing.
                    if(path.StartsWith("/"))
                    {
                        path = path.Substring(1);
                    }
                    xStreamUrlPath.Text = path;


                    if (this.IpCameraPtzWebPort > 0)
                    {
                        this.xPtzWebPort.Text = String.Format("{0}", this.IpCameraPtzWebPort);
                    }

                    if (this.IsIpCameraUseIpCameraTime)
                    {
                        this.xUseIpCameraTime.IsChecked = true;
                    }
                }
                catch (Exception ex)
                {
                    // Clearing the URL and size makes the code below treat the camera as new: TCP
                    // is selected and no native resolution is shown.
                    MiscUtils.LogException("AttachCameraWindow.init", ex);
                    IpCameraURL = "";
                    IpCameraWidth = 0;
                    IpCameraHeight = 0;
                }
            }

            fromStreamOverToCombo(IpCameraStreamOver);
            // A camera with no stored URL always starts on TCP, whatever `IpCameraStreamOver`
            // held.
            if (String.IsNullOrWhiteSpace(IpCameraURL))
            {
                xStreamingMethod.SelectedItem = xStreamOverTCP;
            }

            // Native resolution is shown only when both dimensions are known, e.g. 1920 and 1080
            // give "1920 x 1080".
            if (IpCameraWidth > 0 && IpCameraHeight > 0)
            {
                this.xNativeResolution.Text = String.Format("{0} x {1}", IpCameraWidth, IpCameraHeight);
            }

            ifModelOtherShowFullUrl();

            updateControls();
            _initialized = true;
        }


        //========================================
        // Models
        //========================================

        public class ModelRow
        {
            /// <summary>
            /// One entry of the model table: the default stream path, an optional fixed RTSP port
            /// (0 means none), an HTTP port value, and whether TCP and HTTP streaming are offered
            /// for the model.
            /// </summary>
            public string Vendor;
            public string Name;
            public string Path;
            public int Port;
            public int HttpPort;
            public bool Tcp;
            public bool Http;

            public ModelRow(string vendor, string name, string path, int port = 0, int httpPort = 0, bool tcp = true, bool http = true)
            {
                Vendor = vendor;
                Name = name;
                Path = path;
                Port = port;
                HttpPort = httpPort;
                Tcp = tcp;
                Http = http;
            }
        }

        /// <summary>
        /// Maps the combo text of each row, as built by `getTextFromItem`, to its `ModelRow`;
        /// `processModelChange` looks the selected item up here.
        /// </summary>
        private Dictionary<string, ModelRow> _models = new Dictionary<string, ModelRow>();
        /// <summary>
        /// Placeholder item; while it is selected the URL, credential and Attach controls stay
        /// disabled.
        /// </summary>
        private ComboBoxItem _modelNone;
        /// <summary>
        /// Free-form entry; choosing it switches the UI to a single full-URL box instead of host,
        /// port and path.
        /// </summary>
        private ComboBoxItem _modelOther;

        /// <summary>
        /// Adds combo items in display order, so "none" comes first, then the tested group, the
        /// unverified group and "Other" last. Each call to `row` also registers the row in
        /// `_models`.
        /// </summary>
        private void initTable()
        {
            _modelNone = row("--- " + UIText.Get("PleaseSelectModel"), "", "");

            bool header = true;

            // Header rows are added as items too, but `makeItem` makes them unclickable.
            row(UIText.Get("Tested") + ":", "", "", 0, 0, true, true, header);

            int port7070 = 7070;
            row("ACTi", "B95 Dome", "track1", port7070);
            row("ACTi", "KCM-5611", "", port7070);



            int port7779 = 7779;
            row("American Dynamics", "Illustra 210, 610", "primarystream", port7779);

            row("Avigilon", "1.0-H3-B2", "defaultPrimary");
            row("Avigilon", "1.0-H3M-D01", "defaultPrimary");
            row("Avigilon", "1.3L-H3-B2", "defaultPrimary");
            row("Avigilon", "2.0-H264-B1", "defaultPrimary");
            row("Avigilon", "2.0-H3-B1", "defaultPrimary");
            row("Avigilon", "2.0-H3-B2", "defaultPrimary?streamType=u");
            row("Avigilon", "2.0-H3M-D01", "defaultPrimary");
            row("Avigilon", "2.0W-H3-B01-IR", "defaultPrimary");
            row("Avigilon", "3.0W-H3-B02-IR", "defaultPrimary");
            row("Avigilon", "3.0W-H3-D2", "defaultPrimary");

            row("Axis", UIText.Get("Any"), "axis-media/media.amp");

            bool noHttp = false;
            // The value passed for `http` is false's negation of nothing: it is simply the literal
            // stored in `noHttp`, so the row keeps whatever that variable holds at this point.
            row("Basler", "BIP-xxxx", "h264", 0, 0, true, noHttp);


            row("Bosch", "NDN-498", "");
            row("Canon", "VB M-700", "profile1=u");


            row("Dahua", "IPC-HDB3200", "live");
            row("Digimerge", "DND13TL2", "snl/live/1/1/Ux/sido=");

            int port8557 = 8557;
            row("DRS", "Watchmaster IP", "2?videoCodecType=H.264", port8557);

            noHttp = false;
            row("FLIR", "D, F, PT Series", "ch0", 0, 0, true, noHttp);

            int port8554 = 8554;
            row("Geovision", "GV-xxxxx", "CH001.sdp", port8554);
            row("HikVision", "DS-2CD7153-E ", "");
            row("HikVision", "DS-2CD755F-E ", "");



            row("IC Realtime", "MP1808", "cam/realmonitor?channel=1&subtype=0");



            row("Moog", "EXVW7C2-2", "videoinput_1/h264_1/media.stm");


            noHttp = false;
            row("Panasonic", "WV-WVNW502S", "MediaInput/h264", 0, 0, true, noHttp);

            row("Panasonic", "WV-xxxx", "MediaInput/h264");

            row("Sony", "SNC-CH180", "media/video1");

            row("Vivotek", "FD7x,FD8x,FE8x,IP7x,IP8x,MD7x,NR8x,VPT7x", "live.sdp");

            header = true;
            row(UIText.Get("Unverified") + ":", "", "", 0, 0, true, true, header);
            row("ACTi", "ACM-xxxx, CAM-xxxx, KCM-xxxx, TCM-xxxx", "");
            row("Arecont Vision", "AVxxxx", "h264.sdp");
            row("Bosch", "NWC-0455", "rtsp_tunnel");
            row("Bosch", "NWC-0495", "video");
            row("CBC-Ganz", "ZN-DT2MA", "gnz_media/main");

            row("Cisco", "IPC-2421,PVC-2300", "img/media.sav");
            row("Cisco", "IPC-2500", "");

            row("Cohu", "5xxx,6xxx,7xxx", "stream1");


            row("Foscam", "Fxxxx", "11");

            row("Honeywell", "HxDxxxx", "h264");

            noHttp = false;
            bool noTcp = false;
            // This row is the only one passing a variable for `tcp`; when both flags are false,
            // `processModelChange` forces UDP and locks the method combo.
            row("IQinVision", "IQxxxx", "now.mp4", 0, 0, noTcp, noHttp);


            row("LG", "Lxxxxx", "");

            row("Pelco", "Sarix", "stream1");
            row("Sony", "SNC-xxxx", "media/video1");
            row("Toshiba", "IK-WB1xx,WB3xx,WDxxx,WRxxx", "live.sdp");

            // Registered in `_models` like any other row, with an empty path, so selecting it also
            // runs the path and port handling before the full-URL panel is shown.
            _modelOther = row(UIText.Get("Other"), "", "");
        }



        /// <summary>
        /// Maps the stored model name back to a combo item: no URL selects "none", an empty model
        /// selects "Other", a "Vendor - Model" text selects the matching item or falls back to
        /// "Other". A non-empty model without the delimiter leaves the selection unchanged.
        /// </summary>
        private void fromModelNameToCombo()
        {
            if (string.IsNullOrWhiteSpace(IpCameraURL))
            {
                xAttachedCameraModel.SelectedItem = _modelNone;
                return;
            }
            if (IpCameraModel == "")
            {
                xAttachedCameraModel.SelectedItem = _modelOther;
                return;
            }

            if (IpCameraModel.Contains(VENDOR_MODEL_DELIMITER))
            {
                bool found = false;
                foreach (ComboBoxItem item in xAttachedCameraModel.Items)
                {
                    if (getTextFromItem(item) == IpCameraModel)
                    {
                        xAttachedCameraModel.SelectedItem = item;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    xAttachedCameraModel.SelectedItem = _modelOther;
                }
            }

        }


        /// <summary>
        /// Inverse of `fromModelNameToCombo`: "none" and "Other" both yield "", which the reverse
        /// mapping turns into "Other" when a URL is present.
        /// </summary>
        private string fromComboToModelName()
        {
            string mod = "";
            if (xAttachedCameraModel.SelectedItem != _modelNone
                     &&
                xAttachedCameraModel.SelectedItem != _modelOther)
            {
                mod = getTextFromItem(xAttachedCameraModel.SelectedItem as ComboBoxItem);
            }
            if (String.IsNullOrEmpty(mod))
            {
                mod = "";
            }
            return mod;
        }

        /// <summary>
        /// True only when the HTTPS item is selected in the PTZ protocol combo.
        /// </summary>
        private bool fromComboToIsPtzHTTPS()
        {
            bool isHttps = false;

            isHttps = xPtzWebProtocol.SelectedItem == xPtzWebProtocolHTTPS;
            return isHttps;
        }


        /// <summary>
        /// Creates a combo item, appends it to the model combo and records the row under the item's
        /// text. Header rows are stored as well, under their label text. A repeated "Vendor -
        /// Model" text replaces the earlier dictionary entry while both items stay in the list.
        /// </summary>
        private ComboBoxItem row(string vendor,
                                 string name,
                                 string path,
                                 int port = 0,
                                 int httpPort = 0,
                                 bool tcp = true,
                                 bool http = true,
                                 bool header = false)
        {
            ComboBoxItem item = makeItem(vendor, name, header);
            this.xAttachedCameraModel.Items.Add(item);
            ModelRow modelRow = new ModelRow(vendor, name, path, port, httpPort, tcp, http);

            // An item whose two texts are both empty yields "" and is not registered.
            string vendorate = getTextFromItem(item);
            if (vendorate != "")
            {
                this._models[vendorate] = modelRow;
            }

            return item;
        }

        /// <summary>
        /// Builds one fixed-size column of a combo item; headers are drawn bold, italic and yellow
        /// instead of white.
        /// </summary>
        private static TextBlock makeTextBlock(string text, int width, bool header = false)
        {
            TextBlock block = new TextBlock();
            block.Text = text;
            block.Width = width;
            block.Height = 20;
            block.FontFamily = MiscUtils.GetOurFontFamily();
            block.FontSize = 12;
            block.Foreground = Brushes.White;
            if (header)
            {
                block.FontStyle = FontStyles.Italic;
                block.FontWeight = FontWeights.Bold;
                block.Foreground = Brushes.Yellow;
            }

            block.TextAlignment = TextAlignment.Left;
            block.TextWrapping = TextWrapping.Wrap;
            block.VerticalAlignment = VerticalAlignment.Top;

            return block;
        }


        /// <summary>
        /// Two columns, vendor (150 wide) and model (250 wide). Only the vendor column gets header
        /// styling. Turning off hit testing on header items keeps them from being selected with the
        /// mouse.
        /// </summary>
        private static ComboBoxItem makeItem(string one, string two, bool header = false)
        {
            TextBlock blockOne = makeTextBlock(one, 150, header);
            TextBlock blockTwo = makeTextBlock(two, 250);
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.Children.Add(blockOne);
            panel.Children.Add(blockTwo);
            panel.HorizontalAlignment = HorizontalAlignment.Left;

            ComboBoxItem item = new ComboBoxItem();
            item.Content = panel;

            if (header)
            {
                blockOne.IsHitTestVisible = false;
                blockTwo.IsHitTestVisible = false;
                panel.IsHitTestVisible = false;
                item.IsHitTestVisible = false;
            }


            return item;
        }

        /// <summary>
        /// Reads back the text of a two-column item as "vendor" or "vendor - model", e.g. "Axis"
        /// plus "Any" gives "Axis - Any". This text is both the `_models` key and the stored model
        /// name. Returns "" for null or for content that is not a two-TextBlock panel.
        /// </summary>
        private string getTextFromItem(ComboBoxItem item)
        {
            string text = "";
            if (item != null)
            {
                if (item.Content is StackPanel)
                {
                    StackPanel panel = item.Content as StackPanel;
                    if (panel.Children != null)
                    {
                        if (panel.Children[0] is TextBlock && panel.Children[1] is TextBlock)
                        {
                            TextBlock blockOne = panel.Children[0] as TextBlock;
                            TextBlock blockTwo = panel.Children[1] as TextBlock;
                            text = blockOne.Text;
                            if (blockTwo.Text != "")
                            {
                                text += VENDOR_MODEL_DELIMITER + blockTwo.Text;
                            }
                        }
                    }
                }
            }
            return text;
        }
        //========================================





        private void fromStreamOverToCombo(string streamOver)
        {
            // Null and unknown values fall through to TCP.
            switch (streamOver)
            {
                case "TCP":
                    xStreamingMethod.SelectedItem = xStreamOverTCP;
                    break;
                case "UDP":
                    xStreamingMethod.SelectedItem = xStreamOverUDP;
                    break;
                case "HTTP":
                    xStreamingMethod.SelectedItem = xStreamOverHTTP;
                    break;
                default:
                    xStreamingMethod.SelectedItem = xStreamOverTCP;
                    break;
            }
            fixStreamingMethodToolTip();
        }


        private void fixStreamingMethodToolTip()
        {
            // Mirrors the selected method's own tooltip onto the combo so the closed combo
            // explains the current choice.
            xStreamingMethod.ToolTip = ((xStreamingMethod.SelectedItem as ComboBoxItem).ToolTip as string);
        }

        /// <summary>
        /// Only the "none" placeholder disables the inputs; headers cannot be selected, so every
        /// other item enables them.
        /// </summary>
        private void updateControls()
        {
            Misc.Enable(xStreamUrlPanel, xAttachedCameraModel.SelectedItem != _modelNone);
            Misc.Enable(xCredentialPanel, xAttachedCameraModel.SelectedItem != _modelNone);
            Misc.Enable(xAttach, xAttachedCameraModel.SelectedItem != _modelNone);
        }

        /// <summary>
        /// Resets the URL fields and transport options to their defaults, then applies the selected
        /// table row. Runs only after `init` has finished.
        /// </summary>
        private void processModelChange()
        {
            updateControls();
            // Stays 0 if the method returns early below, so no HTTP port is suggested for "none"
            // or unknown items.
            _defaultPortForRtspOverHttp = 0;


            xStreamFullURL.Text = "";
            xStreamUrlHost.Text = "";
            xStreamUrlPort.Text = "";
            Misc.Enable(xStreamingMethod, true);
            xStreamOverTCP.Visibility = Visibility.Visible;
            xStreamOverUDP.Visibility = Visibility.Visible;
            xStreamOverHTTP.Visibility = Visibility.Visible;
            // TCP is the default again after each model change, unless the row below forces UDP.
            xStreamingMethod.SelectedItem = xStreamOverTCP;
            xNativeResolution.Text = "";


            ComboBoxItem item = xAttachedCameraModel.SelectedItem as ComboBoxItem;

            if (item == null || item == _modelNone) { return; }

            string vendorModel = getTextFromItem(item);

            if (vendorModel == "")
            {
                return;
            }

            // Keeps entries with no registered row, such as empty-text items, from throwing on the
            // lookup below.
            if (!this._models.ContainsKey(vendorModel))
            {
                return;
            }

            ModelRow row = this._models[vendorModel];

            xStreamUrlPath.Text = row.Path;
            // An empty path shows a "no path needed" note instead of the path box.
            if (row.Path == "")
            {
                xStreamUrlPath.Visibility = Visibility.Collapsed;
                xNoPathNeeded.Visibility = Visibility.Visible;
            }
            else
            {
                xStreamUrlPath.Visibility = Visibility.Visible;
                xNoPathNeeded.Visibility = Visibility.Collapsed;
            }

            // Falls back to the standard RTSP port; the HTTP suggestion in
            // `on_xStreamingMethod_DropDownClosed` skips 554, so only a model's own port is
            // offered there.
            _defaultPortForRtspOverHttp = 554;

            // Example: the Geovision row has port 8554, so the port box shows 8554 and the same
            // value becomes the HTTP suggestion.
            if (row.Port > 0)
            {
                xStreamUrlPort.Text = String.Format("{0}", row.Port);
                _defaultPortForRtspOverHttp = row.Port;
                xNoPortNeeded.Visibility = Visibility.Collapsed;
            }
            else
            {
                xNoPortNeeded.Visibility = Visibility.Visible;
            }

            // Tcp, Http
            //
            if (!row.Http && !row.Tcp)
            {
                xStreamingMethod.SelectedItem = xStreamOverUDP;
                Misc.Enable(xStreamingMethod, false);
            }
            else
            {
                if (!row.Http)
                {
                    xStreamOverHTTP.Visibility = Visibility.Collapsed;
                }
            }


            // Runs last so the "Other" layout replaces the host, port and path panel filled above.
            ifModelOtherShowFullUrl();

        }

        private void ifModelOtherShowFullUrl()
        {
            if (xAttachedCameraModel.SelectedItem == _modelOther)
            {
                xExpandedUrlPanel.Visibility = Visibility.Collapsed;
                xStreamFullUrlPanel.Visibility = Visibility.Visible;
                if (String.IsNullOrWhiteSpace(xStreamFullURL.Text))
                {
                    xStreamFullURL.Text = "rtsp://";
                }
            }
            else
            {
                xExpandedUrlPanel.Visibility = Visibility.Visible;
                xStreamFullUrlPanel.Visibility = Visibility.Collapsed;
            }
        }



        //*************************************************************************

        private bool buildStreamURL()
        {
            if (this.IpCameraStreamOver == null)
            {
                IpCameraStreamOver = "";
            }
            this.IpCameraStreamOver = IpCameraStreamOver.ToUpper();
            _protocol = "rtsp";  // at least for now
            string port = "";
            // Only a non-blank port gets a colon, so a blank port leaves the URL without one.
            if (!string.IsNullOrWhiteSpace(this.xStreamUrlPort.Text))
            {
                port = ":"+this.xStreamUrlPort.Text;
            }

            if (this.xAttachedCameraModel.SelectedItem == _modelOther)
            {
                // For "Other", the full URL is taken exactly as typed, with no scheme forced.
                this.IpCameraURL = this.xStreamFullURL.Text;
            }
            else
            {
                string host = this.xStreamUrlHost.Text;
                if (host.StartsWith("rtsp://"))
                {
                    host = host.Substring(7);
                }

                this.IpCameraURL = _protocol + "://" + host + port + "/" + this.xStreamUrlPath.Text;
            }

            try
            {
                Uri uri = new Uri(IpCameraURL);
            }
            catch (Exception ex)
            {
                CyvitixMessageBox.ShowErrorText(this.xUrlIsInvalidText.Text + ' ' + ex.Message);
                return false;
            }

            return true;
        }


        //*************************************************************************

        private void doAttach()
        {
            // Outcome flags written by the worker thread and read by the completion handler, which
            // reports the first one set in a fixed order.
            bool ok = false;
            bool stillTimedOut = false;
            bool badResolution = false;
            bool badChannel = false;
            bool deletionFailed = false;
            bool goodStatusBadSize = false;
            bool badStatus = false;
            int myLevel = 0;
            // Target channel captured once on the GUI thread for use on the worker thread.
            int myChannel = _camera.Channel;
            
            // Disabled until `bad` re-enables it; a successful attach leaves it disabled.
            xAttach.Enable(false);

            _attachCanceled = false;
            this._progressWindow = ProgressWindow.OpenSimpleAsymptotic(this, UIText.Get("TestingIpCamera"), true);
            // Removing the handler before adding it keeps it from being attached twice.
            this._progressWindow.EventProgressCanceled -= new GenericEventHandler(on_EventProgressCanceled);
            this._progressWindow.EventProgressCanceled += new GenericEventHandler(on_EventProgressCanceled);

            int width = 0;
            int height = 0;
            int status = 0;
            string user = xUsername.Text;
            string pass = xPassword.Password;

            IsCameraAttached = false;
            this.xNativeResolution.Text = "";
            this.IpCameraWidth = 0;
            this.IpCameraHeight = 0;
            // Clears the previous result so a failed attempt does not leave stale size or enable
            // data.
            this.Enabledness = null;

            // Worker with a limit of 5*60*1000 ms, i.e. 5 minutes; the completion handler treats a
            // `ThreadAbortException` as a timeout.
            MiscUtils.DoThread("TestingIpCamera", 5*60*1000, delegate
            {
                string model;
                string url;
                string streamOver;

                _log.WriteVerbose("ATTACH: to {0} channel {1}", _videoServer.NameForLog, myChannel);
                // The settings are first written to channel "99", which the log below calls the
                // test channel, with no size or PTZ data, so the real channel is untouched until
                // the probe succeeds.
                PsiaSettingsProvider.
                SetIpCameraData(_videoServer,
                                "99",
                                this.IpCameraModel,
                                this.IpCameraURL, 
                                this.IpCameraStreamOver,
                                IpCameraColorType,
                                user,
                                pass,
                                0,
                                0,
                                0,
                                false,
                                false);

                _log.WriteVerbose("ATTACH: TEST");
                if (_attachCanceled) { return; }
                PsiaSettingsProvider.TestIpCameraData(_videoServer, "99");
                if (_attachCanceled) { return; }

                // Polls up to 30 times with 5 one-second sleeps before each query, about 150
                // seconds in all, checking for cancel after every sleep.
                for (int retries = 0; retries < 30; retries++)
                {
                    _log.WriteVerbose("ATTACH: ATTEMPT {0}", retries);
                    for (int i = 0; i < 5; i++)
                    {
                        Thread.Sleep(1000);
                        if (_attachCanceled) { return; }
                    }
                    _log.WriteVerbose("ATTACH: GetIpCameraData against test channel");
                    if (_attachCanceled) { return; }
                    PsiaSettingsProvider.GetIpCameraData(_videoServer, "99", out model, out url, out streamOver, out width, out height, out status);
                    _log.WriteVerbose("ATTACH: GetIpCameraData is back. width: {0}, height {1}, status: {2}", width, height, status);
                    if (_attachCanceled) { return; }
                    // Status 0 or 200 with a positive size is success; 0 or 200 without a size
                    // stops as "good status, bad size".
                    if (width > 0 && height > 0)
                    {
                        if (status == 0 || status == 200)
                        {
                            ok = true;
                            break;
                        }
                    }
                    if (status == 0 || status == 200)
                    {
                        goodStatusBadSize = true;
                        _log.WriteVerbose("ATTACH: goodStatusBadSize");
                        break;
                    }
                    // -1 means keep polling; any other status stops with that status reported to
                    // the user.
                    if (status != -1)
                    {
                        badStatus = true;
                        _log.WriteVerbose("ATTACH: badStatus");
                        break;
                    }
                }
                // Reached when all 30 polls ended with status -1, or when an earlier stop set one
                // of the flags above; the timeout flag is set here in every case, but the
                // completion handler checks the other flags first.
                if (!ok)
                {
                    stillTimedOut = true;
                    _log.WriteVerbose("ATTACH: stillTimedOut");
                    return;
                }

                if (ok)
                {
                    ok = false;
                    _log.WriteVerbose("ATTACH: GetIpResolutionLevel width: {0}, height {1}", width, height);
                    // A level of 0 or less means the server cannot accept this frame size.
                    myLevel = PsiaSettingsProvider.GetIpResolutionLevel(width, height);
                    if (myLevel <= 0)
                    {
                        badResolution = true;
                        _log.WriteVerbose("ATTACH: badResolution");
                        return;
                    }

                    _log.WriteVerbose("ATTACH: checkIfFullHouse");
                    // May show modal reset dialogs on the GUI thread while this worker waits on
                    // the result.
                    bool allGood = checkIfFullHouse(myChannel, myLevel, out badChannel, out deletionFailed);
                    if (_attachCanceled) { return; }

                    if (allGood)
                    {
                        _log.WriteVerbose("ATTACH: SetIpCameraData");
                        int p = this.IpCameraPtzWebPort;
                        bool https = this.IsIpCameraPtzHTTPS;
                        bool ipCamTime = this.IsIpCameraUseIpCameraTime;

                        // Commits the same settings to the real channel, now with the measured
                        // size and the PTZ port, protocol and camera-time choices.
                        PsiaSettingsProvider.
                        SetIpCameraData(_videoServer,
                                        myChannel.ToString(),
                                        this.IpCameraModel,
                                        this.IpCameraURL,
                                        this.IpCameraStreamOver,
                                        this.IpCameraColorType,
                                        user,
                                        pass,
                                        width,
                                        height,
                                        p,
                                        https,
                                        ipCamTime);

                        this.IpCameraWidth = width;
                        this.IpCameraHeight = height;

                        ok = true;
                    }
                    _log.WriteVerbose("ATTACH: GetEnabledness");
                    // Read even when `checkIfFullHouse` refused the attach, but not after a
                    // cancel.
                    this.Enabledness = PsiaSettingsProvider.GetEnabledness(_videoServer);
                    _log.WriteVerbose("ATTACH: getResolutionLevels");
                    this.ResolutionLevels = getResolutionLevels();


                }

            },
            delegate(Exception ex)
            {
                // Runs on the GUI thread after the worker ends; cancel wins over every other
                // outcome.
                _log.WriteVerbose("ATTACH: back in GUI");
                if (_attachCanceled)
                {
                    bad(UIText.Get("OperationCanceled"));
                    return;
                }

                if (ex != null)
                {
                    if (ex is ThreadAbortException)
                    {
                        bad(UIText.Get("OperationTimedOut"));
                    }
                    else
                    {
                        bad(ex.Message);
                    }
                    return;
                }
                else if (badStatus)
                {
                    // Negative codes map to "IpAttachStatus" plus the code without its sign, e.g.
                    // -3 gives "IpAttachStatus3"; others map to "RtspStatusCode", e.g. 404 gives
                    // "RtspStatusCode404".
                    if (status < 0)
                    {
                        bad(UIText.Get("IpAttachStatus" + (-status)));
                        return;
                    }
                    else
                    {
                        bad(UIText.Get("RtspStatusCode" + status));
                    }
                    return;
                }
                else if (goodStatusBadSize)
                {
                    bad(UIText.Get("IpAttachStatusCodeIsGoodButSizeIsBad"));
                    return;
                }
                else if (stillTimedOut)
                {
                    bad(UIText.Get("OperationTimedOut"));
                    return;
                }
                else if (badResolution)
                {
                    bad(UIText.Format("IpCameraHasUnsupportedResolution",width, height));
                    return;
                }
                else if (badChannel)
                {
                    bad(UIText.Get("FailedToObtainChannel"));
                    return;
                }
                else if (deletionFailed || !ok)
                {
                    bad(UIText.Get("OperationFailed"));
                    return;
                }

                if (ok)
                {
                    // The measured size is copied to the camera before the preview starts so the
                    // player sees the new dimensions.
                    this._camera.ResolutionWidth = IpCameraWidth;
                    this._camera.ResolutionHeight = IpCameraHeight;
                    startLiveVideo();
                }
                else
                {
                    bad("Unknown Error");
                    return;
                }
            },
            ThreadPriority.BelowNormal);

        }



        /// <summary>
        /// Checks whether the server can carry this camera's level on `myChannel` alongside the
        /// levels already used on the other channels. While the combination is invalid it asks the
        /// user, through a reset dialog, to free capacity and then reads the levels again. Returns
        /// false for an out-of-range channel or a refused reset. When the check passes at once and
        /// the channel already carried a camera, it offers to reset that camera.
        /// </summary>
        private bool checkIfFullHouse(int myChannel, int myLevel, out bool badChannel, out bool deletionFailed)
        {
            badChannel = false;
            deletionFailed = false;

            bool badResolutionLevelCombo = false;
            bool aResolutionIsBad = false;
            bool deletionSucceeded = false;
            int[] widths;
            int[] heights;
            int[] resolutionLevels = new int[4];

            do
            {
                resolutionLevels = PsiaSettingsProvider.GetIpResolutionsAndLevel(_videoServer, out widths, out heights);

                if (myChannel < 0 || myChannel >= resolutionLevels.Length)
                {
                    badChannel = true;
                    return false;
                }

                // Works on a copy so the levels passed to the reset dialog still show the
                // channel's current state.
                int[] resolutionLevelsWithMyCamera = resolutionLevels.Clone() as int[];
                resolutionLevelsWithMyCamera[myChannel] = myLevel;
                badResolutionLevelCombo = !checkCombinedResolutionLevel(resolutionLevelsWithMyCamera);

                if (badResolutionLevelCombo)
                {
                    aResolutionIsBad = true;
                    GenericEventHandler handler = delegate
                    {
                        if (this._progressWindow != null)
                        {
                            this._progressWindow.Hide();
                            AttachResetCameraWindow dlg = new AttachResetCameraWindow(this, _videoServer, myChannel, myLevel, resolutionLevels, widths, heights);
                            Misc.ShowModalDialog(dlg, this);
                            // Written inside the GUI-thread delegate and read by the worker right
                            // after `DoInGuiThread`.
                            deletionSucceeded = dlg.Success;
                            if (deletionSucceeded)
                            {
                                this._progressWindow.Show();
                            }
                        }
                    };
                    MiscUtils.DoInGuiThread(handler);
                    deletionFailed = !deletionSucceeded;
                    if( deletionFailed)
                    {
                        return false;
                    }
                }
            }
            while (badResolutionLevelCombo);

            // The old-camera question is skipped when a reset dialog was already shown during this
            // attach.
            if (!aResolutionIsBad)
            {
                if (resolutionLevels[myChannel] > 0)
                {
                    askIfResetOldIpCamera(myChannel);
                }
            }
            return true;
        }

        //**********************************************************************
        private bool checkCombinedResolutionLevel(int[] resolutionLevels)
        {
            int low = 0;
            int intermediate = 0;
            int high = 0;
            int highest = 0;
            for(int i = 0; i < resolutionLevels.Length; i++)
            {
                switch (resolutionLevels[i])
                {
                    case PsiaSettingsProvider.IP_RESOLUTION_LEVEL_HIGHEST:
                        highest++;
                        break;
                    case PsiaSettingsProvider.IP_RESOLUTION_LEVEL_HIGH:
                        high++;
                        break;
                    case PsiaSettingsProvider.IP_RESOLUTION_LEVEL_INTERMEDIATE:
                        intermediate++;
                        break;
                    case PsiaSettingsProvider.IP_RESOLUTION_LEVEL_LOW:
                        low++;
                        break;
                }
            }

            _log.WriteInfo("checkCombinedResolutionLevel: highest: {0}, high: {1}, intermediate: {2}, low: {3}",
                                                                    highest, high, intermediate, low);

            // The branches are chosen by the highest level present, so e.g. any mix that contains
            // a highest-level channel is judged only by the first rule.
            if (highest > 0)
            {
                if (highest == 1 && high == 0 && intermediate == 0 && low == 0)
                {
                    return true;
                }

            }
            else if (high > 0)
            {
                if (high == 2 && intermediate == 0 && low == 0)
                {
                    return true;
                }
                if (high == 1 && intermediate == 1 && low == 0)
                {
                    return true;
                }
                if (high == 1 && intermediate == 0 && low <= 2)
                {
                    return true;
                }
            }
            else if (intermediate > 0)
            {
                if (intermediate == 3 && low == 0)
                {
                    return true;
                }
                if  (intermediate == 2 && low <= 1)
                {
                    return true;
                }
                if (intermediate == 1 && low <= 2)
                {
                    return true;
                }
            }
            else if (low <= 4)
            {
                return true;
            }

            return false;
        }



        /// <summary>
        /// Reads the current per-channel levels from the server, discarding the widths and heights.
        /// </summary>
        private int[] getResolutionLevels()
        {
            int[] widths;
            int[] heights;
            return PsiaSettingsProvider.GetIpResolutionsAndLevel(_videoServer, out widths, out heights);
        }

        //**********************************
        private void bad(string mess)
        {
            CyvitixMessageBox.ShowErrorText(this, mess);
            this.xAttach.Enable(true);
            this.closeProgress();
        }



        /// <summary>
        /// Starts a low-resolution live preview of the attached camera. The progress window closes
        /// on the first frame-size event or after 60000 ms, whichever comes first; `closeProgress`
        /// does nothing the second time.
        /// </summary>
        private void startLiveVideo()
        {
            _log.WriteVerbose("ATTACH: startLiveVideo");
            this.xPlayer.EventFrameSizeObtained -= new GenericEventHandler<string,int,int>(on_EventFrameSizeObtained);
            this.xPlayer.EventFrameSizeObtained += new GenericEventHandler<string,int,int>(on_EventFrameSizeObtained);
            this.xPlayer.PreparePlayer(this._camera, true);
            this.xPlayer.PlayLive(this._camera.LoResLiveStreamURL);
            this.xNativeResolution.Text = string.Format("{0} x {1}", IpCameraWidth, IpCameraHeight);
            this.IsCameraAttached = true;


            MiscUtils.DoAfterMilliseconds(60000, delegate
            {
                closeProgress();
            });
        }



        /// <summary>
        /// The null check makes repeated calls harmless, as cancel, a first frame, the 60-second
        /// timer and `bad` can all call this.
        /// </summary>
        private void closeProgress()
        {
            if (this._progressWindow != null)
            {
                this._progressWindow.EventProgressCanceled -= new GenericEventHandler(on_EventProgressCanceled);
                this._progressWindow.Close();
                _progressWindow = null;
            }

        }

        /// <summary>
        /// Called on the worker thread; the question is asked on the GUI thread, and if no progress
        /// window is open the answer stays No. Yes detaches the channel's camera and clears its
        /// data on the server. No keeps the camera but still resets its calibration and analytics
        /// filter.
        /// </summary>
        private void askIfResetOldIpCamera(int channel)
        {
            MessageBoxResult answer = MessageBoxResult.No;

            // `answer` is captured by the delegate and read right after this call returns.
            MiscUtils.DoInGuiThread(delegate
            {
                if (this._progressWindow != null)
                {
                    this._progressWindow.Hide();
                    answer = CyvitixMessageBox.ShowQuestionText(this, UIText.Get("ShouldReplacedIpCameraBeReset"));
                    this._progressWindow.Show();
                }
            });


            if (answer == MessageBoxResult.Yes)
            {
                PsiaSettingsProvider.DetachIpCamera(_videoServer, channel.ToString());

                // a little too low level. Would be nice to put in WidgetDelete.cs file instead.
                Encoder.DevastateCamera(_videoServer, channel);
            }
            else
            {
                _log.WriteInfo("askIfResetOldIpCamera: The answer was No, but we still are going to reset Self-Learning and Classifier");
                WebServiceWrapper web = WebServiceWrapper.GetInstance();
                web.ResetCalibration(_camera);
                web.RestoreFactoryAnalyticsFilter(_camera);

                _log.WriteInfo("askIfResetOldIpCamera: completed reset Self-Learning and Classifier");
            }

        }
        //****************************************
        private void on_ContentRendered(object sender, EventArgs e)
        {
            // Pins the window to its rendered size before centring it on the owner; `init` runs
            // here, after the content exists.
            Width = ActualWidth;
            Height = ActualHeight;
            MiscUtils.PositionWindow(this, MiscUtils.WindowPosition.Center, this.Owner);
            init();
        }

        private void on_xStreamingMethod_DropDownClosed(object sender, EventArgs e)
        {
            fixStreamingMethodToolTip();
            if (this.xStreamingMethod.SelectedItem == this.xStreamOverHTTP)
            {
                // Fills in a model-specific port when HTTP is chosen and the port box is empty;
                // the standard 554 and 0 are never suggested.
                if (this.xStreamUrlPort.Text == ""
                    && this._defaultPortForRtspOverHttp != 554
                    && this._defaultPortForRtspOverHttp > 0)
                {
                    this.xStreamUrlPort.Text = String.Format("{0}", this._defaultPortForRtspOverHttp);
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Detaches the frame-size handler so a closed window is not called back by the player.
            this.xPlayer.EventFrameSizeObtained -= new GenericEventHandler<string, int, int>(on_EventFrameSizeObtained);
        }


        /// <summary>
        /// Runs on the GUI thread; the worker sees the flag at its next check and the completion
        /// handler then reports the cancel.
        /// </summary>
        private void on_EventProgressCanceled()
        {
            this._attachCanceled = true;
            closeProgress();
        }


        /// <summary>
        /// The first frame size means video is arriving, so the progress window can close before
        /// the 60-second timer.
        /// </summary>
        private void on_EventFrameSizeObtained(string streamURL, int width, int height)
        {
            closeProgress();

        }

        /// <summary>
        /// Ignored until `init` has finished restoring the saved state.
        /// </summary>
        private void on_xAttachedCameraModel_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (this._initialized)
            {
                processModelChange();
            }
        }

        /// <summary>
        /// Validates the inputs, copies the UI choices into the public properties, builds and
        /// checks the URL, and only then starts the attach.
        /// </summary>
        private void on_xAttach_Click(object sender, RoutedEventArgs e)
        {
            if (this._videoServer == null)
            {
                CyvitixMessageBox.ShowErrorText(this, UIText.Get("FailedToFindBlade"));
                return;
            }

            if (!string.IsNullOrWhiteSpace(this.xPtzWebPort.Text))
            {
                // Blank leaves the previous port value; a non-blank value that parses below 1
                // stops the attach.
                this.IpCameraPtzWebPort = Util.ParseIntNeutral(this.xPtzWebPort.Text);
                if (this.IpCameraPtzWebPort < 1)
                {
                    CyvitixMessageBox.ShowErrorText(this, UIText.Get("InvalidPtzWebPort"));
                    return;
                }
            }

            this.IsIpCameraPtzHTTPS = this.fromComboToIsPtzHTTPS();

            this.IpCameraModel = this.fromComboToModelName();
            // Reads the selected method's text, so any method label starting with "HTTP" is stored
            // as "HTTP", the value `fromStreamOverToCombo` recognises.
            this.IpCameraStreamOver = (this.xStreamingMethod.SelectedItem as ComboBoxItem).Content as string;
            if (this.IpCameraStreamOver.StartsWith("HTTP"))
            {
                this.IpCameraStreamOver = "HTTP";
            }
            this.IsIpCameraUseIpCameraTime = this.xUseIpCameraTime.IsChecked == true;
            bool goodURL = this.buildStreamURL();
            if (goodURL)
            {
                doAttach();
            }
        }

        private void on_xClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing runs `Window_Closing`, which detaches the player's frame-size handler.
            this.Close();
        }
    }
}
