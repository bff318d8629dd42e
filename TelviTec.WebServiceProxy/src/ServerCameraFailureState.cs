

namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Possible failure reasons sent by the camera server.
   /// </summary>
   public class ServerCameraFailureState {
      //
      // public constants
      //

      /// <summary>
      /// Underlying type minimum.
      /// </summary>
      public const int    MIN_VALUE         = 0;
      
      /// <summary>
      /// None.
      /// </summary>
      public const int    NONE              = 0;

      /// <summary>
      /// Underlying type maximum.
      /// </summary>
      public const int    MAX_VALUE         = 0;
   }
}
