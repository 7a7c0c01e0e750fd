using System.Collections.Generic;
using ComponentSpace.Saml2.Assertions;

namespace ComponentSpace.Saml2
{
  /// <summary>
  /// The single sign-on result.
  /// </summary>
  class SpSsoResult : ISpSsoResult
  {
    /// <summary>
    /// Gets and sets the partner name.
    /// </summary>
    public string PartnerName { get; internal set; }

    /// <summary>
    /// Gets and sets whether the single sign-on is in response to a request.
    /// </summary>
    public bool IsInResponseTo { get; internal set; }

    /// <summary>
    /// Gets and sets the authenticated user ID.
    /// </summary>
    public string UserID { get; internal set; }

    /// <summary>
    /// Gets and sets the SAML attributes.
    /// </summary>
    /// <remarks>
    /// This will be null if the IdP hasn't supplied SAML attributes for a SP vendor.
    /// </remarks>
    public IList<SamlAttribute> Attributes { get; internal set; }

    /// <summary>
    /// Gets and sets the name ID format.
    /// </summary>
    public string NameIDFormat { get; internal set; }

    /// <summary>
    /// Gets and sets the authentication context.
    /// </summary>
    public string AuthnContext { get; internal set; }

    /// <summary>
    /// Gets and seta the relay state.
    /// </summary>
    public string RelayState { get; internal set; }
  }
}
