using System.Web.Services;
using System.Xml.Serialization;


namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Fusion audio controls.
   /// </summary>
   public class ServerAudioControls {
      //
      // public constants
      //

      /// <summary>
      /// Underlying type minimum.
      /// </summary>
      public const int    MIN_VALUE  = 0;

      /// <summary>
      /// Two way audio with echo cancellation.
      /// </summary>
      public const int    FULL_DUPLEX   = 0;

      /// <summary>
      /// Two way audio.
      /// </summary>
      public const int    HALF_DUPLEX   = 1;

      /// <summary>
      /// Listen only.
      /// </summary>
      public const int    SPEAKER_ONLY  = 2;

      /// <summary>
      /// Talk only.
      /// </summary>
      public const int    MIC_ONLY      = 4;

      /// <summary>
      /// Underlying type maximum.
      /// </summary>
      public const int    MAX_VALUE  = 4;
   }
}
