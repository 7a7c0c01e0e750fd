using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace ComponentSpace.Saml2.Metadata.Import
{
	/// <summary>
	/// Provider metadata importer class.
	/// </summary>
	public abstract class ProviderMetadataImporter
	{
		/// <summary>
		/// The signature certificates.
		/// </summary>
		public IList<X509Certificate2> SignatureCertificates { get; set; } = new List<X509Certificate2>();

		/// <summary>
		/// The encryption certificates.
		/// </summary>
		public IList<X509Certificate2> EncryptionCertificates { get; set; } = new List<X509Certificate2>();

		/// <summary>
		/// The dual purpose certificates.
		/// </summary>
		public IList<X509Certificate2> DualPurposeCertificates { get; set; } = new List<X509Certificate2>();

		/// <summary>
		/// The single logout binding.
		/// </summary>
		public string SingleLogoutServiceBinding { get; set; }

		/// <summary>
		/// The single logout URL.
		/// </summary>
		public string SingleLogoutServiceUrl { get; set; }

		/// <summary>
		/// The single logout response URL.
		/// </summary>
		public string SingleLogoutServiceResponseUrl { get; set; }

		/// <summary>
		/// The artifact resolution URL.
		/// </summary>
		public string ArtifactResolutionServiceUrl { get; set; }

		/// <summary>
		/// Import a provider metadata.
		/// </summary>
		/// <param name="ssoDescriptor">The SSO descriptor.</param>
		protected void Import(
			SsoDescriptorType ssoDescriptor)
		{
			// Import the certificates.
			if (ssoDescriptor.KeyDescriptors != null)
			{
				ImportCertificates(ssoDescriptor.KeyDescriptors);
			}

			// Select the single logout service where binding is preferred, HTTP-Redirect, HTTP-POST, HTTP-Artifact.
			if (ssoDescriptor.SingleLogoutServices != null)
			{
				SingleLogoutService singleLogoutService = null;

				foreach (SingleLogoutService service in ssoDescriptor.SingleLogoutServices)
				{
					if (service.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")
					{
						singleLogoutService = service;
						break;
					}
				}

				if (singleLogoutService == null)
				{
					foreach (SingleLogoutService service in ssoDescriptor.SingleLogoutServices)
					{
						if (service.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST")
						{
							singleLogoutService = service;
							break;
						}
					}
				}

				if (singleLogoutService == null)
				{
					foreach (SingleLogoutService service in ssoDescriptor.SingleLogoutServices)
					{
						if (service.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact")
						{
							singleLogoutService = service;
							break;
						}
					}
				}

				if (singleLogoutService != null)
				{
					SingleLogoutServiceBinding = singleLogoutService.Binding;
					SingleLogoutServiceUrl = singleLogoutService.Location;
					SingleLogoutServiceResponseUrl = singleLogoutService.ResponseLocation;
				}
			}

			// Select the artifact resolution service where binding is preferred to default SOAP and binding SOAP.
			if (ssoDescriptor.ArtifactResolutionServices != null)
			{
				ArtifactResolutionService artifactResolutionService = null;

				foreach (ArtifactResolutionService service in ssoDescriptor.ArtifactResolutionServices)
				{
					if (service.IsDefault.HasValue)
					{
						if (service.IsDefault.Value && service.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:SOAP")
						{
							artifactResolutionService = service;
							break;
						}
					}
				}

				if (artifactResolutionService == null)
				{
					foreach (ArtifactResolutionService service in ssoDescriptor.ArtifactResolutionServices)
					{
						if (service.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:SOAP")
						{
							artifactResolutionService = service;
							break;
						}
					}
				}

				if (artifactResolutionService != null)
				{
					ArtifactResolutionServiceUrl = artifactResolutionService.Location;
				}
			}
		}

		private void ImportCertificates(
			IList<KeyDescriptor> keyDescriptors)
		{
			foreach (KeyDescriptor keyDescriptor in keyDescriptors)
			{
				KeyInfo keyInfo = new KeyInfo();
				keyInfo.LoadXml(keyDescriptor.KeyInfo);

				IEnumerator enumerator = keyInfo.GetEnumerator(typeof(KeyInfoX509Data));

				while (enumerator.MoveNext())
				{
					KeyInfoX509Data x509Data = (KeyInfoX509Data)enumerator.Current;

					foreach (X509Certificate2 x509Certificate in x509Data.Certificates)
					{
						if (IsValidCertificate(x509Certificate))
						{
							switch (keyDescriptor.Use)
							{
								case "encryption":
									EncryptionCertificates.Add(x509Certificate);
									break;

								case "signing":
									SignatureCertificates.Add(x509Certificate);
									break;

								default:
									DualPurposeCertificates.Add(x509Certificate);
									break;
							}
						}
					}
				}
			}
		}

		private bool IsValidCertificate(
			X509Certificate2 x509Certificate)
		{
			try
			{
				// Access the subject to make sure the certificate is valid.
				return !String.IsNullOrEmpty(x509Certificate.Subject);
			}
			catch (Exception)
			{
				// Ignore the bad certificate.
				return false;
			}
		}
	}
}
