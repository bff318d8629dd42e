/*
 * Discovers PSIA devices over multicast DNS on the local addresses passed to the constructor.
 * StartDiscovery first builds the shared listener on port 5353, then sends the PTR query, then
 * hands the listener to a background thread. That thread runs listen, which passes each datagram
 * to parsePacket until StopDiscovery sets _stop; the thread then closes the socket. readName and
 * encodeName convert between dotted names and DNS length-prefixed labels. Message and
 * DiscoveryStatus are set when the listener fails and again when listening ends.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ConfigureICVRs
{
	/// <summary>
	/// Finds PSIA devices by their DNS-SD service "_psia._tcp.local": sends one multicast DNS query
	/// per local address, then listens on a background thread and raises EventPsiaCameraDiscovered
	/// for each response that names the service and carries an A record and a TXT entry "mac=...".
	/// </summary>
	class DiscoverPsia
	{
		private const string MULTICAST_IP = "224.0.0.251";
		private const int MDNS_PORT = 5353;
		private const string PSIA_SERVICE = "_psia._tcp.local";
		/// <summary>
		/// Also the receive timeout, so the listening loop rechecks _stop at least this often even
		/// with no traffic.
		/// </summary>
		private const int MILLISECONDS_TO_WAIT_FOR_RESPONSES = 5000;
		/// <summary>
		/// Record type codes; each fits the low byte of the big-endian 2-byte type field.
		/// </summary>
		private const byte TYPE_A = 1, TYPE_PTR = 12, TYPE_TXT = 16;

		public event DiscoverCyvitix.PsiaCameraDiscoveredDelegate EventPsiaCameraDiscovered;

		TelviTec.FusionView.Utilities.Logger _log = TelviTec.FusionView.Utilities.Logger.GetInstance();

		private uint _firstLocalIP;
		private Dictionary<uint, uint> _localIpToMask;
		private IPAddress _multicastIP = IPAddress.Parse(MULTICAST_IP);
		/// <summary>
		/// Volatile because StopDiscovery writes it on the caller's thread while the listening
		/// thread reads it.
		/// </summary>
		private volatile bool _stop;

		private string _mess = "";
		public string Message
		{
			get { return _mess; }
		}

		/// <summary>
		/// Init once the listener is ready, PortInUse or ExceptionOccurred when it fails, and OK
		/// after listening stops.
		/// </summary>
		private DeviceDiscovery.Status _status;
		public DeviceDiscovery.Status DiscoveryStatus
		{
			get { return _status; }
			set { _status = value; }
		}

		public DiscoverPsia(uint firstLocalIP, Dictionary<uint, uint> localIpToMask)
		{
			_firstLocalIP = firstLocalIP;
			_localIpToMask = localIpToMask;
		}

		public void StartDiscovery()
		{
			_log.Write("PSIA DISCOVERY STARTED");
			_stop = false;

			// The listener joins the group before any query goes out, so early answers are not
			// lost; on failure nothing is sent.
			UdpClient listener = createListener();
			if (listener == null)
				return;

			// Query: id 0, flags 0, one question (PTR, class IN) for the service name.
			byte[] query = new byte[] { 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0 };
			// The name is followed by QTYPE 12 (PTR) and QCLASS 1 (IN), each as two big-endian
			// bytes.
			query = TelviTec.FusionView.Utilities.Util.AppendBytes(query, encodeName(PSIA_SERVICE));
			query = TelviTec.FusionView.Utilities.Util.AppendBytes(query, new byte[] { 0, TYPE_PTR, 0, 1 });
			foreach (uint localIP in _localIpToMask.Keys)
			{
				try
				{
					// Port 0 takes any free port; binding to the local address picks the interface
					// the query leaves from. A failure is logged and the remaining addresses are
					// still tried.
					using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse(NetworkUtils.FormatUintIP(localIP)), 0)))
					{
						udp.Send(query, query.Length, MULTICAST_IP, MDNS_PORT);
					}
				}
				catch (Exception e)
				{
					_log.Write("PSIA query from " + NetworkUtils.FormatUintIP(localIP) + ": Exception: " + e.Message);
				}
			}

			// From here on the thread owns the listener and closes it when listening ends.
			System.Threading.Thread thread = new System.Threading.Thread(() => listen(listener));
			thread.IsBackground = true;
			thread.Name = "DiscoverPsiaThread";
			thread.Start();
		}

		public void StopDiscovery()
		{
			// Takes effect only once the pending Receive returns or times out, so up to 5 seconds
			// later.
			_stop = true;
		}

		private UdpClient createListener()
		{
			try
			{
				UdpClient listener = new UdpClient();
				// ReuseAddress must be set before Bind so the port can be shared with another mDNS
				// socket on the host.
				listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
				listener.Client.Bind(new IPEndPoint(IPAddress.Any, MDNS_PORT));
				foreach (uint localIP in _localIpToMask.Keys)
				{
					listener.JoinMulticastGroup(_multicastIP, IPAddress.Parse(NetworkUtils.FormatUintIP(localIP)));
				}
				listener.Client.ReceiveTimeout = MILLISECONDS_TO_WAIT_FOR_RESPONSES;
				_status = DeviceDiscovery.Status.Init;
				return listener;
			}
			catch (SocketException e)
			{
				// Only AddressAlreadyInUse gets its own message and the PortInUse status.
				_mess = (e.SocketErrorCode == SocketError.AddressAlreadyInUse) ? "The PSIA Discovery Port (" + MDNS_PORT + ") is already in use." : e.Message;
				_status = (e.SocketErrorCode == SocketError.AddressAlreadyInUse) ? DeviceDiscovery.Status.PortInUse : DeviceDiscovery.Status.ExceptionOccurred;
			}
			catch (Exception e)
			{
				_mess = e.Message;
				_status = DeviceDiscovery.Status.ExceptionOccurred;
			}
			_log.Write("PSIA: failed to create listener: " + _mess);
			return null;
		}

		private void listen(UdpClient listener)
		{
			// A receive timeout throws, is logged, and the loop goes on, so each quiet 5 seconds
			// adds one log line.
			while (!_stop)
			{
				IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
				try
				{
					parsePacket(listener.Receive(ref remote));
				}
				catch (Exception e)
				{
					_log.Write("PSIA: Exception during Receive: " + e.Message);
				}
			}
			listener.Close();
			_log.Write("PSIA: stopped listening");
			_status = DeviceDiscovery.Status.OK;
		}

		/// <summary>
		/// Reads a DNS response; a packet that is short or malformed raises an exception that the
		/// listening loop logs.
		/// </summary>
		private void parsePacket(byte[] packet)
		{
			// The top bit of flags byte 2 is QR, set only in responses; queries, including this
			// program's own, are ignored.
			if (packet.Length < 12 || (packet[2] & 0x80) == 0)
				return; // not a response

			int ptr = 12;
			int questions = (packet[4] << 8) | packet[5];
			// Answer, authority and additional counts are added up and read alike, so A and TXT
			// records count wherever they sit.
			int records = ((packet[6] << 8) | packet[7]) + ((packet[8] << 8) | packet[9]) + ((packet[10] << 8) | packet[11]);
			for (int i = 0; i < questions; i++)
			{
				readName(packet, ref ptr);
				// Skips QTYPE and QCLASS after each question name.
				ptr += 4;
			}

			bool isPsia = false;
			string ip = null, mac = null;
			for (int i = 0; i < records; i++)
			{
				string name = readName(packet, ref ptr);
				int type = (packet[ptr] << 8) | packet[ptr + 1];
				// The fixed part after the name is type 2, class 2, TTL 4 and data length 2, so
				// the length lies at offsets 8 and 9.
				int length = (packet[ptr + 8] << 8) | packet[ptr + 9];
				ptr += 10;
				if (type == TYPE_PTR && name.Equals(PSIA_SERVICE, StringComparison.OrdinalIgnoreCase))
					isPsia = true;
				else if (type == TYPE_A && length == 4)
					ip = new IPAddress(new byte[] { packet[ptr], packet[ptr + 1], packet[ptr + 2], packet[ptr + 3] }).ToString();
				else if (type == TYPE_TXT)
				{
					// TXT data is a run of length-prefixed strings: p moves by 1 plus each length
					// byte. For example, "mac=00:1A:2b:3C:4d:5E" yields "001A2B3C4D5E".
					for (int p = ptr; p < ptr + length; p += 1 + packet[p])
					{
						string entry = Encoding.UTF8.GetString(packet, p + 1, packet[p]);
						if (entry.StartsWith("mac=", StringComparison.OrdinalIgnoreCase))
							mac = entry.Substring(4).Replace("-", "").Replace(":", "").ToUpper();
					}
				}
				// Advances past every record's data, whatever its type, so unknown records are
				// skipped.
				ptr += length;
			}

			_log.Write("PSIA response: service: " + isPsia + ", IP: " + ip + ", MAC: " + mac);
			// IP and MAC come from the same packet; when it holds several A records or mac
			// entries, the last one wins.
			if (isPsia && !String.IsNullOrEmpty(ip) && !String.IsNullOrEmpty(mac) && EventPsiaCameraDiscovered != null)
				EventPsiaCameraDiscovered(ip, mac);
		}

		/// <summary>
		/// Example: "_psia._tcp.local" becomes 5 "_psia" 4 "_tcp" 5 "local" 0, which is 18 bytes.
		/// </summary>
		private static byte[] encodeName(string name)
		{
			byte[] encoded = new byte[0];
			foreach (string label in name.Split('.'))
			{
				byte[] bytes = Encoding.UTF8.GetBytes(label);
				encoded = TelviTec.FusionView.Utilities.Util.AppendBytes(encoded, new byte[] { (byte)bytes.Length });
				encoded = TelviTec.FusionView.Utilities.Util.AppendBytes(encoded, bytes);
			}
			return TelviTec.FusionView.Utilities.Util.AppendBytes(encoded, new byte[] { 0 });
		}

		/// <summary>
		/// Reads a possibly compressed name and leaves ptr after it.
		/// </summary>
		private static string readName(byte[] packet, ref int ptr)
		{
			string name = "";
			int p = ptr, end = -1;
			while (packet[p] != 0)
			{
				// Top bits 11 mark a compression pointer whose 14-bit offset points back into the
				// packet. The name in place ends 2 bytes after the first pointer, and end records
				// that position.
				if ((packet[p] & 0xC0) == 0xC0)
				{
					if (end < 0)
						end = p + 2;
					p = ((packet[p] & 0x3F) << 8) | packet[p + 1];
					continue;
				}
				name += (name.Length > 0 ? "." : "") + Encoding.UTF8.GetString(packet, p + 1, packet[p]);
				p += 1 + packet[p];
			}
			// Without a pointer, the name ends just after its zero byte.
			ptr = (end < 0) ? p + 1 : end;
			return name;
		}
	}
}
