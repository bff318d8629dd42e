/*
 * Lets callers subscribe to completion notifications on a SOAP HTTP client. Each public event's
 * add and remove accessors work directly on one private delegate field of the matching handler
 * type, and that field holds all of the event's subscribers as a multicast delegate. The accessors
 * never raise the event, so handlers run only when code holding the field invokes it. The events
 * keep no other state and need no call order, and each one is separate from the others.
 */
namespace TelviTec.WebServiceProxy {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    public partial class FusionService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Adding uses delegate combination, so a handler subscribed twice is called twice. For
        /// example, with A, B, A subscribed, removing A drops only the last A and leaves A, B in
        /// that order.
        /// </summary>
        public event deleteUserCompletedEventHandler deleteUserCompleted {
            add { deleteUserCompletedField += value; }
            // Removing a handler that was never added leaves the field unchanged. Removing the
            // last handler sets the field to null, so any code that invokes it has to allow for
            // null.
            remove { deleteUserCompletedField -= value; }
        }
        
        /// <summary>
        /// Subscribing null through add leaves the field as it was, because combining a delegate
        /// with null returns the other delegate unchanged.
        /// </summary>
        public event getAllUserGroupsCompletedEventHandler getAllUserGroupsCompleted {
            add { getAllUserGroupsCompletedField += value; }
            remove { getAllUserGroupsCompletedField -= value; }
        }
        
        public event getCameraUserGroupsCompletedEventHandler getCameraUserGroupsCompleted {
            add { getCameraUserGroupsCompletedField += value; }
            remove { getCameraUserGroupsCompletedField -= value; }
        }
        
        public event getUserGroupCompletedEventHandler getUserGroupCompleted {
            add { getUserGroupCompletedField += value; }
            remove { getUserGroupCompletedField -= value; }
        }
        
        public event updateUserGroupCompletedEventHandler updateUserGroupCompleted {
            add { updateUserGroupCompletedField += value; }
            remove { updateUserGroupCompletedField -= value; }
        }
        
        /// <summary>
        /// The camera settings events below follow the same pattern. Each event's handler type
        /// fixes the arguments its subscribers receive, so a handler can be attached only to an
        /// event whose delegate type it matches.
        /// </summary>
        public event getAllCameraSettingsCompletedEventHandler getAllCameraSettingsCompleted {
            add { getAllCameraSettingsCompletedField += value; }
            remove { getAllCameraSettingsCompletedField -= value; }
        }
        
        public event getCameraSettingsCompletedEventHandler getCameraSettingsCompleted {
            add { getCameraSettingsCompletedField += value; }
            remove { getCameraSettingsCompletedField -= value; }
        }
        
        public event setCameraSettingsCompletedEventHandler setCameraSettingsCompleted {
            add { setCameraSettingsCompletedField += value; }
            remove { setCameraSettingsCompletedField -= value; }
        }
        
        public event restoreFactoryCameraSettingsCompletedEventHandler restoreFactoryCameraSettingsCompleted {
            add { restoreFactoryCameraSettingsCompletedField += value; }
            remove { restoreFactoryCameraSettingsCompletedField -= value; }
        }
        
        public event restoreCameraSettingsCompletedEventHandler restoreCameraSettingsCompleted {
            add { restoreCameraSettingsCompletedField += value; }
            remove { restoreCameraSettingsCompletedField -= value; }
        }
        
        public event saveCameraSettingsCompletedEventHandler saveCameraSettingsCompleted {
            add { saveCameraSettingsCompletedField += value; }
            remove { saveCameraSettingsCompletedField -= value; }
        }
        
        public event restoreFactoryCameraImagerSettingsCompletedEventHandler restoreFactoryCameraImagerSettingsCompleted {
            add { restoreFactoryCameraImagerSettingsCompletedField += value; }
            remove { restoreFactoryCameraImagerSettingsCompletedField -= value; }
        }
        
        public event restoreCameraImagerSettingsCompletedEventHandler restoreCameraImagerSettingsCompleted {
            add { restoreCameraImagerSettingsCompletedField += value; }
            remove { restoreCameraImagerSettingsCompletedField -= value; }
        }
        
        /// <summary>
        /// The imager settings events are separate from the camera settings events above.
        /// Subscribing to the save, restore or factory-restore event of one group does not
        /// subscribe to the same-named event of the other.
        /// </summary>
        public event saveCameraImagerSettingsCompletedEventHandler saveCameraImagerSettingsCompleted {
            add { saveCameraImagerSettingsCompletedField += value; }
            remove { saveCameraImagerSettingsCompletedField -= value; }
        }
        
        public event getCameraFirmwareUpgradeURLCompletedEventHandler getCameraFirmwareUpgradeURLCompleted {
            add { getCameraFirmwareUpgradeURLCompletedField += value; }
            remove { getCameraFirmwareUpgradeURLCompletedField -= value; }
        }
        
        public event getCameraRebootURLCompletedEventHandler getCameraRebootURLCompleted {
            add { getCameraRebootURLCompletedField += value; }
            remove { getCameraRebootURLCompletedField -= value; }
        }
        
        public event getCameraFirmwareVersionCompletedEventHandler getCameraFirmwareVersionCompleted {
            add { getCameraFirmwareVersionCompletedField += value; }
            remove { getCameraFirmwareVersionCompletedField -= value; }
        }
        
        public event discoverCamerasCompletedEventHandler discoverCamerasCompleted {
            add { discoverCamerasCompletedField += value; }
            remove { discoverCamerasCompletedField -= value; }
        }
        
        /// <summary>
        /// Setting and reading the armed state have separate events. A subscriber to one gets
        /// nothing through the other.
        /// </summary>
        public event setCameraArmedStateCompletedEventHandler setCameraArmedStateCompleted {
            add { setCameraArmedStateCompletedField += value; }
            remove { setCameraArmedStateCompletedField -= value; }
        }
        
        public event getCameraArmedStateCompletedEventHandler getCameraArmedStateCompleted {
            add { getCameraArmedStateCompletedField += value; }
            remove { getCameraArmedStateCompletedField -= value; }
        }
        
        public event rebootCameraCompletedEventHandler rebootCameraCompleted {
            add { rebootCameraCompletedField += value; }
            remove { rebootCameraCompletedField -= value; }
        }
        
        public event eraseCameraStorageCompletedEventHandler eraseCameraStorageCompleted {
            add { eraseCameraStorageCompletedField += value; }
            remove { eraseCameraStorageCompletedField -= value; }
        }
        
        public event setCameraZoomCompletedEventHandler setCameraZoomCompleted {
            add { setCameraZoomCompletedField += value; }
            remove { setCameraZoomCompletedField -= value; }
        }
        
        public event setCameraFocusCompletedEventHandler setCameraFocusCompleted {
            add { setCameraFocusCompletedField += value; }
            remove { setCameraFocusCompletedField -= value; }
        }
        
        public event autoFocusCompletedEventHandler autoFocusCompleted {
            add { autoFocusCompletedField += value; }
            remove { autoFocusCompletedField -= value; }
        }
        
        /// <summary>
        /// The PTZ events are plain pass-throughs like the rest. Any accessor body that did not use
        /// += and -= on its own field would separate the subscribers from the field that gets
        /// invoked.
        /// </summary>
        public event ptzMoveCompletedEventHandler ptzMoveCompleted {
            add { ptzMoveCompletedField += value; }
            remove { ptzMoveCompletedField -= value; }
        }
        
        /// <summary>
        /// When the field is invoked, subscribers run in the order they were added, because a
        /// multicast delegate keeps its invocation list in that order. An exception from one
        /// handler stops the handlers after it from running.
        /// </summary>
        public event ptzZoomCompletedEventHandler ptzZoomCompleted {
            add { ptzZoomCompletedField += value; }
            remove { ptzZoomCompletedField -= value; }
        }
    }
}
