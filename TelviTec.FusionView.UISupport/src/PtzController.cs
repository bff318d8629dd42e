using System;
using System.Collections.Generic;
using System.Threading;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UISupport
{
	/// <summary>
	/// Singleton that queues PTZ commands and sends them to the web service on one background
	/// thread. Every read or write of the queue and of _lastCommand happens under lock
	/// (_ptzCommands).
	/// </summary>
	public class PtzController
	{
		/// <summary>
		/// Declared but not read anywhere in this class; only STOP_COMMAND_DELAY paces commands.
		/// </summary>
		private const int MIN_MSEC_BETWEEN_MOVES = 300;
		private const int STOP_COMMAND_DELAY = 100;

		// Make sure that there is at least STOP_COMMAND_DELAY between camera move/stop commands.
		// Having a new command sent in a rapid succession to a previous one causes camera reset
		private DateTime _lastCameraMoveTime = new DateTime();

		// This event gets signaled when a command is available.
		private readonly EventWaitHandle _cmdWaiting = new AutoResetEvent(false);

		// This array is protected by locking the _ptzCommands object.
		private List<PtzCommand> _ptzCommands = new List<PtzCommand>();

		// PTZ commands are sent on a separate thread so they don't
		// block the mouse moves.
		private Thread _cmdThread;


		// SentCommands - once commands are sent they track the last command that
		// was sent for a given camera
		private PtzCommand _lastCommand = null;

		/// <summary>
		/// Written only by the command thread and read without a lock, so callers may see a value
		/// one command behind.
		/// </summary>
		private bool _isMovingXY = false;

		private static PtzController _ptz = null;
		private WebServiceWrapper _wsw = null;
		private Logger _log = null;

		#region Constructors

		private PtzController()
		{
			_wsw = WebServiceWrapper.GetInstance();
			_log = Logger.GetInstance();
		}

		/// <summary>
		/// Double-checked creation under a type lock so that concurrent first calls share one
		/// instance.
		/// </summary>
		public static PtzController GetInstance()
		{
			if (_ptz == null)
			{
				lock (typeof(PtzController))
				{
					if (_ptz == null)
					{
						_ptz = new PtzController();
					}
				}
			}
			return _ptz;
		}

		#endregion Constructors


		#region Public Properties

		/// <summary>
		/// True if there are commands in the PtzCommand queue that
		/// cause the camera to move.  This excludes Goto Preset,
		/// Goto Home, Focus and Iris commands.  This property is
		/// used to determine if we're in the middle of a move and not
		/// to stop for a Goto Preset or GoHome command.
		/// </summary>
		public bool IsInMotion
		{
			// Looks at the newest queued command, or at the last sent one when the queue is empty.
			// Only Move, Zoom and SetHome count as motion, so a stop, preset, home, focus or iris
			// command at the tail reports false.
			get
			{
				lock (_ptzCommands)
				{
					// this means no commands have been sent in a while so we're not moving
					// or in focus or iris motion
					if (_ptzCommands.Count == 0)
					{
						if (_lastCommand == null || 
								_lastCommand.CmdType == PtzCommandType.StopXYZ ||
								_lastCommand.CmdType == PtzCommandType.GoHome ||
								_lastCommand.CmdType == PtzCommandType.GoToPreset ||
								_lastCommand.CmdType == PtzCommandType.Focus ||
								_lastCommand.CmdType == PtzCommandType.StopFocus ||
								_lastCommand.CmdType == PtzCommandType.IrisOpen || // Might be opening now
								_lastCommand.CmdType == PtzCommandType.StopIris)
						{
							return false;
						}
					}
					else
					{
						PtzCommand cmd = _ptzCommands[_ptzCommands.Count - 1];
						if (cmd.CmdType == PtzCommandType.StopXYZ ||
								cmd.CmdType == PtzCommandType.GoHome ||
								cmd.CmdType == PtzCommandType.GoToPreset)
						{
							return false;
						}
						if (cmd.CmdType == PtzCommandType.Focus ||
								cmd.CmdType == PtzCommandType.StopFocus ||
								cmd.CmdType == PtzCommandType.IrisOpen ||
								cmd.CmdType == PtzCommandType.StopIris)
						{
							return false;
						}
					}

					return true;
				}
			}
		}

		/// <summary>
		/// True when the newest queued command, or the last sent one if the queue is empty, is
		/// Focus.
		/// </summary>
		public bool IsInFocusMotion
		{
			get
			{
				lock (_ptzCommands)
				{
					// this means no commands have been sent in a while so we're not moving
					// or in focus or iris motion
					if (_ptzCommands.Count == 0)
					{
						if (_lastCommand != null &&
								_lastCommand.CmdType == PtzCommandType.Focus)
						{
							return true;
						}
					}
					else
					{
						PtzCommand cmd = _ptzCommands[_ptzCommands.Count - 1];
						if (cmd.CmdType == PtzCommandType.Focus)
						{
							return true;
						}
					}

					return false;
				}
			}
		}

		/// <summary>
		/// True when the newest queued command, or the last sent one if the queue is empty, is
		/// IrisOpen, whatever its open/close flag.
		/// </summary>
		public bool IsInIrisMotion
		{
			get
			{
				lock (_ptzCommands)
				{
					// this means no commands have been sent in a while so we're not moving
					// or in focus or iris motion
					if (_ptzCommands.Count == 0)
					{
						if (_lastCommand != null &&
								_lastCommand.CmdType == PtzCommandType.IrisOpen)
						{
							return true;
						}
					}
					else
					{
						PtzCommand cmd = _ptzCommands[_ptzCommands.Count - 1];
						if (cmd.CmdType == PtzCommandType.IrisOpen)
						{
							return true;
						}
					}

					return false;
				}
			}
		}

		public bool IsMovingXY
		{
			get
			{
				return _isMovingXY;
			}
		}

		#endregion Public Properties


		#region Public Methods

		/// <summary>
		/// Drops queued commands for cameraId. If cameraId was the last camera a command was sent
		/// to, queues a stop that matches the last action. Also called from sendPtzCommand while
		/// the lock is already held, which works because Monitor locks are re-entrant.
		/// </summary>
		public void HandlePtzControlToCameraLost(ServerViqID cameraId)
		{
			if (cameraId == null)
			{
				return;
			}

			lock (_ptzCommands)
			{
				// Remove any pending pannel operations of the old camera.
				for (int i = _ptzCommands.Count - 1; i >= 0  ; --i)
				{
					PtzCommand ptzCommand = _ptzCommands[i];
					if (ptzCommand.CameraID == cameraId)
						_ptzCommands.RemoveAt(i);
				}

				// Drop not-sent commands and stop the camera movement if any.
				//
				if (_lastCommand == null)
				{
					return;
				}
				if (_lastCommand.CameraID != cameraId)
				{
					return;
				}

				// Resets to DateTime.MinValue, so the StopXYZ queued below is not delayed by
				// STOP_COMMAND_DELAY.
				_lastCameraMoveTime = new DateTime();
				
				UICamera camera = DataManager.GetInstance().FindCamera(_lastCommand.CameraID);
				if (camera == null)
					return;

				if (_lastCommand.CmdType == PtzCommandType.Move || _lastCommand.CmdType == PtzCommandType.Zoom)
				{
					insertPtzCommand(new PtzCommand( _lastCommand.CameraID, PtzCommandType.StopXYZ, null, false));
				}
				else if (_lastCommand.CmdType == PtzCommandType.Focus)
				{
					// Channel cameras get a focus-specific stop; the other cameras only understand
					// StopXYZ.
					if (camera.IsChannel)
						insertPtzCommand(new PtzCommand( _lastCommand.CameraID, PtzCommandType.StopFocus, null, false));
					else
						insertPtzCommand(new PtzCommand( _lastCommand.CameraID, PtzCommandType.StopXYZ, null, false));
				}
				else if (_lastCommand.CmdType == PtzCommandType.IrisOpen)
				{
					if (camera.IsChannel)
						insertPtzCommand(new PtzCommand( _lastCommand.CameraID, PtzCommandType.StopIris, null, false));
					else
						insertPtzCommand(new PtzCommand( _lastCommand.CameraID, PtzCommandType.StopXYZ, null, false));
				}

				// The worker may have exited while idle; start it so the queued stop is sent.
				if (_cmdThread == null)
				{
					_cmdThread = new Thread(executePtzCommandTask);
					_cmdThread.IsBackground = true;
					_cmdThread.Name = "PtzCommandThread";
					_cmdThread.Priority = ThreadPriority.AboveNormal;
					_cmdThread.Start();
				}
			}
		}

		#endregion Public Methods


		#region Private Methods

		/// <summary>
		/// Queues one command. Switching to a different camera first stops the previous one. Starts
		/// the worker thread when none is running.
		/// </summary>
		private void sendPtzCommand(UICamera camera, PtzCommandType cmdType, int[] intParams, bool boolParam)
		{
			if (camera == null || camera.ID == null)
			{
				return;
			}

			lock (_ptzCommands)
			{
				if (_lastCommand != null && _lastCommand.CameraID != camera.ID)
				{
					// Lost PTZ control to another camera.
					// Drop not-sent commands and stop the camera movement if any.
					_log.WriteInfo("&&&& Switching PTZ control from {0} to {1}", _lastCommand.CameraID.ToStringShort(), camera.ID.ToStringShort());
					HandlePtzControlToCameraLost(_lastCommand.CameraID);
				}


				PtzCommand cmd = new PtzCommand(camera.ID, cmdType, intParams, boolParam);

				// Ignore compare if PtzQueue is not empty, because we do not want to
				// cancel stop commands if user pressed down and released mouse button 
				// quickly, so it was sent and canceled before executed.
				if (_ptzCommands.Count == 0 && cmd == _lastCommand)
				{
					// Stop if it is previous action - ignore
					return;
				}

				// Drop commands in the queue that precede the current command for the same
				// camera because the queue is processed asynchronously and we don't want
				// one or more commands to get in the way of the latest command.
				if (cmdType == PtzCommandType.GoHome || cmdType == PtzCommandType.GoToPreset)
				{
					insertPtzCommand(cmd);
				}
				else if (cmdType == PtzCommandType.Move && intParams[0] == 0 && intParams[1] == 0)
				{
					insertPtzCommand(cmd);
				}
				else
				{
					addPtzCommand(cmd);
				}

				// We don't need to create the thread for each command - only
				// do it once and wait for an event to be signaled.
				if (_cmdThread == null)
				{
					_cmdThread = new Thread(executePtzCommandTask);
					_cmdThread.IsBackground = true;
					_cmdThread.Name = "PtzCommandThread";
					_cmdThread.Priority = ThreadPriority.AboveNormal;
					_cmdThread.Start();
				}
			}
		}

		/// <summary>
		/// Merge rules. A StopXYZ that repeats the tail, or follows a queued home or preset for the
		/// same camera, is dropped. Any other command replaces a queued command of the same type
		/// and camera in place, which keeps its queue position.
		/// </summary>
		private void addPtzCommand(PtzCommand newCmd)
		{
			if (newCmd.CmdType == PtzCommandType.StopXYZ)
			{
				_log.WriteDebug("&&&& addPtzCommand {0}: PtzCommandType.StopXYZ", newCmd.CameraID.ToStringShort());
				if (_ptzCommands.Count > 0)
				{
					PtzCommand lastCmd = _ptzCommands[_ptzCommands.Count - 1];
					if (lastCmd.CameraID == newCmd.CameraID &&
							(lastCmd == newCmd || lastCmd.CmdType == PtzCommandType.GoHome || lastCmd.CmdType == PtzCommandType.GoToPreset))
					{
						_log.WriteDebug("&&&& addPtzCommand {0}: ignoring StopXYZ", newCmd.CameraID.ToStringShort());
						return;
					}
				}
			}
			else
			{
				for (int i = 0; i < _ptzCommands.Count; i++)
				{
					PtzCommand cmd = _ptzCommands[i];
					if (cmd.CmdType == newCmd.CmdType && cmd.CameraID == newCmd.CameraID)
					{
						_log.WriteDebug("&&&& addPtzCommand: substituting {0} at {1}", newCmd.ToString(), i);
						// this is the same command - just replace it
						_ptzCommands[i] = newCmd;
						_cmdWaiting.Set();
						return;
					}
				}
			}

			_ptzCommands.Add(newCmd);
			_log.WriteDebug("&&&& Added {0} at {1}", newCmd.ToString(), _ptzCommands.Count - 1);

			// Now signal the waiting thread that there is a command.
			_cmdWaiting.Set();
		}

		/// <summary>
		/// Like addPtzCommand, but removes every pending command for the camera, so the new command
		/// is the only one left for it.
		/// </summary>
		private void insertPtzCommand(PtzCommand newCmd)
		{
			// Remove pending commands for the same camera from the queue, as there
			// is the only one that actually counts.
			for (int i = _ptzCommands.Count - 1; i >= 0; i--)
			{
				PtzCommand cmd = _ptzCommands[i];
				if (cmd.CameraID == newCmd.CameraID)
				{
					_ptzCommands.RemoveAt(i);
				}
			}

			// Add the command to the end of the queue and
			// signal the thread that executes commands.
			_ptzCommands.Add(newCmd);
			_log.WriteDebug("Inserted {0} at {1}", newCmd.ToString(), _ptzCommands.Count - 1);

			// Signal the waiting thread that there is a command.
			_cmdWaiting.Set();
		}


		// This function runs in its own thread.  It waits for a command event
		// to be signalled and then executes the next command in the queue.
		// It stops when there are no commands in the queue.
		private void executePtzCommandTask()
		{
			while (true)
			{
				if (!_cmdWaiting.WaitOne(10000, false))
				{
					// If nothing shows up for 10 seconds, then quit the task.
					// We'll start it up again next time a command comes in.
					lock (_ptzCommands)
					{
						_cmdThread = null;
					}
					break;
				}

				while (true)
				{
					PtzCommand cmd = null;
					lock (_ptzCommands)
					{
						// First get the next command in the queue.
						if (_ptzCommands.Count > 0)
						{
							cmd = _ptzCommands[0];
							// Dequeues under the lock, but the web service call below runs outside
							// it, so callers are never blocked by a slow camera.
							_ptzCommands.Remove(cmd);
						}
						else
							break;
					}
					if (cmd != null)
					{
						if (cmd.CameraID != null)
						{
							lock (_ptzCommands)
							{
								_lastCommand = cmd;
							}

							switch (cmd.CmdType)
							{
								case PtzCommandType.Move:
									// This line indexes IntParams before the null and length check
									// on the next line.
									_isMovingXY = (cmd.IntParams[0] != 0 || cmd.IntParams[1] != 0);
									if (cmd.IntParams != null && cmd.IntParams.Length >= 2)
									{
										_log.WriteVerbose("&&&& sending PtzMove ({0}, {1}, {2})", cmd.CameraID, cmd.IntParams[0], cmd.IntParams[1]);
										_lastCameraMoveTime = DateTime.Now;
										_wsw.PtzMove(cmd.CameraID, cmd.IntParams[0], cmd.IntParams[1]);
										_log.WriteVerbose("&&&& Move {0} returned", cmd.ToString());
									}
									break;
								case PtzCommandType.StopXYZ:
									// Waits out the rest of STOP_COMMAND_DELAY since the last
									// Move. For example, a Move sent 30 ms earlier gives 100 - 30
									// = 70 ms of sleep. Waits under 10 ms are skipped.
									int remainingTime = (int)(STOP_COMMAND_DELAY - (DateTime.Now - _lastCameraMoveTime).TotalMilliseconds); 
									_log.WriteVerbose("&&&& remainingTime for PtzStop: {0}", remainingTime);
									if (remainingTime >= 10)
										Thread.Sleep(new TimeSpan(0,0,0,0, remainingTime));
									_isMovingXY = false;
									_log.WriteVerbose("&&&& Sending PtzStop ({0})", cmd.CameraID);
									_wsw.PtzStop(cmd.CameraID);
									_log.WriteVerbose("&&&& Stop {0} returned", cmd.ToString());
									break;
								case PtzCommandType.StopFocus:
									_isMovingXY = false;
									_log.WriteVerbose("&&&& Sending StopFocus ({0})", cmd.CameraID);
									_wsw.PtzStopFocus(cmd.CameraID);
									break;
								case PtzCommandType.StopIris:
									_isMovingXY = false;
									_log.WriteVerbose("&&&& Sending StopIris ({0})", cmd.CameraID);
									_wsw.PtzStopIris(cmd.CameraID);
									break;
								case PtzCommandType.GoHome:
									_isMovingXY = false;
									_log.WriteVerbose("&&&& Sending PtzGoHome ({0})", cmd.CameraID);
									_wsw.PtzGoHome(cmd.CameraID);
									break;
								case PtzCommandType.GoToPreset:
									_isMovingXY = false;
									_log.WriteVerbose("&&&& Sending GoToPreset ({0}, {1})", cmd.IntParams[0], cmd.CameraID);
									_wsw.PtzGoToPreset(cmd.CameraID, cmd.IntParams[0]);
									break;
								case PtzCommandType.SetHome:
									_log.WriteVerbose("PtzSetHome ({0})", cmd.CameraID);
									_wsw.PtzSetHome(cmd.CameraID);
									break;
								case PtzCommandType.Focus:
									_log.WriteVerbose("&&&& Sending PtzFocus ({0}, {1})", cmd.CameraID, cmd.BoolParam);
									_wsw.PtzFocus(cmd.CameraID, cmd.BoolParam);
									break;
								case PtzCommandType.IrisOpen:
									_log.WriteVerbose("&&&& Sending PtzSetIrisOpen ({0}, {1})", cmd.CameraID, cmd.BoolParam);
									_wsw.PtzSetIrisOpen(cmd.CameraID, cmd.BoolParam);
									break;
								case PtzCommandType.Zoom:
									_log.WriteVerbose("&&&& Sending PtzZoom ({0}, {1})", cmd.CameraID, cmd.BoolParam);
									_wsw.PtzZoom(cmd.CameraID, cmd.BoolParam);
									break;
								case PtzCommandType.SetPreset:
									if (cmd.IntParams != null && cmd.IntParams.Length >= 1)
									{
										_log.WriteVerbose("&&&& Sending PtzSetPreset ({0}, {1})", cmd.CameraID, cmd.IntParams[0]);
										_wsw.PtzSetPreset(cmd.CameraID, cmd.IntParams[0]);
									}
									break;
							}
						}
					}
				}
			}
		}

		#endregion Private Methods


		#region PtzController Commands

		public void Move(UICamera camera, int horSpeed, int vertSpeed)
		{
			sendPtzCommand(camera, PtzCommandType.Move, new int[] {horSpeed, vertSpeed}, false);
		}

		public void Zoom(UICamera camera, bool wide)
		{
			sendPtzCommand(camera, PtzCommandType.Zoom, null, wide);
		}

		public void StopPTZ(UICamera camera)
		{
			if (camera != null && camera.ID != null)
			{
				sendPtzCommand(camera, PtzCommandType.StopXYZ, null, false);
			}
		}

		public void StopFocus(UICamera camera)
		{
			if (camera != null && camera.ID != null)
			{
				sendPtzCommand(camera, PtzCommandType.StopFocus, null, false);
			}
		}

		public void StopIris(UICamera camera)
		{
			if (camera != null && camera.ID != null)
			{
				sendPtzCommand(camera, PtzCommandType.StopIris, null, false);
			}
		}

		public void GoHome(UICamera camera)
		{
			sendPtzCommand(camera, PtzCommandType.GoHome, null, false);
		}

		public void GoToPreset(UICamera camera, int preset)
		{
			sendPtzCommand(camera, PtzCommandType.GoToPreset, new int[] {preset}, false);
		}

		public void SetHome(UICamera camera)
		{
			sendPtzCommand(camera, PtzCommandType.SetHome, null, false);
		}

		public void ShowMenu(UICamera camera)
		{
			// Preset number 95 is used here to bring up the camera menu.
			SetPreset(camera, 95);
		}

		public void SetPreset(UICamera camera, int preset)
		{
			sendPtzCommand(camera, PtzCommandType.SetPreset, new int[] {preset}, false);
		}

		public void IrisOpen(UICamera camera, bool open)
		{
			sendPtzCommand(camera, PtzCommandType.IrisOpen, null, open);
		}

		public void Focus(UICamera camera, bool near)
		{
			sendPtzCommand(camera, PtzCommandType.Focus, null, near);
		}

		#endregion PtzController Commands

	} // PtzController

}
