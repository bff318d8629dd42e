/*
 * Wraps the HTTP and XML PSIA interface of a camera or video server for the UI layer, turning
 * device records into the application's server-side types and back. GetVideoServer has to run for
 * a device first, because it stores the device's base URL in a shared map, and most later calls
 * find their target through getBaseUri using the container part of an ID. When no URL is known,
 * those calls either skip the request or fail. Reads go through read, which fetches XML, strips
 * nil elements, logs with passwords masked and then deserializes. Writes go through send, and
 * processResponse turns an error status in the reply into an exception. Pairs of make and makePsia
 * helpers do the two-way conversion for ROIs, LOIs, rules, users, groups, schedules and access
 * rights.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.PSIA;
using TelviTec.WebServiceProxy;


namespace TelviTec.FusionView.UILogic
{
	#region PSIA Proxy

	/// <summary>
	/// The only state an instance holds across calls is the base-URL map and the session string.
	/// Each public method builds a path under the device's base URL and waits for one or a few HTTP
	/// exchanges before it returns.
	/// </summary>
	public class PsiaProxy
	{
		/// <summary>
		/// Bit 16, which is packed into a notification server's dataTypes mask to carry the FTP
		/// createSubdirectories option. getAllNotificationServers sets it and fillFtpServer strips
		/// it back out, so the UI sees one integer for both.
		/// </summary>
		public const int CREATE_FTP_DIRECTORY_FLAG = 0x00010000;

		/// <summary>
		/// Points at the most recently constructed proxy, because the constructor overwrites it.
		/// Code that uses it depends on at least one instance having been built.
		/// </summary>
		public static PsiaProxy Me;


		#region Manual Outputs


		/// <summary>
		/// The manual alarm outputs that are wired to one channel, as built by
		/// GetCameraManualOutputs. IsSameAs lets a caller tell whether a fresh read changed the
		/// list.
		/// </summary>
		public class ManualOutputs
		{
			/// <summary>
			/// Holds entries in the order the device lists its output ports. GetCameraManualOutputs
			/// always assigns an array here, which is empty when nothing matches or a read fails.
			/// </summary>
			public ManualOutput[] Manual;
			/// <summary>
			/// GetCameraManualOutputs does not set this field and IsSameAs does not compare it, so
			/// it is free for the caller to track a selection.
			/// </summary>
			public int CurrentIndex;

			/// <summary>
			/// One output port, given by its device port ID and its display name taken from the
			/// port's extension record.
			/// </summary>
			public class ManualOutput
			{
				public string ID;
				public string Name;

				public ManualOutput(string id, string name)
				{
					ID = id;
					Name = name;
				}
			}

			/// <summary>
			/// Compares the two lists entry by entry on both ID and Name, so the same outputs in a
			/// different order count as different. CurrentIndex is ignored.
			/// </summary>
			public bool IsSameAs(ManualOutputs other)
			{
				if (other == null)
				{
					return false;
				}

				// A length mismatch ends the comparison before the index loop, which keeps
				// other.Manual[i] within range.
				if (Manual.Length != other.Manual.Length)
				{
					return false;
				}

				for (int i = 0; i < Manual.Length; ++i)
				{
					if ((Manual[i].ID != other.Manual[i].ID) || (Manual[i].Name != other.Manual[i].Name))
					{
						return false;
					}
				}

				return true;
			}
		}

		#endregion
		#region ACCESSRIGHTS enum

		/*
		 * Access rights to perform various operations on the Device
		 */
		public static class PsiaAccessRights
		{	
			/**
			 * Enabled 
			 */
			public static long ENABLED = 0x00000001;
			/**
			 * Read access on being an Administrator
			 */
			public static long ADMIN_READ = 0x00000002;
			/**
			 * Write access on being an Administrator
			 */
			public static long ADMIN_WRITE = 0x00000004;
			/**
			 * Delete access on being an Administrator
			 */
			public static long ADMIN_DELETE = 0x00000008;
			/**
			 * Read access on Rules
			 */
			public static long RULES_READ = 0x00000010;
			/**
			 * Write access on Rules
			 */
			public static long RULES_WRITE = 0x00000020;
			/**
			 * Delete access on Rules
			 */
			public static long RULES_DELETE = 0x00000040;
			/**
			 * Access permission on Search page
			 */
			public static long SEARCH = 0x00000080;
			/**
			 * Access permission on viewing historic video
			 */
			public static long VIEW_HISTORIC_VIDEO = 0x00000100;
			/**
			 * Access permission on acknowledging an alarm
			 */
			public static long ACKNOWLEDGE_ALARM = 0x00000200;
			/**
			 * Access permission on marking an alarm as false alarm
			 */
			public static long MARK_FALSE_ALARM = 0x00000400;
			/**
			 * Read access on Camera Configuration
			 */
			public static long CAMERA_CONFIGURATION_READ = 0x00000800;
			/**
			 * Write access on Camera Configuration
			 */
			public static long CAMERA_CONFIGURATION_WRITE = 0x00001000;
			/**
			 * Read access on User settings
			 */
			public static long SETTINGS_READ = 0x00002000;
			/**
			 * Write access on User settings
			 */
			public static long SETTINGS_WRITE = 0x00004000;
			/**
			 * Listen to audio
			 */
			public static long LISTEN_AUDIO = 0x00008000;
			/**
			 * Talk audio
			 */
			public static long TALK_AUDIO = 0x00010000;
			/**
			 * Record audio
			 */
			public static long RECORD_AUDIO = 0x00020000;
			/**
			 * Receive notification messages
			 */
			public static long NOTIFICATIONS = 0x00040000;
			/**
			 * Allow access to Web UI
			 */
			public static long WEBUI = 0x00080000;
			/**
			 * Allow batch alarm acknowledgement
			 */
			public static long BATCH_ACKNOWLEDGE_ALARM = 0x00100000;
			/**
			 * Allow exporting of clips
			 */
			public static long EXPORT_VIDEO = 0x00200000;
			/**
			 * Allow user to cache cameras locally.
			 */
			public static long CACHE_VIDEO = 0x00400000;
			/**
			 * Allow the teach camera flow
			 */
			public static long TEACH = 0x00800000;
			/**
			 * Allow 'force login'
			 */
			public static long FORCE_LOGIN = 0x01000000;
			/**
			 * allow camera controls such as save PTZ presets, initiate talk-back, SD card searching etc.
			 */
			public static long CAMERA_CONTROLS = 0x80000000;
		}
		#endregion

		/// <summary>
		/// _liteServer is the constructor's argument. The other fields hold session and routing
		/// state for all calls on this instance.
		/// </summary>
		private Logger   _log = Logger.GetInstance();
		private FusionService _liteServer;
		private string _liteSessionId;
		/// <summary>
		/// Shared by every caller and guarded by lock in getBaseUri and setBaseUri. Writers use the
		/// camera ID's short string as the key, and readers look up an ID's containerId. An entry
		/// is found only when those two strings are equal.
		/// </summary>
		private Dictionary<string, string> _baseuri = new Dictionary<string, string>();  // key is cameraId, value is baseuri


		/// <summary>
		/// Also publishes this instance through the static Me, replacing any earlier instance
		/// there.
		/// </summary>
		public PsiaProxy(FusionService liteServer)
		{
			Me = this;
			_liteServer = liteServer;
		}

		/// <summary>
		/// Plain storage. Nothing in this class reads the value, so whatever sets it decides what
		/// it means.
		/// </summary>
		public string LiteSessionId
		{
			get { return _liteSessionId; }
			set { _liteSessionId = value; }
		}


		/// <summary>
		/// Read and populate the explicitly requested camera only (not its subcameras, ROIs, etc.)
		/// </summary>

		public ServerCamera GetVideoServer(ServerCamera camera, bool gettingRois = true)
		{
			// A null camera skips all network traffic and returns null.
			if (camera != null)
			{
				bool https = camera.enableHttps;
				string proto = (https ? "https://" : "http://");
				// The base URL is scheme, address and web port, with no trailing slash. read and
				// send add the slash before each relative PSIA path.
				string baseuri = proto + camera.cameraConnection.address + ":" + camera.cameraConnection.webPort;

				// Recording the URL first lets every later per-ID call reach this device even when
				// some of the reads below fail.
				setBaseUri(camera.id, baseuri);

				RawVideoServer answer = new RawVideoServer();
				// The raw server starts as a copy of the stored camera. The device reads below
				// then overwrite channels, URLs, the slot and the disk state on top of it.
				answer.UpdateFrom(camera);

				if (answer.initState != (byte)CamState.INITIALIZED)
				{
					_log.WriteVerbose("GetVideoServer: {0} initState: {1} - stack: {2}", answer.id.ToStringShort(), answer.initState, Util.GetCallStack(5));
				}

				// Fixed at four. Channel arrays below are sized 4, and the build loop stops at
				// whichever is smaller, this count or the number of virtual channels the device
				// reports.
				answer.NumChannels = 4;
				ViqRoi[] psiaRois = null;
				ViqLoi[] psiaLois = null;

				// Each read here uses quiet mode, so a failed GET gives null instead of throwing.
				// Every result is checked or replaced with a default before use.
				CyvitixVirtualCameraList psiaChannelInfo = read(baseuri, "PSIA/VIQ/System/VirtualCamera/channels", typeof(CyvitixVirtualCameraList)) as CyvitixVirtualCameraList;
				CyvitixVirtualCamera[] psiaChannels = null;
				StreamingChannel[] psiaStreamingChannels = null;
				AudioChannel[] psiaAudios = null;
				bool[] ipInputs = new bool[4];
				// Also fills ipInputs, marking which of the first four inputs are IP inputs. The
				// sizes stay 0 by 0 for inputs without an IP stream URL.
				Size[] resolutions = getResolutions(baseuri, ipInputs);

				ViqRoiList      psiaRoiList = read(baseuri, "PSIA/VIQ/Detection/rois", typeof(ViqRoiList)) as ViqRoiList;
				ViqLoiList      psiaLoiList = read(baseuri, "PSIA/VIQ/Detection/lois", typeof(ViqLoiList)) as ViqLoiList;

				// An empty array rather than null lets makeChannel filter per channel without a
				// null check when the device has no ROIs or LOIs.
				psiaRois = (psiaRoiList == null) ? new ViqRoi[0] : psiaRoiList.ViqRoi;
				psiaLois = (psiaLoiList == null) ? new ViqLoi[0] : psiaLoiList.ViqLoi;

				if (psiaChannelInfo != null)
				{
					psiaChannels = psiaChannelInfo.CyvitixVirtualCamera;
				}
				else
				{
					// presumably the camera has not yet been configured through the web UI
					psiaChannels = new CyvitixVirtualCamera[4] { new CyvitixVirtualCamera(), new CyvitixVirtualCamera(), new CyvitixVirtualCamera(), new CyvitixVirtualCamera() };
					// Builds four placeholder virtual channels with IDs "0" to "3". Each one takes
					// its name and enabled state from a camera already known locally for the same
					// channel, or falls back to Camera-N enabled, where N is the index plus one.
					for (int i = 0; i < psiaChannels.Length; ++i)
					{
						CyvitixVirtualCamera p = psiaChannels[i];
						p.id = "" + i;

						// Cloning keeps the stored camera's ID untouched while the channel part is
						// changed for the lookup.
						ServerViqID id = camera.id.Clone();
						id.channelId = p.id;
						UICamera real = DataManager.GetInstance().FindCamera(id);
						if (real != null)
						{
							p.channelName = real.Name;
							p.enabled = real.IsEnabled;
						}
						else
						{
							p.channelName = "Camera-" + (i+1);
							p.enabled = true;
						}
					}
				}

				StreamingChannelList psiaStreamingChannelList = read(baseuri, "PSIA/Streaming/channels", typeof(StreamingChannelList)) as StreamingChannelList;
				psiaStreamingChannels = (psiaStreamingChannelList == null) ? new StreamingChannel[0] : psiaStreamingChannelList.StreamingChannel;

				// Audio is read with credentials. A failed read leaves psiaAudios null, and
				// setAudioCapabilities then returns the channel's capabilities unchanged.
				AudioChannelList audioChannelList = read(baseuri, "PSIA/System/Audio/channels", typeof(AudioChannelList), useCredentials: true) as AudioChannelList;
				if (audioChannelList != null)
				{
					psiaAudios = audioChannelList.AudioChannel;
				}

				// Without the PTZ capability bit no PTZ request is made, and every channel is
				// built as non-PTZ.
				bool[] viqPTZs = new bool[4] { false, false, false, false };
				if ((answer.capabilities & SvsCapabilities.PTZ) != 0)
				{
					viqPTZs = getPtzChannels(baseuri);
				}

				// this is only needed when the VIQ camera first starts up
				DeviceInfo info = read(baseuri, "PSIA/System/deviceInfo", typeof(DeviceInfo), false, 60, false, false) as DeviceInfo;

				// only 1, 2, or 4 channels supported
				for (int i = 0, num = psiaChannels.Length; i < num && i < answer.NumChannels; ++i)
				{
					// Picks the widest streaming profile whose input is this channel. Its
					// pre-record duration feeds hiqPreFrame in makeChannel.
					StreamingChannelVideo video = findGoodVideoForChannel(i, psiaStreamingChannels);

					string channelName = psiaChannels[i].channelName;
					bool isEnabled = psiaChannels[i].enabled;
					// viqPTZs and resolutions are both four long, which is why indexing them by i
					// is bounded by the loop's limit of answer.NumChannels.
					answer.Channels[i] = makeChannel(camera, i, channelName, psiaRois, psiaLois, video, viqPTZs[i], isEnabled, resolutions);
					answer.Channels[i].IsIpInput = ipInputs[i];
					// Audio bits are worked out per virtual channel after makeChannel, so they
					// override whatever audio bits were copied from the prototype camera.
					answer.Channels[i].capabilities = setAudioCapabilities(psiaChannels[i], psiaAudios, answer.Channels[i].capabilities);
					_log.WriteDebugCamera("setAudioCapability: camera: {0}, capabilities: {1}", answer.Channels[i].id.ToStringShort(), answer.Channels[i].capabilities);
				}

				// The server-level stream URLs always use channel 0.
				answer.lowResURL = makeStreamURL(answer, "lowQ", 0);
				answer.hiResURL = makeStreamURL(answer, "hiQ", 0);

				// Colons are removed so that, for example, "AA:BB:CC" becomes "AABBCC". A missing
				// chassis ID becomes empty, which skips the foundation handling below.
				answer.chassisId = (answer.chassisId == null) ? "" : answer.chassisId.Replace(":", "");
				if (!string.IsNullOrWhiteSpace(answer.chassisId))
				{
					// The slot ID is copied only when the device info read succeeded and the
					// device marked the slot as specified. Otherwise SlotId keeps the value copied
					// from the camera.
					if ((info != null) && (info.Extensions != null) && (info.Extensions.CyvitixDeviceInfo != null) && info.Extensions.CyvitixDeviceInfo.slotIdSpecified)
					{
						answer.SlotId = info.Extensions.CyvitixDeviceInfo.slotId;
					}

					ServerViqID foundationId = ServerViqID.CreateFromShortCameraIdString(answer.chassisId);
					// The disk state is always pushed to the data manager. Only the FAILED and
					// DEGRADED states go on to read the storage volume, which finds out which
					// drive is at fault.
					DataManager.GetInstance().SetFoundationDiskState(foundationId, answer.hardDriveState);
					if (answer.hardDriveState == ServerCameraHardDriveState.FAILED || answer.hardDriveState == ServerCameraHardDriveState.DEGRADED)
					{
						_log.WriteInfo("GetVideoServer: Foundation: {0}, hardDriveState: {1}, baseuri: {2}", foundationId.ToStringShort(), answer.hardDriveState, baseuri);
						ObtainFoundationDiskState(foundationId, answer.hardDriveState, baseuri);
					}
				}

				return answer;
			}

			return null;
		}

		public RawVideoServer GetVideoServerWithNoSois(ServerCamera camera)
		{
			// This isn't used because GetVideoServer doesn't do anything differently based on this flag, but if we want to
			// save http requests in the future, this is how we do it.
			bool gettingRois = false;
			return (GetVideoServer(camera, gettingRois) as RawVideoServer);
		}

		/// <summary>
		/// Reads storage volume 0 to find the failing drive, then stores the given disk state and
		/// the drive number. If the storage read fails, it logs and returns without updating
		/// either.
		/// </summary>
		public void ObtainFoundationDiskState(ServerViqID foundationId, int hdState, string baseuri)
		{
			CyvitixVideoStorage storage = read(baseuri, "PSIA/VIQ/System/Storage/volumes/0", typeof(CyvitixVideoStorage)) as CyvitixVideoStorage;
			if (storage == null)
			{
				_log.WriteError("ObtainFoundationDiskState: Foundation: {0} - failed to read storage", foundationId);
				return;
			}

			// 0 means no failing slot is reported. A negative device slot maps to the
			// general-failure code, and a slot of 2 is stored as 3.
			int failedSlotNumber = 0;
			if (storage.failedSlotIdSpecified)
			{
				failedSlotNumber = storage.failedSlotId;
				if (failedSlotNumber < 0)
				{
					failedSlotNumber = StateLogItem.DRIVE_GENERAL_FAILURE;
				}
				else
				{
					failedSlotNumber++; // failedSlotIdSpecified is zero-based, so we need 1-based for human consumption
				}
			}

			// The log shows the device's raw zero-based slot, while the data manager receives the
			// converted value.
			_log.WriteInfo("ObtainFoundationDiskState: Foundation: {0}, Disk State: {1}, Failed Drive: {2}, baseuri: {3}", foundationId.ToStringShort(), hdState, (storage.failedSlotIdSpecified ? storage.failedSlotId : 0), baseuri);
			DataManager.GetInstance().SetFoundationDiskState(foundationId, hdState);
			DataManager.GetInstance().SetFoundationDiskInTrouble(foundationId, failedSlotNumber);
		}


		/// <summary>
		/// Queries each channel to find out the resolution
		/// </summary>
		/// <param name="baseuri"></param>
		/// <param name="ipInputs">Set true for each channel whose input is an IP input</param>
		/// <returns></returns>
		private Size[] getResolutions(string baseuri, bool[] ipInputs)
		{
			// Four entries, one per possible channel, all starting at 0 by 0. makeChannel indexes
			// this array by channel number.
			Size[] answer = new Size[4] { new Size(0, 0), new Size(0, 0), new Size(0, 0), new Size(0, 0) };
			
			VideoInputChannelList channels = read(baseuri, "PSIA/System/Video/inputs/channels", typeof(VideoInputChannelList)) as VideoInputChannelList;
			if ((channels != null) && channels.VideoInputChannel != null)
			{
				// Only the first four input channels are examined, and the array index is taken as
				// the channel number.
				for (int channelNo = 0; channelNo < 4 && channelNo < channels.VideoInputChannel.Length; ++channelNo)
				{
					VideoInputChannel info = channels.VideoInputChannel[channelNo];
					if ((info != null) && (info.Extensions != null) && (info.Extensions.CyvitixVideoInputChannel != null)
						&& (info.Extensions.CyvitixVideoInputChannel.ip != null))
					{
						CyvitixIpVideoInputChannel ip = info.Extensions.CyvitixVideoInputChannel.ip;
						// An input counts as IP even when it has no URL yet. In that case its
						// resolution stays 0 by 0.
						ipInputs[channelNo] = true;
						if (!string.IsNullOrWhiteSpace(ip.url))
						{
							// Width and height become doubles because Size holds doubles.
							// makeChannel truncates them back to int.
							answer[channelNo] = new Size((double)ip.width, (double)ip.height);
						}
					}
				}
			}

			return answer;
		}

		/// <summary>
		/// Logs the channel names as one line such as "0: Front,1: Back,", with a trailing comma. A
		/// null array logs an empty list.
		/// </summary>
		private void logSubcameraNames(CyvitixVirtualCamera[] channels)
		{
			string names = "";
			if (channels != null)
			{
				for (int i = 0; i < channels.Length; ++i)
				{
					names = names + i + ": " + channels[i].channelName + ",";
				}
			}
			_log.WriteSysDebug("Subcameras: " + names);
		}

		/// <summary>
		/// Refreshes only the audio bits of each subcamera of a video server. It builds the base
		/// URL from the UI camera itself, so it does not depend on the URL map.
		/// </summary>
		public void UpdateSubcamerasAudioCapability(UICamera videoServer)
		{
			if ((videoServer != null) && videoServer.IsVideoServer)
			{
				string proto = (videoServer.IsHTTPS ? "https://" : "http://");
				string baseuri = proto + videoServer.IPAddress + ":" + videoServer.WebPort;

				// If the audio list cannot be read, nothing is changed and the virtual channel
				// list is not requested.
				AudioChannelList audioChannelList = read(baseuri, "PSIA/System/Audio/channels", typeof(AudioChannelList), useCredentials: true) as AudioChannelList;
				if (audioChannelList != null)
				{
					AudioChannel[] psiaAudios = audioChannelList.AudioChannel;
					CyvitixVirtualCameraList psiaChannelInfo = read(baseuri, "PSIA/VIQ/System/VirtualCamera/channels", typeof(CyvitixVirtualCameraList)) as CyvitixVirtualCameraList;
					CyvitixVirtualCamera[] psiaChannels = (psiaChannelInfo == null) ? new CyvitixVirtualCamera[0] : psiaChannelInfo.CyvitixVirtualCamera;

					// Virtual channels and subcameras are paired by position, and the loop stops
					// at the shorter of the two lists.
					for (int i = 0, num = psiaChannels.Length; i < num && i < videoServer.SubCameras.Count; ++i)
					{
						videoServer.SubCameras[i].Capabilities = setAudioCapabilities(psiaChannels[i], psiaAudios, videoServer.SubCameras[i].Capabilities);
						_log.WriteDebugCamera("UpdateSubcamerasAudioCapability: camera: {0}, capabilities: {1}", videoServer.SubCameras[i].ID.ToStringShort(), videoServer.SubCameras[i].Capabilities);
					}
				}
			}
		}

		/// <summary>
		///  set the audio capabilities from audio configuration to camera capabilities
		/// </summary>
		private int setAudioCapabilities(CyvitixVirtualCamera virtualCamera, AudioChannel[] audios, int capabilities)
		{
			// Missing channel or audio data keeps the existing capabilities rather than clearing
			// the audio bits.
			if ((virtualCamera == null) || (audios == null))
			{
				return capabilities;
			}
			
			bool audioInAvailable = false;
			bool audioOutAvailable = false;
			// Only the first two audio channels the device lists are checked against this virtual
			// camera's input and output ID lists.
			for (int j = 0; j < 2 && j < audios.Length; ++j)
			{
				if ((virtualCamera.audioInputChannelIDs != null) && (virtualCamera.audioInputChannelIDs.id != null) 
					&& virtualCamera.audioInputChannelIDs.id.Length > 0)
				{
					for (int i = 0; i < virtualCamera.audioInputChannelIDs.id.Length; ++i)
					{
						string channelId = virtualCamera.audioInputChannelIDs.id[i];
						if (audios[j].id == channelId)
						{
							// An input is available if any matching audio channel has its
							// microphone enabled. The OR keeps a true found earlier.
							audioInAvailable |= audios[j].microphoneEnabled;
						}
					}
				}
				
				if ((virtualCamera.audioOutputChannelIDs != null) && (virtualCamera.audioOutputChannelIDs.id != null) 
						&& virtualCamera.audioOutputChannelIDs.id.Length > 0)
				{
					for (int i = 0; i < virtualCamera.audioOutputChannelIDs.id.Length; ++i)
					{
						string channelId = virtualCamera.audioOutputChannelIDs.id[i];
						if (audios[j].id == channelId)
						{
							audioOutAvailable |= audios[j].speakerEnabled;
						}
					}
				}
			}

			// Both audio bits are explicitly set or cleared, and all other capability bits pass
			// through unchanged. For example, an input match with the microphone on and no output
			// match sets AUDIO_IN and clears AUDIO_OUT.
			if (audioInAvailable)
			{
				capabilities |= SvsCapabilities.AUDIO_IN;
			}
			else
			{
				capabilities &= ~SvsCapabilities.AUDIO_IN;
			}
			
			if (audioOutAvailable)
			{
				capabilities |= SvsCapabilities.AUDIO_OUT;
			}
			else
			{
				capabilities &= ~SvsCapabilities.AUDIO_OUT;
			}

			return capabilities;
		}

		/// <summary>
		/// Returns four flags, one per channel index, marking which channels have an enabled PTZ
		/// entry. If the read fails, all four are false.
		/// </summary>
		private bool[] getPtzChannels(string baseuri)
		{
			bool[] answer = new bool[4] { false, false, false, false };
			PTZChannelList list = read(baseuri, "PSIA/PTZ/channels", typeof(PTZChannelList)) as PTZChannelList;
			if ((list != null) && list.PTZChannel != null)
			{
				for (int i = 0; i < 4 && i < list.PTZChannel.Length; ++i)
				{
					if (list.PTZChannel[i].enabled)
					{
						// The PTZ channel's ID, not its position in the list, picks the flag to
						// set. IDs that parse outside 0 to 3 are ignored.
						int index = Util.ParseIntNeutral(list.PTZChannel[i].id);
						if ((0 <= index) && (index < 4))		// bug 36060 (sanity)
						{
							answer[index] = true;
						}
					}
				}
			}
			return answer;
		}

		/// <summary>
		/// Needs a base URL recorded earlier by GetVideoServer. Otherwise the request goes to a
		/// relative path.
		/// </summary>
		public bool[] GetPtzChannels(ServerViqID videoServerId)
		{
			string baseuri = getBaseUri(videoServerId);
			bool[] answer = getPtzChannels(baseuri);
			return answer;
		}

		/// <summary>
		/// Sends a hex command string to serial port 0 of the server. It does nothing for an ID
		/// without a channel.
		/// </summary>
		public void ExecuteSerialCommand(ServerViqID cameraId, string command)
		{
			_log.WriteInfo("ExecuteSerialCommand: camera: {0}, command: {1}", cameraId.ToStringShort(), command);
			string channelNum = cameraId.channelId;
			if (string.IsNullOrEmpty(channelNum))
			{
				return;
			}

			string baseUri = getBaseUri(cameraId);
			SerialCommand info = new SerialCommand();
			// The chain number is the channel number plus one, so channel "0" becomes chain "1".
			info.chainNo = (Util.ParseIntNeutral(channelNum) + 1) + "";
			info.command = Util.GetBytesFromHexString(command);
			ResponseStatus response = send("PUT", baseUri, "PSIA/System/Serial/ports/0/command", info);
			processResponse(response);
		}

		/// <summary>
		/// Does a read, modify and write of the channel's virtual camera record, so only the name
		/// changes and the device's other settings are sent back as read. If the read fails, no
		/// request is made.
		/// </summary>
		public void RenameChannel(UICamera camera, string newName)
		{
			if (!camera.IsChannel)
			{
				return;
			}
			
			string baseuri = getBaseUri(camera.ID);
			CyvitixVirtualCamera answer = (read(baseuri, "PSIA/VIQ/System/VirtualCamera/channels/" + camera.ID.channelId, typeof(CyvitixVirtualCamera)) as CyvitixVirtualCamera);
			if (answer != null)
			{
				answer.channelName = newName;
				ResponseStatus response = send("PUT", baseuri, "PSIA/VIQ/System/VirtualCamera/channels/" + camera.ID.channelId, answer);
				processResponse(response);
			}
		}

		/// <summary>
		/// Renames the server through its device info record. The local UI camera is renamed only
		/// after processResponse accepts the device's reply, because processResponse throws on
		/// failure.
		/// </summary>
		public void RenameVideoServer(UICamera camera, string newName)
		{
			if (!camera.IsVideoServer)
			{
				return;
			}

			string baseuri = getBaseUri(camera.ID);
			// The same non-quiet, uncredentialed read as in GetVideoServer, so a failed read
			// throws here instead of skipping the rename.
			DeviceInfo info = (read(baseuri, "PSIA/System/deviceInfo", typeof(DeviceInfo), false, 60, false, false) as DeviceInfo);
			if (info != null)
			{
				info.deviceName = newName;
				ResponseStatus response = send("PUT", baseuri, "PSIA/System/deviceInfo", info);
				processResponse(response);
				camera.Name = newName; 
			}
		}


		/// <summary>
		/// Reads one LOI by the object part of its ID. makeLoi rebuilds the returned ID from the
		/// device's channel and ID, and the assert checks that it matches the requested ID.
		/// </summary>
		public ServerLoi getLoi(string sessionId, ServerViqID loiId)
		{
			if (loiId == null)
			{
				return null;
			}
			string baseuri = getBaseUri(loiId);
			ViqLoi psiaLoi = read(baseuri, "PSIA/VIQ/Detection/lois/" + loiId.objectId, typeof(ViqLoi)) as ViqLoi;
			if (psiaLoi == null)
			{
				return null;
			}
			ServerLoi answer = makeLoi(psiaLoi, loiId);
			Logger.Assert(answer == null || answer.id == loiId, "getLoi: different return ID");
			return answer;
		}

		public ServerViqID addLoi(string sessionId, ServerViqID cameraId, ServerLoiData data)
		{
			// A null LOI ID makes makePsiaLoi take the channel from cameraId and leave the record
			// ID unset for the device to assign.
			ViqLoi viqLoi = makePsiaLoi(data, null, cameraId);
			string baseuri = getBaseUri(cameraId);
			ResponseStatus response = add(baseuri, "PSIA/VIQ/Detection/lois", viqLoi);
			// processResponse throws on a null or failed response, so response.id is read only
			// after a successful POST.
			processResponse(response);
			// The new LOI's ID is the camera ID with the device-assigned object ID.
			return makeViqID(response.id, cameraId);
		}

		public ServerViqID updateLoi(string sessionId, ServerViqID loiId, ServerLoiData data)
		{
			if (loiId == null)
			{
				return null;
			}

			// With a LOI ID, both the record ID and the channel come from that ID. The camera ID
			// argument is not needed.
			ViqLoi viqLoi = makePsiaLoi(data, loiId);
			string baseuri = getBaseUri(loiId);
			ResponseStatus response = update(baseuri, "PSIA/VIQ/Detection/lois/" + loiId.objectId, viqLoi);
			processResponse(response);
			ServerViqID answer = makeViqID(response.id, loiId);
			Logger.Assert(answer == loiId, "updateLoi: different return ID");
			return answer;
		}

		public void deleteLoi(string sessionId, ServerViqID loiId)
		{
			if (loiId == null)
			{
				return;
			}

			string baseuri = getBaseUri(loiId);
			ResponseStatus response = delete(baseuri, "PSIA/VIQ/Detection/lois/" + loiId.objectId, "");
			processResponse(response);
		}

		/// <summary>
		/// Reads one ROI. An object ID that parses as negative is refused with a failure log,
		/// because that form names a camera's full view rather than a stored region.
		/// </summary>
		public ServerRoi getRoi(string sessionId, ServerViqID roiId)
		{
			if (roiId == null)
			{
				return null;
			}

			if (Util.ParseIntNeutral(roiId.objectId) < 0)
			{
				Logger.Fail("getRoi: trying to get full view ROI");
				return null;
			}

			string baseuri = getBaseUri(roiId);
			ViqRoi psiaRoi = read(baseuri, "PSIA/VIQ/Detection/rois/" + roiId.objectId, typeof(ViqRoi)) as ViqRoi;
			if (psiaRoi == null)
			{
				return null;
			}
			ServerRoi answer = makeRoi(psiaRoi, roiId);
			Logger.Assert(answer == null || answer.id == roiId, "getRoi: different return ID");
			return answer;
		}

		/// <summary>
		/// Same flow as addLoi: build the device record, POST it, check the status, then return the
		/// camera ID with the new object ID.
		/// </summary>
		public ServerViqID addRoi(string sessionId, ServerViqID cameraId, ServerRoiData data)
		{
			ViqRoi viqRoi = makePsiaRoi(data, null, cameraId);

			string baseuri = getBaseUri(cameraId);
			ResponseStatus response = add(baseuri, "PSIA/VIQ/Detection/rois", viqRoi);
			processResponse(response);
			return makeViqID(response.id, cameraId);
		}

		public ServerViqID updateRoi(string sessionId, ServerViqID roiId, ServerRoiData data)
		{
			if (roiId == null)
			{
				return null;
			}

			// The full-view guard is repeated here so that no PUT is sent for a negative object
			// ID.
			if (Util.ParseIntNeutral(roiId.objectId) < 0)
			{
				Logger.Fail("updateRoi: trying to update full view ROI");
				return null;
			}

			ViqRoi viqRoi = makePsiaRoi(data, roiId);

			string baseuri = getBaseUri(roiId);
			ResponseStatus response = update(baseuri, "PSIA/VIQ/Detection/rois/" + roiId.objectId, viqRoi);
			processResponse(response);
			ServerViqID answer = makeViqID(response.id, roiId);
			Logger.Assert(answer == roiId, "updateRoi: different return ID");
			return answer;
		}

		public void deleteRoi(string sessionId, ServerViqID roiId)
		{
			if (roiId == null)
			{
				return;
			}

			string baseuri = getBaseUri(roiId);
			ResponseStatus response = delete(baseuri, "PSIA/VIQ/Detection/rois/" + roiId.objectId, "");
			processResponse(response);
		}

		/// <summary>
		/// Returns null when the rule list cannot be read. Otherwise the array has one slot per
		/// device rule, and a slot is null when makeRule could not resolve that rule's sensor.
		/// </summary>
		public RawRule[] getCameraRules(string sessionId, ServerViqID cameraId)
		{
			string baseuri = getBaseUri(cameraId);
			ViqRuleList psiaRuleList = read(baseuri, "PSIA/VIQ/Detection/rules", typeof(ViqRuleList)) as ViqRuleList;
			if ((psiaRuleList == null) || (psiaRuleList.ViqRule == null))
			{
				return null;
			}

			// ROI and LOI IDs are gathered from local subcameras so that makeSoiID can find which
			// channel each sensor region belongs to.
			List<ServerViqID> allRoiIds = getAllRelatedRoiIds(cameraId);
			List<ServerViqID> allLoiIds = getAllRelatedLoiIds(cameraId);
			RawRule[] answer = new RawRule[psiaRuleList.ViqRule.Length];
			for (int i = 0; i < answer.Length; ++i)
			{
				answer[i] = makeRule(psiaRuleList.ViqRule[i], cameraId, allRoiIds, allLoiIds);
			}

			return answer;
		}

		public RawRule getRule(string sessionId, ServerViqID ruleId)
		{
			string baseuri = getBaseUri(ruleId);
			// The object ID goes into the path in its parsed integer form.
			ViqRule psiaRule = read(baseuri, "PSIA/VIQ/Detection/rules/" + Util.ParseIntNeutral(ruleId.objectId), typeof(ViqRule)) as ViqRule;
			if (psiaRule == null)
			{
				return null;
			}
			List<ServerViqID> allRoiIds = getAllRelatedRoiIds(ruleId);
			List<ServerViqID> allLoiIds = getAllRelatedLoiIds(ruleId);
			RawRule answer = makeRule(psiaRule, ruleId, allRoiIds, allLoiIds);
			return answer;
		}

		public ServerViqID addRule(string sessionId, ServerViqID cameraId, RawRule rule)
		{
			// makePsiaRule returns null only for a null rule, and in that case no request is sent.
			ViqRule psiaRule = makePsiaRule(rule, null, cameraId);
			if (psiaRule == null)
			{
				return null;
			}

			string baseuri = getBaseUri(cameraId);
			ResponseStatus response = add(baseuri, "PSIA/VIQ/Detection/rules", psiaRule);
			processResponse(response);
			return makeViqID(response.id, cameraId);
		}

		public ServerViqID updateRule(string sessionId, ServerViqID ruleId, RawRule rawRule)
		{
			if (ruleId == null)
			{
				return null;
			}

			// The camera ID is the rule ID with the object part cleared. makePsiaRuleSensors takes
			// the sensor's virtual camera from its channel.
			ServerViqID cameraId = ruleId.Clone();
			cameraId.objectId = null;
			ViqRule psiaRule = makePsiaRule(rawRule, ruleId, cameraId);

			string baseuri = getBaseUri(ruleId);
			ResponseStatus response = update(baseuri, "PSIA/VIQ/Detection/rules/" + ruleId.objectId, psiaRule);
			processResponse(response);
			ServerViqID answer = makeViqID(response.id, ruleId);
			Logger.Assert(answer == ruleId, "updateRule: different return ID");
			return answer;
		}

		public void deleteRule(string sessionId, ServerViqID ruleId)
		{
			if (ruleId == null)
			{
				return;
			}

			string baseuri = getBaseUri(ruleId);
			ResponseStatus response = delete(baseuri, "PSIA/VIQ/Detection/rules/" + ruleId.objectId, "");
			processResponse(response);
		}

		/// <summary>
		/// Acknowledges one incident with a PUT to that incident's object ID.
		/// makePsiaAcknowledgement encodes the text.
		/// </summary>
		public void acknowledgeIncident(string sessionId, ServerViqID incidentId, string text, bool isFalseAlarm)
		{
			ViqAcknowledgement viqAck = makePsiaAcknowledgement(incidentId, text, isFalseAlarm);
			string baseuri = getBaseUri(incidentId);
			ResponseStatus response = update(baseuri, "PSIA/VIQ/Event/acknowledge/" + incidentId.objectId, viqAck);

			processResponse(response);
		}

		/// <summary>
		/// A null or empty array sends nothing. Otherwise every acknowledgement goes in one PUT to
		/// the device of the first incident, so all incidents are expected to share that device.
		/// </summary>
		public void acknowledgeIncidents(string sessionId, ServerViqID[] incidentIds, string text, bool isFalseAlarm)
		{
			if ((incidentIds == null) || (incidentIds.Length == 0))
			{
				return;
			}

			ViqAcknowledgementList viqAckList = new ViqAcknowledgementList();
			viqAckList.ViqAcknowledgement = new ViqAcknowledgement[incidentIds.Length];
			for (int i = 0; i < incidentIds.Length; ++i)
			{
				viqAckList.ViqAcknowledgement[i] = makePsiaAcknowledgement(incidentIds[i], text, isFalseAlarm);
			}
			string baseuri = getBaseUri(incidentIds[0]);
			ResponseStatus response = update(baseuri, "PSIA/VIQ/Event/acknowledge", viqAckList);
			processResponse(response);
		}

		/// <summary>
		/// An empty base URL returns null without a request. A failed read logs an error and also
		/// returns null. Otherwise there is one entry per device user.
		/// </summary>
		public ServerUser[] getAllCameraUsers(string sessionId, ServerViqID cameraId)
		{
			ServerUser[] answer = null;

			string baseuri = getBaseUri(cameraId);
			if (baseuri != "")
			{
				UserList psiaUserList = read(baseuri, "PSIA/Security/AAA/users", typeof(UserList)) as UserList;

				if (psiaUserList == null)
				{
					_log.WriteError("getAllCameraUsers: camera: {0} - psiaUserList is null.", cameraId.ToStringShort());
					return null;
				}

				User[] psiaUsers = psiaUserList.User;
				answer = new ServerUser[psiaUsers.Length];
				for (int i = 0; i < psiaUsers.Length; ++i)
				{
					User psiaUser = psiaUsers[i];
					ServerUser user = makeUser(psiaUser, cameraId);
					answer[i] = user;
				}
			}

			return answer;
		}

		/// <summary>
		/// Reads the user the proxy is logged in as on this device. Unlike makeUser, it always
		/// marks the password as not clear text and takes cameraId unchanged as the camera ID.
		/// </summary>
		public ServerUser getCurrentCameraUser(string sessionId, ServerViqID cameraId)
		{
			ServerUser answer = null;

			string baseuri = getBaseUri(cameraId);
			if (baseuri != "")
			{
				User psiaUser = read(baseuri, "PSIA/VIQ/Security/AAA/current/user", typeof(User)) as User;

				if (psiaUser == null)
				{
					_log.WriteError("getCurrentCameraUser: camera: {0} - current user is null.", cameraId.ToStringShort());
					return null;
				}

				answer = new ServerUser();
				answer.cameraId = cameraId;
				answer.id = makeViqID(psiaUser.id, cameraId);
				answer.groupId = makeViqID(psiaUser.Extensions.ViqUser.groupId ?? "", cameraId);
				answer.data = new ServerUserData();
				answer.data.clearTextPassword = false;
				answer.data.name = psiaUser.userName;
				answer.data.fullName = psiaUser.Extensions.ViqUser.fullName;
				answer.data.password = psiaUser.password;
			}

			return answer;
		}

		/// <summary>
		/// Returns 0 when no base URL is known or the read fails, which means no rights at all.
		/// Otherwise the device rights are converted, and convertRightsFromPsiaToView adds the
		/// rights that are always granted.
		/// </summary>
		public long getCurrentCameraUserRights(string sessionId, ServerViqID cameraId)
		{
			long answer = 0;
			
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "")
			{
				User psiaUser = read(baseuri, "PSIA/VIQ/Security/AAA/current/user", typeof(User)) as User;
				if (psiaUser != null)
				{
					answer = convertRightsFromPsiaToView(cameraId, psiaUser.Extensions.ViqUser.accessRights);
				}
				else
				{
					_log.WriteError("getCurrentCameraUserRights for {0} failed", cameraId.ToStringShort());
				}
			}

			return answer;
		}

		/// <summary>
		/// Reads one user by object ID. makeUser bases its IDs on the given user ID, and the assert
		/// checks that the returned ID equals the request.
		/// </summary>
		public ServerUser getUser(string sessionId, ServerViqID userId)
		{
			if (userId == null)
			{
				return null;
			}

			string baseuri = getBaseUri(userId);
			User psiaUser = read(baseuri, "PSIA/Security/AAA/users/" + userId.objectId, typeof(User)) as User;
			if (psiaUser == null)
			{
				return null;
			}
			ServerUser answer = makeUser(psiaUser, userId);
			Logger.Assert(answer == null || answer.id == userId, "getUser: different return ID");
			return answer;
		}

		public ServerViqID addUser(string sessionId, ServerViqID groupId, ServerUserData userData)
		{
			// The group ID goes into the user record and also picks the device through getBaseUri.
			User psiaUser = makePsiaUser(userData, groupId, null);
			string baseuri = getBaseUri(groupId);
			ResponseStatus response = add(baseuri, "PSIA/Security/AAA/users/", psiaUser);
			processResponse(response);
			return makeViqID(response.id, groupId);
		}

		/// <summary>
		/// Unlike the other update methods, this one has a null check after processResponse. It
		/// cannot be reached in practice, because processResponse throws on null.
		/// </summary>
		public ServerViqID updateUser(string sessionId, ServerViqID userId, ServerUserData userData, ServerViqID rawGroupId)
		{
			if (userId == null)
			{
				return null;
			}

			User psiaUser = makePsiaUser(userData, rawGroupId, userId);
			string baseuri = getBaseUri(userId);
			ResponseStatus response = update(baseuri, "PSIA/Security/AAA/users/" + userId.objectId, psiaUser);
			processResponse(response);
			if (response == null)
			{
				return null;
			}
			ServerViqID answer = makeViqID(response.id, userId);
			Logger.Assert(answer == userId, "updateUser: different return ID");
			return answer;
		}

		/// <summary>
		/// Writes through the current-user endpoint, not the path of the user's own ID. userId only
		/// supplies the base URL and the ID returned to the caller.
		/// </summary>
		public ServerViqID updateCurrentUser(string sessionId, ServerViqID userId, ServerUserData userData, ServerViqID rawGroupId)
		{
			if (userId == null)
			{
				return null;
			}

			User psiaUser = makePsiaUser(userData, rawGroupId, userId);
			string baseuri = getBaseUri(userId);
			ResponseStatus response = update(baseuri, "PSIA/VIQ/Security/AAA/current/user", psiaUser);
			processResponse(response);

			if (response == null)
			{
				return null;
			}
			ServerViqID answer = makeViqID(response.id, userId);
			Logger.Assert(answer == userId, "updateCurrentUser: different return ID");
			return answer;
		}

		public void deleteUser(string sessionId, ServerViqID userId)
		{
			if (userId == null)
			{
				return;
			}
			string baseuri = getBaseUri(userId);
			ResponseStatus response = delete(baseuri, "PSIA/Security/AAA/users/" + userId.objectId, "");
			processResponse(response);
		}

		/// <summary>
		/// Checks the old password against the device's current user before writing new data
		/// through updateCurrentUser. A failed read and a wrong password each throw with their own
		/// message key.
		/// </summary>
		public ServerViqID changeUserPassword(string sessionId, ServerViqID userId, ServerViqID groupId, ServerUserData userData, string oldPassword)
		{
			// verify old password first
			string baseuri = getBaseUri(userId);
			User user = read(baseuri, "PSIA/VIQ/Security/AAA/current/user", typeof(User)) as User;
			if (user == null)
			{
				throw new CyvitixException("ErrGetCurrentUser", makeViqID(null, userId));
			}

			string password = oldPassword;
			// When the device stores a hash, the old password is hashed with the new data's user
			// name before the compare, so that name has to match the stored account.
			if (!user.Extensions.ViqUser.isPasswordText)
			{
				password = MiscUtils.ComputeMD5Password(userData.name, oldPassword);
			}

			if (password != user.password)
			{
				throw new CyvitixException("ErrOldPasswordIncorrect");
			}

			return updateCurrentUser(sessionId, userId, userData, groupId);
		}

		/// <summary>
		/// Returns null when no base URL is known or the read fails. Otherwise there is one group
		/// per device entry, with rights already converted.
		/// </summary>
		public ServerUserGroup[] getCameraUserGroups(string sessionId, ServerViqID cameraId)
		{
			ServerUserGroup[] answer = null;

			string baseuri = getBaseUri(cameraId);
			if (baseuri != "")
			{
				ViqUserGroupList psiaGroupList = read(baseuri, "PSIA/VIQ/Security/AAA/groups", typeof(ViqUserGroupList)) as ViqUserGroupList;
				if (psiaGroupList != null)
				{
					ViqUserGroup[] psiaGroups = psiaGroupList.ViqUserGroup;
					answer = new ServerUserGroup[psiaGroups.Length];
					for (int i = 0; i < psiaGroups.Length; ++i)
					{
						ViqUserGroup psiaGroup = psiaGroups[i];
						ServerUserGroup group = makeUserGroup(psiaGroup, cameraId);
						answer[i] = group;
					}
				}
			}

			return answer;
		}

		/// <summary>
		/// Reads one group by object ID and converts it. The assert checks the rebuilt ID against
		/// the request.
		/// </summary>
		public ServerUserGroup getUserGroup(string sessionId, ServerViqID groupId)
		{
			if (groupId == null)
			{
				return null;
			}

			string baseuri = getBaseUri(groupId);
			ViqUserGroup psiaGroup = read(baseuri, "PSIA/VIQ/Security/AAA/groups/" + groupId.objectId, typeof(ViqUserGroup)) as ViqUserGroup;
			if (psiaGroup == null)
			{
				return null;
			}
			ServerUserGroup answer = makeUserGroup(psiaGroup, groupId);
			Logger.Assert(answer == null || answer.id == groupId, "getUserGroup: different return ID");
			return answer;
		}

		/// <summary>
		/// Sends the group with rights converted to device bits. It returns null only when no reply
		/// could be parsed, and processResponse is not called here.
		/// </summary>
		public ServerViqID updateUserGroup(string sessionId, ServerViqID groupId, ServerUserGroupData groupData)
		{
			if (groupId == null)
			{
				return null;
			}

			ViqUserGroup psiaGroup = makePsiaUserGroup(groupData, groupId);

			string baseuri = getBaseUri(groupId);
			ResponseStatus response = update(baseuri, "PSIA/VIQ/Security/AAA/groups/" + groupId.objectId, psiaGroup);
			if (response == null)
			{
				return null;
			}
			ServerViqID answer = makeViqID(response.id, groupId);
			Logger.Assert(answer == groupId, "updateUserGroup: different return ID");
			return answer;
		}

		/// <summary>
		/// Returns null on no base URL or a failed read. Otherwise it maps each device schedule,
		/// and a schedule's ID is the camera ID with the device's object ID.
		/// </summary>
		public ServerSchedule[] getAllSchedules(string sessionId, ServerViqID cameraId)
		{
			ServerSchedule[] answer = null;

			string baseuri = getBaseUri(cameraId);
			if (baseuri != "")
			{
				ViqScheduleList psiaScheduleList = read(baseuri, "PSIA/VIQ/System/schedules", typeof(ViqScheduleList)) as ViqScheduleList;
				if (psiaScheduleList == null)
				{
					return null;
				}

				answer = new ServerSchedule[psiaScheduleList.ViqSchedule.Length];
				for (int i = 0; i < answer.Length; ++i)
				{
					ServerSchedule sched = makeSchedule(psiaScheduleList.ViqSchedule[i], cameraId);
					answer[i] = sched;
				}
			}

			return answer;
		}

		/// <summary>
		/// Posts the converted schedule and returns the camera ID with the device-assigned object
		/// ID. No status check is made here.
		/// </summary>
		public ServerViqID addSchedule(string sessionId, ServerViqID cameraId, ServerSchedule rawSchedule)
		{
			ViqSchedule psiaSchedule = makePsiaSchedule(rawSchedule);
			string baseuri = getBaseUri(cameraId);
			ResponseStatus response = add(baseuri, "PSIA/VIQ/System/schedules", psiaSchedule);
			return makeViqID(response.id, cameraId);
		}

		/// <summary>
		/// The base URL, the path and the returned ID all come from rawSchedule.id. scheduleId is
		/// used only for the null check.
		/// </summary>
		public ServerViqID updateSchedule(string sessionId, ServerViqID scheduleId, ServerSchedule rawSchedule)
		{
			if (scheduleId == null)
			{
				return null;
			}

			ViqSchedule psiaSchedule = makePsiaSchedule(rawSchedule);
			string baseuri = getBaseUri(rawSchedule.id);
			ResponseStatus response = update(baseuri, "PSIA/VIQ/System/schedules/" + rawSchedule.id.objectId, psiaSchedule);
			if (response == null)
			{
				return null;
			}
			ServerViqID answer = makeViqID(response.id, rawSchedule.id);
			Logger.Assert(answer == rawSchedule.id, "updateSchedule: different return ID");
			return answer;
		}

		/// <summary>
		/// Sends the DELETE without reading or checking the reply.
		/// </summary>
		public void deleteSchedule(string sessionId, ServerViqID scheduleId)
		{
			if (scheduleId == null)
			{
				return;
			}
			string baseuri = getBaseUri(scheduleId);
			delete(baseuri, "PSIA/VIQ/System/schedules/" + scheduleId.objectId, "");
		}

		#region Notification Servers
		/// <summary>
		/// Collects FTP and then HTTP notification targets into one list, rebuilding a URL string
		/// for each from the separate host, port and path fields the device stores. Missing lists
		/// or failed reads just add nothing.
		/// </summary>
		public ServerNotificationServerConfiguration[] getAllNotificationServers(string sessionId, ServerViqID cameraId)
		{
			List<ServerNotificationServerConfiguration> answer = new List<ServerNotificationServerConfiguration>();

			string baseuri = getBaseUri(cameraId);
			if (baseuri != "")
			{
				FTPNotificationList ftpServers = read(baseuri, "PSIA/Custom/Event/notification/ftp", typeof(FTPNotificationList)) as FTPNotificationList;
				if (ftpServers != null && ftpServers.FTPNotification != null)
				{
					foreach (FTPNotification ftpServer in ftpServers.FTPNotification)
					{
						ServerNotificationServerConfiguration server = new ServerNotificationServerConfiguration();
						server.id = cameraId.Clone();
						server.id.objectId = ftpServer.id;
						server.cameraId = cameraId;
						server.data = new ServerNotificationServerConfigurationData();
						server.data.passiveMode = ftpServer.passiveModeEnabled;
						// The host part is the host name or the IP address, depending on the
						// addressing format the device reports.
						string uri = "ftp://" + (ftpServer.addressingFormatType == AddressingFormat.hostname ? ftpServer.hostName : ftpServer.ipAddress);
						// A port is added only when it is specified and positive. The path follows
						// with a slash added if it does not start with one, which undoes
						// breakUri's split.
						if (ftpServer.portNoSpecified && ftpServer.portNo > 0)
						{
							uri += ":" + ftpServer.portNo;
						}
						if (! string.IsNullOrEmpty(ftpServer.uploadPath))
						{
							if (ftpServer.uploadPath[0] != '/')
							{
								uri += "/";
							}
							uri += ftpServer.uploadPath;
						}
						server.data.url = uri;
						server.data.username = ftpServer.userName;
						server.data.password = ftpServer.password;
						if (ftpServer.Extensions != null && ftpServer.Extensions.ViqFTPNotification != null)
						{
							server.data.name = ftpServer.Extensions.ViqFTPNotification.name;
							server.data.dataTypes = ftpServer.Extensions.ViqFTPNotification.dataTypes;
							server.data.enabled = ftpServer.Extensions.ViqFTPNotification.enabled;
							if (ftpServer.Extensions.ViqFTPNotification.createSubdirectories)
							{
								// Folds the FTP subdirectory option into the data type mask. For
								// example, dataTypes 0x3 with subdirectories on becomes 0x10003.
								server.data.dataTypes |= CREATE_FTP_DIRECTORY_FLAG;
							}
						}
						answer.Add(server);
					}
				}
				HttpHostNotificationList httpServers = read(baseuri, "PSIA/Custom/Event/notification/httpHost", typeof(HttpHostNotificationList)) as HttpHostNotificationList;
				if (httpServers != null && httpServers.HttpHostNotification != null)
				{
					foreach (HttpHostNotification httpServer in httpServers.HttpHostNotification)
					{
						ServerNotificationServerConfiguration server = new ServerNotificationServerConfiguration();
						server.id = cameraId.Clone();
						server.id.objectId = httpServer.id;
						server.cameraId = cameraId;
						server.data = new ServerNotificationServerConfigurationData();
						// For HTTP targets the scheme comes from the stored protocol type rather
						// than from a fixed prefix.
						string uri = (httpServer.protocolType == TelviTec.PSIA.Protocol.HTTPS ? "https://" : "http://");
						uri += (httpServer.addressingFormatType == AddressingFormat.hostname ? httpServer.hostName : httpServer.ipAddress);
						if (httpServer.portNoSpecified && httpServer.portNo > 0)
						{
							uri += ":" + httpServer.portNo;
						}
						if (!string.IsNullOrEmpty(httpServer.url))
						{
							if (httpServer.url[0] != '/')
							{
								uri += "/";
							}
							uri += httpServer.url;
						}
						server.data.url = uri;
						server.data.username = httpServer.userName;
						server.data.password = httpServer.password;
						if (httpServer.Extensions != null && httpServer.Extensions.ViqHttpHostNotification != null)
						{
							server.data.name = httpServer.Extensions.ViqHttpHostNotification.name;
							server.data.dataTypes = httpServer.Extensions.ViqHttpHostNotification.dataTypes;
							server.data.enabled = httpServer.Extensions.ViqHttpHostNotification.enabled;
							if (httpServer.Extensions.ViqHttpHostNotification.healthStatusIntervalSpecified)
							{
								server.data.healthStatusInterval = httpServer.Extensions.ViqHttpHostNotification.healthStatusInterval;
							}
							// reliableMessaging becomes true only when the device marks the field
							// as specified and its value is true. Otherwise it keeps the default
							// of a new data object.
							if (httpServer.Extensions.ViqHttpHostNotification.reliableSpecified && httpServer.Extensions.ViqHttpHostNotification.reliable)
							{
								server.data.reliableMessaging = true;
							}
						}
						answer.Add(server);
					}
				}
			}

			return answer.ToArray();
		}

		/// <summary>
		/// The URL's scheme picks the endpoint, without regard to case: ftp goes to the FTP list,
		/// and http or https to the HTTP host list. Null data or a null URL returns null without a
		/// request.
		/// </summary>
		public ServerViqID addNotificationServer(string sessionId, ServerViqID cameraId, ServerNotificationServerConfigurationData data)
		{
			ServerViqID answer = null;
			ResponseStatus response = null;
			if (data != null && data.url != null)
			{
				string baseuri = getBaseUri(cameraId);
				if (baseuri != "")
				{
					if (data.url.ToLower().StartsWith("ftp"))
					{
						FTPNotification ftpServer = new FTPNotification();
						fillFtpServer(data, ftpServer);
						response = send("POST", baseuri, "PSIA/Custom/Event/notification/ftp", ftpServer);
					}
					else if (data.url.ToLower().StartsWith("http"))
					{
						HttpHostNotification httpServer = new HttpHostNotification();
						fillHttpServer(data, httpServer);
						response = send("POST", baseuri, "PSIA/Custom/Event/notification/httpHost", httpServer);
					}
				}
				// processResponse runs outside the base-URL check, so an unknown base URL or an
				// unsupported scheme leaves response null and throws instead of returning.
				processResponse(response);
				answer = cameraId.Clone();
				answer.objectId = response.id;
			}

			return answer;
		}

		/// <summary>
		/// Sends the configuration to the device's test endpoint without storing it. The same
		/// scheme rules and error handling as addNotificationServer apply.
		/// </summary>
		public void testNotificationServer(string sessionId, ServerViqID cameraId, ServerNotificationServerConfigurationData data)
		{
			ResponseStatus response = null;
			if (data != null && data.url != null)
			{
				string baseuri = getBaseUri(cameraId);
				if (baseuri != "")
				{
					if (data.url.ToLower().StartsWith("ftp"))
					{
						FTPNotification ftpServer = new FTPNotification();
						fillFtpServer(data, ftpServer);
						response = send("PUT", baseuri, "PSIA/Custom/Event/notification/ftp/test", ftpServer);
					}
					else if (data.url.ToLower().StartsWith("http"))
					{
						HttpHostNotification httpServer = new HttpHostNotification();
						fillHttpServer(data, httpServer);
						response = send("PUT", baseuri, "PSIA/Custom/Event/notification/httpHost/test", httpServer);
					}
				}
				processResponse(response);
			}
		}

		/// <summary>
		/// Overwrites the target at its existing object ID, which is set both in the body and in
		/// the path. Returns the ID that was passed in once the device reports success.
		/// </summary>
		public ServerViqID updateNotificationServer(string sessionId, ServerViqID notifServerId, ServerNotificationServerConfigurationData data)
		{
			ResponseStatus response = null;
			if (data != null && data.url != null)
			{
				string id = notifServerId.objectId;
				string baseuri = getBaseUri(notifServerId);
				if (baseuri != "")
				{
					if (data.url.ToLower().StartsWith("ftp"))
					{
						FTPNotification ftpServer = new FTPNotification();
						fillFtpServer(data, ftpServer);
						ftpServer.id = id;
						response = send("PUT", baseuri, "PSIA/Custom/Event/notification/ftp/" + id, ftpServer);
					}
					else if (data.url.ToLower().StartsWith("http"))
					{
						HttpHostNotification httpServer = new HttpHostNotification();
						fillHttpServer(data, httpServer);
						httpServer.id = id;
						response = send("PUT", baseuri, "PSIA/Custom/Event/notification/httpHost/" + id, httpServer);
					}
				}
				processResponse(response);
				return notifServerId;
			}
			return null;
		}

		/// <summary>
		/// The stored URL only picks the list. Anything not starting with ftp is deleted from the
		/// HTTP host list. An unknown base URL sends nothing and raises no error.
		/// </summary>
		public void deleteNotificationServer(string sessionId, ServerViqID notifServerId, string uri)
		{
			ResponseStatus response = null;

			string id = notifServerId.objectId;
			string baseuri = getBaseUri(notifServerId);
			if (baseuri != "")
			{
				string type = (uri.ToLower().StartsWith("ftp") ? "ftp" : "httpHost");
				response = send("DELETE", baseuri, "PSIA/Custom/Event/notification/" + type + "/" + id, null);
				processResponse(response);
			}
		}
		#endregion
		#region Recipients
		/// <summary>
		/// Maps each device recipient. An address type equal to email becomes EMAIL, and every
		/// other type becomes MOBILE.
		/// </summary>
		public ServerRecipient[] getAllRecipients(string sessionId, ServerViqID cameraId)
		{
			List<ServerRecipient> answer = new List<ServerRecipient>();
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "")
			{
				ViqRecipientList recipients = read(baseuri, "PSIA/VIQ/Event/notification/recipients", typeof(ViqRecipientList)) as ViqRecipientList;
				if (recipients != null && recipients.ViqRecipient != null && recipients.ViqRecipient.Length > 0)
				{
					foreach (ViqRecipient psiaRecipient in recipients.ViqRecipient)
					{
						ServerRecipient recipient = new ServerRecipient();
						recipient.cameraId = cameraId;
						recipient.id = cameraId.Clone();
						recipient.id.objectId = psiaRecipient.id;
						recipient.data = new ServerRecipientData();
						recipient.data.addressType = ((int)psiaRecipient.addressType == (int)RecipientAddressType.email ? ServerAddressType.EMAIL : ServerAddressType.MOBILE);
						recipient.data.address = psiaRecipient.address;
						recipient.data.name = psiaRecipient.name;
						recipient.data.notificationMask = psiaRecipient.notificationMask;
						answer.Add(recipient);
					}
				}
			}

			return answer.ToArray();
		}

		/// <summary>
		/// Null data returns null without a request. An unknown base URL leaves the response null,
		/// so processResponse throws.
		/// </summary>
		public ServerViqID addRecipient(string sessionId, ServerViqID cameraId, ServerRecipientData data)
		{
			ServerViqID answer = null;
			ResponseStatus response = null;
			if (data != null)
			{
				string baseuri = getBaseUri(cameraId);
				if (baseuri != "")
				{
					ViqRecipient viqRecipient = new ViqRecipient();
					fillEmailRecipient(data, viqRecipient);
					response = send("POST", baseuri, "PSIA/VIQ/Event/notification/recipients", viqRecipient);
				}
				processResponse(response);
				answer = cameraId.Clone();
				answer.objectId = response.id;
			}

			return answer;
		}

		/// <summary>
		/// Sends the new data to the recipient's existing ID. It returns the given ID even when
		/// data is null and nothing was sent.
		/// </summary>
		public ServerViqID updateRecipient(string sessionId, ServerViqID recipientId, ServerRecipientData data)
		{
			ResponseStatus response = null;
			if (data != null)
			{
				string id = recipientId.objectId;
				string baseuri = getBaseUri(recipientId);
				if (baseuri != "")
				{
					ViqRecipient viqRecipient = new ViqRecipient();
					fillEmailRecipient(data, viqRecipient);
					response = send("PUT", baseuri, "PSIA/VIQ/Event/notification/recipients/" + id, viqRecipient);
				}
				processResponse(response);
			}

			return recipientId;
		}

		/// <summary>
		/// processResponse runs even when no request was made, so an unknown base URL throws here.
		/// </summary>
		public void deleteRecipient(string sessionId, ServerViqID recipientId)
		{
			ResponseStatus response = null;
			string id = recipientId.objectId;
			string baseuri = getBaseUri(recipientId);
			if (baseuri != "")
			{
				response = send("DELETE", baseuri, "PSIA/VIQ/Event/notification/recipients/" + id, null);
			}
			processResponse(response);
		}

		/// <summary>
		/// Posts the recipient to the mailing test endpoint, using the stored recipient's ID when
		/// there is one.
		/// </summary>
		public void sendTestMessage(string sessionId, ServerViqID cameraId, ServerRecipientData data, ServerViqID recipientId)
		{
			ResponseStatus response = null;
			if (data != null)
			{
				string id = "999999"; // this id is assigned by the camera for test recipients
				if (recipientId != null)
				{
					id = recipientId.objectId;
				}
				string baseuri = getBaseUri(cameraId);
				if (baseuri != "")
				{
					ViqRecipient viqRecipient = new ViqRecipient();
					fillEmailRecipient(data, viqRecipient);
					viqRecipient.id = id;
					response = send("PUT", baseuri, "PSIA/Custom/Event/notification/mailing/test", viqRecipient);
				}
				processResponse(response);
			}
		}

		/// <summary>
		/// Starts the test tone by triggering the speaker's audio channel. processResponse throws
		/// when no base URL is known. The timeout value is not sent.
		/// </summary>
		public void startAudioTestTone(string sessionId, ServerViqID cameraId, string speakerId, int timeout)
		{
			ResponseStatus response = null;

			string baseuri = getBaseUri(cameraId);
			if (baseuri != "")
			{
				response = send("PUT", baseuri, "PSIA/System/Audio/channels/" + speakerId + "/trigger", null);
			}
			processResponse(response);
		}

		/// <summary>
		/// Stops the tone through the same channel's reset action. The error handling matches
		/// startAudioTestTone.
		/// </summary>
		public void stopAudioTestTone(string sessionId, ServerViqID cameraId, string speakerId)
		{
			ResponseStatus response = null;

			string baseuri = getBaseUri(cameraId);
			if (baseuri != "")
			{
				response = send("PUT", baseuri, "PSIA/System/Audio/channels/" + speakerId + "/reset", null);
			}
			processResponse(response);
		}
		#endregion

		/// <summary>
		/// Focus is a continuous move: -100 drives toward near and +100 toward far until
		/// ptzStopFocus sends a record with default values. Calls without a base URL or channel are
		/// ignored.
		/// </summary>
		public void ptzFocus(string sessionId, ServerViqID cameraId, bool near)
		{
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "" && cameraId != null && (!string.IsNullOrEmpty(cameraId.channelId)))
			{
				FocusData focus = new FocusData();
				focus.focus = (near ? -100 : 100);
				ResponseStatus response = send("PUT", baseuri, "PSIA/System/Video/inputs/channels/" + cameraId.channelId + "/focus", focus);
				processResponse(response);
			}
		}

		public void ptzStopFocus(string sessionId, ServerViqID cameraId)
		{
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "" && cameraId != null && (!string.IsNullOrEmpty(cameraId.channelId)))
			{
				FocusData focus = new FocusData();
				ResponseStatus response = send("PUT", baseuri, "PSIA/System/Video/inputs/channels/" + cameraId.channelId + "/focus", focus);
				processResponse(response);
			}
		}

		/// <summary>
		/// The iris uses the same pattern as focus: +100 opens, -100 closes, and ptzStopIris sends
		/// a record with default values.
		/// </summary>
		public void ptzSetIrisOpen(string sessionId, ServerViqID cameraId, bool open)
		{
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "" && cameraId != null && (!string.IsNullOrEmpty(cameraId.channelId)))
			{
				IrisData iris = new IrisData();
				iris.iris = (open ? 100 : -100);
				ResponseStatus response = send("PUT", baseuri, "PSIA/System/Video/inputs/channels/" + cameraId.channelId + "/iris", iris);
				processResponse(response);
			}
		}

		public void ptzStopIris(string sessionId, ServerViqID cameraId)
		{
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "" && cameraId != null && (!string.IsNullOrEmpty(cameraId.channelId)))
			{
				IrisData iris = new IrisData();
				ResponseStatus response = send("PUT", baseuri, "PSIA/System/Video/inputs/channels/" + cameraId.channelId + "/iris", iris);
				processResponse(response);
			}
		}

		/// <summary>
		/// Speeds go to the continuous-move endpoint. Both Specified flags are set so the
		/// serializer writes pan and tilt even when a value is zero.
		/// </summary>
		public void ptzMove(string sessionId, ServerViqID cameraId, int horzSpeed, int vertSpeed)
		{
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "" && cameraId != null && (!string.IsNullOrEmpty(cameraId.channelId)))
			{
				PTZData pan = new PTZData();
				pan.pan = horzSpeed;
				pan.tilt = vertSpeed;
				pan.panSpecified = true;
				pan.tiltSpecified = true;
				ResponseStatus response = send("PUT", baseuri, "PSIA/PTZ/channels/" + cameraId.channelId + "/continuous", pan);
				processResponse(response);
			}
		}

		/// <summary>
		/// Only zoom is marked as specified, so pan and tilt are left out of this request. Wide is
		/// -100 and narrow is +100.
		/// </summary>
		public void ptzZoom(string sessionId, ServerViqID cameraId, bool wide)
		{
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "" && cameraId != null && (!string.IsNullOrEmpty(cameraId.channelId)))
			{
				PTZData zoom = new PTZData();
				zoom.zoom = (wide ? -100 : 100);
				zoom.zoomSpecified = true;
				ResponseStatus response = send("PUT", baseuri, "PSIA/PTZ/channels/" + cameraId.channelId + "/continuous", zoom);
				processResponse(response);
			}
		}

		/// <summary>
		/// Stops every axis by marking pan, tilt and zoom as specified while leaving their values
		/// at the defaults of a new record.
		/// </summary>
		public void ptzStop(string sessionId, ServerViqID cameraId)
		{
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "" && cameraId != null && (!string.IsNullOrEmpty(cameraId.channelId)))
			{
				PTZData zoom = new PTZData();
				zoom.panSpecified = true;
				zoom.tiltSpecified = true;
				zoom.zoomSpecified = true;
				ResponseStatus response = send("PUT", baseuri, "PSIA/PTZ/channels/" + cameraId.channelId + "/continuous", zoom);
				processResponse(response);
			}
		}

		/// <summary>
		/// Returns the channel's presets with names and numeric IDs, or an empty array when no base
		/// URL or channel is known or the read fails.
		/// </summary>
		public ServerPtzPreset[] ptzGetPresets(string sessionId, ServerViqID cameraId)
		{
			List<ServerPtzPreset> presets = new List<ServerPtzPreset>();

			string baseuri = getBaseUri(cameraId);
			string channelId = cameraId.channelId;
			if (baseuri != "" && (! string.IsNullOrEmpty(channelId)))
			{
				PTZPresetList viqPresets = read(baseuri, "PSIA/PTZ/channels/" + channelId + "/presets", typeof(PTZPresetList)) as PTZPresetList;
				if (viqPresets != null && viqPresets.PTZPreset != null)
				{
					for (int i = 0; i < viqPresets.PTZPreset.Length; ++i)
					{
						PTZPreset viqInfo = viqPresets.PTZPreset[i];
						ServerPtzPreset preset = new ServerPtzPreset();
						preset.name = viqInfo.presetName;
						preset.presetId = Util.ParseIntNeutral(viqInfo.id);
						presets.Add(preset);
					}
				}
			}

			return presets.ToArray();
		}

		/// <summary>
		/// Moves the channel to a stored preset by number. The device reply is checked like any
		/// other write.
		/// </summary>
		public void ptzGoToPreset(string sessionId, ServerViqID cameraId, int preset)
		{
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "" && cameraId != null && (!string.IsNullOrEmpty(cameraId.channelId)))
			{
				ResponseStatus response = send("PUT", baseuri, "PSIA/PTZ/channels/" + cameraId.channelId + "/presets/" + preset + "/goto", null);
				processResponse(response);
			}
		}

		/// <summary>
		/// Stores the current position under presetId, keeping the name the preset already had. If
		/// it had none, the name is the localized temporary name followed by the ID, so preset 5
		/// gets that text plus "5".
		/// </summary>
		public void ptzSetPreset(string sessionId, ServerViqID cameraId, int presetId)
		{
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "" && cameraId != null && (!string.IsNullOrEmpty(cameraId.channelId)))
			{
				PTZPreset viqInfo = read(baseuri, "PSIA/PTZ/channels/" + cameraId.channelId + "/presets/" + presetId, typeof(PTZPreset)) as PTZPreset;
				string name = "";
				if (viqInfo != null)
				{
					name = viqInfo.presetName;
					// An existing preset above 1 is deleted first so the POST can create it again.
					// Preset 1 is posted without a delete.
					if (presetId > 1)
					{
						// note: no response/error checking for DELETE since most likely cause is because preset doesn't exist which is ok
						send("DELETE", baseuri, "PSIA/PTZ/channels/" + cameraId.channelId + "/presets/" + viqInfo.id, null);
					}
				}
				viqInfo = new PTZPreset();
				viqInfo.id = "" + presetId;
				viqInfo.presetName = name;
				if (name == "")
				{
					viqInfo.presetName = UIText.Get("TemporaryPresetName") + presetId;
				}
				ResponseStatus response = send("POST", baseuri, "PSIA/PTZ/channels/" + cameraId.channelId + "/presets", viqInfo);
				processResponse(response);

				// preset 1 also sets the home position
				if (presetId == 1)
				{
					// After preset 1 is saved, the current position is also made the home
					// position, and that reply is checked too.
					response = send("PUT", baseuri, "PSIA/PTZ/channels/" + cameraId.channelId + "/homePosition", null);
					processResponse(response);
				}
			}
		}

		/// <summary>
		/// Renames a preset in place by PUT to its ID. The position stays as it is.
		/// </summary>
		public void ptzUpdatePreset(string sessionId, ServerViqID cameraId, ServerPtzPreset preset)
		{
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "" && cameraId != null && (!string.IsNullOrEmpty(cameraId.channelId)))
			{
				PTZPreset viqInfo = new PTZPreset();
				viqInfo.id = "" + preset.presetId;
				viqInfo.presetName = preset.name;
				ResponseStatus response = send("PUT", baseuri, "PSIA/PTZ/channels/" + cameraId.channelId + "/presets/" + viqInfo.id, viqInfo);
				processResponse(response);
			}
		}

		/// <summary>
		/// Deletes the preset by number and checks the reply, unlike the unchecked delete inside
		/// ptzSetPreset.
		/// </summary>
		public void ptzClearPreset(string sessionId, ServerViqID cameraId, int preset)
		{
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "" && cameraId != null && (!string.IsNullOrEmpty(cameraId.channelId)))
			{
				ResponseStatus response = send("DELETE", baseuri, "PSIA/PTZ/channels/" + cameraId.channelId + "/presets/" + preset, null);
				processResponse(response);
			}
		}


		#region Manual Alarm Output


		/// <summary>
		/// Lists output ports that are assigned to this channel and have a non-empty name. It needs
		/// both the device's IO port list and the channel's virtual camera record, and either read
		/// failing gives an empty list.
		/// </summary>
		public ManualOutputs GetCameraManualOutputs(ServerViqID cameraId)
		{
			ManualOutputs answer = new ManualOutputs();
			List<ManualOutputs.ManualOutput> manuals = new List<ManualOutputs.ManualOutput>();
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "" && cameraId != null && (!string.IsNullOrEmpty(cameraId.channelId)))
			{
				IOPortList ioports = read(baseuri, "PSIA/System/IO", typeof(IOPortList)) as IOPortList;
				CyvitixVirtualCamera cameraInfo = read(baseuri, "PSIA/VIQ/System/VirtualCamera/channels/" + cameraId.channelId, typeof(CyvitixVirtualCamera)) as CyvitixVirtualCamera;
				if (ioports != null && ioports.IOOutputPortList != null && ioports.IOOutputPortList.IOOutputPort != null && cameraInfo != null && cameraInfo.alarmOutputChannelIDs != null)
				{
					foreach (IOOutputPort port in ioports.IOOutputPortList.IOOutputPort)
					{
						if (port.Extensions != null && port.Extensions.CyvitixIOOutputPort != null && (! string.IsNullOrEmpty(port.Extensions.CyvitixIOOutputPort.name)))
						{
							if ((cameraInfo.alarmOutputChannelIDs != null) && (cameraInfo.alarmOutputChannelIDs.id != null))
							{
								// Each port is matched against every ID in the channel's alarm
								// output list. An ID listed twice adds the port twice.
								foreach (string id in cameraInfo.alarmOutputChannelIDs.id)
								{
									if ((!string.IsNullOrEmpty(id)) && (port.id == id))
									{
										manuals.Add(new ManualOutputs.ManualOutput(id, port.Extensions.CyvitixIOOutputPort.name));
									}
								}
							}
						}
					}
				}
			}
			answer.Manual = manuals.ToArray();
			return answer;
		}

		/// <summary>
		/// Triggers the named output port. An empty port ID or an unknown base URL sends nothing.
		/// </summary>
		public void ActivateManualAlarmOutput(ServerViqID cameraId, string ioid)
		{
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "" && cameraId != null && (!string.IsNullOrEmpty(ioid)))
			{
				ResponseStatus response = send("PUT", baseuri, "PSIA/System/IO/outputs/" + ioid + "/trigger", null);
				processResponse(response);
			}
		}

		/// <summary>
		/// Resets the named output port, with the same guards as ActivateManualAlarmOutput.
		/// </summary>
		public void DeactivateManualAlarmOutput(ServerViqID cameraId, string ioid)
		{
			string baseuri = getBaseUri(cameraId);
			if (baseuri != "" && cameraId != null && (! string.IsNullOrEmpty(ioid)))
			{
				ResponseStatus response = send("PUT", baseuri, "PSIA/System/IO/outputs/" + ioid + "/reset", null);
				processResponse(response);
			}
		}

		#endregion

		/// <summary>
		/// Sends an empty PUT body to the region's reset action. A string body goes through send
		/// unchanged, so no XML is written.
		/// </summary>
		public void resetOoi(string sessionId, ServerViqID ooiId)
		{
			string baseuri = getBaseUri(ooiId);
			string cmd = string.Format("PSIA/VIQ/Detection/rois/{0}/reset", ooiId.objectId);
			ResponseStatus response = update(baseuri, cmd, "");
			processResponse(response);
		}

		public void restoreFactoryCameraSettings(string sessionId, ServerViqID cameraId)
		{
			string baseuri = getBaseUri(cameraId);
			// Requests the basic factory reset mode, again with an empty body.
			ResponseStatus response = update(baseuri, "PSIA/System/factoryReset?Mode=basic", "");
			processResponse(response);
		}

		public void pauseAnalytics(string sessionId, ServerViqID cameraId, bool pause)
		{
			// from doc: Pause or unpause analytics. Incidents and inferences are discarded while the channel is paused. Each drawn ROI and LOI los the state of its filter 
			// machine for tracking purposes.
			string baseuri = getBaseUri(cameraId);
			string channelId = cameraId.channelId;
			string cmd = "PSIA/VIQ/Analytics/channels/" + channelId + "/" + (pause ? "pause" : "unpause");
			ResponseStatus response = update(baseuri, cmd, "");
			processResponse(response);
		}

		/// <summary>
		/// Asking read for the string type returns the cleaned XML text itself instead of a
		/// deserialized object. A failed read gives null.
		/// </summary>
		public string getAnalyticsFilter(string sessionId, ServerViqID cameraId)
		{
			string baseuri = getBaseUri(cameraId);
			string channelId = cameraId.channelId;
			string answer = read(baseuri, "PSIA/VIQ/Analytics/channels/" + channelId + "/filter", typeof(string)) as string;
			return answer;
		}

		public void setAnalyticsFilter(string sessionId, ServerViqID cameraId, string xml)
		{
			string baseuri = getBaseUri(cameraId);
			string channelId = cameraId.channelId;

			// The caller's XML string is sent as is, because send skips serialization for strings.
			ResponseStatus response = send("PUT", baseuri, "PSIA/VIQ/Analytics/channels/" + channelId + "/filter", xml);
			processResponse(response);
		}

		public void restoreFactoryAnalyticsFilter(string sessionId, ServerViqID cameraId)
		{
			string baseuri = getBaseUri(cameraId);
			string channelId = cameraId.channelId;

			ResponseStatus response = send("PUT", baseuri, "PSIA/VIQ/Analytics/channels/" + channelId + "/filter/factoryReset", null);
			processResponse(response);
		}

		public void resetCalibration(string sessionId, ServerViqID cameraId)
		{
			string baseuri = getBaseUri(cameraId);
			string channelId = cameraId.channelId;

			ResponseStatus response = send("PUT", baseuri, "PSIA/VIQ/Analytics/channels/" + channelId + "/calibration/reset", null);
			processResponse(response);
		}

		/// <summary>
		/// Returns full URLs for the channel's recorded files between the two times, made by
		/// putting the device's base URL in front of each returned ID. Returns null when the device
		/// lists no files or the read fails.
		/// </summary>
		public string[] getVideoFiles(string sessionId, ServerViqID cameraId, DateTime start, DateTime end, int videoType) // don't need videoType yet since only "continuous" is supported
		{
			string[] answer = null;

			string baseuri = getBaseUri(cameraId);
			string channelId = cameraId.channelId;

			string startTime = Util.DateTimeToISOString(start);
			string endTime = Util.DateTimeToISOString(end);

			// Both times are formatted as ISO strings and passed as query parameters on the
			// channel's file list.
			string query = "PSIA/VIQ/Video/files/" + channelId + "?startTime=" + startTime + "&endTime=" + endTime;
			IdList list = read(baseuri, query, typeof(IdList)) as IdList;
			if (list != null && list.id != null)
			{
				_log.WriteVerbose("getVideoFiles: got {0} results", list.id.Length);
				List<string> ids = new List<string>();
				for (int i = 0; i < list.id.Length; ++i)
				{
					_log.WriteVerbose("    {0}. {1}", i, list.id[i]);
					string id = baseuri + list.id[i];
					ids.Add(id);
				}
				answer = ids.ToArray();
			}

			return answer;
		}

		/// <summary>
		/// Public entry point for status XML received outside this class. Empty input is ignored,
		/// and anything else is parsed and checked by the same rules as this class's own writes.
		/// </summary>
		public void ProcessResponse(string answer)
		{
			if (!string.IsNullOrEmpty(answer))
			{
				ResponseStatus status = Util.DeserializeObjectFromXmlString(answer, typeof(ResponseStatus), false) as ResponseStatus;
				processResponse(status);
			}
		}

		// note: not called by incrementalSyncCameras() or psiaProxy functions because processResponse should only be used for write/modify operations
		private void processResponse(ResponseStatus response)
		{
			// A missing reply counts as failure, so every write that sends nothing or gets no XML
			// back throws.
			if (response == null)
			{
				_log.WriteError("{0} Failed: ResponseStatus is null", Util.GetCallingFunctionName());
				throw new CyvitixException("ErrPsiaOperationFailed");
			}

			string[] CODES = new string[] { "Device Busy", "Device Error", "Invalid Operation", "Invalid XML Format", "Invalid XML Content", "Reboot Required" };
			// Status codes 0 and 1 pass. Codes 2 to 6 pick a message from CODES by subtracting 2,
			// so 2 logs "Device Busy" and 6 logs "Invalid XML Content", and then they throw.
			// Anything above 6 only logs a warning.
			if (response.statusCode < 2)
			{
				return;
			}
			if (response.statusCode < 7)
			{
				_log.WriteError("{0} Failed: {1}", Util.GetCallingFunctionName(), CODES[response.statusCode - 2]);
				throw new CyvitixException("ErrPsiaOperationFailed");
			}
			
			_log.WriteWarning("!!! REBOOT REQUIRED after {0}", Util.GetCallingFunctionName());
		}

		/// <summary>
		/// Removes every tag that carries an xsi nil attribute, so elements the device marks as
		/// null are dropped before deserialization sees them.
		/// </summary>
		private string cleanXML(string xml)
		{
			if (xml != "")
			{
				string blank = "xsi:nil=\"true\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"";
				int start = 0;
				do
				{
					// Each pass searches from the previous match. The matched tag is removed from
					// the whole string, so the next search finds the next remaining marker.
					start = xml.IndexOf(blank, start);
					if (start > 0)
					{
						// The tag to remove runs from the last '<' before the marker to the first
						// '>' after that '<'. Replace then removes every identical copy of that
						// tag.
						int left = xml.Substring(0, start).LastIndexOf("<");
						int right = (xml.Substring(left).IndexOf(">")) + 1;
						string full = xml.Substring(left, right);
						xml = xml.Replace(full, "");
					}
				}
				while (start > 0);
			}

			return xml;
		}

        /// <summary>
        /// Performs a GET on the base URL plus a slash and the path, cleans the XML, logs it with
        /// passwords masked and deserializes it into the requested type. With quiet true a failure
        /// gives null. With quiet false it throws.
        /// </summary>
        private object read(string baseuri, string uri, Type typ, bool quiet = true, int timeoutInSeconds = 60, bool useCredentials = true, bool preAutenticate = true)
        {
            object answer = null;
            uri = baseuri + "/" + uri;
            string xml = UIHttp.GetXml(uri, timeoutInSeconds, quiet, useCredentials, preAutenticate);
            
            xml = cleanXML(xml);
            _log.WriteDebugPsia("GETXML: '{0}' result: {1}", uri, protectValue(xml));

            if (xml != "")
            {
                // A string type skips deserialization and returns the cleaned XML text.
                if(typ == typeof(String)) //If we want a decoded string, we have to treat it as such.
                {
                    answer = xml;
                }
                else
                {
                    answer = Util.DeserializeObjectFromXmlString(xml, typ, false);
                }
                
            }

            if (answer == null && !quiet)
            {
                throw new Exception("GETXML FAILED: '" + uri + "'");
            }

            return answer;
        }

		/// <summary>
		/// Sends a serialized parameter object with the GET method and deserializes the reply.
		/// Unlike read, it always throws when no object can be produced.
		/// </summary>
		private object readParameterized(string baseuri, string uri, Type typ, object parameter)
		{
			object answer = null;
			uri = baseuri + "/" + uri;
			string xml = Util.SerializeObjectToXmlString(parameter);
			string answerXml = UIHttp.PutXml(uri, xml, "GET", false);
			answerXml = cleanXML(answerXml);
			if (answerXml != "")
			{
				answer = Util.DeserializeObjectFromXmlString(answerXml, typ, false);
			}
			if (answer == null)
			{
				throw new Exception("GETXML FAILED: '" + uri + "'");
			}
			return answer;
		}

		/// <summary>
		/// The common write path. A string body is sent as is, and anything else is serialized to
		/// XML first. The reply is parsed as a ResponseStatus, and an empty reply gives null, which
		/// processResponse treats as failure.
		/// </summary>
		private ResponseStatus send(string method, string baseuri, string uri, object info)
		{
			ResponseStatus answer = null;

			string xml = info as string;
			if (xml == null)
			{
				xml = Util.SerializeObjectToXmlString(info);
			}

			string responseXml = UIHttp.PutXml(baseuri + "/" + uri, xml, method, false);
			if (!string.IsNullOrEmpty(responseXml))
			{
				answer = Util.DeserializeObjectFromXmlString(responseXml, typeof(ResponseStatus), false) as ResponseStatus;
			}
			return answer;
		}

		/// <summary>
		/// update, add and delete only fix the HTTP method as PUT, POST and DELETE.
		/// </summary>
		private ResponseStatus update(string baseuri, string uri, object info)
		{
			return send("PUT", baseuri, uri, info);
		}

		private ResponseStatus add(string baseuri, string uri, object info)
		{
			return send("POST", baseuri, uri, info);
		}

		private ResponseStatus delete(string baseuri, string uri, object info)
		{
			return send("DELETE", baseuri, uri, info);
		}
            
		/// <summary>
		/// Keeps the regions whose input ID equals the channel's number as a string, for example
		/// "2" for channel 2. The order of the device list is kept.
		/// </summary>
		private ViqRoi[] getRoisForChannel(ViqRoi[] psiaRois, string channelId)
		{
			List<ViqRoi> answer = new List<ViqRoi>();
			foreach (ViqRoi roi in psiaRois)
			{
				if (roi.videoInputID == channelId)
				{
					answer.Add(roi);
				}
			}
			return answer.ToArray();
		}

		private ViqLoi[] getLoisForChannel(ViqLoi[] psiaLois, string channelId)
		{
			List<ViqLoi> answer = new List<ViqLoi>();
			foreach (ViqLoi loi in psiaLois)
			{
				if (loi.videoInputID == channelId)
				{
					answer.Add(loi);
				}
			}
			return answer.ToArray();
		}

		/// <summary>
		/// Returns an empty string when the ID's container has no stored URL. Most public methods
		/// check for that and skip the request.
		/// </summary>
		private string getBaseUri(ServerViqID viqId)
		{
			string answer = "";
			string key = viqId.containerId;
			lock (_baseuri)
			{
				if (_baseuri.ContainsKey(key))
				{
					answer = _baseuri[key];
				}
			}
			return answer;
		}

		/// <summary>
		/// Overwrites any earlier URL for the same camera. The lock makes concurrent GetVideoServer
		/// calls and lookups consistent.
		/// </summary>
		private void setBaseUri(ServerViqID cameraId, string baseuri)
		{
			string key = cameraId.ToStringShort();
			lock (_baseuri)
			{
				_baseuri[key] = baseuri;
			}
		}

		/// <summary>
		/// Copies the base ID so the caller's ID is not changed, replaces the object part (null
		/// clears it), and replaces the channel only when a non-empty one is given.
		/// </summary>
		private ServerViqID makeViqID(string objectId, ServerViqID baseViqId, string channelId = "")
		{
			ServerViqID id = baseViqId.Clone();
			id.objectId = objectId;
			if (!string.IsNullOrEmpty(channelId))
			{
				id.channelId = channelId;
			}
			return id;
		}

		/// <summary>
		/// Missing IDs become "-1", the same value this class uses elsewhere for a whole-camera
		/// sensor.
		/// </summary>
		private string makePsiaID(ServerViqID id)
		{
			if (id == null || id.objectId == null)
			{
				return "-1";
			}
			return id.objectId;
		}

		/// <summary>
		/// Among profiles whose input ID is this channel's number, keeps the one with the greatest
		/// width. A later profile with equal width does not replace an earlier one. With widths 640
		/// then 1280, the 1280 profile wins.
		/// </summary>
		private StreamingChannelVideo findGoodVideoForChannel(int channelNum, StreamingChannel[] streamChannels)
		{
			StreamingChannelVideo answer = null;
			if (streamChannels != null)
			{
				for (int i = 0; i < streamChannels.Length; ++i)
				{
					if (streamChannels[i].Video.videoInputChannelID == "" + channelNum)
					{
						// just choose the highest quality one by testing for the highest resolution
						StreamingChannelVideo video = streamChannels[i].Video;
						if (answer == null || video.videoResolutionWidth > answer.videoResolutionWidth)
						{
							answer = streamChannels[i].Video;
						}
					}
				}
			}

			return answer;
		}

		/// <summary>
		/// Builds one channel from the server's stored camera, the channel's name and regions, its
		/// chosen stream profile and its flags. The resolutions array must have an entry at
		/// channelNum.
		/// </summary>
		private RawChannel makeChannel(ServerCamera prototypicalCamera, int channelNum, string channelName, ViqRoi[] allRois, ViqLoi[] allLois, StreamingChannelVideo video, bool isPTZ, bool isEnabled, Size[] resolutions)
		{
			RawChannel answer = new RawChannel();
			answer.UpdateFrom(prototypicalCamera);
			answer.id = prototypicalCamera.id.Clone();
			answer.id.channelId = "" + channelNum;
			// An empty name becomes the server name plus "-Channel-" and the one-based number. The
			// default names Channel-N and Camera-N get the server name in front, so channel 1
			// named Camera-2 on a server named Lobby becomes Lobby-Camera-2.
			if (channelName == "")
			{
				channelName = prototypicalCamera.data.name + "-Channel-" + (channelNum + 1);
			}
			else if ((channelName == "Channel-" + (channelNum + 1)) || (channelName == "Camera-" + (channelNum + 1)))
			{
				channelName = prototypicalCamera.data.name + "-" + channelName;
			}
			answer.data.name = channelName;
			answer.Channel = channelNum;
			answer.IsEnabled = isEnabled;
			answer.ResolutionWidth = (int)resolutions[channelNum].Width;
			answer.ResolutionHeight = (int)resolutions[channelNum].Height;

			if (allLois != null)
			{
				// Only regions on this channel are converted, and their IDs are based on the
				// channel's ID.
				ViqLoi[] psiaLois = getLoisForChannel(allLois, "" + channelNum);
				answer.lois = new ServerLoi[psiaLois.Length];
				for (int i = 0; i < psiaLois.Length; ++i)
				{
					if (psiaLois[i] != null)
					{
						answer.lois[i] = makeLoi(psiaLois[i], answer.id);
					}
					else
					{
						Logger.Fail("psiaLois[{0}] for {1} is null", i, answer.id.ToStringShort());
					}
				}
			}

			if (allRois != null)
			{
				ViqRoi[] psiaRois = getRoisForChannel(allRois, "" + channelNum);
				answer.rois = new ServerRoi[psiaRois.Length];
				for (int i = 0; i < psiaRois.Length; ++i)
				{
					if (psiaRois[i] != null)
					{
						answer.rois[i] = makeRoi(psiaRois[i], answer.id);
					}
					else
					{
						Logger.Fail("psiaRois[{0}] for {1} is null", i, answer.id.ToStringShort());
					}
				}
			}

			answer.lowResURL = makeStreamURL(answer, "lowQ", channelNum); // protocol://address:port/lowQ0.sdp
			answer.hiResURL = makeStreamURL(answer, "hiQ", channelNum);
			if (video != null)
			{
				// A pre-record duration of 5 seconds becomes 5000.
				answer.hiqPreFrame = video.Extensions.CyvitixVideo.preRecordDuration * 1000; // this comes as seconds, but milliseconds are expected
			}
			// The PTZ bit copied from the server is set or cleared per channel, so only channels
			// with an enabled PTZ entry keep it.
			if (isPTZ)
			{
				answer.capabilities |= SvsCapabilities.PTZ;
			}
			else
			{
				answer.capabilities &= ~SvsCapabilities.PTZ;
			}
			return answer;
		}

		/// <summary>
		/// The stream address is the camera address with the RTSP port, or the web port when
		/// connection option 2 is set, followed by the stream kind, the channel number and .sdp.
		/// </summary>
		private string makeStreamURL(ServerCamera camera, string whatKind, int channelNum)
		{
			string answer = "";
			int port = camera.cameraConnection.rtspPort;
			if (camera.cameraConnection.connectionOptions == 2) //HTTPS
			{
				port = camera.cameraConnection.webPort;
			}
			answer = "rtsp://" + camera.cameraConnection.address + ":" + port + "/" + whatKind + channelNum + ".sdp";
			return answer;
		}

		/// <summary>
		/// The LOI's camera ID gets its channel from the device record's input ID, and its own ID
		/// adds the device object ID, or an empty one when the device gave none.
		/// </summary>
		private ServerLoi makeLoi(ViqLoi psiaLoi, ServerViqID rawId)
		{
			if (psiaLoi == null)
			{
				return null;
			}

			// Create an object
			ServerLoi answer = new ServerLoi();
			answer.cameraId = makeViqID(null, rawId, psiaLoi.videoInputID);
			answer.data = new ServerLoiData();

			answer.data.name = psiaLoi.name;
			answer.id = makeViqID(psiaLoi.id ?? "", answer.cameraId);
			answer.data.directional = psiaLoi.directional;

			answer.data.begin = new ServerPoint();
			answer.data.end = new ServerPoint();
			answer.data.begin.x = psiaLoi.point1.x;
			answer.data.begin.y = psiaLoi.point1.y;
			answer.data.end.x = psiaLoi.point2.x;
			answer.data.end.y = psiaLoi.point2.y;

			return answer;
		}

		/// <summary>
		/// The channel comes from the LOI's own ID when there is one, otherwise from the camera ID,
		/// and is empty when neither is given. The directional flag is always marked as specified.
		/// </summary>
		private ViqLoi makePsiaLoi(ServerLoiData data, ServerViqID loiId, ServerViqID cameraId = null)
		{
			// Create an object
			ViqLoi answer = new ViqLoi();
			if (loiId != null)
			{
				answer.id = loiId.objectId;
			}
			answer.name = data.name;

			answer.directional = data.directional;
			answer.directionalSpecified = true;

			answer.point1 = new ViqPoint();
			answer.point2 = new ViqPoint();
			answer.point1.x = data.begin.x;
			answer.point1.y = data.begin.y;
			answer.point2.x = data.end.x;
			answer.point2.y = data.end.y;

			string channelId = "";
			if (loiId != null)
			{
				channelId = loiId.channelId;
			}
			else if (cameraId != null)
			{
				channelId = cameraId.channelId;
			}
			answer.videoInputID = channelId;

			return answer;
		}

		/// <summary>
		/// Same ID scheme as makeLoi. The dot tolerance is not read from the device and is fixed.
		/// Rods are converted only when the device sends some.
		/// </summary>
		private ServerRoi makeRoi(ViqRoi psiaRoi, ServerViqID rawId)
		{
			if (psiaRoi == null)
			{
				return null;
			}

			// Create an object
			ServerRoi answer = new ServerRoi();
			answer.cameraId = makeViqID(null, rawId, psiaRoi.videoInputID);
			answer.data = new ServerRoiData();

			answer.data.name = psiaRoi.name;

			answer.id = makeViqID(psiaRoi.id ?? "", answer.cameraId);

			answer.data.dotAngle = psiaRoi.dotAngle;
			answer.data.dotToleranceAngle = 22; // default
			answer.data.hasDot = psiaRoi.hasDot;

			answer.data.region = makeRegion(psiaRoi.region);

			if (psiaRoi.rods != null)
			{
				answer.data.rods = new ServerPolygon[psiaRoi.rods.Length];
				for (int i = 0; i < psiaRoi.rods.Length; ++i)
				{
					answer.data.rods[i] = makeRegion(psiaRoi.rods[i]);
				}
			}

			// A region type with no case here leaves the data's default type.
			switch (psiaRoi.type)
			{
			case RoiType.Basic:
				answer.data.type = RoiKindasType.BASIC;
				break;
			case RoiType.Entrance:
				answer.data.type = RoiKindasType.ENTRANCE;
				break;
			case RoiType.Exit:
				answer.data.type = RoiKindasType.EXIT;
				break;
			case RoiType.Ooi:
				answer.data.type = RoiKindasType.OOI;
				break;
			}

			return answer;
		}

		/// <summary>
		/// Copies each point's coordinates into a new polygon, keeping the point order.
		/// </summary>
		private ServerPolygon makeRegion(ViqRegion psiaRegion)
		{
			ServerPolygon answer = new ServerPolygon();
			answer.points = new ServerPoint[psiaRegion.points.Length];
			for (int i = 0; i < psiaRegion.points.Length; ++i)
			{
				answer.points[i] = new ServerPoint();
				answer.points[i].x = psiaRegion.points[i].x;
				answer.points[i].y = psiaRegion.points[i].y;
			}
			return answer;
		}

		/// <summary>
		/// Reverse of makeRoi. The dot angle is always marked as specified, and the channel rules
		/// match makePsiaLoi.
		/// </summary>
		private ViqRoi makePsiaRoi(ServerRoiData data, ServerViqID roiId, ServerViqID cameraId = null)
		{
			// Create an object
			ViqRoi info = new ViqRoi();
			info.name = data.name;
			if (roiId != null)
			{
				info.id = roiId.objectId;
			}

			info.dotAngle = data.dotAngle;
			info.dotAngleSpecified = true;
			info.hasDot = data.hasDot;

			switch (data.type)
			{
			case RoiKindasType.BASIC:
				info.type = RoiType.Basic;
				break;
			case RoiKindasType.ENTRANCE:
				info.type = RoiType.Entrance;
				break;
			case RoiKindasType.EXIT:
				info.type = RoiType.Exit;
				break;
			case RoiKindasType.OOI:
				info.type = RoiType.Ooi;
				break;
			}

			string channelId = "";
			if (roiId != null)
			{
				channelId = roiId.channelId;
			}
			else if (cameraId != null)
			{
				channelId = cameraId.channelId;
			}
			info.videoInputID = channelId;

			info.region = makePsiaRegion(data.region);

			if (data.rods != null)
			{
				info.rods = new ViqRegion[data.rods.Length];
				for (int i = 0; i < data.rods.Length; ++i)
				{
					info.rods[i] = makePsiaRegion(data.rods[i]);
				}
			}

			return info;
		}

		/// <summary>
		/// A polygon with no points leaves the device region's point array unset, so it is left out
		/// of the XML.
		/// </summary>
		private ViqRegion makePsiaRegion(ServerPolygon region)
		{
			ViqRegion answer = new ViqRegion();
			if (region.points != null)
			{
				answer.points = new ViqPoint[region.points.Length];
				for (int i = 0; i < region.points.Length; ++i)
				{
					answer.points[i] = new ViqPoint();
					answer.points[i].x = region.points[i].x;
					answer.points[i].y = region.points[i].y;
				}
			}
			return answer;
		}

		/// <summary>
		/// ORs one action bit per device flag. An unknown flag is logged and adds nothing.
		/// </summary>
		private int makeActionTypes(RuleActionFlags[] flags)
		{
			int answer = 0;
			if (flags != null)
			{
				for (int i = 0; i < flags.Length; ++i)
				{
					switch (flags[i])
					{
					case RuleActionFlags.ActivateAlarmOutput:
						answer |= EventAction.ACTIVATE_ALARM_OUTPUT;
						break;
					case RuleActionFlags.RecordClip:
						answer |= EventAction.RECORD_CLIP;
						break;
					case RuleActionFlags.RecordMaximumQuality:
						answer |= EventAction.RECORD_MAXIMUM_QUALITY;
						break;
					case RuleActionFlags.RecordMinimumQuality:
						answer |= EventAction.RECORD_MINIMUM_QUALITY;
						break;
					case RuleActionFlags.SendAlarms:
						answer |= EventAction.SEND_ALARMS;
						break;
					case RuleActionFlags.SendEmail:
						answer |= EventAction.SEND_EMAIL;
						break;
					case RuleActionFlags.StoreMetadata:
						answer |= EventAction.STORE_METADATA;
						break;
					default:
						_log.WriteError("PsiaProxy.makeActionTypes: Unknown RuleActionFlag: {0}", flags[i]);
						break;
					}
				}
			}
			return answer;
		}

		/// <summary>
		/// Walks each power of two up to MAX_ACTION and adds the device flag for each set bit. A
		/// mask with RECORD_CLIP and SEND_EMAIL gives those two flags in rising bit order.
		/// </summary>
		private RuleActionFlags[] makePsiaRuleActionFlags(int actionTypes)
		{
			List<RuleActionFlags> answer = new List<RuleActionFlags>();
			for (int bit = 1, oi = (int)RuleActionFlags.RecordMaximumQuality; bit <= EventAction.MAX_ACTION; bit *= 2)
			{
				if ((bit & actionTypes) != 0)
				{
					switch (bit & actionTypes)
					{
					case EventAction.ACTIVATE_ALARM_OUTPUT:
						oi = (int)RuleActionFlags.ActivateAlarmOutput;
						break;
					case EventAction.RECORD_CLIP:
						oi = (int)RuleActionFlags.RecordClip;
						break;
					case EventAction.RECORD_MAXIMUM_QUALITY:
						oi = (int)RuleActionFlags.RecordMaximumQuality;
						break;
					case EventAction.RECORD_MINIMUM_QUALITY:
						oi = (int)RuleActionFlags.RecordMinimumQuality;
						break;
					case EventAction.SEND_ALARMS:
						oi = (int)RuleActionFlags.SendAlarms;
						break;
					case EventAction.SEND_EMAIL:
						oi = (int)RuleActionFlags.SendEmail;
						break;
					case EventAction.STORE_METADATA:
						oi = (int)RuleActionFlags.StoreMetadata;
						break;
					default:
						_log.WriteError("PsiaProxy.makePsiaRuleActionFlags: Unknown ServerRuleActionTypeMask: {0}", (bit & actionTypes));
						break;
					}
					answer.Add((RuleActionFlags)oi);
				}
			}
			return answer.ToArray();
		}

		/// <summary>
		/// Converts a device rule. The rule's ID is based on its sensor's ID, so the rule carries
		/// the channel of the region it watches.
		/// </summary>
		private RawRule makeRule(ViqRule psiaRule, ServerViqID cameraId, List<ServerViqID> roiIds, List<ServerViqID> loiIds)
		{
			if (psiaRule == null)
			{
				return null;
			}

			RawRule answer = new RawRule();
			answer.Enabled = psiaRule.enabled;
			answer.Name = psiaRule.name;
			answer.Sensor = makeRuleSensor(psiaRule.sensors, cameraId, psiaRule.activity.type, roiIds, loiIds);
			if (answer.Sensor == null || answer.Sensor.SoiId == null)
			{
				// we don't want to return rules without a proper sensor assigned (e.g. delted sensor)
				// - this is a workaround for the issue where server fails to clean orphan rules that have no sensor
				return null;
			}

			answer.ID = makeViqID(psiaRule.id, answer.Sensor.SoiId);

			answer.GroupId = psiaRule.groupId;
			answer.ObjectTypes = psiaRule.objectType;
			answer.Sensitivity = psiaRule.sensitivityLevel;
			answer.Activity = makeRuleActivity(psiaRule.activity);
			answer.Schedule = makeRuleSchedule(psiaRule.schedule);
			answer.Message = psiaRule.message;
			answer.TimeoutSec = psiaRule.timeoutSec;
			answer.Actions = new RawActions();
			// Actions are read without a null check, so the device rule must always include its
			// actions element.
			answer.Actions.ActionTypes = makeActionTypes(psiaRule.actions.flags);
			answer.Actions.AlarmOutputs = new List<int>();
			if (psiaRule.actions.alarmOutputId != null)
			{
				foreach (string id in psiaRule.actions.alarmOutputId)
				{
					answer.Actions.AlarmOutputs.Add(Util.ParseIntNeutral(id));
				}
			}
			return answer;
		}

		/// <summary>
		/// Maps the activity type name for name. A type with no case keeps the default of a new
		/// activity.
		/// </summary>
		private ServerActivity makeRuleActivity(ViqRuleActivity psiaActivity)
		{
			ServerActivity answer = new ServerActivity();
			answer.limit = psiaActivity.limit;
			answer.time1Sec = psiaActivity.time1;
			answer.time2Sec = psiaActivity.time2;
			switch (psiaActivity.type)
			{
			case IncidentActivityType.ObjectPresent:
				answer.type = ActivityType.ObjectPresent;
				break;
			case IncidentActivityType.ObjectCrossed:
				answer.type = ActivityType.ObjectCrossed;
				break;
			case IncidentActivityType.ObjectEnters:
				answer.type = ActivityType.ObjectEnters;
				break;
			case IncidentActivityType.ObjectLeaves:
				answer.type = ActivityType.ObjectLeaves;
				break;
			case IncidentActivityType.TooMany:
				answer.type = ActivityType.TooMany;
				break;
			case IncidentActivityType.TooFew:
				answer.type = ActivityType.TooFew;
				break;
			case IncidentActivityType.DirectionViolated:
				answer.type = ActivityType.DirectionViolated;
				break;
			case IncidentActivityType.ScheduleStarted:
				answer.type = ActivityType.ScheduleStarted;
				break;
			case IncidentActivityType.AlarmInput:
				answer.type = ActivityType.AlarmInput;
				break;
			case IncidentActivityType.MonitoredObjectOccluded:
				answer.type = ActivityType.MonitoredObjectOccluded;
				break;
			case IncidentActivityType.MonitoredObjectMissing:
				answer.type = ActivityType.MonitoredObjectMissing;
				break;
			case IncidentActivityType.ObjectLoitering:
				answer.type = ActivityType.ObjectLoitering;
				break;
			case IncidentActivityType.ObjectStopped:
				answer.type = ActivityType.ObjectStopped;
				break;
			case IncidentActivityType.ObjectAppears:
				answer.type = ActivityType.ObjectAppears;
				break;
			case IncidentActivityType.ObjectDisappears:
				answer.type = ActivityType.ObjectDisappears;
				break;
			case IncidentActivityType.EnterCounting:
				answer.type = ActivityType.EnterCounting;
				break;
			case IncidentActivityType.LeaveCounting:
				answer.type = ActivityType.LeaveCounting;
				break;
			case IncidentActivityType.CrossedCounting:
				answer.type = ActivityType.CrossedCounting;
				break;
			case IncidentActivityType.ObjectNotPresent:
				answer.type = ActivityType.ObjectNotPresent;
				break;
			case IncidentActivityType.SceneChanged:
				answer.type = ActivityType.SceneChanged;
				break;
			case IncidentActivityType.VideoLost:
				answer.type = ActivityType.VideoLost;
				break;
			}
			return answer;
		}

		/// <summary>
		/// Only the first sensor is used. An empty sensor region ID means the whole view, written
		/// as object "-1" on the sensor's virtual camera channel.
		/// </summary>
		private RawSensor makeRuleSensor(ViqRuleSensor[] psiaSensors, ServerViqID cameraId, IncidentActivityType activityType, List<ServerViqID> roiIds, List<ServerViqID> loiIds)
		{
			if (psiaSensors == null || psiaSensors.Length == 0)
			{
				return null;
			}

			RawSensor answer = new RawSensor();
			if (string.IsNullOrEmpty(psiaSensors[0].soiId))
			{
				answer.SoiId = makeViqID("-1", cameraId, psiaSensors[0].virtualCameraId);
			}
			else
			{
				answer.SoiId = makeSoiID(psiaSensors[0], cameraId, activityType, roiIds, loiIds); 
			}
			switch (psiaSensors[0].alarmUsage)
			{
			case AlarmUsageType.IgnoreAlarm:
				answer.AlarmInputUsage = AlarmInputUsage.IgnoreAlarm;
				break;
			case AlarmUsageType.ActivityandAlarm:
				answer.AlarmInputUsage = AlarmInputUsage.ActivityandAlarm;
				break;
			case AlarmUsageType.ActivityorAlarm:
				answer.AlarmInputUsage = AlarmInputUsage.ActivityorAlarm;
				break;
			}
			answer.AlarmInputs = new List<int>();
			if (psiaSensors[0].alarmInputId != null)
			{
				foreach (string id in psiaSensors[0].alarmInputId)
				{
					answer.AlarmInputs.Add(Util.ParseIntNeutral(id));
				}
			}

			return answer;
		}

		/// <summary>
		/// ROI-based activities look up the sensor's region among local ROI IDs, and crossing
		/// activities among LOI IDs, to recover the channel. Any other activity uses the whole view
		/// of the sensor's virtual camera. A failed lookup logs and returns null.
		/// </summary>
		private ServerViqID makeSoiID(ViqRuleSensor psiaSensor, ServerViqID cameraId, IncidentActivityType activityType, List<ServerViqID> roiIds, List<ServerViqID> loiIds)
		{
			switch (activityType)
			{
			case IncidentActivityType.ObjectPresent:
			case IncidentActivityType.ObjectEnters:
			case IncidentActivityType.ObjectLeaves:
			case IncidentActivityType.TooMany:
			case IncidentActivityType.TooFew:
			case IncidentActivityType.DirectionViolated:
			case IncidentActivityType.MonitoredObjectOccluded:
			case IncidentActivityType.MonitoredObjectMissing:
			case IncidentActivityType.ObjectLoitering:
			case IncidentActivityType.ObjectStopped:
			case IncidentActivityType.ObjectAppears:
			case IncidentActivityType.ObjectDisappears:
			case IncidentActivityType.EnterCounting:
			case IncidentActivityType.LeaveCounting:
			case IncidentActivityType.ObjectNotPresent:
				foreach (ServerViqID roi in roiIds)
				{
					if (roi.objectId == psiaSensor.soiId)
					{
						return makeViqID(psiaSensor.soiId, cameraId, roi.channelId);
					}
				}
				Logger.Fail("Failed to create SoiId for psiaRoi {0}, camera {1}, activity: {2}", psiaSensor.soiId, cameraId.ToStringShort(), activityType);
				break;
			case IncidentActivityType.ObjectCrossed:
			case IncidentActivityType.CrossedCounting:
				foreach (ServerViqID loi in loiIds)
				{
					if (loi.objectId == psiaSensor.soiId)
					{
						return makeViqID(psiaSensor.soiId, cameraId, loi.channelId);
					}
				}
				Logger.Fail("Failed to create SoiId for psiaLoi {0}, camera {1}, activity: {2}", psiaSensor.soiId, cameraId.ToStringShort(), activityType);
				break;
			default:
				if (string.IsNullOrEmpty(psiaSensor.virtualCameraId))
				{
					Logger.Fail("Failed to create SoiId for camera {0}, activity: {1}", cameraId.ToStringShort(), activityType);
					return null;
				}
				return makeViqID("-1", cameraId, psiaSensor.virtualCameraId);
			}
			return null;
		}

		/// <summary>
		/// A null device schedule gives an empty schedule with default days and no intervals.
		/// </summary>
		private ServerRuleSchedule makeRuleSchedule(ViqRuleSchedule psiaSchedule)
		{
			ServerRuleSchedule answer = new ServerRuleSchedule();
			if (psiaSchedule != null)
			{
				answer.daysOfWeek = psiaSchedule.days;
				if (psiaSchedule.timeIntervals != null)
				{
					answer.intervals = new ServerTimeInterval[psiaSchedule.timeIntervals.Length];
					for (int i = 0; i < answer.intervals.Length; ++i)
					{
						answer.intervals[i] = new ServerTimeInterval();
						answer.intervals[i].startHour = psiaSchedule.timeIntervals[i].startHour;
						answer.intervals[i].startMinute = psiaSchedule.timeIntervals[i].startMinute;
						answer.intervals[i].endHour = psiaSchedule.timeIntervals[i].endHour;
						answer.intervals[i].endMinute = psiaSchedule.timeIntervals[i].endMinute;
					}
				}
				switch (psiaSchedule.holidayScheduleUsage)
				{
				case RuleHolidayScheduleUsage.NotUsed:
					answer.holidayScheduleUsage = HolidayScheduleUsage.NotUsed;
					break;
				case RuleHolidayScheduleUsage.Enabled:
					answer.holidayScheduleUsage = HolidayScheduleUsage.Enabled;
					break;
				case RuleHolidayScheduleUsage.Disabled:
					answer.holidayScheduleUsage = HolidayScheduleUsage.Disabled;
					break;
				}
			}
			return answer;
		}

		/// <summary>
		/// Builds the device rule. Alarm output IDs are written only when the ACTIVATE_ALARM_OUTPUT
		/// bit is set. The timeout, sensitivity and group are always marked as specified.
		/// </summary>
		private ViqRule makePsiaRule(RawRule rule, ServerViqID ruleId, ServerViqID cameraId)
		{
			if (rule == null)
			{
				return null;
			}

			ViqRule answer = new ViqRule();

			answer.enabled = rule.Enabled;
			answer.name = rule.Name;
			if (ruleId != null)
			{
				answer.id = ruleId.objectId;
			}
			answer.groupId = rule.GroupId;
			answer.objectType = rule.ObjectTypes;
			answer.sensitivityLevel = rule.Sensitivity;
			answer.activity = makePsiaRuleActivity(rule.Activity);
			answer.sensors = makePsiaRuleSensors(rule.Sensor, cameraId);
			answer.schedule = makePsiaRuleSchedule(rule.Schedule);
			answer.actions = new ViqRuleActions();
			answer.actions.flags = makePsiaRuleActionFlags(rule.Actions.ActionTypes);
			if ((rule.Actions.ActionTypes & EventAction.ACTIVATE_ALARM_OUTPUT) != 0)
			{
				answer.actions.alarmOutputId = new string[rule.Actions.AlarmOutputs.Count];
				for (int i = 0; i < rule.Actions.AlarmOutputs.Count; ++i)
				{
					answer.actions.alarmOutputId[i] = "" + rule.Actions.AlarmOutputs[i];
				}
			}
			answer.message = rule.Message;
			answer.timeoutSec = rule.TimeoutSec;
			answer.timeoutSecSpecified = true;
			answer.sensitivityLevelSpecified = true;
			answer.groupIdSpecified = true;

			return answer;
		}

		private ViqRuleActivity makePsiaRuleActivity(ServerActivity activity)
		{
			ViqRuleActivity answer = new ViqRuleActivity();
			answer.limit = activity.limit;
			answer.time1 = activity.time1Sec;
			answer.time2 = activity.time2Sec;
			switch (activity.type)
			{
			case ActivityType.ObjectPresent:
				answer.type = IncidentActivityType.ObjectPresent;
				break;
			case ActivityType.ObjectCrossed:
				answer.type = IncidentActivityType.ObjectCrossed;
				break;
			case ActivityType.ObjectEnters:
				answer.type = IncidentActivityType.ObjectEnters;
				break;
			case ActivityType.ObjectLeaves:
				answer.type = IncidentActivityType.ObjectLeaves;
				break;
			case ActivityType.TooMany:
				answer.type = IncidentActivityType.TooMany;
				break;
			case ActivityType.TooFew:
				answer.type = IncidentActivityType.TooFew;
				break;
			case ActivityType.DirectionViolated:
				answer.type = IncidentActivityType.DirectionViolated;
				break;
			case ActivityType.ScheduleStarted:
				answer.type = IncidentActivityType.ScheduleStarted;
				break;
			case ActivityType.AlarmInput:
				answer.type = IncidentActivityType.AlarmInput;
				break;
			case ActivityType.MonitoredObjectOccluded:
				answer.type = IncidentActivityType.MonitoredObjectOccluded;
				break;
			case ActivityType.MonitoredObjectMissing:
				answer.type = IncidentActivityType.MonitoredObjectMissing;
				break;
			case ActivityType.ObjectLoitering:
				answer.type = IncidentActivityType.ObjectLoitering;
				break;
			case ActivityType.ObjectStopped:
				answer.type = IncidentActivityType.ObjectStopped;
				break;
			case ActivityType.ObjectAppears:
				answer.type = IncidentActivityType.ObjectAppears;
				break;
			case ActivityType.ObjectDisappears:
				answer.type = IncidentActivityType.ObjectDisappears;
				break;
			case ActivityType.EnterCounting:
				answer.type = IncidentActivityType.EnterCounting;
				break;
			case ActivityType.LeaveCounting:
				answer.type = IncidentActivityType.LeaveCounting;
				break;
			case ActivityType.CrossedCounting:
				answer.type = IncidentActivityType.CrossedCounting;
				break;
			case ActivityType.ObjectNotPresent:
				answer.type = IncidentActivityType.ObjectNotPresent;
				break;
			case ActivityType.SceneChanged:
				answer.type = IncidentActivityType.SceneChanged;
				break;
			case ActivityType.VideoLost:
                    answer.type = IncidentActivityType.VideoLost;
			    break;
			}
			return answer;
		}

		/// <summary>
		/// Always writes a single sensor, or none for a null sensor. Its virtual camera is the
		/// camera ID's channel, and its region is the object part of the sensor's ID.
		/// </summary>
		private ViqRuleSensor[] makePsiaRuleSensors(RawSensor sensor, ServerViqID cameraId)
		{
			ViqRuleSensor[] answer = null;
			if (sensor != null)
			{
				answer = new ViqRuleSensor[1];
				answer[0] = new ViqRuleSensor();
				answer[0].virtualCameraId = cameraId.channelId;
				switch (sensor.AlarmInputUsage)
				{
				case AlarmInputUsage.IgnoreAlarm:
					answer[0].alarmUsage = AlarmUsageType.IgnoreAlarm;
					break;
				case AlarmInputUsage.ActivityandAlarm:
					answer[0].alarmUsage = AlarmUsageType.ActivityandAlarm;
					break;
				case AlarmInputUsage.ActivityorAlarm:
					answer[0].alarmUsage = AlarmUsageType.ActivityorAlarm;
					break;
				}
				answer[0].alarmUsageSpecified = true;
				answer[0].soiId = sensor.SoiId.objectId;
				answer[0].alarmInputId = new string[sensor.AlarmInputs.Count];
				for (int i = 0; i < sensor.AlarmInputs.Count; ++i)
				{
					answer[0].alarmInputId[i] = "" + sensor.AlarmInputs[i];
				}
			}
			return answer;
		}

		/// <summary>
		/// Reverse of makeRuleSchedule. The schedule must not be null, because its days are read
		/// before any check.
		/// </summary>
		private ViqRuleSchedule makePsiaRuleSchedule(ServerRuleSchedule schedule)
		{
			ViqRuleSchedule answer = new ViqRuleSchedule();
			answer.days = schedule.daysOfWeek;
			if (schedule.intervals != null)
			{
				answer.timeIntervals = new ViqTimeInterval[schedule.intervals.Length];
				for (int i = 0; i < answer.timeIntervals.Length; ++i)
				{
					answer.timeIntervals[i] = new ViqTimeInterval();
					answer.timeIntervals[i].startHour = schedule.intervals[i].startHour;
					answer.timeIntervals[i].startMinute = schedule.intervals[i].startMinute;
					answer.timeIntervals[i].endHour = schedule.intervals[i].endHour;
					answer.timeIntervals[i].endMinute = schedule.intervals[i].endMinute;
				}
			}
			switch (schedule.holidayScheduleUsage)
			{
			case HolidayScheduleUsage.NotUsed:
				answer.holidayScheduleUsage = RuleHolidayScheduleUsage.NotUsed;
				break;
			case HolidayScheduleUsage.Enabled:
				answer.holidayScheduleUsage = RuleHolidayScheduleUsage.Enabled;
				break;
			case HolidayScheduleUsage.Disabled:
				answer.holidayScheduleUsage = RuleHolidayScheduleUsage.Disabled;
				break;
			}
			return answer;
		}

		/// <summary>
		/// All three IDs are based on the given ID. The camera ID clears its object part, and the
		/// group ID uses "" when the device has no group. The device's clear-text flag is passed
		/// through.
		/// </summary>
		private ServerUser makeUser(User psiaUser, ServerViqID cameraOrUserId)
		{
			ServerUser answer = new ServerUser();
			answer.cameraId = makeViqID(null, cameraOrUserId);
			answer.id = makeViqID(psiaUser.id, cameraOrUserId);
			answer.groupId = makeViqID(psiaUser.Extensions.ViqUser.groupId ?? "", cameraOrUserId);
			answer.data = new ServerUserData();
			answer.data.name = psiaUser.userName;
			answer.data.fullName = psiaUser.Extensions.ViqUser.fullName;
			answer.data.password = psiaUser.password;
			answer.data.clearTextPassword = psiaUser.Extensions.ViqUser.isPasswordText;
			return answer;
		}

		/// <summary>
		/// With no viqId the user ID is left unset, which add relies on so the device assigns one.
		/// A null group leaves the group field unset.
		/// </summary>
		private User makePsiaUser(ServerUserData data, ServerViqID groupId, ServerViqID viqId)
		{
			User answer = new User();
			if (viqId != null)
			{
				answer.id = viqId.objectId;
			}
			if (answer != null)
			{
				answer.Extensions = new UserExt();
				answer.Extensions.ViqUser = new ViqUser();
				if (groupId != null)
				{
					answer.Extensions.ViqUser.groupId = makePsiaID(groupId) ?? "";
				}
				answer.Extensions.ViqUser.fullName = data.fullName;
				answer.Extensions.ViqUser.isPasswordText = data.clearTextPassword;

				answer.userName = data.name;
				answer.password = data.password;
			}
			return answer;
		}

		/// <summary>
		/// The group's camera ID is the given ID with its object part cleared, and rights are
		/// converted with that ID so the device's version can be checked.
		/// </summary>
		private ServerUserGroup makeUserGroup(ViqUserGroup psiaUserGroup, ServerViqID viqId)
		{
			ServerUserGroup answer = new ServerUserGroup();
			if (viqId != null)
			{
				answer.cameraId = viqId.Clone();
				answer.cameraId.objectId = null;
				answer.id = makeViqID(psiaUserGroup.id ?? "", viqId);
			}
			answer.data = new ServerUserGroupData();
			answer.data.name = psiaUserGroup.name;
			answer.data.rights = convertRightsFromPsiaToView(viqId, psiaUserGroup.accessRights);
			return answer;
		}

		/// <summary>
		/// Reverse of makeUserGroup. A group with no object ID is sent as "-1".
		/// </summary>
		private ViqUserGroup makePsiaUserGroup(ServerUserGroupData data, ServerViqID groupId)
		{
			ViqUserGroup answer = new ViqUserGroup();
			if (groupId != null)
			{
				answer.id = makePsiaID(groupId);
			}
			answer.name = data.name;
			answer.accessRights = convertRightsFromViewToPsia(data.rights);
			return answer;
		}

		/// <summary>
		/// Several device bits must all be set for one application right: admin needs read, write
		/// and delete, and rule editing needs write and delete. For example 0x6, admin read and
		/// write only, grants no admin right.
		/// </summary>
		private long convertRightsFromPsiaToView(ServerViqID cameraId, long psiaRights)
		{
			long serverRights = 0;
			if ((psiaRights & PsiaAccessRights.ADMIN_READ) != 0
				&& (psiaRights & PsiaAccessRights.ADMIN_WRITE) != 0
				&& (psiaRights & PsiaAccessRights.ADMIN_DELETE) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_ADMIN_WRITE;
			}
			if ((psiaRights & PsiaAccessRights.ACKNOWLEDGE_ALARM) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_ACK_ALARM;
			}
            if ((psiaRights & PsiaAccessRights.BATCH_ACKNOWLEDGE_ALARM) != 0)
            {
                serverRights |= ServerUserGroupData.RIGHTS_BATCH_ACKNOWLEDGE_ALARM;
            }
			if ((psiaRights & PsiaAccessRights.MARK_FALSE_ALARM) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_MARK_FALSE_ALARM;
			}
			if ((psiaRights & PsiaAccessRights.VIEW_HISTORIC_VIDEO) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_VIEW_HISTORIC_VIDEO;
			}
			if ((psiaRights & PsiaAccessRights.LISTEN_AUDIO) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_RX_AUDIO;
			}
			if ((psiaRights & PsiaAccessRights.TALK_AUDIO) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_TX_AUDIO;
			}
			if ((psiaRights & PsiaAccessRights.RECORD_AUDIO) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_RECORD_AUDIO;
			}
			if ((psiaRights & PsiaAccessRights.RULES_WRITE) != 0 && (psiaRights & PsiaAccessRights.RULES_DELETE) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_ADD_DEL_RULES;
			}
			if ((psiaRights & PsiaAccessRights.RULES_READ) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_VIEW_RULES;
			}
			if ((psiaRights & PsiaAccessRights.SETTINGS_WRITE) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_MODIFY_SETINGS;
			}
			if ((psiaRights & PsiaAccessRights.SEARCH) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_SEARCH;
			}
			if ((psiaRights & PsiaAccessRights.CAMERA_CONFIGURATION_WRITE) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_MODIFY_CAM_CONFS;
			}
			if ((psiaRights & PsiaAccessRights.WEBUI) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_WEBUI;
			}
			if ((psiaRights & PsiaAccessRights.EXPORT_VIDEO) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_EXPORT_VIDEO;
			}
			if ((psiaRights & PsiaAccessRights.CACHE_VIDEO) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_CACHE_VIDEO;
			}

			if (cameraId != null)
			{
				// Clearing the object part turns a user or group ID back into the camera's ID, so
				// the lookup finds the camera.
				cameraId = makeViqID(null, cameraId); // clear objectId from id to get correct UICamera above
				UICamera camera = DataManager.GetInstance().FindCamera(cameraId);
				// Cameras that fail this version check get the export and cache rights whatever
				// their device bits say.
				if (camera != null && !camera.IsVersion("4.1.0", ""))
				{
					serverRights |= ServerUserGroupData.RIGHTS_EXPORT_VIDEO;
					serverRights |= ServerUserGroupData.RIGHTS_CACHE_VIDEO;
				}
			}

			if ((psiaRights & PsiaAccessRights.TEACH) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_TEACH;
			}
			if ((psiaRights & PsiaAccessRights.FORCE_LOGIN) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_FORCE_LOGIN;
			}
			if ((psiaRights & PsiaAccessRights.CAMERA_CONTROLS) != 0)
			{
				serverRights |= ServerUserGroupData.RIGHTS_CAMERA_CONTROLS;
			}

			// PSIA does not provide these rights, so they are always granted
			serverRights |= ServerUserGroupData.RIGHTS_VIEW_ROI_LOI_COORDS;
			serverRights |= ServerUserGroupData.RIGHTS_ADVANCED_FUNCTIONS;
			serverRights |= ServerUserGroupData.RIGHTS_PTZ;
			serverRights |= ServerUserGroupData.RIGHTS_MANUAL_MODE;
			serverRights |= 128;

			return serverRights;
		}

		/// <summary>
		/// One application right can expand to several device bits: admin becomes 0x2, 0x4 and 0x8
		/// together. ENABLED and camera configuration read are always added, so a mask with no
		/// rights becomes 0x801.
		/// </summary>
		private long convertRightsFromViewToPsia(long serverRights)
		{
			long psiaRights = 0;
			if ((serverRights & ServerUserGroupData.RIGHTS_ADMIN_WRITE) != 0)
			{
				psiaRights |= PsiaAccessRights.ADMIN_DELETE;
				psiaRights |= PsiaAccessRights.ADMIN_WRITE;
				psiaRights |= PsiaAccessRights.ADMIN_READ;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_ACK_ALARM) != 0)
			{
				psiaRights |= PsiaAccessRights.ACKNOWLEDGE_ALARM;
			}
            if ((serverRights & ServerUserGroupData.RIGHTS_BATCH_ACKNOWLEDGE_ALARM) != 0 )
            {
                psiaRights |= PsiaAccessRights.BATCH_ACKNOWLEDGE_ALARM;
            }
			if ((serverRights & ServerUserGroupData.RIGHTS_MARK_FALSE_ALARM) != 0)
			{
				psiaRights |= PsiaAccessRights.MARK_FALSE_ALARM;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_VIEW_HISTORIC_VIDEO) != 0)
			{
				psiaRights |= PsiaAccessRights.VIEW_HISTORIC_VIDEO;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_RX_AUDIO) != 0)
			{
				psiaRights |= PsiaAccessRights.LISTEN_AUDIO;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_TX_AUDIO) != 0)
			{
				psiaRights |= PsiaAccessRights.TALK_AUDIO;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_RECORD_AUDIO) != 0)
			{
				psiaRights |= PsiaAccessRights.RECORD_AUDIO;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_ADD_DEL_RULES) != 0)
			{
				psiaRights |= PsiaAccessRights.RULES_DELETE;
				psiaRights |= PsiaAccessRights.RULES_WRITE;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_VIEW_RULES) != 0)
			{
				psiaRights |= PsiaAccessRights.RULES_READ;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_MODIFY_SETINGS) != 0)
			{
				psiaRights |= PsiaAccessRights.SETTINGS_WRITE;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_SEARCH) != 0)
			{
				psiaRights |= PsiaAccessRights.SEARCH;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_MODIFY_CAM_CONFS) != 0)
			{
				psiaRights |= PsiaAccessRights.CAMERA_CONFIGURATION_WRITE;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_WEBUI) != 0)
			{
				psiaRights |= PsiaAccessRights.WEBUI;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_EXPORT_VIDEO) != 0)
			{
				psiaRights |= PsiaAccessRights.EXPORT_VIDEO;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_CACHE_VIDEO) != 0)
			{
				psiaRights |= PsiaAccessRights.CACHE_VIDEO;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_TEACH) != 0)
			{
				psiaRights |= PsiaAccessRights.TEACH;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_FORCE_LOGIN) != 0)
			{
				psiaRights |= PsiaAccessRights.FORCE_LOGIN;
			}
			if ((serverRights & ServerUserGroupData.RIGHTS_CAMERA_CONTROLS) != 0)
			{
				psiaRights |= PsiaAccessRights.CAMERA_CONTROLS;
			}

			psiaRights |= PsiaAccessRights.ENABLED;

			// always available
			psiaRights |= PsiaAccessRights.CAMERA_CONFIGURATION_READ;
			return psiaRights;
		}

		/// <summary>
		/// Copies the name and each dated entry. A null device schedule gives null, and the ID is
		/// based on the camera ID.
		/// </summary>
		private ServerSchedule makeSchedule(ViqSchedule psiaSchedule, ServerViqID cameraId)
		{
			if (psiaSchedule == null)
			{
				return null;
			}

			ServerSchedule answer = new ServerSchedule();
			answer.data = new ServerScheduleData();

			answer.id = makeViqID(psiaSchedule.id, cameraId);

			answer.data.name = psiaSchedule.name;

			if (psiaSchedule.entries != null)
			{
				answer.data.scheduleEntries = new ServerScheduleEntry[psiaSchedule.entries.Length];
				for (int i = 0; i < answer.data.scheduleEntries.Length; ++i)
				{
					ServerScheduleEntry entry = new ServerScheduleEntry();
					entry.name = psiaSchedule.entries[i].name;
					entry.startDate = psiaSchedule.entries[i].beginDateTime;
					entry.endDate = psiaSchedule.entries[i].endDateTime;
					answer.data.scheduleEntries[i] = entry;
				}
			}
			return answer;
		}

		/// <summary>
		/// Each entry must have both dates, because reading .Value of an empty nullable throws.
		/// </summary>
		private ViqSchedule makePsiaSchedule(ServerSchedule rawSchedule)
		{
			if (rawSchedule == null)
			{
				return null;
			}

			ViqSchedule answer = new ViqSchedule();

			if (rawSchedule.id != null)
			{
				answer.id = makePsiaID(rawSchedule.id);
			}
			answer.name = rawSchedule.data.name;
			if (rawSchedule.data.scheduleEntries != null)
			{
				answer.entries = new ViqScheduleEntry[rawSchedule.data.scheduleEntries.Length];
				for (int i = 0; i < answer.entries.Length; ++i)
				{
					ViqScheduleEntry entry = new ViqScheduleEntry();
					entry.name = rawSchedule.data.scheduleEntries[i].name;
					entry.beginDateTime = rawSchedule.data.scheduleEntries[i].startDate.Value;
					entry.endDateTime = rawSchedule.data.scheduleEntries[i].endDate.Value;
					answer.entries[i] = entry;
				}
			}
			return answer;
		}

		/// <summary>
		/// Drops carriage returns, turns line feeds into 0x01 and wraps the text in 0x02 and 0x03,
		/// so "a" CR LF "b" is sent as 0x02 a 0x01 b 0x03. text must not be null.
		/// </summary>
		private ViqAcknowledgement makePsiaAcknowledgement(ServerViqID incidentId, string text, bool isFalseAlarm)
		{
			text = text.Replace("\r", "");
			text = text.Replace("\n", "\x01");
			text = "\x02" + text + "\x03";

			// The false-alarm field is marked as specified only when it is true, so a normal
			// acknowledgement leaves it out.
			ViqAcknowledgement answer = new ViqAcknowledgement() { alarmId = incidentId.objectId, falseAlarm = isFalseAlarm, falseAlarmSpecified = isFalseAlarm, messageText = text, channelId = incidentId.channelId };

			return answer;
		}

		/// <summary>
		/// Fills an HTTP target from the UI data. HTTPS is chosen when the URL starts with https,
		/// and host, port and path come from breakUri. The health interval is always written, and
		/// reliable is written only when it is on.
		/// </summary>
		private void fillHttpServer(ServerNotificationServerConfigurationData data, TelviTec.PSIA.HttpHostNotification httpServer)
		{
			httpServer.userName = data.username;
			httpServer.password = data.password;

			httpServer.protocolType = TelviTec.PSIA.Protocol.HTTP;
			if (data.url.ToLower().StartsWith("https"))
			{
				httpServer.protocolType = TelviTec.PSIA.Protocol.HTTPS;
			}
			httpServer.parameterFormatType = TelviTec.PSIA.HttpParameterFormatType.XML;
			bool portNoSpecified;
			int portNo;
			TelviTec.PSIA.AddressingFormat addressingFormatType;
			string ipAddress;
			string hostName;
			httpServer.url = breakUri(data.url, out portNoSpecified, out portNo, out addressingFormatType, out ipAddress, out hostName);
			httpServer.portNoSpecified = portNoSpecified;
			httpServer.portNo = portNo;
			httpServer.addressingFormatType = addressingFormatType;
			httpServer.ipAddress = ipAddress;
			httpServer.hostName = hostName;

			httpServer.Extensions = new TelviTec.PSIA.HttpHostNotificationExt();
			httpServer.Extensions.ViqHttpHostNotification = new TelviTec.PSIA.ViqHttpHostNotification();
			httpServer.Extensions.ViqHttpHostNotification.name = data.name;
			httpServer.Extensions.ViqHttpHostNotification.dataTypes = data.dataTypes;
			httpServer.Extensions.ViqHttpHostNotification.dataTypesSpecified = true;
			httpServer.Extensions.ViqHttpHostNotification.enabled = data.enabled;
			httpServer.Extensions.ViqHttpHostNotification.enabledSpecified = true;
			httpServer.Extensions.ViqHttpHostNotification.healthStatusIntervalSpecified = true;
			httpServer.Extensions.ViqHttpHostNotification.healthStatusInterval = data.healthStatusInterval;

			if (data.reliableMessaging)
			{
				httpServer.Extensions.ViqHttpHostNotification.reliableSpecified = httpServer.Extensions.ViqHttpHostNotification.reliable = true;
			}
		}

		/// <summary>
		/// Fills an FTP target. The subdirectory bit is taken out of dataTypes into its own flag,
		/// so 0x10003 becomes dataTypes 0x3 with createSubdirectories true, the reverse of
		/// getAllNotificationServers.
		/// </summary>
		private void fillFtpServer(ServerNotificationServerConfigurationData data, TelviTec.PSIA.FTPNotification ftpServer)
		{
			ftpServer.userName = data.username;
			ftpServer.password = data.password;
			ftpServer.passiveModeEnabledSpecified = true;
			ftpServer.passiveModeEnabled = data.passiveMode;
			bool portNoSpecified;
			int portNo;
			TelviTec.PSIA.AddressingFormat addressingFormatType;
			string ipAddress;
			string hostName;
			ftpServer.uploadPath = breakUri(data.url, out portNoSpecified, out portNo, out addressingFormatType, out ipAddress, out hostName);
			ftpServer.portNoSpecified = portNoSpecified;
			ftpServer.portNo = portNo;
			ftpServer.addressingFormatType = addressingFormatType;
			ftpServer.ipAddress = ipAddress;
			ftpServer.hostName = hostName;

			ftpServer.Extensions = new TelviTec.PSIA.FTPNotificationExt();
			ftpServer.Extensions.ViqFTPNotification = new TelviTec.PSIA.ViqFTPNotification();
			ftpServer.Extensions.ViqFTPNotification.name = data.name;
			ftpServer.Extensions.ViqFTPNotification.createSubdirectories = ((data.dataTypes & CREATE_FTP_DIRECTORY_FLAG) != 0);
			ftpServer.Extensions.ViqFTPNotification.dataTypes = (data.dataTypes & ~CREATE_FTP_DIRECTORY_FLAG);
			ftpServer.Extensions.ViqFTPNotification.dataTypesSpecified = true;
			ftpServer.Extensions.ViqFTPNotification.createSubdirectoriesSpecified = true;
			ftpServer.Extensions.ViqFTPNotification.enabled = data.enabled;
			ftpServer.Extensions.ViqFTPNotification.enabledSpecified = true;
		}

		private void fillEmailRecipient(ServerRecipientData data, TelviTec.PSIA.ViqRecipient viqRecipient)
		{
			viqRecipient.addressType = (data.addressType == ServerAddressType.EMAIL ? TelviTec.PSIA.RecipientAddressType.email : TelviTec.PSIA.RecipientAddressType.cellphone);
			viqRecipient.address = data.address;
			viqRecipient.name = data.name;
			viqRecipient.notificationMask = data.notificationMask;
		}

		/// <summary>
		/// Splits a URL into host, optional port and path. For an authority of host:8080 and a path
		/// of dir/sub, it reports port 8080 as specified, a hostname address and returns
		/// "/dir/sub". With no path it returns "".
		/// </summary>
		private string breakUri(string uri, out bool portNoSpecified, out int portNo, out TelviTec.PSIA.AddressingFormat addressingFormatType, out string ipAddress, out string hostName)
		{
			Util.Rip(ref uri, "//");
			string mid = Util.Rip(ref uri, "/");  // rips off and returns everything up to and including the first slash
			string pieces = Util.RipTailIfAny(ref mid, ":");
			portNoSpecified = false;
			portNo = 0;
			if (pieces != "")
			{
				portNoSpecified = true;
				portNo = Util.ParseIntNeutral(pieces);
			}
			ipAddress = hostName = null;
			// An address that UIHttp accepts as an IP address goes to ipAddress. Anything else is
			// treated as a host name, and the other field stays null.
			if (UIHttp.IsValidIpAddress(mid))
			{
				addressingFormatType = TelviTec.PSIA.AddressingFormat.ipaddress;
				ipAddress = mid;
			}
			else
			{
				addressingFormatType = TelviTec.PSIA.AddressingFormat.hostname;
				hostName = mid;
			}
			if (uri != "")
			{
				uri = "/" + uri;
			}
			return uri;
		}
		
		/// <summary>
		/// Gathers ROI IDs from every local subcamera related to the given ID. makeSoiID uses them
		/// to recover the channel of a rule's region.
		/// </summary>
		private List<ServerViqID> getAllRelatedRoiIds(ServerViqID relatedID)
		{
			List<ServerViqID> answer = new List<ServerViqID>();
			List<UICamera> cams = UICamera.GetAllRelatedSubcameras(relatedID);
			foreach (UICamera c in cams)
			{
				if (c.Rois != null)
				{
					foreach (UIRoi r in c.Rois)
					{
						answer.Add(r.ID);
					}
				}
			}
			return answer;
		}
		
		/// <summary>
		/// The LOI counterpart of getAllRelatedRoiIds, used for crossing activities.
		/// </summary>
		private List<ServerViqID> getAllRelatedLoiIds(ServerViqID relatedID)
		{
			List<ServerViqID> answer = new List<ServerViqID>();
			List<UICamera> cams = UICamera.GetAllRelatedSubcameras(relatedID);
			foreach (UICamera c in cams)
			{
				if (c.Lois != null)
				{
					foreach (UILoi l in c.Lois)
					{
						answer.Add(l.ID);
					}
				}
			}
			return answer;
		}

		/// <summary>
		/// Masks password element contents for logging under the three tag spellings the device
		/// replies use.
		/// </summary>
		private static string protectValue(string xml)
		{
			xml = protectValueInSpecificTag(xml, "urn:password");
			xml = protectValueInSpecificTag(xml, "urn1:password");
			xml = protectValueInSpecificTag(xml, "password");
			return xml;
		}

		/// <summary>
		/// Keeps the text before the first opening tag, replaces the content up to the closing tag
		/// with asterisks and recurses on the rest, so every occurrence is masked. Text without the
		/// tag comes back unchanged.
		/// </summary>
		private static string protectValueInSpecificTag(string text, string tag)
		{
			string begin = "<" + tag + ">";
			string end = "</" + tag + ">";
			string left = Util.Rip(ref text, begin);
			if (text.Length > 0)
			{
				Util.Rip(ref text, end);
				if (text.Contains(begin))
				{
					text = protectValueInSpecificTag(text, tag);
				}
				text = left + begin + "*********" + end + text;
			}
			else
			{
				text = left;
			}
			return text;
		}
		#region PSIA - Device/Account related methods

		public ServerCameraSessionCharacteristics[] getAllLoggedInSessions(string sessionId, ServerViqID cameraId)
		{
			ServerCameraSessionCharacteristics[] serverUsers = null;

			return serverUsers;
		}

		public void closeUserConnection(string sessionId, ServerViqID cameraId, string cameraSessionId)
		{
		}

		public void forceLoginCamera(string sessionId, ServerViqID cameraId, byte[] loginName, byte[] password)
		{
		}

		public void loginCamera(string sessionId, ServerViqID cameraId, byte[] loginName, byte[] password)
		{
		}

		public void logoffCamera(string sessionId, ServerViqID cameraId)
		{
		}
		#endregion


	}
	#endregion



}
