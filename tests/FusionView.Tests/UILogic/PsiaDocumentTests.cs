/*
 * Checks two PsiaSettingsProvider helpers against PSIA XML documents parsed from strings: picking
 * the main NTP server from a list and placing video input channels by id. Parsing goes through
 * Util.DeserializeObjectFromXmlString, and the documents use the psialliance namespace, which the
 * parsed types must match for their fields to fill.
 */
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.PSIA;
using Xunit;

namespace FusionView.Tests.UILogic
{
    public class PsiaDocumentTests
    {
        static T parse<T>(string xml) where T : class
        {
            // The as cast yields null if the result is not a T, so a namespace or root element
            // mismatch surfaces as a null reference in the test.
            return Util.DeserializeObjectFromXmlString(xml, typeof(T), false) as T;
        }

        [Fact]
        public void MainNtpServerComesFromTheCamerasList()
        {
            NTPServerList list = parse<NTPServerList>(
                "<NTPServerList version=\"1.0\" xmlns=\"urn:psialliance-org\">" +
                "<NTPServer><id>1</id><addressingFormatType>hostname</addressingFormatType><hostName>time.example.org</hostName>" +
                "<portNo>123</portNo></NTPServer>" +
                "<NTPServer><id>2</id><addressingFormatType>ipaddress</addressingFormatType><ipAddress>10.0.0.1</ipAddress></NTPServer>" +
                "</NTPServerList>");
            // The first entry, in hostname format, is expected to give host and port joined by a
            // colon, "time.example.org:123".
            Assert.Equal("time.example.org:123", PsiaSettingsProvider.ExtractMainNtpServer(list));

            list.NTPServer = new[] { list.NTPServer[1] };
            // An IP address entry without a port is expected to give the address alone.
            Assert.Equal("10.0.0.1", PsiaSettingsProvider.ExtractMainNtpServer(list));
            // A null list is expected to give "", not null.
            Assert.Equal("", PsiaSettingsProvider.ExtractMainNtpServer(null));
        }

        [Fact]
        public void VideoInputsLineUpByTheirIds()
        {
            VideoInputChannelList list = parse<VideoInputChannelList>(
                "<VideoInputChannelList xmlns=\"urn:psialliance-org\">" +
                "<VideoInputChannel><id>2</id><inputPort>2</inputPort></VideoInputChannel>" +
                "<VideoInputChannel><id>0</id><inputPort>0</inputPort>" +
                "<Extensions><CyvitixVideoInputChannel xmlns=\"urn:telvitec-com\"><ip><url>rtsp://cam/1</url><width>1280</width></ip></CyvitixVideoInputChannel></Extensions>" +
                "</VideoInputChannel>" +
                "<VideoInputChannel><id>7</id></VideoInputChannel>" +
                "</VideoInputChannelList>");

            // Channels are listed as ids 2, 0 and 7; the result is expected to hold 4 slots, with
            // 0 and 2 at their own index, slots 1 and 3 null, and channel 7, which has no
            // inputPort, left out.
            VideoInputChannel[] slots = PsiaSettingsProvider.LineUpVideoInputChannels(list.VideoInputChannel);
            Assert.Equal(4, slots.Length);
            Assert.Equal("0", slots[0].id);
            Assert.Null(slots[1]);
            Assert.Equal("2", slots[2].id);
            Assert.Null(slots[3]);
            CyvitixIpVideoInputChannel ip = slots[0].Extensions.CyvitixVideoInputChannel.ip;
            Assert.Equal("rtsp://cam/1", ip.url);
            // Only width is in the XML, so widthSpecified is expected true and heightSpecified
            // false.
            Assert.True(ip.widthSpecified && !ip.heightSpecified);
            Assert.Equal(1280, ip.width);
        }
    }
}
