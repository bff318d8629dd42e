using System.Windows.Controls;
using System.Windows.Input;
using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView
{
    /// <summary>
    /// The items of one export folder (ExportedItemsView: the client's own, ImportFolder: the
    /// folder chosen for import). The rows the user selects are the manager's selected items
    /// (Clear Selected, Copy Selected To, Email Selected); a double-click plays the item.
    /// </summary>
    public class ExportedItemsList : UserControl
    {
        private readonly ListBox _list = new ListBox { SelectionMode = SelectionMode.Extended };
        private readonly PlayItem _play = new PlayItem();
        private ExportedItemsManager _manager;

        public ExportedItemsList()
        {
            Content = _list;
            Manager = ExportedItemsManager.Current;
            _list.SelectionChanged += on_SelectionChanged;
            _list.MouseDoubleClick += on_MouseDoubleClick;
        }

        public ExportedItemsManager Manager
        {
            get { return _manager; }
            set
            {
                _manager = value;
                _list.ItemsSource = value == null ? null : value.ExportedItems;
            }
        }

        private void on_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (ExportedItem item in _manager.ExportedItems)
                item.Selected = _list.SelectedItems.Contains(item);
        }

        private void on_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_play.CanExecute(_list.SelectedItem))
                _play.Execute(_list.SelectedItem);
        }
    }
}
