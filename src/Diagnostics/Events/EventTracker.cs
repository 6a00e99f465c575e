namespace DevExpress.Diagnostics.Events {
    /// <summary>
    /// Reports usage events to the registered tracker; while none is registered, Send does nothing.
    /// </summary>
    public static class EventTracker {
        internal static DefaultEventTracker Tracker { get; set; }
        public static void Send(string name) {
            DefaultEventTracker tracker = Tracker;
            if(tracker != null)
                tracker.TrackEvent(name);
        }
    }

    /// <summary>
    /// Writes each event to the Log.
    /// </summary>
    public class DefaultEventTracker {
        public static void RegisterTracker() {
            EventTracker.Tracker = new DefaultEventTracker();
        }
        public static void UnRegisterTracker() {
            EventTracker.Tracker = null;
        }
        internal void TrackEvent(string name) {
            Log.SendInfo("Event: {0}", name);
        }
    }
}
