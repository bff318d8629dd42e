/*
 * Downloads the media of exported items, with one queue and one background worker thread per
 * camera. Enqueue with a path puts an enumeration job on the camera's high-priority queue. When it
 * runs, that job finds the clips covering the item's time span, from the local video archive first
 * and otherwise from the web service, builds the item's playlist and queues one transfer job per
 * clip on the normal queue. A transfer job copies a file: URL or downloads any other URL with
 * retries, then reports the result through the callback asynchronously. The worker takes
 * enumeration jobs ahead of queued transfers, and removing or cancelling queued jobs can report
 * them as failed.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Utilities;

#endregion

namespace TelviTec.FusionView.UILogic
{
    #region Public interfaces

    public class ExportedItemDownloader
    {
        #region Static interfaces

        /// <summary>
        /// Receives the item, the clip's position in its playlist, the local file path (null when
        /// no file is involved) and whether the step succeeded; jobs call it through BeginInvoke,
        /// so it runs on a thread-pool thread, except for the direct call made when a transfer is
        /// queued.
        /// </summary>
        public delegate void TransferProgressDelegate(ExportedItem item, int sequenceNo, string localPath, bool success);

        // Table of queues for each camera
        static Dictionary<string, ExportWorkQueue> _cameraQueues = new Dictionary<string, ExportWorkQueue>();

        // Enqueue requests to download data
        public static void Enqueue(ExportedItem item, string path, TransferProgressDelegate callback)
        {
            // queue this work item
            string cameraId = item.Entity.CameraID;
            // The lock covers the check-and-add so two callers cannot create two queues, and two
            // threads, for one camera; the lookup after it reads the entry already present.
            lock (_cameraQueues)
            {
                if (!_cameraQueues.ContainsKey(cameraId)) _cameraQueues.Add(cameraId, new ExportWorkQueue(cameraId));
            }
            _cameraQueues[cameraId].Enqueue(item, path, callback);
        }

        // Enqueue requests to download data
        public static void Enqueue(ExportedItem item, int sequenceNo, string mediaUrl, TransferProgressDelegate callback)
        {
            // queue this work item
            string cameraId = item.Entity.CameraID;
            lock (_cameraQueues)
            {
                if (!_cameraQueues.ContainsKey(cameraId)) _cameraQueues.Add(cameraId, new ExportWorkQueue(cameraId));
            }
            // Used by enumeration jobs once the item's playlist exists; the transfer job fills
            // playlist slot sequenceNo as it is built.
            _cameraQueues[cameraId].Enqueue(item, sequenceNo, mediaUrl, callback);
        }

        /// <summary>
        /// Does nothing when the camera has no queue yet; otherwise drops only this item's jobs,
        /// and with cancel also reports each dropped job as failed.
        /// </summary>
        public static void RemoveItemsFor(ExportedItem item, bool cancel)
        {
            string cameraId = item.Entity.CameraID;
            if (_cameraQueues.ContainsKey(cameraId)) _cameraQueues[cameraId].RemoveItemsFor(item, cancel);
        }
        
        /// <summary>
        /// Clear discards every queued job of the camera without any callback, while Cancel reports
        /// each one as failed through its callback.
        /// </summary>
        public static void RemoveItemsFor(string cameraId, bool cancel)
        {
            if (_cameraQueues.ContainsKey(cameraId))
            {
                if (!cancel)
                    _cameraQueues[cameraId].Clear();
                else
                    _cameraQueues[cameraId].Cancel();
            }
        }
        #endregion

        #region Workers

        public class DownloadFromCameraWorker
        {
            /// <summary>
            /// Timeout value handed to UIHttp.DownloadFile on each attempt.
            /// </summary>
            const int DOWNLOAD_TIMEOUT = 60;
            const int DOWNLOAD_RETRIES = 6;
            /// <summary>
            /// Pause in milliseconds after an attempt that returns an error text; a success is
            /// followed by the shorter DOWNLOAD_YIELD pause instead.
            /// </summary>
            const int DOWNLOAD_SLEEP = 5000;
            const int DOWNLOAD_YIELD = 200;
            static Logger _logger = Logger.GetInstance();

            /// <summary>
            /// A file already at localPath counts as success with no download. Otherwise up to six
            /// attempts run: a null or empty return from DownloadFile means success, an error text
            /// leads to a 5-second pause and another attempt, and an exception is logged and goes
            /// straight to the next attempt. After the sixth failure false is returned.
            /// </summary>
            public static bool TransferFile(string mediaUrl, string localPath)
            {
                // see if file already exists, probably not
                bool success = File.Exists(localPath);
                int tryCount = 0;
                while (!success && tryCount++ < DOWNLOAD_RETRIES)
                {
                    // may have to retry
                    try
                    {
                        string ret = UIHttp.DownloadFile(mediaUrl, localPath, DOWNLOAD_TIMEOUT);
                        success = ret == null || ret.Length == 0;
                        if (success)
                        {
                            _logger.WriteVerbose("TransferWorkItem - Download completed for: " + mediaUrl);
                            Thread.Sleep(DOWNLOAD_YIELD);
                            break;
                        }
                        else
                        {
                            _logger.WriteWarning(string.Format("TransferWorkItem - Download attempt {0} for {1} returned error: {2}",
                                tryCount, mediaUrl, ret));
                            Thread.Sleep(DOWNLOAD_SLEEP);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.WriteError(string.Format("TransferWorkItem - Download attempt {0} for {1} raised exception: {2}",
                            tryCount, mediaUrl, e.Message));
                    }
                }
                if (!success) _logger.WriteError(string.Format("TransferWorkItem - Download for {1} failed", tryCount, mediaUrl));
                return success;
            }
        }

        public class CopyFromArchiveWorker
        {
            static Logger _logger = Logger.GetInstance();

            /// <summary>
            /// Copies the archive file in a single attempt; an existing target counts as success,
            /// and a failed copy is logged and returns false.
            /// </summary>
            public static bool TransferFile(string mediaUrl, string localPath)
            {
                // see if file already exists, probably not
                bool success = File.Exists(localPath);
                if (!success)
                {
                    try
                    {
                        File.Copy(mediaUrl, localPath);
                        success = true;
                        _logger.WriteVerbose("TransferWorkItem - Copy completed for: " + mediaUrl);
                    }
                    catch (Exception e)
                    {
                        _logger.WriteError(string.Format("TransferWorkItem - Copy for {0} raised exception: {1}",
                             mediaUrl, e.Message));
                    }
                }
                return success;
            }
        }

        #endregion

        #region Internal types

        // Description of work item to be enqueued
        class ExportWorkItem
        {
            /// <summary>
            /// Jobs are matched to exported items by reference in IsForItem.
            /// </summary>
            protected ExportedItem _item = null;

            protected ExportWorkItem(ExportedItem item)
            {
                _item = item;
            }

            public bool IsForItem(ExportedItem item)
            {
                return _item == item;
            }

            /// <summary>
            /// The base versions do nothing; subclasses run the job in DoWork and report failure in
            /// Cancel.
            /// </summary>
            public virtual void DoWork()
            {
            }
            public virtual void Cancel()
            {
            }
        }

        class EnumerateWorkItem : ExportWorkItem
        {
            string _path = null;
            TransferProgressDelegate _callback = null;

            public EnumerateWorkItem(ExportedItem item, string path, TransferProgressDelegate callback)
                : base(item)
            {
                _path = path;
                _callback = callback;
            }

            public override void DoWork()
            {
                Logger log = Logger.GetInstance();
                log.WriteVerbose("EnumerateWorkItem - Enumerating: " + _item);
                // The item stays locked for the whole enumeration, so its playlist is created and
                // every transfer job for it is queued before the lock is released.
                lock (_item)
                {
                    // enumerate the playlist to fetch each item
                    // get the time ranges
                    DateTime startTime = DateTime.UtcNow;
                    DateTime endTime = DateTime.UtcNow;
                    CameraStreamID streamID = CameraStreamID.BestQ;

                    // SystemEvents = Low streams
                    if (_item.Entity is SystemEvent)
                    {
                        SystemEvent evt = _item.Entity as SystemEvent;
                        startTime = evt.Timestamp;
                        endTime = evt.EndTimestamp;
                        streamID = CameraStreamID.LowQ;
                    }
                    // Violations = High streams
                    else if (_item.Entity is RuleViolation)
                    {
                        RuleViolation evt = _item.Entity as RuleViolation;
                        startTime = evt.Timestamp;
                        endTime = evt.EndTimestamp;
                        streamID = CameraStreamID.HiQ;
                    }
                    // NonEvents = get the best quality archive files
                    else if (_item.Entity is NonEvent)
                    {
                        NonEvent evt = _item.Entity as NonEvent;
                        startTime = evt.Timestamp;
                        endTime = evt.EndTimestamp;
                        streamID = CameraStreamID.BestQ;
                    }

                    // try to get files directly from the archive
                    VideoArchiveManager vam = VideoArchiveManager.GetInstance();
                    // The archive query only distinguishes high quality; LowQ and BestQ both pass
                    // false.
                    bool highQ = streamID == CameraStreamID.HiQ;
                    List<String> files = vam.GetVideoFiles(_item.Entity.CameraID, startTime, endTime, highQ);
                    if (files != null && files.Count > 0)
                    {
                        log.WriteVerbose(string.Format("EnumerateWorkItem - GetArchiveVideoFiles for camera {0} from {1} to {2} returned {3} items:",
                            _item.Entity.CameraID, startTime, endTime, files.Count));

                        // manually construct the playlist
                        string exportId = _item.GetHashCode().ToString("x8");
                        string mediaPath = Path.Combine(_path, "media");
                        _item.Playlist = new Playlist(exportId, mediaPath, files.Count);
                        // foreach item in playlist, queue it for the transferers
                        int sequenceNo = 0;
                        foreach (string url in files)
                        {
                            // Clips are numbered 0, 1, 2 and so on in the order returned; the
                            // transfers land on this same camera's normal queue, which the worker
                            // running this job reaches after the job ends.
                            ExportedItemDownloader.Enqueue(_item, sequenceNo++, url, _callback);
                        }
                    }
                    else
                    {
                        // resort to manually constructing the playlist from encoding everything from camera
                        // call the web service and get the videos neccesary
                        WebServiceWrapper wsw = WebServiceWrapper.GetInstance();
                        ServerViqID serverViqID = _item.Entity.GetServerViqID();
                        // Fallback to the web service, passing the stream ID as its integer value.
                        string[] urls = wsw.GetVideoFiles(serverViqID, startTime, endTime, (int)streamID);
                        if (urls != null && urls.Length > 0)
                        {
                            log.WriteVerbose(string.Format("EnumerateWorkItem - GetVideoFiles for camera {0} from {1} to {2} returned {3} items:",
                                _item.Entity.CameraID, startTime, endTime, urls.Length));

                            // manually construct the playlist
                            string exportId = _item.GetHashCode().ToString("x8");
                            string mediaPath = Path.Combine(_path, "media");
                            _item.Playlist = new Playlist(exportId, mediaPath, urls.Length);
                            // foreach item in playlist, queue it for the transferers
                            int sequenceNo = 0;
                            foreach (string url in urls)
                            {
                                ExportedItemDownloader.Enqueue(_item, sequenceNo++, url, _callback);
                            }
                        }
                        else
                        {
                            log.WriteWarning(string.Format("EnumerateWorkItem - GetVideoFiles for camera {0} from {1} to {2} returned 0 items",
                                _item.Entity.CameraID, startTime, endTime));
                            // Neither source returned clips: the item is marked unavailable and
                            // enabled at once, and the callback reports failure with sequence 0
                            // and no path.
                            _item.Status = ExportStatus.Unavailable;
                            _item.Enabled = true;
                            // enable immediately so that it can be detected as failed to transfer
                            _callback.BeginInvoke(_item, 0, null, false, null, null);
                        }
                    }
                }
            }

            /// <summary>
            /// Reports the enumeration as failed for sequence 0 with no path; nothing already
            /// queued for the item is undone.
            /// </summary>
            public override void Cancel()
            {
                _callback.BeginInvoke(_item, 0, null, false, null, null);
            }
        }

        class TransferWorkItem : ExportWorkItem
        {

            int _sequenceNo = 0;
            string _mediaUrl = null;
            string _localPath = null;
            TransferProgressDelegate _callback = null;

            /// <summary>
            /// The constructor already records the clip in the playlist at sequenceNo and fixes the
            /// local path, so the playlist must exist and have that slot before the job is built.
            /// </summary>
            public TransferWorkItem(ExportedItem item, int sequenceNo, string mediaUrl, TransferProgressDelegate callback)
                : base(item)
            {
                _sequenceNo = sequenceNo;
                _mediaUrl = mediaUrl;
                _callback = callback;

                // The camera ID prefix keeps same-named clips from different cameras apart; e.g.
                // camera 12 and a URL ending in clip01.mp4 give 12_clip01.mp4.
                string mediaName = item.Entity.CameraID + "_" + Path.GetFileName(mediaUrl);
                // create the MediaFile item and stash it in the playlist
                MediaFile mediaFile = MediaFile.Create(item.Entity.CameraID, mediaUrl, mediaName);
                item.Playlist.Items[sequenceNo] = mediaFile;
                // get the local filepath to copy the file to
                string mediaPath = item.Playlist.MediaPath;
                _localPath = Path.Combine(mediaPath, mediaName);
            }

            public override void DoWork()
            {
                // see whether the file is from the archive or a CCTV camera
                Uri uri = new Uri(_mediaUrl);
                bool success = false;
                if (uri.Scheme == "file")
                {
                    // copy the file directly out of the archive
                    success = CopyFromArchiveWorker.TransferFile(_mediaUrl, _localPath);
                }
                else
                {
                    // download the file from camera
                    success = DownloadFromCameraWorker.TransferFile(_mediaUrl, _localPath);
                }
                // call the callback
                _callback.BeginInvoke(_item, _sequenceNo, _localPath, success, null, null);
            }

            public override void Cancel()
            {
                _callback.BeginInvoke(_item, _sequenceNo, _localPath, false, null, null);
            }
        }

        // Worker serves a queue of item to work on. There is one worker per camera.
        class ExportWorkQueue
        {
            /// <summary>
            /// Enumeration jobs go to hiQueue and transfer jobs to queue; the single AutoResetEvent
            /// wakes the one worker for either.
            /// </summary>
            Queue<ExportWorkItem> hiQueue = new Queue<ExportWorkItem>();
            Queue<ExportWorkItem> queue = new Queue<ExportWorkItem>();
            EventWaitHandle wake = new AutoResetEvent(false);
            Thread worker = null;
            Logger _logger = null;

            public ExportWorkQueue(string cameraId)
            {
                // The worker is a background thread, so it does not keep the process alive on
                // exit.
                worker = new Thread(Work);
                worker.Name = "ExportWorker: " + cameraId;
                worker.IsBackground = true;
                worker.Start();
                _logger = Logger.GetInstance();
            }

            #region Enqueue work

            // queue a work item to enumerate system event, etc.
            public void Enqueue(ExportedItem item, string localPath, TransferProgressDelegate callback)
            {
                _logger.WriteVerbose(string.Format("ExportWorkQueue - Queuing: {0}", item));
                lock (hiQueue)
                {
                    hiQueue.Enqueue(new EnumerateWorkItem(item, localPath, callback));
                    wake.Set();
                }
            }

            // queue a work item to fetch an item
            public void Enqueue(ExportedItem item, int sequenceNo, string mediaUrl, TransferProgressDelegate callback)
            {
                // Queuing a transfer marks the item pending and disabled and counts one more
                // pending operation on its playlist before the job itself is queued.
                _logger.WriteVerbose(string.Format("ExportWorkQueue - Queuing: {0} {1} {2}",
                    item.Playlist.PlaylistID, sequenceNo, mediaUrl));
                // the enumeration will have already happened before we get here
                // mark the item "dirty" until it is completely downloaded
                item.Status = ExportStatus.Pending;
                item.Enabled = false;
                // one more operation needed to complete
                item.Playlist.Pending++;
                // A direct call on the enqueuing thread reporting the clip as queued, with no path
                // and success true; the jobs' own reports use BeginInvoke instead.
                callback(item, sequenceNo, null, true);
                // queue the transfer work item
                lock (queue)
                {
                    queue.Enqueue(new TransferWorkItem(item, sequenceNo, mediaUrl, callback));
                    wake.Set();
                }
            }
            #endregion

            #region Dequeue work
            // clear the queue of things for the given item
            public void RemoveItemsFor(ExportedItem item, bool cancel)
            {
                // lock the queue to prevent new arrivals
                lock (this.hiQueue)
                {
                    // Rotates the queue exactly once: each of the Count jobs is taken from the
                    // front and either put back at the end, which keeps the original order, or
                    // dropped, with cancel reporting the dropped job as failed.
                    for (int i = this.hiQueue.Count; i > 0; i--)
                    {
                        ExportWorkItem workItem = this.hiQueue.Dequeue();
                        if (!workItem.IsForItem(item))
                            this.hiQueue.Enqueue(workItem);
                        else if (cancel)
                            workItem.Cancel();
                    }
                }
                lock (this.queue)
                {
                    for (int i = this.queue.Count; i > 0; i--)
                    {
                        ExportWorkItem workItem = this.queue.Dequeue();
                        if (!workItem.IsForItem(item))
                            this.queue.Enqueue(workItem);
                        else if (cancel)
                            workItem.Cancel();
                    }
                }
            }

            // dequeue all items in the queue
            public void Clear()
            {
                // Jobs are discarded without Cancel, so their callbacks never hear of them; a job
                // the worker has already taken still runs.
                lock (this.hiQueue)
                    this.hiQueue.Clear();
                lock (this.queue)
                    this.queue.Clear();
            }

            // cancel all items in the queue
            public void Cancel()
            {
                // Empties both queues and calls Cancel on each item, which reports it as failed.
                lock (this.hiQueue)
                {
                    // The job the worker is running at this moment is in neither queue and
                    // finishes normally.
                    for (int i = this.hiQueue.Count; i > 0; i--)
                    {
                        ExportWorkItem workItem = this.hiQueue.Dequeue();
                        workItem.Cancel();
                    }
                }
                lock (this.queue)
                {
                    for (int i = this.queue.Count; i > 0; i--)
                    {
                        ExportWorkItem workItem = this.queue.Dequeue();
                        workItem.Cancel();
                    }
                }
            }

            // Worker (dequeue) thread - do RPC on behalf of caller
            void Work()
            {
                // Runs for the life of the process, taking one job per pass: an enumeration job if
                // any, else a transfer job. Enqueuers set the event after adding, so a job added
                // while another runs still brings one more pass; several Sets before a wait
                // collapse into one, which is enough since the loop empties both queues before
                // waiting again.
                ExportWorkItem workItem;
                while (true)
                {
                    // see if there are any items in the work item HiPriority queue..
                    workItem = null;
                    lock (this.hiQueue)
                        if (this.hiQueue.Count > 0) workItem = this.hiQueue.Dequeue();

                    // if no more items in main queue, see if there are any items in the work item queue..
                    if (workItem == null)
                    {
                        lock (this.queue)
                            if (this.queue.Count > 0) workItem = this.queue.Dequeue();
                    }

                    // dispatch the worker item.. otherwise, wait until there is work to do..
                    if (workItem != null)
                    {
                        try
                        {
                            workItem.DoWork();
                        }
                        catch (Exception e)
                        {
                            _logger.WriteError(string.Format("ExportWorkQueue - Work item raised exception: {0}", e.Message));
                            // A failing job is logged and reported failed through its Cancel, and
                            // the loop carries on.
                            workItem.Cancel();
                        }
                    }
                    else
                        wake.WaitOne();
                }
            }
            #endregion
        }

        #endregion
    }
    #endregion
}
