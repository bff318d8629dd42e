using System;

using TelviTec.WebServiceProxy;
using TelviTec.FusionView;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.Utilities;


namespace TelviTec.FusionView
{
    /// <summary>
    /// This class is to support setting up a test with particular settings.
    /// </summary>
    class AdHocTestStarter
    {
        /// <summary>
        /// This flag will be set true if we went through the SetAdHocTest1 method
        /// and some ad hoc test setup was done.
        /// </summary>
        public static bool IsInitialized = false;

        
        /// <summary>
        /// Meant to be called at startup; it may be called again safely.
        /// </summary>
        public static void SetAdHocTest()
        {
            // Nothing is wired unless the debug setting asks for ad hoc testing, and IsInitialized
            // then stays false.
            if ( DebugIni.AdHocTest )
            {
                setAdHocTest1();

                IsInitialized = true;
            }            
        }

        private static void setAdHocTest1()
        {
            // Note that a plus (+=) means to create another listener.
            // A minus (-=) means to stop listenting for this event.

            AdHocEventThrower.EventAdHocTest1 -= on_AdHocEventThrower_EventAdHocTest1;
            // Removing the handler first keeps exactly one subscription, so calling SetAdHocTest
            // more than once does not make one trigger open the dashboard several times.
            AdHocEventThrower.EventAdHocTest1 += on_AdHocEventThrower_EventAdHocTest1;
        }

        private static void setAdHocTest2()
        {
            // Plain += with no prior -=, so each call adds another listener and the handler runs
            // once per call.
            AdHocEventThrower.EventAdHocTest2 += on_AdHocEventThrower_EventAdHocTest2;
        }

        private static void setAdHocTest3()
        {
            AdHocEventThrower.EventAdHocTest3 += on_AdHocEventThrower_EventAdHocTest3;
        }

        private static void on_AdHocEventThrower_EventAdHocTest1()
        {
            DebugDashboard.LoadDebugIniAndOpen();
        }

        private static void on_AdHocEventThrower_EventAdHocTest2()
        {
        }

        private static void on_AdHocEventThrower_EventAdHocTest3()
        {
        }


        /// <summary>
        /// Plays back a fixed two-minute archived clip from one camera, from archiveStartTime to
        /// archiveEndTime.
        /// </summary>
        private static void testSimpleArchiveMovie()
        {
            ServerViqID serverViqID = ServerViqID.CreateFromString("001f9200020a");
            DateTime movieStartTime = new DateTime(2008, 9, 18, 17, 23, 20);
            DateTime archiveStartTime = new DateTime(2008, 9, 18, 1, 23, 20);
            DateTime archiveEndTime = new DateTime(2008, 9, 18, 1, 25, 20);

            ArchivedMovie movie = new ArchivedMovie(serverViqID, movieStartTime, archiveStartTime, archiveEndTime, false);

            PlaybackWindow.GetInstance().OpenWithHistoricalStream(movie, true);
        }
    }
}
