using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The camera start, stop, suspend and running notices, on the server's notification types.
    /// </summary>
    public static class AsynchEvents
    {
        public const int kCAMERASTARTED = ServerNotificationType.CONNECTED;
        public const int kCAMERASTOPPED = ServerNotificationType.DISCONNECTED;
        public const int kCAMERARUNNING = ServerNotificationType.CONNECTED_LOGGED_IN;
        public const int kCAMERASUSPENDED = ServerNotificationType.CONNECTED_LOGIN_FAILED;
    }

    /// <summary>
    /// Rules, regions and lines, foundations and the placing of cameras in the tree.
    /// </summary>
    public partial class DataManager
    {
        /// <summary>The file the logical camera tree is kept in, in the storage folder.</summary>
        public const string CAMERA_TREE_FILE = "Cameras.xml";
        /// <summary>Only the master process writes CAMERA_TREE_FILE; an extension's tree may be stale.</summary>
        private readonly bool _isExtensionProcess = !MiscUtils.IsMasterProcess;

        #region Wrapper events

        private void subscribeToWrapperEvents()
        {
            _wsw.EventObjectModified += handleModifiedObject;
            _wsw.EventCameraStatusChanged += handleCameraStatusChanged;
            _wsw.EventCameraAbilitiesChanged += handleCameraAbilitiesChanged;
            _wsw.EventGetCamera += getCameraCompleted;
            _wsw.EventGetCameraFor_GetCameraGroupContent += getCameraFor_GetCameraGroupContentCompleted;
            _wsw.EventGetCameraCompleted_LoggedIn += on_EventGetCameraCompleted_LoggedIn;
            _wsw.EventAddCamera += addCameraCompleted;
            _wsw.EventUpdateCamera += updateCameraCompleted;
            _wsw.EventGetCameraRules += getCameraRulesCompleted;
            _wsw.EventGetCameraRulesFor_GetRulesForCameraGroup += getCameraRulesFor_GetRulesForCameraGroupCompleted;
            _wsw.EventGetUIObject += getUIObjectCompleted;
            _wsw.EventUpdateRule += updateRuleCompleted;
            _wsw.EventImportCameraCompleted += on_wsw_EventImportCameraCompleted;
            _wsw.EventUpdateCameraConnectionCompleted += on_wsw_EventUpdateCameraConnectionCompleted;
            _wsw.EventPtzGetPresetsCompleted += on_wsw_EventPtzGetPresetsCompleted;
            // The rule manager takes the rules first, so the other listeners find them known.
            EventGetCameraRules += _ruleManager.CameraRulesReceivedHandler;
            EventGetCameraRulesFor_GetRulesForCameraGroup += _ruleManager.CameraRulesForGroupReceivedHandler;
        }

        #endregion Wrapper events

        #region Rules

        public UIRule FindRule(ServerViqID id)
        {
            return _ruleManager.FindRule(id);
        }

        /// <summary>
        /// The known rule a notice is about.
        /// </summary>
        public UIRule FindRule(ServerNotification notif)
        {
            return notif == null ? null : FindRule(notif.objectId);
        }

        public bool IsRuleNameUnique(string name, long idOfGroupToIgnore)
        {
            return _ruleManager.IsRuleNameUnique(name, idOfGroupToIgnore);
        }

        public void RemoveRulesForCamera(UICamera camera)
        {
            _ruleManager.RemoveRulesForCamera(camera);
        }

        public List<UIRule> FindRulesForCamera(UICamera camera)
        {
            return _ruleManager.FindRulesForCamera(camera);
        }

        /// <summary>
        /// Saves a new rule of the camera on the server and keeps it; false, with err, when the
        /// server refuses it.
        /// </summary>
        public bool AddRule(ServerViqID cameraId, UIRule rule, out CyvitixError err)
        {
            err = null;
            try
            {
                ServerViqID id = _wsw.AddRule(cameraId, rule);
                if (!ServerViqID.IsValid(id))
                {
                    err = new CyvitixError("ErrServerUnknown");
                    return false;
                }
                rule.ID = id;
            }
            catch (CyvitixException e)
            {
                err = e.Error;
                return false;
            }
            _ruleManager.AddRule(rule);
            EventsHelper.Fire(_eventRuleCreated, rule);
            return true;
        }

        public bool UpdateRule(UIRule rule, out CyvitixError err)
        {
            err = null;
            try
            {
                ServerViqID id = _wsw.UpdateRule(rule);
                if (ServerViqID.IsValid(id))
                {
                    rule.ID = id;
                }
            }
            catch (CyvitixException e)
            {
                err = e.Error;
                return false;
            }
            return updateRule(rule, out err);
        }

        /// <summary>
        /// Takes a rule the server has saved into the known rules and announces the change.
        /// </summary>
        private bool updateRule(UIRule rule, out CyvitixError err)
        {
            err = null;
            _ruleManager.UpdateRuleFrom(rule);
            EventsHelper.Fire(_eventRuleModified, rule);
            return true;
        }

        public bool DeleteRule(UIRule rule, out CyvitixError err)
        {
            err = null;
            try
            {
                _wsw.DeleteRule(rule);
            }
            catch (CyvitixException e)
            {
                err = e.Error;
                return false;
            }
            EventsHelper.Fire(_eventRuleDeleted, rule);
            return true;
        }

        /// <summary>
        /// Forgets the rules that watch the SOI; the server deletes them with it.
        /// </summary>
        public void RemoveRulesForSoi(UISoi soi)
        {
            foreach (UIRule rule in _ruleManager.AllKnownRules.ToList())
            {
                if (rule != null && rule.SoiId != null && rule.SoiId.Equals(soi.ID))
                {
                    EventsHelper.Fire(_eventRuleDeleted, rule);
                }
            }
        }

        public void RefreshCameraRules(UICamera camera)
        {
            GetCameraRulesAsync(this, camera);
        }

        #endregion Rules

        #region Regions and lines

        /// <summary>
        /// Keeps the SOI, known by its ID, as one of camera's.
        /// </summary>
        public void RememberSoi(UISoi soi, UICamera camera)
        {
            _soiID2CameraMap[soi.ID] = camera;
            lock (_allTreeNodeObjects)
            {
                _allTreeNodeObjects[soi.ID] = soi;
            }
            EventsHelper.Fire(_eventSoisChanged, camera);
        }

        public void ForgetSoi(ServerViqID soiId)
        {
            UISoi soi = FindSoi(soiId);
            UICamera camera = FindCameraForSoi(soiId);
            _soiID2CameraMap.Remove(soiId);
            lock (_allTreeNodeObjects)
            {
                _allTreeNodeObjects.Remove(soiId);
            }
            if (camera != null && soi != null)
            {
                if (soi is UIRoi) camera.RemoveRoi(soi as UIRoi);
                if (soi is UILoi) camera.RemoveLoi(soi as UILoi);
                EventsHelper.Fire(_eventSoisChanged, camera);
            }
        }

        public UISoi FindSoi(ServerViqID soiId)
        {
            UISoi soi = FindTreeNodeObject(soiId) as UISoi;
            if (soi == null && soiId != null)
            {
                UICamera camera = FindCameraForSoi(soiId);
                if (camera != null)
                {
                    soi = camera.AllSois.FirstOrDefault(s => soiId.Equals(s.ID));
                }
            }
            return soi;
        }

        public UIRoi FindRoi(ServerViqID roiId)
        {
            return FindSoi(roiId) as UIRoi;
        }

        public UILoi FindLoi(ServerViqID loiId)
        {
            return FindSoi(loiId) as UILoi;
        }

        public UICamera FindCameraForSoi(UISoi soi)
        {
            return soi == null ? null : FindCameraForSoi(soi.ID);
        }

        /// <summary>
        /// The camera the SOI was remembered with, else the camera its ID names.
        /// </summary>
        public UICamera FindCameraForSoi(ServerViqID soiId)
        {
            if (soiId != null && _soiID2CameraMap.ContainsKey(soiId))
            {
                return _soiID2CameraMap[soiId];
            }
            return UICamera.FindCameraByObjectId(soiId);
        }

        /// <summary>
        /// The region a notice names, matched on its object id among the regions of the camera the
        /// notice is about.
        /// </summary>
        private UIRoi findRoiByNotification(ServerNotification notif)
        {
            UICamera camera = UICamera.FindCameraByObjectId(notif.objectId);
            return camera == null ? null : camera.Rois.FirstOrDefault(r => r.ID != null && r.ID.objectId == notif.objectId.objectId);
        }

        private UILoi findLoiByNotification(ServerNotification notif)
        {
            UICamera camera = UICamera.FindCameraByObjectId(notif.objectId);
            return camera == null ? null : camera.Lois.FirstOrDefault(l => l.ID != null && l.ID.objectId == notif.objectId.objectId);
        }

        #endregion Regions and lines

        #region Foundations

        public bool IsIdOfFoundation(ServerViqID id)
        {
            lock (_idsOfFoundations)
            {
                return id != null && _idsOfFoundations.Contains(id);
            }
        }

        public void SetFoundationDiskState(ServerViqID foundationId, int hardDriveState)
        {
            lock (_foundationDiskState)
            {
                _foundationDiskState[foundationId] = hardDriveState;
            }
        }

        /// <summary>
        /// The failed drive (1-based), or HARD_DISK_BOTH_IN_TROUBLE; 0 when all are well.
        /// </summary>
        public void SetFoundationDiskInTrouble(ServerViqID foundationId, int failedSlotNumber)
        {
            lock (_foundationDiskInTrouble)
            {
                _foundationDiskInTrouble[foundationId] = failedSlotNumber;
            }
        }

        /// <summary>
        /// Gives each foundation the state of its best blade: logged in when any blade is.
        /// </summary>
        public void ScanFoundations()
        {
            List<ServerViqID> ids;
            lock (_idsOfFoundations)
            {
                ids = _idsOfFoundations.ToList();
            }
            foreach (ServerViqID id in ids)
            {
                UICamera foundation = FindCamera(id);
                if (foundation == null)
                {
                    continue;
                }
                List<UICamera> blades = foundation.Blades;
                if (blades.Count == 0)
                {
                    continue;
                }
                UICamera best = blades.FirstOrDefault(b => b.IsLoggedIn) ?? blades[0];
                if (foundation.State != best.State)
                {
                    foundation.State = best.State;
                    EventsHelper.Fire(_eventCameraModified, foundation);
                }
            }
        }

        private void reportMacAddressConflict(string macAddress, string knownType, string knownIpAddress,
            string newType, string newIpAddress)
        {
            _log.WriteError("MAC address {0} is used by a {1} at {2} and a {3} at {4}", macAddress, knownType, knownIpAddress, newType, newIpAddress);
            CyvitixMessageBox.ShowModelessText(UIText.Format("ErrMacAddressConflict", macAddress, knownType, knownIpAddress, newType, newIpAddress));
        }

        #endregion Foundations

        #region Tree

        public TreeNode FindCameraTreeNode(TreeNodeObject obj)
        {
            return obj == null ? null : _cameraGrove.FindNode(obj.ID);
        }

        /// <summary>
        /// The group whose node holds id's node, else the group that lists id.
        /// </summary>
        public UICameraGroup FindParentGroup(ServerViqID id)
        {
            TreeNode parent = UICameraTree.Me.FindParentNode(id);
            if (parent != null && parent.Tag is UICameraGroup)
            {
                return parent.Tag as UICameraGroup;
            }
            lock (_allTreeNodeObjects)
            {
                return _allTreeNodeObjects.Values.OfType<UICameraGroup>().FirstOrDefault(g => g.CameraIds.Contains(id) || g.SubgroupIds.Contains(id));
            }
        }

        /// <summary>
        /// A channel's video server or a blade's foundation, unless groupsOnly; else the group.
        /// </summary>
        public TreeNodeObject FindParentObject(ServerViqID id, bool groupsOnly)
        {
            UICamera camera = FindCamera(id);
            if (!groupsOnly && camera != null && (camera.IsChannel || camera.IsSubFoundation))
            {
                TreeNodeObject parent = FindTreeNodeObject(camera.ParentID);
                if (parent != null)
                {
                    return parent;
                }
            }
            return FindParentGroup(id);
        }

        /// <summary>
        /// A logical tree that holds nothing yet is laid out like the server's groups.
        /// </summary>
        private void arrangeSubgroups(UICameraGroup parentGroup, List<UICameraGroup> subgroups)
        {
            UIDeviceGroup deviceGroup = parentGroup as UIDeviceGroup;
            if (_rootGroup != null && deviceGroup != null && deviceGroup.IsRoot && _rootGroup.SubgroupIds.Count == 0 && _rootGroup.CameraIds.Count == 0)
            {
                MiscUtils.DoInGuiThread(() => _rootGroup.InitializeFrom(deviceGroup, subgroups));
            }
        }

        /// <summary>
        /// Makes camera the one known under its ID and shows it in the tree, in the logical group
        /// that lists it or else under the root; a camera already known takes the new data
        /// instead, and moves to parentGroup when moveToParent is set. Returns the known camera.
        /// </summary>
        private UICamera attachCameraToTree(UICamera camera, UICameraGroup parentGroup = null, bool moveToParent = false, bool notify = true)
        {
            UICamera known = FindCamera(camera.ID);
            if (known != null)
            {
                int state = known.State;
                if (!ReferenceEquals(known, camera))
                {
                    known.UpdateFrom(camera);
                }
                if (moveToParent && parentGroup != null)
                {
                    _cameraGrove.Move(known, parentGroup);
                }
                handleAttachingKnownVideoServer(known);
                // Channels known before the server's data (saved tree) take its state, as new ones do.
                foreach (UICamera channel in known.SubCameras.Where(c => c.IsChannel && !c.Initialized))
                {
                    channel.State = known.State;
                    channel.Initialized = known.Initialized;
                }
                if (notify)
                {
                    EventsHelper.Fire(_eventCameraModified, known);
                    // A camera known before the server's data (from the saved tree) takes its
                    // state as a change, as a new one does.
                    if (known.State != state)
                        EventsHelper.Fire(_eventCameraStateChanged, known);
                }
                return known;
            }

            lock (_allTreeNodeObjects)
            {
                _allTreeNodeObjects[camera.ID] = camera;
            }
            EnsureUniqueCameraName(camera);

            MiscUtils.DoInGuiThread(() =>
            {
                if (FindParentGroup(camera.ID) == null)
                {
                    UICameraGroup group = (parentGroup as UILogicalGroup) ?? (UICameraGroup)_rootGroup;
                    if (group != null)
                    {
                        group.CameraIds.Add(camera.ID);
                    }
                }
                _cameraGrove.AddNode(camera);
            });
            handleAttachingKnownVideoServer(camera);
            if (notify)
            {
                EventsHelper.Fire(_eventCameraCreated, camera);
                // The state it came with is handled as a change would be: a Connected camera is
                // logged in by the security manager.
                EventsHelper.Fire(_eventCameraStateChanged, camera);
            }
            return camera;
        }

        /// <summary>
        /// Writes the logical camera tree to CAMERA_TREE_FILE in the storage folder.
        /// </summary>
        public static void SaveCameraTreeToFile()
        {
            DataManager dm = GetInstance();
            if (dm._rootGroup == null || dm._isExtensionProcess)
            {
                return;
            }
            try
            {
                string folder = Config.GetInstance().GetAppStorageRootFolder();
                Directory.CreateDirectory(folder);
                UIGroup tree = new UIGroup(dm._rootGroup);
                XmlSerializer serializer = new XmlSerializer(typeof(UIGroup));
                using (StreamWriter writer = new StreamWriter(Path.Combine(folder, CAMERA_TREE_FILE)))
                {
                    serializer.Serialize(writer, tree);
                }
            }
            catch (Exception ex)
            {
                dm._log.WriteError("SaveCameraTreeToFile: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Lays out the root group's cameras and logical subgroups as CAMERA_TREE_FILE keeps them;
        /// its cameras are known and shown until the server's data updates them. False when there
        /// is no file to read.
        /// </summary>
        public bool LoadCameraTreeFromFile()
        {
            string path = Path.Combine(Config.GetInstance().GetAppStorageRootFolder(), CAMERA_TREE_FILE);
            if (_rootGroup == null || !File.Exists(path))
            {
                return false;
            }
            UIGroup tree;
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    tree = (UIGroup)new XmlSerializer(typeof(UIGroup)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                _log.WriteError("LoadCameraTreeFromFile: {0}", ex.Message);
                return false;
            }
            tree.Heal();
            UICameraTree.IsTryingToTrustCamerasFile = true;
            try
            {
                addSavedGroup(tree, _rootGroup);
            }
            finally
            {
                UICameraTree.IsTryingToTrustCamerasFile = false;
            }
            RememberCamerasFromTree();
            return true;
        }

        /// <summary>
        /// Shows the saved folder's cameras in group (a camera no folder lists goes to the root) and
        /// its subfolders as logical groups under it.
        /// </summary>
        private void addSavedGroup(UIGroup saved, UILogicalGroup group)
        {
            foreach (UIUnit unit in saved.Kids)
            {
                UICamera camera = unit.CreateCamera();
                AddTreeNodeObjectToCollection(camera);
                EnsureUniqueCameraName(camera);
                _cameraGrove.AddNode(camera);
            }
            foreach (UIGroup sub in saved.Subs)
            {
                UILogicalGroup subgroup = new UILogicalGroup(sub);
                AddCameraGroup(subgroup, group.ID);
                addSavedGroup(sub, subgroup);
            }
        }

        #endregion Tree
    }
}
