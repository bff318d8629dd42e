/*
 * Copies an incident's recorded clip into a per-camera training folder and asks a hosted media
 * player control to extract a metadata file and a frame file from that copy. Listeners learn the
 * outcome through the static EventMetadataExtracted. Failures fire false right away from
 * LearnTruth, while true fires only later, when the player reports that it has finished.
 * Initialize must run before LearnTruth, since it creates the single instance and caches the clip
 * manager. SetActiveXanchor must supply a player, or every extraction is refused.
 */
using System;
using System.IO;
using System.Windows;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.WindowsFormsControls;
using TelviTec.FusionView.Resources;
using TelviTecMediaPlayerAXLib;

namespace TelviTec.FusionView.Controls
{
	// ------------------------------------------------------------------------
	public class TrainingDataExtractor
	{
		// --------------------------------------------------------------------
		public static TrainingDataExtractor Me;

		/// <summary>
		/// Carries true when the player signals that extraction has finished, and false when
		/// LearnTruth gives up before handing the clip over.
		/// </summary>
		public static event GenericEventHandler<bool> EventMetadataExtracted;

		// --------------------------------------------------------------------
		// Logging instance
		private Logger _log = Logger.GetInstance();
		private ClipManager _cm;
		/// <summary>
		/// Static so that the static state-change handler and every caller share one player; it is
		/// replaced only through SetActiveXanchor.
		/// </summary>
		private static WinFormsImage _activeXanchor;

		// --------------------------------------------------------------------
		public static void Initialize()
		{
			// Only 1 per application
			Me = new TrainingDataExtractor();

			// Use the singletons
			Me._cm = ClipManager.GetInstance();

			TrainingHelper.Initialize();
		}

		// --------------------------------------------------------------------
		public bool LearnTruth(UIIncident incident)
		{
			bool bRet = false;

			// A null incident returns false without firing EventMetadataExtracted, unlike the
			// failures in the two-argument overload.
			if (incident != null)
			{
				// Truth is the inverse of FalseAlarm, so an incident flagged as a false alarm is
				// learned as false.
				bRet = LearnTruth(incident, !incident.FalseAlarm);
			}

			return bRet;
		}

		// --------------------------------------------------------------------
		public bool LearnTruth(UIIncident incident, bool truth)
		{
			_log.WriteDebug("$$$$ LearnTruth: {0}, {1}", incident.ID, truth);
			string sourceClip = _cm.GetClipFileNameOnDisk(incident);

			if (!string.IsNullOrEmpty(sourceClip))
			{
				try
				{
					string clipName = Path.GetFileName(sourceClip);
					string cameraName = incident.PrimaryCameraIdStringShort;

					TrainingHelper.EnsureCameraFoldersExist(cameraName);

					string destClip = Path.Combine(TrainingHelper.GetClipFolder(cameraName), clipName);

					// An existing copy is reused, so repeated calls for the same incident copy the
					// clip only once. Copy errors are ignored here and caught by the existence
					// check below.
					if (!File.Exists(destClip) && File.Exists(sourceClip))
					{
						try
						{
							File.Copy(sourceClip, destClip);
						}
						catch { }
					}

					if (File.Exists(destClip))
					{
						string metadataFile = TrainingHelper.GetMetadataFilePath(cameraName, sourceClip);
						string frameFile = TrainingHelper.GetFrameFilePath(cameraName, sourceClip);

						if (extractMetadata(incident, destClip))
						{
							_log.WriteDebug("$$$$ LearnTruth: extractMetadata for {0} succeeded", incident.ID);
							// True here only means the request reached the player; the matching
							// true event arrives later from on_activeXanchorStateChanged.
							return true;
						}
						else
						{
							_log.WriteError("$$$$ LearnTruth: extractMetadata for {0} failed. " +
								"Firing EventMetadataExtracted: false", incident.ID);
						}
					}
					else
					{
						_log.WriteError("$$$$ LearnTruth: destination clip {0} for {1} doesn't exist",
							destClip, incident.ID);
					}
				}
				catch (Exception ex)
				{
					_log.WriteError("$$$$ LearnTruth: Exception: " + ex.Message);
				}
			}

			// Reached on each handled failure: no clip on disk, a missing copy, extraction
			// refused, or a caught exception.
			EventsHelper.Fire(EventMetadataExtracted, false);

			return false;
		}

		// --------------------------------------------------------------------
		public static void SetActiveXanchor(WinFormsImage activeXanchor)
		{
			// Detaching from the previous player first keeps one handler per player, so a replaced
			// player no longer fires events here; passing null just detaches.
			if (_activeXanchor != null)
			{
				_activeXanchor.EventFormPlayerStateChanged -= on_activeXanchorStateChanged;
			}

			_activeXanchor = activeXanchor;

			if (_activeXanchor != null)
			{
				_activeXanchor.EventFormPlayerStateChanged += on_activeXanchorStateChanged;
			}
		}

		// --------------------------------------------------------------------
		public void ExtractMetadata(string clipUrl, string metadataFileUrl, string frameFileUrl, uint objectId = 0)
		{
			if (_activeXanchor != null)
			{
				_activeXanchor.ExtractMetadata(clipUrl, metadataFileUrl, frameFileUrl, objectId);
			}
		}

		// --------------------------------------------------------------------
		private bool extractMetadata(UIIncident incident, string clipPath)
		{
			_log.WriteDebug("$$$$ extractMetadata: {0}, {1}", incident.ID, clipPath);

			if (_activeXanchor == null) return false;
			if (incident == null) return false;
			if (incident.Camera == null) return false;

			string cameraName = incident.Camera.ID.ToStringShort();
			string metadataFile = TrainingHelper.GetMetadataFilePath(cameraName, clipPath);
			string frameFile = TrainingHelper.GetFrameFilePath(cameraName, clipPath);

			// The public ExtractMetadata lets callers choose an object id, while clips from
			// incidents always pass 0.
			_activeXanchor.ExtractMetadata(clipPath, metadataFile, frameFile, 0);

			return true;
		}

		// --------------------------------------------------------------------
		private static void on_activeXanchorStateChanged(MovieState state)
		{
			if (state == MovieState.MovieState_MetadataExtracted)
			{
				Logger.GetInstance().WriteDebug("$$$$ Firing EventMetadataExtracted: true");
				EventsHelper.Fire(EventMetadataExtracted, true);
			}
		}
	}
}
