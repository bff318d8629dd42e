/*
 * An observable collection of maintenance page data that calls Unsubscribe on each non-null item
 * before the base collection removes or clears it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TelviTec.FusionView.UILogic
{
    public class MaintenanceDataCollection : ObservableCollection<MaintenancePageData>
    {
        /// <summary>
        /// Declared with new, so only calls made through a MaintenanceDataCollection reference
        /// unsubscribe items.
        /// </summary>
        public new bool Remove( MaintenancePageData data )
        {
            if (data != null)
            {
                data.Unsubscribe();
            }

            return base.Remove( data );
        }

        public new void Clear()
        {
            foreach (MaintenancePageData data in this.Items)
            {
                if (data != null)
                {
                    data.Unsubscribe();
                }
            }

            base.Clear();
        }
    }
}
