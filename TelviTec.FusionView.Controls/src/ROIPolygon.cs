/*
 * Draws and edits a polygonal region on a WPF canvas. Vertices are kept in drawing coordinates and
 * converted to and from camera coordinates when loading from or filling a UIRoi. A top-level
 * region may own child regions (rods) that must fit inside it; a dirty flag travels up to the
 * parent, and a cleared flag travels down to the children. The Visibility setter switches between
 * a passive outline (Collapsed), an editable look with corners, edge handles and dashes (Visible),
 * and Hidden. Mouse handlers start drags on a corner, an edge, an edge handle or the whole shape;
 * isGeometryAcceptable checks each step, and once the drag call returns renderAll simplifies,
 * clips and redraws.
 */
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using System;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// A region with no parent is a top-level ROI; one with a parent is a child whose default
    /// placement and bounding geometry come from that parent.
    /// </summary>
    public class ROIPolygon : SOIDraw
    {
        // drag
        ROIGeometry.Segment _dragSegmentA;
        /// <summary>
        /// Together with _dragSegmentA and _dragSegmentB, this is a snapshot taken when an edge
        /// drag starts: the edge before the dragged one, the dragged edge itself and the edge after
        /// it. onParallelDrag projects the pointer using these fixed segments, so every step is
        /// computed from the shape as it was at press time.
        /// </summary>
        ROIGeometry.Segment _dragSegmentParallel;
        ROIGeometry.Segment _dragSegmentB;

        /// <summary>
        /// One midpoint handle per edge. Handle i carries Tag i and sits on the edge from point i
        /// to point i+1, which onHandleMouseMove relies on when inserting a vertex.
        /// </summary>
        List<System.Windows.Shapes.Path> _handles = new List<System.Windows.Shapes.Path>();

        // roi's rod
        List<ROIPolygon> _children = new List<ROIPolygon>();
        /// <summary>
        /// Null for a top-level region. IsROI, the stroke colours in the Visibility setter, dirty
        /// propagation and getBoundingGeometry all branch on it.
        /// </summary>
        ROIPolygon _parent;

        // constructor
        public ROIPolygon(System.Windows.Size cameraResolution)
        {
            // Only stores the resolution; the rod loop in the UIRoi constructor then calls
            // initEnvironment, fills _points and calls initPath on the new instance itself.
            _cameraResolution = cameraResolution;
        }

        /// <summary>
        /// Creates a region with default points: a centred mask when rectangular, a margin
        /// rectangle when top-level, otherwise a rectangle placed inside parent.
        /// </summary>
        public ROIPolygon(System.Windows.Size cameraResolution, System.Windows.Controls.Canvas drawingArea, ROIPolygon parent, System.Windows.Visibility visibility, System.Windows.Shapes.Path complement, bool isRectangular = false)
        {
            // Must be set before initDefaultPoints, which chooses the mask shape from it.
            IsRectangular = isRectangular;
            _cameraResolution = cameraResolution;
            initEnvironment(drawingArea, parent, complement);
            // When no rectangle fits inside the parent, no path is created; the error message has
            // already been shown by then.
            if (initDefaultPoints(parent))
            {
                initPath(visibility);
            }
            // Set after initEnvironment has stored the parent, so for a child the IsDirty setter
            // also marks the parent dirty.
            IsDirty = true;
        }
        // ctor with args
        public ROIPolygon(UIRoi uiroi, System.Windows.Size cameraResolution, System.Windows.Controls.Canvas drawingArea, ROIPolygon parent, System.Windows.Visibility visibility, System.Windows.Shapes.Path complement, SOIDraw.OnSelectedHandler rodHandler, bool isRectangular = false)
        {
            IsRectangular = isRectangular;
            // _parent is not stored yet, so this flag does not reach a parent; a successful load
            // clears it again at the end.
            IsDirty = true;
            _cameraResolution = cameraResolution;
            initEnvironment(drawingArea, parent, complement);
            if (uiroi != null && uiroi.Polygon != null)
            {
                // A new list, so later edits to _points leave the list held by uiroi.Polygon
                // unchanged.
                _points = new List<System.Windows.Point>(uiroi.Polygon);
                if (_points != null)
                {
                    // Runs before the conversion below, while the points are still in camera
                    // coordinates.
                    limitPointsToCameraSize();
                    // Convert points from camera coordinate system to drawing coordinate system.
                    convertPointsFromCameraToDrawingCoordinates();
                    Soi = uiroi;
                    this.Name = uiroi.Name;

                    // Assigned to the field rather than through IsDOTEnabled, so that setter's
                    // Visibility re-application does not run before the path exists.
                    _dotEnabled = uiroi.DirectionOfTravelEnabled;
                    if (_dotEnabled)
                    {
                        createDOTBrush();
                    }
                    // Set after createDOTBrush: the setter pushes the loaded angle to every arrow
                    // the brush was just built with.
                    DOTAngle = uiroi.DirectionOfTravelAngle;

                    initPath(visibility);
                    if (uiroi.Rods != null)
                    {
                        foreach (List<System.Windows.Point> points in uiroi.Rods)
                        {
                            // Each rod gets this instance as its parent and is clamped and
                            // converted like the main polygon. It starts Hidden; the parent's
                            // Visibility setter later collapses or hides it.
                            ROIPolygon rod = new ROIPolygon(_cameraResolution);
                            rod.initEnvironment(_drawingArea, this, null);
                            rod._points = new List<System.Windows.Point>(points);
                            // Limit points to camera size.
                            rod.limitPointsToCameraSize();
                            // Convert points from camera coordinate system to drawing coordinate system.
                            rod.convertPointsFromCameraToDrawingCoordinates();
                            if (rodHandler != null)
                            {
                                rod.OnSelected += rodHandler;
                            }
                            rod.initPath(Visibility.Hidden);
                            _children.Add(rod);
                        }
                    }
                    RoiType = uiroi.RoiType;
                    // Clearing the flag last cascades false to every rod just added, so a freshly
                    // loaded ROI and its rods all start clean.
                    IsDirty = false;
                }
            }
            else if (initDefaultPoints(parent))
            {
                initPath(visibility);
            }
        }
        /// <summary>
        /// Draws a non-editing thumbnail of roi on canvas. The polygon is built Collapsed with no
        /// parent and no rod handler, and only then flagged as a thumbnail.
        /// </summary>
        public static void ShowRoi(
            System.Windows.Size cameraResolution,
            Canvas canvas,
            UIRoi roi,
            Path complement,
            double dotBrushScale)
        {
            ROIPolygon plg = new ROIPolygon(
                roi,
                cameraResolution,
                canvas,
                null,
                System.Windows.Visibility.Collapsed,
                complement,
                null);
            // These flags are set after construction, so the Visibility assignment below re-runs
            // the setter to apply the thumbnail cursor, the stroke and the DOT fill.
            plg._thumbnailImage = true;
            plg.ShowDotArrows = true;
            plg.DotBrushScale = dotBrushScale;
            plg.Visibility = plg.Visibility; // To make the path visible.
            // Assigned after the setter has run, so this is the thickness that remains.
            plg._drawingPath.StrokeThickness = 2;
		}

        /// <summary>
        /// Must run before initPath or any rendering, because it stores the canvas, the parent and
        /// the complement and builds two canvas rectangles. _drawingCanvasGeometry covers the whole
        /// canvas and is what mayClipRegion clips to. _coreDrawingCanvasGeometry is 20 smaller in
        /// each dimension, a 10-unit inset on every side, and is what isGeometryAcceptable tests
        /// against. For an 800 by 600 canvas, the core is 780 by 580, centred at (400, 300).
        /// </summary>
        void initEnvironment(System.Windows.Controls.Canvas drawingArea, ROIPolygon parent, System.Windows.Shapes.Path complement)
        {
            _drawingArea = drawingArea;
            _parent = parent;
            _complement = complement;
            // Uses the canvas's Width and Height properties, not its rendered size.
            System.Windows.Point canvasCenter = ROIGeometry.Midpoint(new System.Windows.Point(0, 0), new System.Windows.Point(_drawingArea.Width, _drawingArea.Height));
            _drawingCanvasGeometry = ROIGeometry.MakeRectangleGeometry(
                canvasCenter,
                _drawingArea.Width,
                _drawingArea.Height);
            _coreDrawingCanvasGeometry = ROIGeometry.MakeRectangleGeometry(
                canvasCenter,
                _drawingArea.Width - 20,
                _drawingArea.Height - 20);
        }

        // returned value: whether success of failure
        bool initDefaultPoints(ROIPolygon parent)
        {
            // Returns false only in the child case, when no 50 by 100 rectangle can be placed
            // inside the parent; the other two shapes cannot fail.
            if (IsRectangular)
            {
                makeDefaultPrivacyMask();
            }
            else if (parent == null)
            {
                makeDefaultPolygon();
            }
            else
            {
                List<System.Windows.Point> points = makeDefaultRODPolygon();
                if (points == null)
                {
                    // Error handling.
					TelviTec.FusionView.Utilities.CyvitixMessageBox.ShowError("ErrNewROD");
                    return false;
                }
                else
                {
                    _points = points;
                }
            }
            return true;
        }

        /// <summary>
        /// _drawingRect is the full canvas rectangle from which renderComplement subtracts the
        /// shape. Assigning Visibility at the end runs the setter, which styles and renders the
        /// path from _points, so _points must already be filled.
        /// </summary>
        void initPath(Visibility visibility)
        {
            _drawingRect = new System.Windows.Rect(0, 0, _drawingArea.Width, _drawingArea.Height);

            _drawingPath = new System.Windows.Shapes.Path();
            _drawingPath.IsHitTestVisible = true;
            _drawingPath.Cursor = System.Windows.Input.Cursors.Hand;
            // Mouse-move on the path both updates the cursor and starts drags; the button-up
            // handler selects the region or raises OnClickInside.
            _drawingPath.MouseMove += new System.Windows.Input.MouseEventHandler(onPolygonPathMouseMove);
            _drawingPath.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(onPolygonPathMouseLeftButtonUp);
            System.Windows.Controls.Canvas.SetLeft(_drawingPath, 0);
            System.Windows.Controls.Canvas.SetTop(_drawingPath, 0);
            _drawingArea.Children.Add(_drawingPath);
            Visibility = visibility;
        }

        /// <summary>
        /// Each assignment re-applies the whole appearance even when the value is unchanged. This
        /// is why other members write Visibility = Visibility to refresh the fill and the stroke.
        /// </summary>
        override public System.Windows.Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                // Collapsed is the passive look: the outline stays visible and clickable, while
                // corners and handles are hidden.
                if (_visibility == System.Windows.Visibility.Collapsed)
                {
                    foreach (System.Windows.Shapes.Path corner in _corners)
                    {
                        corner.Visibility = System.Windows.Visibility.Hidden;
                    }
                    foreach (System.Windows.Shapes.Path handle in _handles)
                    {
                        handle.Visibility = System.Windows.Visibility.Hidden;
                    }
                    foreach (ROIPolygon rod in _children)
                    {
                        // In a thumbnail, with rods enabled in the configuration, rods are
                        // collapsed so their outlines show; otherwise they are hidden.
                        if (_thumbnailImage && _config.ShowRODsInThumbnails) {
                            rod.Visibility = System.Windows.Visibility.Collapsed;
                        } else {
                            rod.Visibility = System.Windows.Visibility.Hidden;
                        }
                    }
                    _drawingPath.Visibility = System.Windows.Visibility.Visible;
                    _drawingPath.IsHitTestVisible = true;
                    if (_thumbnailImage)
                    {
                        _drawingPath.Cursor = System.Windows.Input.Cursors.Arrow;
                    }
                    if (IsDOTEnabled && _dotBrush != null && _showDotArrows)
                    {
                        _drawingPath.Fill = _dotBrush;
                    }
                    else
                    {
                        _drawingPath.Fill = null;
                    }
                    // When IsROI is false, _parent is non-null, so the _parent access below is
                    // valid. Top-level regions get a green stroke of 4, or 2 in a thumbnail.
                    // Children get a thin outline and a translucent black fill (alpha 70 of 255).
                    if (IsROI)
                    {
                        _drawingPath.Stroke = Brushes.Green;
                        _drawingPath.StrokeThickness = 4;
                        if (_thumbnailImage)
                        {
                            _drawingPath.StrokeThickness = 2;
                        }
                    }
                    else
                    {
                        if (_parent._thumbnailImage)
                        {
                            _drawingPath.Stroke = Brushes.Green;
                        }
                        else
                        {
                            _drawingPath.Stroke = Brushes.Wheat;
                        }
                        _drawingPath.StrokeThickness = 1;
                        _drawingPath.Fill = new SolidColorBrush(Color.FromArgb(70, 0, 0, 0));
                    }
                    _drawingPath.StrokeLineJoin = PenLineJoin.Round;
                    _drawingPath.StrokeDashArray = null;
                    // Only the path is redrawn here; corners and handles stay hidden and are not
                    // rebuilt.
                    renderPolygonPath();
                }
                else if (_visibility == System.Windows.Visibility.Visible)
                {
                    // Visible is the editing look: a dashed white outline with corners and edge
                    // handles.
                    _drawingPath.IsHitTestVisible = true;
                    _drawingPath.Visibility = System.Windows.Visibility.Visible;
                    _drawingPath.Cursor = System.Windows.Input.Cursors.Hand;
                    if (IsDOTEnabled && _dotBrush != null)
                    {
                        _drawingPath.Fill = _dotBrush;
                    }
                    else
                    {
                        // A fully transparent brush rather than null keeps the interior
                        // hit-testable in WPF, so pressing inside can start a whole-shape drag.
                        _drawingPath.Fill = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                    }
                    // Children always get the translucent dark fill while edited, replacing any
                    // DOT fill chosen above.
                    if (_parent != null)
                    {
                        _drawingPath.Fill = new SolidColorBrush(Color.FromArgb(70, 0, 0, 0));
                    }
                    _drawingPath.Stroke = Brushes.White;
                    _drawingPath.StrokeThickness = 1;
                    _drawingPath.StrokeDashArray = DefaultDashes;
                    foreach (System.Windows.Shapes.Path corner in _corners)
                    {
                        corner.Visibility = System.Windows.Visibility.Visible;
                    }
                    foreach (System.Windows.Shapes.Path handle in _handles)
                    {
                        handle.Visibility = System.Windows.Visibility.Visible;
                    }
                    // Entering edit mode collapses every child to its passive look before
                    // renderAll rebuilds this region's handles and corners.
                    CollapseChildren();
                    renderAll();
                }
                else if (_visibility == System.Windows.Visibility.Hidden)
                {
                    // Hidden hides the path, corners and handles, and recursively hides every
                    // child.
                    _drawingPath.Visibility = System.Windows.Visibility.Hidden;
                    foreach (System.Windows.Shapes.Path corner in _corners)
                    {
                        corner.Visibility = System.Windows.Visibility.Hidden;
                    }
                    foreach (System.Windows.Shapes.Path handle in _handles)
                    {
                        handle.Visibility = System.Windows.Visibility.Hidden;
                    }
                    foreach (ROIPolygon rod in _children)
                    {
                        rod.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
        }
        /// <summary>
        /// Enabling builds the brush once and re-applies Visibility so the fill is updated.
        /// Disabling only clears the flag; the fill changes at the next Visibility assignment.
        /// </summary>
        public bool IsDOTEnabled
        {
            get { return _dotEnabled; }
            set
            {
                _dotEnabled = value;
                if (_dotEnabled)
                {
                    if (_dotBrush == null)
                    {
                        createDOTBrush();
                    }
                    Visibility = Visibility; // For idempotency. This also takes care of fill.
                }
                IsDirty = true;
            }
        }
        /// <summary>
        /// Pushes the new angle to every arrow already placed in the brush, so the fill changes
        /// without a rebuild; createDOTBrush reads _dotAngle for arrows it creates later.
        /// </summary>
        public double DOTAngle
        {
            get { return _dotAngle; }
            set
            {
                _dotAngle = value;
                foreach (DOTArrow arrow in _arrowsInBrush)
                {
                    arrow.Angle = _dotAngle;
                }
                IsDirty = true;
            }
        }
        
        /// <summary>
        /// True only for a top-level region with at least one child.
        /// </summary>
        public bool HasRODs
        {
	        get { return (IsROI && _children.Count > 0); }
        }
        
        public bool IsROI 
        { 
	        get { return _parent == null; } 
        }
        
        /// <summary>
        /// A RoiType of 1 marks an OOI. OOIs get the size check in renderAll and fire
        /// EventOoiGotDirty when they become dirty.
        /// </summary>
        public bool IsOOI
        {
	        get { return _roiType == 1; }
	    }
        
        public int RoiType
        {
            get { return _roiType; }
            set { _roiType = value; }
        }
        
        /// <summary>
        /// Write-only. The DOT brush is used as fill only when DOT is enabled, the brush exists and
        /// arrows are shown; otherwise the fill is a transparent brush.
        /// </summary>
        public override bool ShowDotArrows
        {
	        set
	        {
		        _showDotArrows = value;
			    if (IsDOTEnabled && _dotBrush != null && _showDotArrows)
			    {
				    _drawingPath.Fill = _dotBrush;
			    }
			    else
			    {
				    _drawingPath.Fill = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
			    }
	        }
        }
        /// <summary>
        /// A value is taken only while the scale still has its default of 1, so once a different
        /// value is stored, later assignments are ignored. Example: setting 0.5 and then 2 leaves
        /// 0.5. An existing brush is rebuilt with the new scale.
        /// </summary>
        public double DotBrushScale
        {
            set
            {
                if (_dotBrushScale == 1)
                {
                    _dotBrushScale = value;
                    if (_dotBrush != null)
                    {
                        createDOTBrush();
                    }
                }
            }
        }
        /// <summary>
        /// Starts with an empty handler, so onPolygonPathMouseLeftButtonUp can raise it without a
        /// null check.
        /// </summary>
        public event OnClickInsideHandler OnClickInside = (clickedROIPolygon) => { };
        public event GenericEventHandler<Boolean> EventOoiWasWrongsized;
        public event GenericEventHandler EventOoiGotDirty;
        public event GenericEventHandler EventGeometryChanged;
        /// <summary>
        /// Acts only when the value changes. Setting true marks the parent dirty as well and fires
        /// EventOoiGotDirty for an OOI. Setting false clears every child. So editing a rod dirties
        /// its ROI, and marking a ROI clean cleans all its rods.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return base.IsDirty;
            }
            set
            {
                bool oldValue = base.IsDirty;
                if (oldValue != value)
                {
                    base.IsDirty = value;
                    if (!value)
                    {
                        if (_children != null)
                        {
                            foreach (ROIPolygon child in _children)
                            {
                                child.IsDirty = false;
                            }
                        }
                    }
                    else
                    {
                        if (_parent != null)
                        {
                            _parent.IsDirty = true;
                        }
                        if (IsOOI)
                        {
                            EventsHelper.Fire(EventOoiGotDirty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read by initDefaultPoints, renderAll, renderHandles and the drag handlers, which keep
        /// such a region at four axis-aligned corners with no edge handles.
        /// </summary>
        public bool IsRectangular
        {
            set;
            get;
        }

        public delegate void OnClickInsideHandler(ROIPolygon clickedROIPolygon);

        /// <summary>
        /// Doubles every coordinate and re-renders; for example (120, 45) becomes (240, 90).
        /// Downscale halves them, and renderAll then clips and simplifies the result as usual.
        /// </summary>
        public void Upscale()
        {
            for (int i = 0; i < _points.Count; ++i)
            {
                _points[i] = new System.Windows.Point(_points[i].X * 2, _points[i].Y * 2);
            }
            renderAll();
        }
        public void Downscale()
        {
            for (int i = 0; i < _points.Count; ++i)
            {
                _points[i] = new System.Windows.Point(_points[i].X / 2, _points[i].Y / 2);
            }
            renderAll();
        }

        /// <summary>
        /// Collapses the existing children first, so only the new child is shown in edit mode. The
        /// new child is created Visible and marks this ROI dirty. It is kept and returned only if
        /// it has points; otherwise null is returned and nothing is added to _children.
        /// </summary>
        public ROIPolygon AddChild()
        {
            CollapseChildren();
            ROIPolygon newRoi = new ROIPolygon(_cameraResolution, _drawingArea, this, Visibility.Visible, null);
            if (newRoi._points.Count > 0)
            {
                _children.Add(newRoi);
                return newRoi;
            }
            else
            {
                return null;
            }
        }

        public void CollapseChildren()
        {
            foreach (ROIPolygon child in _children)
            {
                child.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Rebuilt from each child's current path data; children trigger it through
        /// updateParentCombinedGeometry whenever they render.
        /// </summary>
        public void UpdateCombinedChildrenGeometry()
        {
            _combinedChildrenGeometry = makeCombinedChildrenGeometry();
        }

        /// <summary>
        /// Removed from _children before closing, so the child no longer appears in FillUIRoi or in
        /// the combined geometry.
        /// </summary>
        public void DeleteChild(ROIPolygon child)
        {
            _children.Remove(child);
            child.Close();
        }

        /// <summary>
        /// Iterates over a copy because DeleteChild removes each child from _children, and changing
        /// a List during foreach throws InvalidOperationException. Each child's own Close removes
        /// its handles and children in turn.
        /// </summary>
        override public void Close()
        {
            base.Close();
            foreach (Path handle in _handles)
            {
                _drawingArea.Children.Remove(handle);
            }
            List<ROIPolygon> clonedList = new List<ROIPolygon>(_children);
            foreach (ROIPolygon child in clonedList)
            {
                DeleteChild(child);
            }
            _children.Clear();
        }

        /// <summary>
        /// Returns the top-left position at which a width by height rectangle fits inside the
        /// current path, or Constants.InvalidPoint when the path has no data or nothing fits. The
        /// first pass tries a rectangle about twice the requested size, and each later pass shrinks
        /// the factor by 0.2, so a fit with room around it is preferred. The requested rectangle is
        /// then centred in the larger rectangle that was found.
        /// </summary>
        public System.Windows.Point FindBestFitForRect(double width, double height)
        {
            System.Windows.Point result = Constants.InvalidPoint;
            System.Windows.Media.Geometry geometry = _drawingPath.Data;
            if (geometry == null)
            {
                return result;
            }
            List<System.Windows.Point> points;
            for (double factor = 2.001; factor >= 0; factor -= .2)
            {
                if (factor != 0)
                {
                    points = makeRectInPolygon(geometry, width * factor, height * factor);
                }
                else
                {
                    points = makeRectInPolygon(geometry, 1, 1);
                }
                if (points != null)
                {
                    double origWidth = points[1].X - points[0].X;
                    double origHeight = points[2].Y - points[1].Y;
                    // Worked example: the found rectangle starts at (10, 20) and is 200.1 wide for
                    // a requested width of 100, so X = 10 + (200.1 - 100) / 2 = 60.05, which
                    // centres the request horizontally.
                    result.X = points[0].X + (origWidth - width) / 2;
                    result.Y = points[0].Y + (origHeight - height) / 2;
                    break;
                }
            }
            return result;
        }

        public UIRoi CreateUIRoi(TelviTec.WebServiceProxy.ServerViqID cameraId)
        {
            // Builds a new UIRoi for cameraId and fills it from this region.
            UIRoi uiroi = new UIRoi();
            uiroi.CameraID = cameraId;
            FillUIRoi(uiroi);
            return uiroi;
        }

        /// <summary>
        /// The polygon and every rod are converted from drawing to camera coordinates, the reverse
        /// of the loading constructor, and ConvertToRaw is then called on the filled object. The
        /// DOT angle is truncated to an int, so 45.7 is stored as 45.
        /// </summary>
        public void FillUIRoi(UIRoi uiroi)
        {
            uiroi.Name = this.Name;
            uiroi.RoiType = RoiType;
            uiroi.Polygon = getPointsFromDrawingToCameraCoordinates();
            List<List<System.Windows.Point>> rods = new List<List<System.Windows.Point>>();
            List<System.Windows.Point> rodPoints;
            // Rods are written in _children order, the same order the loading constructor rebuilds
            // them in.
            foreach (ROIPolygon rod in _children)
            {
                rodPoints = rod.getPointsFromDrawingToCameraCoordinates();
                rods.Add(rodPoints);
            }
            uiroi.Rods = rods;
            uiroi.ConvertToRaw();
            uiroi.DirectionOfTravelEnabled = _dotEnabled;
            uiroi.DirectionOfTravelAngle = (int)DOTAngle;
        }

        /// <summary>
        /// Compares in camera coordinates, vertex by vertex in order, with exact equality, so a
        /// different starting vertex or any change in a converted value counts as different. A null
        /// uiroi or polygon matches only when this region has no points.
        /// </summary>
        public bool IsPolygonSameAsUIRoi(UIRoi uiroi)
        {
            if (uiroi == null || uiroi.Polygon == null)
            {
                return (_points == null || _points.Count == 0);
            }
            // Equal counts are checked first, which is what lets the loop advance e2 without
            // testing its MoveNext result.
            if (uiroi.Polygon.Count != _points.Count)
            {
                return false;
            }
            List<System.Windows.Point> ownPolygon = getPointsFromDrawingToCameraCoordinates();
            List<System.Windows.Point>.Enumerator e1 = uiroi.Polygon.GetEnumerator();
            List<System.Windows.Point>.Enumerator e2 = ownPolygon.GetEnumerator();
            while (e1.MoveNext()) {
                e2.MoveNext();
                if (e2.Current != e1.Current) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares the bounding box of the points with the canvas. clientWidth and clientHeight
        /// start at the canvas size and end as the minimum X and Y; actualWidth and actualHeight
        /// start at 0, end as the maximum and then become the extents. A side wider than 80 percent
        /// or narrower than 10 percent of the canvas makes the region wrong-sized. On 800 by 600, X
        /// from 50 to 700 gives 650 &gt; 640, and X from 100 to 150 gives 50 &lt; 80; both are
        /// wrong-sized. Only OOIs with at least three points are checked.
        /// </summary>
        public bool IsOOIWrongsized()
        {
            bool wrongsized = false;
            if (IsOOI && _drawingArea != null && _points != null && _points.Count >= 3)
            {
                double clientWidth = _drawingArea.Width;
                double actualWidth = 0f;
                double clientHeight = _drawingArea.Height;
                double actualHeight = 0f;
                foreach (System.Windows.Point point in _points)
                {
                    if (point.X < clientWidth) { clientWidth = point.X; }
                    if (point.X > actualWidth) { actualWidth = point.X; }
                    if (point.Y > actualHeight) { actualHeight = point.Y; }
                    if (point.Y < clientHeight) { clientHeight = point.Y; }
                }
                actualWidth = actualWidth - clientWidth;
                actualHeight = actualHeight - clientHeight;
                wrongsized = actualWidth > _drawingArea.Width * 80 / 100 || actualHeight > _drawingArea.Height * 80 / 100 ||
                    actualWidth < _drawingArea.Width * 10 / 100 || actualHeight < _drawingArea.Height * 10 / 100;
            }
            return wrongsized;
        }

        void makeDefaultPolygon()
        {
            // Top-level default: a rectangle built from the canvas size with a margin argument of
            // 100.
            _points = makeRectangularPolygonWithMargin(_drawingArea.Width, _drawingArea.Height, 100);
        }

        /// <summary>
        /// Centres a width by height rectangle on center and returns its corners only when
        /// boundingPolygon contains it; otherwise returns null.
        /// </summary>
        List<System.Windows.Point> rectInROI(System.Windows.Point center, System.Windows.Media.Geometry boundingPolygon, double width, double height)
        {
            Rect rectFrame = new Rect(center.X - width / 2, center.Y - height / 2, width, height);
            RectangleGeometry rectGeometry = new RectangleGeometry(rectFrame);

            if (ROIGeometry.Contains(boundingPolygon, rectGeometry))
            {
                return makeRectangularPolygon(rectFrame);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Child default: a 50 by 100 rectangle placed inside the parent's geometry, obtained
        /// through getBoundingGeometry.
        /// </summary>
        List<System.Windows.Point> makeDefaultRODPolygon()
        {
            System.Windows.Media.Geometry boundingPolygon = getBoundingGeometry();
            return makeRectInPolygon(boundingPolygon, 50f, 100f);
        }

		// Attempts to find a rectangle in the polygon.  If it cannot, returns null
		List<System.Windows.Point> makeRectInPolygon (System.Windows.Media.Geometry boundingPolygon, double width, double height)
		{
			// Tries the centre of the bounding box first, then walks a grid around it.
			List<System.Windows.Point> points = null;

			Rect boundingRect = boundingPolygon.Bounds;
            System.Windows.Point center = ROIGeometry.Midpoint(boundingRect.TopLeft, boundingRect.BottomRight);
			points = rectInROI (center, boundingPolygon, width, height);
			if (points != null) {
				return points;
			} 
			
			// Can't find a polygon in the center, so search in a grid for one
			int hoststeps = (int)(boundingRect.Width / 2 / 50);
			// Grid steps are fixed at 50 horizontally and 100 vertically, whatever width and
			// height were requested, and cover half the bounding box on each side. Example: bounds
			// of 400 by 300 give 4 horizontal steps and 1 vertical step, so only the centre row is
			// tried at X offsets 0, 50, 100 and 150. Bounds under 200 high give no vertical steps,
			// so no grid point is tried.
			int vertsteps = (int)(boundingRect.Height / 2 / 100);
			// For each column on the left, rows above the centre are tried first, then rows below;
			// offset 0 repeats the centre.
			for (int hozstep = 0; hozstep < hoststeps; hozstep++) { 
				System.Windows.Point leftsearch = new System.Windows.Point();
				leftsearch.X = center.X - 50 * hozstep; // width of the RODs
				for (int vertstep = 0; vertstep < vertsteps; vertstep++) {
					leftsearch.Y = center.Y - 100 * vertstep; // height of the RODs
					points = rectInROI (leftsearch, boundingPolygon, width, height);
					if (points != null) {
						return points;
					}
				}
				for (int vertstep = 0; vertstep < vertsteps; vertstep++) {
					leftsearch.Y = center.Y + 100 * vertstep; // height of the RODs
					points = rectInROI (leftsearch, boundingPolygon, width, height);
					if (points != null) { 
						return points;
					}
				}
			}
			
			// Mirror the left search, except to the right
			for (int hozstep = 0; hozstep < hoststeps; hozstep++) {
				// The same offsets to the right; hozstep 0 tries the centre column again.
				System.Windows.Point rightsearch = new System.Windows.Point();
				rightsearch.X = center.X + 50 * hozstep;
				for (int vertstep = 0; vertstep < vertsteps; vertstep++) {
					rightsearch.Y = center.Y - 100 * vertstep;
					points = rectInROI (rightsearch, boundingPolygon, width, height);
					if (points != null) {
						return points;
					}
				}
				for (int vertstep = 0; vertstep < vertsteps; vertstep++) {
					rightsearch.Y = center.Y + 100 * vertstep;
					points = rectInROI (rightsearch, boundingPolygon, width, height);
					if (points != null) {
						return points;
					}
				}
			}
			return null;
		}

        void makeDefaultPrivacyMask()
        {
            // Rectangular default: a 50 by 100 rectangle centred on the canvas. For 800 by 600, it
            // spans (375, 250) to (425, 350).
            System.Windows.Point center = new System.Windows.Point(_drawingArea.Width / 2, _drawingArea.Height / 2);
			System.Windows.Rect boundingRect = new Rect(center.X - 25, center.Y - 50, 50, 100);
            _points = makeRectangularPolygon(boundingRect);
        }

        /// <summary>
        /// For a child, refreshes _boundingGeometry from the parent's current Geometry before the
        /// base method uses it, so children follow the parent's latest shape.
        /// </summary>
        override protected System.Windows.Media.Geometry getBoundingGeometry()
        {
            if (_parent != null)
            {
                _boundingGeometry = _parent.Geometry;
            }
            return base.getBoundingGeometry();
        }

        /// <summary>
        /// Groups the path data of all children under a Nonzero fill rule; returns null when there
        /// are no children.
        /// </summary>
        System.Windows.Media.Geometry makeCombinedChildrenGeometry()
        {
            if (_children.Count > 0)
            {
                // Make a combined polygon of all children.
                GeometryGroup childrenUnion = new GeometryGroup();
                childrenUnion.FillRule = FillRule.Nonzero;
                foreach (ROIPolygon child in _children)
                {
                    childrenUnion.Children.Add(child._drawingPath.Data);
                }
                return childrenUnion;
            }
            return null;
        }

        /// <summary>
        /// Removes handle shapes from the canvas and forgets them; renderHandles calls this before
        /// it adds new ones.
        /// </summary>
        void clearHandles()
        {
            foreach (Path handle in _handles)
            {
                _drawingArea.Children.Remove(handle);
            }
            _handles.Clear();
        }

        /// <summary>
        /// With no points, nothing is drawn. The complement is updated and EventGeometryChanged
        /// fired only in edit mode, and only when there is a complement path or a subscriber.
        /// </summary>
        void renderPolygonPath()
        {
            if (_points.Count > 0)
            {
                _drawingPath.Data = ROIGeometry.MakePolygonGeometry(_points);
                if (_complement != null || EventGeometryChanged != null)
                {
                    if (Visibility == System.Windows.Visibility.Visible)
                    {
                        renderComplement(Geometry);
                    }
                }
            }
        }
        /// <summary>
        /// Rectangles get no edge handles, which keeps their point count at four. With 4 points
        /// there are 4 handles; the last one sits on edge 3 to 0 through the modulo.
        /// </summary>
        void renderHandles()
        {
            if (!IsRectangular)
            {
                clearHandles();
                for (int i = 0; i < _points.Count; ++i)
                {
                    System.Windows.Point start = _points[i];
                    System.Windows.Point end = _points[(i + 1) % _points.Count];
                    System.Windows.Point midpoint = ROIGeometry.Midpoint(start, end);
                    System.Windows.Shapes.Path handle = makeHandle(midpoint);
                    _drawingArea.Children.Add(handle);
                }
            }
        }
        /// <summary>
        /// The order matters. Simplification and clipping rewrite _points, and rerectangularize
        /// squares the result after clipping. Only then are the path, handles and corners built
        /// from the final points, followed by both unions of children and the OOI size check.
        /// </summary>
        void renderAll()
        {
            StraightenLines();
            mayClipRegion();
            if (IsRectangular)
            {
                rerectangularize();
            }
            renderPolygonPath();
            renderHandles();
            renderCorners(onCornerMouseMove);
            updateParentCombinedGeometry();
            UpdateCombinedChildrenGeometry();
            if (IsOOI)
            {
                ensureOoiDimensions();
            }
        }
        /// <summary>
        /// Fires EventOoiWasWrongsized, with the new state, only when the result differs from the
        /// previous render.
        /// </summary>
        void ensureOoiDimensions()
        {
            bool ooi = IsOOIWrongsized();
            if (ooi != _ooiWasWrongsized)
            {
                EventsHelper.Fire(EventOoiWasWrongsized, ooi);
            }
            _ooiWasWrongsized = ooi;
        }

        /// <summary>
        /// Handles are circles of radius 3; the centre is passed through stayAwayFromBorder with
        /// that radius first.
        /// </summary>
        System.Windows.Media.Geometry makeHandleGeometry(System.Windows.Point point)
        {
            double radius = 3;
            System.Windows.Point centered;
            centered = stayAwayFromBorder(point, radius);
            return ROIGeometry.MakeCircleGeometry(centered, radius);
        }

        /// <summary>
        /// The Tag is the handle count before this one is added, which equals the edge index in
        /// renderHandles because clearHandles empties _handles first.
        /// </summary>
        System.Windows.Shapes.Path makeHandle(System.Windows.Point point)
        {
            System.Windows.Shapes.Path handle = new System.Windows.Shapes.Path();
            handle.Data = makeHandleGeometry(point);
            System.Windows.Controls.Canvas.SetLeft(handle, 0);
            System.Windows.Controls.Canvas.SetTop(handle, 0);
            handle.StrokeThickness = 3;
            handle.Fill = Brushes.Red;
            handle.Stroke = Brushes.Red;
            handle.Cursor = System.Windows.Input.Cursors.SizeAll;
            handle.Tag = _handles.Count;

            _handles.Add(handle);
 
            handle.MouseMove += new System.Windows.Input.MouseEventHandler(onHandleMouseMove);
            return handle;
        }

        /// <summary>
        /// Two passes: the first drops vertices too close to their predecessor, the second drops
        /// vertices that lie straight between their neighbours.
        /// </summary>
        void StraightenLines()
        {
            SimplifyPoints_((System.Windows.Point previous, System.Windows.Point current, System.Windows.Point next) =>
            {
                return ROIGeometry.AreTooClose(previous, current);
            });
            SimplifyPoints_((System.Windows.Point previous, System.Windows.Point current, System.Windows.Point next) =>
            {
                return ROIGeometry.AreStraight(previous, current, next);
            });
        }

        /// <summary>
        /// Candidates are collected against the unchanged list and then removed one at a time. A
        /// removal is undone if isGeometryAcceptable rejects the resulting polygon, and removals
        /// stop once three points remain. Rectangles, and polygons with three or fewer points, are
        /// left alone. _points is replaced, and marked dirty, only when at least one point was
        /// actually removed.
        /// </summary>
        private void SimplifyPoints_(
            Func<System.Windows.Point, System.Windows.Point, System.Windows.Point, bool> canSimplify)
        {
            // Never change the number of points for rectangles.
            if (_points.Count > 3 && !IsRectangular)
            {
                List<System.Windows.Point> newPoints = new List<System.Windows.Point>(_points);
                List<System.Windows.Point> delPoints = new List<System.Windows.Point>();
                // Prepare the points to be deleted.
                for (int i = 0; i < newPoints.Count; ++i)
                {
                    // Neighbours wrap around: for i = 0 the previous point is the last one.
                    System.Windows.Point previous = newPoints[(newPoints.Count + i - 1) % newPoints.Count];
                    System.Windows.Point current = newPoints[i];
                    System.Windows.Point next = newPoints[(i + 1) % newPoints.Count];
                    if (canSimplify(previous, current, next))
                    {
                        delPoints.Add(current);
                    }
                }
                if (delPoints.Count > 0)
                {
                    // Try to remove the points to be deleted.
                    foreach (System.Windows.Point delPoint in delPoints)
                    {
                        if (newPoints.Count > 3)
                        {
                            List<System.Windows.Point> clonedList = new List<System.Windows.Point>(newPoints);
                            _log.WriteDebug("straightenLines: Removing point: {0}", delPoint);
                            // Remove deletes the first point equal to delPoint, so a repeated
                            // coordinate loses one occurrence per candidate.
                            newPoints.Remove(delPoint);
                            System.Windows.Media.Geometry geometry = ROIGeometry.MakePolygonGeometry(newPoints);
                            if (!isGeometryAcceptable(geometry))
                            {
                                _log.WriteDebug("straightenLines: No. Cannot remove point: {0}", delPoint);
                                newPoints = clonedList;
                            }
                        }
                    }
                    if (_points.Count > newPoints.Count)
                    {
                        _points = newPoints;
                        IsDirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Intersects the polygon with the whole canvas. When GetPointsFromGeometry returns points,
        /// they replace _points, so any part dragged past the canvas edge is cut off.
        /// </summary>
        void mayClipRegion()
        {
            System.Windows.Media.Geometry geometry = ROIGeometry.MakePolygonGeometry(_points);
            System.Windows.Media.Geometry convexUnion = new System.Windows.Media.CombinedGeometry(
                System.Windows.Media.GeometryCombineMode.Intersect,
                geometry,
                _drawingCanvasGeometry);
            List<System.Windows.Point> fittedPolygon = ROIGeometry.GetPointsFromGeometry(convexUnion);

            if (fittedPolygon != null)
            {
                _points = fittedPolygon;
            }
        }

        /// <summary>
        /// Children call this after rendering, so the parent's union of children follows their new
        /// shapes.
        /// </summary>
        protected void updateParentCombinedGeometry()
        {
            if (_parent != null)
            {
                _parent.UpdateCombinedChildrenGeometry();
            }
        }

        /// <summary>
        /// Builds an 800 by 600 grid of 16 by 12 cells, 50 by 50 each, and places an arrow only
        /// where column and row parity differ: a checkerboard of 96 arrows. The grid becomes a
        /// tiled VisualBrush without stretching, so the arrows keep their size whatever the size of
        /// the path. A scale other than 1 resizes the grid through a RenderTransform; a scale below
        /// 1 also switches to wide green arrows.
        /// </summary>
        void createDOTBrush()
        {
            Grid grid = new Grid();
            grid.Width = 800;
            grid.Height = 600;
            grid.HorizontalAlignment = HorizontalAlignment.Left;
            grid.VerticalAlignment = VerticalAlignment.Top;
            grid.ShowGridLines = false;
            for (int column = 0; column < 16; column++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            for (int row = 0; row < 12; row++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
            }
            for (int column = 0; column < 16; column++)
            {
                for (int row = 0; row < 12; row++)
                {
                    DOTArrow arrow = new DOTArrow();
                    arrow.IsEnabled = false;
                    arrow.AngleOffset = 180;
                    arrow.Angle = _dotAngle;

                    if (_dotBrushScale < 1) // For DOT scroller arrows.
                    {
                        arrow.ShowWideArrow = true;
                        arrow.Color = System.Windows.Media.Brushes.Green;
                    }

                    if (column % 2 != row % 2) // Leave out the squares intended for OOI.
                    {
                        Grid.SetColumn(arrow, column);
                        Grid.SetRow(arrow, row);
                        grid.Children.Add(arrow);
                        // Each arrow is kept in _arrowsInBrush, so DOTAngle can turn them later.
                        _arrowsInBrush.Add(arrow);
                    }
                }
            }

            if (_dotBrushScale != 1)
            {
                ScaleTransform scaleTransform = new ScaleTransform(_dotBrushScale, _dotBrushScale);
                grid.RenderTransform = scaleTransform;
            }

            _dotBrush = new VisualBrush();
            _dotBrush.TileMode = TileMode.Tile;
            _dotBrush.Stretch = System.Windows.Media.Stretch.None;
            _dotBrush.Visual = grid;
        }

        /// <summary>
        /// Commits a whole-shape drag. The preview RenderTransform is reset to zero offset, the
        /// accumulated _dragDelta is added to every point, and the shape is rendered from the moved
        /// points.
        /// </summary>
        void renderAllWithDelta()
        {
            _drawingPath.RenderTransform = new System.Windows.Media.TranslateTransform(0, 0);
            for (int i = 0; i < _points.Count; ++i)
            {
                _points[i] = _points[i] + _dragDelta;
            }
            IsDirty = true;
            renderAll();
        }

        /// <summary>
        /// The complement is the canvas rectangle minus the given geometry. The geometry is passed
        /// in so a drag preview can show a moved shape before _points change.
        /// </summary>
        void renderComplement(System.Windows.Media.Geometry geometry)
        {
            if (_complement != null)
            {
                _complement.Data = new System.Windows.Media.CombinedGeometry(
                    System.Windows.Media.GeometryCombineMode.Exclude,
                    new System.Windows.Media.RectangleGeometry(_drawingRect),
                    geometry);
            }
            if (EventGeometryChanged != null)
            {
                EventsHelper.Fire(EventGeometryChanged);
            }
        }

        /// <summary>
        /// Union of the children's path data, or null when there are none; rebuilt by
        /// UpdateCombinedChildrenGeometry.
        /// </summary>
        private System.Windows.Media.Geometry _combinedChildrenGeometry;
        /// <summary>
        /// Optional path showing everything outside the region; renderComplement sets its data.
        /// </summary>
        private System.Windows.Shapes.Path _complement;
        private System.Windows.Rect _drawingRect;
        private bool _dotEnabled;
        private double _dotAngle;
        private System.Windows.Media.VisualBrush _dotBrush;
        private bool _showDotArrows;
        private int _roiType;
        /// <summary>
        /// 1 means no scale transform; DotBrushScale accepts a new value only while this is still
        /// 1.
        /// </summary>
        double _dotBrushScale = 1;
        /// <summary>
        /// Last result of IsOOIWrongsized, so ensureOoiDimensions fires only on a change.
        /// </summary>
        private bool _ooiWasWrongsized;

        private System.Windows.Media.Geometry _drawingCanvasGeometry;
        /// <summary>
        /// The canvas inset by 10 on every side; candidate shapes are tested against it in
        /// isGeometryAcceptable.
        /// </summary>
        private System.Windows.Media.Geometry _coreDrawingCanvasGeometry;
        List<DOTArrow> _arrowsInBrush = new List<DOTArrow>();
        Config _config = Config.GetInstance();
        Logger _log = Logger.GetInstance();

        /// <summary>
        /// A candidate shape is accepted when its intersection with the inset core canvas still
        /// forms a single polygon. Every drag step and every point removal goes through this check.
        /// </summary>
        private bool isGeometryAcceptable(System.Windows.Media.Geometry attemptedGeometry)
        {
            System.Windows.Media.Geometry convexUnion = new System.Windows.Media.CombinedGeometry(
                System.Windows.Media.GeometryCombineMode.Intersect,
                attemptedGeometry,
                _coreDrawingCanvasGeometry);
            bool ok = ROIGeometry.IsGeometryFormingOnePolygon(convexUnion);
            return ok;
        }

        /// <summary>
        /// Replaces the four points with their bounding box in the order top-left, top-right,
        /// bottom-right, bottom-left. Example: (10,5), (50,7), (48,40), (12,38) become (10,5),
        /// (50,5), (50,40), (10,40). Any other point count is left unchanged.
        /// </summary>
        void rerectangularize()
        {
            if (_points == null || _points.Count != 4)
            {
                return;
            }
            double left = Math.Min(_points[0].X, Math.Min(_points[1].X, Math.Min(_points[2].X, _points[3].X)));
            double top = Math.Min(_points[0].Y, Math.Min(_points[1].Y, Math.Min(_points[2].Y, _points[3].Y)));
            double right = Math.Max(_points[0].X, Math.Max(_points[1].X, Math.Max(_points[2].X, _points[3].X)));
            double bottom = Math.Max(_points[0].Y, Math.Max(_points[1].Y, Math.Max(_points[2].Y, _points[3].Y)));
            _points[0] = new System.Windows.Point(left, top);
            _points[1] = new System.Windows.Point(right, top);
            _points[2] = new System.Windows.Point(right, bottom);
            _points[3] = new System.Windows.Point(left, bottom);
        }
        void onPolygonPathDrag(object sender, System.Windows.DragEventArgs e)
        {
            System.Windows.Point dragPoint = e.GetPosition(_drawingArea);
            // Pointer movement of 3 units or less on both axes since the last step is ignored; the
            // same threshold guards every drag handler here.
            if (Math.Abs(dragPoint.X - _dragPrior.X) > 3 || Math.Abs(dragPoint.Y - _dragPrior.Y) > 3)
            {
                System.Windows.Vector distance = dragPoint - _dragPrior;
                // The offset is measured from _dragOrigin, the press position, not from the
                // previous step.
                System.Windows.Media.Geometry attemptedGeometry = ROIGeometry.MakeTranslatedPolygonGeometry(_points, dragPoint - _dragOrigin);
                if (isGeometryAcceptable(attemptedGeometry))
                {
                    _dragDelta = dragPoint - _dragOrigin;
                    System.Windows.Media.TranslateTransform transform = new System.Windows.Media.TranslateTransform(_dragDelta.X, _dragDelta.Y);
                    // Rectangles draw the moved geometry directly and leave the rest to
                    // EventGeometryChanged subscribers. Other shapes are previewed through a
                    // RenderTransform, with the complement updated explicitly.
                    if (IsRectangular)
                    {
                        _drawingPath.Data = attemptedGeometry;
                        //If someone subscribed to EventGeometryChanged event their code should move the polygon path and update complement to achieve the same visual effect as renderPath, but without actually changing the points          
                        EventsHelper.Fire(EventGeometryChanged);
                    }
                    else
                    {
                        _drawingPath.RenderTransform = transform;
                        renderComplement(attemptedGeometry);
                    }
                    // Corners, and for non-rectangles the handles, move with the same transform;
                    // the loop expects one of each per point.
                    for (int i = 0; i < _points.Count; i++)
                    {
                        _corners[i].RenderTransform = transform;
                        if (!IsRectangular)
                        {
                            _handles[i].RenderTransform = transform;
                        }
                    }
                }
                else
                {
                    // On a rejected step, the origin advances by that step, so the accepted offset
                    // stays put and further movement continues from the current pointer. Example:
                    // origin (100,100), prior (150,100), pointer moves to (160,100) and is
                    // rejected; the origin becomes (110,100) and the offset stays at 50.
                    _dragOrigin += distance;
                }
                _dragPrior = dragPoint;
            }
        }
        /// <summary>
        /// Starts a corner drag. The code after doDragDrop finishes it: rectangles are squared
        /// again, and the shape is marked dirty and fully re-rendered.
        /// </summary>
        void onCornerMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                _dragPrior = e.GetPosition(_drawingArea);
                _dragIndex = dragIndexFromTag(sender);
                // A negative index from dragIndexFromTag leaves the press ignored.
                if (_dragIndex >= 0)
                {
                    if (IsRectangular)
                    {
                        doDragDrop(onRectangularCornerDrag);
                        rerectangularize();
                    }
                    else
                    {
                        doDragDrop(onCornerDrag);
                    }
                    IsDirty = true;
                    renderAll();
                }
            }
        }
        /// <summary>
        /// Each step moves only the dragged vertex, and only when the move neither makes the
        /// polygon cross itself nor fails isGeometryAcceptable. A rejected step leaves _dragPrior
        /// unchanged, so the threshold is measured from the last accepted position.
        /// </summary>
        void onCornerDrag(object sender, System.Windows.DragEventArgs e)
        {
            System.Windows.Point dragPoint = e.GetPosition(_drawingArea);
            if (Math.Abs(dragPoint.X - _dragPrior.X) > 3 || Math.Abs(dragPoint.Y - _dragPrior.Y) > 3)
            {
                if (!ROIGeometry.SelfCrossingIfOneMoved(
                    _points,
                    _dragIndex,
                    dragPoint))
                {
                    System.Windows.Media.Geometry attemptedGeometry =
                        ROIGeometry.MakeModifiedPolygonGeometry(_points, dragPoint, _dragIndex);
                    if (isGeometryAcceptable(attemptedGeometry))
                    {
                        _dragPrior = dragPoint;
                        _points[_dragIndex] = dragPoint;
                        _corners[_dragIndex].Data = makeCornerGeometry(dragPoint);
                        renderPolygonPath();
                        renderHandles();
                        IsDirty = true;
                    }
                }
            }
        }
        /// <summary>
        /// Keeps the corner opposite the dragged one fixed and rebuilds the two others from the
        /// pointer, assuming the order TL, TR, BR, BL set by rerectangularize. For index 0:
        /// backward is 3, forward is 1 and opposite is 2. Index 0 is even, so adjacent is 3 and
        /// gets (pointer X, opposite Y), and second_adjacent is 1 and gets (opposite X, pointer Y).
        /// </summary>
        void onRectangularCornerDrag(object sender, System.Windows.DragEventArgs e)
        {
            System.Windows.Point dragPoint = e.GetPosition(_drawingArea);
            if (Math.Abs(dragPoint.X - _dragPrior.X) > 3 || Math.Abs(dragPoint.Y - _dragPrior.Y) > 3)
            {
                int backward = (_dragIndex + 4 - 1) % 4;
                int forward = (_dragIndex + 4 + 1) % 4;
                int opposite = (_dragIndex + 4 + 2) % 4;
                // For an odd index such as 1: opposite is 3 and adjacent is forward, 2, so BR
                // keeps the bottom of BL while TL keeps its left; the same rule holds for every
                // corner.
                int adjacent = _dragIndex % 2 == 0 ? backward : forward;
                int second_adjacent = _dragIndex % 2 == 0 ? forward : backward;
                System.Windows.Point static_point = _points[opposite];
                System.Windows.Point center = ROIGeometry.Midpoint(dragPoint, static_point);
                double width = Math.Abs(dragPoint.X - static_point.X);
                double height = Math.Abs(dragPoint.Y - static_point.Y);
                System.Windows.Media.Geometry attemptedGeometry = ROIGeometry.MakeRectangleGeometry(center, width, height);
                if (isGeometryAcceptable(attemptedGeometry))
                {
                    _dragPrior = dragPoint;
                    Rect frame = attemptedGeometry.Bounds;
                    // _dragPrior is already updated here, so when a result under 8 units is
                    // refused, the next step's threshold counts from this pointer position.
                    if (frame.Width < 8 || frame.Height < 8) { return; }
                    _points[_dragIndex] = dragPoint;
                    _points[adjacent] = new System.Windows.Point(
                        dragPoint.X,
                        static_point.Y);
                    _points[second_adjacent] = new System.Windows.Point(
                        static_point.X,
                        dragPoint.Y);
                    _corners[_dragIndex].Data = makeCornerGeometry(dragPoint);
                    _corners[adjacent].Data = makeCornerGeometry(_points[adjacent]);
                    _corners[second_adjacent].Data = makeCornerGeometry(_points[second_adjacent]);
                    renderPolygonPath();
                    IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Pressing a handle inserts a new vertex at the press position after the start of that
        /// handle's edge, adds a matching corner, and drags it as a corner. Example: the handle
        /// with Tag 2, on edge 2 to 3, inserts the new point at index 3. _points and _corners are
        /// inserted at the same index so they stay aligned.
        /// </summary>
        void onHandleMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                _dragOrigin = _dragPrior = e.GetPosition(_drawingArea); ;
                _dragIndex = dragIndexFromTag(sender); ;
                if (_dragIndex >= 0)
                {
                    _dragIndex++;
                    System.Windows.Shapes.Path corner = makeCorner(_dragIndex, _dragOrigin, onCornerMouseMove);
                    _points.Insert(_dragIndex, _dragOrigin);
                    _corners.Insert(_dragIndex, corner);
                    _drawingArea.Children.Add(corner);
                    doDragDrop(onCornerDrag);
                    IsDirty = true;
                    renderAll();
                }
            }
        }
        /// <summary>
        /// Releasing on a passive outline selects the region; in edit mode it raises OnClickInside;
        /// a hidden region does nothing.
        /// </summary>
        void onPolygonPathMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Visibility == System.Windows.Visibility.Collapsed)
            {
                RaiseOnSelected();
            }
            else if (Visibility == System.Windows.Visibility.Visible)
            {
                OnClickInside(this);
            }
        }
        /// <summary>
        /// Acts only in edit mode. Near an edge, the cursor shows the edge direction and a press
        /// starts an edge drag. Elsewhere the cursor is Hand, or Arrow in a thumbnail, and a press
        /// starts a whole-shape drag.
        /// </summary>
        void onPolygonPathMouseMove(object sender, MouseEventArgs e)
        {
            if (Visibility == System.Windows.Visibility.Visible)
            {
                System.Windows.Point dragPoint = e.GetPosition(_drawingArea);
                int index = ROIGeometry.GetIndexOfNearEdge(dragPoint, _points);
                if (index >= 0)
                {
                    ROIGeometry.Inclination inclination = ROIGeometry.GetInclination(_points[index], _points[(index + 1) % _points.Count]);
                    switch (inclination)
                    {
                        case ROIGeometry.Inclination.Horizontal: _drawingPath.Cursor = System.Windows.Input.Cursors.SizeWE; break;
                        case ROIGeometry.Inclination.Vertical: _drawingPath.Cursor = System.Windows.Input.Cursors.SizeNS; break;
                        case ROIGeometry.Inclination.BackwardDiagonal: _drawingPath.Cursor = System.Windows.Input.Cursors.SizeNWSE; break;
                        default: _drawingPath.Cursor = System.Windows.Input.Cursors.SizeNESW; break;
                    }
                    if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                    {
                        _dragPrior = e.GetPosition(_drawingArea);
                        _dragIndex = index;
                        // Captures the edge before, the dragged edge from index to index+1, and
                        // the edge after, all wrapping. With 4 points and index 3, these are edges
                        // 2 to 3, 3 to 0 and 0 to 1.
                        _dragSegmentA = new ROIGeometry.Segment(
                            _points[((_points.Count + index) - 1) % _points.Count],
                            _points[index]);
                        _dragSegmentParallel = new ROIGeometry.Segment(
                            _points[index],
                            _points[(index + 1) % _points.Count]);
                        _dragSegmentB = new ROIGeometry.Segment(
                            _points[(index + 1) % _points.Count],
                            _points[(index + 2) % _points.Count]);
                        doDragDrop(onParallelDrag);
                        if (IsRectangular)
                        {
                            rerectangularize();
                        }
                        IsDirty = true;
                        renderAll();
                    }
                }
                else
                {
                    if (_thumbnailImage)
                    {
                        _drawingPath.Cursor = System.Windows.Input.Cursors.Arrow;
                    }
                    else
                    {
                        _drawingPath.Cursor = System.Windows.Input.Cursors.Hand;
                    }
                    if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                    {
                        _dragOrigin = _dragPrior = dragPoint;
                        // The delta starts at zero, so a drag without any accepted step commits no
                        // shift in renderAllWithDelta.
                        _dragDelta = new System.Windows.Vector(0, 0);
                        doDragDrop(onPolygonPathDrag);
                        IsDirty = true;
                        renderAllWithDelta();
                    }
                }
            }
        }
        /// <summary>
        /// Moves both endpoints of the dragged edge together: each endpoint comes from the
        /// neighbouring edge's Projection, given the dragged edge and the pointer. The step is
        /// applied only if the polygon does not cross itself and isGeometryAcceptable passes. For
        /// rectangles, the result must also be at least 8 by 8.
        /// </summary>
        void onParallelDrag(object sender, System.Windows.DragEventArgs e)
        {
            System.Windows.Point dragPoint = e.GetPosition(_drawingArea);

            if (Math.Abs(dragPoint.X - _dragPrior.X) > 3 || Math.Abs(dragPoint.Y - _dragPrior.Y) > 3)
            {
                System.Windows.Point pointA = _dragSegmentA.Projection(_dragSegmentParallel, dragPoint);
                System.Windows.Point pointB = _dragSegmentB.Projection(_dragSegmentParallel, dragPoint);
                if (!ROIGeometry.SelfCrossingIfTwoMoved(
                    _points,
                    _dragIndex,
                    pointA,
                    pointB))
                {
                    // The candidate is tested on a copy, so a rejected step leaves _points
                    // untouched.
                    List<System.Windows.Point> attemptingMovedPoints =
                        new List<System.Windows.Point>(_points);  // Copy by value.
                    attemptingMovedPoints[_dragIndex] = pointA;
                    attemptingMovedPoints[(_dragIndex + 1) % _points.Count] = pointB;
                    System.Windows.Media.Geometry attemptedGeometry = ROIGeometry.MakePolygonGeometry(attemptingMovedPoints);

                    if (isGeometryAcceptable(attemptedGeometry))
                    {
                        _dragPrior = dragPoint;
                        if (IsRectangular)
                        {
                            Rect frame = attemptedGeometry.Bounds;
                            if (frame.Width < 8 || frame.Height < 8) { return; }
                        }
                        _points[_dragIndex] = pointA;
                        _points[(_dragIndex + 1) % _points.Count] = pointB;
                        _corners[_dragIndex].Data = makeCornerGeometry(pointA);
                        _corners[(_dragIndex + 1) % _points.Count].Data = makeCornerGeometry(pointB);
                        renderPolygonPath();
                        renderHandles();
                        IsDirty = true;
                    }
                }
            }
        }
    }
}
