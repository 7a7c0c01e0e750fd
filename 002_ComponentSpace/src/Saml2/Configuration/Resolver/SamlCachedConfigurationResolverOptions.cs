namespace ComponentSpace.Saml2.Configuration.Resolver
{
	using Microsoft.Extensions.Caching.Memory;
	using System;

	/// <summary>
	/// Encapsulates the options for a SAML cached configuration resolver.
	/// </summary>
	public class SamlCachedConfigurationResolverOptions
	{
		/// <summary>
		/// Configures the returned values to be cached.
		/// The cache key, resolver result and cache options can be used to conditionally determine
		/// the required cache options, e.g. expiry etc.
		/// </summary>
		public Action<string, object, MemoryCacheEntryOptions>? MemoryCacheEntryOptions { get; set; }

		/// <summary>
		/// Cache the results from the configuration resolver with the specified type.
		/// </summary>
		/// <typeparam name="T">The resolver type.</typeparam>
		public void CacheSamlConfigurationResolver<T>() where T : ISamlConfigurationResolver
		{
			this.SamlConfigurationResolverType = typeof(T);
		}

		/// <summary>
		/// Gets or sets the SAML configuration resolver type.
		/// </summary>
		internal Type? SamlConfigurationResolverType { get; set; }
	}
}
