/*
 * Edits one notification recipient: it loads a UIEmailRecipient into display and edit controls and
 * reads the edit controls back into a private copy. InitializeFrom fills the controls and then
 * builds the copy, UpdateFromControls rewrites the copy from the current control state, and
 * GetData refreshes it before returning it so callers always get the latest edits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView.Controls
{
    public partial class EmailRecipientItem : UserControl
    {
        UIEmailRecipient _recipient = null;

        public EmailRecipientItem()
        {
            InitializeComponent();
        }

        public EmailRecipientItem(UIEmailRecipient recipient)
        : this()
        {
            // With a null recipient the controls stay blank and _recipient stays null until
            // UpdateFromControls creates it.
            if (recipient == null)
                return;
            InitializeFrom(recipient, false);
            // Copied after InitializeFrom because that method replaces _recipient with a new
            // object.
            _recipient.setID(recipient.getID());
        }

        public void InitializeFrom(UIEmailRecipient recipient, Boolean nameAndAddressOnly)
        {
            _recipient = new UIEmailRecipient();

            xName.Text = xNameEdit.Text = recipient.Name;
            xAddress.Text = xAddressEdit.Text = recipient.Address;
            xIsSellPhone.IsChecked = recipient.AddressType == WebServiceProxy.ServerAddressType.MOBILE;
            // When nameAndAddressOnly is true the alarm checkboxes keep their current state, and
            // UpdateFromControls then copies that state into the new object.
            if( !nameAndAddressOnly )
            {
                xSendSystemAlarms.IsChecked = recipient.SendSystemAlarms;
                xSendRuleViolations.IsChecked = recipient.SendRuleViolations; 
            }

            UpdateFromControls();
        }

        public void UpdateFromControls()
        {
            if (_recipient == null)
            {
                _recipient = new UIEmailRecipient();
            }

            _recipient.Name = xNameEdit.Text.Trim();
            _recipient.Address = xAddressEdit.Text.Trim();
            // Defaults to EMAIL and switches to MOBILE only when the checkbox is checked;
            // IsChecked is nullable, so comparing with true treats an indeterminate state as
            // unchecked.
            _recipient.AddressType = WebServiceProxy.ServerAddressType.EMAIL;
            if (xIsSellPhone.IsChecked == true)
                _recipient.AddressType = WebServiceProxy.ServerAddressType.MOBILE;

            _recipient.SendSystemAlarms = xSendSystemAlarms.IsChecked == true;
            _recipient.SendRuleViolations = xSendRuleViolations.IsChecked == true;
        }

        public UIEmailRecipient GetData()
        {
            UpdateFromControls();
            return _recipient;
        }
    }
}
