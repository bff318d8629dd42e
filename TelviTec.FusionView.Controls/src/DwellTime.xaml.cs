/*
 * Keeps the two minute and second spinners in step with the search manager's dwell-time filter.
 * Any change to either spinner sends the combined total in seconds to SearchManager. When the
 * manager reports that the dwell-time criterion was removed, the spinners are zeroed while
 * _selfInflicting is set, so those resets are not sent back.
 */
using System.Windows.Controls;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView.Controls
{
    public partial class DwellTime : UserControl
    {
        private SearchManager       _searchMgr = SearchManager.GetInstance();
        /// <summary>
        /// True only while SearchMgr_EventCriterionRemoved resets the spinners; the value-changed
        /// handler then skips its update.
        /// </summary>
        private bool                _selfInflicting = false;

        public DwellTime()
        {
            InitializeComponent();
            _searchMgr.EventCriterionRemoved += new GenericEventHandler<SearchCriteria>(SearchMgr_EventCriterionRemoved);
            Minutes.ValueChanged += new NumericUpDown.ValueChangedEventHandler(on_MinutesOrSeconds_ValueChanged);
            Seconds.ValueChanged += new NumericUpDown.ValueChangedEventHandler(on_MinutesOrSeconds_ValueChanged);
        }

        private void on_MinutesOrSeconds_ValueChanged(NumericUpDown sender, int newValue)
        {
            // For example, 2 minutes and 15 seconds gives 135 seconds.
            int totalTimeInSeconds = Minutes.Value * 60 + Seconds.Value;
            if (!_selfInflicting)
            {
                if (totalTimeInSeconds > 0)
                {
                    _searchMgr.SetDwellTime(totalTimeInSeconds, true);
                }
                else
                {
                    // A total of zero calls SetDwellTime with false.
                    _searchMgr.SetDwellTime(0, false);
                }
            }
        }

        private void SearchMgr_EventCriterionRemoved(SearchCriteria criterion)
        {
            if (criterion == SearchCriteria.filter_dwell_time)
            {
                _selfInflicting = true;
                Minutes.Value = 0;
                Seconds.Value = 0;
                _selfInflicting = false;
            }
        }
    } // class
} // namespace
