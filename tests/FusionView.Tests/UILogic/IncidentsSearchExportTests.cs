using System;
using TelviTec.FusionView.UILogic;
using TelviTec.WebServiceProxy;
using Xunit;

namespace FusionView.Tests.UILogic
{
    public class IncidentsSearchExportTests
    {
        private static UIIncident incident(string id, bool ended)
        {
            var raw = new ServerIncident();
            raw.id = ServerViqID.CreateFromString(id);
            raw.cameraIds = new[] { ServerViqID.CreateFromString("7") };
            raw.cameraName = "Gate";
            raw.start = new ServerDate { utcDate = new DateTime(2020, 7, 1, 12, 0, 0), offsetMinutes = 60 };
            if (ended)
                raw.end = new ServerDate { utcDate = new DateTime(2020, 7, 1, 12, 1, 0), offsetMinutes = 60 };
            return new UIIncident(raw);
        }

        [Fact]
        public void HidingInactiveAlarmsKeepsTheActiveOnes()
        {
            var ds = new IncidentsDataSet();
            UIIncident active = incident("c1:1", false);
            foreach (UIIncident i in new[] { active, incident("c1:2", true) })
            {
                IncidentsDataSet.IncidentsRow row = ds.Incidents.NewIncidentsRow();
                row.Fill(i);
                ds.Incidents.Rows.Add(row);
            }
            var view = new IncidentsDataView("");
            view.Table = ds.Incidents;
            // what IncidentsList.ShowInactiveAlarms(false) sets
            view.StaticFilter = "Active = TRUE";
            Assert.Equal(1, view.Count);
            Assert.Same(active, view[0]["Incident"]);
        }

        [Fact]
        public void ANewSearchCoversTheLastHourOfAllCameras()
        {
            var c = new UISearchCriteria();
            // SearchManager turns the interval into the hour before the search starts
            Assert.True(c.UseTimeInterval);
            Assert.Equal(1, c.IntervalHours);
            // VideoArchiveManager.FindResultsForCameras searches every archived camera for null
            Assert.Null(c.CameraIds);
            c.AddCamera(ServerViqID.CreateFromString("7"));
            Assert.Single(c.CameraIds);
        }
    }
}
