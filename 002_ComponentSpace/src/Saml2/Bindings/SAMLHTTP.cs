/*
 * Moves SAML message values in and out of HTTP query strings and HTML form fields. The reading
 * helpers take a value from a request's Form or QueryString collection and return null when it is
 * missing or empty. ParseQueryString splits a URL into a NameValueCollection, and
 * CreateQueryString does the reverse, using uppercase percent escapes. CreateURL joins a base URL
 * with such a collection, and Redirect sends the browser there. Each method that takes an
 * HttpRequest or HttpResponse has a Base-type overload with identical logic.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Bindings
{
	/// <summary>
	/// Utility class to support encoding and decoding of SAML messages within HTTP query strings and form POSTs.
	/// </summary>
	internal static class SAMLHTTP
	{
		#region Private Methods
		/// <summary>
		/// String an uppercase match.
		/// </summary>
		/// <param name="match">The match.</param>
		/// <returns>The uppercased match.</returns>
		private static string ToUpper(Match match)
		{
			// This is the MatchEvaluator used by EncodeQueryStringValue: each matched escape such
			// as "%2f" comes back as "%2F".
			return match.Value.ToUpper();
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Encode a form variable.
		/// </summary>
		/// <param name="formVariable">The unencoded value.</param>
		/// <returns>The encoded value.</returns>
		public static string EncodeFormVariable(string formVariable)
		{
            // HTML encoding lets the value sit inside markup; for example, "<a & b>" becomes
            // "&lt;a &amp; b&gt;".
            return HttpUtility.HtmlEncode(formVariable);
		}

		/// <summary>
		/// Decode a form variable.
		/// </summary>
		/// <param name="formVariable">The encoded value.</param>
		/// <returns>The decoded value.</returns>
		public static string DecodeFormVariable(string formVariable)
		{
            return HttpUtility.HtmlDecode(formVariable);
        }

		/// <summary>
		/// Get and decode the specified form variable value.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="variableName">The variable name.</param>
		/// <returns>The decoded form variable value or null if the variable doesn't exist.</returns>
		public static string GetDecodedFormVariableValue(HttpRequestBase httpRequest, string variableName)
		{
			// ASP.NET has already URL-decoded the Form collection, so the value is returned as
			// read. An absent variable and an empty one both give null.
			string formVariable = httpRequest.Form[variableName];

			if (String.IsNullOrEmpty(formVariable))
			{
				return null;
			}

			Diagnostics.Verbose("Form variable {0}={1}", variableName, formVariable);

			return formVariable;
		}

		/// <summary>
		/// Get and decode the specified form variable value.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="variableName">The variable name.</param>
		/// <returns>The decoded form variable value or null if the variable doesn't exist.</returns>
		public static string GetDecodedFormVariableValue(HttpRequest httpRequest, string variableName)
		{
			// This uses the same logic as the HttpRequestBase overload.
			string formVariable = httpRequest.Form[variableName];

			if (String.IsNullOrEmpty(formVariable))
			{
				return null;
			}

			Diagnostics.Verbose("Form variable {0}={1}", variableName, formVariable);

			return formVariable;
		}

		/// <summary>
		/// Encode a query string value.
		/// </summary>
		/// <param name="queryValue">The unencoded value.</param>
		/// <returns>The encoded value.</returns>
		public static string EncodeQueryStringValue(string queryValue)
		{
			// Note : The escape characters must be hex uppercase in SAML.
			// Note : .NET Framework 2.0 uses hex lowercase.
			string encodedValue = HttpUtility.UrlEncode(queryValue);

			// The pattern matches a percent sign and the next two characters. For example,
			// UrlEncode("a/b c") gives "a%2fb+c", and the replace turns it into "a%2Fb+c", leaving
			// the plus sign for the space as it is. A null input reaches Replace as null and
			// throws ArgumentNullException.
			Regex regEx = new Regex("%.{2}");
			MatchEvaluator toUpper = new MatchEvaluator(ToUpper);
			encodedValue = regEx.Replace(encodedValue, toUpper);

			return encodedValue;
		}

		/// <summary>
		/// Decode a query string value.
		/// </summary>
		/// <param name="queryValue">The encoded value.</param>
		/// <returns>The decoded value.</returns>
		public static string DecodeQueryStringValue(string queryValue)
		{
			// UrlDecode turns "+" into a space and %XX escapes of either case into characters, so
			// it reverses EncodeQueryStringValue.
			return HttpUtility.UrlDecode(queryValue);
		}

		/// <summary>
		/// Get and decode the specified query string value.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="queryName">Name of the query.</param>
		/// <returns>The decoded query string value or null if the query variable doesn't exist.</returns>
		public static string GetDecodedQueryStringValue(HttpRequestBase httpRequest, string queryName)
		{
			// ASP.NET has already URL-decoded the QueryString values. A missing or empty parameter
			// gives null and is logged as missing.
			string queryString = httpRequest.QueryString[queryName];

			if (String.IsNullOrEmpty(queryString))
			{
				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(String.Format("Missing query string value: {0}", queryName));
				}

				return null;
			}

			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose(String.Format("Query string value: {0}={1}", queryName, queryString));
			}

			return queryString;
		}

		/// <summary>
		/// Get and decode the specified query string value.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="queryName">Name of the query.</param>
		/// <returns>The decoded query string value or null if the query variable doesn't exist.</returns>
		public static string GetDecodedQueryStringValue(HttpRequest httpRequest, string queryName)
        {
			string queryString = httpRequest.QueryString[queryName];

			if (String.IsNullOrEmpty(queryString))
            {
				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(String.Format("Missing query string value: {0}", queryName));
				}
			
				return null;
            }

			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose(String.Format("Query string value: {0}={1}", queryName, queryString));
			}
			
			return queryString;
        }

		/// <summary>
		/// Parse and Decode the URL's query string.
		/// </summary>
		/// <param name="url">The URL.</param>
        /// <param name="decodeParameters">Decode the query parameters.</param>
        /// <returns>A NameValueCollection of the query string parameters.</returns>
		public static NameValueCollection ParseQueryString(string url, bool decodeParameters)
		{
			NameValueCollection queryString = new NameValueCollection();

			// Only the text after the first '?' is parsed, so a URL without '?', or one ending in
			// it, gives an empty collection.
			int queryStringStart = url.IndexOf('?');

			if (queryStringStart >= 0 && queryStringStart + 1  < url.Length)
			{
				string[] queryStringParameters = url.Substring(queryStringStart + 1).Split('&');

				foreach (string queryStringParameter in queryStringParameters)
				{
					// Empty pieces produced by "&&" or a trailing '&' are skipped.
					if (queryStringParameter.Length > 0)
					{
						// The split happens at the first '=' only, so "a=b=c" gives name "a" and
						// value "b=c". Names are never decoded.
						int equalIndex = queryStringParameter.IndexOf('=');

						string name = null;
						string value = null;

						if (equalIndex >=  0)
						{
							name = queryStringParameter.Substring(0, equalIndex);
							value = queryStringParameter.Substring(name.Length + 1);

                            if (decodeParameters)
                            {
                                value = DecodeQueryStringValue(value); 
                            }
						}
						else
						{
							name = queryStringParameter;
							value = string.Empty;
						}

						// Add keeps repeated names; reading such a name through the indexer later
						// gives its values joined by commas.
						queryString.Add(name, value);
					}
				}
			}

			return queryString;
		}

		/// <summary>
		/// Parse and Decode the URL's query string.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns>A NameValueCollection of the query string parameters.</returns>
		public static NameValueCollection ParseQueryString(string url)
		{
		    return ParseQueryString(url, true);
		}

		/// <summary>
		/// Create an HTTP query string from an array of values.
		/// </summary>
		/// <param name="queryString">A NameValueCollection of the query string parameters.</param>
        /// <param name="encodeParameters">Encode the query parameters.</param>
        /// <returns>The query string.</returns>
		public static string CreateQueryString(NameValueCollection queryString, bool encodeParameters)
		{
			StringBuilder queryStringBuilder = new StringBuilder();
			string separator = null;

			// Keys come out in insertion order. separator is null on the first pass, so no '&'
			// leads the result.
			foreach (string name in queryString.Keys)
			{
				if (!String.IsNullOrEmpty(separator))
				{
					queryStringBuilder.Append(separator);
				}

				// For a name added more than once, the indexer returns the values joined by
				// commas, and they are then encoded as a single value.
				string value = queryString[name];

			    if (encodeParameters)
			    {
			        value = EncodeQueryStringValue(value);
			    }

			    // Names are written unencoded. For example, {SAMLRequest="a b", RelayState="x"}
			    // gives "SAMLRequest=a+b&RelayState=x".
			    queryStringBuilder.AppendFormat("{0}={1}", name, value);
				separator = "&";
			}

		    string queryStringText = queryStringBuilder.ToString();

			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose("Query string: " + queryStringText);
			}

			return queryStringText;
		}

		/// <summary>
		/// Create an HTTP query string from a collection of name/values pairs.
		/// </summary>
		/// <param name="queryString">The query string.</param>
		/// <returns>The query string.</returns>
		public static string CreateQueryString(NameValueCollection queryString)
		{
		    return CreateQueryString(queryString, true);
		}

		/// <summary>
		/// Create the URL.
		/// </summary>
		/// <param name="baseURL">The base URL.</param>
		/// <param name="queryString">The query string.</param>
		/// <returns>The URL.</returns>
		public static string CreateURL(string baseURL, NameValueCollection queryString)
		{
			// A null or empty collection returns the base URL untouched, without a trailing '?'.
			if (queryString == null || queryString.Count == 0)
			{
				return baseURL;
			}

			string delimiter = null;

			// If the base URL already has a query string.
			if (baseURL.Contains("?"))
			{
				delimiter = "&";
			}
			else
			{
				delimiter = "?";
			}

			return String.Format("{0}{1}{2}", baseURL, delimiter, CreateQueryString(queryString));
		}

		/// <summary>
		/// Redirect to URL.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="redirectURL">The redirect URL.</param>
		/// <param name="queryString">The query string.</param>
		public static void Redirect(HttpResponseBase httpResponse, string redirectURL, NameValueCollection queryString)
		{
			string url = CreateURL(redirectURL, queryString);

			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose("Redirecting to: " + url);
			}

			// Passing false keeps Redirect from ending the response, so no ThreadAbortException is
			// raised and the caller's code keeps running after this returns.
			httpResponse.Redirect(url, false);
		}

		/// <summary>
		/// Redirect to URL.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="redirectURL">The redirect URL.</param>
		/// <param name="queryString">The query string.</param>
		public static void Redirect(HttpResponse httpResponse, string redirectURL, NameValueCollection queryString)
		{
			string url = CreateURL(redirectURL, queryString);

			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose("Redirecting to: " + url);
			}

			// This behaves the same as the HttpResponseBase overload, including not ending the
			// response.
			httpResponse.Redirect(url, false);
		}
		#endregion
	}
}
