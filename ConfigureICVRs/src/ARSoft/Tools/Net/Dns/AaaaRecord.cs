using System;
using System.Collections.Generic;
using System.Net;

namespace ARSoft.Tools.Net.Dns
{
    /// <summary>
    /// Dns AAAA Record encodes a Name -> IPV6 mapping.
    /// </summary>
    public class AaaaRecord : DnsRecordBase
    {
        /// <summary>
        /// IPV6 Address of the record.
        /// </summary>
        public IPAddress Address { get; private set; }

        internal AaaaRecord()
        { }

        /// <summary>
        /// Instantiate a new AAAA record.
        /// </summary>
        /// <param name="name">The domain name of the record.</param>
        /// <param name="timeToLive">The TTL of the record.</param>
        /// <param name="address">The IPV6 address of the Name record.</param>
        public AaaaRecord(string name, int timeToLive, IPAddress address) : base(name, RecordType.Aaaa, RecordClass.Internet, timeToLive)
        {
            this.Address = address;
        }

        /// <summary>
        /// An AAAA payload is always 16 bytes; length is not checked, so a shorter payload makes
        /// BlockCopy throw.
        /// </summary>
        internal override void ParseAnswer(byte[] resultData, int startPosition, int length)
        {
            byte[] ipv6Bytes = new byte[16];
            // The bytes are copied into a new array so the address does not depend on the message
            // buffer.
            Buffer.BlockCopy(resultData, startPosition, ipv6Bytes, 0, 16);
            Address = new System.Net.IPAddress(ipv6Bytes);
        }

        /// <summary>
        /// The string representation of the IPV6 record.
        /// </summary>
        /// <returns>A string of the form: recordString + Address</returns>
        public override string ToString()
        {
            return base.ToString() + " " + Address;
        }

        protected internal override int MaximumRecordDataLength
        {
            // Fixed at 16, the size of an IPv6 address.
            get { return 16; }
        }

        protected internal override void EncodeRecordData(byte[] messageData, int offset, ref int currentPosition, Dictionary<string, ushort> domainNames)
        {
            // Address must be IPv6, because GetAddressBytes returns only 4 bytes for IPv4 and the
            // 16-byte copy would then throw.
            Buffer.BlockCopy(Address.GetAddressBytes(), 0, messageData, currentPosition, 16);
            currentPosition += 16;
        }
    }
}
