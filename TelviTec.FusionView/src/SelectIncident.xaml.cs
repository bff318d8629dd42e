/*
 * A window that lists the shared spot incidents, filtered to the given IDs, and lets the user
 * review one of them. Only one instance is kept in the static _me: creating a new window closes
 * the previous one, and CloseWindow closes it from outside. The screen position is saved on
 * Closing in static fields and reused by the next instance. A review marks the window so that
 * closing it also closes the playback window, unless the close came through CloseWindow.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

#endregion

namespace TelviTec.FusionView
{
    public partial class SelectIncident : Window, IHaveAccessToCellar
    {
        /// <summary>
        /// NegativeInfinity marks that no position has been saved yet, so the first window is
        /// centered.
        /// </summary>
        private static double _latestPositionLeft = double.NegativeInfinity, _latestPositionTop = double.NegativeInfinity;
        /// <summary>
        /// More than 11 incidents means the list scrolls, so 12 IDs give MaxWidth 1030 to fit the
        /// scrollbar, while 11 or fewer give 1012.
        /// </summary>
        private const int NUMBER_OF_VISIBLE_ROWS = 11;
        private const int WIDTH_WITH_SCROLLBAR = 1030;
        private const int WIDTH_WITHOUT_SCROLLBAR = 1012;

        /// <summary>
        /// Cleared only by CloseWindow, so a close requested from outside leaves the playback
        /// window open.
        /// </summary>
        private bool _closeArchiveWindow = true;
        private IncidentManager _incidentManager = IncidentManager.GetInstance();

        public SelectIncident(System.Collections.Generic.List<WebServiceProxy.ServerViqID> incidentIDs)
        {
            // close any other instance of this window before opening a new one.
            if (_me != null)
            {
                // Closing the previous instance runs its own close handlers before this one
                // registers itself.
                _me.Close(); _me = null;
            }

            // The saved position is used only when both coordinates have been stored.
            if (_latestPositionLeft != double.NegativeInfinity && _latestPositionTop != double.NegativeInfinity)
            {
                this.WindowStartupLocation= WindowStartupLocation.Manual;
                this.Left = _latestPositionLeft;
                this.Top = _latestPositionTop;
            }
            else
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            InitializeComponent();

            // give this window a parent and secure it from the main window.
            this.Owner = MiscUtils.ApplicationWindow;

            // With null IDs, MaxWidth keeps its default, although the filter below is still built
            // from the null list.
            if (incidentIDs != null)
            {
                if (incidentIDs.Count > NUMBER_OF_VISIBLE_ROWS)
                    this.MaxWidth = WIDTH_WITH_SCROLLBAR;
                else
                    this.MaxWidth = WIDTH_WITHOUT_SCROLLBAR;
            }

            // The grid is bound to the shared SpotIncidents collection, and its StaticFilter then
            // limits it to the given IDs.
            TheIncidentShortList.ItemsSource = new Xceed.Wpf.DataGrid.DataGridCollectionView(_incidentManager.SpotIncidents);

            SpotIncidents spotIncidents = _incidentManager.SpotIncidents;
            spotIncidents.StaticFilter = _incidentManager.CreateFilterFromIDs(incidentIDs);

			this.TheIncidentShortList.incidentList.MouseLeftButtonUp += new MouseButtonEventHandler(incidentList_MouseLeftButtonUp);

            this.Loaded += new RoutedEventHandler(SelectIncident_Loaded);
            
            Closing += new System.ComponentModel.CancelEventHandler(on_Closing);
            Closed += new EventHandler(on_Closed);

            _me = this;
        }

        private void SelectIncident_Loaded(object sender, RoutedEventArgs e)
        {
            UISupport.Misc.SuppressSecondClick(this);

            // Pins the minimum height to the first laid-out height, so the list cannot shrink
            // below it later.
            this.TheIncidentShortList.MinHeight = TheIncidentShortList.ActualHeight;
        }

		private void incidentList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Only clicks that land on a TextBlock or Image re-evaluate the review button; other
			// clicks leave its state unchanged.
			if (e.OriginalSource is TextBlock || e.OriginalSource is Image)
			{
				UIIncident incident = TheIncidentShortList.SelectedIncident;
				if (incident != null && incident.IsReviewable)
					xReview.IsEnabled = true;
				else
					xReview.IsEnabled = false;
			}
		}

        /*
         * clicking the "ok" button enables users to review the incident.
         */
        private void onReview(object sender, RoutedEventArgs e)
        {
            if (TheIncidentShortList.IsIncidentSelected())
            {
                // Records that a review was started, which on_Closed uses to decide whether to
                // close the playback window.
                _mayCloseArchiveWindow = true; 
                TheIncidentShortList.ShowIncident();
            }
        }

        /*
         * clicking the "cancel" button closes this window.
         */
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void on_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The window rectangle is stored so the next instance opens at the same screen
            // position.
            System.Windows.Rect r = Win32.GetWindowRect(this);
            _latestPositionLeft = r.Left;
            _latestPositionTop = r.Top;
        }

        private void on_Closed(object sender, EventArgs e)
        {
            // Only the registered instance clears _me, so a different window's reference is not
            // lost.
            if (sender == _me)
            {
                if (_me._mayCloseArchiveWindow && _me._closeArchiveWindow)
                    Controls.PlaybackWindow.CloseWindow();

                _me = null;
            }
        }

        /// <summary>
        /// Clears _closeArchiveWindow before Close so that on_Closed sees it and leaves the
        /// playback window open.
        /// </summary>
        public static void CloseWindow()
        {
            if (_me != null) 
            {
                _me._closeArchiveWindow = false;
                _me.Close(); 
            }
        } 

        private static SelectIncident _me;
        private bool _mayCloseArchiveWindow;
    }
}
