/*
 * Wraps a long rule group id with value equality: the operators, Equals and the IEquatable method
 * all treat two different instances as equal only when they hold the same nonzero value.
 */
using System;

namespace TelviTec.FusionView.UILogic
{
    public class RuleGroupID : IEquatable<RuleGroupID>
    {
        public RuleGroupID(long groupId)
        {
            _groupId = groupId;
        }

        public long Value
        {
            get { return _groupId; }
            set { _groupId = value; }
        }

        public static bool operator ==(RuleGroupID a, RuleGroupID b)
        {
            if ((object) a == null) return ((object) b == null);

            if (b == null) return false;

            if (object.ReferenceEquals(a, b)) return true;

            // Zero acts as an unset id, so 5 and 5 match but two separate instances holding 0 do
            // not; one instance still equals itself through the reference check above.
            return a._groupId == b._groupId && a._groupId != 0;
        }

        public static bool operator !=(RuleGroupID a, RuleGroupID b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return string.Format("{0}", _groupId);
        }

        public override int GetHashCode()
        {
            // Two zero ids hash alike yet compare unequal, which hash-based collections allow.
            return _groupId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var a = obj as RuleGroupID;
            // A null argument or one of another type becomes null here, so the comparison returns
            // false.
            return this == a;
        }

        #region IEquatable<RuleGroupID> Members

        /// <summary>
        /// Explicit implementation, reached only through an IEquatable&lt;RuleGroupID&gt;
        /// reference; it keeps the same nonzero rule as the operator.
        /// </summary>
        bool IEquatable<RuleGroupID>.Equals(RuleGroupID other)
        {
            if (other == null) return false;

            if (object.ReferenceEquals(this, other)) return true;

            return _groupId == other._groupId && other._groupId != 0;
        }

        #endregion

        long _groupId;
    }
}
