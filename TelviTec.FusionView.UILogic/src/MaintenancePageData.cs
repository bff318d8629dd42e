/*
 * Base view model for a camera maintenance page. It holds an optional camera, a logger and a sort
 * key, and raises PropertyChanged to listeners through NotifyPropertyChanged. Subclasses create it
 * through the protected constructors. GetSettings and Unsubscribe do nothing here, and subclasses
 * may override them.
 */
using System;
using System.ComponentModel;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    public class MaintenancePageData : INotifyPropertyChanged
    {
        #region Fields
        
        private string _sortingKey;

        #endregion Fields

        #region Constructors
        
        #region MaintenancePageData()

        /// <summary>
        /// Chains to the parameterless constructor, so _log is assigned before the camera is
        /// stored. A null camera is accepted.
        /// </summary>
        protected MaintenancePageData(UICamera camera) : this()
        {
            this._camera = camera;
        }
        
        #endregion MaintenancePageData()

        #region MaintenancePageData()

        /// <summary>
        /// Used alone, it leaves _camera null, so DeviceName returns an empty string.
        /// </summary>
        protected MaintenancePageData()
        {
            this._log = Logger.GetInstance();
        }

        #endregion MaintenancePageData()

        #endregion Constructors

        #region Properties

        #region Camera
        
        /// <summary>
        /// Returns the camera.
        /// </summary>
        public UICamera Camera
        {
            get
            {
                return this._camera;
            }
        }

        #endregion Camera

        #region DeviceName

        public string DeviceName
        {
            get
            {
                // With no camera, this returns an empty string instead of throwing on the
                // dereference below.
                if (this._camera == null)
                {
                    return "";
                }

                return this._camera.DeviceName;
            }
        }
        #endregion DeviceName

        #region DeviceID
        public string DeviceID
        {
            get
            {
                return this._camera.MacAddress;
            }
        }
        #endregion DeviceID

        #region SortingKey

        /// <summary>
        /// Stored only and never set by this class. Setting it raises no PropertyChanged.
        /// </summary>
        public String SortingKey
        {
            get { return _sortingKey; }
            set { _sortingKey = value; }
        }

        #endregion SortingKey

        #endregion Properties

        #region Fields
        
        /// <summary>
        /// Protected, so subclasses can read or replace the camera that Camera, DeviceName and
        /// DeviceID expose.
        /// </summary>
        protected UICamera _camera;
        
        #region _log

        protected Logger _log;
        
        #endregion _log

        #endregion Fields

        #region Methods

        #region GetSettings

        public virtual void GetSettings() { }

        #endregion GetSettings

        #region NotifyPropertyChanged

        public virtual void NotifyPropertyChanged(string info)
        {
            // With no subscribers the event is null, and the call does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion NotifyPropertyChanged

        #region Unsubscribe

        public virtual void Unsubscribe()
        {

        }
        
        #endregion Unsubscribe

        #endregion Methods

        #region Events

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion PropertyChanged

        #endregion Events
    }
}
