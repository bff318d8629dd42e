using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;

// Class to support hunting for bounding boxes. This could be used for both
// hunting for appearance and setting up auto-zoom ROI areas.

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Tracks a toggled hunt mode over a video area: while on, it swaps cursors, disables sibling
    /// controls and outlines the target nearest the mouse.
    /// </summary>
    public class BoundingBoxHunter
    {
        const double MOUSE_EPSILON = 1.0;           // in mouse coordinates
        /// <summary>
        /// Scaled by the video-to-source ratio in boxAtPoint, so the reach stays about 50 screen
        /// pixels whatever the stream resolution.
        /// </summary>
        const double PROXIMITY_IN_PIXELS = 50.0;    // how close we have to get, in pixels measured in video coordinates

        public enum HuntFor
        {
            Appearance,
            ClickAndTrack
        }
        
        // these variable get set once
        public HuntFor HuntPurpose;
        public ToggleButton PickAppearanceButton;
        public bool ForeignPlayer;
        Rectangle _pickTargetRectangle = new Rectangle();
        
        // these variable get set although the reference to the particular player may change
        BoundingBox[] _lastMetadata;
        VideoPlayer _player;
        Grid _area;
        Panel _container;
        Cursor _savedContainerCursor;
        Cursor _huntPurposeCursor;
        List<FrameworkElement> _kidsToDisable;
        Point _previousMousePosition = new Point(0, 0);
        ServerViqID _cameraID;

        // We only need to remember the appearance for this camera until we either
        // search or let go of the track that we are watching.
        bool _hunting;               // state machine
 
        Logger _log = Logger.GetInstance();


        public BoundingBoxHunter(ServerViqID cameraID)
        {
            _cameraID = cameraID;
            formatVisibleRectangle(_pickTargetRectangle);
        }

        public bool IsHunting
        {
            get { return _hunting; }
        }

        public VideoPlayer TargetPlayer
        {
            set { _player = value; }
        }

        /// <summary>
        /// Any null argument forces the mode off instead of toggling, so a call with a missing
        /// player always leaves hunting disabled.
        /// </summary>
        public void ToggleHunt(Grid videoArea, Panel container, VideoPlayer player, List<FrameworkElement> kidsToDisable)
        {
            _area = videoArea;
            _container = container;
            _player = player;
            _kidsToDisable = kidsToDisable;

            if (   _area == null
                || _container == null
                || _player == null
               )
            {
                ResetHuntingMode();
                return;
            }

            _hunting = !this.IsHunting;
            if (this.IsHunting)
            {
                setHuntingMode();
            }
            else
            {
                ResetHuntingMode();
            }
        }

        /// <summary>
        /// Skips whichever of _player, _container and _area is null, so it is safe even when
        /// ToggleHunt was given a missing argument.
        /// </summary>
        public void ResetHuntingMode()
        {
            _hunting = false;
            if (_player != null)
            {
                _player.IsHuntingForAppearance = false;
            }
            if (_container != null)
            {
                _container.Cursor = _savedContainerCursor;
            }
            if (_area != null)
            {
                _area.Children.Remove(_pickTargetRectangle);
            }
            enableKids(true);

            if (HuntPurpose == HuntFor.Appearance)
            {
                if (PickAppearanceButton != null)
                {
                    PickAppearanceButton.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Metadata is kept even when not hunting so the outline is ready as soon as hunting
        /// starts.
        /// </summary>
        public void UpdateHunt(BoundingBox[] lastMetadata)
        {
            _lastMetadata = lastMetadata;

            if (this.IsHunting)
            {
                Point p = Mouse.GetPosition(_area);
                positionPickUpRectangle(p);
            }
        }

        /// <summary>
        /// Maps a source-pixel box into area pixels through the crop. Example: area 640 wide, crop
        /// 1280 wide at X 320 gives scale 0.5, so box Left 420 lands at X 50.
        /// </summary>
        public static Rect GetRectInVideoCoordinates(BoundingBox box, Grid area, Rect cropInSourceCoordinates)
        {
            Rect r = new Rect();

            try
            {
                double x_scale = area.ActualWidth / cropInSourceCoordinates.Width;
                double y_scale = area.ActualHeight / cropInSourceCoordinates.Height;
                r.X = (box.Box.Left - cropInSourceCoordinates.X) * x_scale;
                r.Y = (box.Box.Top - cropInSourceCoordinates.Y) * y_scale;
                r.Width = Math.Max(0, box.Box.Width * x_scale);
                // One row is added to the height before scaling.
                r.Height = Math.Max(0, (box.Box.Height + 1) * y_scale);

                // clamp x,y,width, height to area's border
                r = MiscUtils.EnsureRectWithinSize(r, area.ActualWidth, area.ActualHeight);
            }
            catch (Exception ex)
            {
                // On failure the width is forced to 0; callers treat a zero width as nothing to
                // draw.
                Logger.GetInstance().WriteError("BoundingBoxHunter.GetRectInVideoCoordinates: exception: " + ex.Message +
                    " Bounding box: " + box.Box.Left + ", " + box.Box.Top + ", " + box.Box.Width + ", " + box.Box.Height +
                    " Area: " + area.ActualWidth + ", " + area.ActualHeight +
                    " Crop: " + cropInSourceCoordinates.ToString());
                // hack to avoid errors drawing the rectangle
                r.Width = 0;
            }

            return r;
        }

        /// <summary>
        /// Keeps only boxes whose target type is in the camera's auto-zoom mask; with no boxes or
        /// no camera ID the input is returned unchanged.
        /// </summary>
        public BoundingBox[] WeedOutBoxes(BoundingBox[] boxes)
        {
            if (  boxes != null
               && _cameraID != null
               )
            {
                // Since some of these targets are not going to get shown on the video, we don't
                // want to put them in the metadata list.
                int targetTypeMask = ConfigureAutoZoom.TargetMaskForCamera(_cameraID.ToStringShort());
                List<BoundingBox> weededBoxes = new List<BoundingBox>();

                foreach (BoundingBox box in boxes)
                {
                    int serverTargetType = ConstantConverter.ServerTargetTypeToServerTargetTypeMask((int)box.ObjectType);
                    if ((serverTargetType & targetTypeMask) != 0)
                    {
                        weededBoxes.Add(box);
                    }
                }
                boxes = weededBoxes.ToArray();
            }
            return boxes;
        }

        /// <summary>
        /// Returns true once the bitmap work is queued, before it has run; the pixel buffer is
        /// captured by the delayed callback and must stay valid until then.
        /// </summary>
        public bool ExtractAppearance(byte[] pixels, int strideInBytes, int heightInPixels, BoundingBox box)
        {
            if (_player == null)
            {
                return false;
            }

            if (_cameraID != null)
            {
                ServerSearchAppearanceTargetID appearanceTargetID = ServerSearchAppearanceTargetID.Create(_cameraID, box.TargetId);
                if (appearanceTargetID != null)
                {
                    string sTarget = appearanceTargetID.ToString();
                    if (!string.IsNullOrEmpty(sTarget))
                    {
                        int delay_ms = 10;
                        GenericEventHandler callback = delegate()
                        {
                            int foofoo = VideoPlayer.ConvertClassIdMaskToServerTargetType(box.ObjectType);
                            AppearanceBitmapStorage.RememberTargetType(sTarget, foofoo);
                            AppearanceBitmapStorage.CreateAppearanceBitmap(sTarget, pixels, strideInBytes, heightInPixels, box.Box);
                            _log.WriteVerbose("Appearance added. Target: {0} - {1}", sTarget, ConstantToStringConverter.GetObjectTypeString(foofoo));
                        };
                        MiscUtils.DoAfterMilliseconds(delay_ms, callback);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The current cursor is saved before any change so ResetHuntingMode can restore it.
        /// </summary>
        private void setHuntingMode()
        {
            enableKids(false);

            _savedContainerCursor = _container.Cursor;
            switch (HuntPurpose)
            {
                case HuntFor.Appearance:
                    _huntPurposeCursor = CustomCursors.Picker;
                    // Only appearance hunting flags the player; click-and-track leaves that flag
                    // untouched.
                    _player.IsHuntingForAppearance = true;
                    break;
                case HuntFor.ClickAndTrack:
                    _huntPurposeCursor = CustomCursors.AutoZoom;
                    break;
            }

            _hunting = true;

            // Added here and removed in ResetHuntingMode; a second Add without a reset would throw
            // because the rectangle already has a parent.
            _area.Children.Add(_pickTargetRectangle);
        }

        private void enableKids(bool indeed)
        {
            if (_kidsToDisable != null)
            {
                foreach (FrameworkElement item in _kidsToDisable)
                {
                    item.Enable(indeed);
                }
            }
        }

        /// <summary>
        /// Returns the type 1, 2 or 3 box whose center is nearest the mouse, among those within the
        /// proximity margin, or null.
        /// </summary>
        private BoundingBox boxAtPoint(Point point)
        {
            // A zero crop size would make the scales zero and every box unreachable.
            if (   _player == null
                || _player.StreamCrop.Width == 0
                || _player.StreamCrop.Height == 0
               )
            {
                return null;
            }

            // Points on or past the right or bottom edge are ignored.
            if (_lastMetadata != null && _area.ActualWidth > 0 && _area.ActualHeight > 0 && point.X < _area.ActualWidth && point.Y < _area.ActualHeight)
            {
                double x_scale = _player.StreamCrop.Width / _area.ActualWidth;
                double y_scale = _player.StreamCrop.Height / _area.ActualHeight;

                // Converts from area pixels to source pixels; the crop offset is added once here
                // rather than per box.
                Point mouse_iframe = new Point(point.X * x_scale, point.Y * y_scale);

                // For the loop below, let's adjust for the crop offsets so that we don't have
                // to do this for each metadata item (helps performance a little)
                mouse_iframe.X += _player.StreamCrop.X;
                mouse_iframe.Y += _player.StreamCrop.Y;

                // Only the horizontal scale is used, so with unequal x and y scales the vertical
                // reach differs from 50 screen pixels.
                double proximity_in_pixels = PROXIMITY_IN_PIXELS * x_scale;

                int examinee = -1;

                // Starting value only; any box passing the margin test is much closer than this.
                double closest_distance = 10000;
                for (int i = 0; i < _lastMetadata.Length; i++)
                {
                    BoundingBox metadataItem = _lastMetadata[i];

                    // first, a fast filter to see if this mouse location could possibly be anywhere near this item                    
                    if (   metadataItem.Box.Left - proximity_in_pixels <= mouse_iframe.X && mouse_iframe.X <= metadataItem.Box.Right + proximity_in_pixels
                        && metadataItem.Box.Top - proximity_in_pixels <= mouse_iframe.Y && mouse_iframe.Y <= metadataItem.Box.Bottom + proximity_in_pixels
                       )
                    {
                        // Hmmm. Maybe this filtering should be on the server. Doesn't really make
                        // sense to have gobs of metadata traverse the communications network when we
                        // aren't actually going to use it. But we may be giving up some filtering that
                        // would otherwise be applied on the client (e.g. if there are items for geometry
                        // but the user is set up to hide them.) So, they may pick something that isn't painted
                        // as such. Hmmm.
                        if (   metadataItem.ObjectType == 1
                            || metadataItem.ObjectType == 2
                            || metadataItem.ObjectType == 3
                           )
                        {
                            // get distance between the center of the object and the mouse's position
                            Point center = ROIGeometry.Midpoint(new Point(metadataItem.Box.Left, metadataItem.Box.Top), new Point(metadataItem.Box.Right, metadataItem.Box.Bottom));

                            // return the closest object
                            double distance = Math.Abs((mouse_iframe - center).Length);
                            // Strict less-than keeps the earlier box when two are equally close.
                            if (distance < closest_distance)
                            {
                                examinee = i;
                                closest_distance = distance;
                            }
                        }
                    }
                }

                if (examinee >= 0)
                {
                    return _lastMetadata[examinee];
                }
            }

            return null;
        }

        private void formatVisibleRectangle(Rectangle visibleRectangle)
        {
            visibleRectangle.Fill = null;
            visibleRectangle.Stroke = Brushes.Orange;
            visibleRectangle.Margin = new Thickness(10, 10, 0, 0);
            visibleRectangle.HorizontalAlignment = HorizontalAlignment.Left;
            visibleRectangle.VerticalAlignment = VerticalAlignment.Top;
            visibleRectangle.Width = 20;
            visibleRectangle.Height = 90;
            visibleRectangle.StrokeThickness = 2;
            visibleRectangle.Cursor = Cursors.Hand;
            // Not hit-testable, so the outline never steals mouse events from the video beneath.
            visibleRectangle.IsHitTestVisible = false;
            visibleRectangle.Visibility = Visibility.Collapsed;
        }

        private void positionPickUpRectangle(Point mousePosition)
        {
            // Hidden first so a miss, or a box that maps to zero width, leaves no stale outline.
            _pickTargetRectangle.Visibility = Visibility.Collapsed;
            BoundingBox box = boxAtPoint(mousePosition);
            if (box != null)
            {
                if (_player != null)
                {
                    Rect rect = convertBoxToVideoCoordinates(box);
                    if (rect.Width > 0)
                    {
                        _pickTargetRectangle.Margin = new Thickness(rect.Left, rect.Top, 0, 0);
                        _pickTargetRectangle.Width = rect.Width;
                        _pickTargetRectangle.Height = rect.Height;
                        _pickTargetRectangle.Visibility = Visibility.Visible;

                        // Nothing here restores the hunt cursor when the mouse leaves a target;
                        // only ResetHuntingMode restores the saved cursor.
                        _container.Cursor = Cursors.Hand;
                    }
                }
            }
        }

        private Rect convertBoxToVideoCoordinates(BoundingBox box)
        {
            Rect rect = new Rect();
            rect.Width = 0;

            if (_player != null)
            {
                Rect crop;
                // Without a usable crop the full stream frame is treated as the visible region.
                if (ForeignPlayer)
                {
                    // Oh get real. We've got to position this box but we don't have a whole lot
                    // to work with. We have to return a size of something though to get it visible.
                    crop = new Rect(0, 0, _player.StreamFrameWidth, _player.StreamFrameHeight);
                }
                else
                {
                    crop = _player.StreamCrop;
                }

                rect = GetRectInVideoCoordinates(box, _area, crop);
            }

            return rect;
        }
    } // class
} // namespace
