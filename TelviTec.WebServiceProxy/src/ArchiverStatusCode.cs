using System.Resources;


namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Build Archiver runtime status codes.
   /// </summary>
   public class ArchiverStatusCode {
      //
      // public constants
      //

      /// <summary>
      /// Underlying type minimum.
      /// </summary>
      public const int                 MIN_VALUE              = 0;

      /// <summary>
      /// Running.
      /// </summary>
      public const int                 RUNNING                = 0;

      /// <summary>
      /// Application stopping.
      /// </summary>
      public const int                 APPLICATION_STOPPING   = 1;

      /// <summary>
      /// Archiver is not configured (for Fusion).
      /// </summary>
      public const int                 NOT_CONFIGURED         = 2;

      /// <summary>
      /// Disk full.
      /// </summary>
      public const int                 DISK_FULL              = 3;

      /// <summary>
      /// Hardware failure / communication failure.
      /// </summary>
      public const int                 DISCONNECTED           = 4;

      /// <summary>
      /// Time is incorrect.
      /// </summary>
      public const int                 INVALID_TIME           = 5;

      /// <summary>
      /// Failed (configuration overload).
      /// </summary>
      public const int                 FAILED                 = 6;

      /// <summary>
      /// Underlying type maximum.
      /// </summary>
      public const int                 MAX_VALUE              = 6;
   }
}
