namespace TelviTec.WebServiceProxy {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    
 
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.example/")]
    public class ServerIncident : TelviTec.WebServiceProxy.ServerViqObject {
        private bool abortedField;
        
        private string ackNotesField;
        
        private ServerDate ackTimeField;
        
        private bool acknowledgedField;
        
        private int activityField;
        
        private ServerViqID[] cameraIdsField;
        
        private string cameraNameField;
        
        private ServerDate clipField;
        
        private string clipUrlField;
        
        private string debugMessageField;
        
        private ServerDate endField;
        
        private bool falseAlarmField;
        
        private int flagsField;
        
        private int objectTypeField;
        
        private ServerViqID ruleIdField;
        
        private string ruleNameField;
        
        private string sensorNameField;
        
        private ServerViqID[] soiIDsField;
        
        private ServerViqID[] soiIdsField;
        
        private ServerDate startField;
        
        private int[] targetIdsField;
        
        public bool aborted {
            get {
                return this.abortedField;
            }
            set {
                this.abortedField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string ackNotes {
            get {
                return this.ackNotesField;
            }
            set {
                this.ackNotesField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerDate ackTime {
            get {
                return this.ackTimeField;
            }
            set {
                this.ackTimeField = value;
            }
        }
        
        public bool acknowledged {
            get {
                return this.acknowledgedField;
            }
            set {
                this.acknowledgedField = value;
            }
        }
        
        public int activity {
            get {
                return this.activityField;
            }
            set {
                this.activityField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID[] cameraIds {
            get {
                return this.cameraIdsField;
            }
            set {
                this.cameraIdsField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string cameraName {
            get {
                return this.cameraNameField;
            }
            set {
                this.cameraNameField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerDate clip {
            get {
                return this.clipField;
            }
            set {
                this.clipField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string clipUrl {
            get {
                return this.clipUrlField;
            }
            set {
                this.clipUrlField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string debugMessage {
            get {
                return this.debugMessageField;
            }
            set {
                this.debugMessageField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerDate end {
            get {
                return this.endField;
            }
            set {
                this.endField = value;
            }
        }
        
        public bool falseAlarm {
            get {
                return this.falseAlarmField;
            }
            set {
                this.falseAlarmField = value;
            }
        }
        
        public int flags {
            get {
                return this.flagsField;
            }
            set {
                this.flagsField = value;
            }
        }
        
        public int objectType {
            get {
                return this.objectTypeField;
            }
            set {
                this.objectTypeField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID ruleId {
            get {
                return this.ruleIdField;
            }
            set {
                this.ruleIdField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string ruleName {
            get {
                return this.ruleNameField;
            }
            set {
                this.ruleNameField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string sensorName {
            get {
                return this.sensorNameField;
            }
            set {
                this.sensorNameField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID[] soiIDs {
            get {
                return this.soiIDsField;
            }
            set {
                this.soiIDsField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID[] soiIds {
            get {
                return this.soiIdsField;
            }
            set {
                this.soiIdsField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerDate start {
            get {
                return this.startField;
            }
            set {
                this.startField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public int[] targetIds {
            get {
                return this.targetIdsField;
            }
            set {
                this.targetIdsField = value;
            }
        }
    }
}
