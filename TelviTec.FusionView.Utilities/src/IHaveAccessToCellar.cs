namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// Implemented by quasi-modal dialogs that leave the main window usable while they are open.
    /// </summary>
    public interface IHaveAccessToCellar
    {
    }
}
