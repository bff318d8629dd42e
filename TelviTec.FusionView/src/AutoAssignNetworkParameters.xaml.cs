/*
 * Lets the user enter a starting IP address, subnet mask, default router and starting port
 * numbers, and derives consecutive addresses and ports for each device in the list given to the
 * constructor. Edits to the start fields recompute the end values at once and colour the end
 * labels, and setError keeps the OK button disabled while any end label shows an error. On OK the
 * entries are captured, the devices are reordered so that those already holding one of the planned
 * addresses keep it, and validation runs in order: addresses, then port range overlaps, then
 * duplicate ports on one device. Each device is then handed to its own worker thread, and the
 * shared MessageList counts the results until all are processed; closing that window closes this
 * dialog.
 */
using System;
// ReSharper disable SuggestUseVarKeywordEvident
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView
{
    /// <summary>
    /// Interaction logic for AutoAssignNetworkParameters.xaml
    /// </summary>
    public partial class AutoAssignNetworkParameters
    {
        /// <summary>
        /// Upper bound for any port. Start values above it are clamped, and a computed end port
        /// above it is reported as an error.
        /// </summary>
        private const int MAX_PORT_VALUE = 65535;

        //-----------------------------------------------------------------
        public AutoAssignNetworkParameters(List<MaintenanceBasicNetworkSettings> settingsList)
        {
            // Every later step indexes lists by device position, so at least one device is
            // required.
            if (settingsList == null || settingsList.Count == 0)
            {
                throw new CyvitixException("Incorrect device list");
            }

            _settingsList = settingsList;

            // One PortValues holder is made for each PortTypes member except eMaxValue.
            // validatePortRangeConflicts and validateDevicePortsConflicts index this map with
            // every value from 0 up to eMaxValue, so a new port type needs an entry here.
            _portTypesToValuesMap[PortTypes.eControlPort] = new PortValues(UIText.Get("ControlPort"));
            _portTypesToValuesMap[PortTypes.eWebPort] = new PortValues(UIText.Get("WebPort"));
            _portTypesToValuesMap[PortTypes.eRtspPort] = new PortValues(UIText.Get("RtspPort"));
            _portTypesToValuesMap[PortTypes.eAudioPort] = new PortValues(UIText.Get("AudioOutputPort"));

            InitializeComponent();

            // Camera IDs are added only once. MAC addresses are upper-cased so validateIpAddress
            // can compare them with the MAC returned by CallARPtoFindMac. The control and audio
            // rows are given a height of 32 as soon as any one device uses that port.
            foreach(var settings in _settingsList)
            {
                if(!_deviceIDs.Contains(settings.Camera.ID))
                {
                    _deviceIDs.Add(settings.Camera.ID);
                }
                _deviceMacAddresses.Add(settings.Camera.MacAddress.ToUpper());
                if(settings.Camera.UsesControlPort)
                {
                    xControlPortRow.Height = new GridLength(32);
                }
                if(settings.Camera.UsesAudioPort)
                {
                    xAudioPortRow.Height = new GridLength(32);
                }
            }

            // Each start box carries its end label in Tag. on_PortTextChanged reads the Tag to
            // find which label shows the result or the error.
            xControlPortStart.Tag = xControlPortEnd;
            xWebPortStart.Tag = xWebPortEnd;
            xRtspPortStart.Tag = xRtspPortEnd;
            xAudioPortStart.Tag = xAudioPortEnd;

            // A change to the start address, mask or router all recompute the same end address,
            // because the router and mask checks are part of that calculation.
            xIpStart.EventAnythingChanged += on_IpEndChanged;
            xSubnetMask.EventAnythingChanged += on_IpEndChanged;
            xDefaultRouter.EventAnythingChanged += on_IpEndChanged;

            // Only EditBox children of xStartingValues are wired, so the port start boxes
            // recompute their ranges on every keystroke.
            foreach(FrameworkElement childElement in xStartingValues.Children)
            {
                if(childElement is EditBox)
                {
                    (childElement as EditBox).TextChanged += on_PortTextChanged;
                }
            }

            // setError scans these labels to decide whether OK may be enabled, so any new label
            // that can show an error must be added here.
            _endValueTexts = new TextBlock[] {xIpEnd, xSubnetMaskError, xDefaultRouterError,
                                              xControlPortEnd, xWebPortEnd, xRtspPortEnd, xAudioPortEnd};
        }

        //-----------------------------------------------------------------
        private void setError(TextBlock textBlock, string errorKey)
        {
            // An empty key clears this label. OK is enabled again only if no label in
            // _endValueTexts still has text drawn with _errorBrush.
            if (string.IsNullOrEmpty(errorKey))
            {
                textBlock.Text = "";
                textBlock.Foreground = _okBrush;

                foreach (TextBlock tb in _endValueTexts)
                {
                    // A label counts as an error only when it is non-empty and its Foreground is
                    // the _errorBrush instance itself. Ordinary end values are drawn with _okBrush
                    // and do not block OK.
                    if (!(string.IsNullOrEmpty(tb.Text) || (tb.Foreground != _errorBrush)))
                    {
                        UISupport.Misc.Enable(xOK, false);
                        return;
                    }
                }
                UISupport.Misc.Enable(xOK, true);
            }
            else
            {
                // Setting any error always disables OK, whatever the other labels show.
                textBlock.Text = UIText.Get(errorKey);
                textBlock.Foreground = _errorBrush;
                UISupport.Misc.Enable(xOK, false);
            }
        }

        //-----------------------------------------------------------------
        private void calulateEndIpAddress()
        {
            // The list is cleared and the end label reset first, so a failed check leaves no
            // addresses from an earlier edit.
            _ipAddressesToBeAssigned.Clear();

            setError(xIpEnd, "");

            if (!validateStartIpAddress()) return;

            string ipAddressStart = xIpStart.Address;
            // RipTail is given ipAddressStart by ref. The piece it returns is parsed as the
            // starting number, and whatever is left in ipAddressStart is used as the prefix for
            // every generated address.
            string firstOctet = Util.RipTail(ref ipAddressStart, ".");
            int firstOctetValue;
            if (!MiscUtils.ConvertTextToInt32(firstOctet, out firstOctetValue))
            {
                setError(xIpEnd, UIText.Get("InvalidIPAddress"));
                return;
            }

            // One address per device, each with the number raised by one. For example, a starting
            // number of 10 with three devices gives the numbers 10, 11 and 12.
            for (int i = 0; i < _settingsList.Count ; i++)
            {
                string ipAddress = ipAddressStart + "." + (firstOctetValue + i);
                _ipAddressesToBeAssigned.Add(ipAddress);
            }

            // With the same example, 10 + 3 - 1 = 12, which is within 254, so 12 is shown as the
            // end. A start of 253 with three devices gives 255 and the range error.
            int lastOctetValue = firstOctetValue + _settingsList.Count - 1;
            if (lastOctetValue > 254)
            {
                setError(xIpEnd, UIText.Get("OutOfRange"));
                return;
            }

            ipAddressStart = ipAddressStart + "." + lastOctetValue;
            xIpEnd.Text = ipAddressStart;
        }

        //-----------------------------------------------------------------
        private bool validateStartIpAddress()
        {
            // An empty start address fails without any message. Only text that is not empty and
            // not a valid address is marked as invalid.
            if (! UIHttp.IsValidIpAddress(xIpStart.Address))
            {
                if (xIpStart.Address != "")
                {
                    setError(xIpEnd, UIText.Get("InvalidIPAddress"));
                }
                return false;
            }

            // The split limit of 4 keeps any further dots inside the fourth element instead of
            // creating extra elements.
            String[] octets = xIpStart.Address.Split(new char[] {'.'}, 4);
            if (octets.Length != 4)
            {
                Logger.Fail("Valid IP Address {0} doesn't contain 4 octets");
                setError(xIpEnd, UIText.Get("InvalidIPAddress"));
                return false;
            }

            int lastOctet;
            MiscUtils.ConvertTextToInt32(octets[3], out lastOctet);
            // The fourth octet of the start may not be 0, 1 or 255.
            if ((lastOctet == 0)|| (lastOctet == 1) || (lastOctet == 255))
            {
                setError(xIpEnd, UIText.Get("InvalidIPAddress"));
                return false;
            }

            // The router and the mask are both checked even when one of them fails, so each of
            // their labels is updated. A valid value is echoed in its label in the normal colour.
            bool valid = true;

            if (!UIHttp.IsValidIpAddress(xDefaultRouter.Address))
            {
                valid = false;
                setError(xDefaultRouterError, UIText.Get("Invalid"));
                if (UIHttp.IsValidIpAddress(xIpStart.Address))
                {
                    setError(xIpEnd, UIText.Get("InvalidDefaultRouter"));
                }
            }
            else
            {
                setError(xDefaultRouterError, "");
                xDefaultRouterError.Text = xDefaultRouter.Address;
            }

            if (!UIHttp.IsValidSubnetMask(xSubnetMask.Address))
            {
                valid = false;
                setError(xSubnetMaskError, UIText.Get("Invalid"));
                if (UIHttp.IsValidIpAddress(xIpStart.Address))
                {
                    setError(xIpEnd, UIText.Get("InvalidSubnetMask"));
                }
            }
            else
            {
                setError(xSubnetMaskError, "");
                xSubnetMaskError.Text = xSubnetMask.Address;
            }

            // The subnet check runs only when the router and mask are both valid, so its error
            // does not replace theirs.
            if (valid && !isAddressMatchingRouterAndSubnet(xIpStart.Address))
            {
                setError(xIpEnd, UIText.Get("NotFitRouter"));
                valid = false;
            }

            return valid;
        }

        //-----------------------------------------------------------------
        private bool isAddressMatchingRouterAndSubnet(string ipAddress)
        {
            // Without a valid router there is nothing to compare with, so the address is accepted
            // here; validateStartIpAddress reports the router error on its own.
            if (!UIHttp.IsValidIpAddress(xDefaultRouter.Address))
            {
                return true;
            }

            if (!UIHttp.IsValidIpAddress(ipAddress))
                return false;

            // A class C mask is used when the entered mask is not valid.
            string defaultSubnetMask = "255.255.255.0";
            if (UIHttp.IsValidSubnetMask(xSubnetMask.Address))
            {
                defaultSubnetMask = xSubnetMask.Address;
            }

            return UIHttp.AreIpAddressesOnTheSameNetwork(ipAddress, xDefaultRouter.Address, defaultSubnetMask);
        }

        //-----------------------------------------------------------------
        private bool validate()
        {
            // The checks run in this order and stop at the first failure, so the user sees one
            // message at a time.
            if (!validateIpAddress())
            {
                return false;
            }

            if (!validatePortRangeConflicts())
            {
                return false;
            }

            return validateDevicePortsConflicts();
        }

        //-----------------------------------------------------------------
        private bool validateIpAddress()
        {
            // All address checks are skipped when no start address was entered, so the user can
            // change ports alone.
            if (xIpStart.Address != "")
            {
                if (xSubnetMask.Address == "")
                {
                    CyvitixMessageBox.ShowError("ErrSubnetMaskRequired");
                    xSubnetMask.Focus();
                    return false;
                }

                if (!UIHttp.IsValidSubnetMask(xSubnetMask.Address))
                {
                    CyvitixMessageBox.ShowError("ErrInvalidSubnetMask");
                    return false;
                }

                if (xDefaultRouter.Address == "")
                {
                    CyvitixMessageBox.ShowError("ErrDefaultRouterRequired");
                    xDefaultRouter.Focus();
                    return false;
                }

                if (!UIHttp.IsValidIpAddress(xDefaultRouter.Address))
                {
                    CyvitixMessageBox.ShowError("ErrInvalidDefaultRouter");
                    return false;
                }

                if (!UIHttp.AreIpAddressesOnTheSameNetwork(xIpStart.Address, xDefaultRouter.Address, xSubnetMask.Address))
                {
                    CyvitixMessageBox.ShowError("ErrNotSameNetworkDefaultRouter");
                    return false;
                }

                // Each planned address is checked with ARP. A reply from a MAC that is not one of
                // the devices in this dialog means another machine holds that address. The MAC
                // prefix only selects which message key is shown.
                foreach(var ipAddress in _ipAddressesToBeAssigned)
                {
                    var mac = UIHttp.CallARPtoFindMac(ipAddress);
                    if(mac != "" && !_deviceMacAddresses.Contains(mac))
                    {
                        var messageKey = "ErrIpAddressConflictWithSomeDevice";
                        if(mac.StartsWith("001F92"))
                        {
                            messageKey="ErrorIpAddressConflictWithICVR";
                        }
                        CyvitixMessageBox.ShowError(messageKey, mac);
                        return false;
                    }
                }

                //Some duplication with UIPageUpdateAllDevices - can refactor if statement below ever changes
                uint startingIpAddress = UIHttp.IpAddressToBinary(_startingInfo.IpAddress);
                // _startingInfo must already be set by initStartingInfo, which on_OK calls before
                // validate. Addresses are compared as numbers from IpAddressToBinary, for example
                // a start of .10 with three devices covers .10 through .12.
                uint endingIpAddress = startingIpAddress + (uint)(_settingsList.Count - 1);

                // Known cameras that are not channels and are not in this dialog, but whose
                // address falls in the range, trigger a question. Only a Yes answer lets
                // validation go on.
                foreach (var camera in DataManager.GetInstance().AllCameras)
                {
                    if (!camera.IsChannel)
                    {
                        uint cameraIpAddress = UIHttp.IpAddressToBinary(camera.IPAddress);
                        if (cameraIpAddress >= startingIpAddress && cameraIpAddress <= endingIpAddress && !_deviceIDs.Contains(camera.ID))
                        {
                            string text = UIText.Format("IpAddressMayConflictWithICVR", camera.IPAddress, camera.MacAddress);
                            if (CyvitixMessageBox.ShowQuestionText(text) != MessageBoxResult.Yes)
                            {
                                _log.WriteVerbose("User refused to use potentially conflicted IP. Validation failed");
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        //-----------------------------------------------------------------
        private bool validatePortRangeConflicts()
        {
            // Each pair of port types is compared once, with j above i. For example, control ports
            // {80, 81, 82} and web ports {81, 82, 83} share 81, so the overlap error names both. A
            // type whose start was left empty has an empty list and never conflicts.
            for(int i = 0; i < (int)PortTypes.eMaxValue; i++)
            {
                var valuesHolder = _portTypesToValuesMap[(PortTypes)i];
                for(int j = i + 1; j < (int)PortTypes.eMaxValue; j++)
                {
                    var valuesHolderToCheck = _portTypesToValuesMap[(PortTypes)j];

                    foreach(int value in valuesHolderToCheck.Values)
                    {
                        if(valuesHolder.Values.Contains(value))
                        {
                            string error = UIText.Format("ErrPortRangesOverlap", valuesHolder.PortName, valuesHolderToCheck.PortName);
                            CyvitixMessageBox.ShowErrorText(error);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        //-----------------------------------------------------------------
        private bool validateDevicePortsConflicts()
        {
            //The smallest number of device port from the first i values is at the same index as in _portTypesToValuesMap
            string[] minPortValues = new string[] {_startingInfo.ControlPort,
                                                   _startingInfo.WebPort,
                                                   _startingInfo.RtspPort,
                                                   _startingInfo.AudioPort};

            //eg:
            //_sortedSettings[0].WebPort = 80 -> _portTypesToValuesMap.WebPort = {80, 81, 82}
            //_sortedSettings[0].ControlPort = 80 -> for _portTypesToValuesMap.ControlPort = {85, 86}
            //    there is a conflict because 80 is from the range of _portTypesToValuesMap.WebPort
            for (int sortedSettingsIndex = 0; sortedSettingsIndex < _sortedSettings.Count; sortedSettingsIndex++ )
            {
                // The ports compared here are the values the cloned settings hold, in the same
                // Control, Web, Rtsp, Audio order as minPortValues and PortTypes.
                var settings = _sortedSettings[sortedSettingsIndex];
                string[] currentDevicePorts = new string[] {settings.ControlPort, settings.WebPort,
                                                            settings.RtspPort, settings.AudioPort};

                //i - index of the port (i == (int)PortTypes)
                for(int i = 0; i < currentDevicePorts.Length; i ++)
                {
                    // A port type is skipped when its start field was left empty, since that port
                    // will not change, or when the device does not use it. Only later types are
                    // compared with it, so each pair is checked once.
                    if (minPortValues[i] == "" || !isPortUsedOnDevice(currentDevicePorts[i])) continue;
                    for(int j = i + 1; j < currentDevicePorts.Length; j++)
                    {
                        // Equal strings on one device stop validation with a message naming both
                        // port types and the device.
                        if(currentDevicePorts[i] == currentDevicePorts[j])
                        {
                            var portName = _portTypesToValuesMap[(PortTypes)i].PortName;
                            var portNameToCheck = _portTypesToValuesMap[(PortTypes)j].PortName;
                            CyvitixMessageBox.ShowErrorText(UIText.Format("YouCannotUseSamePortForDevice", portName, portNameToCheck, settings.DeviceName));
                            return false;
                        }
                    }
                }

            }
            return true;
        }

        //-----------------------------------------------------------------
        private bool isPortUsedOnDevice(string portString)
        {
            // An empty string or "-" in a port field means the device has no such port.
            return !(string.IsNullOrEmpty(portString) || portString == "-");
        }

        //-----------------------------------------------------------------
        private void sortSettings()
        {
            //Deep copy of the settings
            _sortedSettings.Clear();
            // Clones are reordered and later changed, so _settingsList still holds the objects
            // passed to the constructor. assignParametersToDevice refreshes those and compares
            // them with the clones.
            foreach(var settings in _settingsList)
            {
                _sortedSettings.Add(settings.Clone());
            }

            //This dictionary will hold <intex from _ipAddressesToBeAssigned, reference to corresponding device>
            //Eg, SortIpAddressesToBeAssigned = {"192.168.0.11","192.168.0.10","192.168.0.12"}, _sortedSettings = {sp(1),sp(2),sp(3)}
            //  then _ipAddressesToBeAssigned.IndexOf(_sortedSettings[0].IPAddress) = 1, _ipAddressesToBeAssigned.IndexOf(_sortedSettings[1].IPAddress) = 0, etc.
            //In the end, _sortedSettings[x] should contain: {sp(2), sp(1), sp(3)}
            var addressesMapToSettings = new Dictionary<int, MaintenanceBasicNetworkSettings>();

            //Existing IP addresses will most likely expand (or miminaly remove addresses off the "bottom")
            //We'll get the largest effect with a temporary change by placing devices with existing IP addresses at the "beginning" of the array
            for(int i = _sortedSettings.Count - 1; i >= 0; i--)
            {
                // The walk runs backwards, so removing an item never shifts an item that has not
                // been visited yet.
                var settings = _sortedSettings[i];
                // Example: planned {.10, .11, .12} and devices A(.11), B(other), C(.10). C goes to
                // key 0 and A to key 1, leaving {B}. The loop below inserts C at 0 and A at 1,
                // giving {C, A, B}, so C keeps .10, A keeps .11 and B gets .12.
                if(_ipAddressesToBeAssigned.Contains(settings.IPAddress))
                {
                    addressesMapToSettings[_ipAddressesToBeAssigned.IndexOf(settings.IPAddress)] = settings;
                    _sortedSettings.Remove(settings);
                }
            }

            //Place the rest of the devices in _ipAddressToBeAssigned that need IP address changes
            for(int i = 0; i < _settingsList.Count; i++)
            {
                // Once every mapped device has been inserted back, the rest of the order is final.
                if(addressesMapToSettings.Count == 0) return;
                if(addressesMapToSettings.ContainsKey(i))
                {
                    var settings = addressesMapToSettings[i];
                    _sortedSettings.Insert(i, settings);
                    addressesMapToSettings.Remove(i);
                }
            }
        }

        //-----------------------------------------------------------------
        private void initStartingInfo()
        {
            // A snapshot of the entered text, read by on_OK to detect an empty form and by the
            // validation methods.
            _startingInfo = new StartingInfo();
            _startingInfo.SubnetMask  = xSubnetMask.Address;
            _startingInfo.DefaultRouter = xDefaultRouter.Address;
            _startingInfo.IpAddress = xIpStart.Address;
            _startingInfo.ControlPort = xControlPortStart.Text;
            _startingInfo.RtspPort = xRtspPortStart.Text;
            _startingInfo.WebPort = xWebPortStart.Text;
            _startingInfo.AudioPort = xAudioPortStart.Text;
        }

        //-----------------------------------------------------------------
        private int convertTextToPort(string text)
        {
            // The value comes only from what ConvertTextToInt32 writes to result. Its success flag
            // is not checked.
            int result;
            MiscUtils.ConvertTextToInt32(text, out result);
            return result;
        }

        //-----------------------------------------------------------------
        /// <summary>
        /// This function takes ip address and subnet mask and applies them to device settings.
        /// Order of the devices isn't guaranteed because MaintenanceBasicNetworkSettings have all of the device settings,
        /// not just ones being changed.
        /// _ipAddressToBeAssigned contains the correct ip addresses in their correct indextes
        /// </summary>
        private void applyChangesToDeviceSetting(MaintenanceBasicNetworkSettings settings, int deviceIndex, string subnetMask, string defaultRouter)
        {
            // deviceIndex is the device's position in _sortedSettings. It indexes the address list
            // and each port list, which hold one entry per device in the same order. Empty lists
            // mean the user left that field blank, so the current value is kept.
            if(_ipAddressesToBeAssigned.Count > 0)
            {
                // Addresses are always applied as static, using the localized YES text.
                settings.UseStaticIP = YES;
                settings.IPAddress = _ipAddressesToBeAssigned[deviceIndex];
                settings.SubnetMask = subnetMask;
                settings.DefaultRouter = defaultRouter;
            }

            if (_portTypesToValuesMap[PortTypes.eWebPort].Values.Count > 0)
                settings.WebPort = _portTypesToValuesMap[PortTypes.eWebPort].Values[deviceIndex].ToString();

            if (_portTypesToValuesMap[PortTypes.eRtspPort].Values.Count > 0)
                settings.RtspPort = _portTypesToValuesMap[PortTypes.eRtspPort].Values[deviceIndex].ToString();

            // Control and audio ports are written only to cameras that use them.
            if(settings.Camera.UsesControlPort && _portTypesToValuesMap[PortTypes.eControlPort].Values.Count > 0)
                settings.ControlPort = _portTypesToValuesMap[PortTypes.eControlPort].Values[deviceIndex].ToString();

            if (settings.Camera.UsesAudioPort && _portTypesToValuesMap[PortTypes.eAudioPort].Values.Count > 0)
                settings.AudioPort = _portTypesToValuesMap[PortTypes.eAudioPort].Values[deviceIndex].ToString();
        }

        //-----------------------------------------------------------------
        private void handleFailure(MaintenanceBasicNetworkSettings settings, Exception ex)
        {
            // Marks the device and updates the header. The wording depends on whether any device
            // has already succeeded.
            settings.SaveFailed = true;
            _messageList.FailureCount++;
            if (_messageList.SuccessCount > 0)
            {
                _messageList.HeaderText = string.Format(TelviTec.FusionView.Resources.UIText.Get("SavingSettingsCompletedSucceededFailedReport"),
                    _messageList.ProcessedCount, _messageList.TotalCount, _messageList.SuccessCount, _messageList.FailureCount);
            }
            else
            {
                _messageList.HeaderText = string.Format(TelviTec.FusionView.Resources.UIText.Get("SavingSettingsCompletedFailedReport"),
                    _messageList.ProcessedCount, _messageList.TotalCount, _messageList.FailureCount);
            }

            _messageList.PreText = TelviTec.FusionView.Resources.UIText.Get("SavingSettingsFailedSome");
            // One line per failed device with its name, MAC, address and the exception text.
            _messageList.AddMessage(settings.Camera.Name, settings.Camera.MacAddress, settings.IPAddress, ex.Message);
        }

        //-----------------------------------------------------------------
        private void checkForCompletion()
        {
            // Only the callback that brings ProcessedCount up to TotalCount goes past this line
            // and writes the final summary.
            if (_messageList.ProcessedCount != _messageList.TotalCount) return;

            if (_messageList.FailureCount > 0)
            {
                _messageList.HeaderText = string.Format(TelviTec.FusionView.Resources.UIText.Get("SavingSettingsCompletedSucceededFailedReport"),
                        _messageList.ProcessedCount, _messageList.TotalCount, _messageList.SuccessCount, _messageList.FailureCount);
            }
            else
            {
                _messageList.HeaderText = string.Format(TelviTec.FusionView.Resources.UIText.Get("SavingSettingsCompletedSucceededReport"),
                    _messageList.ProcessedCount, _messageList.TotalCount, _messageList.SuccessCount);
            }

            _log.WriteVerbose("AutoAssignNetworkParameters: AutoAssign completed");

            // After the delay the progress bar is hidden and the OK button shown. Closing the
            // window then raises on_EventMessageWindowClosed, which closes this dialog.
            const Int32 delay = 500;
            MiscUtils.DoAfterMilliseconds(delay, () =>
            {
                _messageList.ShowProgressBar = false;
                _messageList.HideOKButton = false;
            });
        }

        //-----------------------------------------------------------------
        private void assignParametersToDevice(MaintenanceBasicNetworkSettings settings, int deviceIndex, string subnetMask, string defaultRouter)
        {
            // Set on the worker thread and read in the completion callback, which reboots the
            // camera only if changes were saved.
            bool rebootRequired = false;

            // The first delegate runs on the worker thread. The second receives the exception, or
            // null on success, and reports it into the shared _messageList.
            MiscUtils.DoThread("AutoAssignSettings_" + settings.Camera.MacAddress, 3000000,
                () => // starting thread
                {
                    // A device with CanModify other than YES returns at once and is still counted
                    // as a success, with no reboot.
                    if (settings.CanModify != YES)
                        return;
 
                    // Each original in _settingsList is refreshed, and the targets are applied to
                    // the clone each time round. Only the original with the same camera ID is
                    // compared with the clone.
                    foreach (MaintenanceBasicNetworkSettings tmpSettings in _settingsList)
                    {
                        tmpSettings.RefreshSettings();
                        applyChangesToDeviceSetting(settings, deviceIndex, subnetMask, defaultRouter);

                        // compare ports
                        if (tmpSettings.Camera.ID != settings.Camera.ID)
                            continue;

                        // If neither the address nor the web port changes, there is nothing to
                        // probe.
                        if (tmpSettings.IPAddress == settings.IPAddress && tmpSettings.WebPort == settings.WebPort)
                            break;

                        _log.WriteVerbose("AutoAssignNetworkParameters: {0}: IP or WebPort will change from {1}:{2} to {3}:{4}. Validating they are not used", settings.DeviceID, tmpSettings.IPAddress, tmpSettings.WebPort, settings.IPAddress, settings.WebPort);

                        // device webserver will change for this camera - check that there is no conflict
                        if (UIHttp.TryConnect (settings.IPAddress, convertTextToPort (settings.WebPort)))
                            throw new CyvitixException ("ErrIpPortAlreadyInUse", settings.IPAddress,settings.WebPort);
                        else
                            break;
                    }

                    _log.WriteVerbose("AutoAssignNetworkParameters: Calling ApplyChanges for {0}", settings.DeviceID);
                    // SaveChanges and the reboot flag follow only when ApplyChangesIfNeeded
                    // returns true, so devices whose values did not change are not rebooted.
                    bool isChanged = settings.ApplyChangesIfNeeded();
                    if (isChanged)
                    {
                        settings.SaveChanges();

                        _log.WriteVerbose("AutoAssignNetworkParameters: reboot for {0} required", settings.DeviceID);
                        rebootRequired = true;
                    }
                },
                (ex) =>
                {
                    // _messageList is null only before OK creates it, and then there is no report
                    // to update.
                    if (_messageList == null)
                        return;

                    if (ex != null)
                    {
                        handleFailure(settings, ex);
                    }
                    else
                    {
                        _messageList.SuccessCount++;
                        if (rebootRequired)
                        {
                            UIHttp.RebootCamera(settings.Camera, false);
                        }
                    }

                    checkForCompletion();
                },
                ThreadPriority.BelowNormal);

        }

        //-----------------------------------------------------------------
        private void on_ContentRendered(object sender, EventArgs e)
        {
            // Fixes the layout root at its rendered height, so adding the device names below does
            // not make it taller.
            LayoutRoot.Height = LayoutRoot.ActualHeight;

            foreach (MaintenanceBasicNetworkSettings settings in _settingsList)
            {
                xDeviceList.Items.Add(settings.DeviceName);
            }
        }

        //-----------------------------------------------------------------
        private void on_PortTextChanged(object sender, TextChangedEventArgs e)
        {
            // Finds which port type was edited by comparing the sender with the four start boxes.
            EditBox controlPortTextBox = sender as EditBox;
            if (controlPortTextBox == null) return;

            PortTypes portType = PortTypes.eMaxValue;

            //Control port
            if (controlPortTextBox == xControlPortStart)
            {
                portType = PortTypes.eControlPort;
            }
            //Web port
            else if(controlPortTextBox == xWebPortStart)
            {
                portType = PortTypes.eWebPort;
            }
            //Rtsp port
            else if (controlPortTextBox == xRtspPortStart)
            {
                portType = PortTypes.eRtspPort;
            }
            //Audio port
            else if (controlPortTextBox == xAudioPortStart)
            {
                portType = PortTypes.eAudioPort;
            }

            TextBlock controlPortEndTextBlock = controlPortTextBox.Tag as TextBlock;
            if (controlPortEndTextBlock == null) return;

            // The old error is cleared first, so an edit that fixes an error enables OK again
            // through setError.
            setError(controlPortEndTextBlock, "");
            // The list is rebuilt on every edit. An empty or unparsable entry leaves it empty.
            _portTypesToValuesMap[portType].Values.Clear();
            int texboxValue;
            if (MiscUtils.ConvertTextToInt32(controlPortTextBox.Text, out texboxValue))
            {
                // Values above the limit are replaced with 65535 in the box itself.
                if (texboxValue > MAX_PORT_VALUE)
                {
                    texboxValue = MAX_PORT_VALUE;
                    controlPortTextBox.Text = texboxValue.ToString();
                }

                int endPortValue = 0;
                int step = 1;

                //If the user entered an odd number for audio, we would be using the wrong value with the current device
                if (controlPortTextBox == xAudioPortStart)
                {
                    // Audio ports go up in steps of 2 and the start must be even, for example 5000
                    // with three devices gives 5000, 5002 and 5004. An odd start returns with the
                    // list left empty.
                    if (texboxValue % 2 != 0) //IS odd value
                    {
                        setError(controlPortEndTextBlock, UIText.Get("MustBeEvenNumber"));
                        return;
                    }
                    step = 2;
                }

                //get a list of port values
                for (int i = 0; i < _settingsList.Count; i++)
                {
                    // For other ports the step is 1, so a web start of 8080 with three devices
                    // gives 8080, 8081 and 8082, and 8082 is shown as the end.
                    endPortValue = texboxValue + i * step;
                    _portTypesToValuesMap[portType].Values.Add(endPortValue);
                }

                //show an error if end port is greater than 65535
                if (endPortValue > MAX_PORT_VALUE)
                {
                    setError(controlPortEndTextBlock, UIText.Get("ValueExceedsLimit"));
                    return;
                }

                controlPortEndTextBlock.Text = endPortValue.ToString();
            }
        }

        //-----------------------------------------------------------------
        private void on_IpEndChanged(IPAddressBox sender)
        {
            // Every edit of the start address, mask or router rebuilds the address list and end
            // label from scratch.
            calulateEndIpAddress();
        }

        //-----------------------------------------------------------------
        void on_Cancel(object sender, RoutedEventArgs e)
        {
            // Closes without changing any device.
            Close();
        }

        //-----------------------------------------------------------------
        void on_OK(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("AutoAssignNetworkParameters: OK clicked");

            // The form is captured before anything else. If every field is empty, the dialog
            // simply closes.
            initStartingInfo();
            if (_startingInfo.IsEmpty())
            {
                _log.WriteVerbose("on_OK: User hasn't entered anything. Closing dialog");
                this.Close();
                return;
            }

            // The reboot question comes before sorting and validation, so refusing it changes
            // nothing.
            if (CyvitixMessageBox.ShowQuestion("RebootAfterAutoAssignPrompt") != MessageBoxResult.Yes)
            {
                return;
            }

            // Sorting must run before validation, because validateDevicePortsConflicts reads
            // _sortedSettings and each worker's index refers to this order.
            sortSettings();

            if (!validate())
                return;

            // The dialog buttons stay disabled while the workers run. The dialog is closed through
            // the message window instead.
            UISupport.Misc.Enable(xButtons, false);

            _messageList = new MessageList();
            _messageList.TotalCount = _sortedSettings.Count;

            _messageList.HeaderText = UIText.Format("SavingSettingsCompletedReport", _messageList.ProcessedCount, _messageList.TotalCount);
            _messageList.ShowProgressBar = true;
            _messageList.Buttons = MessageBoxButton.OK;
            _messageList.HideOKButton = true;

            _messageList.AllowShowCancel = false;
            CyvitixMessageBox.Show(_messageList, UIText.Get("SavingDeviceSettings"), false);

            // Removing the handler before adding it keeps a single subscription even if OK is
            // reached more than once.
            MessageBoxLauncher.EventMessageWindowClosed -= on_EventMessageWindowClosed;
            MessageBoxLauncher.EventMessageWindowClosed += on_EventMessageWindowClosed;

            // One worker per device. The index i ties each device to entry i of the address and
            // port lists.
            for (int i = 0; i < _sortedSettings.Count; i++)
            {
                assignParametersToDevice(_sortedSettings[i], i, xSubnetMask.Address, xDefaultRouter.Address);
            }
        }

        //-----------------------------------------------------------------
        private void on_EventMessageWindowClosed(MessageList _messageList, MessageBoxResult result)
        {
            // The parameter name hides the field here. The handler unsubscribes itself and closes
            // the dialog once the report window is closed.
            MessageBoxLauncher.EventMessageWindowClosed -= on_EventMessageWindowClosed;
            this.Close();
        }

        /// <summary>
        /// setError compares Foreground with these instances by reference, so labels must be
        /// coloured with these exact brushes.
        /// </summary>
        private static Brush _okBrush = new SolidColorBrush(System.Windows.Media.Colors.White);
        private static Brush _errorBrush = new SolidColorBrush(System.Windows.Media.Colors.OrangeRed);


        /// <summary>
        /// The order must match the Control, Web, Rtsp, Audio arrays in
        /// validateDevicePortsConflicts. eMaxValue is the count of real types and serves as the
        /// loop bound.
        /// </summary>
        private enum PortTypes
        {
            eControlPort,
            eWebPort,
            eRtspPort,
            eAudioPort,
            eMaxValue
        }

        /// <summary>
        /// Values holds one port per device in _sortedSettings order. It is rebuilt by
        /// on_PortTextChanged and read by the validation and apply steps.
        /// </summary>
        private class PortValues
        {
            public string PortName;
            public List<int> Values = new List<int>();

            public PortValues(string portName)
            {
                this.PortName = portName;
            }
        }

        /// <summary>
        /// The form values captured when OK is clicked.
        /// </summary>
        class StartingInfo
        {
            public string SubnetMask;
            public string DefaultRouter;
            public string IpAddress;
            public string ControlPort;
            public string WebPort;
            public string RtspPort;
            public string AudioPort;

            public bool IsEmpty()
            {
                // The form counts as empty only when all seven fields are null or empty.
                if (!String.IsNullOrEmpty(SubnetMask)) return false;
                if (!String.IsNullOrEmpty(DefaultRouter)) return false;
                if (!String.IsNullOrEmpty(IpAddress)) return false;
                if (!String.IsNullOrEmpty(ControlPort)) return false;
                if (!String.IsNullOrEmpty(WebPort)) return false;
                if (!String.IsNullOrEmpty(RtspPort)) return false;
                if (!String.IsNullOrEmpty(AudioPort)) return false;
                return true;
            }
        }

        /// <summary>
        /// Localized texts, fetched once for the class. YES is compared with CanModify and written
        /// to UseStaticIP.
        /// </summary>
        static string YES = UIText.Get("Yes");
        static string NO = UIText.Get("No");

        /// <summary>
        /// Entry i is the address for device i of _sortedSettings. It is filled by
        /// calulateEndIpAddress and stays empty when no start address was entered.
        /// </summary>
        List<string> _ipAddressesToBeAssigned = new List<string>();
        //We're going to dissallow ip address from these list's values
        List<string> _deviceMacAddresses = new List<string>();

        /// <summary>
        /// Port ranges by type. All four keys are created in the constructor.
        /// </summary>
        Dictionary<PortTypes, PortValues> _portTypesToValuesMap = new Dictionary<PortTypes,PortValues>();

        /// <summary>
        /// The reordered clones that are validated and written to the devices.
        /// </summary>
        List<MaintenanceBasicNetworkSettings> _sortedSettings = new List<MaintenanceBasicNetworkSettings>();
        List<MaintenanceBasicNetworkSettings> _settingsList;
        StartingInfo _startingInfo;
        /// <summary>
        /// Unique camera IDs of this dialog's devices, used to exclude them from the conflict check
        /// against all known cameras.
        /// </summary>
        List<ServerViqID> _deviceIDs = new List<ServerViqID>();
        Logger _log = Logger.GetInstance();
        WebServiceWrapper _wsw = WebServiceWrapper.GetInstance();


        /// <summary>
        /// The end and error labels scanned by setError.
        /// </summary>
        TextBlock[] _endValueTexts;
        /// <summary>
        /// The progress and result report, created in on_OK and updated from the worker callbacks.
        /// </summary>
        MessageList _messageList;
    }
}
