/*
 * Draws and edits a line of interest on a WPF canvas over a camera picture: two end points kept in
 * drawing coordinates in _points, a white beam, direction arrows, a transparent hit area around
 * the line and a light-curtain marker at each end. Changes to the points, the direction or the
 * visibility are drawn through renderAll, which rebuilds the shadow, the shadow corners, the
 * corners and then the line and arrows in that order. Mouse handlers on these paths select the
 * line while it is unselected (Collapsed), and while it is selected (Visible) they drag the whole
 * line or one end point. CreateUILoi and FillUILoi convert the points back to camera coordinates
 * for storage, and IsDirty marks edits not yet written out.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Input;
using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// There are two sets of coordinates, shared by this class:
    /// Camera coordinates are coordinates in the camera picture.
    /// Drawing coordinates are coordinates in the drawing canvas.
    /// 
    /// In general, points in relation with the interface are in drawing coordinates and
    /// points that are related to the camera are in camera coordinates.
    /// 
    /// </summary>
    public class LOIDraw: SOIDraw
    {
        /// <summary>
        /// Height of an equilateral arrowhead whose sides are ARROWHEAD_WIDTH long: half the width
        /// is 5, and 5 × tan(60°) ≈ 8.66.
        /// </summary>
        public readonly double ARROWHEAD_HEIGHT = 5.0 * Math.Tan(Math.PI / 3); 
        /// <summary>
        /// Arrows per side of the line; makeArrowsGeometry splits the line into NUMBER_OF_ARROWS +
        /// 1 gaps so that no arrow sits on an end point.
        /// </summary>
        public const int NUMBER_OF_ARROWS = 4;
        public const double ARROW_HEIGHT = 20;
        public const double ARROWHEAD_WIDTH = 10;
        /// <summary>
        /// Gap between the line and the tip of each arrow, measured before rotation.
        /// </summary>
        public const double ARROW_DISTANCE_FROM_LOI = 6;
        /// <summary>
        /// Multiplier for the perpendicular distance in tryToSimulatePerspective when the line has
        /// no horizontal extent, because the dy/dx ratio used there would divide by zero.
        /// </summary>
        public const double VERY_FAR_DISTANCE_RATIO = 100;
        public double DEFAULT_LINE_WIDTH = 1;
        public double DEFAULT_ARROW_LINE_WIDTH = 2;
        /// <summary>
        /// Stroke of the unselected (Collapsed) line; the selected line uses DEFAULT_LINE_WIDTH
        /// with dashes instead.
        /// </summary>
        public const double UNSELECTED_LINE_WIDTH = 2;
        public const double DASH_LENGTH = 3;
        public const double INTER_DASH_LENGTH = 3;
        /// <summary>
        /// Full-size height and width of the light-curtain marker drawn at each end point; the
        /// height value also serves as the 60° skew limit in tryToSimulatePerspective.
        /// </summary>
        public const double LIGHT_CURTAIN_HEIGHT = 60;
        public const double LIGHT_CURTAIN_WIDTH = 10;
        /// <summary>
        /// Divisor applied to the beam length and the curtain height and width when drawing on a
        /// thumbnail.
        /// </summary>
        public const double IMAGE_TO_THUMBNAIL_RATIO = 4;
        /// <summary>
        /// Side of the invisible square grab area that makeShadowCorner places at each end point.
        /// </summary>
        public const double SHADOW_LINE_WIDTH = 40;

        /// <summary>
        /// True when crossings in both directions count; UILoi stores the inverse in IsDirectional.
        /// </summary>
        private bool _bidirectional;
        /// <summary>
        /// White copy of the beam geometry drawn under _drawingPath; renderLOIPath gives both paths
        /// the same Data.
        /// </summary>
        private Path _beamPath;
        /// <summary>
        /// Transparent quadrilateral around the line that widens the area where the mouse can
        /// select or drag it.
        /// </summary>
        private Path _shadowPath;

        // arrows to shows the direction of the crossing on a LOI.
        private Path _arrowsPath = new Path();

        // shadow corners
        List<Path> _shadowCorners = new List<Path>();
        /// <summary>
        /// makeCorner reads these brushes, so a new colour only shows after the next renderCorners:
        /// green when unselected, and a red outline on white when selected.
        /// </summary>
        Brush _strokeCornerBrush = Brushes.Green;
        Brush _fillCornerBrush = Brushes.Green;
        /// <summary>
        /// Kept per instance so a thumbnail can use a quarter of LIGHT_CURTAIN_HEIGHT (60 → 15).
        /// </summary>
        double _lightCurtainHeight = LIGHT_CURTAIN_HEIGHT;

        // Fat blue point used for debugging.
        private Rectangle _fatPoint;

        /// <summary>
        /// Creates a line at the points from GetDefaultLineInCameraCoordinates; IsDirty is set
        /// because this line has not been stored yet.
        /// </summary>
        public LOIDraw(Size cameraResolution, Canvas drawingArea, Visibility visibility)
        {
            _cameraResolution = cameraResolution;
            _drawingArea = drawingArea;
            initDefaultPoints();
            initPath(visibility);
            IsDirty = true;
        }

        // must be explicit about thumbnail image because it will sometimes equal the canvas size
        public LOIDraw(UILoi uiloi, Size cameraResolution, Canvas drawingArea, Visibility visibility, bool thumbnailImage)
        {
            _cameraResolution = cameraResolution;
            _drawingArea = drawingArea;
            // Set before the curtain height and before initPath, because each size divided by
            // IMAGE_TO_THUMBNAIL_RATIO reads this flag.
            _thumbnailImage = thumbnailImage;
            if (_thumbnailImage)
            {
                _lightCurtainHeight /= IMAGE_TO_THUMBNAIL_RATIO;
            }
            IsDirty = true;
            // A given UILoi supplies camera-coordinate points, which are clipped to the camera
            // size and then converted to drawing coordinates; its IsDirectional flag is inverted
            // into Bidirectional.
            if (uiloi != null)
            {
                _points.Add(uiloi.Point1);
                _points.Add(uiloi.Point2);
                limitPointsToCameraSize();
                convertPointsFromCameraToDrawingCoordinates();
                Soi = uiloi;
                Name = uiloi.Name;
                // Set before initPath so the first render draws the right arrows. The setter marks
                // the line dirty, so IsDirty is cleared afterwards because the drawing matches the
                // stored line.
                Bidirectional = !uiloi.IsDirectional;
                initPath(visibility);
                IsDirty = false;
            }
            else
            {
                // Without a UILoi the line falls back to the default points and stays dirty.
                initDefaultPoints();
                initPath(visibility);
            }
        }

        private void initDefaultPoints()
        {
            // The default points come in camera coordinates and are converted to drawing
            // coordinates in place.
            _points = GetDefaultLineInCameraCoordinates(_cameraResolution.Width, _cameraResolution.Height);
            convertPointsFromCameraToDrawingCoordinates();
        }
        /// <summary>
        /// Creates the paths and adds them in z-order: beam, line, arrows, then shadow; corners are
        /// later inserted relative to _drawingPath. The final Visibility assignment applies the
        /// colours and, for Visible or Collapsed, runs the first renderAll.
        /// </summary>
        private void initPath(Visibility visibility)
        {
            _beamPath = new Path();
            _beamPath.Stroke = Brushes.White;
            _beamPath.StrokeThickness = 1;
            Canvas.SetLeft(_beamPath, 0);
            Canvas.SetTop(_beamPath, 0);
            _drawingArea.Children.Add(_beamPath);

            _drawingPath = new Path();
            _drawingPath.IsHitTestVisible = true;
            _drawingPath.Cursor = Cursors.Hand;
            _drawingPath.MouseMove += onLOIPathMouseMove;
            _drawingPath.MouseLeftButtonUp += onLOIPathMouseLeftButtonUp;
            Canvas.SetLeft(_drawingPath, 0);
            Canvas.SetTop(_drawingPath, 0);
            _drawingArea.Children.Add(_drawingPath);  

            makeArrows();

            _arrowsPath.Cursor = Cursors.Hand;
            _arrowsPath.MouseMove += onLOIPathMouseMove;
            _arrowsPath.MouseLeftButtonUp += onLOIPathMouseLeftButtonUp;

            _shadowPath = new Path();
            Canvas.SetLeft(_shadowPath, 0);
            Canvas.SetTop(_shadowPath, 0);
            _drawingArea.Children.Add(_shadowPath);
            _shadowPath.Cursor = Cursors.Hand;
            // A transparent fill, unlike a null fill, makes the whole shadow area hit-testable, so
            // mouse events fire anywhere inside it.
            _shadowPath.Fill = Brushes.Transparent;
            _shadowPath.MouseMove += onLOIPathMouseMove;
            _shadowPath.MouseLeftButtonUp += onLOIPathMouseLeftButtonUp;
            
            Visibility = visibility;
        }

        #region Public

        /// <summary>
        /// Collapsed shows the line as unselected and Visible as selected; for these two states the
        /// setter restyles every part and rerenders.
        /// </summary>
        public override Visibility Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                _visibility = value;
                _beamPath.Visibility = value;
                // Collapsed keeps _drawingPath visible and hit-testable so that a click can still
                // reach RaiseOnSelected in onLOIPathMouseLeftButtonUp; only the style changes, to
                // solid green.
                if (_visibility == Visibility.Collapsed)
                {
                    _strokeCornerBrush = Brushes.Green;
                    _fillCornerBrush = Brushes.Green;
                    _drawingPath.Visibility = Visibility.Visible;
                    _drawingPath.IsHitTestVisible = true;
                    _drawingPath.Cursor = Cursors.Arrow;
                    _drawingPath.Fill = null;
                    _drawingPath.Stroke = Brushes.Green;
                    _drawingPath.StrokeThickness = UNSELECTED_LINE_WIDTH;
                    if (_thumbnailImage)
                    {
                        _drawingPath.StrokeThickness = UNSELECTED_LINE_WIDTH;
                    }
                    _drawingPath.StrokeDashArray = null; 
                    _arrowsPath.Stroke = Brushes.Green;
                    _arrowsPath.Fill = Brushes.Green;
                    _arrowsPath.Visibility = Visibility.Visible;
                    foreach (Path corner in _corners)
                    {
                        corner.Cursor = Cursors.Arrow;
                    }
                    renderAll();
                }
                else if (_visibility == Visibility.Visible)
                {
                    // Selected: red dashed line, white-filled red corners and move cursors, since
                    // drags only start in this state.
                    _strokeCornerBrush = Brushes.Red;
                    _fillCornerBrush = Brushes.White;
                    _drawingPath.IsHitTestVisible = true;
                    _drawingPath.Visibility = Visibility.Visible;
                    _drawingPath.Cursor = Cursors.Hand;
                    _drawingPath.Fill = null;
                    _drawingPath.Stroke = Brushes.Red;
                    _drawingPath.StrokeThickness = DEFAULT_LINE_WIDTH;
                    _drawingPath.StrokeDashArray = Dashes(DASH_LENGTH, INTER_DASH_LENGTH);
                    _arrowsPath.Stroke = Brushes.Red;
                    _arrowsPath.Fill = Brushes.Red;
                    foreach (Path corner in _corners)
                    {
                        corner.Visibility = Visibility.Visible;
                        corner.Cursor = Cursors.SizeAll;
                    }
                    renderAll();
                }
                else if (_visibility == Visibility.Hidden)
                {
                    // Hidden hides the line, the arrows and the corners without restyling or
                    // rerendering; the beam already follows through the assignment at the top of
                    // the setter.
                    _drawingPath.Visibility = Visibility.Hidden;
                    _arrowsPath.Visibility = Visibility.Hidden;
                    foreach (Path corner in _corners)
                    {
                        corner.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        public bool Bidirectional
        {
            get
            {
                return _bidirectional;
            }
            set
            {
                _bidirectional = value;
                // Changing the direction redraws only when the line is selected; otherwise the
                // next renderAll picks up the new arrows.
                if (Visibility == Visibility.Visible)
                {
                    renderAll();
                }
                IsDirty = true;
            }
        }

        /// <summary>
        /// Swaps the end points. This moves the one-way arrows to the other side of the line,
        /// because they are laid out and rotated from _points[0] toward _points[1].
        /// </summary>
        public void Flip()
        {
            flipPoints();
            renderAll();
            IsDirty = true;
        }
        
        public override void Close()
        {
            // Removes the visuals this class adds on top of the ones handled by base.Close.
            base.Close();
            _drawingArea.Children.Remove(_arrowsPath);
            _drawingArea.Children.Remove(_beamPath);
            _drawingArea.Children.Remove(_shadowPath);
            clearShadowCorners();
        }

        public UILoi CreateUILoi()
        {
            UILoi uiloi = new UILoi();
            FillUILoi(uiloi);
            return uiloi;
        }

        public void FillUILoi(UILoi uiloi)
        {
            // Writes the name, the end points converted back to camera coordinates and the
            // inverted direction flag into an existing UILoi. points[0] and points[1] follow the
            // current order, so a Flip is kept.
            uiloi.Name = Name;
            List<Point> points = getPointsFromDrawingToCameraCoordinates();
            uiloi.Point1 = points[0];
            uiloi.Point2 = points[1];
            uiloi.IsDirectional = !_bidirectional;
            uiloi.ConvertToRaw();
        }
        #endregion

        #region Private

        private void renderAll()
        {
            // The shadow is rebuilt first. Shadow corners are appended on top of the canvas,
            // corners are inserted relative to _drawingPath, and the line and arrows come last.
            _shadowPath.Data = makeShadowGeometry(); //needs to be before the points and corners
            renderShadowCorners(onCornerMouseMove);
            renderCorners(onCornerMouseMove);
            renderLOIPath();
        }
        
        //to be used in computing the bidirectional arrows position
        private void rotateArrows()
        {
            double theta;
            // The arrow geometry is built as if the line ran horizontally to the right from
            // _points[0]. A rotation about _points[0] by the signed angle from +X to the line lays
            // it along the real line. For example, with _points[1] straight below _points[0],
            // theta is 90, because WPF's Y grows downward.
            Point horizontal = _points[0] + new Vector(1, 0);
            theta = Vector.AngleBetween(horizontal - _points[0], _points[1] - _points[0]);
            RotateTransform t = new RotateTransform(theta, _points[0].X, _points[0].Y);
            TransformGroup TG = new TransformGroup();
            TG.Children.Add(t);
            _arrowsPath.RenderTransform = TG;
        }

        private void renderLOIPath()
        {
            // Beam and line share one geometry, with the white beam drawn under the clickable
            // line. Both cursors fall back to the arrow when the line cannot be dragged.
            _beamPath.Data = _drawingPath.Data = makeIQBeamGeometry();
            _arrowsPath.Visibility = Visibility.Visible;
            if (_thumbnailImage || Visibility != Visibility.Visible)
            {
                _arrowsPath.Cursor = Cursors.Arrow;
                _drawingPath.Cursor = Cursors.Arrow;
            }
            renderArrows();
        }

        /// <summary>
        /// get _shadowPath geometry
        /// </summary>
        /// <returns>shadow Geometry</returns>
        private Geometry makeShadowGeometry()
        {
            // Each end gets two points ARROW_HEIGHT (20) away from the line, one on each side as
            // chosen by the boolean, and the four points form the band that makes up the shadow.
            Point rightUp = ROIGeometry.PointOnPerpendicular(_points[1], _points[0], ARROW_HEIGHT, true);
            Point rightDown = ROIGeometry.PointOnPerpendicular(_points[1], _points[0], ARROW_HEIGHT, false);
            Point leftDown = ROIGeometry.PointOnPerpendicular(_points[0], _points[1], ARROW_HEIGHT, true);
            Point leftUp = ROIGeometry.PointOnPerpendicular(_points[0], _points[1], ARROW_HEIGHT, false);
            List<Point> points = new List<Point>() { rightUp, leftDown, leftUp, rightDown };
            Geometry geometry = ROIGeometry.MakePolygonGeometry(points);
            return geometry;
        }

        private Geometry makeIQBeamGeometry()
        {
            // Builds six points: both ends, plus copies raised by beamLength and by 2 ×
            // beamLength. Even indices are copies of _points[0] and odd ones of _points[1], so
            // joining every even point to every odd one gives 9 lines: three parallel rungs plus
            // crossing diagonals. Full size uses 27.5 and a thumbnail 6.875; the raise is straight
            // up in canvas Y, not perpendicular to the line.
            List<Point> points = new List<Point>();
            points.Add(_points[0]);
            points.Add(_points[1]);
            double beamLength = 27.5;
            
            if (_thumbnailImage)
            {
                beamLength /= IMAGE_TO_THUMBNAIL_RATIO;
            }
            points.Add(new Point(_points[0].X, _points[0].Y - beamLength));
            points.Add(new Point(_points[1].X, _points[1].Y - beamLength));
            points.Add(new Point(_points[0].X, _points[0].Y - 2 * beamLength));
            points.Add(new Point(_points[1].X, _points[1].Y - 2 * beamLength));
            
            GeometryGroup re = new GeometryGroup();
            //draw all the lines between the even index and all the odd indices
            for (int even = 0; even < points.Count; even += 2)
            {
                for (int odd = 1; odd < points.Count; odd += 2)
                {
                    re.Children.Add(new LineGeometry(points[even], points[odd]));
                }
            }
            return re;
        }

        private void renderArrows()
        {
            // The arrows are rebuilt on each call, laid out horizontally and then rotated onto the
            // line.
            if (Bidirectional)
            {
                _arrowsPath.Data = makeBidirectionalGeometry();
            }
            else
            {
                _arrowsPath.Data = makeMonodirectionalGeometry();
            }
            rotateArrows();
        }
        private void makeArrows()
        {
            // Styles the arrows path and adds it to the canvas once; renderArrows only replaces
            // its Data.
            _arrowsPath.Stroke = Brushes.Red;
            _arrowsPath.Fill = Brushes.Red;
            _arrowsPath.StrokeThickness = DEFAULT_ARROW_LINE_WIDTH;
            _drawingArea.Children.Add(_arrowsPath);
        }

        private Geometry tryToSimulatePerspective(Geometry geometry, Point arrowPoint)
        {
            // Skews an arrow so it leans like a marker seen in perspective. theta is the line
            // angle, and the arrow's horizontal offset from _points[0] is projected along the line
            // to get farAway. A point on the perpendicular through the midpoint, half the line
            // length away and scaled up for steep lines, serves as the reference; the skew is 90
            // minus the angle at farAway between _points[1] and that point.
            if (_drawingArea != null)
            {
                double theta = Vector.AngleBetween(new Point(_points[0].X + 1, _points[0].Y) - _points[0], this._points[1] - this._points[0]);
                double thetaRad = theta * Math.PI / 180;
                double opposite = Math.Abs(arrowPoint.X - _points[0].X);//from LOI to arrow, y doesn't change 
                double verticalLength = Math.Sin(thetaRad) * opposite;
                double horizontalLength = Math.Cos(thetaRad) * opposite;
                Point farAway = new Point(_points[0].X + horizontalLength, _points[0].Y + verticalLength); //opposite point for the angle (theta)
                double distanceToMiddlePoint = (_points[0] - _points[1]).Length / 2; //the longer it is the smaller the skewness
                double horizontalLengthFromPoint0 = Math.Abs(_points[0].X - _points[1].X);
                double verticalLengthFromPoint0 = Math.Abs(_points[0].Y - _points[1].Y);
                // A vertical line has dx = 0, so the distance is multiplied by 100. For a line
                // steeper than 45°, for example dx 10 and dy 40, the distance is multiplied by 4.
                if (horizontalLengthFromPoint0 == 0)
                {
                    distanceToMiddlePoint *= VERY_FAR_DISTANCE_RATIO;
                }
                else if (verticalLengthFromPoint0 > horizontalLengthFromPoint0)//try to fix the arrows when the line is vertical
                {
                    distanceToMiddlePoint *= verticalLengthFromPoint0 / horizontalLengthFromPoint0;
                }

                Point middlePoint = ROIGeometry.Midpoint(_points[0], _points[1]);
                Point pointOnPerpendicular = ROIGeometry.PointOnPerpendicular(_points[0], middlePoint, distanceToMiddlePoint, true);
                theta = 90 - Vector.AngleBetween(_points[1] - farAway, pointOnPerpendicular - farAway);
                // Clamps skews near ±90°, where tan grows without bound and the arrows would
                // stretch very far: (60, 90] becomes 60, (90, 120] becomes 120, [-90, -60) becomes
                // -60 and [-120, -90) becomes -120. C#'s % keeps the sign, so negative angles
                // reach the second pair of checks.
                if (theta % 180 > LIGHT_CURTAIN_HEIGHT && theta % 180 <= 90)
                {
                    theta = LIGHT_CURTAIN_HEIGHT;
                }
                else if (theta % 180 > 90 && theta % 180 <= 120)
                {
                    theta = 120;
                }
                //negative angles
                if (theta % 180 >= -90 && theta % 180 < -60)
                {
                    theta = -60;
                }
                else if (theta % 180 >= -120 && theta % 180 < -90)
                {
                    theta = -120;
                }                
                // The skew is applied about the arrow tip and replaces any earlier transform; the
                // same geometry object is changed and returned.
                geometry.Transform = new SkewTransform(theta, 0, arrowPoint.X, arrowPoint.Y);
            }
            return geometry;
        }
        
        private void drawFatPoint(Point point)
        {
            // Debug marker: the 10×10 blue rectangle is created and added on the first call and
            // only moved afterwards, with its top-left corner at point.
            if (_fatPoint == null)
            {
                _fatPoint = new Rectangle();
                _fatPoint.Fill = Brushes.Blue;
                _fatPoint.Width = 10;
                _fatPoint.Height = 10;
                _drawingArea.Children.Add(_fatPoint);
            }
            Canvas.SetLeft(_fatPoint, point.X);
            Canvas.SetTop(_fatPoint, point.Y);
            
        }

        private Geometry makeOneArrowGeometry(Point arrowPoint, int direction)
        {
            // direction 1 draws upward in the unrotated frame and -1 draws downward. The shaft
            // runs ARROW_HEIGHT from arrowPoint away from the line. The head is a triangle with
            // its tip at arrowPoint and a base ARROWHEAD_WIDTH wide at ARROWHEAD_HEIGHT, so each
            // arrow points toward the line.
            LineGeometry refLine = new LineGeometry(arrowPoint, new Point(arrowPoint.X, arrowPoint.Y - direction * ARROW_HEIGHT));
            Point leftPoint = new Point(arrowPoint.X - ARROWHEAD_WIDTH / 2, 
                arrowPoint.Y - direction * ARROWHEAD_HEIGHT);
            Point rightPoint = new Point(arrowPoint.X + ARROWHEAD_WIDTH / 2, 
                arrowPoint.Y - direction * ARROWHEAD_HEIGHT);
            Geometry polyGeometry = ROIGeometry.MakePolygonGeometry( new List<Point> { arrowPoint, leftPoint, rightPoint});
            GeometryGroup GG = new GeometryGroup();
            GG.Children.Add(refLine);
            GG.Children.Add(polyGeometry);
            tryToSimulatePerspective(GG, arrowPoint);
            return GG;
        }

        private Geometry makeSeveralArrowsGeometry(int numOfArrows, Point leftArrowPoint, double interArrowDistance, int direction)
        {
            GeometryGroup GG = new GeometryGroup();
            // The arrows sit at equal steps to the right of leftArrowPoint, all at the same Y.
            for (int i = 0; i < numOfArrows; i++)
            {
                Point pointToTheRightofLeftArrow = new Point(leftArrowPoint.X + interArrowDistance * i, leftArrowPoint.Y);
                Geometry oneArrowGeometry = makeOneArrowGeometry(pointToTheRightofLeftArrow, direction);
                GG.Children.Add(oneArrowGeometry);
            }
            return GG;
        }
       
        private Geometry makeArrowsGeometry(int direction)
        {
            // the lenght of the whole segment should be able to fit in 4 arrows
            double arrowSegmentLength = (_points[1] - _points[0]).Length;
            double interArrowDistance = arrowSegmentLength / (NUMBER_OF_ARROWS +1);//added an extra to give more white space
            Point leftArrowPoint = new Point(_points[0].X + interArrowDistance, _points[0].Y - direction * ARROW_DISTANCE_FROM_LOI); 
            return makeSeveralArrowsGeometry(NUMBER_OF_ARROWS, leftArrowPoint, interArrowDistance, direction);
        }

        private Geometry makeMonodirectionalGeometry()
        {
            return makeArrowsGeometry(1);
        }

        private Geometry makeBidirectionalGeometry()
        {
            // Both rows go into one group so that a single path holds arrows on each side of the
            // line.
            Geometry upArrow = makeArrowsGeometry(1);
            Geometry downArrow = makeArrowsGeometry(-1);//Downards
            return new GeometryGroup() { Children = { upArrow, downArrow } };
        }

        //to be used in flipping a LOI
        public void flipPoints()
        {
            // Only swaps the points; the caller must render and mark the line dirty, as Flip does.
            Point point = _points[0];
            _points[0] = _points[1];
            _points[1] = point;
        }

        #endregion
        
        #region Event Handlers

        private void onLOIPathMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click selects the line only while it is unselected; clicks on a line that is
            // already selected do nothing here.
            if (_visibility == Visibility.Collapsed)
            {
                RaiseOnSelected();
            }
        }
        
        //drag gets started by dragging either the path or the bounding box
        private void onLOIPathMouseMove(object sender, MouseEventArgs e)
        {
            // A drag of the whole line starts only with the left button held on a selected line.
            // _dragDelta is reset so no stale offset is used, and renderAll rebuilds everything
            // once doDragDrop returns.
            if (e.LeftButton == MouseButtonState.Pressed && Visibility == Visibility.Visible)
            {
                _dragPrior = e.GetPosition(_drawingArea);
                _dragDelta = new Vector(0, 0);
                doDragDrop(onLOIPathDrag);
                renderAll();
            }
        }

        //both the loi and the enclosing rectangle translate together, but must remain "congruent"
        private void onLOIPathDrag(object sender, DragEventArgs e)
        {
            Point dragCurrent = e.GetPosition(_drawingArea);

            // camera jiggle
            if (Math.Abs(dragCurrent.X - _dragPrior.X) > 3 | Math.Abs(dragCurrent.Y - _dragPrior.Y) > 3)
            {
                // Moves of 3 pixels or less on both axes are ignored. Example: prior (100,100) and
                // current (102,105) give a delta of (2,5), because dy exceeds 3.
                _dragDelta = dragCurrent - _dragPrior;

                // move only if both coordinates stay inside the drawing area
                if (getBoundingGeometry().FillContains(_points[0] + _dragDelta)
                    && getBoundingGeometry().FillContains(_points[1] + _dragDelta)
                    )
                {
                    // Both ends are checked after the move, so the line keeps its length and
                    // angle; if either end would leave the bounding geometry, the line stays where
                    // it is.
                    _points[0] = _points[0] + _dragDelta;
                    _points[1] = _points[1] + _dragDelta;
                    IsDirty = true;

                    // only if there's been some noticeable motion
                    renderAll();
                }

                // The reference point moves even when the line did not, so the next delta is
                // measured from here and a rejected move is not retried.
                _dragPrior = dragCurrent;
            }
        }

        //drag of a single end point of the LOI
        private void onCornerMouseMove(object sender, MouseEventArgs e)
        {
            // End points can only be dragged while the line is selected.
            if (_visibility != Visibility.Visible)
            {
                return;
            }
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _dragPrior = e.GetPosition(_drawingArea);
                // The corner's Tag gives the index into _points; a negative index means no drag
                // starts.
                _dragIndex = dragIndexFromTag(sender);
                if (_dragIndex >= 0)
                {
                    doDragDrop(onCornerDrag);
                    renderAll();
                }
            }
        }

        private void onCornerDrag(object sender, DragEventArgs e)
        {
            // Moves one end point to the cursor if the cursor is inside the bounding geometry.
            // Only that corner, the line and the arrows are redrawn here; the shadow and the
            // shadow corners wait for the renderAll in onCornerMouseMove.
            Point dragCurrent = e.GetPosition(_drawingArea);

            // camera jiggle
            if (Math.Abs(dragCurrent.X - _dragPrior.X) > 3 || Math.Abs(dragCurrent.Y - _dragPrior.Y) > 3)
            {
                if (getBoundingGeometry().FillContains(dragCurrent))
                {
                    // Unlike the whole-line drag, the reference point only moves when the end
                    // point is accepted.
                    _dragPrior = dragCurrent;
                    _points[_dragIndex] = dragCurrent;
                    _corners[_dragIndex].Data = makeCornerGeometry(dragCurrent);
                    IsDirty = true;
                    renderLOIPath();
                }
            }
        }

        #endregion

        //used in making the shadow and the light curtain
        protected override void renderCorners(MouseEventHandler handler)
        {
            // Corners are created in _points order, and each gets the current _corners count as
            // its index.
            clearCorners();
            foreach (Point point in _points)
            {
                Path newCorner = makeCorner(_corners.Count, point, handler);
                // Each corner is inserted at one less than _drawingPath's index, so it is drawn
                // beneath _drawingPath and beneath the item just before it.
                int newIndex = _drawingArea.Children.IndexOf(_drawingPath) - 1; 
                _drawingArea.Children.Insert(newIndex, newCorner);
            }
        }
        
        protected override Path makeCorner(int index, Point point, MouseEventHandler handler)
        {
            // Colours come from the brush fields set by the Visibility setter, and the move cursor
            // shows only when the line is selected. Tag and list position both hold index, which
            // onCornerMouseMove reads back to find the point to move.
            Path corner = new Path();
            corner.Data = makeCornerGeometry(point);
            Canvas.SetLeft(corner, 0);
            Canvas.SetTop(corner, 0);
            corner.StrokeThickness = 3;
            corner.Fill = _fillCornerBrush;
            corner.Stroke = _strokeCornerBrush;
            //this corner will always be the light curtain top
            corner.Cursor = Cursors.SizeAll;
            if (_visibility != Visibility.Visible )
            {
                corner.Cursor = Cursors.Arrow;
            }
            corner.Tag = index;
            _corners.Insert(index, corner);
            if (handler != null)
            {
                corner.MouseMove += handler;
            }
            corner.MouseLeftButtonUp += onLOIPathMouseLeftButtonUp;
            return corner;
        }

        /// <summary>
        /// get the corner geometry
        /// </summary>
        /// <param name="point">decides light curtain location</param>
        /// <returns>light curtain geometry</returns>
        protected override Geometry makeCornerGeometry(Point point)
        {
            // The marker is a rectangle LIGHT_CURTAIN_WIDTH wide, centred horizontally on the
            // point and rising _lightCurtainHeight above it: 10 × 60 at full size and 2.5 × 15 on
            // a thumbnail. The anchor first passes through stayAwayFromBorder with half the width
            // as margin.
            double lightCurtainWidth = LIGHT_CURTAIN_WIDTH / 2;
            if (_thumbnailImage)
            {
                lightCurtainWidth /= IMAGE_TO_THUMBNAIL_RATIO;
            }
            Point point2 = stayAwayFromBorder(point, lightCurtainWidth);
            List<Point> points = new List<Point>();
            points.Add(new Point(point2.X + lightCurtainWidth, point2.Y));
            points.Add(new Point(point2.X - lightCurtainWidth, point2.Y));
            points.Add(new Point(points[1].X, points[1].Y - _lightCurtainHeight));
            points.Add(new Point(points[0].X, points[0].Y - _lightCurtainHeight));
            return ROIGeometry.MakePolygonGeometry(points);
        }
        
        protected Point stayAwayFromBorder(Point point, double marginX, double marginY)
        {
            // Clamps point so it stays at least marginX from the left and right edges and at least
            // marginY from the top and bottom of the canvas. Example: on a canvas 320 wide with
            // marginX 5, X = 318 becomes 315 and X = 2 becomes 5.
            Point re = point;
            if (re.X < marginX)
            {
                re.X = marginX;
            }
            if (re.Y < marginY)
            {
                re.Y = marginY;
            }
            if (re.X > _drawingArea.Width - marginX)
            {
                re.X = _drawingArea.Width - marginX;
            }
            if (re.Y > _drawingArea.Height - marginY)
            {
                re.Y = _drawingArea.Height - marginY;
            }
            return re;
        }

        private void clearShadowCorners()
        {
            // Removes every shadow corner from the canvas and empties the list, so
            // renderShadowCorners never leaves stale copies behind.
            foreach (Path shadowCorner in _shadowCorners)
            {
                _drawingArea.Children.Remove(shadowCorner);
            }
            _shadowCorners.Clear();
        }

        //allow cursor to leave the shadowCorner without deselecting it.
        private void renderShadowCorners(MouseEventHandler handler) 
        {
            // Shadow corners are appended last, so they sit above the other parts and receive the
            // mouse first near an end point. They use the same corner handler, so grabbing one
            // drags that end.
            clearShadowCorners();
            for (int i = 0; i < _points.Count; i++)
            {
                Path newCorner = makeShadowCorner(i, _points[i], handler);
                _drawingArea.Children.Add(newCorner);
                _shadowCorners.Insert(i, newCorner);
            }
        }

        private Path makeShadowCorner(int index, Point point, MouseEventHandler handler)
        {
            // An invisible SHADOW_LINE_WIDTH square at the end point. Fill and stroke are both
            // transparent, so it stays hit-testable while unseen, and its Tag holds the same index
            // as the matching corner.
            Path corner = new Path();
            corner.Data = ROIGeometry.MakeRectangleGeometry(point, SHADOW_LINE_WIDTH, SHADOW_LINE_WIDTH);
            //to initialize it, it's being translated later
            Canvas.SetLeft(corner, 0);
            Canvas.SetTop(corner, 0);
            corner.StrokeThickness = 3;
            corner.Fill = Brushes.Transparent;
            corner.Stroke = Brushes.Transparent;
            corner.Cursor = Cursors.SizeAll;
            if (Visibility != Visibility.Visible)//A LOI should be rendered before this handler runs. Unless the LOI is being dragged. 
            {
                corner.Cursor = Cursors.Arrow;
            }
            corner.Tag = index;
            if (handler != null)
            {
                corner.MouseMove += handler;
            }
            corner.MouseLeftButtonUp += onLOIPathMouseLeftButtonUp;
            return corner;
        }
    }
}
