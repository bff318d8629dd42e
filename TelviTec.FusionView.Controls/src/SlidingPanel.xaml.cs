/*
 * Animates a panel's height open and closed in a fixed number of equal steps, each scheduled
 * through Utilities.MiscUtils.DoAfterMilliseconds. SmoothOpen and SmoothClose seed the shared
 * from/to heights, interval and counter through animateHeight. doAnimation then reschedules itself
 * once per step and finally calls the overridable SmoothCompleted. While the panel is open, the
 * resident panel holding the expand button is collapsed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TelviTec.FusionView.Controls
{
	/// <summary>
	/// Interaction logic for SlidingPanel.xaml
	/// </summary>
	public partial class SlidingPanel : UserControl
	{
		private int _numOfAnimationSteps = 20;
		private int _openingDuration = 300;	// milliseconds
		private int _closingDuration = 200;	// milliseconds

		private double _fromHeight;
		private double _toHeight;
		private int _animationInterval;
		private int _animationCounter;
		private bool _isOpen = false;

		public SlidingPanel()
		{
			InitializeComponent();
		}

		// Properties..

		public int OpeningDuration
		{
			set	{ _openingDuration = value; }
		}

		public int ClosingDuration
		{
			set	{ _closingDuration = value; }
		}

		public int NumberOfAnimationSteps
		{
			set	{ _numOfAnimationSteps = value; }
		}

		public double ExpandButtonWidth
		{
			set	{ xExpand.Width = value; }
		}

		public double ExpandButtonHeight
		{
			set
			{
				xExpand.Height = value;
				xResidentPanel.Height = (value + 4);	// 4 for border size
			}
		}

		public string Title
		{
			set	{ xTitle.Text = value; }
		}

		public string ExpandButtonText
		{
			set	{ xExpand.Content = value; }
		}

		public bool IsOpen
		{
			get { return (_isOpen); }
			set { _isOpen = value; }
		}


		// Public methods
		public void AddControl(UIElement control)
		{
			xSlidingPanel.Children.Add(control);
		}

		public void SmoothOpen()
		{
			Visibility = System.Windows.Visibility.Visible;
			xSlidingPanel.Height = 0;
			xSlidingPanel.Visibility = System.Windows.Visibility.Visible;
			xResidentPanel.Visibility = System.Windows.Visibility.Collapsed;
			animateHeight(0, MaxHeight, _openingDuration);
			// IsOpen changes as the animation starts, not when it ends, so SmoothCompleted
			// receives the new state.
			IsOpen = true;
		}

		public void SmoothClose()
		{
			// Closing always starts from MaxHeight, whatever the current height is.
			animateHeight(MaxHeight, 0, _closingDuration);
			IsOpen = false;
		}

		public virtual void SmoothCompleted(bool isOpen)
		{
		}

		// Private methods
		private void animateHeight(double fromHeight, double toHeight, int milliseconds)
		{
			_fromHeight = Math.Max(0, fromHeight);
			_toHeight = Math.Max(0, toHeight);

			// Integer division: 300 ms over 20 steps gives a 15 ms tick, and 200 ms gives 10 ms.
			_animationInterval = milliseconds / _numOfAnimationSteps;
			_animationCounter = 0;

			Utilities.MiscUtils.DoAfterMilliseconds(_animationInterval, doAnimation);
		}

		private void doAnimation()
		{
			// Checked before the counter advances, so on the extra final tick this compares the
			// height set by the last step.
			if (_animationCounter >= _numOfAnimationSteps && xSlidingPanel.ActualHeight < xResidentPanel.ActualHeight)
			{
				// the panel has closed - now the resident panel can be shown again ..
				xSlidingPanel.Visibility = System.Windows.Visibility.Collapsed;
				xResidentPanel.Visibility = System.Windows.Visibility.Visible;
			}
			
			_animationCounter ++;

			// Linear interpolation by step: opening from 0 to a MaxHeight of 200 over 20 steps
			// adds 10 per tick, so the tenth tick sets 100.
			double currentHeight = _fromHeight + (((_toHeight - _fromHeight) / _numOfAnimationSteps) * _animationCounter);
			
			xSlidingPanel.Height = Math.Max(0, currentHeight);

			// correct the container's height so it does not look as if it is attached to the bottom of the screen ..
			this.Height = Math.Max(xSlidingPanel.Height, xResidentPanel.Height);

			// The tick whose counter equals the step count still reschedules, so SmoothCompleted
			// runs one tick later, with the counter at steps + 1.
			if (_animationCounter <= _numOfAnimationSteps)
			{
				Utilities.MiscUtils.DoAfterMilliseconds(_animationInterval, doAnimation);
			}
			else
			{
				SmoothCompleted(IsOpen);
			}
		}

		// Event handlers
		protected virtual void xExpand_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			SmoothOpen();
		}

		protected virtual void xCollapse_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			SmoothClose();
		}
	}
}
