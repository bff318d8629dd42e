using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace TelviTec.WebServiceProxy
{
	[GeneratedCode("wsdl", "2.0.50727.3038")]
	[DesignerCategory("code")]
	[DebuggerStepThrough]
	[Serializable]
	[SoapType(Namespace = "http://service.server.fusion.telvitec.com/")]
	public class ServerCameraGroup : ServerViqObject
	{
		private ServerViqID[] cameraIdsField;

		private ServerCameraGroupData dataField;

		private ServerViqID[] subgroupIdsField;

		[SoapElement(IsNullable = true)]
		public ServerViqID[] cameraIds
		{
			get
			{
				return this.cameraIdsField;
			}
			set
			{
				this.cameraIdsField = value;
			}
		}

		[SoapElement(IsNullable = true)]
		public ServerCameraGroupData data
		{
			get
			{
				return this.dataField;
			}
			set
			{
				this.dataField = value;
			}
		}

		[SoapElement(IsNullable = true)]
		public ServerViqID[] subgroupIds
		{
			get
			{
				return this.subgroupIdsField;
			}
			set
			{
				this.subgroupIdsField = value;
			}
		}

		public bool IsEqual(ServerCameraGroup otherCameraGroup)
		{
			if (otherCameraGroup == null)
			{
				return false;
			}
			if (object.ReferenceEquals(this, otherCameraGroup))
			{
				return true;
			}
			if ((this.data == null) != (otherCameraGroup.data == null) || (this.data != null && (this.data.name != otherCameraGroup.data.name || this.data.description != otherCameraGroup.data.description)))
			{
				return false;
			}
			if (this.cameraIds == null)
			{
				if (otherCameraGroup.cameraIds != null)
				{
					return false;
				}
			}
			else
			{
				if (otherCameraGroup.cameraIds == null)
				{
					return false;
				}
				if (this.cameraIds.Length != otherCameraGroup.cameraIds.Length)
				{
					return false;
				}
				for (int i = 0; i < this.cameraIds.Length; i++)
				{
					if (this.cameraIds[i] != otherCameraGroup.cameraIds[i])
					{
						return false;
					}
				}
			}
			if (this.subgroupIds == null)
			{
				if (otherCameraGroup.subgroupIds != null)
				{
					return false;
				}
			}
			else
			{
				if (otherCameraGroup.subgroupIds == null)
				{
					return false;
				}
				if (this.subgroupIds.Length != otherCameraGroup.subgroupIds.Length)
				{
					return false;
				}
				for (int j = 0; j < this.subgroupIds.Length; j++)
				{
					if (this.subgroupIds[j] != otherCameraGroup.subgroupIds[j])
					{
						return false;
					}
				}
			}
			return true;
		}

		public void UpdateFrom(ServerCameraGroup groupSource)
		{
			if (this.data == null)
			{
				this.data = new ServerCameraGroupData();
			}
			this.data = groupSource.data == null ? null : groupSource.data.Clone();
			base.id = groupSource.id;
			if (groupSource.cameraIds == null)
			{
				this.cameraIds = null;
			}
			else
			{
				this.cameraIds = new ServerViqID[groupSource.cameraIds.Length];
				int i = 0;
				foreach (ServerViqID cameraId in groupSource.cameraIds)
				{
					this.cameraIds[i++] = cameraId;
				}
			}
			if (groupSource.subgroupIds == null)
			{
				this.subgroupIds = null;
				return;
			}
			this.subgroupIds = new ServerViqID[groupSource.subgroupIds.Length];
			int j = 0;
			foreach (ServerViqID subgroupId in groupSource.subgroupIds)
			{
				this.subgroupIds[j++] = subgroupId;
			}
		}
	}

	[GeneratedCode("wsdl", "2.0.50727.3038")]
	[DesignerCategory("code")]
	[DebuggerStepThrough]
	[Serializable]
	[SoapType(Namespace = "http://service.server.fusion.telvitec.com/")]
	public class ServerCameraGroupData : ServerViqObjectData
	{
		public ServerCameraGroupData Clone()
		{
			ServerCameraGroupData serverCameraGroupData = new ServerCameraGroupData();
			serverCameraGroupData.description = base.description;
			serverCameraGroupData.name = base.name;
			return serverCameraGroupData;
		}
	}

	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[GeneratedCode("wsdl", "2.0.50727.3038")]
	[SoapType(Namespace = "http://service.server.fusion.telvitec.com/")]
	[Serializable]
	public class ServerCameraConnection
	{
		private string addressField;

		private int audioOutputPortField;

		private int connectionOptionsField;

		private int controlPortField;

		private int rtspPortField;

		private int webPortField;

		[SoapElement(IsNullable = true)]
		public string address
		{
			get
			{
				return this.addressField;
			}
			set
			{
				this.addressField = value;
			}
		}

		public int audioOutputPort
		{
			get
			{
				return this.audioOutputPortField;
			}
			set
			{
				this.audioOutputPortField = value;
			}
		}

		public int connectionOptions
		{
			get
			{
				return this.connectionOptionsField;
			}
			set
			{
				this.connectionOptionsField = value;
			}
		}

		public int controlPort
		{
			get
			{
				return this.controlPortField;
			}
			set
			{
				this.controlPortField = value;
			}
		}

		public int rtspPort
		{
			get
			{
				return this.rtspPortField;
			}
			set
			{
				this.rtspPortField = value;
			}
		}

		public int webPort
		{
			get
			{
				return this.webPortField;
			}
			set
			{
				this.webPortField = value;
			}
		}

		public override string ToString()
		{
			return string.Format("{0}:{1}, Web port = {2}, RTSP port = {3}, Audio out port = {4}", this.address, this.controlPort, this.webPort, this.rtspPort, this.audioOutputPort);
		}
	}
}
