/*
 * Shows a read-only summary of the rules held by a RuleEditManager. Once the manager is assigned,
 * each list-changed event clears every field and, when rules exist, refills the name, object,
 * activity sentence, schedule, sensitivity and action list from the manager's string properties.
 * Sensors of interest are handled apart from this: DisplaySois hands the sensors to the panel, and
 * each rule change only refreshes that panel.
 */
using System.Collections.Generic;
using System.Windows.Controls;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;


namespace TelviTec.FusionView.Controls
{
    public partial class RulesDescription : UserControl
    {
        /// <summary>
        /// Null until the RuleEditManager property is set; the handler is subscribed in that
        /// setter, so onRuleListChanged never runs with this field unset.
        /// </summary>
        private RuleEditManager _ruleEditManager;

        public RulesDescription()
        {
            InitializeComponent();
        }

        public RuleEditManager RuleEditManager
        {
            set
            {
                Logger.Assert(value != null);
                _ruleEditManager = value;
                _ruleEditManager.EventRuleListChanged += new GenericEventHandler(onRuleListChanged);
            }
        }

        public void DisplaySois(List<UISensor> sensors)
        {
            xSoiPanel.Sensors = sensors;
        }


        #region Event Handlers

        private void onRuleListChanged()
        {
            xRuleName.Content = "";
            xObject.Content = "";
            xActivity.Text = "";
            xRuleScheduleDays.Content = "";
            xRuleScheduleTimes.Content = "";
            xRuleScheduleHolidays.Content = "";
            xSensitivity.Content = string.Empty;
            xRuleActionDetails.Items.Clear();
            xSoiPanel.Refresh();

            // The fields are cleared first so that an empty rule list leaves a blank description
            // rather than the previous rule's text.
            if (!_ruleEditManager.HasRules) return;

            xRuleName.Content = _ruleEditManager.RuleName;

            xObject.Content = _ruleEditManager.ObjectTypeString;

            // The object-missing wording is used only when the activity type is common and is
            // object-missing; in every other case the sentence is built from the type and
            // parameter strings.
            if (_ruleEditManager.ActivityTypeCommon && _ruleEditManager.Activity.type == Activity.typeOBJECT_MISSING)
			{
                xActivity.Text = _ruleEditManager.ActivityObjectMissingDescription;
            }
            else
            {
                xActivity.Text = _ruleEditManager.ActivityTypeString;

                string param = _ruleEditManager.ActivityParamString;
                if (param != "")
                {
                    // With type "Loitering", param "in zone" and a zero first time, this yields
                    // "Loitering.  in zone." after the period check below; with a nonzero time it
                    // yields "Loitering in zone.".
                    if (_ruleEditManager.ActivityTime1Sec == 0)
                    {
                        xActivity.Text += ". ";
                    }

                    xActivity.Text += " " + param;
                }

                // Trim lets text that ends in a period followed by spaces count as already
                // terminated, so no second period is added.
                if (!xActivity.Text.Trim().EndsWith("."))
                {
                    xActivity.Text += ".";
                }
            }
            
            xRuleScheduleDays.Content = _ruleEditManager.DaysAsString;
            xRuleScheduleTimes.Content = _ruleEditManager.TimeIntervalsAsString;
            xRuleScheduleHolidays.Content = _ruleEditManager.HolidayScheduleUsageAsString;

            // When SensitivityLevelCommon is false the field stays blank rather than showing any
            // single level.
            if (_ruleEditManager.SensitivityLevelCommon)
            {
                xSensitivity.Content = _ruleEditManager.Sensitivity.ToString();
            }
            else
            {
                xSensitivity.Content = string.Empty;
            }

            xRuleActionDetails.Items.Clear();
            foreach (string action in _ruleEditManager.ActionsStringList)
            {
                xRuleActionDetails.Items.Add(action);
            }

            // The maximum alarm duration, when present, is listed after all actions as one more
            // entry.
            string alarmDuration = _ruleEditManager.MaxAlarmDurationString;
            if (alarmDuration != "")
            {
                xRuleActionDetails.Items.Add(alarmDuration);
            }
        }
        #endregion
    }
}
