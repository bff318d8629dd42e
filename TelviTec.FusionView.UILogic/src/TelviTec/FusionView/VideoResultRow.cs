/*
 * Turns one server video search result into a display row. The camera name comes from the
 * DataManager's camera when one is found, otherwise from the result itself, and an error is logged
 * when neither gives a name. The start and end stamps are shifted by their minute offsets, and the
 * original result stays reachable through Origin.
 */
using System;
using System.Windows.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView
{
    public class VideoResultRow
    {
        public VideoResultRow(ServerVideoSearchResult serverVideoSearchResult)
        {
            _origin = serverVideoSearchResult;

            ServerViqID cameraId = serverVideoSearchResult.cameraID;
            UICamera cam = DataManager.GetInstance().FindCamera(cameraId);
            if (cam != null)
                _cameraName = cam.Name;
			else
                _cameraName = serverVideoSearchResult.cameraName;
            if (CameraName == null)
                _log.WriteError("VIDEO RESULT HAS NO CAMERA NAME !!!!!!!!!!!!!!!!!!!");

            // Adds the offset to the UTC stamp, e.g. 10:00 UTC with offsetMinutes 120 gives 12:00.
            int offsetMinutes = serverVideoSearchResult.start.offsetMinutes;
            _startTime = serverVideoSearchResult.start.utcDate.Value.AddMinutes(offsetMinutes);

            // Without an end stamp, EndTime stays at tick 0, which equals DateTime.MinValue.
            _endTime = new DateTime(0);
            if (serverVideoSearchResult.end != null)
            {
                offsetMinutes = serverVideoSearchResult.end.offsetMinutes;
				_endTime = serverVideoSearchResult.end.utcDate.Value.AddMinutes(offsetMinutes);
			}

            // A confidence of zero or less is shown as an empty string.
            _confidence = "";
            if (serverVideoSearchResult.confidence > 0)
                _confidence = serverVideoSearchResult.confidence.ToString();
        }

        public ServerVideoSearchResult Origin { get { return _origin; } }

        public string CameraName
        {
            get { return _cameraName; }
            set { _cameraName = value; }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        public DateTime EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        public string Confidence
        {
            get { return _confidence; }
            set { _confidence = value; }
        }


        private ServerVideoSearchResult _origin;
        private string _cameraName;
        private string _confidence;
        private DateTime _startTime;
        private DateTime _endTime;

        /// <summary>
        /// Field initializers run before the constructor body, so _log is ready for the
        /// missing-name error logged there.
        /// </summary>
        private Logger _log = Logger.GetInstance();
    }
}
