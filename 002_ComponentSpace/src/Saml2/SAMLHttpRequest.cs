using System.Web;

namespace ComponentSpace.SAML2
{
	/// <summary>
	/// SAML HTTP request.
	/// </summary>
	class SAMLHttpRequest : HttpRequestBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public SAMLHttpRequest() : base()
		{
		}
	}
}
