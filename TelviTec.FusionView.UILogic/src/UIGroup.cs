/*
 * Builds and repairs an XML-serializable tree of device folders, each holding UIUnit devices in
 * Kids and nested groups in Subs. Heal drops invalid or repeated devices across the tree.
 * ReplenishRialtos then gathers each video server and its channels into UIRialtoFamily entries,
 * adding ghost servers at the root for channels that lack one. Finally, ReplenishChannels fills
 * empty channel slots with ghost channels. This order matters: Heal limits channel numbers to "0"
 * through "3", and ReplenishRialtos fills the dictionaries that the last step reads.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TelviTec.FusionView.Utilities;
using System.Linq;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    // Note: these XML-type objects use lists because dictionaries aren't serializable.

    public class UIGroup
    {
        public UIGroup()
        {
        }

        /// <summary>
        /// Camera IDs that do not resolve to a UICamera, and subgroup IDs that do not resolve to a
        /// UILogicalGroup, are skipped; subgroups are converted recursively.
        /// </summary>
        public UIGroup(UILogicalGroup group)
        {
            if (group == null)
                throw new ArgumentException();

            Name = group.Name;
            IsRoot = group.IsRoot;

            foreach (ServerViqID id in group.CameraIds)
            {
                UICamera cam = _dm.FindTreeNodeObject(id) as UICamera;
                if (cam != null)
                    Kids.Add(new UIUnit(cam));
            }

            foreach (ServerViqID id in group.SubgroupIds)
            {
                UILogicalGroup lg = DataManager.GetInstance().FindCameraGroup(id) as UILogicalGroup;
                if (lg != null)
                    Subs.Add(new UIGroup(lg));
            }
        }

        public UIGroup(LogicalGroupInfo group)
        {
            Name = group.Name;
            IsRoot = group.IsRoot;

            foreach (var cam in group.Cameras)
            {
                UIUnit kid = new UIUnit(cam);
                Kids.Add(kid);
            }

            foreach (var subgroup in group.Subgroups)
            {
                UIGroup sub = new UIGroup(subgroup);
                Subs.Add(sub);
            }
        }

        public UIGroup FindSubGroup(string name)
        {
            foreach (UIGroup sub in Subs)
            {
                if (sub.Name == name)
                    return sub;
            }

            return null;
        }

        /// <summary>
        /// Pre-order walk with one ids set shared by the whole tree, so the first unit with an ID
        /// is kept (this group's Kids before its Subs) and later ones are dropped. path only feeds
        /// the log, e.g. /Root/A.
        /// </summary>
        public void Heal(HashSet<string> ids = null, string path = "")
        {
            if (ids == null)
                ids = new HashSet<string>();
            path = path + "/" + Name;

            // Rejected units are removed after the loop, because removing from Kids inside its
            // foreach would throw InvalidOperationException.
            List<UIUnit> inbum = new List<UIUnit>();
            foreach (UIUnit kid in Kids)
            {
                // Check for huge camera type change since 2.X
                if (kid.Caps == 0)
                    if (kid.Firmware == null || !kid.Firmware.StartsWith("2"))
                    {
                        inbum.Add(kid);
                        _log.WriteError("UIGroup: Heal: device {0} had no capabilities but firmware '{1}'. (Was in folder {2})", kid.ID, kid.Firmware, path);
                        continue;
                    }

                // Units rejected by the capability check never enter ids, so a later unit with the
                // same ID can still be kept.
                if (ids.Contains(kid.ID))
                {
                    inbum.Add(kid);
                    _log.WriteError("UIGroup: Heal: device {0} had duplicate ID. (Was in folder {1})", kid.ID, path);
                    continue;
                }

                // The channel text must be exactly "0" to "3", since ReplenishRialtos uses it as
                // an index into the four family slots.
                if (kid.Type == eCameraType.eChannel && kid.Channel != "0" && kid.Channel != "1" && kid.Channel != "2" && kid.Channel != "3")
                {
                    inbum.Add(kid);
                    _log.WriteError("UIGroup: Heal: channel {0} had invalid channel number '{1}'. (Was in folder {2})", kid.ID, kid.Channel, path);
                    continue;
                }

                ids.Add(kid.ID);

                kid.Type = UIUnit.UnifyCameraType(kid.Type);

            }
            foreach (UIUnit kid in inbum)
                Kids.Remove(kid);

            foreach (UIGroup gr in Subs)
                gr.Heal(ids, path);
        }

        /// <summary>
        /// Fills rialtos, keyed by video server ID, and idToGroup, which maps each channel ID to
        /// the group holding it; both are shared through the recursion, so later groups see entries
        /// made by earlier ones.
        /// </summary>
        public void ReplenishRialtos(UIGroup root, Dictionary<string, UIRialtoFamily> rialtos, Dictionary<string, UIGroup> idToGroup)
        {
            // Fill rialtos[]
            List<UIUnit> foundGhosts = new List<UIUnit>();
            // A video server found after a ghost for the same ID replaces the family entry, keeping
            // any channels already filed there, and the ghost is dropped.
            foreach (UIUnit kid in Kids)
                if (kid.Type == eCameraType.eVideoServer)
                {
                    UIRialtoFamily fam = new UIRialtoFamily(kid);
                    UIRialtoFamily old;
                    if (rialtos.TryGetValue(kid.ID, out old))
                    {
                        // Channels filed under the previous entry move into the new family, and
                        // each one passes its capability bit with value 2 to the server, e.g.
                        // channel Caps 6 adds 2.
                        for (int i = 0; i < fam.Channel.Length; i++)
                            if (fam.Channel[i] == null && old.Channel[i] != null)
                            {
                                fam.Channel[i] = old.Channel[i];
                                fam.VideoServer.Caps |= (old.Channel[i].Caps & 2);
                            }
                        // The previous server may already sit in root.Kids from an earlier group's
                        // pass, so it is removed there as well as from foundGhosts.
                        if (!Object.ReferenceEquals(old.VideoServer, kid))
                        {
                            foundGhosts.Remove(old.VideoServer);
                            root.Kids.Remove(old.VideoServer);
                        }
                    }
                    rialtos[kid.ID] = fam;
                }
                else if (kid.Type == eCameraType.eChannel)
                {
                    string rialtoID = kid.ID;
                    // The family key is what Util.Rip yields from the channel ID, the same key
                    // MakeDadForChannel gives a ghost server, so a real server whose ID equals
                    // that key replaces the ghost when it is met later.
                    rialtoID = Util.Rip(ref rialtoID, "-");
                    if (!rialtos.ContainsKey(rialtoID))
                    {
                        UIUnit ghostRialto = kid.MakeDadForChannel();
                        rialtos[rialtoID] = new UIRialtoFamily(ghostRialto);
                        foundGhosts.Add(ghostRialto);
                    }

                    UIRialtoFamily jones = rialtos[rialtoID];
                    int channelNum = Util.ParseIntNeutral(kid.Channel);
                    jones.Channel[channelNum] = kid;
                    jones.VideoServer.Caps |= (kid.Caps & 2);
                    idToGroup[kid.ID] = this;
                }

            // Each ghost goes to index 0, so ghosts end up in reverse order, e.g. A then B leaves
            // B first.
            foreach (var ghost in foundGhosts)
                root.Kids.Insert(0, ghost); // at .Kids[0] so that real Rialto will overwrite it in the TreeView when a link is found

            foreach (UIGroup gr in Subs)
                gr.ReplenishRialtos(root, rialtos, idToGroup);
        }

        /// <summary>
        /// Not recursive: it walks the shared rialtos dictionary and adds any fallback subgroup
        /// directly under this group. Changing the Channel arrays while enumerating rialtos.Values
        /// is allowed because the dictionary itself does not change.
        /// </summary>
        public void ReplenishChannels(Dictionary<string, UIRialtoFamily> rialtos, Dictionary<string, UIGroup> idToGroup)
        {
            foreach (UIRialtoFamily rf in rialtos.Values)
                if (rf.Channel.Count(x => x == null) > 0)
                {
                    UIGroup ledgroup = findPopularGroup(rf, idToGroup);
                    if (ledgroup == null) // create a group
                    {
                        // The fallback name takes four ID characters starting at index 8, and an
                        // existing subgroup with that name is reused.
                        string groupName = "RIALTO_" + rf.VideoServer.ID.Substring(8, 4);
                        ledgroup = FindSubGroup(groupName);
                        if (ledgroup == null)
                        {
                            ledgroup = new UIGroup();
                            ledgroup.Name = groupName;
                            Subs.Add(ledgroup);
                        }
                    } // ledgroup is in place by now

                    for (int i = 0; i < rf.Channel.Length; i++)
                        if (rf.Channel[i] == null)
                        {
                            UIUnit ghostCamera = rf.VideoServer.MakeKidForVideoServer(i);
                            rf.Channel[i] = ghostCamera;
                            ledgroup.Kids.Add(ghostCamera);
                        }
                }
        }

        /// <summary>
        /// Returns the first group, in slot order, that holds two or more of the family's channels,
        /// e.g. slots 0 and 2 in G and slot 1 in H give G; otherwise it returns null. Every
        /// occupied slot needs an idToGroup entry under server ID + "-" + slot, or the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        private UIGroup findPopularGroup(UIRialtoFamily family, Dictionary<string, UIGroup> idToGroup)
        {
            UIGroup ledgroup = null;

            for (int haveIndex = 0; haveIndex < family.Channel.Length; haveIndex++) 
                if (family.Channel[haveIndex] != null)
                {
                    int popular = 1;
                    UIGroup have = idToGroup[family.VideoServer.ID + "-" + haveIndex];
                    for (int considerIndex = 0; considerIndex < family.Channel.Length; considerIndex++)
                        if (haveIndex != considerIndex && family.Channel[considerIndex] != null)
                        {
                            UIGroup consider = idToGroup[family.VideoServer.ID + "-" + considerIndex];
                            if (Object.ReferenceEquals(have, consider))
                                popular++;
                        }

                    if (popular > 1)
                    {
                        ledgroup = have;
                        break;
                    }
                }

            return ledgroup;
        }

        private DataManager _dm = DataManager.GetInstance();

        // logger
        private static Logger _log = Logger.GetInstance();  

        #region The Model
        // Version 2.1

        [XmlAttribute("IsRoot")] public string Root;
        [XmlAttribute] public string Name;
        [XmlElement("UIUnit")] public List<UIUnit> Kids = new List<UIUnit>();
        [XmlElement("UIGroup")] public List<UIGroup> Subs = new List<UIGroup>();
        /// <summary>
        /// Setting false stores null, which XmlSerializer omits, so only root groups carry the
        /// attribute; any text other than "true" reads as false.
        /// </summary>
        [XmlIgnore] public bool IsRoot { get { return Root == "true"; }  set { Root = value ? "true" : null; } }
        #endregion
    }
}
