/*
 * Keeps the client's incidents in a single table named Incidents, keyed by the string ID column.
 * The table overrides DataTable's row factory so that every row it creates is an IncidentsRow.
 * Callers get a detached row from NewIncidentsRow, copy an incident into it with Fill, and add it
 * to Rows. FindByID then looks it up through the primary key.
 */
using System;
using System.Data;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The incidents the client knows, one row each, for the incident grids. Row filters use the
    /// column names: CameraID holds ",id1,id2," so a camera is matched with LIKE '%,id,%'.
    /// </summary>
    public class IncidentsDataSet : DataSet
    {
        /// <summary>
        /// This one instance is added to Tables in the constructor, so Incidents and
        /// Tables["Incidents"] return the same table.
        /// </summary>
        private IncidentsDataTable _incidents = new IncidentsDataTable();

        public IncidentsDataSet()
        {
            DataSetName = "IncidentsDataSet";
            Tables.Add(_incidents);
        }

        public IncidentsDataTable Incidents
        {
            get { return _incidents; }
        }

        public class IncidentsDataTable : DataTable
        {
            public IncidentsDataTable() : base("Incidents")
            {
                Columns.Add("ID", typeof(string));
                Columns.Add("CameraID", typeof(string));
                Columns.Add("CameraName", typeof(string));
                Columns.Add("RuleName", typeof(string));
                Columns.Add("TimeStamp", typeof(DateTime));
                Columns.Add("Duration", typeof(string));
                Columns.Add("ObjectType", typeof(int));
                Columns.Add("Activity", typeof(int));
                Columns.Add("Acknowledged", typeof(bool));
                Columns.Add("FalseAlarm", typeof(bool));
                Columns.Add("Restored", typeof(bool));
                Columns.Add("Active", typeof(bool));
                Columns.Add("Incident", typeof(object));
                // The key lets Rows.Find work and makes adding a second row with the same ID throw
                // a ConstraintException.
                PrimaryKey = new DataColumn[] { Columns["ID"] };
            }

            public IncidentsRow FindByID(string id)
            {
                // Rows.Find returns null when no row has this key, and the as-cast passes that
                // null through.
                return Rows.Find(id) as IncidentsRow;
            }

            public IncidentsRow NewIncidentsRow()
            {
                // NewRow goes through NewRowFromBuilder, so the cast holds; the row stays detached
                // until it is added to Rows.
                return (IncidentsRow)NewRow();
            }

            protected override Type GetRowType()
            {
                return typeof(IncidentsRow);
            }

            /// <summary>
            /// Together with GetRowType, this makes the DataTable build IncidentsRow instead of a
            /// plain DataRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new IncidentsRow(builder);
            }
        }

        public class IncidentsRow : DataRow
        {
            internal IncidentsRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// These getters cast directly, so reading a column that is still DBNull throws
            /// InvalidCastException; only Incident uses as and yields null.
            /// </summary>
            public string ID { get { return (string)this["ID"]; } set { this["ID"] = value; } }
            public string CameraID { get { return (string)this["CameraID"]; } set { this["CameraID"] = value; } }
            public int Activity { get { return (int)this["Activity"]; } set { this["Activity"] = value; } }
            public bool Acknowledged { get { return (bool)this["Acknowledged"]; } set { this["Acknowledged"] = value; } }
            public bool FalseAlarm { get { return (bool)this["FalseAlarm"]; } set { this["FalseAlarm"] = value; } }
            public UIIncident Incident { get { return this["Incident"] as UIIncident; } set { this["Incident"] = value; } }

            /// <summary>Copies the incident's shown values into the row.</summary>
            public void Fill(UIIncident incident)
            {
                // The ID is turned into a string to match the key column's type.
                this["ID"] = incident.ID.ToString();
                this["CameraID"] = incident.CameraIdString;
                this["CameraName"] = incident.CameraName;
                this["RuleName"] = incident.RuleName;
                this["TimeStamp"] = incident.CameraStartTime;
                this["Duration"] = incident.GetDurationString();
                this["ObjectType"] = incident.ObjectType;
                this["Activity"] = incident.Activity;
                this["Acknowledged"] = incident.Acknowledged;
                this["FalseAlarm"] = incident.FalseAlarm;
                this["Restored"] = incident.Restored;
                // Only a value equal to true is stored as true; anything else becomes false.
                this["Active"] = incident.Active == true;
                // The row keeps the incident object itself, which the Incident property hands
                // back.
                this["Incident"] = incident;
            }
        }
    }

    /// <summary>
    /// The incidents of one timeline spot (SelectIncident), a view over the same table whose
    /// static filter picks the spot's incident IDs.
    /// </summary>
    public class SpotIncidents : IncidentsDataView
    {
    }
}
