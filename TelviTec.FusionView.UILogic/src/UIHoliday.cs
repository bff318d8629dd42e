using System;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// One holiday of a camera's holiday schedule: a named span of time. Serializable to XML
    /// (the holidays window exports and imports lists of them).
    /// </summary>
    public class UIHoliday
    {
        public UIHoliday()
        {
        }

        public UIHoliday(DateTime start, DateTime end, string description)
        {
            Start = start;
            End = end;
            Description = description;
        }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Description { get; set; }

        /// <summary>The holidays list shows the description in its Name column.</summary>
        public string Name
        {
            get { return Description; }
        }

        /// <summary>Two holidays are the same when they cover the same span.</summary>
        public static bool operator ==(UIHoliday a, UIHoliday b)
        {
            if (ReferenceEquals(a, b)) return true;
            if ((object)a == null || (object)b == null) return false;
            return a.Start == b.Start && a.End == b.End;
        }

        public static bool operator !=(UIHoliday a, UIHoliday b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj as UIHoliday;
        }

        public override int GetHashCode()
        {
            return Start.GetHashCode() ^ End.GetHashCode();
        }
    }
}
