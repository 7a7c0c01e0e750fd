namespace ComponentSpace.Saml2.Metadata.Compare
{
	/// <summary>
	/// The metadata element in which a change occurred.
	/// </summary>
	public enum MetadataChangeContext
	{
		/// <summary>
		/// The entities descriptor.
		/// </summary>
		EntitiesDescriptor,

		/// <summary>
		/// The entity descriptor.
		/// </summary>
		EntityDescriptor,

		/// <summary>
		/// The IdP SSO descriptor.
		/// </summary>
		IDPSSODescriptor,

		/// <summary>
		/// The SP SSO descriptor.
		/// </summary>
		SPSSODescriptor,

		/// <summary>
		/// The key descriptor.
		/// </summary>
		KeyDescriptor,

		/// <summary>
		/// The X.509 certificate.
		/// </summary>
		X509Certificate,

		/// <summary>
		/// The single sign-on service.
		/// </summary>
		SingleSignOnService,

		/// <summary>
		/// The assertion consumer service.
		/// </summary>
		AssertionConsumerService,

		/// <summary>
		/// The single logout service.
		/// </summary>
		SingleLogoutService,

		/// <summary>
		/// The artifact resolution service.
		/// </summary>
		ArtifactResolutionService
	}
}
