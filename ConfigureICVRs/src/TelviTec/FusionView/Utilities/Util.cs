/*
 * Two sortable value types: IpMacData matches and orders rows by Ip through Util.SpreadIP, and
 * Pair by Key alone.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;

namespace TelviTec.FusionView.Utilities
{
    //
    // struct IpMacData is used to build IpToMac dictionary for the table on FormAdmin.
    //
    public struct IpMacData : IEquatable<IpMacData>, IComparable<IpMacData>
    {
        public string Ip;
        public string Mac;
        /// <summary>
        /// True when the same IP was reported with more than one MAC.
        /// </summary>
        public bool Conflict;

        public bool Equals(IpMacData other)
        {
            // Only Ip is compared, so rows for one IP with different MACs count as equal.
            if (Util.SpreadIP(this.Ip) == Util.SpreadIP(other.Ip))
                return (true);

            return (false);
        }

        public int CompareTo(IpMacData other)
        {
            return Util.SpreadIP(this.Ip).CompareTo(Util.SpreadIP(other.Ip));
        }
    }

    public struct Pair : IEquatable<Pair>, IComparable<Pair>
    {
        public string Key;
        public string Val;

        /// <summary>
        /// Explicit, so reached only through IEquatable&lt;Pair&gt;; Val is ignored.
        /// </summary>
        bool IEquatable<Pair>.Equals(Pair other)
        {
            if (this.Key == other.Key)
                return (true);

            return (false);
        }

        public int CompareTo(Pair other)
        {
            // Throws if this Key is null.
            return this.Key.CompareTo(other.Key);
        }
    }
}
