/*
 * Turns events into a line-based text log, stores finished logs as numbered batches in
 * PlayerPrefs, and uploads them one at a time with HTTP PUT from a coroutine loop. The component
 * is both the tracker and the single event it returns: Track writes a header to eventLog,
 * AddParameter appends escaped fields, and Submit ends the line. As a result, only one event can
 * be built at a time. EndBatch moves the log into storage under the next batch number, and
 * SendPending walks from firstUnsentBatch up to currentBatchNumber, deleting each batch once it is
 * handled. Quitting is held back until the send loop finishes a last pass.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Fidelity.UserSettings;
using PlayerPrefs = Fidelity.UserSettings.PlayerPrefs;

namespace Fidelity.Telemetry
{
    public class HTTPTracking : MonoBehaviour, Tracking.Tracker, Tracking.TrackingEvent
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly string NEXT_BATCH_NUMBER_KEY = "tracking_batch_number";
        private static readonly string FIRST_UNSENT_BATCH_KEY = "tracking_unsent";
        /// <summary>
        /// Batch n is stored under this prefix followed by n, for example "events_7".
        /// </summary>
        private static readonly string BATCH_KEY_PREFIX = "events_";

        private struct Timing
        {
            public float time;
            public float variation;
        }

        /// <summary>
        /// Used while unscaled time is below highFrequencyTime: a fixed 30 second wait, since a
        /// variation of 0 makes both random bounds equal.
        /// </summary>
        private readonly Timing highFrequencyTimeBetweenSends = new Timing {time = 30, variation = 0};
        /// <summary>
        /// After the first 300 seconds, each wait is drawn between 600 and 1800 seconds (1200 ±
        /// 600).
        /// </summary>
        private readonly Timing standardTimeBetweenSends = new Timing {time = 1200, variation = 600};

        private const float highFrequencyTime = 300;

        public static string serverUrl = "https://events.example/";
        private static string baseUrl = null;

        /// <summary>
        /// Text of the current batch, not yet stored; each submitted event is one line.
        /// </summary>
        private StringBuilder eventLog = new StringBuilder();

        /// <summary>
        /// String values carry no type prefix, while the other overloads add f., b., d. or i. For
        /// example, Track("x") then AddParameter("score", 5) then Submit writes "E &lt;seconds&gt;
        /// x i.score=5" and a newline.
        /// </summary>
        public Tracking.TrackingEvent AddParameter(string name, string value)
        {
            eventLog.Append(' ');
            eventLog.Append(Encode(name));
            eventLog.Append('=');
            eventLog.Append(Encode(value));
            return this;
        }

        public Tracking.TrackingEvent AddParameter(string name, float value)
        {
            eventLog.Append(" f.");
            eventLog.Append(Encode(name));
            eventLog.Append('=');
            eventLog.Append(value.ToString(CultureInfo.InvariantCulture));
            return this;
        }

        public Tracking.TrackingEvent AddParameter(string name, bool value)
        {
            eventLog.Append(" b.");
            eventLog.Append(Encode(name));
            eventLog.Append('=');
            // Booleans are written as 1 or 0.
            eventLog.Append(value ? '1' : '0');
            return this;
        }

        public Tracking.TrackingEvent AddParameter(string name, double value)
        {
            eventLog.Append(" d.");
            eventLog.Append(Encode(name));
            eventLog.Append('=');
            eventLog.Append(value.ToString(CultureInfo.InvariantCulture));
            return this;
        }

        public Tracking.TrackingEvent AddParameter(string name, int value)
        {
            eventLog.Append(" i.");
            eventLog.Append(Encode(name));
            eventLog.Append('=');
            eventLog.Append(value.ToString(CultureInfo.InvariantCulture));
            return this;
        }


        /// <summary>
        /// long shares the i. prefix with int, so the two cannot be told apart in the log.
        /// </summary>
        public Tracking.TrackingEvent AddParameter(string name, long value)
        {
            eventLog.Append(" i.");
            eventLog.Append(Encode(name));
            eventLog.Append('=');
            eventLog.Append(value.ToString(CultureInfo.InvariantCulture));
            return this;
        }

        public void Submit()
        {
            // The tracking ID is read at submit time, so an ID set later is attached to later
            // events; with no ID the parameter is left out.
            var trackingId = Tracking.GetTrackingId();
            if (trackingId != null)
            {
                AddParameter("tracking_id", trackingId);
            }

            eventOngoing = false;
            // The newline ends the event. EndBatch refuses to run while eventOngoing is set, so
            // only whole lines are moved into a batch.
            eventLog.Append('\n');
        }

        public Tracking.TrackingEvent Track(string eventName)
        {
            eventOngoing = true;
            eventLog.Append("E ");
            // Seconds since the Unix epoch as a double, including fractions of a second.
            eventLog.Append(GetTimestamp().ToString(CultureInfo.InvariantCulture));
            eventLog.Append(' ');
            eventLog.Append(Encode(eventName));
            return this;
        }

        #region Unity lifecycle

        public void Awake()
        {
            // Restoring both counters lets batches stored in an earlier session still be sent, and
            // keeps new batches from reusing their numbers.
            currentBatchNumber = PlayerPrefs.GetInt(NEXT_BATCH_NUMBER_KEY, 0);
            firstUnsentBatch = PlayerPrefs.GetInt(FIRST_UNSENT_BATCH_KEY, 0);

            Tracking.RegisterTracker(this);
            // This hook lets OnWantsToQuit cancel the first quit request so that sending can
            // finish first.
            Application.wantsToQuit += OnWantsToQuit;
        }

        #endregion

        #region MonoBehaviour

        public bool HasOutgoingEvents()
        {
            // True when there is text in memory, an event being built, or stored batches not yet
            // sent.
            return eventLog.Length != 0 || eventOngoing || firstUnsentBatch < currentBatchNumber;
        }

        public void SendNow()
        {
            // Only sets a flag; the Start loop sees it on its next frame and sends without waiting
            // out the delay.
            sendNow = true;
        }

        private bool OnWantsToQuit()
        {
            // Unsubscribes before returning false, so the later Application.Quit in Quit is not
            // cancelled again.
            Application.wantsToQuit -= OnWantsToQuit;
            StartCoroutine(Quit());
            return false;
        }

        private void OnApplicationPause(bool pause)
        {
            // Pausing stores the in-memory log, so its events stay stored even if the app never
            // resumes.
            if (pause)
            {
                EndBatch();
            }
        }

        private void OnDestroy()
        {
            if (eventLog.Length != 0)
            {
                EndBatch();
            }
        }

        private IEnumerator Quit()
        {
            Debug.Log("Quit starting");
            // sendNow cuts the current wait short, and quitting makes Start leave its loop after
            // that send and then set stopped.
            sendNow = quitting = true;
            do
            {
                yield return null;
            } while (!stopped);

            Debug.Log("Tracking stopped - now quitting for real");
            Application.Quit();
        }

        /// <summary>
        /// Unity runs this as a coroutine. Each pass waits a randomized delay, or until sendNow is
        /// set, and then sends all pending batches. The delay is picked when the pass begins: a
        /// pass starting at 120 s waits 30 s, while one starting at 400 s waits 600 to 1800 s.
        /// </summary>
        private IEnumerator Start()
        {
            do
            {
                var time = Time.unscaledTime;
                var timing = time < highFrequencyTime ? highFrequencyTimeBetweenSends : standardTimeBetweenSends;

                var delay = UnityEngine.Random.Range(timing.time - timing.variation, timing.time + timing.variation);
                var nextSendTime = Time.unscaledTime + delay;

                do
                {
                    yield return null;
                    time = Time.unscaledTime;
                } while (time < nextSendTime && !sendNow);

                yield return SendPending();
                // Cleared only after the send, so a SendNow made during the send is absorbed by
                // this pass.
                sendNow = false;
            } while (!quitting);

            // Tells Quit that the last send pass is done.
            stopped = true;
        }
        #endregion

        #region Implementation

        private bool eventOngoing = false;

        private bool quitting = false;

        private bool sendNow = false;
        private bool stopped = false;

        /* PlayerPrefs key containing the next batch number to use. Note that this is not the same as the
         * number of stored batches, since some of the batches might have already been sent and deleted */
        private int currentBatchNumber;

        /* The first unprocessed batch (= the one with smallest number) */
        private int firstUnsentBatch;

        /// <summary>
        /// Set by SendBatch after each request, and read by SendPending to stop at the first
        /// failure.
        /// </summary>
        private bool lastSendFailed;
        /// <summary>
        /// Kept from the latest failure so the reconnect event can report it.
        /// </summary>
        private int lastResponseCode;

        /* The number of requests that have failed to send in a row */
        private int consecutiveSendFailures;

        /// <summary>
        /// Skipped while an event is being built or when the log is empty. Otherwise it stores the
        /// log as batch currentBatchNumber, advances and saves the counter, and clears the log.
        /// </summary>
        private void EndBatch()
        {
            if (eventOngoing)
            {
                Debug.LogWarningFormat("Warning: EndBatch called with ongoing event: {0}", eventLog.ToString());
                return;
            }

            if (eventLog.Length == 0)
            {
                return;
            }

            PlayerPrefs.SetString(BATCH_KEY_PREFIX + currentBatchNumber.ToString(), eventLog.ToString());
            ++currentBatchNumber;
            PlayerPrefs.SetInt(NEXT_BATCH_NUMBER_KEY, currentBatchNumber);
            PlayerPrefs.Save();

            eventLog.Length = 0;
        }

        private IEnumerator SendBatch(int batchNumber, string eventsData)
        {
            if (baseUrl == null)
            {
                // Built once per process from product, version and installation ID; GetProduct
                // throws if no product was set. For example, product p, version 1.2, ID u and
                // batch 5 give serverUrl followed by "p/1.2/u/5".
                baseUrl = serverUrl + Tracking.GetProduct() + "/" + Tracking.GetVersion() + "/" + Tracking.GetUserId() + "/";
            }

            var url = baseUrl + batchNumber.ToString();
            var bytes = Encoding.UTF8.GetBytes(eventsData);

            using (var request = UnityWebRequest.Put(url, bytes))
            {
                yield return request.SendWebRequest();

                // Only status 200 counts as success; any other code, including other 2xx codes, is
                // treated as a failure.
                if (request.responseCode == 200)
                {
                    // success
                    lastSendFailed = false;

                    if (consecutiveSendFailures != 0) //Report connection loss
                    {
                        // These events go through Tracking.Track, which can route back into this
                        // component and append to eventLog, so they are sent in a later batch.
                        Tracking.Track("tracking_requests_reconnected")
                            .AddParameter("fail_count", consecutiveSendFailures)
                            .AddParameter("response_code", lastResponseCode)
                            .AddParameter("batch", batchNumber)
                            .Submit();
                    }

                    consecutiveSendFailures = 0;
                }
                else
                {
                    Debug.LogFormat("Sending events failed with code {0}", request.responseCode);
                    lastSendFailed = true;
                    lastResponseCode = (int)request.responseCode;
                    // Only the first failure in a streak is reported; later failures just raise
                    // the count, which the reconnect event then reports.
                    if (consecutiveSendFailures == 0)
                    {
                        // log connectivity loss only for the first failure
                        Tracking.Track("tracking_request_failed").AddParameter("response_code", (int)request.responseCode).AddParameter("batch", batchNumber)
                            .Submit();
                    }
                    ++consecutiveSendFailures;
                }
            }
        }

        /* Note - we expect calls to this being sequential, so method is not concurrency safe */
        private IEnumerator SendPending()
        {
            // check if we have unsent events in an unfinished batch
            if (eventLog.Length != 0 && !eventOngoing)
            {
                // Closes the in-memory batch first, so events submitted since the last pass are
                // included in this send.
                EndBatch();
            }

            if (firstUnsentBatch < currentBatchNumber)
            {
                do
                {
                    var batchEventsKey = BATCH_KEY_PREFIX + firstUnsentBatch.ToString();
                    // A missing key returns "X", so missing and empty batches can be told apart.
                    // Both are skipped with a warning event rather than blocking the batches after
                    // them.
                    var eventsData = PlayerPrefs.GetString(batchEventsKey, "X"); // use X as marker for non-existing data
                    if (eventsData == "X")
                    {
                        Tracking.Track("tracking_warn_batch_missing").AddParameter("batch", firstUnsentBatch).Submit();
                        // Continue here as we don't want to hold up the pipeline if a batch gets lost
                    }
                    else if (eventsData == "")
                    {
                        Tracking.Track("tracking_warn_batch_empty").AddParameter("batch", firstUnsentBatch).Submit();
                        // Continue here as we don't want to hold up the pipeline if a batch gets lost
                    }
                    else
                    {
                        lastSendFailed = false;
                        yield return SendBatch(firstUnsentBatch, eventsData);
                        // On failure the loop stops without deleting the batch or advancing
                        // firstUnsentBatch, so the same batch is tried again on the next pass.
                        if (lastSendFailed)
                        {
                            break;
                        }
                    }

                    // Reached for sent, missing and empty batches alike. For example, with
                    // firstUnsentBatch 3 and currentBatchNumber 5, two handled batches leave both
                    // values at 5.
                    PlayerPrefs.DeleteKey(batchEventsKey);
                    ++firstUnsentBatch;
                    PlayerPrefs.SetInt(FIRST_UNSENT_BATCH_KEY, firstUnsentBatch);
                } while (firstUnsentBatch < currentBatchNumber);

                // Runs once after the loop, also after a break, so batches handled before a
                // failure stay deleted.
                PlayerPrefs.Save();
            }
        }

        // Escape backslashes, newlines and spaces
        private static string Encode(String v)
        {
            // Backslashes are escaped first so the later escapes stay readable; for example, "a
            // b\c" becomes "a\ b\\c". Null becomes an empty string.
            return v == null ? "" : v.Replace("\\", "\\\\").Replace("\n", "\\n").Replace(" ", "\\ ");
        }

        private static double GetTimestamp()
        {
            return (DateTime.UtcNow - epoch).TotalSeconds;
        }

        #endregion
    }
}
