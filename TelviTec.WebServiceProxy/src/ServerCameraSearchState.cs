using System.Web.Services;
using System.Xml.Serialization;


namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Fusion camera search states.
   /// </summary>
   public class ServerCameraSearchState {
      //
      // public constants
      //

      /// <summary>
      /// Underlying type minimum.
      /// </summary>
      public const int    MIN_VALUE         = 0;

      /// <summary>
      /// Waiting.
      /// </summary>
      public const int    WAITING           = 0;

      /// <summary>
      /// Failed.
      /// </summary>
      public const int    FAILED            = 1;

      /// <summary>
      /// Working.
      /// </summary>
      public const int    WORKING           = 2;

      /// <summary>
      /// Succeeded.
      /// </summary>
      public const int    SUCCEEDED         = 3;

      /// <summary>
      /// Stopped because max search results is reached.
      /// </summary>
      public const int    MAX_RESULTS_STOPPED = 4;

      /// <summary>
      /// Underlying type maximum.
      /// </summary>
      public const int    MAX_VALUE         = 4;
   }
}
