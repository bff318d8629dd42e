/*
 * Keeps an integer within Min..Max and shows it in a text box with two repeat buttons beside it.
 * The Up and Down keys and the buttons step by Pitch through NumericRange.Step, which clamps
 * without overflow; typed numbers are accepted only while they lie in range. Each path that
 * changes the number raises ValueChanged once with the new value, and _showingValue stops the
 * box's own text writes from being parsed back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TelviTec.FusionView.ControlLib
{
    /// <summary>
    /// An integer entry box with up and down buttons. Value stays within Min..Max; the buttons
    /// step it by Pitch. ValueChanged is raised whenever Value changes, also when set by code.
    /// </summary>
    public class NumericUpDown : UserControl
    {
        public delegate void ValueChangedEventHandler(NumericUpDown sender, int newValue);

        public event ValueChangedEventHandler ValueChanged;

        private readonly TextBox _textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        private int _value;
        private int _min;
        private int _max = int.MaxValue;
        private bool _showingValue;

        public NumericUpDown()
        {
            // Only input starting with a digit passes, and '-' only when Min is negative; with the
            // default Min of 0 no sign can be typed.
            _textBox.PreviewTextInput += (s, e) => e.Handled = !(e.Text.Length > 0 && (char.IsDigit(e.Text[0]) || (e.Text[0] == '-' && _min < 0)));
            _textBox.TextChanged += on_TextChanged;
            _textBox.LostKeyboardFocus += (s, e) => showValue();
            _textBox.PreviewKeyDown += on_PreviewKeyDown;

            // Both buttons go through the Value setter, so each step is clamped, shown and
            // reported.
            Content = SpinLayout.Build(_textBox, () => Value = NumericRange.Step(_value, Pitch, _min, _max),
                () => Value = NumericRange.Step(_value, -Pitch, _min, _max));
            showValue();
        }

        public int Pitch { get; set; } = 1;

        public int Min
        {
            get { return _min; }
            // Re-setting Value clamps the current number into the new bounds and raises
            // ValueChanged if it moved.
            set { _min = value; Value = _value; }
        }

        public int Max
        {
            get { return _max; }
            set { _max = value; Value = _value; }
        }

        public int Value
        {
            get { return _value; }
            set
            {
                int newValue = NumericRange.Clamp(value, _min, _max);
                // The text is rewritten even when the number is unchanged, which discards any
                // half-typed input.
                bool changed = newValue != _value;
                _value = newValue;
                showValue();
                if (changed)
                    ValueChanged?.Invoke(this, _value);
            }
        }

        /// <summary>Shows no number (for example when the value differs between cameras); Value is kept.</summary>
        public void SetTextEmpty()
        {
            // The number reappears on the next showValue, such as when the box loses focus or
            // Enter is pressed.
            _showingValue = true;
            _textBox.Text = "";
            _showingValue = false;
        }

        private void showValue()
        {
            _showingValue = true;
            _textBox.Text = _value.ToString(CultureInfo.InvariantCulture);
            _showingValue = false;
        }

        private void on_TextChanged(object sender, TextChangedEventArgs e)
        {
            int typed;
            if (_showingValue || !int.TryParse(_textBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out typed))
                return;
            // A typed number takes effect as far as it is within range; leaving the box shows the kept value.
            int newValue = NumericRange.Clamp(typed, _min, _max);
            // With Min 0 and Max 100, typing "150" accepts 1 and then 15, but 150 clamps to 100,
            // which differs from the typed number, so Value stays 15 and leaving the box shows
            // "15".
            if (newValue == typed && newValue != _value)
            {
                _value = newValue;
                ValueChanged?.Invoke(this, _value);
            }
        }

        private void on_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Value = NumericRange.Step(_value, e.Key == Key.Up ? Pitch : -Pitch, _min, _max);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
                showValue();
        }
    }

    /// <summary>A text box with up and down buttons beside it.</summary>
    internal static class SpinLayout
    {
        public static Grid Build(TextBox textBox, Action up, Action down)
        {
            // The buttons cannot take focus, so clicking them keeps the caret in the text box and
            // does not trigger its LostKeyboardFocus.
            RepeatButton upButton = new RepeatButton { Content = "\u25B2", FontSize = 7, Focusable = false };
            RepeatButton downButton = new RepeatButton { Content = "\u25BC", FontSize = 7, Focusable = false };
            upButton.Click += (s, e) => up();
            downButton.Click += (s, e) => down();
            UniformGrid buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(upButton);
            buttons.Children.Add(downButton);
            Grid.SetColumn(buttons, 1);
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // The text box fills the remaining width; the button column takes only what the
            // buttons need.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.Children.Add(textBox);
            grid.Children.Add(buttons);
            return grid;
        }
    }

    /// <summary>The range arithmetic of NumericUpDown.</summary>
    public static class NumericRange
    {
        public static int Clamp(int value, int min, int max)
        {
            // When min exceeds max, min wins, e.g. Clamp(5, 10, 3) gives 10.
            return Math.Max(min, Math.Min(max, value));
        }

        /// <summary>value moved by step, kept within min..max without overflowing.</summary>
        public static int Step(int value, int step, int min, int max)
        {
            // The sum is taken as long, so Step(int.MaxValue, 1, 0, int.MaxValue) yields
            // int.MaxValue instead of wrapping to a negative number.
            return (int)Math.Max(min, Math.Min(max, (long)value + step));
        }
    }
}
