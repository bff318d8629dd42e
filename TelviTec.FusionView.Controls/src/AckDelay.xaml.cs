/*
 * A user control that edits the acknowledgement delay. A positive value in AckDelayNumeric is
 * passed to the shared SearchManager as SetAcknowledgement(value, true), and zero is passed as (0,
 * false). When the manager reports that the AckDelayRequired criterion was removed, the control
 * sets the numeric back to zero and marks that reset so it is not sent back to the manager.
 */
using System.Drawing.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// UI for selecting what acknowledgement search parameters to use.
    /// </summary>
    public partial class AckDelay : UserControl
    {
        /// <summary>
        /// True only while the control resets the numeric after the manager removes the criterion.
        /// </summary>
        bool _selfInflicting;
        SearchManager _searchMgr = SearchManager.GetInstance();

        /// <summary>
        /// Constructor
        /// </summary>
        public AckDelay()
        {
            InitializeComponent();          

            this.Loaded += new RoutedEventHandler(AckDelayControl_Loaded);
        }
        
        void AckDelayControl_Loaded(object sender, RoutedEventArgs e)
        {
            _searchMgr = SearchManager.GetInstance();
            // Removed before adding, so a further Loaded does not add another subscription.
            _searchMgr.EventCriterionRemoved -= SearchMgr_EventCriterionRemoved;
            _searchMgr.EventCriterionRemoved += SearchMgr_EventCriterionRemoved;

            AckDelayNumeric.ValueChanged -= on_AckDelayNumeric_ValueChanged;
            AckDelayNumeric.ValueChanged += on_AckDelayNumeric_ValueChanged;
        }

        private void on_AckDelayNumeric_ValueChanged(NumericUpDown sender, int newValue)
        {
            if (AckDelayNumeric.Value > 0)
            {
                _searchMgr.SetAcknowledgement(AckDelayNumeric.Value, true);
            }
            else
            {
                // A zero that comes from that reset is skipped, so the manager is not told to
                // clear a criterion it just removed.
                if ( !_selfInflicting )
                    _searchMgr.SetAcknowledgement(0, false);
            }
        }

        void SearchMgr_EventCriterionRemoved(SearchCriteria criterion)
        {
            if (criterion == SearchCriteria.AckDelayRequired)
            {
                // A ValueChanged raised during this assignment sees the flag set, so the reset to
                // zero does not call back into the manager.
                _selfInflicting = true; AckDelayNumeric.Value = 0; _selfInflicting = false;
            }
        }
    }
}
