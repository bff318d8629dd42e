using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;



namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Encapsulates a server object for use in a tree, adds additional tree node functions, and more
    /// </summary>
    public abstract class TreeNodeObject : INotifyPropertyChanged, IUniqueIdOwner
    {

#region constructors

        /// <summary>
        /// default constructor, only callable by subclasses
        /// </summary>
        protected TreeNodeObject()
        {
            // The lock keeps two nodes built on different threads from getting the same number;
            // the first node gets 1.
            lock (_uniqueIdLocker)
            {
                _uniqueId = ++_nextId;
            }
        }

#endregion

#region instance vars

        protected int _uniqueId;

        /// <summary>
        /// Field for _nextId
        /// </summary>
        protected static int _nextId;
        /// <summary>
        /// Shared by all subclasses, so every node type draws from one sequence of numbers.
        /// </summary>
        protected static object _uniqueIdLocker = new Object();

        private string _nodeImageURI = imageUri("CyvitixSystemIconSmall.png");

        /// <summary>
        /// Field for _overlayImage
        /// </summary>
        protected string _overlayImageURI = imageUri("OLNone.png");

        protected string _superOverlayImageURI = imageUri("OLNone.png");
#endregion 
     
        public int MyUniqueID
        {
            get { return _uniqueId; }

        }
      
        public abstract string Name { get; set; }

        public abstract ServerViqID ID { get; }

        public virtual string NodeImageURI
        {
            get { return _nodeImageURI; }
            set
            {
                // The setter takes a bare file name, but the getter returns the full pack URI, so
                // writing the getter's value back would add the prefix twice.
                _nodeImageURI = "pack://application:,,,/FusionView.UIResources;component/Images/" + value;
                NotifyPropertyChanged("NodeImageURI");
            }
        }

        public virtual string OverlayImageURI
        {
            get { return _overlayImageURI; }
            set
            {
                _overlayImageURI = "pack://application:,,,/FusionView.UIResources;component/Images/" + value;
                NotifyPropertyChanged("OverlayImageURI");
            }
        }

        public virtual string SuperOverlayImageURI
        {
            get { return _superOverlayImageURI; }
            set
            {
                _superOverlayImageURI = "pack://application:,,,/FusionView.UIResources;component/Images/" + value;
                NotifyPropertyChanged("SuperOverlayImageURI");
            }
        }

        /// <summary>
        /// The base has no tooltip and ignores writes; subclasses override both accessors to store
        /// a value.
        /// </summary>
        public virtual string ToolTipText
        {
            get { return null; }
            set { }
        }

        public virtual bool AllowDrop
        {
            get { return false; }
            set { }
        }


        public abstract List<ServerViqID> ChildrenIDs
        {
            get;
        }

 
        public virtual bool Accessible
        {
            get { return true; }
            set { }
        }

        public virtual bool Selectable
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// Convenience method to build a URI for a built-in image
        /// </summary>
        /// <param name="image">filename of the image.  Must be in the FusionView.UIResources assembly.</param>
        /// <returns>returns the URI as a string</returns>
        protected static string imageUri(string image)
        {
            return ("pack://application:,,,/FusionView.UIResources;component/Images/" + image);
        }

        public abstract void UpdateFrom(TreeNodeObject obj);

        public void ObjectDeleted()
        {
        }

        /// <summary>
        /// This only changes the node if ChildrenIDs returns the subclass's stored list rather than
        /// a new one. List.Remove drops the first matching ID only, and does nothing if it is
        /// absent.
        /// </summary>
        protected virtual void removeChild(ServerViqID childId)
        {
            ChildrenIDs.Remove(childId);
        }

        /// <summary>
        /// Fires when a property of the TreeNodeObject changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// notifies listeners that this property has changed
        /// </summary>
        /// <param name="info">a property name</param>
        protected virtual void NotifyPropertyChanged(String info)
        {
            // "this", the class we're in
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }




    }
}
