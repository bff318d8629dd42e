/*
 * Exports the camera group tree held by DataManager into an XML tree of group and camera nodes,
 * splits an exported file into one file per top-level child, wipes the tree, and imports a saved
 * tree back. Import needs two calls in order: ImportCameraTreeFromFile loads, checks and counts
 * the file, then PopulateCameraTree deletes the current tree, rebuilds the groups and queues the
 * cameras. A background thread feeds queued cameras to DataManager's asynchronous import, with at
 * most 300 in flight. Every completion event lowers the in-flight count and raises the progress
 * count, and EventImportCompleted fires once that count reaches the expected total. A static set
 * of camera ID strings, locked on itself, marks imports still pending.
 */
using System;
using System.Collections.Generic;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Utilities;
using System.Xml.Serialization;
using System.IO;
using System.Threading;
using TelviTec.FusionView.Resources;
using System.Diagnostics;

namespace TelviTec.FusionView.UILogic
{
	public class UITreeExport
	{
		private Logger _log = Logger.GetInstance();
		private DataManager _dm;
		/// <summary>
		/// Camera names, with their address:port keyed by name in the next field, from which
		/// HarvestResultsOfImport would build padded report lines.
		/// </summary>
		private List<String> _disconnectedCameraNames = new List<string>();
		private Dictionary<string, string> _diconnectedCameraAddress = new Dictionary<string,string>();
		private string _message = "";
		/// <summary>
		/// Keyed by "address:controlPort" in tryImportCamera; on_EventImportCameraCompleted looks a
		/// name up with the same key built from the connection info.
		/// </summary>
		private Dictionary<string, string> _ipAddressPortToName;
		private Dictionary<string, UICameraGroup> _ipAddressPortToDesiredGroup;
		/// <summary>
		/// Cameras waiting to be imported, each with its target group. tryImportGroup fills it, the
		/// worker thread drains it from the front, and cancellation empties it; locking on it also
		/// guards _numCurrentlyImported.
		/// </summary>
		private List<KeyValuePair<UITreeExportCamera, UICameraGroup>> _camerasToImport =
			new List<KeyValuePair<UITreeExportCamera, UICameraGroup>>();
		/// <summary>
		/// Completed groups plus completed cameras, compared with _countOfItemsToImport to decide
		/// when the import has finished.
		/// </summary>
		private int _importedItemsCount;
		private int _countOfItemsToImport;
		private UITreeExportGroup _importGroup;
		/// <summary>
		/// Imports started but not yet reported complete; the worker raises it and the completion
		/// handler lowers it, both under the _camerasToImport lock.
		/// </summary>
		private int _numCurrentlyImported;
		/// <summary>
		/// Stamped on every exported group and camera; files whose top Version is higher are
		/// refused on import and on break-up.
		/// </summary>
		private const int CURRENT_VERSION = 2;
		private const int MAX_CAMERAS_TO_IMPORT_SIMULTANEOUSLY = 300;

		// The HashSet just stores un-truthfull keys (key may be present and value may be false).
		// We use it to find out if a camera is in the process of being imported.
		// At the end of the export/import process, we verify that this hash table is empty.
		// A camera could be left in the hash table as somebody on the import side may forget
		// calling ALSO the DataManager.Methods, and so those methods wouldn't be able to launch
		// the corresponding Event. And if a camera was lingering on this HashSet, then the first
		// time the user goes to open it, FV3 will complain that the camera is already being imported.
		public static bool IsCameraBeingImported(ServerViqID cameraID)
		{
			// A null ID or an empty short string gives false; otherwise membership is read under
			// the set's lock, so it agrees with concurrent remember, forget and clear calls.
			if (cameraID != null)
			{
				string cameraIdString = cameraID.ToStringShort();
				if (! string.IsNullOrEmpty(cameraIdString))
				{
					lock (_importedCameraIds)
					{
						if (_importedCameraIds.Contains(cameraIdString))
						{
							return true;
						}
					}
				}
			}

			return false;
		}


		public UITreeExport()
		{
			_dm = DataManager.GetInstance();
			_ipAddressPortToName = new Dictionary<string, string>();
			_ipAddressPortToDesiredGroup = new Dictionary<string,UICameraGroup>();
		}

		public int GetCountOfAllSubroupsAndCameras()
		{
			int countOfItemsToExport = 0;
			UICameraGroup rootGroup = _dm.GetRootCameraGroup();
			countOfItemsToExport += rootGroup.GetCountOfDescendantsToExport();
			return countOfItemsToExport;
		}

		/// <summary>
		/// The whole tree is built in memory before anything is written. Only file-write failures
		/// are caught and shown to the user; exceptions from building or serializing the tree
		/// propagate.
		/// </summary>
		public void ExportCameraTreeToFile(string fileName)
		{
			UITreeExportGroup rootGroupToExport = null;

			UICameraGroup rootGroup = _dm.GetRootCameraGroup();
			if (rootGroup != null)
			{
				rootGroupToExport = prepareExportGroup(rootGroup.ID);
			}

			string theXmlString = Util.SerializeObjectToXmlString(rootGroupToExport, false, false, null);
			try
			{
				Util.StoreTextFile(fileName, theXmlString);

				_log.WriteInfo("Export Camera Tree: exported to file {0}", fileName);
			}
			catch (Exception ex)
			{
				CyvitixMessageBox.ShowErrorText(string.Format(UIText.Get("ErrSaveCameraTreeFormat"), fileName, ex.Message));
			}
		}

		/// <summary>
		/// Each top-level child of the saved root becomes its own file in folder, wrapped in a new
		/// group named after the child. For example, a root with kids "Lobby" and "Yard" yields
		/// Lobby.xml and Yard.xml.
		/// </summary>
		public static void BreakExportedTree(string fileName, string folder)
		{
			string xmlString = Util.LoadTextFile(fileName);
			UITreeExportGroup outerGroup = Util.DeserializeObjectFromXmlString(xmlString, typeof(UITreeExportGroup), false) as UITreeExportGroup;
			if (outerGroup == null)
			{
				return;
			}

			if (outerGroup.Version > CURRENT_VERSION)
			{
				CyvitixMessageBox.ShowErrorText(UIText.Format("DeviceTreeImportIsTooNew", outerGroup.Version, CURRENT_VERSION));
				return;
			}

			foreach (var innerNode in outerGroup.Kids)
			{
				UITreeExportGroup theInnerTree = new UITreeExportGroup();
				theInnerTree.Kids.Add(innerNode);
				theInnerTree.Name = innerNode.Name;

				string theFileName = Path.Combine(folder, innerNode.Name + ".xml");
				// A node name holding separators or ".." that resolves outside folder is logged
				// and skipped, and the remaining nodes are still written.
				if (!isInsideFolder(folder, theFileName))
				{
					Logger.GetInstance().WriteError("Break Camera Tree: skipped node with invalid file name: {0}", innerNode.Name);
					continue;
				}
				string theXmlString = Util.SerializeObjectToXmlString(theInnerTree, false, false, null);
				Util.StoreTextFile(theFileName, theXmlString);
			}
		}

		/// <summary>
		/// Both paths are made absolute and compared as a case-insensitive prefix. The trailing
		/// separator stops folder "out" from accepting a file under "outside". An empty folder
		/// means the current directory.
		/// </summary>
		private static bool isInsideFolder(string folder, string path)
		{
			string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
			if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				baseFull += Path.DirectorySeparatorChar;
			}
			return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
		}

		public static void WipeOutTheWholeTree()
		{
			UITreeExport treeExport = new UITreeExport();
			// A fresh instance provides the DataManager reference and logger that the instance
			// helpers use.
			treeExport.innerWipeOutTheWholeTree();
		}

		private void innerWipeOutTheWholeTree()
		{
			_log.WriteInfo("WipeOutTheWholeTree: started.");
			UICameraGroup rootGroup = _dm.GetRootCameraGroup();
			TraceLevel savedLevel = _log.Level;
			// Lowers logging during the mass delete so the per-camera verbose lines are dropped;
			// the finally block restores the level and saves the tree even if deletion throws.
			_log.Level = TraceLevel.Error;
			try
			{
				// A null parent keeps the root group itself and only empties it.
				killCameraGroup(rootGroup, null);
			}
			catch (Exception ex)
			{
				_log.WriteError("WipeOutTheWholeTree: Exception: {0}", ex.Message);
			}
			finally
			{
				_log.Level = savedLevel;
				DataManager.SaveCameraTreeToFile();
			}
			_log.WriteInfo("WipeOutTheWholeTree: ended.");
		}

		/// <summary>
		/// First step of an import. It only reads the file and sets _importGroup and
		/// _countOfItemsToImport; the tree is not touched until PopulateCameraTree.
		/// </summary>
		public void ImportCameraTreeFromFile(string fileName)
		{
			_log.WriteInfo("Import Camera Tree: import from file {0}", fileName);

			try
			{
				// just in case
				clearCamerasBeingImported();

				// Reset first, so a load that throws or does not parse leaves no group from an
				// earlier call on this instance, and the count stays 0.
				_importGroup = null;
				_countOfItemsToImport = 0;
				string xmlString = Util.LoadTextFile(fileName);
				_importGroup = Util.DeserializeObjectFromXmlString(xmlString, typeof(UITreeExportGroup), false) as UITreeExportGroup;
				if (_importGroup == null)
				{
					return;
				}

				if (_importGroup.Version > CURRENT_VERSION)
				{
					CyvitixMessageBox.ShowErrorText(UIText.Format("DeviceTreeImportIsTooNew", _importGroup.Version, CURRENT_VERSION));
					return;
				}
				_log.WriteInfo("Import Camera Tree: weeding out duplicate devices if any");
				_importGroup.WeedDuplicateCameras(null);
				// Counted after weeding, so the total describes the tree actually imported.
				_countOfItemsToImport = _importGroup.NumberToImport();
				_log.WriteInfo("Import Camera Tree: Count Of Items To Import: {0}", _countOfItemsToImport);
			}
			catch (Exception ex)
			{
				_log.WriteError("Import Camera Tree: Exception: {0}", ex.ToString());
			}
		}

		public int GetCountOfItemsToImport()
		{
			return _countOfItemsToImport;
		}

		/// <summary>
		/// Builds the tree depth first, with subgroups before cameras. The progress event fires
		/// once per subgroup after its whole subtree is built, and once per camera only inside
		/// device groups. The root itself fires nothing.
		/// </summary>
		private UITreeExportGroup prepareExportGroup(ServerViqID groupID)
		{
			UICameraGroup cg = _dm.FindCameraGroup(groupID);
			UITreeExportGroup teGroup = new UITreeExportGroup();
			teGroup.Name = cg.Name;
			teGroup.Version = CURRENT_VERSION;
			if (cg.SubgroupIds != null && cg.SubgroupIds.Count > 0)
			{
				teGroup.Kids = new List<UITreeExportNode>();
				foreach (ServerViqID subGroupID in cg.SubgroupIds)
				{
					teGroup.Kids.Add(prepareExportGroup(subGroupID));
					EventsHelper.Fire(EventItemProcessed);
				}
			}

			if (cg.CameraIds != null && cg.CameraIds.Count > 0)
			{
				if (teGroup.Kids == null)
				{
					teGroup.Kids = new List<UITreeExportNode>();
				}
				for (int i = 0; i < cg.CameraIds.Count; i++)
				{
					ServerViqID cameraID = cg.CameraIds[i];

					UITreeExportCamera teCamera = prepareExportCamera(cameraID);
					// Cameras DataManager cannot find are logged and left out of the export.
					if (teCamera != null)
					{
						teGroup.Kids.Add(teCamera);
					}
					// Firing this event for cameras only works if this is a DeviceGroup.
					// This event causes the Progress Dialog to update the % done value.
					// The total amount of work to do is the number of cameras plus the
					// numbers of groups (reported by the prior code when it iterates on
					// the SubgroupIds). That is why this is done within the condition below.
					if (cg is UIDeviceGroup)
					{
						EventsHelper.Fire(EventItemProcessed);
					}
				}
			}

			return teGroup;
		}

		private UITreeExportCamera prepareExportCamera(ServerViqID cameraID)
		{
			UITreeExportCamera teCamera = new UITreeExportCamera();
			teCamera.Version = CURRENT_VERSION;
			UICamera camera = _dm.FindCamera(cameraID);
			if (camera == null || camera.ID == null)
			{
				_log.WriteError("Failed to export camera tree node with ID: {0}", cameraID);
				return null;
			}

			teCamera.ID = camera.ID.ToStringShort();
			teCamera.Name = camera.Name;
			teCamera.Address = camera.IPAddress;
			teCamera.ControlPort = camera.ControlPort;
			teCamera.RtspPort = camera.RtspPort;
			teCamera.WebPort = camera.WebPort;
			teCamera.AudioOutputPort = camera.AudioOutputPort;
			teCamera.ConnectionOptions = camera.ConnectionOptions;
			// Megapixel wins over video server, and video server over channel; when no flag is
			// set, CameraType keeps its default.
			if (camera.IsMegapixel)
			{
				teCamera.CameraType = eCameraType.eHD;
			}
			else if (camera.IsVideoServer)
			{
				teCamera.CameraType = eCameraType.eVideoServer;
			}
			else if (camera.IsChannel)
			{
				teCamera.CameraType = eCameraType.eChannel;
			}

			return teCamera;
		}

		public event GenericEventHandler EventItemProcessed;

		public event GenericEventHandler EventImportCompleted;

		/// <summary>
		/// Second step of an import; it does nothing unless ImportCameraTreeFromFile produced a
		/// group.
		/// </summary>
		public void PopulateCameraTree()
		{
			if (_importGroup != null)
			{
				try
				{
					UICameraGroup rootGroup = _dm.GetRootCameraGroup();
					// The existing tree is deleted before any new node exists; the root object is
					// reused as the import target.
					killCameraGroup(rootGroup, null);

					_log.WriteInfo("Import Camera Tree: will import {0} items", _countOfItemsToImport);

					//hook the event first
					_dm.EventImportCameraCompleted += on_EventImportCameraCompleted;

					// Start the import after a 100 ms delay, so that the
					// Progress Dialog gets the go ahead before UI thread becomes busy...
					// otherwise, the Modal dialog stays greeyd out with 0% Done and gives
					// zero feedback to the user that the process is actually going on.
					MiscUtils.DoAfterMilliseconds(100, new GenericEventHandler(delegate
					{
						// Only versions up to 2 create groups and fill the queue; the worker below
						// starts with whatever ends up queued.
						if (_importGroup.Version <= 2)
						{
							_log.WriteInfo("Importing from file version {0}", _importGroup.Version);

							// just brute force import all at once
							tryImportGroup(_importGroup, null);
						}

						// Reset before the worker starts, so the 300 cap counts only this run's
						// imports.
						_numCurrentlyImported = 0;
						/** bring up the big guns
						 * ImportCamera is not well behaved so this routine doesn't poll appropriately so it can't
						 * detect that ImportCamera has failed
						 ***/
						MiscUtils.DoThread("ImportCameras", 1000000, // 16 minutes
							new GenericEventHandler(delegate
						{
							while (true)
							{
								// Each pass takes the queue head and starts it while fewer than
								// 300 are in flight, otherwise it waits. The loop ends once the
								// queue is empty, including after cancellation clears it, even if
								// imports are still outstanding.
								bool needWait = false;

								lock (_camerasToImport)
								{
									if (_camerasToImport.Count == 0)
									{
										break;
									}
									if (_numCurrentlyImported < MAX_CAMERAS_TO_IMPORT_SIMULTANEOUSLY)
									{
										KeyValuePair<UITreeExportCamera, UICameraGroup> thePair =
											_camerasToImport[0];
										_camerasToImport.RemoveAt(0);
										_numCurrentlyImported++;
										tryImportCamera(thePair.Key, thePair.Value);
									}
									else
									{
										needWait = true;
									}
								}

								// This needs to be outside the previous lock
								if (needWait)
								{
									// Sleeping while holding the lock would stop
									// on_EventImportCameraCompleted from lowering the in-flight
									// count, so no slot could ever free up.
									Thread.Sleep(1000);
								}
							}
						}),
							   new GenericEventHandler<Exception>(delegate(Exception ex)
						{
							// Worker exceptions end the feeding loop and are only logged.
							if (ex != null)
							{
								_log.WriteError("Exception on importing cameras: {0}", ex.Message);
							}
						}),
						ThreadPriority.BelowNormal);

					}));
				}
				catch (Exception ex)
				{
					_log.WriteError("Import Camera Tree: Exception: {0}", ex.ToString());
				}
			}
		}

		/// <summary>
		/// Logs any IDs still marked pending, then empties the set so IsCameraBeingImported no
		/// longer reports them. The per-camera failure lines in _message come from message() during
		/// the import.
		/// </summary>
		public void HarvestResultsOfImport()
		{
			logCamerasBeingImported();

			_disconnectedCameraNames.Clear();
			if (_disconnectedCameraNames.Count > 0)
			{
				_message = string.Format(UIText.Get("CameraTreeImportMessageFormat"), _countOfItemsToImport);
				_disconnectedCameraNames.Sort();// sort by failure type
				// determine column widths
				int width = 0;
				foreach (string name in _disconnectedCameraNames)
				{
					string ipAddress = _diconnectedCameraAddress[name];
					int length = ipAddress.Length;
					if (length > width)
					{
						width = length;
					}
				}
				foreach (string name in _disconnectedCameraNames)
				{
					string ipAddress = _diconnectedCameraAddress[name];
					_message += ipAddress.PadRight(width + 2) + "\t" + name + "\r\n";
				}
			}
			clearCamerasBeingImported();
		}

		public string GetErrorMessage()
		{
			return _message;
		}

		/// <summary>
		/// Deletes post-order: subgroups recursively, then this group's cameras, then the group
		/// itself unless it has no parent. The ID lists are copied so deletions can change the
		/// group's own lists without breaking the loops.
		/// </summary>
		private void killCameraGroup(UICameraGroup group, UICameraGroup dad)
		{
			CyvitixError cyvitixError = null;

			_log.WriteVerbose("||| killCameraGroup: {0}, CameraIDs:", group.Name);
			foreach (ServerViqID cameraID in group.CameraIds)
			{
				_log.WriteDebugCamera("|||     {0}", cameraID.ToStringShort());
			}
			if (group.SubgroupIds != null)
			{
				List<ServerViqID> theSubGroupIds = new List<ServerViqID>();
				theSubGroupIds.AddRange(group.SubgroupIds);
				foreach (ServerViqID subgroupID in theSubGroupIds)
				{
					UICameraGroup subGroup = _dm.FindCameraGroup(subgroupID);
					// Subgroup IDs that no longer resolve are skipped.
					if (subGroup != null)
					{
						killCameraGroup(subGroup, group);
					}
				}
			}

			if (group.CameraIds != null)
			{
				List<ServerViqID> theCameraIDs = new List<ServerViqID>();
				theCameraIDs.AddRange(group.CameraIds);
				foreach (ServerViqID cameraID in theCameraIDs)
				{
					_log.WriteVerbose("||| killCameraGroup {0}: deleting camera: {1}", group.Name, cameraID.ToStringShort());
					_dm.DeleteCameraByID(cameraID);
				}
			}
			if (dad != null)
			{
				_dm.DeleteCameraGroup(group, out cyvitixError);
			}
			_log.WriteVerbose("killCameraGroup: finished deleting: {0}", group.Name);
		}

		/// <summary>
		/// With a null parent, the import goes into the existing root; otherwise a new named
		/// subgroup is created. Camera IDs go into the group's CameraIds at once, while the cameras
		/// themselves are only queued for the worker.
		/// </summary>
		private void tryImportGroup(UITreeExportGroup importGroup, UICameraGroup dad)
		{
			UICameraGroup newGroup = null;
			if (dad == null)
			{
				_log.WriteVerbose("tryImportGroup: Creating ROOT");
				newGroup = _dm.GetRootCameraGroup();
			}
			else
			{
				_log.WriteVerbose("tryImportGroup: CreateNewSubGroup: {0}", importGroup.Name);
				newGroup = dad.CreateNewSubGroup(importGroup.Name);
			}

			if (importGroup.Kids != null)
			{
				List<UITreeExportGroup> subGroups = new List<UITreeExportGroup>();
				List<UITreeExportCamera> cameras = new List<UITreeExportCamera>();

				foreach (UITreeExportNode kid in importGroup.Kids)
				{
					if (kid is UITreeExportGroup)
					{
						// The Contains checks keep a node listed twice in Kids from being
						// processed twice.
						if (!subGroups.Contains(kid as UITreeExportGroup))
						{
							subGroups.Add(kid as UITreeExportGroup);
						}
					}
					else
					{
						if (!cameras.Contains(kid as UITreeExportCamera))
						{
							cameras.Add(kid as UITreeExportCamera);
						}
						ServerViqID cameraID = ServerViqID.CreateFromShortCameraIdString(kid.ID);
						if (!newGroup.CameraIds.Contains(cameraID))
						{
							newGroup.CameraIds.Add(cameraID);
						}
					}
				}

				foreach (UITreeExportGroup subGroup in subGroups)
				{
					// Each subgroup is recursed into after a 100 ms pause.
					Thread.Sleep(100);
					_log.WriteInfo("Import Camera Tree: importing group: {0}", subGroup.Name);
					tryImportGroup(subGroup, newGroup);
				}

				foreach (UITreeExportCamera importCamera in cameras)
				{
					// An ID containing "-" is not queued, although that ID was already added to
					// the group's CameraIds above.
					if (importCamera.ID.Contains("-")) // minus should be in here than id is realtime one and won't be accepted by the server.
					{
						continue;
					}

					KeyValuePair<UITreeExportCamera, UICameraGroup> thePair =
						new KeyValuePair<UITreeExportCamera, UICameraGroup>(importCamera, dad == null ? null : newGroup);

					_camerasToImport.Add(thePair);
				}
			}
			// Each non-root group counts one item toward completion; the root counts none.
			if (dad != null)
			{
				countTowardImportCompletion();
				_log.WriteInfo("Import Camera Tree: imported item {0} - group - {1}", _importedItemsCount, importGroup.Name);
			}
		}

		/// <summary>
		/// Runs on the worker thread under the queue lock. It records the camera's name and target
		/// group under "address:controlPort" (Address "camA", port 80 gives "camA:80") and marks
		/// the ID pending before the asynchronous request starts.
		/// </summary>
		private void tryImportCamera(UITreeExportCamera importCamera, UICameraGroup dad)
		{
			ServerCameraConnection serverConnection = new ServerCameraConnection();
			serverConnection.address = importCamera.Address;
			serverConnection.audioOutputPort = importCamera.AudioOutputPort;
			serverConnection.connectionOptions = importCamera.ConnectionOptions;
			serverConnection.controlPort = importCamera.ControlPort;
			serverConnection.rtspPort = importCamera.RtspPort;
			serverConnection.webPort = importCamera.WebPort;
			string ipAddressAndPort = importCamera.Address + ":" + importCamera.ControlPort;
			_ipAddressPortToName[ipAddressAndPort] = importCamera.Name;
			_ipAddressPortToDesiredGroup[ipAddressAndPort] = dad;

			ImportCameraInfo info = new ImportCameraInfo();
			info.CameraID = ServerViqID.CreateFromShortCameraIdString(importCamera.ID);
			info.CameraName = importCamera.Name;
			info.ConnectionInfo = serverConnection;
			info.ParentGroup = dad;
			info.CameraType = importCamera.CameraType;
			rememberCameraBeingImported(info.CameraID);

			_dm.ImportCameraAsync(info, null);
		}

		/// <summary>
		/// For example, with a total of 7, calls 1 to 6 only report progress; call 7 unsubscribes
		/// from DataManager and fires EventImportCompleted.
		/// </summary>
		private void countTowardImportCompletion()
		{
			_importedItemsCount++;
			EventsHelper.Fire(EventItemProcessed);

			if (_importedItemsCount >= _countOfItemsToImport)
			{
				//release the event
				_dm.EventImportCameraCompleted -= on_EventImportCameraCompleted;
				_log.WriteInfo("Import Camera Tree: Completed: imported {0} items", _importedItemsCount);
				EventsHelper.Fire(EventImportCompleted);
			}
		}

		/// <summary>
		/// Walks the import tree recursively and collects cameras left NOT_CONFIGURED, except those
		/// that failed with a duplicate camera ID or incompatible hardware, together with their
		/// address:port.
		/// </summary>
		private void harvestDisconnectedCameras(UITreeExportGroup exportGroup)
		{
			if (exportGroup != null && exportGroup.Kids != null)
			{
				foreach (UITreeExportNode node in exportGroup.Kids)
				{
					if (node is UITreeExportGroup)
					{
						harvestDisconnectedCameras(node as UITreeExportGroup);
						continue;
					}
					string cameraID = node.ID;
					ServerViqID cameraIDString = ServerViqID.CreateFromShortCameraIdString(cameraID);
					if (cameraIDString != null)
					{
						UICamera camera = _dm.FindCamera(cameraIDString);
						if (camera == null)
						{
							_log.WriteError("Just imported camera {0} and already cannot find it...", cameraID);
							continue;
						}
						if (camera.State == (int)CONFIGURATION_STATE.NOT_CONFIGURED
							&& camera.FailureCode != (int)eSERVER_ERRORIDX.eDuplicateCameraId
							&& camera.FailureCode != (int)eSERVER_ERRORIDX.eIncompatibleHardware)
						{
							UITreeExportCamera exportCamera = node as UITreeExportCamera;
							string ipAddressAndPort = exportCamera.Address + ":" + exportCamera.ControlPort;
							_disconnectedCameraNames.Add(camera.Name);
							_diconnectedCameraAddress[camera.Name] = ipAddressAndPort;
						}
					}
				}
			}
		}

		/// <summary>
		/// The first call starts _message with the header formatted with the item count. Each call
		/// then appends "address:port    name  -  reason"; an empty reason adds no dash.
		/// </summary>
		private void message(string cameraName, string ipAddressAndPort, string reason)
		{
			if (_message == "")
			{
				_message = string.Format(UIText.Get("CameraTreeImportMessageFormat"), _countOfItemsToImport);
			}
			if (reason != "")
			{
				reason = "  -  " + reason;
			}
			string camName = ipAddressAndPort + "    " + cameraName + reason;
			_message += camName + "\r\n";
		}

		public void SubscribeToImportCanceled()
		{
			// this unsubscribe could be perceived as a race condition... lets see how it works
			EventBroadcaster.EventTreeImportCanceled -= on_EventTreeImportCanceled;
			EventBroadcaster.EventTreeImportCanceled += on_EventTreeImportCanceled;
		}

		public void UnsubscribeFromImportCanceled()
		{
			EventBroadcaster.EventTreeImportCanceled -= on_EventTreeImportCanceled;
		}

		// The HashSet just stores un-truthfull keys (key may be present and value may be false).
		// We use it to find out if a camera is in the process of being imported.
		// At the end of the export/import process, we verify that this hash table is empty.
		// A camera could be left in the hash table as somebody on the import side may forget
		// calling ALSO the DataManager.Methods, and so those methods wouldn't be able to launch
		// the corresponding Event. And if a camera was lingering on this HashSet, then the first
		// time the user goes to open it, FV3 will complain that the camera is already being imported.
		private static HashSet<string> _importedCameraIds = new HashSet<string>();

		/// <summary>
		/// The set is static, so marks, removals and clears are shared by every instance.
		/// </summary>
		private void rememberCameraBeingImported(ServerViqID cameraID)
		{
			if (cameraID != null)
			{
				string cameraIdString = cameraID.ToStringShort();
				if (! string.IsNullOrEmpty(cameraIdString))
				{
					lock (_importedCameraIds)
					{
						_importedCameraIds.Add(cameraIdString);
					}
				}
			}
		}

		private void forgetCameraBeingImported(ServerViqID cameraID)
		{
			if (cameraID != null)
			{
				string cameraIdString = cameraID.ToStringShort();
				if (! string.IsNullOrEmpty(cameraIdString))
				{
					lock (_importedCameraIds)
					{
						_importedCameraIds.Remove(cameraIdString);
					}
				}
			}
		}

		private void clearCamerasBeingImported()
		{
			lock (_importedCameraIds)
			{
				_importedCameraIds.Clear();
			}
		}

		/// <summary>
		/// Joins the remaining IDs with ", " under the lock, then logs outside it.
		/// </summary>
		private void logCamerasBeingImported()
		{
			string content = "";

			lock (_importedCameraIds)
			{
				foreach (string cameraIdString in _importedCameraIds)
				{
					if (content != "")
					{
						content += ", ";
					}
					content += cameraIdString;
				}
			}

			// Log any that are left in the hash set
			if (content == "")
			{
				_log.WriteVerbose("After import all cameras are deemed processed.");
			}
			else
			{
				_log.WriteVerbose("After import some cameras are still deemed in process: {0}", content);
			}
		}

		/// <summary>
		/// Handles one finished camera import. It clears the pending mark, using the camera's own
		/// ID or, when no camera came back, the requested ID. It appends a report line chosen by
		/// ErrorId, then always counts the item and frees an in-flight slot so the worker can start
		/// another.
		/// </summary>
		private void on_EventImportCameraCompleted(UICamera camera, ImportCameraInfo info, CyvitixError cyvitixError)
		{
			if (camera == null)
			{
				if (info != null)
				{
					forgetCameraBeingImported(info.CameraID);
				}
			}
			else
			{
				forgetCameraBeingImported(camera.ID);
			}

			ServerCameraConnection serverInfo = null;
			string theCameraName = "";
			string theAddressAndPort = "";

			if (info == null)
			{
				_log.WriteError("Import Camera Tree: ImportCameraInfo is null");
			}
			else
			{
				serverInfo = info.ConnectionInfo;
				if (serverInfo != null)
				{
					theAddressAndPort = serverInfo.address + ":" + serverInfo.controlPort;
					if (_ipAddressPortToName.ContainsKey(theAddressAndPort))
					{
						theCameraName = _ipAddressPortToName[theAddressAndPort];
					}
				}
				UICameraGroup desiredGroup = info.ParentGroup;

				theCameraName = info.CameraName;
				if (cyvitixError != null)
				{
					_log.WriteVerbose("--- Import Camera Tree: ImportCameraAsync  event handler --- error");

					if (cyvitixError.ErrorId == "SrvErrDuplicateCameraId")
					{
						message(theCameraName, theAddressAndPort, "duplicate ID");
					}
					else if (cyvitixError.ErrorId == "SrvErrCanNotConnect")
					{
						cyvitixError.LogError();
						message(theCameraName, theAddressAndPort, UIText.Get("CannotConnectReason"));
					}
					else if (cyvitixError.ErrorId == "SrvErrIncompatibleVersion")
					{
						cyvitixError.LogError();
						message(theCameraName, theAddressAndPort, UIText.Get("ServerTooOldReason"));
					}
					else if (camera == null)
					{
						_log.WriteError("camera " + theCameraName + " replaced or missing");
						message(theCameraName, theAddressAndPort, UIText.Get("CameraReplacedOrMissingReason"));
					}
					else
					{
						_log.WriteError(UIText.Get("ErrCameraAddFailed"));
						message(theCameraName, theAddressAndPort, UIText.Get("UnspecifiedReason"));
					}
				}
				else
				{
					_log.WriteVerbose("--- Import Camera Tree: ImportCameraAsync event handler --- OK");
					Logger.Assert(camera != null, "No server error reported but camera is null");
				}
			}

			// Counting happens before the slot is freed, so the completion event can fire while
			// the worker is still running.
			countTowardImportCompletion();

			lock (_camerasToImport)
			{
				_numCurrentlyImported--;
			}

			// The log prefers the actual camera name; a name that differs from the requested one
			// is logged as an error.
			if (camera != null)
			{
				if (theCameraName != "" && theCameraName != camera.Name)
				{
					_log.WriteError("Import Camera Tree: imported camera should be '{0}' but actual camera name is '{1}'",
						theCameraName, camera.Name);
				}
				theCameraName = camera.Name;
			}
			_log.WriteInfo("Import Camera Tree: imported item {0} - camera - {1} - {2}", _importedItemsCount, theCameraName, theAddressAndPort);
		}

		private void on_EventTreeImportCanceled()
		{
			// Emptying the queue ends the worker loop; imports already started still report
			// through the completion handler.
			lock (_camerasToImport)
			{
				_camerasToImport.Clear();
			}
		}
	}
}
