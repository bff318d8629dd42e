using System.Collections.Generic;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// An error to report to the user: a text resource id, its formatted description and, when it
    /// comes from a lower layer (server, camera), that layer's error as the inner error.
    /// </summary>
    public class CyvitixError
    {
        /// <summary>
        /// Failure codes that the server records on a camera that it could not reach.
        /// </summary>
        public enum SystemErrorSubCode
        {
            UNKNOWN = 1,
            CONN_RESETED,
            CONN_CLOSED,
            TIMEOUT
        }

        public string ErrorId = "";
        public string ErrorDescription = "";
        public List<string> Parameters;
        public string InnerErrorDescription = "";
        public string InnerErrorMessage = "";

        /// <summary>
        /// Set for errors that are only written to the log and not shown.
        /// </summary>
        public bool LogOnly;
        public string ErrorDescriptionForLogOnly = "";

        public CyvitixError()
        {
        }

        /// <summary>
        /// The description is the text resource errorId formatted with args; an id that is no
        /// resource is taken as the text itself.
        /// </summary>
        public CyvitixError(string errorId, params object[] args)
        {
            ErrorId = errorId;
            string text = UIText.Get(errorId);
            if (args != null && args.Length > 0)
            {
                try
                {
                    text = string.Format(text, args);
                }
                catch (System.FormatException)
                {
                }
                Parameters = new List<string>();
                foreach (object arg in args)
                    Parameters.Add(arg == null ? "" : arg.ToString());
            }
            ErrorDescription = text;
        }

        /// <summary>
        /// Takes the full description of a lower layer's error as this one's inner description.
        /// </summary>
        public void SetInnerError(CyvitixError inner)
        {
            if (inner == null)
                return;
            InnerErrorDescription = inner.FullErrorDescription;
            InnerErrorMessage = inner.InnerErrorMessage;
        }

        /// <summary>
        /// The description followed by the inner description on a new line, when there is one.
        /// </summary>
        public string FullErrorDescription
        {
            get
            {
                if (string.IsNullOrEmpty(InnerErrorDescription))
                    return ErrorDescription ?? "";
                if (string.IsNullOrEmpty(ErrorDescription))
                    return InnerErrorDescription;
                return ErrorDescription + "\r\n" + InnerErrorDescription;
            }
        }

        public void LogError()
        {
            Logger.GetInstance().WriteError("{0}: {1}", ErrorId,
                LogOnly && !string.IsNullOrEmpty(ErrorDescriptionForLogOnly) ? ErrorDescriptionForLogOnly : FullErrorDescription);
        }

        public override string ToString()
        {
            return FullErrorDescription;
        }
    }
}
