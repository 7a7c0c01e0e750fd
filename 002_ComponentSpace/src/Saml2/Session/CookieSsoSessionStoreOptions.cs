using ComponentSpace.Saml2.Bindings;

namespace ComponentSpace.Saml2.Session
{
	/// <summary>
	/// Provides the options for <see cref="CookieSsoSessionStore"/>.
	/// </summary>
	public class CookieSsoSessionStoreOptions
	{
		/// <summary>
		/// Gets or sets the name of the cookie used for the SSO session identifier.
		/// </summary>
		public string CookieName { get; set; } = "saml-session";

		/// <summary>
		/// Gets or sets the cookie options for the cookie used for the SSO session identifiers.
		/// </summary>
		public CookieOptions CookieOptions { get; set; } = new CookieOptions()
		{
			HttpOnly = true,
			Secure = true,
			IsEssential = true,
			SameSite = CookieOptions.SameSiteMode.None
		};
	}
}
