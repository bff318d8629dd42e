/*
 * Coordinates a master process with the separate extended-live-view processes it launches, and
 * lets the two sides exchange commands as peer-to-peer server notifications. In the master,
 * StartExtendedView spawns a child with its view ID, user name and session ID on the command line
 * and the password on standard input. The child then reports its own session ID with
 * NotifyExtensionStarted, and only after that can the Command* and Broadcast* methods reach it.
 * Child-to-master messages carry the sender's instance ID first, so the master can tell which view
 * spoke, while master-to-child messages carry only the payload. Incoming notifications are raised
 * as the public events, and a process exit or CloseExtendedView clears the three maps that tie
 * view IDs, process IDs and child sessions together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;


namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Process-wide singleton obtained through GetInstance; the same class runs in both roles and
    /// picks its behaviour from MiscUtils.IsMasterProcess at each call.
    /// </summary>
    public class ExtendedViewManager
    {
        /// <summary>
        /// Caps how many views may run at once and is also the highest view ID handed out, since
        /// IDs are searched from 1 up to this value.
        /// </summary>
        public const int MAX_EXTENDED_LIVE_VIEW_NUMBER = 1;

        /// <summary>
        /// Created lazily by GetInstance and never replaced afterwards.
        /// </summary>
        private static ExtendedViewManager _instance;


        /// <summary>
        /// Raised in a child process when the master sends the matching command without a payload.
        /// </summary>
        public event GenericEventHandler EventRestoreSizeCommand;
        public event GenericEventHandler EventUpdateIQTrackConfigCommand;
        public event GenericEventHandler EventUpdatePreferencesCommand;

        /// <summary>
        /// Raised in a child process for master commands that name one camera, or a list of cameras
        /// for AddSeveralCameras, parsed from the notification parameter.
        /// </summary>
        public event GenericEventHandler<ServerViqID> EventAddCameraCommand;
        public event GenericEventHandler<List<ServerViqID>> EventAddSeveralCamerasCommand;
        public event GenericEventHandler<ServerViqID> EventCloseCameraCommand;
        public event GenericEventHandler<ServerViqID> EventDisableAlarmsCommand;
        public event GenericEventHandler<ServerViqID> EventEnableAlarmsCommand;

        /// <summary>
        /// Raised in the master; the int is the view ID of the child that sent or caused the
        /// message.
        /// </summary>
        public event GenericEventHandler<int> EventExtensionStarted;
        public event GenericEventHandler<int> EventExtensionClosed;
        public event GenericEventHandler<int, ServerViqID> EventCameraAdded;
        public event GenericEventHandler<int, ServerViqID> EventCameraRemoved;
        public event GenericEventHandler<int, int[,]> EventAvailableSpaceChanged;
        public event GenericEventHandler<int, ServerViqID> EventInformationCommand;
        public event GenericEventHandler<int, ServerViqID> EventLocateDeviceCommand;
        public event GenericEventHandler<int, ServerViqID> EventIgnoreAlarmsCommand;
        public event GenericEventHandler<int, ServerViqID> EventMonitorAlarmsCommand;
        public event GenericEventHandler<int, ServerViqID> EventConfigureCameraCommand;
        public event GenericEventHandler<int, ServerViqID> EventConfigureRulesCommand;
        public event GenericEventHandler<int, ServerViqID> EventConfigureRegionsCommand;
        public event GenericEventHandler<int, ServerViqID> EventConfigureIQTrackCommand;
        public event GenericEventHandler<int, ServerViqID> EventReconnectCommand;
        public event GenericEventHandler<int, ServerViqID> EventEditConnectionCommand;
        public event GenericEventHandler<int, ServerViqID> EventForceLoginCommand;
        public event GenericEventHandler<int, ServerViqID> EventReviewConnectionsCommand;
        public event GenericEventHandler<int, ServerViqID> EventLoginToCameraCommand;
        public event GenericEventHandler<int, ServerViqID> EventLogoutfromCameraCommand;
        public event GenericEventHandler<int, ServerViqID> EventAdvancedCommand;
        /// <summary>
        /// Raised in both roles: the master passes the sending child's view ID, while a child
        /// always passes 0.
        /// </summary>
        public event GenericEventHandler<int> EventCleanAfterLiveVideoDragCommand;

        /// <summary>
        /// Raised in the master once the last tracked view has been removed from
        /// _childIdToExtendedView.
        /// </summary>
        public event GenericEventHandler EventAllExtensionsClosed;


        /// <summary>
        /// Double-checked creation: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from building two managers.
        /// </summary>
        public static ExtendedViewManager GetInstance()
        {
            if (_instance == null)
            {
                lock(typeof(ExtendedViewManager))
                {
                    if (_instance == null)
                    {
                        _instance = new ExtendedViewManager();
                    }
                }
            }
            return _instance;
        }



        /// <summary>
        /// True as soon as a process has been started, even before that child has reported its
        /// session ID, because it counts launched processes rather than registered sessions.
        /// </summary>
        public bool IsExtendedViewOpen
        {
            get { return _childIdToExtendedView.Count > 0; }
        }



        // The key is ID of extended view, (int), value is the Process object for this extended view.
        private Dictionary<int, Process> _childIdToExtendedView = new Dictionary<int, Process>();

        // The key is process Id (from Process object), value is the extended view ID.
        private Dictionary<int, int> _elvProcessIdToChildId = new Dictionary<int, int>();

        // The key is ID of child process, value is child session ID.
        private Dictionary<int, String> _childIdToChildSessionID = new Dictionary<int, String>();

        /// <summary>
        /// Carries both directions of peer-to-peer traffic and supplies this process's own session
        /// ID.
        /// </summary>
        private WebServiceWrapper _wsw = WebServiceWrapper.GetInstance();
        /// <summary>
        /// Reassigned in StartExtendedView so that it picks up the current logger singleton.
        /// </summary>
        private Logger _log = Logger.GetInstance();



        /// <summary>
        /// Only a child subscribes here, so that it can receive master commands from the start. The
        /// master subscribes later, in StartExtendedView, just before its first child exists.
        /// </summary>
        private ExtendedViewManager()
        {
            if (!MiscUtils.IsMasterProcess)
            {                
                _wsw.EventPeerToPeerMessage += new GenericEventHandler<ServerNotification>(on_EventPeerToPeerMessage);                
            }
        }



        /// <summary>
        /// Returns false with viewId -1 when called outside the master, and false with viewId set
        /// to MAX_EXTENDED_LIVE_VIEW_NUMBER when every slot is taken. On success viewId is the new
        /// child's ID, but the child cannot receive commands until its ExtensionStarted message has
        /// been processed.
        /// </summary>
        public bool StartExtendedView(string executableFilePath, out int viewId)
        {
            viewId = -1;
            if (!MiscUtils.IsMasterProcess)
            {
                Logger.Fail("Starting Extended Live View not from a master process");
                return false;
            }

            _log = Logger.GetInstance();    // Refresh logger singleton.

            if (_childIdToExtendedView == null)
            {
                _childIdToExtendedView = new Dictionary<int,Process>();
            }
            // With the limit at 1, a second call while a view is running stops here and never
            // launches a process.
            if (_childIdToExtendedView.Count >= MAX_EXTENDED_LIVE_VIEW_NUMBER)
            {
                viewId = MAX_EXTENDED_LIVE_VIEW_NUMBER;
                return false;
            }

            // Find new ID of the extended view. Reuse empty ID that
            // would have been left by previously closed ELV.
            int childId = 1;
            // Picks the lowest free ID; with the limit at 1 and no views open, the loop stops at
            // once with childId = 1.
            for (; childId <= MAX_EXTENDED_LIVE_VIEW_NUMBER; childId++)
            {
                if (!_childIdToExtendedView.ContainsKey(childId))
                {
                    break;
                }
            }

            // Removing before adding keeps exactly one subscription across repeated starts,
            // because removing a delegate with the same target and method cancels the earlier one.
            _wsw.EventPeerToPeerMessage -= new GenericEventHandler<ServerNotification>(on_EventPeerToPeerMessage);
            _wsw.EventPeerToPeerMessage += new GenericEventHandler<ServerNotification>(on_EventPeerToPeerMessage);
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = executableFilePath;
            // The password goes to the child through its standard input, not its command line.
            psi.UseShellExecute = false;
            // Redirecting standard input needs UseShellExecute set to false, so the process is
            // started directly rather than through the shell.
            psi.RedirectStandardInput = true;
            SecurityManager sm = SecurityManager.GetInstance();
            // The child reads these as four space-separated words: the literal mode marker, its
            // view ID, the login user name and the master's session ID, which the child uses to
            // address its messages back.
            psi.Arguments = string.Format("{0} {1} {2} {3}",
				"EXTENDEDVIEW",
                childId,
                sm.CurrentLoginUsername,
                _wsw.SessionID
                );
            _log.WriteInfo("Starting Extended Live View #{0}", childId);
            Process newProcess = Process.Start(psi);
            if (newProcess != null)
            {
                // Exactly one line is written and the stream is then closed, so the child sees end
                // of input after reading the password.
                newProcess.StandardInput.WriteLine(sm.CurrentLoginPassword);
                newProcess.StandardInput.Close();
                // Without EnableRaisingEvents the Exited handler would not be called, and a view
                // that exits by itself would stay in the maps.
                newProcess.EnableRaisingEvents = true;
                newProcess.Exited += new EventHandler(on_ExtendedViewExited);

                // The reverse map lets on_ExtendedViewExited find the view ID from the Process
                // object passed to it.
                _elvProcessIdToChildId[newProcess.Id] = childId;

                _childIdToExtendedView[childId] = newProcess;
                viewId = childId;
            }
            return true;
        }



        /// <summary>
        /// Kills the child if it is tracked, ignoring any exception such as one from a process that
        /// has already exited, and then always runs the same cleanup as a natural exit. An unknown
        /// ID is only logged, but EventExtensionClosed is still raised for it.
        /// </summary>
        public void CloseExtendedView(int viewId)
        {
            if (_childIdToExtendedView.ContainsKey(viewId))
            {
                _log.WriteInfo("CloseExtendedView: {0}", viewId);

                Process p = _childIdToExtendedView[viewId];
                try
                {
                    p.Kill();
                }

                catch
                { }
            }

            else
            {
                _log.WriteWarning("CloseExtendedView failed: unknown extension ID: {0}", viewId);
            }
            // The cleanup removes the process-ID mapping, so an Exited event that arrives after
            // this for the killed process finds no entry and does not raise EventExtensionClosed a
            // second time.
            handleExtensionProcessExited(viewId);
        }



        public void CloseAllExtensions()
        {
            // The keys are copied first because CloseExtendedView removes entries, and changing a
            // Dictionary while enumerating it throws InvalidOperationException.
            List<int> viewIdList = new List<int>();
            foreach (int viewId in _childIdToExtendedView.Keys)
            {
                viewIdList.Add(viewId);
            }
            foreach (int viewId in viewIdList)
            {
                CloseExtendedView(viewId);
            }
        }



        /// <summary>
        /// Kills every tracked child that has not yet exited, without touching the maps or raising
        /// any events. Each process is handled in its own try block so that one failure is logged
        /// and the loop moves on to the rest.
        /// </summary>
        public void RudelyKillAllExtensions()
        {
            _log.Write("RudelyKillAllExtensions");

            if (_childIdToExtendedView != null)
            {
                foreach (Process p in _childIdToExtendedView.Values)
                {
                    try
                    {
                        _log.Write("RudelyKillAllExtensions: process: {0}", p.Id);

                        if (!p.HasExited)
                        {
                            _log.Write("RudelyKillAllExtensions: kill process: {0}", p.Id);                           
                            p.Kill();   // that's why it is "rudely": no clenup of any kind.
                            _log.Write("RudelyKillAllExtensions: killed process: {0}", p.Id);                           
                            // Waits at most one second for the killed process to finish exiting
                            // before moving on to the next one.
                            p.WaitForExit(1000);
                            _log.Write("RudelyKillAllExtensions: killed process: {0} and waited for exit.", p.Id);                           
                        }
                    }

                    catch (Exception ex)
                    {
                        _log.WriteError("RudelyKillAllExtensions: Exception: {0}", ex.Message);
                    }
                }
            }
        }



        /// <summary>
        /// The Command* methods in this group run in the master and address one child; they return
        /// false if this is not the master or if that child has not reported its session yet.
        /// </summary>
        public bool CommandRestoreSize(int viewId)
        {
            return sendCommandToChildAsync(viewId, MessageType.RestoreSize, null);
        }



        public bool CommandAddCamera(int viewId, ServerViqID cameraId)
        {
            return sendCommandToChildAsync(viewId, MessageType.AddCamera, cameraId);
        }



        public bool CommandAddSeveralCameras(int viewId, List<ServerViqID> cameraIDs)
        {
            return sendCommandToChildAsync(viewId, MessageType.AddSeveralCameras, cameraIDs);
        }




        public bool CommandCloseCamera(int viewId, ServerViqID cameraId)
        {
            return sendCommandToChildAsync(viewId, MessageType.CloseCamera, cameraId);
        }




        /// <summary>
        /// Sends EnableAlarms when indeed is true and DisableAlarms otherwise to every tracked
        /// view. Views whose session is still unknown are skipped inside sendCommandToChildAsync,
        /// which logs an error for each one.
        /// </summary>
        public void BroadcastCommandEnableAlarms(ServerViqID cameraId, bool indeed)
        {
            if (!MiscUtils.IsMasterProcess)
            {
                Logger.Fail("Broadcasting master command not from the master");
                return;
            }
            foreach (int viewId in _childIdToExtendedView.Keys)
            {
                if (indeed)
                {
                    sendCommandToChildAsync(viewId, MessageType.EnableAlarms, cameraId);
                }
                else
                {
                    sendCommandToChildAsync(viewId, MessageType.DisableAlarms, cameraId);
                }
            }            
        }



        /// <summary>
        /// Sends a payload-free command to every tracked view, which raises
        /// EventUpdateIQTrackConfigCommand in each child that has a registered session.
        /// </summary>
        public void BroadcastCommandUpdateIQTrackConfig()
        {
            if (!MiscUtils.IsMasterProcess)
            {
                Logger.Fail("Broadcasting UpdateIQTrackConfig command not from the master");
                return;
            }
            foreach (int viewId in _childIdToExtendedView.Keys)
            {
                sendCommandToChildAsync(viewId, MessageType.UpdateIQTrackConfig, null);
            }
        }



        /// <summary>
        /// Works the same way as the IQTrack broadcast above, but raises
        /// EventUpdatePreferencesCommand in each child instead.
        /// </summary>
        public void BroadcastCommandUpdatePreferences()
        {
            if (!MiscUtils.IsMasterProcess)
            {
                Logger.Fail("Broadcasting UpdatePreferences command not from the master");
                return;
            }
            foreach (int viewId in _childIdToExtendedView.Keys)
            {
                sendCommandToChildAsync(viewId, MessageType.UpdatePreferences, null);
            }
        }




        /// <summary>
        /// Sent by the child to register itself with the master. The parameter becomes
        /// "&lt;instanceId&gt; &lt;childSessionId&gt;", which the master stores so that it can
        /// address commands back to this child. The success argument is not part of the message.
        /// </summary>
        public bool NotifyExtensionStarted(string success)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.ExtensionStarted, _wsw.SessionID);
        }



        /// <summary>
        /// The Notify* and Command* methods from here on run in a child and forward a camera action
        /// to the master, which raises the matching master-side event with this child's view ID.
        /// </summary>
        public bool NotifyCameraAdded(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.CameraAdded, cameraId);
        }



        public bool NotifyCameraRemoved(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.CameraRemoved, cameraId);
        }



        /// <summary>
        /// Flattens the grid row by row into comma-separated values, e.g. {{1,0},{0,1}} becomes
        /// "1,0,0,1". The master splits the parameter on spaces, so the list must not contain any,
        /// and it reads exactly 4x4 = 16 values back.
        /// </summary>
        public bool NotifyAvailableSpaceChanged(int[,] slotGrid)
        {
            StringBuilder sb = new StringBuilder();
            // GetUpperBound gives the last index of each dimension, hence the <= comparisons; a
            // 4x4 grid runs both indices from 0 to 3.
            for (int rowIdx = 0; rowIdx <= slotGrid.GetUpperBound(0); rowIdx++)
            {
                for (int colIdx = 0; colIdx <= slotGrid.GetUpperBound(1); colIdx++)
                {
                    if (sb.Length == 0)
                    {
                        sb.Append(slotGrid[rowIdx, colIdx].ToString());
                    }

                    else
                    {
                        sb.AppendFormat(",{0}", slotGrid[rowIdx, colIdx]);
                    }
                }
            }
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.AvailableSpaceChanged, sb.ToString());
        }




        public bool CommandInformation(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.Information, cameraId);
        }

        

        public bool CommandLocateDevice(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.LocateDevice, cameraId);
        }



        public bool CommandIgnoreAlarms(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.IgnoreAlarms, cameraId);
        }



        public bool CommandMonitorAlarms(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.MonitorAlarms, cameraId);
        }



        public bool CommandConfigureCamera(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.ConfigureCamera, cameraId);
        }



        public bool CommandConfigureRules(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.ConfigureRules, cameraId);
        }



        public bool CommandConfigureRegions(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.ConfigureRegions, cameraId);
        }

        

        public bool CommandConfigureIQTrack(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.ConfigureIQTrack, cameraId);
        }



        public bool CommandReconnect(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.Reconnect, cameraId);
        }



        public bool CommandEditConnection(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.EditConnection, cameraId);
        }



        public bool CommandForceLogin(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.ForceLogin, cameraId);
        }



        public bool CommandReviewConnections(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.ReviewConnections, cameraId);
        }



        public bool CommandLoginToCamera(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.LoginToCamera, cameraId);
        }



        public bool CommandLogoutFromCamera(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.LogoutfromCamera, cameraId);
        }



        public bool CommandAdvanced(ServerViqID cameraId)
        {
            return sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.Advanced, cameraId);
        }



        /// <summary>
        /// In a child, this only asks the master to broadcast, sending just the instance ID, which
        /// reaches the master as EventCleanAfterLiveVideoDragCommand with that view's ID. In the
        /// master, the command goes to every tracked view except exceptViewId, so the view that
        /// started the drag is not told again.
        /// </summary>
        public void BroadcastCommandCleanAfterLiveVideoDrag(int exceptViewId)
        {
            if (!MiscUtils.IsMasterProcess)
            {
                _log.WriteVerbose("Sending CleanAfterLiveVideoDrag to Master");
                sendMessageToMasterAsync(MiscUtils.InstanceID, MessageType.CleanAfterLiveVideoDrag, null);
                return;
            }
            else
            {
                foreach (int viewId in _childIdToExtendedView.Keys)
                {
                    _log.WriteVerbose("Sending CleanAfterLiveVideoDrag to " + exceptViewId);
                    if (viewId != exceptViewId)
                    {
                        sendCommandToChildAsync(viewId, MessageType.CleanAfterLiveVideoDrag, null);
                    }
                }
            }
        }




        /// <summary>
        /// Builds a peer-to-peer notification addressed to the child's recorded session. The
        /// parameter is empty for null, the short form of a single camera, or a comma-separated
        /// list of short forms; parameters of any other type are sent as an empty string. The
        /// return value reflects only the checks at the top, not the outcome of the send.
        /// </summary>
        private bool sendCommandToChildAsync(int childId, MessageType command, Object param)
        { 
            if (!MiscUtils.IsMasterProcess)
            {
                _log.WriteError("Attempt to send master message {0} by a child process {1}",
                    (int)command, MiscUtils.InstanceID);
                return false;
            }
            // A child gets an entry here only after its ExtensionStarted message has been
            // processed, so commands sent just after StartExtendedView can be refused.
            if (!_childIdToChildSessionID.ContainsKey(childId))
            {
                _log.WriteError("Attempt to send message to unknown child {0}", childId);
                return false;
            }
            ServerNotification notif = new ServerNotification();
            notif.notificationType = (int)WebServiceWrapper.NotificationType.PEER_TO_PEER;
            notif.objectType = (int)command;
            notif.sessionId = _childIdToChildSessionID[childId];  // This is child session.
            String paramString = "";
            if (param != null)
            {
                if (param is ServerViqID)
                {
                    ServerViqID cameraId = param as ServerViqID;
                    paramString = cameraId.ToStringShort();
                    notif.objectId = cameraId;
                }
                else if (param is List<ServerViqID>)
                {
                    List<ServerViqID> cameraIDs = param as List<ServerViqID>;
                    // An empty list leaves the parameter empty and objectId unset.
                    if (cameraIDs.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();

                        foreach (ServerViqID cameraId in cameraIDs)
                        {
                            if (sb.Length == 0)
                            {
                                sb.Append(cameraId.ToStringShort());
                            }
                            else
                            {
                                sb.AppendFormat(",{0}", cameraId.ToStringShort());
                            }
                        }
                        paramString = sb.ToString();
                        notif.objectId = cameraIDs[0]; // Parameter is all of them as text, objectId - is on of them.
                    }
                }
            }
            notif.parameter = paramString;

            _log.WriteVerbose("Sending command {0} to child process. Data: {1}", command.ToString(), paramString);
            _wsw.SendPeerToPeerMessageAsync(notif);
            return true;
        }



        /// <summary>
        /// Every message begins with this process's instance ID, so the master can find the sending
        /// view. The result is "&lt;id&gt;" for a null payload, "&lt;id&gt; &lt;short camera
        /// id&gt;" for a camera, and "&lt;id&gt; &lt;text&gt;" for anything else, using that
        /// value's ToString. Fails only when no master session ID is known.
        /// </summary>
        private bool sendMessageToMasterAsync(int childId, MessageType notice, Object param)
        {
            if (MiscUtils.MasterSessionID == null || MiscUtils.MasterSessionID == "")
            {
                _log.WriteError("Cannot send message to master: unknown master ID");
                return false;
            }
            ServerNotification notif = new ServerNotification();
            notif.notificationType = (int)WebServiceWrapper.NotificationType.PEER_TO_PEER;
            notif.objectType = (int)notice;
            notif.sessionId = MiscUtils.MasterSessionID;
            String paramString = MiscUtils.InstanceID.ToString();
            if (param != null)
            {
                if (param is ServerViqID)
                {
                    ServerViqID cameraId = param as ServerViqID;
                    paramString += " " + cameraId.ToStringShort();
                    notif.objectId = cameraId;
                }
                else
                {
                    paramString += " " + param;
                }
            }
            notif.parameter = paramString;

            _log.WriteVerbose("Sending message {0} to master process. Data: {1}", notice.ToString(), paramString);
            _wsw.SendPeerToPeerMessageAsync(notif);
            return true;
        }



        /// <summary>
        /// Shared cleanup for a kill and for a natural exit. The process-ID entry has to be removed
        /// first, while the Process object can still be fetched from _childIdToExtendedView. The
        /// other two maps are cleared even if the view was never in the first one.
        /// </summary>
        private void handleExtensionProcessExited(int extensionId)
        {
            if (_childIdToExtendedView.ContainsKey(extensionId))
            {
                Process p = _childIdToExtendedView[extensionId];
                _elvProcessIdToChildId.Remove(p.Id);
            }
            _childIdToChildSessionID.Remove(extensionId);
            _childIdToExtendedView.Remove(extensionId);            
            EventsHelper.Fire(EventExtensionClosed, extensionId);
            // The all-closed event follows the per-view event, and fires only when this removal
            // leaves no tracked views.
            if (_childIdToExtendedView.Count == 0)
            {
                EventsHelper.Fire(EventAllExtensionsClosed);
            }
        }



        /// <summary>
        /// Runs when a child process exits. Only processes still present in the reverse map are
        /// handled, so a view already cleaned up by CloseExtendedView is ignored here.
        /// </summary>
        private void on_ExtendedViewExited(object sender, EventArgs e)
        {
            Process p = sender as Process;
            if (p != null && _elvProcessIdToChildId.ContainsKey(p.Id))
            {
                int extensionId = _elvProcessIdToChildId[p.Id];

                handleExtensionProcessExited(extensionId);
            }
        }



        /// <summary>
        /// Handles every peer-to-peer notification: the master reads it as a report from a child,
        /// and a child reads it as a command from the master.
        /// </summary>
        private void on_EventPeerToPeerMessage(ServerNotification notif)
        {
            if (notif == null)
            {
                Logger.Fail("Null PTP_MESSAGE received");
                return;
            }
            int messageType = notif.objectType;
            String data = notif.parameter;

            if (MiscUtils.IsMasterProcess)
            {
                processChildMessage(messageType, data);
            }
            else
            {
                processMasterCommand(messageType, data);
            }
        }



        /// <summary>
        /// Expects data in the form "&lt;viewId&gt;" or "&lt;viewId&gt; &lt;payload&gt;", as built
        /// by sendMessageToMasterAsync. The second word is tried as a short camera ID for every
        /// message type, though only the camera-related cases use the result.
        /// </summary>
        private void processChildMessage(int messageType, String data)
        {
            _log.WriteVerbose("Processing P-t-P child message {0}: data: '{1}'",
                (MessageType)messageType, data);

            char[] splitSeparators = new char[] { ' ' };
            String[] dataParts = data.Split(splitSeparators);
            int extensionId = -1;
            MiscUtils.ConvertTextToInt32(dataParts[0], out extensionId);
            ServerViqID cameraId = null;
            if (dataParts.Length > 1)
            {
                cameraId = ServerViqID.CreateFromShortCameraIdString(dataParts[1]);
            }

            switch ((MessageType)messageType)
            {
                // A repeated start report for a view that is already registered breaks the
                // assertion. The session is recorded and EventExtensionStarted raised only when
                // the report actually carries a session ID.
                case MessageType.ExtensionStarted:
                    Logger.Assert(!_childIdToChildSessionID.ContainsKey(extensionId), "Duplicate key in _childIdToChildSessionID");
                    if (dataParts.Length > 1)
                    {
                        _childIdToChildSessionID[extensionId] = dataParts[1];
                        EventsHelper.Fire(EventExtensionStarted, extensionId);
                    }
                    break;

                case MessageType.CameraAdded:
                    EventsHelper.Fire(EventCameraAdded, extensionId, cameraId);
                    break;

                case MessageType.CameraRemoved:
                    EventsHelper.Fire(EventCameraRemoved, extensionId, cameraId);
                    break;

                case MessageType.AvailableSpaceChanged:
                    if (dataParts.Length > 1)
                    {
                        String slotTableParts = dataParts[1];
                        // Rebuilds a fixed 4x4 grid whatever size the child sent. Value i of the
                        // list lands at row i / 4, column i % 4, so index 11 goes to row 2, column
                        // 3, matching 4 * rowIdx + colIdx.
                        int[,] slotGrid = new int[4, 4];
                        String[] slotStrings = slotTableParts.Split(new char[] { ',' });
                        Logger.Assert(slotStrings.Length == 16, "Invalid number of slots");
                        int intValue;
                        for (int rowIdx = 0; rowIdx < 4; rowIdx++)
                        {
                            for (int colIdx = 0; colIdx < 4; colIdx++)
                            {
                                int slotStringIdx = 4 * rowIdx + colIdx;
                                MiscUtils.ConvertTextToInt32(slotStrings[slotStringIdx], out intValue);
                                slotGrid[rowIdx, colIdx] = intValue;
                            }
                        }
                        EventsHelper.Fire(EventAvailableSpaceChanged, extensionId, slotGrid);
                    }
                    break;

                case MessageType.Information:
                    EventsHelper.Fire(EventInformationCommand, extensionId, cameraId);
                    break;

                case MessageType.LocateDevice:
                    EventsHelper.Fire(EventLocateDeviceCommand, extensionId, cameraId);
                    break;

                case MessageType.IgnoreAlarms:
                    EventsHelper.Fire(EventIgnoreAlarmsCommand, extensionId, cameraId);
                    break;

                case MessageType.MonitorAlarms:
                    EventsHelper.Fire(EventMonitorAlarmsCommand, extensionId, cameraId);
                    break;

                case MessageType.ConfigureCamera:
                    EventsHelper.Fire(EventConfigureCameraCommand, extensionId, cameraId);
                    break;

                case MessageType.ConfigureRules:
                    EventsHelper.Fire(EventConfigureRulesCommand, extensionId, cameraId);
                    break;

                case MessageType.ConfigureRegions:
                    EventsHelper.Fire(EventConfigureRegionsCommand, extensionId, cameraId);
                    break;

                case MessageType.ConfigureIQTrack:
                    EventsHelper.Fire(EventConfigureIQTrackCommand, extensionId, cameraId);
                    break;

                case MessageType.Reconnect:
                    EventsHelper.Fire(EventReconnectCommand, extensionId, cameraId);
                    break;

                case MessageType.EditConnection:
                    EventsHelper.Fire(EventEditConnectionCommand, extensionId, cameraId);
                    break;
                
                case MessageType.ForceLogin:
                    EventsHelper.Fire(EventForceLoginCommand, extensionId, cameraId);
                    break;

                case MessageType.ReviewConnections:
                    EventsHelper.Fire(EventReviewConnectionsCommand, extensionId, cameraId);
                    break;

                case MessageType.LoginToCamera:
                    EventsHelper.Fire(EventLoginToCameraCommand, extensionId, cameraId);
                    break;

                case MessageType.LogoutfromCamera:
                    EventsHelper.Fire(EventLogoutfromCameraCommand, extensionId, cameraId);
                    break;

                case MessageType.Advanced:
                    EventsHelper.Fire(EventAdvancedCommand, extensionId, cameraId);
                    break;

                case MessageType.CleanAfterLiveVideoDrag:
                    EventsHelper.Fire(EventCleanAfterLiveVideoDragCommand, extensionId);
                    break;

                default:
                    _log.WriteWarning("Invalid message from child {0}: {1}", extensionId, messageType);
                    break;
            }
        }



        /// <summary>
        /// Data here has no sender prefix: it is empty, one short camera ID, or a comma-separated
        /// list of them, as built by sendCommandToChildAsync.
        /// </summary>
        private void processMasterCommand(int messageType, String data)
        {
            String message = string.Format("Processing P-t-P master command {0}",  messageType);
            if (data != null)
            {
                message += ": data: " + data;
            }

            _log.WriteVerbose(message);

            // Parsed up front from the whole parameter, but only the single-camera cases below use
            // this value.
            ServerViqID cameraId = ServerViqID.CreateFromShortCameraIdString(data);
            switch ((MessageType)messageType)
            {
                case MessageType.RestoreSize:
                    EventsHelper.Fire(EventRestoreSizeCommand);
                    break;

                case MessageType.UpdateIQTrackConfig:
                    EventsHelper.Fire(EventUpdateIQTrackConfigCommand);
                    break;

                case MessageType.UpdatePreferences:
                    EventsHelper.Fire(EventUpdatePreferencesCommand);
                    break;

                case MessageType.AddCamera:
                    EventsHelper.Fire(EventAddCameraCommand, cameraId);
                    break;

                case MessageType.AddSeveralCameras:
                    // Each comma-separated short ID becomes one list entry, in the same order the
                    // master sent them.
                    string[] csvIDs = data.Split(new char[]{','});
                    List<ServerViqID> cameraIDs = new List<ServerViqID>();
                    foreach(string csvID in csvIDs)
                    {
                        ServerViqID id = ServerViqID.CreateFromShortCameraIdString(csvID);
                        cameraIDs.Add(id);
                    }
                    EventsHelper.Fire(EventAddSeveralCamerasCommand, cameraIDs);
                    break;

                case MessageType.CloseCamera:
                    EventsHelper.Fire(EventCloseCameraCommand, cameraId);
                    break;

                case MessageType.DisableAlarms:
                    EventsHelper.Fire(EventDisableAlarmsCommand, cameraId);
                    break;

                case MessageType.EnableAlarms:
                    EventsHelper.Fire(EventEnableAlarmsCommand, cameraId);
                    break;

                case MessageType.CleanAfterLiveVideoDrag:
                    // A child passes 0 because a master command carries no sender view ID.
                    EventsHelper.Fire(EventCleanAfterLiveVideoDragCommand, 0);
                    break;

                default:
                    _log.WriteWarning("Invalid message from master: {0}", messageType);
                    break;
            }
        }
    }
}
