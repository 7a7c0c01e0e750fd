/*
 * Records seen SAML IDs in an IDistributedCache so that a repeated ID can be detected, with each
 * entry expiring at a time the caller gives. AddAsync reads the key and then writes it, and
 * reports whether the ID was already present; RemoveAsync deletes the key. Both build the key
 * through CreateKey, which prefixes the ID, so "abc" becomes "saml-id-abc".
 */
using System.Collections.Concurrent;
using ComponentSpace.Saml2.Exceptions;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.Cache
{
    /// <summary>
    /// A distributed ID cache.
    /// </summary>
    /// <seealso cref="IIDCache"/>
    public class DistributedIDCache : IIDCache
    {
        const string keyPrefix = "saml-id";
        /// <summary>
        /// The semaphore is static, so every instance in the process shares one gate. It serialises
        /// the read-then-write in AddAsync, so that two concurrent adds of the same ID in this
        /// process cannot both see it as absent.
        /// </summary>
        static readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        readonly ILogger<DistributedIDCache> logger;
        readonly IDistributedCache distributedCache;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="distributedCache">The distributed cache.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public DistributedIDCache(IDistributedCache distributedCache, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<DistributedIDCache>();
            this.distributedCache = distributedCache;
        }

        /// <summary>
        /// Adds the ID to the cache.
        /// </summary>
        /// <seealso cref="IIDCache.AddAsync(string, DateTime)"/>
        public async Task<bool> AddAsync(string id, DateTime expirationDateTime)
        {
            logger.LogDebug("The ID " + id + " is being added to the distributed ID cache.");

            string key = CreateKey(id);

            await semaphoreSlim.WaitAsync();

            try
            {
                string cachedValue = await distributedCache.GetStringAsync(key);

                // The write happens even when the ID was already cached, which resets its expiry.
                // new DateTimeOffset(DateTime) treats an Unspecified Kind as local time.
                await distributedCache.SetStringAsync(key, id, new DistributedCacheEntryOptions() { AbsoluteExpiration = new DateTimeOffset(expirationDateTime) });

                // True means the ID was already cached, that is, a repeat; false means it has just
                // been added.
                return cachedValue is not null;
            }
            catch (Exception e)
            {
                throw new SamlEnvironmentException("Failed to add the ID to the distributed ID cache", e);
            }
            finally
            {
                // The release sits in finally so that a failing cache call never leaves the
                // semaphore held and blocks later adds.
                semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Removes the ID from the cache.
        /// </summary>
        /// <seealso cref="IIDCache.RemoveAsync(string)"/>
        public Task RemoveAsync(string id)
        {
            logger.LogDebug("The ID " + id  + " is being removed from the distributed ID cache.");

            try
            {
                string key = CreateKey(id);

                return distributedCache.RemoveAsync(key);
            }
            catch (Exception e)
            {
                throw new SamlEnvironmentException("Failed to remove the ID from the distributed ID cache", e);
            }
        }

        /// <summary>
        /// Create the cache key.
        /// </summary>
        /// <param name="id">The ID.</param>
        /// <returns>The ID cache key.</returns>
        string CreateKey(string id)
        {
            return keyPrefix + '-' + id;
        }
    }
}
