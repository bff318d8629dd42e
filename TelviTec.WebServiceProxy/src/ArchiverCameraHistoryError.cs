using System.Web.Services;
using System.Xml.Serialization;


namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Fusion archiver camera history errors.
   /// </summary>
   public class ArchiverCameraHistoryError {
      //
      // public constants
      //

      /// <summary>
      /// Underlying type minimum.
      /// </summary>
      public const int    MIN_VALUE = 0;

      /// <summary>
      /// No error.
      /// </summary>
      public const int    NONE                 = 0;

      /// <summary>
      /// Connection failed.
      /// </summary>
      public const int    CONNECTION_FAILED    = 1;

      /// <summary>
      /// Authorization failed.
      /// </summary>
      public const int    AUTHORIZATION_FAILED = 2;
      
      /// <summary>
      /// Search stopped by user.
      /// </summary>
      public const int    ABORTED              = 3;

      /// <summary>
      /// Underlying type maximum.
      /// </summary>
      public const int    MAX_VALUE            = 3;
   }
}
