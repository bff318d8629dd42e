/*
 * Checks that UICamera reads a server camera's regions (Rois) and lines (Lois), and how UpdateFrom
 * and Clone treat them. The helpers build every id from one camera short id and vary only its
 * objectId, so regions and lines are told apart by objectId alone. Each test builds the camera
 * from the same helpers, so the expected ids and names below follow directly from the arguments
 * passed.
 */
using System.Linq;
using TelviTec.FusionView.UILogic;
using TelviTec.WebServiceProxy;
using Xunit;

namespace FusionView.Tests.UILogic
{
    public class CameraRegionsTests
    {
        /// <summary>
        /// A fresh id each call, so changing objectId never alters an id held elsewhere; the tests
        /// pass null as the objectId for the camera's own id.
        /// </summary>
        static ServerViqID id(string objectId)
        {
            ServerViqID soiId = ServerViqID.CreateFromShortCameraIdString("00408c000001");
            soiId.objectId = objectId;
            return soiId;
        }

        static ServerRoi roi(string objectId, string name)
        {
            // Three points make a closed triangle, the smallest polygon for a region.
            ServerPoint[] points = { new ServerPoint { x = 0, y = 0 }, new ServerPoint { x = 10, y = 0 }, new ServerPoint { x = 10, y = 10 } };
            return new ServerRoi { id = id(objectId), cameraId = id(null), data = new ServerRoiData { name = name, region = new ServerPolygon { points = points } } };
        }

        static ServerCamera camera(ServerRoi[] rois)
        {
            // Every camera from this helper carries the same single line with id "9", running from
            // (1, 2) to (3, 4); the test reads Point2.X as 3, the end point's x.
            ServerLoi loi = new ServerLoi { id = id("9"), cameraId = id(null), data = new ServerLoiData { name = "Gate", begin = new ServerPoint { x = 1, y = 2 }, end = new ServerPoint { x = 3, y = 4 } } };
            return new ServerCamera { id = id(null), data = new ServerCameraData { name = "Yard" }, rois = rois, lois = new[] { loi } };
        }

        [Fact]
        public void RegionsAndLinesAreReadFromTheServerCamera()
        {
            UICamera known = new UICamera(camera(new[] { roi("5", "Door") }));
            Assert.Equal(new[] { id("5") }, known.Rois.Select(r => r.ID));
            Assert.Equal("Door", known.Rois[0].Name);
            Assert.Equal(new[] { id("9") }, known.Lois.Select(l => l.ID));
            Assert.Equal(3, known.Lois[0].Point2.X);

            // Read again: the known region keeps its instance and takes the new name; a new one is added.
            UIRoi door = known.Rois[0];
            // The second read brings region 5 renamed and a new region 7: 5 is expected to keep
            // its place and instance, 7 to follow it, and the line to stay single because both
            // reads carry the same line id.
            known.UpdateFrom(new UICamera(camera(new[] { roi("5", "Front door"), roi("7", "Window") })));
            Assert.Equal(new[] { id("5"), id("7") }, known.Rois.Select(r => r.ID));
            Assert.Same(door, known.Rois[0]);
            Assert.Equal("Front door", door.Name);
            Assert.Single(known.Lois);
        }

        [Fact]
        public void TheCopyToEditHoldsEachRegionAndLineOnceWithItsId()
        {
            UICamera known = new UICamera(camera(new[] { roi("5", "Door") }));
            UICamera copy = (UICamera)known.Clone();
            Assert.Equal(new[] { id("5") }, copy.Rois.Select(r => r.ID));
            Assert.Equal(new[] { id("9") }, copy.Lois.Select(l => l.ID));
            // The copy must hold its own line objects, so edits made in the copy do not reach the
            // known camera.
            Assert.NotSame(known.Lois[0], copy.Lois[0]);
        }
    }
}
