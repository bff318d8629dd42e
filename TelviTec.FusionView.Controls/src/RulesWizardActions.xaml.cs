/*
 * A WPF user control for the actions step of a rules wizard. It copies a RuleEditManager's action
 * flags, priority, message text, maximum alarm duration and alarm outputs into check boxes and
 * fields, and writes the user's edits back. The manager is set once through the write-only
 * property. updateControls runs each time the control becomes visible and after each action
 * change, then sets _isInitialized, and the main change handlers ignore events until that flag is
 * set. Alarm output names are fetched on a background thread for the single video server behind
 * the rules' channel cameras, and cached together with that server's id.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using FVConfig = TelviTec.FusionView.Utilities.Config;
using TelviTec.FusionView.UISupport;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for RulesWizardActions.xaml
    /// </summary>
    public partial class RulesWizardActions : UserControl
    {
        /// <summary>
        /// Set to true at the end of updateControls and never reset. onRuleActionSelected and
        /// on_MaxDurationChanged do nothing while it is false.
        /// </summary>
        bool _isInitialized;
        /// <summary>
        /// Assigned only once, through the RuleEditManager setter. Most methods use it without a
        /// null check, so it must be set before the control is shown.
        /// </summary>
        RuleEditManager _ruleEditManager;

        /// <summary>
        /// Output check boxes in index order: box i shows output name i and mirrors
        /// CommonAlarmOutputs[i].
        /// </summary>
        private List<ControlLib.ViqCheckBox> _alarmOutputs = new List<ControlLib.ViqCheckBox>();
        /// <summary>
        /// Id of the server whose names are held in _videoServerOutputNames. It is set only after a
        /// successful fetch, so any other id triggers a new fetch.
        /// </summary>
        private ServerViqID _videoServerId;
        /// <summary>
        /// Filled by the background fetch and null until the first fetch succeeds.
        /// </summary>
        private string[] _videoServerOutputNames = null;

        public RulesWizardActions()
        {
            InitializeComponent();

            // The order of these adds fixes the mapping from box index to alarm output index.
            _alarmOutputs.Add(xOutput1);
            _alarmOutputs.Add(xOutput2);
            _alarmOutputs.Add(xOutput3);
            _alarmOutputs.Add(xOutput4);
            _alarmOutputs.Add(xOutput5);

            this.Background = System.Windows.Media.Brushes.Transparent;

            foreach (ControlLib.ViqCheckBox cb in _alarmOutputs)
            {
                cb.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            }
        }

        //------------------------------------------------
        public RuleEditManager RuleEditManager
        {
            set 
            {
                // A second assignment is only logged through Logger.Fail, and the first manager is
                // kept.
                if (_ruleEditManager == null)
                {
                    _ruleEditManager = value;
                    LayoutRoot.Enable(_ruleEditManager.EditingAllowed);
                    xTextMessage.Text = _ruleEditManager.TextMessage;
                    xPriority.Value = _ruleEditManager.Priority;
                }
                else
                {
                    Logger.Fail("Rule edit manager is already initialized");
                }
            }
        }

        //------------------------------
        public string TextMessage { get { return this.xTextMessage.Text; } }

        /// <summary>
        /// True if any rule's camera has continuous audio on, and false when there are no rules.
        /// Only xRecordAudioCheckChanged reads it.
        /// </summary>
        bool isContinuousAudioOnCamera
        {
            get
            {
                if (_ruleEditManager.NumberOfRules > 0)
                {
                    foreach (UIRule rule in _ruleEditManager.Rules)
                    {
                        UICamera camera = rule.Camera;
                        if (camera != null && camera.IsContinuousAudio)
                            return true;
                    }
                }
                return false;
            }
        }

        //----------------------------- --

        void updateControls()
        {
            // When FVConfig.Alive is false nothing is refreshed, and _isInitialized stays
            // unchanged.
            if (FVConfig.Alive == false)
                return;

            Logger.Assert(this._ruleEditManager != null);

            updateCheckBoxesFromRuleEditManager();
            this.xPriority.Value = this._ruleEditManager.Priority;
            this.xTextMessage.Text = this._ruleEditManager.TextMessage;
            // The message box is editable only while the manager reports a message common to all
            // rules.
            this.xTextMessage.IsEnabled = this._ruleEditManager.RuleMessageCommon;
            updateMaxDurationControls();
            this._isInitialized = true;
        }

        //----------------------------- --
        void updateMaxDurationControls()
        {
            bool hide = false;
            bool enable = true;
            // The handler is detached so that setting Value or SetTextEmpty below is not written
            // back to the manager; it is attached again at the end.
            xMaxDurationMinutes.ValueChanged -= on_MaxDurationChanged;
            // Ends as null with no rules, as true only if every rule is an alarm rule, and as
            // false once any non-alarm rule is seen, even if alarm rules follow.
            bool? hasAlarmRules = null;
            // Set when any alarm rule has a negative duration, which this control treats as never
            // terminating.
            bool happyToBeInfinite = false;
            foreach (UIRule rule in _ruleEditManager.Rules)
            {
                if (rule.Activity.type == (int)FusionModel.VideoActivity_type.VideoAlarm)    // Alarm
                {
                    if (hasAlarmRules == null)
                        hasAlarmRules = true;
                    if (rule.MaxAlarmDurationSec < 0)
                        happyToBeInfinite = true;
                }
                else
                {
                    hasAlarmRules = false;
                }
            }

            // If the rules differ in duration, the field is blanked. It is also disabled when some
            // rule is not an alarm and some alarm rule never terminates.
            if (_ruleEditManager.MaxAlarmDurationCommon == false)
            {
                hide = true;
                if (hasAlarmRules == false && happyToBeInfinite)    // Disable if some rules are motion-only
                    enable = false;
            }
            else
            {
                // Capped at 3600 seconds and shown in whole minutes: 5400 gives 3600 and 60
                // minutes, and 150 gives 2 minutes. A negative value checks "terminate never" and
                // blanks the field.
                int step = Math.Min(3600, _ruleEditManager.MaxAlarmDurationSec);
                if (step >= 0)
                {
                    xMaxDurationMinutes.Value = step / 60;
                    this.xTerminateNever.IsChecked = false;
                }
                else
                {
                    hide = true;
                    this.xTerminateNever.IsChecked = true;
                }
            }

            // A schedule activity, either the manager's own or, when that is null, any rule's,
            // disables and blanks the duration.
            if (_ruleEditManager.Activity != null)
            {
                if (_ruleEditManager.Activity.type == (int)FusionModel.VideoActivity_type.ActivitySchedule)
                {
                    enable = false;
                    hide = true;
                }
            }
            else
            {
                foreach (var r in _ruleEditManager.Rules)
                {
                    if (r.Activity.type == (int)FusionModel.VideoActivity_type.ActivitySchedule)
                    {
                        enable = false;
                        hide = true;
                        break;
                    }
                }
            }
            if (hide)
                xMaxDurationMinutes.SetTextEmpty();

            // "Terminate never" is shown only when every rule is an alarm rule. When it is
            // checked, only the inner minutes panel is disabled.
            xTerminateNever.Visibility = Visibility.Hidden;
            if (hasAlarmRules == true)
            {
                xTerminateNever.Visibility = Visibility.Visible;
                if (this.xTerminateNever.IsChecked == true)
                {
                    xMaxDurationMinutesPanel.Enable(false);
                }
            }
            xMaxDurationPanel.Enable(enable);

            xMaxDurationMinutes.ValueChanged += on_MaxDurationChanged;
        }

        //------------------------------------------------
        void updateCheckBoxesFromRuleEditManager()
        {
            // Each of the four main check boxes mirrors the matching action flag in the manager.
            xSendAlarm.IsChecked = _ruleEditManager.IsActionEnabled(RuleActionType.XEventActionType_Alarm);
            xAlarmOutput.IsChecked = _ruleEditManager.IsActionEnabled(RuleActionType.XEventActionType_Relay);
            xVideoRecordQuality.IsChecked = _ruleEditManager.IsActionEnabled(RuleActionType.XEventActionType_Raw);
            xNotificationEmail.IsChecked = _ruleEditManager.IsActionEnabled(RuleActionType.XEventActionType_Email);

            // Text updates ...
            if (_ruleEditManager.NumberOfRules == 0)
            {
                // The audio label explains why audio may be unavailable: there are no cameras, or
                // some cameras are channels.
                this.xRecordAudio.Content = this.xRecordAudioNeedCameraText.Text;
            }
            else if (_ruleEditManager.SomeCamerasAreChannels)
            {
                this.xRecordAudio.Content = this.xRecordAudioNotForChannelsText.Text;
            }
            else
            {
                this.xRecordAudio.Content = this.xRecordAudioShortText.Text;
            }


            // The audio state is treated as fixed when the cameras plainly lack audio input, or
            // have it with continuous audio matching. For example, input true with continuous
            // audio on gives true: the audio action is forced on and the box locked. Input true
            // with continuous audio off gives null: the box is left to the user, but only while
            // video recording is checked.
            bool? b = this._ruleEditManager.CamerasHaveAudioInput;
            if (b == true && b != _ruleEditManager.CamerasHaveContinuousAudioOn)
            {
                b = null;
            }
            if (b != null)
            {
                this._ruleEditManager.SetActionTypeEnabled(RuleActionType.XEventActionType_Audio, b);
                this.xRecordAudio.Enable(false);
                this.xRecordAudio.IsChecked = b;
            }
            else
            {
                if (this.xVideoRecordQuality.IsChecked == true)
                {
                    this.xRecordAudio.Enable(true);
                    this.xRecordAudio.IsChecked = this._ruleEditManager.IsActionEnabled(RuleActionType.XEventActionType_Audio);
                }
                else
                {
                    this.xRecordAudio.Enable(false);
                }
            }

            // Alarm outputs are refreshed first. The schedule check then sets IsEnabled on the
            // four action boxes.
            updateAlarmOutputs();

            disableActionsIfActivityScheduleStarted();
        }

        //-------------------------------------------------
        void updateAlarmOutputs()
        {
            // The panel is hidden first and shown only when the rules' channel cameras share
            // exactly one parent server. With none or several servers it stays collapsed.
            this.xAlarmOutputPanel.Visibility = Visibility.Collapsed;
            List<ServerViqID> videoServerIDs = new List<ServerViqID>();
            foreach (UIRule r in _ruleEditManager.Rules)
            {
                if (r.Camera != null && r.Camera.IsChannel)
                {
                    if (!videoServerIDs.Contains(r.Camera.ParentID))
                        videoServerIDs.Add(r.Camera.ParentID);
                }
            }
            this.xAlarmOutput.Enable(_ruleEditManager.Rules.Count>0);
            if (videoServerIDs.Count == 1)
            {
                this.xAlarmOutputPanel.Enable(this.xAlarmOutput.IsChecked == true);
                // On a new server, all output boxes are cleared and the names are fetched on a
                // below-normal priority thread. The second callback receives the exception, or
                // null on success.
                if (videoServerIDs[0] != this._videoServerId)   // Check if server has changed
                {
                    UICamera videoServer = DataManager.GetInstance().FindCamera(videoServerIDs[0]);
                    // If the server is not found, the method returns with the panel collapsed and
                    // the cached id unchanged.
                    if (videoServer == null)
                        return;

                    foreach (ControlLib.ViqCheckBox cb in this._alarmOutputs)
                    {
                        cb.IsChecked = false;
                    }

                    // Update rule server
                    MiscUtils.DoThread("GetAlarmOutputNames_" + videoServerIDs[0].ToStringShort(), 100000,
                        () =>
                        {
                            string[] names;
                            // The first out value, the input names, is discarded. The output names
                            // go straight into the cached field.
                            PsiaSettingsProvider.GetAlarmIoNames(videoServer, out names, out this._videoServerOutputNames);
                        },
                        (Exception ex) =>
                        {
                            if (ex != null)
                            {
                                Logger.GetInstance().WriteError("Failed to get IO names for " + videoServerIDs[0].ToStringShort());
                            }
                            else
                            {
                                // The id is recorded only on success, so a failed fetch is tried
                                // again on the next refresh.
                                _videoServerId = videoServerIDs[0];
                                this.xAlarmOutputPanel.Visibility = Visibility.Visible;
                                updateAlarmOutputNames();
                            }
                        },
                        System.Threading.ThreadPriority.BelowNormal);

                }
                else
                {
                    this.xAlarmOutputPanel.Visibility = Visibility.Visible;
                    updateAlarmOutputNames();
                }
            }
        }

        // ---------------------------
        void updateAlarmOutputNames()
        {
            // Stops at the shorter of the name list and the five boxes. For example, a server with
            // four outputs fills boxes 0 to 3, and box 4 keeps its previous content.
            for (int i = 0; i < _videoServerOutputNames.Length && i < _alarmOutputs.Count; ++i)
            {
                ControlLib.ViqCheckBox cb = _alarmOutputs[i];
                cb.Content = _videoServerOutputNames[i];
                cb.IsChecked = _ruleEditManager.CommonAlarmOutputs[i];
            }
        }

        //------------------------------------------------
        void disableActionsIfActivityScheduleStarted()
        {
            // During a schedule activity the four action boxes are disabled; otherwise all four
            // are enabled again.
            if (_ruleEditManager.Activity != null && _ruleEditManager.Activity.type == Activity.typeSOI_SCHEDULE)
            {
                xSendAlarm.IsEnabled = false;
                xAlarmOutput.IsEnabled = false;
                xVideoRecordQuality.IsEnabled = false;
                xNotificationEmail.IsEnabled = false;
            }
            else
            {
                xSendAlarm.IsEnabled = true;
                xAlarmOutput.IsEnabled = true;
                xVideoRecordQuality.IsEnabled = true;
                xNotificationEmail.IsEnabled = true;
            }
        }

        //--------------------------------------------------------
        public bool ValidateAlarmOutputs()
        {
            // Returns false only when there are rules, the alarm output action is checked, the
            // output panel is visible, and none of the five boxes is checked.
            if (_ruleEditManager.Rules.Count > 0)
            {
                // at least one alarm output should be selected if action is checked
                if (this.xAlarmOutput.IsChecked == true && xAlarmOutputPanel.Visibility == Visibility.Visible)    // Only check if alarm outputs are configurable
                {
                    bool foundOne = false;
                    foreach (ControlLib.ViqCheckBox cb in _alarmOutputs)
                    {
                        if (cb.IsChecked == true)
                        {
                            foundOne = true;
                            break;
                        }
                    }
                    if (!foundOne)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        //--------------------------------------------------------
        void onRuleActionSelected(object sender, RoutedEventArgs e)
        {
            // Events raised while hidden, or before the first refresh, are not written to the
            // manager.
            if (!this.IsVisible || !_isInitialized)
                return;

            this._ruleEditManager.SetActionTypeEnabled(RuleActionType.XEventActionType_Relay, this.xAlarmOutput.IsChecked);
            this._ruleEditManager.SetActionTypeEnabled(RuleActionType.XEventActionType_Alarm, this.xSendAlarm.IsChecked);

            // Enable if user didn't check continuous audition
            this.xRecordAudio.Enable(true);
            // Unlike the refresh, any disagreement with continuous audio gives null here. For
            // example, input false with continuous audio on makes b null.
            bool? b = this._ruleEditManager.CamerasHaveAudioInput;
            if (b != null && b != _ruleEditManager.CamerasHaveContinuousAudioOn)
            {
                b = null;
            }
            if (b != null)
            {
                this.xRecordAudio.IsChecked = b;
                this.xRecordAudio.Enable(false);
            }

            // With recording checked, Raw is enabled and audio follows the box. Otherwise Raw is
            // turned off, Video is turned on, and audio is enabled only if b is true.
            if (this.xVideoRecordQuality.IsChecked == true)
            {
                this._ruleEditManager.SetActionTypeEnabled(RuleActionType.XEventActionType_Raw, true);
                bool b3 = this.xRecordAudio.IsChecked == true;
                this._ruleEditManager.SetActionTypeEnabled(RuleActionType.XEventActionType_Audio, b3);
            }
            else
            {
                this._ruleEditManager.SetActionTypeEnabled(RuleActionType.XEventActionType_Raw, false);
                this._ruleEditManager.SetActionTypeEnabled(RuleActionType.XEventActionType_Video, true);
                this.xRecordAudio.IsChecked = b == true;
                this._ruleEditManager.SetActionTypeEnabled(RuleActionType.XEventActionType_Audio, b == true);
            }

            // A schedule activity forces the e-mail action off whatever the box shows.
            if (_ruleEditManager.Activity != null && _ruleEditManager.Activity.type == Activity.typeSOI_SCHEDULE)
            {
                _ruleEditManager.SetActionTypeEnabled(RuleActionType.XEventActionType_Email, false);
            }
            else
            {
                _ruleEditManager.SetActionTypeEnabled(RuleActionType.XEventActionType_Email, xNotificationEmail.IsChecked);
            }
            // Reads the manager back into every control, so the boxes show the flags as the
            // manager stored them.
            updateControls();
        }

        //------------------------------
        private void xRecordAudioCheckChanged(object sender, RoutedEventArgs e)
        {   // This protects camera settings (audio: on) being saved when checking then unchecking audio record action
            // When a camera has continuous audio, unchecking while the audio action is on sets the
            // box to indeterminate and turns the action off. If the box ends up unchecked while
            // the action is already off, it is checked again and the action turned on.
            if (isContinuousAudioOnCamera)
            {
                if (xRecordAudio.IsChecked == true)
                {
                    _ruleEditManager.SetActionTypeEnabled(RuleActionType.XEventActionType_Audio, true);
                }
                else if (_ruleEditManager.IsActionEnabled(RuleActionType.XEventActionType_Audio) == true)
                {
                    xRecordAudio.IsChecked = null;
                    _ruleEditManager.SetActionTypeEnabled(RuleActionType.XEventActionType_Audio, false);
                }
                else
                {
                    xRecordAudio.IsChecked = true;
                    _ruleEditManager.SetActionTypeEnabled(RuleActionType.XEventActionType_Audio, true);
                }
            }
            else
            {
                onRuleActionSelected(sender, e);
            }
        }
        //------------------------------
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // Refreshing on each show picks up manager changes made while the control was
                // hidden.
                updateControls();
            }
        }
        //-------------------------------
        private void RuleActionsPrioritySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is truncated to an int.
            _ruleEditManager.Priority = (int)this.xPriority.Value;
        }
        //--------------------------------
        private void xTextMessage_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing any text marks the message as common to all rules. Clearing the text does not
            // undo that.
            if (this.xTextMessage.Text != string.Empty)
            {
                _ruleEditManager.RuleMessageCommon = true;
            }
        }

        //--------------------------------------------
        private void on_MaxDurationChanged(ControlLib.NumericUpDown sender, int newValue)
        {
            // Neither argument is read; the value comes from the control, which lets
            // on_TerminateNeverChanged call this with null and -1.
            if (!(this.IsVisible && _isInitialized))
                return;
            xMaxDurationMinutesPanel.Enable(true);
            // "Never" is stored as -1 seconds, and the minutes panel is disabled.
            if (xTerminateNever.IsVisible && xTerminateNever.IsChecked == true)
            {
                xMaxDurationMinutesPanel.Enable(false);
                _ruleEditManager.MaxAlarmDurationSec = -1;
                return;
            }
            // The value is kept between 1 and 60 minutes by a correction made 10 ms later. The
            // out-of-range value is stored first: 0 stores 0, and 90 stores 5400. If the
            // correction raises ValueChanged, this runs again and stores 60 or 3600.
            if (xMaxDurationMinutes.Value == 0)
            {
                MiscUtils.DoAfterMilliseconds(10, () =>
                {
                    xMaxDurationMinutes.Value = 1;
                });
            }
            else if (xMaxDurationMinutes.Value > 60)
            {
                MiscUtils.DoAfterMilliseconds(10, () =>
                {
                    xMaxDurationMinutes.Value = 60;
                });
            }
            _ruleEditManager.MaxAlarmDurationSec = xMaxDurationMinutes.Value * 60;
        }

        //--
        // This function handles SOI collection updates.  
        //

        public void OnSoiCollectionChanged(List<UISensor> sensors)
        {
            // Collects servers as updateAlarmOutputs does, but fetches no names. The alarm output
            // box is disabled when the cameras span several servers, and is also unchecked when
            // there are no rules.
            xAlarmOutputPanel.Visibility = Visibility.Collapsed;
            List<ServerViqID> videoServerIDs = new List<ServerViqID>();
            foreach (UIRule r in _ruleEditManager.Rules)
            {
                if (r.Camera != null && r.Camera.IsChannel)
                {
                    if (!videoServerIDs.Contains(r.Camera.ParentID))
                        videoServerIDs.Add(r.Camera.ParentID);
                }
            }

            xAlarmOutput.Enable(videoServerIDs.Count <= 1);  // Mixed camera types is not caring for Alarm outputs.
            if (_ruleEditManager.Rules.Count == 0)
            {
                xAlarmOutput.Enable(false);
                xAlarmOutput.IsChecked = false;
            }

            if (videoServerIDs.Count == 1)
            {
                xAlarmOutputPanel.Visibility = Visibility.Visible;
                xAlarmOutputPanel.Enable(xAlarmOutput.IsChecked == true);
            }

        }

        //---------------------------------------------
        private void on_AlarmOutputSelectionChanged(object sender, RoutedEventArgs e)
        {
            // The box's Tag holds the output index as text, parsed by Util.ParseIntNeutral.
            ControlLib.ViqCheckBox cb = sender as ControlLib.ViqCheckBox;
            int outputIndex = Util.ParseIntNeutral(cb.Tag as string);
            _ruleEditManager.SetAlarmOutputEnabled(outputIndex, cb.IsChecked);
        }

        // -------------------
        private void on_TerminateNeverChanged(object sender, RoutedEventArgs e)
        {
            // Calls the duration handler so that either -1 or the current minutes value is written
            // to the manager.
            xMaxDurationMinutesPanel.Enable(xTerminateNever.IsChecked != true);
            on_MaxDurationChanged(null, -1);
        }
    }
}
