/*
 * Edits a time of day, or a date with a time, for the user. TimeSelector shows its value in a
 * TextBox next to the up/down buttons built by SpinLayout.Build, and leaves formatting, parsing,
 * mapping the caret to a field and stepping to TimeOfDayText. DateTimeSelector joins a DatePicker
 * and a TimeSelector: its Value takes the date from the picker and the time of day from the
 * selector. While it writes both parts it silences their change events, then raises a single
 * change of its own. DateTimeDropdownSelector passes each new Value on through OnValueChanged, and
 * TimeRange reports OK as true and Cancel as false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.ControlLib
{
    /// <summary>
    /// A time of day typed as HH:mm (HH:mm:ss with ShowSeconds) or stepped with the up/down
    /// buttons or arrow keys: the field under the caret moves, wrapping within the day. The date
    /// part of Value is kept. ValueChanged is raised whenever Value changes.
    /// </summary>
    public class TimeSelector : UserControl
    {
        private readonly TextBox _textBox = new TextBox { MinWidth = 60, VerticalContentAlignment = VerticalAlignment.Center };
        private DateTime _value;
        private bool _showSeconds;
        /// <summary>
        /// Set while showValue writes the text, so on_TextChanged ignores that write; without it, a
        /// value of 14:05:30 shown with seconds hidden would parse back as 14:05:00 and lose its
        /// seconds.
        /// </summary>
        private bool _showingValue;

        public event EventHandler ValueChanged;

        public TimeSelector()
        {
            _textBox.TextChanged += on_TextChanged;
            _textBox.LostKeyboardFocus += (s, e) => showValue();
            _textBox.PreviewKeyDown += on_PreviewKeyDown;

            Content = SpinLayout.Build(_textBox, () => step(1), () => step(-1));
            // _value starts as the default DateTime, so the box starts as "00:00".
            showValue();
        }

        public DateTime Value
        {
            get { return _value; }
            set
            {
                // showValue runs even when the value is unchanged, which puts back the formatted
                // text over anything half typed.
                bool changed = value != _value;
                _value = value;
                showValue();
                if (changed)
                    ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool ShowSeconds
        {
            get { return _showSeconds; }
            set { _showSeconds = value; showValue(); }
        }

        private void step(int delta)
        {
            // Going through Value refreshes the text and raises ValueChanged only when the stepped
            // time differs.
            Value = TimeOfDayText.Step(_value, TimeOfDayText.FieldAt(_textBox.CaretIndex), delta);
        }

        private void showValue()
        {
            _showingValue = true;
            _textBox.Text = TimeOfDayText.Format(_value, _showSeconds);
            _showingValue = false;
        }

        private void on_TextChanged(object sender, TextChangedEventArgs e)
        {
            DateTime typed;
            // Text that is partial or invalid leaves _value as it is; the text is only reformatted
            // when focus leaves the box.
            if (_showingValue || !TimeOfDayText.TryParse(_textBox.Text, _value, out typed) || typed == _value)
                return;
            _value = typed;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private void on_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                // Setting the text in showValue can move the caret, so it is put back to keep
                // repeated presses on the same field.
                int caret = _textBox.CaretIndex;
                step(e.Key == Key.Up ? 1 : -1);
                _textBox.CaretIndex = caret;
                e.Handled = true;
            }
        }
    }

    /// <summary>The text and arithmetic of a time of day in TimeSelector.</summary>
    public static class TimeOfDayText
    {
        public static string Format(DateTime value, bool seconds)
        {
            return value.ToString(seconds ? "HH:mm:ss" : "HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>The field (0 hours, 1 minutes, 2 seconds) at a caret position of the text.</summary>
        public static int FieldAt(int caretIndex)
        {
            // Each field takes two digits plus a colon: in "14:05:30" carets 0-2 give hours, 3-5
            // minutes, and 6 or more seconds; the cap sends a caret past the end to seconds.
            return Math.Min(2, caretIndex / 3);
        }

        /// <summary>"H:mm" or "H:mm:ss" on the date of baseValue; false when it is no time of day.</summary>
        public static bool TryParse(string text, DateTime baseValue, out DateTime result)
        {
            result = baseValue;
            // "7:5" parses as 07:05, while an empty part such as "12:" fails; NumberStyles.None
            // rejects signs and inner spaces, and Trim removes the outer ones.
            string[] parts = text.Trim().Split(':');
            int h, m, s = 0;
            if (parts.Length < 2 || parts.Length > 3
                || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out h) || h > 23
                || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out m) || m > 59
                || (parts.Length == 3 && (!int.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out s) || s > 59)))
                return false;
            // The whole time of day is replaced; only the date is taken from baseValue.
            result = baseValue.Date.Add(new TimeSpan(h, m, s));
            return true;
        }

        /// <summary>value with one field (0 hours, 1 minutes, 2 seconds) moved by delta, wrapping
        /// within that field so the other fields and the date stay.</summary>
        public static DateTime Step(DateTime value, int field, int delta)
        {
            int h = value.Hour, m = value.Minute, s = value.Second;
            // Adding the modulus a second time keeps the result non-negative: hour 0 with delta -1
            // gives -1 % 24 = -1, then (-1 + 24) % 24 = 23. Nothing carries into the other fields,
            // so 23:59 plus one minute gives 23:00.
            if (field == 0)
                h = ((h + delta) % 24 + 24) % 24;
            else if (field == 1)
                m = ((m + delta) % 60 + 60) % 60;
            else
                s = ((s + delta) % 60 + 60) % 60;
            // Milliseconds are dropped; the Kind is kept.
            return new DateTime(value.Year, value.Month, value.Day, h, m, s, value.Kind);
        }
    }

    /// <summary>
    /// A date (DatePicker) and a time of day (TimeSelector). ShowTime false hides the time;
    /// ShowSeconds shows seconds too. ValueChanged is raised whenever Value changes.
    /// </summary>
    public class DateTimeSelector : UserControl
    {
        private readonly DatePicker _date = new DatePicker();
        private readonly TimeSelector _time = new TimeSelector { Margin = new Thickness(4, 0, 0, 0) };
        private bool _settingValue;

        public event EventHandler ValueChanged;

        public DateTimeSelector()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_date);
            panel.Children.Add(_time);
            Content = panel;
            // The picker starts on the date of the time selector's default value, so the picker
            // and the getter's fallback agree.
            _date.SelectedDate = _time.Value.Date;
            _date.SelectedDateChanged += (s, e) => on_PartChanged();
            _time.ValueChanged += (s, e) => on_PartChanged();
        }

        public DateTime Value
        {
            // A cleared picker (null) falls back to the date held by the time selector.
            get { return (_date.SelectedDate ?? _time.Value.Date).Date.Add(_time.Value.TimeOfDay); }
            set
            {
                // Compared with the joined getter, so setting the same value raises nothing.
                if (value == Value)
                    return;
                // Both part writes would call on_PartChanged; the flag stops them, and a single
                // event is raised at the end.
                _settingValue = true;
                _date.SelectedDate = value.Date;
                _time.Value = value;
                _settingValue = false;
                on_PartChanged();
            }
        }

        public bool ShowSeconds
        {
            get { return _time.ShowSeconds; }
            set { _time.ShowSeconds = value; }
        }

        public bool ShowTime
        {
            get { return _time.Visibility == Visibility.Visible; }
            set { _time.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private void on_PartChanged()
        {
            if (_settingValue)
                return;
            ValueChanged?.Invoke(this, EventArgs.Empty);
            // Called after ValueChanged, so subclasses react after outside listeners.
            OnValueChanged();
        }

        protected virtual void OnValueChanged()
        {
        }
    }

    /// <summary>A DateTimeSelector whose date drops down a calendar, reporting the new value itself.</summary>
    public class DateTimeDropdownSelector : DateTimeSelector
    {
        public event GenericEventHandler<DateTime> EventValueChanged;

        protected override void OnValueChanged()
        {
            EventValueChanged?.Invoke(Value);
        }
    }

    /// <summary>A from/to time editor closed by OK or Cancel, reported through EventTimeRangeClosed.</summary>
    public class TimeRange : UserControl
    {
        public event GenericEventHandler<bool> EventTimeRangeClosed;

        public TimeRange()
        {
            Button ok = new ViqButton { Content = "OK", MinWidth = 60, Margin = new Thickness(4), IsDefault = true };
            Button cancel = new ViqButton { Content = "Cancel", MinWidth = 60, Margin = new Thickness(4), IsCancel = true };
            // IsDefault and IsCancel make Enter click OK and Escape click Cancel.
            ok.Click += (s, e) => EventTimeRangeClosed?.Invoke(true);
            cancel.Click += (s, e) => EventTimeRangeClosed?.Invoke(false);
            StackPanel times = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };
            times.Children.Add(new TimeSelector());
            times.Children.Add(new TextBlock { Text = " - ", VerticalAlignment = VerticalAlignment.Center });
            times.Children.Add(new TimeSelector());
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel panel = new StackPanel();
            panel.Children.Add(times);
            panel.Children.Add(buttons);
            Content = new Border { Child = panel, Background = System.Windows.SystemColors.ControlBrush, BorderThickness = new Thickness(1), BorderBrush = System.Windows.SystemColors.ActiveBorderBrush };
        }
    }
}
