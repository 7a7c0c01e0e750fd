using Microsoft.Extensions.Options;

namespace ComponentSpace.Saml2.Authentication
{
	/// <summary>
	/// The post configuration options for SAML authentication schemes.
	/// </summary>
	public class SamlPostConfigureAuthenticationOptions : IPostConfigureOptions<SamlAuthenticationOptions>
	{
		/// <summary>
		/// Initialize the authentication scheme options.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="options">The options.</param>
		public void PostConfigure(string? name, SamlAuthenticationOptions options)
		{
		}
	}
}
