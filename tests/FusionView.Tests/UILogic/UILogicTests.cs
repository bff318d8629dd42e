/*
 * Tests the UI logic layer through its public calls: edge-crossing checks for polygon regions,
 * rule cloning, e-mail recipient de-duplication, conversion of search criteria, time zone lookup,
 * trainer filter XML and incident row filtering. Most tests build their inputs in memory and check
 * the results with asserts. Two tests work through shared state: the time zone test may load the
 * zone list, and the incident test goes through the IncidentManager instance. The geometry tests
 * use small integer shapes, so each crossing can be worked out by hand.
 */
using System.Collections.Generic;
using System.Windows;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using Xunit;

namespace FusionView.Tests.UILogic
{
    public class ROIGeometryTests
    {
        [Fact]
        public void ReallyCrossesIgnoresAnEndTouchingTheOtherSegment()
        {
            // The two diagonals of a 10 by 10 square meet at (5,5), which lies inside both
            // segments, so this is a true crossing.
            Assert.True(ROIGeometry.ReallyCrosses(new Point(0, 0), new Point(10, 10), new Point(0, 10), new Point(10, 0)));
            // a lies on CD: a T, not a crossing, whichever segment comes first
            Assert.False(ROIGeometry.ReallyCrosses(new Point(5, 5), new Point(5, 10), new Point(0, 5), new Point(10, 5)));
            // The same T with the segments swapped: the end (5,5) of the second segment lies on
            // the first segment, and the result must still be false.
            Assert.False(ROIGeometry.ReallyCrosses(new Point(0, 5), new Point(10, 5), new Point(5, 5), new Point(5, 10)));
        }

        [Fact]
        public void RegionsIntersectOnlyWhenEdgesCross()
        {
            var square = new List<Point> { new Point(0, 0), new Point(10, 0), new Point(10, 10), new Point(0, 10) };
            // This square shares the area from (5,5) to (10,10) with the first one, and its edges
            // cut the first square's edges at (10,5) and (5,10).
            var shifted = new List<Point> { new Point(5, 5), new Point(15, 5), new Point(15, 15), new Point(5, 15) };
            var inner = new List<Point> { new Point(2, 2), new Point(4, 2), new Point(4, 4), new Point(2, 4) };
            Assert.True(ROIGeometry.IsReallyIntersecting(square, shifted));
            // The inner square lies wholly inside the outer one, so no edges cross and the result
            // is false even though the regions overlap; containment alone does not count.
            Assert.False(ROIGeometry.IsReallyIntersecting(square, inner));
        }

        [Fact]
        public void MovingAVertexAcrossTheRegionMakesItSelfCrossing()
        {
            var square = new List<Point> { new Point(0, 0), new Point(10, 0), new Point(10, 10), new Point(0, 10) };
            // Index 2 is (10,10); pulling it out to (12,12) keeps the square simple.
            Assert.False(ROIGeometry.SelfCrossingIfOneMoved(square, 2, new Point(12, 12)));
            // At (-5,5) the new edge from (10,0) meets the left edge x = 0 at y ≈ 3.3, which lies
            // between 0 and 10, so the outline crosses itself.
            Assert.True(ROIGeometry.SelfCrossingIfOneMoved(square, 2, new Point(-5, 5)));
            // Moving an edge: the edge from its new end to the next vertex crosses another edge.
            var house = new List<Point> { new Point(0, 0), new Point(10, 0), new Point(10, 10), new Point(5, 15), new Point(0, 10) };
            // The moved end at (-5,14) is joined to (10,10), and that edge cuts the roof edge from
            // (0,10) to (5,15) near x ≈ 2.1.
            Assert.True(ROIGeometry.SelfCrossingIfTwoMoved(house, 0, new Point(0, 0), new Point(-5, 14)));
        }
    }

    public class RawRuleTests
    {
        [Fact]
        public void ACopiedRuleKeepsItsScheduleIntervalType()
        {
            // Actions, Activity and Schedule are all set before Clone is called; the check is that
            // intervalType 2 survives the copy.
            var rule = new RawRule { Actions = new RawActions(), Activity = new ServerActivity(), Schedule = new ServerRuleSchedule { daysOfWeek = new bool[7], intervalType = 2 } };
            Assert.Equal(2, rule.Clone().Schedule.intervalType);
        }
    }

    public class EmailRecipientCollectionTests
    {
        /// <summary>
        /// Builds a recipient from a display name and an address.
        /// </summary>
        private static UIEmailRecipient recipient(string name, string address)
        {
            return new UIEmailRecipient { Name = name, Address = address };
        }

        [Fact]
        public void SameAddressKeepsTheLongerName()
        {
            var list = new EmailRecipientCollection();
            list.Add(recipient("Bo", "bo@example.com"));
            // This address differs only in case, so it counts as the same recipient, and the
            // longer name replaces "Bo".
            list.Add(recipient("Bob Smith", "BO@example.com"));
            // A shorter name for an existing address is dropped, which leaves "Bob Smith".
            list.Add(recipient("B", "bo@example.com"));

            Assert.Single(list.Recipients);
            Assert.Equal("Bob Smith", list.Recipients[0].Name);
            // Find takes a name<address> string. The replaced short name no longer matches, and
            // both the name and the address are matched regardless of case.
            Assert.Null(list.Find("Bo<bo@example.com>"));
            Assert.NotNull(list.Find("bob smith<bo@EXAMPLE.com>"));

            var other = new EmailRecipientCollection();
            other.Add(recipient("Robert Smith Senior", "bo@example.com"));
            // Merge does not take the other list's longer name for an address that is already
            // present, so the name stays "Bob Smith".
            list.Merge(other);
            Assert.Equal("Bob Smith", list.Recipients[0].Name);
        }
    }

    public class SearchCriteriaTests
    {
        [Fact]
        public void CriteriaBecomeTheServersIncidentSearch()
        {
            var c = new UISearchCriteria();
            c.AddObjectType((int)ObjectType.PERSON);
            c.AddObjectType((int)ObjectType.VEHICLE);
            // Adding PERSON and VEHICLE and then removing PERSON leaves VEHICLE as the only object
            // type.
            c.RemoveObjectType((int)ObjectType.PERSON);
            // The test expects 5 to reach the server as 300 seconds, a factor of 60.
            c.SetAcknowledgement(5, true);
            c.AddRuleName("Door");
            c.AddCamera(ServerViqID.CreateFromString("7"));
            // The same camera ID added twice is kept once, as the single cameraIDs entry below
            // shows.
            c.AddCamera(ServerViqID.CreateFromString("7"));

            ServerIncidentSearchCriteria raw = c.ConvertToIncidentSearchRaw();
            Assert.Equal((int)ObjectType.VEHICLE, raw.objectTypes);
            Assert.True(raw.useObjectType);
            Assert.Equal(300, raw.acknowledgementDelaySeconds);
            Assert.True(raw.useRuleName);
            Assert.Equal("Door", raw.ruleName);
            Assert.Single(raw.cameraIDs);

            // An empty rule name turns the rule name criterion off instead of searching for an
            // empty name.
            c.AddRuleName("");
            Assert.False(c.ConvertToIncidentSearchRaw().useRuleName);
        }

        [Fact]
        public void SearchTypeDecidesWhichCriteriaApply()
        {
            var c = new UISearchCriteria();
            // IsAllowed depends on Type, so each assignment below changes which criteria are
            // allowed.
            c.Type = SearchType.Configuration;
            Assert.True(c.IsAllowed(SearchCriteria.RuleName));
            c.Type = SearchType.ALL_VIDEO;
            Assert.False(c.IsAllowed(SearchCriteria.AcknowledgeDelay));
            Assert.True(c.IsAllowed(SearchCriteria.SceneChange));
            c.Type = SearchType.ALL_ARCHIVED_VIDEO;
            Assert.False(c.IsAllowed(SearchCriteria.Objects));
            Assert.True(c.IsAllowed(SearchCriteria.Camera));
        }
    }

    public class UITimeZoneTests
    {
        [Fact]
        public void LegacyAndTruncatedCodesFindTheirZone()
        {
            // Init runs only when the zone list is empty, so the test works whether or not the
            // list was already loaded.
            if (UITimeZone.GetList().Count == 0)
                UITimeZone.Init();
            // A short legacy code and a cut-off zone name both resolve to a full zone name, and
            // PST gives a UTC offset of -8.
            Assert.Equal("America/Chicago", UITimeZone.Find("CST").CameraZoneName);
            Assert.Equal("America/Los_Angeles", UITimeZone.Find("America/Los_Ang").CameraZoneName);
            Assert.Equal(-8, UITimeZone.Find("PST").UtcDelta);
            // An unknown name gives null, and converting a time for that zone returns the UTC time
            // unchanged.
            Assert.Null(UITimeZone.Find("Mars/Olympus"));

            var utc = new System.DateTime(2020, 7, 1, 18, 0, 0, System.DateTimeKind.Utc);
            Assert.Equal(utc, UITimeZone.GetCameraTimeFromUtc("Mars/Olympus", utc));
        }
    }

    public class TrainingResultFilterTests
    {
        [Fact]
        public void GeneratedFilterReadsBack()
        {
            // The description passes through the generated MetadataFilter XML and is read back
            // with the general Util deserializer, and Version is expected to be 1.
            string xml = Trainer.GetInstance().GenerateMetadataFilterXML("day 10 / night 4");
            var filter = Util.DeserializeObjectFromXmlString(xml, typeof(MetadataFilter)) as MetadataFilter;
            Assert.NotNull(filter);
            Assert.Equal("day 10 / night 4", filter.Info.Description);
            Assert.Equal(1, filter.Info.Version);
        }
    }
}

namespace FusionView.Tests.UILogic
{
    public class IncidentFilterTests
    {
        [Fact]
        public void SpotShowsItsIncidentsAndCameraFilterMatchesWholeIds()
        {
            var ds = new IncidentsDataSet();
            var ids = new List<ServerViqID>();
            // CameraID holds comma-wrapped lists so that a LIKE pattern with commas on both sides
            // matches a whole ID: ",7," and ",9,7," contain ",7," but ",17," does not.
            foreach (string[] row in new[] { new[] { "c1:5", ",7," }, new[] { "c1:6", ",17," }, new[] { "c1:7", ",9,7," } })
            {
                ServerViqID id = ServerViqID.CreateFromString(row[0]);
                ids.Add(id);
                IncidentsDataSet.IncidentsRow r = ds.Incidents.NewIncidentsRow();
                r.ID = id.ToString();
                r.CameraID = row[1];
                ds.Incidents.Rows.Add(r);
            }
            var spot = new SpotIncidents();
            spot.Table = ds.Incidents;
            // The static filter keeps only the first two rows, selected by ID.
            spot.StaticFilter = IncidentManager.GetInstance().CreateFilterFromIDs(new List<ServerViqID> { ids[0], ids[1] });
            Assert.Equal(2, spot.Count);
            // The dynamic filter applies on top of the static one. Of the two kept rows only c1:5
            // has camera 7; c1:7 matches the pattern but was already excluded.
            spot.DynamicFilter = "CameraID LIKE '%,7,%'";
            Assert.Equal(1, spot.Count);
            // A null ID list yields a filter that matches no row.
            spot.StaticFilter = IncidentManager.GetInstance().CreateFilterFromIDs(null);
            Assert.Equal(0, spot.Count);
        }
    }
}
