using System;
using System.Web.Services;
using System.Xml.Serialization;


namespace TelviTec.WebServiceProxy {
   /// <summary>
   /// Fusion camera/encoder capabilities.
   /// </summary>
   public class ServerCameraCapability {
      //
      // public constants
      //

      /// <summary>
      /// Fusion encoder.
      /// </summary>
      public const int    IS_ENCODER        = 1;

      /// <summary>
      /// Fusion PTZ.
      /// </summary>
      public const int    IS_PTZ            = 2;

      /// <summary>
      /// Has audio output.
      /// </summary>
      public const int    HAS_AUDIO_OUTPUT  = 4;

      /// <summary>
      /// Has alarm output.
      /// </summary>
      public const int    HAS_ALARM_OUTPUT  = 8;

      /// <summary>
      /// Has audio input.
      /// </summary>
      public const int    HAS_AUDIO_INPUT   = 16;

      /// <summary>
      /// Is megapixel.
      /// </summary>
      public const int    IS_MEGAPIXEL      = 32;

      /// <summary>
      /// Is PSIA.
      /// </summary>
      public const int    IS_PSIA           = 64;

      /// <summary>
      /// Has hard drive.
      /// </summary>
      public const int    HAS_HARDDRIVE     = 128;

      /// <summary>
      /// Has mechanical focus.
      /// </summary>
      public const int    HAS_MECHANICAL_FOCUS = 256;

      /// <summary>
      /// Has mechanical zoom.
      /// </summary>
      public const int    HAS_MECHANICAL_ZOOM = 512;

      /// <summary>
      /// Has Range: header.
      /// </summary>
      public const int    HAS_RANGE_HEADER    = 1024;

      /// <summary>
      /// FLIR camera.
      /// </summary>
      public const int    IS_FLIR             = 2048;

      /// <summary>
      /// Seawolf.
      /// </summary>
      public const int    IS_SEAWOLF          = 4096;

      /// <summary>
      /// PSIA* family.
      /// </summary>
      public const int    IS_PSIA2            = 8192;

      /// <summary>
      /// Rialto A4.
      /// </summary>
      public const int    IS_RIALTO_A4        = 16384;

      /// <summary>
      /// Rialto I4.
      /// </summary>
      public const int    IS_RIALTO_I4        = 32768;
   }
}
