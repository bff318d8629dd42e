using System;
using System.Collections.Generic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// User-defined folder in the camera tree that holds camera IDs and subgroup IDs.
    /// </summary>
    public class UILogicalGroup : UICameraGroup
    {
        private const string BASE_ID_STRING = "LogicalGroup"; // idString is BASE_ID_STRING followed by an increasing number
        private string _name;
        private ServerViqID _id;

        /// <summary>
        /// Construct a normal logical group (i.e. not a well-known node like Root, Collaborating Sites, etc.)
        /// </summary>
        /// <param name="baseName"></param>
        public UILogicalGroup( string baseName, bool isRoot = false ) 
        {
            // commonConstruct sets _dm first, because naming a non-root group goes through it.
            commonConstruct( baseName, isRoot );
            _id = crateId();
        }

        /// <summary>
        /// Construct a normal logical group (i.e. not a well-known node like Root, Collaborating Sites, etc.) from
        /// a UIGroup, whose subunits presumably were read from the camera tree file.
        /// </summary>
        /// <param name="info"></param>
        public UILogicalGroup( UIGroup info ) : this(info.Name, info.IsRoot)
        {
            foreach( UIUnit unit in info.Kids )
            {
                // Kids are stored as parsed IDs, and duplicate IDs collapse to one entry.
                ServerViqID serverViqID = ServerViqID.CreateFromShortCameraIdString( unit.ID );
                if( !_cameraIDs.Contains( serverViqID) )
                {
                    _cameraIDs.Add( serverViqID );
                }
            }
        }

        /// <summary>
        /// Take the cameras and sub-groups from deviceGroup (with all subgroups when done) from 
        /// allDeviceSubgroups to create logical subgroup for each cameras.
        /// </summary>
        /// <param name="deviceGroup"></param>
        /// <param name="allDeviceSubgroups"></param>
        public void InitializeFrom( UIDeviceGroup deviceGroup, List<UICameraGroup> allDeviceSubgroups )
        {
            // Build map of unique id to UIDeviceGroup, so that we only need one
            // pass over the device subgroups to create all the logical ones
            Dictionary<ServerViqID, UIDeviceGroup> idToDeviceGroupMap = new Dictionary<ServerViqID,UIDeviceGroup>();
            foreach (UIDeviceGroup dgrp in allDeviceSubgroups)
            {
                // If a subgroup ID appears more than once, the last group with that ID wins.
                idToDeviceGroupMap[dgrp.ID] = dgrp;
            }
            initializeFrom(deviceGroup, idToDeviceGroupMap);
        }
        private void initializeFrom( UIDeviceGroup deviceGroup, Dictionary<ServerViqID,UIDeviceGroup> idToDeviceGroupMap )
        {
            // Builds the tree depth first. Each new logical group is registered under this group
            // before its own children are created, so they find their parent. Subgroup IDs missing
            // from the map are skipped.
            foreach( ServerViqID dgid in deviceGroup.SubgroupIds )
            {
                if (idToDeviceGroupMap.ContainsKey(dgid))
                {
                    UIDeviceGroup dgrp = idToDeviceGroupMap[dgid];
                    UILogicalGroup lgrp = new UILogicalGroup(dgrp.Name);
                    _dm.AddCameraGroup( lgrp, this.ID );
                    lgrp.initializeFrom( dgrp, idToDeviceGroupMap );
                }
            }
            // The camera list is replaced, not merged.
            CameraIds.Clear();
            CameraIds.AddRange( deviceGroup.CameraIds );
        }

        private void commonConstruct(string baseName, bool isRoot)
        {
            // Locking on the type serializes the first assignment of the shared _dm.
            lock( typeof( UICameraGroup ) )
            {
                // Get _dm
                if( _dm == null )
                {
                    _dm = DataManager.GetInstance();
                }
            }

            NodeImageURI = "FolderClosed.png";

            // Determine the actual name of this enterprise group (for a normal camera group).
            IsRoot = isRoot;
            if (isRoot)
            {
                _name = baseName;
            }
            else
            {
                // A root keeps the given name unchanged. Any other group gets a name made unique
                // by DataManager, so it may differ from baseName.
                _name = _dm.CreateUniqueGroupName(baseName, null, this.GetType());
            }
        }

        public override string Name 
        {
            get { return _name; }
            set
            {
                if( value != Name )
                {
                    _name = value;
                    NotifyPropertyChanged( "Name" );
                    if( IsWellKnownObject )
                    {
                        // A rename is written to the camera tree file only for well-known objects.
                        DataManager.SaveCameraTreeToFile();
                    }
                }
            }
        }
        public override ServerViqID ID { get { return _id; } }

        // MajorCameraTreeObject overrides

        public override void Add( TreeNodeObject obj )
        {
            if (obj.ID == null || !obj.ID.IsValid())
            {
                Logger.Assert( false, "UILogicalGroup.Add: invalid MajorCameraTreeObject ID" );
                return;
            }

            if (obj is UICamera)
            {
                addCamera(obj as UICamera);
            }
            else if (obj is UILogicalGroup)
            {
                addSubGroup(obj as UILogicalGroup);
            }
            else
            {
                Logger.Fail("Add: Unsupported MajorCameraTreeObject type {0}", obj.GetType());
            }

            // Saves only when this instance is the one registered under its ID. Adds made before
            // AddCameraGroup therefore write nothing.
            if( _dm.FindTreeNodeObject( this.ID ) == this )
            {
                // We are an existing camera group, so save the camera tree file.
                DataManager.SaveCameraTreeToFile();
            }
        }

        /// <summary>
        /// Return the number of subgroups plus all of their descedants's subgroups, 
        /// but not counting cameras.
        /// </summary>
        public override int GetCountOfDescendantsToExport()
        {
            // Cameras are not counted. Example: two subgroups, one of which holds three more,
            // gives 5.
            int count = 0;
            if (SubgroupIds != null)
            {
                count += SubgroupIds.Count;
                foreach( ServerViqID grpId in SubgroupIds )
                {
                    UILogicalGroup grp = _dm.FindCameraGroup(grpId) as UILogicalGroup;
                    if( grp != null )
                    {
                        count += grp.GetCountOfDescendantsToExport();
                    }
                }
            }
            return count;
        }

        public override void UpdateFrom( TreeNodeObject obj )
        {
            if( this == obj )
            {
                // No need to copy to ourselves; _idString, _indexString, etc., will be the same
                return;
            }

            UILogicalGroup rhs = obj as UILogicalGroup;
            if (rhs == null )
            {
                return;
            }

            // Copy everything...
            this.Name               = rhs.Name;                
            // The ID is copied too, so both objects share one identity afterwards.
            this._id                = rhs.ID;

            _cameraIDs.Clear();
            _subgroupIDs.Clear();
            foreach (ServerViqID id in rhs._cameraIDs)
            {
                if (!_cameraIDs.Contains(id))
                {
                    _cameraIDs.Add(id);
                }
            }
            foreach (ServerViqID id in rhs.SubgroupIds)
            {
                if (!_subgroupIDs.Contains(id))
                {
                    _subgroupIDs.Add(id);
                }
            }
        }

        public override UICameraGroup CreateNewSubGroup(string baseName)
        {
            UILogicalGroup camGrp = new UILogicalGroup(baseName);
            _dm.AddCameraGroup(camGrp, this.ID);
            return camGrp;
        }

        protected override List<UICameraGroup> getAllSubgroups()
        {
            CyvitixError error;
            List<UICameraGroup> groups = _dm.GetAllSubgroups(this, out error);
            if( groups == null || error != null )
            {
                return null;
            }

            List<UICameraGroup> result = new List<UICameraGroup>();
            // The loop casts every element to UILogicalGroup, so any other group type in the list
            // throws InvalidCastException.
            foreach (UILogicalGroup grp in groups)
            {
                if (grp != null)
                {
                    result.Add(grp);
                }
            }

            return result;
        }

        // Helpers

        static int _nextGroupId = 0;
        /// <summary>
        /// Produces IDs such as "LogicalGroup0;null". The counter lives only for the process and
        /// starts again at 0.
        /// </summary>
        ServerViqID crateId()
        {
            string idString;

            // The lock keeps two groups from getting the same number.
            lock (typeof(UILogicalGroup))
            {
                idString = String.Format("{0}{1};null", BASE_ID_STRING, _nextGroupId++);

                ServerViqID id = ServerViqID.CreateFromString(idString);
                return id;
            }
        }

    }
}
