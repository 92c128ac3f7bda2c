using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Database;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>
    /// JSON over HTTP with the server of the current login (<see cref="SessionManager"/>), through the models' own
    /// Json.NET attributes and converters. Dates are read and written as UTC; Persistent objects read come back with
    /// Loading and IsChanged false. A refused token (401) ends the login.
    /// </summary>
    public class RestProvider : IRestProvider
    {
        /// <summary>
        /// A single client shared by every instance. Its 100-second timeout surfaces as
        /// TaskCanceledException, which both callers catch.
        /// </summary>
        internal static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

        /// <summary>
        /// Internal and used for every reply, and for posts that are not uploads.
        /// </summary>
        internal static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
        };

        /// <summary>
        /// Used only for the request body when PostData is called with upload true.
        /// </summary>
        private static readonly JsonSerializerSettings UploadSettings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            ContractResolver = new UploadContractResolver(),
            // An uploaded graph holds back-references (an asset's barcode names the asset): each is written once.
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        private readonly IEventTrace trace;

        public RestProvider(IEventTrace trace)
        {
            this.trace = trace;
        }

        public async Task<T> GetData<T>(string relativeUri, bool authenticated = true)
        {
            try
            {
                // Any other exception, such as a UriFormatException from a malformed server
                // address in Combine, passes the filter below and reaches the caller.
                return await SendAsync<T>(HttpMethod.Get, relativeUri, null, authenticated, ReadSettings).ConfigureAwait(false);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is JsonException)
            {
                trace?.TrackException(e, new Dictionary<string, string> { { "Get", relativeUri } });
                // A failure and an empty reply both give default (null for reference types), so a
                // caller cannot tell them apart.
                return default;
            }
        }

        public async Task<T> PostData<T>(string relativeUri, object payload, bool authenticated, bool upload, bool throwOnError)
        {
            try
            {
                // The payload is written with UploadSettings or ReadSettings, but the reply is
                // always read with ReadSettings.
                return await SendAsync<T>(HttpMethod.Post, relativeUri, payload, authenticated, upload ? UploadSettings : ReadSettings).ConfigureAwait(false);
            }
            catch (Exception e) when (!throwOnError && (e is HttpRequestException || e is TaskCanceledException || e is JsonException))
            {
                // With throwOnError true the filter is false, so the exception reaches the caller
                // without being traced.
                trace?.TrackException(e, new Dictionary<string, string> { { "Post", relativeUri } });
                return default;
            }
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string relativeUri, object payload, bool authenticated, JsonSerializerSettings settings)
        {
            var session = SessionManager.Instance;
            var login = session.LoginInfo;
            // && binds tighter than ||, so a missing server address always stops the call. The
            // token and HasExpired are checked only for authenticated calls. HasExpired is true
            // once SessionDuration has passed since SignedInAt or ExpiresAt is reached.
            if (string.IsNullOrEmpty(login?.ServerAddress) || authenticated && (login.AccessToken == null || session.HasExpired(login, DateTime.UtcNow)))
            {
                // No call is made without a live login.
                trace?.TrackEvent<RestProvider>("Not signed in", new Dictionary<string, string> { { "Uri", relativeUri } });
                // This returns default without throwing, even for PostData with throwOnError set.
                return default;
            }

            using (var request = new HttpRequestMessage(method, Combine(login.ServerAddress, relativeUri)))
            {
                if (authenticated)
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", login.AccessToken);
                // Every non-GET request carries a JSON body, and a null payload is sent as "{}".
                if (method != HttpMethod.Get)
                    request.Content = new StringContent(payload == null ? "{}" : JsonConvert.SerializeObject(payload, settings), Encoding.UTF8, "application/json");
                using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                {
                    // Setting ExpiresAt to now makes HasExpired true, so the next authenticated
                    // call stops at the login check. EnsureSuccessStatusCode then throws
                    // HttpRequestException, which the callers' filters accept.
                    if (response.StatusCode == HttpStatusCode.Unauthorized && authenticated)
                        login.ExpiresAt = DateTime.UtcNow;
                    response.EnsureSuccessStatusCode();
                    var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // An empty or whitespace body, such as a 204 reply, gives default without
                    // deserializing.
                    if (string.IsNullOrWhiteSpace(json))
                        return default;
                    var result = JsonConvert.DeserializeObject<T>(json, ReadSettings);
                    PersistentGraph.StopLoading(result);
                    return result;
                }
            }
        }

        /// <summary>The absolute URI of <paramref name="relativeUri"/> on the server at <paramref name="serverAddress"/>.</summary>
        internal static Uri Combine(string serverAddress, string relativeUri) =>
            new Uri(new Uri(serverAddress.TrimEnd('/') + "/"), (relativeUri ?? "").TrimStart('/'));

        /// <summary>Writes the members marked [JsonUploadProperty] as well as those the type's JSON contract writes.</summary>
        private sealed class UploadContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                // A member that the base contract ignores, for example one marked JsonIgnore, is
                // written when it carries JsonUploadProperty. Reads use the default resolver in
                // ReadSettings and still skip it.
                if (member.IsDefined(typeof(JsonUploadPropertyAttribute), true))
                    property.Ignored = false;
                return property;
            }
        }
    }
}
