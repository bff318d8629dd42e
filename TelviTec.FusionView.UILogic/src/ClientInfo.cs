namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// What the client tells the server about itself on connect; UIProxy.connect takes it but
    /// sends null, so it carries nothing yet.
    /// </summary>
    public class ClientInfo
    {
    }
}
