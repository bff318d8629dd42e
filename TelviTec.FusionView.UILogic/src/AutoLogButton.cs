using System.Windows.Controls;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// A Button that writes each click, with its content, to the action log before the click
    /// handlers run.
    /// </summary>
    public class AutoLogButton : Button
    {
        protected override void OnClick()
        {
            Logger.GetInstance().WriteAction("Button '{0}' ({1}) clicked", Content, Name);
            base.OnClick();
        }
    }
}
