using System.Web;

namespace ComponentSpace.SAML2
{
	/// <summary>
	/// SAML HTTP response.
	/// </summary>
	class SAMLHttpResponse : HttpResponseBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public SAMLHttpResponse() : base()
		{
		}
	}
}
