using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TelviTec.FusionView.Utilities
{
    #region ResultString
    /// <summary>
    /// Bundles a success flag with a message; both constructors turn a null message into an empty
    /// string.
    /// </summary>
    public struct ResultString
    {
        public bool OK;

        private string _message;
        /// <summary>
        /// The setter stores null as an empty string, so reads after any assignment return a
        /// non-null string.
        /// </summary>
        public string Message { get { return _message; } set { _message = value == null ? "" : value; } }

        public ResultString(string initialMessage)
        {
            _message = initialMessage == null ? "" : initialMessage;
            OK = false;
        }

        public ResultString(bool ok, string initialMessage)
        {
            _message = initialMessage == null ? "" : initialMessage;
            OK = ok;
        }

        /// <summary>
        /// Lets a plain string be returned as a failure, for example ResultString r = "timeout"
        /// gives OK false and Message "timeout".
        /// </summary>
        static public implicit operator ResultString(string text)
        {
            return new ResultString(text);
        }

    }
    #endregion

    #region RefBool
    /// <summary>
    /// A class wrapper, so several holders can share one bool and see each other's changes.
    /// </summary>
    public class RefBool
    {
        public bool Indeed { get { return val; } set { val = value; } }
        private bool val;
    }
    #endregion

    #region RefInt
    /// <summary>
    /// Same as RefBool, for an int.
    /// </summary>
    public class RefInt
    {
        private int val;
        public int Value { get { return val; } set { val = value; } }
    }
    #endregion

    #region BoundingBox
    public class BoundingBox
    {
        public ushort ObjectType;
        public int TargetId;
        public Rect Box;
        public float Confidence;
    }
    #endregion

    #region RareDelegator
    /// <summary>
    /// Holds only state: a timer, a handler, the last time and an executed flag, with no behaviour
    /// of its own.
    /// </summary>
    public class RareDelegator
    {
        public DateTime LastTime;
        public DispatcherTimer Timer;
        public GenericEventHandler Handler;
        public bool Executed;
    }
    #endregion
}
