/*
 * Camera network settings page: loads IP addressing (DHCP or static), DNS, host name,
 * HTTP/HTTPS/RTSP/control/audio ports and HTTP/RTSP authentication from `_settingsMgr`, and writes
 * user edits back to it as string values keyed by setting path. `RefreshUI` fills the controls
 * while `_refreshedInternally` is set, so the address-box handlers and the host-name input filter
 * ignore those programmatic changes. After that, user events update the working values and call
 * `UpdateChangedStatus`. `ValidateChanges` returns the first error message or an empty string, and
 * `ApplyChanges` then stores the HTTPS flag and requests a reboot. `Init` hooks the address boxes
 * and the `Loaded` handler hooks the radio buttons, so each kind of input reaches the manager only
 * after its own hookup.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    public partial class CameraNetworkBasicSettings : SettingsControl
    {
        /// <summary>
        /// DNS servers read from the server during `RefreshUI`, only when auto DNS is already
        /// checked; `UpdateDnsUI` shows these cached values ahead of a fresh server read.
        /// </summary>
        private string _autoDnsPrimary;
        private string _autoDnsSecondary;

        public CameraNetworkBasicSettings()
        {
            InitializeComponent();

            Background = System.Windows.Media.Brushes.Transparent;
            // Tags pair controls with setting keys; `xBasic` carries the same key as `xDigest`
            // with a leading "!".
            xEnableHTTPS.Tag = "Network.HTTP.EnableHTTPS";
            xBasic.Tag = "!Network.HTTP.Authentication";
            xDigest.Tag = "Network.HTTP.Authentication";

            _pageName = UIText.Get("NetworkPage");
            _initialized = true;
        }

        protected override Panel ControlsRoot
        {
            get { return LayoutRoot; }
        }

        public override List<string> SettingNames
        {
            get
            {
                // Adds the five keys this page handles itself to whatever the base list already
                // holds.
                var names = new List<string>(base.SettingNames)
                            {
                                "Network.Address.StaticIP",
                                "Network.Address.PrimaryDNSServer",
                                "Network.Address.SecondaryDNSServer",
                                "Network.HTTP.Authentication",
                                "Network.RTSP.Authentication.Enabled"
                            };
                return names;
            }
        }

        public override void Init()
        {
            base.Init();

            // Attached here rather than in the constructor, so edits to these boxes update the
            // working values only after `Init` has run.
            IPBox.Changed += IPBox_Changed;
            PrimaryDns.Changed += PrimaryDns_Changed;
            SecondaryDns.Changed += SecondaryDns_Changed;
        }

        public override void RefreshUI()
        {
            // Held true for the whole refresh so the Changed handlers and `UpdateIPUI` skip
            // `UpdateChangedStatus` while controls are filled from stored values; reset as the
            // last step.
            _refreshedInternally = true;
            base.RefreshUI();
            UpdateIPUI();
            // PSIA cameras hide the control port and PSIA2 also hides the audio output port,
            // matching the port checks skipped in `ValidateChanges`.
            if (_currentCamera.IsPsia)
            {
                xControlPortPanel.Visibility = Visibility.Collapsed;
                if (_currentCamera.IsPsia2)
                {
                    xAudioOutputPortPanel.Visibility = Visibility.Collapsed;
                }
            }

            string setting = _settingsMgr["Network.HTTP.EnableHTTPS"];
            xEnableHTTPS.IsChecked = setting == "true";

            xHostName.Text = _settingsMgr.GetServerSetting("Network.Address.HostNameValue");

            // The auto DNS cache is refreshed only when auto DNS is checked at this moment;
            // otherwise earlier cached values stay.
            if (autoDns.IsChecked == true)
            {
                _autoDnsPrimary = _settingsMgr.GetServerSetting("Network.Address.PrimaryDNSServer");
                _autoDnsSecondary = _settingsMgr.GetServerSetting("Network.Address.SecondaryDNSServer");
            }
            UpdateDnsUI();
            updateHttpsPortUI();

            // "1" selects digest; any other value, including a missing one, selects basic.
            if (_settingsMgr["Network.HTTP.Authentication"] == "1")
            {
                xDigest.IsChecked = true;
            }
            else
            {
                xBasic.IsChecked = true;
            }

            // When neither version check passes, the RTSP authentication row is collapsed and its
            // setting is not touched.
            if (_currentCamera.IsVersion("4.5.0", "") || _currentCamera.IsVersion("3.7.0", "3.99.99"))
            {
                if (_settingsMgr["Network.RTSP.Authentication.Enabled"] == "true")
                {
                    xRtspAuthenticationOn.IsChecked = true;
                }
                else
                {
                    xRtspAuthenticationOff.IsChecked = true;
                }
            }
            else
            {
                xRTSPAuthentication.Visibility = Visibility.Collapsed;
            }

            _settingsMgr.LogWorkingSettings();
            _refreshedInternally = false;
        }

        public override string ValidateChanges()
        {
            // Unchanged settings skip every check and pass; otherwise the checks run in order and
            // the first failure's message is returned.
            if (!AreSettingValuesSameAsCamera)
            {
                if (_settingsMgr["Network.Address.EnableDHCP"] != "true")
                {
                    // Copies the box into the working values first, so the checks below read what
                    // the user typed.
                    _settingsMgr["Network.Address.StaticIP"] = IPBox.Address;

                    string ip = _settingsMgr["Network.Address.StaticIP"];
                    string router = _settingsMgr["Network.Address.DefaultRouter"];
                    string subnet = _settingsMgr["Network.Address.StaticSubnet"];

                    // "..." is treated like an empty value: a dotted address with all four parts
                    // blank.
                    if (string.IsNullOrEmpty(ip) || string.IsNullOrEmpty(router) || string.IsNullOrEmpty(subnet) ||
                        ip == "..." || router == "..." || subnet == "...")
                    {
                        return xTextYouMustSpecifyIpMaskRouter.Text;
                    }
                    if (!UIHttp.IsValidIpAddress(ip))
                    {
                        return xTextStaticIpInvalid.Text;
                    }
                    if (!UIHttp.IsValidSubnetMask(subnet))
                    {
                        return xTextSubnetMaskInvalid.Text;
                    }
                    if (!UIHttp.IsValidIpAddress(router))
                    {
                        return xTextDefaultRouterInvalid.Text;
                    }
                    if (!UIHttp.AreIpAddressesOnTheSameNetwork(ip, router, subnet))
                    {
                        return xTextIpAndRouterMustShareNetwork.Text;
                    }
                }
                // Empty primary DNS is an error only under DHCP; with a static address it passes,
                // and a blank secondary is always allowed.
                if (_settingsMgr["Network.Address.DNSDHCP"] != "true")
                {
                    string primaryDns = _settingsMgr["Network.Address.PrimaryDNSServer"];
                    string secondaryDns = _settingsMgr["Network.Address.SecondaryDNSServer"];

                    if (string.IsNullOrEmpty(primaryDns))
                    {
                        if (_settingsMgr["Network.Address.EnableDHCP"] == "true")
                        {
                            return xTextPrimaryDnsMissing.Text;
                        }
                    }
                    else if (!UIHttp.IsValidIpAddress(primaryDns))
                    {
                        return UIText.Get("ErrTextPrimaryDnsInvalid");
                    }
                    if (!string.IsNullOrEmpty(secondaryDns) && secondaryDns != "...")
                    {
                        if (!UIHttp.IsValidIpAddress(secondaryDns))
                        {
                            return UIText.Get("ErrTextSecondaryDnsInvalid");
                        }
                    }
                }

                if (!string.IsNullOrEmpty(xHostName.Text))
                {
                    // Labels of letters and digits, with single inner hyphens, joined by single
                    // dots, case-insensitive: "cam-01.lab" passes; "-cam", "cam-.lab" and "a..b"
                    // fail. An empty host name skips the check.
                    string valid = @"^[a-z0-9]+(-[a-z0-9]+)*([.][a-z0-9]+(-[a-z0-9]+)*)*$";
                    if (!System.Text.RegularExpressions.Regex.IsMatch(xHostName.Text, valid,
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    {
                        return UIText.Get("ErrInvalidHostname");
                    }
                }

                // Each failing port check focuses and selects its box before returning, so only
                // the first bad port gets focus.
                string httpPort = _settingsMgr["Network.HTTP.Port"];
                string errStr = validatePort(httpPort, xHttpPort);
                if (errStr != string.Empty) { return errStr; }

                string httpsPort = _settingsMgr["Network.HTTP.HTTPSPort"];
                errStr = validatePort(httpsPort, xHttpsPort);
                if (errStr != string.Empty) { return errStr; }

                string rtspPort = _settingsMgr["Network.RTSP.Port"];
                errStr = validatePort(rtspPort, xRtspPort);
                if (errStr != string.Empty) { return errStr; }

                if (!_currentCamera.IsPsia)
                {
                    string controlPort = _settingsMgr["Network.Control.Port"];
                    errStr = validatePort(controlPort, xControlPort);
                    if (errStr != string.Empty) { return errStr; }
                }

                // Must parse as an even integer from 2 to 65534: 5004 passes, while 5005 (odd), 0
                // and 65535 fail. Gated on `IsPsia2`, unlike the control port, which is gated on
                // `IsPsia`.
                if (!_currentCamera.IsPsia2)
                {
                    string audioPort = _settingsMgr["Network.AudioOutput.Port"];
                    int val = 0;
                    bool res = int.TryParse(audioPort, out val);
                    if (!res || (val < 2) || (val > 65534) || ((val % 2) != 0)) { return UIText.Get("ErrInvalidAudioOutputPortNumber"); }
                }
            }

            return string.Empty;
        }

        public override void ApplyChanges()
        {
            // The HTTPS flag is written only here; toggling the checkbox only switches which port
            // panel is enabled.
            if (xEnableHTTPS.IsChecked == true)
            {
                _settingsMgr["Network.HTTP.EnableHTTPS"] = "true";
            }
            else
            {
                _settingsMgr["Network.HTTP.EnableHTTPS"] = "false";
            }

            if (!AreSettingValuesSameAsCamera)
            {
                // A static flag, so any differing value on this page marks the whole set of user
                // changes as needing a reboot.
                CameraSettingsManager.UserChangesRequireReboot = true;
            }
        }

        private void UpdateIPUI()
        {
            // With DHCP, the working static IP, subnet and router revert to the server values and
            // the subnet and router boxes are emptied, while `IPBox` still shows the server IP.
            if (useDhcp.IsChecked == true)
            {
                _settingsMgr["Network.Address.EnableDHCP"] = "true";
                _settingsMgr["Network.Address.StaticIP"] = _settingsMgr.GetServerSetting("Network.Address.StaticIP");
                _settingsMgr["Network.Address.StaticSubnet"] = _settingsMgr.GetServerSetting("Network.Address.StaticSubnet");
                _settingsMgr["Network.Address.DefaultRouter"] = _settingsMgr.GetServerSetting("Network.Address.DefaultRouter");

                subnet.Clear();
                router.Clear();
            }
            else
            {
                _settingsMgr["Network.Address.EnableDHCP"] = "false";
                subnet.Address = _settingsMgr["Network.Address.StaticSubnet"];
                router.Address = _settingsMgr["Network.Address.DefaultRouter"];
            }
            IPBox.Address = _settingsMgr["Network.Address.StaticIP"];
            xExternalIP.Text = _currentCamera.IPAddress;

            // DNS availability depends on the DHCP choice, so DNS controls are recomputed on every
            // IP mode change.
            UpdateDnsUI();

            // Static addressing forces a manually entered host name; once the `Loaded` handlers
            // are attached this also sets HostNameDHCP to false.
            if (useDhcp.IsChecked != true)
            {
                enterHostName.IsChecked = true;
            }

            if (!_refreshedInternally)
            {
                UpdateChangedStatus();
            }

            // The host name source choice is offered only under DHCP.
            Misc.Enable(xHostButtons, useDhcp.IsChecked == true);
        }

        private void UpdateDnsUI()
        {
            // Auto DNS is offered only with DHCP; with a static address, manual DNS is forced and
            // the choice is disabled.
            if (useDhcp.IsChecked == true)
            {
                Misc.Enable(xDnsButtons, true);
            }
            else
            {
                specifyDns.IsChecked = true;
                Misc.Enable(xDnsButtons, false);
            }

            // Cleared first so the flag matches the auto DNS radio button after every call.
            _settingsMgr.UserWantsAutoDNS = false;
            if (autoDns.IsChecked == true)
            {
                _settingsMgr.UserWantsAutoDNS = true;
                _settingsMgr["Network.Address.PrimaryDNSServer"] = _settingsMgr.GetServerSetting("Network.Address.PrimaryDNSServer");
                _settingsMgr["Network.Address.SecondaryDNSServer"] = _settingsMgr.GetServerSetting("Network.Address.SecondaryDNSServer");

                PrimaryDns.Mode = TextMode.Normal;
                SecondaryDns.Mode = TextMode.Normal;

                // Cached values win when a primary was cached; an empty cached secondary then
                // shows the "NotAcquiredUnused" text instead.
                if ((_autoDnsPrimary != null) && (_autoDnsPrimary != ""))
                {
                    PrimaryDns.Address = _autoDnsPrimary;
                    if ((_autoDnsSecondary != null) && (_autoDnsSecondary != ""))
                        SecondaryDns.Address = _autoDnsSecondary;
                    else
                        SecondaryDns.Text = UIText.Get("NotAcquiredUnused");
                }
                else
                {
                    // Without a cached primary, the server values are shown directly, with the
                    // "NotAcquired" text for each blank one.
                    string pri = _settingsMgr.GetServerSetting("Network.Address.PrimaryDNSServer");
                    string sec = _settingsMgr.GetServerSetting("Network.Address.SecondaryDNSServer");

                    if (pri == null || pri == "")
                        PrimaryDns.Text = UIText.Get("NotAcquired");
                    else
                        PrimaryDns.Text = pri;

                    if (sec == null || sec == "")
                        SecondaryDns.Text = UIText.Get("NotAcquired");
                    else
                        SecondaryDns.Text = sec;
                }
                // In auto mode the boxes only display values and cannot be edited.
                Misc.Enable(PrimaryDns, false);
                Misc.Enable(SecondaryDns, false);
            }
            else
            {
                PrimaryDns.Mode = TextMode.Entry;
                PrimaryDns.Address = _settingsMgr["Network.Address.PrimaryDNSServer"];
                SecondaryDns.Mode = TextMode.Entry;
                SecondaryDns.Address = _settingsMgr["Network.Address.SecondaryDNSServer"];
                // Defaults fill the boxes only when no primary is stored; the secondary default
                // applies only when the secondary is also blank.
                if (PrimaryDns.Address == "")
                {
                    PrimaryDns.Address = "8.8.8.8";
                    if (SecondaryDns.Address == "") { SecondaryDns.Address = "8.8.4.4"; }
                }

                Misc.Enable(PrimaryDns, true);
                Misc.Enable(SecondaryDns, true);
            }
        }

        private void updateHttpsPortUI()
        {
            // Exactly one of the HTTP and HTTPS port panels is enabled at a time.
            if (xEnableHTTPS.IsChecked == true)
            {
                Misc.Enable(xHttpsPortPanel, true);
                Misc.Enable(xHttpPortPanel, false);
            }
            else
            {
                Misc.Enable(xHttpsPortPanel, false);
                Misc.Enable(xHttpPortPanel, true);
            }
        }

        /// <summary>
        /// `MiscUtils.ValidatePort` returns a text resource key on failure or an empty string; a
        /// failure focuses the box and returns the localized message. The "" result equals
        /// `string.Empty` as the callers compare it.
        /// </summary>
        private string validatePort(string value, TextBox portCtrl)
        {
            string ret = MiscUtils.ValidatePort(value);

            if (ret != string.Empty)
            {
                portCtrl.Focus();
                portCtrl.SelectAll();
                return UIText.Get(ret);
            }

            return "";
        }

        #region event handlers

        private void SettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Hooked on `Loaded`, so radio states set before this point fire no handlers.
            useDhcp.Checked += useDhcp_Checked;
            specifyIPAddress.Checked += specifyIPAddress_Checked;
            autoDns.Checked += autoDns_Checked;
            specifyDns.Checked += specifyDns_Checked;
            autoObtainHostName.Checked += autoObtainHostName_Checked;
            enterHostName.Checked += enterHostName_Checked;

            // Both radios share one handler; only Checked is hooked, so it runs once for the newly
            // selected button.
            xBasic.Checked += on_xBasicOrDigest_Checked;
            xDigest.Checked += on_xBasicOrDigest_Checked;
        }

        private void autoObtainHostName_Checked(object sender, RoutedEventArgs e)
        {
            // Copies the server host name into the working values when DHCP naming is chosen.
            _settingsMgr["Network.Address.HostNameDHCP"] = true.ToString();
            _settingsMgr["Network.Address.HostNameValue"] = _settingsMgr.GetServerSetting("Network.Address.HostNameValue");
            string s = _settingsMgr["Network.Address.HostNameValue"];
            // A blank or whitespace name shows the "UnknownHost" text in the box, while the
            // working value keeps what the server returned.
            if (s == null || s.Trim() == "") { s = UIText.Get("UnknownHost"); }

            xHostName.Text = s;

            UpdateChangedStatus();
        }

        private void enterHostName_Checked(object sender, RoutedEventArgs e)
        {
            _settingsMgr["Network.Address.HostNameDHCP"] = false.ToString();
            UpdateChangedStatus();
        }

        private void useDhcp_Checked(object sender, RoutedEventArgs e)
        {
            UpdateIPUI();
        }

        private void specifyIPAddress_Checked(object sender, RoutedEventArgs e)
        {
            UpdateIPUI();
        }

        private void autoDns_Checked(object sender, RoutedEventArgs e)
        {
            UpdateDnsUI();
        }

        private void specifyDns_Checked(object sender, RoutedEventArgs e)
        {
            UpdateDnsUI();
        }

        /// <summary>
        /// Refresh-time updates are ignored, so filling the boxes in `RefreshUI` does not count as
        /// a user change.
        /// </summary>
        private void PrimaryDns_Changed(IPAddressBox sender)
        {
            if (!_refreshedInternally)
            {
                _settingsMgr["Network.Address.PrimaryDNSServer"] = PrimaryDns.Address;
                UpdateChangedStatus();
            }
        }

        private void SecondaryDns_Changed(IPAddressBox sender)
        {
            if (!_refreshedInternally)
            {
                _settingsMgr["Network.Address.SecondaryDNSServer"] = SecondaryDns.Address;
                UpdateChangedStatus();
            }
        }

        private void IPBox_Changed(IPAddressBox sender)
        {
            if (!_refreshedInternally)
            {
                _settingsMgr["Network.Address.StaticIP"] = IPBox.Address;
                UpdateChangedStatus();
            }
        }

        private void on_xEnableHTTPS_CheckedOrUnchecked(object sender, RoutedEventArgs e)
        {
            updateHttpsPortUI();
        }

        private void on_xBasicOrDigest_Checked(object sender, RoutedEventArgs e)
        {
            // Stores "1" for digest and "0" for basic, the same encoding `RefreshUI` reads.
            if (xDigest.IsChecked == true)
            {
                _settingsMgr["Network.HTTP.Authentication"] = "1";
            }
            else
            {
                _settingsMgr["Network.HTTP.Authentication"] = "0";
            }
            UpdateChangedStatus();
        }

        private void on_xRTSP_Click(object sender, RoutedEventArgs e)
        {
            // Stores lowercase "true"/"false", the values `RefreshUI` compares against.
            if (xRtspAuthenticationOn.IsChecked == true)
            {
                _settingsMgr["Network.RTSP.Authentication.Enabled"] = "true";
            }
            else
            {
                _settingsMgr["Network.RTSP.Authentication.Enabled"] = "false";
            }
            UpdateChangedStatus();
        }

        private void on_xHostName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!_refreshedInternally)
            {
                string txt = e.Text;
                // Each typed chunk may contain only letters, digits, dots and hyphens; anything
                // else is marked handled and never reaches the box.
                if (!System.Text.RegularExpressions.Regex.IsMatch(txt, "^([a-zA-Z0-9.]|(-))*$"))
                {
                    e.Handled = true;
                }
            }
        }

        private void on_xHostName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is also blocked at the key stage, so it cannot be entered even though the text
            // filter runs only on composed input.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        #endregion // event handlers


    }
}
