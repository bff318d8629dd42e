/*
 * Checks the rules discovery rests on: address and MAC conversion, subnet matching, conflict
 * marking in DeviceDiscovery, and parsing of Cyvitix and PSIA replies. Private handlers are
 * invoked by reflection with hand-built packets, so no network is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ConfigureICVRs;
using Xunit;

namespace FusionView.Tests.Discovery
{
    /// <summary>
    /// The rules that discovery rests on: addresses, MACs, subnets, conflicts and packet parsing.
    /// </summary>
    public class DiscoveryRuleTests
    {
        /// <summary>
        /// Unlike the job tests' helper, this lets a TargetInvocationException through and drops
        /// the return value.
        /// </summary>
        static void Call(object o, string method, params object[] args)
        {
            o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        }

        [Fact]
        public void IpAndMacFormattingAndParsing()
        {
            // The first octet lands in the highest byte and FormatUintIP reverses it; three
            // octets, an octet of 256 or non-numeric text all give 0.
            Assert.Equal(0xC0A8010Au, NetworkUtils.GetUintIP("192.168.1.10"));
            Assert.Equal("192.168.1.10", NetworkUtils.FormatUintIP(0xC0A8010Au));
            Assert.Equal(0u, NetworkUtils.GetUintIP("192.168.1"));
            Assert.Equal(0u, NetworkUtils.GetUintIP("192.168.1.256"));
            Assert.Equal(0u, NetworkUtils.GetUintIP("abc"));
            Assert.Equal("001F92ABCDEF", NetworkUtils.MakeMac(new byte[] { 0x00, 0x1F, 0x92, 0xAB, 0xCD, 0xEF }));
            Assert.Equal("10.0.0.5", NetworkUtils.ExtractIpFromUrl("http://10.0.0.5:8080/x"));
            Assert.Equal("10.0.0.5", NetworkUtils.ExtractIpFromUrl("10.0.0.5"));
        }

        [Fact]
        public void SubnetMatch()
        {
            uint mask = NetworkUtils.GetUintIP("255.255.255.0");
            Assert.True(NetworkUtils.AreIpAddressesInSubnetMask(NetworkUtils.GetUintIP("10.1.2.3"), NetworkUtils.GetUintIP("10.1.2.200"), mask));
            Assert.False(NetworkUtils.AreIpAddressesInSubnetMask(NetworkUtils.GetUintIP("10.1.2.3"), NetworkUtils.GetUintIP("10.1.3.3"), mask));
        }

        [Fact]
        public void ConflictFlag_OnlyForTwoMacsAtOneIp_AndCountByMac()
        {
            var discovery = new DeviceDiscovery();
            Call(discovery, "on_EventCameraDiscovered", "10.1.2.3", "001F92000001");
            Call(discovery, "on_EventCameraDiscovered", "10.1.2.3", "001F92000001");
            Call(discovery, "on_EventCameraDiscovered", "10.1.2.3", "001F92000002");
            Call(discovery, "on_EventCameraDiscovered", "10.1.2.4", "001F92000003");

            var rows = discovery.GetIpMacDataList().Select(d => d.Ip + " " + d.Mac + " " + d.Conflict);
            Assert.Equal(new[] { "10.1.2.3 001F92000001 True", "10.1.2.3 001F92000002 True", "10.1.2.4 001F92000003 False" }, rows.OrderBy(r => r));
            Assert.Equal(3, discovery.GetCameraCount());
        }

        static byte[] Packet(int signature, params string[] fields)
        {
            // The signature's four bytes high byte first, then 0, 0, 0, 1, then each field in
            // AppendString's form.
            byte[] packet = { (byte)(signature >> 24), (byte)(signature >> 16), (byte)(signature >> 8), (byte)signature, 0, 0, 0, 1 };
            foreach (string field in fields)
                NetworkUtils.AppendString(ref packet, field);
            return packet;
        }

        [Fact]
        public void CyvitixReply_NeedsLengthSignatureInterfaceAndVendorMac()
        {
            var found = new List<string>();
            var cyvitix = new DiscoverCyvitix(0, new Dictionary<uint, uint>());
            cyvitix.EventCyvitixCameraDiscovered += (ip, mac) => found.Add(ip + " " + mac);
            string[] good = { "S", "x.CameraApi", "http://10.1.2.3/", "001f92abcdef", "", "" };

            // Each is refused: a 13-byte packet, signature 5894, an interface other than
            // x.CameraApi, and a MAC of another vendor.
            Call(cyvitix, "parsePacket", "10.1.2.3", new byte[13]);
            Call(cyvitix, "parsePacket", "10.1.2.3", Packet(5894, good));
            Call(cyvitix, "parsePacket", "10.1.2.3", Packet(9476, "S", "x.Other", "http://10.1.2.3/", "001F92ABCDEF", "", ""));
            Call(cyvitix, "parsePacket", "10.1.2.3", Packet(9476, "S", "x.CameraApi", "http://10.1.2.3/", "0011223344FF", "", ""));
            Assert.Empty(found);
            // The lowercase MAC comes out uppercased, with the sender's IP.
            Call(cyvitix, "parsePacket", "10.1.2.3", Packet(9476, good));
            Assert.Equal(new[] { "10.1.2.3 001F92ABCDEF" }, found);
        }

        [Fact]
        public void PsiaResponse_NeedsServiceAddressAndMac()
        {
            var found = new List<string>();
            var psia = new DiscoverPsia(0, new Dictionary<uint, uint>());
            psia.EventPsiaCameraDiscovered += (ip, mac) => found.Add(ip + " " + mac);
            // DNS labels, each led by its length and ending in a zero byte; records below point
            // back to it with 0xC0, 12, its offset after the 12-byte header.
            byte[] service = { 5, 0x5F, 0x70, 0x73, 0x69, 0x61, 4, 0x5F, 0x74, 0x63, 0x70, 5, 0x6C, 0x6F, 0x63, 0x61, 0x6C, 0 };
            // header (response, 3 answers), PTR to "c" + compressed service, TXT "mac=00-1f-92-00-00-07", A 10.1.2.7
            var response = new List<byte> { 0, 0, 0x84, 0, 0, 0, 0, 3, 0, 0, 0, 0 };
            response.AddRange(service.Concat(new byte[] { 0, 12, 0, 1, 0, 0, 0, 120, 0, 4, 1, 0x63, 0xC0, 12 }));
            // The TXT data is one string: its length byte 21, then 21 ASCII characters, 22 bytes
            // in all.
            response.AddRange(new byte[] { 0xC0, 12, 0, 16, 0, 1, 0, 0, 0, 120, 0, 22, 21 }.Concat(System.Text.Encoding.ASCII.GetBytes("mac=00-1f-92-00-00-07")));
            response.AddRange(new byte[] { 0xC0, 12, 0, 1, 0, 1, 0, 0, 0, 120, 0, 4, 10, 1, 2, 7 });

            byte[] query = response.ToArray();
            // Zeroing the flags byte clears the response bit, 0x80 of 0x84, so the packet reads as
            // a query and is ignored.
            query[2] = 0;
            Call(psia, "parsePacket", query);
            Assert.Empty(found);
            Call(psia, "parsePacket", response.ToArray());
            // The TXT entry's MAC loses its dashes and is uppercased.
            Assert.Equal(new[] { "10.1.2.7 001F92000007" }, found);
        }
    }
}
