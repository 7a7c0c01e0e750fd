/*
 * Stores HTTPArtifactState objects in the ASP.NET cache of the current HTTP context, keyed by the
 * artifact's ToString text, so the message an artifact refers to can be found on a later request.
 * Entries expire at a fixed time after they are added, taken from the shared Expiration setting.
 * Get leaves the entry in place, while Remove takes it out and returns it.
 */
using ComponentSpace.SAML2.Utility;
using System;
using System.Web;
using System.Web.Caching;

namespace ComponentSpace.SAML2.Bindings
{
    /// <summary>
    /// Cache artifacts.
    /// </summary>
    public static class HTTPArtifactStateCache
    {
        #region Properties

        /// <summary>
        /// Gets or sets the expiration of the artifacts in the cache.
        /// </summary>
        public static TimeSpan Expiration
        {
            get { return expiration; }
            set { expiration = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Add an HTTP artifact state to the cache.
        /// </summary>
        /// <param name="httpArtifact">The HTTP artifact.</param>
        /// <param name="httpArtifactState">The HTTP artifact state.</param>
        public static void Add(HTTPArtifact httpArtifact, HTTPArtifactState httpArtifactState)
        {
            // The expiry is absolute: with the default of one hour, an entry added at time T is
            // dropped after T plus one hour however often it is read. Cache.Add keeps an existing
            // entry for a key that is already present, so a repeated artifact string leaves the
            // first state stored.
            SAML.GetHttpContext().Cache.Add(httpArtifact.ToString(), httpArtifactState, null, DateTime.Now.Add(expiration),
                Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
        }

        /// <summary>
        /// Get the HTTP artifact state from the cache.
        /// </summary>
        /// <param name="httpArtifact">The HTTP artifact.</param>
        /// <returns>The HTTP artifact state.</returns>
        public static HTTPArtifactState Get(HTTPArtifact httpArtifact)
        {
            // Returns null when the key was never added, has expired or was removed, because
            // casting null succeeds.
            return (HTTPArtifactState)SAML.GetHttpContext().Cache.Get(httpArtifact.ToString());
        }

        /// <summary>
        /// Remove the HTTP artifact state from the cache.
        /// </summary>
        /// <param name="httpArtifact">The HTTP artifact.</param>
        /// <returns>The removed HTTP artifact state.</returns>
        public static HTTPArtifactState Remove(HTTPArtifact httpArtifact)
        {
            // Returns the removed state, or null if there was none. After this call the same
            // artifact finds nothing.
            return (HTTPArtifactState)SAML.GetHttpContext().Cache.Remove(httpArtifact.ToString());
        }
        #endregion

        #region Fields

        /// <summary>
        /// The default is one hour. The value is shared by the whole application, and a new value
        /// only affects entries added afterwards.
        /// </summary>
        private static TimeSpan expiration = new TimeSpan(1, 0, 0);
        #endregion
    }
}
