/*
 * Holds the list of exported items together with running totals that export threads update: files
 * added and pending, items completed, and total bytes. Each counter changes through Interlocked so
 * concurrent callers don't lose updates. Each change raises PropertyChanged, marshalled to
 * EventsHelper.UIDispatcher when raised off the UI thread. Removing an item reverses its share of
 * the completed count and size, and clearing the list zeroes every total.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Threading;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    [XmlRoot(Namespace = "http://www.exports.example/ExportedItems.xsd", ElementName="ExportedItems")]
    public class ExportedItems : ObservableCollection<ExportedItem>
    {
        private string path = "";
        private string username = "";

        private int completed = 0;
        /// <summary>
        /// Files queued since pending last fell to zero; CompletePendingFile resets it when the
        /// last pending file finishes.
        /// </summary>
        private int added = 0;
        private int pending = 0;
        private Int64 size = 0;
        protected int version = 1;

        public ExportedItems()
        { }

        public ExportedItems(string _path)
        {
            path = _path;
        }

        [XmlAttribute] 
        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        [XmlAttribute] 
        public string Path
        {
            get { return path; }
            set
            {
                path = value;
                NotifyPropertyChanged("Path");
            }
        }

        [XmlAttribute]
        public string Username
        {
            get { return username;} 
            set { username = value;} 
        }

        [XmlAttribute]
        public int Completed
        {
            get { return completed; }
        }

        [XmlIgnore]
        public int Added
        {
            get { return added; }
        }

        [XmlIgnore]
        public int Pending
        {
            get { return pending; }
        }

        [XmlIgnore]
        public Int64 Size
        {
            get { return size; }
        }

        public void ResetSize()
        {
            Interlocked.Exchange(ref size, 0);
            NotifyPropertyChanged("Size");
        }

        public void AddPendingFile()
        {
            Interlocked.Increment(ref added);
            Interlocked.Increment(ref pending);
            NotifyPropertyChanged("Added");
            NotifyPropertyChanged("Pending");
        }

        /// <summary>
        /// Example: after three AddPendingFile calls, completions of 10, 20 and 30 bytes bring
        /// pending to 0 and add 60 to size, and the last call resets added to 0. The value returned
        /// by Interlocked.Decrement is used rather than a later read, so only the call that reaches
        /// zero does the reset.
        /// </summary>
        public void CompletePendingFile(long fileSize)
        {
            int remaining = Interlocked.Decrement(ref pending);
            Interlocked.Add(ref size, fileSize);
            NotifyPropertyChanged("Pending");
            NotifyPropertyChanged("Size");
            if (remaining == 0)
            {
                Interlocked.Exchange(ref added, 0);
                NotifyPropertyChanged("Added");
            }
        }

        public void CompletePendingItem()
        {
            Interlocked.Increment(ref completed);
            NotifyPropertyChanged("Completed");
        }

        public void ResetCompletedCount()
        {
            Interlocked.Exchange(ref completed, 0);
            NotifyPropertyChanged("Completed");
        }

        /// <summary>
        /// Paired with DecrementCompletedCount, which RemoveItem calls to undo this when a
        /// non-pending item is removed.
        /// </summary>
        public void IncrementCompletedCount(Int64 itemSize)
        {
            Interlocked.Increment(ref completed);
            Interlocked.Add(ref size, itemSize);
            NotifyPropertyChanged("Completed");
            NotifyPropertyChanged("Size");
        }

        public void DecrementCompletedCount(Int64 itemSize)
        {
            Interlocked.Decrement(ref completed);
            Interlocked.Add(ref size, -itemSize);
            NotifyPropertyChanged("Completed");
            NotifyPropertyChanged("Size");
        }

        public void AddIncompleteItemSize(Int64 itemSize)
        {
            Interlocked.Add(ref size, itemSize);
            NotifyPropertyChanged("Size");
        }

        #region ObservableCollection<ExportedItem> Members

        /// <summary>
        /// The base call empties the list before the totals are zeroed; a null property name in
        /// PropertyChangedEventArgs tells listeners that every property changed.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            Interlocked.Exchange(ref completed, 0);
            Interlocked.Exchange(ref added, 0);
            Interlocked.Exchange(ref pending, 0);
            Interlocked.Exchange(ref size, 0);
            this.NotifyPropertyChanged(null);
        }

        protected void NotifyPropertyChanged(string propName)
        {
            if (!EventsHelper.UIDispatcher.CheckAccess())
            {
                EventsHelper.UIDispatcher.BeginInvoke(new GenericEventHandler<string>(NotifyPropertyChanged), propName);
                return;
            }
            this.OnPropertyChanged(new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Sums the sizes of playlist files whose reference count is zero or less; e.g. a 100-byte
        /// file at count 0 and a 50-byte file at count 2 give 100. That sum and one completed item
        /// are subtracted only when the item's status is not Pending.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            ExportedItem item = this.Items[index];
            Playlist playlist = item.Playlist;
            Int64 playlistSize = 0;

            if (playlist != null)
            {
                foreach (MediaFile file in playlist.Items)
                {
                    if (file.ReferenceCount <= 0)
                    {
                        playlistSize += file.Size;
                    }
                }
            }

            if (item.Status != ExportStatus.Pending) // was counted as complete?
            {
                DecrementCompletedCount(playlistSize);
            }

            // The counters are adjusted first, while the item still sits in Items at this index.
            base.RemoveItem(index);
        }

        #endregion

    }
}
