using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The namespace prefixes of SAML assertions.
  /// </summary>
  internal static class Prefixes
  {
    public const string Saml = "saml";
    public const string XmlSchemaInstance = XmlSchema.Prefixes.XSI;
  }
}
