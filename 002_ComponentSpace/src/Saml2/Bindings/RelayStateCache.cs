using System;
using System.Collections.Generic;
using System.Web.Caching;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Bindings
{
    /// <summary>
    /// The RelayStateCache class represents a cache of relay state objects.
    /// </summary>
    public static class RelayStateCache
    {
        private static TimeSpan expiration = new TimeSpan(1, 0, 0);

        /// <summary>
        /// Gets or sets the expiration.
        /// </summary>
        /// <value>The expiration.</value>
        public static TimeSpan Expiration
        {
            get { return expiration; }
            set { expiration = value; }
        }

        /// <summary>
        /// Adds the specified relay state.
        /// </summary>
        /// <param name="relayState">State of the relay.</param>
        /// <returns>A unique ID used to retrieve relay state.</returns>
        public static string Add(RelayState relayState)
        {
            string uniqueID = Guid.NewGuid().ToString();
            SAML.GetHttpContext().Cache.Add(uniqueID, relayState, null, DateTime.Now.Add(expiration),
                Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);

            return uniqueID;
        }

        /// <summary>
        /// Gets the specified unique ID.
        /// </summary>
        /// <param name="key">The unique ID.</param>
        /// <returns>The relay state.</returns>
        public static RelayState Get(string key)
        {
            return (RelayState)SAML.GetHttpContext().Cache.Get(key);
        }

        /// <summary>
        /// Removes the specified unique ID.
        /// </summary>
        /// <param name="key">The unique ID.</param>
        /// <returns>The relay state.</returns>
        public static RelayState Remove(string key)
        {
            return (RelayState)SAML.GetHttpContext().Cache.Remove(key);
        }
   }
}
