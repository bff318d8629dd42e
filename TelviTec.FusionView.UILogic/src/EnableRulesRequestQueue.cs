/*
 * A queue of pending enable or disable requests for rule groups, consumed one at a time in
 * first-in order. Each request records the group's rule IDs when it is created. Queuing a group
 * that already has a pending request overwrites that request's Enable flag instead of adding a
 * second entry. So each group is pending at most once and keeps its original place in the queue.
 */
using System;
using System.Collections.Generic;

using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    class EnableRulesRequest
    {
        private Boolean _enable;
        private UIRuleGroup _ruleGroup;
        private List<ServerViqID> _ruleIDs = new List<ServerViqID>();
        private DataManager _dm = DataManager.GetInstance();

        /// <summary>
        /// Copies the rule IDs at construction, so rules added to the group later are not part of
        /// this request.
        /// </summary>
        public EnableRulesRequest(UIRuleGroup group, Boolean enable)
        {
            _ruleGroup = group;
            _enable = enable;
            foreach (UIRule rule in group.Rules)
            {
                _ruleIDs.Add(rule.ID);
            }
        }

        public Boolean Enable
        {
            get { return _enable; }
            // Settable so the queue can retarget a pending request to the latest enable value.
            set { _enable = value; }
        }

        public List<ServerViqID> RuleIDs
        {
            get { return _ruleIDs; }
        }

        public UIRuleGroup RuleGroup
        {
            get { return _ruleGroup; }
        }
    }

    class EnableRulesRequestQueue
    {
        /// <summary>
        /// Also serves as the lock object for adding and dequeuing.
        /// </summary>
        private List<EnableRulesRequest> _requests = new List<EnableRulesRequest>();

        public void EnableRules(UIRuleGroup ruleGroup, Boolean enable)
        {
            addRequest(ruleGroup, enable);
        }

        /// <summary>
        /// Removes and returns the oldest request, or null when the queue is empty.
        /// </summary>
        public EnableRulesRequest GetNextRequest()
        {
            EnableRulesRequest request = null;

            lock (_requests)
            {
                if (_requests.Count > 0)
                {
                    request = _requests[0];
                    _requests.RemoveAt(0);
                }
            }

            return request;
        }

        /// <summary>
        /// Compares groups by reference and does not take the lock.
        /// </summary>
        public Boolean ContainsRequestForGroup(UIRuleGroup group)
        {
            foreach (EnableRulesRequest request in _requests)
            {
                if (request.RuleGroup == group) return true;
            }

            return false;
        }

        /// <summary>
        /// For example, queuing (G, true) and then (G, false) leaves a single request for G with
        /// Enable false.
        /// </summary>
        private void addRequest(UIRuleGroup group, Boolean enable)
        {
            lock (_requests)
            {
                foreach (EnableRulesRequest request in _requests)
                {
                    if (request.RuleGroup == group)
                    {
                        request.Enable = enable;
                        return;
                    }
                }

                _requests.Add(new EnableRulesRequest(group, enable));
            }
        }
    }
}
