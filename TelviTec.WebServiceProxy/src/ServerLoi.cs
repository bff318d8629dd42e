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
    public partial class ServerLoi : ServerViqObject {
        
        private ServerViqID cameraIdField;
        
        private ServerLoiData dataField;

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
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerLoiData data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
        
        public void UpdateFrom(ServerLoi loiSource) {
            this.data = loiSource.data != null ? loiSource.data.Clone() : null;
            this.id = loiSource.id;
            this.cameraId = loiSource.cameraId;
        }

        public ServerLoi Clone() {
            ServerLoi retval = new ServerLoi();
            retval.UpdateFrom(this);
            return retval;
        }
        
        public bool IsEqual(ServerLoi otherLoi) {
            if (otherLoi == null) {
                return false;
            }
            //lets do some speed up
            if (Object.ReferenceEquals(this, otherLoi)) {
                return true;
            }
            
            //if both of them have a valid id, the ids must match; the data is compared as well
            if (id != null && id.IsValid() &&
                otherLoi.id != null && otherLoi.id.IsValid()) {
                if (!id.Equals(otherLoi.id)) {
                    return false;
                }
            }
            if (data != null && otherLoi.data != null) {
                if (!data.IsEqual(otherLoi.data)) {
                    return false;
                }
            } else if (data != otherLoi.data) {
                return false;
            }

            return true;
        }
    }
}
