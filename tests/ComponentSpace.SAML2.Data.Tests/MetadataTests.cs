/*
 * Checks the metadata classes directly. An identity provider descriptor is parsed from the shared
 * test metadata, written back and reparsed. A service provider descriptor is built from a template
 * whose index attribute is filled in per case. The tests also cover where EntitiesDescriptor and
 * export stop, and show that a certificate saved by the importer loads back as a public
 * certificate.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using ComponentSpace.SAML2.Certificates;
using ComponentSpace.SAML2.Configuration;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Metadata;
using Xunit;

namespace ComponentSpace.SAML2.Data.Tests
{
	/// <summary>
	/// The rules of metadata: role descriptors parsed and written, the export's checks before the licence check,
	/// certificate files written by the import.
	/// </summary>
	public class MetadataTests
	{
		private static XmlElement IdentityProviderDescriptor()
		{
			// The role descriptor is taken as the first child of the test entity descriptor, so
			// the identity provider descriptor must come first there.
			return (XmlElement)TestData.ToElement(TestData.IdentityProviderMetadata()).FirstChild;
		}

		[Fact]
		public void EntitiesDescriptorStopsAtTheLicenceCheck()
		{
			// The inner entity's own namespace declaration is cut, so it takes the md prefix from
			// the wrapping EntitiesDescriptor.
			XmlElement metadata = TestData.ToElement("<md:EntitiesDescriptor xmlns:md=\"urn:oasis:names:tc:SAML:2.0:metadata\">" + TestData.IdentityProviderMetadata().Replace(" xmlns:md=\"urn:oasis:names:tc:SAML:2.0:metadata\"", "") + "</md:EntitiesDescriptor>");

			Assert.Throws<SAMLLicenseException>(() => new EntitiesDescriptor(metadata));
			// Even the empty constructor stops at the licence check, so no XML is needed to reach
			// it.
			Assert.Throws<SAMLLicenseException>(() => new EntitiesDescriptor());
		}

		[Fact]
		public void IdentityProviderDescriptorIsParsedAndWrittenBack()
		{
			IDPSSODescriptor idpSSODescriptor = new IDPSSODescriptor(IdentityProviderDescriptor());

			Assert.True(idpSSODescriptor.WantAuthnRequestsSigned);
			Assert.Equal("urn:oasis:names:tc:SAML:2.0:protocol", idpSSODescriptor.ProtocolSupportEnumeration);
			Assert.Equal(new[] { "https://idp.test/sso-post", "https://idp.test/sso" }, idpSSODescriptor.SingleSignOnServices.Select(e => e.Location));
			Assert.Equal("https://idp.test/slo-response", idpSSODescriptor.SingleLogoutServices[1].ResponseLocation);
			Assert.Equal("urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress", Assert.Single(idpSSODescriptor.NameIDFormats));
			Assert.Equal("signing", Assert.Single(idpSSODescriptor.KeyDescriptors).Use);

			XmlElement written = idpSSODescriptor.ToXml();
			// Writing puts the children in a fixed order by element type rather than the order
			// they were read in.
			Assert.Equal(new[] { "KeyDescriptor", "SingleLogoutService", "SingleLogoutService", "NameIDFormat", "SingleSignOnService", "SingleSignOnService" }, written.ChildNodes.Cast<XmlElement>().Select(e => e.LocalName));

			IDPSSODescriptor reread = new IDPSSODescriptor(written);
			Assert.True(reread.WantAuthnRequestsSigned);
			// Binding and location of each sign-on service survive the round trip, in the same
			// order.
			Assert.Equal(idpSSODescriptor.SingleSignOnServices.Select(e => e.Binding + " " + e.Location), reread.SingleSignOnServices.Select(e => e.Binding + " " + e.Location));
			// The written key info holds the certificate as the same Base64 text as the .cer file.
			Assert.Equal(TestData.CertificateBase64("idp.cer"), reread.KeyDescriptors[0].KeyInfo.InnerText);
		}

		[Fact]
		public void ServiceProviderDescriptorKeepsItsIndexedEndpointsAndRefusesABadIndex()
		{
			string metadata =
				"<md:SPSSODescriptor xmlns:md=\"urn:oasis:names:tc:SAML:2.0:metadata\" AuthnRequestsSigned=\"true\" protocolSupportEnumeration=\"urn:oasis:names:tc:SAML:2.0:protocol\">" +
				"<md:AssertionConsumerService Binding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST\" Location=\"https://sp.test/acs\" index=\"{0}\" isDefault=\"true\"/>" +
				"</md:SPSSODescriptor>";

			// The placeholder sets the index: 3 parses to the integer 3, while first, below,
			// cannot be parsed and is a serialization error.
			SPSSODescriptor spSSODescriptor = new SPSSODescriptor(TestData.ToElement(string.Format(metadata, "3")));
			Assert.True(spSSODescriptor.AuthnRequestsSigned);
			Assert.False(spSSODescriptor.WantAssertionsSigned);
			IndexedEndpointType assertionConsumerService = Assert.Single(spSSODescriptor.AssertionConsumerServices);
			Assert.Equal(3, assertionConsumerService.Index);
			Assert.True(assertionConsumerService.IsDefault);

			XmlElement written = (XmlElement)spSSODescriptor.ToXml().SelectSingleNode("*[local-name()='AssertionConsumerService']");
			Assert.Equal("3", written.GetAttribute("index"));
			Assert.Equal("true", written.GetAttribute("isDefault"));
			// WantAssertionsSigned is false here and is left out of the written XML rather than
			// written as false.
			Assert.False(spSSODescriptor.ToXml().HasAttribute("WantAssertionsSigned"));

			Assert.Throws<SAMLSerializationException>(() => new SPSSODescriptor(TestData.ToElement(string.Format(metadata, "first"))));
			// An identity provider descriptor is refused by the service provider parser.
			Assert.Throws<SAMLSerializationException>(() => new SPSSODescriptor(IdentityProviderDescriptor()));
		}

		[Fact]
		public void ExportWithoutALocalProviderIsAConfigurationError()
		{
			SAMLConfiguration samlConfiguration = new SAMLConfiguration();

			// With no local provider configured, the service provider form and the identity
			// provider form of export both fail as configuration errors.
			Assert.Throws<SAMLConfigurationException>(() => MetadataExporter.Export(samlConfiguration, TestData.LoadCertificate("sp.cer"), null, "https://sp.test/acs", null, null));
			Assert.Throws<SAMLConfigurationException>(() => MetadataExporter.Export(samlConfiguration, TestData.LoadCertificate("idp.cer"), "https://idp.test/sso", null, null));
		}

		[Fact]
		public void ImportedCertificateFileLoadsBack()
		{
			string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cer");

			try
			{
				// The certificate comes from the .pfx with its key, but the file written is PEM
				// text, so it loads back with the same thumbprint and no private key.
				MetadataImporter.SaveCertificate(TestData.LoadCertificate("idp.pfx"), fileName);

				Assert.StartsWith("-----BEGIN CERTIFICATE-----", File.ReadAllText(fileName));
				Assert.Equal(TestData.LoadCertificate("idp.cer").Thumbprint, new CertificateLoader().LoadCertificateFromFile(fileName, null).Thumbprint);
				Assert.False(new CertificateLoader().LoadCertificateFromFile(fileName, null).HasPrivateKey);
			}
			finally
			{
				File.Delete(fileName);
			}
		}
	}
}
