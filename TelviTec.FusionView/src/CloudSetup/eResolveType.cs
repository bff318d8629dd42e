namespace TelviTec.FusionView.CloudSetup
{
    /// <summary>
    /// What ResolveDeviceProblems asks of the devices it lists.
    /// </summary>
    public enum eResolveType
    {
        eReconnect,
        eLogin,
        eForceLogin
    }
}
