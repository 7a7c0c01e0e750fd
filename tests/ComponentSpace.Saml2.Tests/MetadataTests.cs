/*
 * Tests SAML metadata handling in several ways: loading, importing and exporting through services
 * built by JoinedServices; the identity and service provider metadata importers working on
 * hand-built descriptor XML; saving certificates to files and loading them back; and exporting
 * descriptors and comparing them. The string helpers IdpSsoDescriptor, KeyDescriptor and Service
 * compose metadata fragments, Element parses a fragment into an XmlElement, and
 * WriteEntityDescriptor writes a whole entity descriptor to a file. One shared self-signed
 * certificate serves as the signing key in generated metadata, the local certificate in
 * configuration, and the certificate under test in import and comparison.
 */
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentSpace.Saml2.Certificates;
using ComponentSpace.Saml2.Configuration;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Metadata;
using ComponentSpace.Saml2.Metadata.Compare;
using ComponentSpace.Saml2.Metadata.Export;
using ComponentSpace.Saml2.Metadata.Import;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

public class MetadataTests
{
	/// <summary>
	/// Created once for the class and shared by every test, so tests must not dispose it; the
	/// per-test certificates are separate.
	/// </summary>
	private static readonly X509Certificate2 certificate = SelfSignedCertificates.Create("CN=idp.example.com");

	/// <summary>
	/// The namespace declarations sit on the descriptor element itself, so a fragment parses on its
	/// own, and WantAuthnRequestsSigned is always true.
	/// </summary>
	private static string IdpSsoDescriptor(string keyDescriptors, string services) =>
		"<md:IDPSSODescriptor xmlns:md=\"urn:oasis:names:tc:SAML:2.0:metadata\" xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" " +
		"protocolSupportEnumeration=\"urn:oasis:names:tc:SAML:2.0:protocol\" WantAuthnRequestsSigned=\"true\">" + keyDescriptors + services + "</md:IDPSSODescriptor>";

	/// <summary>
	/// A null use leaves the use attribute out, which in SAML metadata makes the key serve both
	/// signing and encryption.
	/// </summary>
	private static string KeyDescriptor(X509Certificate2 x509Certificate, string? use) =>
		"<md:KeyDescriptor" + (use == null ? "" : " use=\"" + use + "\"") + "><ds:KeyInfo><ds:X509Data><ds:X509Certificate>" +
		SelfSignedCertificates.Base64(x509Certificate) + "</ds:X509Certificate></ds:X509Data></ds:KeyInfo></md:KeyDescriptor>";

	/// <summary>
	/// The name may carry extra attributes. For example, "ArtifactResolutionService index=\"0\""
	/// with "SOAP" gives &lt;md:ArtifactResolutionService index="0" Binding="...:SOAP"
	/// Location="..."/&gt;.
	/// </summary>
	private static string Service(string name, string binding, string location) =>
		"<md:" + name + " Binding=\"urn:oasis:names:tc:SAML:2.0:bindings:" + binding + "\" Location=\"" + location + "\"/>";

	private static XmlElement Element(string xml)
	{
		var xmlDocument = new XmlDocument { PreserveWhitespace = true };

		xmlDocument.LoadXml(xml);

		// DocumentElement is non-null here because LoadXml either parsed a root element or threw.
		return xmlDocument.DocumentElement!;
	}

	private static string WriteEntityDescriptor(string directory)
	{
		var fileName = Path.Combine(directory, "idp-metadata.xml");

		File.WriteAllText(fileName,
			"<md:EntityDescriptor xmlns:md=\"urn:oasis:names:tc:SAML:2.0:metadata\" entityID=\"https://idp.example.com\">" +
			IdpSsoDescriptor(KeyDescriptor(certificate, "signing"), Service("SingleSignOnService", "HTTP-Redirect", "https://idp.example.com/sso")) +
			"</md:EntityDescriptor>");

		return fileName;
	}

	// Loading, importing and exporting metadata run up to the licence check of the entity descriptor.
	[Fact]
	public async Task MetadataLoadImportAndExportEndAtTheLicenceCheck()
	{
		var directory = SelfSignedCertificates.NewDirectory();
		var metadataFileName = WriteEntityDescriptor(directory);
		// The PFX password must match the Password given in the local certificate configuration
		// below.
		var certificateFileName = SelfSignedCertificates.WritePfx(certificate, directory, "password");

		using var serviceProvider = JoinedServices.Build(samlConfigurations => samlConfigurations.Configurations =
		[
			new SamlConfiguration
			{
				LocalIdentityProviderConfiguration = new LocalIdentityProviderConfiguration
				{
					Name = "https://idp.example.com",
					SingleSignOnServiceUrl = "https://idp.example.com/sso",
					LocalCertificates = [new Certificate { FileName = certificateFileName, Password = "password" }]
				}
			}
		]);

		// Each failure arrives as a SamlException that wraps the licence exception as its inner
		// exception, rather than as the licence exception itself.
		var loadException = Assert.Throws<SamlException>(() => serviceProvider.GetRequiredService<IMetadataLoader>().LoadFile(metadataFileName));
		var importException = await Assert.ThrowsAsync<SamlException>(() => serviceProvider.GetRequiredService<IMetadataToConfiguration>().ImportFileAsync(metadataFileName));
		var exportException = await Assert.ThrowsAsync<SamlException>(() => serviceProvider.GetRequiredService<IConfigurationToMetadata>().ExportAsync());

		Assert.IsType<SamlLicenseException>(loadException.InnerException);
		Assert.IsType<SamlLicenseException>(importException.InnerException);
		Assert.IsType<SamlLicenseException>(exportException.InnerException);
	}

	[Fact]
	public async Task MissingFilesAndCertificatesFailBeforeTheLicenceCheck()
	{
		var directory = SelfSignedCertificates.NewDirectory();

		using var serviceProvider = JoinedServices.Build(samlConfigurations => samlConfigurations.Configurations =
		[
			new SamlConfiguration
			{
				// The certificate points at a file that is never written, so export fails while
				// loading it.
				LocalServiceProviderConfiguration = new LocalServiceProviderConfiguration
				{
					Name = "https://sp.example.com",
					LocalCertificates = [new Certificate { FileName = Path.Combine(directory, "missing.pfx") }]
				}
			}
		]);

		var loadException = Assert.Throws<SamlException>(() => serviceProvider.GetRequiredService<IMetadataLoader>().LoadFile(Path.Combine(directory, "missing.xml")));
		var importException = await Assert.ThrowsAsync<SamlException>(() => serviceProvider.GetRequiredService<IMetadataToConfiguration>().ImportAsync(Path.Combine(directory, "missing.xml")));
		var exportException = await Assert.ThrowsAsync<SamlException>(() => serviceProvider.GetRequiredService<IConfigurationToMetadata>().ExportAsync());

		// A missing metadata file is reported with a "doesn't exist" message inside the wrapping
		// SamlException.
		Assert.Contains("doesn't exist", loadException.InnerException!.Message);
		Assert.Contains("doesn't exist", importException.InnerException!.Message);
		// Export fails on the missing local certificate, reported as a SamlCertificateException.
		Assert.IsType<SamlCertificateException>(exportException.InnerException);
	}

	[Fact]
	public async Task MetadataUrlsAreFetchedFromThePartnerBeforeTheLicenceCheck()
	{
		var directory = SelfSignedCertificates.NewDirectory();
		var metadata = File.ReadAllText(WriteEntityDescriptor(directory));
		// Captured by the request handler closure and incremented on each request the loopback
		// partner serves.
		var requests = 0;

		await using var partner = await LoopbackPartner.StartAsync(context =>
		{
			requests++;
			context.Response.ContentType = "application/samlmetadata+xml";

			return context.Response.WriteAsync(metadata);
		});

		using var serviceProvider = JoinedServices.Build();
		// The partner listens on a loopback address; the first URL it reports is the base for the
		// metadata URL.
		var url = partner.Urls.First() + "/metadata";

		var loadException = await Assert.ThrowsAsync<SamlException>(() => serviceProvider.GetRequiredService<IMetadataLoader>().LoadUrlAsync(url));
		var importException = await Assert.ThrowsAsync<SamlException>(() => serviceProvider.GetRequiredService<IMetadataToConfiguration>().ImportAsync(url));

		// Two requests show that loading and importing each fetched the URL, with no shared
		// download between them.
		Assert.Equal(2, requests);
		Assert.IsType<SamlLicenseException>(loadException.InnerException);
		Assert.IsType<SamlLicenseException>(importException.InnerException);
	}

	[Fact]
	public void ImporterPrefersRedirectThenPostAndSortsCertificatesByUse()
	{
		using var encryption = SelfSignedCertificates.Create("CN=encryption");
		using var both = SelfSignedCertificates.Create("CN=both");

		// Three key descriptors, one per use, plus single sign-on services listed as Artifact,
		// POST and then Redirect, so the order in the XML cannot decide the result.
		var idpSsoDescriptor = new IdpSsoDescriptor(Element(IdpSsoDescriptor(
			KeyDescriptor(certificate, "signing") + KeyDescriptor(encryption, "encryption") + KeyDescriptor(both, null),
			Service("ArtifactResolutionService index=\"0\"", "SOAP", "https://idp.example.com/artifact") +
			Service("SingleLogoutService", "HTTP-POST", "https://idp.example.com/slo-post") +
			Service("SingleSignOnService", "HTTP-Artifact", "https://idp.example.com/sso-artifact") +
			Service("SingleSignOnService", "HTTP-POST", "https://idp.example.com/sso-post") +
			Service("SingleSignOnService", "HTTP-Redirect", "https://idp.example.com/sso-redirect"))));

		var importer = new IdentityProviderMetadataImporter();
		importer.Import(idpSsoDescriptor);

		// Redirect is chosen even though it is listed last, and the HTTP-Artifact single sign-on
		// service is not picked.
		Assert.Equal("https://idp.example.com/sso-redirect", importer.SingleSignOnServiceUrl);
		Assert.Equal("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect", importer.SingleSignOnServiceBinding);
		// Only an HTTP-POST single logout service exists, so its URL is taken.
		Assert.Equal("https://idp.example.com/slo-post", importer.SingleLogoutServiceUrl);
		Assert.Equal("https://idp.example.com/artifact", importer.ArtifactResolutionServiceUrl);
		Assert.True(importer.WantAuthnRequestsSigned);
		Assert.Equal(certificate.Thumbprint, Assert.Single(importer.SignatureCertificates).Thumbprint);
		Assert.Equal(encryption.Thumbprint, Assert.Single(importer.EncryptionCertificates).Thumbprint);
		// Each certificate lands in exactly one list by its use; the key descriptor without a use
		// goes to DualPurposeCertificates.
		Assert.Equal(both.Thumbprint, Assert.Single(importer.DualPurposeCertificates).Thumbprint);

		// The endpoint with index 1 is marked isDefault and uses HTTP-Artifact, while index 0 uses
		// HTTP-POST.
		var spSsoDescriptor = new SpSsoDescriptor(Element(
			"<md:SPSSODescriptor xmlns:md=\"urn:oasis:names:tc:SAML:2.0:metadata\" protocolSupportEnumeration=\"urn:oasis:names:tc:SAML:2.0:protocol\" WantAssertionsSigned=\"true\">" +
			"<md:AssertionConsumerService index=\"0\" Binding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST\" Location=\"https://sp.example.com/acs-post\"/>" +
			"<md:AssertionConsumerService index=\"1\" isDefault=\"true\" Binding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact\" Location=\"https://sp.example.com/acs-artifact\"/>" +
			"</md:SPSSODescriptor>"));

		var serviceProviderImporter = new ServiceProviderMetadataImporter();
		serviceProviderImporter.Import(spSsoDescriptor);

		// The default endpoint wins over the binding order.
		Assert.Equal("https://sp.example.com/acs-artifact", serviceProviderImporter.AssertionConsumerServiceUrl);
		Assert.True(serviceProviderImporter.WantAssertionsSigned);
	}

	[Fact]
	public async Task ImportedCertificatesAreSavedToFilesTheCertificateLoaderReads()
	{
		var directory = SelfSignedCertificates.NewDirectory();

		// Points the file importer at a fresh directory, so the file name below can be checked
		// against it.
		using var serviceProvider = JoinedServices.Build(configureServices: services => services.Configure<CertificateFileImporterOptions>(options => options.DirectoryName = directory));

		var importedCertificate = serviceProvider.GetRequiredService<ICertificateImporter>().Import(certificate);

		// The file name begins with the thumbprint and the subject's CN. Separators are normalized
		// because the importer may write '/' where the platform uses another character.
		Assert.StartsWith(Path.Combine(directory, certificate.Thumbprint + "-idp.example.com"), importedCertificate.FileName.Replace('/', Path.DirectorySeparatorChar));

		var loadedCertificate = await serviceProvider.GetRequiredService<ICertificateLoader>().LoadCertificateFromFileAsync(importedCertificate.FileName);

		Assert.Equal(certificate.Thumbprint, loadedCertificate!.Thumbprint);
		// Only the public certificate was saved, so the loaded copy has no private key.
		Assert.False(loadedCertificate.HasPrivateKey);
	}

	[Fact]
	public void ExportedDescriptorsReadBackAndCompare()
	{
		using var otherCertificate = SelfSignedCertificates.Create("CN=other");

		// The shared certificate appears among both the signature and the encryption certificates,
		// while the first signature certificate varies per call.
		IdpSsoDescriptor Export(X509Certificate2 signatureCertificate, string singleSignOnServiceUrl)
		{
			var exporter = new IdentityProviderMetadataExporter
			{
				SignatureCertificates = [signatureCertificate, certificate],
				EncryptionCertificates = [certificate],
				SingleSignOnServiceUrl = singleSignOnServiceUrl,
				SingleLogoutServiceUrl = "https://idp.example.com/slo",
				WantAuthnRequestsSigned = true
			};

			// Exports to XML and parses it back into a descriptor, so the checks work on what a
			// partner would read.
			return new IdpSsoDescriptor(exporter.Export().ToXml());
		}

		var exported = Export(otherCertificate, "https://idp.example.com/sso");

		// A certificate used for both signing and encryption gets one key descriptor without a use.
		Assert.Equal([null, "signing"], exported.KeyDescriptors.Select(k => k.Use));
		// One single sign-on URL is exported under two bindings, Redirect first and then POST.
		Assert.Equal(["urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect", "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST"], exported.SingleSignOnServices.Select(s => s.Binding));

		using var serviceProvider = JoinedServices.Build();
		var comparer = serviceProvider.GetRequiredService<IMetadataComparer>();

		// Two exports with the same inputs compare as having no changes.
		Assert.Empty(comparer.CompareMetadata(exported, Export(otherCertificate, "https://idp.example.com/sso")));

		// Swaps the signing certificate and the single sign-on URL. The one new certificate yields
		// one CertificateChanged, and the URL shared by the Redirect and POST endpoints yields two
		// EndpointLocationChanged.
		var changes = comparer.CompareMetadata(exported, Export(SelfSignedCertificates.Create("CN=renewed"), "https://idp.example.com/sso2"));

		// The change types are sorted, so the comparer's output order does not matter.
		Assert.Equal([MetadataChangeType.CertificateChanged, MetadataChangeType.EndpointLocationChanged, MetadataChangeType.EndpointLocationChanged], changes.Select(c => c.ChangeType).OrderBy(t => t));
		Assert.Contains(changes, c => c.OldMetadata == "https://idp.example.com/sso" && c.NewMetadata == "https://idp.example.com/sso2");
	}
}
