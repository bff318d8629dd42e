/*
 * Lets a window expose a settable flag for being topmost.
 */
namespace TelviTec.FusionView.Utilities
{
    public interface IAmTopmostWindow
    {
        bool IsTopmostWindow { get; set; }
    }
}
