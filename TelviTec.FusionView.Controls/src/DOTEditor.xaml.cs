using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TelviTec.FusionView.Controls
{
	/// <summary>
	/// Called when the arrow angle of a DOTEditor changes.
	/// </summary>
	public delegate void DOTAngleChangedDelegate();

	/// <summary>
	/// Interaction logic for DOTEditor.xaml
	/// </summary>
	public partial class DOTEditor : UserControl
    {
        #region Instance Variables

        /// <summary>
        /// Angle the direction of travel arrow is pointing.
        /// </summary>
        private double _angle;

        /// <summary>
        /// Determines whether the editor is in "rotate mode" or not.
        /// Mouse down on the arrow circle triggers rotate mode, mouse up triggers the end of rotate mode.
        /// </summary>
        private bool _rotateMode;

        /// <summary>
        /// This delegate gets invoked when the arrow angle of the DOTEdito changes.
        /// </summary>
        private DOTAngleChangedDelegate _dotAngleChanged;

        /// <summary>
        /// Controls whether the user can modify the editor.
        /// </summary>
        private bool _isEnabled = true;

        #endregion

        /// <summary>
        /// Class constructor
        /// </summary>
        public DOTEditor()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// The angle the direction of travel arrow is pointing in.
        /// </summary>
        public double Angle
        {
            get { return _angle; }
            set
            {
                // Angle is in degrees, counterclockwise from the 0-degree tick on the right.
                // RotateTransform turns clockwise on screen, so the value is negated; 90 points
                // the arrow at the top tick. Any double is accepted and none is wrapped.
                _angle = value;
                // rotate the arrow by whatever angle we are currently pointing in.
                xArrow.RenderTransform = new RotateTransform(-_angle);

                // invoke the angle changed delegate
                if (_dotAngleChanged != null)
                {
                    // Fires on every set, including unchanged values and values set from code, not
                    // only on user drags.
                    _dotAngleChanged();
                }
            }
        }

        /// <summary>
        /// The delegate invoked when the angle changes.
        /// </summary>
        public DOTAngleChangedDelegate DOTAngleChanged
        {
            get { return _dotAngleChanged;  }
            set { _dotAngleChanged = value; }
        }

        /// <summary>
        /// Minimal, simple method to enable or disable the DOTEditor.
        /// </summary>
        public bool IsEnabled
        {
            set
            {
                _isEnabled = value;
                // Only this control's mouse handlers read _isEnabled; it is separate from the
                // inherited WPF IsEnabled. Disabling leaves the circle as it was, while enabling
                // always shows it.
                if (_isEnabled)
                {
                    ShowCircle = true;
                }
            }
        }

        /// <summary>
        /// Hide or show the arrow circle.
        /// </summary>
        public bool ShowCircle
        {
            set
            {
                // Hidden, not Collapsed, so the canvas keeps its 100x100 layout while the circle
                // is invisible.
                xCircle.Visibility = (value ? Visibility.Visible : Visibility.Hidden);
            }
        }


        /// <summary>
        /// Defines the transformation (origin) point of the DOT Editor
        /// </summary>
        public Point RenderTransformOrigin
        {
            // Applies to the arrow only; the XAML default of 0.5,0.5 puts the pivot at the arrow's
            // tail in the centre of the canvas.
            set { xArrow.RenderTransformOrigin = value; }

            get { return xArrow.RenderTransformOrigin; }
        }

        /// <summary>
        /// Whenever the mouse point changes, we want to recalculate the angle.
        /// </summary>
        private Point MousePoint
        {
            set        
            {
                // First correct the coordinates to have the (0, 0) be at the center of the circle
                double myX = value.X - (xCircle.ActualWidth / 2);
                // Screen Y grows downward, so Atan2 gives clockwise angles, and negating makes
                // them counterclockwise. For example, (75,25) gives offsets (25,-25), Atan2 gives
                // -45 degrees, and Angle becomes 45. Results fall in [-180, 180), so (0,50) yields
                // -180.
                double myY = value.Y - (xCircle.ActualHeight / 2);

                // A point exactly on the vertical centre line, including the centre itself, leaves
                // the angle unchanged.
                if ( myX != 0 )
                {
					Angle = -(Math.Atan2(myY, myX) * 180 / Math.PI);
				}
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// To handle left mouse button down on the arrow circle.  We just want to trigger 'rotate' mode.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="args">Mouse event data.</param>
        private void OnLeftMouseButtonDown(object sender, MouseEventArgs args)
        {
            // A single click sets the angle straight away, without needing a drag.
            if (_isEnabled)
            {
                // go to rotate mode.
                _rotateMode = true;

                // set the mouse point so that we can get a new angle if we happen to be within
                // the arrow circle.
                MousePoint = args.GetPosition(xArrowCanvas);
            }
        }

        /// <summary>
        /// To handle left mouse button up.  We want to stop 'rotate' mode.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="args">Mouse event data.</param>
        private void OnLeftMouseButtonUp(object sender, MouseEventArgs args)
        {
            // stop rotating.
            _rotateMode = false;
        }

        /// <summary>
        /// To handle when the mouse leaves the arrow circle.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="args">Mouse event data.</param>
        private void OnMouseLeaveCanvas(object sender, MouseEventArgs args)
        {
            // In case the user's mouse leaves while he still has left mouse button down. We're done rotating.
            _rotateMode = false;
        }

        /// <summary>
        /// To handle when the mouse moves in the circle.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="args">Mouse event data.</param>
        private void OnMouseMoveInCanvas(object sender, MouseEventArgs args)
        {
            // The mouse is not captured, so a drag lasts only while the pointer stays over the
            // canvas; leaving it ends rotate mode.
            if (_isEnabled && _rotateMode)
            {
                // set the mouse point so that we can get a new angle if we happen to be within
                // the arrow circle.
                MousePoint = args.GetPosition(xArrowCanvas);
            }
        }

        #endregion
    }
}
