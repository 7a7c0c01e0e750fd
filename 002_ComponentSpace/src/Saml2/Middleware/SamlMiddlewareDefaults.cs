namespace ComponentSpace.Saml2.Middleware
{
	/// <summary>
	/// Defines commonly used SAML middleware constants.
	/// </summary>
	public static class SamlMiddlewareDefaults
	{
		/// <summary>
		/// The initiate single sign-on path (relative URL) used to initiate single sign-on.
		/// </summary>
		public const string InitiateSingleSignOnPath = @"/SAML/InitiateSingleSignOn";

		/// <summary>
		/// The initiate single logout path (relative URL) used to initiate single logout.
		/// </summary>
		public const string InitiateSingleLogoutPath = @"/SAML/InitiateSingleLogout";

		/// <summary>
		/// The single sign-on service path (relative URL).
		/// </summary>
		public const string SingleSignOnServicePath = @"/SAML/SingleSignOnService";

		/// <summary>
		/// The single sign-on service completion path (relative URL).
		/// </summary>
		public const string SingleSignOnServiceCompletionPath = @"/SAML/SingleSignOnServiceCompletion";

		/// <summary>
		/// The single logout service path (relative URL).
		/// </summary>
		public const string SingleLogoutServicePath = @"/SAML/SingleLogoutService";

		/// <summary>
		/// The single logout service completion path (relative URL).
		/// </summary>
		public const string SingleLogoutServiceCompletionPath = @"/SAML/SingleLogoutServiceCompletion";

		/// <summary>
		/// The artifact resolution service path (relative URL).
		/// </summary>
		public const string ArtifactResolutionServicePath = @"/SAML/ArtifactResolutionService";

		/// <summary>
		/// The login URL (relative URL).
		/// </summary>
		/// <remarks>
		/// The user is redirected to this URL if they are not authenticated when
		/// attempting to login.
		/// </remarks>
		public const string LoginUrl = @"/Identity/Account/Login";

		/// <summary>
		/// The logout URL (relative URL).
		/// </summary>
		/// <remarks>
		/// The user is redirected to this URL to present logout options and then
		/// the user is redirected to the logout completion URL.
		/// </remarks>
		public const string LogoutUrl = @"/Identity/Account/Logout";

		/// <summary>
		/// The logout completion URL (relative URL).
		/// </summary>
		/// <remarks>
		/// The user is redirected to this URL after completing the logout.
		/// </remarks>
		public const string LogoutCompletionUrl = @"/";

		/// <summary>
		/// The error URL (relative URL).
		/// </summary>
		public const string ErrorUrl = @"/Error";

		/// <summary>
		/// The configuration name parameter.
		/// </summary>
		public const string ConfigurationNameParameter = @"ConfigurationName";

		/// <summary>
		/// The partner name parameter.
		/// </summary>
		public const string PartnerNameParameter = @"PartnerName";

		/// <summary>
		/// The correlation ID.
		/// </summary>
		public const string CorrelationID = @"CorrelationID";

		/// <summary>
		/// The return URL parameter.
		/// </summary>
		public const string ReturnUrlParameter = @"ReturnUrl";

		/// <summary>
		/// The relay state parameter.
		/// </summary>
		public const string RelayStateParameter = @"RelayState";
	}
}
