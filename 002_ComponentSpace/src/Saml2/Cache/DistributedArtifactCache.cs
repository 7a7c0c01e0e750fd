using System.Collections.Concurrent;
using ComponentSpace.Saml2.Exceptions;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.Cache
{
    /// <summary>
    /// A distributed artifact cache.
    /// </summary>
    /// <seealso cref="IArtifactCache"/>
    public class DistributedArtifactCache : IArtifactCache
    {
        const string keyPrefix = "saml-artifact";

        readonly ILogger<DistributedArtifactCache> logger;
        readonly IDistributedCache distributedCache;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="distributedCache">The distributed cache.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public DistributedArtifactCache(IDistributedCache distributedCache, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<DistributedArtifactCache>();
            this.distributedCache = distributedCache;
        }

        /// <summary>
        /// Adds the artifact to the cache.
        /// </summary>
        /// <seealso cref="IArtifactCache.AddAsync(string, string, DateTime)"/>
        public async Task AddAsync(string artifact, string artifactState, DateTime expirationDateTime)
        {
            logger.LogDebug("The artifact " + artifact + " is being added to the distributed artifact cache.");

            string key = CreateKey(artifact);

            try
            {
                await distributedCache.SetStringAsync(key, artifactState, new DistributedCacheEntryOptions() { AbsoluteExpiration = new DateTimeOffset(expirationDateTime) });
            }
            catch (Exception e)
            {
                throw new SamlEnvironmentException("Failed to add the artifact to the distributed artifact cache", e);
            }
        }

        /// <summary>
        /// Removes the artifact from the cache.
        /// </summary>
        /// <seealso cref="IArtifactCache.RemoveAsync(string)"/>
        public async Task<string> RemoveAsync(string artifact)
        {
            logger.LogDebug("The artifact " + artifact + " is being removed from the distributed artifact cache.");

            string key = CreateKey(artifact);

            try
            {
                string artifactState = await distributedCache.GetStringAsync(key);

                await distributedCache.RemoveAsync(key);

                return artifactState;
            }
            catch (Exception e)
            {
                throw new SamlEnvironmentException("Failed to remove the artifact from the distributed artifact cache", e);
            }
        }

        /// <summary>
        /// Create the cache key.
        /// </summary>
        /// <param name="artifact">The artifact.</param>
        /// <returns>The artifact cache key.</returns>
        string CreateKey(string artifact)
        {
            return keyPrefix + '-' + artifact;
        }
    }
}
