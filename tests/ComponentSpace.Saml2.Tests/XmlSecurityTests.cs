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
	private static readonly X509Certificate2 certificate = SelfSignedCertificates.Create("CN=encryption");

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

	// C10: signing goes through the licence check when the XML signature service is first built.
	[Fact]
	public void XmlSignatureEndsAtTheLicenceCheck()
	{
		using var serviceProvider = JoinedServices.Build();
		var unsignedElement = Element(Assertion);

		Assert.False(unsignedElement.IsSigned());

		var exception = Assert.Throws<TypeInitializationException>(() => serviceProvider.GetRequiredService<IXmlSignature>());

		Assert.IsType<SamlLicenseException>(exception.InnerException);
	}

	// C10: encryption and decryption through the registered key and data encryption extensions.
	[Fact]
	public void XmlEncryptionEncryptsForTheCertificateAndDecryptsWithItsPrivateKey()
	{
		using var serviceProvider = JoinedServices.Build();
		var xmlEncryption = serviceProvider.GetRequiredService<IXmlEncryption>();

		var encryptedElement = xmlEncryption.Encrypt(Element(Assertion), certificate.GetRSAPublicKey()!, EncryptedXml.XmlEncRSAOAEPUrl, EncryptedXml.XmlEncAES256Url, certificate);

		Assert.Equal("EncryptedData", encryptedElement.LocalName);
		Assert.DoesNotContain("alice", encryptedElement.OuterXml);
		Assert.Contains(SelfSignedCertificates.Base64(certificate), encryptedElement.OuterXml);

		var decryptedElement = xmlEncryption.Decrypt(encryptedElement, null!, certificate.GetRSAPrivateKey()!);

		Assert.Equal(Element(Assertion).OuterXml, decryptedElement.OuterXml);
	}

	[Theory]
	[InlineData(EncryptedXml.XmlEncRSA15Url, EncryptedXml.XmlEncTripleDESUrl, null, null)]
	[InlineData(EncryptedXml.XmlEncRSAOAEPUrl, EncryptedXml.XmlEncAES128Url, null, null)]
	[InlineData("http://www.w3.org/2009/xmlenc11#rsa-oaep", "http://www.w3.org/2009/xmlenc11#aes256-gcm", EncryptedXml.XmlEncSHA256Url, "http://www.w3.org/2009/xmlenc11#mgf1sha256")]
	[InlineData("http://www.w3.org/2009/xmlenc11#rsa-oaep", "http://www.w3.org/2009/xmlenc11#aes128-gcm", null, null)]
	public void EachKeyAndDataEncryptionExtensionRoundTrips(string keyEncryptionAlgorithm, string dataEncryptionAlgorithm, string? digestMethod, string? maskGenerationFunction)
	{
		using var serviceProvider = JoinedServices.Build();
		var xmlEncryption = serviceProvider.GetRequiredService<IXmlEncryption>();

		var encryptedElement = xmlEncryption.Encrypt(Element(Assertion), certificate.GetRSAPublicKey()!, keyEncryptionAlgorithm, dataEncryptionAlgorithm, null!, digestMethod!, maskGenerationFunction!);

		// The digest and mask generation function travel in the XML, so the decryption needs no settings.
		Assert.Equal(digestMethod != null, encryptedElement.OuterXml.Contains("mgf1sha256"));

		Assert.Equal(Element(Assertion).OuterXml, xmlEncryption.Decrypt(encryptedElement, null!, certificate.GetRSAPrivateKey()!).OuterXml);
	}

	[Fact]
	public void EncryptedKeyBesideTheEncryptedDataIsFoundByReferenceOrTakenFirst()
	{
		using var serviceProvider = JoinedServices.Build();
		var xmlEncryption = serviceProvider.GetRequiredService<IXmlEncryption>();
		var encryptedElement = xmlEncryption.Encrypt(Element(Assertion), certificate.GetRSAPublicKey()!, EncryptedXml.XmlEncRSAOAEPUrl, EncryptedXml.XmlEncAES128Url);

		// Move the EncryptedKey out of the EncryptedData, as SAML's EncryptedAssertion may carry it.
		var keyInfo = (XmlElement)encryptedElement.GetElementsByTagName("KeyInfo", SignedXml.XmlDsigNamespaceUrl)[0]!;
		var encryptedKeyElement = (XmlElement)keyInfo.GetElementsByTagName("EncryptedKey", EncryptedXml.XmlEncNamespaceUrl)[0]!;
		keyInfo.RemoveChild(encryptedKeyElement);
		encryptedKeyElement.SetAttribute("Id", "_key1");

		Assert.Equal(Element(Assertion).OuterXml, xmlEncryption.Decrypt(encryptedElement, [encryptedKeyElement], certificate.GetRSAPrivateKey()!).OuterXml);

		var retrievalMethod = encryptedElement.OwnerDocument.CreateElement("ds", "RetrievalMethod", SignedXml.XmlDsigNamespaceUrl);
		retrievalMethod.SetAttribute("URI", "#_key1");
		retrievalMethod.SetAttribute("Type", "http://www.w3.org/2001/04/xmlenc#EncryptedKey");
		keyInfo.AppendChild(retrievalMethod);

		var otherKeyElement = (XmlElement)encryptedKeyElement.CloneNode(true);
		otherKeyElement.SetAttribute("Id", "_other");

		Assert.Equal(Element(Assertion).OuterXml, xmlEncryption.Decrypt(encryptedElement, [otherKeyElement, encryptedKeyElement], certificate.GetRSAPrivateKey()!).OuterXml);
		Assert.Throws<SamlEncryptionException>(() => xmlEncryption.Decrypt(encryptedElement, [otherKeyElement], certificate.GetRSAPrivateKey()!));
	}

	[Fact]
	public void UnsupportedAlgorithmsMismatchedHashesAndWrongKeysAreRefused()
	{
		using var serviceProvider = JoinedServices.Build();
		var xmlEncryption = serviceProvider.GetRequiredService<IXmlEncryption>();
		var publicKey = certificate.GetRSAPublicKey()!;

		Assert.Throws<SamlEncryptionException>(() => xmlEncryption.Encrypt(Element(Assertion), publicKey, "urn:unknown", EncryptedXml.XmlEncAES128Url));
		Assert.Throws<SamlEncryptionException>(() => xmlEncryption.Encrypt(Element(Assertion), publicKey, EncryptedXml.XmlEncRSA15Url, "urn:unknown"));
		Assert.Throws<SamlEncryptionException>(() => xmlEncryption.Encrypt(Element(Assertion), publicKey, "http://www.w3.org/2009/xmlenc11#rsa-oaep", EncryptedXml.XmlEncAES128Url, null!, EncryptedXml.XmlEncSHA256Url, null!));
		Assert.Throws<SamlEncryptionException>(() => xmlEncryption.Encrypt(Element(Assertion), ECDsa.Create(), EncryptedXml.XmlEncRSA15Url, EncryptedXml.XmlEncAES128Url));

		var encryptedElement = xmlEncryption.Encrypt(Element(Assertion), publicKey, EncryptedXml.XmlEncRSAOAEPUrl, EncryptedXml.XmlEncAES128Url);
		using var otherCertificate = SelfSignedCertificates.Create("CN=other");

		Assert.Throws<SamlEncryptionException>(() => xmlEncryption.Decrypt(encryptedElement, null!, otherCertificate.GetRSAPrivateKey()!));
	}

	[Fact]
	public void SignatureDetailsAreReadFromTheElementsOwnSignatureOnly()
	{
		var response = Element(
			"<samlp:Response xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" ID=\"_r1\" Version=\"2.0\" IssueInstant=\"2026-01-01T00:00:00Z\">" +
			Assertion + "</samlp:Response>");
		var assertion = (XmlElement)response.FirstChild!;

		// Sign the assertion only.
		var signedXml = new SignedXml(assertion) { SigningKey = certificate.GetRSAPrivateKey() };
		var reference = new Reference("#_a1") { DigestMethod = SignedXml.XmlDsigSHA256Url };
		reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
		reference.AddTransform(new XmlDsigExcC14NTransform());
		signedXml.AddReference(reference);
		signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
		signedXml.SignedInfo!.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
		signedXml.ComputeSignature();
		assertion.AppendChild(response.OwnerDocument.ImportNode(signedXml.GetXml(), true));

		Assert.True(assertion.IsSigned());
		Assert.Equal(SignedXml.XmlDsigRSASHA256Url, XmlSecurityUtility.GetSignatureAlgorithm(assertion));
		Assert.Equal(SignedXml.XmlDsigSHA256Url, XmlSecurityUtility.GetDigestAlgorithm(assertion));
		Assert.Equal(certificate.RawData, XmlSecurityUtility.GetCertificate(assertion));

		Assert.False(response.IsSigned());
		Assert.Null(XmlSecurityUtility.GetSignatureAlgorithm(response));
		Assert.Null(XmlSecurityUtility.GetCertificate(response));
	}
}
