/*
 * Flat XML-serializable record of one device. It is filled from a UICamera or a CameraInfo, copied
 * field by field, or turned back into a UICamera by CreateCamera. On the way in, default values
 * such as port 0, channel -1, enabled true or blank text become null, so XmlSerializer leaves
 * those attributes out; the ifNull helpers in CreateCamera turn them back. MakeDadForChannel and
 * MakeKidForVideoServer derive the ghost server and channel units that UIGroup uses to complete a
 * server's family.
 */
using System;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    // Note: these XML-type objects use lists because dictionaries aren't serializable.

    public class UIUnit
    {
        public UIUnit()
        {
        }

        /// <summary>
        /// A null camera leaves every field at its default. Type starts as eCamera, and the first
        /// true flag among IsVideoServer, IsFoundation and IsChannel overrides it.
        /// </summary>
        public UIUnit(UICamera camera)
        {
            if (camera == null)
                return;

            Name = camera.RawName;
            ID = camera.ID.ToStringShort();
            Caps = camera.Capabilities;
            Ip = camera.IPAddress;
            Control = ungoodIfZero(camera.ControlPort);
            Web = camera.WebPort;
            Rtsp = camera.RtspPort;
            Audio = ungoodIfZero(camera.AudioOutputPort);
            Stream = camera.ConnectionOptions;
            Firmware = camera.FirmwareVersion;
            Boot = ungood(camera.BootloaderVersion);
            Model = ungood(camera.Model);
            NumChannels = ungoodIfZero(camera.NumChannels);
            Channel = ungoodIfMinusOne(camera.Channel);
            Chassis = ungood(camera.ChassisID);
            Enabled = ungoodIfTrue(camera.IsEnabled);
            Type = eCameraType.eCamera;
            if (camera.IsVideoServer)
                Type = eCameraType.eVideoServer;
            else if (camera.IsFoundation)
                Type = eCameraType.eFoundation;
            else if (camera.IsChannel)
            {
                Type = eCameraType.eChannel;
                Enabled = ungoodIfTrue(camera.IsEnabled);
            }
        }

        /// <summary>
        /// Stream is fixed at 1 here, and the type passes through UnifyCameraType.
        /// </summary>
        public UIUnit(CameraInfo camera)
        {
            if (camera == null)
                return;

            Name = camera.CameraName;
            ID = camera.CameraId.ToStringShort();
            Caps = camera.Capabilities;
            Ip = camera.IpAddress;
            Control = ungoodIfZero(camera.ControlPort);
            Web = camera.WebPort;
            Rtsp = camera.RtspPort;
            Audio = ungoodIfZero(camera.AudioPort);
            Stream = 1;
            Firmware = camera.FirmwareVersion;
            Boot = ungood(camera.BootloaderVersion);
            Model = ungood(camera.Model);
            NumChannels = ungoodIfZero(camera.NumChannels);
            Channel = ungoodIfMinusOne(camera.ChannelNo);
            Chassis = ungood(camera.ChassisID);
            Enabled = ungoodIfTrue(camera.IsEnabled);
            Type = UnifyCameraType(camera.CameraType);
        }

        /// <summary>
        /// Field-by-field copy, used as the base of both ghost builders.
        /// </summary>
        public UIUnit(UIUnit other)
        {
            if (other == null)
                return;
            Name = other.Name;
            ID = other.ID;
            Caps = other.Caps;
            Ip = other.Ip;
            Control = other.Control;
            Web = other.Web;
            Rtsp = other.Rtsp;
            Audio = other.Audio;
            Stream = other.Stream;
            Firmware = other.Firmware;
            Boot = other.Boot;
            Model = other.Model;
            NumChannels = other.NumChannels;
            Channel = other.Channel;
            Chassis = other.Chassis;
            Enabled = other.Enabled;
            Type = other.Type;
        }

        public UICamera CreateCamera()
        {
            // A null Channel gives -1 and a null NumChannels gives 0; other text goes through
            // Util.ParseIntNeutral before the switch passes it to RawChannel or RawVideoServer.
            int ch = ifNullMinusOne(Channel);
            int n = ifNullZero(NumChannels);

            ServerCamera cam = null;
            switch (Type)
            {
                case eCameraType.eCamera: cam = new ServerCamera(); break;
                case eCameraType.eChannel: cam = new RawChannel() { Channel = ch }; break;
                case eCameraType.eVideoServer: cam = new RawVideoServer() { NumChannels = n }; break;
                case eCameraType.eFoundation: cam = new RawFoundation(); break;
            }

            cam.data = new ServerCameraData();
            cam.id = ServerViqID.CreateFromShortCameraIdString(ID);
            cam.data.name = Name;  
            cam.capabilities = Caps;
            // good turns null or blank text into "", so Boot, Model and Chassis come back as ""
            // rather than null.
            cam.bootloaderVersion = good(Boot);
            cam.firmwareVersion = Firmware;
            cam.model = good(Model);      
            cam.chassisId = good(Chassis);

            ServerCameraConnection conn = new ServerCameraConnection();
            conn.address = Ip;
            conn.controlPort = ifNullZero(Control);
            conn.webPort = Web;
            conn.rtspPort = Rtsp;
            conn.audioOutputPort = ifNullZero(Audio);
            conn.connectionOptions = Stream;

            cam.cameraConnection = conn;

            // Only the exact text "false" disables the camera; null and any other text, such as
            // "False", give true.
            UICamera uc = new UICamera(cam) { IsEnabled = ifNullTrue(Enabled) };

            return uc;
        }

        /// <summary>
        /// Builds a ghost video server from a channel. Its ID is the key ReplenishRialtos files the
        /// channel under, and its name is "RIALTO_" plus four ID characters from index 8. Some
        /// capability bits are cleared, NumChannels is "4" to match the four family slots, and the
        /// null Enabled reads back as enabled.
        /// </summary>
        public UIUnit MakeDadForChannel()
        {
            UIUnit dad = new UIUnit(this);
            string id = ID;
            id = Util.Rip(ref id, "-");
            dad.ID = id;
            dad.Name = "RIALTO_" + dad.ID.Substring(8, 4);
            dad.Type = eCameraType.eVideoServer;
            dad.Caps = wipeCapabilitiesInapplicableToPsia2(Caps);
            dad.Enabled = null;
            dad.NumChannels = string.Concat(4);
            dad.Channel = null;
            return dad;
        }

        /// <summary>
        /// Builds a ghost channel for slot channelNum. Its ID is server ID + "-" + channelNum, the
        /// form findPopularGroup looks up, and its name is numbered from 1, e.g. slot 0 gives
        /// "-Camera-1". The capability bit with value 2 is cleared, and Enabled "false" makes
        /// CreateCamera build it disabled.
        /// </summary>
        public UIUnit MakeKidForVideoServer(int channelNum)
        {
            return new UIUnit(this)
            {
                ID = ID + "-" + channelNum,
                Name = Name + "-Camera-" + (channelNum + 1),
                Type = eCameraType.eChannel,
                Caps = Caps & ~2,
                Enabled = "false",
                NumChannels = null,
                Channel = string.Concat(channelNum),
            };
        }

        /// <summary>
        /// Collapses camera variants to eCamera, and server and blade variants to eVideoServer; any
        /// other value, eChannel included, is returned unchanged.
        /// </summary>
        public static eCameraType UnifyCameraType(eCameraType typ)
        {
            switch (typ)
            {
                case eCameraType.eCamera:
                case eCameraType.eICVR:
                case eCameraType.eHD:
                    typ = eCameraType.eCamera;
                    break;

                case eCameraType.eVideoServer:
                case eCameraType.eVideoServer_IP:
                case eCameraType.eBlade:
                case eCameraType.eBlade_IP:
                    typ = eCameraType.eVideoServer;
                    break;
            }
            return typ;
        }

        // cap doesn't matter - these just get overwritten when the Rialto is hooked up for real
        // but wasting one "obviously this can't work" icon sure is silly
        private int wipeCapabilitiesInapplicableToPsia2(int caps)
        {
            // Clears the bits with values 1, 32, 64, 256, 512 and 4096, e.g. 35 becomes 2.
            caps &= ~1;
            caps &= ~32;
            caps &= ~64;
            caps &= ~256;
            caps &= ~512;
            caps &= ~4096;
            return caps;
        }

        private string good(string text) { return string.IsNullOrWhiteSpace(text) ? "" : text; }
        private string ungood(string text) { return string.IsNullOrWhiteSpace(text) ? null : text; }
        /// <summary>
        /// string.Concat of an int yields its text, e.g. 554 gives "554", so non-default numbers
        /// survive as attribute text.
        /// </summary>
        private string ungoodIfZero(int val) { return (val == 0) ? null : string.Concat(val); }
        private string ungoodIfMinusOne(int val) { return (val == -1) ? null : string.Concat(val); }
        private string ungoodIfTrue(bool val) { return val ? null : "false"; }
        private int ifNullZero(string text) { return (text == null) ? 0 : Util.ParseIntNeutral(text); }
        private int ifNullMinusOne(string text) { return (text == null) ? -1 : Util.ParseIntNeutral(text); }
        private bool ifNullTrue(string text) { return (text == "false" ? false : true); }

        #region The Model
        // Version 2.1

        [XmlAttribute] public string ID;
        [XmlAttribute] public string Name;
        [XmlAttribute] public eCameraType Type;
        [XmlAttribute] public int Caps;
        [XmlAttribute] public string Ip;  // this is an IP Address, but mini wants the same format as server
        [XmlAttribute] public string Control;
        [XmlAttribute] public int Web;
        [XmlAttribute] public int Rtsp;
        [XmlAttribute] public string Audio;
        [XmlAttribute] public int Stream;
        [XmlAttribute] public string Firmware;
        [XmlAttribute] public string Boot;
        [XmlAttribute] public string Model;

        // admin mode
        [XmlAttribute] public string NumChannels;
        /// <summary>
        /// Holds the channel slot number as text; after Heal, only "0" to "3" remain for channel
        /// units.
        /// </summary>
        [XmlAttribute] public string Channel;
        [XmlAttribute] public string Chassis;

        // studio mode - only look at this for cameras, not video servers or channels
        [XmlAttribute] public string Enabled;   // yes, leave this a nullable bool (a nullable simpleType, heh)
        #endregion
    }
}
