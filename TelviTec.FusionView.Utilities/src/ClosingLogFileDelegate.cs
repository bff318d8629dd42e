namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// Used to update the GUI to indicate that the log file is being closed.
    /// </summary>
    /// <param name="text">The new text to be displayed on the GUI.</param>
    public delegate void ClosingLogFileDelegate(string text);
}
