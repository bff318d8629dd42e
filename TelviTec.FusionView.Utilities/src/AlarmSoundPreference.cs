namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// This object represents a sound file that FV can play based on
    /// alarm events of various types.
    /// </summary>
    public class AlarmSoundPreference
    {
        /// <summary>
        /// Creates a new instance
        /// </summary>
        public AlarmSoundPreference() { }

        /// <summary>
        /// Enabled is not set here and stays false until assigned.
        /// </summary>
        public AlarmSoundPreference(int activityType, string soundFile)
        {
            ActivityType = activityType;
            SoundFile = soundFile;
        }

        public int ActivityType;

        public string SoundFile;

        public bool Enabled;

        /// <summary>
        /// Makes a deep copy of this object
        /// </summary>
        /// <returns></returns>
        public AlarmSoundPreference MakeCopy()
        {
            // Copies the one field that the two-argument constructor leaves unset. SoundFile is a
            // string, which cannot be changed in place, so sharing it does not tie the copy to the
            // original.
            return new AlarmSoundPreference(ActivityType, SoundFile) { Enabled = this.Enabled };
        }
    }
}
