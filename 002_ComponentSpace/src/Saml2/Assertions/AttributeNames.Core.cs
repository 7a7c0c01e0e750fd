/*
 * Holds the unqualified XML attribute names read from or written to SAML assertion elements, as
 * compile-time string constants that are copied into any code using them when it is built.
 */
namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The attribute names of SAML assertions.
  /// </summary>
  internal static class AttributeNames
  {
    public const string Name = "Name";
    public const string NameFormat = "NameFormat";
    public const string FriendlyName = "FriendlyName";
    public const string AuthnInstant = "AuthnInstant";
    public const string SessionIndex = "SessionIndex";
    public const string SessionNotOnOrAfter = "SessionNotOnOrAfter";
    public const string Resource = "Resource";
    public const string Decision = "Decision";
    public const string NameQualifier = "NameQualifier";
    /// <summary>
    /// The value spells SPNameQualifier with a capital SP, unlike the member name, because XML
    /// attribute names are case-sensitive.
    /// </summary>
    public const string SpNameQualifier = "SPNameQualifier";
  }
}
