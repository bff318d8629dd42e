using System;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UISupport
{
	public class MovieFactory
	{
		public static Movie CreateFromIncident(UIIncident incident)
		{
			Movie movie = null;

			if (incident != null)
			{
				ServerViqID cameraID = incident.PrimaryCameraID;

				if (cameraID == null)
				{
					CyvitixMessageBox.ShowError("ErrIncidentWithoutCamera");
					return null;
				}

				// A missing server start time becomes MinValue. The pre-alarm shift below then
				// leaves it at MinValue.
				DateTime startTime = incident.ServerStartTime.utcDate ?? DateTime.MinValue;
				DateTime endTime = DateTime.MaxValue;
				DateTime cameraStartTime = incident.CameraStartTime;
				// Check this camera for PreAlarmTime and adjust video start time left/earlier in time by that prealarm seconds
				UICamera uiCam = DataManager.GetInstance().FindCamera(cameraID);
				if (uiCam != null) // Direct cameraID matches are null if this is a channel cameraID
				{
					double preTime = uiCam.PreAlarmTime;
					if (preTime > 0)
					{
						// PreAlarmTime is used as milliseconds. Both the server (when known) and camera start
						// times move earlier by the same amount.
						if (startTime != DateTime.MinValue)
							startTime = startTime.AddMilliseconds(-preTime);
						cameraStartTime = cameraStartTime.AddMilliseconds(-preTime);
					}
				}

				if (incident.ServerEndTime != null)
				{
					endTime = incident.ServerEndTime.utcDate ?? DateTime.MaxValue;
				}

				// An open incident gets an end of start + 300 s. That end is clamped to now if now
				// falls inside the window, then raised back to at least start + 9 s. For example,
				// an incident started 4 s ago ends at start + 9 s; one started 60 s ago ends now.
				if (endTime == DateTime.MaxValue)
				{
					// For in-progress incidents, allow a minimum of five minutes
					// before the movie is told to update itself with new media.
					endTime = startTime.AddSeconds(Movie.UNENDED_ALARM_DURATION_SECONDS);

					// Don't artificially allow for a longer video
					// length if there is one that we know of.
					if (startTime < DateTime.UtcNow && DateTime.UtcNow < endTime)
					{
						endTime = DateTime.UtcNow;
					}

					// For very new incidents, always allow for three
					// video chunks even if we haven't reached the end of
					// the first one yet.
					if ((startTime.AddSeconds(Movie.NORMAL_CLIP_DURATION_SECONDS) > endTime))
					{
						endTime = startTime.AddSeconds(Movie.NORMAL_CLIP_DURATION_SECONDS);
					}
				}

				// An empty channelId means a plain camera and gives a Movie; any channel gives a
				// RangeHeaderMovie.
				if (string.IsNullOrEmpty(cameraID.channelId))
					movie = new Movie(cameraID, cameraStartTime, startTime, endTime, true);
				else
					movie = new RangeHeaderMovie(cameraID, cameraStartTime, startTime, endTime, true);
			}

			return movie;
		}

		public static Movie CreateHistorical(ServerViqID cameraID, DateTime cameraStartTime, DateTime startTime, DateTime endTime)
		{
			Movie movie = null;

			if (cameraID != null)
			{
				if (string.IsNullOrEmpty(cameraID.channelId))
					movie = new Movie(cameraID, cameraStartTime, startTime, endTime, false);
				else
					movie = new RangeHeaderMovie(cameraID, cameraStartTime, startTime, endTime, false);
			}

			return movie;
		}
	}
}
