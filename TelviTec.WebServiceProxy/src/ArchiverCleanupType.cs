using System.Web.Services;
using System.Xml.Serialization;


namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Fusion archiver cleanup types.
   /// </summary>
   public class ArchiverCleanupType {
      //
      // public constants
      //

      /// <summary>
      /// Underlying type minimum.
      /// </summary>
      public const int    MIN_VALUE        = 0;

      /// <summary>
      /// By keeping video for a fixed amount of time. 
      /// </summary>
      public const int    FIXED_PERIOD     = 0;

      /// <summary>
      /// When the archive drive is full.
      /// </summary>
      public const int    DISK_FULL        = 1;

      /// <summary>
      /// Stop archiving.
      /// </summary>
      public const int    STOP_ARCHIVING   = 2;

      /// <summary>
      /// Underlying type maximum.
      /// </summary>
      public const int    MAX_VALUE        = 2;
   }
}
