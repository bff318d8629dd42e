/*
 * Checks how UICamera wraps the server's camera records and how it passes through the filed forms
 * CameraInfo and UIUnit and back again. One generic helper builds a raw device of any ServerCamera
 * subtype with a fixed name, firmware and connection, so each test sets only the fields it checks.
 * The video server tests trace a four-channel server through a round trip and through its channel
 * slots. Other tests read the capability and failure codes as flags and compare addresses by their
 * numeric sort key.
 */
using System.Linq;
using TelviTec.FusionView.UILogic;
using TelviTec.WebServiceProxy;
using Xunit;

namespace FusionView.Tests.UILogic
{
    public class CameraModelTests
    {
        static T device<T>(string shortId, string name, string firmware = "4.3.1") where T : ServerCamera, new()
        {
            T raw = new T();
            raw.id = ServerViqID.CreateFromShortCameraIdString(shortId);
            raw.data = new ServerCameraData { name = name };
            raw.firmwareVersion = firmware;
            raw.cameraConnection = new ServerCameraConnection { address = "10.0.0.2", webPort = 8080, rtspPort = 554, controlPort = 7070 };
            return raw;
        }

        [Fact]
        public void VideoServerSurvivesTheCameraInfoRoundTrip()
        {
            RawVideoServer raw = device<RawVideoServer>("00408c1a2b3c", "Lobby");
            raw.NumChannels = 4;
            // Goes UICamera to CameraInfo to UICamera, so every assert below checks what
            // CameraInfo carries across rather than what the first UICamera held.
            UICamera back = new CameraInfo(new UICamera(raw)).CreateCamera();

            Assert.True(back.IsVideoServer);
            Assert.False(back.IsChannel || back.IsFoundation);
            Assert.Equal("Lobby", back.Name);
            Assert.Equal("10.0.0.2", back.IPAddress);
            Assert.Equal(8080, back.WebPort);
            Assert.Equal(554, back.RtspPort);
            // NumChannels 4 is expected to yield channel ids "0" to "3", each with the server's
            // short id as its container.
            Assert.Equal(new[] { "0", "1", "2", "3" }, back.ChannelIDs.Select(id => id.channelId));
            Assert.True(back.ChannelIDs.All(id => id.containerId == "00408c1a2b3c"));
        }

        [Fact]
        public void CameraTreeFileKeepsTheVideoServerAndItsChannelSlots()
        {
            RawVideoServer raw = device<RawVideoServer>("00408c1a2b3c", "Lobby");
            raw.NumChannels = 4;
            UIUnit unit = new UIUnit(new UICamera(raw));
            Assert.Equal(eCameraType.eVideoServer, unit.Type);
            // UIUnit keeps the channel count as text and leaves Channel and Enabled null for the
            // server itself; the camera rebuilt from it below is still expected to be enabled.
            Assert.Equal("4", unit.NumChannels);
            Assert.Null(unit.Channel);
            Assert.Null(unit.Enabled);

            UICamera back = unit.CreateCamera();
            Assert.True(back.IsVideoServer && back.IsEnabled);
            Assert.Equal(4, back.NumChannels);
            // 7070 is the control port from the helper's connection, so UIUnit is expected to keep
            // it where the CameraInfo test above does not check it.
            Assert.Equal(7070, back.ControlPort);
            // A copy to edit is made while the channel slots are still empty.
            Assert.True(((UICamera)back.Clone()).IsVideoServer);

            // Slot index 1 is expected to give a kid named with the 1-based number
            // "Lobby-Camera-2", disabled as the string "false", whose dad maps back to the
            // server's short id.
            UIUnit kid = unit.MakeKidForVideoServer(1);
            Assert.Equal(eCameraType.eChannel, kid.Type);
            Assert.Equal("Lobby-Camera-2", kid.Name);
            Assert.Equal("false", kid.Enabled);
            Assert.Equal("00408c1a2b3c", kid.MakeDadForChannel().ID);
            // UnifyCameraType is expected to fold the blade type into eVideoServer and the HD type
            // into eCamera, which is how the HD camera in the test below is rebuilt as a plain
            // camera.
            Assert.Equal(eCameraType.eVideoServer, UIUnit.UnifyCameraType(eCameraType.eBlade_IP));
            Assert.Equal(eCameraType.eCamera, UIUnit.UnifyCameraType(eCameraType.eHD));
        }

        /// <summary>The server's HD camera in a logical group is filed and rebuilt as a plain camera.</summary>
        [Fact]
        public void AServersHdCameraIsRebuiltAsAPlainCamera()
        {
            var info = new CameraInfo { CameraId = ServerViqID.CreateFromShortCameraIdString("00408c000004"), CameraName = "Dock", CameraType = eCameraType.eHD, IsEnabled = true };
            UICamera camera = new UIUnit(info).CreateCamera();
            Assert.False(camera.IsVideoServer || camera.IsChannel || camera.IsFoundation);
            Assert.Equal("Dock", camera.Name);
        }

        [Fact]
        public void StateAndAbilitiesReadTheServerCodes()
        {
            ServerCamera raw = device<ServerCamera>("00408c000001", "Yard");
            // Capabilities are bit flags joined with |; each flag set here must read true on its
            // own and each flag left out must read false.
            raw.capabilities = SvsCapabilities.PTZ | SvsCapabilities.AUDIO_IN;
            raw.failure = ServerCameraFailure.CAMERA_BUSY;
            UICamera camera = new UICamera(raw);

            Assert.True(camera.IsPtz && camera.HasAudioInput);
            Assert.False(camera.HasAudioOutput || camera.IsMegapixel);
            // With only a CAMERA_BUSY failure and no state set, the camera is expected to count as
            // disconnected and busy and still allowed to reconnect.
            Assert.True(camera.IsDisconnected && camera.IsBusy && camera.MayReconnect);

            // Setting the state afterwards is expected to override the disconnected reading taken
            // from the failure code.
            camera.State = ServerCameraState.CONNECTED_LOGGED_IN;
            Assert.True(camera.IsLoggedIn);
            Assert.False(camera.IsDisconnected);
            Assert.Equal(UICamera.CONNECTED_LOGGED_IN, (int)UICamera.DeviceState.LoggedIn);
        }

        [Fact]
        public void AddressesSortNumerically()
        {
            UICamera a = new UICamera(device<ServerCamera>("00408c000001", "a"));
            UICamera b = new UICamera(device<ServerCamera>("00408c000002", "b"));
            a.ReplaceServerCameraConnection(new ServerCameraConnection { address = "10.0.0.10" });
            b.ReplaceServerCameraConnection(new ServerCameraConnection { address = "10.0.0.9" });
            Assert.True(b.SortableIpAddress < a.SortableIpAddress);
            a.ReplaceServerCameraConnection(new ServerCameraConnection { address = "camera.local" });
            // A host name that is not a dotted address is expected to give the key 0, which sorts
            // it ahead of every numeric address.
            Assert.Equal(0u, a.SortableIpAddress);
        }
    }
}
