using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using System;

namespace ComponentSpace.Saml2.Authentication
{
	/// <summary>
	/// The SAML authentication options.
	/// </summary>
	public class SamlAuthenticationOptions : AuthenticationSchemeOptions
	{
		/// <summary>
		/// The configuration name delegate.
		/// </summary>
		public Func<HttpContext, string>? ConfigurationName { get; set; }

		/// <summary>
		/// The partner name delegate.
		/// </summary>
		public Func<HttpContext, string>? PartnerName { get; set; }

		/// <summary>
		/// The assertion consumer service URL.
		/// </summary>
		/// <value>The default is '/SAML/AssertionConsumerService'.</value>
		public string? AssertionConsumerServicePath { get; set; } = "/SAML/AssertionConsumerService";

		/// <summary>
		/// The single logout service URL.
		/// </summary>
		/// <value>The default is '/SAML/SingleLogoutService'.</value>
		public string? SingleLogoutServicePath { get; set; } = "/SAML/SingleLogoutService";

		/// <summary>
		/// The artifact resolution service URL.
		/// </summary>
		/// <value>The default is '/SAML/ArtifactResolutionService'.</value>
		public string? ArtifactResolutionServicePath { get; set; } = "/SAML/ArtifactResolutionService";

		/// <summary>
		/// The login completion URL delegate.
		/// </summary>
		public Func<HttpContext, string?, string?, string?> LoginCompletionUrl { get; set; } = (httpContext, redirectUri, relayState) => 
			string.IsNullOrEmpty(redirectUri) ? 
				string.IsNullOrEmpty(relayState) ? 
					// Default to the external login.
					"/Identity/Account/ExternalLogin?handler=Callback" :
					// Use the relay state as a return URL.
					QueryHelpers.AddQueryString("/Identity/Account/ExternalLogin?handler=Callback", "ReturnUrl", relayState!) :				
				redirectUri;

		/// <summary>
		/// The logout completion URL delegate.
		/// </summary>
		public Func<HttpContext, string?, string?, string?> LogoutCompletionUrl { get; set; } = (httpContext, redirectUri, relayState) => 
			string.IsNullOrEmpty(redirectUri) ? 
				string.IsNullOrEmpty(relayState) ?
					// Default to home page.
					"/" :
					// Use the relay state as a return URL.
					QueryHelpers.AddQueryString("/", "ReturnUrl", relayState!) :
				redirectUri;

		/// <summary>
		/// The error URL.
		/// </summary>
		/// <value>The default is '/Error'.</value>
		public Func<HttpContext, string?> ErrorUrl { get; set; } = (httpContext) => "/Error";

		/// <summary>
		/// The authentication scheme used to sign in.
		/// </summary>
		/// <value>The default is 'Identity.External'.</value>
		public string? SignInScheme { get; set; } = "Identity.External";

		/// <summary>
		/// The authentication scheme used to sign out.
		/// </summary>
		/// <value>The default is 'Identity.Application'.</value>
		public string? SignOutScheme { get; set; } = "Identity.Application";
	}
}
