/*
 * Exposes a read-only integer identifier for the implementing object.
 */
namespace TelviTec.FusionView.Utilities
{
    public interface IUniqueIdOwner
    {
        int MyUniqueID { get; }
    }
}
