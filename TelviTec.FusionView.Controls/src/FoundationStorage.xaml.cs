/*
 * Loads a foundation's video storage volume and shows one editable allocation per channel of each
 * of its blades, with running totals against the volume's capacity. RefreshUI runs obtainStorage
 * on a worker thread behind a progress window; the completion delegate then calls
 * fillAllocationTable, which clones the hidden template panels into the table and ends in sumUp.
 * The fields _storage, _foundation, _panels and _rows are shared by these steps, and _storage must
 * be non-null before the table is filled or summed. The Modify window returns new amounts, which
 * refillAllocationTable writes back into the existing panels by position.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.PSIA;

#endregion using

namespace TelviTec.FusionView.Controls
{
	public partial class FoundationStorage : SettingsControl
	{
		#region Data Members

		private ProgressWindow _progressWindow;
		private UICamera _foundation;
		private Window _owner;

		public event GenericEventHandler EventAllocationsLoaded;

		private CyvitixVideoStorage _storage;
		public const int MIN_ALLOCATION = 10;

		private List<StackPanel> _panels = new List<StackPanel>();
		private List<StackPanel> _rows = new List<StackPanel>();

		#endregion Data Members

		public FoundationStorage()
		{
			InitializeComponent();
			Background = Brushes.Transparent;
		}

		#region Public Methods

		public override void Init()
		{
		}

		/// <summary>
		/// Loads the storage volume on a worker thread with a 60 second limit, then fills the table
		/// on completion. Each call replaces the rows cloned into xAllocationTable and _panels by
		/// the previous call.
		/// </summary>
		public void RefreshUI(UICamera foundation)
		{
			_currentCamera = foundation;
			_foundation = foundation;
			_owner = Window.GetWindow(this);
			_progressWindow = ProgressWindow.OpenSimpleAsymptotic(_owner, UIText.Get("OperationIsInProgress"), false);

			MiscUtils.DoThread("LoadingAllocations", 60 * 1000,
				// execute
				delegate
				{
					obtainStorage();
				},
				// complete
				delegate(Exception ex)
				{
					// The progress window is closed before any result check, so it disappears on
					// failure, timeout and success alike.
					_progressWindow.Close();
					if (ex != null)
					{
						// A ThreadAbortException is the case reported as a time-out; any other
						// exception shows its message after the generic failure text.
						if (ex is ThreadAbortException)
						{
							CyvitixMessageBox.ShowErrorText(_owner, UIText.Get("OperationTimedOut"));
							return;
						}

						CyvitixMessageBox.ShowErrorText(_owner, UIText.Get("OperationFailed") + "  " + ex.Message);
						return;
					}

					// obtainStorage returns without setting _storage when there is no good blade,
					// no volume list or an empty volume array.
					if (_storage == null)
					{
						CyvitixMessageBox.ShowErrorText(_owner, UIText.Get("FailedToGetStorage"));
						return;
					}

					// This check must come first because fillAllocationTable and sumUp read
					// _storage.capacity and _storage.allocations.
					xFormattedAs.Text = GetFormattedAsText(_storage);

					fillAllocationTable();

					// fire the event
					EventsHelper.Fire(EventAllocationsLoaded);
				},
				ThreadPriority.BelowNormal);
		}

		public static string GetFormattedAsText(CyvitixVideoStorage storage)
		{
			if (storage == null)
			{
				return UIText.Get("Undetermined");
			}

			// Only RAID0 and RAID1 get their own text; every other volume type falls through to
			// Unknown.
			switch (storage.type)
			{
				case VolumeType.RAID0:
					return UIText.Get("ExtendedStorageRAID0");
				case VolumeType.RAID1:
					return UIText.Get("RedundantStorageRAID1");
			}

			return UIText.Get("Unknown");
		}

		/// <summary>
		/// Returns the first TextBox child or null. SumUp and refillAllocationTable use the result
		/// without a null check, so each channel template must hold a TextBox.
		/// </summary>
		public static TextBox GetTextBoxFromPanel(StackPanel panel)
		{
			foreach (var child in panel.Children)
			{
				if (child is TextBox)
				{
					return child as TextBox;
				}
			}
			return null;
		}

		public static void SumUp(List<StackPanel> panels, TextBlock totalAmount, TextBlock totalUnused, StackPanel totalReservedPanel, TextBlock totalReserved, int capacity, string overAllocationText = null, string underAllocationText = null, TextBlock message = null, ViqButton okButton = null)
		{
			bool wrongValuesFound = false;			// found a value less than the minimum

			// get the number of unused blades
			// they will have MIN_ALLOCATION reserved
			int reserved = 0;
			// Each panel short of 16 reserves MIN_ALLOCATION. Example: 12 panels give 4 * 10 = 40
			// reserved; with capacity 500, leftToAllocate is 460, and text boxes summing to 470
			// show -10 unused and turn the totals red.
			if (panels.Count < 16)
			{
				totalReservedPanel.Visibility = Visibility.Visible;
				int unusedBlades = 16 - panels.Count;
				reserved = unusedBlades * FoundationStorage.MIN_ALLOCATION;
				totalReserved.Text = "" + reserved;
			}
			else
			{
				totalReservedPanel.Visibility = Visibility.Collapsed;
			}

			if (DebugIni.AllowAllRates)
			{
				reserved = 0;
			}

			int leftToAllocate = capacity - reserved;

			int sum = 0;
			foreach (var panel in panels)
			{
				// get the input value
				TextBox textBox = GetTextBoxFromPanel(panel);
				int value = textBox.Text.ParseIntNeutral();

				// Any single value below MIN_ALLOCATION marks the whole table as wrong, even when
				// the sum fits.
				wrongValuesFound |= value < FoundationStorage.MIN_ALLOCATION;
				sum += value;
			}

			if (DebugIni.AllowAllRates)
			{
				// minimums check disabled for certain configurations
				wrongValuesFound = false;
			}

			totalAmount.Text = "" + sum;
			totalUnused.Text = "" + (leftToAllocate - sum);

			// Over-allocation takes precedence, so the under-allocation message is not shown while
			// the sum is too high.
			if (sum > leftToAllocate && !DebugIni.AllowAllRates)
			{
				// some need to be reduced
				totalAmount.Foreground = totalReserved.Foreground = Brushes.Red;

				// The message and OK button change only when the caller passes them and the
				// matching text; the private sumUp passes neither, so in this control only totals
				// and colours change.
				if (overAllocationText != null && message != null && okButton != null)
				{
					message.Text = overAllocationText;
					okButton.Enable(false);
				}
			}
			else
			{
				totalAmount.Foreground = totalReserved.Foreground = Brushes.White;

				if (underAllocationText != null && message != null && okButton != null)
				{
					// An empty message clears a warning left by an earlier call.
					message.Text = wrongValuesFound ? underAllocationText : "";
					okButton.Enable(!wrongValuesFound);
				}
			}
		}

		public override void Finish()
		{
		}

		#endregion Public Methods

		#region Private Methods

		// try to get from one of blades
		private void obtainStorage()
		{
			// An early return here leaves _storage unchanged rather than resetting it to null.
			UICamera blade = _foundation.AnyGoodBlade;
			if (blade == null)
			{
				return;
			}

			// get storage settings
			var videoStorageList = PsiaSettingsProvider.Load(blade, "PSIA/VIQ/System/Storage/volumes", typeof(CyvitixVideoStorageList)) as CyvitixVideoStorageList;
			if (videoStorageList == null)
			{
				return;
			}

			CyvitixVideoStorage[] storages = videoStorageList.CyvitixVideoStorage;
			if (storages == null || storages.Length <= 0)
			{
				return;
			}

			// we would only deal with one a time
			_storage = storages[0];

			// fix if Demo mode reported 0
			if (DebugIni.AllowAllRates && _storage.capacity == 0)
			{
				// Only applied under AllowAllRates when the device reports zero capacity;
				// otherwise the reported capacity is kept.
				_storage.capacity = 998;
			}
		}

		// read allocation info and fill the table
		private void fillAllocationTable()
		{
			// foundation name
			xFoundationName.Text = _foundation.Name;

			// remove rows from an earlier fill
			foreach (var row in _rows)
			{
				// Removing the earlier clones keeps repeated RefreshUI calls from stacking
				// duplicate rows; the templates themselves stay in the table.
				xAllocationTable.Children.Remove(row);
			}
			_rows.Clear();
			_panels.Clear();

			// go through all the blades
			foreach (var blade in _foundation.Blades)
			{
				// add blade name
				var copyBlade = MiscUtils.CloneXAML(xBladeEtalon) as StackPanel;
				// The clone is made visible explicitly because the template it copies is collapsed
				// after the first fill.
				copyBlade.Visibility = Visibility.Visible;
				_rows.Add(copyBlade);
				xAllocationTable.Children.Add(copyBlade);

				var bladeTextBlock = getTextBlockFromPanel(copyBlade);
				bladeTextBlock.Text = blade.Name;

				// add channels
				foreach (var channel in blade.SubCameras)
				{
					var copyChannel = MiscUtils.CloneXAML(xEtalon) as StackPanel;
					copyChannel.Visibility = Visibility.Visible;
					_rows.Add(copyChannel);
					_panels.Add(copyChannel);
					xAllocationTable.Children.Add(copyChannel);

					// set name
					var textBlock = getTextBlockFromPanel(copyChannel);
					textBlock.Text = channel.Name;

					// set amount
					TextBox textBox = GetTextBoxFromPanel(copyChannel);
					// getAllocation lowercases the stored deviceId and strips colons before
					// comparing, so the blade MAC address must already be in that form. Example: a
					// stored "00:1A:2B" matches only "001a2b". Channels without a match show
					// MIN_ALLOCATION.
					var allocation = getAllocation(blade.MacAddress, "" + channel.Channel);
					textBox.Text = allocation == null ? "" + FoundationStorage.MIN_ALLOCATION : "" + allocation.amount;
				}
			}

			// hide templates
			xBladeEtalon.Visibility = Visibility.Collapsed;
			xEtalon.Visibility = Visibility.Collapsed;

			// fill unallocated/capacity
			xTotalCapacity.Text = "" + _storage.capacity;

			sumUp();
		}

		private void refillAllocationTable(List<int> amounts)
		{
			if (amounts == null)
			{
				return;
			}

			// go through all the blades
			int count = Math.Min(amounts.Count, _panels.Count);
			for (int index = 0; index < count; index++)
			{
				TextBox textBox = GetTextBoxFromPanel(_panels[index]);
				textBox.Text = "" + amounts[index];
			}

			sumUp();
		}

		// find allocation by ids
		private CyvitixAllocation getAllocation(String deviceId, String channelId)
		{
			if (_storage.allocations != null && _storage.allocations.CyvitixAllocation != null)
			{
				foreach (var allocation in _storage.allocations.CyvitixAllocation)
				{
					string device = allocation.deviceId;
					device = device.ToLower();
					device = device.Replace(":", "");

					if (device == deviceId && allocation.channelId == channelId)
					{
						return allocation;
					}
				}
			}

			return null;
		}

		// get first textBlock from StackPanel
		private TextBlock getTextBlockFromPanel(StackPanel panel)
		{
			// The foreach casts every child it visits to TextBlock, so the template's first child
			// is expected to be one.
			foreach (TextBlock textBlock in panel.Children)
			{
				if (textBlock != null)
				{
					return textBlock;
				}
			}
			return null;
		}

		private void sumUp()
		{
			// Totals are checked against the full volume capacity minus the reserve computed in
			// SumUp.
			SumUp(_panels, xTotalAmount, xTotalUnused, xTotalReservedPanel, xTotalReserved, _storage.capacity);
		}

		#endregion Private Methods

		private void on_xModify_Click(object sender, RoutedEventArgs e)
		{
			// The allocation window calls back with the edited amounts, which refill the current
			// panels without reloading storage.
			GenericEventHandler<List<int>> ModifyCompleted = on_ModifyCompleted;
			StorageAllocationWindow.ShowAllocationTable(Window.GetWindow(this), _foundation, ModifyCompleted);
		}

		// Modify is completed
		private void on_ModifyCompleted(List<int> amounts)
		{
			refillAllocationTable(amounts);
		}

		// Format
		private void on_xFormat_Click(object sender, RoutedEventArgs e)
		{
			// The format dialog is shown modally, owned by this control's window.
			var dialog = new FormatDiskWindow(_foundation);
			dialog.ShowModalDialog(Window.GetWindow(this));
		}
	}
}
