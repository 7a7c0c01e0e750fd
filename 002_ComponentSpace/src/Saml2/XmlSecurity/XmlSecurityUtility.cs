using System;
using System.Xml;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.XmlSecurity
{
  /// <summary>
  /// Provides XML digital signature utility methods.
  /// </summary>
  public static class XmlSecurityUtility
  {
    // XPaths.
    private const string signatureXPath = "*[local-name(.) = 'Signature' and namespace-uri(.) = 'http://www.w3.org/2000/09/xmldsig#']";
    private const string x509CertificateXPath = ".//*[local-name(.) = 'X509Certificate' and namespace-uri(.) = 'http://www.w3.org/2000/09/xmldsig#']";
    private const string digestMethodXPath = ".//*[local-name(.) = 'DigestMethod' and namespace-uri(.) = 'http://www.w3.org/2000/09/xmldsig#']";
    private const string signatureMethodXPath = ".//*[local-name(.) = 'SignatureMethod' and namespace-uri(.) = 'http://www.w3.org/2000/09/xmldsig#']";

    /// <summary>
    /// Checks if an element is signed.
    /// </summary>
    /// <param name="xmlElement">The XML element to check.</param>
    /// <returns>True or false.</returns>
    public static bool IsSigned(this XmlElement xmlElement)
    {
      return GetSignatureElement(xmlElement) != null;
    }

    /// <summary>
    /// Gets the signature element of a signed element.
    /// </summary>
    /// <param name="xmlElement">The signed element.</param>
    /// <returns>The signature element.</returns>
    public static XmlElement GetSignatureElement(XmlElement xmlElement)
    {
      return (XmlElement)xmlElement.SelectSingleNode(signatureXPath);
    }

    /// <summary>
    /// Gets the signature algorithm of a signed element.
    /// </summary>
    /// <param name="xmlElement">The signed element.</param>
    /// <returns>The signature algorithm.</returns>
    public static string GetSignatureAlgorithm(XmlElement xmlElement)
    {
      XmlElement signatureMethodElement = GetSignatureMethodElement(xmlElement);
      if (signatureMethodElement == null)
      {
        return null;
      }

      return signatureMethodElement.GetStringAttribute("Algorithm");
    }

    /// <summary>
    /// Gets the digest algorithm of a signed element.
    /// </summary>
    /// <param name="xmlElement">The signed element.</param>
    /// <returns>The digest algorithm.</returns>
    public static string GetDigestAlgorithm(XmlElement xmlElement)
    {
      XmlElement digestMethodElement = GetDigestMethodElement(xmlElement);
      if (digestMethodElement == null)
      {
        return null;
      }

      return digestMethodElement.GetStringAttribute("Algorithm");
    }

    /// <summary>
    /// Gets the X509 certificate of a signed element.
    /// </summary>
    /// <param name="xmlElement">The signed element.</param>
    /// <returns>The X509 certificate.</returns>
    public static byte[] GetCertificate(XmlElement xmlElement)
    {
      XmlElement certificateElement = GetCertificateElement(xmlElement);
      if (certificateElement == null)
      {
        return null;
      }

      string base64EncodedString = certificateElement.GetValue().Trim();
      if (string.IsNullOrEmpty(base64EncodedString))
      {
        return null;
      }

      return Convert.FromBase64String(base64EncodedString);
    }

    private static XmlElement GetSignatureMethodElement(XmlElement xmlElement)
    {
      XmlElement signatureElement = GetSignatureElement(xmlElement);
      if (signatureElement == null)
      {
        return null;
      }

      return (XmlElement)signatureElement.SelectSingleNode(signatureMethodXPath);
    }

    private static XmlElement GetDigestMethodElement(XmlElement xmlElement)
    {
      XmlElement signatureElement = GetSignatureElement(xmlElement);
      if (signatureElement == null)
      {
        return null;
      }

      return (XmlElement)signatureElement.SelectSingleNode(digestMethodXPath);
    }

    private static XmlElement GetCertificateElement(XmlElement xmlElement)
    {
      XmlElement signatureElement = GetSignatureElement(xmlElement);
      if (signatureElement == null)
      {
        return null;
      }

      return (XmlElement)signatureElement.SelectSingleNode(x509CertificateXPath);
    }
  }
}
