namespace TelviTec.FusionView.CloudSetup
{
    /// <summary>
    /// The wizard's users step (xUsersPage), the second page behind the Users button after
    /// CloudUserGroupsPage. The wizard only shows, hides and steps through it.
    /// </summary>
    public class CloudUsersPage : CloudSetupPage
    {
    }
}
