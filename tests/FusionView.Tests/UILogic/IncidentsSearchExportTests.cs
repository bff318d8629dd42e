/*
 * Exercises four things: incident list filtering, the defaults of a new search, video search
 * results held during a pause, and the clean-up of files shared by exports. Private members are
 * reached by reflection where a constructor or the server can't run here. The export test works in
 * a fresh temporary folder of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using Xunit;

namespace FusionView.Tests.UILogic
{
    public class IncidentsSearchExportTests
    {
        /// <summary>
        /// Builds a UIIncident for camera "7" starting at 12:00 UTC; an end one minute later is set
        /// only when ended is true, so the filter test gets one open and one closed incident.
        /// </summary>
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
            // Of the two rows only the one filled from the incident without an end remains, and
            // its Incident column holds that very object, not a copy.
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
            // AddCamera turns the null list into a one-element list.
            Assert.Single(c.CameraIds);
        }

        [Fact]
        public void VideoResultsHeldDuringAPauseJoinTheListInConfidenceOrder()
        {
            // SearchManager reaches DataManager, whose constructor Mono can't run: take the tree tests' one
            RuntimeHelpers.RunClassConstructor(typeof(DeviceTreeTests).TypeHandle);
            SearchManager sm = SearchManager.GetInstance();
            // what a started video search sets; the server isn't here
            typeof(SearchManager).GetField("_searchResultType", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sm, SearchType.Video);
            var results = new List<ServerVideoSearchResult>();
            foreach (int confidence in new[] { 40, 90 })
                results.Add(new ServerVideoSearchResult { confidence = confidence, start = new ServerDate { utcDate = new DateTime(2020, 7, 1, 12, 0, 0) } });
            // Pause is called on each side of the handler call, so the results arrive during a
            // pause and are read only after the second call.
            sm.Pause();
            // the web service's and the archive's results event
            typeof(SearchManager).GetMethod("videoSearchHandler", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(sm, new object[] { results, null, new ServerCameraSearchStatus[0], 0, null });
            sm.Pause();
            // Results arrive as 40 then 90; reading two from index 0 shows them reordered with the
            // highest confidence first.
            Assert.Equal(new[] { 90, 40 }, sm.GetVideoSearchResults(0, 2).Select(r => r.confidence));
        }

        [Fact]
        public void ClearingAnExportKeepsTheFilesAnotherExportStillHolds()
        {
            // A unique folder per run keeps other runs' files out; the export root is its parent
            // and the media files sit in its media subfolder.
            string media = Path.Combine(Path.GetTempPath(), "fv-export-" + Guid.NewGuid().ToString("N"), "media");
            Directory.CreateDirectory(media);
            var items = new ExportedItems(Path.GetDirectoryName(media));
            // the constructor loads the list through MiscUtils, which Mono can't load
            var manager = (ExportedItemsManager)FormatterServices.GetUninitializedObject(typeof(ExportedItemsManager));
            typeof(ExportedItemsManager).GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, items);
            typeof(ExportedItemsManager).GetField("_log", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, Logger.GetInstance());
            // two overlapping exports of one camera (id "": no camera lookup), both given the same file by the downloader
            string name = Guid.NewGuid().ToString("N") + ".mp4", file = Path.Combine(media, "_" + name);
            File.WriteAllText(file, "");
            foreach (int minute in new[] { 0, 1 })
            {
                var item = new ExportedItem(new NonEvent("", new DateTime(2020, 7, 1, 12, minute, 0), new DateTime(2020, 7, 1, 12, 5, 0), 0, CameraStreamID.BestQ), null);
                item.Playlist = new Playlist("p", media, 1);
                ExportedItemDownloader.Enqueue(item, 0, new Uri(Path.Combine(media, name)).AbsoluteUri, delegate { });
                items.Add(item);
            }
            // Clearing only the first item has to keep the file while the second still holds it;
            // Clear then removes the last holder and the file with it.
            items[0].Selected = true;
            manager.ClearSelected();
            Assert.True(File.Exists(file));
            manager.Clear();
            Assert.False(File.Exists(file));
        }
    }
}
