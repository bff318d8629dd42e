/*
 * Shows an archived incident's rule name, object, activity and duration as text in a WPF user
 * control; the control is filled from an incident, after which just the duration can be refreshed.
 */
using System.Windows.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for ArchiveVideoDetail.xaml
    /// </summary>
    public partial class ArchiveVideoDetail : UserControl
    {
        public ArchiveVideoDetail()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        public void FillArchiveVideoDetail(UIIncident incident)
        {
            xRuleText.Text = incident.RuleName;
            // For missing or occluded monitored-object incidents, the object field shows the text
            // looked up under the MonitoredObject key instead of the incident's object type.
            if (incident.Activity == ServerIncidentActivityType.MONITORED_OBJECT_MISSING ||
                incident.Activity == ServerIncidentActivityType.MONITORED_OBJECT_OCCLUDED)
            {
                xObjectText.Text = TelviTec.FusionView.Resources.UIText.Get("MonitoredObject");
            }
            else
            {
                xObjectText.Text = ConstantToStringConverter.GetObjectTypeString(incident.ObjectType);
            }
            xActivityText.Text = ConstantToStringConverter.GetActivityString(incident.Activity);
            xDurationText.Text = UIIncident.GetDurationString(incident.Duration);
        }

        /// <summary>
        /// Refreshes only the duration text, formatted as in FillArchiveVideoDetail, and leaves the
        /// other fields unchanged.
        /// </summary>
        public void UpdateArchiveVideoDetailDuration(int duration)
        {
            xDurationText.Text = UIIncident.GetDurationString(duration);
        }
    }
}
