using ComponentSpace.SAML2.Utility;
using System;
using System.Runtime.Caching;

namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// Class that implements an in-memory ID cache.
	/// </summary>
	public class InMemoryIDCache : IIDCache
	{
		MemoryCache memoryCache = new MemoryCache("SAML-IDs");

        /// <summary>
        /// Construct an in-memory ID cache.
        /// </summary>
        public InMemoryIDCache()
		{
		}

        /// <summary> 
        /// Add an ID to the cache. If the ID already exists in the cache, return false;
        /// otherwise, return true.
        /// </summary> 
        public bool Add(string id, DateTime expirationDateTime)
        {
			lock (memoryCache)
			{
				bool exists = memoryCache.Get(id) != null;
				memoryCache.Set(id, id, new CacheItemPolicy() { AbsoluteExpiration = new DateTimeOffset(expirationDateTime) });

				return !exists;
			}
		}
	}
}
