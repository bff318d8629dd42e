using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// One line of a message list: the device it concerns and the message.
    /// </summary>
    public class MessageListItem
    {
        public string CameraName;
        public string CameraID;
        public string IPAddress;
        public string Message;
    }

    /// <summary>
    /// What a message list window shows: header, texts before and after the lines, one line per
    /// device, progress counts and buttons. CyvitixMessageBox.Show hands it to the window, which
    /// follows it through the events: a changed property raises EventMessageListUpdated, an added
    /// line EventMessageListItemAdded.
    /// </summary>
    public class MessageList : IUniqueIdOwner
    {
        private static int _lastUniqueID;

        private readonly List<MessageListItem> _items = new List<MessageListItem>();
        private string _headerText = "";
        private string _preText = "";
        private string _postText = "";
        private MessageBoxImage _image = MessageBoxImage.Information;
        private MessageBoxButton _buttons = MessageBoxButton.OK;
        private bool _showProgressBar;
        private bool _progressIsIndeterminate;
        private bool _hideOKButton;
        private bool _allowShowCancel;
        private bool _close;
        private int _totalCount;
        private int _successCount;
        private int _failureCount;

        public event GenericEventHandler<MessageList> EventMessageListUpdated;
        public event GenericEventHandler<MessageList, MessageListItem> EventMessageListItemAdded;
        public event GenericEventHandler<MessageList> EventMessageListCleared;

        public MessageList()
        {
            MyUniqueID = Interlocked.Increment(ref _lastUniqueID);
        }

        public int MyUniqueID { get; private set; }

        /// <summary>
        /// Whatever the owner wants back when the window closes.
        /// </summary>
        public object Parameter { get; set; }

        /// <summary>
        /// A copy of the lines, safe to walk while lines are added.
        /// </summary>
        public List<MessageListItem> Items
        {
            get { lock (_items) return new List<MessageListItem>(_items); }
        }

        public string HeaderText { get { return _headerText; } set { _headerText = value; updated(); } }
        public string PreText { get { return _preText; } set { _preText = value; updated(); } }
        public string PostText { get { return _postText; } set { _postText = value; updated(); } }
        public MessageBoxImage Image { get { return _image; } set { _image = value; updated(); } }
        public MessageBoxButton Buttons { get { return _buttons; } set { _buttons = value; updated(); } }
        public bool ShowProgressBar { get { return _showProgressBar; } set { _showProgressBar = value; updated(); } }
        public bool ProgressIsIndeterminate { get { return _progressIsIndeterminate; } set { _progressIsIndeterminate = value; updated(); } }
        public bool HideOKButton { get { return _hideOKButton; } set { _hideOKButton = value; updated(); } }
        public bool AllowShowCancel { get { return _allowShowCancel; } set { _allowShowCancel = value; updated(); } }

        /// <summary>
        /// Setting it true closes the window that shows the list.
        /// </summary>
        public bool Close { get { return _close; } set { _close = value; updated(); } }

        public int TotalCount { get { return _totalCount; } set { _totalCount = value; updated(); } }
        public int SuccessCount { get { return _successCount; } set { _successCount = value; updated(); } }
        public int FailureCount { get { return _failureCount; } set { _failureCount = value; updated(); } }

        public int ProcessedCount
        {
            get { return _successCount + _failureCount; }
        }

        public void AddMessage(string cameraName, string cameraId, string ipAddress, string message)
        {
            MessageListItem item = new MessageListItem { CameraName = cameraName, CameraID = cameraId, IPAddress = ipAddress, Message = message };
            lock (_items)
                _items.Add(item);
            EventsHelper.Fire(EventMessageListItemAdded, this, item);
        }

        private void updated()
        {
            EventsHelper.Fire(EventMessageListUpdated, this);
        }
    }
}
