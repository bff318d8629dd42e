/*
 * Exercises DataManager's device tree: adding cameras and groups, saving the tree file and reading
 * it back, deleting a group, and attaching server data to cameras already known. All tests share
 * one DataManager made by reflection, the UIGrove singleton and Config's storage folder, so state
 * is carried from test to test; each test starts a fresh root with CreateRootCameraGroup and, when
 * it touches files, points storage at a new temporary folder first. Private methods are reached by
 * reflection and called with positional arguments, so their parameter order must match. A short
 * first class checks which id each kind of device reports as its parent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using Xunit;

namespace FusionView.Tests.UILogic
{
    public class DeviceParentTests
    {
        static UICamera device<T>(string shortId) where T : ServerCamera, new()
        {
            return new UICamera(new T { id = ServerViqID.CreateFromShortCameraIdString(shortId), data = new ServerCameraData { name = shortId } });
        }

        [Fact]
        public void APlainDeviceIsItsOwnParentAChannelHasItsVideoServer()
        {
            foreach (UICamera camera in new[] { device<ServerCamera>("00408c000001"), device<RawVideoServer>("00408c000002"), device<RawFoundation>("00408c000003") })
            {
                Assert.Equal(camera.ID, camera.ParentID);
            }
            // A channel id with the suffix "-1" is expected to report its video server's id, the
            // same short id without the suffix.
            Assert.Equal(ServerViqID.CreateFromShortCameraIdString("00408c000002"), device<RawChannel>("00408c000002-1").ParentID);
        }
    }

    /// <summary>
    /// The device tree's groups and cameras, kept by the DataManager and the grove, and the saved
    /// tree file. DataManager's constructor reaches SecurityManager, whose Window field Mono can't
    /// load; the tree code needs only DataManager's map of tree objects, its grove and its log, so
    /// the DataManager here is made without running its constructor.
    /// </summary>
    public class DeviceTreeTests
    {
        /// <summary>
        /// Built once for the whole class; its map of tree objects keeps every camera and group
        /// added by earlier tests.
        /// </summary>
        static readonly DataManager _dm = treeOnlyDataManager();
        /// <summary>
        /// Called with four arguments in the order (camera, null, bool, bool); a change to the
        /// private method's signature breaks these calls at run time, not at compile time.
        /// </summary>
        static readonly MethodInfo _attach = typeof(DataManager).GetMethod("attachCameraToTree", BindingFlags.NonPublic | BindingFlags.Instance);

        static DataManager treeOnlyDataManager()
        {
            Type type = typeof(DataManager);
            // No constructor runs, so every field stays null or zero until set below; only the
            // four fields the tree code reads are filled.
            DataManager dm = (DataManager)FormatterServices.GetUninitializedObject(type);
            type.GetField("_allTreeNodeObjects", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dm, new Dictionary<ServerViqID, TreeNodeObject>());
            type.GetField("_cameraGrove", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dm, UIGrove.GetInstance());
            type.GetField("_log", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dm, Logger.GetInstance());
            // The static _dm field is set to this instance so that the static calls the tests
            // make, such as SaveCameraTreeToFile, act on the same object.
            type.GetField("_dm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, dm);
            return dm;
        }

        static void useTempStorage()
        {
            // The GUID in "N" format gives 32 hex digits without dashes, so each call gets an
            // empty folder and no test sees another's tree file; the folders are not removed.
            string folder = Path.Combine(Path.GetTempPath(), "fv-tree-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Config.AppStorageRootFolder = folder;
        }

        /// <summary>A camera made known and shown in group, as the DataManager attaches one.</summary>
        static UICamera addCamera(string shortId, string name, UICameraGroup group)
        {
            // The host name address keeps these cameras out of the numeric address checks; PTZ and
            // firmware give them the fields the tree file saves.
            ServerCamera raw = new ServerCamera
            {
                id = ServerViqID.CreateFromShortCameraIdString(shortId),
                data = new ServerCameraData { name = name },
                capabilities = SvsCapabilities.PTZ,
                firmwareVersion = "4.3.1",
                cameraConnection = new ServerCameraConnection { address = "camera.local", webPort = 80 },
            };
            UICamera camera = new UICamera(raw);
            // Each step registers the camera in one of the three places the tests later read: the
            // DataManager's map, the group's id list and the grove's nodes.
            _dm.AddTreeNodeObjectToCollection(camera);
            group.CameraIds.Add(camera.ID);
            UIGrove.GetInstance().AddNode(camera);
            return camera;
        }

        static UILogicalGroup addGroup(string name, UICameraGroup parent)
        {
            UILogicalGroup group = new UILogicalGroup(name);
            _dm.AddCameraGroup(group, parent.ID);
            return group;
        }

        static TreeNode node(TreeNodeObject obj)
        {
            // Returns null once the node is gone, which the delete test relies on.
            return UIGrove.GetInstance().FindNode(obj.ID);
        }

        [Fact]
        public void TheSavedTreeIsReadBackIntoLogicalGroups()
        {
            useTempStorage();
            UILogicalGroup root = _dm.CreateRootCameraGroup();
            addCamera("00408c000001", "Gate", root);
            // Both cameras share the name "Gate"; the expected shown names add the last four
            // characters of each id, "Gate (0001)" and "Gate (0003)".
            addCamera("00408c000003", "Gate", root); // one server name: shown names are made unique
            UILogicalGroup lobby = addGroup("Lobby", root);
            addCamera("00408c000002", "Door", lobby);
            addGroup("Stairs", lobby);
            DataManager.SaveCameraTreeToFile();

            // A new root is made before loading so the loaded tree must attach to it; the assert
            // on rootNode.Tag checks that.
            UILogicalGroup newRoot = _dm.CreateRootCameraGroup();
            Assert.True(_dm.LoadCameraTreeFromFile());

            TreeNode rootNode = UIGrove.GetInstance().Root;
            Assert.Same(newRoot, rootNode.Tag);
            // Groups are expected ahead of cameras at each level: Lobby before the two Gates,
            // Stairs before Door, though they were added in the other order.
            Assert.Equal(new[] { "Lobby", "Gate (0001)", "Gate (0003)" }, rootNode.Select(n => n.Name));
            TreeNode lobbyNode = rootNode.First(n => n.Name == "Lobby");
            UILogicalGroup lobbyBack = Assert.IsType<UILogicalGroup>(lobbyNode.Tag);
            Assert.Same(lobbyBack, _dm.FindCameraGroup(lobbyBack.ID));
            Assert.Equal(new[] { "Stairs", "Door" }, lobbyNode.Select(n => n.Name));
            UICamera door = _dm.FindCamera(ServerViqID.CreateFromShortCameraIdString("00408c000002"));
            Assert.Same(door, lobbyNode.Last().Tag);
            Assert.Equal(new[] { door.ID }, lobbyBack.CameraIds);
            // All three saved cameras are expected to be read back from the file.
            Assert.Equal(3, _dm.CamerasFromCamerasXml.Count);
            Assert.False(UICameraTree.IsTryingToTrustCamerasFile);
        }

        [Fact]
        public void APlainCamerasParentObjectIsItsGroup()
        {
            useTempStorage();
            UILogicalGroup lobby = addGroup("Lobby", _dm.CreateRootCameraGroup());
            UICamera door = addCamera("00408c000002", "Door", lobby);
            Assert.Same(lobby, _dm.FindParentObject(door.ID, false));
        }

        [Fact]
        public void ADeletedGroupLeavesItsCamerasAndSubgroupsToItsParent()
        {
            useTempStorage();
            UILogicalGroup root = _dm.CreateRootCameraGroup();
            UILogicalGroup lobby = addGroup("Lobby", root);
            UICamera door = addCamera("00408c000002", "Door", lobby);
            UILogicalGroup stairs = addGroup("Stairs", lobby);

            // The grove is expected to move Lobby's camera and subgroup to the root and rewrite
            // the saved file.
            UIGrove.GetInstance().DeleteNode(lobby.ID, false, false);

            Assert.Null(node(lobby));
            Assert.Same(UIGrove.GetInstance().Root, node(door).ContainerNode);
            Assert.Same(UIGrove.GetInstance().Root, node(stairs).ContainerNode);
            UIGroup saved;
            // The file is read with a plain XmlSerializer, so the check does not depend on
            // LoadCameraTreeFromFile.
            using (StreamReader reader = new StreamReader(Path.Combine(Config.GetInstance().GetAppStorageRootFolder(), DataManager.CAMERA_TREE_FILE)))
            {
                saved = (UIGroup)new System.Xml.Serialization.XmlSerializer(typeof(UIGroup)).Deserialize(reader);
            }
            Assert.Equal(new[] { "00408c000002" }, saved.Kids.Select(k => k.ID));
            Assert.Equal(new[] { "Stairs" }, saved.Subs.Select(s => s.Name));
        }

        /// <summary>The server's data for a camera already known (as from the saved tree) reaches
        /// the state handling when it brings another state, as a new camera's does.</summary>
        [Fact]
        public void AKnownCameraTakesTheServersStateAsAChange()
        {
            UICamera gate = addCamera("00408c000009", "Gate", _dm.CreateRootCameraGroup());
            List<UICamera> changed = new List<UICamera>();
            GenericEventHandler<UICamera> handler = camera => changed.Add(camera);
            _dm.EventCameraStateChanged += handler;
            try
            {
                // The same Connected state is attached twice: the event is expected once, for the
                // first change only, and with the known instance gate rather than the incoming
                // copy.
                for (int i = 0; i < 2; i++)
                {
                    UICamera fromServer = new UICamera(new ServerCamera { id = gate.ID, data = new ServerCameraData { name = "Gate" }, state = (int)UICamera.DeviceState.Connected });
                    _attach.Invoke(_dm, new object[] { fromServer, null, false, true });
                }
            }
            finally
            {
                // Unsubscribed in finally because _dm is shared; a leftover handler would keep
                // collecting events from later tests.
                _dm.EventCameraStateChanged -= handler;
            }
            Assert.Equal(new[] { gate }, changed);
        }

        /// <summary>A channel known before its video server's data (from the saved tree) takes the
        /// server's state and Initialized when that data comes, as a new channel does.</summary>
        [Fact]
        public void AKnownChannelTakesItsVideoServersState()
        {
            _dm.CreateRootCameraGroup();
            // Each call makes a new record with the same id and one channel slot, so the saved and
            // the incoming server differ only in state.
            Func<int, UICamera> videoServer = state => new UICamera(new RawVideoServer { id = ServerViqID.CreateFromShortCameraIdString("00408c00000a"), data = new ServerCameraData { name = "Hall" }, NumChannels = 1, state = state });
            UICamera saved = videoServer(UICamera.NOT_CONNECTED);
            UICamera channel = new UICamera(new RawChannel { id = saved.ChannelIDs[0], data = new ServerCameraData { name = "Hall-1" } });
            _dm.AddTreeNodeObjectToCollection(saved);
            _dm.AddTreeNodeObjectToCollection(channel);
            UICamera fromServer = videoServer(UICamera.CONNECTED_LOGGED_IN);
            // The channel is expected to become Ready only through the incoming server's state and
            // Initialized flag.
            fromServer.Initialized = true;
            _attach.Invoke(_dm, new object[] { fromServer, null, false, false });
            Assert.True(channel.Ready);
        }

        /// <summary>A channel read from Cameras.xml takes its video server's channel data (regions,
        /// resolution) when that data comes, and stays the object the tree knows.</summary>
        [Fact]
        public void ASavedChannelTakesItsVideoServersChannelData()
        {
            useTempStorage();
            _dm.CreateRootCameraGroup();
            // The tree file is written by hand with a video server and its channel at slot 0, so
            // the channel is known before any server data arrives.
            File.WriteAllText(Path.Combine(Config.GetInstance().GetAppStorageRootFolder(), DataManager.CAMERA_TREE_FILE),
                "<UIGroup IsRoot='true' Name='All devices'><UIUnit ID='00408c00000b' Name='Yard' Type='eVideoServer' Caps='2' NumChannels='1' />" +
                "<UIUnit ID='00408c00000b-0' Name='Yard-1' Type='eChannel' Caps='2' Channel='0' /></UIGroup>");
            Assert.True(_dm.LoadCameraTreeFromFile());
            ServerViqID channelId = ServerViqID.CreateFromShortCameraIdString("00408c00000b-0");
            UICamera saved = _dm.FindCamera(channelId);

            RawVideoServer fromServer = new RawVideoServer { id = ServerViqID.CreateFromShortCameraIdString("00408c00000b"), data = new ServerCameraData { name = "Yard" }, NumChannels = 1 };
            ServerViqID roiId = channelId.Clone();
            roiId.objectId = "5";
            ServerPoint[] points = { new ServerPoint { x = 0, y = 0 }, new ServerPoint { x = 10, y = 0 }, new ServerPoint { x = 10, y = 10 } };
            // Slot 0 of the incoming server is replaced with a channel that has one region and a
            // 640 by 480 resolution, the data the saved channel must take.
            fromServer.Channels[0] = new RawChannel { id = channelId, data = new ServerCameraData { name = "Yard-1" }, ResolutionWidth = 640, ResolutionHeight = 480,
                rois = new[] { new ServerRoi { id = roiId, cameraId = channelId, data = new ServerRoiData { name = "Door", region = new ServerPolygon { points = points } } } } };
            _attach.Invoke(_dm, new object[] { new UICamera(fromServer) { Initialized = true }, null, false, false });

            // The saved instance is expected to stay in the map and receive the data, not be
            // replaced by the incoming channel.
            Assert.Same(saved, _dm.FindCamera(channelId));
            Assert.Equal(new[] { roiId }, saved.Rois.Select(r => r.ID));
            Assert.Equal(640, saved.ResolutionWidth);
            Assert.Equal(480, saved.ResolutionHeight);
        }

        /// <summary>Locating by URL takes a star as any text, also at the start.</summary>
        [Fact]
        public void LocatingByUrlTakesAStarAsAnyText()
        {
            UILogicalGroup root = _dm.CreateRootCameraGroup();
            UICamera yard = addCamera("00408c00000c", "Yard", root);
            yard.ReplaceServerCameraConnection(new ServerCameraConnection { address = "10.0.0.192" });
            addCamera("00408c00000d", "Dock", root).ReplaceServerCameraConnection(new ServerCameraConnection { address = "10.0.1.92" });
            Assert.Equal(new TreeNodeObject[] { yard }, _dm.FindDevicesByIpAddress("*.192", true));
        }

        /// <summary>A saved tree with cameras at its root and no folders stays as it is when the
        /// server's root group comes; only a tree that holds nothing yet mirrors the server's groups.</summary>
        [Fact]
        public void ASavedRootWithCamerasIsNotLaidOutLikeTheServersGroups()
        {
            useTempStorage();
            UILogicalGroup root = _dm.CreateRootCameraGroup();
            UICamera gate = addCamera("00408c000001", "Gate", root);
            MethodInfo arrange = typeof(DataManager).GetMethod("arrangeSubgroups", BindingFlags.NonPublic | BindingFlags.Instance);
            // The server's root group comes with no subgroups; a root that already holds a camera
            // is expected to keep it.
            arrange.Invoke(_dm, new object[] { new UIDeviceGroup(null) { IsRoot = true }, new List<UICameraGroup>() });
            Assert.Equal(new[] { gate.ID }, root.CameraIds);
        }

        /// <summary>An extension process leaves the saved tree to the master.</summary>
        [Fact]
        public void OnlyTheMasterProcessWritesTheSavedTree()
        {
            useTempStorage();
            // Reset in finally because _dm is shared and later tests must save the tree.
            FieldInfo extension = typeof(DataManager).GetField("_isExtensionProcess", BindingFlags.NonPublic | BindingFlags.Instance);
            extension.SetValue(_dm, true);
            try
            {
                addCamera("00408c000001", "Gate", _dm.CreateRootCameraGroup());
                DataManager.SaveCameraTreeToFile();
            }
            finally
            {
                extension.SetValue(_dm, false);
            }
            // The folder is new, so a missing file shows nothing was written.
            Assert.False(File.Exists(Path.Combine(Config.GetInstance().GetAppStorageRootFolder(), DataManager.CAMERA_TREE_FILE)));
        }
    }
}
