using System;

namespace TelviTec.WebServiceProxy {
	/// <summary>
	/// Identifier of every server object. A camera is named by its container (the chassis id) and,
	/// for a channel of a video server, its channel; objects held by a camera (rules, ROIs, ...) add
	/// their own object id. The version changes on every update and is not part of the identity.
	/// String forms: ToString() gives "containerId;objectId[;channelId]" with "null" for a missing
	/// part (read back by CreateFromString), ToStringShort() gives "containerId[-channelId]" (the form UIUnit writes for a channel) for a
	/// camera (read back by CreateFromShortCameraIdString).
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.SoapTypeAttribute(Namespace = "http://service.server.fusion.telvitec.com/")]
	public class ServerViqID {

		private string channelIdField;

		private string containerIdField;

		private string objectIdField;

		private int versionField;

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string channelId {
			get {
				return this.channelIdField;
			}
			set {
				this.channelIdField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string containerId {
			get {
				return this.containerIdField;
			}
			set {
				this.containerIdField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
		public string objectId {
			get {
				return this.objectIdField;
			}
			set {
				this.objectIdField = value;
			}
		}

		/// <remarks/>
		public int version {
			get {
				return this.versionField;
			}
			set {
				this.versionField = value;
			}
		}

		private const char PartSeparator = ';';
		private const char ChannelSeparator = '-';
		private const string NullPart = "null";

		public int GetVersion() {
			return this.version;
		}

		public void SetVersion(int newVersion) {
			this.version = newVersion;
		}

		public ServerViqID Clone() {
			return (ServerViqID)this.MemberwiseClone();
		}

		/// <summary>An id names an object once its container or object part is set.</summary>
		public bool IsValid() {
			return !string.IsNullOrEmpty(this.containerId) || !string.IsNullOrEmpty(this.objectId);
		}

		public static bool IsValid(ServerViqID id) {
			return id != null && id.IsValid();
		}

		public override string ToString() {
			string s = part(this.containerId) + PartSeparator + part(this.objectId);
			if (!string.IsNullOrEmpty(this.channelId)) {
				s += PartSeparator + this.channelId;
			}
			return s;
		}

		public string ToStringWithVersion() {
			return this.ToString() + " v" + this.version;
		}

		public string ToStringShort() {
			string s = this.containerId ?? "";
			if (!string.IsNullOrEmpty(this.channelId)) {
				s += ChannelSeparator + this.channelId;
			}
			if (!string.IsNullOrEmpty(this.objectId)) {
				s += PartSeparator + this.objectId;
			}
			return s;
		}

		/// <summary>The device (camera or channel) this id belongs to, in the short form.</summary>
		public string DeviceIdShort {
			get {
				ServerViqID device = this.Clone();
				device.objectId = null;
				return device.ToStringShort();
			}
		}

		/// <summary>Reads the form written by ToString(); a lone part is the container.</summary>
		public static ServerViqID CreateFromString(string str) {
			ServerViqID id = new ServerViqID();
			if (string.IsNullOrEmpty(str)) {
				return id;
			}
			string[] parts = str.Trim().Split(PartSeparator);
			id.containerId = unpart(parts[0]);
			if (parts.Length > 1) {
				id.objectId = unpart(parts[1]);
			}
			if (parts.Length > 2) {
				id.channelId = unpart(parts[2]);
			}
			return id;
		}

		/// <summary>Reads the form written by ToStringShort().</summary>
		public static ServerViqID CreateFromShortCameraIdString(string str) {
			ServerViqID id = new ServerViqID();
			if (string.IsNullOrEmpty(str)) {
				return id;
			}
			string camera = str.Trim();
			int i = camera.IndexOf(PartSeparator);
			if (i >= 0) {
				id.objectId = unpart(camera.Substring(i + 1));
				camera = camera.Substring(0, i);
			}
			i = camera.IndexOf(ChannelSeparator);
			if (i >= 0) {
				id.channelId = unpart(camera.Substring(i + 1));
				camera = camera.Substring(0, i);
			}
			id.containerId = unpart(camera);
			return id;
		}

		public override bool Equals(object obj) {
			ServerViqID other = obj as ServerViqID;
			if (other == null) {
				return false;
			}
			return same(this.containerId, other.containerId)
				&& same(this.objectId, other.objectId)
				&& same(this.channelId, other.channelId);
		}

		public override int GetHashCode() {
			return this.ToString().GetHashCode();
		}

		public static bool operator ==(ServerViqID a, ServerViqID b) {
			if (object.ReferenceEquals(a, b)) {
				return true;
			}
			if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null)) {
				return false;
			}
			return a.Equals(b);
		}

		public static bool operator !=(ServerViqID a, ServerViqID b) {
			return !(a == b);
		}

		private static string part(string s) {
			return string.IsNullOrEmpty(s) ? NullPart : s;
		}

		private static string unpart(string s) {
			return (string.IsNullOrEmpty(s) || s == NullPart) ? null : s;
		}

		private static bool same(string a, string b) {
			return string.Equals(a ?? "", b ?? "", StringComparison.Ordinal);
		}
	}
}
