namespace TelviTec.WebServiceProxy {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    
 
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.example/")]
    public class ServerUserGroupData : TelviTec.WebServiceProxy.ServerViqObjectData {
        
        private long rightsField;
        
        /// <summary>
        /// The bits of rights: each right a group may hold is one bit, as SecurityManager.GetUserRightString names them.
        /// </summary>
        public const long RIGHTS_ADMIN_WRITE = 0x1000;
        public const long RIGHTS_VIEW_RULES = 0x40;
        public const long RIGHTS_ADD_DEL_RULES = 0x800;
        public const long RIGHTS_SEARCH = 0x200;
        public const long RIGHTS_VIEW_HISTORIC_VIDEO = 0x4;
        public const long RIGHTS_ACK_ALARM = 0x1;
        public const long RIGHTS_MARK_FALSE_ALARM = 0x2;
        public const long RIGHTS_BATCH_ACKNOWLEDGE_ALARM = 0x80000;
        public const long RIGHTS_MODIFY_SETINGS = 0x100;
        public const long RIGHTS_MODIFY_CAM_CONFS = 0x400;
        public const long RIGHTS_CAMERA_CONTROLS = 0x2000;
        public const long RIGHTS_PTZ = 0x1000000;
        public const long RIGHTS_TEACH = 0x400000;
        public const long RIGHTS_EXPORT_VIDEO = 0x100000;
        public const long RIGHTS_CACHE_VIDEO = 0x200000;
        public const long RIGHTS_RX_AUDIO = 0x8;
        public const long RIGHTS_TX_AUDIO = 0x10;
        public const long RIGHTS_RECORD_AUDIO = 0x20;
        public const long RIGHTS_FORCE_LOGIN = 0x800000;
        public const long RIGHTS_WEBUI = 0x40000;
        public const long RIGHTS_MANUAL_MODE = 0x2000000;
        public const long RIGHTS_ADVANCED_FUNCTIONS = 0x4000000;
        public const long RIGHTS_VIEW_ROI_LOI_COORDS = 0x8000000;
        
        public long rights {
            get {
                return this.rightsField;
            }
            set {
                this.rightsField = value;
            }
        }
    }
}
