using System.Linq;
using System.Net;

namespace ARSoft.Tools.Net.Dns
{
    /// <summary>
    /// Dns SPF record encodes authentication and rejection of email from forged / spam addresses.
    /// </summary>
    public class SpfRecord : TxtRecord
    {
        /// <summary>
        /// Used when parsing a record from wire data; the text is filled in afterwards by the
        /// inherited TXT parsing.
        /// </summary>
        internal SpfRecord()
        { }

        /// <summary>
        /// Creates a new SPF record.
        /// </summary>
        /// <param name="name">The domain name of the record.</param>
        /// <param name="timeToLive">The TTL of the record.</param>
        /// <param name="textData">The authentication text.</param>
        public SpfRecord(string name, int timeToLive, string textData) :
            base(name, RecordType.Spf, RecordClass.Internet, timeToLive, textData)
        { }
    }
}
