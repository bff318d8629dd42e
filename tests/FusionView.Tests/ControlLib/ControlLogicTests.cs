/*
 * Checks the pure rules behind the control library's IP address box, numeric up-down, time
 * selector and settings grouping, called directly with fixed inputs.
 */
using System;
using TelviTec.FusionView.ControlLib;
using Xunit;

namespace FusionView.Tests.ControlLib
{
    public class ControlLogicTests
    {
        [Fact]
        public void IPAddressBox_KeepsPartialAddressAndDropsInvalidOctets()
        {
            // locatedevice presets "192.168.." for the user to complete.
            Assert.Equal(new[] { "192", "168", "", "" }, IPAddressParts.Split("192.168.."));
            Assert.Equal("192.168..", IPAddressParts.Join(IPAddressParts.Split("192.168..")));
            // Split keeps empty parts in place, so a partial address joins back unchanged; 256 and
            // x aren't octets and become empty; four empty parts join to "", not three dots.
            Assert.Equal(new[] { "", "1", "2", "" }, IPAddressParts.Split("256.1.2.x"));
            Assert.Equal("", IPAddressParts.Join(new[] { "", "", "", "" }));
        }

        [Fact]
        public void NumericUpDown_ClampsAndStepsWithoutOverflow()
        {
            Assert.Equal(1000, NumericRange.Clamp(5, 1000, 10000));
            Assert.Equal(59, NumericRange.Clamp(75, 0, 59));
            // A step of +1 at int.MaxValue stays there instead of wrapping negative.
            Assert.Equal(int.MaxValue, NumericRange.Step(int.MaxValue, 1, 0, int.MaxValue));
            Assert.Equal(0, NumericRange.Step(0, -1, 0, 60));
        }

        [Fact]
        public void TimeSelector_StepsOneFieldWrappingWithinTheDay()
        {
            DateTime t = new DateTime(1000, 1, 1, 23, 59, 0);
            // From 23:59, field 1 wraps the minutes to 0 keeping hour 23; field 0 wraps the hour
            // to 0 keeping minute 59; the date never moves.
            Assert.Equal(new DateTime(1000, 1, 1, 23, 0, 0), TimeOfDayText.Step(t, 1, 1));
            Assert.Equal(new DateTime(1000, 1, 1, 0, 59, 0), TimeOfDayText.Step(t, 0, 1));
            Assert.True(TimeOfDayText.TryParse("7:05", t, out DateTime parsed));
            Assert.Equal(new DateTime(1000, 1, 1, 7, 5, 0), parsed);
            Assert.False(TimeOfDayText.TryParse("24:00", t, out parsed));
        }

        [Fact]
        public void SettingsControl_GroupIsTheSharedPrefixOfItsSettings()
        {
            // The group ends at a dot boundary; a lone setting's group is its name minus the last
            // segment.
            Assert.Equal("System.Time", SettingNamePrefix.Common(new[] { "System.Time.Zone", "System.Time.NTP.Server" }));
            Assert.Equal("Video.Pixim.Basic", SettingNamePrefix.Common(new[] { "Video.Pixim.Basic.Standard" }));
        }
    }
}
