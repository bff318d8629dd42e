using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;
using System.CodeDom.Compiler;

namespace TelviTec.PSIA {
/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum WirelessAuthenticationType {
    
    /// <remarks/>
    open,
    
    /// <remarks/>
    sharedkey,
    
    /// <remarks/>
    auto,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum WirelessChannel {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1")]
    Item1,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("2")]
    Item2,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("3")]
    Item3,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("4")]
    Item4,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("5")]
    Item5,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("6")]
    Item6,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("7")]
    Item7,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("8")]
    Item8,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("9")]
    Item9,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("10")]
    Item10,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("11")]
    Item11,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("12")]
    Item12,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("13")]
    Item13,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("14")]
    Item14,
    
    /// <remarks/>
    auto,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum WirelessNetworkMode {
    
    /// <remarks/>
    infrastructure,
    
    /// <remarks/>
    adhoc,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum WirelessSecurityMode {
    
    /// <remarks/>
    disable,
    
    /// <remarks/>
    WEP,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("WPA-personal")]
    WPApersonal,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("WPA2-personal")]
    WPA2personal,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("WPA-RADIUS")]
    WPARADIUS,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("WPA-enterprise")]
    WPAenterprise,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("WPA2-enterprise")]
    WPA2enterprise,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum VideoInputDayNightFilterType {
    
    /// <remarks/>
    day,
    
    /// <remarks/>
    night,
    
    /// <remarks/>
    auto,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum VideoInputExposureMode {
    
    /// <remarks/>
    manual,
    
    /// <remarks/>
    auto,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum VideoInputFocusMode {
    
    /// <remarks/>
    manual,
    
    /// <remarks/>
    auto,
    
    /// <remarks/>
    autobackfocus,
    
    /// <remarks/>
    @override,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum VideoInputIrisMode {
    
    /// <remarks/>
    manual,
    
    /// <remarks/>
    auto,
    
    /// <remarks/>
    @override,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum VideoInputWhiteBalanceMode {
    
    /// <remarks/>
    manual,
    
    /// <remarks/>
    auto,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("indoor/incandescent")]
    indoorincandescent,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("fluorescent/white")]
    fluorescentwhite,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("fluorescent/yellow")]
    fluorescentyellow,
    
    /// <remarks/>
    outdoor,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("black&white")]
    blackwhite,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:telvitec-com")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum RuleHolidayScheduleUsage {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Not Used")]
    NotUsed,
    
    /// <remarks/>
    Enabled,
    
    /// <remarks/>
    Disabled,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:telvitec-com")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum VideoStandard {
    
    /// <remarks/>
    Auto,
    
    /// <remarks/>
    NTSC,
    
    /// <remarks/>
    PAL,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum VideoQualityControlType {
    
    /// <remarks/>
    CBR,
    
    /// <remarks/>
    VBR,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum VideoScanType {
    
    /// <remarks/>
    progressive,
    
    /// <remarks/>
    interlaced,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum VideoCodecType {
    
    /// <remarks/>
    MPEG4,
    
    /// <remarks/>
    MJPEG,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("3GP")]
    Item3GP,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("H.264")]
    H264,
    
    /// <remarks/>
    MPNG,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum VideoClipFormatType {
    
    /// <remarks/>
    ASF,
    
    /// <remarks/>
    MP4,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("3GP")]
    Item3GP,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("264")]
    Item264,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum WPAAlgorithmType {
    
    /// <remarks/>
    TKIP,
    
    /// <remarks/>
    AES,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("TKIP/AES")]
    TKIPAES,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum SerialPortType {
    
    /// <remarks/>
    RS485,
    
    /// <remarks/>
    RS422,
    
    /// <remarks/>
    RS232,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum SerialParityType {
    
    /// <remarks/>
    none,
    
    /// <remarks/>
    even,
    
    /// <remarks/>
    odd,
    
    /// <remarks/>
    mark,
    
    /// <remarks/>
    space,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum SerialStopBits {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1")]
    Item1,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1.5")]
    Item15,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("2")]
    Item2,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum SerialDuplexMode {
    
    /// <remarks/>
    half,
    
    /// <remarks/>
    full,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum SerialDirection {
    
    /// <remarks/>
    monodirectional,
    
    /// <remarks/>
    bidirectional,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum TimeMode {
    
    /// <remarks/>
    NTP,
    
    /// <remarks/>
    manual,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum StorageType {
    
    /// <remarks/>
    @internal,
    
    /// <remarks/>
    external,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum StorageVolumeType {
    
    /// <remarks/>
    VirtualDisk,
    
    /// <remarks/>
    RAID0,
    
    /// <remarks/>
    RAID1,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("RAID0+1")]
    RAID01,
    
    /// <remarks/>
    RAID5,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum Severity {
    
    /// <remarks/>
    Emergency,
    
    /// <remarks/>
    Alert,
    
    /// <remarks/>
    Critical,
    
    /// <remarks/>
    Error,
    
    /// <remarks/>
    Warning,
    
    /// <remarks/>
    Notice,
    
    /// <remarks/>
    Informational,
    
    /// <remarks/>
    Debug,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum SNMPSecurityType {
    
    /// <remarks/>
    noauthentication,
    
    /// <remarks/>
    authentication,
    
    /// <remarks/>
    privacy,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum SNMPAuthenticationMethod {
    
    /// <remarks/>
    MD5,
    
    /// <remarks/>
    SHA,
    
    /// <remarks/>
    none,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum SNMPPrivacyMethod {
    
    /// <remarks/>
    DES,
    
    /// <remarks/>
    none,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum SNMPFilterAction {
    
    /// <remarks/>
    included,
    
    /// <remarks/>
    excluded,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum SNMPNotification {
    
    /// <remarks/>
    trap,
    
    /// <remarks/>
    inform,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum TrafficType {
    
    /// <remarks/>
    devicemanagement,
    
    /// <remarks/>
    commandcontrol,
    
    /// <remarks/>
    video,
    
    /// <remarks/>
    audio,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:psialliance-org")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum StreamingTransport {
    
    /// <remarks/>
    HTTP,
    
    /// <remarks/>
    RTSP,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("HTTP,RTSP")]
    HTTPRTSP,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:telvitec-com")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum VideoInputType {
    
    /// <remarks/>
    Analog,
    
    /// <remarks/>
    IP,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:telvitec-com")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum StreamTransportType {
    
    /// <remarks/>
    UDP,
    
    /// <remarks/>
    TCP,
    
    /// <remarks/>
    HTTP,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:telvitec-com")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum VolumeType {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Non-RAID")]
    NonRAID,
    
    /// <remarks/>
    RAID0,
    
    /// <remarks/>
    RAID1,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:telvitec-com")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum VolumeState {
    
    /// <remarks/>
    Ready,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("No Drive")]
    NoDrive,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Check Disk")]
    CheckDisk,
    
    /// <remarks/>
    Frozen,
    
    /// <remarks/>
    Degraded,
    
    /// <remarks/>
    Failed,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:telvitec-com")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum TargetType {
    
    /// <remarks/>
    Unknown,
    
    /// <remarks/>
    Person,
    
    /// <remarks/>
    Vehicle,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Suspicious Object")]
    SuspiciousObject,
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:telvitec-com")]
[System.Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public enum RuleActionFlags {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Record Minimum Quality")]
    RecordMinimumQuality,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Record Maximum Quality")]
    RecordMaximumQuality,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Record Clip")]
    RecordClip,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Activate Alarm Output")]
    ActivateAlarmOutput,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Send Alarms")]
    SendAlarms,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Send Email")]
    SendEmail,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Store Metadata")]
    StoreMetadata,
}
}
