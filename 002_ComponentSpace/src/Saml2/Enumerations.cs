namespace ComponentSpace.Saml2
{
	/// <summary>
	/// Define the endpoint types.
	/// </summary>
	public enum SamlEndpointType
	{
		/// <summary>
		/// Single sign-on service.
		/// </summary>
		SingleSignOnService,

		/// <summary>
		/// Assertion consumer service.
		/// </summary>
		AssertionConsumerService,

		/// <summary>
		/// Single logout service.
		/// </summary>
		SingleLogoutService,

		/// <summary>
		/// Single logout response service.
		/// </summary>
		SingleLogoutResponse
	};

	/// <summary>
	/// Define the message types.
	/// </summary>
	public enum SamlMessageType
	{
		/// <summary>
		/// Unknown.
		/// </summary>
		Unknown,

		/// <summary>
		/// AuthnRequest.
		/// </summary>
		AuthnRequest,

		/// <summary>
		/// SAMLResponse.
		/// </summary>
		SamlResponse,

		/// <summary>
		/// LogoutRequest.
		/// </summary>
		LogoutRequest,

		/// <summary>
		/// LogoutResponse.
		/// </summary>
		LogoutResponse
	};
}
