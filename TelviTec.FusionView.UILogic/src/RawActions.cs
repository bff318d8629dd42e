using System;
using System.Collections.Generic;
using System.Linq;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The container to hold all of the actions for one Raw data type.
    /// </summary>
    public class RawActions
    {
        private int _actionMask;
        private List<int> _alarmOutputs;

        public RawActions()
        {
            _actionMask = (int)ActionTypesFlags.ActionTypes.None;
            _alarmOutputs = new List<int>();
        }

        /// <summary>
        /// Create the structure with the mask bits.
        /// </summary>
        public RawActions(int actionTypes)
            : this()
        {
            ActionTypes = actionTypes;
        }

        /// <summary>
        /// Create a copy of an action, so it can be edited.
        /// </summary>
        public RawActions(RawActions actions)
        {
            this._actionMask = actions._actionMask;
            if( actions._alarmOutputs != null )
            {
                // A fresh list lets the copy be edited without changing the source; a null source
                // list stays null in the copy.
                this._alarmOutputs = new List<int>();
                foreach (int i in actions._alarmOutputs)
                {
                    this._alarmOutputs.Add(i);
                }
            }
        }

        /// <summary>
        /// Create a deep copy of this class.
        /// </summary>
        public RawActions Clone()
        {
            RawActions a = new RawActions();

            a._actionMask = this._actionMask;
            // The parameterless constructor supplies an empty list, so ids are appended to it;
            // a null list stays null in the copy.
            if (this._alarmOutputs == null) a._alarmOutputs = null;
            else foreach (int i in this._alarmOutputs)
            {
                a._alarmOutputs.Add(i);
            }

            return a;
        }

        /// <summary>
        /// The bitmask of action types
        /// </summary>
        public int ActionTypes
        {
            get { return _actionMask; }
            set { _actionMask = value; }
        }

        /// <summary>
        /// A list containing each alarm output id.
        /// </summary>
        public List<int> AlarmOutputs
        {
            // The list is handed out and replaced by reference, not copied.
            get { return _alarmOutputs; }
            set { _alarmOutputs = value; }
        }

        /// <summary>
        /// Compares two actions and returns true iff they
        /// are entirely identical.
        /// </summary>
        public static bool operator==( RawActions a, RawActions b )
        {
            // The casts to object keep these null tests from calling this operator again.
            if( (object)a == null ) return (((object)b == null)?true:false);
            if (b == null) return false;
            if (object.ReferenceEquals(a, b)) return true;
            if (a._actionMask != b._actionMask) return false;
            // The order of alarm outputs is ignored: equal counts plus each id of a found in b
            // decide equality.
            if( a._alarmOutputs == null || b._alarmOutputs == null ) return a._alarmOutputs == b._alarmOutputs;
            if( a._alarmOutputs.Count != b._alarmOutputs.Count ) return false;
            foreach( int i in a._alarmOutputs )
            {
                if( !b.AlarmOutputs.Contains(i) )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compare two actions for inequality.
        /// </summary>
        public static bool operator !=( RawActions a, RawActions b )
        {
            return ! (a == b);
        }

        /// <summary>
        /// Equals and GetHashCode stay reference-based, so hashed collections and Equals do not use
        /// the comparison made by ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

    }
}
