using System;

namespace TelviTec.WebServiceProxy {
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://service.server.fusion.telvitec.com/")]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerCameraGroup))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerRoi))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerCamera))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerLoi))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerUserGroup))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerUser))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerSchedule))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerRecipient))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerNotificationServerConfiguration))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerRule))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerIncident))]
	public class ServerViqObject {

		private ServerViqID idField;

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public ServerViqID id {
			get {
				return this.idField;
			}
			set {
				this.idField = value;
			}
		}

		public static void Copy(ServerViqObject objFrom, ServerViqObject objTo) {
			if(objFrom == null || objTo == null) {
				return;
			}
			if(objFrom.id != null) {
				objTo.id = objFrom.id.Clone();
			}
			else {
				objTo.id = null;
			}
		}

	}
}
