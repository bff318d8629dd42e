namespace TelviTec.WebServiceProxy {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    
 
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.example/")]
    public class ServerScheduleData : TelviTec.WebServiceProxy.ServerViqObjectData {
        
        private TelviTec.WebServiceProxy.ServerScheduleEntry[] scheduleEntriesField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public TelviTec.WebServiceProxy.ServerScheduleEntry[] scheduleEntries {
            get {
                return this.scheduleEntriesField;
            }
            set {
                this.scheduleEntriesField = value;
            }
        }
    }
}
