/*
 * Binds one UICamera to the WebServiceWrapper obtained from WebServiceWrapper.GetInstance in the
 * constructor. Subclasses define how named settings are read, written and saved. The base class
 * passes factory restores and email-recipient and notification-server changes straight to the
 * wrapper. For these calls it supplies the bound Camera or Camera.ID. The virtual hooks have
 * neutral defaults: zero storage days, ignored feedback and unchanged group names.
 */
using System;
using System.Collections.Generic;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    public abstract class CameraSettingsProvider {

        /// <summary>
        /// Set in the constructor; the methods that read Camera.ID throw NullReferenceException if
        /// it is null.
        /// </summary>
        public UICamera Camera;

		protected WebServiceWrapper _wsw;

        public abstract ServerTypedNamedValue[] GetCameraSettings(String[] settingNames);

        /// <summary>
        /// allWorkingSettings is the full working set alongside the changed values;
        /// WebServiceSettingsProvider ignores it.
        /// </summary>
        public abstract void SetCameraSettings(ServerTypedNamedValue[] values, Dictionary<String, String> allWorkingSettings);

        public abstract void SaveCameraSettings();
        public abstract void SaveCameraImagerSettings();

        public CameraSettingsProvider(UICamera camera) {
            Camera = camera;
            _wsw = WebServiceWrapper.GetInstance();
        }

        /// <summary>
        /// Returns 0 unless a subclass can compute storage duration.
        /// </summary>
        public virtual int CalculateDaysOfStorage() {
            return 0;
        }

        public virtual void Feedback(string name, string val) {
            
        }

        /// <summary>
        /// The default returns the very same array, so callers see no grouping.
        /// </summary>
        public virtual string[] CollapseGroupNames(string[] groupNames) {
            return groupNames;
        }

        public void RestoreFactoryCameraSettings() {
            _wsw.RestoreFactoryCameraSettings(Camera);
        }

        public void RestoreFactoryCameraImagerSettings() {
            _wsw.RestoreFactoryCameraImagerSettings(Camera);
        }

        public List<UIEmailRecipient> GetCameraEmailRecipients() {
            return _wsw.GetCameraEmailRecipients(Camera.ID);
        }

        public ServerViqID AddCameraEmailRecipient(UIEmailRecipient recipient) {
            return _wsw.AddCameraEmailRecipient(Camera.ID, recipient);
        }

        /// <summary>
        /// Update and delete pass only the item itself, with no camera ID, unlike the add and get
        /// calls.
        /// </summary>
        public ServerViqID UpdateCameraEmailRecipient(UIEmailRecipient recipient) {
            return _wsw.UpdateCameraEmailRecipient(recipient);
        }

        public bool DeleteCameraEmailRecipient(UIEmailRecipient recipient) {
            return _wsw.DeleteCameraEmailRecipient(recipient);
        }

        /// <summary>
        /// Uses the given cameraID rather than Camera.ID, so it can target a camera other than the
        /// bound one.
        /// </summary>
        public void DeleteAllCameraEmailRecipients(ServerViqID cameraID) {
            _wsw.DeleteAllCameraEmailRecipients(cameraID);
        }

        public List<UINotificationServerConfig> GetCameraNotificationServers() {
            return _wsw.GetCameraNotificationServers(Camera.ID);
        }

        public ServerViqID AddCameraNotificationServer(UINotificationServerConfig server) {
            return _wsw.AddCameraNotificationServer(Camera.ID, server);
        }

        public ServerViqID UpdateCameraNotificationServer(UINotificationServerConfig server) {
            return _wsw.UpdateCameraNotificationServer(server);
        }

        public bool DeleteCameraNotificationServer(UINotificationServerConfig server) {
            return _wsw.DeleteCameraNotificationServer(server);
        }

        public void DeleteAllCameraNotificationServers(ServerViqID cameraID) {
            _wsw.DeleteAllCameraNotificationServers(cameraID);
        }
    }
}
