/*
 * Fixed sizes for dialog tabs: width, height and a left-only spacing margin.
 */
using System.Windows;

namespace TelviTec.FusionView.UIResources
{
    public class DialogResources
    {
        public const double TabWidth = 100;
        public const double TabHeight = 32;

        public static Thickness TabSpacing = new Thickness(3,0,0,0);
    }
}
