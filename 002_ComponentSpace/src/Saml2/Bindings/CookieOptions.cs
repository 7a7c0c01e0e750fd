namespace ComponentSpace.Saml2.Bindings
{
    /// <summary>
    /// The cookie options.
    /// </summary>
    public class CookieOptions
    {
        /// <summary>
        /// The mode which needs to be set in the 'SameSite' part of a cookie.
        /// </summary>
        public enum SameSiteMode
        {
            /// <summary>
            /// SameSite is not set.
            /// </summary>
            None,

            /// <summary>
            /// Cookies can be sent, but not cross-domain.
            /// </summary>
            Lax,

            /// <summary>
            /// Cookies will only be sent in a first-party context.
            /// </summary>
            Strict,

            /// <summary>
            /// Not in use.
            /// </summary>
            Unspecified
        }

        /// <summary>
        /// The HTTP domain.
        /// </summary>
        public string? Domain { get; set; }

        /// <summary>
        /// The HTTP path.
        /// </summary>
        public string? Path { get; set; }

        /// <summary>
        /// This property indicates that this cookie should not be accessed through a client script.
        /// </summary>
        public bool HttpOnly { get; set; }

        /// <summary>
        /// Indicates whether the cookie should only be transmitted using a secure protocol or not.
        /// </summary>
        public bool Secure { get; set; }

        /// <summary>
        /// The SameSite setting.
        /// </summary>
        public SameSiteMode SameSite { get; set; }

        /// <summary>
        /// The expires date/time.
        /// </summary>
        public DateTimeOffset? Expires { get; set; }

        /// <summary>
        /// The max age.
        /// </summary>
        public TimeSpan? MaxAge { get; set; }

        /// <summary>
        /// Indicates whether this cookie is essential.
        /// </summary>
        public bool IsEssential { get; set; }
    }
}
