using System;
using System.Xml.Serialization;

namespace TelviTec.WebServiceProxy {
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://service.server.fusion.telvitec.com/")]
	public class ServerRuleSensor {

		private int[] alarmInputIdsField;

		private int alarmInputUsageField;

		private ServerViqID soiIdField;

		/// <remarks/>
		[SoapElementAttribute(IsNullable=true)]
		public int[] alarmInputIds {
			get {
				return this.alarmInputIdsField;
			}
			set {
				this.alarmInputIdsField = value;
			}
		}

		/// <remarks/>
		public int alarmInputUsage {
			get {
				return this.alarmInputUsageField;
			}
			set {
				this.alarmInputUsageField = value;
			}
		}

		/// <remarks/>
		[SoapElementAttribute(IsNullable=true)]
		public ServerViqID soiId {
			get {
				return this.soiIdField;
			}
			set {
				this.soiIdField = value;
			}
		}

		public ServerRuleSensor Clone() {
			ServerRuleSensor newsi = new ServerRuleSensor();
			if(this.soiId != null) {
				newsi.soiId = this.soiId.Clone();
			}
			else {
				newsi.soiId = null;
			}
			newsi.alarmInputUsage = this.alarmInputUsage;
			newsi.alarmInputIds = (this.alarmInputIds != null) ? (int[])this.alarmInputIds.Clone() : null;
			return newsi;
		}

		public bool IsEqual(ServerRuleSensor other) {
			if(other == null) {
				return false;
			}
			if(this.soiId != other.soiId) {
				return false;
			}
			return (this.alarmInputUsage == other.alarmInputUsage);
		}
	}
}
