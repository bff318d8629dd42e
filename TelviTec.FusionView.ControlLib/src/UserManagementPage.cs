using System.Collections.Generic;
using System.Windows.Controls;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.ControlLib
{
    /// <summary>
    /// Base of a page of the user management window. A page shows and closes its "operation in
    /// progress" message and tells the window when it does so and when the camera list must be
    /// read again; both events are static, so the window hears every page.
    /// </summary>
    public class UserManagementPage : UserControl
    {
        public static event GenericEventHandler<UserManagementPage, bool> EventShowInfoMessageChanged;
        public static event GenericEventHandler EventRefreshCameraList;

        protected SecurityManager _sm = SecurityManager.GetInstance();
        protected bool _isAdministratorOnAllCameras;
        protected bool _isCurrentUserOnAtLeastOneCamera;
        /// <summary>The cameras chosen in the window's camera list, which the page works on.</summary>
        protected List<UICamera> _selectedCameras = new List<UICamera>();

        protected void showInfoMessage()
        {
            InfoMessageWindow.ShowMessageOnTop(UIText.Get("OperationIsInProgress") + "...");
            EventShowInfoMessageChanged?.Invoke(this, true);
        }

        protected void closeInfoMessage()
        {
            InfoMessageWindow.CloseMessage();
            EventShowInfoMessageChanged?.Invoke(this, false);
        }

        protected void fireEventRefreshCameraList()
        {
            EventRefreshCameraList?.Invoke();
        }
    }
}
