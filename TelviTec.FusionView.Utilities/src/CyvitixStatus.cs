/*
 * Keeps a deduplicated, lock-guarded list of warning entries that other code adds and clears by
 * type and camera ID, and turns each entry into localized text. AddItem and RemoveItem change the
 * shared list under its lock and log the change, then notify subscribers outside the lock. Readers
 * take the same lock and return a count, the first entry's short text, or fresh string lists. Each
 * entry formats itself through two lookups keyed by ItemType, a short one and a long one.
 * FullMessage merges the two with whichever device, camera ID and file details are set.
 */
using System.Collections.Generic;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// Process-wide list of warnings shown to the user, newest first, guarded by locking on the
    /// list itself; every change that adds or removes an entry raises EventCyvitixStatusModified
    /// once.
    /// </summary>
    public static class CyvitixStatus
    {
        public static event GenericEventHandler EventCyvitixStatusModified
        {
            add { lock (_lockCyvitixStatusModified) { _eventCyvitixStatusModified += value; } }
            remove { lock (_lockCyvitixStatusModified) { _eventCyvitixStatusModified -= value; } }
        }

        /// <summary>
        /// Delegate list behind EventCyvitixStatusModified. It has its own lock, separate from
        /// _list, so subscribing never waits on list work.
        /// </summary>
        private static GenericEventHandler _eventCyvitixStatusModified;
        private static readonly object _lockCyvitixStatusModified = new object();

        private static Logger _log = Logger.GetInstance();
        /// <summary>
        /// Index 0 is always the newest entry because AddItem inserts at the front, and every read
        /// or write of the list happens inside lock (_list).
        /// </summary>
        private static List<CyvitixStatusItem> _list = new List<CyvitixStatusItem>();

        /// <summary>
        /// One warning: its type plus an optional camera name, camera ID and file name, any of
        /// which may be null or empty.
        /// </summary>
        public class CyvitixStatusItem
        {
            public ItemType Typ;

            public string CameraName;
            public string CameraID;
            public string FileName;

            public CyvitixStatusItem(ItemType typ, string cameraName, string cameraID, string fileName)
            {
                Typ = typ;

                CameraName = cameraName;
                CameraID = cameraID;
                FileName = fileName;
            }

            /// <summary>
            /// Maps a type to its short localized text; a value outside the five named types yields
            /// an empty string.
            /// </summary>
            public static string ItemTypeToString(ItemType typ)
            {
                string itemText = "";

                switch (typ)
                {
                    case CyvitixStatus.ItemType.DiskAlmostFull:
                        itemText = UIText.Get("CyvitixStatusDiskAlmostFull");
                        break;

                    case CyvitixStatus.ItemType.CameraTimeMaybeWrong:
                        itemText = UIText.Get("CyvitixStatusCameraTimeMaybeWrong");
                        break;

                    case CyvitixStatus.ItemType.AlarmSoundFileMissing:
                        itemText = UIText.Get("CyvitixStatusAlarmSoundFileMissing");
                        break;

                    case CyvitixStatus.ItemType.FoundationHasMixedVersions:
                        itemText = UIText.Get("CyvitixStatusFoundationHasMixedVersions");
                        break;

                    case CyvitixStatus.ItemType.FoundationHasMixedBootVersions:
                        itemText = UIText.Get("CyvitixStatusFoundationHasMixedBootVersions");
                        break;

                    default:
                        // empty string
                        break;
                }

                return itemText;
            }

            /// <summary>
            /// Longer text for the same types. DiskAlmostFull and AlarmSoundFileMissing use their
            /// own keys here, while the other three reuse the keys from ItemTypeToString.
            /// </summary>
            public static string ItemTypeToLongString(ItemType typ)
            {
                string itemText = "";

                switch (typ)
                {
                    case CyvitixStatus.ItemType.DiskAlmostFull:
                        itemText = UIText.Get("ErrDiskAlmostFull");
                        break;

                    case CyvitixStatus.ItemType.CameraTimeMaybeWrong:
                        itemText = UIText.Get("CyvitixStatusCameraTimeMaybeWrong");
                        break;

                    case CyvitixStatus.ItemType.AlarmSoundFileMissing:
                        itemText = UIText.Get("CyvitixStatusAlarmSoundFileMissingLongMessage");
                        break;

                    case CyvitixStatus.ItemType.FoundationHasMixedVersions:
                        itemText = UIText.Get("CyvitixStatusFoundationHasMixedVersions");
                        break;

                    case CyvitixStatus.ItemType.FoundationHasMixedBootVersions:
                        itemText = UIText.Get("CyvitixStatusFoundationHasMixedBootVersions");
                        break;

                    default:
                        // empty string
                        break;
                }

                return itemText;
            }

            public string ShortMessage
            {
                get { return ItemTypeToString(Typ); }
            }

            public string FullMessage
            {
                get
                {
                    string message = ShortMessage;

                    string longString = ItemTypeToLongString(Typ);
                    // The long text is appended after a colon and line break only when it differs
                    // from the short one, which avoids a repeat when both lookups return the same
                    // text.
                    if (message != longString)
                    {
                        message += ":\r\n" + longString;
                    }

                    // The device name starts a new line, and camera ID and file follow after two
                    // spaces each, every part only when non-empty. For example, name "Lobby" with
                    // ID "7" and no file appends a line holding the localized Device label with
                    // Lobby, then the CameraID label with 7.
                    if (!string.IsNullOrEmpty(CameraName))
                    {
                        message += "\n" + UIText.Get("Device") + ": " + CameraName;
                    }

                    if (!string.IsNullOrEmpty(CameraID))
                    {
                        message += "  " + UIText.Get("CameraID") + ": " + CameraID;
                    }

                    if (!string.IsNullOrEmpty(FileName))
                    {
                        message += "  " + UIText.Get("File") + ": " + FileName;
                    }

                    return message;
                }
            }
        }

        public enum ItemType
        {
            DiskAlmostFull,
            CameraTimeMaybeWrong,
            AlarmSoundFileMissing,
            FoundationHasMixedVersions,
            FoundationHasMixedBootVersions,
        }

        /// <summary>
        /// The count is read under the list lock so it is never taken mid-update.
        /// </summary>
        public static int Count
        {
            get
            {
                int count = 0;

                lock (_list)
                {
                    count = _list.Count;
                }

                return count;
            }
        }

        public static void AddItem(ItemType typ, string cameraID, string cameraName, string fileName)
        {
            CyvitixStatusItem itemToAdd = new CyvitixStatusItem(typ, cameraName, cameraID, fileName);
            CyvitixStatusItem foundItem = null;

            lock (_list)
            {
                foreach (CyvitixStatusItem item in _list)
                {
                    // An existing entry of the same type blocks the new one in three cases: it has
                    // a non-empty CameraID equal to the new one, it has a non-empty FileName equal
                    // to the new one, or it has neither a CameraID nor a FileName. For example,
                    // with DiskAlmostFull for camera "5" present, adding it again for "5" is
                    // dropped, while adding it for "6" is inserted. An existing entry with no ID
                    // and no file blocks every later entry of its type.
                    if ((item.Typ == itemToAdd.Typ) &&
                        ((!string.IsNullOrEmpty(item.CameraID) && (item.CameraID == itemToAdd.CameraID)) ||
                         (!string.IsNullOrEmpty(item.FileName) && (item.FileName == itemToAdd.FileName)) ||
                         (string.IsNullOrEmpty(item.CameraID) && (string.IsNullOrEmpty(item.FileName)))))
                    {
                        // item already exists, and it should only be in the list once
                        foundItem = item;
                        break;
                    }
                }

                if (foundItem == null)
                {
                    _list.Insert(0, itemToAdd);
                    _log.WriteWarning("VIQSTATUS: AddItem: {0}", itemToAdd.FullMessage);
                }
            }

            // The event is raised after the lock is released, and only when an entry was actually
            // inserted, so a duplicate add notifies nobody.
            if (foundItem == null)
            {
                EventsHelper.Fire(_eventCyvitixStatusModified);
            }
        }

        /// <summary>
        /// An empty cameraID removes every entry of that type, whatever its CameraID. Any other
        /// value, null included, removes only entries whose CameraID equals it. Matches are
        /// collected first and removed in a second loop because a List cannot be changed while
        /// foreach enumerates it.
        /// </summary>
        public static void RemoveItem(ItemType typ, string cameraID)
        {
            List<CyvitixStatusItem> itemsToRemove = new List<CyvitixStatusItem>();

            lock (_list)
            {
                foreach (CyvitixStatusItem item in _list)
                {
                    if (item.Typ == typ)
                    {
                        if ((item.CameraID == cameraID) ||
                            ((item.CameraID != "") && (cameraID == "")))
                        {
                            itemsToRemove.Add(item);
                        }
                    }
                }

                foreach (CyvitixStatusItem item in itemsToRemove)
                {
                    _list.Remove(item);
                    _log.WriteVerbose("VIQSTATUS: RemoveItem: {0}", item.FullMessage);
                }
            }

            // Subscribers hear once per call however many entries went, and not at all when
            // nothing matched.
            if (itemsToRemove.Count > 0)
            {
                EventsHelper.Fire(_eventCyvitixStatusModified);
            }
        }

        /// <summary>
        /// Returns the most recently added entry's short text, or an empty string when the list is
        /// empty.
        /// </summary>
        public static string GetNewestShortMessage()
        {
            string message = "";

            lock (_list)
            {
                if (_list.Count > 0)
                {
                    message = _list[0].ShortMessage;
                }
            }

            return message;
        }

        /// <summary>
        /// Both list readers copy text into a new list under the lock, so callers can keep and
        /// iterate the result while other threads change the status.
        /// </summary>
        public static List<string> GetAllShortMessages()
        {
            List<string> messages = new List<string>();

            lock (_list)
            {
                foreach (CyvitixStatusItem item in _list)
                {
                    messages.Add(item.ShortMessage);
                }
            }

            return messages;
        }

        public static List<string> GetAllFullMessages()
        {
            List<string> messages = new List<string>();

            lock (_list)
            {
                foreach (CyvitixStatusItem item in _list)
                {
                    messages.Add(item.FullMessage);
                }
            }

            return messages;
        }
    }
}
