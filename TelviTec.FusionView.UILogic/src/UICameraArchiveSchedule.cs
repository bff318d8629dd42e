/*
 * Turns one camera's archiver configuration into display text: a localized start time, an
 * hours-and-minutes duration and a label for which video is archived. The constructor computes
 * these three strings once, so their properties return stored values and later changes to the
 * configuration are not reflected, while CameraName and CameraID read the camera on each call.
 */
using System;
using System.Linq;
using System.Text;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.UILogic
{
    public class UICameraArchiveSchedule
    {
        #region Private Data Members

        private UICamera _camera;
        private String _startTime;
        private String _duration;
        private String _videoType;
        /// <summary>
        /// Shared by every instance and fetched on the first construction only.
        /// </summary>
        private static DataManager _dm;

        #endregion

        #region Construtor

        public UICameraArchiveSchedule( UICamera camera, ArchiverCameraConfiguration cfg )
        {
            if ( _dm == null )
                _dm = DataManager.GetInstance();

            _camera = camera;
            // A configuration that archives neither events nor non-events is treated like no
            // configuration, so all three strings fall back to their unscheduled values.
            ArchiverCameraConfiguration workingCfg = cfg;
            if ( cfg != null && ( !cfg.archiveEvents && !cfg.archiveNonEvents ) )
                workingCfg = null;

            // Video servers and channels get the not-supported text for start time, yet duration
            // and video type are still derived from the configuration.
            if ( camera != null && ( camera.IsVideoServer || camera.IsChannel ) )
                _startTime = UIText.Get( "ArchivingNotSupported" );
            else
                _startTime = initStartTime( workingCfg );

            _duration = initDuration( workingCfg );
            _videoType = initVideoType( workingCfg );
        }

        #endregion

        #region Public Interface

        public String CameraName
        {
            get
            {
                if ( _camera != null )
                    return _camera.Name;
                else
                    return UIText.Get( "UnknownCameraName" );
            }
        }

        public String StartTime
        {
            get { return _startTime; }
        }

        public String Duration
        {
            get { return _duration; }
        }

        public String VideoType
        {
            get { return _videoType; }
        }

        public ServerViqID CameraID
        {
            get
            {
                if ( _camera != null )
                    return _camera.ID;
                return null;
            }
        }
        #endregion

        #region Private Member Functions

        private String initStartTime( ArchiverCameraConfiguration config )
        {
            if ( config == null )
                return UIText.Get( "ArchivingNotScheduled" );

            // Adding the time of day to the zero DateTime lets the current culture's "t"
            // short-time pattern format it; startHour 14 and startMinute 30 give "2:30 PM" under
            // en-US.
            DateTime dt = new DateTime( 0 );
            TimeSpan ts = new TimeSpan( config.startHour, config.startMinute, 0 );
            return (dt + ts).ToString( "t" );
        }

        private String initDuration( ArchiverCameraConfiguration config )
        {
            if ( config == null )
                return "";

            StringBuilder builder = new StringBuilder();
            // With periodMinutes 135 this writes "2" plus the hours suffix, then a space, "15" and
            // the minutes suffix; 60 yields only the hours part and 0 yields an empty string.
            if ( config.periodMinutes / 60 != 0 )
            {
                builder.Append( config.periodMinutes / 60 );
                builder.Append( UIText.Get( "HoursShort" ) );
            }

            if ( config.periodMinutes % 60 != 0 )
            {
                // The space is added only when an hours part was written first.
                if ( builder.Length != 0 )
                    builder.Append( " " );
                builder.Append( config.periodMinutes % 60 );
                builder.Append( UIText.Get( "MinutesShort" ) );
            }
            return builder.ToString();
        }

        private String initVideoType( ArchiverCameraConfiguration config )
        {
            if ( config != null )
            {
                if ( config.archiveNonEvents )
                {
                    if ( config.archiveEvents )
                        return UIText.Get( "AllVideo" );
                    else
                        return UIText.Get( "NonEventsVideo" );
                }
                else if ( config.archiveEvents )
                    return UIText.Get( "EventsVideo" );
            }
            // Reached when there is no configuration or neither flag is set.
            return "";
        }

        #endregion
    }
}
