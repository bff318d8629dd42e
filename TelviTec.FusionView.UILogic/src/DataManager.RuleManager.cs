/*
 * Keeps the client's index of rules received from the server, a grouped and filtered view of those
 * rules for display, and the completion handlers for several asynchronous server calls.
 * RuleManager holds three thread-safe stores: rule by ID, rules per camera, and a flat list of all
 * known rules. AddRule, UpdateRuleFrom and RemoveRule change these stores and pass each change on
 * to the FilteredRuleGroupCollection, which is an observable list of rule groups controlled by a
 * camera filter. Camera, rule and SOI deletions raised by the owning DataManager are handled once
 * its DataManager property has been set. Rule lists for a camera go through
 * CameraRulesReceivedHandler, which compares them with the stores and sets the camera's
 * RulesUpdated flag that FindRulesForCamera and FindLatestVersionOfRule read. The DataManager
 * handlers mark transaction tokens completed and then re-raise the results as events or apply them
 * to the camera tree.
 */
namespace TelviTec.FusionView.UILogic
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Web;
    using Logger = TelviTec.FusionView.Utilities.Logger;
    using TelviTec.FusionView.Utilities;
    using Progress = TelviTec.FusionView.Utilities.ProgressController;
    using TelviTec.WebServiceProxy;

    public partial class DataManager
    {

        #region Rule Manager

        /// <summary>
        /// Index of rules known to the client. The constructor calls Init, which empties every
        /// store and subscribes to the static camera and SOI property-change events so that name
        /// changes refresh the displayed groups.
        /// </summary>
        public class RuleManager
        {
            /// <summary>
            /// Maps a server rule ID to the single UIRule instance kept for it. When an ID arrives
            /// again, AddRule updates this instance in place, so the camera map, the flat list and
            /// the filtered groups all share the same object.
            /// </summary>
            private ThreadSafeDictionary<ServerViqID, UIRule> _ruleID2Rule = new ThreadSafeDictionary<ServerViqID, UIRule>();
            /// <summary>
            /// A camera with no key here has never had rules mapped, and FindRulesForCamera uses
            /// that together with RulesUpdated to tell "no rules" from "not yet received".
            /// RemoveRulesForCamera deletes the key, but RemoveRule leaves a key whose list has
            /// become empty.
            /// </summary>
            private ThreadSafeDictionary<UICamera, List<UIRule>> _camera2RulesMap = new ThreadSafeDictionary<UICamera, List<UIRule>>();
            
            /// <summary>
            /// Flat list of the stored rule instances. IsRuleNameUnique locks on this object while
            /// it scans names.
            /// </summary>
            private ThreadSafeList<UIRule> _allKnownRules       = new ThreadSafeList<UIRule>();

            #region Camera filter
            /// <summary>
            /// The filter list belongs to FilteredRuleGroupCollection. This property only forwards
            /// to it, so both classes read and change the same list.
            /// </summary>
            private ThreadSafeList<UICamera> cameraFilter       { get { return FilteredRuleGroups.CameraFilter;  } }
            #endregion



            /// <summary>
            /// A reference to the DM that owns this object
            /// </summary>
            private DataManager _dm;
            /// <summary>
            /// Created once in the constructor and never replaced, so the FilteredRuleGroups getter
            /// always returns the same collection.
            /// </summary>
            private FilteredRuleGroupCollection _filteredRuleGroups;

            /// <summary>
            /// Write-only. Assigning a different non-null manager subscribes the three deletion
            /// handlers to it. Assigning the same instance again changes nothing, so its handlers
            /// are not attached twice.
            /// </summary>
            public DataManager DataManager
            {
                set
                {
                    if (_dm != value)
                    {
                        _dm = value;

                        // subscribe to the DM events
                        if (value != null)
                        {
                            _dm.EventCameraDeleted += new GenericEventHandler<UICamera>(cameraDeletedHandler);
                            _dm.EventRuleDeleted += new GenericEventHandler<UIRule>(ruleDeletedHandler);
                            _dm.EventSoiDeleted += new GenericEventHandler<UISoi>(soiDeletedHandler);
                        }
                    }
                }
            }
            
            public FilteredRuleGroupCollection FilteredRuleGroups
            {
                get
                {
                    return _filteredRuleGroups;
                }
            }

            /// <summary>
            /// Shared logger instance used for the rule debug traces below.
            /// </summary>
            private Logger _log = Logger.GetInstance();

            /// <summary>
            /// The collection must exist before Init runs, because Init calls ClearCameraFilter,
            /// which reads FilteredRuleGroups.CameraFilter and clears _filteredRuleGroups. Swapping
            /// these two lines would dereference null.
            /// </summary>
            public RuleManager()
            {
                _filteredRuleGroups = new FilteredRuleGroupCollection();
                Init();
            }

            /// <summary>
            /// Resets the manager to an empty state. The filter is cleared through
            /// ClearCameraFilter so that the displayed groups are emptied together with it.
            /// </summary>
            public void Init()
            {
                _ruleID2Rule.Clear();
                _camera2RulesMap.Clear();
                ClearCameraFilter();

                _allKnownRules.Clear();

                // The events are static, so these handlers receive name changes from every camera
                // and SOI and must filter for the ones that matter.
                UICamera.EventPropertyChanged += new GenericEventHandler<UICamera, string>(on_CameraPropertyChanged);
                UISoi.EventPropertyChanged += new GenericEventHandler<UISoi, string>(on_SoiPropertyChanged);
            }

            /// <summary>
            /// Returns the live list rather than a snapshot, so callers see later additions and
            /// removals.
            /// </summary>
            public ThreadSafeList<UIRule> AllKnownRules
            {
                get
                {
                    return _allKnownRules;
                }
            }


            /// <summary>
            /// Add rule to the rule collection
            /// </summary>
            public void AddRule(UIRule rule)
            {
                _log.WriteDebugRule("RuleManager.AddRule '{0}', {1}", rule.Name, rule.ID);

                // Starts as the incoming object and is replaced by the stored instance when the ID
                // is already known. Everything after this point works on that replacement.
                UIRule destinationRule = rule;

                // Rules without a valid server ID cannot be keyed, so they are rejected before any
                // store is touched.
                if (rule == null || rule.ID == null || !rule.ID.IsValid())
                {
                    Logger.Fail("DM.AddRule: Invalid rule");
                    return;
                }

                ServerViqID ruleId = rule.ID;
                
                // For a known ID the stored object takes the new field values and remains the one
                // that is kept. Example: if a second AddRule arrives for ID X, the first UIRule
                // for X is updated and the incoming object is dropped.
                UIRule oldRule = FindRule(ruleId);
                
                if (oldRule != null)
                {
                    oldRule.UpdateFrom(rule);
                    destinationRule = oldRule;
                }

                // Known ID: the map must already point at the stored instance. New ID: the rule is
                // stored, appended to the flat list, and announced through _dm.ruleAdded, which is
                // skipped when no manager is attached. Finding a new ID already present in the
                // flat list is a broken invariant and is reported.
                if (_ruleID2Rule.ContainsKey(ruleId))
                {
                    Logger.Assert(_ruleID2Rule[ruleId] == destinationRule);
                }
                else
                {
                    _ruleID2Rule[ruleId] = destinationRule;

                    if (!_allKnownRules.Contains(destinationRule))
                    {
                        _allKnownRules.Add(destinationRule);

                        if (_dm != null)
                            _dm.ruleAdded(destinationRule);
                    }
                    else
                        Logger.Fail("Detected duplicate rule data");
				}

                // A rule without a camera stays in the ID map and the flat list but is never
                // placed in the camera map or the filtered groups.
                Logger.Assert(destinationRule.Camera != null, String.Format("RuleCollection.AddRule {0} no cameras in rule", rule.ID));
                if (destinationRule.Camera != null)
                {
                    // Add rule to map (camera->list of rules)
                    UICamera camera = destinationRule.Camera;
                    // The Contains check keeps a repeated AddRule for the same ID from listing the
                    // rule twice under its camera.
                    if (_camera2RulesMap.ContainsKey(camera))
                    {
                        if (! _camera2RulesMap[camera].Contains(destinationRule))
                            _camera2RulesMap[camera].Add(destinationRule);
                    }
                    else
                    {
                        List<UIRule> rules = new List<UIRule>();
                        rules.Add(destinationRule);
                        _camera2RulesMap[camera] = rules;
                    }
                    
                    // Whether the rule appears in the display is decided by its group ID and the
                    // camera filter (see AddIfBelongs).
                    _filteredRuleGroups.AddIfBelongs(destinationRule);
                }

            }

            /// <summary>
            /// Applies a new version of a rule that is already indexed; IDs that are not indexed
            /// are ignored. When the group ID changes, the filtered view is regrouped before
            /// originalRule is overwritten. HandleRuleUpdated compares the group ID of the rule it
            /// holds (the same instance that AddIfBelongs stored) with the new one, so updating
            /// first would make them equal and the move would be skipped.
            /// </summary>
            public void UpdateRuleFrom(UIRule modifiedRule)
            {
                UIRule originalRule = FindRule(modifiedRule.ID);

                if (originalRule == null)
                    return;

                _log.WriteDebugRule("UpdateRuleFrom: updating rule {0}, {1} GoupID {2}. New GoupID {3}", originalRule.Name, originalRule.ID, originalRule.GroupID, modifiedRule.GroupID);

                if (!modifiedRule.Equals(originalRule))
                {
                    RuleGroupID oldGroupID = originalRule.GroupID;
                    RuleGroupID newGroupID = modifiedRule.GroupID;

                    if (newGroupID != oldGroupID)
                        _filteredRuleGroups.HandleRuleUpdated(modifiedRule);

                     originalRule.UpdateFrom(modifiedRule);
                }
            }

            /// <summary>
            /// Will remove a rule from all the data storages
            /// </summary>
            /// <param name="rule"></param>
            public void RemoveRule(UIRule rule)
            {
                // The rule is taken out of the display first, even when its ID is invalid and the
                // stores below are left untouched.
                _filteredRuleGroups.Remove(rule);

                if (rule != null && rule.ID != null && rule.ID.IsValid())
                {
                    ServerViqID ruleId = rule.ID;
                    _ruleID2Rule.Remove(ruleId);
                    _allKnownRules.Remove(rule);

                    // The rule is removed from its camera's list, but the camera key stays even
                    // when the list becomes empty. As a result, FindRulesForCamera returns that
                    // empty list afterwards.
                    Logger.Assert(rule.Camera != null);
                    if (rule.Camera != null)
                    {
                        UICamera camera = rule.Camera;
                        if (_camera2RulesMap.ContainsKey(camera))
                        {
                            _camera2RulesMap[camera].Remove(rule);
                        }
                        else
                            Logger.Assert(false);
                    }
                }
            }


            /// <summary>
            /// Returns null while the rule's camera is known but its rules have not been received
            /// yet, so a cached copy is not offered as current. The camera ID is rebuilt from the
            /// rule ID's containerId. If the camera is unknown, the method falls through to the
            /// cache lookup. _dm must be set before this is called.
            /// </summary>
            public UIRule FindLatestVersionOfRule(ServerViqID ruleId)
            {
                if (ruleId == null || !ruleId.IsValid())
                    return null;

                ServerViqID cameraId = ServerViqID.CreateFromShortCameraIdString(ruleId.containerId);
                UICamera camera = _dm.FindCamera(cameraId);

                if (camera != null && !camera.RulesUpdated)
                    return null;

                return FindRule(ruleId);
            }

            /// <summary>
            /// Plain lookup in the ID map. A null or unknown ID gives null.
            /// </summary>
            public UIRule FindRule(ServerViqID id)
            {
                if (id != null && _ruleID2Rule.ContainsKey(id))
                    return _ruleID2Rule[id];

                return null;
            }

            /// <summary>
            /// Three outcomes: the stored list itself (changes made by the caller alter the map); a
            /// fresh empty list when the camera's rules were received but none are mapped; or null
            /// when they have not been received. addCameraToFilter treats null as nothing to add
            /// yet.
            /// </summary>
            public List<UIRule> FindRulesForCamera(UICamera camera)
            {
                Logger.Assert(camera != null);
                if (_camera2RulesMap.ContainsKey(camera))
                {
                    return _camera2RulesMap[camera];
                }
                else
                {
                    if (camera.RulesUpdated)
                        return new List<UIRule>();
                    else
                        return null;
                }
            }

            /// <summary>
            /// Names are compared without regard to case, and rules whose group value equals
            /// idOfGroupToIgnore are skipped so a group does not clash with itself. Example: with a
            /// rule "Door" in group 5, the name "door" is unique when ignoring 5 but not when
            /// ignoring 7.
            /// </summary>
            public bool IsRuleNameUnique(string name, long idOfGroupToIgnore)
            {
                lock (_allKnownRules)
                {
                    foreach (UIRule rule in _allKnownRules)
                    {
                        if (rule.GroupID.Value != idOfGroupToIgnore && String.Compare(rule.Name, name, true) == 0)
                            return false;
                    }
                }
                return true;
            }


            /// <summary>
            /// Remove rules for the camera from all the data storages
            /// </summary>
            /// <param name="camera"></param>
            public void RemoveRulesForCamera(UICamera camera)
            {
                Logger.Assert(camera != null);
                if (_camera2RulesMap.ContainsKey(camera))
                {
                    List<UIRule> rules = _camera2RulesMap[camera];
                    // Walks backwards because RemoveRule deletes each rule from this same list; a
                    // forward index would skip the element that slides into the removed slot.
                    // Example: with three rules, the indices visited are 2, 1, then 0.
                    for (int i = rules.Count - 1; i >= 0; i--)
                    {
                        UIRule rule = rules[i];
                        RemoveRule(rule);
                    }
                    // The key is removed only after the list is empty, so the camera then counts
                    // as having no mapped rules.
                    _camera2RulesMap.Remove(camera);
                }
            }


            #region  camera filter methods

            /// <summary>
            /// Will return whether particular camera is in the camera filter or not
            /// </summary>
            /// <param name="camera"></param>
            /// <returns>true if camera is in the camera filter</returns>
            public bool IsCameraInFilter(UICamera camera)
            {
                // Membership of the camera itself; video servers are never stored here because
                // AddCameraToFilter expands them into their channels.
                return cameraFilter.Contains(camera);
            }


            public bool IsCameraFilterEmpty()
            {
                return cameraFilter.Count == 0;
            }

            /// <summary>
            /// The displayed groups are cleared together with the filter, because groups are built
            /// from rules of filtered cameras.
            /// </summary>
            public void ClearCameraFilter()
            {
                cameraFilter.Clear();
                _filteredRuleGroups.Clear();
            }

            /// <summary>
            /// A video server is replaced by its channels, each looked up through _dm. A channel
            /// that cannot be found comes back as null and is skipped by addCameraToFilter, and the
            /// server itself is never added.
            /// </summary>
            public void AddCameraToFilter(UICamera camera)
            {
                Logger.Assert(camera != null);
                if (camera.IsVideoServer)
                {
                    foreach (ServerViqID channelId in camera.ChannelIDs)
                    {
                        UICamera channel = _dm.FindCamera(channelId);
                        addCameraToFilter(channel);
                    }
                }
                else
                    addCameraToFilter(camera);
            }

            /// <summary>
            /// Adds a camera only once. On that first addition, the camera's already received rules
            /// are pushed into the groups. If its rules are still unknown, nothing is shown now,
            /// and later AddRule calls for it pass the filter check in AddIfBelongs.
            /// </summary>
            private void addCameraToFilter(UICamera camera)
            {
                if (camera == null)
                    return;

                if (!cameraFilter.Contains(camera))
                {
                    cameraFilter.Add(camera);

                    // Find rules for the camera and add to filtered rule groups
                    List<UIRule> rules = FindRulesForCamera(camera);

                    if (rules != null)
                    {
                        foreach (UIRule rule in rules)
                        {
                            _filteredRuleGroups.AddIfBelongs(rule);
                        }
                    }
                }
            }


            /// <summary>
            /// This handler is called when we receive the list of rules for the camera
            /// we just requested.
            /// </summary>
            public void CameraRulesForGroupReceivedHandler(List<UIRule> rules, UICameraGroup group, UICamera camera, AsynchTransactionData token, CyvitixError error)
            {
                // The group argument is not used; handling is the same as for a single camera.
                CameraRulesReceivedHandler(rules, camera, token, error);
            }

            /// <summary>
            /// On an error or a null list, the stores and RulesUpdated are left unchanged. Received
            /// rules are split into those whose ID is already indexed and those that are new. Each
            /// rule currently mapped to the camera is then updated from its received version or
            /// removed when it is no longer sent, and the new rules are added. Example: if the
            /// camera has A and B and the server sends B' and C, then A is removed, B is updated
            /// from B', and C is added.
            /// </summary>
            public void CameraRulesReceivedHandler(List<UIRule> rules, UICamera camera, AsynchTransactionData token, CyvitixError error)
            {
                try
                {
                    if (error != null)
                    {             
                        return;
                    }

                    if (rules == null)
                    {            
                        return;
                    }

                    // Figure out which rules are known to us and which ones are new 
                    List<UIRule> oldRules = new List<UIRule>();

                    List<UIRule> newRules = new List<UIRule>();

                    foreach (UIRule rule in rules)
                    {
                        if (rule != null)
                        {					
							// Null entries in the received list are ignored. The split only checks
							// whether the ID is indexed, not which camera holds it.
							if (FindRule(rule.ID) == null) 
							{
								newRules.Add(rule);
							} 
							else 
							{
								oldRules.Add(rule);
							}
				        }
                    }
					
		            // This is the live camera list, so removals below shrink it while the loop is
		            // running.
		            List<UIRule> knownRules = FindRulesForCamera(camera);

				    // Remove old (deleted) rules from the collection. "i" counts backwards.
					if (knownRules != null) 
					{				
						// Walks backwards because RemoveRule removes entries from knownRules,
						// which is the same list stored in the map.
						for (int i = knownRules.Count - 1; i >= 0; i--) 
						{
                        	UIRule rule = knownRules[i];
							bool found = false;
							
							// Holds the last candidate examined. Its value is only used when found
							// is true, and then it is the received rule with the matching ID.
							UIRule newVersionOfRuleThatExists = null;
							for (int j = oldRules.Count - 1; j >= 0; j--) 
							{
								newVersionOfRuleThatExists = oldRules[j];
								if (newVersionOfRuleThatExists.ID == rule.ID)
								{
									found = true;
									break;
								}
							}
							
							if (!found) 
							{
	                            RemoveRule(rule);
	                        }
							else
							{
								UpdateRuleFrom(newVersionOfRuleThatExists);
							}
                    	}
					}
				
                    // Add new rules to the collection
					foreach(UIRule newRuleThatIsNowVisible in newRules) 
					{
	                    AddRule(newRuleThatIsNowVisible);
	                }

                    // Set only after the diff has completed, so FindRulesForCamera returns an
                    // empty list instead of null from now on, and FindLatestVersionOfRule stops
                    // returning null for this camera.
                    camera.RulesUpdated = true;
                }
                catch (Exception exc)
                {
                    return;
                }

            }
            #endregion

            private void cameraDeletedHandler(UICamera camera)
            {
                // A deleted camera takes all its mapped rules and its map key with it.
                if (camera != null)
                    RemoveRulesForCamera(camera);
            }

            private void ruleDeletedHandler(UIRule rule)
            {
                RemoveRule(rule);
            }

            /// <summary>
            /// Respond to soi deleted event. Remove sois from rules.
            /// </summary>
            /// <param name="soi"></param>
            private void soiDeletedHandler(UISoi soi)
            {
                // Only the camera that owned the SOI is examined; if the camera is unknown or has
                // no mapped rules, nothing changes.
                UICamera camera = _dm.FindCameraForSoi(soi);
                if (camera == null)
                    return;
                if (!_camera2RulesMap.ContainsKey(camera))
                    return;

                List<UIRule> rules = _camera2RulesMap[camera];

                // Iterates over a copy because matching rules are removed from the live camera
                // list inside the loop.
                foreach (UIRule rule in new List<UIRule>(rules))
                {
                    Logger.Assert(rule.Sensor != null);
                    
                    // Rules that point at the deleted SOI are removed from the camera list, the ID
                    // map and the flat list.
                    if (rule.SoiId == soi.ID)
                    {                        
                        rules.Remove(rule);
                        _ruleID2Rule.Remove(rule.ID);
                        _allKnownRules.Remove(rule);
                    }
                    else
                    {
                        // Another rule is kept only if it has a sensor and its SoiId matches one
                        // of the camera's remaining SOIs. Otherwise it is removed from the camera
                        // list and the display, while staying in the ID map and the flat list.
                        bool remove = true;
                        if (rule.Sensor != null)
                        {
                            List<UISoi> sois = camera.AllSois;
							foreach (UISoi aSoi in sois)
							{
								if (rule.SoiId == aSoi.ID)
								{
									remove = false;
									break;
								}
							}
							
							if (!remove) 
							{
								continue;
							}
                        }                        

                        if (remove)
                        {
                            _camera2RulesMap[camera].Remove(rule);
                            _filteredRuleGroups.Remove(rule);
                        }
                        
                    }
                }
            }

            /// <summary>
            /// Only name changes are handled. Each displayed group holding at least one rule of the
            /// renamed camera raises one notification, and the break stops further scanning of that
            /// group.
            /// </summary>
            private void on_CameraPropertyChanged(UICamera camera, string propertyName)
            {
                if (propertyName != "Name")
                    return;

                foreach (UIRuleGroup group in _filteredRuleGroups)
                {
                    foreach (UIRule rule in group.Rules)
                    {
                        if (rule.Camera == camera)
                        {
                            group.SendPropertyChanged();
                            break;
                        }
                    }
                }
            }


            /// <summary>
            /// Matches rules by SoiId, so each group with a rule on the renamed SOI raises one
            /// notification.
            /// </summary>
            private void on_SoiPropertyChanged(UISoi soi, string propertyName)
            {
                if (propertyName != "Name")
                    return;

                UICamera cameraForSoi = soi.Camera;
                if (cameraForSoi == null)
                    cameraForSoi = _dm.FindCamera(soi.CameraID);

                foreach (UIRuleGroup group in _filteredRuleGroups)
                {
                    foreach (UIRule rule in group.Rules)
                    {
                        if (rule.SoiId == soi.ID)
                        {
                            group.SendPropertyChanged();
                            break;
                        }
                    }
                }
            }
        }

        #endregion


        #region FilteredRuleGroupCollection

        /// <summary>
        /// Observable list of rule groups, so bound views see groups being added and removed. The
        /// constructor subscribes to the static save events of both rule managers so that saved
        /// rules are regrouped here.
        /// </summary>
        public class FilteredRuleGroupCollection : ObservableCollection<UIRuleGroup>
        {
            /// <summary>
            /// Cameras whose rules may start a new group. RuleManager reads and changes this same
            /// list through its cameraFilter property.
            /// </summary>
            private ThreadSafeList<UICamera> _cameraFilter = new ThreadSafeList<UICamera>();
            private Logger _log = Logger.GetInstance();
            
            public FilteredRuleGroupCollection()
            {
                RuleEditManager.EventModifiedRulesSaved += new GenericEventHandler<List<UIRule>>(on_EventModifiedRulesSaved);
                EnableRulesManager.EventModifiedRulesSaved += new GenericEventHandler<List<UIRule>>(on_EventModifiedRulesSaved);
            }

            /// <summary>
            /// Each saved rule that is currently displayed is regrouped through HandleRuleUpdated.
            /// Its group, as found before the move, is recorded once, and each recorded group
            /// raises a single notification after all rules have been handled.
            /// </summary>
            private void on_EventModifiedRulesSaved(List<UIRule> savedRules)
            {
                List<UIRuleGroup> changedGroups = new List<UIRuleGroup>();
                foreach (UIRule savedRule in savedRules)
                {
                    UIRuleGroup savedRuleGroup = findGroupContainingRule(savedRule);
                    if (savedRuleGroup != null)
                    {
                        if (!changedGroups.Contains(savedRuleGroup))
                            changedGroups.Add(savedRuleGroup);
                        HandleRuleUpdated(savedRule);
                    }
                }
                foreach (UIRuleGroup group in changedGroups)
                {
                    group.SendPropertyChanged();
                }
            }



            public ThreadSafeList<UICamera> CameraFilter
            {
                get { return _cameraFilter; }
            }

            /// <summary>
            /// Add rule to the group if it belongs
            /// </summary>
            /// <param name="rule"></param>
            public void AddIfBelongs(UIRule rule)
            {
                if (rule == null)
                {
                    Logger.Fail("AddIfBelongs: adding null rule");
                    return;
                }

                if (this.Contains(rule))
                    return;

                UIRuleGroup ruleGroup = findRuleGroup(rule.GroupID);

                if (ruleGroup == null)
                {
                    // since we couldn't find the group by the id, just show these events in the default group
                    if (!_cameraFilter.Contains(rule.Camera))
                        return;

                    ruleGroup = new UIRuleGroup();
                }

                ruleGroup.AddRule(rule);

                if (!this.Contains(ruleGroup))
                {
                    this.Add(ruleGroup);
                }
            }

            /// <summary>
            /// Regroups a displayed rule whose group ID has changed. Rules of unfiltered cameras
            /// and rules not yet shown are ignored, and an unchanged group ID only produces a log
            /// entry.
            /// </summary>
            public void HandleRuleUpdated(UIRule modifiedRule)
            {
                if (!_cameraFilter.Contains(modifiedRule.Camera))
                    return;


                UIRule oldRule = findRule(modifiedRule.ID);

                // The modified rule is a rule from whole new camera
                if (oldRule == null)
                    return;

                _log.WriteDebugRule("HandleRuleUpdated: modifiedRule {0} GroupID {1}", modifiedRule.ID, modifiedRule.GroupID);

                // If the rule belongs to a different group
                if (oldRule.GroupID != modifiedRule.GroupID)
                {
                    RuleGroupID oldGroupID = oldRule.GroupID;
                    
                    UIRuleGroup oldGroup = findRuleGroup(oldRule.GroupID);
                    if (oldGroup != null)
                        _log.WriteDebugRule("HandleRuleUpdated: old Group {0} found, contains {1} rules", oldGroupID, oldGroup.Rules.Count);
                    else
                        _log.WriteError("HandleRuleUpdated: oldGroup {0} NOT found", oldGroupID);

                    Logger.Assert(oldGroup != null, "Old group not found in HandleRuleUpdated");

                    UIRuleGroup group = findRuleGroup(modifiedRule.GroupID);
                    if (group == null)
                    {
                        _log.WriteDebugRule("HandleRuleUpdated: new Group {0} NOT found", modifiedRule.GroupID);

                        // The target group is not displayed: a rule that was alone in its old
                        // group is updated in place and that group is kept. Otherwise, a new group
                        // is created and the rule is moved into it.
                        if (oldGroup.Rules.Count == 1 && oldGroup.Contains(modifiedRule))
                        {
                            _log.WriteDebugRule("HandleRuleUpdated: oldGroup.Rules.Count == 1 && oldGroup.Contains (modifiedRule)");
                            oldGroup.Rules[0].UpdateFrom(modifiedRule);                            
                            oldGroup.SendPropertyChanged();
                        }
                        else
                        {
                            _log.WriteDebugRule("HandleRuleUpdated: creating new Group {0}", modifiedRule.GroupID);
                            group = new UIRuleGroup();
                            
                            _log.WriteDebugRule("HandleRuleUpdated: Moving modifiedRule from old to new Group");
                            oldGroup.RemoveRule(modifiedRule);
                            group.AddRule(modifiedRule);
                            this.Add(group);
                        }
                    }
                    else
                    {
                        _log.WriteDebugRule("HandleRuleUpdated: new Group {0} exists and contains {1} rules", modifiedRule.GroupID, group.Rules.Count);
                        
                        // The target group is displayed and the rule was alone in its old group:
                        // the stored rule is updated, every rule of the target group is moved into
                        // the old group, and the target group is removed. Example: G1 {R} and G2
                        // {S, T}; after R switches to G2's ID, G1 holds R, S and T and G2 is gone.
                        if (oldGroup.Contains(modifiedRule))
                        {
                            if (oldGroup.Rules.Count == 1)
                            {
                                _log.WriteDebugRule("1. HandleRuleUpdated: oldGroup.Rules.Count == 1 && oldGroup.Contains (modifiedRule)");

                                Logger.Assert(oldGroup.Rules[0].ID == modifiedRule.ID, "Updating rule from one with different ID");
                                oldGroup.Rules[0].UpdateFrom(modifiedRule);

                                _log.WriteDebugRule("HandleRuleUpdated: Moving rules from new to old Group");
                                // Walks backwards because RemoveRule shrinks group.Rules on each
                                // pass.
                                for (int i = group.Rules.Count - 1; i >= 0; i--)
                                {
                                    UIRule rule1 = group.Rules[i];
                                    group.RemoveRule(rule1);
                                    oldGroup.AddRule(rule1);
                                }

                                Remove(group);
                                oldGroup.SendPropertyChanged();
                                
                                _log.WriteDebugRule("HandleRuleUpdated: af Moving: oldGroup ID={0}, contains {1} rules", oldGroup.GroupID, oldGroup.Rules.Count);
                            }
                            else
                            {
                                // The old group keeps its other rules; only this rule leaves it.
                                oldGroup.RemoveRule(modifiedRule);
                                _log.WriteDebugRule("HandleRuleUpdated: af removing rule {0} oldGroup ID={1}, contains {2} rules", modifiedRule.ID, oldGroup.GroupID, oldGroup.Rules.Count);
                            }
                        }
                        else
                        {
                            _log.WriteDebugRule("HandleRuleUpdated: oldGroup ID={0}, contains {1} rules, but doesn't contain modifiedRule {2}", oldGroup.GroupID, oldGroup.Rules.Count, modifiedRule.ID);
                        }

                        // A clone is added, so the target group holds a separate object from the
                        // one passed in.
                        group.AddRule(modifiedRule.Clone() as UIRule);
                        _log.WriteDebugRule("1. HandleRuleUpdated: af adding modifiedRule to new Group ID={0}, contains {1} rules", group.GroupID, group.Rules.Count);
                    }                   
                }
                else
                {
                    _log.WriteDebugRule("HandleRuleUpdated: modifiedRule has the same GroupID {0}", modifiedRule.GroupID);
                }
                    
            }

            /// <summary>
            /// Forwards the property name to the displayed group holding the rule; a rule that is
            /// not shown causes nothing.
            /// </summary>
            public void HandleRulePropertyChanged(UIRule rule, string propertyName)
            {
                UIRuleGroup group = findGroupContainingRule(rule);
                if (group != null)
                {
                    group.NotifyPropertyChanged(propertyName);
                }
            }

            /// <summary>
            /// Remove rule from the group if it belongs
            /// </summary>
            /// <param name="rule"></param>
            public void Remove(UIRule rule)
            {
                if (rule == null)
                {
                    Logger.Fail("Removing null rule from Rule Collection");
                    return;
                }

                Logger _log = Logger.GetInstance();
                
                _log.WriteDebugRule("-->RuleCollection.Remove for rule {0} in camera {1}", rule.Name, rule.CameraName);

                // A group left with no rules is removed from the collection, so no empty group is
                // displayed. The argument there is a UIRuleGroup, so the call resolves to the base
                // collection's Remove rather than back to this method.
                UIRuleGroup ruleGroup = findGroupContainingRule(rule);

                if (ruleGroup != null)
                {
                    ruleGroup.RemoveRule(rule);
                    _log.WriteVerbose("<-- Removed rule {0} in camera {1}", rule.Name, rule.CameraName);

                    if (ruleGroup.Rules.Count == 0)
                    {
                        this.Remove(ruleGroup);
                    }
                }
                else
                {
                    _log.WriteVerbose("<-- Rule not found in RuleCollection: {0} in camera {1}", rule.Name, rule.CameraName);
                }
            }

            /// <summary>
            /// Matches by rule ID across all groups rather than by object. This overload takes
            /// UIRule, so this.Contains(rule) uses it while this.Contains(ruleGroup) uses the base
            /// collection's check.
            /// </summary>
            public bool Contains(UIRule rule)
            {
                // null rule is not contained
                if (rule == null || rule.ID == null)
                    return false;

                return findRule(rule.ID) != null;
            }

            /// <summary>
            /// Linear scan through every group and rule, comparing IDs with ==. The first match is
            /// returned.
            /// </summary>
            private UIRule findRule(ServerViqID ruleId)
            {
                foreach (UIRuleGroup ruleGroup in this.Items)
                {
                    foreach (UIRule rule in ruleGroup.Rules)
                    {
                        if (rule.ID == ruleId)
                            return rule;
                    }
                }

                return null;
            }

            /// <summary>
            /// Returns the first displayed group whose Contains accepts the rule, or null.
            /// </summary>
            private UIRuleGroup findGroupContainingRule(UIRule rule)
            {
                foreach (UIRuleGroup ruleGroup in this.Items)
                {
                    if (ruleGroup.Contains(rule))
                        return ruleGroup;
                }

                return null;
            }

            /// <summary>
            /// Returns the first displayed group with this group ID; AddIfBelongs and
            /// HandleRuleUpdated rely on it to find both source and target groups.
            /// </summary>
            private UIRuleGroup findRuleGroup(RuleGroupID groupId)
            {
                foreach (UIRuleGroup ruleGroup in this.Items)
                {
                    if (ruleGroup.GroupID == groupId)
                        return ruleGroup;
                }

                return null;
            }
        }

        #endregion // RuleGroupCollection

        #region Defined PTZ presets methods

        /// <summary>
        /// Completion handler for getting PTZ presets. Stores the named presets 
        /// of the camera and notifies the listeners. 
        /// </summary>
        private void on_wsw_EventPtzGetPresetsCompleted(ServerViqID cameraId, ServerPtzPreset[] presets, CyvitixError error)
        {
            // A null preset array leaves the cache unchanged and raises no event; the error
            // argument is not otherwise checked.
            if (presets == null)
                return;

            // Keep only the presets that have a name

            List<ServerPtzPreset> _presets = null;
            // The camera's existing list is reused and refilled, so holders of that list see the
            // new contents. A list is created only the first time.
            if (_definedPtzPresets.ContainsKey(cameraId))
                _presets = _definedPtzPresets[cameraId];

            if (_presets == null)
                _presets = new List<ServerPtzPreset>();

            _presets.Clear();
            // Only presets with a name are kept. Example: presets named "Home", "" and one with no
            // name give a list with only "Home".
            foreach (ServerPtzPreset ptz in presets)
            {
                if (!String.IsNullOrEmpty(ptz.name))
                    _presets.Add(ptz);
            }

            _definedPtzPresets[cameraId] = _presets;

            // Listeners get the camera ID and the filtered list, which is the same object that is
            // cached.
            EventsHelper.Fire(EventPtzCameraPresetsChanged, cameraId, _presets);
        }

        #endregion
        #region  Dealing with cameras

        /// <summary>
        /// Callback called from GetCameraGroupContent.  Handles getCameraFor*
        /// </summary>
        /// <seealso cif="getUIObjectCompleted" />
        private void getCameraFor_GetCameraGroupContentCompleted(ServerViqID cameraId, UICamera camera,
            AsynchTransactionData token, CyvitixError error)
        {
            // Handles one camera from a group-content request. After the null-ID check, the
            // token's operation is completed and the camera leaves the in-progress set before any
            // other work, so a missing camera still ends the operation.
            if (cameraId == null)
                return;
            if (camera != null)
                _log.WriteDebugCamera("in getCameraFor_GetCameraGroupContentCompleted for {0}", camera.ID);
            else
                _log.WriteSystem("in getCameraFor_GetCameraGroupContentCompleted for null, error: {0}", error);

            Logger.Assert(token != null, "Invalid AsynchTransactionData object");
            token.AtomicOperationCompleted();

            CamerasInProgress.Remove(cameraId);
            // No camera came back: the ID is passed to checkIfUnknownCameraValid and nothing is
            // attached or updated.
            if (camera == null)
            {
                if (error == null)
                    Logger.Fail("getCameraFor_GetCameraGroupContentCompleted - both camera and error = null");
                checkIfUnknownCameraValid(cameraId);
                return;
            }

            handleCameraAppeared(cameraId);

            // token.Parameter must hold a UIDeviceGroup here. A root group is replaced by null
            // before being passed on.
            UIDeviceGroup parentGroup = token.Parameter as UIDeviceGroup;
            if (parentGroup.IsRoot)
                parentGroup = null;

            UICamera existingCamera = null;
            // then update the camera in the tree
            _log.WriteDebugCamera("calling updateCameraInTree for {0}", camera.ID);

            // Initialized is set before attaching or updating, so the tree receives an initialized
            // camera. An unknown camera is attached only when DebugIni.LimitVisibleCameras is off;
            // a known one goes through updateCameraInTree.
            camera.Initialized = true;
            existingCamera = FindCamera(cameraId);
            if (existingCamera == null)
            {
                if (!DebugIni.LimitVisibleCameras)
                {
                    existingCamera = attachCameraToTree(camera, parentGroup, false, true);
                }
            }
            else
            {
                existingCamera = updateCameraInTree(camera, parentGroup);
            }

            _log.WriteDebugCamera("--> getCameraFor_GetCameraGroupContentCompleted for {0}; id {1}, state = {2}",
                camera.Name, camera.ID.ToStringShort(), camera.StateText);
        }

        /// <summary>
        /// Update camera in the tree if it is already known.
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="parentGroup"></param>
        /// <returns>camera updated, or null if it is not known</returns>

        private UICamera updateCameraInTree(UICamera camera, UIDeviceGroup parentGroup = null)
        {
            // Returns null for a null camera or one not already known; unknown cameras are left to
            // attachCameraToTree elsewhere.
            if (camera == null)
                return null;

            UICamera existingCamera = null;

            // The lookup and attach run through MiscUtils.DoInGuiThread, and existingCamera is set
            // inside the delegate before being returned.
            MiscUtils.DoInGuiThread(delegate
            {
                _log.WriteDebugTree("updateCameraInTree for {0}", camera.ID.ToStringShort());
                bool fireCameraUpdatedEvent = false;

                existingCamera = FindCamera(camera.ID);
                if (existingCamera == null)
                {
                    return;
                }

                // The armed-state change is measured before attachCameraToTree overwrites the
                // existing camera, and only for cameras in the LoggedIn state. The event then
                // fires with the camera returned by the attach.
                if (camera.State == (int)UICamera.DeviceState.LoggedIn && existingCamera.RuleEngineArmed != camera.RuleEngineArmed)
                {
                    fireCameraUpdatedEvent = true;
                }

                existingCamera = attachCameraToTree(camera, parentGroup, false, true);

                if (fireCameraUpdatedEvent)
                {
                    EventsHelper.Fire(EventRuleEngineArmed, existingCamera);
                }
            });

            return existingCamera;
        }

        #endregion


        #region Rules methods

        /// <summary>
        /// Callback called from getRulesForCamera.
        /// </summary>
        private void getCameraRulesCompleted(List<UIRule> rules, AsynchTransactionData token, CyvitixError error)
        {
            // token.Parameter must be the camera whose rules were requested. The rules, camera,
            // token and error are passed on unchanged, so a null list or an error is left to the
            // receivers to handle.
            UICamera camera = token.Parameter as UICamera;
            Logger.Assert(camera != null, "getCameraRulesCompleted: camera is null");

            if (rules != null)
            {
                _log.WriteDebugRule("--> getCameraRulesCompleted for {0}, received {1} rules", camera.ID.ToStringShort(), rules.Count);
            }
            else
            {
                _log.WriteDebugRule("--> getCameraRulesCompleted for {0}. No rules", camera.ID.ToStringShort());
            }

            token.AtomicOperationCompleted();
            EventsHelper.Fire(EventGetCameraRules, rules, camera, token, error);
        }

        private void getCameraRulesFor_GetRulesForCameraGroupCompleted(List<UIRule> rules, AsynchTransactionDataWithParameter token, CyvitixError error)
        {
            _log.WriteSystem("--> getCameraRulesFor_GetRulesForCameraGroupCompleted");

            // The token wraps the group request: AdditionalParameter is the camera and
            // TransactionData is the parent transaction. The parent is marked completed, and its
            // group is cast to UICameraGroup, which becomes null for any other kind of device
            // group.
            UICamera camera = token.AdditionalParameter as UICamera;
            AsynchTransactionData parentData = token.TransactionData;
            UIDeviceGroup group = parentData.Parameter as UIDeviceGroup;

            Logger.Assert(camera != null);

            parentData.AtomicOperationCompleted();

            EventsHelper.Fire(EventGetCameraRulesFor_GetRulesForCameraGroup, rules, group as UICameraGroup, camera, parentData, error);
        }

        /// <summary>
        /// GetUIObject related callback
        /// </summary>
        /// <param name="uiObject">The object received from the server</param>
        /// <param name="token">Token (caller, callback, param objects)</param>
        private void getUIObjectCompleted(Object uiObject, AsynchTransactionData token, CyvitixError error)
        {
            Logger.Assert(token != null);

            // Tokens issued by another caller are ignored, so only this manager's requests are
            // processed here.
            if (!token.IsCaller(this))
                return;

            if (error != null)
            {
                // An error from an aborted thread is dropped silently; any other error is shown in
                // a message box. Either way, processing stops.
                if (error.ErrorId == "ErrUnknown" && error.ErrorDescription != null && error.ErrorDescription.Contains("Thread was being aborted"))
                {
                    // do nothing
                }
                else
                    CyvitixMessageBox.Show(error, false);
                return;
            }


            if (token.TransactionType == AsyncTransactionType.GetRuleAsync)
            {
                UIRule serverRule = uiObject as UIRule;
                Logger.Assert(serverRule != null);

                if (serverRule == null)
                    return;

                // The tag tells the two rule requests apart: 1 means a newly added rule and 2
                // means a changed one. A Parameter that is not an int yields null, and since null
                // == 1 is false it reaches the changed branch, where the assert reports it.
                int? ruleAddedTag = token.Parameter as int?;
                if (ruleAddedTag == 1)
                    addedRuleReadCompleted(serverRule);
                else
                {
                    int? ruleChangedTag = token.Parameter as int?;
                    Logger.Assert(ruleChangedTag == 2);
                    changedRuleReadCompleted(serverRule);
                }
            }
        }
        #endregion



        #region Camera related methods

        private void updateCameraCompleted(UICamera camera, AsynchTransactionData token, CyvitixError error)
        {
            _log.WriteDebugCamera("--> updateCameraCompleted");

            // The camera sent with the request is marked accessible again, whether or not the
            // update succeeded.
            UICamera cam = token.Parameter as UICamera;
            if (cam != null)
            {
                UICamera origCam = FindCamera(cam.ID);
                if (origCam != null)
                    origCam.Accessible = true;
            }


            Logger.Assert(token != null);
            // Parameter2 carries the name from before the rename.
            string oldName = token.Parameter2 as string;

            if (error == null)
            {
                EventsHelper.Fire(_eventCameraNameChanged, oldName, camera, (CyvitixError)null);
            }
            else
            {
                // On failure the old name is put back into RawName, using the camera from the
                // token when the server returned none. The same event then carries the old name
                // and the error.
                if (camera == null)
                    camera = token.Parameter as UICamera;
                camera.RawName = oldName;
                EventsHelper.Fire(_eventCameraNameChanged, oldName, camera, error);
            }
        }

        #endregion



        #region Rule related methods


        private void updateRuleCompleted(UIRule updatedRule, CyvitixError error)
        {
            // Progress is finished first, so the indicator ends on every path, including errors.
            Progress.Finish();

            if (error != null)
            {
                CyvitixError viqError;
                // With a known rule, the error is wrapped in a message naming the rule and its
                // camera, and the server error is kept as the inner error. Without a rule, the
                // server error is shown as it is.
                if (updatedRule != null)
                {
                    UICamera camera = updatedRule.Camera;
                    viqError = new CyvitixError("ErrUpdateRuleFailedFormat", updatedRule.Name, camera.Name);
                    viqError.SetInnerError(error);
                    _log.WriteSystem("--> *** error in updateRuleCompleted for rule {0} camera {1}", updatedRule.Name, camera.Name);
                }
                else
                {
                    _log.WriteSystem("--> *** error in updateRuleCompleted");
                    viqError = error;
                }
                CyvitixMessageBox.Show(viqError, false);
                return;
            }

            Logger.Assert(updatedRule != null, "updateRuleCompleted: updatedRule object is null");

            CyvitixError finalError;
            // On success the server's copy of the rule is applied through updateRule.
            updateRule(updatedRule, out finalError);

            _log.WriteDebugRule("--> updateRuleCompleted for rule {0}", updatedRule.Name);
        }

        #endregion
    }
}
