/*
 * Done is zero, while the in-progress and failure states are negative values.
 */
namespace TelviTec.FusionView.Utilities
{
    public enum IpAttachStatus
    {
        Done = 0,
        InProgress = -1,
        BadUrl = -2,
        LimitExceeded = -3,
        Timeout = -4
    }
}
