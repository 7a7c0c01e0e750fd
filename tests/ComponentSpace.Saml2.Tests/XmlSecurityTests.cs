/*
 * Tests the XML security helpers. Resolving IXmlSignature and IXmlEncryption fails at the licence
 * check. The IsSigned extension and the XmlSecurityUtility readers are tested on elements signed
 * directly with SignedXml and a self-signed certificate. The second test signs only an assertion
 * inside a Response to show that the readers look at the element's own signature and not at one
 * nested below it.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.XmlSecurity;
using ComponentSpace.Saml2.XmlSecurity.Encryption;
using ComponentSpace.Saml2.XmlSecurity.Signature;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

public class XmlSecurityTests
{
	/// <summary>
	/// Created once when the class is first used and shared by all its tests. It supplies both the
	/// signing key and the certificate embedded in KeyInfo.
	/// </summary>
	private static readonly X509Certificate2 certificate = SelfSignedCertificates.Create("CN=encryption");

	/// <summary>
	/// Internal so SchemaValidationTests can embed it. Its ID _a1 is the target of the signature
	/// reference.
	/// </summary>
	internal const string Assertion =
		"<saml:Assertion xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_a1\" Version=\"2.0\" IssueInstant=\"2026-01-01T00:00:00Z\">" +
		"<saml:Issuer>https://idp.example.com</saml:Issuer>" +
		"<saml:Subject><saml:NameID>alice</saml:NameID></saml:Subject>" +
		"</saml:Assertion>";

	private static XmlElement Element(string xml)
	{
		var xmlDocument = new XmlDocument { PreserveWhitespace = true };

		xmlDocument.LoadXml(xml);

		return xmlDocument.DocumentElement!;
	}

	// Signing and encryption go through the licence check when their services are first built.
	[Fact]
	public void XmlSignatureAndEncryptionEndAtTheLicenceCheck()
	{
		using var serviceProvider = JoinedServices.Build();
		var unsignedElement = Element(Assertion);

		Assert.False(unsignedElement.IsSigned());

		// The licence exception surfaces wrapped in a TypeInitializationException, so the inner
		// exception is what identifies it.
		var exception = Assert.Throws<TypeInitializationException>(() => serviceProvider.GetRequiredService<IXmlSignature>());
		Assert.IsType<SamlLicenseException>(exception.InnerException);

		exception = Assert.Throws<TypeInitializationException>(() => serviceProvider.GetRequiredService<IXmlEncryption>());
		Assert.IsType<SamlLicenseException>(exception.InnerException);
	}

	[Fact]
	public void SignatureDetailsAreReadFromTheElementsOwnSignatureOnly()
	{
		var response = Element(
			"<samlp:Response xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" ID=\"_r1\" Version=\"2.0\" IssueInstant=\"2026-01-01T00:00:00Z\">" +
			Assertion + "</samlp:Response>");
		// FirstChild is the assertion because the Response string has no whitespace between its
		// elements.
		var assertion = (XmlElement)response.FirstChild!;

		// Sign the assertion only.
		var signedXml = new SignedXml(assertion) { SigningKey = certificate.GetRSAPrivateKey() };
		// The reference targets the assertion by its ID. The enveloped transform then excludes the
		// signature itself from the digest.
		var reference = new Reference("#_a1") { DigestMethod = SignedXml.XmlDsigSHA256Url };
		reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
		reference.AddTransform(new XmlDsigExcC14NTransform());
		signedXml.AddReference(reference);
		signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
		// Setting RSA-SHA256 explicitly gives a known value to compare with what
		// GetSignatureAlgorithm reads back.
		signedXml.SignedInfo!.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
		signedXml.ComputeSignature();
		// GetXml builds the Signature in its own document, so it is imported before being appended
		// as the assertion's last child.
		assertion.AppendChild(response.OwnerDocument.ImportNode(signedXml.GetXml(), true));

		Assert.True(assertion.IsSigned());
		Assert.Equal(SignedXml.XmlDsigRSASHA256Url, XmlSecurityUtility.GetSignatureAlgorithm(assertion));
		Assert.Equal(SignedXml.XmlDsigSHA256Url, XmlSecurityUtility.GetDigestAlgorithm(assertion));
		Assert.Equal(certificate.RawData, XmlSecurityUtility.GetCertificate(assertion));

		// The signature sits one level down inside the assertion, so the Response reads as
		// unsigned and its readers return null.
		Assert.False(response.IsSigned());
		Assert.Null(XmlSecurityUtility.GetSignatureAlgorithm(response));
		Assert.Null(XmlSecurityUtility.GetCertificate(response));
	}
}
