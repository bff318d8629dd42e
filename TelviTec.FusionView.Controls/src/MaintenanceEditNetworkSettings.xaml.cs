/*
 * Backs a maintenance panel that edits basic network settings (addressing, DNS, ports, HTTPS, host
 * name, authentication) for one or more devices at once. Assigning ModifiableSettings keeps only
 * the editable devices, folds their values into one common set, and fills and enables the controls
 * from it. User edits are read back into a current value set and compared with the common set to
 * enable the apply button. On apply, the edits are validated and copied into each device, changed
 * devices are saved on background threads with progress shown in a message list, and closing that
 * dialog either reboots the saved devices or reloads their settings.
 */
using System;
using TelviTec.FusionView;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using TelviTec;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;


#pragma warning disable 1591

namespace TelviTec.FusionView.Controls
{
    public partial class MaintenanceEditNetworkSettings : MaintenanceEditControl
    {
        #region private members
        /// <summary>
        /// Devices this panel edits; only entries whose CanModify equals the localized YES text are
        /// kept, and the order here is the order used for intersecting, enabling and applying.
        /// </summary>
        List<MaintenanceBasicNetworkSettings> _modifiableSettings = new List<MaintenanceBasicNetworkSettings>();
        /// <summary>
        /// Devices that accepted the edits during the last apply and are being saved; it is cleared
        /// again when the progress dialog closes.
        /// </summary>
        List<MaintenanceBasicNetworkSettings> _settingsToApply = new List<MaintenanceBasicNetworkSettings>();

        /// <summary>
        /// Values shared by all modifiable devices, the baseline that edits are compared against;
        /// calculateCommonSettings sets it to null when there are no devices, so readers must allow
        /// for null.
        /// </summary>
        BasicNetworkSettingsValues _commonValues = new BasicNetworkSettingsValues();
        /// <summary>
        /// Values read back from the controls; rebuilt by initCurrentValues before each change
        /// check or validation and then passed to every device on apply.
        /// </summary>
        BasicNetworkSettingsValues _currentValues;

        /// <summary>
        /// Progress dialog of the current save run; set to null when that dialog is cancelled so
        /// that late save callbacks and the delayed final update do nothing.
        /// </summary>
        MessageList _messageList;
        /// <summary>
        /// Localized text compared against the string flags CanModify and UseStaticIP, so those
        /// flags are expected in the same localized form.
        /// </summary>
        string YES = UIText.Get("Yes");
        #endregion

        #region public members
        public MaintenanceEditNetworkSettings()
        {
            InitializeComponent();

            // The background is made transparent only when Config.Alive is true; otherwise the
            // XAML background stays.
            if (Config.Alive)
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
            }

            // Starts from cleared, disabled controls; nothing is enabled until settings are
            // assigned.
            initControls();

            foreach (EditBox editBox in new EditBox[] { xWebPort, xRtspPort, xControlPort, xAudioPort, xHostName })
            {
                editBox.GotKeyboardFocus += on_EditBoxGotKeyboardFocus;
                editBox.LostKeyboardFocus += on_EditBoxLostKeyboardFocus;
            }

            // Any property change on a device in the list triggers a throttled recalculation, see
            // on_SettingsChanged.
            MaintenancePageSettings.EventSettingsPropertyChanged += on_SettingsChanged;
        }
        /// <summary>
        /// Write-only: assigning replaces the device list, drops devices that may not be modified,
        /// then rebuilds the common values and refreshes every control. An empty or fully read-only
        /// list leaves all controls disabled.
        /// </summary>
        public List<MaintenanceBasicNetworkSettings> ModifiableSettings
        {
            set
            {
                _modifiableSettings.Clear();

                foreach (var settings in value)
                {
                    if (settings.CanModify == YES)
                    {
                        _modifiableSettings.Add(settings);
                    }
                }

                calculateCommonSettings();
                applyCommonSettings();
            }
        }

        /// <summary>
        /// Can be null after calculateCommonSettings when no device is editable.
        /// </summary>
        public BasicNetworkSettingsValues CommonValues
        {
            get { return _commonValues; }
            set { _commonValues = value; }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Resets the panel to an empty, disabled state. TextChanged is detached first so that
        /// clearing the edit boxes does not report changes, and the focus handlers are reattached
        /// afterwards because they are what attach TextChanged again while a box has focus.
        /// </summary>
        void initControls()
        {
            foreach (var editBox in new EditBox[] { xWebPort, xRtspPort, xControlPort, xAudioPort, xHostName })
            {
                editBox.GotKeyboardFocus -= on_EditBoxGotKeyboardFocus;
                editBox.LostKeyboardFocus -= on_EditBoxLostKeyboardFocus;

                editBox.TextChanged -= on_EditBoxTextChanged;
            }

            // Every direct child of LayoutRoot is cleared by type and then disabled, including
            // labels; applyCommonSettings enables the labels again.
            foreach (FrameworkElement element in LayoutRoot.Children)
            {
                if (element is EditBox)
                {
                    (element as EditBox).Text = "";
                }

                if (element is IPAddressBox)
                {
                    (element as IPAddressBox).Address = "";
                }

                if (element is CheckBox)
                {
                    (element as CheckBox).IsChecked = false;
                }

                if (element is RadioButton)
                {
                    (element as RadioButton).IsChecked = false;
                }

                Misc.Enable(element, false);
            }

            // The apply button can still be null here, so it is only disabled when it exists.
            if (_applyButton != null)
            {
                Misc.Enable(_applyButton, false);
            }

            foreach (var editBox in new EditBox[] { xWebPort, xRtspPort, xControlPort, xAudioPort, xHostName })
            {
                editBox.GotKeyboardFocus += on_EditBoxGotKeyboardFocus;
                editBox.LostKeyboardFocus += on_EditBoxLostKeyboardFocus;
            }
        }

        /// <summary>
        /// Folds all modifiable devices into one value set: the first device's values become the
        /// base and each further device is intersected into it, with its camera passed along. For
        /// three devices A, B and C the result is A intersected with B, then with C. An empty list
        /// leaves the result null.
        /// </summary>
        void calculateCommonSettings()
        {
            _commonValues = null;
            if (_modifiableSettings == null || _modifiableSettings.Count == 0)
            {
                return;
            }

            BasicNetworkSettingsValues v = null;

            foreach (var settings in _modifiableSettings)
            {
                v = new BasicNetworkSettingsValues();
                v.InitFromSettings(settings);

                if (_commonValues == null)
                {
                    _commonValues = v;
                }
                else
                {
                    _commonValues.IntesectWith(v, settings.Camera);
                }
            }
        }

        /// <summary>
        /// Refills the controls from the common values, starting from a full reset. Each control is
        /// enabled only when its value can be edited for the whole selection: mixed values stay
        /// disabled or unchecked, and some fields depend on the devices themselves.
        /// </summary>
        protected override void applyCommonSettings()
        {
            initControls();

            // Without common values the panel stays blank and disabled.
            if (_commonValues == null)
            {
                return;
            }

            foreach (FrameworkElement element in LayoutRoot.Children)
            {
                if (element is TextBlock)
                {
                    Misc.Enable(element, true);
                }
            }

            // UseStaticIP is nullable; when the devices disagree it is null and neither radio
            // button is checked.
            xUseDHCP.IsChecked = _commonValues.UseStaticIP == false;
            xUseStaticIP.IsChecked = _commonValues.UseStaticIP == true;

            // Static address fields are filled only when every device uses a static IP; otherwise
            // they stay empty from initControls.
            if (_commonValues.UseStaticIP == true)
            {
                xStaticIPAddress.Address = _commonValues.IPAddress;
                xSubnetMask.Address = _commonValues.SubnetMask;
                xDefaultRouter.Address = _commonValues.DefaultRouter;
            }

            xUseDhcpForDns.IsChecked = _commonValues.UseDHCPForDNS;
            if (_commonValues.UseDHCPForDNS != true)
            {
                xPrimaryDns.Address = _commonValues.PrimaryDns;
                xSecondaryDns.Address = _commonValues.SecondaryDns;
            }

            xWebPort.Text = _commonValues.WebPort;
            xRtspPort.Text = _commonValues.RtspPort;
            // Leading and trailing '-' characters are removed from the control and audio port
            // values before they are shown.
            xControlPort.Text = _commonValues.ControlPort.Trim(new char[] { '-' });
            xAudioPort.Text = _commonValues.AudioPort.Trim(new char[] { '-' });

            xEnableHttps.IsChecked = _commonValues.HttpsEnabled;

            xHostName.Text = _commonValues.HostName;

            // Authentication 0 selects basic and 1 selects digest; any other value leaves both
            // unselected.
            xBasic.IsChecked = (_commonValues.Authentication == 0);
            xDigest.IsChecked = (_commonValues.Authentication == 1);

            // enable stuff as needed
            Misc.Enable(xUseDHCP, true);
            Misc.Enable(xUseStaticIP, true);


            if (_commonValues.UseStaticIP == true)
            {
                Misc.Enable(xStaticIPAddress, true);
                Misc.Enable(xSubnetMask, true);
                Misc.Enable(xDefaultRouter, true);
            }

            Misc.Enable(xUseDhcpForDns, true);

            if (_commonValues.UseDHCPForDNS == false)
            {
                Misc.Enable(xPrimaryDns, true);
                Misc.Enable(xSecondaryDns, true);
            }

            Misc.Enable(xEnableHttps, true);
            // When HTTPS is mixed across devices (no value) the web port box stays disabled, since
            // it would have to show either the HTTP or the HTTPS port.
            Misc.Enable(xWebPort, _commonValues.HttpsEnabled.HasValue);
            Misc.Enable(xRtspPort, true);

            // Control and audio ports start disabled and are enabled if at least one device uses
            // them; for example, selecting two devices where only one uses an audio port still
            // enables the audio port box.
            Misc.Enable(xControlPort, false);
            Misc.Enable(xAudioPort, false);

            foreach (var settings in _modifiableSettings)
            {
                if (settings.Camera.UsesControlPort)
                {
                    Misc.Enable(xControlPort, true);
                }

                if (settings.Camera.UsesAudioPort)
                {
                    Misc.Enable(xAudioPort, true);
                }
            }

            // Host name is editable only for a single device.
            Misc.Enable(xHostName, _modifiableSettings.Count == 1);
            Misc.Enable(xAuthenticationPanel, true);
        }

        /// <summary>
        /// Reads the controls into a fresh value set. When DHCP is checked UseStaticIP keeps the
        /// default of a new BasicNetworkSettingsValues; when neither address mode is checked it is
        /// set to null.
        /// </summary>
        void initCurrentValues()
        {
            _currentValues = new BasicNetworkSettingsValues();

            if (xUseDHCP.IsChecked == false)
            {
                if (xUseStaticIP.IsChecked == true)
                {
                    _currentValues.UseStaticIP = true;
                    _currentValues.IPAddress = xStaticIPAddress.Address;
                    _currentValues.SubnetMask = xSubnetMask.Address;
                    _currentValues.DefaultRouter = xDefaultRouter.Address;
                }
                else
                {
                    _currentValues.UseStaticIP = null;
                }
            }

            _currentValues.UseDHCPForDNS = xUseDhcpForDns.IsChecked;
            // DNS addresses are read only when DNS does not come from DHCP, so a checked
            // DHCP-for-DNS box leaves them unset.
            if (_currentValues.UseDHCPForDNS != true)
            {
                _currentValues.PrimaryDns = xPrimaryDns.Address;
                _currentValues.SecondaryDns = xSecondaryDns.Address;
            }

            _currentValues.HttpsEnabled = xEnableHttps.IsChecked;
            _currentValues.WebPort = xWebPort.Text;
            _currentValues.RtspPort = xRtspPort.Text;
            _currentValues.ControlPort = xControlPort.Text;
            _currentValues.AudioPort = xAudioPort.Text;

            _currentValues.HostName = xHostName.Text;

            // With neither authentication option checked, Authentication keeps its default.
            if (xBasic.IsChecked == true)
            {
                _currentValues.Authentication = 0;
            }
            else if (xDigest.IsChecked == true)
            {
                _currentValues.Authentication = 1;
            }
        }

        /// <summary>
        /// Re-reads the form and enables the apply button only if CalculateChanges against the
        /// common values reports a change; it runs on every user edit, so it does not show errors.
        /// </summary>
        void handleChanges()
        {
            initCurrentValues();

            Misc.Enable(_applyButton, false);
            if (_currentValues != null)
            {
                _currentValues.CalculateChanges(_commonValues);
                Misc.Enable(_applyButton, _currentValues.HaveChanged);
            }
        }


        /// <summary>
        /// Checks that address, router and mask fit one network for every device. An empty field in
        /// the form means that device keeps its own value, so with several devices and only a new
        /// router entered, each device's own address and mask are checked against that router.
        /// Returns true when static addressing is not chosen or none of the three values changed.
        /// </summary>
        bool areIpAddressesOnTheSameNetwork()
        {
            string ip;
            string router;
            string subnet;

            if (_currentValues.UseStaticIP != true)
            {
                return true;
            }

            if (!_currentValues.IPAddressChanged && !_currentValues.DefaultRouterChanged && !_currentValues.SubnetMaskChanged)
            {
                return true;
            }

            foreach (var settings in _modifiableSettings)
            {
                ip = _currentValues.IPAddress != "" ? _currentValues.IPAddress : settings.IPAddress;
                router = _currentValues.DefaultRouter != "" ? _currentValues.DefaultRouter : settings.DefaultRouter;
                subnet = _currentValues.SubnetMask != "" ? _currentValues.SubnetMask : settings.SubnetMask;

                if (!UIHttp.AreIpAddressesOnTheSameNetwork(ip, router, subnet))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates the edits in a fixed order: address fields, DNS, host name, then ports. The
        /// first failing check shows an error, focuses the offending box where there is one, and
        /// returns false; later checks are not run.
        /// </summary>
        bool validateChanges()
        {
            initCurrentValues();

            // Returns false with the apply button disabled when there is nothing to save.
            if (_currentValues == null)
            {
                Misc.Enable(_applyButton, false);
                return false;
            }

            _currentValues.CalculateChanges(_commonValues);
            if (!_currentValues.HaveChanged)
            {
                Misc.Enable(_applyButton, false);
                return false;
            }

            if (_currentValues.UseStaticIP == true)
            {
                // A non-empty static address with more than one device is rejected, because every
                // device would receive the same address.
                if (_modifiableSettings.Count > 1 && _currentValues.IPAddress != "")
                {
                    // same IP address for many
                    CyvitixMessageBox.ShowError("ErrSameIPAddressForManyDevices");
                    xStaticIPAddress.Focus();
                    return false;
                }

                // Empty static fields are allowed and mean the devices keep their own values; only
                // entered values are checked for format.
                if (_currentValues.IPAddress != "" && !UIHttp.IsValidIpAddress(_currentValues.IPAddress))
                {
                    // invalid IP Address
                    CyvitixMessageBox.ShowError("ErrInvalidStaticIPAddress");
                    xStaticIPAddress.Focus();
                    return false;
                }

                if (_currentValues.SubnetMask != "" && !UIHttp.IsValidSubnetMask(_currentValues.SubnetMask))
                {
                    // invalid Subnet Mask
                    CyvitixMessageBox.ShowError("ErrInvalidSubnetMask");
                    xSubnetMask.Focus();
                    return false;
                }

                if (_currentValues.DefaultRouter != "" && !UIHttp.IsValidIpAddress(_currentValues.DefaultRouter))
                {
                    // invalid default router
                    CyvitixMessageBox.ShowError("ErrInvalidDefaultRouter");
                    xDefaultRouter.Focus();
                    return false;
                }

                if (!areIpAddressesOnTheSameNetwork())
                {
                    // IP Address Settings error: Cameras and Default Routers must reside on the same subnet.
                    CyvitixMessageBox.ShowError("ErrTextIpAndRouterMustShareNetwork");
                    return false;
                }
            }

            if (_currentValues.UseDHCPForDNS == false)
            {
                string primaryDns = _currentValues.PrimaryDns;
                string secondaryDns = _currentValues.SecondaryDns;

                // An empty primary DNS is only an error for a device that has no primary DNS of
                // its own and either is being set to DHCP addressing, or keeps an unchanged
                // address mode and is not static.
                if (string.IsNullOrEmpty(primaryDns))
                {
                    foreach (var settings in _modifiableSettings)
                    {
                        if (string.IsNullOrEmpty(settings.PrimaryDns) &&
                            (_currentValues.UseStaticIP == false || (!_currentValues.UseStaticIPChanged && settings.UseStaticIP != YES)))
                        {
                            CyvitixMessageBox.ShowError("ErrTextPrimaryDnsMissing");
                            xPrimaryDns.Focus();
                            return false;
                        }
                    }
                }
                else if (!UIHttp.IsValidIpAddress(primaryDns))
                {
                    CyvitixMessageBox.ShowError("ErrTextPrimaryDnsInvalid");
                    xPrimaryDns.Focus();
                    return false;
                }

                if (!string.IsNullOrEmpty(secondaryDns) && !UIHttp.IsValidIpAddress(secondaryDns))
                {
                    CyvitixMessageBox.ShowError("ErrTextSecondaryDnsInvalid");
                    xSecondaryDns.Focus();
                    return false;
                }
            }

            // Host name check, ignoring case: labels of letters and digits, hyphens only between
            // them, joined by single dots. "cam-1.site" passes; "-cam", "cam-" and "a..b" fail. An
            // empty host name is not checked.
            if (!string.IsNullOrEmpty(_currentValues.HostName) &&
                !System.Text.RegularExpressions.Regex.IsMatch(_currentValues.HostName,
                                                              @"^[a-z0-9]+(-[a-z0-9]+)*([.][a-z0-9]+(-[a-z0-9]+)*)*$",
                                                              System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                CyvitixMessageBox.ShowError("ErrInvalidHostname");
                xHostName.Focus();
                return false;
            }

            return validatePortNumbers();
        }

        /// <summary>
        /// Each port is parsed and range-checked only when it changed; an unchanged port stays -1,
        /// which validateThatPortsDiffer treats as unknown. Ports must lie in 1 to 65535.
        /// </summary>
        bool validatePortNumbers()
        {
            int controlPort = -1;
            if (_currentValues.ControlPortChanged)
            {
                if (!MiscUtils.ConvertTextToInt32(_currentValues.ControlPort, out controlPort) || (controlPort < 1 || controlPort > 65535))
                {
                    CyvitixMessageBox.ShowError("ErrInvalidPortNumber");
                    xControlPort.Focus();
                    return false;
                }
            }

            int rtspPort = -1;
            if (_currentValues.RtspPortChanged)
            {
                if (!MiscUtils.ConvertTextToInt32(_currentValues.RtspPort, out rtspPort) || (rtspPort < 1 || rtspPort > 65535))
                {
                    CyvitixMessageBox.ShowError("ErrInvalidPortNumber");
                    xRtspPort.Focus();
                    return false;
                }
            }

            int webPort = -1;
            if (_currentValues.WebPortChanged)
            {
                if (!MiscUtils.ConvertTextToInt32(_currentValues.WebPort, out webPort) || (webPort < 1 || webPort > 65535))
                {
                    CyvitixMessageBox.ShowError("ErrInvalidPortNumber");
                    xWebPort.Focus();
                    return false;
                }
            }

            int audioPort = -1;
            if (_currentValues.AudioPortChanged)
            {
                // The audio port must also be even: 5000 passes, 5001 fails with the audio port
                // message.
                bool ok = MiscUtils.ConvertTextToInt32(_currentValues.AudioPort, out audioPort) && (audioPort > 0 && audioPort <= 65535);
                if (ok && audioPort % 2 != 0)
                {
                    ok = false;
                }

                if (!ok)
                {
                    CyvitixMessageBox.ShowError("ErrInvalidAudioOutputPortNumber");
                    xAudioPort.Focus();
                    return false;
                }
            }

            return validateThatPortsDiffer(controlPort, rtspPort, webPort, audioPort);
        }

        /// <summary>
        /// Duplicates are checked among the ports that are known, meaning they were changed and
        /// parsed. The first pair found is named in the message. Example: control 8000 and web 8000
        /// reports the control port and the web port.
        /// </summary>
        bool validateThatPortsDiffer(int controlPort, int rtspPort, int webPort, int audioPort)
        {
            // With no changed port there is nothing to compare.
            if (!_currentValues.ControlPortChanged && !_currentValues.RtspPortChanged && !_currentValues.WebPortChanged && !_currentValues.AudioPortChanged)
            {
                return true;
            }

            // The names list matches the ports array by index and is what the duplicate message
            // uses.
            int[] ports = new int[] { controlPort, rtspPort, webPort, audioPort };
            string[] portNames = new string[] { UIText.Get("ControlPort"), UIText.Get("RtspPort"), UIText.Get("WebPort"), UIText.Get("AudioOutputPort") };

            // any port numbers - including the duplicate one - smaller than one mean unknown
            if (controlPort > 0 || rtspPort > 0 || webPort > 0 || audioPort > 0)
            {
                // Each known port is compared only with the ports after it. For example, RTSP 554
                // and audio 554 with the other two unknown reports the RTSP port and the audio
                // output port.
                for (int i = 0; i < ports.Length; i++)
                {
                    if (ports[i] > 0)
                    {
                        for (int j = i + 1; j < ports.Length; j++)
                        {
                            if (ports[i] == ports[j])
                            {
                                CyvitixMessageBox.ShowErrorText(UIText.Format("YouCannotUseSamePort", (object)portNames[i], portNames[j]));
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Saves one device on a background thread named after its camera ID. The completion
        /// callback counts success or failure, records the error message for failed devices, and
        /// rewrites the dialog header with the running totals.
        /// </summary>
        void saveCameraSettings(MaintenanceBasicNetworkSettings settings)
        {
            MiscUtils.DoThread("SaveSettings_" + settings.Camera.ID.ToStringShort(), 
                               100000, 
                               () => { settings.SaveChanges(); },
                               (ex) => 
            {
                // The dialog was cancelled, so this result is dropped.
                if (_messageList == null)
                {
                    return;
                }

                if (ex != null)
                {
                    // Marks the device so the dialog close handler reloads its settings instead of
                    // rebooting it.
                    settings.SaveFailed = true;
                    _messageList.FailureCount++;

                    if (_messageList.SuccessCount > 0)
                    {
                        _messageList.HeaderText = string.Format(UIText.Get("SavingSettingsCompletedSucceededFailedReport"),
                                                                _messageList.ProcessedCount, _messageList.TotalCount, _messageList.SuccessCount, _messageList.FailureCount);
                    }
                    else
                    {
                        _messageList.HeaderText = string.Format(UIText.Get("SavingSettingsCompletedFailedReport"),
                                                                _messageList.ProcessedCount, _messageList.TotalCount, _messageList.FailureCount);
                    }

                    _messageList.PreText = UIText.Get("SavingSettingsFailedSome");
                    _messageList.AddMessage(settings.Camera.Name, settings.Camera.ID.ToStringShort(), settings.IPAddress, ex.Message);
                }
                else
                {
                    _messageList.SuccessCount++;

                    if (_messageList.FailureCount > 0)
                    {
                        _messageList.HeaderText = string.Format(UIText.Get("SavingSettingsCompletedSucceededFailedReport"),
                                                                _messageList.ProcessedCount, _messageList.TotalCount, _messageList.SuccessCount, _messageList.FailureCount);
                    }
                    else
                    {
                        _messageList.HeaderText = string.Format(UIText.Get("SavingSettingsCompletedSucceededReport"),
                                                                _messageList.ProcessedCount, _messageList.TotalCount, _messageList.SuccessCount);
                    }
                }

                // Once every device has reported, the dialog is switched after a 500 ms delay: to
                // a yes/no reboot question if at least one save succeeded, otherwise to an error
                // listing the total. The delayed action checks _messageList again because the
                // dialog may be cancelled in between.
                if (_messageList.ProcessedCount == _messageList.TotalCount)
                {
                    int delay = 500;

                    GenericEventHandler a = () =>
                    {
                        if (_messageList == null)
                        {
                            return;
                        }

                        _messageList.ShowProgressBar = false;
                        _messageList.HideOKButton = false;
                        if (_messageList.SuccessCount > 0)
                        {
                            _messageList.HeaderText = UIText.Get("RebootDevicesNowQuestion");
                            _messageList.Buttons = MessageBoxButton.YesNo;
                            _messageList.Image = MessageBoxImage.Question;
                        }
                        else
                        {
                            _messageList.HeaderText = string.Format(UIText.Get("SavingSettingsFailedAll"), _messageList.TotalCount);
                            _messageList.PreText = "";
                            _messageList.Buttons = MessageBoxButton.OK;
                            _messageList.Image = MessageBoxImage.Error;
                        }
                    };

                    MiscUtils.DoAfterMilliseconds(delay, a);
                }
            },
            System.Threading.ThreadPriority.BelowNormal);
        }
        #endregion

        #region handlers
        /// <summary>
        /// Swallows any '.' typed into a box that uses this handler.
        /// </summary>
        void on_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text == ".")
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Detaches TextChanged when a box loses focus, so programmatic text changes do not trigger
        /// change checks.
        /// </summary>
        void on_EditBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender is EditBox)
            {
                (sender as EditBox).TextChanged -= on_EditBoxTextChanged;
            }
        }

        /// <summary>
        /// Attaches TextChanged while a box has focus, so only user typing runs handleChanges; the
        /// removal first stops the handler being attached twice.
        /// </summary>
        void on_EditBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender is EditBox)
            {
                (sender as EditBox).TextChanged -= on_EditBoxTextChanged;
                (sender as EditBox).TextChanged += on_EditBoxTextChanged;
            }
        }

        void on_EditBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            handleChanges();
        }

        /// <summary>
        /// Switching between DHCP and static addressing clears or restores the address fields.
        /// Choosing static loads the common address values and switches DNS to fixed default
        /// servers; choosing DHCP empties both and switches DNS to DHCP. The static address box is
        /// enabled only for a single device.
        /// </summary>
        void on_UseDHCPCheckedChanged(object sender, RoutedEventArgs e)
        {
            bool enable = xUseStaticIP.IsChecked == true;
            Misc.Enable(xSubnetMask, enable);
            Misc.Enable(xDefaultRouter, enable);

            Misc.Enable(xPrimaryDns, enable);
            Misc.Enable(xSecondaryDns, enable);
            Misc.Enable(xStaticIPAddress, enable && _modifiableSettings.Count == 1);

            if (!enable)
            {
                xStaticIPAddress.Address = "";
                xSubnetMask.Address = "";
                xDefaultRouter.Address = "";

                // _forced stops the DNS checkbox and address box handlers from reacting to these
                // programmatic changes; handleChanges runs once at the end instead.
                _forced = true;

                xUseDhcpForDns.IsChecked = true;
                xPrimaryDns.Address = "";
                xSecondaryDns.Address = "";

                _forced = false;
            }
            else
            {
                xStaticIPAddress.Address = _commonValues.IPAddress;
                xSubnetMask.Address = _commonValues.SubnetMask;
                xDefaultRouter.Address = _commonValues.DefaultRouter;

                _forced = true;

                xUseDhcpForDns.IsChecked = false;
                xPrimaryDns.Address = "8.8.8.8";
                xSecondaryDns.Address = "8.8.4.4";

                _forced = false;
            }

            handleChanges();
        }

        /// <summary>
        /// Ignored while _forced is set by the address mode handler. Unchecking fills in fixed
        /// default DNS servers; checking clears them.
        /// </summary>
        void on_UseDhcpForDnsCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (_forced)
            {
                return;
            }

            bool enable = xUseDhcpForDns.IsChecked == false;

            Misc.Enable(xPrimaryDns, enable);
            Misc.Enable(xSecondaryDns, enable);

            if (enable)
            {
                xPrimaryDns.Address = "8.8.8.8";
                xSecondaryDns.Address = "8.8.4.4";
            }
            else
            {
                xPrimaryDns.Address = "";
                xSecondaryDns.Address = "";
            }

            handleChanges();
        }

        /// <summary>
        /// The HTTPS checkbox has three states: indeterminate clears and disables the web port,
        /// checked shows the common HTTPS port, and unchecked shows the common HTTP port.
        /// </summary>
        void on_EnableHttpsCheckedChanged(object sender, RoutedEventArgs e)
        {
            bool enable = xEnableHttps.IsChecked != null;
            Misc.Enable(xWebPort, enable);

            if (!enable)
            {
                xWebPort.Text = "";
            }
            else
            {
                if (xEnableHttps.IsChecked == true)
                {
                    xWebPort.Text = _commonValues.HttpsPort;
                }
                else
                {
                    xWebPort.Text = _commonValues.HttpPort;
                }
            }

            handleChanges();
        }

        void on_AuthenticationChanged(object sender, RoutedEventArgs e)
        {
            handleChanges();
        }

        /// <summary>
        /// Validates, then offers the edits to each device. ApplyChanges returning false means
        /// nothing is saved for that device and its settings are reloaded. Devices that accepted
        /// the edits are saved in parallel while the progress dialog is shown.
        /// </summary>
        protected override void on_Apply(object sender, RoutedEventArgs e)
        {
            if (!validateChanges())
            {
                return;
            }

            _settingsToApply.Clear();

            foreach (var settings in _modifiableSettings)
            {
                if (settings.ApplyChanges(_currentValues))
                {
                    _settingsToApply.Add(settings);
                }
                else
                {
                    settings.GetSettings();
                }
            }

            if (_settingsToApply.Count == 0)
            {
                return;
            }

            _messageList = new MessageList();
            _messageList.TotalCount = _settingsToApply.Count;
            _messageList.HeaderText = string.Format(UIText.Get("SavingSettingsCompletedReport"), 
                                                    _messageList.ProcessedCount, _messageList.TotalCount);

            _messageList.ShowProgressBar = true;
            _messageList.HideOKButton = true;

            CyvitixMessageBox.Show(_messageList, UIText.Get("SavingDeviceSettings"), false);
            // The handler is removed before adding it so repeated applies do not subscribe it
            // twice.
            MessageBoxLauncher.EventMessageWindowClosed -= on_EventMessageWindowClosed;
            MessageBoxLauncher.EventMessageWindowClosed += on_EventMessageWindowClosed;

            foreach (var settings in _settingsToApply)
            {
                saveCameraSettings(settings);
            }
        }

        /// <summary>
        /// Reacts only to this panel's own progress dialog. Cancel detaches the save callbacks by
        /// dropping _messageList. Yes reboots each device that saved without failure; any other
        /// answer, or a failed save, reloads that device's settings.
        /// </summary>
        void on_EventMessageWindowClosed(MessageList messageList, MessageBoxResult result)
        {
            if (messageList != _messageList)
            {
                return;
            }

            MessageBoxLauncher.EventMessageWindowClosed -= on_EventMessageWindowClosed;

            if (result == MessageBoxResult.Cancel)
            {
                _messageList = null;
            }

            foreach (var settings in _settingsToApply)
            {
                if (settings.SaveFailed || result != MessageBoxResult.Yes)
                {
                    settings.GetSettings();
                }
                else
                {
                    UIHttp.RebootCamera(settings.Camera, false);
                }
            }

            _settingsToApply.Clear();
        }

        /// <summary>
        /// Data that is not network settings, or belongs to a device outside this panel, is
        /// ignored. Bursts of change events are collapsed into one recalculation and refresh
        /// through a 100 ms throttle keyed by name.
        /// </summary>
        void on_SettingsChanged(MaintenancePageData data, string propertyName)
        {
            MaintenanceBasicNetworkSettings settings = data as MaintenanceBasicNetworkSettings;
            if (_modifiableSettings.Contains(settings))
            {
                // start a throttled method to handle common changes caused by many settings changed events
                MiscUtils.DoRarely(100, "UpdateModifiableNetworkSettings", () => 
                {
                    calculateCommonSettings();
                    applyCommonSettings();
                }, false);
            }
        }

        /// <summary>
        /// Set while a handler changes controls itself, so dependent handlers skip their own change
        /// checks.
        /// </summary>
        bool _forced = false;
        /// <summary>
        /// Skipped while _forced is set, and for hidden boxes or a null sender; otherwise an
        /// address edit reruns the change check.
        /// </summary>
        void on_IPAddressBoxTextChanged(IPAddressBox sender)
        {
            if (_forced || sender == null || !sender.IsVisible)
            {
                return;
            }

            handleChanges();
        }
        #endregion
    }
}
