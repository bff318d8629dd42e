namespace TelviTec.WebServiceProxy {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Search status.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public partial class ServerIncidentSearchStatus {
        
        private ServerCameraSearchStatus[] cameraSearchStatusField;
        
        private ServerError[] errorsField;
        
        private ServerIncidentSearchResult[] resultsField;
        
        private int resultsLeftField;
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerCameraSearchStatus[] cameraSearchStatus {
            get {
                return this.cameraSearchStatusField;
            }
            set {
                this.cameraSearchStatusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerError[] errors {
            get {
                return this.errorsField;
            }
            set {
                this.errorsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerIncidentSearchResult[] results {
            get {
                return this.resultsField;
            }
            set {
                this.resultsField = value;
            }
        }
        
        /// <remarks/>
        public int resultsLeft {
            get {
                return this.resultsLeftField;
            }
            set {
                this.resultsLeftField = value;
            }
        }
    }
}
