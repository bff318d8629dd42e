using System.Threading;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// A process-wide increasing number that identifies its owner in logs and DoRarely keys; the
    /// first one handed out is 1.
    /// </summary>
    public class UniqueID
    {
        private static int _lastId;
        private readonly int _id;

        public UniqueID(object owner)
        {
            _id = Interlocked.Increment(ref _lastId);
        }

        public int ID
        {
            get { return _id; }
        }
    }
}
