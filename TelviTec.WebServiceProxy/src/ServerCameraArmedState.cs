using System.Web.Services;
using System.Xml.Serialization;


namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Camera "armed" states.
   /// </summary>
   public class ServerCameraArmedState {
      //
      // public constants
      //
 
      /// <summary>
      /// Rules engine.
      /// </summary>
      public const int            RULES_ENGINE     = 1;

      /// <summary>
      /// Video recording.
      /// </summary>
      public const int            VIDEO_RECORDING  = 2;

      /// <summary>
      /// WebServer (broadcast).
      /// </summary>
      public const int            WEB_SERVER       = 4;
   }
}
