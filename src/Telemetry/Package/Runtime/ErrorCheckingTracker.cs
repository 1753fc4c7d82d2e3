/*
 * A tracker that records nothing but enforces the event protocol by throwing Failure. An event may
 * not receive the same parameter name twice, and may not be changed or submitted again after
 * Submit. Track may not start a new event while the previous one is unsubmitted. The typed
 * overloads turn their value into a string (floats and doubles with the invariant culture) and
 * pass it to the string overload, so the duplicate check covers every type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Fidelity.Telemetry
{
    public class ErrorCheckingTracker : Tracking.Tracker
    {
        public class Failure: ApplicationException
        {
            public Failure(string message): base(message)
            {
            }
        }

        class ErrorCheckingEvent : Tracking.TrackingEvent
        {
            public readonly string eventName;
            private Dictionary<string, string> parameters = new Dictionary<string, string>();
            private bool revenueSet = false;
            public bool isSubmitted = false;

            public ErrorCheckingEvent(string eventName)
            {
                this.eventName = eventName;
            }

            public Tracking.TrackingEvent AddParameter(string name, string value)
            {
                if (isSubmitted)
                {
                    throw new Failure("Event \"" + eventName + "\" already submitted");
                }

                string previousValue;
                // The check is by name only, so adding "level" as int 3 and then as string "3"
                // still throws, because both land in the same dictionary.
                if (parameters.TryGetValue(name, out previousValue))
                {
                    throw new Failure("Parameter \"" + name + "\" set multiple times with values \"" + previousValue + "\" and \"" + value + "\"");
                }
                parameters[name] = value;

                return this;
            }

            public Tracking.TrackingEvent AddParameter(string name, float value)
            {
                AddParameter(name, value.ToString(CultureInfo.InvariantCulture));
                return this;
            }

            public Tracking.TrackingEvent AddParameter(string name, double value)
            {
                AddParameter(name, value.ToString(CultureInfo.InvariantCulture));
                return this;
            }

            public Tracking.TrackingEvent AddParameter(string name, int value)
            {
                AddParameter(name, value.ToString());
                return this;
            }

            public Tracking.TrackingEvent AddParameter(string name, long value)
            {
                AddParameter(name, value.ToString());
                return this;
            }

            public Tracking.TrackingEvent AddParameter(string name, bool value)
            {
                AddParameter(name, value.ToString());
                return this;
            }

            public void Submit()
            {
                if (isSubmitted)
                {
                    throw new Failure("Event \"" + eventName + "\" submitted more than once");
                }
                isSubmitted = true;
            }

            public override string ToString()
            {
                return "ErrorCheckingTracker event " + eventName;
            }
        };

        private ErrorCheckingEvent currentEvent = null;

        public Tracking.TrackingEvent Track(string eventName)
        {
            // Only the latest event is remembered, so the first call, with currentEvent null,
            // always succeeds. Adding to an older event after a newer Track is not caught here.
            if (currentEvent != null && !currentEvent.isSubmitted)
            {
                throw new Failure("Starting new event \"" + eventName + "\" before submitting previous event \"" + currentEvent.eventName + "\" - did you forget to call Submit?");
            }
            currentEvent = new ErrorCheckingEvent(eventName);
            return currentEvent;
        }
    }
}
