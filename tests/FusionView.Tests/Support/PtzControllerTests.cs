using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.WebServiceProxy;
using Xunit;

namespace FusionView.Tests.Support
{
    // No server here: the sending thread's ptz* calls fail and are logged, as with a lost
    // connection. (Under Mono the web service proxy can't be built: its constructor shows WPF
    // message boxes.)
    public class PtzControllerTests
    {
        static readonly UICamera Camera = new UICamera(new ServerCamera { id = ServerViqID.CreateFromShortCameraIdString("001f9200020a") });

        static bool waitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void CommandsQueuedTogetherAreMerged()
        {
            PtzController ptz = PtzController.GetInstance();
            var queue = (IList)typeof(PtzController).GetField("_ptzCommands", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ptz);
            Func<string[]> queued = () => queue.Cast<object>().Select(c => c.ToString().Replace(Camera.ID + ", ", "")).ToArray();
            // Holding the queue's lock keeps the sending thread from taking commands meanwhile.
            lock (queue)
            {
                ptz.Zoom(Camera, true);
                ptz.Move(Camera, 6, 0);
                ptz.Move(Camera, 7, 0);     // takes the place of the queued Move
                Assert.True(ptz.IsInMotion);
                ptz.Focus(Camera, true);
                ptz.StopPTZ(Camera);
                ptz.StopPTZ(Camera);        // the same stop again is dropped
                Assert.Equal(new[] { "Zoom(True)", "Move(7, 0)", "Focus(True)", "StopXYZ(False)" }, queued());
                Assert.False(ptz.IsInMotion);

                ptz.GoToPreset(Camera, 3);  // drops everything pending for the camera
                Assert.Equal(new[] { "GoToPreset(3)" }, queued());
                Assert.False(ptz.IsInMotion);
            }
            Assert.True(waitUntil(() => queue.Count == 0));
        }

        [Fact]
        public void SentCommandsTellWhatTheCameraIsDoing()
        {
            PtzController ptz = PtzController.GetInstance();
            ptz.Move(Camera, 3, 0);
            Assert.True(waitUntil(() => ptz.IsMovingXY));
            Assert.True(ptz.IsInMotion);
            ptz.StopPTZ(Camera);
            Assert.True(waitUntil(() => !ptz.IsMovingXY && !ptz.IsInMotion));
            ptz.Focus(Camera, false);
            Assert.True(waitUntil(() => ptz.IsInFocusMotion));
            Assert.False(ptz.IsInMotion);
            ptz.IrisOpen(Camera, true);
            Assert.True(waitUntil(() => ptz.IsInIrisMotion && !ptz.IsInFocusMotion));
        }
    }
}
