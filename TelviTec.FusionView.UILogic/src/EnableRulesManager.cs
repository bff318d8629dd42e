using System.Collections.Generic;
using System.Threading;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Saves the enabled state of rule groups on the server, one queued request at a time on a
    /// worker thread, and tells the rule lists which rules were saved.
    /// </summary>
    public class EnableRulesManager
    {
        private static EnableRulesManager _instance;
        private EnableRulesRequestQueue _queue = new EnableRulesRequestQueue();
        private WebServiceWrapper _wsw = WebServiceWrapper.GetInstance();
        private Logger _log = Logger.GetInstance();
        private bool _working;

        /// <summary>
        /// Raised with the rules whose new state the server took.
        /// </summary>
        public static event GenericEventHandler<List<UIRule>> EventModifiedRulesSaved;

        private EnableRulesManager()
        {
        }

        public static EnableRulesManager GetInstance()
        {
            lock (typeof(EnableRulesManager))
            {
                if (_instance == null)
                {
                    _instance = new EnableRulesManager();
                }
            }
            return _instance;
        }

        /// <summary>
        /// Queues the group (a later call for a queued group replaces its state) and starts the
        /// worker if it is idle.
        /// </summary>
        public void EnableRuleGroup(UIRuleGroup group, bool enable)
        {
            _queue.EnableRules(group, enable);
            lock (_queue)
            {
                if (_working)
                {
                    return;
                }
                _working = true;
            }
            Thread worker = new Thread(processRequests);
            worker.Name = "EnableRules";
            worker.IsBackground = true;
            worker.Start();
        }

        private void processRequests()
        {
            while (true)
            {
                EnableRulesRequest request;
                lock (_queue)
                {
                    request = _queue.GetNextRequest();
                    if (request == null)
                    {
                        _working = false;
                        return;
                    }
                }

                List<UIRule> saved = new List<UIRule>();
                foreach (UIRule rule in request.RuleGroup.Rules)
                {
                    if (!request.RuleIDs.Contains(rule.ID))
                    {
                        continue;
                    }
                    rule.Enabled = request.Enable;
                    try
                    {
                        if (_wsw.UpdateRule(rule) != null)
                        {
                            saved.Add(rule);
                        }
                    }
                    catch (CyvitixException ex)
                    {
                        _log.WriteError("EnableRulesManager: rule {0}: {1}", rule.Name, ex.Message);
                    }
                }

                if (saved.Count > 0)
                {
                    EventsHelper.Fire(EventModifiedRulesSaved, saved);
                }
            }
        }
    }
}
