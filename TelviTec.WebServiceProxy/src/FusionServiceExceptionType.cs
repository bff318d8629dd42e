using System.Threading;
using System.Web.Services;


namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Fusion service exceptions.
   /// </summary>
   public class FusionServiceExceptionType {
      //
      // public constants
      //

      /// <summary>
      /// General exception. 
      /// </summary>
      public const string                 EXCEPTION                     = "SrvErrException";

      /// <summary>
      /// Not yet supported feature.
      /// </summary>
      public const string                 NOT_IMPLEMENTED_EXCEPTION     = "SrvErrNotImplemented";

      /// <summary>
      /// Invalid session token.
      /// </summary>
      public const string                 INVALID_SESSION_EXCEPTION     = "SrvErrInvalidSession";

      /// <summary>
      /// Can't connect to encoders.
      /// </summary>
      public const string                 CANNOT_CONNECT_EXCEPTION      = "SrvErrCanNotConnect";

      /// <summary>
      /// Camera busy.
      /// </summary>
      public const string                 CAMERA_BUSY_EXCEPTION         = "SrvErrCameraBusy";

      /// <summary>
      /// Client server too old.
      /// </summary>
      public const string                 SERVER_TOO_OLD                = "SrvErrIncompatibleVersion";

      /// <summary>
      /// Camera API too old.
      /// </summary>
      public const string                 CAMERA_TOO_OLD                = "SrvErrCameraApiVersionTooOld";

      /// <summary>
      /// Client Fusion &amp; camera metadata version mismatch.
      /// </summary>
      public const string                 INCOMPATIBLE_METADATA_VERSION = "SrvErrIncompatibleMetadataVersion";

      /// <summary>
      /// Disconnected.
      /// </summary>
      public const string                 DISCONNECTED_EXCEPTION        = "SrvErrDisconnected";

      /// <summary>
      /// Not authenticated.
      /// </summary>
      public const string                 NOT_AUTHENTICATED_EXCEPTION   = "SrvErrNotAuthenticated";

      /// <summary>
      /// Authentication failed.
      /// </summary>
      public const string                 AUTHENTICATION_FAILED_EXCEPTION   = "SrvErrAuthenticationFailed";

      /// <summary>
      /// Not authorized.
      /// </summary>
      public const string                 NOT_AUTHORIZED_EXCEPTION      = "SrvErrNotAuthorized";
  
      /// <summary>
      /// Invalid object version.
      /// </summary>
      public const string                 INVALID_OBJECT_VERSION        = "SrvErrInvalidObjectVersion";

      /// <summary>
      /// Invalid object name.
      /// </summary>
      public const string                 INVALID_OBJECT_NAME           = "SrvErrInvalidObjectName";

      /// <summary>
      /// Invalid object ID.
      /// </summary>
      public const string                 INVALID_OBJECT_ID             = "SrvErrInvalidObjectId";

      /// <summary>
      /// Invalid object state.
      /// </summary>
      public const string                 INVALID_OBJECT_STATE          = "SrvErrInvalidObjectState";

      /// <summary>
      /// Invalid object reference.
      /// </summary>
      public const string                 INVALID_OBJECT_REFERENCE      = "SrvErrInvalidObjectReference";

      /// <summary>
      /// Invalid search criteria.
      /// </summary>
      public const string                 INVALID_SEARCH_CRITERIA       = "SrvErrInvalidSearchCriteria";

      /// <summary>
      /// Duplicate camera ID.
      /// </summary>
      public const string                 DUPLICATE_CAMERA_ID           = "SrvErrDuplicateCameraId";
      
      /// <summary>
      /// Too many objects.
      /// </summary>
      public const string                 TOO_MANY_OBJECTS              = "SrvErrTooManyObjects";

      /// <summary>
      /// Camera search error.
      /// </summary>
      public const string                 CAMERA_SEARCH_EXCEPTION       = "SrvErrCameraSearch";

      /// <summary>
      /// Camera file search error.
      /// </summary>
      public const string                 CAMERA_FILE_SEARCH_EXCEPTION  = "SrvErrCameraFileSearch";

      /// <summary>
      /// Archive write error.
      /// </summary>
      public const string                 ARCHIVE_WRITE_EXCEPTION       = "SrvErrArchiveWrite";

      /// <summary>
      /// Alert email not sent.
      /// </summary>
      public const string                 EMAIL_NOT_SENT                = "SrvErrEmailNotSent";

      /// <summary>
      /// Timeout.
      /// </summary>
      public const string                 TIME_OUT                      = "SrvErrTimeout";

      /// <summary>
      /// Incompatible camera/server.
      /// </summary>
      public const string                 INCOMPATIBLE_CAMERA           = "SrvErrIncompatible";
   }
}
