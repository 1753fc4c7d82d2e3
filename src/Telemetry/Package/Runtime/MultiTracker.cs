/*
 * Sends one tracking call to every registered tracker. Track asks each tracker for its own event
 * and wraps them all in a MultiEvent, whose AddParameter and Submit forward to each wrapped event
 * in list order. If a tracker's Track throws, the error is logged and a no-op event takes its
 * place, so the other trackers still receive the call. Submit also catches and logs errors per
 * event, while exceptions from AddParameter are not caught and reach the caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fidelity.Telemetry
{
    /* Tracking utility that allows tracking with multiple trackers at once. */
    class MultiTracker : Tracking.Tracker
    {
        /// <summary>
        /// Registration appends to this list and deregistration removes from it; Track reads the
        /// count once, so changes apply from the next event.
        /// </summary>
        public List<Tracking.Tracker> trackers = new List<Tracking.Tracker>();

        public Tracking.TrackingEvent Track(string eventName)
        {
            var count = trackers.Count;
            Tracking.TrackingEvent[] events = new Tracking.TrackingEvent[count];
            for (int i = 0; i < count; ++i)
            {
                try
                {
                    events[i] = trackers[i].Track(eventName);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("Failed to track using \"{0}\": {1}", trackers[i], e);
                    // A fresh no-op event keeps the array free of nulls, so MultiEvent never has
                    // to check.
                    events[i] = new DummyEvent();
                }
            }
            return new MultiEvent(events);
        }

        private class MultiEvent : Tracking.TrackingEvent
        {
            /// <summary>
            /// The array is stored as given, with one entry per tracker.
            /// </summary>
            private Tracking.TrackingEvent[] events;

            public MultiEvent(Tracking.TrackingEvent[] events)
            {
                this.events = events;
            }

            public Tracking.TrackingEvent AddParameter(string name, int value)
            {
                // An exception here ends the loop, so later events do not get this parameter.
                for (int i = 0, c = events.Length; i < c; ++i)
                {
                    events[i].AddParameter(name, value);
                }
                return this;
            }


            public Tracking.TrackingEvent AddParameter(string name, long value)
            {
                for (int i = 0, c = events.Length; i < c; ++i)
                {
                    events[i].AddParameter(name, value);
                }
                return this;
            }

            public Tracking.TrackingEvent AddParameter(string name, double value)
            {
                for (int i = 0, c = events.Length; i < c; ++i)
                {
                    events[i].AddParameter(name, value);
                }
                return this;
            }


            public Tracking.TrackingEvent AddParameter(string name, bool value)
            {
                for (int i = 0, c = events.Length; i < c; ++i)
                {
                    events[i].AddParameter(name, value);
                }
                return this;
            }

            public Tracking.TrackingEvent AddParameter(string name, float value)
            {
                for (int i = 0, c = events.Length; i < c; ++i)
                {
                    events[i].AddParameter(name, value);
                }
                return this;
            }

            public Tracking.TrackingEvent AddParameter(string name, string value)
            {
                for (int i = 0, c = events.Length; i < c; ++i)
                {
                    events[i].AddParameter(name, value);
                }
                return this;
            }

            public void Submit()
            {
                for (int i = 0, c = events.Length; i < c; ++i)
                {
                    try
                    {
                        events[i].Submit();
                    }
                    catch(Exception e)
                    {
                        Debug.LogErrorFormat("Failed to submit event \"{0}\": {1}", events[i], e);
                    }
                }
            }
        }
    }
}
