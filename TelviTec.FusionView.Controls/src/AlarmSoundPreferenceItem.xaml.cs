/*
 * Shows one alarm sound setting as a settings row: the activity name, an enabled checkbox and the
 * sound file name. Edits from the checkbox and the Browse dialog are written straight into the
 * held preference object. Callers read that same object back through SoundPreference. Choosing a
 * file also plays it once as a preview.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Media;
using TelviTec.FusionView.ControlLib;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Control for settings UI
    /// </summary>
    public partial class AlarmSoundPreferenceItem : UserControl
    {
        /// <summary>
        /// Held by reference, so checkbox and Browse edits change the caller's object with no
        /// separate save step; it stays null with the parameterless constructor.
        /// </summary>
        private AlarmSoundPreference _soundPreference;

        /// <summary>
        /// Initalize the control
        /// </summary>
        public AlarmSoundPreferenceItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initalize the control
        /// </summary>
        public AlarmSoundPreferenceItem(AlarmSoundPreference soundPreference, double[] columnWidths)
        {
            InitializeComponent();

            // Copies at most three widths, so a five-element array sets only the first three
            // columns, and columns without a given width keep their XAML widths.
            for (int i = 0; i < columnWidths.Length && i < 3; i++)
            {
                xLayoutRoot.ColumnDefinitions[i].Width = new GridLength(columnWidths[i]);
            }

            _soundPreference = soundPreference;
            xActivityName.Text = ConstantToStringConverter.GetActivityString(_soundPreference.ActivityType);
            xSoundEnabled.IsChecked = _soundPreference.Enabled;
            // Splitting on backslashes keeps only the last segment for display, so
            // "C:\Sounds\alarm.wav" shows as "alarm.wav" while the full path stays in the
            // preference.
            string[] name = _soundPreference.SoundFile.Split('\\');
            if (name.Length > 0)
            {
                xSoundFile.Text = name[name.Length - 1];
            }
        }

        /// <summary>
        /// Get the alarm sound preference
        /// </summary>
        public AlarmSoundPreference SoundPreference
        {
            get { return _soundPreference; }
        }

        /// <summary>
        /// Set whether to show the Browse button for this item
        /// </summary>
        public bool ShowBrowseButton
        {
            set
            {
                // Hidden rather than Collapsed, so the button's layout space is kept either way.
                xBrowse.Visibility = Visibility.Hidden;
                if (value == true)
                {
                    xBrowse.Visibility = Visibility.Visible;
                }
            }
        }

        #region Event handlers

        private void on_SoundEnabledChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate (null) state is stored as
            // disabled.
            _soundPreference.Enabled = xSoundEnabled.IsChecked == true;
        }

        private void xBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

            //set the filter to WAV files
            dlg.InitialDirectory = Config.GetInstance().GetSoundsDirectory();
            dlg.Filter = "Sound files (*.wav)|*.wav";
            // Puts the process's current directory back after the dialog closes.
            dlg.RestoreDirectory = true;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // The full path is stored before playback, so a file that fails to play still
                    // stays selected.
                    _soundPreference.SoundFile = dlg.FileName;
                    string[] name = _soundPreference.SoundFile.Split('\\');
                    if (name.Length > 0)
                    {
                        xSoundFile.Text = name[name.Length - 1];
                    }

                    SoundPlayer player = new SoundPlayer();
                    player.SoundLocation = _soundPreference.SoundFile;
                    // Plays the chosen file once as a preview.
                    player.Play();
                }
                catch (Exception error)
                {
                    // Any failure while updating or playing is shown to the user instead of
                    // escaping the click handler.
                    CyvitixMessageBox.Show("Error: Could not read file from disk. Original error: " + error.Message);
                }
            }
        }
        #endregion
    }
}
