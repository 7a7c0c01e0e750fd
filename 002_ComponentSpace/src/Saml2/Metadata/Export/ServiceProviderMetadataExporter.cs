using System;

namespace ComponentSpace.Saml2.Metadata.Export
{
	/// <summary>
	/// Generates SAML metadata for a service provider.
	/// </summary>
	public class ServiceProviderMetadataExporter : ProviderMetadataExporter
	{
		/// <summary>
		/// Gets or sets a value indicating whether authentication requests are signed.
		/// </summary>
		/// <value>
		///   <c>true</c> if authentication requests are signed; otherwise, <c>false</c>.
		/// </value>
		public bool? AuthnRequestsSigned { get; set; }

		/// <summary>
		///  Gets or sets a value indicating whether assertions are required to be signed.
		/// </summary>
		/// <value>
		///   <c>true</c> if assertions are required to be signed; otherwise, <c>false</c>.
		/// </value>
		public bool? WantAssertionsSigned { get; set; }

		/// <summary>
		/// Gets or sets the assertion consumer service URL.
		/// </summary>
		/// <value>
		/// The assertion consumer service URL.
		/// </value>
		public string? AssertionConsumerServiceUrl { get; set; }

		/// <summary>
		/// Gets or sets the assertion consumer service binding.
		/// </summary>
		/// <value>
		/// The assertion consumer service binding. If unspecified, the service POST and artifact bindings are supported.
		/// </value>
		public string? AssertionConsumerServiceBinding { get; set; }

		/// <summary>
		/// Export the SAML service provider (SP) metadata.
		/// </summary>
		/// <returns>The metadata.</returns>
		public virtual SpSsoDescriptor Export()
		{
			var spSsoDescriptor = new SpSsoDescriptor();

			Export(spSsoDescriptor);

			if (AuthnRequestsSigned ?? false)
				spSsoDescriptor.AuthnRequestsSigned = AuthnRequestsSigned.Value;

			if (WantAssertionsSigned ?? false)
				spSsoDescriptor.WantAssertionsSigned = WantAssertionsSigned.Value;

			if (!string.IsNullOrEmpty(AssertionConsumerServiceUrl))
			{
				if (string.IsNullOrEmpty(AssertionConsumerServiceBinding))
				{
					// Support HTTP-POST and HTTP-Artifact bindings.
					spSsoDescriptor.AssertionConsumerServices.Add(new ()
						{
							Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST",
							Location = AssertionConsumerServiceUrl,
							Index = 0,
							IsDefault = true
						});

					if (!string.IsNullOrEmpty(ArtifactResolutionServiceUrl))
					{
						spSsoDescriptor.AssertionConsumerServices.Add(new ()
							{
								Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact",
								Location = AssertionConsumerServiceUrl,
								Index = 1
							});
					}
				}
				else
				{
					// Support only the specified binding.
					spSsoDescriptor.AssertionConsumerServices.Add(new ()
						{
							Binding = AssertionConsumerServiceBinding,
							Location = AssertionConsumerServiceUrl,
							Index = 0,
							IsDefault = true
						});
				}
			}

			return spSsoDescriptor;
		}
	}
}
