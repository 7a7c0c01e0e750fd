#region Using Directives

using Microsoft.AspNetCore.Builder;
using ComponentSpace.Saml2.Middleware;

#endregion

namespace Microsoft.AspNetCore.Builder
{
	/// <summary>
	/// Extension methods used to configure the application to support SAML.
	/// </summary>
	public static class SamlMiddlewareApplicationBuilderExtensions
	{
        /// <summary>
        /// Use SAML.
        /// </summary>
        /// <param name="builder">The application builder.</param>
        /// <returns>The application builder.</returns>
        public static IApplicationBuilder UseSaml(this IApplicationBuilder builder)
		{
			return builder.UseMiddleware<SamlMiddleware>();
		}
	}
}
