using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using ComponentSpace.Saml2.Metadata;

namespace ComponentSpace.Saml2.Metadata.Export
{
	/// <summary>
	/// Generates SAML metadata for a local provider (service or identity).
	/// </summary>
	public abstract class ProviderMetadataExporter
	{
		/// <summary>
		/// Gets or sets the signature certificates.
		/// </summary>
		/// <value>
		/// The signature certificates.
		/// </value>
		public IList<X509Certificate2> SignatureCertificates { get; set; } = new List<X509Certificate2>();

		/// <summary>
		/// Gets or sets the encryption certificates.
		/// </summary>
		/// <value>
		/// The encryption certificates.
		/// </value>
		public IList<X509Certificate2> EncryptionCertificates { get; set; } = new List<X509Certificate2>();

		/// <summary>
		/// Gets or sets the name ID formats.
		/// </summary>
		/// <value>
		/// The name ID formats.
		/// </value>
		public IList<string> NameIdFormats { get; set; } = new List<string>();

		/// <summary>
		/// Gets or sets the single logout service URL.
		/// </summary>
		/// <value>
		/// The single logout service URL.
		/// </value>
		public string? SingleLogoutServiceUrl { get; set; }

		/// <summary>
		/// Gets or sets the artifact resolution service URL.
		/// </summary>
		/// <value>
		/// The artifact resolution service URL.
		/// </value>
		public string? ArtifactResolutionServiceUrl { get; set; }

		/// <summary>
		/// Export the SAML metadata.
		/// </summary>
		/// <param name="ssoDescriptor">The SAML descriptor.</param>
		protected void Export(SsoDescriptorType ssoDescriptor)
		{
			// Assume SAML 2.0.
			ssoDescriptor.ProtocolSupportEnumeration = "urn:oasis:names:tc:SAML:2.0:protocol";

			var (both, signing, encryption) = OrganizeCertificatesByUse();

			if (both is not null)
			{
				foreach (var certificate in both)
				{
					ssoDescriptor.KeyDescriptors.Add(CreateKeyDescriptor(certificate, null));
				}
			}

			if (signing is not null)
			{
				foreach (var certificate in signing)
				{
					ssoDescriptor.KeyDescriptors.Add(CreateKeyDescriptor(certificate, "signing"));
				}
			}

			if (encryption is not null)
			{
				foreach (var certificate in encryption)
				{
					ssoDescriptor.KeyDescriptors.Add(CreateKeyDescriptor(certificate, "encryption"));
				}
			}

			if (!string.IsNullOrEmpty(SingleLogoutServiceUrl))
			{
				ssoDescriptor.SingleLogoutServices.Add(new ()
					{
						Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect",
						Location = SingleLogoutServiceUrl
					});

				ssoDescriptor.SingleLogoutServices.Add(new ()
					{
						Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST",
						Location = SingleLogoutServiceUrl
					});

				if (!string.IsNullOrEmpty(ArtifactResolutionServiceUrl))
				{
					ssoDescriptor.SingleLogoutServices.Add(new ()
						{
							Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact",
							Location = SingleLogoutServiceUrl
						});
				}
			}

			if (!string.IsNullOrEmpty(ArtifactResolutionServiceUrl))
			{
				ssoDescriptor.ArtifactResolutionServices.Add(new ()
					{
						Binding = "urn:oasis:names:tc:SAML:2.0:bindings:SOAP",
						Location = ArtifactResolutionServiceUrl,
						Index = 0,
						IsDefault = true
					});
			}

			if (NameIdFormats is not null)
			{
				foreach (var nameIdFormat in NameIdFormats)
				{
					ssoDescriptor.NameIDFormats.Add(new ()
						{
							Format = nameIdFormat
						});
				}
			}
		}

		/// <summary>
		/// Organize the certificates.
		/// </summary>
		/// <returns>The organized certificates</returns>
		private (IList<X509Certificate2>? both, IList<X509Certificate2>? signing, IList<X509Certificate2>? encryption) OrganizeCertificatesByUse()
		{
			// Don't attempt to organize if either list is unset.
			if (SignatureCertificates is null || EncryptionCertificates is null)
				return (null, SignatureCertificates, EncryptionCertificates);

			var both = new List<X509Certificate2>();
			var signing = new List<X509Certificate2>();
			var encryption = new List<X509Certificate2>();

			foreach (var signatureCertificate in SignatureCertificates)
			{
				var matchingEncryptionCertificate = EncryptionCertificates.FirstOrDefault(c => c.Thumbprint == signatureCertificate.Thumbprint);

				if (matchingEncryptionCertificate is null)
				{
					signing.Add(signatureCertificate);
				}
				else
				{
					both.Add(signatureCertificate);
				}
			}

			foreach (var encryptionCertificate in EncryptionCertificates)
			{
				var matchingSignatureCertificate = SignatureCertificates.FirstOrDefault(c => c.Thumbprint == encryptionCertificate.Thumbprint);

				if (matchingSignatureCertificate is null)
				{
					encryption.Add(encryptionCertificate);
				}
			}

			return (both, signing, encryption);
		}

		/// <summary>
		/// Create a key descriptor.
		/// </summary>
		/// <param name="x509Certificate">The certificate.</param>
		/// <param name="use">The use.</param>
		/// <returns>The key descriptor.</returns>
		private KeyDescriptor CreateKeyDescriptor(X509Certificate2 x509Certificate, string? use)
		{
			var keyDescriptor = new KeyDescriptor();

			var keyInfo = CreateKeyInfo(x509Certificate);

			keyDescriptor.KeyInfo = keyInfo.GetXml();
			keyDescriptor.Use = use;

			return keyDescriptor;
		}

		/// <summary>
		/// Create the key info.
		/// </summary>
		/// <param name="x509Certificate">The certificate.</param>
		/// <returns>The key info.</returns>
		private KeyInfo CreateKeyInfo(X509Certificate2 x509Certificate)
		{
			var keyInfoX509Data = new KeyInfoX509Data();

			keyInfoX509Data.AddCertificate(x509Certificate);

			var keyInfo = new KeyInfo();

			keyInfo.AddClause(keyInfoX509Data);

			return keyInfo;
		}
	}
}
