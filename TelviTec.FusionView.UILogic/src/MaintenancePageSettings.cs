/*
 * Keeps the user-interface copy of camera settings in step with the device. A DataManager helper
 * reads per-channel PTZ flags from a video server on a background thread and updates each
 * channel's capability bit. MaintenancePageSettings is the base for settings pages. It tracks
 * whether settings are being retrieved or have been retrieved, loads them on a background thread
 * through its CameraSettingsManager, and turns boolean settings into localized Yes/No strings. It
 * also sends every property-change notification out again on a static event.
 * MaintenanceBasicNetworkSettings names the network settings to load, shows each one as a display
 * string, and writes edited values back before pushing them to the camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Manage the local copy of all video servers we connect to and their cameras
    /// </summary> 
    public partial class DataManager
   {
        /// <summary>
        /// Asks the server for its per-channel PTZ flags off the calling thread. When the answer
        /// arrives, it sets the PTZ capability bit of each sub-camera, and of the server itself, to
        /// match. The thread code stores the result in the local array, and only the completion
        /// delegate reads it, so the two delegates share it through the closure.
        /// </summary>
        void handleModifiedPTZness(ServerViqID videoServerId)

        {
            // Stays null unless the thread code completes the assignment. The completion delegate
            // checks for null before indexing it.
            bool[] isPtzArray = null;

            MiscUtils.DoThread("handleModifiedPTZness_" + videoServerId,
                               100000,
                // Thread_Code
                               delegate()
                               {
                                   isPtzArray = PsiaProxy.Me.GetPtzChannels(videoServerId);
                               },
                // Thread_Done
                               delegate(Exception ex)
                               {
                                   // Three outcomes: a result to apply, an exception to log, or a
                                   // null result to log. In both error cases no camera object is
                                   // changed.
                                   if (ex == null && isPtzArray != null)
                                   {
                                       // The server may have left the local list by the time the
                                       // answer arrives. In that case the result is dropped
                                       // without logging.
                                       UICamera videoServer = FindCamera(videoServerId);
                                       if (videoServer != null)
                                       {
                                           // Mask value 2, the second bit of Capabilities. Setting
                                           // it on 5 (binary 101) gives 7, and clearing it from 7
                                           // gives 5 back, leaving the other bits as they were.
                                           const int PTZ_BIT = 2;
                                           bool encSupportsPTZ = false;
                                           bool isPtz;

                                           // Each sub-camera's Channel value indexes the returned
                                           // array, so the array has to be long enough for every
                                           // channel number in SubCameras.
                                           foreach (UICamera channel in videoServer.SubCameras)
                                           {
                                               isPtz = (channel.Capabilities & PTZ_BIT) != 0;

                                               // Only a changed flag updates the bit, logs and
                                               // fires the modified event. A repeated query with
                                               // the same answer therefore raises no events.
                                               if (isPtz != isPtzArray[channel.Channel])
                                               {
                                                   bool isNowPtz = isPtzArray[channel.Channel];
                                                   if (isNowPtz)
                                                       channel.Capabilities |= PTZ_BIT;
                                                   else
                                                       channel.Capabilities &= ~(PTZ_BIT);


                                                   _log.WriteVerbose("handleModifiedPTZness: video server {0} is now PTZ: {1}",
                                                                     videoServerId.ToStringShort(),
                                                                     isNowPtz);

                                                   // Fired once for each changed channel, not once for
                                                   // the server.
                                                   EventsHelper.Fire(_eventCameraModified, channel);
                                               }

                                               // Accumulates over all channels, whether or not they
                                               // changed. With flags false and true for two
                                               // channels the server ends up PTZ; with all flags
                                               // false it does not.
                                               encSupportsPTZ |= isPtzArray[channel.Channel];
                                           }

                                           // The server's own bit is rewritten on every successful
                                           // answer, but no modified event is fired for the
                                           // server.
                                           if (encSupportsPTZ)
                                               videoServer.Capabilities |= PTZ_BIT;
                                           else
                                               videoServer.Capabilities &= ~(PTZ_BIT);
                                       }
                                   }
                                   else if (ex != null)
                                       _log.WriteError("handleModifiedPTZness: Exception: " + ex.Message);
                                   else
                                       _log.WriteError("handleModifiedPTZness: Result of GetPtzChannels was null");
                               }, ThreadPriority.BelowNormal);
        }
    }

    /// <summary>
    /// Settings used for configuration pages
    /// </summary>
    public class MaintenancePageSettings : MaintenancePageData
    {
        #region Statics

        /// <summary>
        /// Resolved once, when the class is initialized. Boolean settings are shown as these
        /// localized strings and compared against them, so the display text also serves as the
        /// true/false encoding for setters such as UseStaticIP.
        /// </summary>
        protected static string YES = UIText.Get("Yes");
        protected static string NO = UIText.Get("No");

        /// <summary>
        /// Event for when a setting has changed
        /// </summary>
        public static event GenericEventHandler<MaintenancePageSettings, string> EventSettingsPropertyChanged;

        #endregion

        #region Construction

        /// <summary>
        /// Subscribes to the camera's property changes and to user-rights changes so that
        /// DeviceName and CanModify can be notified again. The matching removals are in
        /// Unsubscribe, which has to be called to detach this object from the camera and the
        /// security manager.
        /// </summary>
        protected MaintenancePageSettings(UICamera camera)
            : base(camera)
        {
            // prepare to refresh the data if changed
            _camera.PropertyChanged += new PropertyChangedEventHandler(on_CameraPropertyChanged);
            _sm.EventUserRightsChanged += new GenericEventHandler<ServerViqID>(on_EventCurrentUserRightsChanged);
        }

        /// <summary>
        /// Makes no subscriptions, so an instance built this way receives no camera or rights
        /// notifications.
        /// </summary>
        protected MaintenancePageSettings()
        {
            // added for subclass which declare a public default constructor
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Reads and writes go straight to the field. GetSettings clears it at the start of every
        /// request that passes the login and channel checks.
        /// </summary>
        public bool SaveFailed
        {
            get
            {
                return _saveFailed;
            }

            set
            {
                _saveFailed = value;
            }
        }

        /// <summary>
        /// Return a non-empty string if we can't make configuration changes, otherwise empty string
        /// </summary>
        public virtual string CanModify
        {
            get
            {
                // Checks run in a fixed order and the first reason that applies is returned. A
                // channel is reported as such even when logged out, and the rights check is
                // reached only for a logged-in camera. When nothing blocks editing, the localized
                // YES text is returned.
                if ((_camera.IsChannel))
                    return UIText.Get("Channel");
                else if (_camera.State != UICamera.CONNECTED_LOGGED_IN)
                    return UIText.Get("NotLoggedIn");
                else if (!_sm.IsAllowed(OperatorRights.CanConfigureCamera, _camera.ID))
                    return UIText.Get("NotEnoughRights");

                return YES;
            }
        }

        /// <summary>
        /// Starts the manager's asynchronous save and returns at once, without waiting for the
        /// outcome.
        /// </summary>
        public void SaveChanges()
        {
            _settingsMgr.SaveAsync();
        }

        /// <summary>
        /// Lets a caller end a retrieval it drove itself. It clears the in-progress flag, records
        /// whether the retrieval succeeded, and notifies every property again so the getters switch
        /// from the Retrieving text to values or '-'. It does not fire EventGetSettingsCompleted.
        /// </summary>
        public void CompleteRetrieving(bool retrieved)
        {
            _isRetrieving = false;
            _retrieved = retrieved;

            NotifyAllPropertiesChanged();
        }
        #endregion

        #region Helpers

        protected string getBooleanValueString(string valueName)
        {
            return getBooleanValueString(valueName, false);
        }

        /// <summary>
        /// Reads the named setting as a boolean and maps it to YES or NO, inverted if asked. For
        /// UseStaticIP, Network.Address.EnableDHCP holding true gives val true, negated to false,
        /// so NO is shown.
        /// </summary>
        protected string getBooleanValueString(string valueName, bool negateFlag)
        {
            // The initial true is overwritten, because the called method has to assign an out
            // argument before it returns.
            bool val = true;

            _settingsMgr.ConvertToBoolean(valueName, out val);

            if (negateFlag == true)
                val = !val;

            return (val == false ? NO : YES);
        }

        protected void setBooleanValue(string valueString, string valueName, string propertyName)
        {
            setBooleanValue(valueString, valueName, propertyName, false);
        }

        /// <summary>
        /// Turns a YES/NO display string into a boolean, applies the optional inversion, and writes
        /// the setting only when it differs from the stored one. Assigning the same text again
        /// therefore raises no notification. Any text other than YES counts as false.
        /// </summary>
        protected void setBooleanValue(string valueString, string valueName, string propertyName, bool negateFlag)
        {
            bool origValue = true;

            // is new value different from the original?
            _settingsMgr.ConvertToBoolean(valueName, out origValue);
            // With negation, as UseStaticIP uses it: YES becomes true, then false. If EnableDHCP
            // is currently true, the two differ and EnableDHCP is written as false.
            bool newValue = (valueString == YES);

            if (negateFlag == true)
                newValue = !newValue;

            if (newValue != origValue)
            {
                // set the new value and send property changed event
                origValue = newValue;
                // Stored as "true" or "false", the form the settings provider reads back.
                _settingsMgr[valueName] = origValue ? "true" : "false";
                // Notifies under the page property name, not the setting name. It goes through the
                // override below, so the static event fires too.
                NotifyPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// For subclasses that finish retrieval themselves; it reports the current _retrieved value
        /// for this page's camera.
        /// </summary>
        protected void fireEventGetSettingsCompleted()
        {
            EventsHelper.Fire(EventGetSettingsCompleted, _camera, _retrieved);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Starts an asynchronous load of _settingNames unless one is already running or done. The
        /// two flags form a small state machine. _isRetrieving is true while a load runs and makes
        /// every getter show the Retrieving text. _retrieved becomes true after the load and stays
        /// true, so later calls answer from the values already held.
        /// </summary>
        public override void GetSettings()
        {
            // A logged-out camera gets no notification and no completion event.
            if (_camera.IsLoggedIn == false)
                return;

            // channels don't actually getsettings from the camera, so just notify all properties
            if (_camera.IsChannel)
            {
                // For a channel the flag is raised and all properties are notified again, but no
                // load is started and no completion event is fired here.
                _isRetrieving = true;
                NotifyAllPropertiesChanged();
                return;
            }

            // new request to get settings, reset settings save failed flag
            _saveFailed = false;

            // if we're already getting these settings, then skip it
            if (_isRetrieving == true)
                return;

            // if we've already grabbed the settings, just exit
            if (_retrieved == true)
            {
                // Already loaded: completion is reported at once, with true, and the camera is not
                // contacted.
                EventsHelper.Fire(EventGetSettingsCompleted, _camera, _retrieved);
                return;
            }

            // set flag indicating we're in the process of retrieving settings
            _isRetrieving = true;
            // Raised and notified before the thread starts. The page shows the Retrieving text for
            // the whole load, and a second call returns early at the check above.
            NotifyAllPropertiesChanged();

            // run thread to get settings from camera (since it is blocking call)
            MiscUtils.DoThread("GetSettings_" + _camera.ID,
                               100000,
                // Thread_Code
                               delegate()
                               {
                                   CyvitixError err;
                                   List<string> servicesInvolved = new List<string>();

                                   // request all the settings in the list from the camera
                                   _settingsMgr.LoadSettingsFromCamera(_settingNames, servicesInvolved, out err);

                                   // Set on the worker thread after LoadSettingsFromCamera
                                   // returns, before the completion delegate clears _isRetrieving.
                                   _retrieved = true;
                               },
                // Thread_Done
                               delegate(Exception ex)
                               {
                                   // Clears the flag before notifying, so listeners that read the
                                   // getters again see values, not the Retrieving text. The event
                                   // then carries whether the load got as far as setting
                                   // _retrieved.
                                   _isRetrieving = false;
                                   NotifyAllPropertiesChanged();

                                   EventsHelper.Fire(EventGetSettingsCompleted, _camera, _retrieved);
                               }, ThreadPriority.BelowNormal);
        }

        /// <summary>
        /// Removal works with a newly created delegate because delegates for the same method and
        /// target compare equal.
        /// </summary>
        public override void Unsubscribe()
        {
            _camera.PropertyChanged -= new PropertyChangedEventHandler(on_CameraPropertyChanged);
            _sm.EventUserRightsChanged -= new GenericEventHandler<ServerViqID>(on_EventCurrentUserRightsChanged);
        }

        #endregion

        #region Virtual Members

        /// <summary>
        /// Notify all properties changed so that WPF screen will reflect updated values.
        /// </summary>
        public virtual void NotifyAllPropertiesChanged()
        {
        }

        /// <summary>
        /// Every single-property notification, including each one issued by
        /// NotifyAllPropertiesChanged, is also sent on the static EventSettingsPropertyChanged with
        /// this page as sender. One listener can therefore follow all pages.
        /// </summary>
        public override void NotifyPropertyChanged(string info)
        {
            base.NotifyPropertyChanged(info);

            EventsHelper.Fire(EventSettingsPropertyChanged, this, info);
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Monitor for camera property changes (i.e. login state)
        /// </summary>
        void on_CameraPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps camera property names to page property names. Other camera changes are ignored.
            if (e.PropertyName == "Name")
                NotifyPropertyChanged("DeviceName");
            else if (e.PropertyName == "State")
                NotifyPropertyChanged("CanModify");
        }

        /// <summary>
        /// The rights event is raised for any camera, so CanModify is notified again only when the
        /// ID matches this page's camera.
        /// </summary>
        void on_EventCurrentUserRightsChanged(ServerViqID cameraId)
        {
            if ((_camera == null) || (cameraId != _camera.ID))
                return;

            NotifyPropertyChanged("CanModify");
        }

        /// <summary>
        /// Not subscribed here; subclasses attach it, as MaintenanceBasicNetworkSettings does in
        /// init. Only the camera ID filters the call; the error argument is not read.
        /// </summary>
        protected void on_EventCameraUserInfoObtained(ServerViqID cameraId, CyvitixError err)
        {
            if ((_camera == null) || (cameraId != _camera.ID))
                return;

            NotifyPropertyChanged("CanModify");
        }


        /// <summary>
        /// Raised with the camera and the retrieved flag after a fetch ends, or at once when
        /// settings were already loaded.
        /// </summary>
        public event GenericEventHandler<UICamera, bool> EventGetSettingsCompleted;

        #endregion

        #region Members

        /// <summary>
        /// Each instance starts with its own manager. The copying constructor of
        /// MaintenanceBasicNetworkSettings replaces it with the source's instance, and Clone
        /// replaces it with a copy.
        /// </summary>
        protected CameraSettingsManager _settingsMgr = new CameraSettingsManager();
        /// <summary>
        /// Set by subclasses and passed both to loading and to applying.
        /// </summary>
        protected string[] _settingNames;
        /// <summary>
        /// Shared security manager, used for rights checks and for the user-rights and user-info
        /// events.
        /// </summary>
        protected SecurityManager _sm = SecurityManager.GetInstance();
        protected bool _isRetrieving;
        protected bool _retrieved;
        protected bool _saveFailed;

        #endregion

    }


    /// <summary>
    /// Network page for one camera. Most getters follow the same ladder: an empty string for
    /// Foundation cameras on the fields that check it, the Retrieving text during a load, '-'
    /// before the first load, and otherwise the stored value. For most fields a null or blank value
    /// is also shown as '-'. Setters write to the settings manager and notify only when the new
    /// value differs from what the getter returns.
    /// </summary>
    public class MaintenanceBasicNetworkSettings : MaintenancePageSettings
    {
        #region Construction

        /// <summary>
        /// Binds the manager to the camera and opens it before init, so the setting names are in
        /// place before any GetSettings call.
        /// </summary>
        public MaintenanceBasicNetworkSettings(UICamera camera) : base(camera)
        {
            _settingsMgr.Camera = camera;
            _settingsMgr.OpenCamera(camera);
            init();
        }

        /// <summary>
        /// Shares the source page's settings manager instead of copying it, so edits through either
        /// page show in both. The camera is not opened again here.
        /// </summary>
        public MaintenanceBasicNetworkSettings(UICamera camera, MaintenanceBasicNetworkSettings settings)
            : base(camera)
        {
            _settingsMgr = settings._settingsMgr;
            init();
        }

        /// <summary>
        /// Used by Clone. It skips init, so a clone has no setting-name list and no user-info
        /// subscription.
        /// </summary>
        private MaintenanceBasicNetworkSettings()
        {
            // added for subclass
        }

        private void init()
        {
            // The names loaded and applied as one group. Network.Address.HostNameDHCP is loaded
            // and applied with the rest, although no property here reads it.
            _settingNames = new string[]
                            {   
                                "Network.Address.EnableDHCP",
                                "Network.Address.StaticIP",
                                "Network.Address.StaticSubnet",
                                "Network.Address.DefaultRouter",
                                "Network.Address.DNSDHCP",
                                "Network.Address.PrimaryDNSServer",
                                "Network.Address.SecondaryDNSServer",
                                "Network.Address.HostNameDHCP",
                                "Network.Address.HostNameValue",
                                "Network.HTTP.Port",
                                "Network.HTTP.EnableHTTPS",
                                "Network.HTTP.HTTPSPort",
                                "Network.HTTP.Authentication",
                                "Network.Control.Port",
                                "Network.RTSP.Port",
                                "Network.AudioOutput.Port"
                            };

            _sm.EventCameraUserInfoObtained += new GenericEventHandler<ServerViqID, CyvitixError>(on_EventCameraUserInfoObtained);
        }

        /// <summary>
        /// Clones the current NetworkSettings object and return another with all the same
        /// values.  Changes made to the original after cloning will not be present in the cloned.
        /// </summary>
        public MaintenanceBasicNetworkSettings Clone()
        {
            // The object initializer runs after the private constructor. Fields are copied first,
            // so each property assignment that follows compares against values already in the
            // copied manager and writes only where the getter's display form differs from the
            // value given. _isRetrieving stays false in the clone.
            MaintenanceBasicNetworkSettings clone = new MaintenanceBasicNetworkSettings()
            {
                _camera = this._camera,
                _settingsMgr = this._settingsMgr.Clone(),
                _retrieved = this._retrieved,

                UseStaticIP = this.UseStaticIP,
                IPAddress = this.IPAddress,
                SubnetMask = this.SubnetMask,
                DefaultRouter = this.DefaultRouter,
                UseDHCPForDNS = this.UseDHCPForDNS,
                PrimaryDns = this.PrimaryDns,
                SecondaryDns = this.SecondaryDns,
                HostName = this.HostName,
                WebPort = this.WebPort,
                HttpsEnabled = this.HttpsEnabled,
                RtspPort = this.RtspPort,
                ControlPort = this.ControlPort,
                AudioPort = this.AudioPort,
                Authentication = this.Authentication
            };
            return clone;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Inverts Network.Address.EnableDHCP: static IP shows YES exactly when DHCP is off. Other
        /// members compare this getter to YES, so its placeholder values ('', the Retrieving text,
        /// '-') all count as not static.
        /// </summary>
        public string UseStaticIP
        {
            get
            {
                if (Camera.IsFoundation)
                    return "";

                if (_isRetrieving)
                    return UIText.Get("Retrieving");

                if (_retrieved == false)
                    return "-";

                string val = getBooleanValueString("Network.Address.EnableDHCP", true);
                return val;
            }

            set
            {
                setBooleanValue(value, "Network.Address.EnableDHCP", "UseStaticIP", true);
 
            }
        }

        public string IPAddress
        {
            get
            {
                if (_isRetrieving)
                    return UIText.Get("Retrieving");

                if (_retrieved == false)
                    return "-";

                // When static addressing is off, the camera's current address is shown instead of
                // the stored static one.
                if (UseStaticIP == YES)
                    return _settingsMgr["Network.Address.StaticIP"];
                else
                    return _camera.IPAddress;   // current IP Address
            }

            set
            {
                // Ignored unless static addressing is on. The comparison uses the getter, so an
                // address equal to the displayed one is not written.
                if (UseStaticIP == YES)
                {
                    if (IPAddress != value)
                    {
                        _settingsMgr["Network.Address.StaticIP"] = value;
                        NotifyPropertyChanged("IPAddress");
                    }
                }
            }

        }

        /// <summary>
        /// Numeric form of the displayed IPAddress string, computed again on each read.
        /// </summary>
        public uint SortableIPAddress
        {
            get
            {
                return UIHttp.IpAddressToBinary( IPAddress);
            }
        }

        public string SubnetMask
        {
            get
            {
                if (_isRetrieving)
                    return UIText.Get("Retrieving");

                if (_retrieved == false)
                    return "-";

                string val = _settingsMgr["Network.Address.StaticSubnet"];

                if (val == null)
                    return "-";

                if (val.Trim() == "")
                    return "-";

                return val;
            }

            set
            {
                // Compares against the getter's display form. When the stored value is blank the
                // getter gives '-', so assigning '-' writes nothing and raises no notification.
                if (SubnetMask != value)
                {
                    _settingsMgr["Network.Address.StaticSubnet"] = value;
                    NotifyPropertyChanged("SubnetMask");
                }
            }
        }

        public string DefaultRouter
        {
            get
            {
                if (_isRetrieving)
                    return UIText.Get("Retrieving");

                if (_retrieved == false)
                    return "-";

                string val = _settingsMgr["Network.Address.DefaultRouter"];

                if (val == null)
                    return "-";

                if (val.Trim() == "")
                    return "-";

                return val;
            }

            set
            {
                if (DefaultRouter != value)
                {
                    _settingsMgr["Network.Address.DefaultRouter"] = value;
                    NotifyPropertyChanged("DefaultRouter");
                }
            }
        }

        /// <summary>
        /// Unlike UseStaticIP there is no inversion: DNSDHCP true shows YES.
        /// </summary>
        public string UseDHCPForDNS
        {
            get
            {
                if (Camera.IsFoundation)
                    return "";

                if (_isRetrieving)
                    return UIText.Get("Retrieving");

                if (_retrieved == false)
                    return "-";

                return getBooleanValueString("Network.Address.DNSDHCP");
            }

            set
            {
                setBooleanValue(value, "Network.Address.DNSDHCP", "UseDHCPForDNS");
            }
        }

        public string PrimaryDns
        {
            get
            {
                if (_isRetrieving)
                    return UIText.Get("Retrieving");

                if (_retrieved == false)
                    return "-";

                string val = _settingsMgr["Network.Address.PrimaryDNSServer"];

                if (val == null)
                    return "-";

                if (val.Trim() == "")
                    return "-";

                return val;
            }

            set
            {
                if (PrimaryDns != value)
                {
                    _settingsMgr["Network.Address.PrimaryDNSServer"] = value;
                    NotifyPropertyChanged("PrimaryDns");
                }
            }
        }

        public string SecondaryDns
        {
            get
            {
                if (_isRetrieving)
                    return UIText.Get("Retrieving");

                if (_retrieved == false)
                    return "-";

                string val = _settingsMgr["Network.Address.SecondaryDNSServer"];

                if (val == null)
                    return "-";

                if (val.Trim() == "")
                    return "-";

                return val;
            }

            set
            {
                if (SecondaryDns != value)
                {
                    _settingsMgr["Network.Address.SecondaryDNSServer"] = value;
                    NotifyPropertyChanged("SecondaryDns");
                }
            }
        }

        public string HostName
        {
            get
            {
                if (_isRetrieving)
                    return UIText.Get("Retrieving");

                if (_retrieved == false)
                    return "-";

                // Returned as stored, without the blank-to-'-' step used by the address fields, so
                // an empty host name shows as empty.
                return _settingsMgr["Network.Address.HostNameValue"];
            }

            set
            {
                if (HostName != value)
                {
                    _settingsMgr["Network.Address.HostNameValue"] = value;
                    NotifyPropertyChanged("HostName");
                }
            }
        }

        /// <summary>
        /// One displayed port backed by two settings: HTTPSPort when HTTPS shows YES, otherwise
        /// HTTP.Port. With HTTPS off, both reading and writing use HTTP.Port; once HTTPS is on,
        /// both switch to HTTPSPort.
        /// </summary>
        public string WebPort
        {
            get
            {
                if (HttpsEnabled == YES)
                    return HttpsPort;
                else
                    return HttpPort;
            }

            set
            {
                if (HttpsEnabled == YES)
                    httpsPort = value;
                else
                    httpPort = value;
            }
        }

        public string HttpsEnabled
        {
            get
            {
                if (Camera.IsFoundation)
                    return "";

                if (_isRetrieving)
                    return UIText.Get("Retrieving");

                if (_retrieved == false)
                    return "-";

                return getBooleanValueString("Network.HTTP.EnableHTTPS");
            }

            set
            {
                setBooleanValue(value, "Network.HTTP.EnableHTTPS", "HttpsEnabled");
            }
        }

        public string HttpPort
        {
            get
            {
                if (_isRetrieving)
                    return UIText.Get("Retrieving");

                if (_retrieved == false)
                    return "-";

                return _settingsMgr["Network.HTTP.Port"];
            }
        }

        /// <summary>
        /// Write-only. It notifies WebPort rather than HttpPort, because WebPort is the public
        /// property routed here.
        /// </summary>
        private string httpPort
        {
            set
            {
                if (HttpPort != value)
                {
                    _settingsMgr["Network.HTTP.Port"] = value;
                    NotifyPropertyChanged("WebPort");
                }
            }
        }

        public string HttpsPort
        {
            get
            {
                if (_isRetrieving)
                    return UIText.Get("Retrieving");

                if (_retrieved == false)
                    return "-";

                string val = _settingsMgr["Network.HTTP.HTTPSPort"];

                if (val == null)
                    return "-";

                if (val.Trim() == "")
                    return "-";

                return val;
            }
        }

        /// <summary>
        /// Same pattern as httpPort, for the HTTPSPort setting.
        /// </summary>
        private string httpsPort
        {
            set
            {
                if (HttpsPort != value)
                {
                    _settingsMgr["Network.HTTP.HTTPSPort"] = value;
                    NotifyPropertyChanged("WebPort");
                }
            }
        }

        public string RtspPort
        {
            get
            {
                if (_isRetrieving)
                    return UIText.Get("Retrieving");

                if (_retrieved == false)
                    return "-";

                string val = _settingsMgr["Network.RTSP.Port"];

                return val;
            }

            set
            {
                if (RtspPort != value)
                {
                    _settingsMgr["Network.RTSP.Port"] = value;
                    NotifyPropertyChanged("RtspPort");
                }
            }
        }

        public string ControlPort
        {
            get
            {
                if (_isRetrieving)
                    return UIText.Get("Retrieving");

                if (_retrieved == false)
                    return "-";

                string val = _settingsMgr["Network.Control.Port"];

                if (val == null)
                    return "-";

                if (val.Trim() == "")
                    return "-";

                return val;
            }

            set
            {
                if (ControlPort != value)
                {
                    _settingsMgr["Network.Control.Port"] = value;
                    NotifyPropertyChanged("ControlPort");
                }
            }
        }

        /// <summary>
        /// The audio-port check comes before the retrieval state, so a camera without an audio port
        /// always shows '-', even during a load.
        /// </summary>
        public string AudioPort
        {
            get
            {
                if (Camera.UsesAudioPort == false)
                    return "-";

                if (_isRetrieving)
                    return UIText.Get("Retrieving");

                if (_retrieved == false)
                    return "-";

                string val = _settingsMgr["Network.AudioOutput.Port"];

                return val;
            }

            set
            {
                if (AudioPort != value)
                {
                    _settingsMgr["Network.AudioOutput.Port"] = value;
                    NotifyPropertyChanged("AudioPort");
                }
            }
        }

        public string Authentication
        {
            get
            {
                // A stored '1' shows as Digest; any other stored value, null included, shows as
                // Basic.
                if (Camera.IsFoundation)
                    return "";

                else if (_isRetrieving)
                    return UIText.Get("Retrieving");
                else if (_retrieved == false)
                    return "-";
                else if (_settingsMgr["Network.HTTP.Authentication"] == "1")
                    return UIText.Get("Digest");
                else
                    return UIText.Get("Basic");
            }

            set
            {
                // Takes the raw setting value, not the display text. Anything other than '1' is
                // turned into '0'. ApplyChanges passes the integer as a string, so 1 gives '1' and
                // 2 gives '0'.
                if (value != "1")
                    value = "0";

                if (_settingsMgr["Network.HTTP.Authentication"] != value)
                {
                    _settingsMgr["Network.HTTP.Authentication"] = value;
                    NotifyPropertyChanged("IsAuthenticationDigest");
                }
            }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Loads the settings synchronously on the calling thread and throws CyvitixException on
        /// error. _retrieved is set only after a successful load.
        /// </summary>
        public void RefreshSettings()
        {
            CyvitixError err;
            List<string> servicesInvolved = new List<string>();

            // request all the settings in the list from the camera
            _settingsMgr.LoadSettingsFromCamera(_settingNames, servicesInvolved, out err);

            // Nothing in this method touches _isRetrieving or raises property notifications.
            if (err != null)
            {
                throw new CyvitixException(err);
            }

            _retrieved = true;
        }

        /// <summary>
        /// Copies each value marked as changed onto the page properties, which write into the
        /// settings manager. The whole named list is then pushed to the camera only if at least one
        /// property actually differed. The steps run in order, and later steps read state that
        /// earlier ones changed.
        /// </summary>
        public bool ApplyChanges(BasicNetworkSettingsValues newValues)
        {
            // flag to detect at the end if anything got changed
            bool changed = false;

            if (newValues.UseStaticIPChanged == true)
            {
                if (newValues.UseStaticIP == true && UseStaticIP != YES)
                {
                    UseStaticIP = YES;
                    changed = true;
                }
                else if (newValues.UseStaticIP == false && UseStaticIP == YES)
                {
                    UseStaticIP = NO;
                    changed = true;
                }
            }

            // Address fields are applied only when the new values turn static addressing on; null
            // counts as off. UseStaticIP was already written above, so the IPAddress setter, which
            // checks it, now accepts the address.
            if (newValues.UseStaticIP ?? false)
            {

                if (newValues.IPAddressChanged == true &&
                    IPAddress != newValues.IPAddress)
                {
                    IPAddress = newValues.IPAddress;
                    changed = true;
                }

                if (newValues.DefaultRouterChanged == true &&
                    DefaultRouter != newValues.DefaultRouter)
                {
                    DefaultRouter = newValues.DefaultRouter;
                    changed = true;
                }

                if (newValues.SubnetMaskChanged == true &&
                    SubnetMask != newValues.SubnetMask)
                {
                    SubnetMask = newValues.SubnetMask;
                    changed = true;
                }
            }

            if (newValues.UseDHCPForDNSChanged == true)
            {
                if (newValues.UseDHCPForDNS == true && UseDHCPForDNS != YES)
                {
                    UseDHCPForDNS = YES;
                    changed = true;
                }
                else if (newValues.UseDHCPForDNS == false && UseDHCPForDNS == YES)
                {
                    UseDHCPForDNS = NO;
                    changed = true;
                }
            }

            // The opposite default: null counts as not DHCP, so the DNS servers are applied when
            // the DHCP choice is false or unset.
            if (!(newValues.UseDHCPForDNS ?? false))
            {
                if (newValues.PrimaryDnsChanged == true &&
                    PrimaryDns != newValues.PrimaryDns)
                {
                    PrimaryDns = newValues.PrimaryDns;
                    changed = true;
                }

                if (newValues.SecondaryDnsChanged == true &&
                    SecondaryDns != newValues.SecondaryDns)
                {
                    SecondaryDns = newValues.SecondaryDns;
                    changed = true;
                }
            }

            if (newValues.HostNameChanged == true &&
                HostName != newValues.HostName)
            {
                HostName = newValues.HostName;
                changed = true;
            }

            if (newValues.RtspPortChanged == true &&
                RtspPort != newValues.RtspPort)
            {
                RtspPort = newValues.RtspPort;
                changed = true;
            }

            // Runs before the HttpsEnabled step, so the port goes to HTTP.Port or HTTPSPort
            // according to the HTTPS state already stored, not the one applied further down.
            if (newValues.WebPortChanged == true &&
                WebPort != newValues.WebPort)
            {
                WebPort = newValues.WebPort;
                changed = true;
            }

            // Skipped for cameras without a control port, even when a new value is marked as
            // changed.
            if (_camera.UsesControlPort == true && 
                newValues.ControlPortChanged == true &&
                ControlPort != newValues.ControlPort)
            {
                ControlPort = newValues.ControlPort;
                changed = true;
            }

            if (newValues.AudioPortChanged == true &&
                AudioPort != newValues.AudioPort)
            {
                AudioPort = newValues.AudioPort;
                changed = true;
            }

            if (newValues.HttpsEnabledChanged == true)
            {
                if (newValues.HttpsEnabled == true && HttpsEnabled != YES)
                {
                    HttpsEnabled = YES;
                    changed = true;
                }
                else if (newValues.HttpsEnabled == false && HttpsEnabled == YES)
                {
                    HttpsEnabled = NO;
                    changed = true;
                }
            }

            if (newValues.AuthenticationChanged == true)
            {
                // Compared through the localized Digest text the getter returns. Only a switch
                // between 1 and any other value writes.
                if ((newValues.Authentication == 1 && Authentication != UIText.Get("Digest")) ||
                    (newValues.Authentication != 1 && Authentication == UIText.Get("Digest")))
                {
                    Authentication = newValues.Authentication.ToString();
                    changed = true;
                }
            }

            // if anything changed, then save the settings to camera
            if (changed == true)
                changed = _settingsMgr.ApplyChanges(_settingNames, false, false);

            // When anything differed, the caller gets the manager's result. Local edits followed
            // by a false result from the manager therefore still return false.
            return changed;
        }

        /// <summary>
        /// Try and apply the settings in the list to the camera
        /// </summary>
        /// <param name="settingNames">The list of settings names to be applied</param>
        /// <returns>If success, returns true, else return false</returns>
        public bool ApplyChanges(List<string> settingNames)
        {
            // Unlike the other overload, nothing is compared or written locally first; whatever
            // the manager already holds for these names is handed to it.
            return _settingsMgr.ApplyChanges(settingNames, true, false);
        }

        /// <summary>
        /// Apply any pending changes to the camera
        /// </summary>
        /// <returns>true if changes successfully applied, false otherwise</returns>
        public bool ApplyChangesIfNeeded()
        {
            // Passes no name list, so the manager decides what gets applied.
            return _settingsMgr.ApplyChanges(null, false, true);
        }

        /// <summary>
        /// After the base removals, removes the user-info subscription made in init.
        /// </summary>
        public override void Unsubscribe()
        {
            base.Unsubscribe();

            _sm.EventCameraUserInfoObtained -= new GenericEventHandler<ServerViqID, CyvitixError>(on_EventCameraUserInfoObtained);
        }
        #endregion

        #region MaintenancePageSettings Overrides

        /// <summary>
        /// Each call goes through the overridden NotifyPropertyChanged, so the static event also
        /// fires once for each name. CanModify is not in the list; the camera-state and rights
        /// handlers notify it separately.
        /// </summary>
        public override void NotifyAllPropertiesChanged()
        {
            NotifyPropertyChanged("DeviceName");
            NotifyPropertyChanged("UseStaticIP");
            NotifyPropertyChanged("IPAddress");
            NotifyPropertyChanged("SubnetMask");
            NotifyPropertyChanged("DefaultRouter");
            NotifyPropertyChanged("UseDHCPForDNS");
            NotifyPropertyChanged("PrimaryDns");
            NotifyPropertyChanged("SecondaryDns");
            NotifyPropertyChanged("HostName");
            NotifyPropertyChanged("WebPort");
            NotifyPropertyChanged("HttpPort");
            NotifyPropertyChanged("RtspPort");
            NotifyPropertyChanged("ControlPort");
            NotifyPropertyChanged("AudioPort");
            NotifyPropertyChanged("HttpsEnabled");
            NotifyPropertyChanged("HttpsPort");
            NotifyPropertyChanged("Authentication");
        }

        #endregion
    }
}
