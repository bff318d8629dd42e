using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.ControlLib
{
    /// <summary>
    /// Base of a camera settings page. A control under ControlsRoot whose Tag is a setting name
    /// ("!" before it for the radio button meaning the opposite) is bound to that setting:
    /// Init lists it in SettingNames, RefreshUI shows the setting's value in it, and a user change
    /// of a text box, check box, radio button, slider or address box is written back (a combo box is
    /// left to its page's own handler). The first showing loads the page's settings groups. The
    /// static ApplyButton, Hider and ElementsToDisable are those of the settings window now open.
    /// </summary>
    public class SettingsControl : UserControl
    {
        protected static Logger _log = Logger.GetInstance();

        protected static Button _applyButton;
        protected static FrameworkElement _hider;
        protected static List<UIElement> _elementsToDisable;

        public static bool SuppressFireEventLeavingSettingsPage;

        /// <summary>A page was shown (true) or hidden (false).</summary>
        public static event GenericEventHandler<SettingsControl, bool> EventLeavingSettingsPage;

        /// <summary>A setting that all channels share was changed on this page (name, value).</summary>
        public event GenericEventHandler<string, string> EventCommonSettingChanged;
        public event GenericEventHandler EventFirstLoaded;
        public event GenericEventHandler EventFirstVisible;

        protected CameraSettingsManager _settingsMgr;
        protected UICamera _currentCamera;
        protected List<CameraSettingsManager> _allSettingsManagers = new List<CameraSettingsManager>();
        protected List<SettingsControl> _subPages = new List<SettingsControl>();
        protected string _pageName = "";
        protected bool _initialized;
        protected bool _refreshedInternally;
        protected bool _weAreRefreshingBaseUI;
        protected bool _changed;
        /// <summary>True: the first-showing work (LoadSpecific, RefreshUI, EventFirstVisible) runs once
        /// for the page's life; false: again at the first showing after each new settings manager.</summary>
        protected bool OnceIsGoodEnough;
        /// <summary>Whether a text on the hider stands low on this page.</summary>
        protected bool _showHiderTextLow;

        private List<string> _settingNames = new List<string>();
        private string _settingsGroups;
        private readonly Dictionary<FrameworkElement, string> _boundControls = new Dictionary<FrameworkElement, string>();
        private bool _wasLoaded;
        private bool _wasVisible;
        /// <summary>The manager that this page's settings groups were last loaded into.</summary>
        private CameraSettingsManager _loadedManager;
        /// <summary>Loads still running under the hider, of any page.</summary>
        private static int _loadsRunning;

        static SettingsControl()
        {
            // Class handlers run before a radio button's own handlers, so where a page writes a
            // radio button itself its handler has the last word.
            EventManager.RegisterClassHandler(typeof(RadioButton), ToggleButton.CheckedEvent, new RoutedEventHandler(on_RadioButtonToggled));
            EventManager.RegisterClassHandler(typeof(RadioButton), ToggleButton.UncheckedEvent, new RoutedEventHandler(on_RadioButtonToggled));
        }

        public SettingsControl()
        {
            Loaded += on_Loaded;
            IsVisibleChanged += on_IsVisibleChanged;
        }

        public static Button ApplyButton
        {
            get { return _applyButton; }
            set { _applyButton = value; }
        }

        public static FrameworkElement Hider
        {
            get { return _hider; }
            set { _hider = value; }
        }

        public static List<UIElement> ElementsToDisable
        {
            get { return _elementsToDisable; }
            set { _elementsToDisable = value; }
        }

        /// <summary>The panel whose tagged controls are bound to settings; none by default.</summary>
        protected virtual Panel ControlsRoot
        {
            get { return null; }
        }

        public virtual CameraSettingsManager SettingsManager
        {
            get { return _settingsMgr; }
            set
            {
                _settingsMgr = value;
                _currentCamera = value == null ? null : value.Camera;
                if (!OnceIsGoodEnough)
                    _wasVisible = false;
                // A page shown while the user switches sub-camera (channel) reads the new one's
                // settings; a rebinding to a device or blade for Apply does not.
                if (IsVisible && value != null && value.Camera.IsChannel && value != _loadedManager)
                    loadAndRefresh(false);
            }
        }

        public virtual List<string> SettingNames
        {
            get { return _settingNames; }
            set { _settingNames = value ?? new List<string>(); }
        }

        public List<SettingsControl> SubPages
        {
            get { return _subPages; }
        }

        public bool RefreshedInternally
        {
            get { return _refreshedInternally; }
            set { _refreshedInternally = value; }
        }

        /// <summary>The settings group(s) of this page (comma separated): as set, or else the dotted
        /// prefix that all its setting names share.</summary>
        public string SettingsGroups
        {
            get { return _settingsGroups ?? SettingNamePrefix.Common(SettingNames); }
            set { _settingsGroups = value; }
        }

        /// <summary>Adds the tagged controls under ControlsRoot to SettingNames and binds them.</summary>
        public virtual void Init()
        {
            foreach (FrameworkElement element in _boundControls.Keys)
                attach(element, false);
            _boundControls.Clear();
            if (ControlsRoot != null)
                collectTagged(ControlsRoot);
        }

        /// <summary>Shows the values of the current settings manager in the tagged controls.</summary>
        public virtual void RefreshUI()
        {
            if (_settingsMgr == null)
                return;
            _weAreRefreshingBaseUI = true;
            try
            {
                foreach (KeyValuePair<FrameworkElement, string> bound in _boundControls)
                    show(bound.Key, bound.Value);
            }
            finally
            {
                _weAreRefreshingBaseUI = false;
            }
        }

        public virtual void ApplyChanges()
        {
        }

        /// <summary>"" when the page's values can be applied, else the message telling what is wrong.</summary>
        public virtual string ValidateChanges()
        {
            return "";
        }

        public virtual void Finish()
        {
        }

        /// <summary>Brings one of this page's sub-pages forward.</summary>
        public virtual void ShowPage(SettingsControl page)
        {
        }

        /// <summary>Loads what this page needs beyond the common settings; run before the page is first shown.</summary>
        public virtual void LoadSpecific()
        {
        }

        /// <summary>Adjusts the page each time it is shown.</summary>
        public virtual void AdjustOnVisible()
        {
        }

        public virtual void HandleCameraSelectionChanged()
        {
            LoadSpecific();
            RefreshUI();
            UpdateChangedStatus();
        }

        public void ImposeSettingsManagers(List<CameraSettingsManager> settingsManagers)
        {
            _allSettingsManagers = settingsManagers;
            foreach (SettingsControl page in _subPages)
                page.ImposeSettingsManagers(settingsManagers);
        }

        /// <summary>Reads this page's settings group(s) from the camera again, but for the excluded settings.</summary>
        public bool LoadSettingsGroupFromCamera(List<string> excluded = null)
        {
            return _settingsMgr.LoadSettingsFromCamera(System.Array.ConvertAll(SettingsGroups.Split(','), g => g.Trim()), excluded, out var err);
        }

        /// <summary>True when none of the page's settings differs from the camera's value.</summary>
        protected virtual bool AreSettingValuesSameAsCamera
        {
            get
            {
                if (_settingsMgr == null)
                    return true;
                foreach (string name in SettingNames)
                    if (_settingsMgr.IsChanged(name))
                        return false;
                return true;
            }
        }

        /// <summary>Apply is usable while this page or the settings manager holds a change.</summary>
        protected virtual void UpdateChangedStatus()
        {
            if (_applyButton == null || _settingsMgr == null)
                return;
            Misc.Enable(_applyButton, !AreSettingValuesSameAsCamera || _settingsMgr.UserSettingsAreDifferentFromCameraSettings);
        }

        protected void setOneParameter(string name, string value)
        {
            if (_settingsMgr == null || !_initialized || _settingsMgr[name] == value)
                return;
            _settingsMgr[name] = value;
            _changed = true;
            UpdateChangedStatus();
        }

        /// <summary>Logs a value of a setting that the page does not know.</summary>
        protected void LogBadValue(string settingName)
        {
            _log.WriteError("{0}: unexpected value \"{1}\" of setting {2}", _pageName,
                _settingsMgr == null ? "" : _settingsMgr[settingName], settingName);
        }

        protected void FireEventCommonSettingChanged(string name, string value)
        {
            EventCommonSettingChanged?.Invoke(name, value);
        }

        /// <summary>
        /// True when the embedded date/time would stand at the same place as the camera title:
        /// a new title location against a shown date/time, or (checkTitleToo) a new date/time
        /// location against a shown title.
        /// </summary>
        protected bool IsEmbeddedTimeConflictingWithTitle(string newLocation, bool checkTitleToo)
        {
            if (_settingsMgr == null)
                return false;
            if (checkTitleToo)
                return !string.IsNullOrEmpty(_settingsMgr["Video.Icvrhd.Basic.CameraTitle.Text"])
                    && _settingsMgr["Video.Icvrhd.Basic.CameraTitle.Location"] == newLocation;
            return Util.Good(_settingsMgr["Video.Icvrhd.Basic.DateTime.Enabled"]).ToLower() == "true"
                && _settingsMgr["Video.Icvrhd.Basic.DateTime.Location"] == newLocation;
        }

        private void collectTagged(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                FrameworkElement element = child as FrameworkElement;
                if (element == null)
                    continue;
                string tag = element.Tag as string;
                string name = tag == null ? null : tag.TrimStart('!');
                if (name != null && name.Contains(".") && char.IsLetter(name[0]))
                {
                    if (!_settingNames.Contains(name))
                        _settingNames.Add(name);
                    _boundControls[element] = tag;
                    attach(element, true);
                }
                collectTagged(element);
            }
        }

        private void attach(FrameworkElement element, bool indeed)
        {
            if (element is TextBox)
            {
                ((TextBox)element).TextChanged -= on_BoundControlChanged;
                if (indeed) ((TextBox)element).TextChanged += on_BoundControlChanged;
            }
            else if (element is ToggleButton && !(element is RadioButton))   // radio buttons: on_RadioButtonToggled
            {
                ((ToggleButton)element).Checked -= on_BoundControlChanged;
                ((ToggleButton)element).Unchecked -= on_BoundControlChanged;
                if (indeed) { ((ToggleButton)element).Checked += on_BoundControlChanged; ((ToggleButton)element).Unchecked += on_BoundControlChanged; }
            }
            else if (element is RangeBase)
            {
                ((RangeBase)element).ValueChanged -= on_BoundControlChanged;
                if (indeed) ((RangeBase)element).ValueChanged += on_BoundControlChanged;
            }
            else if (element is IPAddressBox)
            {
                ((IPAddressBox)element).Changed -= on_AddressChanged;
                if (indeed) ((IPAddressBox)element).Changed += on_AddressChanged;
            }
        }

        private void show(FrameworkElement element, string tag)
        {
            string value = Util.Good(_settingsMgr[tag.TrimStart('!')]);
            bool truth = value.ToLower() == "true" || value == "1";
            int number;
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
            if (element is TextBox)
                ((TextBox)element).Text = value;
            else if (element is TextBlock)
                ((TextBlock)element).Text = value;
            else if (element is RadioButton)
                ((RadioButton)element).IsChecked = BoundSetting.IsOn(tag, truth);
            else if (element is ToggleButton)
                ((ToggleButton)element).IsChecked = truth;
            else if (element is Selector)
                ((Selector)element).SelectedIndex = number;
            else if (element is RangeBase)
                ((RangeBase)element).Value = number;
            else if (element is NumericUpDown)
                ((NumericUpDown)element).Value = number;
            else if (element is IPAddressBox)
                ((IPAddressBox)element).Address = value;
        }

        private void on_BoundControlChanged(object sender, RoutedEventArgs e)
        {
            if (_weAreRefreshingBaseUI || _refreshedInternally)
                return;
            FrameworkElement element = (FrameworkElement)sender;
            string value;
            if (element is TextBox)
                value = ((TextBox)element).Text;
            else if (element is ToggleButton)
                value = ((ToggleButton)element).IsChecked == true ? "true" : "false";
            else
                value = ((int)((RangeBase)element).Value).ToString(CultureInfo.InvariantCulture);
            setOneParameter(_boundControls[element].TrimStart('!'), value);
        }

        private void on_AddressChanged(IPAddressBox box)
        {
            if (!_weAreRefreshingBaseUI && !_refreshedInternally)
                setOneParameter(_boundControls[box].TrimStart('!'), box.Address);
        }

        /// <summary>A tagged radio button of the page above it was checked or unchecked.</summary>
        private static void on_RadioButtonToggled(object sender, RoutedEventArgs e)
        {
            RadioButton radio = (RadioButton)sender;
            for (DependencyObject o = LogicalTreeHelper.GetParent(radio); o != null; o = LogicalTreeHelper.GetParent(o))
            {
                SettingsControl page = o as SettingsControl;
                if (page != null && page._boundControls.ContainsKey(radio))
                {
                    page.writeRadioButton(page._boundControls[radio], radio.IsChecked == true);
                    return;
                }
            }
        }

        /// <summary>Writes a tagged radio button's value in its setting's own type ("1"/"0" for an
        /// integer setting, "true"/"false" for a yes/no one), as the pages' own handlers do.</summary>
        private void writeRadioButton(string tag, bool isChecked)
        {
            if (_weAreRefreshingBaseUI || _refreshedInternally || !_initialized || _settingsMgr == null)
                return;
            string name = tag.TrimStart('!');
            string before = _settingsMgr[name];
            _settingsMgr.SetValueFromBoolean(name, BoundSetting.IsOn(tag, isChecked));
            if (_settingsMgr[name] == before)
                return;
            _changed = true;
            UpdateChangedStatus();
        }

        private void on_Loaded(object sender, RoutedEventArgs e)
        {
            if (_wasLoaded)
                return;
            _wasLoaded = true;
            EventFirstLoaded?.Invoke();
        }

        private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible && _settingsMgr != null && (!_wasVisible || _loadedManager != _settingsMgr))
                loadAndRefresh(!_wasVisible);
            else if (IsVisible && _settingsMgr != null && _loadsRunning == 0 && _hider != null)
                _hider.Visibility = Visibility.Hidden;
            if (IsVisible)
                AdjustOnVisible();
            if (!SuppressFireEventLeavingSettingsPage)
                EventLeavingSettingsPage?.Invoke(this, IsVisible);
        }

        /// <summary>
        /// Loads the page's settings groups into its manager unless this page did so already
        /// (keeping the values the user changed there), and on a first showing runs LoadSpecific,
        /// both off the GUI thread under the hider; then refreshes the page, on a first showing
        /// raises EventFirstVisible, and lowers the hider once no load is left. A page without
        /// settings groups does this at once.
        /// </summary>
        private void loadAndRefresh(bool first)
        {
            bool load = _loadedManager != _settingsMgr;
            _loadedManager = _settingsMgr;
            if (first)
                _wasVisible = true;
            GenericEventHandler<System.Exception> done = ex =>
            {
                _loadsRunning--;
                if (ex != null)
                    _log.WriteError("{0}: loading the settings failed: {1}", _pageName, ex.Message);
                RefreshUI();
                if (first)
                    EventFirstVisible?.Invoke();
                if (_loadsRunning == 0 && _hider != null)
                    _hider.Visibility = Visibility.Hidden;
            };
            _loadsRunning++;
            if (SettingsGroups == "")
            {
                if (first)
                    LoadSpecific();
                done(null);
                return;
            }
            if (_hider != null)
                _hider.Visibility = Visibility.Visible;
            CameraSettingsManager settingsMgr = _settingsMgr;
            MiscUtils.DoThread("LoadSettings_" + Name, 99000, () =>
            {
                lock (settingsMgr)
                {
                    if (load && !LoadSettingsGroupFromCamera(settingsMgr.GetListOfSettingNamesByPrefix("").FindAll(settingsMgr.IsChanged)))
                        _log.WriteError("{0}: could not read the settings {1} from the camera", _pageName, SettingsGroups);
                    if (first)
                        LoadSpecific();
                }
            }, done);
        }
    }

    /// <summary>Tag arithmetic of SettingsControl's bound radio buttons.</summary>
    public static class BoundSetting
    {
        /// <summary>The check of a radio button tagged with tag for a yes/no value, and the value
        /// that its check stands for: the same, or the opposite under a "!" tag.</summary>
        public static bool IsOn(string tag, bool isChecked)
        {
            return isChecked != tag.StartsWith("!");
        }
    }

    /// <summary>Setting-name arithmetic of SettingsControl.</summary>
    public static class SettingNamePrefix
    {
        /// <summary>The longest dotted prefix shared by all names, without the last part of any
        /// ("Video.Basic" for "Video.Basic.A" and "Video.Basic.B"); "" when there are none.</summary>
        public static string Common(IList<string> names)
        {
            if (names.Count == 0)
                return "";
            string[] common = names[0].Split('.');
            int length = common.Length - 1;
            foreach (string name in names)
            {
                string[] parts = name.Split('.');
                length = System.Math.Min(length, parts.Length - 1);
                for (int i = 0; i < length; i++)
                    if (parts[i] != common[i])
                        length = i;
            }
            return string.Join(".", common, 0, length);
        }
    }
}
