using System;

namespace ComponentSpace.Saml2.Metadata.Export
{
	/// <summary>
	/// Identity provider metadata exporter class.
	/// </summary>
	public class IdentityProviderMetadataExporter : ProviderMetadataExporter
	{
		/// <summary>
		/// Want AuthnRequests signed.
		/// </summary>
		public bool? WantAuthnRequestsSigned { get; set; }

		/// <summary>
		/// The single sign-on URL.
		/// </summary>
		public string SingleSignOnServiceUrl { get; set; }

		/// <summary>
		/// Export an identity provider metadata.
		/// </summary>
		/// <returns>The IdP metadata.</returns>
		public virtual IdpSsoDescriptor Export()
		{
			IdpSsoDescriptor idpSsoDescriptor = new IdpSsoDescriptor();
			Export(idpSsoDescriptor);

			if (WantAuthnRequestsSigned.HasValue && WantAuthnRequestsSigned.Value)
			{
				idpSsoDescriptor.WantAuthnRequestsSigned = WantAuthnRequestsSigned.Value;
			}

			if (!string.IsNullOrEmpty(SingleSignOnServiceUrl))
			{
				idpSsoDescriptor.SingleSignOnServices.Add(new SingleSignOnService
				{
					Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect",
					Location = SingleSignOnServiceUrl,
				});

				idpSsoDescriptor.SingleSignOnServices.Add(new SingleSignOnService
				{
					Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST",
					Location = SingleSignOnServiceUrl,
				});

				// Only indicate artifact binding when there's an artifact resolution service.
				if (!String.IsNullOrEmpty(ArtifactResolutionServiceUrl))
				{
					idpSsoDescriptor.SingleSignOnServices.Add(new SingleSignOnService
					{
						Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact",
						Location = SingleSignOnServiceUrl,
					});
				}
			}

			return idpSsoDescriptor;
		}
	}
}
