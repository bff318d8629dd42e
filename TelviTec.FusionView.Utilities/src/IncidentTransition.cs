/*
 * Incident lifecycle transitions, with None as the zero default value.
 */
namespace TelviTec.FusionView.Utilities
{
    public enum IncidentTransition
    {
        None = 0,
        Start = 1,
        EndNormal = 2,
        Aborted = 3,
    }
}
