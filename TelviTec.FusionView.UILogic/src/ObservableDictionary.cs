/*
 * A Dictionary keyed by ServerViqID that raises CollectionChanged with a Reset action after each
 * Add made through this type. Because Add hides the base method rather than overriding it,
 * removals, indexer writes and calls through a Dictionary reference raise nothing.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    public class ObservableDictionary<T> : Dictionary<ServerViqID, T>, INotifyCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        new public void Add(ServerViqID id, T value)
        {
            base.Add(id, value);
            NotifyCollectionChanged();
        }

        private void NotifyCollectionChanged()
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
