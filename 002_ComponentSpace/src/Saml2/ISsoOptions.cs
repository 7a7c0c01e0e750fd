using System.Collections.Generic;

namespace ComponentSpace.Saml2
{
	/// <summary>
	/// SSO options.
	/// </summary>
	public interface ISsoOptions
	{
		#region Public Methods
		/// <summary>
		/// Gets or sets the requested user name.
		/// </summary>
		string RequestedUserName { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the identity provider should ignore a previous authentication with the specified required context and force the user to be authenticated.
		/// </summary>
		bool ForceAuthn { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the identity provider should not take control of the user interface from the requester and instead interact with the user in a noninvasive manner.
		/// </summary>
		bool IsPassive { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the identity provider should create a new identifier for the principal if a new identifier is required, with the understanding that the service provider has requested such treatment.
		/// </summary>
		bool AllowCreate { get; set; }

		/// <summary>
		/// Gets or sets the provider name.
		/// </summary>
		/// <remarks>
		/// This allows a service provider to inform the identity provider of the human-readable name of the requester.
		/// </remarks>
		string ProviderName { get; set; }

		/// <summary>
		/// Gets or sets the name ID format.
		/// </summary>
		string NameIDFormat { get; set; }

		/// <summary>
		/// Gets or sets the service provider name qualifier.
		/// </summary>
		string SPNameQualifier { get; set; }

		/// <summary>
		/// Gets or sets the requested authenticate contexts.
		/// </summary>
		IList<string> RequestedAuthnContexts { get; set; }

		/// <summary>
		/// Gets or sets the requested authenticate context comparison.
		/// </summary>
		string RequestedAuthnContextComparison { get; set; }

		/// <summary>
		/// Gets or sets the trusted identity providers.
		/// </summary>
		IList<ITrustedIdentityProvider> TrustedIdentityProviders { get; set; }

		/// <summary>
		/// Gets or sets the destination.
		/// </summary>
		/// <remarks>
		/// This allows a service provider to direct a message to a specific URL. When set, the value is also used for issuer signature validation.
		/// </remarks>
		string Destination { get; set; }

		#endregion
	}
}
