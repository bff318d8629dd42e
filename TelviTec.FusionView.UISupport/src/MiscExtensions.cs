using System.Windows;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UISupport
{
    /// <summary>
    /// Misc's element and dialog helpers in the x.Enable(true) / dlg.ShowModalDialog(owner) form
    /// that the controls call them in.
    /// </summary>
    public static class MiscExtensions
    {
        public static void Enable(this FrameworkElement element, bool indeed)
        {
            Misc.Enable(element, indeed);
        }

        public static bool? ShowModalDialog(this Window dlg, Window owner)
        {
            return Misc.ShowModalDialog(dlg, owner);
        }

        /// <summary>
        /// Never null: null gives "".
        /// </summary>
        public static string Good(this ServerViqID id)
        {
            return id == null ? "" : id.ToString();
        }
    }
}
