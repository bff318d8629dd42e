namespace TelviTec.WebServiceProxy {
    
    
    /// <summary>
    /// Search progress of one camera; cameraSearchState takes the ServerCameraSearchState values.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ServerCameraSearchStatus {
        
        private ServerViqID cameraIdField;
        
        private int cameraSearchStateField;
        
        private int processedFilesField;
        
        private int totalFilesField;
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID cameraId {
            get {
                return this.cameraIdField;
            }
            set {
                this.cameraIdField = value;
            }
        }
        
        /// <remarks/>
        public int cameraSearchState {
            get {
                return this.cameraSearchStateField;
            }
            set {
                this.cameraSearchStateField = value;
            }
        }
        
        /// <remarks/>
        public int processedFiles {
            get {
                return this.processedFilesField;
            }
            set {
                this.processedFilesField = value;
            }
        }
        
        /// <remarks/>
        public int totalFiles {
            get {
                return this.totalFilesField;
            }
            set {
                this.totalFilesField = value;
            }
        }
    }
}
