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
    public partial class ServerUser : ServerViqObject {
        
        private ServerViqID cameraIdField;
        
        private ServerUserData dataField;
        
        private ServerViqID groupIdField;
        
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
        public ServerUserData data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID groupId {
            get {
                return this.groupIdField;
            }
            set {
                this.groupIdField = value;
            }
        }

        public override string ToString() {
            return data.ToString() + ", camera " + cameraId;
        }

        public override bool Equals(object usr) {
            ServerUser user = usr as ServerUser;
            if (user == null) {
                return false;
            }
            //speed up
            if (Object.ReferenceEquals(this, user)) {
                return true;
            }
            return data == null ? user.data == null : data.IsEqual(user.data);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
}
