/*
 * Keeps one MediaPlayer docked to fill the control, and the constructor subscribes to its events
 * and re-raises each one as an EventFormPlayer event. Player rectangles are converted to WPF Rect
 * on the way. Mouse enter and leave recompute the hover state, and the hover state, IsPTZ and
 * IsPtzOptionalAllowed together decide through showPanels which of the two ElementHost panels is
 * visible. Close and ShutDown stop the player and then dispose the control, which raises
 * EventFormPlayerDisposed.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using TelviTec.FusionView.Utilities;
using TelviTecMediaPlayerAXLib;

using StackPanel = System.Windows.Controls.StackPanel;

namespace TelviTec.FusionView.WindowsFormsControls
{
	/// <summary>
	/// The WinForms control that hosts the video player for VideoPlayer's WindowsFormsHost. It
	/// passes the calls on to the player and relays the player's and the mouse's events. A main
	/// player's zoom and PTZ panels are laid over the video while the mouse is over it.
	/// </summary>
	public class WinFormsImage : UserControl
	{
		/// <summary>
		/// Created when the field initializes, so every call on this control reaches a player, even
		/// before the constructor docks and adds it.
		/// </summary>
		MediaPlayer _player = new MediaPlayer();
		/// <summary>
		/// Stays null for a player built by the parameterless constructor, or when the panel passed
		/// in is null; EnableZoom and showPanels test for that.
		/// </summary>
		ElementHost _zoomHost;
		ElementHost _ptzHost;
		/// <summary>
		/// Turns off the crop zoom (EnableZoom) and is one of the three conditions for showing the
		/// PTZ panel.
		/// </summary>
		bool _isPTZ;
		bool _isPtzOptionalAllowed;

		public event GenericEventHandler<string, int, int> EventFormPlayerFrameSizeObtained;
		public event GenericEventHandler<byte[], int, int> EventFormPlayerThumbnailObtained;
		public event GenericEventHandler EventFormPlayerDisposed;
		public event GenericEventHandler EventFormPlayerMouseLeftButtonDown;
		public event GenericEventHandler<short> EventFormPlayerMouseWheel;
		public event GenericEventHandler EventFormPlayerMouseRightButtonUp;
		public event GenericEventHandler EventFormPlayerMouseEnter;
		public event GenericEventHandler EventFormPlayerMouseLeave;
		public event GenericEventHandler<double> EventFormPlayerTimeChanged;
		public event GenericEventHandler<string, double> EventFormPlayerDurationChanged;
		public event GenericEventHandler<MovieState> EventFormPlayerStateChanged;
		public event GenericEventHandler<int, Rect> EventFormPlayerMetadataChanged;
		public event GenericEventHandler<Rect> EventCropChanged;
		public event GenericEventHandler<string, bool, double> EventFormPlayerEdgeReached;
		public event GenericEventHandler<byte[], int, int, BoundingBox> EventFormPlayerObjectPicked;
		public event GenericEventHandler<byte[], int, int> EventFormPlayerFrameReady;

		public WinFormsImage()
		{
			_player.Dock = DockStyle.Fill;
			Controls.Add(_player);

			// LastState is set before the event fires, so handlers that read LastState see the new
			// state.
			_player.StateChanged += state => { LastState = state; EventsHelper.Fire(EventFormPlayerStateChanged, state); };
			_player.TimeChanged += time => EventsHelper.Fire(EventFormPlayerTimeChanged, time);
			_player.DurationChanged += (stream, duration) => EventsHelper.Fire(EventFormPlayerDurationChanged, stream, duration);
			_player.EdgeReached += (url, right, second) => EventsHelper.Fire(EventFormPlayerEdgeReached, url, right, second);
			_player.FrameSizeObtained += (url, width, height) => EventsHelper.Fire(EventFormPlayerFrameSizeObtained, url, width, height);
			_player.FrameReady += (bytes, stride, height) => EventsHelper.Fire(EventFormPlayerFrameReady, bytes, stride, height);
			_player.ThumbnailObtained += (bytes, stride, height) => EventsHelper.Fire(EventFormPlayerThumbnailObtained, bytes, stride, height);
			// The picked box becomes a WPF Rect wrapped in a BoundingBox, while the frame bytes,
			// stride and height pass through unchanged.
			_player.ObjectPicked += (bytes, stride, height, box) =>
				EventsHelper.Fire(EventFormPlayerObjectPicked, bytes, stride, height, new BoundingBox { Box = toRect(box) });
			_player.MetadataChanged += (count, box) => EventsHelper.Fire(EventFormPlayerMetadataChanged, count, toRect(box));
			_player.CropChanged += crop => EventsHelper.Fire(EventCropChanged, toRect(crop));

			// Enter and leave come only from the player, so both recompute the hover state from
			// the cursor against this whole control rather than assuming it entered or left.
			_player.MouseEnter += (s, e) => { setHovered(); EventsHelper.Fire(EventFormPlayerMouseEnter); };
			_player.MouseLeave += (s, e) => { setHovered(); EventsHelper.Fire(EventFormPlayerMouseLeave); };
			// Delta is the WinForms wheel delta, for example 120 for one notch forward, narrowed
			// to short.
			_player.MouseWheel += (s, e) => EventsHelper.Fire(EventFormPlayerMouseWheel, (short)e.Delta);
			// Only a left press is forwarded here, and only a right release below; other buttons
			// raise nothing.
			_player.MouseDown += (s, e) => { if (e.Button == MouseButtons.Left) EventsHelper.Fire(EventFormPlayerMouseLeftButtonDown); };
			_player.MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) EventsHelper.Fire(EventFormPlayerMouseRightButtonUp); };
			// Dispose raises Disposed, so both Close and ShutDown end with
			// EventFormPlayerDisposed.
			Disposed += (s, e) => EventsHelper.Fire(EventFormPlayerDisposed);
		}

		/// <summary>
		/// A main player: the zoom and PTZ panels it shows over the video.
		/// </summary>
		public WinFormsImage(StackPanel zoomControl, StackPanel ptzOptional) : this()
		{
			// The zoom panel is anchored top left and the PTZ panel top right.
			_zoomHost = addPanel(zoomControl, AnchorStyles.Top | AnchorStyles.Left);
			_ptzHost = addPanel(ptzOptional, AnchorStyles.Top | AnchorStyles.Right);
		}

		#region Player state and settings

		public MovieState LastState { get; private set; }
		public bool IsHovered { get; private set; }
		public int FrameWidth { get { return _player.FrameWidth; } }
		/// <summary>
		/// False for a player without a zoom panel and for a PTZ camera, even one that has the
		/// panel.
		/// </summary>
		public bool EnableZoom { get { return _zoomHost != null && !_isPTZ; } }
		public float Speed { set { _player.Speed = value; } }
		public uint HighlightID { set { _player.HighlightID = value; } }
		public ushort ImportantTargetTypes { set { _player.ImportantTargetTypes = value; } }
		public string Username { set { _player.Username = value; } }
		public string Password { set { _player.Password = value; } }
		public bool EnableAudio { set { _player.AudioEnabled = value; } }
		public bool EnableBuffering { set { _player.BufferingEnabled = value; } }
		public bool EnableSelection { get { return _player.SelectionEnabled; } set { _player.SelectionEnabled = value; } }
		public bool FlushCodecLog { set { _player.FlushLog = value; } }

		public bool IsPTZ
		{
			// showPanels runs right away, so the change shows while the mouse is already over the
			// video.
			set { _isPTZ = value; showPanels(); }
		}

		public bool IsPtzOptionalAllowed
		{
			set { _isPtzOptionalAllowed = value; showPanels(); }
		}

		public void InitActiveX(string codecLogFolder, string codecLogPrefix)
		{
			_player.SetLogFile(codecLogFolder, codecLogPrefix);
		}

		/// <summary>
		/// Takes a TraceLevel name; any other name is ignored.
		/// </summary>
		public void SetCodecLogLevel(string logLevelName)
		{
			TraceLevel level;
			// The match ignores case, and the player gets the enum's own spelling: "verbose" sets
			// "Verbose". A numeric string such as "3" also parses and sets "Info".
			if (Enum.TryParse(logLevelName, true, out level))
			{
				_player.LogLevel = level.ToString();
			}
		}

		public string GetCodecLogLevelString()
		{
			return _player.LogLevel;
		}

		public void PrepareUriSuffix(bool isInterleavingRTSPOverTCP, bool isTunnelingRTSPOverHTTP)
		{
			_player.RtspOverTcp = isInterleavingRTSPOverTCP;
			_player.RtspOverHttp = isTunnelingRTSPOverHTTP;
		}

		public void SetSize(int width, int height)
		{
			// The docked player resizes with the control, and the anchored panels keep their
			// distance from their edges.
			Size = new System.Drawing.Size(width, height);
		}

		#endregion

		#region Playback

		public void Open(string mediaSource) { _player.Open(mediaSource); }
		public void OpenLocalMovie(string title, string reelString) { _player.Open(reelString); }
		public void Play() { _player.Play(); }
		public void Pause() { _player.Pause(); }
		public void Seek(double second) { _player.Seek(second); }
		public void StopPlayer() { _player.Stop(); }
		public void ReportTimeChanged() { _player.ReportTime(); }
		public void RefreshTimeline(double expectedEndTime) { _player.SetEnd(expectedEndTime); }

		public void GetThumbnail(string url, float time, double width, double height)
		{
			_player.GetThumbnail(url, time, width, height);
		}

		public void ExtractMetadata(string clipUrl, string metadataFileUrl, string frameFileUrl, uint objectId)
		{
			_player.ExtractMetadata(clipUrl, metadataFileUrl, frameFileUrl, objectId);
		}

		public void GetClipInfo(string url, out string clipHeader, out UInt32 formattedTimeSinceEpoch)
		{
			_player.GetClipInfo(url, out clipHeader, out formattedTimeSinceEpoch);
		}

		public void Close()
		{
			// The player is stopped before Dispose; ShutDown below calls the player's Shutdown at
			// this step instead.
			_player.Stop();
			Dispose();
		}

		public void ShutDown()
		{
			_player.Shutdown();
			Dispose();
		}

		#endregion

		#region Zoom

		public void SetCrop(double x, double y, double width, double height)
		{
			// The player takes a float RectangleF, so the doubles are narrowed.
			_player.SetCrop(new RectangleF((float)x, (float)y, (float)width, (float)height));
		}

		/// <summary>
		/// The Zoom argument sets the direction: 1 zooms in, -1 zooms out and 0 stops.
		/// </summary>
		public void StartZoomIn() { _player.Zoom(1); }
		public void StartZoomOut() { _player.Zoom(-1); }
		public void StopZoom() { _player.Zoom(0); }
		/// <summary>
		/// Stops any zoom under way first, then sets the crop to RectangleF.Empty.
		/// </summary>
		public void Unzoom() { _player.Zoom(0); _player.SetCrop(RectangleF.Empty); }
		public void StartAutoZoom() { _player.IsAutoZooming = true; }
		public void EndAutoZoom() { _player.IsAutoZooming = false; }

		public void EnableContextWindow(bool indeed, double width, double height)
		{
			_player.ShowContextWindow(indeed, width, height);
		}

		#endregion

		ElementHost addPanel(StackPanel panel, AnchorStyles anchor)
		{
			if (panel == null)
			{
				return null;
			}
			// The host starts hidden until showPanels shows it on hover, and AutoSize sizes it to
			// the panel's content.
			ElementHost host = new ElementHost { AutoSize = true, Anchor = anchor, Visible = false, Child = panel };
			Controls.Add(host);
			// The player was added first and fills the control, so without BringToFront the new
			// host would lie beneath it.
			host.BringToFront();
			if ((anchor & AnchorStyles.Right) != 0)
			{
				// Right-aligns the panel: with a control 640 wide and a host 120 wide, Left is
				// 520. It uses the width at this moment, and the Right anchor keeps the gap after
				// that.
				host.Left = Width - host.Width;
			}
			return host;
		}

		// The mouse stays "over" the video while it is over one of the panels too.
		void setHovered()
		{
			// The cursor is converted to this control's coordinates, and the panels lie inside its
			// client rectangle.
			IsHovered = ClientRectangle.Contains(PointToClient(Cursor.Position));
			showPanels();
		}

		void showPanels()
		{
			// The zoom panel shows on hover for every camera: on a PTZ camera it is the PTZ
			// zoom/home control (EnableZoom, the crop, is off there).
			if (_zoomHost != null)
			{
				_zoomHost.Visible = IsHovered;
			}
			if (_ptzHost != null)
			{
				// All three must hold: a hovered, non-PTZ camera keeps the PTZ panel hidden, and
				// so does a PTZ camera when the panel isn't allowed.
				_ptzHost.Visible = IsHovered && _isPTZ && _isPtzOptionalAllowed;
			}
		}

		static Rect toRect(RectangleF r)
		{
			return new Rect(r.X, r.Y, r.Width, r.Height);
		}
	}
}
