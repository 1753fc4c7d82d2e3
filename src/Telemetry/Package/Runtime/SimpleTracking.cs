using Fidelity.Authentication;
using UnityEngine;
using Fidelity.UnityMisc;

namespace Fidelity.Telemetry
{
    /// <summary>
    /// Sets up the trackers once per process, first fetching a tracking id when none is known.
    /// </summary>
    public static class SimpleTracking
    {
        public struct Settings
        {
            /* Name of the application - this is used to report number of unique users
             * and should stay the same across different implementations
             * of the same game. */
            public string productName;

            /* Name of the hardware platform - added to reported events */
            public string platform;

            /**
             * BaseUrl of the authentication service from where tokens are fetched and used
             * for event tracking
             */
            public string authServiceBaseUrl;
            
            /* If you would like to have multiple instances of telemetry tracking authentication server, instead of passing in baseUrls use the AuthenticationService that you have already created*/
            public AuthenticationService authenticationService;

        }

        private static Settings settings;
        private static bool started;

        public static HTTPTracking httpTracking;
        
        public static void Start(Settings settings)
        {
            // Later calls are ignored, including their settings.
            if (started)
            {
                Debug.Log("SimpleTracking.Start: already started");
                return;
            }

            SimpleTracking.settings = settings;
            started = true;

            Tracking.SetProduct(settings.productName);

            if (Tracking.GetTrackingId() == null)
            {
                AuthTokens authTokens = null;
                // An authenticationService takes precedence over authServiceBaseUrl. With neither
                // set, the trackers start without a tracking id.
                if (settings.authenticationService != null)
                {
                    authTokens = new AuthTokens(settings.authenticationService);
                }
                else if (settings.authServiceBaseUrl != null)
                {
                    authTokens = new AuthTokens(settings.authServiceBaseUrl);
                }

                if (authTokens != null)
                {
                    // The trackers are created only in the callback, after the request has
                    // finished.
                    authTokens.Request(OnTokensReceived);
                }
                else
                {
                    SetupTrackers();
                }
            }
            else
            {
                SetupTrackers();
            }
        }

        private static void OnTokensReceived(bool success, AuthTokens.Tokens tokens)
        {
            if (success)
            {
                Tracking.SetTrackingId(tokens.trackingId);
            }
            // Trackers are set up even when the request failed; events then go without a tracking
            // id.
            SetupTrackers();
        }

        private static void SetupTrackers()
        {
            // A new object is created, so both components are added here and the provider is set
            // before Unity calls Start.
            var trackingObject = new GameObject("Tracking");
            httpTracking = Find.ComponentOrCreate<HTTPTracking>(trackingObject);
            Find.ComponentOrCreate<LifecycleTracking>(trackingObject).SetSystemInfoProvider(new DefaultSystemInfoProvider(settings.platform));
            Object.DontDestroyOnLoad(trackingObject);
        }
    }
}
