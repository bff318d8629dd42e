using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using TelviTec.FusionView.Utilities;

namespace ConfigureICVRs
{
	/// <summary>
	/// IPv4 addresses as host-order uints (a.b.c.d is a&lt;&lt;24 | b&lt;&lt;16 | c&lt;&lt;8 | d) and the
	/// discovery packets' fields: big-endian 4-byte integers and strings written as a big-endian
	/// 2-byte length followed by UTF-8 bytes.
	/// </summary>
	static class NetworkUtils
	{
		private const int CONNECTION_TIMEOUT_MILLISECONDS = 3000;

		private static Logger _log = Logger.GetInstance();

		/// <summary>
		/// Returns 0 when the text is not four dot-separated numbers 0-255.
		/// </summary>
		public static uint GetUintIP(string ip)
		{
			string[] parts = (ip == null) ? new string[0] : ip.Trim().Split('.');
			byte[] b = new byte[4];
			if (parts.Length != 4)
				return 0;
			for (int i = 0; i < 4; i++)
			{
				if (!byte.TryParse(parts[i], out b[i]))
					return 0;
			}
			return GetUintIP(b);
		}

		public static uint GetUintIP(byte[] b)
		{
			return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
		}

		public static string FormatUintIP(uint ip)
		{
			return (ip >> 24) + "." + ((ip >> 16) & 0xFF) + "." + ((ip >> 8) & 0xFF) + "." + (ip & 0xFF);
		}

		/// <summary>
		/// Upper-case hex digits without separators, the form discovery reports MACs in.
		/// </summary>
		public static string MakeMac(byte[] mac)
		{
			return BitConverter.ToString(mac).Replace("-", "");
		}

		public static void AppendString(ref byte[] packet, string text, int times = 1)
		{
			byte[] utf = Encoding.UTF8.GetBytes(text);
			byte[] field = new byte[2 + utf.Length];
			field[0] = (byte)(utf.Length >> 8);
			field[1] = (byte)utf.Length;
			Array.Copy(utf, 0, field, 2, utf.Length);
			for (int i = 0; i < times; i++)
			{
				packet = Util.AppendBytes(packet, field);
			}
		}

		public static int ParseInteger(byte[] packet, ref int ptr)
		{
			int value = (packet[ptr] << 24) | (packet[ptr + 1] << 16) | (packet[ptr + 2] << 8) | packet[ptr + 3];
			ptr += 4;
			return value;
		}

		public static string ParseUtfString(byte[] packet, ref int ptr)
		{
			int length = (packet[ptr] << 8) | packet[ptr + 1];
			string text = Encoding.UTF8.GetString(packet, ptr + 2, length);
			ptr += 2 + length;
			return text;
		}

		/// <summary>
		/// The host of a URL such as http://10.0.0.5:80/, or the text itself when it is not a URL.
		/// </summary>
		public static string ExtractIpFromUrl(string url)
		{
			Uri uri;
			if (Uri.TryCreate(url, UriKind.Absolute, out uri) && !uri.IsFile)
				return uri.Host;
			return url;
		}

		public static bool AreIpAddressesInSubnetMask(uint ip1, uint ip2, uint mask)
		{
			return (ip1 & mask) == (ip2 & mask);
		}

		/// <summary>
		/// Tries a TCP connection to the device's web port (80 or 443 when no port is given).
		/// </summary>
		public static bool TestConnection(string ip, bool useHTTPS, string port)
		{
			int portNumber;
			if (!int.TryParse(port, out portNumber))
				portNumber = useHTTPS ? 443 : 80;
			try
			{
				using (TcpClient client = new TcpClient())
				{
					return client.ConnectAsync(ip, portNumber).Wait(CONNECTION_TIMEOUT_MILLISECONDS) && client.Connected;
				}
			}
			catch (Exception e)
			{
				_log.Write("TestConnection to " + ip + ":" + portNumber + " failed: " + e.Message);
				return false;
			}
		}

		public static void LogAllInterfaces()
		{
			foreach (NetworkInterface networkCard in NetworkInterface.GetAllNetworkInterfaces())
			{
				string line = "Interface " + networkCard.Name + " (" + networkCard.NetworkInterfaceType + ", " + networkCard.OperationalStatus + "):";
				foreach (UnicastIPAddressInformation info in networkCard.GetIPProperties().UnicastAddresses)
				{
					line += " " + info.Address + (info.Address.AddressFamily == AddressFamily.InterNetwork ? " / " + info.IPv4Mask : "");
				}
				_log.Write(line);
			}
		}
	}
}
