/*
 * Fetches the user ID, token and tracking ID from an authentication service, caches them, and
 * reports the outcome through a callback. Either constructor supplies the service. Request starts
 * the service and awaits its data only while nothing is cached; after that it answers at once from
 * the cached Tokens object. A failed request leaves the cache empty, so the next Request tries
 * again.
 */
using Fidelity.Authentication;
using System;
using UnityEngine;

namespace Fidelity.Telemetry
{
    public class AuthTokens
    {
        public delegate void AuthenticationDataCallback(bool success, Tokens tokens);

        public class Tokens
        {
            public string userId;
            public string token;
            public string trackingId;
        }

        private Tokens tokens;
        private readonly AuthenticationService authenticationService;

        public AuthTokens(string authServiceBaseUrl)
        {
            // Uri resolution keeps the last path segment of the base only when the base ends in a
            // slash; without the slash, that segment is replaced by "authTokens".
            var authUrl = new Uri(new Uri(authServiceBaseUrl), "authTokens").ToString();
            var httpClient = new HttpClient(Debug.unityLogger, new System.Threading.CancellationTokenSource());
            var authenticationClient = new HttpAuthenticationClient(httpClient, authUrl);
            
            authenticationService = new AuthenticationService(authenticationClient, new AuthenticationService.PlatformCredentialsProvider()); 
        }

        public AuthTokens(AuthenticationService authenticationService)
        {
            this.authenticationService = authenticationService;
        }

        /// <summary>
        /// Any exception from starting the service or awaiting its data is caught and reported as
        /// failure with null tokens. Because the method is async void, callers cannot await it and
        /// learn the result only through the callback.
        /// </summary>
        public async void Request(AuthenticationDataCallback callback)
        {
            if (!HasValidTokens())
            {
                try
                {
                    authenticationService.Start();
                    var authData = await authenticationService.GetAuthenticationData();
                    tokens = new Tokens {userId = authData.userData.userId, token = authData.token, trackingId = authData.trackingId};
                    DoCallback(callback, tokens, true);
                }
                catch (Exception)
                {
                    DoCallback(callback, null, false);
                }
            }
            else
            {
                DoCallback(callback, GetTokens(), true);
            }
        }

        /// <summary>
        /// A null callback is accepted, and the result is then dropped.
        /// </summary>
        private void DoCallback(AuthenticationDataCallback callback, Tokens tokens, bool success)
        {
            if (callback != null)
            {
                callback(success, tokens);
            }
        }

        /// <summary>
        /// Valid here only means tokens were fetched once; no expiry is checked.
        /// </summary>
        public bool HasValidTokens()
        {
            return tokens != null;
        }

        public Tokens GetTokens()
        {
            return tokens;
        }
    }
}
