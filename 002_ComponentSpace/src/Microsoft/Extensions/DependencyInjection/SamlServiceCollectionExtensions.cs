#region Using Directives

using System;
using ComponentSpace.Saml2;
using ComponentSpace.Saml2.Bindings;
using ComponentSpace.Saml2.Bindings.Artifact;
using ComponentSpace.Saml2.Bindings.Paos;
using ComponentSpace.Saml2.Bindings.Post;
using ComponentSpace.Saml2.Bindings.Redirect;
using ComponentSpace.Saml2.Bindings.Soap;
using ComponentSpace.Saml2.Bindings.Uri;
using ComponentSpace.Saml2.Cache;
using ComponentSpace.Saml2.Certificates;
using ComponentSpace.Saml2.Claims;
using ComponentSpace.Saml2.Configuration;
using ComponentSpace.Saml2.Configuration.Resolver;
using ComponentSpace.Saml2.Metadata;
using ComponentSpace.Saml2.Metadata.Compare;
using ComponentSpace.Saml2.Metadata.Export;
using ComponentSpace.Saml2.Metadata.Import;
using ComponentSpace.Saml2.Session;
using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.XmlSecurity.Encryption;
using ComponentSpace.Saml2.XmlSecurity.Signature;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

#endregion

namespace Microsoft.Extensions.DependencyInjection
{
	/// <summary>
	/// Extension methods to configure SAML.
	/// </summary>
	public static class SamlServiceCollectionExtensions
	{
        /// <summary>
        /// Add SAML support.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <returns>The services.</returns>
        public static IServiceCollection AddSaml(this IServiceCollection services)
		{
			// Framework services.
            services.AddMemoryCache();

			// Default cache service.
			services.AddDistributedMemoryCache();

            // HTTP client.
			services.AddHttpClient<SamlHttpClient>();

			services.TryAddTransient<IHttpContextAccessor, HttpContextAccessor>();
			// HTTP request.
			services.TryAddTransient<IHttpRequest, AspNetHttpRequest>();

			// HTTP response.
			services.TryAddTransient<IHttpResponse, AspNetHttpResponse>();

			// URL utility.
			services.TryAddTransient<IUrlUtility, UrlUtility>();

			// Session store.
			services.TryAddScoped<ISsoSessionStore, DistributedSsoSessionStore>();
			services.TryAddTransient<DistributedSsoSessionStoreOptions>(serviceProvider => serviceProvider.GetService<IOptionsMonitor<DistributedSsoSessionStoreOptions>>()!.CurrentValue);

			// SAML ID Cache.
            services.TryAddTransient<IIDCache, DistributedIDCache>();

			// Certificates.
            services.TryAddTransient<ICertificateLoader, CachedCertificateLoader>();
			services.TryAddTransient<ICertificateManager, CertificateManager>();
			services.TryAddTransient<CertificateCacheOptions>(serviceProvider => serviceProvider.GetService<IOptionsMonitor<CertificateCacheOptions>>()!.CurrentValue);

			// Certificate validation.
			services.AddTransient<ICertificateValidator, CertificateValidator>();
			services.AddTransient<CertificateValidators>();
			services.TryAddTransient<CertificateValidationOptions>(serviceProvider => serviceProvider.GetService<IOptionsMonitor<CertificateValidationOptions>>()!.CurrentValue);

			// HTTP POST binding.
			services.TryAddTransient<IHttpPostForm, HttpPostForm>();
			services.TryAddTransient<IHttpPostBinding, HttpPostBinding>();

			// HTTP redirect binding.
            services.TryAddTransient<IHttpRedirectBinding, HttpRedirectBinding>();

			// HTTP artifact binding.
            services.TryAddTransient<IHttpArtifactBinding, HttpArtifactBinding>();

			// Artifact cache.
            services.TryAddTransient<IArtifactCache, DistributedArtifactCache>();

			// SOAP binding.
            services.TryAddTransient<ISoapBinding, SoapBinding>();

			// PAOS binding.
            services.TryAddTransient<IPaosBinding, PaosBinding>();

			// URI binding.
            services.TryAddTransient<IUriBinding, UriBinding>();

			// XML schema validation.
			services.AddTransient<ISamlSchemaValidator, SamlSchemaValidator>();
			services.TryAddTransient<SamlSchemaValidatorOptions>(serviceProvider => serviceProvider.GetService<IOptionsMonitor<SamlSchemaValidatorOptions>>()!.CurrentValue);

			// XML encryption extensions.
            services.AddTransient<IXmlKeyEncryptionExtension, RsaXmlKeyEncryptionExtension>();
            services.AddTransient<IXmlKeyEncryptionExtension, RsaOaepMgf1pXmlKeyEncryptionExtension>();
            services.AddTransient<IXmlKeyEncryptionExtension, RsaOaepXmlKeyEncryptionExtension>();

            services.AddTransient<IXmlDataEncryptionExtension, TripleDesXmlDataEncryptionExtension>();
            services.AddTransient<IXmlDataEncryptionExtension, AesXmlDataEncryptionExtension>();
            services.AddTransient<IXmlDataEncryptionExtension, AesGcmXmlDataEncryptionExtension>();

            // XML signature.
            services.TryAddTransient<IXmlSignature, XmlSignature>();

			// XML encryption.
            services.TryAddTransient<IXmlEncryption, XmlEncryption>();

			// Claim factory.
			services.TryAddTransient<ISamlClaimFactory, SamlClaimFactory>();

			// SAML configurations.
			services.TryAddTransient<SamlConfigurations>(serviceProvider => serviceProvider.GetService<IOptionsMonitor<SamlConfigurations>>()!.CurrentValue);

            // SAML configuration resolvers.
            services.TryAddTransient<ISamlConfigurationNameResolver, SamlConfigurationNameResolver>();
            services.TryAddTransient<ISamlConfigurationResolver, SamlConfigurationResolver>();

            // Identity provider and service provider API.
            services.TryAddTransient<ISamlIdentityProvider, SamlIdentityProvider>();
            services.TryAddTransient<ISamlServiceProvider, SamlServiceProvider>();
            
            // License.
            services.TryAddTransient<ILicense, License>();

			// Metadata.
			services.TryAddTransient<IMetadataLoader, MetadataLoader>();
			services.TryAddTransient<IMetadataToConfiguration, MetadataToConfiguration>();
			services.TryAddTransient<IConfigurationToMetadata, ConfigurationToMetadata>();
			services.TryAddTransient<ICertificateImporter, CertificateFileImporter>();
			services.TryAddTransient<CertificateFileImporterOptions>(serviceProvider => serviceProvider.GetService<IOptionsMonitor<CertificateFileImporterOptions>>()!.CurrentValue);
			services.TryAddTransient<IMetadataComparer, MetadataComparer>();

            return services;
		}

        /// <summary>
        /// Add SAML support.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="samlConfigurations">The SAML configurations.</param>
        /// <returns>The services.</returns>
        public static IServiceCollection AddSaml(this IServiceCollection services, IConfiguration samlConfigurations)
		{
			services.Configure<SamlConfigurations>(samlConfigurations);
			return AddSaml(services);
		}

        /// <summary>
        /// Add SAML support.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="configureSaml">The SAML configurations.</param>
        /// <returns>The services.</returns>
        public static IServiceCollection AddSaml(this IServiceCollection services, Action<SamlConfigurations> configureSaml)
		{
			services.Configure<SamlConfigurations>(configureSaml);
            return AddSaml(services);
		}

        /// <summary>
        /// Add a Configuration Resolver, a SAML configuration resolver that obtains SAML configuration dynamically, e.g. from a database.
        /// The Configuration Resolver is used to look up configurations and look up partner configurations. 
        /// Resolver results are cached to avoid the performance overhead of looking up a configuration multiple times during a request.
        /// When a SAML configuration is loaded, the loaded SAML configuration is cached to avoid the performance overhead of loading
        /// the same SAML configuration multiple times.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="memoryCacheEntryOptions">Memory cache entry options, if specified, override the defaults.</param>
        /// <returns>The services.</returns>
        public static IServiceCollection AddCachedConfigurationResolver<TSamlConfigurationResolver>(this IServiceCollection services, Action<string, object, MemoryCacheEntryOptions>? memoryCacheEntryOptions = null) where TSamlConfigurationResolver : class, ISamlConfigurationResolver
		{
			// Cached Saml configuration resolver with an override to load a configuration.
            services.AddTransient<ISamlConfigurationResolver, SamlCachedConfigurationResolver>();
            services.AddTransient<ISamlCachedConfigurationResolver, SamlCachedConfigurationResolver>();

			// User-defined Saml configuration resolver.
			services.AddTransient<TSamlConfigurationResolver>();

			// Saml configuration resolver options.
			return services.Configure<SamlCachedConfigurationResolverOptions>(options =>
                                                                              {
                                                                                  // Cache the user-defined Saml configuration resolver.
                                                                                  options.CacheSamlConfigurationResolver<TSamlConfigurationResolver>();

                                                                                  options.MemoryCacheEntryOptions = memoryCacheEntryOptions;
                                                                              });
		}

        /// <summary>
        /// Add a configuration resolver, a SAML configuration resolver that obtains SAML configuration dynamically, e.g. from a database.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <returns>The services.</returns>
        public static IServiceCollection AddConfigurationResolver<TSamlConfigurationResolver>(this IServiceCollection services) where TSamlConfigurationResolver : class, ISamlConfigurationResolver
		{
            return services.AddTransient<ISamlConfigurationResolver, TSamlConfigurationResolver>();
		}
	}
}
