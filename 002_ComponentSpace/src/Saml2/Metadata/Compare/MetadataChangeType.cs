namespace ComponentSpace.Saml2.Metadata.Compare
{
	/// <summary>
	/// The type of metadata change.
	/// </summary>
	public enum MetadataChangeType
	{
		/// <summary>
		/// The entity ID changed.
		/// </summary>
		EntityIdChanged,

		/// <summary>
		/// The number of items changed.
		/// </summary>
		ItemCountChanged,

		/// <summary>
		/// The want authn requests signed flag changed.
		/// </summary>
		WantAuthnRequestsSignedChanged,

		/// <summary>
		/// The want assertions signed flag changed.
		/// </summary>
		WantAssertionsSignedChanged,

		/// <summary>
		/// The key descriptor use changed.
		/// </summary>
		KeyDescriptorUseChanged,

		/// <summary>
		/// The certificate changed.
		/// </summary>
		CertificateChanged,

		/// <summary>
		/// The endpoint location changed.
		/// </summary>
		EndpointLocationChanged,

		/// <summary>
		/// The endpoint response location changed.
		/// </summary>
		EndpointResponseLocationChanged,

		/// <summary>
		/// The endpoint binding changed.
		/// </summary>
		EndpointBindingChanged,

		/// <summary>
		/// The endpoint index changed.
		/// </summary>
		EndpointIndexChanged,

		/// <summary>
		/// The endpoint default flag changed.
		/// </summary>
		EndpointDefaultFlagChanged
	}
}
