namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The object attribute a node of the trained decision tree tests (ProcessorParameters.Parameter).
    /// CLASS_ID is 2, the value Trainer writes for a class leaf; the others only need to differ.
    /// </summary>
    public enum TreeAttribute
    {
        CLASS_ID = 2,
        POSITION_X = 3,
        POSITION_Y = 4,
        HEIGHT = 5,
        WIDTH = 6,
        ASPECT_RATIO = 7
    }

    /// <summary>
    /// Which object classes the training incidents hold.
    /// </summary>
    public enum ClassPresence
    {
        HUMANS_ONLY,
        VEHICLES_ONLY,
        NUMANS_AND_VEHICLES
    }
}
