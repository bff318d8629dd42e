namespace TelviTec.WebServiceProxy {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public partial class ServerVideoSearchCriteria {
        
        private bool alarmInputStateField;
        
        private ServerViqID[] cameraIDsField;
        
        private int dwellTimeSecondsField;
        
        private System.Nullable<System.DateTime> endTimeField;
        
        private int objectTypesField;
        
        private bool sceneChangeField;
        
        private System.Nullable<System.DateTime> startTimeField;
        
        private ServerSearchAppearanceTargetID[] targetIDsField;
        
        private bool useAlarmInputStateField;
        
        private bool useCamerasField;
        
        private bool useDwellTimeField;
        
        private bool useLocalCameraTimeField;
        
        private bool useObjectAppearanceField;
        
        private bool useObjectTypeField;
        
        private bool useSceneChangeField;
        
        /// <remarks/>
        public bool alarmInputState {
            get {
                return this.alarmInputStateField;
            }
            set {
                this.alarmInputStateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID[] cameraIDs {
            get {
                return this.cameraIDsField;
            }
            set {
                this.cameraIDsField = value;
            }
        }
        
        /// <remarks/>
        public int dwellTimeSeconds {
            get {
                return this.dwellTimeSecondsField;
            }
            set {
                this.dwellTimeSecondsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> endTime {
            get {
                return this.endTimeField;
            }
            set {
                this.endTimeField = value;
            }
        }
        
        /// <remarks/>
        public int objectTypes {
            get {
                return this.objectTypesField;
            }
            set {
                this.objectTypesField = value;
            }
        }
        
        /// <remarks/>
        public bool sceneChange {
            get {
                return this.sceneChangeField;
            }
            set {
                this.sceneChangeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> startTime {
            get {
                return this.startTimeField;
            }
            set {
                this.startTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerSearchAppearanceTargetID[] targetIDs {
            get {
                return this.targetIDsField;
            }
            set {
                this.targetIDsField = value;
            }
        }
        
        /// <remarks/>
        public bool useAlarmInputState {
            get {
                return this.useAlarmInputStateField;
            }
            set {
                this.useAlarmInputStateField = value;
            }
        }
        
        /// <remarks/>
        public bool useCameras {
            get {
                return this.useCamerasField;
            }
            set {
                this.useCamerasField = value;
            }
        }
        
        /// <remarks/>
        public bool useDwellTime {
            get {
                return this.useDwellTimeField;
            }
            set {
                this.useDwellTimeField = value;
            }
        }
        
        /// <remarks/>
        public bool useLocalCameraTime {
            get {
                return this.useLocalCameraTimeField;
            }
            set {
                this.useLocalCameraTimeField = value;
            }
        }
        
        /// <remarks/>
        public bool useObjectAppearance {
            get {
                return this.useObjectAppearanceField;
            }
            set {
                this.useObjectAppearanceField = value;
            }
        }
        
        /// <remarks/>
        public bool useObjectType {
            get {
                return this.useObjectTypeField;
            }
            set {
                this.useObjectTypeField = value;
            }
        }
        
        /// <remarks/>
        public bool useSceneChange {
            get {
                return this.useSceneChangeField;
            }
            set {
                this.useSceneChangeField = value;
            }
        }
    }
}
