/*
 * Lets the user type an IPv4 address into four digit-only boxes, or shows a plain text instead,
 * depending on Mode. Each keystroke is checked before it lands, so a box only ever holds an empty
 * string or a number up to 255. Dots and full boxes move focus to the next octet, and Backspace in
 * an empty box moves back. Address reads the boxes through IPAddressParts.Join and writes them
 * through IPAddressParts.Split, with a flag that keeps those writes from raising the change
 * events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.ControlLib
{
    /// <summary>
    /// An IPv4 address entered as four octets in EditBoxes, numbered 3 (leftmost) to 0
    /// (TextMode.Entry), or a text that is only shown (TextMode.Normal). Address is the octets
    /// joined by dots, "" when all are empty.
    /// </summary>
    public class IPAddressBox : UserControl
    {
        /// <summary>
        /// Index 0 is the leftmost octet; moveFocus relies on this order to step right with +1 and
        /// left with -1.
        /// </summary>
        private readonly EditBox[] _octets = new EditBox[4];
        private readonly StackPanel _entry = new StackPanel { Orientation = Orientation.Horizontal };
        /// <summary>
        /// Shares the grid cell with _entry; Mode keeps exactly one of the two visible.
        /// </summary>
        private readonly TextBlock _display = new TextBlock { Visibility = Visibility.Collapsed, VerticalAlignment = VerticalAlignment.Center };
        private TextMode _mode = TextMode.Entry;
        /// <summary>
        /// True while the Address setter writes the boxes, so on_OctetTextChanged neither
        /// auto-advances nor raises events for those writes.
        /// </summary>
        private bool _settingAddress;

        /// <summary>The address was edited.</summary>
        public event GenericEventHandler<IPAddressBox> Changed;
        /// <summary>Any octet's text changed.</summary>
        public event GenericEventHandler<IPAddressBox> EventAnythingChanged;
        public event GenericEventHandler<IPAddressBox> EventEnterKeyPressed;

        public IPAddressBox()
        {
            Focusable = true;
            for (int i = 0; i < 4; i++)
            {
                // Dots go only between boxes, giving three separators for four octets.
                if (i > 0)
                    _entry.Children.Add(new TextBlock { Text = ".", VerticalAlignment = VerticalAlignment.Bottom });
                EditBox box = new EditBox { MinWidth = 28, MaxLength = 3, HorizontalContentAlignment = HorizontalAlignment.Center };
                box.PreviewTextInput += on_OctetPreviewTextInput;
                box.PreviewKeyDown += on_OctetPreviewKeyDown;
                box.TextChanged += on_OctetTextChanged;
                _octets[i] = box;
                _entry.Children.Add(box);
            }
            Grid grid = new Grid();
            grid.Children.Add(_entry);
            grid.Children.Add(_display);
            Content = grid;
        }

        public string Address
        {
            get { return IPAddressParts.Join(Array.ConvertAll(_octets, box => box.Text)); }
            set
            {
                string[] parts = IPAddressParts.Split(value);
                _settingAddress = true;
                for (int i = 0; i < 4; i++)
                    _octets[i].Text = parts[i];
                _settingAddress = false;
                _display.Text = Address;
            }
        }

        /// <summary>The entry box of the first (leftmost) octet.</summary>
        public EditBox Octet3EditBox
        {
            get { return _octets[0]; }
        }

        /// <summary>The text shown in TextMode.Normal.</summary>
        public string Text
        {
            get { return _display.Text; }
            set { _display.Text = value; }
        }

        public TextMode Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                _entry.Visibility = value == TextMode.Normal ? Visibility.Collapsed : Visibility.Visible;
                _display.Visibility = value == TextMode.Normal ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void Clear()
        {
            Address = "";
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Focus is forwarded only when it lands on the control itself, not on one of its
            // boxes, and never in Normal mode, where the boxes are hidden.
            if (e.NewFocus == this && _mode != TextMode.Normal)
                _octets[0].Focus();
        }

        private void on_OctetPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            EditBox box = (EditBox)sender;
            if (e.Text == ".")
            {
                // A typed dot is swallowed and only jumps to the next octet; in the last octet it
                // does nothing.
                moveFocus(box, 1);
                e.Handled = true;
            }
            else
            {
                // Builds the text as it would be after the input replaces the selection, e.g. "25"
                // with the caret at the end plus "6" gives "256", which is over 255 and so
                // rejected.
                string text = box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, e.Text);
                e.Handled = !IPAddressParts.IsValidOctet(text);
            }
        }

        private void on_OctetPreviewKeyDown(object sender, KeyEventArgs e)
        {
            EditBox box = (EditBox)sender;
            // Enter is reported but not marked handled; Backspace in an already empty box steps
            // back to the previous octet and selects its text.
            if (e.Key == Key.Enter)
                EventEnterKeyPressed?.Invoke(this);
            else if (e.Key == Key.Back && box.Text.Length == 0)
                moveFocus(box, -1);
        }

        private void on_OctetTextChanged(object sender, TextChangedEventArgs e)
        {
            EditBox box = (EditBox)sender;
            if (_settingAddress)
                return;
            // Three digits with the caret at the end means the octet is complete, so focus moves
            // on; editing inside a full box keeps focus there.
            if (box.Text.Length == 3 && box.CaretIndex == 3)
                moveFocus(box, 1);
            EventAnythingChanged?.Invoke(this);
            Changed?.Invoke(this);
        }

        private void moveFocus(EditBox box, int step)
        {
            int i = Array.IndexOf(_octets, box) + step;
            // Steps that would leave the four boxes are ignored, e.g. Backspace in the leftmost
            // box.
            if (i >= 0 && i < 4)
            {
                _octets[i].Focus();
                _octets[i].SelectAll();
            }
        }
    }

    /// <summary>Splitting and joining the four octets of an IPAddressBox.</summary>
    public static class IPAddressParts
    {
        /// <summary>Four octet texts from a dotted address; missing or invalid octets are empty.</summary>
        public static string[] Split(string address)
        {
            string[] result = { "", "", "", "" };
            // A null address reads as empty, parts beyond the fourth are ignored and missing ones
            // stay empty, e.g. "192.168" gives {"192","168","",""}.
            string[] parts = (address ?? "").Trim().Split('.');
            for (int i = 0; i < 4 && i < parts.Length; i++)
                result[i] = IsValidOctet(parts[i].Trim()) ? parts[i].Trim() : "";
            return result;
        }

        /// <summary>The octets joined by dots, or "" when all are empty.</summary>
        public static string Join(string[] octets)
        {
            // Any non-empty octet keeps all four positions, empty ones included, so {"","","1",""}
            // joins to "..1.".
            foreach (string octet in octets)
                if (octet != "")
                    return string.Join(".", octets);
            return "";
        }

        /// <summary>Empty, or one to three digits worth at most 255.</summary>
        public static bool IsValidOctet(string text)
        {
            if (text.Length > 3)
                return false;
            // Only ASCII digits pass, so int.Parse below meets neither a sign nor another
            // character, and three digits cannot overflow.
            foreach (char c in text)
                if (c < '0' || c > '9')
                    return false;
            return text.Length == 0 || int.Parse(text) <= 255;
        }
    }
}
