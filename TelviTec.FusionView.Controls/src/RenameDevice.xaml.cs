/*
 * Renames a camera from a small dialog that starts with the current name and keeps OK disabled
 * until a different, non-blank name is typed. On OK the rename runs on a background thread, and
 * the dialog closes right away without waiting for it. The completion callback hides the progress
 * message and either reports the failure or copies the new name into the shared device object.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.ControlLib;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for RenameDevice.xaml
    /// </summary>
    public partial class RenameDevice : Window
    {
		UICamera _device = null;
		DataManager _dm = DataManager.GetInstance();

		public RenameDevice(UICamera device)
        {
            InitializeComponent();
			_device = device;
			xNewName.Text = _device.Name;
			Misc.Enable(xOK, false);
		}

		private void xNewName_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Setting the text in the constructor already raises this event before the window is
			// shown, so returning here keeps OK disabled at start.
			if (!this.IsVisible) return;
			string text = xNewName.Text.Trim();
			// The comparison ignores case, so changing "Cam1" to "cam1" leaves OK disabled, and so
			// does an all-blank entry.
			Misc.Enable(xOK, text.Length > 0 && string.Compare(_device.Name,text,true) != 0);
		}

		private void on_OK(object sender, RoutedEventArgs e)
		{
			string newName = xNewName.Text.Trim();
			InfoMessageWindow.ShowMessageOnTop(UIText.Get("OperationIsInProgress") + "...", null);
			MiscUtils.DoThread("RenameDevice_" + _device.ID.ToStringShort(), 100000,
				() =>
				{
					_dm.RenameCamera(_device, newName);
				}, (ex) =>
				{
					InfoMessageWindow.CloseMessage();
					if (ex != null)
					{
						Logger.GetInstance().WriteError("RenameDevice: Exception: " + ex.Message);
						// The error shows the unchanged device name, because the object is renamed
						// only on success.
						CyvitixMessageBox.ShowError("ErrRenameNodeFormat", _device.Name);
					}
					else
					{
						_device.Name = newName;
					}
				}, ThreadPriority.BelowNormal);
			Close();
		}

	}
}
