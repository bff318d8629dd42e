/*
 * Observable list of UITimeInterval items, so bound views hear of each change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TelviTec.FusionView.UILogic {
    public class TimeIntervalCollection : ObservableCollection<UITimeInterval> {

        public TimeIntervalCollection() : base() {

        }

        /// <summary>
        /// Constructor. Populate the collection with the argument's items
        /// </summary>
        public TimeIntervalCollection(List<UITimeInterval> timeIntervals) {
            // Items are added in list order; a null list throws NullReferenceException.
            foreach (UITimeInterval ti in timeIntervals) {
                this.Add(ti);
            }    
        }
    }
}
