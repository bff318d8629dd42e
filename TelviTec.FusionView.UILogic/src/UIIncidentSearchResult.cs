/*
 * Wraps one raw incident search result, building a UIIncident from its incident and exposing the
 * raw confidence and target ID. ToString builds a text key from the confidence, the incident start
 * time and the incident ID.
 */
using System.Linq;
using System.Text;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic {
    public class UIIncidentSearchResult {
        private ServerIncidentSearchResult _rawIncidentSearchResult;
        private UIIncident _incident;

        public UIIncident Incident { get { return _incident; } }
        public uint Confidence { get { return (uint)(_rawIncidentSearchResult.confidence); } }
        public  int TargetId { get { return _rawIncidentSearchResult.targetId; } }

        public UIIncidentSearchResult(ServerIncidentSearchResult rawRes) {
            convertFromRaw(rawRes);
        }
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            // Confidence is zero-padded to three digits: confidence 7, start ticks T and incident
            // 42 give "007_T_42", and values above 999 print in full.
            sb.AppendFormat("{0:D3}_", Confidence);
            sb.Append(Incident.ServerStartTime.utcDate.Value.Ticks.ToString());
            sb.Append("_");
            sb.Append(Incident.ID.ToString());

            return sb.ToString();
        }

        private void convertFromRaw(ServerIncidentSearchResult rawRes) {
            _rawIncidentSearchResult = rawRes;
            _incident = new UIIncident(rawRes.incident);
        }
    }
}
