/*
 * Wires up the search-parameters panel once it loads, unless Config.Alive is false. Each tab page
 * holding a VideoEvent or Times is subscribed to the category selector's change event. The panel
 * also registers with the shared search manager so the category selector is disabled while a
 * search runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for SearchParameters.xaml
    /// </summary>
    public partial class SearchParameters : UserControl
    {
        public SearchResults Results;

        /// <summary>
        /// Stays null until UserControl_Loaded runs with Config.Alive true.
        /// </summary>
        private TelviTec.FusionView.UILogic.SearchManager _searchMgr;

        public SearchParameters()
        {
            InitializeComponent();
        }

        public SearchSummary SearchSummary
        {
            get { return xSearchSummary; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Hook up change event for SearchCategory...
            if(!Config.Alive)
                return;
            // Tabs whose content is neither VideoEvent nor Times get no subscription.
            foreach (TabbedDialogItem item in xSearchParams.Dialogs)
            {
                if (item.Content is VideoEvent)
                    xSearchCategory.SearchCategory_Changed += (((VideoEvent)item.Content).SearchCategory_Changed);
                else if (item.Content is Times)
                    xSearchCategory.SearchCategory_Changed += (((Times)item.Content).SearchCategory_Changed);
            }

            _searchMgr = TelviTec.FusionView.UILogic.SearchManager.GetInstance();
            _searchMgr.EventSearchInProgressStatus += new GenericEventHandler<bool>(
                this.on_EventSearchInProgressStatus);
        }

        /// <summary>
        /// For example, inProgress true passes false and disables the selector; false passes true
        /// and re-enables it.
        /// </summary>
        private  void on_EventSearchInProgressStatus(bool inProgress)
        {            
            // Disable search type when a search is in progress.
            TelviTec.FusionView.UISupport.Misc.Enable(xSearchCategory, !inProgress);
        }

    }
}
