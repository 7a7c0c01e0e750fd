namespace ComponentSpace.Saml2.Metadata.Import
{
	/// <summary>
	/// Service provider metadata importer class.
	/// </summary>
	public class ServiceProviderMetadataImporter : ProviderMetadataImporter
	{
		/// <summary>
		/// The assertion consumer service binding.
		/// </summary>
		public string AssertionConsumerServiceBinding { get; set; }

		/// <summary>
		/// The assertion consumer service URL.
		/// </summary>
		public string AssertionConsumerServiceUrl { get; set; }

		/// <summary>
		/// AuthnRequests signed.
		/// </summary>
		public bool? AuthnRequestsSigned { get; set; }

		/// <summary>
		/// Want assertions signed.
		/// </summary>
		public bool? WantAssertionsSigned { get; set; }

		/// <summary>
		/// Import a service provider metadata.
		/// </summary>
		/// <param name="ssoDescriptor">The SSO descriptor.</param>
		public virtual void Import(
			SpSsoDescriptor ssoDescriptor)
		{
			base.Import(ssoDescriptor);

			// Select the assertion consumer service where binding is preferred, HTTP-POST, HTTP-Artifact.
			if (ssoDescriptor.AssertionConsumerServices != null)
			{
				AssertionConsumerService assertionConsumerService = null;

				foreach (AssertionConsumerService service in ssoDescriptor.AssertionConsumerServices)
				{
					if (service.IsDefault.HasValue)
					{
						if (service.IsDefault.Value)
						{
							if (service.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST" ||
								service.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact")
							{
								assertionConsumerService = service;
								break;
							}
						}
					}
				}

				if (assertionConsumerService == null)
				{
					foreach (AssertionConsumerService service in ssoDescriptor.AssertionConsumerServices)
					{
						if (service.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST")
						{
							assertionConsumerService = service;
							break;
						}
					}
				}

				if (assertionConsumerService == null)
				{
					foreach (AssertionConsumerService service in ssoDescriptor.AssertionConsumerServices)
					{
						if (service.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact")
						{
							assertionConsumerService = service;
							break;
						}
					}
				}

				if (assertionConsumerService != null)
				{
					AssertionConsumerServiceBinding = assertionConsumerService.Binding;
					AssertionConsumerServiceUrl = assertionConsumerService.Location;
				}
			}

			AuthnRequestsSigned = ssoDescriptor.AuthnRequestsSigned;
			WantAssertionsSigned = ssoDescriptor.WantAssertionsSigned;
		}
	}
}
