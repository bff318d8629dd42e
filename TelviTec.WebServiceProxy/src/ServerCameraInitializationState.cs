

namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Camera initialization states.
   /// </summary>
   public class ServerCameraInitializationState {
      //
      // public constants
      //

      /// <summary>
      /// Underlying type minimum.
      /// </summary>
      public const int    MIN_VALUE          = 0;

      /// <summary>
      /// Ready.
      /// </summary>
      public const int    READY              = 0;

      /// <summary>
      /// Initializing.
      /// </summary>
      public const int    INITIALIZING       = 1;

      /// <summary>
      /// Repairing database.
      /// </summary>
      public const int    REPAIRING_DATABASE = 2;

      /// <summary>
      /// Upgrading database.
      /// </summary>
      public const int    UPGRADING_DATABASE = 3;

      /// <summary>
      /// Underlying type maximum.
      /// </summary>
      public const int    MAX_VALUE          = 3;
   }
}
