using System.Web.Services;
using System.Xml.Serialization;


namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Fusion archiver camera search states.
   /// </summary>
   public class ArchiverCameraHistoryState {
      //
      // public constants
      //

      /// <summary>
      /// Underlying type minimum.
      /// </summary>
      public const int    MIN_VALUE     = 0;

      /// <summary>
      /// Starting.
      /// </summary>
      public const int    STARTING      = 0;

      /// <summary>
      /// Failed.
      /// </summary>
      public const int    FAILED        = 1;

      /// <summary>
      /// Working.
      /// </summary>
      public const int    WORKING       = 2;

      /// <summary>
      /// Finished.
      /// </summary>
      public const int    FINISHED      = 3;

      /// <summary>
      /// Underlying type maximum.
      /// </summary>
      public const int    MAX_VALUE     = 3;
   }
}
