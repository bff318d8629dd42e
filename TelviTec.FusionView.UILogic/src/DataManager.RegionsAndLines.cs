using System;
using System.Collections.Generic;
using System.Linq;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// What the windows ask of the data manager beyond its other parts: the rule filter, PTZ
    /// presets, edited regions and lines, and device upkeep.
    /// </summary>
    public partial class DataManager
    {
        #region Rules

        public void AddCameraToRuleFilter(UICamera camera)
        {
            _ruleManager.AddCameraToFilter(camera);
        }

        public void ClearRuleFilter()
        {
            _ruleManager.ClearCameraFilter();
        }

        /// <summary>
        /// Deletes every rule of the group; stops at the first the server refuses.
        /// </summary>
        public bool DeleteRuleGroup(UIRuleGroup group, out CyvitixError err)
        {
            err = null;
            foreach (UIRule rule in group.Rules.ToList())
            {
                if (!DeleteRule(rule, out err))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The known rule, or else the rule read from the server.
        /// </summary>
        public UIRule FindOrGetRule(ServerViqID ruleId)
        {
            return FindRule(ruleId) ?? GetRule(ruleId);
        }

        /// <summary>
        /// The rules that watch the SOI; null while the rules of its camera aren't known.
        /// </summary>
        public List<UIRule> FindRulesForSoi(UISoi soi)
        {
            UICamera camera = FindCameraForSoi(soi);
            List<UIRule> rules = camera == null ? null : FindRulesForCamera(camera);
            return rules == null ? null : rules.Where(r => r != null && r.SoiId != null && r.SoiId.Equals(soi.ID)).ToList();
        }

        #endregion Rules

        #region PTZ presets

        public List<ServerPtzPreset> GetPtzCameraPresets(ServerViqID cameraId)
        {
            return _definedPtzPresets.ContainsKey(cameraId) ? _definedPtzPresets[cameraId] : null;
        }

        /// <summary>
        /// The camera's preset list, made empty when it has none yet.
        /// </summary>
        public List<ServerPtzPreset> AddPtzCameraPresets(ServerViqID cameraId)
        {
            if (!_definedPtzPresets.ContainsKey(cameraId))
            {
                _definedPtzPresets[cameraId] = new List<ServerPtzPreset>();
            }
            return _definedPtzPresets[cameraId];
        }

        public void DeletePtzCameraPresets(ServerViqID cameraId)
        {
            _definedPtzPresets.Remove(cameraId);
        }

        public ServerPtzPreset FindPtzPreset(ServerViqID cameraId, int presetId)
        {
            List<ServerPtzPreset> presets = GetPtzCameraPresets(cameraId);
            return presets == null ? null : presets.FirstOrDefault(p => p.presetId == presetId);
        }

        #endregion PTZ presets

        #region Regions and lines

        public UIRoi FindRoiForCamera(UICamera camera, ServerViqID roiId)
        {
            return camera.Rois.FirstOrDefault(r => roiId.Equals(r.ID));
        }

        public UILoi FindLoiForCamera(UICamera camera, ServerViqID loiId)
        {
            return camera.Lois.FirstOrDefault(l => loiId.Equals(l.ID));
        }

        /// <summary>
        /// Saves the regions and lines of an edited copy of a camera: those marked for deletion are
        /// deleted, new ones added and changed ones updated, on the server and on the known camera.
        /// Returns the errors, or null when all were saved.
        /// </summary>
        public List<CyvitixError> CommitSoiChanged(UICamera editedCamera)
        {
            List<CyvitixError> errors = new List<CyvitixError>();
            UICamera camera = FindCamera(editedCamera.ID);
            if (camera == null)
            {
                errors.Add(new CyvitixError("ErrInvalidParameter", editedCamera.Name));
                return errors;
            }
            foreach (UISoi soi in editedCamera.AllSois)
            {
                try
                {
                    commitSoi(camera, soi);
                }
                catch (CyvitixException e)
                {
                    errors.Add(e.Error);
                }
            }
            EventsHelper.Fire(_eventSoisChanged, camera);
            return errors.Count == 0 ? null : errors;
        }

        /// <summary>
        /// Saves a new region of the camera on the server, which gives it its id (through its raw
        /// object); the server's create notice then adds it to the camera. False, with err, when
        /// the server refuses it.
        /// </summary>
        public bool AddRoi(UICamera camera, UIRoi roi, out CyvitixError err)
        {
            return addSoi(() => _wsw.AddRoi(camera, roi), out err);
        }

        public bool AddLoi(UICamera camera, UILoi loi, out CyvitixError err)
        {
            return addSoi(() => _wsw.AddLoi(camera, loi), out err);
        }

        private bool addSoi(Func<ServerViqID> add, out CyvitixError err)
        {
            err = null;
            try
            {
                return add() != null;
            }
            catch (CyvitixException e)
            {
                err = e.Error;
                return false;
            }
        }

        private void commitSoi(UICamera camera, UISoi soi)
        {
            UIRoi roi = soi as UIRoi;
            UILoi loi = soi as UILoi;
            // The full field of view is the client's own region; the server doesn't hold it.
            if (roi != null && roi.IsCameraFullFieldOfView)
                return;
            bool isNew = !ServerViqID.IsValid(soi.ID);
            UISoi known = isNew ? null : FindSoi(soi.ID);
            if (soi.MarkForDeletion)
            {
                if (!isNew)
                {
                    if (roi != null) _wsw.DeleteRoi(roi); else _wsw.DeleteLoi(loi);
                    RemoveRulesForSoi(soi);
                    ForgetSoi(soi.ID);
                    EventsHelper.Fire(_eventSoiDeleted, soi);
                }
                return;
            }
            if (isNew)
            {
                ServerViqID id = roi != null ? _wsw.AddRoi(camera, roi) : _wsw.AddLoi(camera, loi);
                UISoi added = roi != null ? (UISoi)_wsw.GetRoi(id) : _wsw.GetLoi(id);
                if (added != null)
                {
                    if (added is UIRoi) camera.AddRoi(added as UIRoi); else camera.AddLoi(added as UILoi);
                    RememberSoi(added, camera);
                }
                return;
            }
            if (known != null && !known.Equals(soi))
            {
                if (roi != null) _wsw.UpdateRoi(roi); else _wsw.UpdateLoi(loi);
                known.UpdateFrom(soi);
                EventsHelper.Fire(_eventSoiModified, known);
            }
        }

        #endregion Regions and lines

        #region Devices

        public bool IsCameraWakingUp(UICamera camera)
        {
            lock (_goodMorningThreads)
            {
                return _goodMorningThreads.ContainsKey(camera.ID.ToStringShort());
            }
        }

        /// <summary>
        /// Shows a channel again that was taken off the tree while its group still lists it.
        /// </summary>
        public void ReAttachChannelToTree(UICamera channel)
        {
            _cameraGrove.AddNode(channel);
        }

        /// <summary>
        /// Reads a device again whose start-up did not finish.
        /// </summary>
        public void RetryDeviceInitState(UICamera device)
        {
            GetCameraEssentialsAsync(this, device.ID, 0);
        }

        /// <summary>
        /// Forgets the tree of the last server before another is shown.
        /// </summary>
        public void CleanupCameraTree()
        {
            onCleanupRequest();
        }

        #endregion Devices
    }
}
