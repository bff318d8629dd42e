namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// The program-wide progress indicator's controller: any part calls these, and the main
    /// window, which subscribes to the events, draws the indicator. Start shows progress that
    /// approaches completion asymptotically until Finish completes it or Stop removes it; Update
    /// shows a known percentage until StopUpdate.
    /// </summary>
    public class ProgressController
    {
        public static event GenericEventHandler EventStartAsymptoticProgress;
        public static event GenericEventHandler EventCompleteAsymptoticProgress;
        public static event GenericEventHandler EventStopAsymptoticProgress;
        public static event GenericEventHandler<double, double, double> EventStartProgressAnimation;
        public static event GenericEventHandler<double> EventUpdateProgress;
        public static event GenericEventHandler EventStopUpdateProgress;

        public static void Start()
        {
            EventsHelper.Fire(EventStartAsymptoticProgress);
        }

        public static void Finish()
        {
            EventsHelper.Fire(EventCompleteAsymptoticProgress);
        }

        public static void Stop()
        {
            EventsHelper.Fire(EventStopAsymptoticProgress);
        }

        /// <param name="percent">0 to 100</param>
        public static void Update(double percent)
        {
            EventsHelper.Fire(EventUpdateProgress, percent);
        }

        public static void StopUpdate()
        {
            EventsHelper.Fire(EventStopUpdateProgress);
        }
    }
}
