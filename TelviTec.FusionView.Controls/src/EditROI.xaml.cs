/*
 * Runs a window in which the user draws and edits a camera's ROIs and LOIs over a still thumbnail
 * of its video. Each static Open method builds the window and sets start-up flags. On load,
 * initSOIs clones the camera and wraps each of the clone's ROIs and LOIs in a drawing held in
 * _sois, keyed by its upper-cased name. The list box, selection fields and button states are all
 * rebuilt from that map. Edits touch only the drawings and the clone: onOK writes the drawings
 * back into the clone, marks unclaimed entries for deletion, adds new ones and commits the clone
 * through DataManager. Construction pauses live video and on_Closing resumes it.
 */
namespace TelviTec.FusionView.Controls
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System.ComponentModel;

    using UILogic;
    using Utilities;
    using WebServiceProxy;
    using UISupport;
    using Resources;

    using CyvitixError = Utilities.CyvitixError;
    using CyvitixMessageBox = Utilities.CyvitixMessageBox;
    using Progress = Utilities.ProgressController;
    using TelviTec.FusionView.Utilities;

    #endregion

    public partial class EditROI : 
                    Window,
                    ICanBeActivatedFromAnotherProcess,
                    IRequirePauseLiveVideo
    {
        private const int OPEN_DURATION_IN_MILLISECONDS = 1000;
        private const int CLOSE_DURATION_IN_MILLISECONDS = 500;
        /// <summary>
        /// Opacity that enable() gives a control it disables, so disabled controls are dimmed to a
        /// quarter.
        /// </summary>
        private const double OPACITY_DISABLED = 0.25;
        /// <summary>
        /// Upper limit on OOI polygons, checked only when a new OOI is started in xNewOOI_Click; it
        /// counts OOIs already in _sois, saved or not.
        /// </summary>
        private const int MAX_OOI = 4;

        private Logger          _log = Logger.GetInstance();
        private DataManager     _dm = DataManager.GetInstance();
        /// <summary>
        /// When true, initSOIs replaces the clone's ROIs with the fixed polygon from
        /// testDifficultROI, and full field-of-view ROIs are then neither skipped on load nor
        /// exempt from deletion in onOK.
        /// </summary>
        private bool            _testDifficultROI = false;
        private bool            _isActivatedFromAnotherProcess = false;
        /// <summary>
        /// Backs RequirePauseLiveVideo; it starts true, and the constructor and on_Closing pause
        /// and resume live video without reading it.
        /// </summary>
        private bool            _requirePauseLiveVideo = true;

        // NOTE: don't work with any UILogic object; instead, work with cloned version. 
        // *** When the user hits OK, send the clone to Data Manager. Update the cloned camera myself. ***
        // *** When the user hits OK, send the clone to Data Manager. Update the cloned camera myself. ***
        // *** When the user hits OK, send the clone to Data Manager. Update the cloned camera myself. ***
        private UICamera        _camera;        // is never changed ... is used to find the clonedCamera
        /// <summary>
        /// Set only by initSOIs; it stays null if Clone() returns something that is not a UICamera,
        /// and in that case onOK commits nothing.
        /// </summary>
        private UICamera        _clonedCamera;  // a stripped version of the original camera ... is what we work with.
        /// <summary>
        /// Every drawn ROI and LOI, keyed by its upper-cased name, so names are unique regardless
        /// of case. Because it is a SortedList, the list box shows the names in key order, and
        /// Values[0] is the first name in that order.
        /// </summary>
        private SortedList<string, SOIDraw> _sois = new SortedList<string, SOIDraw>();
        // *** <<  Make NO CHANGES to the original camera here.  The user may hit cancel.  >> *** 
        // *** <<  Make NO CHANGES to the original camera here.  The user may hit cancel.  >> *** 
        // *** <<  Make NO CHANGES to the original camera here.  The user may hit cancel.  >> *** 
        #region used together to open the underlying video

        private Size            _cameraResolution;
        #endregion

        /// <summary>
        /// Set while updateListBox rebuilds the list so that xROINameList_SelectionChanged does not
        /// collapse and reopen drawings for selections the code itself makes.
        /// </summary>
        private bool            _listBoxChangedInternally = false;
        /// <summary>
        /// The ROI polygon whose child polygons (RODs) are being edited; it is kept in step with
        /// the list selection, and the ROD handlers use it.
        /// </summary>
        private ROIPolygon      _currentROI = null;
        private ROIPolygon      _currentROD = null; // this is the RODPolygon that is the ChildPolygon of the _currentROI
        /// <summary>
        /// At most one of these five start-up requests is set, by the matching Open method;
        /// onLoaded checks the three create flags first, and initSelection checks the specific ROI
        /// before the specific LOI.
        /// </summary>
        private UIRoi           _specificRoi = null;
        private UILoi           _specificLoi = null;
        private bool            _createRoiOnOpen = false;
        private bool            _createLoiOnOpen = false;
        private bool            _createOoiOnOpen = false;

        #region fields used when deleting SOIs
        /// <summary>
        /// Hold the item whose deletion waits on an asynchronous rules refresh; they are set in
        /// canWeDeleteSoi and cleared by cleanupAfterDeleteVerification.
        /// </summary>
        private UISoi           _uisoiToBeDeleted = null;
        private SOIDraw         _soiToBeDeleted = null;
        #endregion

        /// <summary>
        /// Shows the editor for the camera with no start-up action, so initSelection opens the
        /// first drawing in name order.
        /// </summary>
        public static void Open(UICamera camera, Window owner, bool isActivatedFromAnotherProcess)
        {
            Misc.ShowQuasiModal(new EditROI {Camera=camera, Owner=owner, IsActivatedFromAnotherProcess=isActivatedFromAnotherProcess});
        }
        /// <summary>
        /// Shows the editor and starts a new ROI at once; onLoaded calls xNewROI_Click after the
        /// existing drawings are loaded, so the generated name does not clash with them.
        /// </summary>
        public static void OpenWithNewROI(UICamera camera, Window owner)
        {
            Misc.ShowQuasiModal(new EditROI {Camera=camera, Owner=owner, _createRoiOnOpen=true});
        }
        /// <summary>
        /// Same as OpenWithNewROI but starts an OOI, which is refused with a warning if MAX_OOI of
        /// them already exist.
        /// </summary>
        public static void OpenWithNewOOI(UICamera camera, Window owner)
        {
            Misc.ShowQuasiModal(new EditROI { Camera = camera, Owner = owner, _createOoiOnOpen = true });
        }
        public static void OpenWithNewLOI(UICamera camera, Window owner)
        {
            Misc.ShowQuasiModal(new EditROI {Camera=camera, Owner=owner, _createLoiOnOpen=true});
        }
        /// <summary>
        /// Shows the editor with the given ROI opened; initSelection matches it by ID against the
        /// loaded drawings, or adds a drawing for it if none matches.
        /// </summary>
        public static void OpenSpecificROI(UICamera camera, Window owner, UIRoi specificRoi)
        {
            Misc.ShowQuasiModal(new EditROI {Camera=camera, _specificRoi=specificRoi, Owner=owner});
        }
        public static void OpenSpecificLOI(UICamera camera, Window owner, UILoi specificLoi)
        {
            Misc.ShowQuasiModal(new EditROI {Camera=camera, _specificLoi=specificLoi, Owner=owner});
        }

        /// <summary>
        /// Sets the player to thumbnail mode, hides the direction-of-travel controls until a
        /// selection shows them, and pauses live video; on_Closing sends the matching resume.
        /// </summary>
        public EditROI()
        {
            InitializeComponent();

            this.xCamera.Player.IsThumbnail = true;

            Loaded += this.onLoaded;

            xLoiDOTGrid.Visibility = Visibility.Hidden;
            xRoiDOTGrid.Visibility = Visibility.Hidden;
            // The angle editor stays hidden here; openSoiForEditing and updateControls show it for
            // a selected ROI with direction of travel enabled.
            xDOTEditor.DOTAngleChanged += this.onDOTAngleChanged;
            xDOTEditor.IsEnabled = true;
            xDOTEditor.Visibility = Visibility.Hidden;
            xDotPrompt.Visibility = Visibility.Hidden;
            
            this.Closing += this.on_Closing;

            #region Stop all the live cameras

            // Broadcasts the pause as soon as the window is built, before it is shown; on_Closing
            // broadcasts false, so every window that is constructed must also close for video to
            // resume.
            EventBroadcaster.FireEventPauseLiveVideo(true);
            
            #endregion
        }

        #region Event Handling -- for the main window and for the associated controls

        /// <summary>
        /// Fits the video and canvas to the camera, loads the drawings, applies the start-up
        /// request and then fetches one thumbnail frame. Drawings must be loaded before a create
        /// request runs, because makeUpSOIName numbers new names from the count in _sois.
        /// </summary>
        private void onLoaded(object sender, RoutedEventArgs e)
        {
            // The camera control is shown stripped, without bounding boxes and at its smallest
            // size, so that only the frame under the drawing canvas is visible.
            this.xCamera.Stripped = true;
            this.xCamera.HideAllBoundingBoxes = true;
            this.xCamera.Resize(LiveVideoCamera.WindowSizes.Smallest);
            if(!DesignerProperties.GetIsInDesignMode(this))
            {
                if(_camera != null)
                {
                    // Runs before the camera is assigned so that the control's width already
                    // matches the camera's aspect ratio and the canvas has the same size when
                    // drawings are created on it.
                    adjustLiveCameraAndDrawingArea();
                    this.xCamera.Camera = _camera;
                    this.xCamera.Title = _camera.Name;
                    this.Title = _camera.Name + " - " + this.Title;
                    initSOIs();

                    if(_createRoiOnOpen)
                    {
                        xNewROI_Click(null, null);
                    }
                    else if (_createLoiOnOpen)
                    {
                        xNewLOI_Click(null, null);
                    }
                    else if (_createOoiOnOpen)
                    {
                        xNewOOI_Click(null, null);
                    }
                    else
                    {
                        initSelection();
                    }

                    // Recomputed after the start-up selection so that the shaded complement
                    // reflects every loaded ROI, including one just created.
                    fillComplement();
                    updateControls();
                }

                // The stream URL is read once here, so the delayed PTZ call below uses the same
                // URL even if the camera's state changes in the meantime.
                this.xCamera.PtzGoHome();
                string uriLo = xCamera.Camera.LoResLiveStreamURL;
                this.xCamera.Prepare();

                // for an VFM (connected by API 31) camera,  the camera goes Online only after all the recorders are loaded.
                // beginGetThumbnail() will fail if called before the camera goes online.  So, we do it after 5 secs delay.
                if (_camera != null && _camera.IsPtz)
                {
                    // Five seconds, per the note above.
                    int delay = 5000;
                    MiscUtils.DoAfterMilliseconds(delay, ()=>
                    {
                        this.xCamera.Player.GetThumbnail(uriLo, 0.0f, this.xCamera.xVideoPlayer.Width, this.xCamera.xVideoPlayer.Height);
                    });
                }
                else
                {
                    this.xCamera.Player.GetThumbnail(uriLo, 0.0f, this.xCamera.xVideoPlayer.Width, this.xCamera.xVideoPlayer.Height);
                }
            }
        }
        #endregion

#region ICanBeActiveatedFromAnotherProcess
        public bool IsActivatedFromAnotherProcess
        {
            get
            {
                return _isActivatedFromAnotherProcess;
            }
            set
            {
                _isActivatedFromAnotherProcess = value;
            }
        }
#endregion

#region Fields, Properties

        public UICamera Camera
        {
            get
            {
                return _camera;
            }
            set
            {
                _camera = value;
            }
        }

        public bool RequirePauseLiveVideo
        {
            get
            {
                return _requirePauseLiveVideo;
            }
            set
            {
                _requirePauseLiveVideo = value;
            }
        }
#endregion

        /// <summary>
        /// Keeps the camera control's height and derives its width from the camera resolution, then
        /// sizes the player and the drawing canvas to match. For example, a height of 300 with a
        /// 640×480 camera gives a width of 300 × 640 / 480 = 400. With a zero width or height the
        /// control keeps its width, and for an IP camera editing is blocked with a message, the
        /// side buttons and OK disabled.
        /// </summary>
        private void adjustLiveCameraAndDrawingArea()
        {
            // Stored for every drawing created later; it is set even when a dimension is zero.
            _cameraResolution = new System.Windows.Size(_camera.ResolutionWidth, _camera.ResolutionHeight);

            if ((_camera.ResolutionWidth > 0) && (_camera.ResolutionHeight > 0))
            {
                // Width over height, so the frame is not stretched.
                xCamera.Width = xCamera.Height * _cameraResolution.Width / _cameraResolution.Height;
            }
            // for an IP camera, show up an error message
            else if (_camera.IsIpCamera == true)
            {
                xNoAttachedCameraMessage.Text = xCannotEditText.Text;
                xNoAttachedCameraMessage.Visibility = Visibility.Visible;
                xRightSideButtonsAndDOT.Enable(false);
                xOKButton.Enable(false);
            }
            xCamera.Player.SetSize(xCamera.Width, xCamera.Height);

            // The canvas takes exactly the video control's size, so drawings lie over the frame.
            this.xROICanvas.Height = xCamera.Height;
            this.xROICanvas.Width = xCamera.Width;
        }

        /// <summary>
        /// Clones the camera and turns each of the clone's ROIs and LOIs into a drawing registered
        /// in _sois and wired to this window's handlers. All drawings start collapsed, and
        /// initSelection or a create request then decides which one is shown. Full field-of-view
        /// ROIs get no drawing, and onOK leaves them untouched.
        /// </summary>
        private void initSOIs()
        {
            if (_camera != null)
            {
                // Dumps the original camera's ROIs and LOIs to the log before cloning, so the log
                // can be compared with the dump of the clone that onOK writes before committing.
                _log.WriteInfo("B4 cloning camera");
                logCamera(_camera);
                // Every edit from here on is made on the clone or on drawings built from it;
                // Cancel simply closes, leaving the original camera as it was.
                _clonedCamera = _camera.Clone() as UICamera;
                if (_clonedCamera == null)
                {
                    return;
                }

                // *** ********************************** ****
                // *** Make NO CHANGES to the original camera here.  
                // *** user may hit cancel.
                // *** All changes should be made on the _clonedCamera
                // *** ********************************** ****

                if (_testDifficultROI)
                    testDifficultROI();

                #region Polygon ROIs
                if (_clonedCamera.Rois != null)
                {
                    foreach (UIRoi uiRoi in _clonedCamera.Rois)
                    {
                        // skip the Camera Full FOV ROIs
                        if (_testDifficultROI || 
                            (uiRoi.IsCameraFullFieldOfView == false))
                        {
                            ROIPolygon roiPoly = new ROIPolygon(uiRoi, _cameraResolution, this.xROICanvas, null, Visibility.Collapsed,
                                                          this.xComplement, this.onRODSelected, false);
                            // A missing name, or one that matches an existing key regardless of
                            // case, gets a generated name; otherwise _sois.Add would throw on the
                            // duplicate key. For example, a second ROI called "door" when "Door"
                            // is already loaded is renamed.
                            if ((uiRoi.Name == null) || (uiRoi.Name == "") || (_sois.ContainsKey(uiRoi.Name.ToUpper())))
                            {
                                roiPoly.Name = deduplicateSOIName("ROI", uiRoi.Name);
                            }
                            // The key is always the upper-cased display name; renames and deletes
                            // must keep that pairing, or getSelectedSOI will not find the drawing.
                            _sois.Add(roiPoly.Name.ToUpper(), roiPoly);
                            roiPoly.OnSelected += this.soi_OnSelected;
                            roiPoly.OnClickInside += this.onClickInsideROI;

                            // Only OOI polygons report wrong sizing and dirtiness; these events
                            // drive the size warning, the OK button and the refresh button.
                            if (roiPoly.IsOOI)
                            {
                                roiPoly.EventOoiWasWrongsized += this.on_EventOoiWasWrongsized;
                                roiPoly.EventOoiGotDirty += this.on_EventOoiGotDirty;
                            }
                        }
                    }
                }
                #endregion

                #region LOIs
                if (_clonedCamera.Lois != null)
                {
                    foreach (UILoi uiLoi in _clonedCamera.Lois)
                    {
                        LOIDraw loiDraw = new LOIDraw(uiLoi, _cameraResolution, this.xROICanvas, Visibility.Collapsed,false);
                        if ((uiLoi.Name == null) || (uiLoi.Name == "") || (_sois.ContainsKey(uiLoi.Name.ToUpper())))
                        {
                            // LOIs use "IQBeam" as the prefix both for generated names and for
                            // names made unique.
                            loiDraw.Name = deduplicateSOIName("IQBeam", uiLoi.Name);
                        }
                        _sois.Add(loiDraw.Name.ToUpper(), loiDraw);
                        loiDraw.OnSelected += this.soi_OnSelected;
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Chooses the drawing to open at start-up: the one matching the requested ROI's or LOI's
        /// ID, a new drawing for that request if none matches, or otherwise the first drawing in
        /// key order. The chosen drawing is made visible and selected in the list, which also
        /// refreshes the controls through updateListBox.
        /// </summary>
        private void initSelection()
        {
            SOIDraw soiToBeSelected = null;

            // somewhere the UISoi disappears, hence we thought that we might need to SPECIFICALLY select a SOI that corresponds to our remembered one.
            if (_specificRoi != null)
            {
                foreach (SOIDraw soi in _sois.Values)
                {
                    // Matching is by ID, so it still works if the requested object and the loaded
                    // copy differ in name or in other fields.
                    if (soi.Soi.ID == _specificRoi.ID)
                    {
                        soiToBeSelected = soi;
                        break;
                    }
                }
                #region didn't find any existing SOI ... make a new one
                if (soiToBeSelected == null)
                {
                    // Unlike initSOIs, the name is used as given, with no check for duplicates
                    // before the Add.
                    ROIPolygon roiPoly = new ROIPolygon(_specificRoi, _cameraResolution, this.xROICanvas, null, Visibility.Collapsed,
                                                          this.xComplement, this.onRODSelected, false);
                    _sois.Add(roiPoly.Name.ToUpper(), roiPoly);
                    roiPoly.OnSelected += this.soi_OnSelected;
                    soiToBeSelected = roiPoly;
                }
                #endregion
            }
            else if (_specificLoi != null)
            {
                foreach (SOIDraw soi in _sois.Values)
                {
                    if (soi.Soi.ID == _specificLoi.ID)
                    {
                        soiToBeSelected = soi;
                        break;
                    }
                }
                #region didn't find any existing SOI ... make a new one
                if (soiToBeSelected == null)
                {
                    LOIDraw loiDraw = new LOIDraw(_specificLoi, _cameraResolution, this.xROICanvas, Visibility.Collapsed,false);
                    _sois.Add(loiDraw.Name.ToUpper(), loiDraw);
                    loiDraw.OnSelected += this.soi_OnSelected;
                    soiToBeSelected = loiDraw;
                }
                #endregion
            }

            //  if no specific roi or loi was asked for, then select the first soi found.
            if ((soiToBeSelected == null) && (_sois.Count > 0))
            {
                // Values[0] is the drawing with the lowest upper-cased name, because _sois is
                // sorted by key.
                soiToBeSelected = _sois.Values[0];
            }
            if (soiToBeSelected != null)
            {
                openSoiForEditing(soiToBeSelected);
                this.updateListBox(soiToBeSelected.Soi.Name);
            }
        }

        /// <summary>
        /// Resolves the list box selection to its drawing by upper-casing the item text and looking
        /// it up in _sois. It returns null when nothing is selected, when the text is empty or when
        /// the name has no key.
        /// </summary>
        private SOIDraw getSelectedSOI()
        {
            SOIDraw selectedSOI = null;

            ListBoxItem selectedItem = xROINameList.SelectedItem as ListBoxItem;
            if (selectedItem != null)
            {
                string selectedName = selectedItem.Content as string;
                if (selectedName != null && selectedName != "" && _sois.ContainsKey(selectedName.ToUpper()))
                {
                    selectedSOI = _sois[selectedName.ToUpper()];
                }
            }

            return selectedSOI;
        }

        /// <summary>
        /// Null when nothing is selected or when the selection is an LOI.
        /// </summary>
        private ROIPolygon getSelectedROI()
        {
            return getSelectedSOI() as ROIPolygon;
        }

        /// <summary>
        /// Case-insensitive search by item text; it returns the first match or null.
        /// </summary>
        private ListBoxItem findInListBox(string nameToBeSelected)
        {
            foreach(ListBoxItem item in xROINameList.Items)
            {
                if (item.Content is string && ((string)(item.Content)).ToUpper() == nameToBeSelected.ToUpper())
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the list from _sois and selects the item whose name matches nameToBeSelected
        /// regardless of case. Passing "" clears the selection as long as no drawing has an empty
        /// name. The OOI message and refresh button are reset here, then shown only if the selected
        /// drawing is an OOI; the refresh button is enabled only while that OOI has no unsaved
        /// outline changes.
        /// </summary>
        private void updateListBox(string nameToBeSelected)
        {
            xOoiDrawMessage.Visibility = Visibility.Hidden;
            xRefreshObjectGrid.Visibility = Visibility.Collapsed;

            ListBoxItem itemToBeSelected = null;

            // Suppresses xROINameList_SelectionChanged during the clear and re-add below, so those
            // changes do not collapse the drawing being opened.
            _listBoxChangedInternally = true;
            xROINameList.Items.Clear();
            foreach (SOIDraw soi in _sois.Values)
            {
                ListBoxItem item = new ListBoxItem();
                item.Content = soi.Name;
                xROINameList.Items.Add(item);
                if (nameToBeSelected.ToUpper() == soi.Name.ToUpper())
                {
                    itemToBeSelected = item;

                    // show the "To update the Outline" button for OOI objects.
                    if ((soi is ROIPolygon) && (soi as ROIPolygon).IsOOI)
                    {
                        xOoiDrawMessage.Visibility = Visibility.Visible;
                        xRefreshObjectGrid.Visibility = Visibility.Visible;
                        xRefreshObject.Enable(!(soi.IsDirty));
                    }
                }
            }

            if (itemToBeSelected != null)
            {
                xROINameList.SelectedItem = itemToBeSelected;
                xROINameList.ScrollIntoView(itemToBeSelected);
                // Focus moves to the list so that keyboard navigation continues from the new
                // selection.
                xROINameList.Focus();
            }
            _listBoxChangedInternally = false;

            // Runs after the flag is reset, and reads the selection just made to set the buttons
            // and direction-of-travel controls.
            updateControls();
        }

        /// <summary>
        /// Returns "prefix n" for the first n from Count + 1 to 2 × Count + 1 whose upper-cased
        /// form is not a key. That range holds Count + 1 candidates and only Count keys exist, so
        /// one is always free. For example, with 3 drawings, "ROI 4" through "ROI 7" are tried;
        /// with none, "ROI 1" is returned at once.
        /// </summary>
        private string makeUpSOIName(string prefix)
        {
            string soiName = "";
            for (int i = _sois.Count + 1; i < (_sois.Count + _sois.Count + 2); i++)
            {
                soiName = prefix + " " + i;
                if (_sois.Keys.Contains(soiName.ToUpper()) == false)
                    break;
            }
            return soiName;
        }

        /// <summary>
        /// Builds a base from the name, or from the prefix and the "Anonymous" text when the name
        /// is empty, then lets makeUpSOIName append a free number. For example, with 5 drawings, a
        /// duplicate ROI named "Door" becomes "Door (ROI " plus the upper-cased "Duplicate" text
        /// plus ") 6", or a higher number if that is taken.
        /// </summary>
        private string deduplicateSOIName(string prefix, string badName)
        {
            string newName = badName.Good();
            if(newName == "")
            {
                newName = prefix + " " + UIText.Get("Anonymous").ToUpper();
            }
            else
            {
                newName = newName + " (" + prefix + " " + UIText.Get("Duplicate").ToUpper() + ")";
            }
            newName = makeUpSOIName(newName);
            return newName;
        }

        /// <summary>
        /// Hides every drawing and its direction arrows, then redraws the complement. Callers make
        /// one drawing visible again afterwards, if any.
        /// </summary>
        private void collapseAllSOIs()
        {
            // collapse the rest
            foreach (SOIDraw soi in _sois.Values)
            {
                soi.ShowDotArrows = false;
                soi.Visibility = Visibility.Collapsed;
            }

            fillComplement();
        }

        /// <summary>
        /// Calculate the complement = all - ROIs. It is the "outside" area of the only ROI.
        /// ONLY the polygons that are ROIs are "additive" to the complement.  They may have children that are RODs
        /// </summary>
        private void fillComplement()
        {
            // Start by creating a rectangle that covers the whole drawing area.
            Geometry allArea = new RectangleGeometry(new Rect(0, 0, this.xROICanvas.Width, this.xROICanvas.Height));
            // A union of the rectangle with itself is the full area, held as a CombinedGeometry so
            // that the loop can keep wrapping it.
            CombinedGeometry complement = new CombinedGeometry(GeometryCombineMode.Union, allArea, allArea);

            foreach(SOIDraw soi in _sois.Values)
            {
                // only check against ROI Polygons
                if (soi is ROIPolygon)
                {
                    // Each ROI polygon is cut out of the running area; this covers OOI, entrance
                    // and exit polygons too, since all are ROIPolygon, while LOIs and child RODs,
                    // which are not keyed in _sois, are not cut out.
                    complement = new CombinedGeometry(GeometryCombineMode.Exclude, complement, soi.Geometry);
                }
            }

            this.xComplement.Data = complement;
        }

        /// <summary>
        /// Decides whether a drawing may be deleted now. It returns true for drawings never saved,
        /// or whose saved object no longer exists, and true when DataManager's rules for it are
        /// known and empty. It returns false when rules refer to it, after showing them to the
        /// user. It also returns false when the rules are stale: it then requests fresh ones and
        /// leaves the delete to on_dm_EventGetCameraRules, using the pending fields.
        /// </summary>
        private bool canWeDeleteSoi(SOIDraw soi)
        {
            // this is a draw (in form only) .  Has no backing yet.  OK to blow it away.
            if (soi.Soi == null || soi.Soi.ID == null)
            {
                return true;
            }

            // first, find the current uiSoi that corresponds to the one in the upper form
            ServerViqID withThisID = soi.Soi.ID;
            // The lookup uses the original camera, since only it reflects what DataManager holds;
            // the clone may differ.
            UISoi uiSoi = _dm.FindRoiForCamera(_camera, withThisID);
            if (uiSoi == null)
            {
                uiSoi = _dm.FindLoiForCamera(_camera, withThisID);
            }

            // something is really wrong.  We should always find the uiRoi for any SOI shown in this form.
            if (uiSoi == null)
            {
                _log.WriteError("SOI {0} came from camera {1} but now it cannot be found among its ROIS nor LOIs.", withThisID.ToString(), _camera.ID.ToStringShort());
                return true;
            }

            // Rules are looked up against DataManager's object, not the clone's.
            List<UIRule> listOfUnsavedRules = _dm.FindRulesForSoi(uiSoi);

            // null means data is out-of-date.  Get updated data.
            if (listOfUnsavedRules == null)
            {
                _uisoiToBeDeleted = uiSoi;
                _soiToBeDeleted = soi;

                // Disables Delete while the request is pending, so that a second delete cannot
                // overwrite the pending fields; cleanupAfterDeleteVerification enables it again.
                this.enable(xDelete, false);
                // Removing before adding keeps the handler attached at most once, however many
                // deletes are tried.
                _dm.EventGetCameraRules -= this.on_dm_EventGetCameraRules;
                _dm.EventGetCameraRules += this.on_dm_EventGetCameraRules;
                _dm.GetCameraRulesAsync(this, _camera);

                return false;
            }
            // have the updated data, and the soi has rules, so it cannot be deleted.
            else if (listOfUnsavedRules.Count > 0)
            {
                cannotDeleteSoiSinceItHasRules(soi, listOfUnsavedRules);
                return false;
            }
            // updated data and has no rules.  let it be deleted.
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Ends a delete attempt, whatever its outcome, by clearing the pending item and enabling
        /// Delete again.
        /// </summary>
        private void cleanupAfterDeleteVerification()
        {
            _uisoiToBeDeleted = null;
            _soiToBeDeleted = null;
            this.enable(xDelete, true);
        }

        /// <summary>
        /// Lists the blocking rules, one name per line between blank lines, inside the
        /// "ErrCannotDeleteSoi" text, with the item's name as the first format argument and the
        /// list as the second.
        /// </summary>
        private void cannotDeleteSoiSinceItHasRules(SOIDraw soi, List<UIRule> rules)
        {
            this.cleanupAfterDeleteVerification();
            string rulelist = "\r\n";
            foreach (UIRule rule in rules)
            {
                rulelist += "\r\n" + rule.Name;
            }
            rulelist += "\r\n\r\n";
            string message = string.Format(UIText.Get("ErrCannotDeleteSoi"), soi.Name, rulelist);
            CyvitixMessageBox.ShowErrorText(this, message);
        }

        /// <summary>
        /// Deletes only the drawing; the saved object is marked for deletion in onOK when no
        /// drawing claims its ID, and Cancel drops the delete. The list is rebuilt with nothing
        /// selected, and every drawing is collapsed.
        /// </summary>
        private void deleteSOI(SOIDraw soi)
        {
            // Clears the current ROI so that the ROD buttons and handlers no longer refer to the
            // removed polygon.
            if (soi == _currentROI)
            {
                _currentROI = null;
            }
            _sois.Remove(soi.Name.ToUpper());

            this.updateListBox("");
            xROINameList.SelectedIndex = -1;
            soi.Close();
            this.collapseAllSOIs();
            updateControls();
        }

        /// <summary>
        /// Shows one drawing with its direction arrows; callers collapse the others first. For an
        /// ROI it also shows the angle editor with the polygon's angle when direction of travel is
        /// enabled, and for an OOI the outline message and refresh button. A null drawing only
        /// hides those OOI controls.
        /// </summary>
        private void openSoiForEditing(SOIDraw soi)
        {
            xOoiDrawMessage.Visibility = Visibility.Hidden;
            xRefreshObjectGrid.Visibility = Visibility.Collapsed;
            if (soi != null)
            {
                if(soi is ROIPolygon)
                {
                    ROIPolygon roiPoly = soi as ROIPolygon;
                    if (roiPoly.IsDOTEnabled)
                    {
                        xDOTEditor.Visibility = Visibility.Visible;
                        xDOTEditor.Angle = roiPoly.DOTAngle;
                        xDotPrompt.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        xDOTEditor.Visibility = Visibility.Hidden;
                        xDotPrompt.Visibility = Visibility.Hidden;
                    }
                
                    // show the "To update the Outline" button for OOI objects.
                    if (roiPoly.IsOOI)
                    {
                        xOoiDrawMessage.Visibility = Visibility.Visible;
                        xRefreshObjectGrid.Visibility = Visibility.Visible;
                        xRefreshObject.Enable(!(soi.IsDirty));
                    }
                }
                soi.ShowDotArrows = true;
                soi.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Sets every button and panel from the list selection. With nothing selected, Rename,
        /// Delete and the direction-of-travel panel are off. A normal ROI gets the ROI direction
        /// panel and the ROD buttons. Entrances, exits and OOIs get neither. An LOI gets the LOI
        /// panel, with Reverse disabled while it is bidirectional. Camera is read unchecked, so
        /// this must run only after a camera is set.
        /// </summary>
        private void updateControls()
        {
            xNewOOI.Visibility = Visibility.Visible;
            // The OOI button is hidden for channel cameras.
            if(Camera.IsChannel)
            {
                xNewOOI.Visibility = Visibility.Collapsed;
            }

            xDirectionOfTravelGrid.Visibility = Visibility.Visible;
            xLoiDOTGrid.Visibility = Visibility.Hidden;
            xRoiDOTGrid.Visibility = Visibility.Hidden;
            
            // Both ROD buttons start disabled and are enabled only for a normal ROI below.
            enable(xNewROD, false);
            enable(xDeleteROD, false);

            SOIDraw soi = getSelectedSOI();

            if (soi == null)
            {
                this.xDirectionOfTravelGrid.Visibility = System.Windows.Visibility.Hidden;
                xSelectedSoiName.Text = "";
                enable(xRename, false);
                enable(xDelete, false);
            }
            else
            {
                xSelectedSoiName.Text = soi.Name;
                enable(xRename, true);
                enable(xDelete, true);

                if (soi is ROIPolygon)
                {
                    ROIPolygon currentROI = soi as ROIPolygon;
                    if (currentROI.RoiType != RegionType.Normal)
                    {
                        // don't show ENTRANCES and EXITS with DOT UX.
                        xDirectionOfTravelGrid.Visibility = Visibility.Hidden;

                        enable(xNewROD, false);
                        enable(xDeleteROD, false);
                    }
                    else
                    {
                        xRoiDOTGrid.Visibility = Visibility.Visible;
                        
                        enable(xNewROD, true);
                        // Delete ROD also needs a ROD picked on the canvas, which onRODSelected
                        // records.
                        enable(xDeleteROD, currentROI.HasRODs && _currentROD != null);
                        xEnableDOT.IsChecked = currentROI.IsDOTEnabled;
                        if (currentROI.IsDOTEnabled)
                        {
                            xDOTEditor.Visibility = Visibility.Visible;
                            xDOTEditor.Angle = currentROI.DOTAngle;
                            xDotPrompt.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            xDOTEditor.Visibility = Visibility.Hidden;
                            xDotPrompt.Visibility = Visibility.Hidden;
                        }
                    }
                }
                else
                {
                    // Anything in _sois that is not an ROIPolygon is expected to be an LOIDraw.
                    Logger.Assert(soi is LOIDraw);
                    xLoiDOTGrid.Visibility = Visibility.Visible;
                    if ((soi as LOIDraw).Bidirectional)
                    {
                        enable(xReverse, false);
                        xBidirectional.IsChecked = true;
                    }
                    else
                    {
                        enable(xReverse, true);
                        xBidirectional.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Enables or disables a control and sets its opacity to full or to OPACITY_DISABLED, so
        /// disabled controls look dimmed.
        /// </summary>
        private void enable(FrameworkElement element, bool indeed)
        {
            if (indeed == true)
            {
                element.IsEnabled = true;
                element.Opacity = 1.0;
            }
            else
            {
                element.IsEnabled = false;
                element.Opacity = OPACITY_DISABLED;
            }
        }

        /// <summary>
        /// Puts the name box into edit mode and locks everything else: the buttons, the canvas,
        /// list clicks, ROD and direction controls and OK. The selection therefore cannot change
        /// until closeRename runs.
        /// </summary>
        private void openRename()
        {
            this.xRenamePanel.Visibility = Visibility.Visible;
            this.xSelectedSoiName.IsReadOnly = false;
            this.xRename.Visibility = Visibility.Collapsed;
            this.xRenameOK.Visibility = Visibility.Visible;

            enable(this.xButtonsGrid, false);
            this.xROICanvas.IsEnabled = false;
            this.xROINameList.IsHitTestVisible = false;
            enable(this.xNewROD, false);
            enable(this.xDeleteROD, false);
            enable(this.xLoiDOTGrid, false);
            enable(this.xRoiDOTGrid, false);
            enable(this.xOKButton, false);

            this.xSelectedSoiName.SelectionStart = 0;
            this.xSelectedSoiName.Focus();
        }

        /// <summary>
        /// Undoes openRename. The ROD buttons are restored from the current ROI and ROD. OK is
        /// enabled only if the OOI size warning is not showing, so a wrongly sized OOI still blocks
        /// OK.
        /// </summary>
        private void closeRename()
        {
            this.xSelectedSoiName.IsReadOnly = true;
            this.xRenameOK.Visibility = Visibility.Collapsed;
            this.xRename.Visibility = Visibility.Visible;

            enable(this.xButtonsGrid, true);
            this.xROICanvas.IsEnabled = true;
            this.xROINameList.IsHitTestVisible = true;
            this.xROINameList.Focus();
            enable(this.xNewROD, _currentROI != null);
            enable(this.xDeleteROD, _currentROI != null && _currentROI.HasRODs && _currentROD != null);
            enable(this.xLoiDOTGrid, true);
            enable(this.xRoiDOTGrid, true);
            enable(this.xOKButton, xOoiSizeMessage.Visibility == Visibility.Visible ? false : true);
            this.xRenamePanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Applies the typed name to the selected drawing and re-keys it in _sois. It returns false
        /// only when another drawing already has that name regardless of case. An empty name, or a
        /// change of case only, is accepted without changing anything.
        /// </summary>
        private bool tryAcceptRename()
        {
            bool success = true;
            SOIDraw soi = getSelectedSOI();

            if (soi != null)
            {
                string prevName = soi.Name;
                if (prevName != null && prevName != "")
                {
                    string newName = this.xSelectedSoiName.Text;
                    if (newName != "" && newName.ToUpper() != prevName.ToUpper())
                    {
                        if (_sois.ContainsKey(newName.ToUpper()))
                        {
                            CyvitixMessageBox.ShowError(this, "ErrROIDuplicateName");
                            success = false;
                        }
                        else
                        {
                            // Removing and re-adding is needed because the key must stay the
                            // upper-cased name.
                            _sois.Remove(prevName.ToUpper());
                            soi.Name = newName;
                            _sois.Add(newName.ToUpper(), soi);
                            // Rebuilding the list with the new name keeps the renamed drawing
                            // selected.
                            updateListBox(newName);
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Animates one double property of target over duration milliseconds. The target's name is
        /// registered on the container only for the time it takes to start the storyboard.
        /// </summary>
        private void animate(FrameworkElement target, FrameworkElement container,
                             object property, double fromValue, double toValue, double duration)
        {
            container.RegisterName(target.Name, target);

            DoubleAnimation anim = new DoubleAnimation();
            anim.From = fromValue;
            anim.To = toValue;
            anim.Duration = new Duration(TimeSpan.FromMilliseconds(duration));

            Storyboard.SetTargetName(anim, target.Name);
            Storyboard.SetTargetProperty(anim, new PropertyPath(property));

            Storyboard sb = new Storyboard();
            sb.Children.Add(anim);

            sb.Begin(target);

            //-------
            // now that we're done clean up
            //-------
            container.UnregisterName(target.Name);
        }

        #region methods related to ROIPolygons' "outline" feature
        /// <summary>
        /// True if any OOI polygon in _sois reports a wrong size; the OOI size handler uses it to
        /// keep OK disabled until every OOI is fixed.
        /// </summary>
        private bool isAnyOoiWrongsized()
        {
            foreach (SOIDraw rp in _sois.Values)
            {
                if ((rp is ROIPolygon) && ((rp as ROIPolygon).IsOOI) && ((rp as ROIPolygon).IsOOIWrongsized()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Names of OOI polygons with unsaved outline edits, in key order; onOK asks the user to
        /// confirm these before committing.
        /// </summary>
        private List<string> getNamesOfDirtyOOIs()
        {
            List<string> list = new List<string>();
            foreach (SOIDraw rp in _sois.Values)
            {
                if ((rp is ROIPolygon) && ((rp as ROIPolygon).IsOOI) && rp.IsDirty)
                    list.Add(rp.Name);
            }
            return list;
        }

        /// <returns>true = we DO accept the changes those dirty ROIs (this dialog will close); false = we don't accept changes (this dialog stays open).</returns>
        private bool isUserHappyWithOOIs(List<string> namesOfDirtyOOIs)
        {
            // No changed OOIs needs no confirmation.
            if (namesOfDirtyOOIs == null || namesOfDirtyOOIs.Count < 1)
                return true;

            string list = "";
            foreach(string name in namesOfDirtyOOIs)
            {
                // Each name goes on its own indented line, and the list fills the placeholder in
                // the "YouEditedOOIQuestion" text.
                list = list + "\r\n  " + name;
            }

            string question = UIText.Get("YouEditedOOIQuestion");
            question = string.Format(question, list);

            MessageBoxResult result = CyvitixMessageBox.ShowQuestionText(this, question);
            if (result == MessageBoxResult.Yes)
            {
                return true;
            }
            return false;
        }
        #endregion

#region detailed dumps of camera, uiroi and uiloi
        /// <summary>
        /// Writes the camera's name and ID, then every ROI and LOI, to the info log; it is used on
        /// the original before cloning and on the clone before committing.
        /// </summary>
        private void logCamera(UICamera camera)
        {
            if (camera != null)
            {
                _log.WriteInfo("CAMERA Name: {0}  ID: {1}", camera.Name.Good(), camera.ID.Good());
                if (camera.Rois != null)
                {
                    foreach (UIRoi uiroi in camera.Rois)
                    {
                        logUIRoi(uiroi);
                    }
                }
                if (camera.Lois != null)
                {
                    foreach (UILoi uiloi in camera.Lois)
                    {
                        logUILoi(uiloi);
                    }
                }
            }
        }

        /// <summary>
        /// Logs an ROI's name, ID and OOI flag, its points as "x,y" pairs separated by spaces, and
        /// whether it is marked for deletion.
        /// </summary>
        private void logUIRoi(UIRoi uiroi)
        {
            if (uiroi != null)
            {
                _log.WriteInfo("  ROI Name: {0}  ID: {1}  IsOOI: {2}", uiroi.Name.Good(), uiroi.ID.Good(), uiroi.IsOOI);

                string polystr = "";
                if (uiroi.Polygon != null)
                {
                    foreach (Point point in uiroi.Polygon)
                        polystr = polystr + "  " + point.X.ToString() + "," + point.Y.ToString();
                }
                _log.WriteInfo("    Points: {0}", polystr);

                if (uiroi.MarkForDeletion)
                {
                    _log.WriteInfo("    Marked For Deletion");
                }
            }
        }

        /// <summary>
        /// Logs an LOI's two end points, whether it is directional, and whether it is marked for
        /// deletion.
        /// </summary>
        private void logUILoi(UILoi uiloi)
        {
            if (uiloi != null)
            {
                _log.WriteInfo("  LOI Name: {0}  ID: {1}", uiloi.Name.Good(), uiloi.ID.Good());

                string polystr = "  " + uiloi.Point1.X.ToString() + "," + uiloi.Point1.Y.ToString()
                                  + "  " + uiloi.Point2.X.ToString() + "," + uiloi.Point2.Y.ToString();
                _log.WriteInfo("    Points: {0}", polystr);
                _log.WriteInfo("    Directional: {0}", uiloi.IsDirectional);
                if (uiloi.MarkForDeletion)
                {
                    _log.WriteInfo("    Marked For Deletion");
                }
            }
        }
#endregion

        /// <summary>
        /// Replaces the ROIs of the cloned camera with a single difficult ROI (with one ROD),
        /// should we need to reproduce that difficult case.
        /// </summary>
        private void testDifficultROI()
        {
            // Coordinates are in camera pixels, and ConvertToRaw runs after both the polygon and
            // the ROD are set.
            UIRoi roi = new UIRoi();
            roi.CameraID = _clonedCamera.ID;
            roi.Name = "DIFFICULT-ROI";
            roi.RoiType = 0;

            roi.Polygon = new List<Point>();
            roi.Polygon.Add(new Point(252, 287));
            roi.Polygon.Add(new Point(702, 188));
            roi.Polygon.Add(new Point(700, 477));
            roi.Polygon.Add(new Point(0, 480));
            roi.Polygon.Add(new Point(3, 288));

            List<Point> list = new List<Point>();
            list.Add(new Point(358, 265));
            list.Add(new Point(628, 207));
            list.Add(new Point(702, 284));
            list.Add(new Point(699, 475));
            list.Add(new Point(491, 475));
            List<List<Point>> rods = new List<List<Point>>();
            rods.Add(list);
            roi.Rods = rods;

            roi.ConvertToRaw();
            roi.DirectionOfTravelEnabled = false;
            roi.DirectionOfTravelAngle = 0;

            // All other ROIs on the clone are dropped; in this mode onOK commits only this one ROI
            // plus any new drawings.
            _clonedCamera.Rois.Clear();
            _clonedCamera.Rois.Add(roi);

        }

        #region Event handlers for the GUI controls in the main window.

        /// <summary>
        /// Hides the other drawings, then adds a visible, empty ROI polygon named "ROI n" with the
        /// first free n, makes it current and selects it. Since it has no saved object, onOK sends
        /// it as a new ROI.
        /// </summary>
        private void xNewROI_Click(object sender, RoutedEventArgs e)
        {
            this.collapseAllSOIs();

            ROIPolygon roiPoly = new ROIPolygon(_cameraResolution, this.xROICanvas, null, Visibility.Visible,
                                                 this.xComplement, false);
            roiPoly.Name = makeUpSOIName("ROI");
            _sois.Add(roiPoly.Name.ToUpper(), roiPoly);
            roiPoly.OnSelected += this.soi_OnSelected;
            roiPoly.OnClickInside += this.onClickInsideROI;
            _currentROI = roiPoly;
            this.updateListBox(roiPoly.Name);
        }

        private void xNewLOI_Click(object sender, RoutedEventArgs e)
        {
            this.collapseAllSOIs();

            // New LOIs get only the selection handler, since they have no inside to click and no
            // children.
            LOIDraw loiDraw = new LOIDraw(_cameraResolution, this.xROICanvas, Visibility.Visible);
            loiDraw.Name = makeUpSOIName("IQBeam");
            _sois.Add(loiDraw.Name.ToUpper(), loiDraw);
            loiDraw.OnSelected += this.soi_OnSelected;
            this.updateListBox(loiDraw.Name);
        }
        
        /// <summary>
        /// Adds a new OOI polygon unless MAX_OOI already exist. At the limit, nothing is selected
        /// and a warning shows the limit. For example, with 4 OOIs loaded, the count reaches 4,
        /// which is not below MAX_OOI, so the warning appears.
        /// </summary>
        private void xNewOOI_Click(object sender, RoutedEventArgs e)
        {
            this.collapseAllSOIs();

            int countOOI = 0;
            foreach (SOIDraw rp in _sois.Values)
            {
                if ((rp is ROIPolygon) && ((rp as ROIPolygon).IsOOI))
                    countOOI++;
            }

            if (countOOI < MAX_OOI)
            {
                ROIPolygon roiPoly = new ROIPolygon(_cameraResolution, this.xROICanvas, null, Visibility.Visible,
                                                 this.xComplement, false);
                roiPoly.Name = makeUpSOIName("OOI");
                // The region type set here is what updateControls, fillComplement's callers and
                // the OOI checks read.
                roiPoly.RoiType = RegionType.ObjectsOfInterest;
                _sois.Add(roiPoly.Name.ToUpper(), roiPoly);
                roiPoly.OnSelected += this.soi_OnSelected;
                roiPoly.OnClickInside += this.onClickInsideROI;
                roiPoly.EventOoiWasWrongsized += this.on_EventOoiWasWrongsized;
                _currentROI = roiPoly;
                this.updateListBox(roiPoly.Name);
            }
            else
            {
                _currentROI = null;
                this.updateListBox("");
                CyvitixMessageBox.ShowWarningText(null, string.Format(UIText.Get("MaxOOIsReached"), MAX_OOI));
            }
        }

        /// <summary>
        /// Same as xNewROI_Click but typed as an entrance and named "ENTRANCE n"; updateControls
        /// therefore hides the direction and ROD controls for it.
        /// </summary>
        private void xNewEntrance_Click(object sender, RoutedEventArgs e)
        {
            this.collapseAllSOIs();

            ROIPolygon roiPoly = new ROIPolygon(_cameraResolution, this.xROICanvas, null, Visibility.Visible,
                                                 this.xComplement, false);
            roiPoly.Name = makeUpSOIName("ENTRANCE");
            roiPoly.RoiType = RegionType.Entrance;
            _sois.Add(roiPoly.Name.ToUpper(), roiPoly);
            roiPoly.OnSelected += this.soi_OnSelected;
            roiPoly.OnClickInside += this.onClickInsideROI;
            _currentROI = roiPoly;
            this.updateListBox(roiPoly.Name);
        }

        /// <summary>
        /// Same as xNewEntrance_Click, with the exit type and "EXIT n" names.
        /// </summary>
        private void xNewExit_Click(object sender, RoutedEventArgs e)
        {
            this.collapseAllSOIs();

            ROIPolygon roiPoly = new ROIPolygon(_cameraResolution, this.xROICanvas, null, Visibility.Visible,
                                                 this.xComplement, false);
            roiPoly.Name = makeUpSOIName("EXIT");
            roiPoly.RoiType = RegionType.Exit;
            _sois.Add(roiPoly.Name.ToUpper(), roiPoly);
            roiPoly.OnSelected += this.soi_OnSelected;
            roiPoly.OnClickInside += this.onClickInsideROI;
            _currentROI = roiPoly;
            this.updateListBox(roiPoly.Name);
        }

        /// <summary>
        /// Receives one OOI's size check. A wrongly sized OOI shows the warning and disables OK. A
        /// correctly sized one clears both only if no other OOI is wrongly sized, so OK stays
        /// disabled until all are fixed.
        /// </summary>
        private void on_EventOoiWasWrongsized(bool indeed)
        {
            if (indeed)
            {
                xOoiSizeMessage.Visibility = Visibility.Visible;
                enable(xOKButton, false);
            }
            else if(isAnyOoiWrongsized())
            {
                xOoiSizeMessage.Visibility = Visibility.Visible;
                enable(xOKButton, false);
            }
            else
            {
                xOoiSizeMessage.Visibility = Visibility.Hidden;
                enable(xOKButton, true);
            }
        }

        /// <summary>
        /// An OOI with unsaved outline changes cannot be refreshed from the server, so the refresh
        /// button is disabled until the dialog is reopened.
        /// </summary>
        private void on_EventOoiGotDirty()
        {
            xRefreshObject.Enable(false);
        }

        // this comes from SOI when the SOI is clicked on.
        private void soi_OnSelected(SOIDraw selectedSOIDraw)
        {
            xOoiDrawMessage.Visibility = Visibility.Hidden;
            xRefreshObjectGrid.Visibility = Visibility.Collapsed;

            // getting a SOI can come from 3 places:
            // (1) below, when user selects ROI name, 
            // (2) on the drawing surface, when user clicks on a SOI, 
            // (3) on the ROINameList_selectionChanged action.
            ListBoxItem item = findInListBox(selectedSOIDraw.Name);
            if (item != null)
            {
                // show the "To update the Outline" button for OOI objects.
                if ((selectedSOIDraw is ROIPolygon) && ((selectedSOIDraw as ROIPolygon).IsOOI))
                {
                    xOoiDrawMessage.Visibility = Visibility.Visible;
                    xRefreshObjectGrid.Visibility = Visibility.Visible;
                    xRefreshObject.Enable(!(selectedSOIDraw.IsDirty));
                }

                this.xROINameList.SelectedItem = item;
                this.xROINameList.Focus();
            }

            _currentROI = getSelectedROI();
            // A newly selected drawing starts with no ROD picked, so Delete ROD is disabled.
            _currentROD = null;
            if (_currentROI != null)
            {
                Logger.Assert(_currentROI.IsROI);
                _currentROI.CollapseChildren();
            }

            updateControls();
        }

        // this comes from SOI when the SOI is clicked on.
        private void onRODSelected(SOIDraw selectedRODPolygon)
        {
            if(selectedRODPolygon is ROIPolygon)
            {
                // collapse all the ROD's - we'll uncollapse the one the user wants immediately.
                _currentROI.CollapseChildren();
                _currentROD = selectedRODPolygon as ROIPolygon;
                _currentROD.Visibility = Visibility.Visible;
                updateControls();
            }
        }

        /// <summary>
        /// A click inside the ROI itself, away from a child, drops the picked ROD and hides it.
        /// </summary>
        private void onClickInsideROI(ROIPolygon roi)
        {
            if (_currentROD != null)
            {
                _currentROD.Visibility = Visibility.Collapsed;
                _currentROD = null;
                updateControls();
            }
        }

        /// <summary>
        /// Finishes a delete that waited on fresh rules. Events for other callers are ignored. On
        /// success, the pending item is deleted if no rules refer to it, or the rules are shown. On
        /// failure, an error is shown and the item is kept. Both paths end the attempt.
        /// </summary>
        private void on_dm_EventGetCameraRules(List<UIRule> cameraRules, UICamera camera, AsynchTransactionData token, CyvitixError error)
        {
            if (token.IsCaller(this))
            {
                // look only for MY request made in canWeDeleteSoi() above.  This is an async request, so other parties may be using this API.
                _dm.EventGetCameraRules -= this.on_dm_EventGetCameraRules;

                // an request to the server failed.
                if (error != null)
                {
                    string message = UIText.Get("OperationFailed");
                    // A bad API version is reported as too old only for cameras outside the 23 or
                    // 33 versions; an incompatible API gets its own reason, and all other failures
                    // get the general server error text.
                    if ((camera.FailureCode == (int) CameraGetFailureCode.FAIL_BAD_API_VERSION && 
                         camera.IsVersion23or33 == false) ||
                        (camera.FailureCode == (int) CameraGetFailureCode.FAIL_INCOMPATIBLE_API))
                    {
                        string reason = UIText.Get("SrvErrCameraApiVersionTooOld");
                        if (camera.FailureCode == (int) CameraGetFailureCode.FAIL_INCOMPATIBLE_API)
                            reason = UIText.Get("SrvErrIncompatibleVersion");

                        message = message + "\r\n" + reason;
                    }
                    else
                    {
                        message = UIText.Get("SrvErrException");
                    }
                    CyvitixMessageBox.ShowErrorText(message);
                    _log.WriteError("EditROI.on_dm_EventGetCameraRules for camera {0} failed: {1}", camera.ID.ToStringShort(), error.FullErrorDescription);
                }
                // the rules are up to date now; check again whether the soi may be deleted.
                else
                {
                    if (_uisoiToBeDeleted != null)
                    {
                        List<UIRule> listOfUnsavedRules = _dm.FindRulesForSoi(_uisoiToBeDeleted);
                        // A null list is treated like an empty one here, so the delete goes ahead.
                        if (listOfUnsavedRules != null && listOfUnsavedRules.Count > 0)
                        {
                            cannotDeleteSoiSinceItHasRules(_soiToBeDeleted, listOfUnsavedRules);
                        }
                        else
                        {
                            deleteSOI(_soiToBeDeleted);
                        }
                    }
                }

                // done attempting delete curerntly displayed SOI.
                cleanupAfterDeleteVerification();
            }
        }

        /// <summary>
        /// For a user selection, only the chosen drawing is shown; for a selection set by
        /// updateListBox, the drawings are left as they are. In both cases the current ROI and the
        /// controls follow the new selection.
        /// </summary>
        private void xROINameList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_listBoxChangedInternally)
            {
                this.collapseAllSOIs();

                SOIDraw soi = getSelectedSOI();
                openSoiForEditing(soi);
            }

            // Null for an LOI or an empty selection, which turns the ROD buttons off in
            // updateControls.
            _currentROI = getSelectedROI();
            if (_currentROI != null)
            {
                Logger.Assert(_currentROI.IsROI);
            }
            updateControls();
        }

        /// <summary>
        /// Fetches a new frame for the background; the drawings are unchanged.
        /// </summary>
        private void xRefreshImage_Click(object sender, RoutedEventArgs e)
        {
            xCamera.Player.RefreshLiveThumbnail();
        }

        private void xRename_Click(object sender, RoutedEventArgs e)
        {
            SOIDraw soi = getSelectedSOI();
            if (soi != null)
            {
                openRename();
            }
        }

        /// <summary>
        /// The rename box stays open while the name is rejected, so the user can correct it.
        /// </summary>
        private void onRenameOK(object sender, RoutedEventArgs e)
        {
            if (tryAcceptRename())
                closeRename();
        }

        /// <summary>
        /// Clicking the empty background clears the selection and hides every drawing.
        /// </summary>
        private void xROIBackgroundRectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.xROINameList.SelectedIndex = -1;
            collapseAllSOIs();

            updateControls();
        }

        private void xDelete_Click(object sender, RoutedEventArgs e)
        {
            SOIDraw soi = getSelectedSOI();

            if (soi != null)
            {
                // When the rules are stale, canWeDeleteSoi returns false and the delete happens
                // later in on_dm_EventGetCameraRules, if at all.
                if (this.canWeDeleteSoi(soi))
                {
                    deleteSOI(soi);
                }
            }
        }

        /// <summary>
        /// Adds a child polygon to the selected ROI and makes it the picked ROD; AddChild may
        /// return null, in which case no ROD is picked. The ROI's combined child geometry is then
        /// rebuilt to include the new child.
        /// </summary>
        private void xNewROD_Click(object sender, RoutedEventArgs e)
        {
            ROIPolygon roi = getSelectedSOI() as ROIPolygon;
            _currentROD = null;
            if (roi != null)
            {
                // The selection handler attached here is onRODSelected, so clicks on the child
                // select it as a ROD instead of changing the list selection.
                ROIPolygon rodPoly = roi.AddChild();
                if (rodPoly != null)
                {
                    rodPoly.OnSelected += this.onRODSelected;
                    _currentROD = rodPoly;
                    Logger.Assert(_currentROI != null);
                    _currentROI.UpdateCombinedChildrenGeometry();
                }
            }
            updateControls();
        }

        /// <summary>
        /// Removes the picked ROD from the current ROI and rebuilds the combined child geometry;
        /// nothing happens when no ROD is picked.
        /// </summary>
        private void xDeleteROD_Click(object sender, RoutedEventArgs e)
        {
            if (_currentROD != null)
            {
                _currentROI.DeleteChild(_currentROD);
                _currentROD = null;
                Logger.Assert(_currentROI != null);
                _currentROI.UpdateCombinedChildrenGeometry();
                updateControls();
            }
        }

        /// <summary>
        /// Reverses the selected LOI's direction; the button is disabled while the LOI is
        /// bidirectional.
        /// </summary>
        private void xReverse_Click(object sender, RoutedEventArgs e)
        {
            LOIDraw loi = getSelectedSOI() as LOIDraw;
            if (loi != null)
            {
                loi.Flip();
            }
        }

        /// <summary>
        /// A bidirectional LOI has no single direction to reverse, so Reverse is disabled until the
        /// box is cleared.
        /// </summary>
        private void xBidirectional_Checked(object sender, RoutedEventArgs e)
        {
            LOIDraw loi = getSelectedSOI() as LOIDraw;
            if (loi != null)
            {
                loi.Bidirectional = true;
                enable(xReverse, false);
            }
        }

        private void xBidirectional_Unchecked(object sender, RoutedEventArgs e)
        {
            LOIDraw loi = getSelectedSOI() as LOIDraw;
            if (loi != null)
            {
                loi.Bidirectional = false;
                enable(xReverse, true);
            }
        }
        
        /// <summary>
        /// Copies the check box to the selected ROI, redraws the polygon with its arrows, then lets
        /// updateControls show or hide the angle editor.
        /// </summary>
        private void OnEnableDOTChanged(object sender, RoutedEventArgs e)
        {
            ROIPolygon roi = getSelectedROI();
            Logger.Assert(roi != null && _currentROI != null);
            if (roi != null)
            {
                // IsChecked is a nullable bool, so an indeterminate state counts as off.
                roi.IsDOTEnabled = xEnableDOT.IsChecked ==true;
        
                // force redraw of polygon since we aren't sure what adding/removing DOT is doing to the geometry
                roi.Visibility = roi.Visibility;
                roi.ShowDotArrows = true;
            }

            updateControls();
        }

        /// <summary>
        /// Raised by the angle editor; the angle is stored on the selected ROI and reaches the
        /// server only when OK commits.
        /// </summary>
        private void onDOTAngleChanged()
        {
            ROIPolygon roi = getSelectedROI();
            if (roi != null)
            {
                roi.DOTAngle = xDOTEditor.Angle;
            }
        }

        /// <summary>
        /// Closing without committing discards every edit, since only the clone and the drawings
        /// were changed.
        /// </summary>
        private void onCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Writes all drawings back into the clone and commits it. The steps: finish an open
        /// rename, confirm changed OOIs, split drawings into those with a saved ID and new ones,
        /// update or mark for deletion the clone's ROIs and LOIs, add the new ones, then commit. A
        /// rejected rename or a "No" to the OOI question keeps the dialog open; otherwise it closes
        /// even when the commit reports errors.
        /// </summary>
        private void onOK(object sender, RoutedEventArgs e)
        {
            // if Rename textbox is open, see if we can accept it now.
            if(this.xRenameOK.Visibility == Visibility.Visible)
            {
                if (tryAcceptRename() == false)
                    return;
            }

            // Maps each saved ID to its first drawing; a drawing with no saved object, or with an
            // ID already mapped, is treated as new and saved as a new object.
            Dictionary<ServerViqID, SOIDraw> itemOld = new Dictionary<ServerViqID, SOIDraw>();
            List<SOIDraw> itemNew = new List<SOIDraw>();
            if (_clonedCamera != null)
            {
                // first, check if the user edits the OOI, he/she must agree to all the changes. 
                List<string> namesOfDirtyOOIs = this.getNamesOfDirtyOOIs();
                if(namesOfDirtyOOIs.Count > 0 && this.isUserHappyWithOOIs(namesOfDirtyOOIs)== false)
                    return;

                //add all items in the graphic list which are already in the UICamera
                foreach (SOIDraw item in _sois.Values)
                {
                    if (item.Soi != null && item.Soi.ID != null && !itemOld.ContainsKey(item.Soi.ID))
                    {
                        itemOld.Add(item.Soi.ID, item);
                    }
                    else
                    {
                        itemNew.Add(item);
                    }
                }

                #region deal with existing roi
                if (_clonedCamera.Rois != null)
                {
                    // Guards against the same ID appearing twice on the clone: only the first
                    // entry is filled from the drawing, and the next one falls through to the
                    // deletion branch.
                    Dictionary<ServerViqID, bool> dealtWithRoi = new Dictionary<ServerViqID, bool>();
                    for (int i_Roi = 0; i_Roi < _clonedCamera.Rois.Count; i_Roi++)
                    {
                        UIRoi uiRoi = _clonedCamera.Rois[i_Roi];
                        // make sure that copy with both IDs 
                        // (edited from within fusion listbox) and
                        // (new id from the server, when there is a roi on the canvas)
                        uiRoi.CameraID = _clonedCamera.ID;

                        // if editing earlier, then don't change the earlier ID
                        if (itemOld.ContainsKey(uiRoi.ID) && !dealtWithRoi.ContainsKey(uiRoi.ID))
                        {
                            ROIPolygon poly = itemOld[uiRoi.ID] as ROIPolygon;
                            if (poly != null)
                            {
                                // Overwrites the clone's ROI in place with the drawing's shape,
                                // name, type, direction and RODs, keeping its ID.
                                poly.FillUIRoi(uiRoi);
                            }
                            dealtWithRoi.Add(uiRoi.ID, true);
                        }
                        else if (_testDifficultROI || (uiRoi.IsCameraFullFieldOfView == false))
                        {
                            // Any drawable region on the cloned camera whose ID no drawing claims
                            // is marked for deletion, and so is a repeat of an ID already filled.
                            // Full field-of-view regions are never drawn, so they are kept. This
                            // is how deletions made in the dialog reach the commit.
                            uiRoi.MarkForDeletion = true;
                        }
                    }
                }
                #endregion

                #region deal with existing loi
                if (_clonedCamera.Lois != null)
                {
                    Dictionary<ServerViqID, bool> dealtWithLoi = new Dictionary<ServerViqID, bool>();
                    for (int i_Loi = 0; i_Loi < _clonedCamera.Lois.Count; i_Loi++)
                    {
                        UILoi uiLoi = _clonedCamera.Lois[i_Loi];

                        if (itemOld.ContainsKey(uiLoi.ID) && !dealtWithLoi.ContainsKey(uiLoi.ID))
                        {
                            LOIDraw loiDraw = itemOld[uiLoi.ID] as LOIDraw;
                            if (loiDraw != null)
                            {
                                loiDraw.FillUILoi(uiLoi);
                            }
                            dealtWithLoi.Add(uiLoi.ID, true);
                        }
                        else
                        {
                            // Unlike ROIs, no LOI is exempt: every LOI on the clone that no
                            // drawing claims is marked for deletion.
                            uiLoi.MarkForDeletion = true;
                        }
                    }
                }
                #endregion

                #region deal with new SOIs, those without an id
                foreach (SOIDraw item in itemNew)
                {
                    if (item is ROIPolygon)
                    {
                        // New ROIs are given the clone's camera ID and are appended after the loop
                        // above, so they are never marked for deletion.
                        UIRoi uiRoiNew = (item as ROIPolygon).CreateUIRoi(_clonedCamera.ID);
                        if (uiRoiNew != null)
                        {
                            Logger.Assert(_camera != _clonedCamera);
                            _clonedCamera.Rois.Add(uiRoiNew);
                        }
                    }
                    else if (item is LOIDraw)
                    {
                        UILoi uiLoiNew = (item as LOIDraw).CreateUILoi();
                        if (uiLoiNew != null)
                        {
                            _clonedCamera.Lois.Add(uiLoiNew);
                        }
                    }
                }
                #endregion

                _log.WriteInfo("B4 sending cloned camera to Data Manager");
                this.logCamera(_clonedCamera);

                try
                {
                    // onOK just commits the changes of all the SOIs to the DataManager.  
                    // It does not atomically save the Rules as well.
                    Progress.Start();
                    // A null result means the commit succeeded; otherwise every error is logged
                    // and shown, one message box each.
                    List<CyvitixError> errors = _dm.CommitSoiChanged(_clonedCamera);
                    if (errors != null)
                    {
                        Progress.Stop();
                        foreach (CyvitixError error in errors)
                        {
                            error.LogError();
                            Utilities.CyvitixMessageBox.Show(this, error, false);
                        }
                    }
                    else
                    {
                        Progress.Finish();
                    }
                }
                catch (Exception exception)
                {
                    Progress.Stop();
                    Utilities.CyvitixMessageBox.ShowErrorText(this, exception.Message);
                }
            }
            this.Close();
        }

        /// <summary>
        /// A name of only white space cannot be accepted, so Rename OK stays disabled for it.
        /// </summary>
        private void on_xSelectedSoiName_TextChanged(object sender, TextChangedEventArgs e)
        {
            xRenameOK.IsEnabled = (xSelectedSoiName.Text.Trim() == string.Empty) ? false : true;
        }
#endregion

        /// <summary>
        /// Asks the server to reset the selected OOI's outline. Only an OOI that has been saved,
        /// and so has an ID, can be reset. Any other case, and a failed call, shows
        /// "ErrFailedToRefreshOOI".
        /// </summary>
        private void on_xRefreshObject_Click(object sender, RoutedEventArgs e)
        {
            ROIPolygon roiPoly = getSelectedROI();
            if (roiPoly != null && roiPoly.IsOOI)
            {
                UIRoi uiroi = roiPoly.Soi as UIRoi;
                if (uiroi != null && uiroi.ID != null)
                {
                    bool success = WebServiceWrapper.GetInstance().ResetOOI(uiroi.ID);
                    if (success)
                    {
                        _log.WriteAction("Refresh Object of Interest: {0}", roiPoly.Name);
                        return;
                    }
                }
            }
            CyvitixMessageBox.ShowError("ErrFailedToRefreshOOI");
        }

        /// <summary>
        /// Runs for OK, Cancel and the window's close button alike: it closes the video control,
        /// detaches the rules handler so that a late reply cannot reach a closed window, and
        /// resumes live video paused in the constructor.
        /// </summary>
        private void on_Closing(object sender, CancelEventArgs e)
        {
            // Stop the clock !!!
            xCamera.Close();

            // clean up
            _dm.EventGetCameraRules -= this.on_dm_EventGetCameraRules;

            #region allow live video to come back
            EventBroadcaster.FireEventPauseLiveVideo(false);
            #endregion
        }
    }
}
