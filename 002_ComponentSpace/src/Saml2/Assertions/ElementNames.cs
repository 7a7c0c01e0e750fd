/*
 * Gathers the local names of SAML assertion elements as compile-time string constants, kept in
 * alphabetical order so a new name has one obvious place.
 */
namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The element names of SAML assertions.
  /// </summary>
  internal static class ElementNames
  {
    /// <summary>
    /// Each value is a bare local name with no prefix, so matching an element also needs the
    /// assertion namespace URI, and the match is case-sensitive.
    /// </summary>
    public const string AttributeStatement = "AttributeStatement";
    public const string AttributeValue = "AttributeValue";
    public const string Audience = "Audience";
    public const string AudienceRestriction = "AudienceRestriction";
    public const string AuthenticatingAuthority = "AuthenticatingAuthority";
    public const string AuthnContext = "AuthnContext";
    public const string AuthnContextClassRef = "AuthnContextClassRef";
    public const string AuthnContextDecl = "AuthnContextDecl";
    public const string AuthnContextDeclRef = "AuthnContextDeclRef";
    public const string AuthnStatement = "AuthnStatement";
    public const string AuthzDecisionStatement = "AuthzDecisionStatement";
    public const string BaseID = "BaseID";
  }
}
