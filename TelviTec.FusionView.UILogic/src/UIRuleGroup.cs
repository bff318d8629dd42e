/*
 * Presents a set of rules sharing one name as a single item for display and editing. Display
 * properties are read from the first rule or summarised across all rules. The Enabled setter
 * pushes the state to every rule and then to EnableRulesManager. Permission checks ask
 * SecurityManager about each rule's camera. Property-change notifications are suppressed while the
 * group is empty, and SendPropertyChanged refreshes all display properties twice after short
 * delays through a private event.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// This is a wrapper around various rules that put together make up
    /// "one" or "indistinguishable" rules. These are treated as a unit
    /// to the user for modifying or deleting.
    /// </summary>
    public class UIRuleGroup : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Private event subscribed in the constructor; SendPropertyChanged fires it to start the
        /// delayed refresh.
        /// </summary>
        private event GenericEventHandler EventSendPropertyChanged;
        /// <summary>
        /// Fetched on first use in the Enabled setter.
        /// </summary>
        private EnableRulesManager _enableRulesManager;
        private DataManager _dm = DataManager.GetInstance();

        public UIRuleGroup()
        {
            EventSendPropertyChanged += new GenericEventHandler(on_EventSendPropertyChanged);
        }

        public RuleGroupID GroupID
        {
            get
            {
                if (Rules.Count > 0)
                {
                    // The first rule stands for the whole group; an empty group reports id -1.
                    return Rules[0].GroupID;
                }
                return new RuleGroupID(-1L);
            }
        }

        private List<UIRule> _rules = new List<UIRule>();
        public List<UIRule> Rules
        {
            get
            {
                return _rules;
            }
        }

        public string Name
        {
            get
            {
                if (Rules.Count > 0)
                {
                    return Rules[0].Name;
                }

                return "";
            }
        }

        public bool Enabled
        {
            get
            {
                if (Rules.Count > 0)
                {
                    // Reads only the first rule; an empty group logs a failure and reports false.
                    return Rules[0].Enabled;
                }
                Logger.Fail("No rules in group");
                return false;
            }
            set
            {
                if (Rules.Count == 0)
                {
                    return;
                }

                // Compared against the first rule only; an unchanged value returns before any log
                // entry, notification or manager call.
                if (this.Enabled == value)
                {
                    return;
                }

                Logger.GetInstance().WriteAction("RuleGroup '{0}' {1}",
                    this.Name, value ? "Enabled" : "Disabled");

                // Each rule's flag is set and the change is notified before
                // EnableRulesManager.EnableRuleGroup is called with the same value.
                foreach (UIRule rule in Rules)
                {
                    rule.Enabled = value;
                }
                NotifyPropertyChanged("Enabled");

                if (_enableRulesManager == null)
                {
                    _enableRulesManager = EnableRulesManager.GetInstance();
                }
                _enableRulesManager.EnableRuleGroup(this, value);
            }
        }

        public string CameraName
        {
            get
            {
                // Returns the first non-empty camera name, or the "MultipleCameras" text as soon
                // as a later name differs. Example: cameras "A","A" give "A"; "A","B" give the
                // multiple text; "A","" also gives it, because an empty name after "A" differs.
                // Null rules are skipped.
                string firstCameraName = "";
                string name, multipleCameras;

                if (Rules.Count > 0)
                {
                    foreach (UIRule rule in Rules)
                    {
                        if (rule != null)
                        {
                            name = rule.CameraName;

                            if (firstCameraName == "")
                            {
                                firstCameraName = name;
                            }
                            else if (name != firstCameraName)
                            {
                                multipleCameras = UIText.Get("MultipleCameras");
                                return multipleCameras; // More than one camera assigned to this rule group
                            }
                        }
                    }
                }
                return firstCameraName;
            }
        }

        public string SoiName
        {
            get
            {
                // Based only on the count: two rules give the "MultipleSois" text even if both
                // have the same SoiName.
                if (Rules.Count == 1)
                {
                    return Rules[0].SoiName;
                }
                else if (Rules.Count > 1)
                {
                    return UIText.Get("MultipleSois");
                }
                else
                {
                    return "";
                }
            }
        }

        public string ObjectTypeString
        {
            get
            {
                if (Rules.Count > 0)
                {
                    // Taken from the first rule only, like ActivityTypeString below.
                    return Rules[0].ObjectTypeString;
                }
                else
                {
                    return "";
                }
            }
        }

        public string ActivityTypeString
        {
            get
            {
                if (Rules.Count > 0)
                {
                    return Rules[0].ActivityTypeString;
                }
                else
                {
                    return "";
                }
            }
        }

        public bool IsEditable
        {
            get
            {
                UICamera camera;
                // An empty group, or one holding only null entries, counts as editable; a rule
                // with no camera logs a failure and makes the whole group non-editable.
                foreach (UIRule rule in Rules)
                {
                    if (rule != null)
                    {
                        camera = rule.Camera;
                        if (camera == null)
                        {
                            Logger.Fail("Rule camera is null");
                            return false;
                        }

                        // Every camera in the group must pass SecurityManager.IsAllowed with
                        // permission value 2048; one refusal denies the group.
                        if (!SecurityManager.GetInstance().IsAllowed(2048L, camera.ID))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        public bool IsReadable
        {
            get
            {
                UICamera camera;
                foreach (UIRule rule in Rules)
                {
                    if (rule != null)
                    {
                        camera = rule.Camera;
                        if (camera == null)
                        {
                            Logger.Fail("Rule camera is null");
                            return false;
                        }

                        // Same loop as IsEditable, but with permission value 64.
                        if (!SecurityManager.GetInstance().IsAllowed(64L, camera.ID))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        public void AddRule(UIRule rule)
        {
            if (rule == null)
            {
                Logger.Fail("Adding null rule to group");
                return;
            }

            // While the group name is empty, any name is accepted; afterwards the rule's name must
            // match exactly or the rule is rejected with a logged failure.
            if (Name != "" && rule.Name != Name)
            {
                Logger.Fail("Adding rule to group with different name");
                return;
            }

            foreach (UIRule r in Rules)
            {
                // A rule whose id is already present is ignored silently, so each id is stored
                // once.
                if (rule.ID == r.ID)
                {
                    return;
                }
            }
            Rules.Add(rule);
            // Refreshes all display properties, since the first rule or the summaries may have
            // changed.
            notifyGroupChanged();
        }

        public void RemoveRule(UIRule rule)
        {
            if (rule == null || rule.ID == null)
            {
                Logger.Fail("Removing invalid rule from a group");
                return;
            }

            UIRule r = findRule(rule.ID);
            if (r != null)
            {
                // Removes the stored rule with the same id, which may be a different object from
                // the argument; no change notification is raised.
                Rules.Remove(r);
            }
            // Cannot find, but no error
        }

        public bool Contains(UIRule rule)
        {
            if (rule == null || rule.ID == null)
            {
                return false;
            }

            return findRule(rule.ID) != null;
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            if (Rules.Count != 0 && PropertyChanged != null)
            {
                // Rules.Count can be 0 when rule properties are set before the rule group name is 
                // set and added to the rule group. 
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private UIRule findRule(ServerViqID ruleId)
        {
            foreach (UIRule rule in Rules)
            {
                // Compares ids with ServerViqID's ==; returns the first match or null.
                if (rule.ID == ruleId)
                {
                    return rule;
                }
            }

            return null;
        }

        public void SendPropertyChanged()
        {
            EventsHelper.Fire(EventSendPropertyChanged);
        }

        private void on_EventSendPropertyChanged()
        {
            // Runs notifyGroupChanged through MiscUtils.DoAfterMilliseconds with a 10 ms delay,
            // and from that callback requests a second run with a 100 ms delay.
            MiscUtils.DoAfterMilliseconds(10, delegate()
            {
                notifyGroupChanged(); 
                MiscUtils.DoAfterMilliseconds(100, delegate() 
                {
                        notifyGroupChanged(); 
                }); 
            } );
        }

        private void notifyGroupChanged()
        {
            if (Rules.Count == 0)
            {
                // Rules.Count can be 0 when rule properties are set before the rule group name is 
                // set and added to the rule group. 
                return;
            }

            // Six display properties are announced; GroupID, IsEditable and IsReadable are not.
            NotifyPropertyChanged("Name");
            NotifyPropertyChanged("Enabled");
            NotifyPropertyChanged("CameraName");
            NotifyPropertyChanged("SoiName");
            NotifyPropertyChanged("ObjectTypeString");
            NotifyPropertyChanged("ActivityTypeString");
        }

    } // class UIRuleGroup
} // namespace TelviTec.FusionView.UILogic
