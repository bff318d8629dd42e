/*
 * Exposes a settable flag saying that live video must be paused.
 */
namespace TelviTec.FusionView.Utilities
{
    public interface IRequirePauseLiveVideo
    {
        bool RequirePauseLiveVideo { get; set; }
    }
}
