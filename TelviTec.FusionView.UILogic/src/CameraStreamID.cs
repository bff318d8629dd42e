namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Which recorded stream of a camera an exported item is taken from: the high or low quality
    /// stream, or the best one the archive holds.
    /// </summary>
    public enum CameraStreamID
    {
        BestQ,
        HiQ,
        LowQ
    }
}
