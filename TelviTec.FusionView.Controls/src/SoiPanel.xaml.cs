/*
 * Shows a row of SoiView tiles, one per sensor, and keeps it in line with a display mode that
 * decides which kinds of SOI may appear. Sensors arrive through the Sensors setter, AddSensor,
 * AddSensors or by dropping cameras, channels and SOIs, and every path ends in
 * AddSensorWithoutNotification, which filters by mode and duplicates and builds each view. After a
 * successful add or a single removal the panel raises EventSoisChanged and rechecks whether the
 * views overflow the scroll viewer, while Clear, Close, Refresh and the None mode remove views
 * silently. While visible, it listens to the shared DataManager and refreshes or drops views whose
 * SOI changed or disappeared. The editable, alarm-input and duplicate flags are read when each
 * view is created, so they should be set before sensors are added, and AllowChangeAlarmInput stays
 * true only when UserEditable is already set.
 */
using System;
using TelviTec.FusionView.Utilities;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using TelviTec.FusionView.UILogic;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.Controls
{
    public partial class SoiPanel : UserControl
    {
        /// <summary>
        /// Backs UserEditable; read when each view is created to decide whether it accepts drops
        /// and shows a close button.
        /// </summary>
        private bool _userEditable;
        /// <summary>
        /// Forced false by the AllowChangeAlarmInput setter unless UserEditable is set; copied into
        /// each new view.
        /// </summary>
        private bool _allowChangeAlarmInput;
        private bool _allowsDuplicates;
        /// <summary>
        /// Starts as Default, which accepts every sensor; None rejects every add because
        /// AddSensorWithoutNotification has no case for it.
        /// </summary>
        private SoiMode _soiDisplayMode = SoiMode.Default;
        /// <summary>
        /// Shared DataManager instance used to look up cameras and SOIs by ID and to subscribe to
        /// SOI changes while visible.
        /// </summary>
        private DataManager _dm = DataManager.GetInstance();
        /// <summary>
        /// When set, every sensor added later is forced to require alarm input.
        /// </summary>
        private bool _alarmInputAlways;

        public SoiPanel()
        {
            InitializeComponent();
        }
        public List<UISensor> Sensors
        {
            // Builds a new list on each call, in panel order, skipping children that are not
            // SoiView; changing the returned list does not change the panel.
            get
            {
                List<UISensor> sensors = new List<UISensor>();
                foreach (UIElement ele in this.SoiViewPanel.Children)
                {
                    if (ele is SoiView)
                    {
                        sensors.Add((ele as SoiView).Sensor);
                    }
                }
                return sensors;
            }
            // Reconciles the shown views with the given list: views whose sensor is in the list
            // stay where they are, the others are closed and removed, and only the rest are added
            // at the default insertion point. The list must not be null, since it is enumerated,
            // and removals here raise no event.
            set
            {
                // The incoming list is copied first, because the loop below removes entries from
                // the copy as it finds them already shown.
                List<UISensor> sensorsToAdd = new List<UISensor>();
                foreach (UISensor sensor in value)
                {
                    sensorsToAdd.Add(sensor);
                }

                // Walks backwards so removing a child does not shift the indexes still to visit. A
                // match consumes one entry of the copy, so a sensor listed twice keeps one view
                // and is offered once more for adding.
                for (int i = this.SoiViewPanel.Children.Count - 1; i >= 0; i--)
                {
                    System.Windows.UIElement ele = this.SoiViewPanel.Children[i];
                    SoiView soiView = ele as SoiView;
                    if (soiView != null)
                    {
                        if (sensorsToAdd.Contains(soiView.Sensor))
                        {
                            sensorsToAdd.Remove(soiView.Sensor);
                        }
                        else
                        {
                            soiView.Close();
                            this.SoiViewPanel.Children.Remove(soiView);
                        }
                    }
                }
                // Only sensors not already shown are passed on here. Duplicates among them are
                // skipped by the check in AddSensorWithoutNotification unless AllowsDuplicates is set.
                AddSensors(sensorsToAdd);
            }
        }
        public bool UserEditable
        {
            get { return _userEditable; }
            // Turning editing on also enables alarm-input changes, but only in the field: existing
            // views keep their setting and handlers, which are wired only when a view is created.
            // Turning it off leaves the alarm-input flag as it was.
            set
            {
                _userEditable = value;
                SoiViewPanel.AllowDrop = _userEditable;
                xDropPad.AllowDrop = _userEditable;
                if (value)
                {
                    _allowChangeAlarmInput = true;
                }
            }
        }

        public bool ShowTextMessage
        {
            set { xDropPad.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool ShowEnabled
        {
            set
            {
                // Dims the drop pad and greys the message text when not enabled.
                xDropPad.Opacity = value ? 0.9 : 0.7;
                xMessageText.Foreground = value ? Brushes.Black : Brushes.Gray;
            }
        }

        public string MessageText
        {
            set { xMessageText.Text = value; }
        }

        public bool AllowChangeAlarmInput
        {
            get { return _allowChangeAlarmInput; }
            // UserEditable must be set first: while it is false, any value here is stored as
            // false. The result is pushed to every view already shown.
            set
            {
                if (UserEditable)
                {
                    _allowChangeAlarmInput = value;
                }
                else
                {
                    _allowChangeAlarmInput = false;
                }
                
                foreach (System.Windows.UIElement ele in this.SoiViewPanel.Children)
                {
                    SoiView soiView = ele as SoiView;
                    if (soiView != null)
                    {
                        soiView.AllowChangeAlarmInput = _allowChangeAlarmInput;
                    }
                }
            }
        }

        public SoiMode SoiDisplayMode
        {
            get { return _soiDisplayMode; }
            // Acts only when the mode really changes. None empties the panel without raising
            // events; the other modes drop views that no longer fit, walking backwards so removals
            // do not skip children.
            set
            {
                if (value != _soiDisplayMode)
                {
                    _soiDisplayMode = value;
                    if (value == SoiMode.None)
                    {
                        clearChildren();
                        return;
                    }

                    // remove incompatible children according to the mode
                    for (int i = this.SoiViewPanel.Children.Count - 1; i >= 0; i--)
                    {
                        System.Windows.UIElement ele = this.SoiViewPanel.Children[i];
                        if (ele is SoiView)
                        {
                            UISoi sensor = (ele as SoiView).Soi;
                            bool shouldRemove = false;
                            // For example, switching to Alarm with an ROI whose IsOOI is false,
                            // one whose IsOOI is true and an LOI removes the first and the LOI and
                            // keeps the second, raising EventSoisChanged twice. Default removes
                            // nothing.
                            switch (value)
                            {
                                case SoiMode.ROI:
                                case SoiMode.Alarm:
                                case SoiMode.CameraROI:
                                    {
                                        UIRoi ROI = sensor as UIRoi;
                                        if (ROI == null)    // loi
                                        {
                                            shouldRemove = true;
                                            // This break leaves the switch, so the remaining
                                            // checks for this child are skipped.
                                            break;
                                        }
                                        if (value == SoiMode.ROI)
                                        {
                                            // ROI mode keeps plain regions only: OOI regions and
                                            // camera full-field regions go.
                                            if (ROI.IsOOI || ROI.IsCameraFullFieldOfView)
                                            {
                                                shouldRemove = true;
                                                break;
                                            }
                                        }
                                        if (value == SoiMode.Alarm && ROI.IsOOI == false)
                                        {
                                            shouldRemove = true;
                                        }
                                        else if (value == SoiMode.CameraROI && ROI.IsCameraFullFieldOfView == false)
                                        {
                                            shouldRemove = true;
                                        }
                                        break;
                                    }
                                case SoiMode.Image:
                                    if (sensor as UIRoi != null)
                                    {
                                        shouldRemove = true;
                                    }
                                    break;
                            }
                            // Each removal is announced separately, so one mode change can raise
                            // several events.
                            if (shouldRemove)
                            {
                                removeSoiView(ele as SoiView);
                                NotifySoiCollectionChanged();
                                UpdateScrollMode();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When false, a sensor whose SOI ID is already shown is rejected; when true the same SOI
        /// can get several views.
        /// </summary>
        public bool AllowsDuplicates
        {
            get { return _allowsDuplicates; }
            set { _allowsDuplicates = value; }
        }

        public bool ShowScrollButtons
        {
            set
            {
                // Hidden keeps the buttons' layout space, unlike Collapsed.
                if (value)
                {
                    RightScrollButton.Visibility = LeftScrollButton.Visibility = Visibility.Visible;
                }
                else
                {
                    RightScrollButton.Visibility = LeftScrollButton.Visibility = Visibility.Hidden;
                }
            }
        }

        public bool AlarmInputAlways
        {
            // Acts only on a real change. Turning it on marks every shown sensor and view as
            // requiring alarm input and makes later adds do the same; turning it off only clears
            // each sensor's AlarmInputAlways and leaves AlarmInputRequired as it is.
            set
            {
                if (_alarmInputAlways != value)
                {
                    _alarmInputAlways = value;
                    List<UISensor> sensors = Sensors;
                    foreach (UISensor sensor in sensors)
                    {
                        if (value)
                        {
                            sensor.AlarmInputRequired = true;
                        }
                        sensor.AlarmInputAlways = value;
                    }
                    // Every sensor in this list is already shown, so the Sensors setter keeps each
                    // view and adds nothing.
                    Sensors = sensors;

                    if (_alarmInputAlways)
                    {
                        // all servers should check
                        foreach (System.Windows.UIElement ele in this.SoiViewPanel.Children)
                        {
                            SoiView soiView = ele as SoiView;
                            if (soiView != null)
                            {
                                soiView.AlarmInputRequired = true;
                            }
                        }
                    }
                }
            }
        }

        public bool AlarmInputNever
        {
            // Only true does anything: it clears AlarmInputRequired on every shown view. It does
            // not change the AlarmInputAlways flag, so later adds may still require alarm input.
            set
            {
                if (value)
                {
                    // all servers will not check
                    foreach (System.Windows.UIElement ele in this.SoiViewPanel.Children)
                    {
                        SoiView soiView = ele as SoiView;
                        if (soiView != null)
                        {
                            soiView.AlarmInputRequired = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Raised with every object taken from a drop, before any of them is turned into a view;
        /// the list may be empty.
        /// </summary>
        public event GenericEventHandler<List<TreeNodeObject>> EventNodesDropped;
        /// <summary>
        /// Raised after views are added or removed one by one, and when a view's alarm input
        /// changes or a watched camera's SOIs change.
        /// </summary>
        public event GenericEventHandler EventSoisChanged;
        /// <summary>
        /// Carries the SOIs actually added, once per AddSensor or AddSensors call that added at
        /// least one.
        /// </summary>
        public event GenericEventHandler<List<UISoi>> SoisAdded;

        private int DefaultSoiInsertionIndex
        {
            // Points before the current last child, or at 0 when the panel is empty. With three
            // children the index is 2, so a new view lands in front of the last one.
            get
            {
                return Math.Max(this.SoiViewPanel.Children.Count - 1, 0);
            }
        }

        public void AddSensor(UISensor sensor)
        {
            this.AddSensor(sensor, this.DefaultSoiInsertionIndex);
        }

        /// <summary>
        /// The index goes straight to the panel's Insert, so it must lie between 0 and the child
        /// count. Events are raised only when the sensor passed the mode and duplicate checks.
        /// </summary>
        public void AddSensor(UISensor sensor, int index)
        {
            if (AddSensorWithoutNotification(sensor, index))
            {
                NotifySoiCollectionChanged();
                UpdateScrollMode();
                List<UISoi> sois = new List<UISoi>();
                sois.Add(sensor.Soi);
                EventsHelper.Fire(SoisAdded, sois);
            }
        }

        public void RemoveSoi(UISoi soi)
        {
            // Removes only the first view with the same SOI ID; the loop must stop there because
            // the children collection has just changed during its own enumeration.
            if (soi == null) return;

            foreach (UIElement ele in SoiViewPanel.Children)
            {
                SoiView view = ele as SoiView;
                if (view != null && view.Soi.ID == soi.ID)
                {
                    this.removeSoiView(view);
                    NotifySoiCollectionChanged();
                    UpdateScrollMode();
                    break;
                }
            }
        }

        private bool AddSensorWithoutNotification(UISensor sensor, int index)
        {
            // Returns true only when a view was built and inserted. sensor.Soi is dereferenced
            // here and below, so it must be set.
            if (!AllowsDuplicates && this.IsShown(sensor.Soi))
            {
                return false;
            }

            bool result = false;
            UIRoi roi = null;
            // ROI takes non-OOI regions whose Name is not empty, Alarm takes OOI regions, Image
            // takes LOIs, CameraROI takes any region and Default takes everything; None matches no
            // case and rejects all.
            switch (_soiDisplayMode)
            {
                case SoiMode.ROI:
                    roi = sensor.Soi as UIRoi;
                    if (roi != null && roi.IsOOI == false
                        && roi.Name != "")
                    {
                        result = true;
                    }
                    break;
                case SoiMode.Alarm:
                    roi = sensor.Soi as UIRoi;
                    if (roi != null && roi.IsOOI == true)
                    {
                        result = true;
                    }
                    break;
                case SoiMode.Image:
                    result = (sensor.Soi as UILoi) != null;
                    break;
                case SoiMode.CameraROI:
                    result = (sensor.Soi as UIRoi) != null;
                    break;
                case SoiMode.Default:
                    result = true;
                    break;
            }
            if (result)
            {
                // Marks the sensor object itself, so the values are seen by anything that reads
                // Sensors.
                if (_alarmInputAlways)
                {
                    sensor.AlarmInputRequired = true;
                    sensor.AlarmInputAlways = true;
                }
                SoiView soiView = new SoiView(sensor);
                soiView.AllowChangeAlarmInput = this.AllowChangeAlarmInput;
                // Handlers are attached only here, so later changes to UserEditable or
                // AllowChangeAlarmInput do not add or remove them on existing views.
                if (UserEditable)
                {
                    soiView.AllowDrop = true;
                    soiView.Drop += new DragEventHandler(Sois_Drop);
                    soiView.CloseClicked += new EventHandler<EventArgs>(soiView_CloseClicked);
                    soiView.AlarmInputChanged += new GenericEventHandler<UISensor>(onAlarmInputChanged);
                }
                else
                {
                    // Read-only views still report alarm-input changes when that is allowed, but
                    // lose their close button.
                    if (this.AllowChangeAlarmInput)
                    {
                        soiView.AlarmInputChanged += new GenericEventHandler<UISensor>(onAlarmInputChanged);
                    }
                    soiView.xCloseButton.Visibility = Visibility.Collapsed;
                }
                soiView.AdjustTitle();
                soiView.Margin = new Thickness(0, 0, 2, 0);
                this.SoiViewPanel.Children.Insert(index, soiView);
            }

            return result;
        }

        public void AddSensors(List<UISensor> sensors)
        {
            this.AddSensors(sensors, this.DefaultSoiInsertionIndex);
        }

        /// <summary>
        /// Advancing index only after a successful insert keeps the batch in its given order. For
        /// example, starting at 2 with a, a duplicate b and c, a goes to 2, b is skipped and c goes
        /// to 3. Events are raised once for the whole batch, and a null list returns before any
        /// check.
        /// </summary>
        public void AddSensors(List<UISensor> sensors, int index)
        {
            List<UISoi> sois = new List<UISoi>();
            if (sensors == null) return;
            bool added = false;
            foreach (UISensor sensor in sensors)
            {
                if (AddSensorWithoutNotification(sensor, index))
                {
                    sois.Add(sensor.Soi);
                    added = true;
                    index++;
                }
            }
            if (added)
            {
                NotifySoiCollectionChanged();
                UpdateScrollMode();

                if (sois.Count > 0)
                {
                    EventsHelper.Fire(SoisAdded, sois);
                }
            }
        }

        /// <summary>
        /// Looks each view's SOI up again by ID: found ones are refreshed, missing ones are closed
        /// and removed. No event is raised here, so callers that need one raise it themselves.
        /// Walks backwards so removals do not skip children.
        /// </summary>
        public void Refresh()
        {
            for (int i = this.SoiViewPanel.Children.Count - 1; i >= 0; i--)
            {
                System.Windows.UIElement ele = this.SoiViewPanel.Children[i];
                if (ele is SoiView)
                {
                    SoiView view = ele as SoiView;
                    UISoi sensor = _dm.FindSoi(view.Soi.ID);
                    if (sensor != null)
                    {
                        view.Refresh();
                    }
                    else
                    {
                        removeSoiView(view);
                    }
                }
            }
        }

        /// <summary>
        /// Closes and removes every view without raising EventSoisChanged or updating the scroll
        /// buttons.
        /// </summary>
        public void Clear()
        {
            clearChildren();
        }

        /// <summary>
        /// Same as Clear; children that are not SoiView stay in the panel.
        /// </summary>
        public void Close()
        {
            clearChildren();
        }

		/// <summary>
		/// Linear scan by SOI ID; views without a SOI are skipped, and soi itself must not be null.
		/// </summary>
		private bool IsShown(UISoi soi)
        {
            foreach (UIElement ele in SoiViewPanel.Children)
            {
                if (ele is SoiView)
                {
                    SoiView view = ele as SoiView;
                    if (view.Soi != null && view.Soi.ID == soi.ID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// UpdateLayout runs first so the widths of views just inserted or removed are measured.
        /// The loop stops as soon as the running total passes the viewer's width: with a 300-wide
        /// viewer and views 120 wide, the third view brings the sum to 360 and the buttons are
        /// shown.
        /// </summary>
        private void UpdateScrollMode()
        {
            UpdateLayout();
            double neededWidth = 0;
            foreach (UIElement ele in SoiViewPanel.Children)
            {
                if (ele is FrameworkElement)
                {
                    neededWidth += UIHelper.EffectiveWidth(ele as FrameworkElement);
                }
                if (neededWidth > SoiScrollViewer.ActualWidth)
                {
                    ShowScrollButtons = true;
                    return;
                }
            }
            ShowScrollButtons = false;
        }

        private void NotifySoiCollectionChanged()
        {
            EventsHelper.Fire(EventSoisChanged);
        }

        /// <summary>
        /// Removes before closing; null is ignored. Raises nothing, so callers add notification and
        /// scroll updates.
        /// </summary>
        private void removeSoiView(SoiView soiView)
        {
            if (soiView != null)
            {
                this.SoiViewPanel.Children.Remove(soiView);
                soiView.Close();
            }
        }

        /// <summary>
        /// Closes each view before removing it, walking backwards so removals do not skip entries.
        /// </summary>
        private void clearChildren()
        {
            if (SoiViewPanel.Children.Count == 0)
            {
                return;
            }

            for (int i = this.SoiViewPanel.Children.Count - 1; i >= 0; i--)
            {
                System.Windows.UIElement ele = this.SoiViewPanel.Children[i];
                SoiView soi = ele as SoiView;
                if (soi != null)
                {
                    soi.Close();
                    this.SoiViewPanel.Children.Remove(soi);
                }
            }
        }

        private void Sois_DragOver(object sender, DragEventArgs e)
        {
        }

        private void Sois_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {

        }


        /// <summary>
        /// Marked handled first, so the drop stops here even when nothing usable is found. Two
        /// payloads are read: a list of ID strings, turned into cameras known to the DataManager
        /// with unknown IDs skipped, or a tree node collection whose tags are taken as they are.
        /// The ID list wins when both are present.
        /// </summary>
        private void Sois_Drop(object sender, DragEventArgs e)
        {
            e.Handled = true;
            if (!(sender is System.Windows.UIElement))
            {
                return;
            }
            
            DataObject data = e.Data as DataObject;
            if (data == null) return;

            List<TreeNodeObject> droppedObjs = new List<TreeNodeObject>();

            if (data.GetDataPresent(typeof(List<string>)))
            {
                List<string> nodeIDs = data.GetData(typeof(List<string>)) as List<string>;
                if (nodeIDs == null) return;
                
                foreach (string id in nodeIDs)
                {
                    ServerViqID cID = ServerViqID.CreateFromString(id);
                    UICamera uiCamera = _dm.FindCamera(cID);
                    if (uiCamera != null)
                    {
                        droppedObjs.Add(uiCamera);
                    }
                }
            }
            else if (data.GetDataPresent(typeof(TreeNodesCollection)))
            {
                TreeNodesCollection treeNodes = data.GetData(typeof(TreeNodesCollection)) as TreeNodesCollection;
                if (treeNodes == null) return;

                foreach (TreeNode node in treeNodes)
                {
                    droppedObjs.Add(node.Tag);
                }
            }

            // Listeners hear about the full drop before each object is added, and even when
            // nothing was found.
            EventsHelper.Fire(EventNodesDropped, droppedObjs);

            foreach (TreeNodeObject nodeObj in droppedObjs)
            {
                onDropTreeNodeObject(nodeObj);
            }
        }

        /// <summary>
        /// Cameras that are video servers are expanded into their channels, each looked up by ID
        /// and skipped if unknown. SOIs dropped directly are ignored in CameraROI mode and need a
        /// Name that is not empty; each goes through AddSensor, so each raises its own events.
        /// </summary>
        private void onDropTreeNodeObject(TreeNodeObject obj)
        {
            if (obj is UICamera)
            {
                UICamera camera = obj as UICamera;
                if (!camera.IsVideoServer)
                {
                    handleDroppedCamera(camera);
                }
                else
                {
                    foreach (ServerViqID id in camera.ChannelIDs)
                    {
                        UICamera channel = _dm.FindCamera(id);
                        if (channel != null)
                        {
                            handleDroppedCamera(channel);
                        }
                    }
                }
            }

            if (obj is UISoi)
            {
                if (_soiDisplayMode != SoiMode.CameraROI)
                {
                    UISoi soi = obj as UISoi;
                    if (soi != null && soi.Name != "")
                    {
                        this.AddSensor(new UISensor(soi));
                    }
                }
            }
        }

        /// <summary>
        /// In CameraROI mode only regions with an empty Name are kept; in other modes every SOI of
        /// the camera is offered and AddSensorWithoutNotification filters them by mode and
        /// duplicates. The batch goes in at the default insertion point with one set of events.
        /// </summary>
        private void handleDroppedCamera(UICamera camera)
        {
            List<UISensor> sensors = new List<UISensor>();

            List<UISoi> sois = camera.AllSois;

            foreach (UISoi soi in sois)
            {
                if (_soiDisplayMode == SoiMode.CameraROI)
                {
                    UIRoi roi = soi as UIRoi;
                    if (roi == null || roi.Name != "")
                    {
                        continue;
                    }
                }
                sensors.Add(new UISensor(soi));
            }
            if (sensors.Count != 0)
            {
                this.AddSensors(sensors);
            }
        }

        /// <summary>
        /// Wired only on views built while UserEditable was set.
        /// </summary>
        private void soiView_CloseClicked(object sender, EventArgs e)
        {
            if (sender is SoiView)
            {
                removeSoiView(sender as SoiView);
                NotifySoiCollectionChanged();
                UpdateScrollMode();
            }
        }

        private void LeftScrollButton_Click(object sender, RoutedEventArgs e)
        {
            SoiViewPanel.PageLeft();
        }

        private void RightScrollButton_Click(object sender, RoutedEventArgs e)
        {
            SoiViewPanel.PageRight();
        }

        /// <summary>
        /// Turns any view's alarm-input change into EventSoisChanged; the sensor itself is not
        /// used.
        /// </summary>
        private void onAlarmInputChanged(UISensor sensor)
        {
            NotifySoiCollectionChanged();
        }
        /// <summary>
        /// Refreshes first to catch SOI changes missed while hidden, then subscribes; hiding
        /// unsubscribes, so the shared DataManager stops calling a hidden panel. IsVisibleChanged
        /// fires only on a change, so subscribes and unsubscribes alternate.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                Refresh();
                _dm.EventSoiModified += onEventSoiModified;
                _dm.EventSoisChanged += onEventSoisChanged;
            }
            else
            {
                _dm.EventSoiModified -= onEventSoiModified;
                _dm.EventSoisChanged -= onEventSoisChanged;
            }
        }

        /// <summary>
        /// Refreshes only the first view with that SOI ID.
        /// </summary>
        private void onEventSoiModified(UISoi soi)
        {
            if (soi == null) return;

            foreach (UIElement ele in SoiViewPanel.Children)
            {
                SoiView view = ele as SoiView;
                if (view != null && view.Soi.ID == soi.ID)
                {
                    view.Refresh();
                    break;
                }
            }
        }

        /// <summary>
        /// One shown sensor on the given camera is enough: Refresh rechecks every view, dropping
        /// SOIs the DataManager no longer knows, and one EventSoisChanged follows. Sensors is a
        /// fresh list, so removals in Refresh do not disturb this loop, and the method returns
        /// right after.
        /// </summary>
        private void onEventSoisChanged(UICamera camera)
        {
            if (camera != null)
            {
                foreach (UISensor sensor in Sensors)
                {
                    if (sensor.Soi != null && sensor.Soi.Camera != null && sensor.Soi.Camera.ID == camera.ID)
                    {
                        Refresh();
                        NotifySoiCollectionChanged();
                        return;
                    }
                }
            }
        }
    }
}
