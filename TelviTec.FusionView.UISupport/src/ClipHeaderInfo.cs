using System;
using System.Windows;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.WindowsFormsControls;

namespace TelviTec.FusionView.UISupport
{
	/// <summary>
	/// Fields parsed from a recorded clip header string. Every string field defaults to empty, and
	/// CreationTime defaults to MinValue.
	/// </summary>
	public class ClipHeaderInfo
	{

		private static WinFormsImage _activeXanchor = null;

		public static void SetActiveXanchor(WinFormsImage activeXanchor)
		{
			_activeXanchor = activeXanchor;
		}


		// This utility calls the native activeX function to get an
		// ASCII string out of the header and then parses the ASCII
		// for the useful information.
		public static ClipHeaderInfo GetClipInfo(string url)
		{
			// Returns null until SetActiveXanchor has supplied the native control.
			if (_activeXanchor == null)
			{
				return null;
			}

			string clipHeader;
			UInt32 formattedTimeSinceEpoch;

			_activeXanchor.GetClipInfo(url, out clipHeader, out formattedTimeSinceEpoch);
			ClipHeaderInfo info = Parse(clipHeader);
			if (info != null)
			{
				info.CreationTime = GetGmtCreationTime(formattedTimeSinceEpoch);
			}
			
			return info;
		}


		// There's little error checking in the Parse function.  I've
		// given some effort to making the header more complex and I've done
		// defensive parsing.  If this becomes important to parse, let's
		// make it right first.  We may also want to hoist this up to
		// FusionSvc as camera properties or soemthing.
		public static ClipHeaderInfo Parse(string clipHeader)
		{
			if (String.IsNullOrEmpty(clipHeader))
			{
				return null;
			}

			string word = Util.RipWord(ref clipHeader);
			if (word.ToUpper() != "VERSION")
			{
				return null;
			}

			ClipHeaderInfo info = new ClipHeaderInfo();

			info.Version = Util.Rip(ref clipHeader, ",");
			info.MacAddress = Util.Rip(ref clipHeader, ",");
			info.FirmwareVersion = Util.Rip(ref clipHeader, ",");
			info.TimeZone = Util.Rip(ref clipHeader, ",");
			info.CameraName = Util.RipQuotedString(ref clipHeader);
			
			// To skip a position can either provide a comma w/o the real value, as in
			// FPS = TelviTecSetup.GetClipFps(clipHeader) or just provide an "empty slot".
			Util.Rip(ref clipHeader, ",");
			
			info.Channel = Util.Rip(ref clipHeader, ",");

			return info;
		}


		// OCX returns this time as seconds since Jan1 2001 in 32-bits, which yields
		// a weird calendar date in both Jan 2001 (negative) or a value in 2136.
		// To keep the overflow away, we add it to 1/1/01 here, and ask the creationTime
		// to be something in 2001.
		public static DateTime GetGmtCreationTime(UInt32 secondIn21stCentury)
		{
			DateTime time = new DateTime(2001, 01, 01, 00, 00, 00);
			time = time.AddSeconds(secondIn21stCentury);
			return time;
		}

		public string Version = "";
		public string MacAddress = "";
		public string FirmwareVersion = "";
		public string TimeZone = "";
		public string CameraName = "";
		public string Channel = "";
		public DateTime CreationTime = DateTime.MinValue;

		private static Logger _log = Logger.GetInstance();
	} // class
}
