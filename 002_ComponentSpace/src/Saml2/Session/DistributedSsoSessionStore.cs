namespace ComponentSpace.Saml2.Session
{
    using System.Threading.Tasks;
    using ComponentSpace.Saml2.Bindings;
    using ComponentSpace.Saml2.Utility;
    using Microsoft.Extensions.Caching.Distributed;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;

    /// <summary>
    /// Represents a store for SSO session state using an <see cref="IDistributedCache"/>.
    /// </summary>
    public class DistributedSsoSessionStore : ISsoSessionStore
    {
        private readonly ILogger<DistributedSsoSessionStore> logger;
        private readonly DistributedSsoSessionStoreOptions distributedSsoSessionStoreOptions;
        private readonly IDistributedCache distributedCache;
        private readonly IHttpRequest request;
        private readonly IHttpResponse response;
        private string sessionID;

        /// <summary>
        /// Gets the SSO session ID that identifies the SSO session.
        /// </summary>
        public virtual string SessionID
        {
            get
            {
                if (string.IsNullOrEmpty(sessionID))
                {
                    if (request.Cookies.ContainsKey(distributedSsoSessionStoreOptions.CookieName))
                    {
                        // Reuse the previous session ID for this authenticated identity to prevent the creation of multiple sessions.
                        sessionID = request.Cookies[distributedSsoSessionStoreOptions.CookieName];

                        logger.LogDebug($"The SSO session ID {sessionID} has been retrieved from the {distributedSsoSessionStoreOptions.CookieName} cookie.");
                    }
                    else
                    {
                        string sessionID = RandomNumber.GenerateBase64UrlEncodedRandomString(32);

                        AddCookie(distributedSsoSessionStoreOptions.CookieName, sessionID, distributedSsoSessionStoreOptions.CookieOptions);
                        this.sessionID = sessionID;

                        logger.LogDebug($"The SSO session ID {sessionID} has been saved to the {distributedSsoSessionStoreOptions.CookieName} cookie.");

                        LogUtility.Log(logger, distributedSsoSessionStoreOptions.CookieName, sessionID, distributedSsoSessionStoreOptions.CookieOptions);
                    }
                }

                return sessionID;
            }
        }

        /// <summary>
        /// Gets the request.
        /// </summary>
        protected IHttpRequest Request
        {
            get { return request; }
        }

        /// <summary>
        /// Gets the response.
        /// </summary>
        protected IHttpResponse Response
        {
            get { return response; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DistributedSsoSessionStore"/> class.
        /// </summary>
        /// <param name="distributedSsoSessionStoreOptions">The SSO session store options monitor.</param>
        /// <param name="distributedCache">The distributed cache.</param>
        /// <param name="request">The current request.</param>
        /// <param name="response">The response.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public DistributedSsoSessionStore(IOptionsMonitor<DistributedSsoSessionStoreOptions> distributedSsoSessionStoreOptions,
            IDistributedCache distributedCache, IHttpRequest request, IHttpResponse response,
            ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<DistributedSsoSessionStore>();
            this.distributedSsoSessionStoreOptions = distributedSsoSessionStoreOptions.CurrentValue;
            this.distributedCache = distributedCache;
            this.request = request;
            this.response = response;
        }

        /// <summary>
        /// Loads the SSO session associated with this session ID.
        /// </summary>
        public virtual async Task<T> LoadAsync<T>()
        {
            string key = CreateKey(typeof(T));
            string ssoAccountData = await distributedCache.GetStringAsync(key);
            if (string.IsNullOrEmpty(ssoAccountData))
            {
                return default;
            }

            return System.Text.Json.JsonSerializer.Deserialize<T>(ssoAccountData);
        }

        /// <summary>
        /// Saves the SSO session.
        /// </summary>
        public virtual async Task SaveAsync(object ssoSession)
        {
            string key = CreateKey(ssoSession.GetType());
            logger.LogDebug($"SSO session state for " + key + " is being saved to the distributed cache.");

            string ssoAccountData = System.Text.Json.JsonSerializer.Serialize(ssoSession);
            await distributedCache.SetStringAsync(key, ssoAccountData, new DistributedCacheEntryOptions() { SlidingExpiration = distributedSsoSessionStoreOptions.SlidingSessionExpiration });
        }

        /// <summary>
        /// Refreshes the SSO session.
        /// </summary>
        public virtual async Task RefreshAsync<T>()
        {
            string key = CreateKey(typeof(T));

            logger.LogDebug($"SSO session state for " + key + " is being refreshed in the distributed cache.");
            await distributedCache.RefreshAsync(key);
        }

        /// <summary>
        /// Removes the SSO session.
        /// </summary>
        public virtual async Task RemoveAsync<T>()
        {
            string key = $"{CreateKey(typeof(T))}";

            logger.LogDebug($"SSO session state for " + key + " is being removed from the distributed cache.");
            await distributedCache.RemoveAsync(key);
        }

        /// <summary>
        /// Adds the SSO session cookie.
        /// </summary>
        /// <param name="cookieName">The cookie name.</param>
        /// <param name="cookieValue">The cookie value.</param>
        /// <param name="cookieOptions">The cookie options.</param>
        protected virtual void AddCookie(string cookieName, string cookieValue, CookieOptions cookieOptions)
        {
            response.AddCookie(cookieName, cookieValue, cookieOptions);
        }

        /// <summary>
        /// Creates the key for the object type.
        /// </summary>
        private string CreateKey(System.Type type)
        {
            return $"{distributedSsoSessionStoreOptions.CookieName}-{SessionID}-{type.Name}";
        }
    }
}
