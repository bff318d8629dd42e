using TelviTec.FusionView.ControlLib;
using Xunit;

namespace FusionView.Tests.ControlLib
{
    // A settings page writes a user's check of a tagged radio button back to its setting; the
    // button of a pair tagged "!" stands for the opposite value.
    public class SettingsWriteBackTests
    {
        [Fact]
        public void RadioButtonTaggedWithBangStandsForTheOppositeValue()
        {
            Assert.True(BoundSetting.IsOn("Alarm.Input1.ActiveMode", true));
            Assert.False(BoundSetting.IsOn("!Alarm.Input1.ActiveMode", true));
            Assert.True(BoundSetting.IsOn("!Alarm.Input1.ActiveMode", false));
            Assert.False(BoundSetting.IsOn("Network.Address.DNSDHCP", false));
        }
    }
}
