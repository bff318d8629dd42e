/*
 * Fetches application-level WPF resources by key, with a typed brush lookup.
 */
using System.Windows.Media;
using System.Windows;

namespace TelviTec.FusionView.UIResources
{
	public class UIResMgr
	{
        public static object Resource(string resourceKey)
		{
			return Application.Current.Resources[resourceKey];
		}

		public static Brush GetBrush(string resourceKey)
		{
            // Gives null when the key is missing or the resource isn't a Brush.
            return Resource(resourceKey) as Brush;
		}
	}
}
