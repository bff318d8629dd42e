using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using TelviTec.FusionView.UILogic;
using Xceed.Wpf.DataGrid;
using Xunit;

namespace FusionView.Tests.ControlLib
{
    // The grid stand-in's DataGridCollectionView is a WPF ListCollectionView, which Mono can't
    // load; these are the items it shows over a DataView.
    public class GridDataViewRowsTests
    {
        private static IncidentsDataSet.IncidentsRow add(IncidentsDataSet ds, string id, string camera)
        {
            IncidentsDataSet.IncidentsRow row = ds.Incidents.NewIncidentsRow();
            row.ID = id;
            row.CameraID = camera;
            ds.Incidents.Rows.Add(row);
            return row;
        }

        [Fact]
        public void OverTheIncidentsViewTheItemsAreItsRowsAndFollowIt()
        {
            var ds = new IncidentsDataSet();
            IncidentsDataSet.IncidentsRow first = add(ds, "c1:1", ",7,");
            var view = new IncidentsDataView("");
            view.Table = ds.Incidents;
            var items = new DataViewRows(view);
            Assert.Same(first, Assert.Single(items));

            IncidentsDataSet.IncidentsRow second = add(ds, "c1:2", ",9,");
            Assert.Equal(new object[] { first, second }, items);

            view.StaticFilter = "CameraID LIKE '%,9,%'";
            Assert.Same(second, Assert.Single(items));

            ds.Incidents.Rows.Remove(second);
            Assert.Empty(items);
            view.StaticFilter = "";
            Assert.Same(first, Assert.Single(items));

            // a row changed in place (acknowledged) shows through a Reset: a Replace would drop it from the selection
            var shown = new List<NotifyCollectionChangedAction>();
            items.CollectionChanged += (s, e) => shown.Add(e.Action);
            first.Acknowledged = true;
            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(shown));
            Assert.Same(first, Assert.Single(items));
            // the grid's columns are still the view's
            Assert.NotNull(((ITypedList)items).GetItemProperties(null)["CameraID"]);
        }
    }
}
