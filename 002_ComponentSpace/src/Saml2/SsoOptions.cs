namespace ComponentSpace.Saml2
{
  using System.Collections.Generic;

  /// <summary>
  /// The options for initiating single sign-on.
  /// </summary>
  public class SsoOptions : ISsoOptions
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SsoOptions"/> class.
    /// </summary>
    public SsoOptions()
    {
    }

    /// <summary>
    /// Gets and sets the requested user name to be used for SAML authentication.
    /// </summary>
    public string RequestedUserName { get; set; }

    /// <summary>
    /// Gets and sets whether SAML forced authentication is required.
    /// </summary>
    public bool ForceAuthn { get; set; }

    /// <summary>
    /// Gets and sets whether SAML passive authentication is required.
    /// </summary>
    public bool IsPassive { get; set; }

    /// <summary>
    /// Gets and sets whether the identity provider is allowed to create a new identifier to represent the principal.
    /// </summary>
    public bool AllowCreate { get; set; }

    /// <summary>
    /// Gets and sets the requested identity provider name.
    /// </summary>
    public string ProviderName { get; set; }

    /// <summary>
    /// Gets and sets the name ID format.
    /// </summary>
    public string NameIDFormat { get; set; }

    /// <summary>
    /// Gets and set the service provider name qualifier.
    /// </summary>
    public string SPNameQualifier { get; set; }

    /// <summary>
    /// Gets and sets the authentication context comparison.
    /// </summary>
    public string RequestedAuthnContextComparison { get; set; }

    /// <summary>
    /// Gets and sets the authentication contexts.
    /// </summary>
    public IList<string> RequestedAuthnContexts { get; set; } = [];


    /// <summary>
    /// Gets and sets the destination to overrive the identity provider single sign-on service URL in order
    /// to support single sign-on proxy services.
    /// </summary>
    public string Destination { get; set; }

    /// <summary>
    /// Gets and sets the request trusted identity providers.
    /// </summary>
    public IList<ITrustedIdentityProvider> TrustedIdentityProviders { get; set; } = [];

    /// <summary>
    /// ComponentSpace SAML trusted identity provider extension.
    /// </summary>
    public class TrustedIdentityProvider : ITrustedIdentityProvider
    {
      /// <summary>
      /// Gets and sets the provider ID.
      /// </summary>
      public string ProviderID { get; set; }

      /// <summary>
      /// Gets and sets the name.
      /// </summary>
      public string Name { get; set; }
    }
  }
}
