using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.ControlLib
{
    /// <summary>The title line above a group of controls.</summary>
    public class GroupHeader : UserControl
    {
        private readonly TextBlock _text = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 4, 0, 4) };

        public GroupHeader()
        {
            Content = _text;
        }

        public string Text
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }
    }

    /// <summary>
    /// A translucent grid laid over other controls: while visible it hides them and takes the
    /// mouse, so nothing beneath can be used.
    /// </summary>
    public class HiderGrid : Grid
    {
        public HiderGrid()
        {
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0x20, 0x20, 0x20));
        }
    }

    /// <summary>
    /// A progress bar for work of unknown length: between Start and Stop it moves an ever smaller
    /// part of the way still left to Maximum, so it approaches the end without reaching it.
    /// </summary>
    public class AsymptoticProgressBar : ProgressBar
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };

        public AsymptoticProgressBar()
        {
            _timer.Tick += (s, e) => Value += (Maximum - Value) / 50;
        }

        public void Start()
        {
            Value = Minimum;
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }
    }

    /// <summary>A page of a TabbedDialog.</summary>
    public class TabbedDialogItem : TabItem
    {
    }

    /// <summary>A dialog made of tabbed pages (Dialogs).</summary>
    public class TabbedDialog : TabControl
    {
        public IEnumerable<TabbedDialogItem> Dialogs
        {
            get
            {
                foreach (object item in Items)
                    if (item is TabbedDialogItem)
                        yield return (TabbedDialogItem)item;
            }
        }
    }

    /// <summary>How training data is collected.</summary>
    public enum eDataCollectionType
    {
        EventBased,
        Manual
    }

    /// <summary>Chooses how training data is collected; its index is the eDataCollectionType.</summary>
    public class TrainingSetupSelector : ComboBox
    {
        public event GenericEventHandler<eDataCollectionType> EventCollectionTypeChanged;

        public TrainingSetupSelector()
        {
            foreach (eDataCollectionType type in Enum.GetValues(typeof(eDataCollectionType)))
                Items.Add(type.ToString());
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedIndex >= 0)
                EventCollectionTypeChanged?.Invoke((eDataCollectionType)SelectedIndex);
        }
    }

    /// <summary>
    /// An image tile that can be selected by a click (Selected, IsSelected) and, when
    /// IsCloseButtonShown, closed by its close button (Closed).
    /// </summary>
    public class ImageControl : UserControl
    {
        private readonly Image _image = new Image { Stretch = Stretch.Uniform };
        private readonly Border _border = new Border { BorderThickness = new Thickness(2), BorderBrush = Brushes.Transparent };
        private readonly Button _close = new Button { Content = "x", Padding = new Thickness(3, 0, 3, 0), Visibility = Visibility.Collapsed,
            HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
        private bool _isSelected;

        public event EventHandler<EventArgs> Selected;
        public event EventHandler<EventArgs> Closed;

        public ImageControl()
        {
            Grid grid = new Grid();
            grid.Children.Add(_image);
            grid.Children.Add(_close);
            _border.Child = grid;
            Content = _border;
            _close.Click += (s, e) => Closed?.Invoke(this, EventArgs.Empty);
        }

        public Image Image
        {
            get { return _image; }
        }

        public bool IsCloseButtonShown
        {
            get { return _close.Visibility == Visibility.Visible; }
            set { _close.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                _border.BorderBrush = value ? SystemColors.HighlightBrush : Brushes.Transparent;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            IsSelected = true;
            Selected?.Invoke(this, EventArgs.Empty);
        }
    }
}
