namespace ComponentSpace.Saml2.Configuration.Resolver
{
	using ComponentSpace.Saml2.Exceptions;
	using Microsoft.Extensions.Caching.Memory;
	using Microsoft.Extensions.Logging;
	using Microsoft.Extensions.Options;
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;

	/// <summary>
	/// Implements a SAML configuration resolver that redirects requests to another resolver and caches the
	/// results.
	/// </summary>
	public class SamlCachedConfigurationResolver : ISamlCachedConfigurationResolver
	{
		/// <summary>
		/// Initialize an instance of the <see cref="SamlCachedConfigurationResolver"/> class.
		/// </summary>
		/// <param name="samlCachedConfigurationResolverOptions">The options.</param>
		/// <param name="serviceProvider">The service location.</param>
		/// <param name="memoryCache">The memory cache.</param>
		/// <param name="loggerFactory">The logger factory.</param>
		public SamlCachedConfigurationResolver(IOptionsMonitor<SamlCachedConfigurationResolverOptions> samlCachedConfigurationResolverOptions, IServiceProvider serviceProvider, IMemoryCache memoryCache, ILoggerFactory loggerFactory)
		{
			this.logger = loggerFactory.CreateLogger<SamlCachedConfigurationResolver>();

			this.samlCachedConfigurationResolverOptions = samlCachedConfigurationResolverOptions.CurrentValue;
			this.serviceProvider = serviceProvider;
			this.memoryCache = memoryCache;
		}

		/// <summary>
		/// Gets whether a local identity provider is configured.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is whether a local identity provider is configured.
		/// </returns>
		public virtual async Task<bool> IsLocalIdentityProviderAsync(string? configurationName = null)
		{
			this.logger.LogDebug("Determining whether a local identity provider is configured in the SAML configuration cache.");

			string key = CreateKey(configurationName, null, typeof(LocalIdentityProviderConfiguration), typeof(bool));
			SemaphoreSlim semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				bool? isLocalIdentityProvider = this.memoryCache.Get<bool?>(key);

				if (isLocalIdentityProvider.HasValue == true)
				{
					return isLocalIdentityProvider.Value;
				}

				isLocalIdentityProvider = await GetSamlConfigurationResolver().IsLocalIdentityProviderAsync(configurationName);

				SetCacheEntry(key, isLocalIdentityProvider);

				this.logger.LogDebug("The local identity provider flag has been cached.");

				return isLocalIdentityProvider.Value;
			}
			finally
			{
				semaphoreSlim.Release();
			}
		}

		/// <summary>
		/// Gets whether a local service provider is configured.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is whether a local service provider is configured.
		/// </returns>
		public virtual async Task<bool> IsLocalServiceProviderAsync(string? configurationName = null)
		{
			this.logger.LogDebug("Determining whether a local service provider is configured in the SAML configuration cache.");

			string key = CreateKey(configurationName, null, typeof(LocalServiceProviderConfiguration), typeof(bool));
			SemaphoreSlim semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				bool? isLocalServiceProvider = this.memoryCache.Get<bool?>(key);

				if (isLocalServiceProvider.HasValue == true)
				{
					return isLocalServiceProvider.Value;
				}

				isLocalServiceProvider = await GetSamlConfigurationResolver().IsLocalServiceProviderAsync(configurationName);

				SetCacheEntry(key, isLocalServiceProvider);

				this.logger.LogDebug("The local service provider flag has been cached.");

				return isLocalServiceProvider.Value;
			}
			finally
			{
				semaphoreSlim.Release();
			}
		}

		/// <summary>
		/// Gets the local identity provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is the local identity provider configuration.
		/// </returns>
		public virtual async Task<LocalIdentityProviderConfiguration> GetLocalIdentityProviderConfigurationAsync(string? configurationName = null)
		{
			this.logger.LogDebug("Retrieving the local identity provider configuration from the SAML configuration cache.");

			string key = CreateKey(configurationName, null, typeof(LocalIdentityProviderConfiguration), null);
			SemaphoreSlim semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				LocalIdentityProviderConfiguration? configuration = this.memoryCache.Get<LocalIdentityProviderConfiguration>(key);

				if (configuration != null)
				{
					return configuration;
				}

				configuration = await GetSamlConfigurationResolver().GetLocalIdentityProviderConfigurationAsync(configurationName);

				if (configuration != null)
				{
					SetCacheEntry(key, configuration);

					this.logger.LogDebug("The local identity provider configuration has been cached.");
				}

				return configuration!;
			}
			finally
			{
				semaphoreSlim.Release();
			}
		}

		/// <summary>
		/// Gets the local service provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is the local service provider configuration.
		/// </returns>
		public virtual async Task<LocalServiceProviderConfiguration> GetLocalServiceProviderConfigurationAsync(string? configurationName = null)
		{
			this.logger.LogDebug("Retrieving the local service provider configuration from the SAML configuration cache.");

			string key = CreateKey(configurationName, null, typeof(LocalServiceProviderConfiguration), null);
			SemaphoreSlim semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				LocalServiceProviderConfiguration? configuration = this.memoryCache.Get<LocalServiceProviderConfiguration>(key);

				if (configuration != null)
				{
					return configuration;
				}

				configuration = await GetSamlConfigurationResolver().GetLocalServiceProviderConfigurationAsync(configurationName);

				if (configuration != null)
				{
					SetCacheEntry(key, configuration);

					this.logger.LogDebug("The local service provider configuration has been cached.");
				}

				return configuration!;
			}
			finally
			{
				semaphoreSlim.Release();
			}
		}

		/// <summary>
		/// Gets the partner identity provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="partnerName">The partner identity provider name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is the partner identity provider configuration.
		/// </returns>
		public virtual async Task<PartnerIdentityProviderConfiguration> GetPartnerIdentityProviderConfigurationAsync(string? configurationName = null, string? partnerName = null)
		{
			this.logger.LogDebug("Retrieving the partner identity provider configuration for " + partnerName +	" from the SAML configuration cache.");

			if (string.IsNullOrEmpty(partnerName) == true)
			{
				IList<string> partnerIdentityProviderNames = await GetPartnerIdentityProviderNamesAsync(configurationName);

				if (partnerIdentityProviderNames.Count != 1)
				{
					throw new SamlConfigurationException("Multiple partner identity providers are configured so the partner identity provider name must be specified.");
				}

				partnerName = partnerIdentityProviderNames[0];
			}

			string key = CreateKey(configurationName, partnerName, typeof(PartnerIdentityProviderConfiguration), null);
			SemaphoreSlim semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				PartnerIdentityProviderConfiguration? configuration = this.memoryCache.Get<PartnerIdentityProviderConfiguration>(key);

				if (configuration != null)
				{
					return configuration;
				}

				configuration = await GetSamlConfigurationResolver().GetPartnerIdentityProviderConfigurationAsync(configurationName, partnerName);

				if (configuration != null)
				{
					SetCacheEntry(key, configuration);

					this.logger.LogDebug("The partner identity provider configuration for " + partnerName + " has been cached.");
				}

				return configuration!;
			}
			finally
			{
				semaphoreSlim.Release();
			}
		}

		/// <summary>
		/// Gets the partner service provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="partnerName">The partner service provider name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is the partner service provider configuration.
		/// </returns>
		public virtual async Task<PartnerServiceProviderConfiguration> GetPartnerServiceProviderConfigurationAsync(string? configurationName = null, string? partnerName = null)
		{
			this.logger.LogDebug("Retrieving the partner service provider configuration for " + partnerName + " from the SAML configuration cache.");

			if (string.IsNullOrEmpty(partnerName) == true)
			{
				IList<string> partnerServiceProviderNames = await GetPartnerServiceProviderNamesAsync(configurationName);

				if (partnerServiceProviderNames.Count != 1)
				{
					throw new SamlConfigurationException("Multiple partner service providers are configured so the partner service provider name must be specified.");
				}

				partnerName = partnerServiceProviderNames[0];
			}

			string key = CreateKey(configurationName, partnerName, typeof(PartnerServiceProviderConfiguration), null);
			SemaphoreSlim semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				PartnerServiceProviderConfiguration? configuration = this.memoryCache.Get<PartnerServiceProviderConfiguration>(key);

				if (configuration != null)
				{
					return configuration;
				}

				configuration = await GetSamlConfigurationResolver().GetPartnerServiceProviderConfigurationAsync(configurationName, partnerName);

				if (configuration != null)
				{
					SetCacheEntry(key, configuration);

					this.logger.LogDebug("The partner service provider configuration for " + partnerName + " has been cached.");
				}

				return configuration!;
			}
			finally
			{
				semaphoreSlim.Release();
			}
		}

		/// <summary>
		/// Gets the names of the configured partner identity providers.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is the names of the configured partner identity providers.
		/// </returns>
		public virtual async Task<IList<string>> GetPartnerIdentityProviderNamesAsync(string? configurationName = null)
		{
			this.logger.LogDebug("Retrieving the list of partner identity provider names from the SAML configuration cache.");

			string key = CreateKey(configurationName, null, typeof(PartnerIdentityProviderConfiguration), typeof(IList<string>));
			SemaphoreSlim semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				IList<string>? partnerIdentityProviderNames = this.memoryCache.Get<IList<string>>(key);

				if (partnerIdentityProviderNames != null)
				{
					return partnerIdentityProviderNames;
				}

				partnerIdentityProviderNames = await GetSamlConfigurationResolver().GetPartnerIdentityProviderNamesAsync(configurationName);

				SetCacheEntry(key, partnerIdentityProviderNames);

				this.logger.LogDebug("The list of partner identity provider names has been cached.");

				return partnerIdentityProviderNames;
			}
			finally
			{
				semaphoreSlim.Release();
			}
		}

		/// <summary>
		/// Gets the names of the configured partner service providers.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is the names of the configured partner service providers.
		/// </returns>
		public virtual async Task<IList<string>> GetPartnerServiceProviderNamesAsync(string? configurationName = null)
		{
			this.logger.LogDebug("Retrieving the list of partner service provider names from the SAML configuration database.");

			string key = CreateKey(configurationName, null, typeof(PartnerServiceProviderConfiguration), typeof(IList<string>));
			SemaphoreSlim semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				IList<string>? partnerServiceProviderNames = this.memoryCache.Get<IList<string>>(key);

				if (partnerServiceProviderNames != null)
				{
					return partnerServiceProviderNames;
				}

				partnerServiceProviderNames = await GetSamlConfigurationResolver().GetPartnerServiceProviderNamesAsync(configurationName);

				SetCacheEntry(key, partnerServiceProviderNames);

				this.logger.LogDebug("The list of partner service provider names has been cached.");

				return partnerServiceProviderNames;
			}
			finally
			{
				semaphoreSlim.Release();
			}
		}

		/// <summary>
		/// Removes the cached local identity provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
		public virtual async Task RemoveLocalIdentityProviderConfigurationAsync(string? configurationName = null)
		{
			// IsLocalIdentityProviderAsync().
			string key = CreateKey(configurationName, null, typeof(LocalIdentityProviderConfiguration), typeof(bool));
			SemaphoreSlim semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				this.memoryCache.Remove(key);
			}
			finally
			{
				semaphoreSlim.Release();
			}

			RemoveSemaphoreSlim(key);

			// GetLocalIdentityProviderConfigurationAsync().
			key = CreateKey(configurationName, null, typeof(LocalIdentityProviderConfiguration), null);
			semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				this.memoryCache.Remove(key);
			}
			finally
			{
				semaphoreSlim.Release();
			}

			RemoveSemaphoreSlim(key);
		}

		/// <summary>
		/// Removes the cached local service provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
		public virtual async Task RemoveLocalServiceProviderConfigurationAsync(string? configurationName = null)
		{
			// IsLocalServiceProviderAsync().
			string key = CreateKey(configurationName, null, typeof(LocalServiceProviderConfiguration), typeof(bool));
			SemaphoreSlim semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				this.memoryCache.Remove(key);
			}
			finally
			{
				semaphoreSlim.Release();
			}

			RemoveSemaphoreSlim(key);

			// GetLocalServiceProviderConfigurationAsync().
			key = CreateKey(configurationName, null, typeof(LocalServiceProviderConfiguration), null);
			semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				this.memoryCache.Remove(key);
			}
			finally
			{
				semaphoreSlim.Release();
			}

			RemoveSemaphoreSlim(key);
		}

		/// <summary>
		/// Removes the cached partner identity provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="partnerName">The partner identity provider name.</param>
		/// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
		public virtual async Task RemovePartnerIdentityProviderConfigurationAsync(string? configurationName = null, string? partnerName = null)
		{
			// GetPartnerIdentityProviderConfigurationAsync().
			string key = CreateKey(configurationName, partnerName, typeof(PartnerIdentityProviderConfiguration), null);
			SemaphoreSlim semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				this.memoryCache.Remove(key);
			}
			finally
			{
				semaphoreSlim.Release();
			}

			RemoveSemaphoreSlim(key);

			// GetPartnerIdentityProviderNamesAsync().
			key = CreateKey(configurationName, null, typeof(PartnerIdentityProviderConfiguration), typeof(IList<string>));
			semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				this.memoryCache.Remove(key);
			}
			finally
			{
				semaphoreSlim.Release();
			}

			RemoveSemaphoreSlim(key);
		}

		/// <summary>
		/// Removes the cached partner service provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="partnerName">The partner service provider name.</param>
		/// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
		public virtual async Task RemovePartnerServiceProviderConfigurationAsync(string? configurationName = null, string? partnerName = null)
		{
			// GetPartnerServiceProviderConfigurationAsync().
			string key = CreateKey(configurationName, partnerName, typeof(PartnerServiceProviderConfiguration), null);
			SemaphoreSlim semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				this.memoryCache.Remove(key);
			}
			finally
			{
				semaphoreSlim.Release();
			}

			RemoveSemaphoreSlim(key);

			// GetPartnerServiceProviderNamesAsync().
			key = CreateKey(configurationName, null, typeof(PartnerServiceProviderConfiguration), typeof(IList<string>));
			semaphoreSlim = GetSemaphoreSlim(key);

			await semaphoreSlim.WaitAsync();

			try
			{
				this.memoryCache.Remove(key);
			}
			finally
			{
				semaphoreSlim.Release();
			}

			RemoveSemaphoreSlim(key);
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			// Return the SAML configuration from the cached resolver.
			return GetSamlConfigurationResolver().ToString()!;
		}

		/// <summary>
		/// Creates the cache key.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="partnerName">The partner configuration name.</param>
		/// <param name="type">The type.</param>
		/// <param name="secondaryType">The secondary type.</param>
		/// <returns>The cache key.</returns>
		private static string CreateKey(string? configurationName = null, string? partnerName = null, Type? type = null, Type? secondaryType = null)
		{
			return $"{keyPrefix}-{configurationName}-{partnerName}-{type?.Name}-{secondaryType?.Name}";
		}

		/// <summary>
		/// Gets the semaphore slim.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>The semaphore slim object.</returns>
		private static SemaphoreSlim GetSemaphoreSlim(string key)
		{
			return semaphoreSlims.GetOrAdd(key, new Lazy<SemaphoreSlim>(() => new SemaphoreSlim(1, 1))).Value;
		}

		/// <summary>
		/// Removes the semaphore slim.
		/// </summary>
		/// <param name="key">The key.</param>
		private static void RemoveSemaphoreSlim(string key)
		{
			semaphoreSlims.TryRemove(key, out Lazy<SemaphoreSlim>? semaphoreSlim);
		}

		/// <summary>
		/// Gets the cache resolver instance.
		/// </summary>
		/// <returns>The cache resolver instance.</returns>
		private ISamlConfigurationResolver GetSamlConfigurationResolver()
		{
			if (this.samlCachedConfigurationResolverOptions.SamlConfigurationResolverType == null)
			{
				throw new SamlConfigurationException("A SAML configuration resolver to cache hasn't been specified.");
			}

			if (this.serviceProvider.GetService(this.samlCachedConfigurationResolverOptions.SamlConfigurationResolverType) is not ISamlConfigurationResolver samlConfigurationResolver)
			{
				throw new SamlConfigurationException("A SAML configuration resolver of type " + this.samlCachedConfigurationResolverOptions.SamlConfigurationResolverType.FullName + " couldn't be instantiated.");
			}

			return samlConfigurationResolver;
		}

		/// <summary>
		/// Sets the cache entry.
		/// </summary>
		/// <param name="key">The cache key.</param>
		/// <param name="value">The cached value.</param>
		private void SetCacheEntry(string key, object? value)
		{
			var memoryCacheEntryOptions = new MemoryCacheEntryOptions();

			// Has the user configured the cache options?
			if (this.samlCachedConfigurationResolverOptions.MemoryCacheEntryOptions != null)
			{
				// Configure the cache options.
				this.samlCachedConfigurationResolverOptions.MemoryCacheEntryOptions.Invoke(key, value!, memoryCacheEntryOptions);
			}

			this.memoryCache.Set(key, value, memoryCacheEntryOptions);
		}

		// Instance fields.
		private readonly ILogger<SamlCachedConfigurationResolver> logger;
		private readonly SamlCachedConfigurationResolverOptions samlCachedConfigurationResolverOptions;
		private readonly IServiceProvider serviceProvider;
		private readonly IMemoryCache memoryCache;

		// Static fields;
		private const string keyPrefix = "saml-configuration";
		private static readonly ConcurrentDictionary<string, Lazy<SemaphoreSlim>> semaphoreSlims = new();
	}
}
