//*****************************************************************************
// file:      ArchiveScheduleListBoxItem.xaml.cs
//
// synopsis:  Provides the user functionality for archive schedule dialog.
//*****************************************************************************

using System.Windows.Controls;
using System.Windows;

using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView.Controls
{
    public partial class ArchiveScheduleListBoxItem : UserControl
    {
        /// <summary>
        /// Camera given to the constructor; it may be null, and Camera then returns null.
        /// </summary>
        UICamera        _camera = null;

        public ArchiveScheduleListBoxItem(UICamera camera)
        {
            InitializeComponent();
            _camera       = camera;
            // With a null camera, xCamera keeps the text it was given in XAML.
            if (_camera != null)
            {
                xCamera.Text = _camera.Name;
            }
        }

        public UICamera Camera
        {
            get { return _camera; }
        }

        public bool IsChecked
        {
            // xCheck.IsChecked is a nullable bool, so an unchecked or indeterminate (null) box
            // both read as false.
            get  { bool? check = xCheck.IsChecked; return (check == true); }
            set  { xCheck.IsChecked = value; }
        }

    } // class
} // namespace
