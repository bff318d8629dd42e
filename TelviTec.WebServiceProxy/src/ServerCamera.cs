using System;

using TelviTec.FusionView.Utilities;

namespace TelviTec.WebServiceProxy {

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://service.server.fusion.telvitec.com/")]
	public class ServerCamera : ServerViqObject
	{

		private int[] armedStatesField;

		private string bootloaderVersionField;

		private ServerCameraConnection cameraConnectionField;

		private int capabilitiesField;

		private string chassisIdField;

		private int continuousRecordModeField;

		private ServerCameraData dataField;

		private bool enableHttpsField;

		private int failureField;

		private int failureStateField;

		private string firmwareVersionField;

		private int hardDriveStateField;

		private string hiResURLField;

		private int hiqPreFrameField;

		private int initStateField;

		private string input1NameField;

		private string input2NameField;

		private ServerLoi[] loisField;

		private string lowResURLField;

		private int lowqPreFrameField;

		private int messagesField;

		private string modelField;

		private string nasBootVersionField;

		private string nasRescueVersionField;

		private string nasVersionField;

		private string output1NameField;

		private string rebootURLField;

		private ServerRoi[] roisField;

		private string serialNumberField;

		private int stateField;

		private int storageCapacityField;

		private string upgradeURLField;

		public virtual ServerCamera Clone() {
			ServerCamera camera = this.createSimilar();
			camera.id = this.id;
			return (camera);
		}

		public virtual bool IsVersion(String sMinVersion, String sMaxVersion = "") {

			var min = MiscUtils.ParseEssentialVersion( sMinVersion );
			var max = Int64.MaxValue;
			if( !String.IsNullOrEmpty( sMaxVersion ) ) {
				max = MiscUtils.ParseEssentialVersion( sMaxVersion );
			}
			var cam = MiscUtils.ParseEssentialVersion( this.firmwareVersion );
			var result = min <= cam &&
				       cam <= max;
			return result;
		}

		public void SetInitState( int nuInitState ) {
			if( nuInitState != this.initState ) {
				Logger.GetInstance().WriteVerbose( "SetInitState: camera: {0} initState: {1} => {2}", id.ToStringShort(), initState, nuInitState );
				if( nuInitState != 0 ) {
					Logger.GetInstance().WriteVerbose( "SetInitState: " + Util.GetCallStack( 5 ) );
				}
				this.initState = nuInitState;
			}
		}

		private ServerCamera createSimilar() {
			ServerCamera camera = new ServerCamera();

			if(data == null) {
				camera.data = null;
			}
			else {
				camera.data = this.data.Clone();
			}
			camera.chassisId = this.chassisId;
			camera.enableHttps = this.enableHttps;
			camera.lowResURL = this.lowResURL;
			camera.hiResURL = this.hiResURL;
			camera.state = this.state;
			camera.SetInitState( this.initState );
			camera.failure = this.failure;
			camera.failureState = this.failureState;
			camera.cameraConnection = this.cameraConnection;
			if(this.armedStates != null) {
				camera.armedStates = (int[])this.armedStates.Clone();
			}
			else {
				camera.armedStates = new int[1];
			}
			camera.capabilities = this.capabilities;
			camera.input1Name = this.input1Name;
			camera.input2Name = this.input2Name;
			camera.output1Name = this.output1Name;
			camera.hardDriveState = this.hardDriveState;
			camera.bootloaderVersion = this.bootloaderVersion;
			camera.firmwareVersion = this.firmwareVersion;
			camera.hiqPreFrame = this.hiqPreFrame;
			camera.lowqPreFrame = this.lowqPreFrame;
			camera.continuousRecordMode = continuousRecordMode;
			camera.model = this.model;
			camera.nasVersion = this.nasVersion;
			camera.nasRescueVersion = this.nasRescueVersion;
			camera.nasBootVersion = this.nasBootVersion;
			if(lois == null) {
				camera.lois = lois;
			}
			else {
				camera.lois = new ServerLoi[lois.Length];
				int i = 0;
				foreach(ServerLoi obj in lois) {
					camera.lois[i++] = obj.Clone();
				}
			}
			if(rois == null) {
				camera.rois = null;
			}
			else {
				camera.rois = new ServerRoi[rois.Length];
				int i = 0;
				foreach(ServerRoi obj in rois) {
					camera.rois[i++] = obj.Clone();
				}
			}
			return (camera);
		}

		public void UpdateFrom( ServerCamera cameraSource ) {
			updateFrom( cameraSource );
		}

		protected virtual void updateFrom( ServerCamera cameraSource) {
			if(cameraSource == null) {
				return;
			}
			if(this.data == null) {
				this.data = new ServerCameraData();
			}
			this.data = cameraSource.data == null ? null : cameraSource.data.Clone();
			this.id = cameraSource.id;
			this.chassisId = cameraSource.chassisId;
			this.enableHttps = cameraSource.enableHttps;
			this.lowResURL = cameraSource.lowResURL;
			this.hiResURL = cameraSource.hiResURL;
			this.state = cameraSource.state;
			this.SetInitState( cameraSource.initState );
			this.failure = cameraSource.failure;
			this.failureState = cameraSource.failureState;
			this.cameraConnection = cameraSource.cameraConnection;
			if(cameraSource.armedStates != null) {
				this.armedStates = (int[])cameraSource.armedStates.Clone();
			}
			else {
				this.armedStates = new int[1];
			}
			this.capabilities = cameraSource.capabilities;
			this.input1Name = cameraSource.input1Name;
			this.input2Name = cameraSource.input2Name;
			this.output1Name = cameraSource.output1Name;
			this.hardDriveState = cameraSource.hardDriveState;
			this.bootloaderVersion = cameraSource.bootloaderVersion;
			this.firmwareVersion = cameraSource.firmwareVersion;
			this.hiqPreFrame = cameraSource.hiqPreFrame;
			this.lowqPreFrame = cameraSource.lowqPreFrame;
			this.continuousRecordMode = cameraSource.continuousRecordMode;
			this.model = cameraSource.model;
			this.nasVersion = cameraSource.nasVersion;
			this.nasRescueVersion = cameraSource.nasRescueVersion;
			this.nasBootVersion = cameraSource.nasBootVersion;
			this.serialNumber = cameraSource.serialNumber;
			updateSoisFrom(cameraSource);
		}

		public virtual void UpdateSoisFrom( ServerCamera cameraSource ) {
			updateSoisFrom( cameraSource );
		}

		protected void updateSoisFrom(ServerCamera cameraSource) {

			if(cameraSource.lois == null) {
				this.lois = null;
			}
			else {
				this.lois = new ServerLoi[cameraSource.lois.Length];
				int i = 0;
				foreach(ServerLoi oi in cameraSource.lois) {
					this.lois[i++] = oi.Clone();
				}
			}

			if(cameraSource.rois == null) {
				this.rois = null;
			}
			else {
				this.rois = new ServerRoi[cameraSource.rois.Length];
				int i = 0;
				foreach(ServerRoi oi in cameraSource.rois) {
					this.rois[i++] = oi.Clone();
				}
			}
		}

		/// <summary>
		/// Determines whether the specified camera is equal to this instance.
		/// </summary>
		/// <param name="otherCamera">The camera to compare.</param>
		/// <returns>
		/// 	<c>true</c> if the specified camera is equal; otherwise, <c>false</c>.
		/// </returns>
		public bool IsEqual( ServerCamera otherCamera ) {
			return isEqual( otherCamera );
		}

		protected virtual bool isEqual( ServerCamera otherCamera ) {

			if(otherCamera == null) {
				return false;
			}
			if(Object.ReferenceEquals(this, otherCamera)) {
				return true;
			}

			if(this.data == null || otherCamera.data == null) {
				if(this.data != otherCamera.data) {
					return false;
				}
			}
			else if(this.data.name != otherCamera.data.name || this.data.description != otherCamera.data.description) {
				return false;
			}

			if(this.chassisId != otherCamera.chassisId) {
				return false;
			}

			if(this.lowResURL != otherCamera.lowResURL || this.hiResURL != otherCamera.hiResURL ||
				this.enableHttps != otherCamera.enableHttps ) {
				return false;
			}

			if(this.state != otherCamera.state || this.failure != otherCamera.failure ||
				this.failureState != otherCamera.failureState ) {
				return false;
			}

			if(!Util.AreArraysEqual(this.armedStates, otherCamera.armedStates)) {
				return false;
			}

			if(this.initState != otherCamera.initState) {
				return false;
			}

			if(this.cameraConnection != otherCamera.cameraConnection ||
				this.continuousRecordMode != otherCamera.continuousRecordMode) {
				return false;
			}

			if(this.capabilities != otherCamera.capabilities ||
				this.hardDriveState != otherCamera.hardDriveState) {
				return false;
			}

			if(this.bootloaderVersion != otherCamera.bootloaderVersion ||
				this.firmwareVersion != otherCamera.firmwareVersion ||
				this.hiqPreFrame != otherCamera.hiqPreFrame ||
				this.lowqPreFrame != otherCamera.lowqPreFrame) {
				return false;
			}

			if(this.input1Name != otherCamera.input1Name ||
				this.input2Name != otherCamera.input2Name ||
				this.output1Name != otherCamera.output1Name) {
				return false;
			}

			if(this.model != otherCamera.model) {
				return false;
			}

			if(this.nasVersion != otherCamera.nasVersion ||
				this.nasRescueVersion != otherCamera.nasRescueVersion ||
				this.nasBootVersion != otherCamera.nasBootVersion) {
				return false;
			}

			// Check ROI's.
			if(this.rois == null || otherCamera.rois == null) {
				// If both ROI's are null, they are equal; if only one ROI is null, they are not.
				if(this.rois != otherCamera.rois) {
					return false;
				}
			}
			else {
				int c = this.rois.Length;
				if(c != otherCamera.rois.Length) {
					return false;
				}
				for(int i = 0; i < c; ++i) {
					if(!this.rois[i].IsEqual(otherCamera.rois[i])) {
						return false;
					}
				}
			}

			// Check LOI's.
			if(this.lois == null || otherCamera.lois == null) {
				// If both LOI's are null, they are equal; if only one LOI is null, they are not.
				if(this.lois != otherCamera.lois) {
					return false;
				}
			}
			else {
				int c = this.lois.Length;
				if(c != otherCamera.lois.Length) {
					return false;
				}
				for(int i = 0; i < c; ++i) {
					if(!this.lois[i].Equals(otherCamera.lois[i])) {
						return false;
					}
				}
			}

			return true;
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public int[] armedStates {
			get {
				return this.armedStatesField;
			}
			set {
				this.armedStatesField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string bootloaderVersion {
			get {
				return this.bootloaderVersionField;
			}
			set {
				this.bootloaderVersionField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public ServerCameraConnection cameraConnection {
			get {
				return this.cameraConnectionField;
			}
			set {
				this.cameraConnectionField = value;
			}
		}

		/// <remarks/>
		public int capabilities {
			get {
				return this.capabilitiesField;
			}
			set {
				this.capabilitiesField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string chassisId {
			get {
				return this.chassisIdField;
			}
			set {
				this.chassisIdField = value;
			}
		}

		/// <remarks/>
		public int continuousRecordMode {
			get {
				return this.continuousRecordModeField;
			}
			set {
				this.continuousRecordModeField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public ServerCameraData data {
			get {
				return this.dataField;
			}
			set {
				this.dataField = value;
			}
		}

		/// <remarks/>
		public bool enableHttps {
			get {
				return this.enableHttpsField;
			}
			set {
				this.enableHttpsField = value;
			}
		}

		/// <remarks/>
		public int failure {
			get {
				return this.failureField;
			}
			set {
				this.failureField = value;
			}
		}

		/// <remarks/>
		public int failureState {
			get {
				return this.failureStateField;
			}
			set {
				this.failureStateField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string firmwareVersion {
			get {
				return this.firmwareVersionField;
			}
			set {
				this.firmwareVersionField = value;
			}
		}

		/// <remarks/>
		public int hardDriveState {
			get {
				return this.hardDriveStateField;
			}
			set {
				this.hardDriveStateField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string hiResURL {
			get {
				return this.hiResURLField;
			}
			set {
				this.hiResURLField = value;
			}
		}

		/// <remarks/>
		public int hiqPreFrame {
			get {
				return this.hiqPreFrameField;
			}
			set {
				this.hiqPreFrameField = value;
			}
		}

		/// <remarks/>
		public int initState {
			get {
				return this.initStateField;
			}
			set {
				this.initStateField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string input1Name {
			get {
				return this.input1NameField;
			}
			set {
				this.input1NameField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string input2Name {
			get {
				return this.input2NameField;
			}
			set {
				this.input2NameField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public ServerLoi[] lois {
			get {
				return this.loisField;
			}
			set {
				this.loisField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string lowResURL {
			get {
				return this.lowResURLField;
			}
			set {
				this.lowResURLField = value;
			}
		}

		/// <remarks/>
		public int lowqPreFrame {
			get {
				return this.lowqPreFrameField;
			}
			set {
				this.lowqPreFrameField = value;
			}
		}

		/// <remarks/>
		public int messages {
			get {
				return this.messagesField;
			}
			set {
				this.messagesField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string model {
			get {
				return this.modelField;
			}
			set {
				this.modelField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string nasBootVersion {
			get {
				return this.nasBootVersionField;
			}
			set {
				this.nasBootVersionField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string nasRescueVersion {
			get {
				return this.nasRescueVersionField;
			}
			set {
				this.nasRescueVersionField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string nasVersion {
			get {
				return this.nasVersionField;
			}
			set {
				this.nasVersionField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string output1Name {
			get {
				return this.output1NameField;
			}
			set {
				this.output1NameField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string rebootURL {
			get {
				return this.rebootURLField;
			}
			set {
				this.rebootURLField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public ServerRoi[] rois {
			get {
				return this.roisField;
			}
			set {
				this.roisField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string serialNumber {
			get {
				return this.serialNumberField;
			}
			set {
				this.serialNumberField = value;
			}
		}

		/// <remarks/>
		public int state {
			get {
				return this.stateField;
			}
			set {
				this.stateField = value;
			}
		}

		/// <remarks/>
		public int storageCapacity {
			get {
				return this.storageCapacityField;
			}
			set {
				this.storageCapacityField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string upgradeURL {
			get {
				return this.upgradeURLField;
			}
			set {
				this.upgradeURLField = value;
			}
		}
	}
}
