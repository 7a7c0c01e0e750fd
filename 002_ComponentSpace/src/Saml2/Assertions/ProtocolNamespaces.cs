/*
 * Supplies the namespace URIs of assertion XML; the two XML schema URIs are taken from the utility
 * XmlSchema class rather than written out.
 */
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
  /// <summary>
  /// The namespace URIs of SAML assertions.
  /// </summary>
  internal static class ProtocolNamespaces
  {
    /// <summary>
    /// Written out in full here, while the two schema URIs below alias another class.
    /// </summary>
    public const string AssertionNamespaceUri = "urn:oasis:names:tc:SAML:2.0:assertion";
    public const string XmlSchemaNamespaceUri = XmlSchema.NamespaceUris.XmlSchema;
    public const string XmlSchemaInstance = XmlSchema.NamespaceUris.XmlSchemaInstance;
  }
}
