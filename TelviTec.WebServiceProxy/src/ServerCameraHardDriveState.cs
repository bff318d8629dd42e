using System.Web.Services;
using System.Xml.Serialization;


namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Fusion camera hard drive states.
   /// </summary>
   public class ServerCameraHardDriveState {
      //
      // public constants
      //

      /// <summary>
      /// Underlying type minimum.
      /// </summary>
      public const int    MIN_VALUE         = 0;

      /// <summary>
      /// Ready.
      /// </summary>
      public const int    READY             = 0;

      /// <summary>
      /// Unavailable.
      /// </summary>
      public const int    UNAVAILABLE       = 1;

      /// <summary>
      /// Being checked.
      /// </summary>
      public const int    CHECK_DISK        = 2;

      /// <summary>
      /// Frozen.
      /// </summary>
      public const int    FROZEN            = 3;

      /// <summary>
      /// Failed.
      /// </summary>
      public const int    FAILED            = 4;

      /// <summary>
      /// Not present.
      /// </summary>
      public const int    NOT_PRESENT       = 5;

      /// <summary>
      /// Degraded.
      /// </summary>
      public const int    DEGRADED          = 6;

      /// <summary>
      /// Underlying type maximum.
      /// </summary>
      public const int    MAX_VALUE         = 6;
   }
}
