using System.Windows;

namespace TelviTec.FusionView.ControlLib
{
    public static class ElementExtensions
    {
        /// <summary>Enables or disables an element the way the program does everywhere (Misc.Enable).</summary>
        public static void Enable(this FrameworkElement element, bool indeed)
        {
            TelviTec.FusionView.UISupport.Misc.Enable(element, indeed);
        }
    }
}
