/*
 * Shows and edits the holidays stored as the first schedule of one camera, and writes them back to
 * that camera or to other cameras, imports and exports them as XML, or reads them from another
 * camera. Server calls run through MiscUtils.DoThread: the first delegate does the web-service
 * work, and the second gets null or the exception (a ThreadAbortException is logged as a timeout)
 * and then updates the controls. Fetched schedule entries become UIHoliday items in _holidays,
 * which is bound to the list. Edits set _dirty, and Done, switching camera or closing then call
 * saveHolidays, which replaces every schedule on each target camera with one built from the list.
 * When a save succeeds it fires EventHolidaysSaved, and the window's own handler then loads the
 * pending _futureCamera or closes.
 */
namespace TelviTec.FusionView.Controls
      {
      using System;
      using System.Collections.Generic;
      using System.Collections.ObjectModel;
      using System.ComponentModel;
      using System.Globalization;
      using System.IO;
      using System.Threading;
      using System.Windows;
      using System.Windows.Controls;
      using System.Windows.Input;
      using ControlLib;
      using Microsoft.Win32;
      using Resources;
      using UILogic;
      using UISupport;
      using Utilities;
      using WebServiceProxy;

      /// <summary>
      /// Interaction logic for HolidaysWindow.xaml
      /// </summary>
      public partial class HolidaysWindow : Window
        // The holidays are stored in schedules associated with cameras.

        // Basic structure of a schedule as used here
        // --- Schedule:
        // ------ id: some unique id
        // ------ data:
        // --------- scheduleEntries: an array holding individual schedule entries
        // ------------ startDate: date and time
        // ------------ endDate: date and time
        // ------------ name: holiday name

        {
        #region Initialization

        List<UICamera> _cameras = new List<UICamera>();
        ObservableCollection<UICamera> _ruleCameras = new ObservableCollection<UICamera>();
        /// <summary>
        /// Camera whose holidays are shown and edited, and the target of Done; null until a camera
        /// is chosen, and most handlers here do nothing while it is null.
        /// </summary>
        UICamera _camera;

        /// <summary>
        /// Bound as the list's ItemsSource, so every Add, Remove and Clear shows at once; entries
        /// go in through addHolidayIfNotThere to keep out duplicates.
        /// </summary>
        ObservableCollection<UIHoliday> _holidays = new ObservableCollection<UIHoliday>();
        /// <summary>
        /// Default start and end for a new holiday; editHoliday copies the dates of each accepted
        /// edit into it, so the next Add starts from the last dates used.
        /// </summary>
        UIHoliday _templateHoliday;
        ServerViqID _holidayScheduleID;
        /// <summary>
        /// First schedule read from the camera; load, read and import all reset it to null before
        /// they fill the list.
        /// </summary>
        ServerSchedule _holidaySchedule;
        /// <summary>
        /// True when the save is for _camera (Done, camera switch, close); false for
        /// copy-to-cameras. It picks the success message and decides whether on_EventHolidaysSaved
        /// clears _dirty and loads the next camera or closes.
        /// </summary>
        bool _okClicked = false;
        /// <summary>
        /// saveHolidays checks this before each camera, and resets it when it starts;
        /// on_xCopyDone_Click and on_Closing set it.
        /// </summary>
        bool _copyCancelled = false;
        /// <summary>
        /// Set by edit, remove, import and read-from-camera; cleared by loadHolidays and by a
        /// successful save of _camera; while true, Done, closing and camera switches go through a
        /// save or a prompt.
        /// </summary>
        bool _dirty = false;
        /// <summary>
        /// Set while code itself selects a node in xCameraTree, so that
        /// on_xCameraTree_NodeSelectionChanged ignores that selection.
        /// </summary>
        bool _refreshedInternally = false;
        /// <summary>
        /// Static, so the folder is kept between windows for the life of the process; an empty
        /// value means no folder has been chosen yet.
        /// </summary>
        static string _lastHolidaysExportFolder = "";

        Logger _log = Logger.GetInstance();
        public event GenericEventHandler EventHolidaysSaved;

        WebServiceWrapper _wsw = WebServiceWrapper.GetInstance();

        /// <summary>
        /// Camera picked in the tree while changes were unsaved; it is held here until the save
        /// succeeds, and then on_EventHolidaysSaved loads it.
        /// </summary>
        UICamera _futureCamera;

        public HolidaysWindow(List<UICamera> cameras)
          {
          _log.WriteAction("Manage Holidays window opens");

          InitializeComponent();

          xCameraTree.DisableChannelNodes = true;
          xCopyFromCameraTree.DisableChannelNodes = true;
          xDestinationCameraTree.DisableChannelNodes = true;

          xCameraTree.Init();
          xCameraTree.RequiredPermissions = 2048;
          xCameraTree.UnselectAll();
          xCameraTree.NodeToSelect = null;
          xCameraTree.ForceCamerasGrey(lowVersionedCamerasAndSelf());

          xHolidayList.ItemsSource = _holidays;
          // Sorting the view by Start keeps the list in date order whatever order entries are
          // added or re-added.
          xHolidayList.Items.SortDescriptions.Add(new SortDescription("Start", ListSortDirection.Ascending));

          xEdit.Enable(false);
          xRemove.Enable(false);
          enableButtons(false);
          xDone.Enable(true);

          DateTime now = DateTime.Now;
          // The template spans today from midnight to 23:59, since 1439 = 24 × 60 − 1 minutes; at
          // 14:30 on any day, start is 00:00 and end is 23:59 of that day.
          DateTime start = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
          DateTime end = start.AddMinutes(1439);
          _templateHoliday = new UIHoliday(start, end, "");

          // Only a list of exactly one camera selects a camera; null, empty or several leave
          // _camera null, so nothing loads until the user picks one in the tree.
          if (cameras != null && cameras.Count == 1)
            {
            _cameras = cameras;
            _camera = _cameras[0];
            }

          if (_camera != null)
            {
            // The flag brackets ShowTreeNode so any selection event it raises does not start a
            // second load or a save prompt.
            _refreshedInternally = true;
            xCameraTree.ShowTreeNode(_camera, true, false);
            _refreshedInternally = false;
            loadHolidays();
            }

          }

        /// <summary>
        /// With one camera it loads that camera's holidays at once. With several, a background pass
        /// fetches each camera's first schedule and compares it with the first camera's, and the
        /// first camera's holidays load only if all match; otherwise _camera is left as it was. An
        /// empty list throws at cameras[0].
        /// </summary>
        void areCamerasHavingSameSchedules(List<UICamera> cameras)
          {
          UICamera model = cameras[0];
          ServerSchedule modelSchedule = null;
          Boolean allSchedulesAreEqual = true;
          if (cameras.Count == 1)
            {
            // common case
            _camera = model;
            loadHolidays();
            }

          if (cameras.Count > 1)
            {
            xHider.Visibility = Visibility.Visible;
            MiscUtils.DoThread("VerifyHolidays", 100000, delegate
              {
              // The task of the thread:

              foreach (UICamera ucam in cameras)
                {
                ServerSchedule[] all = _wsw.GetAllSchedules(ucam);
                ServerSchedule camschedule = null;

                if (all != null)
                  {
                  if (all.Length > 0)
                    {
                    camschedule = all[0];
                    }
                  }
                // The model is cameras[0] and foreach keeps list order, so modelSchedule is set
                // before any other camera is compared with it.
                if (ucam == model)
                  {
                  modelSchedule = camschedule;
                  }
                else
                  {
                  if (!compareSchedules(modelSchedule, camschedule))
                    {
                    allSchedulesAreEqual = false;
                    break;
                    }
                  }
                }
              }, delegate(Exception ex)
            {
            // The task is completed, either (a) ok, (b) no good, or (c) timed out, in which case
            // 'ex' is not null.

            xHider.Visibility = Visibility.Hidden;
            // On a mismatch nothing is loaded, and on an exception only a log entry is written.
            if (ex == null)
              {
              // No exception was thrown. If all schedules are equal, use Model's
              // schedule for editing:
              if (allSchedulesAreEqual)
                {
                _camera = model;
                loadHolidays();
                }
              }
            else
              {
              if (ex is ThreadAbortException)
                _log.WriteError("Verify Holidays timed out.");
              else
                _log.WriteError("Verify Holidays: exception: {0}", ex.Message);
              }
            }, ThreadPriority.BelowNormal);
            }
          }

        /// <summary>
        /// Schedules are equal when both are null, both have null data, both have null entry
        /// arrays, or both arrays have the same length and match pair by pair in order; ids are not
        /// compared. So [A, B] against [B, A] is unequal, and a null against a non-null at any
        /// level is unequal.
        /// </summary>
        bool compareSchedules(ServerSchedule a, ServerSchedule b)
          {
          bool equal = false;
          if (a == null && b == null)
            equal = true;
          if (a != null && b != null)
            {
            if (a.data == null && b.data == null)
              equal = true;
            if (a.data != null && b.data != null)
              {
              if (a.data.scheduleEntries == null &&
                b.data.scheduleEntries == null)
                equal = true;
              if (a.data.scheduleEntries != null
                && b.data.scheduleEntries != null
                && a.data.scheduleEntries.Length == b.data.scheduleEntries.Length)
                {
                equal = true;
                for (Int32 i = 0; i < a.data.scheduleEntries.Length; i++)
                  {
                  if (!compareScheduleEntries(a.data.scheduleEntries[i], b.data.scheduleEntries[i]))
                    {
                    equal = false;
                    break;
                    }
                  }
                }
              }
            }
          return equal;
          }

        /// <summary>
        /// Entries match when both are null, or when start, end and name are all equal; the
        /// nullable dates count as equal when both are null, and names are compared with ordinary
        /// case-sensitive string equality.
        /// </summary>
        bool compareScheduleEntries(ServerScheduleEntry a, ServerScheduleEntry b)
          {
          bool equal = false;
          if (a == null && b == null)
            equal = true;
          if (a != null && b != null)
            {
            DateTime? aStartDateTime = a.startDate;
            DateTime? bStartDateTime = b.startDate;
            if (aStartDateTime == bStartDateTime)
              {
              DateTime? aDateTime = a.endDate;
              DateTime? bDateTime = b.endDate;
              if (aDateTime == bDateTime && a.name == b.name)
                equal = true;
              }
            }
          return equal;
          }

        /// <summary>
        /// Returns from the copy-to and copy-from views to the main view and re-enables the
        /// buttons; import, export, read-from-camera and the copy Done buttons end here.
        /// </summary>
        void setNormal()
          {
          xCopyFromCameraTreeGrid.Visibility = Visibility.Hidden;
          xDestinationCameraTreeGrid.Visibility = Visibility.Hidden;
          xInstruction.Visibility = Visibility.Visible;
          xCopyToCamerasInstruction.Visibility = Visibility.Hidden;
          xCopyFromCamerasInstruction.Visibility = Visibility.Hidden;
          enableButtons(true);
          }


        /// <summary>
        /// Turns all three button groups on or off together, so input is blocked while background
        /// work runs.
        /// </summary>
        void enableButtons(Boolean indeed)
          {
          xOperationButtons.Enable(indeed);
          xLeftButtons.Enable(indeed);
          xDone.Enable(indeed);
          }

        #endregion Initialization

        #region Methods
        void loadHolidays()
          {
          if (_camera == null)
            return;

          xCameraName.Text = _camera.Name;

          // The list is cleared and the state reset before the thread starts, so the old camera's
          // holidays are gone while the new ones load, and the list stays empty if the load fails.
          _dirty = false;
          _holidays.Clear();
          _holidaySchedule = null;
          _holidayScheduleID = null;

          xHider.Visibility = Visibility.Visible;
          enableButtons(false);
          MiscUtils.DoThread("LoadHolidays", 100000, delegate
            {
            ServerSchedule[] schedules = _wsw.GetAllSchedules(_camera);
            if (schedules == null || schedules.Length == 0)
              {
              // No holidays, but create the schedule entry with an "empty" list of holiday entries:
              // I.e., the holiday schedule did not yet exist for this camera
              List<UIHoliday> holidays = new List<UIHoliday>();
              // A camera without a schedule gets an empty one created at once. _holidaySchedule
              // stays null, so the completion delegate adds no entries.
              _holidayScheduleID = _wsw.AddSchedule(_camera, holidays);
              }
            else
              {
              // A schedule exists on the camera.
              _holidaySchedule = schedules[0];
              _holidayScheduleID = _holidaySchedule.id;
              }
            },
            delegate(Exception ex)
            {
            xHider.Visibility = Visibility.Hidden;
            enableButtons(true);
            if (ex == null)
              {
              if (_holidaySchedule != null
                && _holidaySchedule.data != null
                && _holidaySchedule.data.scheduleEntries != null)
                {
                foreach (ServerScheduleEntry entry in _holidaySchedule.data.scheduleEntries)
                  {
                  // A missing start or end date becomes the current time at the moment of
                  // conversion.
                  DateTime start = entry.startDate ?? DateTime.Now;
                  DateTime end = entry.endDate ?? DateTime.Now;
                  String name = entry.name;
                  UIHoliday holiday = new UIHoliday(start, end, name);
                  // Entries that UIHoliday's == treats as already in the list are skipped, so
                  // duplicate server entries show once.
                  addHolidayIfNotThere(holiday);
                  }
                }
              }
            else
              {
              if (ex is ThreadAbortException)
                _log.WriteError("Load Holidays timed out.");
              else
                _log.WriteError("Load Holidays: exception: {0}", ex.Message);
              }
            }, ThreadPriority.BelowNormal);
          }


        /// <summary>
        /// Works like loadHolidays but reads from another camera. It neither changes _camera nor
        /// creates a schedule, and it marks the list dirty so the copied holidays can be saved to
        /// _camera. The current list is cleared first, so it stays empty if the read fails.
        /// </summary>
        void readHolidays(UICamera camera)
          {
          if (camera == null)
            return;
          _holidays.Clear();
          _holidaySchedule = null;
          _holidayScheduleID = null;

          xHider.Visibility = Visibility.Visible;
          enableButtons(false);

          MiscUtils.DoThread("ReadHolidays", 100000, delegate
            {
            ServerSchedule[] schedules = _wsw.GetAllSchedules(camera);
            if (schedules != null && schedules.Length > 0)
              {
              _holidaySchedule = schedules[0];
              // No need to create new schedule entry here, because we are reading only...
              }
            },
            delegate(Exception ex)
            {
            // The task is completed, either (a) ok, (b) no good, or (c) timed out, in which case
            // 'ex' is not null.
            setNormal();
            xHider.Visibility = Visibility.Hidden;
            if (ex == null)
              {
              if (_holidaySchedule != null
                && _holidaySchedule.data != null
                && _holidaySchedule.data.scheduleEntries != null)
                {
                foreach (ServerScheduleEntry entry in _holidaySchedule.data.scheduleEntries)
                  {
                  DateTime start = entry.startDate ?? DateTime.Now;
                  DateTime end = entry.endDate ?? DateTime.Now;
                  String name = entry.name;
                  UIHoliday holiday = new UIHoliday(start, end, name);
                  addHolidayIfNotThere(holiday);
                  }
                }
              // Set even when the source camera had no schedule; the empty list then counts as a
              // change to _camera.
              _dirty = true;
              }
            else
              {
              if (ex is ThreadAbortException)
                _log.WriteError("Read Holidays timed out.");
              else
                _log.WriteError("Read Holidays: exception: {0}", ex.Message);
              }
            }, ThreadPriority.BelowNormal);
          }

        /// <summary>
        /// Shows the modal edit dialog on the given holiday and returns true only when the dialog
        /// result is true. An accepted edit updates the template dates, re-adds the holiday so
        /// duplicates collapse and the sorted view places it again, and selects it.
        /// </summary>
        Boolean editHoliday(UIHoliday holiday, Boolean creating)
          {
          HolidayEditWindow dialog = new HolidayEditWindow(holiday, creating);

          bool? result = Misc.ShowModalDialog(dialog);

          if (result ?? false)
            {
            _dirty = true;
            _templateHoliday.Start = holiday.Start;
            _templateHoliday.End = holiday.End;
            // For a new holiday Remove finds nothing; for an edited one it takes the item out so
            // addHolidayIfNotThere can check it against the rest.
            _holidays.Remove(holiday);
            holiday = addHolidayIfNotThere(holiday);
            // The captured holiday is the instance now in the list, which can be an earlier equal
            // entry rather than the edited object.
            MiscUtils.DoAfterMilliseconds(10, delegate
              {
              xHolidayList.SelectedItem = holiday;
              xHolidayList.ScrollIntoView(holiday);
              });
            return true;
            }
          return false;
          }

        /// <summary>
        /// Linear search with UIHoliday's ==; it returns the instance that ends up in the list,
        /// either the one already there or the one just added. Loading n entries therefore takes
        /// about n² comparisons.
        /// </summary>
        UIHoliday addHolidayIfNotThere(UIHoliday holiday)
          {
          // check if we have it already:
          UIHoliday found = null;
          foreach (UIHoliday item in _holidays)
            {
            if (item == holiday)
              {
              found = item;
              break;
              }
            }

          if (found == null)
            {
            _holidays.Add(holiday);
            }
          else
            {
            holiday = found;
            }
          return holiday;
          }

        /// <summary>
        /// Deletes every schedule on the camera, one call per id, on the calling thread; it runs
        /// only inside the save thread, and any exception goes to that thread's completion
        /// delegate.
        /// </summary>
        void ruinHolidays(UICamera camera)
          {
          ServerSchedule[] schedules = _wsw.GetAllSchedules(camera);
          if (schedules != null)
            {
            foreach (ServerSchedule schedule in schedules)
              {
              _wsw.DeleteSchedule(camera, schedule.id);
              }
            }
          }

        void saveHolidays(List<UICamera> cameras)
          {
          _copyCancelled = false;
          enableButtons(false);
          xProgress.Visibility = Visibility.Visible;
          xProgress.Start();
          // The holidays are copied on the calling thread, so the worker iterates a fixed snapshot
          // rather than the bound collection the UI can still change.
          List<UIHoliday> holidays = new List<UIHoliday>();
          foreach (UIHoliday holiday in _holidays)
            {
            holidays.Add(holiday);
            }
          MiscUtils.DoThread("SavingHolidays", 1800000,
            delegate
            {
            // The task of the thread:
            foreach (UICamera ucam in cameras)
              {
              // Cancellation is checked only between cameras; a camera already started is
              // finished.
              if (_copyCancelled)
                break;
              // Deleting before adding leaves each camera with a single schedule. If AddSchedule
              // throws, that camera keeps no schedule and the loop ends.
              ruinHolidays(ucam);
              _wsw.AddSchedule(ucam, holidays);
              }
            }, delegate(Exception ex)
          {
          // The task is completed, either (a) ok, (b) no good, or (c) timed out, in which case
          // 'ex' is not null.
          enableButtons(true);
          xProgress.Stop();
          // The bar is shown full and hidden 50 ms later.
          xProgress.Value = xProgress.Maximum;
          MiscUtils.DoAfterMilliseconds(50, delegate
            {
            xProgress.Visibility = Visibility.Hidden;
            });
          if (ex == null)
            {
            // A cancelled copy shows no message, but EventHolidaysSaved still fires. On an
            // exception the event does not fire, so _dirty stays set and the window stays open.
            if (!_copyCancelled)
              {
              if (_okClicked)
                {
                CyvitixMessageBox.Show(xSaveSuccessText.Text);
                }
              else
                {
                // The count is the number of cameras requested.
                CyvitixMessageBox.Show(xCopySuccessText.Text, cameras.Count);
                }
              }
            EventsHelper.Fire(EventHolidaysSaved);
            }
          else
            {
            if (ex is ThreadAbortException)
              {
              _log.WriteError("Saving Holidays timed out.");
              CyvitixMessageBox.ShowError("OperationTimedOut");
              }
            else
              {
              _log.WriteError("Saving Holidays: exception: {0}", ex.Message);
              CyvitixMessageBox.ShowError("SrvErrException");
              }
            }
          }, ThreadPriority.BelowNormal);
          }

        /// <summary>
        /// Exports a List&lt;UIHoliday&gt; snapshot, the same type readAndDeserialize asks for, so
        /// exported files can be imported again; write errors are shown with the file name.
        /// </summary>
        void serializeAndSave(String fileName)
          {
          List<UIHoliday> holidays = new List<UIHoliday>();
          foreach (UIHoliday holiday in _holidays)
            {
            holidays.Add(holiday);
            }

          String result = Util.SerializeObjectToXmlString(holidays);
          try
            {
            Util.StoreTextFile(fileName, result);
            _log.WriteInfo("exported holidays to file {0}", fileName);
            }
          catch (Exception e)
            {
            CyvitixMessageBox.ShowErrorText(UIText.Format("FailedToSaveFile", fileName, e.Message));
            }
          }

        /// <summary>
        /// The current list is cleared before the file is read, so a failed load or parse leaves it
        /// empty, with the error shown and _dirty unchanged. A file that is not a
        /// List&lt;UIHoliday&gt; also leaves it empty, but with _dirty set. Imported holidays reach
        /// a camera only through a later save.
        /// </summary>
        void readAndDeserialize(String fileName)
          {
          try
            {
            // Clear out the existing holidays first
            _holidays.Clear();
            _holidaySchedule = null;
            _holidayScheduleID = null;

            String result = Util.LoadTextFile(fileName);
            List<UIHoliday> holidays =
              Util.DeserializeObjectFromXmlString(result, typeof(List<UIHoliday>)) as List<UIHoliday>;
            if (holidays != null)
              {
              foreach (UIHoliday holiday in holidays)
                {
                addHolidayIfNotThere(holiday);
                }
              }
            _dirty = true;
            }
          catch (Exception e)
            {
            CyvitixMessageBox.ShowErrorText(UIText.Format("FailedToImportHolidays", e.Message));
            }
          }

        /// <summary>
        /// Builds the list passed to ForceCamerasGrey: the cameras returned by the version filter,
        /// plus the camera being edited when there is one.
        /// </summary>
        List<UICamera> lowVersionedCamerasAndSelf()
          {
          List<UICamera> cams = DataManager.GetInstance().AllCameras;
          cams = UICamera.FilterCamerasByVersion(cams,
            "2.1.99", "3.1.99", false);
          if (_camera != null)
            cams.Add(_camera);
          return cams;
          }
        #endregion Methods

        #region Event handlers

        void on_xDone_Click(object sender, RoutedEventArgs e)
          {
          if (_dirty)
            {
            // Removing before adding keeps exactly one subscription, however often Done is
            // clicked; the window then closes from on_EventHolidaysSaved once the save succeeds.
            EventHolidaysSaved -= on_EventHolidaysSaved;
            EventHolidaysSaved += on_EventHolidaysSaved;
            _okClicked = true;
            List<UICamera> cameras = new List<UICamera>();
            cameras.Add(_camera);
            saveHolidays(cameras);
            }
          else
            {
            Close();
            }
          }

        /// <summary>
        /// One-shot handler: it unsubscribes itself, then calls on_xCopyDone_Click to leave copy
        /// mode. After a save of _camera it clears _dirty, so the Close below raises no prompt, and
        /// then loads the camera picked during the save or closes. After a copy to other cameras
        /// only the view is reset.
        /// </summary>
        void on_EventHolidaysSaved()
          {
          EventHolidaysSaved -= on_EventHolidaysSaved;
          on_xCopyDone_Click(null, null);
          if (_okClicked)
            {
            _dirty = false;
            if (_futureCamera != null)
              {
              _camera = _futureCamera;
              _futureCamera = null;
              loadHolidays();
              }
            else
              {
              Close();
              }
            }
          }

        void on_xCancel_Click(object sender, RoutedEventArgs e)
          {
          }

        void on_xHolidayList_SelectionChanged(object sender, SelectionChangedEventArgs e)
          {
          // Edit needs exactly one selected holiday and Remove needs at least one; with three
          // selected, Edit is off and Remove is on.
          this.xEdit.Enable(xHolidayList.SelectedItem as UIHoliday != null
            && (xHolidayList.SelectedItems == null || xHolidayList.SelectedItems.Count == 1));
          this.xRemove.Enable(xHolidayList.SelectedItem as UIHoliday != null
            || (xHolidayList.SelectedItems != null && xHolidayList.SelectedItems.Count > 0));
          }

        void on_xAddHoliday_Click(object sender, RoutedEventArgs e)
          {
          // The new holiday is added only if the dialog is accepted; otherwise it is discarded.
          UIHoliday holiday = new UIHoliday(_templateHoliday.Start, _templateHoliday.End, "");
          editHoliday(holiday, true);
          }

        void on_xEdit_Click(object sender, RoutedEventArgs e)
          {
          UIHoliday holiday = xHolidayList.SelectedItem as UIHoliday;
          if (holiday != null)
            {
            editHoliday(holiday, false);
            }
          }

        void on_xRemove_Click(object sender, RoutedEventArgs e)
          {
          // SelectedItems changes as items leave _holidays, so it is copied first; removing while
          // enumerating it would throw.
          List<UIHoliday> holidays = new List<UIHoliday>();
          foreach (UIHoliday item in xHolidayList.SelectedItems)
            {
            holidays.Add(item);
            }
          foreach (UIHoliday holiday in holidays)
            {
            _holidays.Remove(holiday);
            }
          _dirty = true;
          }

        void on_xHolidayList_DoubleClick(object sender, MouseButtonEventArgs e)
          {
          // Double-clicking outside an item gives a DataContext that is not a UIHoliday, and the
          // click is ignored.
          UIHoliday holiday = (e.OriginalSource as FrameworkElement).DataContext as UIHoliday;
          if (holiday != null)
            {
            editHoliday(holiday, false);
            }
          }

        #endregion

        #region Misc. GUI stuff
        /// <summary>
        /// While _dirty is set, picking another camera asks first. Yes saves _camera and defers the
        /// switch through _futureCamera. Cancel selects the current camera again and drops the
        /// pick. No falls through, which discards the changes and loads the new camera. Nodes whose
        /// Tag is not a UICamera change nothing.
        /// </summary>
        void on_xCameraTree_NodeSelectionChanged(object sender, RoutedEventArgs e)
          {
          if (_refreshedInternally)
            {
            return;
            }

          _futureCamera = null;

          if (xCameraTree.SelectedTreeNode != null)
            {
            _futureCamera = xCameraTree.SelectedTreeNode.Tag as UICamera;
            }

          if (_futureCamera != null)
            {
            if (_dirty)
              {
              MessageBoxResult result = CyvitixMessageBox.ShowYesNoCancelQuestionText(
                UIText.Get("DoYouWantToSaveChanges"));
              if (result == MessageBoxResult.Yes)
                {
                EventHolidaysSaved -= on_EventHolidaysSaved;
                EventHolidaysSaved += on_EventHolidaysSaved;
                _okClicked = true;
                List<UICamera> cameras = new List<UICamera>();
                cameras.Add(_camera);
                saveHolidays(cameras);
                // _futureCamera stays set, and on_EventHolidaysSaved loads it after the save.
                return;
                }
              else if (result == MessageBoxResult.Cancel)
                {
                xCameraTree.UnselectAll();
                _refreshedInternally = true;
                xCameraTree.ShowTreeNode(_camera, true, false);
                _refreshedInternally = false;
                _futureCamera = null;
                return;
                }
              }

            _camera = _futureCamera;
            _futureCamera = null;
            loadHolidays();
            }
          }

        void on_xCameraTree_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
          {
          // Marking the preview event handled keeps the right-button release from reaching the
          // tree's own handling.
          e.Handled = true;
          }

        void on_xCameraTree_DoubleClick(object sender, RoutedEventArgs e)
          {
          e.Handled = true;
          }

        #region Export, Import, Copy, Paste

        void on_xExportToFile_Click(object sender, RoutedEventArgs e)
          {
          _log.WriteAction("Exporting camera tree");

          // The default file name is "HOLIDAYS-" plus the camera's short id in upper case; a short
          // id of ab12 gives HOLIDAYS-AB12.xml.
          String deviceName = "HOLIDAYS-" + _camera.ID.ToStringShort().ToUpper(CultureInfo.CurrentCulture);

          SaveFileDialog dialog = new SaveFileDialog();
          dialog.AddExtension = true;
          dialog.FileName = deviceName;
          dialog.DefaultExt = "xml";
          dialog.OverwritePrompt = true;
          dialog.CheckPathExists = true;
          dialog.ValidateNames = true;
          dialog.Filter = "Export Files|*.xml|All Files|*.*";
          // The config folder is used only until a folder has been remembered; after that
          // InitialDirectory is not set here.
          if (_lastHolidaysExportFolder == "")
            {
            dialog.InitialDirectory = Config.GetInstance().GetConfigFolder();
            }

          EventBroadcaster.FireEventFileDialogOpen();
          string fileName = "";
          if (dialog.ShowDialog(MiscUtils.ApplicationWindow) ?? false)
            {
            fileName = dialog.FileName;
            if (!String.IsNullOrEmpty(fileName))
              {
              _lastHolidaysExportFolder = Path.GetDirectoryName(fileName);
              serializeAndSave(fileName);
              }
            }
          // setNormal runs whether the dialog was confirmed or not, so the buttons come back on.
          setNormal();
          }

        void on_xImportFromFile_Click(object sender, RoutedEventArgs e)
          {
          if (_lastHolidaysExportFolder == "")
            {
            _lastHolidaysExportFolder = Config.GetInstance().GetConfigFolder();
            }
          string fileName = Misc.OpenFileDialog(UIText.Get("TelviTecView"),
            MiscUtils.ApplicationWindow, "Export Files|*.xml|All Files|*.*", _lastHolidaysExportFolder);
          // An empty name is taken as a cancelled dialog.
          if (fileName != "")
            {
            _lastHolidaysExportFolder = Path.GetDirectoryName(fileName);
            readAndDeserialize(fileName);
            }
          setNormal();
          }

        void on_xCopyToCameras_Click(object sender, RoutedEventArgs e)
          {
          // The destination tree is set up again on each open, with nothing selected and the same
          // cameras greyed as in the main tree, so Copy Now starts in the state that matches that
          // selection.
          xDestinationCameraTree.Init();
          xDestinationCameraTree.RequiredPermissions = 2048;
          xDestinationCameraTree.UnselectAll();
          xDestinationCameraTree.NodeToSelect = null;
          xDestinationCameraTree.ForceCamerasGrey(lowVersionedCamerasAndSelf());
          enableButtons(false);
          xCopyNow.Enable(xDestinationCameraTree.SelectedTreeNodes != null &&
            xDestinationCameraTree.SelectedTreeNodes.Count > 0);
          xDestinationCameraTreeGrid.Visibility = Visibility.Visible;
          xInstruction.Visibility = Visibility.Hidden;
          xCopyFromCamerasInstruction.Visibility = Visibility.Hidden;
          xCopyToCamerasInstruction.Visibility = Visibility.Visible;
          }

        void on_xDestinationCameraTree_NodeSelectionChanged(object sender, RoutedEventArgs e)
          {
          xCopyNow.Enable(xDestinationCameraTree.SelectedTreeNodes != null &&
            xDestinationCameraTree.SelectedTreeNodes.Count > 0);
          }

        void on_xDestinationCameraTree_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
          {
          e.Handled = true;
          }

        void on_xDestinationCameraTree_DoubleClick(object sender, RoutedEventArgs e)
          {
          e.Handled = true;
          }

        /// <summary>
        /// Copies the current list to the selected cameras that are logged in, leaving out the
        /// camera being edited. For example, selecting A (logged in), B (not logged in) and the
        /// current camera copies to A only.
        /// </summary>
        void on_xCopyNow_Click(object sender, RoutedEventArgs e)
          {
          _log.WriteAction("Copy To Other Cameras button clicked");

          List<UICamera> cameras = new List<UICamera>();
          foreach (TreeNode node in xDestinationCameraTree.SelectedTreeNodes)
            {
            UICamera ucam = node.Tag as UICamera;
            if (ucam != null && ucam.IsLoggedIn)
              {
              cameras.Add(ucam);
              }
            }
          cameras.Remove(_camera);

          if (cameras.Count > 0)
            {
            EventHolidaysSaved -= on_EventHolidaysSaved;
            EventHolidaysSaved += on_EventHolidaysSaved;
            // False so the success message shows the camera count and on_EventHolidaysSaved
            // neither clears _dirty nor closes the window.
            _okClicked = false;
            saveHolidays(cameras);
            }
          else
            {
            CyvitixMessageBox.Show(xNowhereToCopyText.Text);
            }
          }


        /// <summary>
        /// Setting _copyCancelled stops a running save before its next camera;
        /// on_EventHolidaysSaved also calls this after a finished save just to reset the view.
        /// </summary>
        void on_xCopyDone_Click(object sender, RoutedEventArgs e)
          {
          _copyCancelled = true;
          xCopyToCamerasInstruction.Visibility = Visibility.Hidden;
          xCopyFromCamerasInstruction.Visibility = Visibility.Hidden;
          xInstruction.Visibility = Visibility.Visible;
          xDestinationCameraTreeGrid.Visibility = Visibility.Hidden;
          setNormal();
          }

        /// <summary>
        /// Mirrors on_xCopyToCameras_Click for the source tree; a read from the chosen camera then
        /// replaces the current list.
        /// </summary>
        void on_xCopyFromCamera_Click(object sender, RoutedEventArgs e)
          {
          xCopyFromCameraTree.Init();
          xCopyFromCameraTree.RequiredPermissions = 2048;
          xCopyFromCameraTree.UnselectAll();
          xCopyFromCameraTree.NodeToSelect = null;
          xCopyFromCameraTree.ForceCamerasGrey(lowVersionedCamerasAndSelf());
          enableButtons(false);
          xCopyFromNow.Enable(xCopyFromCameraTree.SelectedTreeNodes != null &&
            xCopyFromCameraTree.SelectedTreeNodes.Count > 0);
          xCopyFromCameraTreeGrid.Visibility = Visibility.Visible;
          xInstruction.Visibility = Visibility.Hidden;
          xCopyToCamerasInstruction.Visibility = Visibility.Hidden;
          xCopyFromCamerasInstruction.Visibility = Visibility.Visible;
          }

        void on_xCopyFromCameraTree_NodeSelectionChanged(object sender, RoutedEventArgs e)
          {
          xCopyFromNow.Enable(xCopyFromCameraTree.SelectedTreeNodes != null &&
            xCopyFromCameraTree.SelectedTreeNodes.Count > 0);
          }

        void on_xCopyFromCameraTree_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
          {
          e.Handled = true;
          }

        /// <summary>
        /// A double-click reads the clicked camera's holidays the same way as the Copy From button;
        /// readHolidays then returns to the normal view.
        /// </summary>
        void on_xCopyFromCameraTree_DoubleClick(object sender, RoutedEventArgs e)
          {
          if (xCopyFromCameraTree.SelectedTreeNode == null)
            return;
          _log.WriteAction("Copy From Camera Tree double-clicked");
          UICamera camera = xCopyFromCameraTree.SelectedTreeNode.Tag as UICamera;
          if (camera != null)
            {
            readHolidays(camera);
            }
          }

        void on_xCopyFromNow_Click(object sender, RoutedEventArgs e)
          {
          if (xCopyFromCameraTree.SelectedTreeNode == null)
            return;
          _log.WriteAction("Copy From Camera button clicked");
          UICamera camera = xCopyFromCameraTree.SelectedTreeNode.Tag as UICamera;
          if (camera != null)
            {
            readHolidays(camera);
            }
          }

        void on_xCopyFromDone_Click(object sender, RoutedEventArgs e)
          {
          setNormal();
          xHider.Visibility = Visibility.Hidden;
          }


        #endregion Export, Import, Copy, Paste

        #endregion Misc. GUI stuff

        /// <summary>
        /// Yes starts the save through on_xDone_Click and cancels this close; the window closes
        /// later from on_EventHolidaysSaved once the save succeeds. Cancel keeps it open, and No
        /// falls through and discards the changes.
        /// </summary>
        void on_Closing(object sender, CancelEventArgs e)
          {
          if (_dirty)
            {
            MessageBoxResult result = CyvitixMessageBox.ShowYesNoCancelQuestionText(
              UIText.Get("DoYouWantToSaveChanges"));
            if (result == MessageBoxResult.Yes)
              {
              on_xDone_Click(null, null);
              e.Cancel = true;
              return;
              }
            else if (result == MessageBoxResult.Cancel)
              {
              e.Cancel = true;
              return;
              }
            }
          // Stops any running save loop before its next camera; the background thread is not
          // stopped in any other way.
          _copyCancelled = true;
          }

        }
      }
