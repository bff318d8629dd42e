using TelviTec.FusionView.UILogic;
using TelviTec.WebServiceProxy;
using Xunit;

namespace FusionView.Tests.UILogic
{
    public class SettingsMaintenanceTests
    {
        [Fact]
        public void NetworkEditWithDhcpAndNoAuthenticationChosenSwitchesStaticDevicesAndKeepsMixedAuthentication()
        {
            // The devices share static addressing but not their authentication.
            BasicNetworkSettingsValues common = new BasicNetworkSettingsValues { UseStaticIP = true, Authentication = -1 };
            // The edit page leaves both values as they start when DHCP is chosen and neither
            // Basic nor Digest is.
            BasicNetworkSettingsValues edited = new BasicNetworkSettingsValues();
            edited.CalculateChanges(common);

            Assert.True(edited.UseStaticIPChanged);
            Assert.Equal(false, edited.UseStaticIP);
            Assert.False(edited.AuthenticationChanged);
        }

        [Fact]
        public void ChannelOfAnIpInputIsAnIpCameraWithOrWithoutOneAttached()
        {
            // An IP input with nothing attached (or detached) reports no size.
            RawChannel empty = new RawChannel { id = ServerViqID.CreateFromShortCameraIdString("00408c1a2b3c"), data = new ServerCameraData { name = "Gate" }, IsIpInput = true };
            RawChannel analog = new RawChannel { id = ServerViqID.CreateFromShortCameraIdString("00408c1a2b3c"), data = new ServerCameraData { name = "Yard" } };

            // The tree hatches a channel from a copy of its video server's.
            Assert.True(new UICamera(empty.Clone()).IsIpCamera);
            Assert.False(new UICamera(analog).IsIpCamera);
        }
    }
}
