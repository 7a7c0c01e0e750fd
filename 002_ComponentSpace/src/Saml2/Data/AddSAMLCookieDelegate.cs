using System.Web;

namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// Represents the method to add a SAML cookie.
	/// </summary>
	public delegate void AddSAMLCookieDelegate(HttpCookie httpCookie);
}
