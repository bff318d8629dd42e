/*
 * Builds a sound-preferences list in which each row pairs an activity type with a play-sound
 * choice and a sound file. The constructor fills the list of activity types and adds a heading
 * row. It then calls initialize, which adds one row per type: a copy of the matching preference
 * cached in Config if one exists, otherwise a new preference with a default file from
 * convertActivityTypeToSoundFile. It then sizes the list and the control. AlarmSoundPreferences
 * reads copies back out of the rows, and the selection handler shows the Browse button on the
 * selected row only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using System.IO;
using Path = System.IO.Path;

namespace TelviTec.FusionView.Controls
{
    public partial class PreferencesSound : UserControl
    {
        /// <summary>
        /// Used only by initialize to size the list: one heading row at this height plus one sound
        /// row per activity at soundrowHeight.
        /// </summary>
        private const double titleRowHeight  = 29.0;
        private const double soundrowHeight  = 24.0;

        private Config _config = Config.GetInstance();
        private string[] _columnTitles = { UIText.Get("AlarmActivityHeader"),
                                           UIText.Get("PlaySoundHeader"),
                                           UIText.Get("SoundFileHeader")};
        /// <summary>
        /// Indexed in step with _columnTitles, so both arrays must keep the same length. The same
        /// array sizes the heading buttons and is passed to every row item, which keeps the columns
        /// lined up.
        /// </summary>
        private double[] _columnWidths = { 200.0, 70.0, 225.0 };
        /// <summary>
        /// The order entries are added in the constructor is the order the rows appear.
        /// </summary>
        private List<int> _activityTypes = new List<int>();

        /// <summary>
        /// Remembers the row whose Browse button is showing, so the next selection change can hide
        /// it again.
        /// </summary>
        private AlarmSoundPreferenceItem _selectedItem = null;

        public PreferencesSound()
        {
            InitializeComponent();

            // these are the activity types that are given sound preferences in the Preference dialog
            _activityTypes.Add((int)ActivityID.AlarmLive);
            _activityTypes.Add((int)ActivityID.AlarmLiveDoorSwing);
            _activityTypes.Add((int)ActivityID.AlarmLiveSabotage);
            _activityTypes.Add((int)ActivityID.AlarmLiveGate);
            _activityTypes.Add((int)ActivityID.ZoneIntrusion);
            _activityTypes.Add((int)ActivityID.ZoneEscape);
            _activityTypes.Add((int)ActivityID.ZoneEscapeDoorSwing);
            _activityTypes.Add((int)ActivityID.ZoneEscapeSabotage);
            _activityTypes.Add((int)ActivityID.NetworkStatusLostConnection);
            _activityTypes.Add((int)ActivityID.NetworkStatusRegainedConnection);
            _activityTypes.Add((int)ActivityID.VMSConnectionOffline);
            _activityTypes.Add((int)ActivityID.VMSConnectionOfflineDoorSwing);
            _activityTypes.Add((int)ActivityID.FirePositive);
            _activityTypes.Add((int)ActivityID.FirePositiveIRColor);
            _activityTypes.Add((int)ActivityID.FirePositiveVisibleColor);
            _activityTypes.Add((int)ActivityID.Smoke);
            _activityTypes.Add((int)ActivityID.FireFault);
            _activityTypes.Add((int)ActivityID.Dryfire);
            _activityTypes.Add((int)ActivityID.DryfireVisibleColor);
            _activityTypes.Add((int)ActivityID.PTZControlGranted);
            _activityTypes.Add((int)ActivityID.PTZControlTimedOut);

            StackPanel columnHeadingPanel = new StackPanel();
            columnHeadingPanel.Orientation = Orientation.Horizontal;
            columnHeadingPanel.Margin = new Thickness(-1, 0, 0, 0);  // fix the panel to match the same offset as listBoxItems

            ListBoxItem item = new ListBoxItem();
            item.Content = columnHeadingPanel;
            // The heading row ignores mouse input, so it cannot be clicked into the selection.
            item.IsHitTestVisible = false;
            // The heading is item 0, which the height formula in initialize relies on by
            // subtracting one from the item count.
            xAlarmSoundPreferences.Items.Add(item);

            // add the column headings
            for (int i = 0; i < _columnTitles.Length; i++)
            {
                TextBlock textBlock = new TextBlock();
                textBlock.TextWrapping = TextWrapping.Wrap;
                textBlock.TextAlignment = TextAlignment.Center;
                textBlock.Text = _columnTitles[i];
                textBlock.Foreground = Brushes.Black;
                textBlock.Padding = new Thickness(0);
                textBlock.Margin = new Thickness(0);
                Button labelBox = new Button();
                labelBox.Content = textBlock;
                labelBox.Width = _columnWidths[i];
                labelBox.Height = 25;
                columnHeadingPanel.Children.Add(labelBox);
            }

            // Must run after the heading row is added, because the height calculation counts that
            // row as the first item.
            initialize();
        }

        /// <summary>
        /// Retrieve user entered alarm sound preferences
        /// </summary>
        public List<AlarmSoundPreference> AlarmSoundPreferences
        {
            get
            {
                List<AlarmSoundPreference> preferences = new List<AlarmSoundPreference>();

                // The heading row holds a StackPanel, so the as-cast below yields null for it and
                // it is skipped.
                foreach (ListBoxItem item in xAlarmSoundPreferences.Items)
                {
                    AlarmSoundPreferenceItem pi = item.Content as AlarmSoundPreferenceItem;
                    if (pi != null)
                    {
                        // Returns copies, so changes the caller makes do not reach the rows shown
                        // in the list.
                        preferences.Add(pi.SoundPreference.MakeCopy());
                    }
                }

                return preferences;
            }
        }

        /// <summary>
        /// Create all the sound preferences (using cached user sound preferences if they exist)
        /// </summary>
        protected void initialize()
        {
            AlarmSoundPreference preference;

            foreach (int id in _activityTypes)
            {
                // A cached preference takes precedence over the default sound for that activity
                // type.
                preference = findSoundPreference(id);
                if (preference != null)
                {
                    addSoundRow(preference);
                }
                else
                {
                    addSoundRow(id);
                }
            }
            // Example: 21 activity types plus the heading give 22 items, so 29 + 21 × 24 = 533.
            // That value is then capped at MaxHeight, and the control gets 30 more (563 if
            // uncapped).
            xAlarmSoundPreferences.Height = titleRowHeight + (xAlarmSoundPreferences.Items.Count - 1) * soundrowHeight;
            xAlarmSoundPreferences.Height = Math.Min(xAlarmSoundPreferences.MaxHeight, xAlarmSoundPreferences.Height);
            this.Height = xAlarmSoundPreferences.Height + 30.0;
        }

        /// <summary>
        /// check the cached user sound preferences for the given activity type
        /// </summary>
        /// <param name="activityType">activity id</param>
        protected AlarmSoundPreference findSoundPreference(int activityType)
        {
            if(_config.AlarmSoundPreferences != null)
            {
                foreach(AlarmSoundPreference preference in _config.AlarmSoundPreferences)
                {
                    // The first match wins; any later entry with the same activity type is
                    // ignored.
                    if(preference.ActivityType == activityType)
                        return preference;
                }
            }
            // Null when Config has no list or no entry matches, which makes initialize fall back
            // to a default row.
            return null;
        }

        /// <summary>
        /// add a default sound preference control for theg iven activity type
        /// </summary>
        /// <param name="activityType">activity id</param>
        protected void addSoundRow(int activityType)
        {
            string soundFile = convertActivityTypeToSoundFile(activityType);
            // New rows start from the default file chosen by convertActivityTypeToSoundFile.
            AlarmSoundPreference preference = new AlarmSoundPreference(activityType, soundFile);
            AlarmSoundPreferenceItem item = new AlarmSoundPreferenceItem(preference, _columnWidths);
            ListBoxItem listBoxItem = new ListBoxItem();
            listBoxItem.Content = item;
            xAlarmSoundPreferences.Items.Add(listBoxItem);
        }

        /// <summary>
        /// add a user sound preference control for the given preference
        /// </summary>
        /// <param name="preference">a sound preference</param>
        protected void addSoundRow(AlarmSoundPreference preference)
        {
            // The row edits a copy, so the preference cached in Config is not changed by the
            // dialog.
            AlarmSoundPreference pref = preference.MakeCopy();
            // Rows for LPRAlert are dropped. A type is only looked up here if it is in
            // _activityTypes, and LPRAlert is not in that list, so this matters only for other
            // callers.
            if (pref.ActivityType == (int)ActivityID.LPRAlert)
            {
                return;
            }
            AlarmSoundPreferenceItem item = new AlarmSoundPreferenceItem(pref, _columnWidths);
            ListBoxItem listBoxItem = new ListBoxItem();
            listBoxItem.Content = item;
            xAlarmSoundPreferences.Items.Add(listBoxItem);
        }

        /// <summary>
        /// map the activity tyep to a default sound file
        /// </summary>
        /// <param name="activityType">activity id</param>
        protected string convertActivityTypeToSoundFile(int activityType)
        {
            // Bare file name with no directory. It is returned when Config is not alive and for
            // any activity type without a case below, LPRAlert included.
            string soundFile = "siren.wav";
            if (!Config.Alive)
            {
                return soundFile;
            }

            // Every matched case joins a file name onto this directory, so matched types get a
            // full path while unmatched ones keep the bare name.
            string soundDirectory = Config.GetInstance().GetSoundsDirectory();
            switch (activityType)
            {
                case (int)ActivityID.AlarmLive:
                case (int)ActivityID.NetworkStatusLostConnection:
                case (int)ActivityID.NetworkStatusRegainedConnection:
                case (int)ActivityID.AlarmLiveSabotage:
                case (int)ActivityID.AlarmLiveGate:
                    soundFile = Path.Combine(soundDirectory, "siren.wav");
                    break;

                case (int)ActivityID.VMSConnectionOffline:
                case (int)ActivityID.VMSConnectionOfflineDoorSwing:
                    soundFile = Path.Combine(soundDirectory, "DingLing.wav");
                    break;

                case (int)ActivityID.FirePositive:
                    soundFile = Path.Combine(soundDirectory, "Fog Horn.wav");
                    break;

                case (int)ActivityID.ZoneIntrusion:
                case (int)ActivityID.FirePositiveIRColor:
                case (int)ActivityID.ZoneEscapeDoorSwing:
                    soundFile = Path.Combine(soundDirectory, "Pulsing Alert.wav");
                    break;

                case (int)ActivityID.ZoneEscape:
                case (int)ActivityID.FirePositiveVisibleColor:
                case (int)ActivityID.ZoneEscapeSabotage:
                case (int)ActivityID.AlarmLiveDoorSwing:
                    soundFile = Path.Combine(soundDirectory, "Evacuation.wav");
                    break;

                case (int)ActivityID.Smoke:
                    soundFile = Path.Combine(soundDirectory, "Doorbell.wav");
                    break;

                case (int)ActivityID.DryfireVisibleColor:
                case (int)ActivityID.FireFault:
                    soundFile = Path.Combine(soundDirectory, "DingLing.wav");
                    break;

                case (int)ActivityID.Dryfire:
                    soundFile = Path.Combine(soundDirectory, "Evacuation.wav");
                    break;

                case (int)ActivityID.PTZControlGranted:
                case (int)ActivityID.PTZControlTimedOut:
                    soundFile = Path.Combine(soundDirectory, "Fog Horn.wav");
                    break;

                // Leaves the bare "siren.wav" from the initial value rather than a path in the
                // sounds directory.
                case (int)ActivityID.LPRAlert:
                    break;
            }

            return soundFile;
        }

        private void xAlarmSounds_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // only show Browse button when element is selected
            if (_selectedItem != null)
            {
                // Hide the previous row's button before showing the new one, so at most one row
                // shows Browse at a time.
                _selectedItem.ShowBrowseButton = false;
                _selectedItem = null;
            }
            // SelectedItem is null when the selection is cleared; then only the hide step above
            // takes effect.
            if (xAlarmSoundPreferences.SelectedItem != null)
            {
                ListBoxItem item = xAlarmSoundPreferences.SelectedItem as ListBoxItem;
                if (item != null)
                {
                    // Null for the heading row, whose content is not a preference item, so no
                    // button is shown.
                    _selectedItem = item.Content as AlarmSoundPreferenceItem;
                    if (_selectedItem != null)
                    {
                        _selectedItem.ShowBrowseButton = true;
                    }
                }
            }
        }
    }
}
