// The XML documents a PSIA camera serves (urn:psialliance-org) and the vendor's extensions
// of them (urn:telvitec-com), with the fields PsiaProxy and PsiaSettingsProvider read and write;
// a field marked Specified is written only when set, as in PSIA_Filter.cs.
using System;
using System.Xml.Serialization;

namespace TelviTec.PSIA {

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum CameraType {
    /// <summary>
    /// Members carry no explicit values, so XmlSerializer reads and writes them by name, and their
    /// order only sets the numbers behind them. A cameraType field that is never set stays at the
    /// first member, Auto, because that member is the enum's zero.
    /// </summary>
    Auto,
    BlackandWhite,
    Color,
    Thermal,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum AnalyticsMode {
    /// <summary>
    /// The element text must match one of these names exactly, case included. XmlSerializer rejects
    /// text it has no member for, so a mode the camera starts sending needs a member here before
    /// the document can be read at all.
    /// </summary>
    Indoor,
    Outdoor,
    OutdoorHighSensitivity,
    Overhead,
    ConfinedArea,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum Permission {
    allow,
    deny,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum IpAddressingType {
    /// <summary>
    /// The @ only lets the C# keyword serve as a member name; the text written and read is
    /// "static".
    /// </summary>
    @static,
    dynamic,
    apipa,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum IpAddressingType1 {
    /// <summary>
    /// These are the same names as IpAddressingType without apipa.
    /// CyvitixIPAddress.dnsAddressingType uses this narrower set, so "apipa" is not accepted there.
    /// </summary>
    @static,
    dynamic,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum IOTriggeringType {
    high,
    low,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum HttpAuthenticationType {
    none,
    basic,
    digest,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum RecipientAddressType {
    email,
    cellphone,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum Protocol {
    HTTP,
    HTTPS,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum IpAddressFilterType {
    mask,
    range,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum IOState {
    high,
    low,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum IOOutputMode {
    momentary,
    latch,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum IOOutputState {
    high,
    low,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum MailingAuthenticationMode {
    none,
    SMTP,
    /// <summary>
    /// A slash cannot appear in a C# name, so XmlEnum maps this member to the text "POP/SMTP" when
    /// reading and writing.
    /// </summary>
    [XmlEnum("POP/SMTP")] POP_SMTP,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum HttpParameterFormatType {
    XML,
    querystring,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum AddressingFormat {
    ipaddress,
    hostname,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public enum AddressingFormat1 {
    /// <summary>
    /// These are the same names as AddressingFormat, so either enum reads and writes the same text.
    /// </summary>
    ipaddress,
    hostname,
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class ResponseStatus {
    /// <summary>
    /// None of these fields has a Specified partner. A reply that lacks statusCode reads as 0, and
    /// a missing string reads as null.
    /// </summary>
    public string requestURL;
    public int statusCode;
    public string statusString;
    public string id;
    /// <summary>
    /// version is written as an attribute of the root element, not as a child element, and a null
    /// version is left out.
    /// </summary>
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class DeviceInfo {
    public string deviceName;
    public string deviceID;
    public string model;
    public string serialNumber;
    public string macAddress;
    public string firmwareVersion;
    /// <summary>
    /// The vendor's device data sits one level down, under Extensions, in the vendor namespace.
    /// DeviceInfoExt has just this one member, so XmlSerializer skips any other extension element
    /// in the reply.
    /// </summary>
    public DeviceInfoExt Extensions;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class DeviceInfoExt {
    /// <summary>
    /// The namespace given here overrides the psialliance namespace of the containing type for this
    /// one element. The element is matched only when it is named CyvitixDeviceInfo in
    /// urn:telvitec-com.
    /// </summary>
    [XmlElement(Namespace="urn:telvitec-com")]
    public CyvitixDeviceInfo CyvitixDeviceInfo;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class CyvitixDeviceInfo {
    public int httpPort;
    /// <summary>
    /// Each value field with a bool partner named after it plus Specified follows XmlSerializer's
    /// convention. The value is written only while the flag is true, and reading sets the flag when
    /// the element is present. For example, httpPort = 8080 with httpPortSpecified false writes no
    /// httpPort element.
    /// </summary>
    [XmlIgnore]
    public bool httpPortSpecified;
    public bool httpsEnabled;
    [XmlIgnore]
    public bool httpsEnabledSpecified;
    public int httpsPort;
    [XmlIgnore]
    public bool httpsPortSpecified;
    public int rtspPort;
    [XmlIgnore]
    public bool rtspPortSpecified;
    public int audioOutputPort;
    [XmlIgnore]
    public bool audioOutputPortSpecified;
    public bool rtspAuthenticationEnabled;
    [XmlIgnore]
    public bool rtspAuthenticationEnabledSpecified;
    public HttpAuthenticationType webAuthenticationType;
    [XmlIgnore]
    public bool webAuthenticationTypeSpecified;
    public int slotId;
    [XmlIgnore]
    public bool slotIdSpecified;
    /// <summary>
    /// deviceState has no flag. As a class, it is written only when not null, and it stays null
    /// when the reply lacks it.
    /// </summary>
    public CyvitixDeviceState deviceState;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class CyvitixDeviceState {
    /// <summary>
    /// This field has no flag, so it is always written, and it reads as false when the element is
    /// missing.
    /// </summary>
    public bool ruleEngineArmed;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class StreamingChannelList {
    /// <summary>
    /// XmlElement on the array drops the wrapper element. Each StreamingChannel appears as a direct
    /// child of StreamingChannelList, under that element name.
    /// </summary>
    [XmlElement("StreamingChannel")]
    public StreamingChannel[] StreamingChannel;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class StreamingChannel {
    /// <summary>
    /// id is a child element here; only version is an attribute.
    /// </summary>
    public string id;
    public string channelName;
    /// <summary>
    /// enabled has no flag, so writing a channel always sends it, false included.
    /// </summary>
    public bool enabled;
    public StreamingChannelVideo Video;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class StreamingChannelVideo {
    public bool enabled;
    public string videoInputChannelID;
    public VideoCodecType videoCodecType;
    public VideoScanType videoScanType;
    [XmlIgnore]
    public bool videoScanTypeSpecified;
    /// <summary>
    /// Width and height have no flags. Both are always written, and a document without them reads
    /// as 0 by 0.
    /// </summary>
    public int videoResolutionWidth;
    public int videoResolutionHeight;
    public VideoQualityControlType videoQualityControlType;
    [XmlIgnore]
    public bool videoQualityControlTypeSpecified;
    /// <summary>
    /// The four quality fields each have their own flag. A writer can send only the ones it has
    /// set, and the rest stay out of the document.
    /// </summary>
    public int constantBitRate;
    [XmlIgnore]
    public bool constantBitRateSpecified;
    public int fixedQuality;
    [XmlIgnore]
    public bool fixedQualitySpecified;
    public int vbrUpper;
    [XmlIgnore]
    public bool vbrUpperSpecified;
    public int vbrLower;
    [XmlIgnore]
    public bool vbrLowerSpecified;
    /// <summary>
    /// Being a float, maxFrameRate keeps a fractional rate such as 7.5 through a round trip. Its
    /// flag works like the others.
    /// </summary>
    public float maxFrameRate;
    [XmlIgnore]
    public bool maxFrameRateSpecified;
    public int keyFrameInterval;
    [XmlIgnore]
    public bool keyFrameIntervalSpecified;
    public StreamingChannelVideoExt Extensions;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class StreamingChannelVideoExt {
    [XmlElement(Namespace="urn:telvitec-com")]
    public CyvitixVideo CyvitixVideo;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class CyvitixVideo {
    /// <summary>
    /// preRecordDuration has no flag, so every write of CyvitixVideo sends it, as 0 when unset.
    /// minFrameRate and profile stay out until their flags are set.
    /// </summary>
    public int preRecordDuration;
    public float minFrameRate;
    [XmlIgnore]
    public bool minFrameRateSpecified;
    public ProfileType profile;
    [XmlIgnore]
    public bool profileSpecified;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class VideoInputChannelList {
    [XmlElement("VideoInputChannel")]
    public VideoInputChannel[] VideoInputChannel;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class VideoInputChannel {
    public string id;
    public string inputPort;
    public VideoInputChannelDayNightFilter DayNightFilter;
    public VideoInputChannelExt Extensions;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class VideoInputChannelDayNightFilter {
    /// <summary>
    /// The filter type has no flag and is always written. The switch schedule fields go out only
    /// with their flags.
    /// </summary>
    public VideoInputDayNightFilterType dayNightFilterType;
    public bool switchScheduleEnabled;
    [XmlIgnore]
    public bool switchScheduleEnabledSpecified;
    /// <summary>
    /// beginTime and endTime are DateTime values, which XmlSerializer writes in xs:dateTime form.
    /// Each one goes out only while its own flag is true.
    /// </summary>
    public DateTime beginTime;
    [XmlIgnore]
    public bool beginTimeSpecified;
    public DateTime endTime;
    [XmlIgnore]
    public bool endTimeSpecified;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class VideoInputChannelExt {
    [XmlElement(Namespace="urn:telvitec-com")]
    public CyvitixVideoInputChannel CyvitixVideoInputChannel;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class CyvitixVideoInputChannel {
    public CameraType cameraType;
    [XmlIgnore]
    public bool cameraTypeSpecified;
    public VideoStandard standard;
    [XmlIgnore]
    public bool standardSpecified;
    /// <summary>
    /// ip is a nested class. It is null unless the element is present, and a null ip is not
    /// written.
    /// </summary>
    public CyvitixIpVideoInputChannel ip;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class CyvitixIpVideoInputChannel {
    public string url;
    public string username;
    public string password;
    public string model;
    /// <summary>
    /// width and height of the IP source each have a flag, so one can be sent without the other.
    /// </summary>
    public int width;
    [XmlIgnore]
    public bool widthSpecified;
    public int height;
    [XmlIgnore]
    public bool heightSpecified;
    /// <summary>
    /// statusCode and transport have no flags, so both are always written; a missing statusCode
    /// reads as 0.
    /// </summary>
    public int statusCode;
    public StreamTransportType transport;
    /// <summary>
    /// useIpCameraTime is an int with its own flag, and the document carries it as a number.
    /// </summary>
    public int useIpCameraTime;
    [XmlIgnore]
    public bool useIpCameraTimeSpecified;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class AudioChannelList {
    [XmlElement("AudioChannel")]
    public AudioChannel[] AudioChannel;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class AudioChannel {
    public string id;
    /// <summary>
    /// enabled is always written. The microphone and speaker settings each go out only with their
    /// own flag.
    /// </summary>
    public bool enabled;
    public bool microphoneEnabled;
    [XmlIgnore]
    public bool microphoneEnabledSpecified;
    public int microphoneVolume;
    [XmlIgnore]
    public bool microphoneVolumeSpecified;
    public bool speakerEnabled;
    [XmlIgnore]
    public bool speakerEnabledSpecified;
    public int speakerVolume;
    [XmlIgnore]
    public bool speakerVolumeSpecified;
    public AudioChannelExt Extensions;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class AudioChannelExt {
    /// <summary>
    /// AudioChannelExt holds speakerBoost twice: once inside the vendor element
    /// CyvitixAudioChannel, and once directly in the psialliance namespace. These are separate
    /// fields, and reading one does not fill the other.
    /// </summary>
    [XmlElement(Namespace="urn:telvitec-com")]
    public CyvitixAudioChannel CyvitixAudioChannel;
    public bool speakerBoost;
    [XmlIgnore]
    public bool speakerBoostSpecified;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class PTZChannelList {
    [XmlElement("PTZChannel")]
    public PTZChannel[] PTZChannel;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class PTZChannel {
    public string id;
    /// <summary>
    /// enabled, videoInputID and controlProtocol have no flags. The bool is always written, and a
    /// null string is left out.
    /// </summary>
    public bool enabled;
    public string videoInputID;
    public string controlProtocol;
    public PTZChannelExt Extensions;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class PTZChannelExt {
    [XmlElement(Namespace="urn:telvitec-com")]
    public CyvitixPTZChannel CyvitixPTZChannel;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class CyvitixPTZChannel {
    /// <summary>
    /// Each of these three numbers goes out only with its flag.
    /// </summary>
    public int serialId;
    [XmlIgnore]
    public bool serialIdSpecified;
    public int homeTimeout;
    [XmlIgnore]
    public bool homeTimeoutSpecified;
    public int ptzWebPort;
    [XmlIgnore]
    public bool ptzWebPortSpecified;
    /// <summary>
    /// ptzWebProtocol is a string, not the Protocol enum, so any text is kept as it stands and is
    /// not checked against HTTP or HTTPS.
    /// </summary>
    public string ptzWebProtocol;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class PTZData {
    /// <summary>
    /// pan, tilt and zoom each carry a flag. A PTZData written with only zoomSpecified true sends
    /// just the zoom element.
    /// </summary>
    public int pan;
    [XmlIgnore]
    public bool panSpecified;
    public int tilt;
    [XmlIgnore]
    public bool tiltSpecified;
    public int zoom;
    [XmlIgnore]
    public bool zoomSpecified;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class FocusData {
    /// <summary>
    /// FocusData and IrisData have no flag for their single value, so they always send it, even
    /// when it is 0.
    /// </summary>
    public int focus;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class IrisData {
    public int iris;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class PTZPresetList {
    /// <summary>
    /// Presets are direct children of the list, with no wrapper element.
    /// </summary>
    [XmlElement("PTZPreset")]
    public PTZPreset[] PTZPreset;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class PTZPreset {
    public string id;
    public string presetName;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class SerialPort {
    public string id;
    public bool enabled;
    public SerialPortType serialPortType;
    [XmlIgnore]
    public bool serialPortTypeSpecified;
    public SerialDuplexMode duplexMode;
    [XmlIgnore]
    public bool duplexModeSpecified;
    public SerialDirection direction;
    [XmlIgnore]
    public bool directionSpecified;
    /// <summary>
    /// Unlike the other line settings, baudRate has no flag and is always written.
    /// </summary>
    public int baudRate;
    public int dataBits;
    [XmlIgnore]
    public bool dataBitsSpecified;
    public SerialParityType parityType;
    [XmlIgnore]
    public bool parityTypeSpecified;
    public SerialStopBits stopBits;
    [XmlIgnore]
    public bool stopBitsSpecified;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class SerialCommand {
    public string chainNo;
    /// <summary>
    /// XmlSerializer writes a byte array as base64 text and decodes it again on reading.
    /// </summary>
    public byte[] command;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class IOPortList {
    /// <summary>
    /// Inputs and outputs sit in two separate wrapper elements, and each wrapper holds its ports as
    /// direct children.
    /// </summary>
    public IOInputPortList IOInputPortList;
    public IOOutputPortList IOOutputPortList;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class IOInputPortList {
    [XmlElement("IOInputPort")]
    public IOInputPort[] IOInputPort;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class IOOutputPortList {
    [XmlElement("IOOutputPort")]
    public IOOutputPort[] IOOutputPort;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class IOInputPort {
    public string id;
    public IOTriggeringType triggeringType;
    /// <summary>
    /// Unlike the output port's vendor data, the input's vendor element is not under Extensions. It
    /// is a direct child of IOInputPort, in the vendor namespace.
    /// </summary>
    [XmlElement(Namespace="urn:telvitec-com")]
    public CyvitixIOInputPort CyvitixIOInputPort;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class IOOutputPort {
    public string id;
    public IOOutputPortPowerOnState PowerOnState;
    public IOOutputPortExt Extensions;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class IOOutputPortPowerOnState {
    /// <summary>
    /// defaultState and outputState have no flags and are always written; pulseDuration goes out
    /// only with its flag.
    /// </summary>
    public IOState defaultState;
    public IOOutputState outputState;
    public int pulseDuration;
    [XmlIgnore]
    public bool pulseDurationSpecified;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class IOOutputPortExt {
    [XmlElement(Namespace="urn:telvitec-com")]
    public CyvitixIOOutputPort CyvitixIOOutputPort;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class CyvitixIOOutputPort {
    public string name;
    public IOOutputMode mode;
    /// <summary>
    /// mode and duration have no flags, so both are always written.
    /// </summary>
    public int duration;
    /// <summary>
    /// XmlAttribute works on a type that is not a root too, giving a version attribute on the
    /// CyvitixIOOutputPort element itself.
    /// </summary>
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class NetworkInterfaceList {
    [XmlElement("NetworkInterface")]
    public NetworkInterface[] NetworkInterface;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class NetworkInterface {
    public string id;
    public IPAddress IPAddress;
    public IPFilter IPFilter;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class IPAddress {
    /// <summary>
    /// ipVersion is kept as free text. addressingType is always written, using the three-valued set
    /// that includes apipa.
    /// </summary>
    public string ipVersion;
    public IpAddressingType addressingType;
    public string ipAddress;
    public string subnetMask;
    /// <summary>
    /// The gateway and each DNS server sit in their own element, each holding a single ipAddress.
    /// </summary>
    public IPAddressDefaultGateway DefaultGateway;
    public IPAddressPrimaryDNS PrimaryDNS;
    public IPAddressSecondaryDNS SecondaryDNS;
    public IPAddressExt Extensions;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class IPAddressDefaultGateway {
    public string ipAddress;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class IPAddressPrimaryDNS {
    public string ipAddress;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class IPAddressSecondaryDNS {
    public string ipAddress;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class IPAddressExt {
    [XmlElement(Namespace="urn:telvitec-com")]
    public CyvitixIPAddress CyvitixIPAddress;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class CyvitixIPAddress {
    /// <summary>
    /// This field uses IpAddressingType1, so only static or dynamic is accepted. It is written only
    /// with its flag.
    /// </summary>
    public IpAddressingType1 dnsAddressingType;
    [XmlIgnore]
    public bool dnsAddressingTypeSpecified;
    public string hostname;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class IPFilter {
    /// <summary>
    /// enabled is always written; permissionType goes out only with its flag.
    /// </summary>
    public bool enabled;
    public Permission permissionType;
    [XmlIgnore]
    public bool permissionTypeSpecified;
    public IPFilterAddressList IPFilterAddressList;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class IPFilterAddressList {
    [XmlElement("IPFilterAddress")]
    public IPFilterAddress[] IPFilterAddress;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class IPFilterAddress {
    public string id;
    public Permission permissionType;
    [XmlIgnore]
    public bool permissionTypeSpecified;
    /// <summary>
    /// addressFilterType names the form of the entry as mask or range. Item holds the entry's
    /// address data.
    /// </summary>
    public IpAddressFilterType addressFilterType;
    /// <summary>
    /// XmlElement with a type maps the element name AddressRange to IPFilterAddressAddressRange.
    /// When that element is present, reading puts such an object in Item. Writing works only when
    /// Item is null or of that type.
    /// </summary>
    [XmlElement("AddressRange", typeof(IPFilterAddressAddressRange))]
    public object Item;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class IPFilterAddressAddressRange {
    public string startIPAddress;
    public string endIPAddress;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class NTPServerList {
    [XmlElement("NTPServer")]
    public NTPServer[] NTPServer;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class NTPServer {
    public string id;
    /// <summary>
    /// addressingFormatType is always written. hostName and ipAddress are both plain strings, and
    /// either one is left out when null.
    /// </summary>
    public AddressingFormat addressingFormatType;
    public string hostName;
    public string ipAddress;
    public int portNo;
    [XmlIgnore]
    public bool portNoSpecified;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class Time {
    /// <summary>
    /// timeMode and localTime have no flags, so both are always written.
    /// </summary>
    public TimeMode timeMode;
    public DateTime localTime;
    public string timeZone;
    /// <summary>
    /// The vendor time data sits directly in Time, in the vendor namespace, not under an Extensions
    /// element.
    /// </summary>
    [XmlElement(Namespace="urn:telvitec-com")]
    public CyvitixTime CyvitixTime;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class MailingNotificationList {
    [XmlElement("MailingNotification")]
    public MailingNotification[] MailingNotification;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class MailingNotification {
    public string id;
    /// <summary>
    /// authenticationMode is always written, with the POP/SMTP member sent as "POP/SMTP".
    /// </summary>
    public MailingAuthenticationMode authenticationMode;
    public AddressingFormat addressingFormatType;
    public string hostName;
    public string ipAddress;
    /// <summary>
    /// portNo goes out only with its flag, while accountName and password are left out when null.
    /// </summary>
    public int portNo;
    [XmlIgnore]
    public bool portNoSpecified;
    public string accountName;
    public string password;
    public MailingNotificationExt Extensions;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class MailingNotificationExt {
    [XmlElement(Namespace="urn:telvitec-com")]
    public CyvitixMailingNotification CyvitixMailingNotification;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class CyvitixMailingNotification {
    /// <summary>
    /// enabled and externPort each go out only with their flags. The three strings are left out
    /// when null.
    /// </summary>
    public bool enabled;
    [XmlIgnore]
    public bool enabledSpecified;
    public string fromField;
    public string subjectPrefix;
    public string externAddress;
    public int externPort;
    [XmlIgnore]
    public bool externPortSpecified;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class HttpHostNotificationList {
    [XmlElement("HttpHostNotification")]
    public HttpHostNotification[] HttpHostNotification;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class HttpHostNotification {
    public string id;
    public string url;
    /// <summary>
    /// protocolType, parameterFormatType and addressingFormatType have no flags, so all three are
    /// always written.
    /// </summary>
    public Protocol protocolType;
    public HttpParameterFormatType parameterFormatType;
    public AddressingFormat addressingFormatType;
    public string hostName;
    public string ipAddress;
    public int portNo;
    [XmlIgnore]
    public bool portNoSpecified;
    public string userName;
    public string password;
    public HttpHostNotificationExt Extensions;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class HttpHostNotificationExt {
    [XmlElement(Namespace="urn:telvitec-com")]
    public ViqHttpHostNotification ViqHttpHostNotification;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class ViqHttpHostNotification {
    public string name;
    public bool enabled;
    [XmlIgnore]
    public bool enabledSpecified;
    /// <summary>
    /// dataTypes carries its data types as bits of one int, the form eNotificationServerDataFlags
    /// describes for notification servers.
    /// </summary>
    public int dataTypes;
    [XmlIgnore]
    public bool dataTypesSpecified;
    /// <summary>
    /// reliable and healthStatusInterval each go out only with their own flag.
    /// </summary>
    public bool reliable;
    [XmlIgnore]
    public bool reliableSpecified;
    public int healthStatusInterval;
    [XmlIgnore]
    public bool healthStatusIntervalSpecified;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class FTPNotificationList {
    [XmlElement("FTPNotification")]
    public FTPNotification[] FTPNotification;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
[XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
public class FTPNotification {
    public string id;
    public AddressingFormat addressingFormatType;
    public string hostName;
    public string ipAddress;
    public int portNo;
    [XmlIgnore]
    public bool portNoSpecified;
    public string userName;
    public string password;
    /// <summary>
    /// passiveModeEnabled goes out only with its flag. uploadPath is left out when null.
    /// </summary>
    public bool passiveModeEnabled;
    [XmlIgnore]
    public bool passiveModeEnabledSpecified;
    public string uploadPath;
    public FTPNotificationExt Extensions;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:psialliance-org")]
public class FTPNotificationExt {
    [XmlElement(Namespace="urn:telvitec-com")]
    public ViqFTPNotification ViqFTPNotification;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class ViqFTPNotification {
    public string name;
    public bool enabled;
    [XmlIgnore]
    public bool enabledSpecified;
    public int dataTypes;
    [XmlIgnore]
    public bool dataTypesSpecified;
    /// <summary>
    /// createSubdirectories is a separate element here, apart from the dataTypes bits, with its own
    /// flag.
    /// </summary>
    public bool createSubdirectories;
    [XmlIgnore]
    public bool createSubdirectoriesSpecified;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
[XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
public class ViqRecipientList {
    /// <summary>
    /// This list's root element is in the vendor namespace, not the psialliance one. Its recipients
    /// are direct children.
    /// </summary>
    [XmlElement("ViqRecipient")]
    public ViqRecipient[] ViqRecipient;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
[XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
public class ViqRecipient {
    public string id;
    public string name;
    public string address;
    /// <summary>
    /// addressType and notificationMask have no flags, so both are always written.
    /// </summary>
    public RecipientAddressType addressType;
    /// <summary>
    /// notificationMask is a plain int whose bits NotificationMask names, 1 for rule violations and
    /// 2 for system alarms.
    /// </summary>
    public int notificationMask;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
[XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
public class CyvitixVideoStorageList {
    /// <summary>
    /// Each volume is a direct child of the list, in the vendor namespace.
    /// </summary>
    [XmlElement("CyvitixVideoStorage")]
    public CyvitixVideoStorage[] CyvitixVideoStorage;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
[XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
public class CyvitixVideoStorage {
    public string id;
    public VolumeType type;
    [XmlIgnore]
    public bool typeSpecified;
    public int capacity;
    [XmlIgnore]
    public bool capacitySpecified;
    public int retentionDays;
    [XmlIgnore]
    public bool retentionDaysSpecified;
    /// <summary>
    /// Reading sets failedSlotIdSpecified only when the element is present. A failedSlotId of 0
    /// with the flag false therefore means no failed slot was reported, not slot 0.
    /// </summary>
    public int failedSlotId;
    [XmlIgnore]
    public bool failedSlotIdSpecified;
    /// <summary>
    /// allocations is a wrapper element whose CyvitixAllocation entries are its direct children.
    /// </summary>
    public CyvitixAllocationList allocations;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class CyvitixAllocationList {
    [XmlElement("CyvitixAllocation")]
    public CyvitixAllocation[] CyvitixAllocation;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class CyvitixAllocation {
    public string deviceId;
    public string channelId;
    /// <summary>
    /// amount has no flag and is always written, as are deviceId and channelId when not null.
    /// </summary>
    public int amount;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
[XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
public class CyvitixVideoStorageFormatType {
    /// <summary>
    /// This document holds a single volume type, which is always written.
    /// </summary>
    public VolumeType type;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
[XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
public class CyvitixAnalyticsList {
    [XmlElement("CyvitixAnalytics")]
    public CyvitixAnalytics[] CyvitixAnalytics;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
[XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
public class CyvitixAnalytics {
    /// <summary>
    /// Every setting after id has its own flag. A write can carry just one of them, such as
    /// noiseFiltering, while the others stay out.
    /// </summary>
    public string id;
    public AnalyticsMode mode;
    [XmlIgnore]
    public bool modeSpecified;
    public bool noiseFiltering;
    [XmlIgnore]
    public bool noiseFilteringSpecified;
    public bool calibration;
    [XmlIgnore]
    public bool calibrationSpecified;
    public bool calibrationLearningStop;
    [XmlIgnore]
    public bool calibrationLearningStopSpecified;
    public int calibrationStatus;
    [XmlIgnore]
    public bool calibrationStatusSpecified;
    public bool boxes;
    [XmlIgnore]
    public bool boxesSpecified;
    public bool isSupportingOutdoorHighSensitivity;
    [XmlIgnore]
    public bool isSupportingOutdoorHighSensitivitySpecified;
    /// <summary>
    /// The person, vehicle and suspicious size bounds each go out or stay out on their own flag, so
    /// a minimum can be sent without its maximum.
    /// </summary>
    public int personMinHeight;
    [XmlIgnore]
    public bool personMinHeightSpecified;
    public int personMaxHeight;
    [XmlIgnore]
    public bool personMaxHeightSpecified;
    public int personMinWidth;
    [XmlIgnore]
    public bool personMinWidthSpecified;
    public int personMaxWidth;
    [XmlIgnore]
    public bool personMaxWidthSpecified;
    public int vehicleMinHeight;
    [XmlIgnore]
    public bool vehicleMinHeightSpecified;
    public int vehicleMaxHeight;
    [XmlIgnore]
    public bool vehicleMaxHeightSpecified;
    public int vehicleMinWidth;
    [XmlIgnore]
    public bool vehicleMinWidthSpecified;
    public int vehicleMaxWidth;
    [XmlIgnore]
    public bool vehicleMaxWidthSpecified;
    public int suspiciousMinHeight;
    [XmlIgnore]
    public bool suspiciousMinHeightSpecified;
    public int suspiciousMaxHeight;
    [XmlIgnore]
    public bool suspiciousMaxHeightSpecified;
    public int suspiciousMinWidth;
    [XmlIgnore]
    public bool suspiciousMinWidthSpecified;
    public int suspiciousMaxWidth;
    [XmlIgnore]
    public bool suspiciousMaxWidthSpecified;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
[XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
public class CyvitixAnonymousWebAccess {
    /// <summary>
    /// The three access switches each go out only with their own flag.
    /// </summary>
    public bool enabled;
    [XmlIgnore]
    public bool enabledSpecified;
    public bool settingsEnabled;
    [XmlIgnore]
    public bool settingsEnabledSpecified;
    public bool advancedEnabled;
    [XmlIgnore]
    public bool advancedEnabledSpecified;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class CyvitixAudioChannel {
    /// <summary>
    /// This vendor speakerBoost is distinct from the psialliance speakerBoost in AudioChannelExt.
    /// </summary>
    public bool speakerBoost;
    [XmlIgnore]
    public bool speakerBoostSpecified;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class CyvitixIOInputPort {
    /// <summary>
    /// name is left out when null, and version becomes an attribute of the element.
    /// </summary>
    public string name;
    [XmlAttribute]
    public string version;
}

/// <remarks/>
[XmlType(Namespace="urn:telvitec-com")]
public class CyvitixTime {
    /// <summary>
    /// A Time write that leaves ntpDhcpSpecified false sends no ntpDhcp element, whatever ntpDhcp
    /// holds.
    /// </summary>
    public bool ntpDhcp;
    [XmlIgnore]
    public bool ntpDhcpSpecified;
}
}
