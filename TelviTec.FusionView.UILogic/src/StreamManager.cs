/*
 * Reference-counts stream URLs so that streams from the web service are released only when no user
 * is left, and releases every remaining one when the main window closes. StreamManager is a lazily
 * created singleton that hooks the application window's Closing event in its constructor. UseUrl
 * raises a URL's count and stores its camera as a short ID string; UnuseUrl lowers it and forgets
 * the URL at zero, and UnuseCameraUrls sends the URLs that reached zero to ReleaseStreamsAsync in
 * one call. PsiaProxyAsyncResult is an IAsyncResult carrying a transaction token and a completion
 * flag exposed as a public field.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Threading;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Utilities;

#endregion

namespace TelviTec.FusionView.UILogic
{
    #region Helper classes

    public class PsiaProxyAsyncResult : IAsyncResult
    {
        public AsynchTransactionData Token;
        public bool IsDone = false;

        #region IAsyncResult Members

        public object AsyncState
        {
            get { return Token; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { throw new NotImplementedException(); }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return IsDone; }
        }

        #endregion
    }

    public class StreamManager
    {
        private static StreamManager _streamManager;
        private Logger _log = Logger.GetInstance();
        private WebServiceWrapper _wsw = WebServiceWrapper.GetInstance();
        private Dictionary<string, int> _urlReference = new Dictionary<string, int>();
        private Dictionary<string, string> _urlCamera = new Dictionary<string, string>();

        private StreamManager()
        {
            _log = Logger.GetInstance();
            MiscUtils.ApplicationWindow.Closing += on_MainWindow_Closing;
        }

        public static StreamManager GetInstance()
        {
            // Double-checked creation: the outer test skips the lock once the instance exists, and
            // the inner one keeps two threads that both saw null from building two instances and
            // subscribing twice to Closing.
            if (_streamManager == null)
            {
                lock (typeof(StreamManager))
                {
                    if (_streamManager == null)
                    {
                        _streamManager = new StreamManager();
                    }
                }
            }
            return _streamManager;
        }

        public void UseUrl(ServerViqID cameraID, string url)
        {
            addUrl(cameraID, url);
        }

        /// <summary>
        /// Returns true only when this call removed the last reference; null, empty or unknown URLs
        /// return false and change nothing. Example: a URL used twice leaves count 1 and false
        /// after the first call, and is removed with true on the second.
        /// </summary>
        public bool UnuseUrl(string url)
        {
            if (!String.IsNullOrEmpty(url) && _urlReference.ContainsKey(url))
            {
                _urlReference[url]--;
                if (_urlReference[url] <= 0)
                {
                    _urlCamera.Remove(url);
                    _urlReference.Remove(url);
                    return true;
                }
            }
            return false;
        }

        public void UnuseCameraUrls(ServerViqID cameraID, List<string> urls)
        {
            if (cameraID != null && urls != null)
            {
                List<string> deletedUrls = new List<string>();
              
                foreach (string url in urls)
                {
                    if (UnuseUrl(url))
                    {
                        deletedUrls.Add(url);
                    }
                }

                // The heading is logged even when PreservePlaylists keeps the streams open; the
                // URLs have left the counts either way.
                if (deletedUrls.Count > 0)
                {
                    string[] ids = deletedUrls.ToArray();
                    _log.WriteVerbose("Releasing playlists:");
                    if (!Utilities.DebugIni.PreservePlaylists)
                    {
                        foreach (string url in ids)
                        {
                            _log.WriteVerbose("  {0}", url);
                        }
                        // All URLs go out under the camera passed in, not the camera stored for
                        // each URL.
                        _wsw.ReleaseStreamsAsync(cameraID, ids);
                    }
                }
            }
        }

        private void addUrl(ServerViqID cameraID, string url)
        {
            if (_urlReference.ContainsKey(url))
            {
                _urlReference[url]++;
            }
            else
            {
                _urlReference[url] = 1;
                // The camera is stored only on first use; later uses of the URL only raise its
                // count.
                _urlCamera[url] = cameraID.ToStringShort();
            }
        }

        /// <summary>
        /// Releases a URL whatever its count, rebuilding the camera ID from the stored short
        /// string.
        /// </summary>
        private void releaseUrl(string url)
        {
            if (_urlCamera.ContainsKey(url))
            {
                string cameraID = _urlCamera[url];
                ServerViqID serverViqID = ServerViqID.CreateFromString(cameraID);
                string[] ids = new string[] { url };
                if (!Utilities.DebugIni.PreservePlaylists)
                {
                    _wsw.ReleaseStreamsAsync(serverViqID, ids);
                }
                _urlCamera.Remove(url);
                _urlReference.Remove(url);
            }
        }

        private void on_MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Exit early if a using class was attached and cancelled the close event
            if (e.Cancel)
            {
                return;
            }

            _log.WriteInfo("MAIN WINDOW CLOSING - StreamManager");

            if (_urlReference != null)
            {
                // make copy of values
                List<string> tmpReference = new List<string>();
                foreach (string s in _urlReference.Keys)
                {
                    tmpReference.Add(s);
                }

                foreach (string s in tmpReference)
                {
                    releaseUrl(s);
                }
            }

            _log.WriteInfo("MAIN WINDOW CLOSING - StreamManager - done");
        }
    }
    #endregion
}
