using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView.UISupport
{
	/// <summary>
	/// Adapts a FrameworkElement's ContextMenu to IMenuRequestor. The menu is stored on the parent
	/// element itself.
	/// </summary>
	public class DeviceMenuHelper : IMenuRequestor
	{
		FrameworkElement _parent;
		List<TreeNodeObject> _menuTargets = new List<TreeNodeObject>();

		public DeviceMenuHelper(FrameworkElement parent)
		{
			_parent = parent;
		}


		#region Public Members

		public ContextMenu ContextMenu
		{
			get
			{
				return _parent.ContextMenu;
			}
			set
			{
				_parent.ContextMenu = value;
			}
		}

		public List<TreeNodeObject> MenuTargets
		{
			get
			{
				return _menuTargets;
			}
			// Assigning null clears the current list instead of storing null, so MenuTargets is
			// never null.
			set
			{
				if (value != null)
				{
					_menuTargets = value;
				}
				else
				{
					_menuTargets.Clear();
				}
			}
		}

		public void CreateContextMenu()
		{
			// Clears the old menu's items first, so no MenuItem stays parented to a discarded
			// menu.
			RemoveContextMenu();
			ContextMenu = new ContextMenu();
		}

		public void RemoveContextMenu()
		{
			if (ContextMenu != null)
			{
				ContextMenu.Items.Clear();
				ContextMenu = null;
			}
		}

		public void AddContextMenuItem(MenuItem menuItem)
		{
			if (ContextMenu != null)
			{
				Misc.AddMenuItem(ContextMenu.Items, menuItem);
			}
		}

		/// <summary>
		/// Does nothing until CreateContextMenu has run.
		/// </summary>
		public void EnableContextFeature(Button btn, MenuItem menuItem, bool isEnabled)
		{
			if (ContextMenu == null)
			{
				return;
			}

			if (isEnabled)
			{
				// If an item is added twice, Add() silently fails to add the second
				// instance, and remove one reference, which is why this little dance
				// is performed instead of just putting an Add() in both legs of this
				// if.
				Misc.AddMenuItem(ContextMenu.Items, menuItem);
			}
			else
			{
				Misc.RemoveMenuItem(ContextMenu.Items, menuItem);
			}
		}
		#endregion Public Members
	} // class
}
