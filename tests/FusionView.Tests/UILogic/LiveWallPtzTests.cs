/*
 * Checks that a camera's PTZ preset support follows its PTZ capability flag and that its failure
 * code is the one the server record gives. The helper builds a camera from just those two values
 * with one fixed id.
 */
using TelviTec.FusionView.UILogic;
using TelviTec.WebServiceProxy;
using Xunit;

namespace FusionView.Tests.UILogic
{
    public class LiveWallPtzTests
    {
        static UICamera camera(int capabilities, int failure = ServerCameraFailure.NONE)
        {
            return new UICamera(new ServerCamera
            {
                id = ServerViqID.CreateFromShortCameraIdString("001f92000017"),
                capabilities = capabilities,
                failure = failure
            });
        }

        [Fact]
        public void PtzPresetsFollowThePtzAbility()
        {
            Assert.True(camera(SvsCapabilities.PTZ).IsSupportingPtzPresets);
            Assert.False(camera(SvsCapabilities.AUDIO_IN).IsSupportingPtzPresets);
        }

        [Fact]
        public void FailureCodeIsTheServers()
        {
            UICamera busy = camera(0, ServerCameraFailure.CAMERA_BUSY);
            Assert.Equal(ServerCameraFailure.CAMERA_BUSY, busy.FailureCode);

            // UpdateState with another record is expected to replace the failure code, so
            // CALL_TIMEOUT takes the place of CAMERA_BUSY.
            busy.UpdateState(camera(0, ServerCameraFailure.CALL_TIMEOUT));
            Assert.Equal(ServerCameraFailure.CALL_TIMEOUT, busy.FailureCode);
        }
    }
}
