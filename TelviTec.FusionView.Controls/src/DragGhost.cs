/*
 * Window showing a camera name; its top row shrinks to height 20 only when span is 1.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelviTec.FusionView.Controls {
	public partial class DragGhost : Window {

        public DragGhost(string cameraName, int span) {
            InitializeComponent();
            if (span == 1) {
                xTopRow.Height = 20;
            }
            xTitle.Text = cameraName;
        }
	}
}
