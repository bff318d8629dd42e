/*
 * Manages one editing session over a set of rules by holding a single template rule that stands
 * for every rule being edited together. Loading a rule list clones the rules, groups them by
 * GroupID, checks edit rights per camera and builds a RuleIntersection that records which fields
 * agree across all rules. UI getters read the template and return placeholders or sentinel values
 * where the rules differ, and setters write into the template, mark the field as shared and raise
 * EventRuleChanged. SaveRules then copies the shared fields onto each rule and deletes rules
 * dropped from the set. It assigns fresh group IDs, stores each changed rule through the
 * DataManager and announces the rules that saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using TelviTec.FusionView.Resources;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
  /// <summary>
  /// Both constructors are private, so instances come only from CreateRuleEditManager; the Rules
  /// setter is the single place that rebuilds the groups, the template and the intersection, and
  /// most other members assume it has run.
  /// </summary>
  public class RuleEditManager
  {
    #region private members

    /// <summary>
    /// Rule groups built from the loaded rules. Rules with the same positive GroupID share one
    /// group, and each rule with GroupID 0 gets a group of its own.
    /// </summary>
    private List<UIRuleGroup> _ruleGroups = new List<UIRuleGroup>();
    /// <summary>
    /// Working copies of the rules being edited; the Rules setter fills it with Clone() results
    /// rather than the caller's objects.
    /// </summary>
    private List<UIRule> _rules;
    /// <summary>
    /// Distinct cameras of the loaded rules, filled by the list constructor only when the rules
    /// form exactly one group.
    /// </summary>
    private List<UICamera> _camerasToExpand = new List<UICamera>();
    /// <summary>
    /// Template rule that every edit is written into. updateRule copies its shared fields onto each
    /// rule in _rules at save time; it is a clone of the first rule with its sensors cleared.
    /// </summary>
    private UIRule _ruleClone;
    private UICamera _cameraToSelect;
    private List<int> _commonAlarmOutputs = new List<int>();
    /// <summary>
    /// IDs of the rules present at construction. SaveRules removes the IDs still in _rules, and the
    /// ones left over are deleted from the server as rules the user dropped.
    /// </summary>
    private List<ServerViqID> _originalRuleIDs = new List<ServerViqID>();
    /// <summary>
    /// Group ID of the loaded rules when they formed exactly one group, otherwise -1; SaveRules
    /// passes it to the rule-name uniqueness check.
    /// </summary>
    private long _originalGroupId = (long)-1;
    /// <summary>
    /// Per-field flags saying whether the value agrees across all rule groups. It is rebuilt by
    /// every Rules assignment and updated by the setters below when the user supplies one value for
    /// all rules.
    /// </summary>
    private RuleIntersection _commonInRules;
    /// <summary>
    /// Action-type value that init derives and SetActionTypeEnabled adjusts; updateRule adds it to
    /// each rule at save.
    /// </summary>
    private int _commonActionTypes;
    private DataManager _dm = DataManager.GetInstance();
    private SecurityManager _sm = SecurityManager.GetInstance();
    /// <summary>
    /// Set to false by the Rules setter as soon as one rule's camera lacks the Edit right, and
    /// reset to true on each new assignment.
    /// </summary>
    private bool _editingAllowed = true;
    private Logger _log = Logger.GetInstance();
    /// <summary>
    /// Mirrors whether on_EventRuleModified is subscribed to the DataManager's EventRuleModified.
    /// </summary>
    private bool _isDynamicallyUpdated;

    #endregion

    #region Events

    public event GenericEventHandler EventRuleChanged;
    public event GenericEventHandler EventRuleListChanged;
    /// <summary>
    /// Static, so subscribers hear about saves from every RuleEditManager instance; it carries only
    /// the rules whose save returned true.
    /// </summary>
    public static event GenericEventHandler<List<UIRule>> EventModifiedRulesSaved;

    /// <summary>
    /// Listeners are not notified while no template exists, so setters that write to _ruleClone
    /// after a null check never fire for an empty manager.
    /// </summary>
    private void raiseRuleChangedEvent()
    {
      if (_ruleClone != null)
      {
        EventsHelper.Fire(EventRuleChanged);
      }
    }

    private void raiseRuleListChangedEvent()
    {
      EventsHelper.Fire(EventRuleListChanged);
    }

    #endregion

    #region Construction

    /// <summary>
    /// Assigning null to Rules takes the null branch of the setter, which creates a blank template,
    /// an intersection over zero groups and fires EventRuleListChanged.
    /// </summary>
    private RuleEditManager()
    {
      Rules = null;
      _log = Logger.GetInstance();
    }

    /// <summary>
    /// Runs the Rules setter first so that RuleGroups is populated before the loop checks
    /// NumberOfRuleGroups.
    /// </summary>
    private RuleEditManager(List<UIRule> ruleList)
    {
      Rules = ruleList;
      if (ruleList != null)
      {
        foreach (UIRule rule in ruleList)
        {
          if (rule == null)
          {
            Logger.Fail("Null rule in ruleList");
            continue;
          }
          _originalRuleIDs.Add(rule.ID);
          // NumberOfRuleGroups is fixed once the setter has run, so for a single group every
          // rule's camera is collected with duplicates skipped; with two or more groups
          // CamerasToExpand stays empty.
          if (NumberOfRuleGroups == 1)
          {
            if (rule.Camera != null && !_camerasToExpand.Contains(rule.Camera))
            {
              _camerasToExpand.Add(rule.Camera);
            }
          }
        }
      }
      // With more than one group, _originalGroupId keeps -1.
      if (NumberOfRuleGroups == 1)
      {
        _originalGroupId = RuleGroups[0].GroupID.Value;
      }
    }

    #endregion

    #region public

    public UICamera CameraToSelect
    {
      get { return _cameraToSelect; }
      set { _cameraToSelect = value; }
    }

    public List<UICamera> CamerasToExpand
    {
      get { return _camerasToExpand; }
    }

    /// <summary>
    /// Factory method to create new RuleEditManager
    /// </summary>
    /// <param name="rules">Ruleset to use when constructing the RuleEditManager. Existing rule
    /// information is filled in from this ruleset</param>
    /// <returns>New RuleEditManager</returns>
    public static RuleEditManager CreateRuleEditManager(List<UIRule> rules)
    {
      // A null or empty list leads to the parameterless constructor, giving a manager with a blank
      // template and no rules.
      if (rules == null || rules.Count == 0)
      {
        return new RuleEditManager();
      }
      else
      {
        return new RuleEditManager(rules);
      }
    }

    /// <summary>
    /// Called when the user changes the sensors of interest that are associated with the current ruleset
    /// </summary>
    /// <param name="sensors">Current list of sensors selected by the user</param>
    public void SoiSelectionChanged(List<UISensor> sensors)
    {
      // One rule per selected sensor is the rule this method keeps. Only the counts are compared
      // first, so a swap of one sensor for another of equal count is treated as no change.
      if (_rules == null)
        _rules = new List<UIRule>();

      if (sensors.Count == _rules.Count)
      {
        return;
      }
      else if (sensors.Count > _rules.Count)
      {
        // Each sensor whose SOI ID matches no existing rule gets a new rule. Example: rules for
        // SOIs A and B with sensors A, B, C selected add one rule for C.
        foreach (UISensor newSensor in sensors)
        {
          bool found = false;
          foreach (UIRule currRule in _rules)
          {
            Logger.Assert(currRule.Sensor != null);
            if (currRule.SoiId == newSensor.Soi.ID)
            {
              found = true;
              break;
            }
          }

          if (!found)
          {
            UIRule newRule = null;
            // A new rule copies the template's settings through CreateSimilar, then gets a null ID
            // and no sensors so that it saves as a new server rule bound only to newSensor.
            if (_ruleClone != null)
            {
              newRule = _ruleClone.CreateSimilar();
              newRule.ID = null;
              newRule.ClearSensors();
            }
            else
            {
              newRule = new UIRule();
            }
            newRule.AddSensor(newSensor);
            Logger.Assert(newRule.Sensor == newSensor.Sensor);
            // While rules already exist, the new rule is appended straight to _rules without
            // rebuilding groups, the intersection or firing an event; for the very first rule,
            // AddRule runs the full Rules rebuild.
            if (_rules.Count > 0)
            {
              _rules.Add(newRule);
            }
            else
            {
              AddRule(newRule);
            }
          }
        }
      }
      else
      {
        // Walks backwards over the rules, and the first rule whose SOI is no longer selected is
        // removed before the method returns. A drop of two sensors in one call therefore removes
        // one rule.
        for (int i = _rules.Count - 1; i >= 0; i--)
        {
          UIRule currRule = _rules[i];
          bool found = false;
          foreach (UISensor newSensor in sensors)
          {
            Logger.Assert(currRule.SoiId != null);
            if (currRule.SoiId.Equals(newSensor.Soi.ID))
            {
              found = true;
              break;
            }
          }

          if (!found)
          {
            // RemoveRule rebuilds _rules from clones, so ClearSensors acts on the removed object
            // and not on anything left in the list.
            RemoveRule(currRule);
            currRule.ClearSensors();
            return;
          }
        }
      }
    }

    /// <summary>
    /// Called when the user changes the alarm input usage/mapping of any of the sensors associated with the current ruleset
    /// </summary>
    /// <param name="sensors">Current list of sensors selected by the user</param>
    public void AlarmInputsChanged(List<UISensor> sensors)
    {
      // Each sensor is matched to a rule by SOI ID and its alarm input usage and inputs are copied
      // over; sensors with no matching rule are skipped. _rules must already be non-null here.
      foreach (UISensor sensor in sensors)
      {
        UIRule rule = null;
        foreach (UIRule currRule in _rules)
        {
          Logger.Assert(currRule.Sensor != null);
          if (currRule.SoiId == sensor.Soi.ID)
          {
            rule = currRule;
            break;
          }
        }

        if (rule != null)
        {
          rule.Sensor.AlarmInputUsage = sensor.Sensor.AlarmInputUsage;
          rule.Sensor.AlarmInputs = sensor.Sensor.AlarmInputs;
        }
      }
    }

    /// <summary>
    /// Initialize the RuleEditManager after the rule list is loaded
    /// </summary>
    private void init()
    {
      // Without a template the common action types stay 0. Otherwise UIRule.CommonActionTypes
      // combines the action types flagged common across the groups with those present on the
      // template.
      _commonActionTypes = 0;
      if (_ruleClone != null)
      {
        _commonActionTypes = UIRule.CommonActionTypes(_commonInRules.ActionTypesCommon,
          _ruleClone.Actions.ActionTypes);
      }
    }

    /// <summary>
    /// Property that sets/gets the constituent rules currently being edited
    /// </summary>
    public List<UIRule> Rules
    {
      get { return _rules; }
      set
      {
        // The current name is read before anything is reset so that a new rule being built keeps
        // the name the user typed. At construction the template is still null, so this reads as an
        // empty string.
        string oldRuleName = RuleName;
        _editingAllowed = true;
        _ruleGroups.Clear();
        _rules = new List<UIRule>();
        if (value != null)
        {
          Dictionary<RuleGroupID, UIRuleGroup> map = new Dictionary<RuleGroupID, UIRuleGroup>();
          foreach (UIRule rule in value)
          {
            // Once one camera denies Edit, later rules are no longer checked; rules with no camera
            // never block editing.
            if (_editingAllowed)
            {
              UICamera camera = rule.Camera;
              if (camera != null && !_sm.IsAllowed(RuleRightsType.Edit, camera.ID))
              {
                _editingAllowed = false;
              }
            }
            // _rules receives the Clone() result, while the groups built below receive the
            // incoming rule object itself.
            _rules.Add(rule.Clone() as UIRule);
            // Positive group IDs are merged through the map into one UIRuleGroup each, GroupID 0
            // yields a one-rule group, and a negative GroupID puts the rule in no group.
            if (rule.GroupID.Value > 0)
            {
              UIRuleGroup ruleGroup = null;
              if (!map.TryGetValue(rule.GroupID, out ruleGroup))
              {
                ruleGroup = new UIRuleGroup();
                map[rule.GroupID] = ruleGroup;
                _ruleGroups.Add(ruleGroup);
              }
              ruleGroup.AddRule(rule);
            }
            else if (rule.GroupID.Value == 0)
            {
              UIRuleGroup ruleGroup = new UIRuleGroup();
              ruleGroup.AddRule(rule);
              _ruleGroups.Add(ruleGroup);
            }
          }

          // A non-null but empty list leaves the previous template in place; only a null
          // assignment replaces it with a blank rule.
          if (NumberOfRules > 0)
          {
            _ruleClone = _rules[0].Clone() as UIRule;
            _ruleClone.ClearSensors();  // sensor is always per rule
            if (IsNewRule)
            {
              // keep old rule name at start of creating a new rule
              _ruleClone.Name = oldRuleName;
            }
          }
        }
        else  // rule list cleared explicitly
        {
          _ruleClone = new UIRule();
        }

        // Built after the groups so that its common flags and common alarm outputs reflect exactly
        // the groups formed above.
        _commonInRules = new RuleIntersection(_ruleGroups);
        init();
        // Fires on every assignment, including the reassignment in AddRule, RemoveRule and
        // on_EventRuleModified.
        raiseRuleListChangedEvent();
      }
    }

    /// <summary>
    /// Property that gets the number of constituent rules currently being edited
    /// </summary>
    public int NumberOfRules
    {
      get
      {
        if (Rules != null)
        {
          return Rules.Count;
        }
        return 0;
      }
    }

    /// <summary>
    /// Property that gets a list of the constituent rule groups currently being edited
    /// </summary>
    public List<UIRuleGroup> RuleGroups
    {
      get { return _ruleGroups; }
    }

    /// <summary>
    /// Property that gets the number of constituent rule groups currently being edited
    /// </summary>
    public int NumberOfRuleGroups
    {
      get { return RuleGroups.Count; }
    }

    /// <summary>
    /// Property that gets whether the current ruleset has any rules or not
    /// </summary>
    public bool HasRules
    {
      get { return (NumberOfRules > 0); }
    }

    /// <summary>
    /// Indicates whether to save the current ruleset as a new rule
    /// </summary>
    public bool IsNewRule
    {
      // A missing template or a template whose ID is null or fails IsValid counts as new, which
      // SaveRules uses to enforce a unique name.
      get
      {
        if (_ruleClone == null) return true;
        return (_ruleClone.ID == null || !_ruleClone.ID.IsValid());
      }
      set
      {
        // Only true is supported: the template is replaced by CreateSimilar, and false only trips
        // an assertion. The setter needs a non-null template.
        if (value)
        {
          _ruleClone = _ruleClone.CreateSimilar();
        }
        else
        {
          Logger.Assert(false);
        }
      }
    }

    /// <summary>
    /// Get whether there are any editing restrictions on the current ruleset
    /// </summary>
    public bool EditingAllowed
    {
      get { return _editingAllowed; }
    }

    /// <summary>
    /// Indicates whether the current ruleset should be dynamically updated
    /// </summary>
    public bool IsDynamicallyUpdated
    {
      get
      {
        return _isDynamicallyUpdated;
      }
      set
      {
        // Removing the handler before adding it leaves at most one subscription when true is set
        // repeatedly, and setting false just detaches it.
        _dm.EventRuleModified -= new GenericEventHandler<UIRule>(on_EventRuleModified);
        _isDynamicallyUpdated = value;
        if (_isDynamicallyUpdated)
        {
          _dm.EventRuleModified += new GenericEventHandler<UIRule>(on_EventRuleModified);
        }
      }
    }

    /// <summary>
    /// Adds a new rule to the current ruleset
    /// </summary>
    /// <param name="rule">New rule</param>
    public void AddRule(UIRule rule)
    {
      // Reassigning Rules rebuilds everything from the list, so after this call _rules holds
      // clones and the passed object itself is no longer in the list.
      _rules.Add(rule);
      Rules = _rules;
    }

    /// <summary>
    /// Removes an existing rule from the current ruleset
    /// </summary>
    /// <param name="rule">Rule to remove</param>
    public void RemoveRule(UIRule rule)
    {
      // The reassignment rebuilds groups, template and intersection from the remaining rules and
      // fires EventRuleListChanged.
      _rules.Remove(rule);
      Rules = _rules;
    }

    /// <summary>
    /// Update the rulesets in response to FusionCenter mode changes
    /// </summary>
    public void UpdateAfterSoiModeChange()
    {
      // Regroups the current rules after a mode change without touching the template's common
      // flags and without firing an event; unlike the Rules setter, rules with GroupID 0 get no
      // group here.
      _ruleGroups.Clear();
      if (Rules != null)
      {
        // With no rules left, the template's GroupID becomes 0.
        if (NumberOfRules == 0)
        {
          if (_ruleClone != null)
            _ruleClone.GroupID = new RuleGroupID((long)0);
          return;
        }

        Dictionary<RuleGroupID, UIRuleGroup> map = new Dictionary<RuleGroupID, UIRuleGroup>();
        // _ruleGroups was cleared above, so this map starts empty. Rules with the same positive
        // GroupID share one UIRuleGroup.
        foreach (UIRuleGroup group in _ruleGroups)
        {
          if (group.GroupID.Value > 0)
          {
            map[group.GroupID] = group;
          }
        }

        // Rules with GroupID 0 or below are left out of every group here.
        foreach (UIRule rule in Rules)
        {
          if (rule.GroupID.Value > 0)
          {
            UIRuleGroup ruleGroup = null;
            if (!map.TryGetValue(rule.GroupID, out ruleGroup))
            {
              ruleGroup = new UIRuleGroup();
              map[rule.GroupID] = ruleGroup;
              _ruleGroups.Add(ruleGroup);
            }
            ruleGroup.AddRule(rule);
          }
        }
      }
    }

    /// <summary>
    /// Updates each rule in this collection with data and properties set by this class
    /// </summary>
    public List<CyvitixError> SaveRules()
    {
      return SaveRules(null, null);
    }

    /// <summary>
    /// Updates each rule in this collection with data and properties set by this class
    /// </summary>
    /// <param name="originalAlarmInputUsage">map of rule IDs to the original Alarm Input Usages</param>
    /// <param name="originalAlarmInputs">map of rule IDs to the original Alarm Inputs</param>
    public List<CyvitixError> SaveRules(Dictionary<ServerViqID, int> originalAlarmInputUsage, Dictionary<ServerViqID, List<int>> originalAlarmInputs)
    {
      // Rules must be non-null before this call, since the log line reads its count first.
      _log.WriteVerbose("SaveRules called. Rules count = {0}", Rules.Count);
      List<CyvitixError> errList = new List<CyvitixError>();
      if (_ruleClone == null)
      {
        return errList;
      }

      // Name checks apply only when one name is shared; with differing names each rule keeps its
      // own. An all-blank name or one equal to the localized Any text ignoring case is rejected
      // and nothing is saved.
      if (RuleNameCommon)
      {
        if (_ruleClone.Name.Trim() == string.Empty)
        {
          errList.Add(new CyvitixError("ErrRuleInvalidName"));
          return errList;
        }
        if (string.Compare(_ruleClone.Name.Trim(), UIText.Get("Any"), true) == 0)
        {
          errList.Add(new CyvitixError(string.Format(UIText.Get("ErrRuleReservedName"), _ruleClone.Name.Trim())));
          return errList;
        }

        // For a new rule whose name is taken, a counter from 2 is appended until the name is
        // unique. Example: if Door and Door (2) exist, the template becomes Door (3).
        if (IsNewRule && !_dm.IsRuleNameUnique(_ruleClone.Name, _originalGroupId))
        {
          string oldName = _ruleClone.Name;
          int appendCounter = 2;
          string newName;
          do
          {
            newName = string.Format("{0} ({1})", oldName, appendCounter++);
          } while (!_dm.IsRuleNameUnique(newName, _originalGroupId));
          _ruleClone.Name = newName;
        }
      }

      // After this loop _originalRuleIDs holds only IDs that were loaded but are no longer in the
      // set. This list is not refilled, so a later SaveRules call on the same instance starts from
      // what is left.
      foreach (UIRule currRule in _rules)
      {
        if (currRule != null && currRule.ID != null)
        {
          _originalRuleIDs.Remove(currRule.ID);
        }
      }
      // Each leftover ID still known to the DataManager is deleted. Failures are collected and the
      // save goes on.
      foreach (ServerViqID id in _originalRuleIDs)
      {
        UIRule deletedRule = _dm.FindRule(id);
        if (deletedRule != null)
        {
          CyvitixError err;
          if (!_dm.DeleteRule(deletedRule, out err))
          {
            errList.Add(err);
          }
        }
      }

      // Called once on the template before any rule is compared against it or receives its values.
      _ruleClone.ConvertToRaw();
      {
        // One rule without an ID makes every rule count as modified, so the whole set is resaved
        // with the new group IDs assigned below.
        bool forceUpdate = false;
        foreach (UIRule rule in _rules)
        {
          if (rule.ID == null)
          {
            forceUpdate = true;
            break;
          }
        }

        List<UIRule> modifiedRules = new List<UIRule>();
        {
          // Becomes true if any rule's alarm input usage or input set differs from the supplied
          // originals, or a rule's ID is missing from them. Input lists are compared by count and
          // membership, so order does not matter. The outer loop stops at the first change.
          bool alarmInputChanged = false;
          foreach (UIRule rule in _rules)
          {
            if (originalAlarmInputUsage != null && rule.ID != null)
            {
              if (!originalAlarmInputUsage.ContainsKey(rule.ID))
              {
                alarmInputChanged = true;
              }
              else if (originalAlarmInputUsage[rule.ID] != rule.Sensor.AlarmInputUsage)
              {
                alarmInputChanged = true;
              }
            }

            if (!alarmInputChanged && originalAlarmInputs != null && rule.ID != null)
            {
              if (!originalAlarmInputs.ContainsKey(rule.ID))
              {
                alarmInputChanged = true;
              }
              else
              {
                List<int> origInputs = originalAlarmInputs[rule.ID];
                // A length mismatch exits the outer rule loop directly, with the flag already set.
                if (rule.Sensor.AlarmInputs.Count != origInputs.Count)
                {
                  alarmInputChanged = true;
                  break;
                }
                foreach (int input in rule.Sensor.AlarmInputs)
                {
                  if (!origInputs.Contains(input))
                  {
                    alarmInputChanged = true;
                    break;
                  }
                }
              }
            }

            if (alarmInputChanged)
              break;
          }

          // Rules already similar to the template are left alone; others receive its shared fields
          // through updateRule.
          foreach (UIRule rule in _rules)
          {
            if (!rule.IsSimilar(_ruleClone))
            {
              updateRule(rule);
            }
            // A rule still without an ID takes the template's GroupID so the remapping below can
            // place it.
            if (rule.ID == null && _ruleClone.GroupID != null)
            {
              _log.WriteDebugRule("Rule {0} has null ID. Giving it GroupID = {1}", rule.Name, _ruleClone.GroupID);
              rule.GroupID = _ruleClone.GroupID;  // will assign new GroupID
            }

            // When neither flag is set, a rule is saved only if it differs from the DataManager's
            // stored copy.
            UIRule savedRule = _dm.FindRule(rule.ID);
            if (forceUpdate || alarmInputChanged)
            {
              modifiedRules.Add(rule);
            }
            else if (!rule.IsSimilar(savedRule))
            {
              modifiedRules.Add(rule);
            }
          }

          DateTime now = DateTime.Now;
          {
            // New group IDs start at the current tick count and go up by one per group. Example:
            // with ticks T and two groups, the groups map to T and T+1, and T+2 remains for
            // unmapped rules.
            long newGroupIdCounter = now.Ticks;
            RuleGroupIDKeyedMap<RuleGroupID> old2NewGroupIDMap = new RuleGroupIDKeyedMap<RuleGroupID>();
            foreach (UIRuleGroup ruleGroup in RuleGroups)
            {
              old2NewGroupIDMap.Add(ruleGroup.GroupID, new RuleGroupID(newGroupIdCounter));
              newGroupIdCounter++;
            }

            for (int i = 0; i < modifiedRules.Count; i++)
            {
              UIRule modRule = modifiedRules[i];
              // With no groups the map is empty, so every modified rule shares the single unused
              // counter value.
              if (old2NewGroupIDMap.Count == 0)
              {
                // empty map (appended to existing group) - set new GroupID
                modRule.GroupID = new RuleGroupID(newGroupIdCounter);
                _log.WriteDebugRule("old2NewGroupIDMap is empty, setting GroupID {0} to rule {1}", newGroupIdCounter, modRule.Name);
              }
              else if (old2NewGroupIDMap.FindValue(modRule.GroupID) == null)
              {
                // A rule whose group is not in the map also gets the unused counter value.
                Logger.Fail("GroupID for rule not found in old2NewGroupIDMap");
                _log.WriteDebugRule("GroupID {0} for rule {1} not found in old2NewGroupIDMap, setting to {2}",
                  modRule.GroupID, modRule.Name, newGroupIdCounter);
                modRule.GroupID = new RuleGroupID(newGroupIdCounter);  // mapped incorrectly, give it new GroupID
              }
              else
              {
                RuleGroupID oldGroupId = modRule.GroupID;
                modRule.GroupID = old2NewGroupIDMap.FindValue(modRule.GroupID);
                _log.WriteDebugRule("Setting GroupID {0} instead of {1} for rule {2}", modRule.GroupID, oldGroupId, modRule.Name);
              }
            }
          }

          // saveRule returns false with no error when the stored rule already equals this one, so
          // such rules are neither reported nor announced.
          List<UIRule> successfulRules = new List<UIRule>();
          foreach (UIRule rule in modifiedRules)
          {
            CyvitixError saveErr;
            if (!saveRule(rule, out saveErr))
            {
              if (saveErr != null)
              {
                _log.WriteVerbose("Rule {0} {1} saved with error {2}", rule.Name, rule.ID, saveErr.ErrorDescription);
                errList.Add(saveErr);
              }
            }
            else
            {
              _log.WriteVerbose("Rule {0} {1} saved OK. Enabled = {2}", rule.Name, rule.ID, rule.Enabled);
              successfulRules.Add(rule);
            }
          }

          // The static event fires only when at least one rule saved.
          if (successfulRules.Count > 0)
          {
            EventsHelper.Fire(EventModifiedRulesSaved, successfulRules);
          }
        }
      }

      return errList;
    }

    private bool saveRule(UIRule rule, out CyvitixError err)
    {
      err = null;

      // Comparing against the stored copy first lets an unchanged rule skip the server call; the
      // caller sees false with a null error.
      UIRule savedRule = _dm.FindRule(rule.ID);
      if (savedRule != null && rule.Equals(savedRule))
      {
        return false; // no updates needed
      }

      // Without a camera the rule cannot be added or updated. The error text is built from the
      // template's name.
      UICamera camera = _dm.FindCameraForRule(rule);
      if (camera == null)
      {
        err = new CyvitixError("ErrRuleNoCameraFormat", _ruleClone.Name);
        return false;
      }

      // If the rule's camera differs from the camera of its stored version, the stored rule is
      // deleted and the rule gets a new ServerViqID. The ID check below then decides between
      // adding and updating it.
      if (savedRule != null)
      {
        UICamera oldCamera = _dm.FindCameraForRule(savedRule);
        if (oldCamera != null && oldCamera != camera)
        {
          if (!_dm.DeleteRule(savedRule, out err))
          {
            string errStr = string.Format("Camera for rule {0} has changed. Could not delete existing rule", savedRule.ID);
            Logger.GetInstance().WriteError(errStr);
            return false;
          }
          rule.ID = new ServerViqID();  // clear the rule ID after deleting existing rule
        }
      }

      // A null or invalid ID creates the rule on its camera; otherwise the existing server rule is
      // updated.
      if (rule.ID == null || !rule.ID.IsValid())
      {
        return _dm.AddRule(camera.ID, rule, out err);
      }
      else
      {
        return _dm.UpdateRule(rule, out err);
      }
    }

    private void updateRule(UIRule rule)
    {
      // Each field is copied from the template only when its common flag is set, so fields the
      // user left differing keep each rule's own value.
      Logger.Assert(_ruleClone != null);
      if (_commonInRules.RuleNameCommon)
      {
        rule.Name = RuleName;
      }
      if (RuleEnabledCommon)
      {
        rule.Enabled = _ruleClone.Enabled;
      }
      if (RuleMessageCommon)
      {
        rule.TextMessage = TextMessage;
      }
      if (ActivityTypeCommon)
      {
        rule.Activity.type = Activity.type;
      }
      // The time getter returns -1 when the value is not shared, and the >= 0 test keeps that
      // sentinel off the rule.
      if (ActivityTime1SecCommon && ActivityTime1Sec >= 0)
      {
        rule.Activity.time1Sec = ActivityTime1Sec;
      }

      if (ActivityTime2SecCommon)
      {
        rule.Activity.time2Sec = ActivityTime2Sec;
      }

      if (ActivityFlagsCommon)
      {
        rule.Activity.flags = ActivityFlags;
      }
      if (ActivityLimitCommon)
      {
        rule.Activity.limit = Activity.limit;
      }
      if (ActivityLimitDensityCommon)
      {
        rule.Activity.limitDensity = Activity.limitDensity;
      }
      if (ActivityUseDensityCommon)
      {
        rule.Activity.useDensity = Activity.useDensity;
      }

      if (ObjectTypeCommon)
      {
        rule.ObjectTypes = ObjectTypes;
      }
      if (SensitivityLevelCommon)
      {
        rule.Sensitivity = Sensitivity;
      }
      if (ScheduleTimeIntervalsCommon)
      {
        rule.Schedule.Intervals = Intervals;
      }
      if (ScheduleDaysCommon)
      {
        rule.Schedule.DaysOfWeek = _ruleClone.Schedule.DaysOfWeek;
      }
      if (ScheduleHolidayUsageCommon)
      {
        rule.Schedule.HolidayScheduleUsage = _ruleClone.Schedule.HolidayScheduleUsage;
      }
      if (RulePriorityCommon)
      {
        rule.Priority = Priority;
      }
      if (MaxAlarmDurationCommon)
      {
        rule.MaxAlarmDurationSec = MaxAlarmDurationSec;
      }

      // The action types flagged common are first taken off the rule and then the enabled subset
      // is added back, so common actions end up matching the template while other actions stay as
      // the rule had them.
      rule.RemoveAction(_commonInRules.ActionTypesCommon);
      int commonEnabledActions = UIRule.CommonActionTypes(_commonInRules.ActionTypesCommon, _commonActionTypes);
      rule.AddAction(commonEnabledActions);
      // Alarm outputs are synced only for channel cameras that have the Relay action; rule.Camera
      // must be non-null here.
      if ((rule.Actions.ActionTypes & ServerRuleActionType.Relay) != 0 && rule.Camera.IsChannel)
      {
        // Per output index, true adds the output if absent, false removes it and null leaves the
        // rule's own setting. Example: common outputs {true, null, false} add 0, leave 1 alone and
        // remove 2.
        for (int i = 0; i < _commonInRules.CommonAlarmOutputs.Length; ++i)
        {
          if (_commonInRules.CommonAlarmOutputs[i] == true && !rule.Actions.AlarmOutputs.Contains(i))
          {
            rule.Actions.AlarmOutputs.Add(i);
          }
          else if (_commonInRules.CommonAlarmOutputs[i] == false)
          {
            rule.Actions.AlarmOutputs.Remove(i);
          }
        }
      }
    }

    /// <summary>
    /// A string containing the name of the current ruleset.
    /// This value shows up in the ruleset name editor.
    /// </summary>
    public string RuleName
    {
      get
      {
        // Shows the localized placeholder when the rules carry different names, and an empty
        // string without a template.
        if (_ruleClone != null)
        {
          if (_commonInRules.RuleNameCommon)
          {
            return _ruleClone.Name;
          }
          else
          {
            return UIText.Get("MultiRuleDifferentNames");
          }
        }
        return String.Empty;
      }
      set
      {
        if (_ruleClone != null)
        {
          // Trims the name and marks it as shared, so at save updateRule writes it to every rule;
          // a null value fails at Trim.
          _ruleClone.Name = value.Trim();
          _commonInRules.RuleNameCommon = true;
          raiseRuleChangedEvent();
        }
      }
    }

    public void ValidateFilter(List<TreeNodeObject> nodeObjects)
    {
      // Filtering runs only when the activity type is shared, since Activity is null otherwise.
      if (Activity != null)
      {
        List<UICamera> cameras = new List<UICamera>();
        // Iterating backwards lets nodes be removed from the list without skipping the next
        // element.
        for (int i = nodeObjects.Count - 1; i >= 0; i--)
        {
          UICamera camera = null;
          TreeNodeObject node = nodeObjects[i];
          if (node is UICamera)
          {
            camera = node as UICamera;
          }
          else if (node is UISoi)
          {
            camera = _dm.FindCameraForSoi(node.ID);
          }

          // Nodes that resolve to no camera are dropped silently. Nodes whose camera firmware is
          // too old for the activity are dropped too, and their cameras are listed once each for
          // the message.
          if (camera == null)
          {
            nodeObjects.Remove(node);
          }
          else if (!isActivitySupported(camera))
          {
            if (!cameras.Contains(camera))
            {
              cameras.Add(camera);
            }
            nodeObjects.Remove(node);
          }
        }

        // One camera gets a message with its name and several get a combined name list.
        if (cameras.Count > 0)
        {
          if (cameras.Count == 1)
          {
            CyvitixMessageBox.Show("OldCameraFirmwareForRuleActivity", cameras[0].Name);
          }
          else
          {
            CyvitixMessageBox.Show("OldCamerasFirmwareForRuleActivity", UICamera.GetIncompleteStringOfCameraNames(cameras));
          }
        }
      }
    }

    /// <summary>
    /// Validates if camera supports new activity
    /// </summary>
    /// <param name="camera"> camera to validate </param>
    /// <returns></returns>
    private bool isActivitySupported(UICamera camera)
    {
      // Works out the lowest firmware version the camera needs for the current activity and
      // compares it with the camera's parsed firmware. Only the version strings below are
      // compared.
      if (camera == null)
      {
        return false;
      }
      // Baseline is 2.0, or 3.0 for megapixel cameras; any activity type not listed below keeps
      // it.
      string firmwareVersion = "2.0";
      if (camera.IsMegapixel)
      {
        firmwareVersion = "3.0";
      }

      if (Activity != null)
      {
        // The listed types need 2.1, or 3.1 for megapixel; Loitering raises only non-megapixel
        // cameras to 2.1. Example: a megapixel camera on firmware 3.0 with Crossing needs 3.1 and
        // fails.
        switch (Activity.type)
        {
          case (int)ServerRuleActivityType.GeneralMotion:
          case (int)ServerRuleActivityType.LooseMotion:
          case (int)ServerRuleActivityType.Crossing:
          case (int)ServerRuleActivityType.StoppedObject:
          case (int)ServerRuleActivityType.NoMovement:
          case (int)ServerRuleActivityType.Object_removed:
          case (int)ServerRuleActivityType.Direction:
          case (int)ServerRuleActivityType.Camera_tamper:
          case (int)ServerRuleActivityType.Camera_out_of_focus:
            firmwareVersion = "2.1";
            if (camera.IsMegapixel)
            {
              firmwareVersion = "3.1";
            }
            break;
          case (int)ServerRuleActivityType.Loitering:
            if (!camera.IsMegapixel)
            {
              firmwareVersion = "2.1";
            }
            break;
        }

        // Presence, Persistence and Count need 2.1 on non-megapixel cameras only when a positive
        // time is set.
        if (Activity.type == (int)ServerRuleActivityType.Presence || Activity.type == (int)ServerRuleActivityType.Persistence || Activity.type == (int)ServerRuleActivityType.Count)
        {
          if (ActivityTime1Sec > 0 && !camera.IsMegapixel)
            firmwareVersion = "2.1";
        }
      }

      // A null Activity (types differing) leaves the baseline, so only the camera-type requirement
      // applies.
      return (MiscUtils.ParseEssentialVersion(camera.FirmwareVersion) >= MiscUtils.ParseEssentialVersion(firmwareVersion));
    }
    
    private void on_EventRuleModified(UIRule modifiedRule)
    {
      // Matches the incoming rule by ID against the working copies and merges it in place.
      foreach (UIRule rule in Rules)
      {
        if (rule.ID == modifiedRule.ID)
        {
          rule.UpdateFrom(modifiedRule);
          // Reassigning rebuilds groups and the intersection from the updated rules and fires
          // EventRuleListChanged; the setter builds a new list, so the loop goes on over the old
          // one.
          Rules = Rules; // so that event gets fired
        }
      }
    }

    #endregion

    #region Properties

    /// <summary>
    /// The properties below expose the RuleIntersection flags; a flag is true when that field holds
    /// one value across all rule groups or the user has set one value for all.
    /// </summary>
    public bool RuleNameCommon
    {
      get { return _commonInRules.RuleNameCommon; }
    }

    public bool RuleEnabledCommon
    {
      get { return _commonInRules.RuleEnabledCommon; }
      set { _commonInRules.RuleEnabledCommon = value; }
    }

    public bool RuleMessageCommon
    {
      get { return _commonInRules.RuleMessageCommon; }
      set { _commonInRules.RuleMessageCommon = value; }
    }

    public bool ActivityTypeCommon
    {
      get { return _commonInRules.ActivityTypeCommon; }
    }

    public bool ActivityTime1SecCommon
    {
      get { return _commonInRules.ActivityTime1SecCommon; }
    }

    public bool ActivityTime2SecCommon
    {
      get { return _commonInRules.ActivityTime2SecCommon; }
    }

    public bool ActivityFlagsCommon
    {
      get { return _commonInRules.ActivityFlagsCommon; }
    }

    public bool ActivityLimitCommon
    {
      get { return _commonInRules.ActivityLimitCommon; }
    }

    public bool ActivityLimitDensityCommon
    {
      get { return _commonInRules.ActivityLimitDensityCommon; }
    }

    public bool ActivityUseDensityCommon
    {
      get { return _commonInRules.ActivityUseDensityCommon; }
    }

    public bool ObjectTypeCommon
    {
      get { return _commonInRules.ObjectTypeCommon; }
    }

    public bool SensitivityLevelCommon
    {
      get { return _commonInRules.SensitivityLevelCommon; }
      set { _commonInRules.SensitivityLevelCommon = value; }
    }

    public bool ScheduleDaysCommon
    {
      get { return _commonInRules.ScheduleDaysCommon; }
      set { _commonInRules.ScheduleDaysCommon = value; }
    }

    public bool ScheduleRegularUsageCommon
    {
      get { return _commonInRules.ScheduleRegularUsageCommon; }
      set { _commonInRules.ScheduleRegularUsageCommon = value; }
    }

    public bool ScheduleHolidayUsageCommon
    {
      get { return _commonInRules.ScheduleHolidayUsageCommon; }
      set { _commonInRules.ScheduleHolidayUsageCommon = value; }
    }

    public bool ScheduleTimeIntervalsCommon
    {
      get { return _commonInRules.ScheduleTimeIntervalsCommon; }
      set { _commonInRules.ScheduleTimeIntervalsCommon = value; }
    }

    public bool RulePriorityCommon
    {
      get { return _commonInRules.RulePriorityCommon; }
      set { _commonInRules.RulePriorityCommon = value; }
    }

    public bool MaxAlarmDurationCommon
    {
      // Maps onto the intersection's TimeoutSecCommon flag.
      get { return _commonInRules.TimeoutSecCommon; }
      set { _commonInRules.TimeoutSecCommon = value; }
    }

    public int CommonActions
    {
      get { return _commonActionTypes; }
    }

    public bool? CamerasHaveContinuousAudioOn
    {
      // Returns the shared continuous-audio state of the rules' cameras, or null when cameras
      // disagree or no rule has a camera. Example: cameras true, true, false give null; cameras
      // true, true give true.
      get
      {
        if (NumberOfRules > 0)
        {
          bool? ret = null;
          foreach (UIRule rule in Rules)
          {
            UICamera camera = rule.Camera;
            if (camera != null)
            {
              if (ret == null)
              {
                ret = camera.IsContinuousAudio;
              }
              else if (ret.Value != camera.IsContinuousAudio)
              {
                ret = null;
                break;
              }
            }
          }
          return ret;
        }
        else
        {
          // With no rules the answer is false rather than null.
          return false;
        }
      }
    }

    public bool? CamerasHaveAudioInput
    {
      // Same tri-state scheme as CamerasHaveContinuousAudioOn, applied to audio input.
      get
      {
        if (NumberOfRules > 0)
        {
          bool? ret = null;
          foreach (UIRule rule in Rules)
          {
            UICamera camera = rule.Camera;
            if (camera != null)
            {
              if (ret == null)
              {
                ret = camera.HasAudioInput;
              }
              else if (ret.Value != camera.HasAudioInput)
              {
                ret = null;
                break;
              }
            }
          }
          return ret;
        }
        else
        {
          return false;
        }
      }
    }

    public bool SomeCamerasAreChannels
    {
      // True as soon as one rule's camera is a channel; rules without a camera are skipped.
      get
      {
        if (NumberOfRules > 0)
        {
          foreach (UIRule rule in Rules)
          {
            if (rule.Camera != null)
            {
              if (rule.Camera.IsChannel)
              {
                return true;
              }
            }
          }
        }
        return false;
      }
    }

    public List<string> ActionsStringList
    {
      get
      {
        if (_ruleClone == null || NumberOfRules == 0)
        {
          return new List<string>();
        }

        // The list is built from the common action types, with the audio-input tri-state passed in
        // as well.
        return ConstantToStringConverter.GetActionTypeStringList(CommonActions, CamerasHaveAudioInput);
      }
    }

    /// <summary>
    /// Returns enabled state for an action if it is common to all rules, otherwise returns null
    /// </summary>
    /// <param name="actionType">Rule action from ServerRuleActionType constants</param>
    /// <returns>True if action is enabled, false if it is not, and null if the rules have different values
    /// for this action</returns>
    public bool? IsActionEnabled(int actionType)
    {
      // Returns null when the rules disagree on the action; otherwise reports whether it is in the
      // common action value.
      if (_commonInRules.IsActionCommon(actionType))
      {
        return UIRule.ContainsActionType(_commonActionTypes, actionType);
      }
      return null;
    }

    /// <summary>
    /// Returns if a rule action is the same in all constituent rules
    /// </summary>
    /// <param name="actionType">Rule action type from ServerRuleActionType constants.</param>
    /// <returns>True if rule action is the same in all constituent rules</returns>
    public bool IsActionTypeCommon(int actionType)
    {
      return _commonInRules.IsActionCommon(actionType);
    }
    
    /// <summary>
    /// Sets an action's enabled state in all constituent rules
    /// </summary>
    /// <param name="actionTypes">Rule actions from ServerRuleActionType constants</param>
    /// <param name="enabled">Sets the actions to be enabled or disabled, or clears the common value if
    /// null</param>
    public void SetActionTypeEnabled(int actionTypes, bool? enabled)
    {
      if (_ruleClone == null)
      {
        return;
      }

      // Null marks the actions as no longer shared and drops them from the common value without
      // touching the template.
      if (enabled == null)
      {
        _commonInRules.SetActionCommon(actionTypes, false);
        UIRule.RemoveActionType(ref _commonActionTypes, actionTypes);
        return;
      }

      _commonInRules.SetActionCommon(actionTypes, true);

      // Only action types present in the common value are removed from the template, and the event
      // fires only when one was.
      if (enabled == false)
      {
        int commonActionToRemove = UIRule.CommonActionTypes(_commonActionTypes, actionTypes);
        if (commonActionToRemove != 0)
        {
          _ruleClone.RemoveAction(commonActionToRemove);
          UIRule.RemoveActionType(ref _commonActionTypes, commonActionToRemove);
          raiseRuleChangedEvent();
        }
      }

      if (enabled == true)
      {
        // Requested types already in the common value are stripped off so that only newly enabled
        // ones reach the template, and the event fires only when one remains.
        int actionToAdd = actionTypes;
        UIRule.RemoveActionType(ref actionToAdd, _commonActionTypes);
        if (actionToAdd != 0)
        {
          _ruleClone.AddAction(actionToAdd);
          UIRule.AddActionType(ref _commonActionTypes, actionToAdd);
          raiseRuleChangedEvent();
        }
      }
    }

    public void SetAlarmOutputEnabled(int outputNo, bool? enabled)
    {
      if (_ruleClone == null)
      {
        return;
      }

      // outputNo must be a valid index into the common outputs array. Writing null marks the
      // output as differing, so updateRule leaves it per rule.
      CommonAlarmOutputs[outputNo] = enabled;

      // Removing first keeps the template's list free of duplicates when true is set again, and
      // leaves the output absent for false and for null.
      _ruleClone.Actions.AlarmOutputs.Remove(outputNo);
      if (enabled == true)
      {
        _ruleClone.Actions.AlarmOutputs.Add(outputNo);
      }
    }

    public bool?[] CommonAlarmOutputs
    {
      get { return _commonInRules.CommonAlarmOutputs; }
    }

    public ServerActivity Activity
    {
      // Null whenever the activity types differ or there is no template; several getters below and
      // ValidateFilter treat null as nothing to show.
      get
      {
        if (_ruleClone != null && _commonInRules.ActivityTypeCommon)
        {
          return _ruleClone.Activity;
        }
        return null;
      }
      set
      {
        // Unlike the other setters, this one creates a template when none exists, so an activity
        // can be set before any rule is loaded.
        if (_ruleClone == null)
        {
          _ruleClone = new UIRule();
        }
        _commonInRules.ActivityTypeCommon = true;
        _ruleClone.Activity = value;
        raiseRuleChangedEvent();
      }
    }

    public string ActivityTypeString
    {
      // Gives the localized placeholder when activity types differ and an empty string without a
      // template.
      get
      {
        if (_ruleClone != null)
        {
          if (_commonInRules.ActivityTypeCommon)
          {
            return _ruleClone.ActivityTypeString;
          }
          return UIText.Get("MultiRuleDifferentActivityTypes");
        }
        return String.Empty;
      }
    }

    /// <summary>
    /// String holding the description of new activity type. This string describes 
    /// what happens in case when the Activity type selected is '...and Missing or Idle for time...'
    /// The string formed contains the text according to the Activity flags and Time values selected.
    /// </summary>
    public string ActivityObjectMissingDescription
    {
      get
      {
        StringBuilder sb = new StringBuilder();
        // Each flag adds its own phrase. When both are set the second is joined with the localized
        // Or text, and the first flag's phrase starts with the monitored-object text.
        if ((ActivityFlags & (int)ActivityModifierFlag.TargetDisappered) != 0)
        {
         string actv = Utilities.MiscUtils.ConvertSecondsToTimeString(ActivityTime1Sec, true);
          sb.Append(UIText.Get("MonitoredObject"));
          sb.Append(UIText.Get("MissingFor"));
          sb.Append(actv);
        }
        if ((ActivityFlags & (int)ActivityModifierFlag.TargetBlocked) != 0)
        {
          if (sb.Length == 0)
            sb.Append(UIText.Get("MonitoredObject"));
          else
            sb.Append(UIText.Get("Or"));

          sb.Append(UIText.Get("BlockedFor"));
          sb.Append(Utilities.MiscUtils.ConvertSecondsToTimeString(ActivityTime2Sec, true));
        }
        return sb.ToString();
      }
    }

    public int ActivityTime1Sec
    {
      get
      {
        // Returns -1 when there is no template, no activity or the time is not shared; updateRule
        // relies on that value being negative.
        if (_ruleClone != null)
        {
          if (_ruleClone.Activity != null)
          {
            if (_commonInRules.ActivityTime1SecCommon)
            {
              return _ruleClone.Activity.time1Sec;
            }
          }
        }
        return -1;
      }
      set
      {
        if (_ruleClone != null)
        {
          if (_ruleClone.Activity != null)
          {
            // Writing the time assumes it is already shared, since this setter does not set the
            // common flag.
            Logger.Assert(_commonInRules.ActivityTime1SecCommon);
            _ruleClone.Activity.time1Sec = value;
            raiseRuleChangedEvent();
          }
        }
      }
    }

    public int ActivityTime2Sec
    {
      get
      {
        if (_ruleClone != null)
        {
          if (_ruleClone.Activity != null)
          {
            if (_commonInRules.ActivityTime2SecCommon)
            {
              return _ruleClone.Activity.time2Sec;
            }
          }
        }
        return -1;
      }
      set
      {
        if (_ruleClone != null)
        {
          if (_ruleClone.Activity != null)
          {
            _ruleClone.Activity.time2Sec = value;
            raiseRuleChangedEvent();
          }
        }
      }
    }

    public int ActivityFlags
    {
      get
      {
        if (_ruleClone != null)
        {
          if (_ruleClone.Activity != null)
          {
            if (_commonInRules.ActivityFlagsCommon)
            {
              return _ruleClone.Activity.flags;
            }
          }
        }
        return -1;
      }
      set
      {
        if (_ruleClone != null)
        {
          if (_ruleClone.Activity != null)
          {
            _ruleClone.Activity.flags = value;
            raiseRuleChangedEvent();
          }
        }
      }
    }

    /// <summary>
    /// Get/set activity limit. If _commonInRules.ActivityLimitCommon not true, invalid value returned.
    /// </summary>
    public int ActivityLimit
    {
      // Returns 0, not -1, when the limit is unavailable or differs.
      get
      {
        if (_ruleClone != null)
        {
          if (_ruleClone.Activity != null)
          {
            if (_commonInRules.ActivityLimitCommon)
            {
              return _ruleClone.Activity.limit;
            }
          }
        }
        return 0;
      }
      set
      {
        if (_ruleClone != null)
        {
          if (_ruleClone.Activity != null) // set for crowding, presence and persistence
          {
            _commonInRules.ActivityLimitCommon = true;
            _ruleClone.Activity.limit = value;
            raiseRuleChangedEvent();
          }
        }
      }
    }

    public int ActivityLimitDensity
    {
      get
      {
        if (_ruleClone != null)
        {
          if (_ruleClone.Activity != null)
          {
            if (_commonInRules.ActivityLimitDensityCommon)
            {
              return _ruleClone.Activity.limitDensity;
            }
          }
        }
        return -1;
      }
      set
      {
        if (_ruleClone != null)
        {
          if (_ruleClone.Activity != null) // set for crowding, presence and persistence
          {
            _commonInRules.ActivityLimitDensityCommon = true;
            _ruleClone.Activity.limitDensity = value;
            raiseRuleChangedEvent();
          }
        }
      }
    }
    
    public string ActivityParamString
    {
      get
      {
        // Empty when no activity type is shared; the switch below covers only the listed types,
        // and other types give an empty string.
        if (_ruleClone == null ||
            !_commonInRules.ActivityTypeCommon ||
            Activity == null
            )
          return string.Empty;

        StringBuilder sb = new StringBuilder();

        // Count and the motion-type cases show only the time text. Presence, Persistence and the
        // counting types add limit and density texts, each joined by a space when text precedes
        // it.
        switch (Activity.type)
        {
          case (int)ServerRuleActivityType.Count:
            if (_commonInRules.ActivityTime1SecCommon)
            {
              string strDisplay = _ruleClone.ActivityTime1String;
              sb.Append(strDisplay);
              if (sb.Length > 0)
                sb.Append(UIText.Get("ActivityStringSeparator"));
            }
            break;
          case (int)ServerRuleActivityType.GeneralMotion:
          case (int)ServerRuleActivityType.Loitering:
          case (int)ServerRuleActivityType.StoppedObject:
          case (int)ServerRuleActivityType.NoMovement:
            if (_commonInRules.ActivityTime1SecCommon)
            {
              string strDisplay = _ruleClone.ActivityTime1String;
              sb.Append(strDisplay);
              if (sb.Length > 0)
                sb.Append(UIText.Get("ActivityStringSeparator"));
            }
            break;
          case (int)ServerRuleActivityType.Presence:
          case (int)ServerRuleActivityType.Persistence:
          case ServerIncidentActivityType.ENTER_COUNTING:
          case ServerIncidentActivityType.LEAVE_COUNTING:
          case ServerIncidentActivityType.CROSSED_COUNTING:
            if (_commonInRules.ActivityTime1SecCommon)
            {
              string strDisplay = _ruleClone.ActivityTime1String;
              sb.Append(strDisplay);
              if (sb.Length > 0)
                sb.Append(UIText.Get("ActivityStringSeparator"));
            }
            if (_commonInRules.ActivityLimitCommon)
            {
              if (sb.Length > 0)
                sb.Append(" ");

              sb.Append(_ruleClone.ActivityLimitString);
            }
            if (_commonInRules.ActivityLimitDensityCommon)
            {
              if (sb.Length > 0)
                sb.Append(" ");
              sb.Append(_ruleClone.ActivityLimitDensityString);
            }
            break;
        }
        
        return sb.ToString();
      }
    }

    public int ObjectTypes
    {
      get
      {
        if (_ruleClone != null)
        {
          if (_commonInRules.ObjectTypeCommon)
          {
            return _ruleClone.ObjectTypes;
          }
        }
        return 0;
      }
      set
      {
        if (_ruleClone != null)
        {
          _commonInRules.ObjectTypeCommon = true;
          _ruleClone.ObjectTypes = value;
          raiseRuleChangedEvent();
        }
      }
    }

    public string ObjectTypeString
    {
      get
      {
        if (_ruleClone == null) return "";
        // Schedule, alarm input, scene change and video loss activities show no object type.
        if (Activity != null)
        {
          if (Activity.type == ServerIncidentActivityType.SCHEDULE_STARTED ||
            Activity.type == ServerIncidentActivityType.ALARM_INPUT ||
            Activity.type == ServerIncidentActivityType.SCENE_CHANGE ||
              Activity.type == ServerIncidentActivityType.VIDEO_LOSS)
            return "";
        }
        if (_commonInRules.ObjectTypeCommon)
        {
          return _ruleClone.ObjectTypeString;
        }
        return UIText.Get("MultiRuleDifferentObjectTypes");
      }
    }

    public List<UITimeInterval> Intervals
    {
      get
      {
        // Returns a new empty list when intervals differ, so changing that list does not touch the
        // template.
        if (_ruleClone != null && ScheduleTimeIntervalsCommon)
        {
          return _ruleClone.Schedule.Intervals;
        }
        return new List<UITimeInterval>();
      }
      set
      {
        if (_ruleClone != null)
        {
          _commonInRules.ScheduleTimeIntervalsCommon = true;
          _ruleClone.Schedule.Intervals = value;
          raiseRuleChangedEvent();
        }
      }
    }

    public bool AllTimes
    {
      get
      {
        // False when there is no template or the intervals differ.
        return _ruleClone != null && ScheduleTimeIntervalsCommon && _ruleClone.Schedule.AllTimes;
      }
      set
      {
        if (_ruleClone != null)
        {
          _commonInRules.ScheduleTimeIntervalsCommon = true;
          _ruleClone.Schedule.AllTimes = value;
          raiseRuleChangedEvent();
        }
      }
    }

    public bool[] DaysOfWeek
    {
      get
      {
        if (_ruleClone != null && ScheduleDaysCommon)
        {
          return _ruleClone.Schedule.DaysOfWeek;
        }
        // A fresh all-false week is returned when days differ, one flag per day.
        bool[] totalSchedule = {false,false,false,false,false,false,false};
        return totalSchedule;
      }
    }

    public void SetScheduleForDay(int day, bool active)
    {
      if (_ruleClone != null)
      {
        ScheduleDaysCommon = true;
        // day must lie within the template's days array; setting one day marks the whole day set
        // as shared.
        _ruleClone.Schedule.DaysOfWeek[day] = active;
        raiseRuleChangedEvent();
      }
    }

    public bool Daily
    {
      get
      {
        if (_ruleClone == null || !ScheduleDaysCommon)
        {
          return false;
        }
        return _ruleClone.Schedule.Daily;
      }
      set
      {
        if (_ruleClone != null)
        {
          ScheduleDaysCommon = true;
          _ruleClone.Schedule.Daily = value;
          raiseRuleChangedEvent();
        }
      }
    }

    public bool Weekends
    {
      get
      {
        if (_ruleClone == null || !ScheduleDaysCommon)
        {
          return false;
        }
        return _ruleClone.Schedule.Weekends;
      }
      set
      {
        if (_ruleClone != null)
        {
          ScheduleDaysCommon = true;
          _ruleClone.Schedule.Weekends = value;
          raiseRuleChangedEvent();
        }
      }
    }

    public bool Weekdays
    {
      get
      {
        if (_ruleClone == null || !ScheduleDaysCommon)
        {
          return false;
        }
        return _ruleClone.Schedule.Weekdays;
      }
      set
      {
        if (_ruleClone != null)
        {
          ScheduleDaysCommon = true;
          _ruleClone.Schedule.Weekdays = value;
          raiseRuleChangedEvent();
        }
      }
    }

    public bool IsRegularScheduleUsed
    {
      get
      {
        if (_ruleClone == null || !ScheduleRegularUsageCommon)
        {
          // Defaults to true when there is no template or the setting differs.
          return true;
        }
        return _ruleClone.Schedule.IsRegularScheduleUsed;
      }
      set
      {
        if (_ruleClone != null)
        {
          ScheduleRegularUsageCommon = true;
          _ruleClone.Schedule.IsRegularScheduleUsed = value;
          raiseRuleChangedEvent();
        }
      }
    }

    /// <summary>
    /// Gets or sets the Holiday schedule usage. 
    /// </summary>
    /// <returns>Valid values as per RuleSchedule.HolidayModes</returns>
    public int HolidayScheduleUsage
    {
      get
      {
        // Returns 0 when there is no template or the holiday setting differs.
        if (_ruleClone == null || !ScheduleHolidayUsageCommon)
        {
          return 0;
        }
        return _ruleClone.Schedule.HolidayScheduleUsage;
      }
      set
      {
        if (_ruleClone != null)
        {
          ScheduleHolidayUsageCommon = true;
          _ruleClone.Schedule.HolidayScheduleUsage = value;
          raiseRuleChangedEvent();
        }
      }
    }

    public string DaysAsString
    {
      get
      {
        // Named patterns are checked first: Daily, then Weekends, then Weekdays; only other day
        // sets are spelled out.
        if (_ruleClone == null) return "";

        if (!ScheduleDaysCommon)
        {
          return UIText.Get("MultiRuleDifferentSchedule");
        }

        if (Daily) return UIText.Get("ScheduleDaily");
        if (Weekends) return UIText.Get("ScheduleWeekends");
        if (Weekdays) return UIText.Get("ScheduleWeekdays");

        bool isUsingRegularSchedule = true;
        List<int> days = new List<int>();
        List<int> daysOff = new List<int>();
        for (int i = 0; i < 7; i++)
        {
          if (DaysOfWeek[i])
          {
            days.Add(i);
          }
          else
          {
            daysOff.Add(i);
          }
        }

        // With no active day the text depends on whether the holiday mode is Exclude.
        if (daysOff.Count == 7)
        {
          if (HolidayScheduleUsage == (int)RuleSchedule.HolidayModes.Exclude)
          {
            return UIText.Get("NotUsingRegularSchedule");
          }
          
          return UIText.Get("ScheduleNotActive");
        }

        StringBuilder sb = new StringBuilder();
        // Five or more active days are phrased as any day except the inactive ones. Day names come
        // from the current culture, where index 0 is Sunday. Example: all days but index 3 give
        // the any-day-except text around Wednesday.
        if (days.Count >= 5)
        {
          // print as Any day except xyz
          for (int i = 0; i < 7; i++)
          {
            if (days.IndexOf(i) < 0)
            {
              string day = DateTimeFormatInfo.CurrentInfo.DayNames[i];
              if (sb.Length == 0)
              {
                sb.Append(day);
              }
              else
              {
                sb.AppendFormat(UIText.Get("AndValueFormat"), day);
              }
            }
          }
          sb = new StringBuilder(string.Format(UIText.Get("AnyDayExceptFormat"), sb.ToString()));
          if (!isUsingRegularSchedule)
          {
            sb.Append(UIText.Get("AndDayScheduleDifference"));
          }
          return sb.ToString();
        }

        // Fewer days are listed in order: the first name plain, middle ones with the comma format
        // and the last with the and format. Example: days 1, 3 and 5 give Monday, then Wednesday
        // in comma form, then Friday in and form.
        for (int i = 0; i < days.Count; i++)
        {
          string day = DateTimeFormatInfo.CurrentInfo.DayNames[days[i]];
          if (sb.Length == 0)
          {
            sb.Append(day);
          }
          else if (i == days.Count - 1)
          {
            sb.AppendFormat(UIText.Get("AndValueFormat"), day);
          }
          else
          {
            sb.AppendFormat(UIText.Get("CommaValueFormat"), day);
          }
        }

        if (!isUsingRegularSchedule)
        {
          sb.Append(UIText.Get("AndDayScheduleDifference"));
        }
        return sb.ToString();
      }
    }

    public string TimeIntervalsAsString
    {
      get
      {
        if (_ruleClone == null) return "";

        // Intervals text comes from the template only when the intervals are shared.
        if (ScheduleTimeIntervalsCommon)
        {
          return _ruleClone.Schedule.TimeIntervalsAsString;
        }
        return UIText.Get("MultiRuleDifferentSchedule");
      }
    }

    public string HolidayScheduleUsageAsString
    {
      get
      {
        if (_ruleClone == null) return "";
        if (!ScheduleHolidayUsageCommon)
        {
          return UIText.Get("MultiRuleDifferentSchedule");
        }

        return _ruleClone.Schedule.HolidayScheduleUsageAsString;
      }
    }

    public void UpdateSchedule(TimeIntervalCollection timeIntervals)
    {
      if (_ruleClone != null)
      {
        ScheduleTimeIntervalsCommon = true;
        _ruleClone.UpdateSchedule(timeIntervals);
        raiseRuleChangedEvent();
      }
    }

    public bool? RuleEnabled
    {
      get
      {
        if (_ruleClone != null)
        {
          if (RuleEnabledCommon)
          {
            return _ruleClone.Enabled;
          }
        }
        return null;
      }
      set
      {
        if (_ruleClone != null)
        {
          RuleEnabledCommon = true;
          // A null value stores false in the template while still marking the enabled state as
          // shared.
          _ruleClone.Enabled = (value == true);
          raiseRuleChangedEvent();
        }
      }
    }

    public int Priority
    {
      get
      {
        if (_ruleClone != null && RulePriorityCommon)
        {
          return _ruleClone.Priority;
        }
        return -1;
      }
      set
      {
        if (_ruleClone != null)
        {
          RulePriorityCommon = true;
          _ruleClone.Priority = value;
          raiseRuleChangedEvent();
        }
      }
    }

    public string PriorityString
    {
      get
      {
        if (_ruleClone != null && RulePriorityCommon)
        {
          return _ruleClone.PriorityString;
        }
        return UIText.Get("MultiRuleDifferentPriorities");
      }
    }

    public int Sensitivity
    {
      get
      {
        if (_ruleClone != null && SensitivityLevelCommon)
        {
          return _ruleClone.Sensitivity;
        }
        return -1;
      }
      set
      {
        if (_ruleClone != null)
        {
          SensitivityLevelCommon = true;
          _ruleClone.Sensitivity = value;
          raiseRuleChangedEvent();
        }
      }
    }

    public string TextMessage
    {
      get
      {
        if (_ruleClone != null && RuleMessageCommon)
        {
          return _ruleClone.TextMessage;
        }
        return string.Empty;
      }
      set
      {
        if (_ruleClone != null)
        {
          RuleMessageCommon = true;
          _ruleClone.TextMessage = value;
          raiseRuleChangedEvent();
        }
      }
    }

    public int MaxAlarmDurationSec
    {
      get
      {
        if (_ruleClone != null && MaxAlarmDurationCommon)
        {
          return _ruleClone.MaxAlarmDurationSec;
        }
        // -1000 is the value returned when there is no template or durations differ.
        return -1000;
      }
      set
      {
        if (_ruleClone != null)
        {
          MaxAlarmDurationCommon = true;
          _ruleClone.MaxAlarmDurationSec = value;
          raiseRuleChangedEvent();
        }
      }
    }

    public string MaxAlarmDurationString
    {
      get
      {
        if (_ruleClone != null && MaxAlarmDurationCommon)
        {
          return _ruleClone.MaxAlarmDurationString;
        }
        return "";
      }
    }
    #endregion
  }
}
