/*
 * Draws a rotatable arrow from two alternative shapes, the narrow xArrow and the wide xWideArrow,
 * with one of them visible at a time. Angle rotates the whole grid, shifted by AngleOffset.
 * IsEnabled recolours only the narrow arrow, while Color recolours both. Setters write straight to
 * the XAML elements and nothing is reapplied later, so the last setter called wins, and
 * AngleOffset must be set before Angle to take effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for DOTArrow.xaml
    /// </summary>
    public partial class DOTArrow : UserControl
    {
        //---------------------------------------------------------------------------------------------------------
        // Fields
        //---------------------------------------------------------------------------------------------------------
        #region Fields
        private double _angleOffset = 0;
        #endregion

        //---------------------------------------------------------------------------------------------------------
        // Public methods
        //---------------------------------------------------------------------------------------------------------
        #region Public methods
        public DOTArrow()
        {
            InitializeComponent();

            // Runs this class's IsEnabled setter, so the narrow arrow starts white at 0.3 opacity.
            IsEnabled = false;     // this will set appropriate UI colors
            // Applies the initial transform; with the offset still 0 this means no rotation.
            Angle = 0;
            // narrow arrow is default
            xWideArrow.Visibility = Visibility.Hidden;
        }
        #endregion

        //---------------------------------------------------------------------------------------------------------
        // Properties
        //---------------------------------------------------------------------------------------------------------
        #region Properties
        public bool IsEnabled
        {
            get { return base.IsEnabled; }
            // This property hides the inherited IsEnabled rather than overriding it, so the
            // recolouring runs only when it is set through a DOTArrow-typed reference. Enabled
            // gives red at full opacity, disabled gives white at 0.3.
            set
            {
                base.IsEnabled = value;
                xArrow.Stroke = value ? Brushes.Red : Brushes.White;
                xArrow.Fill = value ? Brushes.Red : Brushes.White;
                xArrow.Opacity = value ? 1 : 0.3;
            }
        }
        public double Angle
        {
            // RotateTransform turns clockwise for positive angles, so the value is negated to make
            // positive angles counter-clockwise; e.g. Angle 30 with AngleOffset 90 gives a
            // rotation of 60. Each call replaces the earlier transform on xGrid.
            set { xGrid.RenderTransform = new RotateTransform(-value + _angleOffset); }
        }
        public double AngleOffset
        {
            // Only stored; it takes effect on the next Angle assignment.
            set { _angleOffset = value; }
        }
        public Point RenderTransformOrigin
        {
            get { return xArrow.RenderTransformOrigin; }
            // Forwards to xArrow only; xWideArrow keeps its own origin.
            set { xArrow.RenderTransformOrigin = value; }
        }
        public System.Windows.Media.Geometry Data
        {
            // Returns the narrow arrow's geometry even while the wide arrow is showing.
            get { return xArrow.Data; }
        }
        public Brush Color
        {
            set
            {
                // These colours stay until IsEnabled is set again, which recolours xArrow only.
                xArrow.Stroke = value;
                xArrow.Fill = value;
                xWideArrow.Stroke = value;
                xWideArrow.Fill = value;
            }
        }
        public bool ShowWideArrow
        {
            set
            {
                // Hidden rather than Collapsed keeps both shapes in the layout, so switching does
                // not resize the control.
                if (value)
                {
                    xArrow.Visibility = Visibility.Hidden;
                    xWideArrow.Visibility = Visibility.Visible;
                }
                else
                {
                    xArrow.Visibility = Visibility.Visible;
                    xWideArrow.Visibility = Visibility.Hidden;
                }
            }
        }
        #endregion
    }
}
