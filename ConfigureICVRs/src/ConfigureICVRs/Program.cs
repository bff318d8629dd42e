/*
 * Finds cameras on the local networks over UDP multicast and can send a packet asking a device,
 * identified by MAC, to take a new IP address. StartDiscovery starts a background thread that
 * listens on the discovery port, then sends a 512-byte discovery packet from each local address to
 * the multicast group. The thread keeps receiving until StopDiscovery sets the shared stop flag,
 * and it raises the discovery event for each reply that matches. Listener setup reports its
 * outcome through the shared status and message fields, which callers read through DiscoveryStatus
 * and Message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace ConfigureICVRs
{
	/// <summary>
	/// Sends one discovery packet per local address, then listens on a background thread and raises
	/// EventCyvitixCameraDiscovered for each reply whose MAC starts with the vendor prefix.
	/// </summary>
	class DiscoverCyvitix
	{
		#region definitions

		/// <summary>
		/// Compared with the upper-cased MAC from each reply, so a reply matches whatever letter
		/// case the device uses.
		/// </summary>
		private const string TELVITEC_VENDOR_MAC_PREFIX = @"001F92";
	
		private const string MULTICAST_IP = "224.6.7.8";


		/// <summary>
		/// Used both as the destination port of sent packets and as the local port the listener
		/// binds.
		/// </summary>
		private const				int DISCOVERY_PORT = 6895;
		private const				int DEPARTURE_PORT = 6896;

		private const				short TIME_TO_LIVE = 255;

		/// <summary>
		/// With 5 attempts 3000 ms apart, a busy port can delay giving up by about 15 seconds,
		/// because the wait also follows the last attempt.
		/// </summary>
		private const				int NUMBER_OF_ATTEMPTS_TO_CREATE_LISTENER = 5;
		private const				int MILLISECONDS_TO_WAIT_BETWEEN_ATTEMPTS_TO_CREATE_LISTENER = 3000;

		/// <summary>
		/// The first Receive waits up to 10 s. Every later one waits 5 s, whether the previous
		/// Receive succeeded or timed out.
		/// </summary>
		private const				int MILLISECONDS_TO_WAIT_FOR_FIRST_CAMERA_RESPONSE		= 10000;
		private const				int MILLISECONDS_TO_WAIT_FOR_OTHER_CAMERAS_RESPONSES	= 5000;

		private const				int MAXLEN_PHYSADDR = 8;

        public delegate void PsiaCameraDiscoveredDelegate(string ip, string mac);
		#endregion

		#region variables

		private uint _firstLocalIP;
		/// <summary>
		/// Keys are local IPv4 addresses in the uint form that NetworkUtils.FormatUintIP turns into
		/// text; the mask values are not read in this class.
		/// </summary>
		private Dictionary<uint, uint> _localIpToMask;

        /// <summary>
        /// Raised from parsePacket on the listening thread, so handlers run on that thread and
        /// receive the IP taken from the reply URL and the upper-cased MAC.
        /// </summary>
        public event PsiaCameraDiscoveredDelegate EventCyvitixCameraDiscovered;

        TelviTec.FusionView.Utilities.Logger _log = TelviTec.FusionView.Utilities.Logger.GetInstance();
		
		/// <summary>
		/// Written by the listening thread and by callers through DiscoveryStatus.
		/// </summary>
		private DeviceDiscovery.Status _status;

		private string _mess = "";
		// The public getter returns the message
		public string Message
		{
			get { return _mess; }
		}

		// The public getter returns the status
		public DeviceDiscovery.Status DiscoveryStatus
		{
			get { return _status; }
			set { _status = value; }
		}


		private System.Threading.Thread _listener;
		private IPAddress _multicastIP;

		/// <summary>
		/// Polled by the listening loop between receives, so a stop only takes effect after the
		/// current Receive returns or times out.
		/// </summary>
		private bool _stop;

		#endregion

		public DiscoverCyvitix(uint firstLocalIP, Dictionary<uint, uint> localIpToMask)
		{
			_firstLocalIP = firstLocalIP;
			_localIpToMask = localIpToMask;

			_multicastIP = IPAddress.Parse(MULTICAST_IP);
		}

		public void StartDiscovery()
		{

			_log.Write("CYVITIX DISCOVERY STARTED");

			// Listening first, so that quick replies are not lost.
			startListeningThread();

			// Sending broadcast packet
			byte[] packet = prepareDiscoveryPacket();
			broadcast(packet);
		}

		/// <summary>
		/// The listening thread then closes its socket and sets the status to OK, which can take up
		/// to the current receive timeout plus 100 ms.
		/// </summary>
		public void StopDiscovery()
		{
			_stop = true;
		}

		public void BroadcastAddIpAddress(string mac, string newIP)
		{

			byte[] packet = prepareAddIpAddressPacket(mac, newIP);
			broadcast(packet);
		}

		/// <summary>
		/// Sends one copy of the packet from each local address. A failure on one address is logged
		/// inside broadcastFromOneLocalIP and does not stop the others.
		/// </summary>
		private void broadcast(byte[] packet)
		{
			_log.Write("BROADCAST STARTED");

			foreach (uint localIP in _localIpToMask.Keys)
			{
				broadcastFromOneLocalIP(localIP, packet);
			}

			_log.Write("BROADCAST COMPLETED");

		}

		private void broadcastFromOneLocalIP(uint localIP, byte[] packet)
		{

			try
			{
				_log.Write ("BROADCAST FROM " + NetworkUtils.FormatUintIP(localIP));

				//Define source IP and port
				var sourceEndpoint = new IPEndPoint(IPAddress.Parse(NetworkUtils.FormatUintIP(localIP)), 0);

				UdpClient udp = new UdpClient(sourceEndpoint);

				udp.EnableBroadcast = true;
				udp.JoinMulticastGroup(_multicastIP, TIME_TO_LIVE);

				int ret = udp.Send(packet, packet.Length, _multicastIP.ToString(), DISCOVERY_PORT);
				_log.Write("Broadcast packet sent");
				if (ret != packet.Length)
				{
					_log.WriteVerbose("Broadcasting thru: " + _multicastIP.ToString() + "  Payload: sent " + packet.Length + " transferred " + ret);
				}
				udp.DropMulticastGroup(_multicastIP);

				System.Threading.Thread.Sleep(100);
				udp.Close();
				System.Threading.Thread.Sleep(100);

			}
			catch (Exception e)
			{
				_log.Write("Broadcast: Exception: " + e.ToString());
			}
		}

		private byte[] prepareDiscoveryPacket()
		{
			string CLIENT_UUID = Guid.NewGuid().ToString();

			// Reversing the bytes puts each integer in big-endian order on a little-endian host.
			// parsePacket expects the same signature and version in replies.
			byte[] packet = BitConverter.GetBytes(9476);
			Array.Reverse(packet);
			byte[] v = BitConverter.GetBytes(1);
			Array.Reverse(v);
			packet = TelviTec.FusionView.Utilities.Util.AppendBytes(packet, v);

			string localIp = NetworkUtils.FormatUintIP(_firstLocalIP);
			NetworkUtils.AppendString(ref packet, @"TELVITEC");
			NetworkUtils.AppendString(ref packet, @"com.telvitec.fusion.cameraapi.remote.ICameraNotificationApi",1);
			NetworkUtils.AppendString(ref packet, localIp);
			NetworkUtils.AppendString(ref packet, CLIENT_UUID);
			NetworkUtils.AppendString(ref packet, CLIENT_UUID);

			// Pads the packet to exactly 512 bytes, so the header and strings must fit in 512; a
			// longer packet gives a negative array size and throws.
			byte[] padding = new byte[512 - packet.Length];
			for (int i = 0; i < padding.Length; i++)
			{
				padding[i] = 0;
			}

			packet = TelviTec.FusionView.Utilities.Util.AppendBytes(packet, padding);
			return packet;
		}

		private byte[] prepareAddIpAddressPacket(string mac, string ip)
		{
			byte[] packet = BitConverter.GetBytes(5894);
			Array.Reverse(packet);
			byte[] v = BitConverter.GetBytes(1);
			Array.Reverse(v);
			packet = TelviTec.FusionView.Utilities.Util.AppendBytes(packet, v);

			NetworkUtils.AppendString(ref packet, mac);
			NetworkUtils.AppendString(ref packet, ip);
			// The subnet mask sent is fixed. Unlike the discovery packet, this packet is not
			// padded.
			NetworkUtils.AppendString(ref packet, "255.255.255.0");

			return packet;
		}

		#region Listening thread

		private void startListeningThread()
		{

			_listener = new System.Threading.Thread(new System.Threading.ThreadStart(listeningThreadLoop));

			_listener.IsBackground = true;

			_listener.Name = "DiscoverPsiaThread";
			_listener.Priority = System.Threading.ThreadPriority.Normal;
			_listener.Start();


		}

		private void listeningThreadLoop()
		{
			_log.Write("Started listening thread");

			_stop = false;

			try
			{
				byte[] packet = new byte[1];

				UdpClient listener = createListener();

				// createListener leaves _status at Init on success.
				if (_status != DeviceDiscovery.Status.Init || listener == null)
				{
					return;
				}
				_log.Write("Started listening");

				listener.EnableBroadcast = true;


				// Joining the group on each local address lets replies that arrive on any of those
				// interfaces reach this single socket. A failed join is logged, and the remaining
				// interfaces are still joined.
				foreach (uint localIP in _localIpToMask.Keys)
				{

					IPAddress ipAddr = IPAddress.Parse(NetworkUtils.FormatUintIP(localIP));
					try
					{
						listener.JoinMulticastGroup(_multicastIP, ipAddr);
					}
					catch (Exception e)
					{
						_log.WriteError("Exception during JoinMulticastGroup: " + e.ToString() + "\r\nlocal IP: " + NetworkUtils.FormatUintIP(localIP));
					}
				}
				

				int timeout = MILLISECONDS_TO_WAIT_FOR_FIRST_CAMERA_RESPONSE;


				while (!_stop)
				{
					IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, DISCOVERY_PORT);
					// On expiry, Receive throws a SocketException. The catch below logs it and the
					// loop goes on.
					listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeout);
					try
					{
						packet = listener.Receive(ref RemoteIpEndPoint);
						parsePacket(RemoteIpEndPoint.Address.ToString(), packet);
					}
					catch (Exception e)
					{
						// After a timeout, the logged bytes are those of the previous packet, or
						// the initial single zero byte.
						_log.Write("Exception during Receive: " + e.ToString() + "\r\nPacket: \r\n" + TelviTec.FusionView.Utilities.Util.FormatBytes(packet));
					}

					System.Threading.Thread.Sleep(100);
					timeout = MILLISECONDS_TO_WAIT_FOR_OTHER_CAMERAS_RESPONSES;
				}

				try
				{
					listener.Close();
				}
				catch (Exception e)
				{
					_log.Write("Exception during listener.Close: " + e.ToString());
				}

				_log.Write("Stopped listening");
				
				// Reached only after the stop flag ends the loop.
				_status = DeviceDiscovery.Status.OK;
			}
			catch (Exception e)
			{
				_log.WriteError("Exception: " + e.ToString());
			}
		}

		private void parsePacket(string cameFrom, byte[] packet)
		{
			if (packet == null || packet.Length < 14)
			{
				_log.Write("Packet was too short");
				return;
			}

			int ptr = 0;

			int sig = NetworkUtils.ParseInteger(packet, ref ptr);
			if (sig != 9476)
			{
				_log.Write("Packet has wrong signature: " + sig);
				return;
			}

			int ver = NetworkUtils.ParseInteger(packet, ref ptr);
			if (ver != 1)
			{
				_log.Write("Packet has wrong version: " + ver);
				return;
			}

			// Each read advances ptr, so fields that are not needed must still be parsed to reach
			// the fields after them.
			NetworkUtils.ParseUtfString(packet, ref ptr); // service
			string interfaceName = NetworkUtils.ParseUtfString(packet, ref ptr);

			if (!interfaceName.ToUpper().Contains("CAMERAAPI"))
			{
				return;
			}


			string url = NetworkUtils.ParseUtfString(packet, ref ptr);
			string mac = NetworkUtils.ParseUtfString(packet, ref ptr);

			_log.Write("Packet from " + cameFrom + ": URL: " + url + ", MAC: " + mac);
			
			// A reply needs a non-empty URL and a MAC that starts with the prefix. For example,
			// 001f92aabbcc passes after upper-casing, while 0A1B2C3D4E5F does not.
			if (String.IsNullOrEmpty(mac) || !mac.ToUpper().StartsWith(TELVITEC_VENDOR_MAC_PREFIX) || String.IsNullOrEmpty(url))
			{
				return;
			}

			
			string ip = NetworkUtils.ExtractIpFromUrl(url);
			mac = mac.ToUpper();

			// Read and discarded; no field after these is used.
			NetworkUtils.ParseUtfString(packet, ref ptr); // username
			NetworkUtils.ParseUtfString(packet, ref ptr); // password

            if (EventCyvitixCameraDiscovered != null)
            {
                EventCyvitixCameraDiscovered(ip, mac);
            }
			
		}

		private UdpClient createListener()
		{


			UdpClient listener = null;

			// May fail.
			for (int attempt = 0; attempt < NUMBER_OF_ATTEMPTS_TO_CREATE_LISTENER; attempt++)
			{
				// tryCreateListener reports only through _status, so only PortInUse leads to a
				// retry. Success, or any other failure, ends the loop at once.
				listener = tryCreateListener();
				if (_status != DeviceDiscovery.Status.PortInUse)
				{
					break;
				}
				System.Threading.Thread.Sleep(MILLISECONDS_TO_WAIT_BETWEEN_ATTEMPTS_TO_CREATE_LISTENER);
			}

			return listener;
		}

		private UdpClient tryCreateListener()
		{
			UdpClient listener = null;

			try
			{
				listener = new UdpClient();

				if (listener == null)
				{
					_mess = "Failed to create listener - reason unknown.";
					_log.Write(_mess);

					_status = DeviceDiscovery.Status.FailedToCreateListener;
				}
				else
				{
					System.Net.Sockets.Socket socket = listener.Client;

					// Must be set before Bind so the port can be shared with other sockets that
					// also set ReuseAddress.
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);


					IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, DISCOVERY_PORT);

					socket.Bind(endPoint);

					_status = DeviceDiscovery.Status.Init;
				}

			}
			catch (System.Net.Sockets.SocketException e)
			{
				// Any other socket error is swallowed without changing _status, which keeps
				// whatever value it had before.
				if (e.SocketErrorCode == SocketError.AddressAlreadyInUse)
				{

					_mess = "The Discovery Port (" + DISCOVERY_PORT + ") is already in use.\r\n\r\nEnsure that Galrarel View Server Control Service is not running:\r\n" +
					"\r\n  -  go to Control Panel > Administrative Tools > Services" +
					"\r\n  -  select there Galrarel View Server Control Service " +
					"\r\n  -  right-mouse click " +
					"\r\n  -  choose Stop ";
					
					_log.Write(_mess);
					
					_status = DeviceDiscovery.Status.PortInUse;

				}
			}
			catch (Exception e)
			{
				// Any exception that is not a SocketException stores its message for Message and
				// sets the status to ExceptionOccurred.
				_mess = e.Message;

				_log.Write("Failed to create listener - Exception: " + e.Message);

				_status = DeviceDiscovery.Status.ExceptionOccurred;
			}

			return listener;
		}

		#endregion
	}
}
