/*
 * Hides the base Status and PropertyChanged with its own, so that setting Status raises
 * notifications for Name, RoleName and Status on this class's event.
 */
using System.ComponentModel;

namespace TelviTec.FusionView.UILogic
{
    public class FilteredUIUser : UIUser, INotifyPropertyChanged
    {
        private string _status;

        /// <summary>
        /// Handlers attached through a UIUser-typed reference go to the base event, not this one.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        public new string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                // Raises notifications even when the value is unchanged.
                NotifyPropertiesChanged();
            }
        }

        public void NotifyPropertiesChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                PropertyChanged(this, new PropertyChangedEventArgs("RoleName"));
                PropertyChanged(this, new PropertyChangedEventArgs("Status"));
            }
        }
    }
}
