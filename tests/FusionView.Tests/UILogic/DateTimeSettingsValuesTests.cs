/*
 * Checks DateTimeSettingsValues, which builds the values several devices share and then works out
 * which of them an edit changed. IntesectWith folds another device's values into a common set, and
 * CalculateChanges compares an edited set against that common set and sets one flag per field plus
 * HaveChanged. The flags describe the last CalculateChanges call, so it is run again after each
 * edit.
 */
using TelviTec.FusionView.UILogic;
using Xunit;

namespace FusionView.Tests.UILogic
{
    // The maintenance page edits the date/time of several devices at once: it shows what they
    // share and applies only what the user changed.
    public class DateTimeSettingsValuesTests
    {
        /// <summary>
        /// UseDhcpForNtp is fixed to false so both sides always agree on it and it never counts as
        /// a change.
        /// </summary>
        static DateTimeSettingsValues values(string zone, bool? ntp, string server, string date, string time)
        {
            return new DateTimeSettingsValues { TimeZone = zone, EnableNtp = ntp, UseDhcpForNtp = false, NtpServer = server, Date = date, Time = time };
        }

        [Fact]
        public void CommonValuesKeepOnlyWhatAllDevicesShare()
        {
            DateTimeSettingsValues common = values("Europe/Paris", true, "ntp1", "1/2/2026", "10:00:00");
            // Values that differ are expected to become unknown: the nullable EnableNtp goes null
            // and strings go to "", so times of 10:00:00 and 10:00:01 give "" while the equal zone
            // and date stay.
            common.IntesectWith(values("Europe/Paris", false, "ntp2", "1/2/2026", "10:00:01"));

            Assert.Equal("Europe/Paris", common.TimeZone);
            Assert.Null(common.EnableNtp);
            Assert.Equal(false, common.UseDhcpForNtp);
            Assert.Equal("", common.NtpServer);
            Assert.Equal("1/2/2026", common.Date);
            Assert.Equal("", common.Time);
        }

        [Fact]
        public void OnlyEditedValuesCountAsChanges()
        {
            DateTimeSettingsValues common = values("Europe/Paris", true, "ntp1", "1/2/2026", "10:00:00");
            DateTimeSettingsValues edited = values("Europe/Paris", true, "ntp1", "1/2/2026", "10:00:00");
            edited.CalculateChanges(common);
            Assert.False(edited.HaveChanged);

            edited.NtpServer = "ntp2";
            edited.TimeZone = "Asia/Tokyo";
            // Flags are only updated by this call; edits made after it are not seen until it runs
            // again.
            edited.CalculateChanges(common);
            Assert.True(edited.NtpServerChanged && edited.TimeZoneChanged && edited.HaveChanged);
            Assert.False(edited.EnableNtpChanged || edited.DateChanged || edited.TimeChanged);
        }
    }
}
