using UnityEngine;

namespace Fidelity.Telemetry
{
    /*
    * Support for sending events to Firebase.
    *
    * See also: https://firebase.google.com/docs/analytics/
    *
    * To use, define a symbol USE_FIREBASE in all platforms and import the Firebase Custom events package
    * from extra/ - https://firebase.google.com/download/unity?disableedfb=true
    */

    public class FirebaseTracking : MonoBehaviour, Tracking.Tracker
    {
        Tracking.TrackingEvent Tracking.Tracker.Track(string eventName)
        {
            // Every Track call throws. When this is the only registered tracker, callers of
            // Tracking.Track get the exception.
            throw new System.Exception("Trying to use Firebase without USE_FIREBASE defined!");
        }
    }

}
