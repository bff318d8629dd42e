/*
 * Keeps the client's camera tree in step with the server for the partial DataManager singleton. It
 * covers cameras, device groups and logical groups, and adds lookup and search helpers. Objects
 * are tracked in the shared _allTreeNodeObjects dictionary, keyed by ServerViqID and guarded by
 * locking the dictionary itself. The visible tree is changed through _cameraGrove, and server
 * calls go through _wsw. Device-group and camera changes usually go to the server first and touch
 * the local tree only if that call did not throw. Logical groups exist only locally. Find methods
 * read the dictionary or the displayed nodes and never call the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;

using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Web.Services.Protocols;
using System.Web.Services;


namespace TelviTec.FusionView.UILogic
{
    //--------------------------------------------------
    public partial class DataManager
    {

        /// <summary>
        /// Lazily creates the single instance with double-checked locking on the DataManager type
        /// object. The first creation also binds _cameraGrove to the UIGrove singleton, so every
        /// caller that gets the instance back also sees a grove.
        /// </summary>
        public static DataManager GetInstance()
        {
            if (_dm == null)
            {
                lock (typeof(DataManager))
                {
                    if (_dm == null)
                    {
                        _dm = new DataManager();
                        _dm._cameraGrove = UIGrove.GetInstance();
                    }
                }
            }

            return _dm;
        }


        /// <summary>
        /// Collects every camera in AllCameras whose RawName equals rawName exactly, which is
        /// case-sensitive. ourCamera, matched by ID and not by reference, is left out; when
        /// ourCamera is null, all matches are returned. An empty list means the name is free.
        /// </summary>
        public List<UICamera> FindCamerasWithTheSameRawName(string rawName, UICamera ourCamera)
        {
            List<UICamera> cameras = new List<UICamera>();

            foreach (UICamera cam in AllCameras)
            {
                if (cam.RawName == rawName)
                {
                    if (ourCamera == null)
                    {
                        cameras.Add(cam);
                    }
                    else
                    {
                        if (cam.ID != ourCamera.ID)
                        {
                            cameras.Add(cam);
                        }
                    }
                }
            }
            return cameras;
        }

        // Check that the camera name (for tree purposes) is unique.
        // If it is not, tack on a sequence number like camera01 -> camera01_2 -> camera01_3
        public void EnsureUniqueCameraName(UICamera ourCamera, string baseName = null)
        {
            Logger.Assert(ourCamera != null);

            if (baseName == null)
            {
                baseName = ourCamera.RawName;
            }

            // Surrounding whitespace is trimmed before the search, so " cam01 " collides with a
            // camera named "cam01". Untrimmed stored names would not match, because the comparison
            // is exact.
            string cleanedBaseName = baseName.Trim();
            List<UICamera> cameras = FindCamerasWithTheSameRawName(cleanedBaseName, ourCamera);

            // When any other camera shares the name, each of those cameras is renamed as well as
            // ourCamera, not only ourCamera.
            if (cameras.Count > 0)
            {
                foreach (UICamera cam in cameras)
                {
                    makeUniqueCameraName(cam);
                }

                makeUniqueCameraName(ourCamera);
            }
        }

        // check that there are no two groups at same level  in tree with the same name i.e. we don't want two "Workspace" at the same level
        public bool IsGroupNameUnique(string name, UICameraGroup ignoreGroup, System.Type groupType)
        {
            foreach (UICameraGroup g in AllGroups)
            {
                if (g.GetType() == groupType && g.Name == name)
                {
                    if (ignoreGroup == null)
                    {
                        return false;
                    }
                    else
                    {
                        if (g.ID != ignoreGroup.ID)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns baseName with its leading and trailing whitespace removed.
        /// </summary>
        public string CreateUniqueGroupName(string baseName, UICameraGroup groupToIgnore, System.Type groupType)
        {
            string cleanedBaseName = baseName.Trim();
            return cleanedBaseName;
        }

        /// <summary>
        /// Returns null for a null camera, after Logger.Fail, or when the server call throws. In
        /// that case EventGetCameraRules is not fired. The event fires only after a successful
        /// fetch, and its error argument is then null.
        /// </summary>
        public List<UIRule> GetCameraRules(UICamera camera)
        {
            CyvitixError err = null;
            List<UIRule> rules = null;

            if (camera == null)
            {
                Logger.Fail("GetCameraRules: camera is null");
                return null;
            }

            try
            {

                rules = _wsw.GetCameraRules(camera.ID);

            }
            catch (CyvitixException e)
            {
                err = e.Error;
                return null;
            }

            EventsHelper.Fire(EventGetCameraRules, rules, camera, null, err);

            return rules;
        } /* GetCameraRules */

        /// <summary>
        /// Pass-through to the grove; the rule for whether drops are allowed is applied there.
        /// </summary>
        public void AllowDropInCameraTree(bool allow)
        {
            _cameraGrove.AllowDropInCameraTree(allow);
        }

        /// <summary>
        /// Forwards connection settings to the web-service wrapper. Call this before any method
        /// here that reaches _wsw.
        /// </summary>
        public void SetupWebServiceProxy(string url, string userName, string password, int timeout)
        {
            _wsw.SetupWebServiceProxy( url,  userName,  password,  timeout);
        }

        /// <summary>
        /// Forwards search limits unchanged to the web-service wrapper.
        /// </summary>
        public void SetupSearchConstraints(int maxBatchsize, int maxTotalSize, int maxtimeMin)
        {
            _wsw.SetupSearchConstraints(maxBatchsize, maxTotalSize, maxtimeMin);
        }

        /// <summary>
        /// Caches the server's root device group after the first successful fetch. Later calls
        /// return the same instance without contacting the server.
        /// </summary>
        public UICameraGroup GetRootDeviceGroup()
        {
            MiscUtils.CheckGUI();

            if (_deviceRootGroup == null)
            {
                try
                {
                    var newGroup = _wsw.GetRootCameraGroup();

                    if (_deviceRootGroup == null)
                    {
                        _deviceRootGroup = newGroup;
                    }
                    else
                    {
                        _deviceRootGroup.UpdateFrom(newGroup);
                    }
                   
                    // The server-supplied name is always replaced by the localized "TreeRootName"
                    // text, so the tree shows the same label whatever the server calls its root.
                    _deviceRootGroup.Name = UIText.Get("TreeRootName");
                }
                catch (CyvitixException e)
                {
                    CyvitixError err = e.Error;
                    // A failed fetch leaves the cache null, so the next call tries the server
                    // again.
                    return null;
                }
            }
            return _deviceRootGroup;
        }

        /// <summary>
        /// Empties the ID-to-object registry only; tree nodes already in the grove are not removed
        /// here.
        /// </summary>
        public void WipeOutTreeNodeObjectCollection()
        {
            _allTreeNodeObjects.Clear();
        }

        public UILogicalGroup CreateRootCameraGroup(string name = "")
        {
            // The registry is cleared before the new root is built, so objects from a previous
            // tree cannot be found by ID afterwards.
            WipeOutTreeNodeObjectCollection();
            _rootGroup = UICameraTree.Me.CreateInitialRootNode();
            return _rootGroup;
        }

        /// <summary>
        /// Only replaces the field; unlike the root path in AddCameraGroup, it neither registers
        /// the group in _allTreeNodeObjects nor removes the old root's entry.
        /// </summary>
        public void SetRootCameraGroup(UILogicalGroup root)
        {
            _rootGroup = root;
        }

        public UILogicalGroup GetRootCameraGroup()
        {
            return _rootGroup;
        }

        /// <summary>
        /// Obtains the grove again if the field is null, then asks it to build its tree.
        /// </summary>
        public void InitCameraTree()
        {
            if (_cameraGrove == null)
            {
                _cameraGrove = UIGrove.GetInstance();
            }
            _cameraGrove.InitTree();
        }

        public void RememberCamerasFromTree()
        {
            // Rebuilt from scratch on every call: only the UICamera entries currently registered
            // are kept, keyed by camera ID, and groups are skipped.
            CamerasFromCamerasXml = new Dictionary<ServerViqID, UICamera>();
            UICamera cam;
            foreach (TreeNodeObject tagObj in _allTreeNodeObjects.Values)
            {
                cam = tagObj as UICamera;
                if (cam != null)
                {
                    CamerasFromCamerasXml[cam.ID] = cam;
                }
            }
        }

        /// <summary>
        /// Forwards the server notification to handleModifiedCamera, which decides how the camera
        /// is updated.
        /// </summary>
        public void CameraModified(ServerNotification notif)
        {
            handleModifiedCamera(notif);
        }

        /// <summary>
        /// Lists the subgroups of parentGroup. For device groups with any unloaded child it fetches
        /// the direct children from the server. Otherwise it walks the already-loaded groups
        /// recursively, so that path also returns deeper descendants. Returns an empty list when
        /// SubgroupIds is null and null, with err set, on a server failure.
        /// </summary>
        public List<UICameraGroup> GetAllSubgroups(UICameraGroup parentGroup, out CyvitixError err)
        {
            MiscUtils.CheckGUI();

            Logger.Assert(parentGroup != null);
           
            err = null;

            List<UICameraGroup> subGroups = new List<UICameraGroup>();

            if (parentGroup.SubgroupIds != null)
            {

                // Find ids that not loaded, what helps us to determine if we need to read new subgroups or ones 
                // are already loaded. We read it by that time.

                bool needToRead = false;
                // A single unknown child ID is enough to force a server read of all the children.
                foreach (ServerViqID id in parentGroup.SubgroupIds)
                {
                    if (FindCameraGroup(id) == null)
                    {
                        needToRead = true;
                        break;
                    }
                }

                // Logical groups never trigger a server read; they exist only locally and always
                // take the tree branch below.
                if (needToRead && parentGroup is UIDeviceGroup)
                {
                    // read all device subgroups

                    List<UIDeviceGroup> subgroups;
                    List<UICameraGroup> tempGroups = new List<UICameraGroup>();

                    try
                    {
                        subgroups = _wsw.GetAllCameraSubgroups(parentGroup as UIDeviceGroup);
                    }
                    catch (CyvitixException e)
                    {
                        err = e.Error;
                        return null;
                    }

                    // The lists are filled inside the GUI-thread delegate. arrangeSubgroups below
                    // therefore relies on DoInGuiThread having run the delegate before it returns.
                    MiscUtils.DoInGuiThread(() =>
                    {
                        foreach (UICameraGroup subgroup in subgroups)
                        {
                            // Only groups not yet registered, and only UILogicalGroup ones, get a
                            // new grove node. Already-known groups are still returned and
                            // rearranged.
                            if (FindCameraGroup(subgroup.ID) == null)
                            {
                                if (subgroup is UILogicalGroup)
                                {
                                    _cameraGrove.AddNode(subgroup);
                                }
                            }
                            tempGroups.Add(subgroup);
                            subGroups.Add(subgroup);

                            if (subgroup is UILogicalGroup)
                            {
                                // This lock is the one every other accessor takes, so the
                                // GUI-thread write cannot interleave with a lookup on another
                                // thread.
                                lock (_allTreeNodeObjects)
                                {
                                    _allTreeNodeObjects[subgroup.ID] = subgroup;
                                }
                            }
                        }
                    });

                    _log.WriteSystem("Calling arrangeSubgroups");
                    arrangeSubgroups(parentGroup, tempGroups);
                    _log.WriteSystem("arrangeSubgroups completed");

                }
                else
                {
                    // get from tree;
                    foreach (ServerViqID id in parentGroup.SubgroupIds)
                    {
                        UICameraGroup group = FindCameraGroup(id);
                        if (group != null)
                        {
                            subGroups.Add(group);

                            // go recursive to find group inside group
                            List<UICameraGroup> newGroups = GetAllSubgroups(group, out err);
                            if (newGroups != null)
                            {
                                subGroups.AddRange(newGroups);
                            }
                        }
                    }
                }
            }

            return subGroups;
        }

        // Gets the camera from the webservice, if needed
        // Caller must use the return value since it might have received a new value
        public UICamera GetCamera(ServerViqID id, bool forceRead = false)
        {
            // A cached camera is used unless forceRead is set. The server is also consulted when
            // the cached camera reports Initialized as false.
            UICamera cam = null;

            if (!forceRead)
            {
                cam = FindCamera(id);
            }

            if ((cam == null) || (!cam.Initialized))
            {
                // read it from the server now
                try
                {
                    _log.WriteSysDebug("Calling wsw.getCamera ({0}), isExported: {1} ", id, UITreeExport.IsCameraBeingImported(id));

                    cam = _wsw.GetCamera(id);
                }
                catch (CyvitixException e)
                {
                    // Server failures are only logged; cam stays null and the method returns null
                    // below rather than throwing.
                    _log.WriteError("GetCamera failed: {0} Exception: {1}", id.ToStringShort(), e.Message);
                }

                if (cam == null)
                {
                    return null;
                }
                // If we are doing the CamerasNoPW.xml, it doesn't get to the tree now
                // Other processes at work (migrate camera info) must take care of everything
                if (!UITreeExport.IsCameraBeingImported(cam.ID))
                {
                    // attachCameraToTree's result replaces cam, which is why callers must keep the
                    // returned reference rather than one they held before.
                    cam = attachCameraToTree(cam);
                }
            }
            return cam;
        }

        /// <summary>
        /// Resolves a camera through the rule's SOI: rule, then SoiId, then the SOI's CameraID.
        /// Returns null when the rule has no SoiId or the SOI or camera is not registered locally.
        /// </summary>
        public UICamera FindCameraForRule(UIRule rule)
        {
            if (rule.SoiId != null)
            {
                UISoi soi = FindSoi(rule.SoiId);
                if (soi != null)
                {
                    return FindCamera(soi.CameraID);
                }
            }
            return null;
        }

        // Returns true if the operation was successful
        public bool MoveCamera(UICamera camera, UICameraGroup toGroup, out CyvitixError err)
        {
            // The move is sent to the server only for device groups; for logical groups only the
            // local tree changes. Returns false only when the server call throws.
            err = null;
            
            UICamera cameraToMove = camera;

            if (toGroup is UIDeviceGroup)
            {
                // Intercept moving channels - convert to moving the video server

                if (camera.IsChannel)
                {
                    // A channel cannot be moved on its own into a device group. Its parent video
                    // server is looked up and moved instead, carrying the channel with it. If no
                    // parent is found, the channel itself is sent.
                    UICamera parentVS = FindParentObject(camera.ID, false) as UICamera;
                    if (parentVS != null)
                    {
                        _log.WriteDebugTree("Instead of moving channel {0} will move its parent video server  {1}", camera.ID.ToStringShort(), parentVS.ID.ToStringShort());
                        cameraToMove = parentVS;
                    }
                }
                try
                {
                    _wsw.MoveCamera(cameraToMove, toGroup as UIDeviceGroup);
                }
                catch (CyvitixException e)
                {
                    // The error text names the camera the user asked to move, even when its parent
                    // video server was the one actually sent to the server.
                    err = new CyvitixError("ErrMoveCamera", camera.Name, toGroup.Name);
                    err.SetInnerError(e.Error);

                    CyvitixMessageBox.Show(err, false);

                    // On server failure the error is shown to the user and the local tree is left
                    // unchanged.
                    return false;
                }
            }

            _log.WriteSystem("Moving camera {0} to group {1} in UICameraTree", cameraToMove.ID.ToStringShort(), toGroup.Name);
            if (toGroup != null)
            {
                // The grove moves cameraToMove, so after a redirected channel move the tree shows
                // the whole video server under toGroup.
                _cameraGrove.Move(cameraToMove, toGroup);
            }
            return true;
        }

        // Returns true if the operation was successful
        public bool MoveCamera(UICamera camera, UICameraGroup toGroup)
        {
            CyvitixError err;
            return MoveCamera(camera, toGroup, out err);
        }

        // Returns true if the operation was successful
        public bool MoveCameraGroup(UICameraGroup subGroup, UICameraGroup toGroup, out CyvitixError err)
        {
            // Both groups must have exactly the same runtime type; moving a logical group under a
            // device group, or the reverse, is refused with false.
            err = null;

            if (subGroup.GetType() != toGroup.GetType())
            {
                Logger.Fail("MoveCameraGroup: different group types");
                return false;
            }

            // Device groups are moved on the server first. A server failure shows the error and
            // returns false before the local tree changes.
            if (subGroup is UIDeviceGroup)
            {
                try
                {
                    _wsw.MoveCameraGroup(subGroup as UIDeviceGroup, toGroup as UIDeviceGroup);
                }
                catch (CyvitixException e)
                {
                    err = new CyvitixError("ErrMoveCameraGroup", subGroup.Name, toGroup.Name);
                    err.SetInnerError(e.Error);
                    CyvitixMessageBox.Show(err, false);
                    return false;
                }

            }
            // Logical groups reach this line directly, since they have no server counterpart.
            _cameraGrove.Move(subGroup, toGroup);
            return true;
        }

        // Returns true if the operation was successful
        public bool MoveCameraGroup(UICameraGroup subGroup, UICameraGroup toGroup)
        {
            CyvitixError err;
            return MoveCameraGroup(subGroup, toGroup, out err);
        }

        // Returns ServerViqID, which could be a server generated ID of new cameragroup if new cameragroup was added on server
        // This is especially important while importing camera tree

        public ServerViqID AddCameraGroup(UICameraGroup group, ServerViqID parentId)
        {
            // Registers a logical group locally and hangs it under its parent. Returns the group's
            // own ID unchanged, or null for a device group. A null or invalid ID returns without
            // registering anything.
            ServerViqID newId = null;

            if (group == null)
            {
                _log.WriteError("AddCameraGroup: group is null");
                // The exception is thrown inside the GUI-thread delegate, after the error dialog,
                // so it surfaces on whichever thread runs that delegate.
                MiscUtils.DoInGuiThread(() =>
                {
                    CyvitixMessageBox.ShowErrorText("Internal Error: AddCameraGroup: group is null");
                    throw new Exception("Internal Error: AddCameraGroup: group is null");
                });
            }
            // do nothing for device groups - they are not viq objects
            if (group is UIDeviceGroup)
            {
                return null;
            }

            newId = group.ID;

            // Re-adding a root while the tree is being loaded from the cameras file is treated as
            // an internal error, reported the same way as a null group.
            if (group.IsRoot && UICameraTree.IsTryingToTrustCamerasFile)
            {
                _log.WriteError("AddCameraGroup: attempt to add root node again");
                MiscUtils.DoInGuiThread(() =>
                {
                    CyvitixMessageBox.ShowErrorText("Internal Error: AddCameraGroup: attempt to add root node again");
                    throw new Exception("Internal Error: AddCameraGroup: attempt to add root node again");
                });
            }

            if (newId != null && newId.IsValid())
            {
                // FindCameraGroup below takes this same lock again; Monitor locks are reentrant,
                // so the nested lock on the same thread does not deadlock.
                lock (_allTreeNodeObjects)
                {
                    UICameraGroup cameraInTree = FindCameraGroup(newId);
                    if (cameraInTree != null)
                    {
                        // A second add of the same instance is a no-op. A different instance under
                        // an already-used ID is reported but not stored, so the first object wins.
                        if (_allTreeNodeObjects[newId] != group)
                        {
                            Logger.Fail("AddCameraGroup: id already exists, but group differs");
                        }
                    }
                    else
                    {
                        if (group.IsRoot)
                        {
                            // Only one root is kept: the previous root's dictionary entry is
                            // removed before the new root takes its place.
                            if (_rootGroup != null)
                            {
                                // remove the old _rootGroup from the dictionary
                                _allTreeNodeObjects.Remove(_rootGroup.ID);
                            }

                            _rootGroup = group as UILogicalGroup;
                        }
                        _allTreeNodeObjects[newId] = group;

                        if (!group.IsRoot)
                        {
                            // find parent group
                            UICameraGroup parentGroup = FindCameraGroup(parentId);
                            if (parentGroup != null)
                            {
                                parentGroup.Add(group);
                            }
                            else
                            {
                                // this case should only happen at the certain scenario - 
                                // when adding new group and the parent one is missing on display.
                                // than just add it at the top.
                                (_cameraGrove.Root.Tag as UICameraGroup).Add(group);
                            }

                            // Root groups are registered but get no grove node here.
                            _cameraGrove.AddNode(group);
                        }
                    }
                }
            }
            return newId;
        }

        /// <summary>
        /// Adds or overwrites by ID without any checks; a second object with the same ID replaces
        /// the first silently.
        /// </summary>
        public void AddTreeNodeObjectToCollection(TreeNodeObject obj)
        {
            lock (_allTreeNodeObjects)
            {
                _allTreeNodeObjects[obj.ID] = obj;
            }
        }
        
        /// <summary>
        /// Device groups are updated on the server first; a failure returns false with err set. A
        /// group that is not yet registered afterwards gets a grove node, so this also works as an
        /// add for unknown groups.
        /// </summary>
        public bool UpdateCameraGroup(UICameraGroup group, out CyvitixError err)
        {
            err = null;

            if (group is UIDeviceGroup)
            {
                try
                {
                    _wsw.UpdateCameraGroup(group as UIDeviceGroup);
                }
                catch (CyvitixException e)
                {
                    err = e.Error;
                    return false;
                }
            }
            UICameraGroup cameraInTree = FindCameraGroup(group.ID);
            if (cameraInTree == null)
            {
                _cameraGrove.AddNode(group);
            }

            return true;
        }

        //-------------------------------------------------------------------------------------------------
        public bool DeleteCamera(UICamera camera, out CyvitixError err)
        {
            err = null;
            // Null cameras or invalid IDs are skipped entirely, yet the method still reports true.
            if (camera != null && camera.ID != null && camera.ID.IsValid())
            {

                try
                {
                    // abortGoodMorning runs first, inside the same try as the server delete, so an
                    // exception from either lands in the same handler.
                    abortGoodMorning(camera.ID);

                    _wsw.DeleteCamera(camera);
                }
                catch (CyvitixException e)
                {
                    err = new CyvitixError("ErrDeleteCamera", camera.Name);
                    err.SetInnerError(e.Error);
                    // The server error is logged, not shown, and the local removal below still
                    // runs. The camera therefore leaves the tree even if the server kept it, and
                    // the method returns true in every case.
                    err.LogError();
                }
                RemoveCamera(camera.ID);
            }
            return true;
        }

        /// <summary>
        /// Deletes on the server by ID, redirecting channels to their parent video server. Every
        /// exception is caught and logged, so callers never see a failure.
        /// </summary>
        public void DeleteCameraByID(TelviTec.WebServiceProxy.ServerViqID cameraId)
        {
            try
            {
                abortGoodMorning(cameraId);

                UICamera cameraToDelete = FindCamera(cameraId);
                if (cameraToDelete != null)
                {
                    // For a channel, its parent video server is deleted on the server instead.
                    // If the video server is not found, nothing is deleted.
                    if (!cameraToDelete.IsChannel)
                    {
                        _wsw.DeleteCamera(cameraToDelete);
                    }
                    else
                    {
                        // Get the parent video server

                        UICamera parentVS = FindCamera(cameraToDelete.ParentID);
                        if (parentVS != null)
                        {
                            _log.WriteDebugCamera("||| DeleteCameraByID: deleting video server {0} instead of channel {1}", parentVS.ID.ToStringShort(), cameraToDelete.ID.ToStringShort());
                            _wsw.DeleteCamera(parentVS);
                        }
                        else
                        {
                            _log.WriteDebugCamera("||| DeleteCameraByID: video server for channel {0} not found", cameraToDelete.ID.ToStringShort());
                        }
                    }
                }
                else
                {
                    _log.WriteDebugCamera("Trying to delete non-existent camera {0}", cameraId.ToStringShort());
                    // The server delete is tried even for an ID unknown locally, and the ID is
                    // then cleared from the tree. If the server call throws, RemoveCamera is
                    // skipped.
                    _wsw.DeleteCamera(cameraId);
                    RemoveCamera(cameraId);
                }
            }
            catch (Exception e)
            {
                _log.WriteError("Failed to delete camera {0}  Exception: {1}", cameraId.ToStringShort(), e.Message);
            }
        }

        /// <summary>
        /// Removes a camera from the client only, with no server call. Its SOIs are forgotten and
        /// the camera-deleted event fires. Its node and channel nodes are removed, and then the
        /// viq-id-removed event fires. The dictionary entry is dropped and the tree saved. An
        /// invalid ID does nothing.
        /// </summary>
        public void RemoveCamera(ServerViqID cameraId)
        {
            MiscUtils.CheckGUI();

            if (!ServerViqID.IsValid(cameraId))
            {
                return;
            }

            UICamera camera = FindCamera(cameraId);

            if (camera != null)
            {
                // Remove the sois first
                List<UISoi> sois = camera.AllSois;
                // Iterating from the end keeps the remaining indices valid if ForgetSoi shrinks
                // this same list while the loop runs.
                for (int i = sois.Count - 1; i >= 0; i--)
                {
                    UISoi soi = sois[i];
                    ForgetSoi(soi.ID);
                }

                // Both events fire while the camera is still in _allTreeNodeObjects, so handlers
                // can still look it up by ID.
                EventsHelper.Fire<UICamera>(_eventCameraDeleted, camera);

                RemoveCameraNode(camera);
            }
            else
            {
                // An unregistered ID may still have a node, so deletion by ID is attempted anyway.
                RemoveCameraNode(cameraId, false);
            }


            // Anybody who wants to record in this will have to take
            // care of their own stuff
            EventsHelper.Fire(_eventViqIdRemoved, cameraId);

            lock (_allTreeNodeObjects)
            {
                _allTreeNodeObjects.Remove(cameraId);
            }

            // Persists the tree after every single removal, so deleting many cameras writes the
            // file once per camera.
            SaveCameraTreeToFile();

            return;
        }

        /// <summary>
        /// By default the node is removed entirely; butLeaveInGroup is passed straight to the
        /// grove.
        /// </summary>
        public void RemoveCameraNode(ServerViqID cameraID, bool butLeaveInGroup = false)
        {
            _cameraGrove.DeleteNode(cameraID, false, butLeaveInGroup);
        }

        /// <summary>
        /// A video server's channel nodes are removed along with its own node, so no orphaned
        /// channel entries stay visible.
        /// </summary>
        public void RemoveCameraNode(UICamera camera)
        {
            _cameraGrove.DeleteNode(camera.ID, false, false);
            
            foreach (TelviTec.WebServiceProxy.ServerViqID id in camera.ChannelIDs)
            {
                _cameraGrove.DeleteNode(id, false, false);
            }
        }

        public void RenameCamera(UICamera camera, string newName)
        {
            string oldName = camera.Name;

            _log.WriteSysDebug("--> RenameCamera from {0} to {1}", oldName, newName);

            // The camera is marked inaccessible before any work; only the early-return path below
            // sets it back to true.
            camera.Accessible = false;
            // Nothing is sent when the camera is not logged in or the name is unchanged, so an
            // equal name costs no server call.
            if (!camera.IsLoggedIn || oldName == newName)
            {
                camera.Accessible = true;
                return;
            }

            if (camera.IsChannel)
            {
                _log.WriteVerbose(String.Format("Renaming channel {0} from {1} to {2}", camera.ID.ToStringShort(), camera.Name, newName));
                _wsw.RenameChannel(camera, newName);
            }
            else if (camera.IsVideoServer)
            {
                _log.WriteVerbose(String.Format("Renaming Video Server {0} from {1} to {2}", camera.ID.ToStringShort(), camera.Name, newName));
                _wsw.RenameVideoServer(camera, newName);
            }
            else
            {
                _log.WriteVerbose(String.Format("Renaming camera {0} from {1} to {2}", camera.ID, camera.Name, newName));
                // For ordinary cameras the name is changed locally first and the whole camera is
                // then sent by UpdateCamera. Channels and video servers use dedicated server calls
                // and do not set RawName here.
                camera.RawName = newName;
                _wsw.UpdateCamera(camera);
            }
        }

        //-----------------------
        public bool DeleteCameraGroup(UICameraGroup group, out CyvitixError err)
        {
            err = null;
            if (group != null && group.ID != null && group.ID.IsValid())
            {
                if (group is UIDeviceGroup)
                {
                    try
                    {
                        _wsw.DeleteCameraGroup(group as UIDeviceGroup);
                    }
                    catch (CyvitixException e)
                    {
                        err = e.Error;
                        return false;
                    }
                }
                else
                {
                    // hand this group's cameras and subgroups over to its parent
                    UICameraGroup parent = FindParentGroup(group.ID);
                    if (parent != null)
                    {
                        parent.CameraIds.AddRange(group.CameraIds);
                        parent.SubgroupIds.AddRange(group.SubgroupIds);
                    }
                }
                // Local removal runs only after the server delete succeeded, or for logical
                // groups.
                RemoveCameraGroup(group);
            }
            return true;
        }

        /// <summary>
        /// Removes a group from the client only, with no server call. The viq-id-removed event
        /// fires first, then the tree node is looked up before the dictionary entry is removed, and
        /// the group-deleted event fires before the node is deleted.
        /// </summary>
        public void RemoveCameraGroup(UICameraGroup group)
        {
            MiscUtils.CheckGUI();

            if (group != null && group.ID != null && group.ID.IsValid())
            {
                EventsHelper.Fire<ServerViqID>(_eventViqIdRemoved, group.ID);

                TreeNode tn = FindCameraTreeNode(group);

                lock (_allTreeNodeObjects)
                {
                    _allTreeNodeObjects.Remove(group.ID);
                }

                EventsHelper.Fire<UICameraGroup>(_eventCameraGroupDeleted, group);

                // A root group loses its dictionary entry, but its grove node is kept.
                if (!group.IsRoot)
                {
                    _cameraGrove.DeleteNode(tn, false, false);
                }
            }
        }

        /// <summary>
        /// Null IDs return null without locking. An entry that is not a TreeNodeObject also yields
        /// null through the as cast.
        /// </summary>
        public TreeNodeObject FindTreeNodeObject(ServerViqID id)
        {
            if (id == null)
            {
                return null;
            }

            Object returnObj = null;
            lock (_allTreeNodeObjects)
            {
                if (_allTreeNodeObjects.ContainsKey(id))
                {
                    returnObj = _allTreeNodeObjects[id];
                }
            }
            return returnObj as TreeNodeObject;
        }

        /// <summary>
        /// Finds displayed cameras by IP, or by URL when isLookingForUrl is set, with comparisons
        /// in lowercase. A pattern is built when wildcards or a partial address are given. Exact
        /// equality is always checked as a fallback when the pattern does not match.
        /// </summary>
        public List<TreeNodeObject> FindDevicesByIpAddress(string ipAddress, bool isLookingForUrl = false)
        {
            bool isRegex = false;
            string regex = "";
            ipAddress = ipAddress.ToLower();

            if (isLookingForUrl)
            {
                // The url holds the ip address, it could also have an *

                if (ipAddress.Contains("*"))
                {
                    isRegex = true;
                    // Regex.Escape turns "192.168.*" into "192\.168\.\*", and the replace gives
                    // "192\.168\..*". The pattern is not anchored, so it matches anywhere in the
                    // camera's address.
                    regex = Regex.Escape(ipAddress).Replace(@"\*", ".*");
                }
                else
                {
                    // task #1243
                    if (!ipAddress.StartsWith("http"))
                    {
                        // Users can enter just the IP, but we still want to catch the URL
                        isRegex = true;
                        regex = "^*" + ipAddress + "$";
                    }
                }
            }

            else
            {
                // Text that is not a valid IP address is turned into a pattern, one segment per
                // dot.
                isRegex = !(UIHttp.IsValidIpAddress(ipAddress));
                if (isRegex)
                {
                    // Handle 0 or missing characters between dots like
                    // 10....20 = 10.*.*.*.*.*.20
                    // This '*' usage doesn't make much sense, so match anything there

                    string[] ipnums = ipAddress.Split('.');
                    for (int i = 0; i < ipnums.Length; i++)
                    {
                        if (string.IsNullOrEmpty(ipnums[i]))
                        {
                            ipnums[i] = ".*";
                        }
                        else
                        {
                            ipnums[i] = ipnums[i].Replace("*", ".*");
                        }
                        // The first 'segment' does not have a '.' leading it
                        if (i != 0)
                        {
                            regex += "[.]";
                        }
                        regex += ipnums[i];
                    }
                    regex = "^" + regex + "$";
                }
            }

            List<TreeNodeObject> returnObjs = new List<TreeNodeObject>();
            // An empty address returns no results. This is checked after the pattern is built, so
            // an empty string never reaches the scan.
            if (string.IsNullOrEmpty(ipAddress))
            {
                return returnObjs;
            }

            // Only nodes currently displayed in the camera tree are scanned, not every registered
            // camera.
            lock (_allTreeNodeObjects)
            {
                foreach (TreeNode tn in _cameraGrove.CameraTree.AllDisplayedNodes)
                {
                    UICamera camera = tn.Tag as UICamera;
                    if (camera != null)
                    {
                        if (isRegex && Regex.IsMatch(camera.IPAddress.ToLower(), regex))
                        {
                            returnObjs.Add(camera as TreeNodeObject);
                        }
                        else if (camera.IPAddress.ToLower() == ipAddress)
                        {
                            returnObjs.Add(camera as TreeNodeObject);
                        }
                    }
                }
            }

            return returnObjs;
        }

        /// <summary>
        /// Matches lowercased MAC addresses of displayed cameras against the lowercased pattern. A
        /// node that throws, for example on a malformed pattern, is logged and the scan continues,
        /// so a bad pattern yields an empty list rather than an exception.
        /// </summary>
        public List<TreeNodeObject> FindMatchingDevicesByMacAddress(string regex)
        {
            List<TreeNodeObject> returnObjs = new List<TreeNodeObject>();

            if (string.IsNullOrEmpty(regex))
            {
                return returnObjs;
            }

            regex = regex.ToLower();
 
            lock (_allTreeNodeObjects)
            {
                foreach (TreeNode tn in _cameraGrove.CameraTree.AllDisplayedNodes)
                {
                    try
                    {
                        UICamera camera = tn.Tag as UICamera;
                        if (camera != null)
                        {
                            if (Regex.IsMatch(camera.MacAddress.ToLower(), regex))
                            {
                                returnObjs.Add(camera as TreeNodeObject);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string msg = string.Format("FindMatchingDevicesByMacAddress {0}: Exception: {1}", regex, e.Message);
                        if (e.InnerException != null)
                        {
                            msg += " Innex exception: " + e.InnerException.Message;
                        }
                       _log.WriteError(msg);
                    }
                }
            }

            return returnObjs;
        }

        /// <summary>
        /// Matches lowercased names of displayed MajorCameraTreeObject nodes against the lowercased
        /// pattern. Root groups are excluded, and per-node exceptions are logged and skipped.
        /// </summary>
        public List<TreeNodeObject> FindMatchingTreeNodeObjectsByName(string regex)
        {
            List<TreeNodeObject> returnObjs = new List<TreeNodeObject>();

            if (string.IsNullOrEmpty(regex))
            {
                return returnObjs;
            }

            regex = regex.ToLower();

            lock (_allTreeNodeObjects)
            {
                foreach (TreeNode tn in _cameraGrove.CameraTree.AllDisplayedNodes)
                {
                    try
                    {
                        TreeNodeObject tno = tn.Tag;
                        if (tno is MajorCameraTreeObject)
                        {
                            if (Regex.IsMatch(tno.Name.ToLower(), regex))
                            {
                                if (tno is UICameraGroup)
                                {
                                    // roots nodes should not be added to result
                                    if ((tno as UICameraGroup).IsRoot)
                                    {
                                        // continue inside try skips only this node; the loop goes
                                        // on with the next displayed node.
                                        continue;
                                    }
                                }
                                returnObjs.Add(tno);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string msg = string.Format("FindMatchingTreeNodeObjectsByName {0}: Exception: {1}", regex, e.Message);
                        if (e.InnerException != null)
                        {
                            msg += " Innex exception: " + e.InnerException.Message;
                        }
                        _log.WriteError(msg);
                    }
                }
            }

            return returnObjs;
        }

        /// <summary>
        /// A type filter over the registry: an ID that belongs to a group returns null here.
        /// </summary>
        public UICamera FindCamera(ServerViqID id)
        {
            return FindTreeNodeObject(id) as UICamera;
        }

        /// <summary>
        /// A camera's ID returns null here, since only UICameraGroup entries pass the cast.
        /// </summary>
        public UICameraGroup FindCameraGroup(ServerViqID id)
        {
            return (FindTreeNodeObject(id) as UICameraGroup);
        }
        
        /// <summary>
        /// Depth-first search of the logical groups, case-insensitive, checking the group itself
        /// before its children. For root "Site" with children A (holding "Lobby") and B, the name
        /// "lobby" visits Site, A and then Lobby, and returns it before B. Children whose IDs do
        /// not resolve to registered logical groups are skipped.
        /// </summary>
        public UILogicalGroup FindCameraGroupByName(UILogicalGroup group, string name)
        {
            if (group == null || group.Name == null || name == null)
                return null;
            if (group.Name.ToLower() == name.ToLower())
                return group;

            List<UILogicalGroup> subGroups = new List<UILogicalGroup>();
            foreach (ServerViqID subGroupId in group.SubgroupIds)
            {
                UILogicalGroup subGroup = FindCameraGroup(subGroupId) as UILogicalGroup;
                if (subGroup != null)
                {
                    subGroups.Add(subGroup);
                }
            }

            foreach (UILogicalGroup subGroup in subGroups)
            {
                UILogicalGroup groupFound = FindCameraGroupByName(subGroup, name);
                if (groupFound != null)
                {
                    return groupFound;
                }
            }
            return null;
        }

        //-------------------------------------------------------------------------
        public UIRule GetRule(ServerViqID id, out CyvitixError err)
        {
            // Returns null with err set on a server failure, and the exception is not rethrown.
            err = null;
            try
            {
                return _wsw.GetRule(id);
            }
            catch (CyvitixException e)
            {
                err = e.Error;
            }

            return null;
        } 

        /// <summary>
        /// Overload that discards the error; callers can only see failure as a null result.
        /// </summary>
        public UIRule GetRule(ServerViqID id)
        {
            CyvitixError dummy;

            return GetRule(id, out dummy);
        }

        /// <summary>
        /// Collects lowercase rule names without duplicates, in first-seen order. For rules "Door",
        /// "door" and "Gate" it returns "door" and "gate". Null or empty cameraIDs means no camera
        /// filter.
        /// </summary>
        public List<string> GetAllUniqueRuleNames(List<ServerViqID> cameraIDs)
        {
            List<string> uniqueNames = new List<string>();

            // not only LOADED rules but all created for this connection.
            ThreadSafeList<UIRule> rules = _ruleManager.AllKnownRules;
            foreach (UIRule rule in rules)
            {
                if (rule == null)
                {
                    Logger.Fail("Null rule in known rules");
                    continue;
                }
                if (cameraIDs != null && cameraIDs.Count > 0)
                {
                    UICamera cam = rule.Camera;
                    // While filtering, rules with no camera are excluded along with rules on
                    // cameras outside the list.
                    if (cam == null || !cameraIDs.Contains(cam.ID))
                    {
                        continue;
                    }
                }
                // Rules whose activity type is SCHEDULE_STARTED are never included in the names.
                if (rule.Activity.type == ServerIncidentActivityType.SCHEDULE_STARTED)
                {
                    continue;
                }

                string name = rule.Name.ToLower();
                if (!uniqueNames.Contains(name))
                {
                    uniqueNames.Add(name);
                }
            }
            return uniqueNames;
        }

    }
}
