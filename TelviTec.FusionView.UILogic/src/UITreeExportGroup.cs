/*
 * Defines an XML-serializable tree in which groups hold child nodes and cameras are leaves whose
 * connection settings are written as attributes. Groups walk their Kids recursively for three
 * jobs: counting every descendant, counting the nodes that would be imported, and pruning repeated
 * camera IDs. The last two skip any node whose ID contains a hyphen, together with everything
 * below it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TelviTec.FusionView.Utilities;
using System.Xml.Serialization;

namespace TelviTec.FusionView.UILogic
{
    // used for storing a UI tree to XML
    [XmlType("UITreeExportGroup")]
    [XmlInclude(typeof(UITreeExportCamera))]
    [XmlInclude(typeof(UITreeExportNode))]
    public class UITreeExportGroup : UITreeExportNode
    {
        /// <summary>
        /// Shared by all groups; used only to log each pruned camera.
        /// </summary>
        private static Logger _log = Logger.GetInstance();

        public List<UITreeExportNode> Kids = new List<UITreeExportNode>();

        public UITreeExportGroup()
        {
            // XmlSerializer runs this constructor before it assigns fields, so a stored Version
            // still replaces the 1 set here.
            if (this.Version == 0)
            {
                this.Version = 1;
            }
        }

        /// <summary>
        /// Counts all descendants, not this group itself. For example, two kids, one of them a
        /// group with three kids, gives 2 + 3 = 5.
        /// </summary>
        public int Count()
        {
            int r = 0;
            if (Kids != null)
            {
                r += Kids.Count;
                foreach (UITreeExportNode node in Kids)
                {
                    if (node is UITreeExportGroup)
                    {
                        r += (node as UITreeExportGroup).Count();
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// This is how many will actually be imported on the off-chance we bring in some cameras more than once 
        /// </summary>
        public int NumberToImport()
        {
            int r = 0;
            if (Kids != null)
            {
                foreach (UITreeExportNode node in Kids)
                {
                    // A node whose ID contains a hyphen is not counted, and neither is its
                    // subtree. A null ID still counts.
                    if (node.ID == null || node.ID.Contains("-") == false)
                    {
                        r++;
                        if (node is UITreeExportGroup)
                        {
                            r += (node as UITreeExportGroup).NumberToImport();
                        }
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// The same ids set is passed down the recursion, so the first camera with a given ID in
        /// depth-first order is kept anywhere in the tree. Later cameras with that ID are removed.
        /// </summary>
        public void WeedDuplicateCameras(HashSet<string> ids = null)
        {
            if (ids == null)
            {
                ids = new HashSet<string>();
            }

            // Removals wait until the loop ends, because changing Kids while enumerating it would
            // throw.
            List<UITreeExportNode> toRemove = new List<UITreeExportNode>();

            if (Kids != null)
            {

                foreach (UITreeExportNode node in Kids)
                {
                    if (node.ID == null || node.ID.Contains("-") == false)
                    {
                        if (node is UITreeExportGroup)
                        {
                            ((UITreeExportGroup)node).WeedDuplicateCameras(ids);
                        }
                        else
                        {
                            if (ids.Contains(node.ID))
                            {
                                // seen this camera before
                                toRemove.Add(node);
                            }
                            else
                            {
                                // Null IDs are never recorded, so cameras with a null ID are never
                                // removed.
                                if (node.ID != null)
                                {
                                    ids.Add(node.ID);
                                }
                            }
                        }
                    }
                }

                foreach (UITreeExportNode redundant in toRemove)
                {
                    _log.WriteInfo("WeedDuplicateCameras: {0}", redundant.ID);
                    Kids.Remove(redundant);
                }
            }

        }
    }

    // used for storing a UI tree to XML
    public class UITreeExportCamera : UITreeExportNode
    {
        /// <summary>
        /// Each camera setting is written as an XML attribute. CameraType defaults to eICVR when it
        /// is not set.
        /// </summary>
        [XmlAttribute]
        public eCameraType CameraType = eCameraType.eICVR;

        [XmlAttribute]
        public string Address;

        [XmlAttribute]
        public int AudioOutputPort;

        [XmlAttribute]
        public int ConnectionOptions;

        [XmlAttribute]
        public int ControlPort;

        [XmlAttribute]
        public int RtspPort;

        [XmlAttribute]
        public int WebPort;
    }
}
