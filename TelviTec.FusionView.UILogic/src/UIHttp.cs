/*
 * Builds, sends and reads HTTP requests to cameras and video servers, and holds the IP, subnet,
 * port and host-name checks that go with them. Nearly every request passes through the same steps:
 * credentials come from CreateNetworkCredential, the one-shot preauthentication flag is checked by
 * mayPreauthenticate, and the shared KeepAlive and CameraHttpVersion settings are applied.
 * Initialize must run first, because it creates the managers and the credential and host
 * collections that those steps read and lock. Reboot and upload paths call
 * forbidNextPreauthenticate so that the next request to the same host sends no credentials up
 * front. The LongPost methods share one static socket and must be called in the order open,
 * chunks, close.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;
using System.Security.Cryptography.X509Certificates;
using TelviTec.WebServiceProxy;
using System.Net.Sockets;

using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;
using TelviTec.PSIA;

namespace TelviTec.FusionView.UILogic
{
public class UIHttp
{
    #region Fields ==============================================================
    /// <summary>
    /// Copied into every HttpWebRequest built here. It is public and static, so one assignment
    /// changes every later request in the process.
    /// </summary>
    public static bool KeepAlive = true;
    /// <summary>
    /// Becomes ServicePointManager.DefaultConnectionLimit in Initialize. That is the number of
    /// concurrent connections allowed per host for service points created afterwards.
    /// </summary>
    private const int MAX_CONNECTIONS = 24;
    /// <summary>
    /// 60 * 1000 * 5 = 300,000 ms, so a pooled connection may sit idle for five minutes before it
    /// is dropped.
    /// </summary>
    private const int MAX_IDLE_MILLISECONDS = (60 * 1000 * 5);
    /// <summary>
    /// Default for GetXml. SimpleGet multiplies by 1000, so the request timeout becomes 60,000 ms.
    /// </summary>
    private const int TIMEOUT_FOR_GET_XML_IN_SECONDS = 60;
    /// <summary>
    /// Stamped on every request built here, including the downloads. The comments in PutXml explain
    /// the reason for using HTTP/1.0.
    /// </summary>
    public static Version CameraHttpVersion = HttpVersion.Version10;
    private static Logger _log = Logger.GetInstance();
    /// <summary>
    /// Spacing that Postpone enforces between consecutive callers, in milliseconds.
    /// </summary>
    private const int POSTPONE_MILLISECONDS = 200;
    /// <summary>
    /// Guards _lastPostponed. The time is read and advanced together under this lock, so two
    /// threads never claim the same slot.
    /// </summary>
    private static object _postponerLocker = new object();
    /// <summary>
    /// Starting at MinValue makes the first Postpone call fall into the resync branch, so it never
    /// sleeps.
    /// </summary>
    private static DateTime _lastPostponed = DateTime.MinValue;
    /// <summary>
    /// Hosts, as returned by GetIpAddress, whose next request must not preauthenticate. Entries are
    /// one-shot: mayPreauthenticate removes a host the first time it sees it.
    /// </summary>
    private static HashSet<string> _recentlyUpgradedIpAddresses;
    private static Dictionary<string, KeyValuePair<string, string>> _specialCredentials;
    /// <summary>
    /// Per-camera credentials keyed by base URL. They are the second choice in
    /// CreateNetworkCredential, used only when no special entry matches.
    /// </summary>
    private static Dictionary<string, KeyValuePair<string, string>> _knownCredentials;
    /// <summary>
    /// The single connection used by OpenLongPost, SendChunk and CloseLongPost. A second
    /// OpenLongPost replaces it, so only one long post can be active at a time.
    /// </summary>
    private static Socket _socket;

    /// <summary>
    /// Singletons assigned in Initialize. They stay null until then, and credential lookups
    /// dereference _sm.
    /// </summary>
    private static DataManager _dm;
    private static SecurityManager _sm;
    private static WebServiceWrapper _wsw;
    #endregion ===================================================================

    #region Initialization ======================================================

    /// <summary>
    /// Must run before any credential, preauthentication or reboot call, because those read the
    /// managers and lock the collections created here. Calling it again replaces the dictionaries
    /// and discards every stored special and known credential.
    /// </summary>
    public static void Initialize()
    {
        _dm = DataManager.GetInstance();
        _sm = SecurityManager.GetInstance();
        _wsw = WebServiceWrapper.GetInstance();

        ServicePointManager.ServerCertificateValidationCallback += AcceptAllCertificatePolicy;
        // Zero lifts the cap on how many ServicePoint objects, one per host, the process may keep.
        ServicePointManager.MaxServicePoints = 0;
        ServicePointManager.MaxServicePointIdleTime = MAX_IDLE_MILLISECONDS;
        ServicePointManager.DefaultConnectionLimit = MAX_CONNECTIONS;

        _recentlyUpgradedIpAddresses = new HashSet<string>();
        _knownCredentials = new Dictionary<string, KeyValuePair<string, string>>();
        _specialCredentials = new Dictionary<string, KeyValuePair<string, string>>();

        // Writes the list of authentication modules to the verbose log once at startup.
        DisplayRegisteredModules();
    }

    static bool AcceptAllCertificatePolicy(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        return true;
    }

    #endregion ==================================================================

    #region URL helpers =========================================================
    public static string GetUrlPrefix(string url)
    {
        if (String.IsNullOrEmpty(url))
        {
            return "";
        }

        Uri uri = new Uri(url);
        String prefix = uri.GetLeftPart(UriPartial.Authority);
        return prefix;
    }

    /// <summary>
    /// Returns the Uri host part, which may be a host name rather than an IP address. A null or
    /// unparsable URL is logged and yields "", which then acts as an ordinary key in the
    /// preauthentication set.
    /// </summary>
    public static string GetIpAddress(string url)
    {
        string ipAddress = "";
        try
        {
            Uri uri = new Uri(url);
            ipAddress = uri.Host;
        }
        catch (Exception ex)
        {
            _log.WriteError("Failed to get IP Address for URL: {0} Exception: {1}",
                        url, ex.ToString());
        }
        return ipAddress;
    }

    /// <summary>
    /// Uri.Port supplies the scheme default, 80 or 443, when the URL gives no explicit port. Empty
    /// input returns 0, and a malformed URL throws.
    /// </summary>
    public static int GetPort(string url)
    {
        if (String.IsNullOrEmpty(url))
        {
            return 0;
        }

        Uri uri = new Uri(url);
        return uri.Port;
    }
    #endregion ==================================================================

    #region HTTP SETUP ==========================================================

    /// <summary>
    /// Thin wrapper over CreateNetworkCredential. It throws the same not-authenticated exception
    /// when no user name can be found.
    /// </summary>
    public static ICredentials MakeCredential(string url)
    {
        return CreateNetworkCredential(url);
    }

    /// <summary>
    /// Registers the credential only for the Digest scheme on this exact URI. It returns null when
    /// no credential is produced or when anything throws, including the not-authenticated
    /// exception, so callers must handle null.
    /// </summary>
    public static CredentialCache CreateCredentialCache(string url)
    {
        CredentialCache credentials = null;
        try
        {
            Uri uri = new Uri(url);
            NetworkCredential networkCredential = CreateNetworkCredential(url);
            if (networkCredential != null)
            {
                credentials = new CredentialCache();
                credentials.Add(uri, "Digest", networkCredential);
            }
        }
        catch (Exception ex)
        {
            _log.WriteError("Failed to create credential cache for url: " + url +
        "  Exception: " + ex.Message);
        }
        return credentials;
    }

    public static NetworkCredential CreateNetworkCredential(string url)
    {
        NetworkCredential credentials = null;

        string user = _sm.CurrentLoginUsername;
        string password = _sm.CurrentLoginPassword;

        KeyValuePair<string, string> kvp = GetSpecialCredentialsForHost(url);
        // The lookup returns ("", "") when no entry exists, so an empty Key is how "no override"
        // is detected.
        if (kvp.Key != "")
        {
            user = kvp.Key;
            password = kvp.Value;
        }
        else
        {
            kvp = GetKnownCredentialsForHost(url);
            if (kvp.Key != "")
            {
                user = kvp.Key;
                password = kvp.Value;
            }
        }

        // Checked after the overrides, so a special or known entry can supply a user even when
        // nobody is logged in.
        if ((user == null) || (user == ""))
        {
            throw new Exception(Resources.UIText.Get("SrvErrNotAuthenticated"));
        }
        // A null URL becomes "". The Uri constructor below then throws on it, the exception is
        // caught, and the method returns null.
        if (url == null)
        {
            url = "";
        }

        // A null password yields a null credential rather than an exception. UploadFile and
        // UploadFileToVideoServer turn that null into a thrown exception.
        if (password == null)
        {
            _log.WriteError("Password was null for User: " + user);
            return null;
        }

        try
        {
            // The Uri is built only so that an unparsable URL lands in the catch. That path logs
            // and returns null.
            Uri uri = new Uri(url);
            credentials = new NetworkCredential(user, password);
        }
        catch (Exception ex)
        {
            _log.WriteError("Failed to create NetworkCredential for url: " + url +
             "  User: " + user + "  Exception: " + ex.Message);
        }

        return credentials;
    }

    // We are postponing GETS to newly discovered cameras.
    // By discovered at I mean we found the camera but at this point
    // we have not seen yet if we can talk to it.
    // So, some connections will fail or hang.
    // The hangs are expensive, they can hang up to 4 minutes.
    // Even the not so expensive ones are just a waste and noise.
    //
    // This is needed for FND-2581,
    // but it does not solve a bug.

    public static void Postpone()
    {
        // Spaces callers POSTPONE_MILLISECONDS apart. The first call finds the slot in the past,
        // resyncs to now and does not sleep. A second call right after reserves now+200 ms and
        // sleeps about 200 ms, and a third reserves now+400 ms and sleeps about 400 ms.
        double sleep = 0;
        lock (_postponerLocker)
        {
            // Each caller claims the next slot 200 ms after the previous one, even when the sleep
            // below is still pending for earlier callers.
            _lastPostponed = _lastPostponed.AddMilliseconds(POSTPONE_MILLISECONDS);
            if (DateTime.Now < _lastPostponed)
            {
                sleep = (_lastPostponed - DateTime.Now).TotalMilliseconds;
            }
            else
            {
                // When the last slot is already in the past, the schedule restarts at now. Idle
                // time therefore builds up no credit that would let a burst pass without spacing.
                _lastPostponed = DateTime.Now;
            }
        }

        if (sleep > 0)
        {
            // The sleep happens outside the lock, so other threads can reserve later slots
            // meanwhile. The fractional milliseconds are truncated, and 2 ms is added on top.
            System.Threading.Thread.Sleep((int)sleep + 2);
        }
    }

    #endregion ==================================================================

    #region HTTP GET/PUT/POST ===================================================

    /// <summary>
    /// Returns the trimmed response body, or "" on any failure. Request errors are logged, never
    /// thrown. Setting quiet suppresses both the success log and the error log.
    /// </summary>
    public static string SimpleGet(string url, int timeoutInSeconds, bool quiet = false,
                                    bool useCredentials = true, bool preAutenticate = true,
                                    string accept = "*/*")
    {
        long startTicks = DateTime.Now.Ticks;
        string result = "";
        try
        {
            // Built inside the try, so a bad URL or a missing login also produces "" instead of an
            // exception.
            HttpWebRequest request = MakeWebRequestForDownload(url, timeoutInSeconds, useCredentials, preAutenticate, accept);

            WebResponse response = request.GetResponse();

            Stream stream = response.GetResponseStream();

            StreamReader reader = new StreamReader(stream);
            result = reader.ReadToEnd();
            if (result != null)
                result = result.Trim();

            stream.Close();
            reader.Close();
            response.Close();

            if (result == null) { result = ""; };
            if (!quiet)
            {
                // A tick is 100 ns, so there are 10,000 per millisecond. For example, 25,000,000
                // elapsed ticks log as "2,500" ms.
                long elapsed = (DateTime.Now.Ticks - startTicks) / TimeSpan.TicksPerMillisecond;
                _log.WriteVerbose("SimpleGet: {0} - OK took {1} msec", url, elapsed.ToString("N0"));
            }
        }
        catch (Exception ex)
        {
            if (!quiet)
            {
                long elapsed = (DateTime.Now.Ticks - startTicks) / TimeSpan.TicksPerMillisecond;
                _log.WriteError("SimpleGet: {0} - BAD took {2} msec - Exception: {1} ", url, ex.Message, elapsed.ToString("N0"));
            }
        }
        return result;
    }

    /// <summary>
    /// WebClient.UploadString sends a POST with an empty body. None of the version, keep-alive or
    /// timeout settings used elsewhere are applied here. MakeCredential runs outside the try, so
    /// its exceptions reach the caller without being logged.
    /// </summary>
    public static string SimplePost(string url)
    {
        WebClient request = new WebClient();

        request.Credentials = MakeCredential(url);

        string result = "";
        try
        {
            result = request.UploadString(url, "");
        }
        catch (Exception ex)
        {
            _log.WriteError("POST: {0}", ex.Message);
            // The failure is rethrown as a plain Exception that carries only the message.
            throw new Exception(ex.Message);
        }
        if (result == null) { result = ""; }
        return result;
    }

    public static string GetXml(string url, int timeoutInSeconds = TIMEOUT_FOR_GET_XML_IN_SECONDS, bool quiet = false,
                        bool useCredentials = true, bool preAutenticate = true)
    {
        return SimpleGet(url, timeoutInSeconds, quiet, useCredentials, preAutenticate);
    }

    /// <summary>
    /// Sends the XML as the body of the given method, PUT by default, and returns the trimmed
    /// response text. Any failure is logged and rethrown as CyvitixException.
    /// </summary>
    public static string PutXml(string url, string xml, string method = "PUT", bool rethrow = false)
    {
        string result = "";
        string action = method + "XML";
        // The body is later encoded as UTF-8, so a serializer's utf-16 declaration is rewritten to
        // match the bytes actually sent.
        xml = xml.Replace("encoding=\"utf-16\"?>", "encoding=\"utf-8\"?>");
        // Turns the escaped references &#x1;, &#x2; and &#x3; into literal <br />, <![CDATA[ and
        // ]]> markup before the text is logged and sent.
        xml = xml.Replace("&#x1;", "<br />");
        xml = xml.Replace("&#x2;", "<![CDATA[");
        xml = xml.Replace("&#x3;", "]]>");
        // Logged before stripping, with the first password element masked. The body actually sent
        // keeps the real password.
        _log.WriteVerbose(action + ": {0}: {1}", url, protectValue(xml));

        xml = stripXML(xml);

        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            request.Credentials = MakeCredential(url);
            // Reading the flag also consumes it. A host marked by forbidNextPreauthenticate
            // preauthenticates again from the request after this one.
            request.PreAuthenticate = mayPreauthenticate(url);

            //We currently use PUT/POST to change camera configurations.
            //Using Version11 and KepAlive=true has some strange results.
            //If the payload is rejected for some reason; we might get a timeout and/or an exception.
            //Subsequently, unless we call HttpWebRequest.Abort() we are pretty much dead.
            //Using Version10 and KeepAlive=false works like a charm.  It costs a little more
            //resource wise; the payload happens 1 out of 10000, so it is affordable.
            request.ProtocolVersion = CameraHttpVersion;
            request.KeepAlive = KeepAlive;
            request.Headers.Set("Pragma", "no-cache");
            request.ContentType = "text/xml";
            request.Method = method;
            // 1000 * 90 = 90,000 ms.
            request.Timeout = 1000 * 90; // 90 Seconds

            // We should not be constantly exchanging TCP/IP packets for 100-Continue
            // The server responds 417 Expectation Failed and tries again.
            request.ServicePoint.Expect100Continue = false;

            // ContentLength must be the UTF-8 byte count, not the character count. A character
            // such as "é" takes two bytes.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(xml);
            request.ContentLength = bytes.Length;

            Stream stream = request.GetRequestStream();
            stream.Write(bytes, 0, bytes.Length);

            WebResponse response = request.GetResponse();

            Stream resultStream = response.GetResponseStream();

            StreamReader reader = new StreamReader(resultStream);
            result = reader.ReadToEnd().Trim();

            stream.Close();
            resultStream.Close();
            reader.Close();
            response.Close();
            if (result == null) { result = ""; }
        }
        catch (Exception ex)
        {
            _log.WriteError(action + ": {0} - Exception: {1}", url, ex.Message);
            // GetResponse reports HTTP error statuses as WebException, so those also end up here.
            // They are rethrown as CyvitixException with only the message.
            throw new CyvitixException(ex.Message);
        }
        return result;
    }

    /// <summary>
    /// Posts raw bytes as application/octet-stream. The response is closed without its body being
    /// read, and any failure is logged and rethrown as CyvitixException.
    /// </summary>
    public static void PostData(string url, byte[] bytes, int forceLength = 0)
    {
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            request.Credentials = MakeCredential(url);
            request.PreAuthenticate = mayPreauthenticate(url);

            //We currently use PUT/POST to change camera configurations.
            //Using Version11 and KepAlive=true has some strange results.
            //If the payload is rejected for some reason; we might get a timeout and/or an exception.
            //Subsequently, unless we call HttpWebRequest.Abort() we are pretty much dead.
            //Using Version10 and KeepAlive=false works like a charm.  It costs a little more
            //resource wise; the payload happens 1 out of 10000, so it is affordable.
            request.ProtocolVersion = CameraHttpVersion;
            request.KeepAlive = KeepAlive;
            request.Headers.Set("Pragma", "no-cache");
            request.ContentType = "application/octet-stream";
            if (forceLength > 0) { request.ContentLength = forceLength; };

            request.Method = "POST";
            // 1000 * 90 = 90,000 ms, the same limit as PutXml.
            request.Timeout = 1000 * 90; // 90 Seconds

            // We should not be constantly exchanging TCP/IP packets for 100-Continue
            // The server responds 417 Expectation Failed and tries again.
            request.ServicePoint.Expect100Continue = false;

            request.ContentLength = bytes.Length;

            Stream stream = request.GetRequestStream();
            stream.Write(bytes, 0, bytes.Length);

            WebResponse response = request.GetResponse();

            Stream resultStream = response.GetResponseStream();

            StreamReader reader = new StreamReader(resultStream);

            stream.Close();
            resultStream.Close();
            reader.Close();
            response.Close();
            stream.Close();
        }
        catch (Exception ex)
        {
            _log.WriteError("POSTDATA: {0} - Exception: {1}", url, ex.Message);
            throw new CyvitixException(ex.Message);
        }
    }

    /// <summary>
    /// Posts a form body and returns the trimmed response. There is no try/catch, so credential,
    /// network and HTTP errors all propagate to the caller unlogged.
    /// </summary>
    public static string PostWithParameters(string url, string parameters)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

        request.Credentials = MakeCredential(url);
        request.PreAuthenticate = mayPreauthenticate(url);

        //We currently use PUT/POST to change camera configurations.
        //Using Version11 and KepAlive=true has some strange results.
        //If the payload is rejected for some reason; we might get a timeout and/or an exception.
        //Subsequently, unless we call HttpWebRequest.Abort() we are pretty much dead.
        //Using Version10 and KeepAlive=false works like a charm.  It costs a little more
        //resource wise; the payload happens 1 out of 10000, so it is affordable.
        request.ProtocolVersion = CameraHttpVersion;
        request.KeepAlive = KeepAlive;
        request.Headers.Set("Pragma", "no-cache");
        request.ContentType = "application/x-www-form-urlencoded";
        request.Method = "POST";
        request.Timeout = 1000000; // 1000 Seconds

        // We should not be constantly exchanging TCP/IP packets for 100-Continue
        // The server responds 417 Expectation Failed and tries again.
        request.ServicePoint.Expect100Continue = false;

        // ASCII turns any non-ASCII character into '?', so parameters are expected to be already
        // percent-encoded, for example "a=1&b=x%20y".
        byte[] bytes = System.Text.Encoding.ASCII.GetBytes(parameters);
        request.ContentLength = bytes.Length;

        Stream stream = request.GetRequestStream();
        stream.Write(bytes, 0, bytes.Length);

        WebResponse response = request.GetResponse();

        Stream resultStream = response.GetResponseStream();

        StreamReader reader = new StreamReader(resultStream);
        string result = reader.ReadToEnd().Trim();

        stream.Close();
        resultStream.Close();
        reader.Close();
        response.Close();
        if (result == null) { result = ""; }

        return result;
    }

    /// <summary>
    /// Returns "" on success, or an error message. FileMode.Create overwrites an existing file. The
    /// outcome is written to the system log whether it succeeded or not.
    /// </summary>
    public static string DownloadFile(string url, string file, int timeout)
    {
        byte[] bytes = null;
        string result = DownloadFileToByteArray(url, out bytes, timeout);
        // The file is written only when the download reported no error and produced a buffer.
        if (result == "")
        {
            if (bytes != null)
            {
                try
                {
                    using (BinaryWriter writer = new BinaryWriter(File.Open(file, FileMode.Create)))
                    {
                        writer.Write(bytes);
                        writer.Close();
                    }
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                }
            }
        }

        if (result == null) { result = ""; };
        _log.WriteSystem("GET {0} --- TO: {1} --- {2}", url, file, result);
        return result;

    }

    /// <summary>
    /// On success byteArray holds the whole body and the return is "". A failed request leaves
    /// byteArray null and returns the exception message, and an empty URL returns a localized
    /// invalid-parameter message.
    /// </summary>
    public static string DownloadFileToByteArray(string url, out byte[] byteArray, int timeout)
    {
        byteArray = null;
        string result = "";
        if ((url == null) || (url == ""))
        {
            return String.Format(Resources.UIText.Get("ErrInvalidParameter"), "DownloadFile:URL");
        }

        // Built outside the try, so a malformed URL or missing login throws to the caller instead
        // of being returned as text.
        HttpWebRequest request = request = MakeWebRequestForDownload(url, timeout);

        byte[] buffer = new byte[4096];

        try
        {
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                // by using this synchronous method we block the UI, until the file download completes.
                // you could also use the asynchronous methods: BeginGetResponse() and EndGetResponse()
                // in order not to block the UI thread
                using (Stream input = response.GetResponseStream())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        int count = 0;
                        do
                        {
                            // Read returns 0 only at end of stream, which ends the loop. The last
                            // pass writes zero bytes, which changes nothing.
                            count = input.Read(buffer, 0, buffer.Length);
                            ms.Write(buffer, 0, count);
                        }
                        while (count != 0);

                        // Assigned only after the stream is fully read, so a failure mid-download
                        // leaves byteArray null.
                        byteArray = ms.ToArray();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            result = ex.Message;
        }

        if (result == null) { result = ""; };
        return result;
    }

    /// <summary>
    /// Builds a GET request without sending it. The timeout is given in seconds, so 60 becomes
    /// 60,000 ms.
    /// </summary>
    public static HttpWebRequest MakeWebRequestForDownload(string url, int timeoutInSeconds,
                        bool useCredentials = true, bool preAutenticate = true, string accept = "*/*")
    {

        HttpWebRequest request = request = (HttpWebRequest)WebRequest.Create(url);
        if (useCredentials)
        {
            request.Credentials = MakeCredential(url);
        }
        if (preAutenticate)
        {
            // The one-shot flag is consumed only when preAutenticate is true. With false, the flag
            // stays set for the next request to that host.
            request.PreAuthenticate = mayPreauthenticate(url);
        }

        request.ProtocolVersion = CameraHttpVersion;
        request.KeepAlive = KeepAlive;
        request.Headers.Set("Pragma", "no-cache");

        request.Accept = accept;
        request.Timeout = timeoutInSeconds * 1000;
        request.Method = "GET";

        return request;
    }
    #endregion ==================================================================

    #region HTTP File Upload ====================================================

    /// <summary>
    /// Streams the file as the raw body of a PUT and returns the response text. A missing
    /// credential or service point throws, and so does a failed stream, write or response.
    /// </summary>
    public static string UploadFileToVideoServer(string url, string fullFileName,
                        GenericEventHandler<int> reportProgress)
    {
        Uri uri = new Uri(url);
        if (uri == null) { throw new Exception("Uri is null for url: " + url); }

        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
        if (request == null) { throw new Exception("WebRequest is null for url: " + url); }

        request.Credentials = MakeCredential(url);
        if (request.Credentials == null) { throw new Exception("WebRequest Credential is null for url: " + url); }

        // This read consumes any pending flag for the host. The forbid call below then sets a
        // fresh one for whatever request comes next.
        request.PreAuthenticate = mayPreauthenticate(url);
        _log.WriteInfo("Preauthentication set to {0} for url: {1}", request.PreAuthenticate, url);

        request.ProtocolVersion = UIHttp.CameraHttpVersion;
        request.KeepAlive = UIHttp.KeepAlive;
        _log.WriteInfo("KeepAlive set to {0} for url: {1}", request.KeepAlive, url);
        request.Headers.Set("Pragma", "no-cache");
        request.ContentType = "";
        request.Method = "PUT";
        request.Timeout = 1000 * 1800; // 1800 Seconds = 30 minutes

        // We should not be constantly exchanging TCP/IP packets for 100-Continue
        // The server responds 417 Expectation Failed and tries again.
        if (request.ServicePoint == null) { throw new Exception("WebRequest ServicePoint is null for url: " + url); }
        request.ServicePoint.Expect100Continue = false;
        // Called after this request has read the flag, so the request that follows the upload to
        // the same host sends no credentials up front.
        forbidNextPreauthenticate(url);

        FileStream fileStream = new FileStream(fullFileName, FileMode.Open, FileAccess.Read);

        // The body is exactly the file bytes, so ContentLength is the file size. The content type
        // is left empty.
        request.ContentLength = fileStream.Length;

        _log.WriteInfo("GetRequestStream for {0}", url);
        Stream stream;
        try
        {
            stream = request.GetRequestStream();
        }
        catch (Exception ex)
        {
            _log.WriteError("Failed to GetRequestStream for {0}, Exception: {1}", url, ex.ToString());
            throw new Exception(ex.Message);
        }

        try
        {
            // The buffer size is min(4096, file length). A 1,000-byte file uses a 1,000-byte
            // buffer and a single write. An empty file gets a zero-length buffer, Read returns 0,
            // and nothing is written.
            byte[] bytes = new byte[(UInt32)Math.Min(4096, (int)fileStream.Length)];
            int bytesRead = 0;
            while ((bytesRead = fileStream.Read(bytes, 0, bytes.Length)) != 0)
            {
                stream.Write(bytes, 0, bytesRead);
                // Each event carries the size of one chunk, not a running total, so listeners must
                // add the values up.
                EventsHelper.Fire(reportProgress, bytesRead);
            }
        }
        catch (Exception ex)
        {
            _log.WriteError("Failed to write out the file contents for {0}, Exception: {1}", url, ex.ToString());
            throw new Exception(ex.Message);
        }
        _log.WriteInfo("Sent image to {0}  Now will get response.", url);

        // Outside any try, so HTTP error statuses propagate to the caller as WebException.
        WebResponse response = request.GetResponse();

        _log.WriteInfo("Got response from {0}  Now will get response.", url);
        Stream resultStream = response.GetResponseStream();

        StreamReader reader = new StreamReader(resultStream);
        string result = reader.ReadToEnd();


        fileStream.Close();
        stream.Close();
        resultStream.Close();
        reader.Close();
        response.Close();

        if (result == null) { result = ""; }
        return result;

    }

    /// <summary>
    /// Sends the file as one multipart/form-data part and returns the response text. An empty field
    /// name defaults to "file", and an empty content type defaults to application/octet-stream.
    /// </summary>
    public static string UploadFile(string url, string fullFileName, string fileFormName, string contentType,
                    NameValueCollection queryString, CookieContainer cookies,
                    GenericEventHandler<int> reportProgress, string method = "POST")
    {
        if ((fileFormName == null) || (fileFormName.Length == 0))
        {
            fileFormName = "file";
        }
        if ((contentType == null) || (contentType.Length == 0))
        {
            contentType = "application/octet-stream";
        }
        string qString = "";
        if (queryString != null)
        {
            qString = "?";
            // Keys and values are appended without URL-encoding and keep a trailing '&'. For
            // example, a=1 and b=2 give "?a=1&b=2&", and an empty collection gives just "?".
            foreach (string key in queryString.Keys)
            {
                qString = qString + key + "=" + queryString.Get(key) + "&";
            }
        }

        if (url == null) { throw new Exception("Url is null"); }
        Uri uri = new Uri(url + qString);
        if (uri == null) { throw new Exception("Uri is null for url: " + url); }
        string boundary = "----------";
        // Appending the current ticks in hex makes the boundary differ from call to call.
        string boundaryLong = boundary + DateTime.Now.Ticks.ToString("x");

        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
        if (request == null) { throw new Exception("WebRequest is null for url: " + url); }

        // Credentials are looked up with the URL as given, before the query string is added.
        request.Credentials = MakeCredential(url);
        if (request.Credentials == null) { throw new Exception("WebRequest Credential is null for url: " + url); }

        request.PreAuthenticate = mayPreauthenticate(url);
        _log.WriteInfo("Preauthentication set to {0} for url: {1}", request.PreAuthenticate, url);


        request.ProtocolVersion = CameraHttpVersion;
        request.KeepAlive = KeepAlive;
        _log.WriteInfo("KeepAlive set to {0} for url: {1}", request.KeepAlive, url);

        request.Headers.Set("Pragma", "no-cache");
        request.CookieContainer = cookies;
        request.ContentType = "multipart/form-data; boundary=" + boundaryLong;
        request.Method = method;
        request.Timeout = 1000 * 1800; // 1800 Seconds = 30 minutes

        // We should not be constantly exchanging TCP/IP packets for 100-Continue
        // The server responds 417 Expectation Failed and tries again.
        if (request.ServicePoint == null) { throw new Exception("WebRequest ServicePoint is null for url: " + url); }
        request.ServicePoint.Expect100Continue = false;
        forbidNextPreauthenticate(url);

        // This array will be sent as the beginning MIME, just before
        // the file contents.
        StringBuilder stringBuilder = new StringBuilder();
        // The part header is "--boundary", then a Content-Disposition line with the field name and
        // the file name without its folder, then Content-Type, then a blank line that ends the
        // header.
        stringBuilder.Append("--");
        stringBuilder.Append(boundaryLong);
        stringBuilder.Append("\r\n");
        stringBuilder.Append("Content-Disposition: form-data; name=\"");
        stringBuilder.Append(fileFormName);
        stringBuilder.Append("\"; filename=\"");
        stringBuilder.Append(Path.GetFileName(fullFileName));
        stringBuilder.Append("\"");
        stringBuilder.Append("\r\n");
        stringBuilder.Append("Content-Type: ");
        stringBuilder.Append(contentType);
        stringBuilder.Append("\r\n");
        stringBuilder.Append("\r\n");

        string fullHeaderString = stringBuilder.ToString();
        byte[] fullHeader = System.Text.Encoding.UTF8.GetBytes(fullHeaderString);

        // The leading CRLF ends the file data, and the "--" after the boundary marks the last
        // part.
        byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundaryLong + "--\r\n");

        FileStream fileStream = new FileStream(fullFileName, FileMode.Open, FileAccess.Read);

        // HttpWebRequest requires exactly ContentLength bytes to be written. For example, a
        // 150-byte header, a 10,000-byte file and a 20-byte trailer make 10,170.
        long length = fullHeader.Length + fileStream.Length + trailer.Length;
        request.ContentLength = length;

        _log.WriteInfo("GetRequestStream for {0}", url);
        Stream stream;
        try
        {
            stream = request.GetRequestStream();
        }
        catch (Exception ex)
        {
            _log.WriteError("Failed to GetRequestStream for {0}, Exception: {1}", url, ex.ToString());
            throw new Exception(ex.Message);
        }

        try
        {
            stream.Write(fullHeader, 0, fullHeader.Length);
        }
        catch (Exception ex)
        {
            _log.WriteError("Failed to write post header for {0}, Exception: {1}", url, ex.ToString());
            throw new Exception(ex.Message);
        }

        try
        {
            byte[] bytes = new byte[(UInt32)Math.Min(4096, (int)fileStream.Length)];
            int bytesRead = 0;
            while ((bytesRead = fileStream.Read(bytes, 0, bytes.Length)) != 0)
            {
                stream.Write(bytes, 0, bytesRead);
                EventsHelper.Fire(reportProgress, bytesRead);
            }
        }
        catch (Exception ex)
        {
            _log.WriteError("Failed to write out the file contents for {0}, Exception: {1}", url, ex.ToString());
            throw new Exception(ex.Message);
        }
        // Not wrapped in a try, so a failure writing the trailer propagates unlogged.
        stream.Write(trailer, 0, trailer.Length);
        _log.WriteInfo("Sent image to {0}  Now will get response.", url);

        WebResponse response = request.GetResponse();

        _log.WriteInfo("Got response from {0}  Now will get response.", url);
        Stream resultStream = response.GetResponseStream();

        StreamReader reader = new StreamReader(resultStream);
        string text = reader.ReadToEnd();


        fileStream.Close();
        stream.Close();
        resultStream.Close();
        reader.Close();
        response.Close();

        if (text == null) { text = ""; }
        return text;

    }

    #endregion ==================================================================
    #region LongPost ============================================================

    /// <summary>
    /// Opens a raw TCP connection and sends a hand-built POST header. The body is then streamed
    /// with SendChunk and ended with CloseLongPost. Returns "" on success, or the logged error
    /// text.
    /// </summary>
    public static string OpenLongPost(string ipAddress, int port, string urlTail)
    {
        try
        {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _socket.NoDelay = true;
            System.Net.IPAddress iPAddress = null;

            // A literal IPv4 address connects directly. Any other string goes to Connect(host,
            // port), which resolves it through DNS.
            if (System.Net.IPAddress.TryParse(ipAddress, out iPAddress))
            {
                IPEndPoint point = new IPEndPoint(iPAddress, port);
                _socket.Connect(point);
            }
            else
            {
                _socket.Connect(ipAddress, port);
            }

            string ls = "\r\n";

            // The HTTP/1.0 request line puts a "/" before urlTail, so urlTail must not start with
            // one. No credentials are sent, and the header declares Content-Length 32767 whatever
            // the chunks add up to.
            string first = "POST /" + urlTail + " HTTP/1.0" + ls;
            string second = "Host: " + ipAddress + ":" + port + ls;
            string third = "Content-Type: application/octet-stream" + ls;
            string fourth = "Content-Length: 32767" + ls;

            // The extra CRLF ends the header block. Everything sent afterwards counts as body.
            string forSending = first + second + third + fourth + ls;

            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(forSending);
            _socket.Send(bytes);
        }
        catch (Exception ex)
        {
            return logBad("OpenLongPost" + ex.Message);
        }
        return "";
    }

    /// <summary>
    /// Writes the bytes to the shared socket. Calling it before OpenLongPost, or after
    /// CloseLongPost, raises an exception that is caught and returned as text.
    /// </summary>
    public static string SendChunk(byte[] bytes)
    {
        try
        {
            _socket.Send(bytes);
        }
        catch (Exception ex)
        {
            return logBad("SendChunk" + ex.Message);
        }
        return "";
    }

    /// <summary>
    /// Sends the single byte 0x11 as the last body byte, then shuts down both directions and closes
    /// the socket. The field keeps the closed socket.
    /// </summary>
    public static string CloseLongPost()
    {
        try
        {
            byte[] bytes = new byte[1] { 0x11 }; //Loss of connection...

            _socket.Send(bytes);

            _socket.Shutdown(SocketShutdown.Both);
            _socket.Close();
        }
        catch (Exception ex)
        {
            return logBad("CloseLongPost" + ex.Message);
        }
        return "";
    }

    #endregion ==================================================================
    #region reboot ==============================================================

    /// <summary>
    /// Reboots a camera and reports the outcome. PSIA cameras go to RebootPSIA. Others are tried
    /// through the reboot CGI and, if that fails, through the web service API. A null camera or
    /// name returns an empty result.
    /// </summary>
    public static ResultString RebootCamera(UICamera camera, bool rebootAllBlades = false)
    {
        ResultString result = "";


        // With the DontReboot debug switch set, nothing is sent and the result reports failure
        // with a fixed message.
        if (DebugIni.DontReboot)
        {
            result.Message = "Make-believe Reboot";
            result.OK = false;
            return result;
        }

        string name = "";
        if ((camera != null) && (camera.Name != null))
        {
            if (camera.IsPsia)
            {
                return RebootPSIA(camera, rebootAllBlades);
            }

            name = camera.Name;
            string url = camera.RebootURL;

            if (url == "")
            {
                _log.WriteError("REBOOT: camera Reboot URL is empty for camera {0}", name);
            }
            else
            {
                try
                {
                    // The base URL is passed as the address argument. RebootCGI uses it in its
                    // messages and in forbidNextPreauthenticate.
                    result = RebootCGI(name, GetCameraBaseURL(camera), url);
                }
                catch (Exception ex)
                {
                    _log.WriteError("REBOOT: Failed to get camera Reboot URL for camera {0} Exception: {1}",
                                name, ex.Message);
                    result.Message = String.Format(Resources.UIText.Get("ErrRestartingCamera"), name, ex.Message);
                }
            }
            // The API fallback runs whenever the CGI attempt did not succeed, including when the
            // reboot URL was empty. An API failure adds its message to the existing one.
            if (!result.OK)
            {
                try
                {
                    _wsw.RebootCamera(camera.ID);
                    result.Message = String.Format(Resources.UIText.Get("CameraRestarted"), name);
                    result.OK = true;
                    _log.WriteInfo("REBOOTED camera {0} ({1}) using API call.", name, camera.ID);
                }
                catch (Exception ex)
                {
                    result.Message += " - " + ex.Message;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// A channel is rebooted through its parent video server, and a foundation through any working
    /// blade with rebootAllBlades forced on. Only a response that parses to a ResponseStatus with
    /// statusCode 1 counts as success.
    /// </summary>
    public static ResultString RebootPSIA(UICamera camera, bool rebootAllBlades = false)
    {
        ResultString result = "";
        if (camera.IsChannel)
        {
            UICamera foundation = _dm.FindCamera(camera.ParentID);
            if (foundation == null)
            {
                result.Message = UIText.Format(UIText.Get("ErrRestartingCamera"), camera.Name);
                _log.WriteError("REBOOT Failed: camera {0} - failed to get Video Server", camera.Name);
                return result;
            }
            // After this assignment the else-if below is skipped, so the parent itself is rebooted
            // even when it is a foundation.
            camera = foundation;
        }
        else if (camera.IsFoundation)
        {
            UICamera goodBlade = camera.AnyGoodBlade;
            if (goodBlade == null)
            {
                result.Message = UIText.Format(Resources.UIText.Get("ErrRestartingCamera"), camera.Name);
                _log.WriteError("REBOOT Failed: foundation {0} - failed to get any good blade", camera.Name);
                return result;
            }
            camera = goodBlade;
            rebootAllBlades = true;
        }

        _log.WriteInfo("Rebooting {0} ({1})", camera.Name, camera.IPAddress);
        string url = "http://";
        if (camera.IsHTTPS)
        {
            url = "https://";
        }
        url = url + camera.IPAddress + ":" + camera.WebPort;

        //This is how we manage to reboot just one blade vs. a whole Server.
        if (camera.IsSubFoundation && !rebootAllBlades)
        {
            // A sub-foundation whose reboot is not widened to all blades uses the local endpoint.
            // Every other case uses the system-wide reboot path.
            url = url + "/PSIA/VIQ/System/rebootLocal";
        }
        else
        {
            url = url + "/PSIA/System/reboot";
        }

        try
        {
            // PUT with an empty body. PutXml throws CyvitixException on failure, which the catch
            // below turns into an error result.
            string response = UIHttp.PutXml(url, "", "PUT", rethrow: false);
            if (response == "")
            {
                result.Message = UIText.Format(Resources.UIText.Get("ErrRestartingCamera"), camera.Name);
                _log.WriteError("REBOOT Failed: camera {0} - empty response", camera.Name);
                return result;
            }
            ResponseStatus status = Util.DeserializeObjectFromXmlString(response, typeof(ResponseStatus)) as ResponseStatus;
            if (status == null)
            {
                result.Message = UIText.Format(Resources.UIText.Get("ErrRestartingCamera"), camera.Name);
                _log.WriteError("REBOOT Failed: camera {0} - null response", camera.Name);
                return result;
            }
            // Any status code other than 1 counts as a failed reboot.
            if (status.statusCode != 1)
            {
                result.Message = UIText.Format(Resources.UIText.Get("ErrRestartingCamera"), camera.Name);
                _log.WriteError("REBOOT Failed: camera {0} - response status code: {1}", camera.Name, status.statusString);
                return result;
            }

            string fullName = camera.Name;
            if ((camera.IPAddress != null) && (camera.IPAddress != ""))
            {
                fullName = fullName + " (" + camera.IPAddress + ")";
            }
            result.Message = string.Format(Resources.UIText.Get("CameraRestarted"), fullName);
            result.OK = true;
            _log.WriteInfo("REBOOTED camera {0} ({1}): {2}", camera.Name, camera.IPAddress, response);
        }
        catch (Exception ex)
        {
            result.Message = string.Format(Resources.UIText.Get("ErrRestartingCamera"), camera.Name, ex.Message);
            _log.WriteInfo("REBOOT Failed: camera {0} ({1}):  Exception: {2}", camera.Name, camera.IPAddress, ex.Message);
        }

        // Reached after success or an exception. The early returns for an empty, unparsable or
        // non-1 response skip this call.
        forbidNextPreauthenticate(GetCameraBaseURL(camera));
        return result;
    }

    /// <summary>
    /// POSTs to the reboot URL. Any response that does not contain "FAILED", in any letter case,
    /// counts as success, including an empty one. A null address or an empty URL fails without
    /// sending anything.
    /// </summary>
    public static ResultString RebootCGI(string cameraName, string cameraIPAddress, string cameraRebootURL)
    {
        ResultString result = "";

        if ((cameraRebootURL == null) || (cameraRebootURL == "") || (cameraIPAddress == null))
        {
            result.Message = Resources.UIText.Get("ErrRestartingCamera");
            result.Message = String.Format(result.Message, cameraName, "");
            _log.WriteError("REBOOT Failed: camera {0} - camera properties missing", cameraName);
        }
        else
        {
            _log.WriteInfo("Rebooting {0} ({1})", cameraName, cameraIPAddress);
            try
            {
                string status = UIHttp.SimplePost(cameraRebootURL);
                // ToUpper makes the match case-insensitive, so "failed" and "Failed" are both
                // treated as failure.
                if (!status.ToUpper().Contains("FAILED"))
                {
                    string fullName = cameraName;
                    if ((cameraIPAddress != null) && (cameraIPAddress != ""))
                    {
                        fullName = fullName + " (" + cameraIPAddress + ")";
                    }
                    result.Message = String.Format(Resources.UIText.Get("CameraRestarted"), fullName);
                    result.OK = true;
                    _log.WriteInfo("REBOOTED camera {0} ({1}): {2}", cameraName, cameraIPAddress, status);
                }
                else
                {
                    result.Message = String.Format(Resources.UIText.Get("ErrRestartingCamera"), cameraName, status);
                    _log.WriteInfo("REBOOT Failed: camera {0} ({1}): {2}", cameraName, cameraIPAddress, status);
                }
            }
            catch (Exception ex)
            {
                result.Message = String.Format(Resources.UIText.Get("ErrRestartingCamera"), cameraName, ex.Message);
                _log.WriteInfo("REBOOT Failed: camera {0} ({1}):  Exception: {2}", cameraName, cameraIPAddress, ex.Message);
            }
        }

        // Runs on every path, including the missing-properties path, so the next request to that
        // host never preauthenticates.
        forbidNextPreauthenticate(cameraIPAddress);
        return result;
    }

    #endregion =================================================================
    #region ipAddress/baseURL ==================================================

    public static string GetCameraBaseURL(UICamera camera)
    {
        string baseUrl = "";
        if (camera == null)
        {
            _log.WriteError("GetCameraBaseURL of a null camera at {0}", Util.GetCallStack(5));
            return "";
        }

        if (String.IsNullOrEmpty(camera.IPAddress))
        {
            if ((camera.IsFoundation) && (camera.BladeZero != null))
            {
                // A recursive call on blade zero, which ends because the recursion happens only
                // for foundations without an address.
                return GetCameraBaseURL(camera.BladeZero);
            }
            _log.WriteError("No IPAddress for camera {0}", camera.NameForLog);
            return "";
        }

        string port = "";
        if (camera.WebPort > 0)
        {
            port = ":" + camera.WebPort;
        }
        string url = "http://";
        if (camera.IsHTTPS)
        {
            url = "https://";
        }
        baseUrl = url + camera.IPAddress + port;
        baseUrl = GetUrlPrefix(baseUrl);

        return baseUrl;
    }

    #endregion =================================================================
    #region validation: IP, subnet Mask =========================================
    //Validating IP addresses is done (differently) by several modules,
    // - UILogic\UIHttp.cs - IsValidIpAddress
    // - UILogic\UIBeforeYouBegin - there
    // - Wizard step SSGenSetHostname - this one
    public static bool IsValidIpAddress(string text)
    {
        if (text != null)
        {
            const int maxPartCount = 4;
            int[] parts = new int[maxPartCount];
            // The split is capped at four pieces, so any further dots stay inside the fourth
            // piece.
            string[] partsText = text.Split(new char[] { '.' }, maxPartCount);

            if (partsText.Length == maxPartCount)
            {
                for (int i = 0; i < maxPartCount; ++i)
                {
                    string part = partsText[i];
                    if (!MiscUtils.ConvertTextToInt32(part, out parts[i]))
                    {
                        return false;
                    }
                    // Length and range are checked on each part as it is parsed.
                    if ((part.Length < 1) || (part.Length > 3) ||
                        (parts[i] < 0) || (parts[i] > 255))
                    {
                        return false;
                    }

                    if ((parts[0] == 0) &&
                        (parts[1] == 0) &&
                        (parts[2] == 0) &&
                        (parts[3] == 0))
                    {
                        return false;
                    }

                    //the first byte must be in the range 1-223.
                    if ((parts[0] < 1) || (parts[0] > 223))
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True only for values from 1 to 65535 after a culture-neutral parse of the text.
    /// </summary>
    public static bool IsValidPort(string sPort)
    {
        int port = Util.ParseIntNeutral(sPort);
        if (port < 1 || port > 65535)
            return false;

        return true;
    }

    /// <summary>
    /// Checks an NTP server entry. Any scheme is dropped, a port is allowed only when isPortAllowed
    /// is true and must then be valid, and the remaining host must pass either the IP check or the
    /// host-name check. A null server throws.
    /// </summary>
    public static ResultString IsValidNtpServer(string ntpServer, bool isPortAllowed = false)
    {
        //remove the protocol first.
        if (ntpServer.Contains("://"))
        {
            Util.Rip(ref ntpServer, "://");
        }

        string portString = "";
        //port checks.
        if (ntpServer.Contains(":"))
        {
            if (!isPortAllowed)
                return new ResultString(false, UIText.Get("ErrInvalidNtpServerPortNotAllowed"));


            portString = ntpServer;
            ntpServer = Util.Rip(ref portString, ":");
            if (!IsValidPort(portString))
                return new ResultString(false, UIText.Get("ErrInvalidPortNumber"));
        }

        bool isIpValid = IsValidIpAddress(ntpServer);
        // Both checks run, and passing either one is enough. A dotted string that fails the IP
        // rules can still be accepted as a host name.
        bool isNameValid = MiscUtils.ValidateHostName(ntpServer);

        if (!isIpValid && !isNameValid)
            return new ResultString(false, UIText.Get("ErrInvalidNtpServer"));

        return new ResultString(true, "");
    }

    //This is not pretty, but simple enough. We have a function to give us a number that represents the
    // binary bits of the dotted-decimal format, then we compare everything to what a true subnet looks
    // like.
    //Here is an example.
    // ipAdress = 172.154.34.11
    //subnet =    255.255.255.0
    //
    // ipAdress = 10101100  10011010   00100010   00001011
    // subnet   = 11111111  11111111   11111111   00000000
    //
    ////decimal netmask value
    // netmask = ipaddr & mask = 10101100  10011010   00100010   00000000 = 172.154.34.0
    public static bool IsValidSubnetMask(string text)
    {
        UInt32 maskBinary = IpAddressToBinary(text);
        //first quick check.
        if (maskBinary != 0)
        {
            UInt32 testMask = 0;
            testMask = ~testMask; //<-all ones.
            for (int i = 0; i < 30; ++i) //no sense in going 30 bits.
            {
                testMask <<= 1; //Left Shift: we are shifting, so the first time we compare to
                //11111111  11111111  11111111  11111110, second time:
                //11111111  11111111  11111111  11111100, and so on.
                if (testMask == maskBinary)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True only when a blocking IPv4 TCP connect completes. The socket is then closed at once, and
    /// the wait is bounded only by the operating system's connect timeout.
    /// </summary>
    public static bool TryConnect(string ipAddressOrHostName, int port)
    {
        _log.WriteVerbose("TryConnect: host: {0}, port: {1}", ipAddressOrHostName, port);

        bool canConnect = false;
        try
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(ipAddressOrHostName, port);
            socket.Close();
            canConnect = true;
        }
        catch (Exception ex)
        {
            _log.WriteError("TryConnect: host: {0}, port: {1}, Exception: {2}",
                ipAddressOrHostName, port, ex.Message);
        }

        return canConnect;
    }

    //If as much as one part of the ip address is invalid, we return 0.
    //we are not using the invalid printed in UIText for this, something else should. UIIpV4.
    //Returns 0 if Ip Address is not valid.
    public static UInt32 IpAddressToBinary(string text)
    {
        UInt32 binary = 0;
        if (text != null)
        {
            const int maxPartCount = 4;
            int[] parts = new int[maxPartCount];
            string[] partsText = text.Split(new char[] { '.' }, maxPartCount);
            if (partsText.Length == maxPartCount)
            {
                for (int i = 0; i < maxPartCount; ++i)
                {
                    string part = partsText[i];
                    if (!MiscUtils.ConvertTextToInt32(part, out parts[i]))
                    {
                        return 0;
                    }
                    if ((parts[i] < 0) || (parts[i] > 255))
                    {
                        return 0;
                    }
                    // Shift each part into its byte position: 24, 16, 8, 0.
                    int sectionShift = 8 * (maxPartCount - 1 - i);
                    UInt32 partBinary = (UInt32)(parts[i]);
                    partBinary <<= sectionShift;
                    binary = binary | partBinary;
                }
            }
        }
        return binary;
    }

    public static string BinaryIpAddressToString(UInt32 binaryIpAddress)
    {
        string ipAddress = "";

        //start with 255.0.0.0:
        UInt32 mask = 0xFF000000;
        UInt32 number = binaryIpAddress & mask;
        //shift right three bytes:
        number = number >> 24;
        ipAddress = ipAddress + number.ToString() + ".";

        //now 00 FF 00 00
        mask = 0x00FF0000;
        number = binaryIpAddress & mask;
        number = number >> 16;
        ipAddress = ipAddress + number.ToString() + ".";

        //now 00 00 FF 00
        mask = 0x0000FF00;
        number = binaryIpAddress & mask;
        number = number >> 8;
        ipAddress = ipAddress + number.ToString() + ".";

        //FF
        mask = 0x000000FF;
        number = binaryIpAddress & mask;
        ipAddress = ipAddress + number.ToString() + "";

        return ipAddress;
    }

    //This uses the binary IP address conversion functions and subnet mask to compare different IP
    //addreses.
    public static bool AreIpAddressesOnTheSameNetwork(string ipAddressText1, string ipAddressText2,
                                    string subnetMaskText)
    {
        UInt32 ip1 = IpAddressToBinary(ipAddressText1);
        UInt32 ip2 = IpAddressToBinary(ipAddressText2);
        UInt32 subnet = IpAddressToBinary(subnetMaskText);

        if ((ip1 != 0) && (ip2 != 0) && (subnet != 0))
        {
            ip1 = ip1 & subnet;
            ip2 = ip2 & subnet;
            if (ip1 == ip2)
            {
                return true;
            }
        }
        return false;
    }

    //Useful for things like if we are connecting to a camera on the same local network or not.
    public static List<string> GetLocalIpAddresses()
    {
        // Returns the host's addresses that pass IsValidIpAddress. Any failure in name resolution
        // gives an empty list.
        List<string> localIpAddresses = new List<string>();
        try
        {
            //Since there could be more than one DHCP lease, find all valid IPv4
            //addreses and return them in an array, so that we can use the
            //camera search.
            string hostName = System.Net.Dns.GetHostName();
            System.Net.IPHostEntry ipEntry = System.Net.Dns.GetHostEntry(hostName);
            System.Net.IPAddress[] addresses = ipEntry.AddressList;
            if ((addresses != null) && (addresses.Length > 0))
            {
                foreach (System.Net.IPAddress ipAddress in addresses)
                {
                    string ipString = ipAddress.ToString();
                    // Removes IPv6 addresses, which do not split into four dotted parts, and IPv4
                    // addresses whose first part is outside 1 to 223.
                    if (IsValidIpAddress(ipString))
                    {
                        localIpAddresses.Add(ipString);
                    }
                }
            }
        }
        catch (Exception)
        {
            //If this were to fail, we could not get the ipAddresses, but some would
            //probably work, we can't do much about it.
        }

        return localIpAddresses;
    }
    #endregion ==================================================================

    #region special/known credentials ===========================================

    /// <summary>
    /// Logs each registered authentication module and whether it can preauthenticate.
    /// </summary>
    public static void DisplayRegisteredModules()
    {
        System.Collections.IEnumerator myEnumerator = System.Net.AuthenticationManager.RegisteredModules;
        _log.WriteVerbose("The following authentication modules are now registered with the system:");
        while (myEnumerator.MoveNext())
        {
            System.Net.IAuthenticationModule myAuthenticationModule = ((System.Net.IAuthenticationModule)myEnumerator.Current);
            _log.WriteVerbose("  Module: {0}, CanPreAuthenticate: {1}", myEnumerator.Current, myAuthenticationModule.CanPreAuthenticate);
        }
    }

    /// <summary>
    /// Stores the camera's credentials from the SecurityManager under its base URL. An unknown
    /// camera, missing credentials or an empty base URL is logged and stores nothing.
    /// </summary>
    public static void UseKnownCredentialsForCamera(ServerViqID cameraID)
    {
        UICamera camera = _dm.FindCamera(cameraID);
        if (camera == null)
        {
            _log.WriteError("Camera {0} is unknown to DataManager", cameraID.ToStringShort());
            return;
        }
        UserCredentials userCredentials = _sm.GetUserCredentialsForCamera(cameraID);
        if (userCredentials == null)
        {
            _log.WriteError("User Credentials for camera {0} is unknown to SecurityManager", camera.NameForLog);
            return;
        }

        string url = GetCameraBaseURL(camera);
        if (url == "")
        {
            _log.WriteError("Failed to get base URL for camera {0}", camera.NameForLog);
            return;
        }
        lock (_knownCredentials)
        {
            // The indexer replaces any earlier pair for the same base URL.
            _knownCredentials[url] = new KeyValuePair<string, string>(userCredentials.Name, userCredentials.Password);
        }
    }

    /// <summary>
    /// GetUrlPrefix throws on a malformed URL. An empty URL stores the pair under the key "".
    /// </summary>
    public static void UseSpecialCredentialsForHost(string url, string username, string password)
    {
        url = UIHttp.GetUrlPrefix(url).ToLower();
        lock (_specialCredentials)
        {
            _specialCredentials[url] = new KeyValuePair<string, string>(username, password);
        }
    }

    public static void UnuseSpecialCredentialsForHost(string url)
    {
        url = UIHttp.GetUrlPrefix(url).ToLower();
        lock (_specialCredentials)
        {
            // Removing a key that is not present is ignored by Dictionary.Remove.
            _specialCredentials.Remove(url);
        }
    }

    /// <summary>
    /// Returns the stored pair, or ("", "") when none exists. A malformed URL throws from
    /// GetUrlPrefix.
    /// </summary>
    public static KeyValuePair<string, string> GetSpecialCredentialsForHost(string url)
    {
        url = GetUrlPrefix(url).ToLower();
        lock (_specialCredentials)
        {
            if (_specialCredentials.ContainsKey(url))
            {
                return _specialCredentials[url];
            }
        }
        return new KeyValuePair<string, string>("", "");
    }

    public static KeyValuePair<string, string> GetKnownCredentialsForHost(string url)
    {
        // The lookup key is lower-cased, while UseKnownCredentialsForCamera stores the base URL
        // exactly as GetCameraBaseURL produced it.
        url = GetUrlPrefix(url).ToLower();
        lock (_knownCredentials)
        {
            if (_knownCredentials.ContainsKey(url))
            {
                return _knownCredentials[url];
            }
        }
        return new KeyValuePair<string, string>("", "");
    }

    /// <summary>
    /// Resolves an IPv4 address to a MAC address through an ARP request. It returns 12 uppercase
    /// hex digits, or "" when the address is invalid or the native call returns a nonzero code.
    /// </summary>
    public static string CallARPtoFindMac(string ip)
    {
        string mac = "";
        UInt32 ipBinary = IpAddressToBinary(ip);
        int resultOfSend = 0;

        if (ipBinary != 0)
        {
            uint PhyAddrLen = 6;
            byte[] AddrByte = new byte[PhyAddrLen];
            // IpAddressToBinary keeps the first part in the high byte, so the value is passed
            // through MiscUtils.Reendian before it goes to SendARP.
            UInt32 ipBinaryReendian = MiscUtils.Reendian(ipBinary);
            resultOfSend = NativeMethods.SendARP((Int32)ipBinaryReendian, 0, AddrByte, ref PhyAddrLen);
            if (resultOfSend != 0)
            {
                _log.Write("SendArp returned {0}", resultOfSend);
            }
            else
            {
                // BitConverter gives "00-1A-2B-3C-4D-5E", which the next two steps turn into
                // "001A2B3C4D5E".
                mac = BitConverter.ToString(AddrByte);
                mac = mac.Replace("-", "");
                mac = mac.ToUpper();
            }
        }
        _log.WriteVerbose("CallARPtoFindMac: IP: {0}, MAC: {1}, resultOfSendARP: {2}",
                        BinaryIpAddressToString(ipBinary), mac, resultOfSend);
        return mac;
    }
    #endregion ==================================================================

    #region private =============================================================
    /// <summary>
    /// Marks the host so the next request to it skips preauthentication. Because the store is a
    /// HashSet, repeated calls before that request collapse into one mark.
    /// </summary>
    private static void forbidNextPreauthenticate(string url)
    {
        _log.WriteInfo("forbidNextPreauthenticate entering: URL: {0}", url);
        string ip = GetIpAddress(url);
        lock (_recentlyUpgradedIpAddresses)
        {
            _recentlyUpgradedIpAddresses.Add(ip);
        }
        _log.WriteInfo("forbidNextPreauthenticate exiting IP: {0}", ip);
    }

    /// <summary>
    /// Returns false once for a marked host and removes the mark. Every later call for that host
    /// returns true until it is marked again.
    /// </summary>
    private static bool mayPreauthenticate(string url)
    {
        string ip = GetIpAddress(url);

        lock (_recentlyUpgradedIpAddresses)
        {
            if (_recentlyUpgradedIpAddresses.Contains(ip))
            {
                _recentlyUpgradedIpAddresses.Remove(ip);
                _log.WriteVerbose("Will not Preauthenticate url: {0}", url);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Removes the exact xsi and xsd namespace declarations, carriage returns and tabs from the
    /// text. Line feeds are kept.
    /// </summary>
    private static string stripXML(string text)
    {
        text = text.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "");
        text = text.Replace("xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "");
        text = text.Replace("\r", "");
        text = text.Replace("\t", "");

        return text;
    }

    /// <summary>
    /// Logs the text as an error and returns it unchanged, so callers can return the same string as
    /// their result.
    /// </summary>
    private static string logBad(string text)
    {
        _log.WriteError(text);
        return text;
    }

    /// <summary>
    /// Used only for logging. When text follows the first &lt;password&gt; tag, that element's
    /// value is replaced by asterisks and the rest is kept. Otherwise only the text before the tag
    /// is returned.
    /// </summary>
    private static string protectValue(string xml)
    {
        string protectedXml = xml;
        string text = Util.Rip(ref protectedXml, "<password>");
        if (protectedXml.Length > 0)
        {
            Util.Rip(ref protectedXml, "</password>");
            protectedXml =  text + "<password>*********</password>" + protectedXml; 
        }
        else
        {
            protectedXml = text;
        }
        return protectedXml;
    }
    #endregion ==================================================================
}
}
