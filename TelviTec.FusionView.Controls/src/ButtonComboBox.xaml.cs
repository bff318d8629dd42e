#region using

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using TelviTec.FusionView.Utilities;

#endregion using

namespace TelviTec.FusionView.Controls
{
	public partial class ButtonComboBox : UserControl
	{
		#region Data Members

		// width of the dropper (arrow) part of the ComboBox
		// It is not exposed, so not all styles of a combobox may be taken into consideration
		private const int WIDTH_OF_DROPPER = 18;

		/// <summary>
		/// Alone in a new drop-down list, the first option shows only through the main button and
		/// the combo stays hidden. The combo appears once a second option is added, and the list
		/// then contains the first option as well.
		/// </summary>
		private Logger _log = Logger.GetInstance();

		private int _count;
		private bool _isPromotingLastUsed;

		public event GenericEventHandler<string, string> EventDropDownButtonDown;
		public event GenericEventHandler<string, string> EventDropDownButtonUp;

		#endregion Data Members

		#region Construction

		public ButtonComboBox()
		{
			InitializeComponent();
		}

		#endregion Construction

		#region Properties

		// promoting Last Selected option to be the main option
		public bool IsPromotingLastUsed
		{
			get { return _isPromotingLastUsed; }
			set { _isPromotingLastUsed = value; }
		}

		public string MainID
		{
			get
			{
				string id = xMainButton.Tag as string;
				if (id == null)
				{
					id = "";
				}
				return id;
			}
		}

		#endregion Properties

		public void Clear()
		{
			xCombo.Items.Clear();
			_count = 0;
		}

		// add an option
		public void Add(String tag, String name)
		{
			// for the first one - style main button and make it visible
			// also - fill the drop down list
			if (_count == 0)
			{
				fillMainButton(tag, name);
				addButtonToTheRest(tag, name);
				xCombo.Visibility = Visibility.Hidden;
			}
			else
			{
				xCombo.Visibility = Visibility.Visible;
				addButtonToTheRest(tag, name);
			}

			_count++;
		}

		#region Implementation

		// fill the main button
		private void fillMainButton(String tag, String name)
		{
			xMainButton.Tag = tag;
			xMainText.Text = name;
		}

		// populate with next option
		private void addButtonToTheRest(String tag, String name)
		{
			// ***** This approach is great - it makes it easy to customize each look *****
			Button button = new Button();
			button.Style = xMainButton.Style;
			// The main button is narrower than the combo by the arrow width, so drop-down items
			// add that width back to span the full list.
			button.Width = xMainButton.Width + WIDTH_OF_DROPPER;
			button.Height = this.Height;
			// The negative side margins stretch each item across the list's inner padding.
			button.Margin = new Thickness(-3, 0, -3, 0);
			button.PreviewMouseLeftButtonDown += on_PreviewMouseLeftButtonDown;
			button.PreviewMouseLeftButtonUp += on_PreviewMouseLeftButtonUp;
			button.Content = makeTextBlock(name, leftAlign: true);
			button.Tag = tag;
			xCombo.Items.Add(button);
		}

		private TextBlock makeTextBlock(string text, bool leftAlign = false)
		{
			TextBlock textBlock = new TextBlock();
			// Leaves 30 pixels of the control width for the arrow and padding, which gives 90 with
			// the default width of 120.
			textBlock.Width = this.Width - 30;
			textBlock.Text = text;
			if (leftAlign)
			{
				textBlock.TextAlignment = TextAlignment.Left;
			}
			else
			{
				textBlock.TextAlignment = TextAlignment.Center;
			}
			textBlock.Padding = new Thickness(2);
			return textBlock;
		}

		// on Mouse down event handler - raise an event for the client code to handle
		private void processMouseDown(Button button)
		{
			if (button != null)
			{
				String tag = button.Tag as String;
				_log.WriteAction("ButtonComboBox: processMouseDown: {0}", tag);

				string text = "";
				if (button == xMainButton)
				{
					text = xMainText.Text;
				}
				else
				{
					TextBlock textBlock = button.Content as TextBlock;
					if (textBlock != null)
					{
						text = textBlock.Text;
					}
				}
				// An option with empty text raises no event and is not promoted.
				if (text != "")
				{
					if (IsPromotingLastUsed)
					{
						// The promoted option keeps its place in the drop-down list, so it then
						// appears both there and on the main button.
						fillMainButton(tag, text);
					}
					EventsHelper.Fire(EventDropDownButtonDown, tag, text);
				}
			}
		}

		// on Mouse up event handler - raise an event for the client code to handle
		private void processMouseUp(Button button)
		{
			if (button != null)
			{
				String tag = button.Tag as String;
				// For the main button, Content is the xMainText TextBlock, so the same text path
				// works for both kinds of button.
				_log.WriteAction("ButtonComboBox: processMouseUp: {0}", tag);

				string text = "";
				TextBlock textBlock = button.Content as TextBlock;
				if (textBlock != null)
				{
					text = textBlock.Text;
				}

				EventsHelper.Fire(EventDropDownButtonUp, tag, text);
			}
		}

		#endregion Implementation

		#region Events Handling

		private void on_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (sender != xMainButton)
			{
				// Selecting the clicked item makes the combo's closed display show the option that
				// was just used.
				xCombo.SelectedItem = sender;
			}

			processMouseDown(sender as Button);
		}

		// close the drop down list
		private void on_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// The drop-down closes on mouse up so the list stays open while the press is held.
			xCombo.IsDropDownOpen = false;

			processMouseUp(sender as Button);
		}

		#endregion Events Handling
	}
}
