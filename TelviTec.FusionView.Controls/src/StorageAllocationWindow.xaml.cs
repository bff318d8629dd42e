/*
 * Lets the user edit per-camera storage amounts for one foundation's single storage volume and
 * writes the result back to a blade over PSIA. ShowAllocationTable is the entry point: it loads
 * the volume on a background thread under a progress window, then fills the table and shows the
 * window modally only if loading succeeded. Edits are validated per text box, and a valid edit
 * sets _dirty and recomputes the totals. OK builds or updates the allocation array in the volume
 * object, sends the whole volume on another thread, and passes the amounts to an optional
 * callback.
 */
using System;
using System.Xml.Serialization;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;


using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Utilities;
using TelviTec.PSIA;
using Utilities = TelviTec.FusionView.Utilities;
using Misc = TelviTec.FusionView.UISupport.Misc;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for StorageAllocationWindow.xaml
    /// </summary>
    public partial class StorageAllocationWindow : System.Windows.Window
    {
        DataManager _dm = DataManager.GetInstance();


        public StorageAllocationWindow(Window owner, UICamera foundation)
        {
            InitializeComponent();

            Owner = owner;

            _foundation = foundation;
        }


        /// <summary>
        /// The callback, if given, is called only after a successful send from OK, with one amount
        /// per camera.
        /// </summary>
        public static void ShowAllocationTable(Window owner, UICamera foundation, GenericEventHandler<List<int>> whereToCallWhenDone = null)
        {
            StorageAllocationWindow me = new StorageAllocationWindow(owner, foundation);
            me._whereToCallWhenDone = whereToCallWhenDone;

            // The progress window is opened here and closed as the first step of the completion
            // delegate, whichever branch follows.
            me._progressWindow = ProgressWindow.OpenSimpleAsymptotic(owner, TelviTec.FusionView.Resources.UIText.Get("OperationIsInProgress"), false);
            MiscUtils.DoThread("LoadingAllocations", 60000, delegate
            {
                me.obtainStorage();
            }, delegate(Exception ex)
            {
                me._progressWindow.Close();

                if (ex != null)
                {
                    // An aborted worker thread is reported as a timeout rather than as a failure.
                    if (ex is System.Threading.ThreadAbortException)
                    {
                        CyvitixMessageBox.ShowErrorText(owner, UIText.Get("OperationTimedOut"));
                    }
                    else
                    {
                        CyvitixMessageBox.ShowErrorText(owner, UIText.Get("OperationFailed") + "  " + ex.Message);
                    }
                }
                else if (me._storage == null)
                {
                    CyvitixMessageBox.ShowErrorText(owner, UIText.Get("FailedToGetStorage"));
                }
                else
                {
                    // The table must be filled before the modal call, because ShowModalDialog does
                    // not return until the window closes.
                    me.fillAllocationTable();
                    Misc.ShowModalDialog(me, owner);
                }
            }, System.Threading.ThreadPriority.BelowNormal);
        }


        /// <summary>
        /// Runs on the worker thread and only sets _goodBlade and _storage; it never touches
        /// controls. Only the first volume in the list is kept, matching the volumes/0 path that OK
        /// sends to.
        /// </summary>
        void obtainStorage()
        {
            // choose any direct-attached camera to talk to

            _goodBlade = _foundation.AnyGoodBlade;

            if (_goodBlade != null)
            {
                CyvitixVideoStorageList list = PsiaSettingsProvider.Load
                (
                    _goodBlade,
                    "PSIA/VIQ/System/Storage/volumes",
                    typeof(CyvitixVideoStorageList)
                ) as CyvitixVideoStorageList;

                if (list != null)
                {
                    CyvitixVideoStorage[] storages = list.CyvitixVideoStorage;
                    if (storages != null && storages.Length > 0)
                    {
                        _storage = storages[0];

                        // With DebugIni.AllowAllRates set, a reported capacity of zero is replaced
                        // by a fixed nonzero value.
                        if (DebugIni.AllowAllRates && _storage.capacity == 0)
                        {
                            _storage.capacity = 998;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Builds one cloned blade header per blade and one cloned camera row per sub-camera,
        /// appended in that order, then hides the two templates. Each camera row goes into _panels
        /// for totals and into _idToPanel for saving.
        /// </summary>
        void fillAllocationTable()
        {
            this.xFoundationName.Text = _foundation.Name;

            StackPanel bladePanel;
            TextBlock bladeName;
            StackPanel cameraPanel;
            TextBlock cameraName;
            TextBox allocationAmount;

            foreach (UICamera blade in _foundation.Blades)
            {
                bladePanel = (StackPanel)MiscUtils.CloneXAML(this.xBladeEtalon);
                this.xAllocationTable.Children.Add(bladePanel);

                bladeName = getTextBlockFromPanel(bladePanel);
                bladeName.Text = blade.Name;

                foreach (UICamera camera in blade.SubCameras)
                {
                    cameraPanel = (StackPanel)MiscUtils.CloneXAML(this.xEtalon);
                    _panels.Add(cameraPanel);
                    this.xAllocationTable.Children.Add(cameraPanel);

                    // Key is the blade MAC plus the channel, e.g. MAC "m1" and channel 2 give
                    // "m1-2"; OK later splits it at the "-".
                    _idToPanel[blade.MacAddress + "-" + camera.Channel] = cameraPanel;

                    cameraName = getTextBlockFromPanel(cameraPanel);
                    cameraName.Text = camera.Name;

                    allocationAmount = FoundationStorage.GetTextBoxFromPanel(cameraPanel);

                    // The device ID passed is blade.MacAddress as-is, while getAllocation
                    // lowercases and strips colons from the stored side, so only a MAC already in
                    // that form can match.
                    CyvitixAllocation allocation = getAllocation(blade.MacAddress, "" + camera.Channel);
                    // Cameras with no stored allocation start at 10, the normal minimum enforced
                    // in on_Amount_TextChanged.
                    allocationAmount.Text = (allocation == null) ? "" + 10 : "" + allocation.amount;
                    // The handler is attached after the initial text is set, so filling the table
                    // does not mark the window dirty.
                    allocationAmount.TextChanged += new TextChangedEventHandler(on_Amount_TextChanged);
                }
            }

            this.xBladeEtalon.Visibility = Visibility.Collapsed;
            this.xEtalon.Visibility = Visibility.Collapsed;

            this.xTotalCapacity.Text = "" + _storage.capacity;

            sumUp();
        }


        /// <summary>
        /// Returns the first allocation whose normalized deviceId and channelId match, or null when
        /// none match or the volume has no allocations. For example, a stored "AA:BB" becomes
        /// "aabb" before comparison.
        /// </summary>
        CyvitixAllocation getAllocation(string deviceId, string channelId)
        {
            if (_storage.allocations != null && _storage.allocations.CyvitixAllocation != null)
            {
                foreach (CyvitixAllocation allocation in _storage.allocations.CyvitixAllocation)
                {
                    string key = allocation.deviceId;
                    key = key.ToLower();
                    key = key.Replace (":", "");

                    if (key == deviceId && allocation.channelId == channelId)
                    {
                        return allocation;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// foreach casts each child to TextBlock, so the first child of a template panel must be a
        /// TextBlock; any other type there throws instead of being skipped.
        /// </summary>
        TextBlock getTextBlockFromPanel(StackPanel panel)
        {
            foreach (TextBlock b in panel.Children)
            {
                if (b != null)
                {
                    return b;
                }
            }

            return null;
        }


        /// <summary>
        /// Recomputes totals, unused and reserved amounts, the message and the OK button state from
        /// every camera row against the volume capacity.
        /// </summary>
        void sumUp()
        {
            FoundationStorage.SumUp(_panels, this.xTotalAmount, this.xTotalUnused, this.xTotalReservedPanel, this.xTotalReserved, this._storage.capacity, this.xOverAllocationText.Text, this.xAllocationTooSmallText.Text, this.xMessage, this.xOK);
        }


        #region helpers


        void on_ContentRendered(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// An amount is accepted only if its trimmed text is all digits and parses to at least 10,
        /// or 0 under AllowAllRates. E.g. "5" shows the too-small message, turns red and disables
        /// OK; "25" turns black, enables OK, sets _dirty and re-sums. Blank text clears the message
        /// but still counts as not ok.
        /// </summary>
        void on_Amount_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool ok = false;

            TextBox box = sender as TextBox;

            int minAllocation = 10;
            if (DebugIni.AllowAllRates)
            {
                minAllocation = 0;
            }

            if (box != null)
            {
                if (string.IsNullOrWhiteSpace(box.Text))
                {
                    this.xMessage.Text = "";
                }
                else if (!Utilities.Util.ValidateString(box.Text.Trim(), "0123456789", ""))
                {
                    this.xMessage.Text = xInvalidNumberText.Text;
                }
                else if (Utilities.Util.ParseIntNeutral(box.Text) < minAllocation)
                {
                    this.xMessage.Text = xAllocationTooSmallText.Text;
                }
                else
                {
                    ok = true;
                }

                if (ok)
                {
                    box.Foreground = Brushes.Black;
                    Misc.Enable(this.xOK, true);
                    this.xMessage.Text = "";
                    _dirty = true;
                    sumUp();
                }
                else
                {
                    box.Foreground = Brushes.Red;
                    Misc.Enable(this.xOK, false);
                }
            }
        }


        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        #endregion


        void on_xOK_Click(object sender, RoutedEventArgs e)
        {
            // Ignores the click while the OK button is not hit-test visible.
            if (!this.xOK.IsHitTestVisible)
            {
                return;
            }

            // choose any direct-attached camera to talk to, because it doesn't matter which one

            _goodBlade = _foundation.AnyGoodBlade;

            // With no valid edits, no reachable blade or no loaded volume, the window just closes:
            // nothing is sent and the callback is not called.
            if (!_dirty || _goodBlade == null || _storage == null)
            {
                this.Close();
                return;
            }

            // Rebuilt on each OK press so repeated attempts after a failed send do not accumulate
            // amounts.
            _outputAllocationAmounts.Clear();

            if (_storage.allocations == null)
            {
                _storage.allocations = new CyvitixAllocationList();
            }

            // With no existing allocations, a new array gets one entry per camera row, in
            // _idToPanel order, with the key split back into device and channel.
            if (_storage.allocations.CyvitixAllocation == null)
            {
                _storage.allocations.CyvitixAllocation = new CyvitixAllocation[_idToPanel.Keys.Count];

                int k = 0;
                foreach (string key in _idToPanel.Keys)
                {
                    string channelId = key;
                    string deviceId = Utilities.Util.Rip(ref channelId, "-");

                    StackPanel panel = _idToPanel[key];
                    TextBox allocationAmount = FoundationStorage.GetTextBoxFromPanel(panel);
                    int amount = Utilities.Util.ParseIntNeutral(allocationAmount.Text);

                    CyvitixAllocation allocation = new CyvitixAllocation();
                    allocation.amount = amount;
                    allocation.channelId = channelId;
                    allocation.deviceId = deviceId;
                    allocation.version = "1.0";

                    _storage.allocations.CyvitixAllocation[k] = allocation;
                    _outputAllocationAmounts.Add(amount);
                    k++;
                }
            }
            else
            {
                // With existing allocations, only entries that getAllocation finds are updated; a
                // row with no stored match still adds its amount to the output but adds nothing to
                // the volume sent.
                foreach (string key in _idToPanel.Keys)
                {
                    string channelId = key;
                    string deviceId = Utilities.Util.Rip(ref channelId, "-");

                    StackPanel panel = _idToPanel[key];
                    TextBox allocationAmount = FoundationStorage.GetTextBoxFromPanel(panel);
                    int amount = Utilities.Util.ParseIntNeutral(allocationAmount.Text);

                    CyvitixAllocation allocation = getAllocation(deviceId, channelId);
                    if (allocation != null)
                    {
                        allocation.amount = amount;
                    }
                    _outputAllocationAmounts.Add(amount);
                }
            }

            // The whole volume object, allocations included, is sent back to index 0, the volume
            // read in obtainStorage.
            _progressWindow = ProgressWindow.OpenSimpleAsymptotic(this, TelviTec.FusionView.Resources.UIText.Get("OperationIsInProgress"), false);
            MiscUtils.DoThread("AllocateStorageForCameras", 500000, delegate
            {
                PsiaSettingsProvider.Send(_goodBlade, "PSIA/VIQ/System/Storage/volumes/0", _storage);
            }, delegate(Exception ex)
            {
                this._progressWindow.Close();

                if (ex != null)
                {
                    if (ex is System.Threading.ThreadAbortException)
                    {
                        CyvitixMessageBox.ShowErrorText(this, UIText.Get("OperationTimedOut"));
                    }
                    else
                    {
                        CyvitixMessageBox.ShowErrorText(this, ex.Message);
                    }
                }
                else
                {
                    // On success the window closes first, then the callback gets one amount per
                    // camera in _idToPanel order; on failure the window stays open for another
                    // try.
                    this.Close();

                    if (this._whereToCallWhenDone != null)
                    {
                        _whereToCallWhenDone(_outputAllocationAmounts);
                    }
                }
            }, System.Threading.ThreadPriority.BelowNormal);
        }


        void on_xCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        /// <summary>
        /// Set only by an edit that passes validation.
        /// </summary>
        bool _dirty;
        GenericEventHandler<List<int>> _whereToCallWhenDone;
        UICamera _foundation;
        UICamera _goodBlade;
        CyvitixVideoStorage _storage;
        ProgressWindow _progressWindow;

        /// <summary>
        /// Camera rows in display order; blade headers are not included, so the totals cover camera
        /// rows only.
        /// </summary>
        List<StackPanel> _panels = new List<StackPanel>();
        Dictionary<string, StackPanel> _idToPanel = new Dictionary<string, StackPanel>();
        List<int> _outputAllocationAmounts = new List<int>();
    }
}
