using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The drawn shape of a scene-of-interest region (ROIPolygon, LOIDraw) on a drawing canvas.
    /// Points are kept in drawing coordinates; camera coordinates are those of the camera picture.
    /// Collapsed shows the shape unselected, Visible is edit mode, Hidden hides it.
    /// </summary>
    public abstract class SOIDraw
    {
        public delegate void OnSelectedHandler(SOIDraw selectedSOIDraw);

        /// <summary>
        /// Raised when a shown but unselected shape is clicked.
        /// </summary>
        public event OnSelectedHandler OnSelected;

        protected Size _cameraResolution;
        protected Canvas _drawingArea;
        protected List<Point> _points = new List<Point>();
        protected bool _thumbnailImage;
        protected Path _drawingPath;
        protected Visibility _visibility = Visibility.Hidden;
        protected List<Path> _corners = new List<Path>();
        protected Geometry _boundingGeometry;

        // drag
        protected Point _dragPrior;
        protected Point _dragOrigin;
        protected Vector _dragDelta;
        protected int _dragIndex = -1;

        private bool _isDirty;

        public UISoi Soi { get; set; }

        public string Name { get; set; }

        public abstract Visibility Visibility { get; set; }

        public virtual bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// Only regions have direction-of-travel arrows; other shapes ignore it.
        /// </summary>
        public virtual bool ShowDotArrows
        {
            set { }
        }

        /// <summary>
        /// The shape as drawn, in drawing coordinates.
        /// </summary>
        public Geometry Geometry
        {
            get { return _drawingPath != null ? _drawingPath.Data : null; }
        }

        public static DoubleCollection DefaultDashes
        {
            get { return Dashes(3, 3); }
        }

        public static DoubleCollection Dashes(double dashLength, double interDashLength)
        {
            return new DoubleCollection { dashLength, interDashLength };
        }

        /// <summary>
        /// The default region covers the whole camera picture: top-left, top-right,
        /// bottom-right, bottom-left.
        /// </summary>
        public static List<Point> GetFullDefaultROIInCameraCoordinates(double width, double height)
        {
            return makeRectangularPolygon(new Rect(0, 0, width, height));
        }

        /// <summary>
        /// The default line crosses the middle half of the picture horizontally, at half height.
        /// </summary>
        public static List<Point> GetDefaultLineInCameraCoordinates(double width, double height)
        {
            return new List<Point> { new Point(Math.Round(width / 4), Math.Round(height / 2)), new Point(Math.Round(width * 3 / 4), Math.Round(height / 2)) };
        }

        /// <summary>
        /// Removes the shape's path and corners from the canvas.
        /// </summary>
        public virtual void Close()
        {
            clearCorners();
            if (_drawingArea != null && _drawingPath != null)
            {
                _drawingArea.Children.Remove(_drawingPath);
            }
        }

        protected void RaiseOnSelected()
        {
            OnSelectedHandler handler = OnSelected;
            if (handler != null)
            {
                handler(this);
            }
        }

        /// <summary>
        /// Points outside the camera picture are moved onto its border.
        /// </summary>
        protected void limitPointsToCameraSize()
        {
            for (int i = 0; i < _points.Count; ++i)
            {
                _points[i] = new Point(
                    Math.Max(0, Math.Min(_cameraResolution.Width, _points[i].X)),
                    Math.Max(0, Math.Min(_cameraResolution.Height, _points[i].Y)));
            }
        }

        protected void convertPointsFromCameraToDrawingCoordinates()
        {
            double scaleX = _drawingArea.Width / _cameraResolution.Width;
            double scaleY = _drawingArea.Height / _cameraResolution.Height;
            for (int i = 0; i < _points.Count; ++i)
            {
                _points[i] = new Point(_points[i].X * scaleX, _points[i].Y * scaleY);
            }
        }

        /// <summary>
        /// Camera coordinates are whole pixels, so a shape read from a region and not moved gives
        /// back the region's own points.
        /// </summary>
        protected List<Point> getPointsFromDrawingToCameraCoordinates()
        {
            double scaleX = _cameraResolution.Width / _drawingArea.Width;
            double scaleY = _cameraResolution.Height / _drawingArea.Height;
            List<Point> points = new List<Point>(_points.Count);
            foreach (Point point in _points)
            {
                points.Add(new Point(Math.Round(point.X * scaleX), Math.Round(point.Y * scaleY)));
            }
            return points;
        }

        protected static List<Point> makeRectangularPolygon(Rect rect)
        {
            return new List<Point> { rect.TopLeft, rect.TopRight, rect.BottomRight, rect.BottomLeft };
        }

        protected static List<Point> makeRectangularPolygonWithMargin(double width, double height, double margin)
        {
            return makeRectangularPolygon(new Rect(new Point(margin, margin), new Point(width - margin, height - margin)));
        }

        /// <summary>
        /// Where the shape may be moved: the whole canvas unless a subclass sets another geometry.
        /// </summary>
        protected virtual Geometry getBoundingGeometry()
        {
            if (_boundingGeometry != null)
            {
                return _boundingGeometry;
            }
            return new RectangleGeometry(new Rect(0, 0, _drawingArea.Width, _drawingArea.Height));
        }

        protected Point stayAwayFromBorder(Point point, double margin)
        {
            Point re = point;
            re.X = Math.Max(margin, Math.Min(_drawingArea.Width - margin, re.X));
            re.Y = Math.Max(margin, Math.Min(_drawingArea.Height - margin, re.Y));
            return re;
        }

        protected void clearCorners()
        {
            foreach (Path corner in _corners)
            {
                _drawingArea.Children.Remove(corner);
            }
            _corners.Clear();
        }

        /// <summary>
        /// One corner per point, its Tag being the point's index.
        /// </summary>
        protected virtual void renderCorners(MouseEventHandler handler)
        {
            clearCorners();
            for (int i = 0; i < _points.Count; ++i)
            {
                Path corner = makeCorner(i, _points[i], handler);
                _corners.Add(corner);
                _drawingArea.Children.Add(corner);
            }
        }

        protected virtual Path makeCorner(int index, Point point, MouseEventHandler handler)
        {
            Path corner = new Path();
            corner.Data = makeCornerGeometry(point);
            Canvas.SetLeft(corner, 0);
            Canvas.SetTop(corner, 0);
            corner.StrokeThickness = 1;
            corner.Fill = Brushes.White;
            corner.Stroke = Brushes.Red;
            corner.Cursor = Cursors.SizeAll;
            corner.Visibility = _visibility == Visibility.Visible ? Visibility.Visible : Visibility.Hidden;
            corner.Tag = index;
            if (handler != null)
            {
                corner.MouseMove += handler;
            }
            return corner;
        }

        protected virtual Geometry makeCornerGeometry(Point point)
        {
            double halfSide = 4;
            return ROIGeometry.MakeRectangleGeometry(stayAwayFromBorder(point, halfSide), 2 * halfSide, 2 * halfSide);
        }

        protected int dragIndexFromTag(object sender)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null && element.Tag is int)
            {
                return (int)element.Tag;
            }
            return -1;
        }

        /// <summary>
        /// Runs a drag on the canvas until the mouse button is released, handing each move to
        /// the handler.
        /// </summary>
        protected void doDragDrop(DragEventHandler handler)
        {
            bool allowDrop = _drawingArea.AllowDrop;
            _drawingArea.AllowDrop = true;
            _drawingArea.DragOver += handler;
            try
            {
                DragDrop.DoDragDrop(_drawingArea, this, DragDropEffects.Move);
            }
            finally
            {
                _drawingArea.DragOver -= handler;
                _drawingArea.AllowDrop = allowDrop;
            }
        }
    }
}
