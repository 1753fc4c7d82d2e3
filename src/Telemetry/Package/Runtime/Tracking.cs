using Fidelity.UserSettings;
using System;
using Fidelity.VersionInfo;
using UnityEngine;
using PlayerPrefs = Fidelity.UserSettings.PlayerPrefs;

namespace Fidelity.Telemetry
{
    /// <summary>
    /// Static entry point. With no tracker registered, Track returns the shared dummy event, so
    /// calls made before setup send nothing and raise no error.
    /// </summary>
    public static class Tracking
    {
        public interface TrackingEvent
        {
            /* Parameters can only be added once per event without error. */
            TrackingEvent AddParameter(string name, string value);

            TrackingEvent AddParameter(string name, int value);

            TrackingEvent AddParameter(string name, long value);

            TrackingEvent AddParameter(string name, float value);
            
            TrackingEvent AddParameter(string name, double value);

            TrackingEvent AddParameter(string name, bool value);

            /* Submit must be called exactly once for each event. */
            void Submit();
        }

        public interface Tracker
        {
            TrackingEvent Track(string eventName);
        }

        private static string installationId;
        private const string installationIdPrefsKey = "installationId";
        private static string productId = null;

        /* Fidelity tracking ID, used for marking that a player has Account Center-level
         * tracking approval for their identifying information. This may be theirs or someone else
         * who has lent them their device. */
        private static string trackingId = null;
        private const string trackingIdPrefsKey = "trackingId";

        private static Tracker tracker;

        /* Create an event. */
        public static TrackingEvent Track(string eventName)
        {
            if (tracker == null)
            {
                return DummyEvent.instance;
            }
            return tracker.Track(eventName);
        }

        #region Advanced methods

        /* Register a tracker to be used for sending events. */
        public static void RegisterTracker(Tracker newTracker)
        {
            // The first tracker is stored directly. A second wraps both in a MultiTracker, and
            // later ones join it. Registering the same tracker twice makes it receive each event
            // twice.
            if (tracker == null)
            {
                tracker = newTracker;
            }
            else
            {
                var multiTracker = tracker as MultiTracker;
                if (multiTracker == null)
                {
                    multiTracker = new MultiTracker();
                    multiTracker.trackers.Add(tracker);
                    tracker = multiTracker;
                }
                multiTracker.trackers.Add(newTracker);
            }
        }

        public static void DeregisterTracker(Tracker trackerToBeRemoved)
        {
            // Removing the sole tracker clears it. Otherwise it is removed from the MultiTracker,
            // which stays in place even when left with one tracker or none.
            if (tracker == trackerToBeRemoved)
            {
                tracker = null;
            }

            var multiTracker = tracker as MultiTracker;
            if (multiTracker != null)
            {
                multiTracker.trackers.Remove(trackerToBeRemoved);
            }
        }

        /* Set the product (game) ID. This is an arbitrary string that should be used to identify
         * the game, and will be included with all events. */
        public static void SetProduct(string product)
        {
            productId = product;
        }

        public static string GetProduct()
        {
            // Throws until SetProduct has been called with a non-null value.
            if (productId == null)
            {
                throw new ApplicationException("Product ID not set");
            }
            return productId;
        }

        public static void SetTrackingId(string trackingId)
        {
            // Null or empty clears the stored ID, so an empty ID is never persisted through this
            // method.
            if (String.IsNullOrEmpty(trackingId))
            {
                DeleteTrackingId();
            }
            else
            {
                Tracking.trackingId = trackingId;

                PlayerPrefs.SetString(trackingIdPrefsKey, trackingId);
                PlayerPrefs.Save();
            }
        }

        public static void DeleteTrackingId()
        {
            trackingId = null;
            PlayerPrefs.DeleteKey(trackingIdPrefsKey);
            PlayerPrefs.Save();
        }

        public static string GetTrackingId()
        {
            // Loaded from prefs at most once while set. An empty stored value is deleted, and null
            // is returned.
            if (trackingId == null && PlayerPrefs.HasKey(trackingIdPrefsKey))
            {
                trackingId = PlayerPrefs.GetString(trackingIdPrefsKey);
                if (trackingId == "")
                {
                    // Prevent sending empty IDs in the (hopefully) rare case that we manage to
                    // save empty data
                    DeleteTrackingId();
                }
            }
            return trackingId;
        }
        #endregion

        #region Trackers

        public static string GetVersion()
        {
            // Editor runs always report "editor" instead of the build version.
            return Application.isEditor ? "editor" : VersionInformation.Version;
        }

        public static string GetUserId()
        {
            // Generate random ID for installation if we don't have it already
            if (installationId == null)
            {
                // Created on the first call and persisted, so the ID stays the same across
                // sessions until the prefs are cleared.
                if (UnityEngine.PlayerPrefs.HasKey(installationIdPrefsKey))
                {
                    installationId = PlayerPrefs.GetString(installationIdPrefsKey);
                }
                else
                {
                    installationId = System.Guid.NewGuid().ToString();
                    PlayerPrefs.SetString(installationIdPrefsKey, installationId);
                    PlayerPrefs.Save();
                }
            }
            return installationId;
        }
        #endregion
    }
}
