using System;
using System.Collections;
using System.Windows.Forms;
using TelviTec.FusionView.Utilities;

namespace ConfigureICVRs
{
	/// <summary>
	/// Sorts the device list by the IP column in numeric order.
	/// </summary>
	class ListViewItemIPStringComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			return Util.SpreadIP(((ListViewItem)x).Text).CompareTo(Util.SpreadIP(((ListViewItem)y).Text));
		}
	}

	/// <summary>
	/// Sorts the device list by the MAC column.
	/// </summary>
	class ListViewItemMacStringComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			return String.Compare(((ListViewItem)x).SubItems[1].Text, ((ListViewItem)y).SubItems[1].Text, StringComparison.OrdinalIgnoreCase);
		}
	}
}
