using System.Windows.Forms;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// Structure to allow a function to return a string and
    /// a bool indicating success, instead of just a string or bool.
    /// Includes an implicit operator to convert a string to a
    /// result string.
    /// </summary>
    public struct ResultString
    {
        public bool OK;
        private string _message;
        public string Message
        {
            get { return _message; }
            // A null value is stored as an empty string, so Message is never null once set through
            // the property or a constructor.
            set { _message = (value == null) ? "" : value; }
        }

        public ResultString(string initialMessage)
        {
            _message = (initialMessage == null) ? "" : initialMessage;
            // Strings converted implicitly always have OK false, so returning a plain string from
            // a ResultString method signals failure.
            OK = false;
        }

        public ResultString(bool ok, string initialMessage)
        {
            _message = (initialMessage == null) ? "" : initialMessage;
            OK = ok;
        }

        // this operator converts string into ResultString automatically.
        //
        public static implicit operator ResultString(string text)
        {
            ResultString temp = new ResultString(text);
            return (temp);
        }
    }
}
