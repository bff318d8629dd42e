namespace TelviTec.FusionView
{
    using System;
    using System.Windows.Input;
    using TelviTec.FusionView.Controls;
    using TelviTec.FusionView.UILogic;
    using TelviTec.FusionView.UISupport;

    /// <summary>
    /// This command can only be executed on <see cref="ExportedItem"/> type.
    /// It will open a new window to play the specified <see cref="ExportedItem"/>.
    /// </summary>
    class PlayItem : ICommand
    {
        public bool CanExecute(object parameter)
        {
            // A null parameter fails the type test, so the command stays disabled when nothing is
            // bound.
            return (parameter is ExportedItem);
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Checked again because Execute can be called without CanExecute; any other parameter
            // is ignored.
            if (parameter is ExportedItem)
            {
                ExportedItem item = (ExportedItem)parameter;
                ExportedItemMovie exportedMovie = new ExportedItemMovie(item);
                PlaybackWindow.GetInstance().OpenWithHistoricalStream(exportedMovie, false);
            }
        }
    }
}
