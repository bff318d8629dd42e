/*
 * Progress-bar state with change notification: visibility, indeterminate mode, maximum, current
 * value, and a step operation that reports success.
 */
using System.ComponentModel;
using System.Windows;

namespace TelviTec.FusionView.Utilities
{
    public interface IMakeProgress : INotifyPropertyChanged
    {
        Visibility ProgressVisibility { get; set; }
        bool ProgressIsIndeterminate { get; set; }
        int ProgressMaximum { get; set; }
        int ProgressValue { get; set; }
        bool ProgressIncrement();
    }
}
