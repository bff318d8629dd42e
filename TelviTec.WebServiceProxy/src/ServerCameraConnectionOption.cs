using System.Web.Services;
using System.Xml.Serialization;


namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Camera connection options.
   /// </summary>
   public class ServerCameraConnectionOption {
      //
      // public constants
      //

      /// <summary>
      /// Stream RTP over the RTSP (TCP) connection.
      /// </summary>
      public const int    RTSP_OVER_TCP  = 1;

      /// <summary>
      /// Tunnel RTSP over HTTP.
      /// </summary>
      public const int    RTSP_OVER_HTTP = 2;
   }
}
