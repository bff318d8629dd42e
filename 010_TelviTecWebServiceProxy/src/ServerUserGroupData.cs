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
