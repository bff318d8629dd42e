/*
 * Provides the search-criteria summary panel: it lists the current query's conditions as rows,
 * with appearance targets as images, and drives the start, cancel and progress display of a
 * search. Initialization waits for a broadcast before the first logon; from then on SearchManager
 * events rebuild the list through fillListBox, which reads the shared UISearchCriteria in _query.
 * Each row carries a Predicate in its Tag, and removals go through removePredicate so
 * SearchManager stays in step with the list. Starting a search validates cameras and times and
 * runs the search call on a worker thread. Progress events then move a bar that finishes with a
 * staged animation before searchStopped resets the controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Resources;
using System.Windows.Threading;
using System.ComponentModel;

namespace TelviTec.FusionView.Controls
{
    public partial class SearchSummary : UserControl
    {
        #region Events

        /// <summary>
        /// Fired just before the search worker thread is launched, after all validation has passed.
        /// </summary>
        public event GenericEventHandler EventStartingSearch;
        /// <summary>
        /// Fired from searchStopped, but only when a search had actually been started, so cleanup
        /// and cancel before any search do not raise it.
        /// </summary>
        public event GenericEventHandler EventSearchEnded;

        #endregion

        #region Constructors

        /// <summary>
        /// Wires the UI-side handlers only; manager-dependent setup waits for Initialize, which in
        /// a running application is triggered by the first-logon broadcast.
        /// </summary>
        public SearchSummary()
        {
            InitializeComponent();

            // In the designer no broadcast subscription is made, so Initialize never runs there.
            if (!DesignerProperties.GetIsInDesignMode(this))
                EventBroadcaster.EventInitBeforeFirstLogon += on_SearchSummary_EventInitBeforeFirstLogon;

            _flashTimer.Tick += onFlashTimerTick;
            // TimeSpan ticks are 100 ns, so 500000 ticks give a 50 ms interval between flash
            // steps.
            _flashTimer.Interval = new TimeSpan(500000);

            // This handler only repaints rows; a second SelectionChanged handler added in
            // Initialize updates the Remove button.
            xMainParameters.SelectionChanged += new SelectionChangedEventHandler(xMainParameters_SelectionChanged);

            xMainParameters.SizeChanged += new SizeChangedEventHandler(on_xMainParameters_SizeChanged);

            _selectedBkgBrush = MiscUtils.OurHighlightBrush;
            _unselectedBkgBrush = new SolidColorBrush(Colors.Transparent);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Must run before any other method that touches the managers, since _log, _sm, _dm and
        /// _securityMgr stay null until here.
        /// </summary>
        public void Initialize()
        {
            _log = Logger.GetInstance();
            _dm = DataManager.GetInstance();
            _sm = SearchManager.GetInstance();
            _securityMgr = SecurityManager.GetInstance();

            _securityMgr.EventRequestCleanup += on_securityMgr_EventRequestCleanup;
            // Calling the rights handler once by hand sets the Start button from the current
            // rights before any change event arrives.
            on_securityMgr_EventUserRightsChanged(null);

            _securityMgr.EventUserRightsChanged += on_securityMgr_EventUserRightsChanged;

            _securityMgr.EventUserLoggedOnToCamera += on_CameraLoginStatusChanged;
            _securityMgr.EventUserLoggedOffCamera += on_CameraLoginStatusChanged;

            _sm.EventCriterionChanged += on_sm_EventCriterionChanged;
            _sm.EventCriterionRemoved += on_sm_EventCriterionRemoved;

            AppearanceBitmapStorage.EventAppearanceBitmapCreated += on_AppearanceBitmapStorage_EventAppearanceBitmapCreated;

            xMainParameters.SelectionChanged += new SelectionChangedEventHandler(on_xMainParameters_SelectionChanged);

            // Ends by clearing the list and rebuilding it from a freshly initialized query, so the
            // panel starts with only time rows.
            cleanup();
        }

        /// <summary>
        /// Also runs whenever the security manager asks for cleanup. It removes every non-time row
        /// through the Remove All path, then resets the shared query and the flash state before
        /// rebuilding.
        /// </summary>
        public void cleanup()
        {
            on_xRemoveAllClick(null, null);

            _query = _sm.CurrentSearchCriteria;
            _query.Initialize();

            // Time is the default, so after a reset the time row is the one that ends up selected.
            _lastAddedCriterion = SearchCriteria.Time;

            _flashSelection = false;

            fillListBox();

            xExplanation.Text = UIText.Get("SearchExplanationGeneral");

            searchStopped();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gives the key used both as the row's criterion name and, with UIText, as its label text;
        /// criteria not listed, such as None, yield an empty string.
        /// </summary>
        private string innerStringFromSearchCriterion(SearchCriteria criterion)
        {
            string s = "";

            switch (criterion)
            {
                case SearchCriteria.Activity: s = "Activity"; break;
                case SearchCriteria.Time: s = "Time"; break;
                case SearchCriteria.Camera: s = "Camera"; break;
                case SearchCriteria.AcknowledgementDelay: s = "AcknowledgementDelay"; break;
                case SearchCriteria.AlarmInput: s = "AlarmInput"; break;
                case SearchCriteria.ObjectType: s = "Object"; break;
                case SearchCriteria.RuleName: s = "Rule"; break;
                case SearchCriteria.ObjectAppearance: s = "ObjectAppearance"; break;
                case SearchCriteria.DwellTime: s = "DwellTime"; break;
                case SearchCriteria.SceneChange: s = "SceneChange"; break;
            }

            return s;
        }

        /// <summary>
        /// Rebuilds every row from _query, time rows first; on_xRemoveAllClick depends on that
        /// order, since it keeps the first rows counted as Time.
        /// </summary>
        private void fillListBox()
        {
            xMainParameters.Items.Clear();

            addTimePredicates();

            if (_query.UseRuleName)
                addPredicate(SearchCriteria.RuleName, _query.RuleName, _query.RuleName.ToString());

            if (_query.UseActivity)
                addPredicate(SearchCriteria.Activity, _query.ActivityType, ConstantToStringConverter.GetActivityString(_query.ActivityType));

            if (_query.UseAcknowledgement)
                addPredicate(SearchCriteria.AcknowledgementDelay, _query.AcknowledgementDelay, _query.AcknowledgementDelay.ToString() + " " + UIText.Get("Minutes").ToLower());

            if (_query.UseObjectType)
            {
                int mask = _query.ObjectTypes;
                // Walks the bits 1, 2 and 4 and adds one row per set bit; for example, a mask of 5
                // produces rows for 1 and 4.
                for (int i = 0x01; i <= 0x04; i *= 2)
                    if ((mask & i) != 0)
                        addPredicate(SearchCriteria.ObjectType, i, ConstantToStringConverter.GetObjectTypeMaskString(i));
            }

            if (_query.UseDwellTime)
                addPredicate(SearchCriteria.DwellTime, _query.DwellTime, _query.DwellTime.ToString() + " " + UIText.Get("Seconds").ToLower());

            if (_query.UseSceneChange)
            {
                string text = UIText.Get("DidOccur").ToLower();
                if (!_query.SceneChange)
                    text = UIText.Get("DidNotOccur").ToLower();
                addPredicate(SearchCriteria.SceneChange, _query.SceneChange, text);
            }

            if (_query.UseCameras)
            {
                // Collected apart and removed after the loop, because removing from allCameras
                // while iterating it would break the foreach.
                List<ServerViqID> nonCameras = new List<ServerViqID>();

                List<ServerViqID> allCameras = _query.CameraIds;
                foreach (ServerViqID cameraId in allCameras)
                {
                    UICamera camera = _dm.FindCamera(cameraId);
                    if (camera != null)
                        addPredicate(SearchCriteria.Camera, cameraId, camera.Name);
                    else
                        nonCameras.Add(cameraId);
                }

                // Drops every id that DataManager cannot resolve from the list returned by
                // CameraIds, so only known cameras get rows.
                foreach (ServerViqID nonCameraId in nonCameras)
                    allCameras.Remove(nonCameraId);
            }

            if (_query.UseAlarmInput)
            {
                string text = "Off";
                if (_query.AlarmInput)
                    text = "On";
                text = UIText.Get(text);
                addPredicate(SearchCriteria.AlarmInput, _query.AlarmInput, text);
            }

            if (_query.UseAppearance)
                obtainAppearancesFromQuery();

            markAsRelevant();
            // Remove All is enabled only if a non-time row or an appearance image exists.
            Misc.Enable(xRemoveAll, isNonTimeCriteriaPresent());
        }

        /// <summary>
        /// Selects the new row when its criterion matches the one last added; with several matching
        /// rows, each is selected in turn and the last one keeps the selection.
        /// </summary>
        private void addPredicate(SearchCriteria criterion, object value, string text)
        {
            string criterionName = innerStringFromSearchCriterion(criterion);
            bool select = (criterion == _lastAddedCriterion);
            addPredicate(criterionName, criterion, value, text, select);
        }

        /// <summary>
        /// Builds one row: a bold label and a value text laid over each other in a one-cell grid,
        /// with the Predicate kept in Tag for removal, hover text and logging.
        /// </summary>
        private void addPredicate(string criterionName, SearchCriteria criterion, object value, string text, bool select)
        {
            Predicate pred = new Predicate(criterionName, criterion, value, text);

            string label = UIText.Get(criterionName) + ":";

            //the whole item (row)
            ListBoxItem item = new ListBoxItem();

            TextBlock labelBlock = makeTextBlock(_labelBlockWidth, 20, 12, label);
            labelBlock.FontWeight = FontWeights.Bold;

            // Width 0 leaves the value block unsized so it stretches over the rest of the row.
            TextBlock valueBlock = makeTextBlock(0, 20, 12, text);

            item.Content = makeTwoColumnPanel(labelBlock, valueBlock);

            item.Tag = pred;

            item.MouseEnter += new System.Windows.Input.MouseEventHandler(on_item_MouseEnter);
            item.MouseLeave += new System.Windows.Input.MouseEventHandler(on_item_MouseLeave);

            xMainParameters.Items.Add(item);
            if (select)
                xMainParameters.SelectedItem = item;
        }

        /// <summary>
        /// For an interval query there is one selected row; otherwise there are From and To rows,
        /// and To is selected. The displayed times go to local time unless camera-local time is in
        /// use, while the stored Value stays the raw query time.
        /// </summary>
        private void addTimePredicates()
        {
            if (_query.UseTimeInterval)
            {
                addPredicate("SearchTimeInterval", SearchCriteria.Time, _query.IntervalHours, _query.IntervalHours.ToString(), true);
            }
            else
            {
                DateTime start = _query.StartTime;
                DateTime end = _query.EndTime;
                if (!_query.UseLocalCameraTime)
                {
                    start = start.ToLocalTime();
                    end = end.ToLocalTime();
                }

                addPredicate("SearchFromTime", SearchCriteria.Time, _query.StartTime, start.ToString(), false);
                addPredicate("SearchToTime", SearchCriteria.Time, _query.EndTime, end.ToString(), true);
            }
        }

        /// <summary>
        /// Shows the object type recalled for the target as the row text, with the target id string
        /// as the value.
        /// </summary>
        private void addAppearancePredicate(string sTarget)
        {
            int targetType = AppearanceBitmapStorage.RecallTargetType(sTarget);
            string strTargetType = ConstantToStringConverter.GetObjectTypeString(targetType);

            addPredicate(SearchCriteria.ObjectAppearance, sTarget, strTargetType);
        }

        /// <summary>
        /// Mirrors a row removal into SearchManager; single-value criteria are switched off with a
        /// zero or false value and a false use flag. Appearance targets also lose their image.
        /// </summary>
        private void removePredicate(Predicate predicate)
        {
            switch (predicate.Criterion)
            {
                case SearchCriteria.Activity:
                    _sm.RemoveActivityType((int)predicate.Value);
                    break;
                case SearchCriteria.Camera:
                    _sm.RemoveCamera((ServerViqID)predicate.Value);
                    break;
                case SearchCriteria.AcknowledgementDelay:
                    _sm.SetAcknowledgement(0, false);
                    break;
                case SearchCriteria.AlarmInput:
                    _sm.SetAlarmInput(false, false);
                    break;
                case SearchCriteria.ObjectType:
                    _sm.RemoveObjectType((int)predicate.Value);
                    break;
                case SearchCriteria.RuleName:
                    _sm.RemoveRuleName((string)predicate.Value);
                    break;
                case SearchCriteria.DwellTime:
                    _sm.SetDwellTime(0, false);
                    break;
                case SearchCriteria.SceneChange:
                    _sm.SetSceneChange(false, false);
                    break;
                case SearchCriteria.ObjectAppearance:
                    {
                        string sTargetId = (string)predicate.Value;
                        removeTargetObject(sTargetId);
                        removeAppearanceImage(sTargetId);
                        break;
                    }
            }
        }

        /// <summary>
        /// A width of 0 or less leaves Width unset so the block sizes itself.
        /// </summary>
        private TextBlock makeTextBlock(double width, double height, double fontSize, string text)
        {
            TextBlock tb = new TextBlock();
            if (width > 0)
                tb.Width = width;
            tb.Height = height;
            tb.FontFamily = MiscUtils.GetOurFontFamily();
            tb.FontSize = fontSize;
            tb.Padding = new Thickness(1);
            tb.TextAlignment = TextAlignment.Left;
            tb.Text = text;

            return tb;
        }

        /// <summary>
        /// Both blocks share one grid cell; the value's left margin equals the label width (200),
        /// which makes it look like a second column. The grid width follows the list width minus 2,
        /// kept current by on_xMainParameters_SizeChanged.
        /// </summary>
        private Grid makeTwoColumnPanel(TextBlock a, TextBlock b)
        {
            a.HorizontalAlignment = HorizontalAlignment.Left;

            b.HorizontalAlignment = HorizontalAlignment.Stretch;
            b.Margin = new Thickness(a.Width, 0, 0, 0);

            Grid right = new Grid()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(-2, 0, 0, 0),
                Width = xMainParameters.ActualWidth - 2,
                Children = { a, b }
            };
            return right;
        }

        /// <summary>
        /// Counts rows whose Predicate has the given criterion; rows without a Predicate are
        /// skipped.
        /// </summary>
        private int countCriteria(SearchCriteria criterion)
        {
            int count = 0;
            foreach (ListBoxItem item in xMainParameters.Items)
            {
                Predicate pred = item.Tag as Predicate;
                if ((pred == null) || (pred.Criterion != criterion))
                    continue;
                count++;
            }

            return count;
        }

        /// <summary>
        /// Decides whether Remove All has anything to act on: any non-time row or any appearance
        /// image counts.
        /// </summary>
        private bool isNonTimeCriteriaPresent()
        {
            foreach (ListBoxItem item in xMainParameters.Items)
            {
                Predicate pred = item.Tag as Predicate;
                if ((pred == null) || (pred.Criterion == SearchCriteria.Time))
                    continue;
                return true;
            }

            if (Appearances.Count > 0)
                return true;

            return false;
        }        

        /// <summary>
        /// Dims rows whose criterion the current query does not allow, to 0.3 opacity. When an
        /// appearance search is on, object-type rows whose mask differs from the appearance object
        /// type's mask are dimmed too. The appearance panel drops to 0.7 when appearances are not
        /// allowed.
        /// </summary>
        private void markAsRelevant()
        {
            if (xMainParameters.Items != null)
            {
                foreach (ListBoxItem item in xMainParameters.Items)
                {
                    Predicate pred = item.Tag as Predicate;
                    if (pred != null)
                    {
                        if (_query.IsAllowed(pred.Criterion))
                        {
                            item.Opacity = _fullOpacity;
                        }
                        else
                        {
                            item.Opacity = _halfOpacity;
                        }

                        if (pred.Criterion == SearchCriteria.ObjectType)
                        {
                            if (_query.UseAppearance)
                            {
                                int mask = (int)pred.Value;
                                if (mask != ConstantConverter.ServerTargetTypeToServerTargetTypeMask(_query.AppearanceObjectType))
                                {
                                    item.Opacity = _halfOpacity;
                                }
                            }
                        }
                    }
                }
            }

            if (_query.IsAllowed(SearchCriteria.ObjectAppearance))
            {
                xAppearanceParameters.Opacity = _fullOpacity;
            }
            else
            {
                xAppearanceParameters.Opacity = _mostlyFaintOpacity;
            }
        }

        /// <summary>
        /// Removing before adding keeps a single progress subscription even if a search is started
        /// twice.
        /// </summary>
        private void searchStarted()
        {
            _sm.EventSearchProgress -= on_sm_EventSearchProgress;
            _sm.EventSearchProgress += on_sm_EventSearchProgress;

            Misc.Enable(xRemove, false);
            Misc.Enable(xRemoveAll, false);

            Misc.Enable(xStartSearch, false);
            Misc.Enable(xCancel, true);

            xSearching.Visibility = Visibility.Visible;

            // _searchStarted is still false at this point, so this call resets the bar to zero
            // width and clears _oldProgressWidth.
            setProgress(_minProgress);

            _searchStarted = true;
        }

        /// <summary>
        /// Returns the buttons to their idle state and unhooks progress. Remove and Remove All
        /// follow the current selection, so with a time row selected or nothing selected both stay
        /// disabled.
        /// </summary>
        private void searchStopped()
        {
            _sm.EventSearchProgress -= on_sm_EventSearchProgress;

            _log.WriteVerbose("SearchSummary.searchStopped");
            SearchCriteria selectedCriterion = currentlySelectedCriteria();

            Misc.Enable(xRemove, (selectedCriterion != SearchCriteria.None) && (selectedCriterion != SearchCriteria.Time));
            Misc.Enable(xRemoveAll, (selectedCriterion != SearchCriteria.None) && (selectedCriterion != SearchCriteria.Time));

            updateStartSearchButton();

            Misc.Enable(xCancel, false);

            xSearching.Visibility = Visibility.Collapsed;

            // Runs while _searchStarted may still be true, so the percent-zero path clears
            // _oldProgressWidth before the flag is reset below.
            setProgress(0);
            
            if (_searchStarted)
            {
                _searchStarted = false;

                EventsHelper.Fire(EventSearchEnded);
            }
        }

        /// <summary>
        /// Maps a percent to bar width. Past the minimum the bar never shrinks, and extra adds
        /// pixels up to the full grid width. For example, with a grid 600 wide, 50 % gives 250; if
        /// the old width was 300 the bar stays at 300; extra 10 then makes 310.
        /// </summary>
        private void setProgress(double percent, double extra = 0)
        {
            // Outside a search the bar is always kept empty.
            if (!_searchStarted)
            {
                xProgressIndicator.Width = _oldProgressWidth = 0;
                return;
            }

            if (percent == 0)
                _oldProgressWidth = 0;

            double newWidth = targetProgressWidth(percent);
            if (percent > _minProgress)
                newWidth = Math.Max(newWidth, _oldProgressWidth);

			if ((extra > 0) && (newWidth < xProgressGrid.ActualWidth))
            {
                newWidth += extra;
                newWidth = Math.Min(newWidth, xProgressGrid.ActualWidth);
            }


            xProgressIndicator.Width = _oldProgressWidth = newWidth;

            _log.WriteDebug("SearchSummary.setProgress: {0}%, extra: {1} width: {2} of {3}", percent, extra, newWidth, xProgressGrid.ActualWidth);
        }

        /// <summary>
        /// A grid wider than 200 loses 100 pixels before scaling, leaving room for the finishing
        /// extras; for example, width 600 at 100 % gives 500.
        /// </summary>
        private double targetProgressWidth(double percent)
        {
            double width = xProgressGrid.ActualWidth;
            if (width > _labelBlockWidth)
                width -= 100;

            double w = percent * width / 100.0;
            return w;
        }

        /// <summary>
        /// Returns None when no row is selected or the selected row carries no Predicate.
        /// </summary>
        private SearchCriteria currentlySelectedCriteria()
        {
            Predicate pred = null;
            ListBoxItem item;

            item = xMainParameters.SelectedItem as ListBoxItem;
            if (item != null)
                pred = item.Tag as Predicate;

            if (pred != null)
                return pred.Criterion;

            return SearchCriteria.None;
        }

        /// <summary>
        /// The child collection of the appearance image panel; the appearance methods below read
        /// and change it directly.
        /// </summary>
        private UIElementCollection Appearances
        {
            get { return xAppearances.Children; }
        }

        /// <summary>
        /// Recreates the images and rows for every target in the query. AppearanceObjectType is
        /// overwritten on each pass, so the last target's recalled type is the one that remains.
        /// </summary>
        private void obtainAppearancesFromQuery()
        {
            clearAppearances();

            List<ServerSearchAppearanceTargetID> ids = _query.TargetIds;
            if (ids != null)
            {
                foreach (ServerSearchAppearanceTargetID targetId in ids)
                {
                    string sTargetId = targetId.ToString();
                    addAppearance(sTargetId);
                    addAppearancePredicate(sTargetId);

                    _query.AppearanceObjectType = AppearanceBitmapStorage.RecallTargetType(sTargetId);
                }
            }
        }

        /// <summary>
        /// Removes the images one by one from the front until the panel is empty.
        /// </summary>
        private void clearAppearances()
        {
            if (Appearances != null)
            {
                while (Appearances.Count > 0)
                    Appearances.RemoveAt(0);
            }
        }

        /// <summary>
        /// Each image keeps its target id string in Tag; removeAppearanceImage and removeAppearance
        /// use it to find the matching target and row.
        /// </summary>
        private void addAppearance(string sTargetId)
        {
            BitmapSource image = AppearanceBitmapStorage.GetAppearanceBitmap(sTargetId);

            ImageControl ic = new ImageControl();
            ic.Tag = sTargetId;
            ic.Image.Source = image;
            ic.HorizontalAlignment = HorizontalAlignment.Left;
            ic.VerticalAlignment = VerticalAlignment.Center;
            ic.Selected += new EventHandler<EventArgs>(on_appearanceImg_Selected);
            ic.MouseEnter += new System.Windows.Input.MouseEventHandler(on_appearanceImg_MouseEnter);
            // Leaving an image restores the general explanation, the same handler the rows use.
            ic.MouseLeave += new System.Windows.Input.MouseEventHandler(on_item_MouseLeave);
            ic.IsCloseButtonShown = true;
            ic.Closed += new EventHandler<EventArgs>(on_appearanceImg_Closed);

            Appearances.Add(ic);
        }

        /// <summary>
        /// Selecting an image clears the list selection, so list rows and images are never selected
        /// at the same time.
        /// </summary>
        private void selectAppearance(ImageControl image)
        {
            _selectedAppearance = image;
            Misc.Enable(xRemove, true);

            xMainParameters.SelectedIndex = -1;
        }

        /// <summary>
        /// Clears the tracked image and then the selection flag of every image in the panel.
        /// </summary>
        private void unselectAppearance()
        {
            if ((_selectedAppearance != null) && Appearances.Contains(_selectedAppearance))
            {
                _selectedAppearance.IsSelected = false;
                _selectedAppearance = null;
            }

            foreach (object o in Appearances)
            {
                if (o is ImageControl)
                    (o as ImageControl).IsSelected = false;
            }
        }

        /// <summary>
        /// Removes the tracked image, its SearchManager target and its row. The row removal goes
        /// through removePredicate, which again calls removeTargetObject and removeAppearanceImage;
        /// the image is already gone from the panel by then. Another selected image, if any, then
        /// becomes the tracked one, and otherwise Remove is disabled.
        /// </summary>
        private void removeAppearance()
        {
            if ((_selectedAppearance != null) && Appearances.Contains(_selectedAppearance))
            {
                Appearances.Remove(_selectedAppearance);
                string sTargetId = _selectedAppearance.Tag as string;
                removeTargetObject(sTargetId);
                removeAppearanceListBoxItem(sTargetId);

                _selectedAppearance = AnySelectedImage;
                if (_selectedAppearance == null)
                    Misc.Enable(xRemove, false);
            }
        }

        /// <summary>
        /// Target ids that are null, or that CreateFromString cannot turn into an id, are ignored.
        /// </summary>
        private void removeTargetObject(string sTargetId)
        {
            if (sTargetId != null)
            {
                ServerSearchAppearanceTargetID targetId = ServerSearchAppearanceTargetID.CreateFromString(sTargetId);
                if (targetId != null)
                    _sm.RemoveTargetObject(targetId);
            }
        }

        /// <summary>
        /// Finds the first appearance row whose value equals the target id, removes it and updates
        /// SearchManager. If no row matches, nothing happens.
        /// </summary>
        private void removeAppearanceListBoxItem(string sTargetId)
        {
            int index = -1;
            Predicate predicate = null;

            for (int i = 0; i < xMainParameters.Items.Count; i++)
            {
                ListBoxItem item = xMainParameters.Items[i] as ListBoxItem;
                if (item != null)
                {
                    predicate = item.Tag as Predicate;
                    if ((predicate != null) && (predicate.Criterion == SearchCriteria.ObjectAppearance))
                    {
                        if ((string)predicate.Value == sTargetId)
                        {
                            index = i;
                            break;
                        }
                    }
                }
            }

            if (index != -1)
            {
                xMainParameters.Items.RemoveAt(index);
                removePredicate(predicate);
            }
        }

        /// <summary>
        /// When several images carry the same target id, the last one found is removed. The tracked
        /// selection is then recomputed either way.
        /// </summary>
        private void removeAppearanceImage(string sTargetId)
        {
            ImageControl image = null;
            foreach (object o in Appearances)
            {
                ImageControl ic = o as ImageControl;
                if (ic != null)
                {
                    string imagetarget = ic.Tag as string;
                    if (imagetarget != null)
                    {
                        if (imagetarget == sTargetId)
                            image = ic;
                    }
                }
            }

            if (image != null)
                Appearances.Remove(image);

            _selectedAppearance = AnySelectedImage;
        }

        /// <summary>
        /// Paints the row's grid and every text block in it by hand, because rows hold their own
        /// grid content; white text on the highlight brush when selected, black text on transparent
        /// otherwise.
        /// </summary>
        private void paintListBoxItem(ListBoxItem item, bool selected)
        {
            if (item == null)
                return;

            Grid g = item.Content as Grid;
            if (g == null)
                return;

            g.Background = selected ? _selectedBkgBrush : _unselectedBkgBrush;
            foreach (object o in g.Children)
            {
                TextBlock tb = o as TextBlock;
                tb.Foreground = new SolidColorBrush(selected ? Colors.White : Colors.Black);
            }
        }

        /// <summary>
        /// Returns the suffix explaining why a criterion is ignored: the format is filled with the
        /// current search type's text and, when a rule name is in use, the rule-name phrase. It is
        /// empty when the criterion is allowed.
        /// </summary>
        private string makeIgnoredText(SearchCriteria criterion)
        {
            string s = "";

            if (!_query.IsAllowed(criterion))
            {
                string format = xIgnoredTextFormat.Text;
                string searchType = _sm.GetSearchTypeToText(_sm.CriteriaType);
                string withRuleName = _query.UseRuleName ? xWithRuleNameText.Text : "";

                s = string.Format(format, searchType, withRuleName);
            }

            return s;
        }

        /// <summary>
        /// Checks the rows, not _query, so it sees only cameras that fillListBox could resolve.
        /// </summary>
        private bool isAnyCameraSpecified()
        {
            foreach (ListBoxItem item in xMainParameters.Items)
            {
                Predicate pred = item.Tag as Predicate;
                if (pred == null)
                    continue;

                if (pred.Criterion == SearchCriteria.Camera)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks each camera row in order: it must be known, logged in, and have the right passed
        /// to IsAllowed. The first failure shows an error naming the camera and stops the search.
        /// </summary>
        private bool validateCameras()
        {
            foreach (ListBoxItem item in xMainParameters.Items)
            {
                Predicate pred = item.Tag as Predicate;
                if (pred == null)
                    continue;

                if (pred.Criterion == SearchCriteria.Camera)
                {
                    var c = pred.Value as ServerViqID;
                    if (c != null)
                    {
                        UICamera camera = _dm.FindCamera(c);
                        if (camera == null)
                        {                            
                            string s = string.Format(xErrBadCameraFormat.Text, pred.ValueText);
                            CyvitixMessageBox.ShowErrorText(s);					        
					        return false;
                        }
                        
                        if (!camera.IsLoggedIn)
                        {
                            string s = string.Format(xErrNotLoggedInCameraFormat.Text, pred.ValueText);
                            CyvitixMessageBox.ShowErrorText(s);
                            return false;
                        }

                        if (!_securityMgr.IsAllowed(512L, c))
                        {
                            string s = string.Format(xErrNotAllowedFormat.Text, pred.ValueText);
                            CyvitixMessageBox.ShowErrorText(s);
                            return false;
                        }
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Only fixed-range queries are checked; for example, a start of 10:00 and an end of 10:00
        /// fails. Interval queries always pass.
        /// </summary>
        private bool validateTime()
        {
            if ((!_sm.CurrentSearchCriteria.UseTimeInterval) && (_sm.CurrentSearchCriteria.StartTime >= _sm.CurrentSearchCriteria.EndTime))
                return false;

            return true;
        }

        /// <summary>
        /// Writes the search type followed by one line per row, using the row texts.
        /// </summary>
        private void logCriteria()
        {
            _log.WriteInfo("SEARCH FOR {0}", _sm.CriteriaType);
            foreach (ListBoxItem item in xMainParameters.Items)
            {
                Predicate pred = item.Tag as Predicate;
                if (pred != null)
                    _log.WriteInfo("  {0}: {1}", pred.CriterionName, pred.ValueText);
            }
        }

        /// <summary>
        /// Skipped while the panel is hidden; on_IsVisibleChanged reruns it when visibility
        /// changes. Archive and file searches are enabled regardless of rights, other types need
        /// search rights, and an invalid time range disables every type.
        /// </summary>
        private void updateStartSearchButton()
        {
            if (!IsVisible)
                return;

            if ((_sm.CriteriaType == SearchType.VideoArchive) || (_sm.CriteriaType == SearchType.Files))
            {
                Misc.Enable(xStartSearch, true);
            }
            else
            {
                Misc.Enable(xStartSearch, !_securityMgr.IsForbidden(OperatorRights.Search));
            }

            if (!validateTime())
                Misc.Enable(xStartSearch, false);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Unsubscribes itself first so Initialize runs only once, even if the broadcast fires
        /// again.
        /// </summary>
        private void on_SearchSummary_EventInitBeforeFirstLogon()
        {
            EventBroadcaster.EventInitBeforeFirstLogon -= on_SearchSummary_EventInitBeforeFirstLogon;
            Initialize();
        }

        private void on_securityMgr_EventRequestCleanup()
        {
            cleanup();
        }

        private void on_securityMgr_EventUserRightsChanged(ServerViqID cameraId)
        {
            updateStartSearchButton();
        }

        /// <summary>
        /// A None type refills the list without changing which criterion gets selected or starting
        /// the flash.
        /// </summary>
        private void on_sm_EventCriterionChanged(SearchCriteria type)
        {
            updateStartSearchButton();

            if (type != SearchCriteria.None)
            {
                _lastAddedCriterion = type;
                _flashSelection = true;
            }

            fillListBox();

            if (_lastAddedCriterion != SearchCriteria.None) //there is no way to distinguish calls from sm_EventCriterionChanged and sm_EventCriterionRemoved
                if (_flashSelection && (xMainParameters.SelectedItem != null))
                    _flashTimer.Start();
        }

        /// <summary>
        /// Makes the selected row blink once. The first tick paints it as unselected and clears the
        /// flag; the next tick stops the timer and repaints the stored index as selected. Any
        /// exception in the first step is ignored and the flag still clears, so the restoring tick
        /// still runs.
        /// </summary>
        private void onFlashTimerTick(object sender, EventArgs e)
        {
            if (_flashSelection)
            {
                //turn selection off
                try
                {
                    _storedIndex = xMainParameters.SelectedIndex;
                    var item = xMainParameters.ItemContainerGenerator.ContainerFromIndex(_storedIndex) as ListBoxItem;
                    paintListBoxItem(item, false);
                }
                catch (Exception)
                {
                }

                _flashSelection = false;
                return;
            }

            //turn selection on
            _flashTimer.Stop();

            var item2 = xMainParameters.ItemContainerGenerator.ContainerFromIndex(_storedIndex) as ListBoxItem;
            paintListBoxItem(item2, true);
        }

        /// <summary>
        /// Skipped while this control is removing rows itself, since those rows are already gone
        /// and a refill would redo the work.
        /// </summary>
        private void on_sm_EventCriterionRemoved(SearchCriteria criterion)
        {
            if (!_removing)
                fillListBox();
        }

        /// <summary>
        /// A newly created appearance bitmap turns into a SearchManager target; ids that cannot be
        /// parsed are ignored.
        /// </summary>
        private void on_AppearanceBitmapStorage_EventAppearanceBitmapCreated(string sTargetId)
        {
            ServerSearchAppearanceTargetID targetId = ServerSearchAppearanceTargetID.CreateFromString(sTargetId);

            if (targetId != null)
                _sm.AddTargetObject(targetId);
        }

        private void on_appearanceImg_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            xExplanation.Text = UIText.Get("SearchExplanationObjectAppearance");

            xExplanation.Text += makeIgnoredText(SearchCriteria.ObjectAppearance);
        }

        /// <summary>
        /// Raised by the image control when it becomes selected; only ImageControl senders are
        /// handled.
        /// </summary>
        private void on_appearanceImg_Selected(object sender, EventArgs e)
        {
            ImageControl image = sender as ImageControl;

            if (image != null)
                selectAppearance(image);
        }

        /// <summary>
        /// Selects the closed image first so removeAppearance, which acts on the tracked image,
        /// removes this one. _removing silences the list handlers meanwhile.
        /// </summary>
        private void on_appearanceImg_Closed(object sender, EventArgs e)
        {
            _removing = true;

            ImageControl image = sender as ImageControl;
            if (image != null)
            {
                selectAppearance(image);
                removeAppearance();
                markAsRelevant();
            }

            _removing = false;
        }

        /// <summary>
        /// Ignored during removals. Selecting a row clears any image selection; Remove is enabled
        /// for a non-time row or while an image is still tracked.
        /// </summary>
        void on_xMainParameters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_removing)
                return;

            if (xMainParameters.SelectedIndex >= 0)
                unselectAppearance();

            SearchCriteria criterion = currentlySelectedCriteria();

            Misc.Enable(xRemove, ((criterion != SearchCriteria.None) && (criterion != SearchCriteria.Time)) || (_selectedAppearance != null));
        }

        /// <summary>
        /// Values at or below 2 are raised to 2. At 100 % a paused search waits for the next result
        /// update before filling the bar; otherwise the bar animates from 99 % to 100 % width over
        /// one second and then on_doubleanimation_Completed takes over.
        /// </summary>
        private void on_sm_EventSearchProgress(int percent)
        {
            if (_sm.RefreshAlarmsInProgress)//we need to do absolutely nothing for alarm refresh , no progress bar
                return;

            if (percent <= _minProgress)
                percent = _minProgress;

            if (percent >= 100)
            {
                if (_sm.Paused)
                {
                    // The event to wait on follows the result type: incident updates for
                    // configuration results, video updates for all others.
                    if (_sm.ResultType == SearchType.Configuration)
                        _sm.EventIncidentSearchUpdate += on_sm_PostProgressSearchUpdate;
                    else
                        _sm.EventVideoSearchUpdate += on_sm_PostProgressSearchUpdate;
                    return;
                }

                //search is finished and all results are processed: have to animate progress bar
                DoubleAnimation animation = new DoubleAnimation(
                    targetProgressWidth(99),
                    targetProgressWidth(100),
                    new Duration(TimeSpan.FromSeconds(1)),
                    FillBehavior.Stop);
                animation.Completed += on_doubleanimation_Completed;
                xProgressIndicator.BeginAnimation(Rectangle.WidthProperty, animation);
                return;
            }

            setProgress(percent);
        }

        /// <summary>
        /// Unsubscribes from whichever update event the result type selected and fills the bar once
        /// SearchManager reports that no search is in progress. While a search is still running it
        /// keeps waiting.
        /// </summary>
        private void on_sm_PostProgressSearchUpdate(bool success)
        {
            _log.WriteVerbose("SearchSummary.on_sm_PostProgressSearchUpdate: success: {0}", success);

            if (!_sm.InProgress)
            {
                //100 %
                if (_sm.ResultType == SearchType.Configuration)
                    _sm.EventIncidentSearchUpdate -= on_sm_PostProgressSearchUpdate;
                else
                    _sm.EventVideoSearchUpdate -= on_sm_PostProgressSearchUpdate;

                setProgress(100);              
            }
        }

        /// <summary>
        /// Grows the bar past the 100 % width in steps of 10, 50, 80 and 100 extra pixels, about 6
        /// s, 6 s, 3 s and 1 s apart, capped at the grid width, and then resets everything through
        /// searchStopped.
        /// </summary>
        private void on_doubleanimation_Completed(object sender, EventArgs e)
        {
            _log.WriteVerbose("SearchSummary.on_doubleanimation_Completed");
            //continuing filling up the progress bar
            double extra = 10;
            setProgress(100, extra);

            MiscUtils.DoAfterMilliseconds(6000, () =>
            {
                extra = 50;
                setProgress(100, extra);

                MiscUtils.DoAfterMilliseconds(6000, () =>
                {
                    extra = 80;
                    setProgress(100, extra);

                    MiscUtils.DoAfterMilliseconds(3000, () =>
                    {
                        extra = 100;
                        setProgress(100, extra);

                        MiscUtils.DoAfterMilliseconds(1000, () =>
                        {
                            searchStopped();
                        });

                    });
                });
            });
        }

        /// <summary>
        /// Shows hover help for a row: a per-criterion text filled with the row's value. For time
        /// rows it is filled with the interval hours or the stored start and end times instead. An
        /// ignored-criterion suffix follows, plus a note when an object-type row is dimmed by an
        /// appearance search.
        /// </summary>
        private void on_item_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            if (item != null)
            {
                Predicate pred = item.Tag as Predicate;
                if (pred != null)
                {
                    SearchCriteria criterion = pred.Criterion;

                    string s = "";
                    string key = "";

                    switch (criterion)
                    {
                        case SearchCriteria.Activity: key = "SearchExplanationActivity"; break;
                        case SearchCriteria.Time: key = "SearchExplanationTime"; break;
                        case SearchCriteria.Camera: key = "SearchExplanationCamera"; break;
                        case SearchCriteria.AcknowledgementDelay: key = "SearchExplanationAcknowledgementDelay"; break;
                        case SearchCriteria.AlarmInput: key = "SearchExplanationAlarmInput"; break;
                        case SearchCriteria.ObjectType: key = "SearchExplanationObject"; break;
                        case SearchCriteria.RuleName: key = "SearchExplanationRule"; break;
                        case SearchCriteria.ObjectAppearance: key = "SearchExplanationObjectAppearance"; break;
                        case SearchCriteria.DwellTime: key = "SearchExplanationDwellTime"; break;
                        case SearchCriteria.SceneChange: key = "SearchExplanationSceneChange"; break;
                    }

                    s = "";
                    if (criterion == SearchCriteria.Time)
                    {
                        if (_query.UseTimeInterval)
                        {
                            s = string.Format(UIText.Get("SearchExplanationLastHours"), _query.IntervalHours.ToString());
                        }
                        else
                        {
                            s = string.Format(UIText.Get(key), _query.StartTime.ToString(), _query.EndTime.ToString());
                        }
                    }
                    else
                    {
                        s = string.Format(UIText.Get(key), pred.ValueText);
                    }

                    xExplanation.Text = s;
                    
                    xExplanation.Text += makeIgnoredText(criterion);

                    if ((criterion == SearchCriteria.ObjectType) && _query.UseAppearance)
                    {
                        if (item.Opacity < _fullOpacity)
                            xExplanation.Text += xIgnoredObjectTypes.Text;
                    }
                }

            }
        }

        private void on_item_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            xExplanation.Text = UIText.Get("SearchExplanationGeneral");
        }

        /// <summary>
        /// Removes the selected rows or, when none are selected, the tracked appearance image.
        /// _removing keeps the SearchManager removal events and selection handlers from rebuilding
        /// the list mid-loop.
        /// </summary>
        private void on_xRemoveClick(object sender, RoutedEventArgs e)
        {
            _removing = true;

            if ((xMainParameters.SelectedItems != null) && (xMainParameters.SelectedItems.Count > 0))
            {
                // Copied first because removing items from the list also changes SelectedItems,
                // which cannot change while it is being enumerated.
                List<ListBoxItem> allSelected = new List<ListBoxItem>();
                foreach (ListBoxItem item in xMainParameters.SelectedItems)
                    allSelected.Add(item);

                foreach (ListBoxItem item in allSelected)
                {
                    Predicate pred = item.Tag as Predicate;

                    if (pred != null)
                    {
                        xMainParameters.Items.Remove(item);
                        removePredicate(pred);
                    }
                }
            }
            else if (_selectedAppearance != null)
            {
                removeAppearance();
            }

            Misc.Enable(xRemoveAll, isNonTimeCriteriaPresent());
            markAsRelevant();

            _removing = false;
        }

        /// <summary>
        /// Walks from the end down to the count of time rows, relying on fillListBox placing time
        /// rows first. For example, with 2 time rows among 5 items, indices 4, 3 and 2 are removed.
        /// It then clears the images and resets the result view.
        /// </summary>
        private void on_xRemoveAllClick(object sender, RoutedEventArgs e)
        {
            _removing = true;

            int timeCritetia = countCriteria(SearchCriteria.Time);
            
            for (int i = xMainParameters.Items.Count - 1; i >= timeCritetia; i--)
            {
                ListBoxItem item = xMainParameters.Items[i] as ListBoxItem;
                if (item != null)
                {
                    Predicate pred = item.Tag as Predicate;

                    if (pred != null)
                    {
                        xMainParameters.Items.RemoveAt(i);
                        removePredicate(pred);
                    }
                }
            }

            clearAppearances();
            _selectedAppearance = null;

            Misc.Enable(xRemove, false);
            Misc.Enable(xRemoveAll, false);

            // _searchResults comes from the MySearchResults setter.
            _searchResults.ResetSearch();

            _removing = false;
        }

        private void on_xChooseSearch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            markAsRelevant();
        }

        /// <summary>
        /// Clears queued video results, offers to stop a running alarm refresh, and logs the
        /// criteria. It then rejects searches without cameras unless an archive-type search is
        /// allowed to cover all cameras, validates cameras for video and configuration searches,
        /// and runs the search call on a worker thread.
        /// </summary>
        private void on_xStartSearchClick(object sender, RoutedEventArgs e)
        {
            VideoResult.ClearQueues();

            if (_sm.RefreshAlarmsInProgress)
            {
                //they've started another serch we need to stop refresh////////////asked by test
                if (CyvitixMessageBox.ShowQuestion("RefreshAlarmsInProgressQuestion") != MessageBoxResult.Yes)
                    return;                

                _sm.StopSearch();
                _sm.ReportSearchCompleted();
            }

            _log.WriteAction("Start Search button clicked");

            logCriteria();

            if (!isAnyCameraSpecified())
            {
                bool playbackSearch = (_sm.CriteriaType == SearchType.Video) || (_sm.CriteriaType == SearchType.Configuration);
                Config c = Config.GetInstance();
                // Reduces to: playback searches always need a camera, and other searches need one
                // unless the config allows searching all cameras in the archive.
                if (playbackSearch || (!playbackSearch && !c.IfNoCamerasSearchOnAllInArchive))
                {
                    CyvitixMessageBox.ShowWarningText(MiscUtils.ApplicationWindow, xErrNoCameras.Text);
                    return;
                }
            }

            if ((_sm.CriteriaType == SearchType.Configuration) || (_sm.CriteriaType == SearchType.Video))
                if (!validateCameras())
                    return;

            EventsHelper.Fire(EventStartingSearch);
            searchStarted();
            
            CyvitixError err = null;
            bool ok = false;

            //note: absolute 60 second timeout for whole search (hopefuly UI will never lock?)
            MiscUtils.DoThread("StartSearch", 60000, () =>
            {
                if (_sm.CriteriaType == SearchType.Video)
                    ok = _sm.StartVideoSearch(out err);
                else if (_sm.CriteriaType == SearchType.Configuration)
                    ok = _sm.StartIncidentSearch(out err);
                else if (_sm.CriteriaType == SearchType.VideoArchive)
                    ok = _sm.StartVideoArchiveSearch(true, out err);
                else if (_sm.CriteriaType == SearchType.Files)
                    ok = _sm.StartVideoArchiveSearch(false, out err);
            }, 
            (ex) =>
            {
                // Runs with the worker's exception, if any. A thread abort, which comes from the
                // 60 s limit, is reported as a timeout, and other exceptions pass on their
                // message, but only when an error object exists to carry it.
                if (ex != null)
                {
                    ok = false;

                    if (err != null)
                    {
                        if (ex is System.Threading.ThreadAbortException)
                            err.ErrorDescription = UIText.Get("OperationTimedOut");
                        else
                            err.ErrorDescription = ex.Message;
                    }
                }

                // A failed start shows the error, or a generic message when none was returned, and
                // resets the controls. A successful start leaves the rest to progress events.
                if (!ok)
                {
                    if (err != null)
                        CyvitixMessageBox.Show(err, false);
                    else
                        CyvitixMessageBox.Show("ErrSearchFailed");
                    searchStopped();
                }
            }, System.Threading.ThreadPriority.BelowNormal);

        }

        /// <summary>
        /// Stops the search in SearchManager first, then resets the buttons and bar, firing
        /// EventSearchEnded if a search had started.
        /// </summary>
        private void on_xCancelClick(object sender, RoutedEventArgs e)
        {
            _sm.StopSearch();
            searchStopped();
        }

        /// <summary>
        /// Repaints rows by hand on selection changes, since each row paints its own grid; painting
        /// both added and removed items keeps only the current selection highlighted.
        /// </summary>
        void xMainParameters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (ListBoxItem item in e.AddedItems)
            {
                paintListBoxItem(item, true);
            }
            foreach (ListBoxItem item in e.RemovedItems)
            {
                paintListBoxItem(item, false);
            }
        }

        /// <summary>
        /// Keeps each row grid at the list's width minus 2, matching the width set in
        /// makeTwoColumnPanel.
        /// </summary>
        void on_xMainParameters_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (xMainParameters.Items != null)
            {
                foreach (ListBoxItem item in xMainParameters.Items)
                {
                    if (item.Content != null)
                    {
                        Grid g = item.Content as Grid;
                        if (g != null)
                            g.Width = xMainParameters.ActualWidth - 2;
                    }
                }
            }
        }

        private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!Config.Alive)
                return; //very limited protection agains master sessions ending

            updateStartSearchButton();
        }

        private void on_CameraLoginStatusChanged(ServerViqID cameraId)
        {
            updateStartSearchButton();
        }
        #endregion

        #region Private Fields

        private Logger _log;
        private DataManager _dm;
        private SearchManager _sm;
        private SecurityManager _securityMgr;
        /// <summary>
        /// Picks which rows addPredicate selects; set by criterion-change events and reset to Time
        /// by cleanup.
        /// </summary>
        private SearchCriteria _lastAddedCriterion = SearchCriteria.Time;
        private DispatcherTimer _flashTimer = new DispatcherTimer();
        private const double _appearanceWidth = 160.0;
        private const double _labelBlockWidth = 200.0;
        private const double _valueBlockWidth = 302.0;
        /// <summary>
        /// Lowest percent the bar shows during a search; progress reports at or below it are raised
        /// to it.
        /// </summary>
        private const int _minProgress = 2;
        private const double _fullOpacity = 1.0;
        private const double _halfOpacity = 0.3;
        private const double _mostlyFaintOpacity = 0.7;

        private UISearchCriteria _query;
        private ImageControl _selectedAppearance = null;
        /// <summary>
        /// True while this control removes rows or images itself; list and SearchManager handlers
        /// check it to avoid refilling or reacting mid-removal.
        /// </summary>
        private bool _removing = false;
        /// <summary>
        /// Last width set on the bar; setProgress uses it so the bar never moves backwards past the
        /// minimum.
        /// </summary>
        private double _oldProgressWidth = 0;
        /// <summary>
        /// True from a criterion change until the first flash tick has painted the selected row as
        /// unselected.
        /// </summary>
        private bool _flashSelection = false;
        /// <summary>
        /// Index saved by the first flash tick so the second tick repaints the same row.
        /// </summary>
        private int _storedIndex = 0;
        private Brush _selectedBkgBrush;
        private Brush _unselectedBkgBrush;
        /// <summary>
        /// Set once searchStarted finishes; setProgress keeps the bar empty while it is false, and
        /// searchStopped fires EventSearchEnded only when it was true.
        /// </summary>
        private bool _searchStarted = false;

        private SearchResults _searchResults = null;

        #endregion

        #region Public Properties

        /// <summary>
        /// Write-only; it supplies the results view that Remove All resets.
        /// </summary>
        public SearchResults MySearchResults
        {
            set { _searchResults = value; }
        }
        /// <summary>
        /// Returns the first image in the panel marked selected, or null when none is.
        /// </summary>
        private ImageControl AnySelectedImage
        {
            get
            {
                foreach (object o in Appearances)
                {
                    ImageControl img = o as ImageControl;
                    if (img != null)
                    {
                        if (img.IsSelected)
                            return img;
                    }
                }

                return null;
            }
        }

        #endregion
    }
}
