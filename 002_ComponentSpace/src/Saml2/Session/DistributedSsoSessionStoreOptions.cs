namespace ComponentSpace.Saml2.Session
{
    using System;
    using ComponentSpace.Saml2.Bindings;

    /// <summary>
    /// Provides options for the <see cref="DistributedSsoSessionStore"/>.
    /// </summary>
    public class DistributedSsoSessionStoreOptions
    {
        /// <summary>
        /// Gets or sets the name of the SSO session cookie.
        /// </summary>
        public string CookieName { get; set; } = "saml-session";

        /// <summary>
        /// Gets or sets the <see cref="CookieOptions"/> that it used for the SSO session cookie.
        /// </summary>
        public CookieOptions CookieOptions { get; set; } = new CookieOptions()
        {
            HttpOnly = true,
            Secure = true,
            IsEssential = true,
            SameSite = CookieOptions.SameSiteMode.None
        };

        /// <summary>
        /// Gets or sets the sliding expiration of a session.
        /// </summary>
        public TimeSpan SlidingSessionExpiration { get; set; } = new TimeSpan(hours: 0, minutes: 30, seconds: 0);
    }
}
