/*
 * Wraps a web-service notification server record for the UI and exposes its fields as bindable
 * properties that read and write straight through to that record. A cached protocol type decides
 * which protocol-specific settings can be read or set: reliable messaging and JSON alarm data for
 * HTTP, subdirectory creation for FTP. The type comes from a constructor argument or is inferred
 * from the Url prefix. Several send options share one dataTypes flag word. The class also provides
 * cloning, verbose logging, a blank-entry test and value equality over the visible settings.
 */
using System;
using System.Linq;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    public class UINotificationServerConfig
    {
        /// <summary>
        /// Every setting lives in this record. ConvertToRaw hands out this same instance, so a
        /// change made on either side is seen by the other.
        /// </summary>
        private ServerNotificationServerConfiguration _rawServer;
        /// <summary>
        /// Starts invalid. It is set by the constructors, by ConvertFromRaw, or by the first Url
        /// assignment whose prefix matches. It gates IsReliable, SendAlarmData and
        /// CreateFtpSubdirectories.
        /// </summary>
        private eNotificationServerType _protocolType = eNotificationServerType.InvalidProtocolType;

        public UINotificationServerConfig(ServerNotificationServerConfiguration rawServer)
        {
            _rawServer = rawServer;
            _protocolType = this.ProtocolType;
        }

        /// <summary>
        /// Leaves the protocol type invalid, so the first Url assigned with an "ftp" or "http"
        /// prefix fixes it.
        /// </summary>
        public UINotificationServerConfig()
        {
            _rawServer = new ServerNotificationServerConfiguration();
            _rawServer.data = new ServerNotificationServerConfigurationData();
        }

        public UINotificationServerConfig(eNotificationServerType protocolType)
        {
            _rawServer = new ServerNotificationServerConfiguration();
            // Must be set before the Url and IsReliable assignments below, because the IsReliable
            // setter ignores the value unless the type is already HTTP. The Url setter then keeps
            // this type instead of inferring one.
            _protocolType = protocolType;
            _rawServer.data = new ServerNotificationServerConfigurationData();

            switch (_protocolType)
            {
                case eNotificationServerType.FTP:
                    this.Url = "ftp://";
                    break;

                case eNotificationServerType.HTTP:
                    this.Url = "http://";
                    this.IsReliable = true;
                    break;

                default:
                    // Any other type, including InvalidProtocolType, gets no Url prefix, but the
                    // instance is still built and enabled.
                    Logger.Fail("Unsupported protocol type");
                    break;
            }

            this.Enabled = true; // By defualt a new server is Enabled
        }

        public UINotificationServerConfig Clone()
        {
            // Constructing with the type presets Url, IsReliable and Enabled, and the copies below
            // then overwrite them. The copy gets its own record, so later edits to it leave this
            // one alone. ProtocolType is recomputed here rather than the field being copied, and
            // an invalid result goes to the constructor's default branch.
            UINotificationServerConfig SC = new UINotificationServerConfig(this.ProtocolType);
            SC.SetID(GetID());
            // The whole flag word is copied first, so bits without a property of their own are
            // kept. The flag setters below then rewrite their own bits to the same values.
            SC._rawServer.data.dataTypes = this._rawServer.data.dataTypes;
            SC.Enabled = this.Enabled;
            SC.Name = this.Name;
            SC.Url = this.Url;
            SC.UserName = this.UserName;
            SC.Password = this.Password;
            SC.PassiveMode = this.PassiveMode;
            // For a non-FTP copy this setter returns without changing anything. The source getter
            // already gives false in that case, so nothing is lost.
            SC.CreateFtpSubdirectories = this.CreateFtpSubdirectories;
            SC.SendAlarmClip = this.SendAlarmClip;
            SC.SendAlarmData = this.SendAlarmData;
            SC.SendJpegImage = this.SendJpegImage;
            SC.HealthStatusInterval = this.HealthStatusInterval;
            SC.IsReliable = this.IsReliable;
            return SC;
        }

        public void Logit()
        {
            Logger _log = Logger.GetInstance();
            string id = "Unknown ID";
            // The id comes from the outer record and may be null, for example for a server built
            // by the parameterless constructor and never given an id.
            if (this.GetID() != null)
            {
                id = this.GetID().ToString();
            }
            _log.WriteVerbose("UINotificationServerConfig: {0}, Name: {1}, Url: {2}, Enabled: {3} ", id, this.Name, this.Url, this.Enabled );
            _log.WriteVerbose("  UserName: {0}, PassiveMode: {1}, CreateFtpSubdirectories: {2}", this.UserName, this.PassiveMode, this.CreateFtpSubdirectories);
            _log.WriteVerbose("  SendAlarmClip: {0}, SendAlarmData: {1}, SendJpegImage: {2}, HealthStatusInterval: {3}",this.SendAlarmClip, this.SendAlarmData, this.SendJpegImage, this.HealthStatusInterval);
            // The raw flag word is printed in hexadecimal so that bits without a property of their
            // own are visible too.
            _log.WriteVerbose("  Flagset: {0}, IsReliable: {1}", this._rawServer.data.dataTypes.ToString("X"), this.IsReliable);
        }

        public string ProperForeground
        {
            get
            {
                // The display colour name follows IsSelectable.
                if (IsSelectable)
                {
                    return "Black";
                }
                else
                {
                    return "DarkGray";
                }
            }
        }

        public bool IsSelectable
        {
            get
            {
                const string CLOUDVIEW_STRING = "$cloudview";
                // The check ignores case: "Site$CloudView" lowercases to "site$cloudview", so it
                // is not selectable and ProperForeground gives "DarkGray". Name never returns
                // null, so this works for an unnamed server.
                return !(this.Name.ToLower().Contains(CLOUDVIEW_STRING));
            }
        }

        public bool IsFtpServer
        {
            get
            {
                if (_protocolType == eNotificationServerType.FTP)
                {
                    return true;
                }
                return Url.StartsWith("ftp");
            }
        }
        public bool IsHttpServer
        {
            get
            {
                if (_protocolType == eNotificationServerType.HTTP)
                {
                    return true;
                }
                return Url.StartsWith("http");
            }
        }

        public eNotificationServerType ProtocolType
        {
            get
            {
                // FTP is tested first, so a Url beginning with "ftp" gives FTP even when the
                // cached type is HTTP. When neither the type nor the prefix matches, the result is
                // InvalidProtocolType.
                if (IsFtpServer) return eNotificationServerType.FTP;
                if (IsHttpServer) return eNotificationServerType.HTTP;
                
                return eNotificationServerType.InvalidProtocolType;
            }
        }

        public bool Enabled
        {
            get
            {
                return _rawServer.data.enabled;
            }
            set
            {
                _rawServer.data.enabled = value;
            }
        }
        public string Name
        {
            get
            {
                if (_rawServer.data.name != null)
                {
                    return _rawServer.data.name;
                }
                else
                {
                    return ""; // Silverlight hates null for string bindings
                }
            }
            set
            {
                _rawServer.data.name = value;
            }
        }
        public string Url
        {
            get
            {
                if (_rawServer.data.url != null)
                {
                    return _rawServer.data.url;
                }
                else
                {
                    return ""; // Silverlight hates null for string bindings
                }
            }
            set
            {
                _rawServer.data.url = value;
                // A type is inferred from the new Url only while it is still invalid. Once it is
                // set, changing the Url to another scheme leaves the cached type as it was.
                if( _protocolType == eNotificationServerType.InvalidProtocolType )
                {
                    if (IsFtpServer)
                    {
                        _protocolType = eNotificationServerType.FTP;
                    }
                    else if (IsHttpServer)
                    {
                        _protocolType = eNotificationServerType.HTTP;
                    }
                }

            }
        }

        public string UserName
        {
            get
            {
                if (_rawServer.data.username != null)
                {
                    return _rawServer.data.username;
                }
                else
                {
                    return ""; // Silverlight hates null for string bindings
                }
            }
            set
            {
                _rawServer.data.username = value;
            }
        }

        public string Password
        {
            get
            {
                if (_rawServer.data.password != null)
                {
                    return _rawServer.data.password;
                }
                else
                {
                    return ""; // Silverlight hates null for string bindings
                }
            }
            set
            {
                _rawServer.data.password = value;
            }
        }
        public bool PassiveMode
        {
            get
            {
                return _rawServer.data.passiveMode;
            }
            set
            {
                _rawServer.data.passiveMode = value;
            }
        }
        public bool SendAlarmClip
        {
            get
            {
                // Each Send flag is one bit of dataTypes, and setting or clearing it leaves the
                // other bits unchanged.
                return (_rawServer.data.dataTypes & (UInt16)eNotificationServerDataFlags.AlarmClip) == 0 ? false : true;
            }
            set
            {
                if (value)
                {
                    _rawServer.data.dataTypes |= (UInt16)eNotificationServerDataFlags.AlarmClip;
                }
                else
                {
                    _rawServer.data.dataTypes &= ~(UInt16)eNotificationServerDataFlags.AlarmClip;
                }
            }
        }
        public bool SendJpegImage
        {
            get
            {
                return (_rawServer.data.dataTypes & (UInt16)eNotificationServerDataFlags.JpegFile) == 0 ? false : true;
            }
            set
            {
                if (value)
                {
                    _rawServer.data.dataTypes |= (UInt16)eNotificationServerDataFlags.JpegFile;
                }
                else
                {
                    _rawServer.data.dataTypes &= ~(UInt16)eNotificationServerDataFlags.JpegFile;
                }
            }
        }

        public bool SendAlarmData
        {
            get
            {
                // Reads false for any non-HTTP type, even when the bit is set. The setter below
                // writes the bit whatever the type.
                if (_protocolType != eNotificationServerType.HTTP)
                {
                    return false;
                }
                return (_rawServer.data.dataTypes & (UInt16)eNotificationServerDataFlags.JsonMessages) == 0 ? false : true;
            }
            set
            {
                if (value)
                {
                    _rawServer.data.dataTypes |= (UInt16)eNotificationServerDataFlags.JsonMessages;
                }
                else
                {
                    _rawServer.data.dataTypes &= ~(UInt16)eNotificationServerDataFlags.JsonMessages;
                }
            }
        }

        public int HealthStatusInterval
        {
            get
            {
                return _rawServer.data.healthStatusInterval;
            }
            set
            {
                _rawServer.data.healthStatusInterval = value;
            }
        }

        public bool IsReliable
        {
            get
            {
                // Both directions are gated. For FTP or invalid types the getter gives false and
                // the setter discards the value, leaving reliableMessaging in the record
                // untouched.
                if (_protocolType != eNotificationServerType.HTTP)
                {
                    return false;
                }
                return _rawServer.data.reliableMessaging;
            }
            set
            {
                if (_protocolType != eNotificationServerType.HTTP)
                {
                    return;
                }
                _rawServer.data.reliableMessaging = value;
            }
        }

        public bool CreateFtpSubdirectories
        {
            get
            {
                if (_protocolType != eNotificationServerType.FTP)
                {
                    return false;
                }
                // Shares the dataTypes word with the Send flags, but is read or written only for
                // FTP servers.
                return (_rawServer.data.dataTypes & (int)eNotificationServerDataFlags.CreateSubdirectories) == 0 ? false : true;
            }
            set
            {
                if (_protocolType != eNotificationServerType.FTP)
                {
                    return;
                }
                if (value)
                {
                    _rawServer.data.dataTypes |= (int)eNotificationServerDataFlags.CreateSubdirectories;
                }
                else
                {
                    _rawServer.data.dataTypes &= ~(int)eNotificationServerDataFlags.CreateSubdirectories;
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                // An entry counts as empty only when it has no name, no user name, and a Url that
                // is blank or no longer than a bare scheme prefix.
                if (this.Name == "" && this.UserName == "")
                {
                    // Do some basic checking of the Url
                    if (this.Url.Trim() == "")
                    {
                        return true;
                    }
                    if (IsFtpServer) // ftp://
                    {
                        if (this.Url.ToLower().Trim().Length <= 6) // less the 6 chars
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (this.Url.ToLower().Trim().Length <= 7) // less the 7 chars
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

        }
        public void ConvertFromRaw(ServerNotificationServerConfiguration rawServer)
        {
            // Only the wrapped object is replaced. _protocolType keeps an earlier valid value;
            // while it is still invalid it is taken from the new Url.
            _rawServer = rawServer;
            _protocolType = this.ProtocolType;
        }
        public ServerNotificationServerConfiguration ConvertToRaw()
        {
            // Returns the wrapped record itself, so it reflects every property change made through
            // this wrapper.
            return _rawServer;
        }
        public ServerViqID GetID()
        {
            // The id sits on the outer record, not on its data object, so it is kept apart from
            // the settings properties.
            return _rawServer.id;
        }

        public void SetID(ServerViqID id)
        {
            _rawServer.id = id;
        }


        /// <summary>
        /// Compares the user-visible settings by value. Both null or the same instance gives true,
        /// and exactly one null gives false.
        /// </summary>
        public static bool operator ==(UINotificationServerConfig a, UINotificationServerConfig b)
        {
            // handle the case where both are null or point to the same object.
            if ((object)a == (object)b)
            {
                return true;
            }

            // handle the case where one object is null but not the other
            if ((object)a == null || (object)b == null)
            {
                return false;
            }

            // Name, Url and UserName are compared ignoring case. Password below uses
            // case-sensitive string equality.
            if (String.Compare(a.Name, b.Name, true) != 0) return false;
            if (String.Compare(a.Url, b.Url, true) != 0) return false;
            if (String.Compare(a.UserName, b.UserName, true) != 0) return false;
            // Ids are compared with ServerViqID's != operator.
            if (a.GetID() != b.GetID()) return false;
            if (a.Enabled != b.Enabled) return false;
            if (a.Password != b.Password) return false;
            // Which protocol-specific fields are compared depends on a alone. For FTP these are
            // passive mode and subdirectories; for anything else, health interval and reliable
            // messaging.
            if (a.IsFtpServer)
            {
                if (a.PassiveMode != b.PassiveMode) return false;
                if (a.CreateFtpSubdirectories != b.CreateFtpSubdirectories) return false;
            }
            else
            {
                if (a.HealthStatusInterval != b.HealthStatusInterval) return false;
                if (a.IsReliable != b.IsReliable) return false;
            }
            if (a.SendAlarmClip != b.SendAlarmClip) return false;
            // SendAlarmData reads false for a non-HTTP server, so a set bit on an FTP server does
            // not affect the result.
            if (a.SendAlarmData != b.SendAlarmData) return false;
            if (a.SendJpegImage != b.SendJpegImage) return false;

            return true; // It's equal, baby!
        }

        public static bool operator !=(UINotificationServerConfig a, UINotificationServerConfig b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // The as cast gives null for null or unrelated objects, and these are never equal.
            UINotificationServerConfig c = obj as UINotificationServerConfig;
            if (c == null)
            {
                return false;
            }

            if (Object.ReferenceEquals(this, c))
            {
                return true;
            }

            // The exact runtime types must match, so a derived instance never equals a base one
            // here, although == alone would compare their settings.
            if (GetType() != c.GetType())
            {
                return false;
            }

            // Checks the id, which == also compares, and then defers to == for the remaining
            // fields.
            if (GetID() != c.GetID())
            {
                return false;
            }
            return (this == c);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
