/*
 * Draws a semi-transparent, rounded copy of a dragged element in the adorner layer and keeps the
 * copy's center on a given point. The constructor paints a rectangle with a brush of the element.
 * SetPosition stores an offset, and GetDesiredTransform adds that offset after the layer's own
 * transform.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TelviTec.FusionView.UILogic
{
    public class DragAdorner : Adorner
    {
        private Rectangle _dragRect = new Rectangle();
        private UIElement _dragElement;
        private Point _center;
        private Point _pos;
        private const double opacity = 0.7;

        public DragAdorner(UIElement adornedElement, FrameworkElement dragElement) : base(adornedElement)
        {
            _dragRect.RadiusX = _dragRect.RadiusY = 2;
            // Width falls back to ActualWidth when Width is NaN, as it is for an auto-sized
            // element. An auto element rendered at 120×40 gives a 120×40 rectangle with its center
            // at (60, 20).
            _dragRect.Width = double.IsNaN(dragElement.Width) ? dragElement.ActualWidth : dragElement.Width;
            _dragRect.Height = double.IsNaN(dragElement.Height) ? dragElement.ActualHeight : dragElement.Height;
            _dragRect.Fill = new VisualBrush(dragElement);
            _dragRect.Opacity = opacity;

            _center.X = _dragRect.Width / 2;
            _center.Y = _dragRect.Height / 2;
            _dragElement = _dragRect;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Stores the top-left offset that centers the copy on pos: with center (60, 20), pos (200,
        /// 100) gives (140, 80). The value is only stored and takes effect when GetDesiredTransform
        /// is next queried.
        /// </summary>
        public void SetPosition(Point pos)
        {
            _pos.X = pos.X - _center.X;
            _pos.Y = pos.Y - _center.Y;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(_pos.X, _pos.Y));

            return result;
        }

        /// <summary>
        /// The rectangle is the only visual child, so it is returned for any index.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _dragElement;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _dragElement.Measure(constraint);
            return _dragElement.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _dragElement.Arrange(new Rect(_dragElement.DesiredSize));
            return finalSize;
        }
    }
}
