namespace TelviTec.WebServiceProxy {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    public partial class FusionService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Each event stores its subscribers in its own private delegate field through explicit add
        /// and remove accessors, so a handler only ever goes to the completion of the request its
        /// event names. Adding the same handler twice puts it in the list twice, and it runs twice
        /// per completion.
        /// </summary>
        public event deleteUserCompletedEventHandler deleteUserCompleted {
            add { cw += value; }
            // Removing a handler takes out its last matching entry. Removing one that was never
            // added leaves the list as it was and throws nothing, because delegate removal ignores
            // a missing target.
            remove { cw -= value; }
        }
        
        /// <summary>
        /// When the last handler is removed, the field goes back to null, so any code that raises
        /// from it must handle a null list.
        /// </summary>
        public event getAllUserGroupsCompletedEventHandler getAllUserGroupsCompleted {
            add { cx += value; }
            remove { cx -= value; }
        }
        
        public event getCameraUserGroupsCompletedEventHandler getCameraUserGroupsCompleted {
            add { cy += value; }
            remove { cy -= value; }
        }
        
        public event getUserGroupCompletedEventHandler getUserGroupCompleted {
            add { cz += value; }
            remove { cz -= value; }
        }
        
        public event updateUserGroupCompletedEventHandler updateUserGroupCompleted {
            add { da += value; }
            remove { da -= value; }
        }
        
        /// <summary>
        /// Camera settings and imager settings each have their own restore and save events. A
        /// handler for the camera settings events is not called when an imager settings request
        /// completes.
        /// </summary>
        public event getAllCameraSettingsCompletedEventHandler getAllCameraSettingsCompleted {
            add { db += value; }
            remove { db -= value; }
        }
        
        public event getCameraSettingsCompletedEventHandler getCameraSettingsCompleted {
            add { dc += value; }
            remove { dc -= value; }
        }
        
        public event setCameraSettingsCompletedEventHandler setCameraSettingsCompleted {
            add { dd += value; }
            remove { dd -= value; }
        }
        
        public event restoreFactoryCameraSettingsCompletedEventHandler restoreFactoryCameraSettingsCompleted {
            add { de += value; }
            remove { de -= value; }
        }
        
        public event restoreCameraSettingsCompletedEventHandler restoreCameraSettingsCompleted {
            add { df += value; }
            remove { df -= value; }
        }
        
        public event saveCameraSettingsCompletedEventHandler saveCameraSettingsCompleted {
            add { dg += value; }
            remove { dg -= value; }
        }
        
        public event restoreFactoryCameraImagerSettingsCompletedEventHandler restoreFactoryCameraImagerSettingsCompleted {
            add { dh += value; }
            remove { dh -= value; }
        }
        
        public event restoreCameraImagerSettingsCompletedEventHandler restoreCameraImagerSettingsCompleted {
            add { di += value; }
            remove { di -= value; }
        }
        
        public event saveCameraImagerSettingsCompletedEventHandler saveCameraImagerSettingsCompleted {
            add { dj += value; }
            remove { dj -= value; }
        }
        
        public event getCameraFirmwareUpgradeURLCompletedEventHandler getCameraFirmwareUpgradeURLCompleted {
            add { dk += value; }
            remove { dk -= value; }
        }
        
        public event getCameraRebootURLCompletedEventHandler getCameraRebootURLCompleted {
            add { dl += value; }
            remove { dl -= value; }
        }
        
        public event getCameraFirmwareVersionCompletedEventHandler getCameraFirmwareVersionCompleted {
            add { dm += value; }
            remove { dm -= value; }
        }
        
        /// <summary>
        /// Discovery completion has its own subscriber list, kept apart from the per-camera
        /// settings and control events.
        /// </summary>
        public event discoverCamerasCompletedEventHandler discoverCamerasCompleted {
            add { dn += value; }
            remove { dn -= value; }
        }
        
        /// <summary>
        /// The set and get armed-state events use separate fields. Subscribing to one does not
        /// report completions of the other.
        /// </summary>
        public event setCameraArmedStateCompletedEventHandler setCameraArmedStateCompleted {
            add { dp += value; }
            remove { dp -= value; }
        }
        
        public event getCameraArmedStateCompletedEventHandler getCameraArmedStateCompleted {
            add { dq += value; }
            remove { dq -= value; }
        }
        
        public event rebootCameraCompletedEventHandler rebootCameraCompleted {
            add { dr += value; }
            remove { dr -= value; }
        }
        
        public event eraseCameraStorageCompletedEventHandler eraseCameraStorageCompleted {
            add { ds += value; }
            remove { ds -= value; }
        }
        
        public event setCameraZoomCompletedEventHandler setCameraZoomCompleted {
            add { dt += value; }
            remove { dt -= value; }
        }
        
        public event setCameraFocusCompletedEventHandler setCameraFocusCompleted {
            add { du += value; }
            remove { du -= value; }
        }
        
        public event autoFocusCompletedEventHandler autoFocusCompleted {
            add { dv += value; }
            remove { dv -= value; }
        }
        
        /// <summary>
        /// The pan-tilt move and pan-tilt-zoom zoom events are kept apart from the plain zoom and
        /// focus events above.
        /// </summary>
        public event ptzMoveCompletedEventHandler ptzMoveCompleted {
            add { dw += value; }
            remove { dw -= value; }
        }
        
        public event ptzZoomCompletedEventHandler ptzZoomCompleted {
            add { dx += value; }
            remove { dx -= value; }
        }
    }
}
