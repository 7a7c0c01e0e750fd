using System;
using System.Web;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Data
{
    /// <summary>
    /// Class that provides the options used to create the SAML cookie.
    /// </summary>
    public static class SAMLCookieOptions
    {
        /// <summary> 
        /// Get or set the SAML cookie name.
        /// </summary> 
        public static string Name { get; set; } = "SAML_SessionId";

        /// <summary> 
        /// Get or set the SAML cookie domain.
        /// </summary> 
        public static string Domain { get; set; } = null;

        /// <summary> 
        /// Get or set the SAML cookie path.
        /// </summary> 
        public static string Path { get; set; }

        /// <summary>
        /// Indicates whether the SAML cookie's HttpOnly attribute is to be set.
        /// </summary>
        public static bool HttpOnly { get; set; } = true;

        /// <summary>
        /// Indicates whether the SAML cookie's Secure attribute is to be set.
        /// </summary>
        public static bool Secure { get; set; } = true;

        /// <summary>
        /// Indicates whether the SAML cookie's SameSite attribute is to be set.
        /// </summary>
        public static SameSiteMode SameSite { get; set; } = SameSiteMode.None;

        /// <summary>
        /// Indicates the duration of the cookie.
        /// If TimeSpan.Zero, the cookie lasts for the session's lifetime.
        /// </summary>
        public static TimeSpan Expiry { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// Indicates whether to refresh the expiry of the SAML cookie if received.
        /// </summary>
        public static bool RefreshExpiry { get; set; } = false;
    }
}
