/*
 * Reads and writes the common domain cookie, which lists identity provider identifiers. On write,
 * each identifier is UTF-8 encoded and Base64 encoded, the results are joined with spaces, and the
 * whole value is URL encoded. Reading reverses these steps. Identifiers are kept in order, with
 * the most recently added one last.
 */
using System;
using System.Web;
using System.Collections.Generic;
using ComponentSpace.SAML2.Utility;
using System.Text;

namespace ComponentSpace.SAML2.Profiles.IdPDiscovery
{
	/// <summary>
	/// Utility class to read and write a common domain cookie returning the list of identity provider identifiers.
	/// </summary>
	public class CommonDomainCookie
	{
		/// <summary>
		/// Both reading from the request and writing through ToCookie use this name, so they must
		/// match.
		/// </summary>
		private const string cookieName = "_saml_idp";
		private string commonDomain;
		/// <summary>
		/// Starts empty so that AddIdPIdentifier and parsing can append without a null check. The
		/// public setter can still replace it with null.
		/// </summary>
		private IList<string> idpIdentifiers = new List<string>();

		/// <summary>
		/// Constructor.
		/// </summary>
		public CommonDomainCookie()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="commonDomain">Common domain.</param>
		/// <param name="cookieValue">Cookie value.</param>
		public CommonDomainCookie(string commonDomain, string cookieValue)
		{
			this.commonDomain = commonDomain;
			// Parses the given value into the existing empty list.
			GetIdpIdentifiers(cookieValue);
		}

		/// <summary>
		/// Constructor initializes the cookie state from the request.
		/// </summary>
		/// <param name="httpRequest">Request.</param>
		public CommonDomainCookie(HttpRequestBase httpRequest)
		{
			// If the cookie is absent, the constructor returns early, leaving commonDomain null
			// and the list empty.
			HttpCookie httpCookie = httpRequest.Cookies.Get(cookieName);

			if (httpCookie == null)
				return;

			// Request cookies carry no domain, so this stays null unless CommonDomain is set; ToCookie
			// then writes a cookie for the current host.
			this.commonDomain = httpCookie.Domain;

			GetIdpIdentifiers(httpCookie.Value);
		}

		/// <summary>
		/// Constructor initializes the cookie state from the request.
		/// </summary>
		/// <param name="httpRequest">Request.</param>
		public CommonDomainCookie(HttpRequest httpRequest)
		{
			HttpCookie httpCookie = httpRequest.Cookies.Get(cookieName);
			
			if (httpCookie == null)
				return;

			this.commonDomain = httpCookie.Domain;

			GetIdpIdentifiers(httpCookie.Value);
		}

		/// <summary>
		/// Gets or sets the common domain.
		/// </summary>
		public string CommonDomain
		{
			get { return commonDomain; }
			set { commonDomain = value; }
		}

		/// <summary>
		/// Gets or sets the list of identity provider identifiers.
		/// </summary>
		public IList<string> IdPIdentifiers
		{
			get { return idpIdentifiers; }
			set { idpIdentifiers = value; }
		}

		/// <summary>
		/// Add identity provider identifier to list. 
		/// If it's already in the list, the existing entry is removed before being added at the end of the list.
		/// </summary>
		/// <param name="idpIdentifier">Identity provider identifier.</param>
		public void AddIdPIdentifier(string idpIdentifier)
		{
			// Removing and then re-adding moves an existing identifier to the end; for example,
			// [A, B] plus A gives [B, A]. Remove drops only the first match.
			if (this.idpIdentifiers.Contains(idpIdentifier))
				this.idpIdentifiers.Remove(idpIdentifier);

			this.idpIdentifiers.Add(idpIdentifier);
		}

		/// <summary>
		/// Returns a string representation of the cookie value.
		/// </summary>
		/// <returns>String representation of the cookie value.</returns>
		public override string ToString()
		{
			// A list set to null through the property gives a null value rather than an empty
			// string.
			if (this.idpIdentifiers == null)
				return null;

			StringBuilder value = new StringBuilder();

			foreach (string idpIdentifier in this.idpIdentifiers)
			{
				if (value.Length > 0)
					value.Append(" ");

				// Base64 output contains no spaces, so the space separator is unambiguous. For
				// example, "idp" encodes to "aWRw" and "ab" to "YWI=", which are joined as "aWRw
				// YWI=".
				value.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(idpIdentifier)));
			}

			// URL encoding turns "aWRw YWI=" into "aWRw+YWI%3d". It also escapes any Base64 "+" or
			// "/" so that UrlDecode restores them exactly.
			string cookieValue = HttpUtility.UrlEncode(value.ToString());

			// The flag is checked first so the string is only built when verbose tracing is on.
			if (Diagnostics.VerboseEnabled)
				Diagnostics.Verbose("CDC value: " + cookieValue);

			return cookieValue;
		}

		/// <summary>
		/// Returns a cookie object encapsulating the existing state.
		/// </summary>
		/// <returns>Cookie object.</returns>
		public HttpCookie ToCookie()
		{
			HttpCookie httpCookie = new HttpCookie(cookieName, ToString());
			// The leading dot scopes the cookie to the common domain and its subdomains.
			if (!String.IsNullOrEmpty(this.commonDomain))
				httpCookie.Domain = String.Format(".{0}", this.commonDomain);
			httpCookie.Path = "/";
			// Secure limits the cookie to HTTPS requests.
			httpCookie.Secure = true;
			return httpCookie;
		}
	
		/// <summary>
		/// Adds the cookie state to the response.
		/// </summary>
		/// <param name="httpResponse">Response.</param>
		public void SetCookie(HttpResponseBase httpResponse)
		{
			httpResponse.Cookies.Add(ToCookie());
		}

		/// <summary>
		/// Adds the cookie state to the response.
		/// </summary>
		/// <param name="httpResponse">Response.</param>
		public void SetCookie(HttpResponse httpResponse)
		{
			httpResponse.Cookies.Add(ToCookie());
		}

		private void GetIdpIdentifiers(string cookieValue)
		{
			if (Diagnostics.VerboseEnabled)
				Diagnostics.Verbose("CDC value: " + cookieValue);

			cookieValue = HttpUtility.UrlDecode(cookieValue);

			if (String.IsNullOrEmpty(cookieValue))
				return;

			// After URL decoding, "+" becomes a space again. Splitting on spaces then yields one
			// Base64 token per identifier, in the order they were written.
			foreach (string idpIdentifier in cookieValue.Split(' '))
			{
				IdPIdentifiers.Add(Encoding.UTF8.GetString(Convert.FromBase64String(idpIdentifier)));
			}
		}
	}
}
