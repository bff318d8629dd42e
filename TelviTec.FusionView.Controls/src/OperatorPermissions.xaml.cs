/*
 * Edits an operator's rights as a column of check boxes, one per OperatorRights value, where each
 * box's list position matches the enum's integer value. Callers load a baseline through
 * Permissions, which also becomes the reference for HasChanged, and read the current states back
 * through the same property. Each check or uncheck first applies the dependency between SetupMode
 * and SystemConfiguration. It then raises EventPermissionsChanged with whether the boxes now
 * differ from the baseline. IsEnable switches every box on or off together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using System.Windows.Media;
using System.Windows.Controls;

namespace TelviTec.FusionView.Controls
{
    public partial class OperatorPermissions
    {
        #region Data
        /// <summary>
        /// Indexed by the integer value of OperatorRights; the business rules and Permissions both
        /// rely on this order.
        /// </summary>
        private List<ViqCheckBox> _userRightCheckBoxes = new List<ViqCheckBox>();
        private bool _isEnabled;
        private SecurityManager _sm = SecurityManager.GetInstance();
        /// <summary>
        /// Baseline list last assigned to Permissions, kept as that same reference; HasChanged
        /// compares the current box states against it.
        /// </summary>
        private List<bool?> _originalPermissions;
        #endregion Data

        #region ctor
        public OperatorPermissions()
        {
            InitializeComponent();

            FontFamily fontFamily = MiscUtils.GetOurFontFamily();

            int numUserRights = 17;
            // Counts up from enum value 0, so box i is tagged with the right whose integer value
            // is i.
            for(OperatorRights currRight = 0; (int)currRight < numUserRights; currRight++)
            {
                Style style = this.Resources["CheckBox"] as Style;

                ViqCheckBox cyvitixCheckBox = new ViqCheckBox();
                cyvitixCheckBox.Style = style;
                // The tag carries the right so that the shared checked handler can tell which box
                // changed.
                cyvitixCheckBox.Tag = currRight;

                TextBlock tb = new TextBlock();
                // The label text is looked up through UIText using the right's string key.
                tb.Text = UIText.Get(SecurityManager.GetUserRightString(currRight));
                tb.Foreground = Brushes.White;
                tb.FontFamily = MiscUtils.GetOurFontFamily();

                cyvitixCheckBox.Content = tb;
                cyvitixCheckBox.Height = 20;
                cyvitixCheckBox.HorizontalAlignment = HorizontalAlignment.Left;
                cyvitixCheckBox.FontFamily = fontFamily;
                cyvitixCheckBox.FontSize = 12;
                // Both events go to one handler, so the rules and the change notification run on
                // every toggle.
                cyvitixCheckBox.Checked += on_checkBoxCheckedChanged;
                cyvitixCheckBox.Unchecked += on_checkBoxCheckedChanged;
                this.xUserRights.Children.Add(cyvitixCheckBox);

                _userRightCheckBoxes.Add(cyvitixCheckBox);
            }
        }
        #endregion ctor

        public event GenericEventHandler<bool> EventPermissionsChanged;

        #region Properties
        /// <summary>
        /// Builds a new list on each read, with one nullable state per box, so the result is never
        /// null and its length equals the box count.
        /// </summary>
        public List<bool?> Permissions
        {
            get
            {
                List<bool?> userRights = new List<bool?>();
                for (int i = 0; i < _userRightCheckBoxes.Count; i++)
                {
                    userRights.Add(_userRightCheckBoxes[i].IsChecked);
                }                
                return userRights;
            }
            set
            {
                // The baseline is stored before the boxes are touched: each box change below
                // raises the checked handler, which computes HasChanged against this new baseline.
                _originalPermissions = value;
                for (int i = 0; i < _userRightCheckBoxes.Count; i++)
                {
                    ViqCheckBox chkBox = _userRightCheckBoxes[i];
                    // Boxes past the end of a shorter or null list stay unchecked; for example, a
                    // list of 3 leaves boxes 3 onward false.
                    chkBox.IsChecked = false;
                    if (value != null && value.Count > i)
                    {
                        chkBox.IsChecked = value[i];
                    }
                }
            }
        }

        /// <summary>
        /// Enables or disables every box; the getter returns the last assigned flag rather than
        /// reading the boxes.
        /// </summary>
        public bool IsEnable
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                for (int i = 0; i < _userRightCheckBoxes.Count; i++)
                {
                    _userRightCheckBoxes[i].IsEnabled = value;
                }
            }
        }
        /// <summary>
        /// Compares current states to the baseline item by item; with no baseline, any non-empty
        /// current list counts as changed. Example: baseline [true, false], the user checks box 1,
        /// current is [true, true], index 1 differs, so the result is true.
        /// </summary>
        public bool HasChanged
        {
            get
            {
                List<bool?> currentPermissions =  Permissions;
                if (_originalPermissions == null)
                {
                    if (currentPermissions == null || currentPermissions.Count ==0)
                    {
                        return false;
                    }
                    return true;
                }
                if (_originalPermissions.Count != currentPermissions.Count)
                {
                    //technically this should never happen, but go ahead and do the simple check
                    return true;
                }
                for (int i = 0; i < _originalPermissions.Count; i++)
                {
                    if (_originalPermissions[i] != currentPermissions[i])
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public string Title
        {
            get
            {
                return xTitle.Text;
            }
            set
            {
                xTitle.Text = value;
            }
        }

        #endregion Properties

        #region Event Handlers
        /// <summary>
        /// Setting another box here re-enters this handler when that box actually changes:
        /// unchecking SystemConfiguration unchecks SetupMode, and checking SetupMode checks
        /// SystemConfiguration, with the inner call matching no rule. Such a toggle therefore
        /// raises EventPermissionsChanged twice, inner call first.
        /// </summary>
        private void on_checkBoxCheckedChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if(checkBox == null)
            {
                return;
            }
            // The cast relies on the OperatorRights tag set in the constructor.
            OperatorRights currRight = (OperatorRights)checkBox.Tag;
            //enforce the business rules for the permissions
            if(currRight == OperatorRights.SystemConfiguration && checkBox.IsChecked == false)
            {
                //if we're unchecking SystemConfiguration then make sure to uncheck SetupMode
                _userRightCheckBoxes[(int)OperatorRights.SetupMode].IsChecked = false;
            }
            else if(currRight == OperatorRights.SetupMode && checkBox.IsChecked == true)
            {
                //if we're checking SetupMode then also check SystemConfiguration
                _userRightCheckBoxes[(int)OperatorRights.SystemConfiguration].IsChecked = true;
            }
            // Reports whether the boxes now differ from the baseline rather than that a box was
            // toggled, so toggling a box back sends false.
            EventsHelper.Fire(EventPermissionsChanged, HasChanged);
        }
        #endregion Event Handlers
    }
}
