/*
 * Base XML node of exported camera trees: ID, Name and Version attributes, serializable as groups
 * or cameras.
 */
using System;
using System.Xml.Serialization;

namespace TelviTec.FusionView.UILogic
{
	[XmlType("UITreeExportNode")]
	[XmlInclude(typeof(UITreeExportGroup))]
	[XmlInclude(typeof(UITreeExportCamera))]
	public class UITreeExportNode
	{
		[XmlAttribute]
		public string ID;

		[XmlAttribute]
		public string Name;

		[XmlAttribute]
		public int Version;
	}
}
