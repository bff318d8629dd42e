using System;
using System.Xml.Serialization;

namespace TelviTec.WebServiceProxy {
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://service.server.fusion.telvitec.com/")]
	public class ServerRuleSchedule {
		private bool[] daysOfWeekField;

		private int holidayScheduleUsageField;

		private int intervalTypeField;

		private ServerTimeInterval[] intervalsField;

		/// <remarks/>
		[SoapElementAttribute(IsNullable = true)]
		public bool[] daysOfWeek {
			get {
				return this.daysOfWeekField;
			}
			set {
				this.daysOfWeekField = value;
			}
		}

		/// <remarks/>
		public int holidayScheduleUsage {
			get {
				return this.holidayScheduleUsageField;
			}
			set {
				this.holidayScheduleUsageField = value;
			}
		}

		/// <remarks/>
		public int intervalType {
			get {
				return this.intervalTypeField;
			}
			set {
				this.intervalTypeField = value;
			}
		}

		/// <remarks/>
		[SoapElementAttribute(IsNullable = true)]
		public ServerTimeInterval[] intervals {
			get {
				return this.intervalsField;
			}
			set {
				this.intervalsField = value;
			}
		}

		public ServerRuleSchedule Clone() {

			ServerRuleSchedule scheduleTarget = new ServerRuleSchedule();

			if( this.daysOfWeek != null ) {
				scheduleTarget.daysOfWeek = (bool[])(this.daysOfWeek.Clone());
			}
			else {
				scheduleTarget.daysOfWeek = null;
			}

			if( this.intervals != null ) {
				int count = this.intervals.Length;
				scheduleTarget.intervals = new ServerTimeInterval[count];
				for( int i = 0; i < count; i++ ) {
					ServerTimeInterval newInterval = new ServerTimeInterval();
					newInterval.endMinute = this.intervals[i].endMinute;
					newInterval.endHour = this.intervals[i].endHour;
					newInterval.startHour = this.intervals[i].startHour;
					newInterval.startMinute = this.intervals[i].startMinute;
					scheduleTarget.intervals[i] = newInterval;
				}
			}
			else {
				scheduleTarget.intervals = null;
			}

			scheduleTarget.holidayScheduleUsage = this.holidayScheduleUsage;
			scheduleTarget.intervalType = this.intervalType;
			return scheduleTarget;
		}
	}
}
