namespace ComponentSpace.Saml2.Metadata.Import;

/// <summary>
/// The identity provider metadata importer.
/// </summary>
public class IdentityProviderMetadataImporter : ProviderMetadataImporter
{
	/// <summary>
	/// Gets or sets the name of the single sign-on service binding.
	/// </summary>
	public string? SingleSignOnServiceBinding { get; set; }

	/// <summary>
	/// Gets or sets the URL of the single sign-on service.
	/// </summary>
	public string? SingleSignOnServiceUrl { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether the identity provider wants signed authentication requests.
	/// </summary>
	public bool? WantAuthnRequestsSigned { get; set; }

	/// <summary>
	/// Imports the specified SSO descriptor.
	/// </summary>
	/// <param name="ssoDescriptor">The SSO descriptor.</param>
	public virtual void Import(IdpSsoDescriptor ssoDescriptor)
	{
		base.Import(ssoDescriptor);

		if (ssoDescriptor.SingleSignOnServices is not null)
		{
			SingleSignOnService? singleSignOnService = null;

			// Priority is Redirect, POST, then Artifact.
			foreach (var sso in ssoDescriptor.SingleSignOnServices)
			{
				// HTTP-Redirect takes highest priority.
				if (sso.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")
				{
					singleSignOnService = sso;
					break;
				}
			}

			if (singleSignOnService is null)
			{
				// HTTP-POST takes second highest priority.
				foreach (var sso in ssoDescriptor.SingleSignOnServices)
				{
					if (sso.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST")
					{
						singleSignOnService = sso;
						break;
					}
				}
			}

			if (singleSignOnService is null)
			{
				// Artifact is least preferred.
				foreach (var sso in ssoDescriptor.SingleSignOnServices)
				{
					if (sso.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact")
					{
						singleSignOnService = sso;
						break;
					}
				}
			}

			if (singleSignOnService is not null)
			{
				SingleSignOnServiceBinding = singleSignOnService.Binding;
				SingleSignOnServiceUrl = singleSignOnService.Location;
			}
		}

		WantAuthnRequestsSigned = ssoDescriptor.WantAuthnRequestsSigned;
	}
}
