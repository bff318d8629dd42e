namespace TelviTec.FusionView.UISupport
{
    /// <summary>
    /// The PTZ commands PtzController queues; each is sent by one of the web service's Ptz* calls.
    /// </summary>
    public enum PtzCommandType
    {
        Move,
        StopXYZ,
        Zoom,
        Focus,
        StopFocus,
        IrisOpen,
        StopIris,
        GoHome,
        SetHome,
        GoToPreset,
        SetPreset
    }
}
