namespace TelviTec.FusionView.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.Net;

	using TelviTec.FusionView.ControlLib;
	using TelviTec.FusionView.Resources;
	using TelviTec.FusionView.Utilities;

	using TelviTec.FusionView.UILogic;
	using TelviTec.FusionView.UISupport;

#pragma warning disable 1591

	public partial class CameraNetworkAdvSettings : SettingsControl
	{
		public CameraNetworkAdvSettings()
		{
			this.InitializeComponent();

			this.xEnableIPFiltering.Tag = "Network.Firewall.EnableIPFiltering";
			// Local addresses are gathered once at construction. While none are known,
			// ApplyChanges and saveIPFilters save nothing.
			this.obtainMandatoryAddresses();

			this._addrEditBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(AddrEditBox_LostKeyboardFocus);
			this._addrEditBox.EventEnterKeyPressed += this.on_addrEditBox_EventEnterKeyPressed;

			_pageName = UIText.Get("NetworkPage");
			_initialized = true;
		}

		protected override Panel ControlsRoot
		{ get { return this.LayoutRoot; } }

		public override List<string> SettingNames
		{
			get
			{
				List<string> nameList = new List<string>(base.SettingNames);

				nameList.Add("Network.Firewall.AllowedIPAddresses");
				nameList.Add("Network.Webui.Anonymous.Enabled");
				nameList.Add("Network.Webui.Anonymous.Settings.Enabled");
				nameList.Add("Network.Webui.Anonymous.Advanced.Enabled");

				return nameList;
			}
		}

		private ItemCollection IPAddressItems
		{ get { return this.IPAddresses.Items; } }

		public override void ApplyChanges()
		{
			// do not save the changes unless user opened this page.
			if (_thisPageWasOpen && _mandatoryAddresses.Count > 0)
			{
				// save the allowed IP address
				if (_settingsMgr["Network.Firewall.EnableIPFiltering"] != null && _settingsMgr["Network.Firewall.EnableIPFiltering"].ToLower() == "true")
				{
					if (_originalAllowedIPAddresses != _allowedIPAddresses)
					{
						// Camera returns either "" or null
						// If both are null, both are considered empty and adding filtered address will result in 
						//  incrementing total list item number even if user didn't change any filter. 
						// This if fixes this issue.
						if ( (_allowedIPAddresses == "" && _originalAllowedIPAddresses == null) || (_allowedIPAddresses == null && _originalAllowedIPAddresses == "") )
						{
							_allowedIPAddresses = _originalAllowedIPAddresses;
						}
					}

					// Even an unchanged list gets the local addresses prepended, so this computer
					// is never left out of the allowed list.
					_allowedIPAddresses = prependMandatoryAddresses(_allowedIPAddresses);

					_settingsMgr["Network.Firewall.AllowedIPAddresses"] = _allowedIPAddresses;
					// After this save the stored value becomes the new baseline for the next
					// comparison.
					_originalAllowedIPAddresses = _allowedIPAddresses;
				}
				else
				{
					// if user has not enabled IP Filtering, restore changed IP filter to its original value
					_settingsMgr["Network.Firewall.AllowedIPAddresses"] = _originalAllowedIPAddresses;
				}

				if (this.AreSettingValuesSameAsCamera == false)
				{
					// Any difference from the camera's values marks the changes as needing a
					// reboot.
					CameraSettingsManager.UserChangesRequireReboot = true;
				}
			}
		}

		private void EndEdit()
		{
			if (!_isEditing)
			{
				return;
			}

			_isEditing = false;

			// get editing listbox item
			ListBoxItem editingListBoxItem = _addrEditBox.Parent as ListBoxItem;

			// set editing item's content with the value in _addrEditBox
			if (editingListBoxItem != null)
			{
				// The item's content is replaced by the address string. saveIPFilters reads only
				// string content, so the edit box must not stay inside the item.
				editingListBoxItem.Content = _addrEditBox.Address;

				// if _addrEditBox is not a valid IP address, remove it
				if (UIHttp.IsValidIpAddress(_addrEditBox.Address) == false)
				{
					this.IPAddressItems.Remove(editingListBoxItem);
					_addrEditBox.Clear();
					return;
				}
			}

			_addrEditBox.Clear();

			// after update _addEditBox or remove it, save the value to camera.
			this.saveIPFilters();
		}

		private void saveIPFilters()
		{
			// do not save the changes unless user opened this page.
			if (_mandatoryAddresses.Count > 0)
			{
				// save AddrEditBox value if it's not
				StringBuilder addresses = new StringBuilder();

				foreach (ListBoxItem item in this.IPAddressItems)
				{
					// Any non-string content, such as the edit box while still hosted, is logged
					// and left out of the saved list.
					string lb = item.Content as string;
					if (lb == null)
					{
						Logger.Fail("Null IP filter content");
						continue;
					}

					if (addresses.Length > 0)
					{
						addresses.Append(",");
					}
					addresses.Append(lb);
				}

				// With no rows, only the field gets the mandatory addresses. The settings manager
				// value is not written in that branch.
				if (addresses.Length > 0)
				{
					_allowedIPAddresses = addresses.ToString();
					_allowedIPAddresses = prependMandatoryAddresses(_allowedIPAddresses);
					_settingsMgr["Network.Firewall.AllowedIPAddresses"] = _allowedIPAddresses;
				}
				else
				{
					// camera is mandatory to get an IP address in order for FusionViewClient to find them,
					// so put some mandatory addresses even if user emtied the list which means remove all filtering
					_allowedIPAddresses = prependMandatoryAddresses(_allowedIPAddresses);
				}

				this.UpdateChangedStatus();
			}
		}

		public override void RefreshUI()
		{
			_log.WriteInfo("Opened Advanced Network Settings.");
			base.RefreshUI();

			this.IPAddressItems.Clear();
			this.showMandatoryAddressesInTheList();

			if (_mandatoryAddresses.Count > 0)
			{
				// add additional IP Addresses

				string filteredAddresses = _settingsMgr["Network.Firewall.AllowedIPAddresses"];
				// Both fields take the camera's current value so ApplyChanges can tell whether the
				// user changed the list.
				_allowedIPAddresses = _originalAllowedIPAddresses = filteredAddresses;
				char[] sep = { ',' };
				if (!string.IsNullOrEmpty(filteredAddresses))
				{
					string[] addresses = filteredAddresses.Split(sep);
					foreach (string item in addresses)
					{
						if (item != "" && item != "0.0.0.0" && _mandatoryAddresses.ContainsKey(item) == false)
						{
							this.AddIPAddressItem(item);
						}
					}
				}
			}

			xAnonymousWebUI.IsChecked = _settingsMgr["Network.Webui.Anonymous.Enabled"].ToLower() == "true";
			// When anonymous web access is off, the settings and advanced flags are forced to
			// "false" before the check boxes read them.
			if( _settingsMgr["Network.Webui.Anonymous.Enabled"].ToLower() != "true" )
			{
				_settingsMgr["Network.Webui.Anonymous.Settings.Enabled"] = "false";
				_settingsMgr["Network.Webui.Anonymous.Advanced.Enabled"] = "false";
			}
			xAnonymousWebUISettings.IsChecked = _settingsMgr["Network.Webui.Anonymous.Settings.Enabled"].ToLower() == "true";
			xAnonymousWebUIAdvanced.IsChecked = _settingsMgr["Network.Webui.Anonymous.Advanced.Enabled"].ToLower() == "true";

			_thisPageWasOpen = true;
		}

		private ListBoxItem AddIPAddressItem(object item)
		{
			ListBoxItem listBoxItem = new ListBoxItem();
			listBoxItem.Content = item;
			this.IPAddressItems.Add(listBoxItem);

			// check for editing status
			if (item == _addrEditBox)
			{
				_isEditing = true;
			}

			return listBoxItem;
		}

		private void obtainMandatoryAddresses()
		{
			try
			{
				_log.WriteVerbose("obtainMandatoryAddresses: b4 GetHostName");
				string myHostName = Dns.GetHostName();
				_log.WriteVerbose("obtainMandatoryAddresses: GetHostName: '{0}'", myHostName);
				// Every address of this host is a candidate. Only those that pass IsValidIpAddress
				// are kept.
				IPHostEntry ipEntry = Dns.GetHostEntry(myHostName);
				_log.WriteVerbose("obtainMandatoryAddresses: after GetHostEntry: ipEntry is not null: {0}", ipEntry != null);
				IPAddress[] addressList = ipEntry.AddressList;
				if (addressList != null && addressList.Length > 0)
				{
					_log.WriteVerbose("obtainMandatoryAddresses: addressList: {0}", addressList.Length );
					foreach (IPAddress ipaddress in addressList)
					{
						string ipStr = ipaddress.ToString();
						_log.WriteVerbose("obtainMandatoryAddresses: found IP Address: {0}", ipStr );
						if (UIHttp.IsValidIpAddress(ipStr))
						{
							// A dictionary keyed by the address string keeps duplicates out. The
							// value is not used.
							_mandatoryAddresses[ipStr] = 1;
						}
					}
				}
				_log.WriteVerbose("obtainMandatoryAddresses: _mandatoryAddresses.Count: {0}", _mandatoryAddresses.Count );
				// No usable local address means IP filtering cannot be saved, so the user is told.
				if (_mandatoryAddresses.Count <= 0)
				{
					CyvitixMessageBox.ShowErrorText(xFailedToGetLocalIpAddressText.Text);
				}
			}
			catch (Exception ex)
			{
				CyvitixMessageBox.ShowErrorText(xFailedToGetLocalIpAddressText.Text + ex.Message);
			}
		}

		private void showMandatoryAddressesInTheList()
		{
			if (_mandatoryAddresses.Count <= 0)
			{
				// A failed lookup at construction is retried each time the list is rebuilt.
				this.obtainMandatoryAddresses();
			}

			// put mandatory addresses and make them unable to edit 
			if (_mandatoryAddresses.Count > 0)
			{
				foreach (string addr in _mandatoryAddresses.Keys)
				{
					ListBoxItem listBoxItem = this.AddIPAddressItem(addr);
					// Mandatory rows are disabled so the user cannot select or remove them.
					listBoxItem.Enable(false);
				}
			}
		}

		private string prependMandatoryAddresses(string addresses)
		{
			// Addresses is treated as a comma-separated string from here on. Mandatory addresses
			// are always placed in front of the user's list.
			addresses = addresses.Good().Trim();

			// put all mandatory addresses that are not in the string 'addresses' the beginning of the string
			string mandatories = "";
			foreach (string mandatory in _mandatoryAddresses.Keys)
			{
				if (Array.Exists(addresses.Split(','), a => a.Trim() == mandatory) == false)
				{
					mandatories = mandatories + mandatory + ",";
				}
			}

			if (mandatories != "")
			{
				if (addresses != "")
				{
					addresses = mandatories + addresses;
				}
				else
				{	// remove the last ','
					// Mandatories always ends in ',' here, so dropping the last character leaves a
					// list with no trailing separator.
					addresses = mandatories.Substring(0, mandatories.Length-1);
				}
			}

			return addresses;
		}

		private bool containsMandatoryAddresses(string addresses)
		{
			int count = 0;
			addresses = addresses.Good().Trim();
			foreach (string mandatory in _mandatoryAddresses.Keys)
			{
				if (addresses.Contains(mandatory))
				{
					count++;
				}
			}

			// An empty mandatory set returns false even though count equals it.
			if (_mandatoryAddresses.Count > 0 && _mandatoryAddresses.Count == count)
			{
				return true;
			}

			return false;
		}

		private void onMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (_isEditing)
			{
				this.EndEdit();
			}
		}

		private void ListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// if editing, end editting
			if (this._isEditing)
			{
				this.EndEdit();
			}

			// clean up garbages so that no more than one edit box can exist in the list
			// using "for" statement instead of foreach since the collection will change
			for (int i = this.IPAddressItems.Count - 1; i >= 0; i--)
			{
				ListBoxItem listBoxItem = this.IPAddressItems[i] as ListBoxItem;

				if (listBoxItem != null)
				{
					string item = listBoxItem.Content as string;
					if (item == "" || item == "0.0.0.0")
					{
						this.IPAddressItems.RemoveAt(i);
					}
				}
			}

			// add AddrEditBox
			this.AddIPAddressItem(_addrEditBox);

			// let IPAddresses_LayoutUpdated(object sender, EventArgs e) set focus to _addrEditBox
			_setFocus = true;

			// mark this handled so that no other elements setfocus
			e.Handled = true;
		}

		// When leaving _addrEditBox by clicking outside the listbox, this function is called.
		private void AddrEditBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// setting focus on editbox field causes LostKeyboardFocus, so ignore it
			if (e.NewFocus is EditBox)
			{
				return;
			}

			if (this._isEditing)
			{
				this.EndEdit();
			}
		}

		// This is hander for when clicking 'enter' while editing IP Address
		private void on_addrEditBox_EventEnterKeyPressed(IPAddressBox t)
		{
			this.EndEdit();
		}

		// prepare _addrEditBox when it is visible
		private void IPAddresses_LayoutUpdated(object sender, EventArgs e)
		{
			if (_setFocus)
			{
				// prevent from being called inside actual operation after screen is changed
				this._setFocus = false;

				this._addrEditBox.Octet3EditBox.Focus();
				this._addrEditBox.Clear();
			}
		}

		private void IPAddresses_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key.IsCancelKey())
			{
				if (this._isEditing)
				{
					ListBoxItem listBoxItem = this._addrEditBox.Parent as ListBoxItem;

					// The content is cleared before removal so the edit box is detached from the
					// item.
					listBoxItem.Content = null;

					// clear the UI
					this.IPAddressItems.Remove(listBoxItem);
					e.Handled = true;
				}
			}
		}

		private void RemoveButton_Click(object sender, RoutedEventArgs e)
		{
			// remove the selected item
			if (this.IPAddresses.SelectedItem != null)
			{
				this.IPAddressItems.Remove(this.IPAddresses.SelectedItem);
			}

			// save
			this.saveIPFilters();
		}

		private void RemoveAllButton_Click(object sender, RoutedEventArgs e)
		{
			// Remove all items in the IP Address list
			this.IPAddressItems.Clear();
			// put mandatory address back
			this.showMandatoryAddressesInTheList();

			// save
			this.saveIPFilters();
		}

		/// <summary>
		/// Checked also fires when the box is set from code, so filters are saved then as well as
		/// on a user click.
		/// </summary>
		private void on_EnableIPFiltering_Checked(object sender, RoutedEventArgs e)
		{
			this.saveIPFilters();
		}

		private void on_EnableIPFiltering_Click(object sender, RoutedEventArgs e)
		{
			if (xEnableIPFiltering.IsChecked.GetValueOrDefault() == true)
			{
				_settingsMgr["Network.Firewall.EnableIPFiltering"] = "true";
				this.saveIPFilters();
			}
			else
			{
				_settingsMgr["Network.Firewall.EnableIPFiltering"] = "false";
				// Turning filtering off only updates the flag. The address list is restored to the
				// camera's value in ApplyChanges.
				this.UpdateChangedStatus();
			}
		}

		private void on_xAnonymousWebUI_Click(object sender, RoutedEventArgs e)
		{
			_settingsMgr["Network.Webui.Anonymous.Enabled"] = xAnonymousWebUI.IsChecked.GetValueOrDefault() == true ? "true" : "false";
			if (xAnonymousWebUI.IsChecked.GetValueOrDefault() == false)
			{
				// Clearing the main box also clears both sub-options, so they are never saved as
				// "true" while it is off.
				xAnonymousWebUISettings.IsChecked = false;
				xAnonymousWebUIAdvanced.IsChecked = false;
			}
			_settingsMgr["Network.Webui.Anonymous.Settings.Enabled"] = xAnonymousWebUISettings.IsChecked.GetValueOrDefault() == true ? "true" : "false";
			_settingsMgr["Network.Webui.Anonymous.Advanced.Enabled"] = xAnonymousWebUIAdvanced.IsChecked.GetValueOrDefault() == true ? "true" : "false";

			this.UpdateChangedStatus();
		}

		//=============================
		// private fields
		//=============================
		private bool _setFocus = false;
		private IPAddressBox _addrEditBox = new IPAddressBox();
		private bool _isEditing = false;
		private Dictionary<string, int> _mandatoryAddresses = new Dictionary<string, int>();
		private bool _thisPageWasOpen = false;
		private string _originalAllowedIPAddresses = null;
		private string _allowedIPAddresses = null;
    }
}
