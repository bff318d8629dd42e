using System;

namespace TelviTec.WebServiceProxy {

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://service.server.fusion.telvitec.com/")]
	public class ServerTimeInterval {
		private int endHourField;

		private int endMinuteField;

		private int startHourField;

		private int startMinuteField;

		public bool IsEqual(ServerTimeInterval intervalOther) {
			if (intervalOther == null) {
				return (false);
			}
			if (Object.ReferenceEquals(this, intervalOther)) {
				return (true);
			}
			return
				intervalOther.startHour == startHour &&
				intervalOther.startMinute == startMinute &&
				intervalOther.endHour == endHour &&
				intervalOther.endMinute == endMinute;
		}

		/// <remarks/>
		public int endHour {
			get {
				return this.endHourField;
			}
			set {
				this.endHourField = value;
			}
		}

		/// <remarks/>
		public int endMinute {
			get {
				return this.endMinuteField;
			}
			set {
				this.endMinuteField = value;
			}
		}

		/// <remarks/>
		public int startHour {
			get {
				return this.startHourField;
			}
			set {
				this.startHourField = value;
			}
		}

		/// <remarks/>
		public int startMinute {
			get {
				return this.startMinuteField;
			}
			set {
				this.startMinuteField = value;
			}
		}
	}
}
