/*
 * Lets the user draw polygon privacy masks over a thumbnail of a camera's low-resolution live
 * stream, and saves them to the server. On load it sizes the canvas to the camera's aspect ratio,
 * fetches the existing masks on a background thread and turns each into an ROIPolygon stored in
 * _sois. The list box, canvas clicks and polygon events all select masks through that map, and at
 * most one mask is opened for editing at a time. fillComplement redraws the union of all polygons
 * whenever masks are added, removed or reshaped. On OK, if anything changed, every fetched mask is
 * deleted on the server and every current polygon is added again; live video is paused from
 * construction until closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UISupport;
using System.Threading;
using Progress = TelviTec.FusionView.Utilities.ProgressController;

namespace TelviTec.FusionView.Controls
{
    public partial class EditPrivacyMasks : Window, ICanBeActivatedFromAnotherProcess
    {
        Logger _log = Logger.GetInstance();
        WebServiceWrapper _wsw = WebServiceWrapper.GetInstance();
        /// <summary>
        /// xNewROI_Click refuses new masks once _sois holds this many; masks loaded from the server
        /// in initSOIs are not counted against it.
        /// </summary>
        const int MAX_MASKS = 4;

        private bool _isActivatedFromAnotherProcess = false;
        public bool IsActivatedFromAnotherProcess
        {
            get { return _isActivatedFromAnotherProcess; }
            set { _isActivatedFromAnotherProcess = value; }
        }

        /// <summary>
        /// Set by deleteSOI so onOK still writes to the server when the only change is a removal,
        /// which the IsDirty check over the remaining polygons cannot see.
        /// </summary>
        bool _someMaskWasDeleted = false;
        /// <summary>
        /// Keys are upper-cased mask names, so lookups from list box text and name generation are
        /// case-insensitive; the SortedList order is also the order of the list box entries.
        /// </summary>
        SortedList<string, SOIDraw> _sois = new SortedList<string, SOIDraw>();

        UICamera _camera = null;
        public UICamera Camera { get { return _camera; } set { _camera = value; } }

        /// <summary>
        /// Masks as fetched from the server when the window loaded. Stays empty until the background
        /// fetch succeeds. onOK deletes every one of these before re-adding the drawn ones.
        /// </summary>
        List<UIRoi> _masks = new List<UIRoi>();

        /// <summary>
        /// Set in adjustLiveCameraAndDrawingArea and handed to each ROIPolygon together with the
        /// canvas.
        /// </summary>
        Size _cameraResolution;

        /// <summary>
        /// True while updateListBox rebuilds the items, so the SelectionChanged handler skips
        /// collapsing and reopening masks for those programmatic changes.
        /// </summary>
        bool _listBoxChangedInternally = false;

        /// <summary>
        /// Mask most recently created or selected; deleteSOI clears it when that mask is removed.
        /// </summary>
        ROIPolygon _currentROI = null;

        /// <summary>
        /// Optional callback from Open; onOK fires it with the number of masks after saving.
        /// </summary>
        GenericEventHandler<int> _whereToCallWhenDone = null;

        public EditPrivacyMasks()
        {
            InitializeComponent();
            xCamera.Player.IsThumbnail = true;
            this.Loaded += new RoutedEventHandler(onLoaded);

            this.Closing += new System.ComponentModel.CancelEventHandler(on_Closing);

            // Paired with the resume call in on_Closing.
            EventBroadcaster.FireEventPauseLiveVideo(true);
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            _log.WriteInfo("LOADED EditPrivacyMasks");
            xCamera.Stripped = true;
            xCamera.HideAllBoundingBoxes = true;

            xCamera.Resize(4);

            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                // Without a camera nothing is sized, fetched or drawn.
                if (_camera == null)
                    return;

                // Must run before initSOIs, which builds polygons from _cameraResolution and the
                // canvas size set here.
                adjustLiveCameraAndDrawingArea(); 
                
                xCamera.Camera = _camera;
                xCamera.Title = _camera.Name;

                Title = _camera.Name + " - " + Title;

                string videoUrl = xCamera.Camera.LoResLiveStreamURL;

                xCamera.Prepare();

                xCamera.Player.GetThumbnail(videoUrl, 0.0f, xCamera.xVideoPlayer.Width, xCamera.xVideoPlayer.Height);


                Window owner = this;
                InfoMessageWindow.ShowMessageOnTop(UIText.Get("OperationIsInProgress") + "...", owner);


                string threadName = "RefreshEditPrivacyMasks";
                int timeoutForErrors = 100000;

                // Runs on the worker thread and only assigns _masks; all UI work is left to the
                // done callback.
                GenericEventHandler doIt = () =>
                {
                    _masks = _wsw.GetAllPrivacyMasks(_camera);
                };

                GenericEventHandler<System.Exception> done = (ex) =>
                {
                    InfoMessageWindow.CloseMessage();

                    // On failure the error is only logged. No masks are shown and _masks stays
                    // empty.
                    if (ex != null)
                    {
                        _log.WriteError("RefreshEditPrivacyMasks: Exception: " + ex.Message);
                    }
                    else
                    {
                        initSOIs();
                        // Loaded polygons start visible; collapsing them leaves only the union
                        // drawn until one is selected.
                        collapseAllSOIs();
                        fillComplement();
                        updateControls();
                    }
                };

                MiscUtils.DoThread(threadName, timeoutForErrors, doIt, done, ThreadPriority.BelowNormal);


            }
        }


        private void adjustLiveCameraAndDrawingArea()
        {
            _cameraResolution = new Size(_camera.ResolutionWidth, _camera.ResolutionHeight);

            // Keeps the camera's aspect ratio at the control's height: a 1920x1080 camera in a
            // control 270 high gives a width of 480.
            xCamera.Width = _cameraResolution.Width * xCamera.Height / _cameraResolution.Height;
            xCamera.Player.SetSize(xCamera.Width, xCamera.Height);

            xROICanvas.Height = xCamera.Height;
            xROICanvas.Width = xCamera.Width;
            xROIBackgroundRectangle.Width = xCamera.Width;
            xROIBackgroundRectangle.Height = xCamera.Height;
        }

        private void initSOIs()
        {
            if (_camera != null)
            {
                logCamera(_camera);

                foreach (UIRoi uiROI in _masks)
                {
                    bool uiROIcomesFromServer = true;
                    // The last argument marks the polygon as built from a server mask.
                    ROIPolygon poly = new ROIPolygon(uiROI, _cameraResolution, xROICanvas, null, Visibility.Visible, null, null, uiROIcomesFromServer);

                    poly.Name = makeUpSOIName("MASK");

                    // Add throws on a duplicate key; makeUpSOIName only returns names not yet in
                    // the map.
                    _sois.Add(poly.Name.ToUpper(), poly);
                    fillComplement();

                    poly.OnSelected += new SOIDraw.OnSelectedHandler(soi_OnSelected);
                    poly.OnClickInside += new ROIPolygon.OnClickInsideHandler(onClickInsideROI);
                    poly.EventGeometryChanged += new GenericEventHandler(roi_EventGeometryChanged);
                }
            }
        }

        private SOIDraw getSelectedSOI()
        {
            SOIDraw selectedSoiDraw = null;

            ListBoxItem selectedListBoxItem = xROINameList.SelectedItem as ListBoxItem;
            if (selectedListBoxItem != null)
            {
                string selectedSoiName = selectedListBoxItem.Content as string;
                // Empty text or a name that is not in the map yields null, which callers treat as
                // no selection.
                if (selectedSoiName != null && selectedSoiName != "" && _sois.ContainsKey(selectedSoiName.ToUpper()))
                {
                    selectedSoiDraw = _sois[selectedSoiName.ToUpper()];
                }
            }

            return selectedSoiDraw;
        }

        private ROIPolygon getSelectedROI()
        {
            SOIDraw selectedSoiDraw = getSelectedSOI();
            return selectedSoiDraw as ROIPolygon;
        }

        private ListBoxItem findInListBox(string nameToBeSelected)
        {
            foreach (ListBoxItem lbi in xROINameList.Items)
            {
                if (lbi.Content is string && (lbi.Content as string).ToUpper() == nameToBeSelected.ToUpper())
                    return lbi;
            }

            return null; // not found
        }

        /// <summary>
        /// Rebuilds the list from _sois and selects the matching name; passing "" selects nothing.
        /// </summary>
        private void updateListBox(string nameToBeSelected)
        {
            _listBoxChangedInternally = true;

            ListBoxItem nameToBeSelectedItem = null;

            xROINameList.Items.Clear();
            foreach (SOIDraw draw in _sois.Values)
            {
                ListBoxItem lbi = new ListBoxItem();
                lbi.Content = draw.Name;
                xROINameList.Items.Add(lbi);

                if (nameToBeSelected.ToUpper() == draw.Name.ToUpper())
                {
                    nameToBeSelectedItem = lbi;
                }
            }
            if (nameToBeSelectedItem != null)
            {
                xROINameList.SelectedItem = nameToBeSelectedItem;
                xROINameList.ScrollIntoView(nameToBeSelectedItem);
                xROINameList.Focus(); // set the focus so the selected items shows in the Visual State of selected
            }

            _listBoxChangedInternally = false;

            updateControls();
        }

        private string makeUpSOIName(string prefix)
        {
            // Example: with two masks present, the next one is named "MASK 3", or the next free number.
            int number = _sois.Count + 1;
            // Counting starts at one past the current size and skips taken names: with MASK 1 and
            // MASK 3 present, it tries 3, finds it taken and returns "MASK 4"; an empty map gives
            // "MASK 1".
            while (_sois.ContainsKey((prefix + " " + number).ToUpper()))
                number++;
            return prefix + " " + number;
        }

        private void collapseAllSOIs()
        {
            foreach (SOIDraw soi in _sois.Values)
            {
                soi.ShowDotArrows = false;
                soi.Visibility = Visibility.Collapsed;
            }

            fillComplement();
        }

        /// <summary>
        /// Starts from a union of two empty rectangles and unions in the geometry of each
        /// ROIPolygon, so xComplement shows the area covered by any mask; other SOIDraw kinds are
        /// skipped.
        /// </summary>
        private void fillComplement()
        {
            Geometry canvasSize = new RectangleGeometry(new Rect(0, 0, this.xROICanvas.Width, this.xROICanvas.Height));
            Geometry empty = new RectangleGeometry(new Rect(0, 0, 0, 0));
            CombinedGeometry allROIs = new CombinedGeometry(GeometryCombineMode.Union, empty, empty);
            foreach (SOIDraw soi in _sois.Values)
            {
                if (soi is ROIPolygon)
                    allROIs = new CombinedGeometry(GeometryCombineMode.Union, allROIs, soi.Geometry);
            }
            this.xComplement.Data = allROIs;
        }

     
        /// <summary>
        /// Changes only local state; the server copy is replaced later in onOK.
        /// </summary>
        private void deleteSOI(SOIDraw soi)
        {
            if (soi == _currentROI)
            {
                _currentROI = null;
            }

            // The entry must leave the map before the list rebuild, or its name would be listed
            // again.
            _sois.Remove(soi.Name.ToUpper());
            updateListBox("");

            xROINameList.SelectedIndex = -1;

            soi.Close();
            // Collapsing also recomputes the union, so the removed polygon's area stops being
            // drawn.
            collapseAllSOIs();

            updateControls();

            _someMaskWasDeleted = true;
        }

        private void openSoiForEditing(SOIDraw soi)
        {
            if (soi != null)
            {
                soi.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The Delete button is enabled only while the list selection maps to an existing mask.
        /// </summary>
        private void updateControls()
        {
            SOIDraw selectedSOIDraw = getSelectedSOI();

            if (selectedSOIDraw == null)
            {
                xSelectedSoiName.Text = "";
                Misc.Enable(xDelete, false);
                return;
            }

            xSelectedSoiName.Text = selectedSOIDraw.Name;

            Misc.Enable(xDelete, true);
        }



        private void logCamera(UICamera camera)
        { 
	        if (camera != null)
		    {
		        _log.WriteInfo("CAMERA Name: {0}  ID: {1}", Util.Good (camera.Name), camera.ID.Good());
		    }
        }



// --------------------------------------------------------- ROI Handling

        private void xNewROI_Click(object sender, RoutedEventArgs e)
        {
            // Runs before the limit check, so even a refused click hides the mask that was open.
            collapseAllSOIs();

            if (_sois.Count >= MAX_MASKS)
            {
                CyvitixMessageBox.ShowErrorText(xErrorTooManyMasks.Text);
                return;
            }

            bool uiROIcomesFromServer = true;
            ROIPolygon poly = new ROIPolygon(_cameraResolution, xROICanvas, null, Visibility.Visible, null, uiROIcomesFromServer);

            poly.Name = makeUpSOIName("MASK");

            _sois.Add(poly.Name.ToUpper(), poly);
            fillComplement();

            poly.OnSelected += new SOIDraw.OnSelectedHandler(soi_OnSelected);
            poly.OnClickInside += new ROIPolygon.OnClickInsideHandler(onClickInsideROI);
            poly.EventGeometryChanged += new GenericEventHandler(roi_EventGeometryChanged);

            _currentROI = poly;
            // Selecting through updateListBox keeps the flag set, so the new polygon is not
            // collapsed by the SelectionChanged handler.
            updateListBox(poly.Name);
        }

        void roi_EventGeometryChanged()
        {
            fillComplement();
        }


        /// <summary>
        /// Setting SelectedItem here is outside _listBoxChangedInternally, so the SelectionChanged
        /// handler also collapses all masks and reopens the chosen one.
        /// </summary>
        void soi_OnSelected(SOIDraw selectedSOIDraw)
        {
            ListBoxItem lbi = findInListBox(selectedSOIDraw.Name);
            if (lbi != null)
            {
                xROINameList.SelectedItem = lbi;
                xROINameList.Focus(); // set the focus so the selected items shows in the Visual State of selected
            }

            _currentROI = getSelectedROI();

            if (_currentROI != null)
            {
                Logger.Assert(_currentROI.IsROI);
                _currentROI.CollapseChildren();
            }

            updateControls();
        }

        void onClickInsideROI(ROIPolygon roi)
        {
            updateControls();
        }
// ------------------------------------- ListBox Handling

        private void xROINameList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only user selections collapse everything and open the chosen mask; rebuilds from
            // updateListBox leave visibility alone.
            if (!_listBoxChangedInternally)
            {
                collapseAllSOIs();
                SOIDraw selectedSOIDraw = getSelectedSOI();
                openSoiForEditing(selectedSOIDraw);
            }

            _currentROI = getSelectedROI();
            if (_currentROI != null)
            {
                Logger.Assert(_currentROI.IsROI);
            }

            updateControls();
        }

        private void xRefreshImage_Click(object sender, RoutedEventArgs e)
        {
            xCamera.Player.RefreshLiveThumbnail();
        }

        /// <summary>
        /// Clears the selection first, so a click outside every mask just deselects and hides them
        /// all.
        /// </summary>
        private void xROIBackgroundRectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            xROINameList.SelectedIndex = -1;
            collapseAllSOIs();

            Point clickPoint = e.GetPosition(this.xROIBackgroundRectangle);

            // determine which one we clicked on -- the smallest one containing the point

            double smallestArea = -1;

            SOIDraw selectedSOIDraw = null;

            foreach (SOIDraw soi in _sois.Values)
            {
                if (soi.Geometry.FillContains(clickPoint))
                {
                    double area = soi.Geometry.GetArea();
                    // The first hit is taken regardless of the -1 start value; later hits replace
                    // it only when smaller. A click inside a small mask lying within a larger one
                    // selects the small one.
                    if (selectedSOIDraw == null || area < smallestArea)
                    {
                        selectedSOIDraw = soi;
                        smallestArea = area;
                    }
                }
            }

            if (selectedSOIDraw != null)
            {
                _currentROI = selectedSOIDraw as ROIPolygon;
                // Goes through updateListBox, so the SelectionChanged handler does not collapse
                // the mask opened on the next line.
                updateListBox(selectedSOIDraw.Name);
                openSoiForEditing(selectedSOIDraw);
            }

            updateControls();
        }

        private void xDelete_Click(object sender, RoutedEventArgs e)
        {
            SOIDraw selectedSOIDraw = getSelectedSOI();
            if (selectedSOIDraw != null)
            {
                deleteSOI(selectedSOIDraw);
            }
        }

        private void onCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void onOK(object sender, RoutedEventArgs e)
        {
            logCamera(_camera);

            // Any dirty polygon is enough to trigger a save; the loop stops at the first one.
            bool somethingChanged = false;
            foreach (SOIDraw soi in _sois.Values)
            {
                {
                    if (soi.IsDirty)
                    {
                        somethingChanged = true;
                        break;
                    }
                }
            }

            // Closes without any server call when nothing was edited or deleted.
            if (!somethingChanged && !_someMaskWasDeleted)
            {
                _log.WriteInfo("EditPrivacyMasks: onOK: there was no change");
                Close();
                return;
            }

            Window owner = this;
            InfoMessageWindow.ShowMessageOnTop(UIText.Get("OperationIsInProgress") + "...", owner);
            try
            {
                Progress.Start();

                // Saving replaces everything: all masks fetched at load are deleted, then all
                // current polygons are added, whether or not each one changed.
                foreach (UIRoi mask in _masks)
                {
                    _wsw.DeletePrivacyMask(mask);
                }

                foreach (SOIDraw soi in _sois.Values)
                {
                    ROIPolygon poly = soi as ROIPolygon;
                    if (poly != null)
                    {
                        UIRoi uiRoi = poly.CreateUIRoi(_camera.ID);
                        // The type is set after CreateUIRoi so every added region is stored as a
                        // privacy mask.
                        uiRoi.RoiType = (int)ROI_TYPE.ROI_PRIVACY_MASK;
                        _wsw.AddPrivacyMask(_camera, uiRoi);
                    }
                }


                if (_whereToCallWhenDone != null)
                {
                    EventsHelper.Fire(_whereToCallWhenDone, _sois.Count);
                }

                Progress.Finish();
            }
            catch (Exception ex)
            {
                Progress.Stop();
                CyvitixMessageBox.ShowErrorText(this, ex.Message);
            }

            InfoMessageWindow.CloseMessage();

            this.Close();
        }

// --------------------------------------------------------- Common handling
        private void on_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            xCamera.Close();

            EventBroadcaster.FireEventPauseLiveVideo(false);

            if (this.Owner != null)
                this.Owner.Activate();
        }

        /// <summary>
        /// An object initializer inside the class can set the private callback field directly; the
        /// window is shown quasi-modal over the owner.
        /// </summary>
        public static void Open(UICamera camera, Window owner, bool isActivatedFromAnotherProcess, GenericEventHandler<int> whereToCallWhenDone = null)
        {
            EditPrivacyMasks window = new EditPrivacyMasks() 
            { 
                Camera = camera, 
                Owner = owner, 
                IsActivatedFromAnotherProcess = isActivatedFromAnotherProcess,
                _whereToCallWhenDone = whereToCallWhenDone,
            };

            Misc.ShowQuasiModal(window);
        }

        private void on_xSelectedSoiName_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

   }
}
