namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Server address (used for alert notifications).
   /// </summary>
   public class ServerAddressType {
      //
      // public constants
      //
      
      /// <summary>
      /// Email.
      /// </summary>
      public static int           EMAIL          = 0;
      
      /// <summary>
      /// Mobile.
      /// </summary>
      public static int           MOBILE         = 1;
   }
}
