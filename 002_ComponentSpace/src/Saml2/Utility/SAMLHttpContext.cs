using System.Collections;
using System.Web;
using System.Web.Caching;

namespace ComponentSpace.SAML2.Utility
{
	/// <summary>
	/// Class used to simulate an HTTP context, so that the SAML library can be used outside a web request.
	/// Set it through <see cref="SAML.HttpContext"/>.
	/// </summary>
	/// <remarks>
	/// The context holds a request, a response and a session state that last as long as the context,
	/// and shares the application's cache.
	/// </remarks>
	public class SAMLHttpContext : HttpContextBase
	{
		private HttpRequestBase request;
		private HttpResponseBase response;
		private HttpSessionStateBase session;
		private IDictionary items = new Hashtable();

		/// <summary>
		/// Creates an instance of the SAMLHttpContext class with an empty request, response and session state.
		/// </summary>
		public SAMLHttpContext() : this(new SAMLHttpRequest(), new SAMLHttpResponse(), new SAMLHttpSessionState())
		{
		}

		/// <summary>
		/// Creates an instance of the SAMLHttpContext class.
		/// </summary>
		/// <param name="request">The HTTP request.</param>
		/// <param name="response">The HTTP response.</param>
		/// <param name="session">The HTTP session state.</param>
		public SAMLHttpContext(HttpRequestBase request, HttpResponseBase response, HttpSessionStateBase session)
		{
			this.request = request;
			this.response = response;
			this.session = session;
		}

		/// <summary>
		/// Gets the HTTP request.
		/// </summary>
		public override HttpRequestBase Request
		{
			get { return request; }
		}

		/// <summary>
		/// Gets the HTTP response.
		/// </summary>
		public override HttpResponseBase Response
		{
			get { return response; }
		}

		/// <summary>
		/// Gets the HTTP session state.
		/// </summary>
		public override HttpSessionStateBase Session
		{
			get { return session; }
		}

		/// <summary>
		/// Gets the application's cache.
		/// </summary>
		public override Cache Cache
		{
			get { return HttpRuntime.Cache; }
		}

		/// <summary>
		/// Gets the items of the context.
		/// </summary>
		public override IDictionary Items
		{
			get { return items; }
		}
	}
}
