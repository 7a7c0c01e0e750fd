/*
 * Keeps SSO session state objects in a MemoryCache owned by this instance, keyed by the ID the
 * inherited CreateSessionIDForType builds from the state's type. Save stores an object under a
 * sliding idle timeout with a callback, Load reads it back or returns null, and Delete drops it.
 * The callback only writes verbose logs explaining why an entry left the cache, so session loss
 * from timeouts can be traced.
 */
using System;
using System.Runtime.Caching;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Data
{
    /// <summary>
    /// Class that implements an in-memory session state store.
    /// </summary>
    public class InMemorySSOSessionStore : AbstractSSOSessionStore
    {
        /// <summary>
        /// Each store instance creates its own named cache, so two instances do not share saved
        /// sessions.
        /// </summary>
        MemoryCache memoryCache = new MemoryCache("SAML-Sessions");
        /// <summary>
        /// The default idle timeout is one hour. It is read on each Save, so a change only affects
        /// entries saved afterwards.
        /// </summary>
        private TimeSpan slidingExpiration = new TimeSpan(1, 0, 0);

        /// <summary>
        /// Construct an in-memory session state store.
        /// </summary>
        public InMemorySSOSessionStore()
        {
        }

        /// <summary>
        /// Process a cache entry being removed.
        /// </summary>
        private void CacheEntryRemovedCallback(CacheEntryRemovedArguments arguments)
        {
            // The callback does nothing but log, so it exits at once when verbose logging is off.
            if (!Diagnostics.VerboseEnabled)
            {
                return;
            }

            // Ignore removing the session state during a save.
            switch (arguments.RemovedReason)
            {
                // Removed is also the reason raised when Delete explicitly drops the entry, so
                // neither case is logged.
                case CacheEntryRemovedReason.Removed:
                    {
                        return;
                    }

                // For example, state saved at 10:00 with the default hour and not accessed again
                // is removed after 11:00.
                case CacheEntryRemovedReason.Expired:
                    {
                        Diagnostics.Verbose("The session state for " + arguments.CacheItem.Key + " was removed from the SSO session store as it expired.");
                        break;
                    }

                case CacheEntryRemovedReason.Evicted:
                    {
                        Diagnostics.Verbose("The session state for " + arguments.CacheItem.Key + " was removed from the SSO session store as memory is low.");
                        break;
                    }

                case CacheEntryRemovedReason.CacheSpecificEviction:
                    {
                        Diagnostics.Verbose("The session state for " + arguments.CacheItem.Key + " was removed from the SSO session store as it's being disposed.");
                        break;
                    }

                default:
                    {
                        Diagnostics.Verbose(String.Format("The session state for {0} was removed from the SSO session store ({1}).",
                            arguments.CacheItem.Key, arguments.RemovedReason));
                        break;
                    }
            }

            // The count is taken after the removal, so it excludes the entry just removed.
            Diagnostics.Verbose(String.Format("SSO session store count: {0}", memoryCache.GetCount()));
        }

		/// <summary> 
		/// Get or set the idle timeout before state is removed from the store.
		/// </summary> 
		public TimeSpan SlidingExpiration
        {
			get
            {
				return slidingExpiration;
			}
			set
            {
                Diagnostics.Verbose("The sliding expiration {0} has been specified for the in-memory SSO session store.", value.ToString());

                slidingExpiration = value;
			}
		}

        /// <summary> 
        /// Load the session state from the store.
        /// </summary> 
        public override object Load(Type type)
        {
            string id = CreateSessionIDForType(type);

            // Reading the entry renews its sliding timeout, so each Load keeps an active session
            // alive.
            if (memoryCache.Contains(id))
            {
                return memoryCache.Get(id);
            }
            
            return null;
        }

        /// <summary> 
        /// Save the session state to the store.
        /// </summary> 
        public override void Save(object ssoSession)
        {
            string id = CreateSessionIDForType(ssoSession.GetType());

            Diagnostics.Verbose("Saving session state for " + id + " to the SSO session store.");

            // Set replaces any existing entry for the same type ID. NotRemovable keeps entries
            // from being trimmed under memory pressure, which leaves the idle timeout as the usual
            // way out.
            memoryCache.Set(id, ssoSession, new CacheItemPolicy()
            {
                SlidingExpiration = SlidingExpiration,
                Priority = CacheItemPriority.NotRemovable,
                RemovedCallback = new CacheEntryRemovedCallback(CacheEntryRemovedCallback)
            });
        }

        /// <summary> 
        /// Delete the session state from the store.
        /// </summary> 
        public override void Delete(Type type)
        {
            string id = CreateSessionIDForType(type);

            Diagnostics.Verbose("Deleting session state for " + id + " from the SSO session store.");

            if (memoryCache.Contains(id))
            {
                memoryCache.Remove(id);
            }
        }
    }
}
