namespace TelviTec.WebServiceProxy {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    
 
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.example/")]
    public class ServerUserData : TelviTec.WebServiceProxy.ServerViqObjectData {
        
        private bool clearTextPasswordField;
        
        private string emailAddressField;
        
        private string fullNameField;
        
        private string passwordField;
        
        public bool clearTextPassword {
            get {
                return this.clearTextPasswordField;
            }
            set {
                this.clearTextPasswordField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string emailAddress {
            get {
                return this.emailAddressField;
            }
            set {
                this.emailAddressField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string fullName {
            get {
                return this.fullNameField;
            }
            set {
                this.fullNameField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }

        public void UpdateFrom(ServerUserData source)
        {
            this.emailAddress = source.emailAddress;
            this.fullName = source.fullName;
            this.password = source.password;
            this.clearTextPassword = source.clearTextPassword;
            this.description = source.description;
            this.name = source.name;
        }

        public bool IsEqual(ServerUserData otherUserData)
        {
            if (otherUserData == null)
            {
                return false;
            }

            if (ReferenceEquals(this, otherUserData))
            {
                return true;
            }

            if (this.clearTextPassword != otherUserData.clearTextPassword)
            {
                return false;
            }

            if (this.password != otherUserData.password)
            {
                return false;
            }

            if (this.name != otherUserData.name || this.emailAddress != otherUserData.emailAddress || this.description != otherUserData.description || this.fullName != otherUserData.fullName)
            {
                return false;
            }

            return true;
        }
    }
}
