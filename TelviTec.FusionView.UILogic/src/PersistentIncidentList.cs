/*
 * Serializable records that pair a ServerIncident with the time it was reported. They are gathered
 * in a list that also carries a version number, and Count reads the size of that list.
 */
using System;
using System.Collections.Generic;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    [Serializable()]
    public class PersistentIncident
    {
        public DateTime ReportedTime;
        public ServerIncident RawIncident;
    }

    [Serializable()]
    public class PersistentIncidentList
    {
        public List<PersistentIncident> Incidents = new List<PersistentIncident>();

        public int Version;

        public int Count
        {
            get
            {
                return Incidents.Count;
            }
        }
    }
}
