/*
 * Holds a start and end time of day for the UI and converts them to and from a ServerTimeInterval,
 * which carries only hours and minutes. The text properties format and parse the two times with
 * the current culture's short time pattern. ConvertFromRaw keeps the raw object, and ConvertToRaw
 * writes back into it. Equality and hashing compare the full start and end values.
 */
using System;
using System.Globalization;

using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    public class UITimeInterval
    {
        // Member variables
        ServerTimeInterval _rawInterval;
        /// <summary>
        /// The date and seconds are never sent to the server, but they still count in equality and
        /// hashing.
        /// </summary>
        DateTime _startTime;
        DateTime _endTime;

        // Accessor methods
        public String StartText
        {
            get { return _startTime.ToString("t", CultureInfo.CurrentCulture); }
            // ParseExact throws FormatException if the text doesn't match the pattern, and because
            // the pattern has no date, the result carries the current date.
            set { _startTime = DateTime.ParseExact(value, "t", CultureInfo.CurrentCulture); }
        }

        public String EndText
        {
            get { return _endTime.ToString("t", CultureInfo.CurrentCulture); }
            set { _endTime = DateTime.ParseExact(value, "t", CultureInfo.CurrentCulture); }
        }

        public DateTime StartTime { get { return _startTime; } set { _startTime = value; } }
        public DateTime EndTime { get { return _endTime; } set { _endTime = value; } }

        // Constructors
        public UITimeInterval()
        {
            // These keep today's date and seconds, so this instance is unequal to one built from a
            // raw interval with the same hour and minute.
            _startTime = DateTime.Now;
            _endTime = DateTime.Now;
        }
        public UITimeInterval(ServerTimeInterval interval)
        {
            ConvertFromRaw(interval);
        }

        public ServerTimeInterval ConvertToRaw()
        {
            // Reuses the object given to the constructor or ConvertFromRaw, so that caller's
            // instance is changed in place.
            if (null == _rawInterval)
            {
                _rawInterval = new ServerTimeInterval();
            }
            _rawInterval.startHour = (int)(short)_startTime.Hour;
            _rawInterval.startMinute = (int)(short)_startTime.Minute;
            _rawInterval.endHour = (int)(short)_endTime.Hour;
            _rawInterval.endMinute = (int)(short)_endTime.Minute;

            return _rawInterval;
        }

        public void ConvertFromRaw(TelviTec.WebServiceProxy.ServerTimeInterval rawInterval)
        {
            _rawInterval = rawInterval;
            // The date is fixed at 1 January of year 1 with zero seconds, and an hour outside 0–23
            // or minute outside 0–59 throws ArgumentOutOfRangeException.
            _startTime = new DateTime(1, 1, 1, rawInterval.startHour, rawInterval.startMinute, 0);
            _endTime = new DateTime(1, 1, 1, rawInterval.endHour, rawInterval.endMinute, 0);
        }

        // Comparators
		public static bool operator ==(UITimeInterval a, UITimeInterval b)
		{
            // If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}
			
			// If one is null, but not both, return false.
            if ((null == (object)a) || (null == (object)b))
            {
                return false;
            }
			
			// Now we know neither are null.  Compare values.
			return (a._startTime == b._startTime) &&
			       (a._endTime == b._endTime);
		}
		
		public static bool operator !=(UITimeInterval a, UITimeInterval b)
		{
			return !(a == b);
		}
		
		public override bool Equals(object obj)
		{
			// If parameter cannot be cast to UITimeInterval return false.
			UITimeInterval p = obj as UITimeInterval;
			if (System.Object.ReferenceEquals(p, null))
			{
				return false;
			}

			// Return true if they are the same object
			if (System.Object.ReferenceEquals(this, p))
			{
				return true;
			}

			// Return false if the types differ
			if(GetType() != p.GetType())
			{
				return false;
			}
			
			return (_startTime == p._startTime) && (_endTime == p._endTime);
		}
		
		// override object.GetHashCode
		public override int GetHashCode()
		{
			// The arithmetic wraps on overflow, and it uses the same fields as Equals, so equal
			// intervals hash alike.
			return unchecked(_startTime.GetHashCode() * 31 + _endTime.GetHashCode());
		}
	}
}
