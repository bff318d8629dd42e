using System;
using System.Collections.Generic;
using System.IO;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The exported items of one export folder: Current is the client's own export folder, which
    /// the export buttons fill; Managers(folder) opens another folder for import. Each item is
    /// downloaded by ExportedItemDownloader into the folder's media subfolder, and the list is
    /// kept in the folder as ExportedItems.xml (the evidence file that goes with copies).
    /// </summary>
    public class ExportedItemsManager
    {
        public const string ItemsFileName = "ExportedItems.xml";
        private const string MediaFolderName = "media";
        private const string ResourcesFolderName = "resources";

        private static ExportedItemsManager _current;
        private static Dictionary<string, ExportedItemsManager> _managers = new Dictionary<string, ExportedItemsManager>(StringComparer.OrdinalIgnoreCase);
        private Logger _log = Logger.GetInstance();
        private ExportedItems _items;

        private ExportedItemsManager(string folder)
        {
            _items = new ExportedItems(folder);
            Refresh(false);
        }

        /// <summary>The client's own export folder, under the storage root.</summary>
        public static ExportedItemsManager Current
        {
            get
            {
                lock (_managers)
                {
                    if (_current == null)
                        _current = Managers(Path.Combine(Config.GetInstance().GetAppStorageRootFolder(), "Export"));
                    return _current;
                }
            }
        }

        /// <summary>The folder the import view shows.</summary>
        public static ExportedItemsManager CurrentImportManager { get; set; }

        /// <summary>The one manager of the folder.</summary>
        public static ExportedItemsManager Managers(string folder)
        {
            lock (_managers)
            {
                ExportedItemsManager manager;
                if (!_managers.TryGetValue(folder, out manager))
                {
                    manager = new ExportedItemsManager(folder);
                    _managers[folder] = manager;
                }
                return manager;
            }
        }

        public ExportedItems ExportedItems
        {
            get { return _items; }
        }

        private string itemsFile
        {
            get { return Path.Combine(_items.Path, ItemsFileName); }
        }

        /// <summary>An incident can be exported once, by an operator with the export right.</summary>
        public bool CanExport(UIIncident incident)
        {
            if (incident == null || incident.PrimaryCameraID == null)
                return false;
            if (!SecurityManager.GetInstance().IsAllowed(OperatorRights.ExportVideo, incident.PrimaryCameraID))
                return false;
            return !_items.Contains(new ExportedItem(entityOf(incident), null));
        }

        /// <summary>Exports the incident's video; callback (a GenericEventHandler of ExportedItem) hears when it is done.</summary>
        public void Enqueue(UIIncident incident, object callback)
        {
            enqueue(new ExportedItem(entityOf(incident), callback));
        }

        /// <summary>Exports a camera's recorded video between two UTC times.</summary>
        public void Enqueue(ServerViqID cameraId, DateTime startUtc, DateTime endUtc, int offsetMinutes, object callback)
        {
            enqueue(new ExportedItem(new NonEvent(cameraId.ToStringShort(), startUtc, endUtc, offsetMinutes, CameraStreamID.BestQ), callback));
        }

        private static CameraEntity entityOf(UIIncident incident)
        {
            string cameraId = incident.PrimaryCameraIdStringShort;
            // the server's UTC times with the camera's offset, as the downloader and the other exports take them
            ServerDate serverStart = incident.ServerStartTime ?? new ServerDate();
            DateTime start = DateTime.SpecifyKind(serverStart.utcDate.GetValueOrDefault(), DateTimeKind.Utc);
            int offset = serverStart.offsetMinutes;
            DateTime end = incident.ServerEndTime != null
                ? DateTime.SpecifyKind(incident.ServerEndTime.utcDate.GetValueOrDefault(), DateTimeKind.Utc) : start.AddSeconds(incident.Duration);
            if (incident.SystemAlarm)
            {
                return new SystemEvent(cameraId, incident.ID.ToString(), start, offset, end, incident.Duration,
                    incident.Activity, incident.Acknowledged, incident.AcknowledgementNotes);
            }
            return new RuleViolation(cameraId, incident.ID.ToString(), start, offset, end, incident.Duration,
                incident.RuleName, incident.ObjectType, incident.SoiName, incident.Activity,
                incident.Acknowledged, incident.FalseAlarm, incident.AcknowledgementNotes);
        }

        private void enqueue(ExportedItem item)
        {
            if (_items.Contains(item))
            {
                return;
            }
            item.Status = ExportStatus.Pending;
            MiscUtils.DoInGuiThread(delegate
            {
                _items.Add(item);
                save();
            });
            Directory.CreateDirectory(Path.Combine(_items.Path, MediaFolderName));
            ExportedItemDownloader.Enqueue(item, _items.Path, onTransferProgress);
        }

        /// <summary>
        /// A null path announces a queued file (true) or an item with no video (false); a path
        /// reports one finished file. The item is done when its playlist has no file left pending.
        /// </summary>
        private void onTransferProgress(ExportedItem item, int sequenceNo, string localPath, bool success)
        {
            if (localPath == null)
            {
                if (success)
                {
                    _items.AddPendingFile();
                    return;
                }
                finish(item, false);
                return;
            }

            long size = File.Exists(localPath) ? new FileInfo(localPath).Length : 0;
            MediaFile file = item.Playlist.Items[sequenceNo];
            if (file != null)
                file.Size = size;
            _items.CompletePendingFile(size);
            bool done;
            lock (item)
            {
                if (!success)
                    item.Playlist.Incomplete = true;
                done = --item.Playlist.Pending <= 0;
            }
            if (done)
                finish(item, !item.Playlist.Incomplete);
        }

        /// <summary>The item counts once as done; its files' sizes were counted as each arrived.</summary>
        private void finish(ExportedItem item, bool success)
        {
            MiscUtils.DoInGuiThread(delegate
            {
                item.Status = success ? ExportStatus.Completed : ExportStatus.Unavailable;
                item.Enabled = true;
                _items.CompletePendingItem();
                save();
                GenericEventHandler<ExportedItem> callback = item.ExportCompletionCallback as GenericEventHandler<ExportedItem>;
                if (callback != null)
                    callback(item);
            });
        }

        /// <summary>
        /// Reads the folder's list when none is shown, or again with force while no export is
        /// still pending (the saved copy would overwrite it); the counts are rebuilt from the
        /// items found.
        /// </summary>
        public void Refresh(bool force)
        {
            if (_items.Count == 0 || force && !new List<ExportedItem>(_items).Exists(i => i.Status == ExportStatus.Pending))
            {
                ForceLoadCollection();
            }
        }

        /// <summary>Reads the folder's list into the shown collection.</summary>
        public void ForceLoadCollection()
        {
            ExportedItems saved = File.Exists(itemsFile)
                ? Util.DeserializeObjectFromXmlString(File.ReadAllText(itemsFile), typeof(ExportedItems)) as ExportedItems
                : null;
            MiscUtils.DoInGuiThread(delegate
            {
                foreach (ExportedItem item in _items)
                    release(item, false);
                _items.Clear();
                _items.ResetSize();
                _items.ResetCompletedCount();
                if (saved == null)
                    return;
                foreach (ExportedItem item in saved)
                {
                    // an item with no video, or with a file that failed, is back as it finished: unavailable
                    item.Status = item.Playlist != null && !item.Playlist.Incomplete ? ExportStatus.Completed : ExportStatus.Unavailable;
                    _items.Add(item);
                    long size = 0;
                    // the media folder isn't saved with the list: its files lie in this folder's
                    if (item.Playlist != null)
                        item.Playlist.MediaPath = Path.Combine(_items.Path, MediaFolderName);
                    if (item.Playlist != null && item.Playlist.Items != null)
                    {
                        // the list holds each of its files (see release): one another item holds too is shared
                        for (int i = 0; i < item.Playlist.Items.Length; i++)
                            if (item.Playlist.Items[i] != null)
                                size += (item.Playlist.Items[i] = MediaFile.Coalesce(item.Playlist.Items[i])).Size;
                    }
                    _items.IncrementCompletedCount(size);
                }
            });
        }

        /// <summary>Size is what the folder's media files take.</summary>
        public void RefreshTotalSize()
        {
            long size = 0;
            string media = Path.Combine(_items.Path, MediaFolderName);
            if (Directory.Exists(media))
            {
                foreach (string file in Directory.GetFiles(media))
                    size += new FileInfo(file).Length;
            }
            _items.ResetSize();
            _items.AddIncompleteItemSize(size);
        }

        /// <summary>Drops every item and its media from the folder.</summary>
        public void Clear()
        {
            removeItems(new List<ExportedItem>(_items));
        }

        /// <summary>Drops the items the operator selected, with the media no other item holds.</summary>
        public void ClearSelected()
        {
            removeItems(new List<ExportedItem>(_items).FindAll(i => i.Selected));
        }

        /// <summary>Empties the shown list, leaving the folder as it is.</summary>
        public void ForceClearCollection()
        {
            MiscUtils.DoInGuiThread(delegate
            {
                foreach (ExportedItem item in _items)
                    release(item, false);
                _items.Clear();
            });
        }

        private void removeItems(List<ExportedItem> items)
        {
            foreach (ExportedItem item in items)
            {
                ExportedItemDownloader.RemoveItemsFor(item, false);
                release(item, true);
                _items.Remove(item);
            }
            save();
        }

        /// <summary>
        /// The list lets go of the item's files, which MediaFile counts the holders of (the
        /// downloader and the load register them); with delete, a file no item holds any more goes.
        /// </summary>
        private static void release(ExportedItem item, bool delete)
        {
            if (item.Playlist == null || item.Playlist.Items == null)
                return;
            foreach (MediaFile file in item.Playlist.Items)
            {
                string path = file == null ? null : Path.Combine(item.Playlist.MediaPath, file.Path);
                if (path != null && MediaFile.Release(file.Path) && delete && File.Exists(path))
                    File.Delete(path);
            }
        }

        /// <summary>The selected items that exported fully, as a list for the target folder.</summary>
        public ExportedItems GetGoodSelectedExportedItems(string targetFolder)
        {
            ExportedItems good = new ExportedItems(targetFolder);
            good.Username = _items.Username;
            foreach (ExportedItem item in _items)
            {
                if (item.Selected && item.Status == ExportStatus.Completed)
                    good.Add(item);
            }
            return good;
        }

        /// <summary>The media files (paths) of the selected items.</summary>
        public List<string> GetSelectedFilesInMedia()
        {
            List<string> files = new List<string>();
            foreach (ExportedItem item in _items)
            {
                if (!item.Selected || item.Playlist == null || item.Playlist.Items == null)
                    continue;
                foreach (MediaFile file in item.Playlist.Items)
                {
                    string path = file == null ? null : Path.Combine(item.Playlist.MediaPath, file.Path);
                    if (path != null && !files.Contains(path))
                        files.Add(path);
                }
            }
            return files;
        }

        /// <summary>The files lying in the export folder itself (not in its subfolders), but the list.</summary>
        public List<string> GetFilesInExportFolder()
        {
            List<string> files = new List<string>();
            if (Directory.Exists(_items.Path))
            {
                foreach (string file in Directory.GetFiles(_items.Path))
                {
                    if (!string.Equals(Path.GetFileName(file), ItemsFileName, StringComparison.OrdinalIgnoreCase))
                        files.Add(file);
                }
            }
            return files;
        }

        /// <summary>
        /// Copies the export to the target folder: everything when selected is null, else the
        /// resources, the given media and folder files and the selected list as the evidence file.
        /// progress is called per file, as MiscUtils.CopyDirectory calls it: true from it stops the
        /// copy. Returns true if stopped, as the progress window takes it.
        /// </summary>
        public bool CopyTo(string targetFolder, ExportedItems selected, List<string> mediaFiles, List<string> folderFiles, MiscUtils.ProgressDelegate progress)
        {
            if (selected == null)
            {
                return Directory.Exists(_items.Path) && MiscUtils.CopyDirectory(new DirectoryInfo(_items.Path), new DirectoryInfo(targetFolder), progress);
            }
            DirectoryInfo resources = new DirectoryInfo(Path.Combine(_items.Path, ResourcesFolderName));
            if (resources.Exists && MiscUtils.CopyDirectory(resources, new DirectoryInfo(Path.Combine(targetFolder, ResourcesFolderName)), progress))
                return true;
            string targetMedia = Path.Combine(targetFolder, MediaFolderName);
            Directory.CreateDirectory(targetMedia);
            foreach (string file in mediaFiles)
            {
                if (File.Exists(file))
                    File.Copy(file, Path.Combine(targetMedia, Path.GetFileName(file)), true);
                if (progress != null && progress())
                    return true;
            }
            foreach (string file in folderFiles)
            {
                File.Copy(file, Path.Combine(targetFolder, Path.GetFileName(file)), true);
                if (progress != null && progress())
                    return true;
            }
            File.WriteAllText(Path.Combine(targetFolder, ItemsFileName), Util.SerializeObjectToXmlString(selected));
            return progress != null && progress();
        }

        private void save()
        {
            try
            {
                Directory.CreateDirectory(_items.Path);
                File.WriteAllText(itemsFile, Util.SerializeObjectToXmlString(_items));
            }
            catch (Exception ex)
            {
                _log.WriteError("ExportedItemsManager: saving {0}: {1}", itemsFile, ex.Message);
            }
        }
    }
}
