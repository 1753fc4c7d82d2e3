/*
 * A no-op tracking event: every AddParameter overload returns the same object without storing
 * anything, and Submit does nothing, so chained calls still work when no real tracker is
 * registered.
 */
namespace Fidelity.Telemetry
{
    public class DummyEvent : Tracking.TrackingEvent
    {
        /// <summary>
        /// Shared instance; since the event keeps no state, one object can serve every caller.
        /// </summary>
        public static DummyEvent instance = new DummyEvent();

        public Tracking.TrackingEvent AddParameter(string name, float value)
        {
            return this;
        }

        public Tracking.TrackingEvent AddParameter(string name, bool value)
        {
            return this;
        }

        public Tracking.TrackingEvent AddParameter(string name, double value)
        {
            return this;
        }

        public Tracking.TrackingEvent AddParameter(string name, int value)
        {
            return this;
        }

        public Tracking.TrackingEvent AddParameter(string name, long value)
        {
            return this;
        }

        public Tracking.TrackingEvent AddParameter(string name, string value)
        {
            return this;
        }

        public void Submit()
        {
        }

        public override string ToString()
        {
            return "DummyEvent";
        }
    }
}
