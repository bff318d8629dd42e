/*
 * Draws one region or line overlay for a camera onto an inner canvas, scaled to keep the camera's
 * aspect ratio within the control. AddSoi sizes DrawingCanvas first, then draws either a polygon
 * region with the Complement path or a line. Complement reshapes its rectangle to the current
 * canvas size each time it is read, so it must be read after sizing. Clear empties the canvas's
 * children.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    public partial class SoiCanvas : UserControl
    {
        Path _complement = new Path();

        public SoiCanvas()
        {
            InitializeComponent();
        }

        public void AddSoi( UISoi uiSoi )
        {
            UICamera camera = uiSoi.Camera;

            // With no camera nothing is drawn and the canvas keeps its previous size.
            if (camera != null)
            {
                Size size = new Size((double)camera.ResolutionWidth, (double)camera.ResolutionHeight);
                var bounds = new Rect(0, 0, (double)camera.ResolutionWidth, (double)camera.ResolutionHeight);
                // Scales the camera frame to fit this control's Width and Height; the unscaled
                // size still goes to the draw calls below.
                bounds = MiscUtils.KeepAspectWithinSize(bounds, Width, Height);

                DrawingCanvas.Width = bounds.Width;
                DrawingCanvas.Height = bounds.Height;
                
                var uiRoi = uiSoi as UIRoi;

                // A region without a polygon falls through to the line check.
                if (uiRoi != null && uiRoi.Polygon != null)
                {
                    ROIPolygon.ShowRoi(size, DrawingCanvas, uiRoi, Complement, 0.5);
                    return;
                }

                UILoi uiLoi = uiSoi as UILoi;

                if ( uiLoi != null )
                {
                    // don't use complement here - it dims out the area overall so it's hard to cross reference with
                    // the image
                    new LOIDraw(uiLoi, size, DrawingCanvas, Visibility.Collapsed, true);
                }
            }
        }
        
        public void Clear()
        {
            DrawingCanvas.Children.Clear();
        }

        public Path Complement
        {
            get
            {
                ComplementPath.Data = new RectangleGeometry(new Rect(0.0, 0.0, DrawingCanvas.Width, DrawingCanvas.Height));

                return ComplementPath; 
            }
        }
        private void SetLineStyle(Path path)
        {
            path.Stroke = System.Windows.Media.Brushes.White;
            path.StrokeThickness = 1;
            path.StrokeDashArray = SOIDraw.DefaultDashes;
        }
    }
}
