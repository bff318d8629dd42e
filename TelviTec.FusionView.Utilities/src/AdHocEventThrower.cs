/*
 * Holds three static test events, each with its own delegate field and lock object, so subscribing
 * and unsubscribing are serialized per event. FireEventAdHocTest raises only the first event, and
 * only when DebugIni.AdHocTest is set.
 */
namespace TelviTec.FusionView.Utilities
{
    public class AdHocEventThrower
    {
        public static event GenericEventHandler EventAdHocTest1
        {
            // Each accessor locks a per-event object instead of the class, so the three
            // subscription lists never contend with each other.
            add { lock (_lockAdHocTest1) { _eventAdHocTest1 += value; } }
            remove { lock (_lockAdHocTest1) { _eventAdHocTest1 -= value; } }
        }

        public static event GenericEventHandler EventAdHocTest2
        {
            add { lock (_lockAdHocTest2) { _eventAdHocTest2 += value; } }
            remove { lock (_lockAdHocTest2) { _eventAdHocTest2 -= value; } }
        }

        public static event GenericEventHandler EventAdHocTest3
        {
            add { lock (_lockAdHocTest3) { _eventAdHocTest3 += value; } }
            remove { lock (_lockAdHocTest3) { _eventAdHocTest3 -= value; } }
        }

        #region Fire events

        /// <summary>
        /// When the AdHocTest debug setting is off, this call does nothing.
        /// </summary>
        public static void FireEventAdHocTest()
        {
            if (DebugIni.AdHocTest)
            {
                fireAdHocTest1();
            }
        }

        private static void fireAdHocTest1()
        {
            EventsHelper.Fire(_eventAdHocTest1);
        }

        private static void fireAdHocTest2()
        {
            EventsHelper.Fire(_eventAdHocTest2);
        }

        private static void fireAdHocTest3()
        {
            EventsHelper.Fire(_eventAdHocTest3);
        }

        #endregion Fire events

        #region Private data members

        private static GenericEventHandler _eventAdHocTest1;
        private static GenericEventHandler _eventAdHocTest2;
        private static GenericEventHandler _eventAdHocTest3;

        private static readonly object _lockAdHocTest1 = new object();
        private static readonly object _lockAdHocTest2 = new object();
        private static readonly object _lockAdHocTest3 = new object();

        #endregion Private data members
    }
}
