/*
 * Integer codes for a server connection's states, rising from Disconnected (0) to Connected (3).
 */
namespace TelviTec.FusionView.Utilities
{
        public class ServerConnectionState
        {
                public const int Disconnected = 0;
                public const int Loading = 1;
                public const int Connecting = 2;
                public const int Connected = 3;
        }
}
