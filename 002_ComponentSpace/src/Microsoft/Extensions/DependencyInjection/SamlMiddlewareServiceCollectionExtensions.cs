#region Using Directives

using System;
using ComponentSpace.Saml2.Middleware;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

#endregion

namespace Microsoft.Extensions.DependencyInjection
{
	/// <summary>
	/// Extension methods to configure the SAML middleware.
	/// </summary>
	public static class SamlMiddlewareServiceCollectionExtensions
	{
        /// <summary>
        /// Add SAML middleware options.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <returns>The services.</returns>
        public static IServiceCollection AddSamlMiddleware(this IServiceCollection services)
		{
			services.TryAddTransient<SamlMiddleware>();
			return services;
		}

        /// <summary>
        /// Add SAML middleware options.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="samlMiddlewareOptions">The configuration.</param>
        /// <returns>The services.</returns>
        public static IServiceCollection AddSamlMiddleware(this IServiceCollection services, IConfiguration samlMiddlewareOptions)
		{
			services.Configure<SamlMiddlewareOptions>(samlMiddlewareOptions);
			return AddSamlMiddleware(services);
		}

        /// <summary>
        /// Add SAML middleware options.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="configureSamlMiddleware">The SAML middleware options.</param>
        /// <returns>The services.</returns>
        public static IServiceCollection AddSamlMiddleware(this IServiceCollection services, Action<SamlMiddlewareOptions> configureSamlMiddleware)
		{
			services.Configure<SamlMiddlewareOptions>(configureSamlMiddleware);
			return AddSamlMiddleware(services);
		}
	}
}
