using System;
using System.Xml.Serialization;

namespace TelviTec.WebServiceProxy {
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://service.server.fusion.telvitec.com/")]
	public class ServerRuleData : ServerViqObjectData {
		private int actionsField;

		private ServerActivity activityField;

		private bool enabledField;

		private long groupIdField;

		private string messageField;

		private int objectTypesField;

		private int priorityField;

		private ServerRuleRecipient[] recipientsField;

		private ServerRuleSchedule scheduleField;

		private int sensitivityLevelField;

		private ServerRuleSensor[] sensorsField;

		private int timeoutSecField;

		/// <remarks/>
		public int actions {
			get {
				return this.actionsField;
			}
			set {
				this.actionsField = value;
			}
		}

		/// <remarks/>
		[SoapElementAttribute(IsNullable = true)]
		public ServerActivity activity {
			get {
				return this.activityField;
			}
			set {
				this.activityField = value;
			}
		}

		/// <remarks/>
		public bool enabled {
			get {
				return this.enabledField;
			}
			set {
				this.enabledField = value;
			}
		}

		/// <remarks/>
		public long groupId {
			get {
				return this.groupIdField;
			}
			set {
				this.groupIdField = value;
			}
		}

		/// <remarks/>
		[SoapElementAttribute(IsNullable = true)]
		public string message {
			get {
				return this.messageField;
			}
			set {
				this.messageField = value;
			}
		}

		/// <remarks/>
		public int objectTypes {
			get {
				return this.objectTypesField;
			}
			set {
				this.objectTypesField = value;
			}
		}

		/// <remarks/>
		public int priority {
			get {
				return this.priorityField;
			}
			set {
				this.priorityField = value;
			}
		}

		/// <remarks/>
		[SoapElementAttribute(IsNullable = true)]
		public ServerRuleRecipient[] recipients {
			get {
				return this.recipientsField;
			}
			set {
				this.recipientsField = value;
			}
		}

		/// <remarks/>
		[SoapElementAttribute(IsNullable = true)]
		public ServerRuleSchedule schedule {
			get {
				return this.scheduleField;
			}
			set {
				this.scheduleField = value;
			}
		}

		/// <remarks/>
		public int sensitivityLevel {
			get {
				return this.sensitivityLevelField;
			}
			set {
				this.sensitivityLevelField = value;
			}
		}

		/// <remarks/>
		[SoapElementAttribute(IsNullable = true)]
		public ServerRuleSensor[] sensors {
			get {
				return this.sensorsField;
			}
			set {
				this.sensorsField = value;
			}
		}

		/// <remarks/>
		public int timeoutSec {
			get {
				return this.timeoutSecField;
			}
			set {
				this.timeoutSecField = value;
			}
		}

		/// <summary>
		/// Finds specified sensor in our array of rule sensors.
		/// </summary>
		/// <returns>Zero-based index of the sensor in the array, -1 if not found</returns>
		public int FindSensor(ServerViqID id) {
			if(this.sensors == null) {
				return -1;
			}

			for(int i = 0; i < this.sensors.Length; ++i) {
				ServerRuleSensor sensor = this.sensors[i];
				if(id == sensor.soiId) {
					return i;
				}
			}
			return -1;
		}

		public ServerRuleData Clone() {
			ServerRuleData ruleCopy = new ServerRuleData();
			ruleCopy.UpdateFrom(this);
			return ruleCopy;
		}

		public void UpdateFrom(ServerRuleData ruleDataSource) {
			this.name = ruleDataSource.name;
			this.description = ruleDataSource.description;
			this.actions = ruleDataSource.actions;

			if(ruleDataSource.activity != null) {
				this.activity = ruleDataSource.activity.Clone();
			}
			else {
				this.activity = null;
			}
			this.enabled = ruleDataSource.enabled;
			this.objectTypes = ruleDataSource.objectTypes;
			this.priority = ruleDataSource.priority;

			if(ruleDataSource.recipients != null) {
				this.recipients = (ServerRuleRecipient[])ruleDataSource.recipients.Clone();
			}
			else {
				this.recipients = null;
			}

			if(ruleDataSource.schedule != null) {
				this.schedule = ruleDataSource.schedule.Clone();
			}
			else {
				this.schedule = null;
			}
			this.sensitivityLevel = ruleDataSource.sensitivityLevel;

			if(ruleDataSource.sensors != null) {

				this.sensors = new ServerRuleSensor[ruleDataSource.sensors.Length];

				int index = 0;

				foreach(ServerRuleSensor sensorOriginal in ruleDataSource.sensors) {

					ServerRuleSensor sensorNew = new ServerRuleSensor();
					sensorNew.alarmInputUsage = sensorOriginal.alarmInputUsage;
					sensorNew.soiId = sensorOriginal.soiId;
					sensorNew.alarmInputIds = (sensorOriginal.alarmInputIds != null) ? (int[])sensorOriginal.alarmInputIds.Clone() : null;

					this.sensors[index++] = sensorNew;
				}
			}
			else {
				this.sensors = null;
			}

			this.message = ruleDataSource.message;
			this.groupId = ruleDataSource.groupId;
			this.timeoutSec = ruleDataSource.timeoutSec;
		}
	}
}
