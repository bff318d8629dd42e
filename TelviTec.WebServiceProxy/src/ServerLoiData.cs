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
    public partial class ServerLoiData : ServerViqObjectData {
        
        private ServerPoint beginField;
        
        private bool directionalField;
        
        private ServerPoint endField;
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerPoint begin {
            get {
                return this.beginField;
            }
            set {
                this.beginField = value;
            }
        }

        /// <remarks/>
        public bool directional {
            get {
                return this.directionalField;
            }
            set {
                this.directionalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerPoint end {
            get {
                return this.endField;
            }
            set {
                this.endField = value;
            }
        }

        public ServerLoiData Clone() {
            ServerLoiData retval = new ServerLoiData();

            retval.name = name;
            retval.description = description;
            retval.begin = new ServerPoint();
            retval.begin.x = begin.x;
            retval.begin.y = begin.y;
            retval.end = new ServerPoint();
            retval.end.x = end.x;
            retval.end.y = end.y;
            retval.directional = directional;

            return retval;
        }

        public bool IsEqual(ServerLoiData loiData2) {
            if (loiData2 == null) {
                return false;
            }
            //lets do some speed up
            if (Object.ReferenceEquals(this, loiData2)) {
                return true;
            }
            
            //compare name and desc
            if (name != loiData2.name
                || description != loiData2.description) {
                return false;
            }
            
            if (loiData2.name != name || 
                loiData2.description != description) {
                return false;                
            } 
            
            //compare begin and end
            if (loiData2.begin.x != begin.x || 
                loiData2.begin.y != begin.y || 
                loiData2.end.x != end.x || 
                loiData2.end.y != end.y) {
                return false;
            }
            
            //compare direction
            if (loiData2.directional != directional) {
                return false;
            }
            
            return true;
        }
    }
}
