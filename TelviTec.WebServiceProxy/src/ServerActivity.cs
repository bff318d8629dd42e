using System;
using System.Xml.Serialization;

namespace TelviTec.WebServiceProxy {
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://service.server.fusion.telvitec.com/")]
	public class ServerActivity {
		private int flagsField;

		private int limitField;

		private int limitDensityField;

		private int time1SecField;

		private int time2SecField;

		private int typeField;

		private bool useDensityField;

		public override bool Equals( object activity2 ) {
			if( activity2 == null ) {
				return (false);
			}
			if( Object.ReferenceEquals(this, activity2) ) {
				return (true);
			}

			ServerActivity sa2 = activity2 as ServerActivity;
			if(sa2 == null) {
				return (false);
			}

			if(sa2.type != this.type || sa2.useDensity != this.useDensity ||
				sa2.time1Sec != this.time1Sec || sa2.time2Sec != this.time2Sec ||
				sa2.limit != this.limit || sa2.flags != this.flags) {
				return false;
			}

			if(sa2.limitDensity != this.limitDensity) {
				return false;
			}

			return true;
		}

		public override int GetHashCode() {
			return this.type << 4 ^ this.time1Sec ^ this.useDensity.GetHashCode() ^ this.limit ^ this.limitDensity;
		}


		/// <remarks/>
		public int flags {
			get {
				return this.flagsField;
			}
			set {
				this.flagsField = value;
			}
		}

		/// <remarks/>
		public int limit {
			get {
				return this.limitField;
			}
			set {
				this.limitField = value;
			}
		}

		/// <remarks/>
		public int limitDensity {
			get {
				return this.limitDensityField;
			}
			set {
				this.limitDensityField = value;
			}
		}

		/// <remarks/>
		public int time1Sec {
			get {
				return this.time1SecField;
			}
			set {
				this.time1SecField = value;
			}
		}

		/// <remarks/>
		public int time2Sec {
			get {
				return this.time2SecField;
			}
			set {
				this.time2SecField = value;
			}
		}

		/// <remarks/>
		public int type {
			get {
				return this.typeField;
			}
			set {
				this.typeField = value;
			}
		}

		/// <remarks/>
		public bool useDensity {
			get {
				return this.useDensityField;
			}
			set {
				this.useDensityField = value;
			}
		}

		public ServerActivity Clone() {
			ServerActivity sa2 = new ServerActivity();

			sa2.limit = limit;
			sa2.limitDensity = limitDensity;
			sa2.time1Sec = time1Sec;
			sa2.time2Sec = time2Sec;
			sa2.flags = flags;
			sa2.type = type;
			sa2.useDensity = useDensity;

			return sa2;
		}

		public override string ToString() {
			return ConstantToStringConverter.GetActivityString(this.type);
		}
	}
}
