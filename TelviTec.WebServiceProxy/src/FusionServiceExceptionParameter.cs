using System;


namespace TelviTec.WebServiceProxy {

   /// <summary>
   /// Fusion service exception parameters.
   /// </summary>
   public class FusionServiceExceptionParameter {
      //
      // public constants
      //

      /// <summary>
      /// Dependent object names.
      /// </summary>
      public const string                 DEPENDENT_OBJECT_NAMES     = "dependentObjectNames";
      
      /// <summary>
      /// Last modified on.
      /// </summary>
      public const string                 LAST_MODIFIED_ON           = "lastModifiedOn";

      
      /// <summary>
      /// Last modified by.
      /// </summary>
      public const string                 LAST_MODIFIED_BY           = "lastModifiedBy";

      /// <summary>
      /// Object ID.
      /// </summary>
      public const string                 OBJECT_ID                  = "objectId";

      /// <summary>
      /// Object name.
      /// </summary>
      public const string                 OBJECT_NAME                = "objectName";

      /// <summary>
      /// Object type.
      /// </summary>
      public const string                 OBJECT_TYPE                = "objectType";

      /// <summary>
      /// Deleted.
      /// </summary>
      public const string                 DELETED                    = "deleted";

      /// <summary>
      /// Camera address.
      /// </summary>
      public const string                 ADDRESS                    = "address";

      /// <summary>
      /// Network port.
      /// </summary>
      public const string                 PORT                       = "port";

      /// <summary>
      /// Maximum allowed.
      /// </summary>
      public const string                 MAX_ALLOWED                = "maxAllowed";
   }
}
