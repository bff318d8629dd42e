using System;

namespace TelviTec.WebServiceProxy {

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://service.server.fusion.telvitec.com/")]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerLoiData))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerRecipientData))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerNotificationServerConfigurationData))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerUserGroupData))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerUserData))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerRuleData))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerRoiData))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerScheduleData))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerCameraData))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerCameraGroupData))]
	public class ServerViqObjectData {

		private string descriptionField;

		private string nameField;

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string description {
			get {
				return this.descriptionField;
			}
			set {
				this.descriptionField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string name {
			get {
				return this.nameField;
			}
			set {
				this.nameField = value;
			}
		}
	}
}
