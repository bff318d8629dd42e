using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// The appearances picked from video for a search: for each target (its appearance target id
    /// as a string) the picture cut out of the frame at the target's box, and the target's type.
    /// </summary>
    public static class AppearanceBitmapStorage
    {
        private const int BYTES_PER_PIXEL = 3;
        private const double DPI = 96;

        private static Dictionary<string, BitmapSource> _bitmaps = new Dictionary<string, BitmapSource>();
        private static Dictionary<string, int> _targetTypes = new Dictionary<string, int>();

        /// <summary>
        /// Raised with the target's id once its picture is kept.
        /// </summary>
        public static event GenericEventHandler<string> EventAppearanceBitmapCreated;

        public static void RememberTargetType(string targetId, int targetType)
        {
            _targetTypes[targetId] = targetType;
        }

        /// <summary>
        /// The type remembered for the target; 0 if none was.
        /// </summary>
        public static int RecallTargetType(string targetId)
        {
            int targetType;
            return _targetTypes.TryGetValue(targetId, out targetType) ? targetType : 0;
        }

        /// <summary>
        /// Cuts the box (in frame pixels, kept within the frame) out of a 24-bit frame and keeps it
        /// for the target.
        /// </summary>
        public static void CreateAppearanceBitmap(string targetId, byte[] pixels, int strideInBytes, int heightInPixels, Rect box)
        {
            int width = strideInBytes / BYTES_PER_PIXEL;
            BitmapSource frame = BitmapSource.Create(width, heightInPixels, DPI, DPI, PixelFormats.Bgr24, null, pixels, strideInBytes);

            int left = (int)Math.Max(0, Math.Min(width - 1, box.Left));
            int top = (int)Math.Max(0, Math.Min(heightInPixels - 1, box.Top));
            int right = (int)Math.Max(left + 1, Math.Min(width, box.Right));
            int bottom = (int)Math.Max(top + 1, Math.Min(heightInPixels, box.Bottom));

            CroppedBitmap appearance = new CroppedBitmap(frame, new Int32Rect(left, top, right - left, bottom - top));
            appearance.Freeze();
            _bitmaps[targetId] = appearance;
            EventsHelper.Fire(EventAppearanceBitmapCreated, targetId);
        }

        /// <summary>
        /// The target's picture; null if none was kept.
        /// </summary>
        public static BitmapSource GetAppearanceBitmap(string targetId)
        {
            BitmapSource bitmap;
            return _bitmaps.TryGetValue(targetId, out bitmap) ? bitmap : null;
        }
    }
}
