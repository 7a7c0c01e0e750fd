/*
 * Exercises ISamlSchemaValidator, resolved from JoinedServices.Build, against SAML protocol
 * messages, assertions, metadata and encrypted content parsed from inline strings. Each test calls
 * Validate and checks its boolean result, and some also inspect the Errors list it leaves behind.
 * Broken inputs are made by editing the valid strings with Replace. The AuthnRequest constant is
 * internal, so it is visible to the other test classes in the assembly.
 */
using System.Xml;
using ComponentSpace.Saml2.Utility;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

public class SchemaValidationTests
{
	/// <summary>
	/// A minimal AuthnRequest with an issuer and a NameIDPolicy. The broken case is made by
	/// removing its ID attribute from this string.
	/// </summary>
	internal const string AuthnRequest =
		"<samlp:AuthnRequest xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" " +
		"ID=\"_r1\" Version=\"2.0\" IssueInstant=\"2026-01-01T00:00:00Z\" Destination=\"https://idp.example.com/sso\" " +
		"ProtocolBinding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST\" AssertionConsumerServiceURL=\"https://sp.example.com/acs\">" +
		"<saml:Issuer>https://sp.example.com</saml:Issuer>" +
		"<samlp:NameIDPolicy Format=\"urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified\" AllowCreate=\"true\" />" +
		"</samlp:AuthnRequest>";

	/// <summary>
	/// Whitespace is preserved so the parsed element keeps the text nodes of the source string
	/// exactly as written.
	/// </summary>
	private static XmlElement Element(string xml)
	{
		var xmlDocument = new XmlDocument { PreserveWhitespace = true };

		xmlDocument.LoadXml(xml);

		return xmlDocument.DocumentElement!;
	}

	// The schema validator accepts a valid SAML message and refuses a broken one.
	[Fact]
	public void SchemaValidatorAcceptsAValidMessageAndRefusesABrokenOne()
	{
		using var serviceProvider = JoinedServices.Build();
		var schemaValidator = serviceProvider.GetRequiredService<ISamlSchemaValidator>();

		// The joined error list is the assertion message, so a failing run shows why the schema
		// refused the request.
		Assert.True(schemaValidator.Validate(Element(AuthnRequest)), string.Join(Environment.NewLine, schemaValidator.Errors));
		Assert.Empty(schemaValidator.Errors);

		// Removing the ID attribute, which the protocol schema requires, must make Validate return
		// false and report an error that names ID.
		var broken = Element(AuthnRequest.Replace(" ID=\"_r1\"", ""));

		Assert.False(schemaValidator.Validate(broken));
		Assert.Contains(schemaValidator.Errors, e => e.Contains("ID"));
	}

	[Fact]
	public void AssertionsMetadataAndEncryptedContentAreCheckedAgainstTheirSchemas()
	{
		using var serviceProvider = JoinedServices.Build();
		var schemaValidator = serviceProvider.GetRequiredService<ISamlSchemaValidator>();

		var response = Element(
			"<samlp:Response xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_p1\" Version=\"2.0\" IssueInstant=\"2026-01-01T00:00:00Z\">" +
			"<samlp:Status><samlp:StatusCode Value=\"urn:oasis:names:tc:SAML:2.0:status:Success\"/></samlp:Status>" +
			XmlSecurityTests.Assertion.Replace(" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\"", "") +
			"<saml:EncryptedAssertion><xenc:EncryptedData xmlns:xenc=\"http://www.w3.org/2001/04/xmlenc#\"><xenc:CipherData><xenc:CipherValue>AAAA</xenc:CipherValue></xenc:CipherData></xenc:EncryptedData></saml:EncryptedAssertion>" +
			"</samlp:Response>");

		// The Response combines a plain assertion with an EncryptedAssertion holding EncryptedData
		// in the xenc namespace, so one call covers both kinds of content.
		Assert.True(schemaValidator.Validate(response), string.Join(Environment.NewLine, schemaValidator.Errors));

		var metadata = Element(
			"<md:EntityDescriptor xmlns:md=\"urn:oasis:names:tc:SAML:2.0:metadata\" xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" entityID=\"https://idp.example.com\">" +
			"<md:IDPSSODescriptor protocolSupportEnumeration=\"urn:oasis:names:tc:SAML:2.0:protocol\">" +
			"<md:KeyDescriptor use=\"signing\"><ds:KeyInfo><ds:X509Data><ds:X509Certificate>AAAA</ds:X509Certificate></ds:X509Data></ds:KeyInfo></md:KeyDescriptor>" +
			"<md:SingleSignOnService Binding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect\" Location=\"https://idp.example.com/sso\"/>" +
			"</md:IDPSSODescriptor></md:EntityDescriptor>");

		Assert.True(schemaValidator.Validate(metadata), string.Join(Environment.NewLine, schemaValidator.Errors));

		// An assertion without its issuer, and a status code outside its type, are refused.
		Assert.False(schemaValidator.Validate(Element(XmlSecurityTests.Assertion.Replace("<saml:Issuer>https://idp.example.com</saml:Issuer>", ""))));
		// Adding an attribute that the StatusCode type does not define must make the whole
		// Response invalid.
		Assert.False(schemaValidator.Validate(Element(response.OuterXml.Replace("<samlp:StatusCode ", "<samlp:StatusCode Value2=\"x\" "))));
	}

	[Fact]
	public void ElementsOutsideTheSamlNamespacesAreRefusedAndTheOriginalIsLeftAsItIs()
	{
		using var serviceProvider = JoinedServices.Build();
		var schemaValidator = serviceProvider.GetRequiredService<ISamlSchemaValidator>();

		// An XHTML root is refused with exactly one error rather than a list of per-element
		// faults.
		Assert.False(schemaValidator.Validate(Element("<html xmlns=\"http://www.w3.org/1999/xhtml\"/>")));
		Assert.Single(schemaValidator.Errors);

		var authnRequest = Element(AuthnRequest);

		// The result is ignored here. The assertions below check only that the parsed document
		// gained no schemas and its element gained no schema info.
		schemaValidator.Validate(authnRequest);

		Assert.Equal(0, authnRequest.OwnerDocument.Schemas.Count);
		Assert.Null(authnRequest.SchemaInfo.SchemaElement);
	}
}
