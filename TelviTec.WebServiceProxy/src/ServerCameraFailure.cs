

namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Possible failure reasons sent by the camera server.
   /// </summary>
   public class ServerCameraFailure {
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
      /// Can't connect to the camera.
      /// </summary>
      public const int    CAN_NOT_CONNECT   = 1;

      /// <summary>
      /// Expected API version is newer.
      /// </summary>
      public const int    NEW_API_VERSION   = 2;

      /// <summary>
      /// Client or camera call failed.
      /// </summary>
      public const int    CALL_FAILED       = 3;

      /// <summary>
      /// Connection with the camera was closed.
      /// </summary>
      public const int    CONNECTION_CLOSED = 4;

      /// <summary>
      /// Camera busy.
      /// </summary>
      public const int    CAMERA_BUSY       = 5;

      /// <summary>
      /// Expected API version is older.
      /// </summary>
      public const int    OLD_API_VERSION   = 6;

      /// <summary>
      /// Call timeout.
      /// </summary>
      public const int    CALL_TIMEOUT      = 7;

      /// <summary>
      /// Underlying type maximum.
      /// </summary>
      public const int    MAX_VALUE         = 7;
   }
}
