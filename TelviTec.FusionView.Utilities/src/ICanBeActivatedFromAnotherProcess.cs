/*
 * Exposes a settable flag marking activation requested by another process.
 */
namespace TelviTec.FusionView.Utilities
{
    public interface ICanBeActivatedFromAnotherProcess
    {
        bool IsActivatedFromAnotherProcess { get; set; }
    }
}
