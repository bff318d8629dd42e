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
    public partial class ServerRoi : ServerViqObject {
        
        private ServerViqID cameraIdField;
        
        private ServerRoiData dataField;
        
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
        public ServerRoiData data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }

        public ServerRoi Clone() {
            ServerRoi retval = new ServerRoi();
            retval.UpdateFrom(this);
            return retval;
        }

        public void UpdateFrom(ServerRoi roiSource) {
            if (roiSource.data == null) {
                data = null;
            } else {
                if (data == null) {
                    data = new ServerRoiData();
                }
                data.UpdateFrom(roiSource.data);
            }
            id = roiSource.id;
            cameraId = roiSource.cameraId;
        }

        public bool IsEqual(ServerRoi otherRoi) {
            if (otherRoi == null) {
                return false;
            }
            //lets do some speed up
            if (Object.ReferenceEquals(this, otherRoi)) {
                return true;
            }
            
            //if both of them have a valid id, the ids must match; the data is compared as well
            if (id != null && id.IsValid() &&
                otherRoi.id != null && otherRoi.id.IsValid()) {
                if (!id.Equals(otherRoi.id)) {
                    return false;
                }
            }
            if (data != null && otherRoi.data != null) {
                if (!data.IsEqual(otherRoi.data)) {
                    return false;
                }
            } else if (data != otherRoi.data) {
                return false;
            }

            return true;
        }
    }
}
