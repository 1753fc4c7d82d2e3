// Replacement for the maker's Fidelity.Authentication package, which no registry serves: it asks
// the sign-in service over HTTP (JSON) for the player's user id, token and tracking id. The
// sign-in service itself is stood in for by stubs/Server.
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Fidelity.Authentication
{
    public class UserData
    {
        public string userId;
    }

    public class AuthenticationData
    {
        public UserData userData;
        public string token;
        public string trackingId;
    }

    public class HttpClient
    {
        private static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        private readonly ILogger logger;
        private readonly CancellationTokenSource cancellation;

        public HttpClient(ILogger logger, CancellationTokenSource cancellation)
        {
            this.logger = logger;
            this.cancellation = cancellation;
        }

        /* Throws when the service can't be reached or refuses */
        internal async Task<T> Post<T>(string url, object body)
        {
            try
            {
                var content = new StringContent(JsonSerializer.Serialize(body, options), Encoding.UTF8, "application/json");
                using (var response = await client.PostAsync(url, content, cancellation.Token))
                {
                    response.EnsureSuccessStatusCode();
                    return JsonSerializer.Deserialize<T>(await response.Content.ReadAsStringAsync(), options);
                }
            }
            catch (Exception e)
            {
                logger.Log("Request to " + url + " failed: " + e.Message);
                throw;
            }
        }
    }

    public class HttpAuthenticationClient
    {
        private readonly HttpClient httpClient;
        private readonly string url;

        public HttpAuthenticationClient(HttpClient httpClient, string url)
        {
            this.httpClient = httpClient;
            this.url = url;
        }

        internal Task<AuthenticationData> Authenticate(object credentials)
        {
            return httpClient.Post<AuthenticationData>(url, credentials);
        }
    }

    public class AuthenticationService
    {
        /* Who the player is on this platform: here, the user of this machine */
        public class PlatformCredentialsProvider
        {
            internal object GetCredentials()
            {
                return new { platform = Application.platform.ToString(), user = Environment.UserName };
            }
        }

        private readonly HttpAuthenticationClient client;
        private readonly PlatformCredentialsProvider credentialsProvider;
        private Task<AuthenticationData> authentication;

        public AuthenticationService(HttpAuthenticationClient client, PlatformCredentialsProvider credentialsProvider)
        {
            this.client = client;
            this.credentialsProvider = credentialsProvider;
        }

        /* Signs in, unless that is done or under way */
        public void Start()
        {
            if (authentication == null || authentication.IsFaulted)
            {
                authentication = client.Authenticate(credentialsProvider.GetCredentials());
            }
        }

        public Task<AuthenticationData> GetAuthenticationData()
        {
            return authentication;
        }
    }
}
