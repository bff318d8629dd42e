/*
 * Shows a thumbnail from one SOI's camera and draws that SOI's regions on a canvas over it.
 * Setting Soi clears the canvas, draws the SOI and then sets Camera, which prepares the video
 * player for that camera. While the control is visible it listens to DataManager events: SOI
 * changes redraw the regions from the SOI looked up again by ID, and camera changes fetch the
 * thumbnail again. Hiding the control removes these handlers, so a hidden control stops reacting.
 */
using System.Windows;
using System.Windows.Controls;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    public partial class SoiCameraImage
    {

        #region Data Members

        private UISoi _soi;
        private UICamera _camera;

        /// <summary>
        /// Shared DataManager instance, used both to look up the current SOI by ID and as the
        /// source of the change events subscribed while visible.
        /// </summary>
        private DataManager _dm = DataManager.GetInstance();

        #endregion Data Members

        #region Constructors
        public SoiCameraImage()
        {
            InitializeComponent();
        }

        #endregion  //Constructors


        #region Properties

        public UICamera Camera
        {
            get { return _camera; }
            set
            {
                _camera = value;
                // Runs on every assignment, including the null that the Soi setter passes when the
                // SOI is cleared.
                xVideoPlayer.PreparePlayer(_camera, true);
            }
        }

        public UISoi Soi
        {
            get { return _soi; }
            set
            {
                _soi = value;
                // clear ROIs & add any for the SOI
                RloiDrawingCanvas.Clear();
                if (_soi != null)
                {
                    RloiDrawingCanvas.AddSoi(_soi);
                    // Assigned through the property rather than the field, so the player is
                    // prepared for the new SOI's camera.
                    Camera = _soi.Camera;
                }
                else
                {
                    Camera = null;
                }
            }
        }

        #endregion  //Properties

        #region Methods

        //*****************************************************************
        // refresh the display - clear existing and create new
        //*****************************************************************
        public void Refresh()
        {
            RloiDrawingCanvas.Clear();
            if (_soi != null)
            {
                // Looks the SOI up again by ID so the drawing reflects the stored version rather
                // than the copy held in _soi. If it is no longer found, the canvas stays empty.
                UISoi soi = _dm.FindSoi(_soi.ID);
                if (soi != null)
                {
                    RloiDrawingCanvas.AddSoi(soi);
                }
            }
        }

        public void ShowImage()
        {
            // get image
            if (Camera != null)
            {
                Logger.GetInstance().WriteVerbose("Getting SOI thumbnail for {0}", Camera.NameForLog);

                // Puts the player in thumbnail mode and prepares it again with the current camera
                // before sizing.
                xVideoPlayer.IsThumbnail = true;
                xVideoPlayer.PreparePlayer(_camera, true);
                // size based on res
                Rect bounds = new Rect(0, 0, _camera.ResolutionWidth, _camera.ResolutionHeight);

                // set to largest camera that fits inside control
                bounds = MiscUtils.KeepAspectWithinSize( bounds, xVideoPlayer.Width, xVideoPlayer.Height );

                // The player is sized to the fitted bounds, so the thumbnail keeps the camera's
                // aspect ratio inside the control's Width and Height.
                xVideoPlayer.SetSize(bounds.Width, bounds.Height);

                // Fetches the thumbnail from the camera's low-resolution live stream at the fitted
                // size.
                xVideoPlayer.GetThumbnail(Camera.LoResLiveStreamURL, 0f, bounds.Width, bounds.Height);
            }
        }

        #endregion  //Methods

        #region Event Handlers

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Redraws before subscribing, so the regions catch up with changes made while the
                // control was hidden.
                Refresh();
                _dm.EventSoiModified += onEventSoiModified;
                _dm.EventSoisChanged += onEventSoisChanged;
                _dm.EventCameraModified += on_EventCameraModified;

                // Becoming visible also fetches a fresh thumbnail.
                ShowImage();
            }
            else
            {
                // don't continue to respond to these events
                _dm.EventSoiModified -= onEventSoiModified;
                _dm.EventSoisChanged -= onEventSoisChanged;
                _dm.EventCameraModified -= on_EventCameraModified;
            }
        }


        void onEventSoiModified(UISoi soi)
        {
            // if this is the SOI we are currently showing. refresh it
            if ( (soi != null) && (Soi != null) && (soi.ID == Soi.ID) )
            {
                Refresh();
            }
        }

        void onEventSoisChanged(UICamera camera)
        {
            // if the Camera of the currently shown SOI changes, refresh it
            if ( (camera != null) && (Soi != null) &&(Soi.CameraID == camera.ID) )
            {
                // Matches on the SOI's camera ID, so a change reported for any SOI on the same
                // camera redraws this one.
                Refresh();
            }
        }



        void on_EventCameraModified(UICamera camera)
        {
            // Compares by ID, so any object describing the same camera triggers a new thumbnail.
            if ( _camera != null && camera.ID == _camera.ID )
            {
                ShowImage();
            }
        }


        private void on_Loaded(object sender, RoutedEventArgs e)
        {
            // Fetches the thumbnail when loading as well as when becoming visible.
            ShowImage();
        }

        #endregion  //Event Handlers
    }
}
