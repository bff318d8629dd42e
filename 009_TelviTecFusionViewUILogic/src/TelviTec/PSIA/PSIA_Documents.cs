using System;
using System.Xml.Serialization;

namespace TelviTec.PSIA {
public class StreamingChannel { }
public class StreamingChannelVideo { }
public class VideoInputChannel { }
public class AudioChannel { }
public class PTZChannel { }
public class IPFilter { }
public class NTPServerList { }
public class HttpHostNotification { }
public class FTPNotification { }
public enum AddressingFormat { ipaddress, hostname }
public enum AddressingFormat1 { ipaddress, hostname }
public class ViqRecipient { }
public class ResponseStatus { }
}
namespace TelviTec.PSIA {
public class CyvitixDeviceState { public bool ruleEngineArmed; }
}
