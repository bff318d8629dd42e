using ARSoft.Tools.Net.Dns.Helper;
using System.Net;
using System.Net.Sockets;

namespace ARSoft.Tools.Net.Dns
{
	public class DnsServer
	{
		/// <summary>
		/// Builds the response for a query from the given client address over the given protocol.
		/// </summary>
		public delegate DnsMessageBase ProcessQuery(DnsMessageBase query, IPAddress clientAddress, ProtocolType protocolType);

		/// <summary>
		/// The delegate which provides the TSig key
		/// </summary>
		/// <param name="algorithm">TSig-Algorithm</param>
		/// <param name="keyName">TSig-Keyname</param>
		/// <returns>TSig-Key</returns>
		public delegate byte[] SelectTsigKey(TSigAlgorithm algorithm, string keyName);

		/// <summary>
		/// SelectTsigKey delegate to verify and sign query and response messages
		/// </summary>
		public SelectTsigKey TsigKeySelector;

		/// <summary>
		/// TsigKeySelector starts null until a caller assigns it.
		/// </summary>
		public DnsServer()
		{
		}
	}
}
