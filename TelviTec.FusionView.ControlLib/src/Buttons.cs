using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.ControlLib
{
    /// <summary>
    /// The program's push button (also called CyvitixButton before the product was renamed).
    /// ButtonContent is another way to set its content.
    /// </summary>
    public class ViqButton : Button
    {
        public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.Register(
            "ButtonContent", typeof(object), typeof(ViqButton),
            new PropertyMetadata(null, (d, e) => ((ViqButton)d).Content = e.NewValue));

        public object ButtonContent
        {
            get { return GetValue(ButtonContentProperty); }
            set { SetValue(ButtonContentProperty, value); }
        }
    }

    /// <summary>
    /// The program's check box. Every ViqCheckBox reports a left-button release through the one
    /// static EventPreviewMouseLeftButtonUp, so a list can react to clicks on any of its boxes.
    /// </summary>
    public class ViqCheckBox : CheckBox
    {
        public static event GenericEventHandler<ViqCheckBox> EventPreviewMouseLeftButtonUp;

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            EventPreviewMouseLeftButtonUp?.Invoke(this);
        }
    }

    /// <summary>A toggle button showing a text; IsPressed is its checked (pressed in) state.</summary>
    public class ViqTextToggleButton : ToggleButton
    {
        public new bool IsPressed
        {
            get { return IsChecked == true; }
            set { IsChecked = value; }
        }
    }

    /// <summary>The program's menu item.</summary>
    public class ViqMenuItem : MenuItem
    {
    }

    /// <summary>A tool bar button showing an image.</summary>
    public class ImageButton : Button
    {
    }
}
