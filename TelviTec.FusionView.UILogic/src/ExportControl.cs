/*
 * Defines the export-side data. A Playlist holds an array of MediaFile entries under an id.
 * MediaFile entries are shared through a static, path-keyed registry with reference counts.
 * ExportedItem pairs one camera entity with its playlist and export status for display. MediaFile
 * calls must balance: each Create or Coalesce that finds an existing path adds a reference, and
 * each Release drops one, removing the entry at zero. ExportedItem raises PropertyChanged on the
 * UI dispatcher thread, whichever thread changes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    [XmlRoot(Namespace = "http://www.exports.example/ExportedItems.xsd")]
    public class Playlist
    {
        protected string playlistid;
        protected string mediapath;
        /// <summary>
        /// Sized by the constructor's count, with every slot null until filled; serialized as a
        /// MediaFile array.
        /// </summary>
        protected MediaFile[] items;
        protected bool incomplete = false; // playlist is flagged as incomplete during export
        /// <summary>
        /// Kept out of XML by the XmlIgnore on Pending, the only property that reads or writes it.
        /// </summary>
        protected int pending = 0; // not serialized, for internal bookkeeping only

        protected int version = 1;

        public Playlist(string _playlistid, string _mediapath, int _count)
        {
            playlistid = _playlistid;
            mediapath = _mediapath;
            items = new MediaFile[_count];
        }

        [XmlAttribute]
        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        [XmlAttribute] 
        public string PlaylistID
        {
            get { return playlistid; }
            set { playlistid = value; }
        }

        [XmlIgnore]
        public string MediaPath
        {
            get { return mediapath; }
            set { mediapath = value; }
        }

        [XmlArray, XmlArrayItem("MediaFile")] 
        public MediaFile[] Items
        {
            get { return items; }
            set { items = value; }
        }

        [XmlAttribute]
        public bool Incomplete
        {
            get { return incomplete; }
            set { incomplete = value; }
        }

        [XmlIgnore]
        public int Pending
        {
            get { return pending; }
            set { pending = value; }
        }

        protected Playlist() { }
    }

    public class MediaFile : CameraEntity
    {
        /// <summary>
        /// One registry shared by all MediaFile instances and threads, keyed by path; Create,
        /// Release and Coalesce each hold its lock for the whole lookup and update.
        /// </summary>
        protected static Dictionary<string, MediaFile> files = new Dictionary<string, MediaFile>();

        protected string url;
        protected string path;
        protected long size;
        /// <summary>
        /// Starts at 1 for a new instance; ExportedItems.RemoveItem counts a file's size only once
        /// this is zero or less.
        /// </summary>
        protected int refcount = 1; // not serialized, only used for bookkeeping

        public MediaFile(string _cameraid, string _url, string _path)
            : base(_cameraid)
        {
            url = _url;
            path = _path;
        }

        /// <summary>
        /// Looks up by path alone: a registered path returns the existing instance with one more
        /// reference, and the camera id and url arguments are ignored. Example: two calls with path
        /// p return the same object with ReferenceCount 2.
        /// </summary>
        public static MediaFile Create(string _cameraid, string _url, string _path)
        {
            MediaFile file = null;
            lock (files)
            {
                if (files.ContainsKey(_path))
                {
                    file = files[_path];
                    file.ReferenceCount++;
                }
                else
                {
                    file = new MediaFile(_cameraid, _url, _path);
                    files.Add(_path, file);
                }
            }
            return file;
        }

        /// <summary>
        /// Returns true when the path is gone afterwards, either because this release took the
        /// count to zero or below, or because the path was never registered. Example: after two
        /// Create calls the first Release leaves count 1 and returns false; the second removes the
        /// entry and returns true.
        /// </summary>
        public static bool Release(string _path)
        {
            bool removed = false;
            MediaFile file;
            lock (files)
            {
                if (files.ContainsKey(_path))
                {
                    file = files[_path];
                    if (--file.ReferenceCount <= 0)
                    {
                        files.Remove(_path);
                        removed = true;
                    }
                }
                else
                {
                    removed = true;
                }
            }
            return removed;
        }

        // returns existing file, or adds new file if not found

        public static MediaFile Coalesce(MediaFile file)
        {
            lock (files)
            {
                if (files.ContainsKey(file.path))
                {
                    file = files[file.path]; // returns existing instance from dictionary
                    file.ReferenceCount++;
                }
                else
                {
                    files.Add(file.path, file);
                }
            }
            return file;
        }

        [XmlAttribute] 
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        [XmlAttribute] 
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        [XmlAttribute] 
        public long Size
        {
            get { return size; }
            set { size = value; }
        }

        [XmlIgnore]
        public int ReferenceCount
        {
            get { return refcount; }
            set { refcount = value; }
        }

        public override string ToString()
        {
            return string.Format("{0} Path={1} Size={2} RefCnt={3}", base.ToString(), path, size, refcount);
        }

        protected MediaFile() { }
    }

    public class ExportedItem : INotifyPropertyChanged
    {
        [XmlIgnore]
        public bool Selected; // for exporter app use only, not for serialization

        [XmlIgnore] 
        public object ExportCompletionCallback;
        
        protected CameraEntity entity;
        protected Playlist playlist;
        protected bool enabled;
        protected ExportStatus status;

        protected int version = 1;

        public ExportedItem(CameraEntity _item, object _exportCompletionCallback)
        {
            entity = _item;
            ExportCompletionCallback = _exportCompletionCallback;
            Playlist = null;
        }

        [XmlAttribute]
        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// The serializer picks the element name from the runtime type; only RuleViolation,
        /// SystemEvent and NonEvent are mapped for this property.
        /// </summary>
        [XmlElement("RuleViolation", typeof(RuleViolation))]
        [XmlElement("SystemEvent", typeof(SystemEvent))]
        [XmlElement("NonEvent", typeof(NonEvent))]
        public CameraEntity Entity
        {
            get { return entity; }
            set { entity = value; }
        }

        [XmlAttribute]
        public string CameraName
        {
            // Looked up again from the entity's camera id on every read; the empty setter discards
            // any value read from XML.
            get { return UICamera.FindCameraNameFromStringId(Entity.CameraID); }
            set { }
        }

        [XmlElement]
        public Playlist Playlist
        {
            get { return playlist; }
            set { playlist = value; }
        }

        [XmlIgnore]
        public bool Enabled
        {
            get { return enabled; }
            set 
            { 
                enabled = value;
                NotifyPropertyChanged("Enabled");
            }
        }

        [XmlIgnore]
        public ExportStatus Status
        {
            get { return status; }
            set
            {
                status = value;
                NotifyPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Two items are equal when their entities are, so equality and hashing follow the rules of
        /// the entity's own type.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (!(obj is ExportedItem))
            {
                return false;
            }

            return this.entity.Equals(((ExportedItem)obj).Entity);
        }

        public override int GetHashCode()
        {
            return this.entity.GetHashCode();
        }

        public override string ToString()
        {
            return this.entity.ToString();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when there are no handlers. Off the UI thread it posts itself to
        /// EventsHelper.UIDispatcher with BeginInvoke and returns, so handlers run later on the
        /// dispatcher thread.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                if (!EventsHelper.UIDispatcher.CheckAccess())
                {
                    EventsHelper.UIDispatcher.BeginInvoke(new GenericEventHandler<string>(NotifyPropertyChanged), propertyName);
                    return;
                }
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        protected ExportedItem() { }
    }
}
