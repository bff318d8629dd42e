using System.Web.Services;
using System.Xml.Serialization;


namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Fusion audio input.
   /// </summary>
   public class ServerAudioInput {
      //
      // public constants
      //

      /// <summary>
      /// Underlying type minimum.
      /// </summary>
      public const int    MIN_VALUE  = 0;

      /// <summary>
      /// Line level.
      /// </summary>
      public const int    LINE       = 0;

      /// <summary>
      /// Microphone level.
      /// </summary>
      public const int    MICROPHONE = 1;

      /// <summary>
      /// Underlying type maximum.
      /// </summary>
      public const int    MAX_VALUE  = 1;
   }
}
