using System.ComponentModel;
using System.Security.Cryptography.Xml;

namespace ComponentSpace.Saml2.Authentication
{
	/// <summary>
	/// Define the defaults.
	/// </summary>
	public static class SamlAuthenticationDefaults
	{
		/// <summary>
		/// The authentication scheme.
		/// </summary>
		public const string AuthenticationScheme = "SAML";

		/// <summary>
		/// The display name.
		/// </summary>
		public const string DisplayName = "SAML";

		/// <summary>
		/// The assertion consumer service callback path.
		/// </summary>
		public const string AssertionConsumerServicePath = "/SAML/AssertionConsumerService";

		/// <summary>
		/// The single logout service callback path.
		/// </summary>
		public const string SingleLogoutServicePath = "/SAML/SingleLogoutService";

		/// <summary>
		/// The artifact resolution service callback path.
		/// </summary>
		public const string ArtifactResolutionServicePath = "/SAML/ArtifactResolutionService";

		/// <summary>
		/// The login callback path.
		/// </summary>
		public const string LoginCompletionUrl = "/Identity/Account/ExternalLogin?handler=Callback";

		/// <summary>
		/// The logout callback path.
		/// </summary>
		public const string LogoutCompletionUrl = "/";

		/// <summary>
		/// The error callback path.
		/// </summary>
		public const string ErrorUrl = "/Error";

		/// <summary>
		/// The return URL.
		/// </summary>
		public const string ReturnUrlParameter = "ReturnUrl";

		/// <summary>
		/// The sign-in scheme.
		/// </summary>
		public const string SignInScheme = "Identity.External";

		/// <summary>
		/// The sign-out scheme.
		/// </summary>
		public const string SignOutScheme = "Identity.Application";
	}
}
