using System;
using TelviTec.FusionView.Utilities;

namespace TelviTec.WebServiceProxy {

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://service.server.fusion.telvitec.com/")]
	public class ServerCameraData : ServerViqObjectData {

		public ServerCameraData Clone() {
			ServerCameraData cameraDataTo = new ServerCameraData();
			cameraDataTo.description = this.description;
			cameraDataTo.name = this.name;
			return cameraDataTo;
		}
	}
}
