using System;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// An exception that carries a CyvitixError, so that the catcher can show or log it.
    /// </summary>
    public class CyvitixException : Exception
    {
        public CyvitixError Error { get; private set; }

        public CyvitixException(CyvitixError error)
            : base(error == null ? "" : error.FullErrorDescription)
        {
            Error = error ?? new CyvitixError();
        }

        public CyvitixException(string errorId, params object[] args)
            : this(new CyvitixError(errorId, args))
        {
        }
    }

    /// <summary>
    /// A CyvitixException the program can't go on after: the app shows only its message (no stack
    /// trace) before it terminates.
    /// </summary>
    public class CyvitixAccessException : CyvitixException
    {
        public CyvitixAccessException(string errorId, params object[] args)
            : base(errorId, args)
        {
        }
    }
}
