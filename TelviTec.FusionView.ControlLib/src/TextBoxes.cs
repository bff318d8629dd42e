using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.ControlLib
{
    /// <summary>How a text control shows its text: shown only, entered field by field, or typed over.</summary>
    public enum TextMode
    {
        Normal,
        Entry,
        Override
    }

    /// <summary>A single-line text entry box.</summary>
    public class EditBox : TextBox
    {
    }

    /// <summary>A single-line text box that scrolls its text horizontally when it is longer than the box.</summary>
    public class ScrollingTextBox : TextBox
    {
        public ScrollingTextBox()
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            TextWrapping = TextWrapping.NoWrap;
        }
    }

    /// <summary>A text box on one line, whose inner TextBox is reachable for focusing.</summary>
    public class RestrictedTextBox : UserControl
    {
        private readonly TextBox _textBox = new TextBox { TextWrapping = TextWrapping.NoWrap, AcceptsReturn = false };

        public RestrictedTextBox()
        {
            Content = _textBox;
        }

        public TextBox TextBox
        {
            get { return _textBox; }
        }

        public string Text
        {
            get { return _textBox.Text; }
            set { _textBox.Text = value; }
        }
    }

    /// <summary>A combo box whose text can also be typed.</summary>
    public class ComboTextBox : ComboBox
    {
        public ComboTextBox()
        {
            IsEditable = true;
        }
    }

    /// <summary>
    /// A list box item whose text can be renamed in place: TextMode.Override shows an entry box;
    /// Enter or leaving the box keeps the typed text, Escape keeps the old one, and either raises
    /// EventEditingFinished.
    /// </summary>
    public class EditableListBoxItem : ListBoxItem
    {
        private readonly TextBlock _textBlock = new TextBlock();
        private readonly TextBox _textBox = new TextBox { Visibility = Visibility.Collapsed };
        private TextMode _textMode = TextMode.Normal;

        public event GenericEventHandler<EditableListBoxItem> EventEditingFinished;

        public EditableListBoxItem()
        {
            Grid grid = new Grid();
            grid.Children.Add(_textBlock);
            grid.Children.Add(_textBox);
            Content = grid;
            _textBox.KeyDown += on_TextBoxKeyDown;
            _textBox.LostKeyboardFocus += (s, e) => finishEditing(true);
        }

        public string Text
        {
            get { return _textBlock.Text; }
            set { _textBlock.Text = value; }
        }

        public TextMode TextMode
        {
            get { return _textMode; }
            set
            {
                _textMode = value;
                bool editing = value == TextMode.Override;
                _textBox.Visibility = editing ? Visibility.Visible : Visibility.Collapsed;
                _textBlock.Visibility = editing ? Visibility.Collapsed : Visibility.Visible;
                if (editing)
                {
                    _textBox.Text = _textBlock.Text;
                    _textBox.SelectAll();
                    _textBox.Focus();
                }
            }
        }

        private void on_TextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                finishEditing(e.Key == Key.Enter);
                e.Handled = true;
            }
        }

        private void finishEditing(bool keep)
        {
            if (_textMode != TextMode.Override)
                return;
            if (keep)
                _textBlock.Text = _textBox.Text;
            TextMode = TextMode.Normal;
            EventEditingFinished?.Invoke(this);
        }
    }
}
