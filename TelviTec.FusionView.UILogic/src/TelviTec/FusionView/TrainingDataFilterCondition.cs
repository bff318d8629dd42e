/*
 * Carries an hour and a training incident type as a public pair; the parameterless constructor
 * starts them at -1 and eUnknown, while the other constructor takes both as given.
 */
using System.Xml.Serialization;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView
{
    public class TrainingDataFilterCondition
    {
        public int Hour;
        public eTrainingIncidentType IncidentType;

        public TrainingDataFilterCondition()
        {
            Hour = -1;
            IncidentType = eTrainingIncidentType.eUnknown;
        }

        public TrainingDataFilterCondition(int hour, eTrainingIncidentType type)
        {
            Hour = hour;
            IncidentType = type;
        }
    }
}
