#region Using Directives

using System;
using ComponentSpace.Saml2.Authentication;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

#endregion

namespace Microsoft.Extensions.DependencyInjection
{
	/// <summary>
	/// Supports authentication using SAML.
	/// </summary>
	public static class SamlAuthenticationExtensions
	{
		/// <summary>
		/// Add SAML authentication.
		/// </summary>
		/// <param name="builder">The authentication builder.</param>
		/// <returns>The authentication builder.</returns>
		public static AuthenticationBuilder AddSaml(this AuthenticationBuilder builder)
		{
			return builder.AddSaml("SAML", options => {});
		}

        /// <summary>
        /// Add SAML authentication.
        /// </summary>
        /// <param name="builder">The authentication builder.</param>
        /// <param name="configureOptions">The configuration options.</param>
        /// <returns>The authentication builder.</returns>
        public static AuthenticationBuilder AddSaml(this AuthenticationBuilder builder, Action<SamlAuthenticationOptions> configureOptions)
		{
			return builder.AddSaml("SAML", configureOptions);
		}

        /// <summary>
        /// Add SAML authentication.
        /// </summary>
        /// <param name="builder">The authentication builder.</param>
        /// <param name="authenticationScheme">The authentication scheme.</param>
        /// <param name="configureOptions">The configuration options.</param>
        /// <returns>The authentication builder.</returns>
        public static AuthenticationBuilder AddSaml(this AuthenticationBuilder builder, string authenticationScheme, Action<SamlAuthenticationOptions> configureOptions)
		{
			return builder.AddSaml(authenticationScheme, "SAML", configureOptions);
		}

        /// <summary>
        /// Add SAML authentication.
        /// </summary>
        /// <param name="builder">The authentication builder.</param>
        /// <param name="authenticationScheme">The authentication scheme.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="configureOptions">The configuration options.</param>
        /// <returns>The authentication builder.</returns>
        public static AuthenticationBuilder AddSaml(this AuthenticationBuilder builder, string authenticationScheme, string? displayName, Action<SamlAuthenticationOptions> configureOptions)
		{
			builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<IPostConfigureOptions<SamlAuthenticationOptions>, SamlPostConfigureAuthenticationOptions>());
			return builder.AddScheme<SamlAuthenticationOptions, SamlAuthenticationHandler>(authenticationScheme, displayName, configureOptions);
		}
    }
}
