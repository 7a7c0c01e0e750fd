/*
 * Simulates an ASP.NET request and response so SAML messages can be handed to, and captured from,
 * code written against HttpRequestBase and HttpResponseBase. A request takes one of two shapes. It
 * is either a POST whose form and URL-encoded body carry a base64 SAMLRequest or SAMLResponse with
 * an optional RelayState, or a GET whose URL, built by HTTPRedirectBinding, holds the message in
 * its query string. The constructor overloads chain toward these two core constructors, converting
 * between XML and base64 on the way. The response records the redirect URL, headers and cookies,
 * and reads back its output stream without moving its position.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using ComponentSpace.SAML2.Bindings;
using SB = global::System.Text.StringBuilder;

namespace ComponentSpace.SAML2.Utility
{
	/// <summary>
	/// Class used to simulate an HTTP request.
	/// </summary>
	public class SAMLHttpRequest : HttpRequestBase, IDisposable
	{
		/// <summary>
		/// Creates an instance of the SAMLHttpRequest class.
		/// </summary>
		public SAMLHttpRequest()
		{
			// Only the URL is set, so URL-derived properties have a value; HttpMethod and
			// RequestType stay null, ContentLength is 0, InputStream is null and the collections
			// are empty.
			url = new Uri(defaultUrl);
		}

		/// <summary>
		/// Creates an instance of the SAMLHttpRequest class.
		/// </summary>
		/// <param name="samlMessage">The SAML Message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="url">The URL.</param>
		/// <param name="cookies">The cookies.</param>
		public SAMLHttpRequest(XmlElement samlMessage, string relayState, Uri url, HttpCookieCollection cookies)
			: this(samlMessage, relayState, SAML.IsSAMLRequest(samlMessage), url, cookies)
		{
		}

		/// <summary>
		/// Creates an instance of the SAMLHttpRequest class.
		/// </summary>
		/// <param name="samlMessage">The SAML Message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="isSAMLRequest">Flag indicating whether the SAML message is a request or a response.</param>
		/// <param name="url">The URL.</param>
		/// <param name="cookies">The cookies.</param>
		public SAMLHttpRequest(XmlElement samlMessage, string relayState, bool isSAMLRequest, Uri url, HttpCookieCollection cookies)
			: this(SAML.ToBase64String(samlMessage), relayState, isSAMLRequest, url, cookies)
		{
		}

		/// <summary>
		/// Creates an instance of the SAMLHttpRequest class.
		/// </summary>
		/// <param name="samlMessage">The base64-encoded SAML Message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="url">The URL.</param>
		/// <param name="cookies">The cookies.</param>
		public SAMLHttpRequest(string samlMessage, string relayState, Uri url, HttpCookieCollection cookies)
			: this(SAML.FromBase64String(samlMessage), relayState, url, cookies)
		{
		}

		/// <summary>
		/// Creates an instance of the SAMLHttpRequest class.
		/// </summary>
		/// <param name="samlMessage">The base64-encoded SAML Message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="isSAMLRequest">Flag indicating whether the SAML message is a request or a response.</param>
		/// <param name="url">The URL.</param>
		/// <param name="cookies">The cookies.</param>
		public SAMLHttpRequest(string samlMessage, string relayState, bool isSAMLRequest, Uri url, HttpCookieCollection cookies)
		{
			// The message and relay state are logged verbatim before any state is set up.
			Diagnostics.Verbose("Constructing an HTTP request with SAML {0}: {1}, and relay state: {2}.", isSAMLRequest ? "request" : "response", samlMessage, relayState);

			// Field initializers have already run, so serverVariables, form and the other
			// collections exist before this constructor body writes to them.
			serverVariables["SERVER_PROTOCOL"] = "HTTP/1.1";
			this.url = url;
			cookieCollection = cookies;
			httpMethod = requestType = "POST";

			// The form field name follows the message kind, so a request posts as SAMLRequest and
			// a response as SAMLResponse.
			string samlMessageNameAttribute = null;

			if (isSAMLRequest)
				samlMessageNameAttribute = "SAMLRequest";
			else
				samlMessageNameAttribute = "SAMLResponse";

			string value = samlMessage;

			// The body is built as an application/x-www-form-urlencoded string that mirrors the
			// Form entries, so code reading either the form or the raw input sees the same
			// message.
			SB queryString = new SB();
			
			queryString.Append(samlMessageNameAttribute);
			queryString.Append("=");
			queryString.Append(HttpUtility.UrlEncode(value));
			// Form keeps the raw base64 while the body carries the URL-encoded form. For example,
			// a '+' in the message stays '+' in Form but becomes "%2b" in the body.
			Form[samlMessageNameAttribute] = value;

			// A null relay state adds neither a Form entry nor a body pair. An empty string still
			// adds "&RelayState=".
			if (relayState != null)
			{
				Form["RelayState"] = relayState;
				queryString.Append("&RelayState");
				queryString.Append("=");
				queryString.Append(HttpUtility.UrlEncode(relayState));
			}

			inputStream = new MemoryStream();
			// The writer is only flushed and never disposed, because disposing it would also close
			// inputStream, which must stay readable for the request's lifetime.
			StreamWriter streamWriter = new StreamWriter(inputStream);

			string queryStringStr = queryString.ToString();
			// After URL encoding the body is ASCII, so the character count equals the byte count
			// written. For example, message "AB+C" as a request gives "SAMLRequest=AB%2bC", which
			// is 12 + 6 = 18.
			contentLength = queryStringStr.Length;

			// To allow this to be processed easier, write out the query string as the content.
			streamWriter.Write(queryStringStr);
			streamWriter.Flush();
			// Rewinding lets the first reader start at the beginning of the body instead of at the
			// end left by the write.
			inputStream.Seek(0, SeekOrigin.Begin);

			// ALL_RAW imitates the raw header block, for example "Content-Length: 18\r\n" for the
			// body traced above.
			serverVariables["ALL_RAW"] = string.Format("Content-Length: {0}\r\n", contentLength);
		}

		/// <summary>
		/// Creates an instance of the SAMLHttpRequest class.
		/// </summary>
		/// <param name="samlMessage">The SAML Message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="key">The private key.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="url">The URL.</param>
		/// <param name="cookies">The cookies.</param>
		public SAMLHttpRequest(XmlElement samlMessage, string relayState, AsymmetricAlgorithm key, string signatureAlgorithm, Uri url, HttpCookieCollection cookies)
			: this(CreateRedirectURL(url, samlMessage, relayState, SAML.IsSAMLRequest(samlMessage), key, signatureAlgorithm), cookies)
		{
		}

		/// <summary>
		/// Creates an instance of the SAMLHttpRequest class.
		/// </summary>
		/// <param name="samlMessage">The SAML Message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="isSAMLRequest">Flag indicating whether the SAML message is a request or a response.</param>
		/// <param name="key">The private key.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="url">The URL.</param>
		/// <param name="cookies">The cookies.</param>
		public SAMLHttpRequest(XmlElement samlMessage, string relayState, bool isSAMLRequest, AsymmetricAlgorithm key, string signatureAlgorithm, Uri url, HttpCookieCollection cookies)
			: this(CreateRedirectURL(url, samlMessage, relayState, isSAMLRequest, key, signatureAlgorithm), cookies)
		{
		}

		/// <summary>
		/// Creates an instance of the SAMLHttpRequest class.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="cookies">The cookies.</param>
		public SAMLHttpRequest(Uri url, HttpCookieCollection cookies)
		{
			// Redirect-style request: the message travels in the URL, so Form stays empty and
			// InputStream stays null.
			this.url = url;
			cookieCollection = cookies;
			serverVariables["SERVER_PROTOCOL"] = "HTTP/1.1";
			httpMethod = requestType = "GET";

			// contentLength is never assigned on this path, so the raw header always reads
			// "Content-Length: 0\r\n".
			serverVariables["ALL_RAW"] = string.Format("Content-Length: {0}\r\n", contentLength);

			// The default empty query collection is replaced by the URL-decoded parameters of the
			// full absolute URL, as ASP.NET gives them, including SAMLRequest or SAMLResponse,
			// RelayState and any signature parameters the redirect URL carries.
			queryString = SAMLHTTP.ParseQueryString(url.AbsoluteUri);
		}

		/// <summary>
		/// Dispose the object.
		/// </summary>
		public void Dispose()
		{
			// Standard dispose pattern: the protected overload does the work and finalization is
			// suppressed.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Flag indicating whether the request uses secure connection.
		/// </summary>
		public override bool IsSecureConnection
		{
			get { return url.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>
		/// Gets the URL.
		/// </summary>
		public override Uri Url
		{
			get { return url; }
		}

		/// <summary>
		/// Gets the HTTP method.
		/// </summary>
		public override string HttpMethod
		{
			get { return httpMethod; }
		}

		/// <summary>
		/// Gets/sets the request type.
		/// </summary>
		public override string RequestType
		{
			get { return requestType; }
			// Setting RequestType does not change HttpMethod; the two start equal but are stored
			// separately.
			set { requestType = value; }
		}

		/// <summary>
		/// Gets the path.
		/// </summary>
		public override string Path
		{
			get { return url.AbsolutePath; }
		}

		/// <summary>
		/// Gets the content length.
		/// </summary>
		public override int ContentLength
		{
			get { return contentLength; }
		}

		/// <summary>
		/// Gets the input stream.
		/// </summary>
		public override Stream InputStream
		{
			get { return inputStream; }
		}

		/// <summary>
		/// Gets the server variables.
		/// </summary>
		public override NameValueCollection ServerVariables
		{
			get { return serverVariables; }
		}

		/// <summary>
		/// Gets the headers.
		/// </summary>
		public override NameValueCollection Headers
		{
			get { return headers; }
		}

		/// <summary>
		/// Gets the form.
		/// </summary>
		public override NameValueCollection Form
		{
			get { return form; }
		}

		/// <summary>
		/// Gets the query string.
		/// </summary>
		public override NameValueCollection QueryString
		{
			get { return queryString; }
		}

		/// <summary>
		/// Gets the raw URL.
		/// </summary>
		public override string RawUrl
		{
			get { return url.OriginalString; }
		}

		/// <summary>
		/// Gets the cookies.
		/// </summary>
		public override HttpCookieCollection Cookies
		{
			get { return cookieCollection; }
		}

		/// <summary>
		/// Dispose the object.
		/// </summary>
		/// <param name="disposing">Flag indicating whether we're disposing.</param>
		protected virtual void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls no-ops.
			if (disposed)
				return;
			
			if (disposing)
			{
				// Only the input stream is owned and released. The cookie collection came from the
				// caller and is left alone.
				if (inputStream != null)
					inputStream.Dispose();
			}

			// Note disposing has been done.
			disposed = true;
		}
		
		/// <summary>
		/// Create a redirect URL containing the specified SAML message redirect encoded.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="samlMessage">The SAML message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="isSAMLRequest">Flag indicating whether request or response.</param>
		/// <param name="key">The private key.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <returns>The redirect URL</returns>
		private static Uri CreateRedirectURL(Uri url, XmlElement samlMessage, string relayState, bool isSAMLRequest, AsymmetricAlgorithm key, string signatureAlgorithm)
		{
			string redirectURL = null;

			// The flag picks the builder, so the URL carries a SAMLRequest or a SAMLResponse
			// parameter. Both receive the key and algorithm used to sign the query.
			if (isSAMLRequest)
				redirectURL = HTTPRedirectBinding.CreateRequestRedirectURL(url.AbsoluteUri, samlMessage, relayState, key, signatureAlgorithm);
			else
				redirectURL = HTTPRedirectBinding.CreateResponseRedirectURL(url.AbsoluteUri, samlMessage, relayState, key, signatureAlgorithm);

			// The string is wrapped in a Uri so the GET constructor can take its query string and
			// raw form from it.
			return new Uri(redirectURL);
		}

		/// <summary>
		/// Used only by the parameterless constructor.
		/// </summary>
		private const string defaultUrl = "https://saml-base-url";

		private bool disposed = false; 
		private NameValueCollection serverVariables = new NameValueCollection();
		private NameValueCollection headers = new NameValueCollection();
		private NameValueCollection form = new NameValueCollection();
		private NameValueCollection queryString = new NameValueCollection();
		/// <summary>
		/// Every constructor except the parameterless one replaces this default with the caller's
		/// collection.
		/// </summary>
		private HttpCookieCollection cookieCollection = new HttpCookieCollection();

		private Uri url;
		private string httpMethod;
		private string requestType;
		private int contentLength;
		private Stream inputStream;
	}

	/// <summary>
	/// Class used to simulate an HTTP response.
	/// </summary>
	public class SAMLHttpResponse : HttpResponseBase, IDisposable
	{
		/// <summary>
		/// Creates an instance of the SAMLHttpResponse class.
		/// </summary>
		public SAMLHttpResponse()
		{
			// Only this constructor creates its own stream; the others either take the caller's
			// stream or leave outputStream unset.
			outputStream = new MemoryStream();
		}

		/// <summary>
		/// Creates and instance of the SAMLHttpResponse class.
		/// </summary>
		/// <param name="cookies">The cookies.</param>
		public SAMLHttpResponse(HttpCookieCollection cookies)
		{
			// No output stream is assigned here, so OutputStream returns null for a response built
			// this way.
			cookieCollection = cookies;
		}

		/// <summary>
		/// Creates and instance of the SAMLHttpResponse class.
		/// </summary>
		/// <param name="outputStream">The output stream.</param>
		/// <param name="cookies">The cookies.</param>
		public SAMLHttpResponse(Stream outputStream, HttpCookieCollection cookies)
		{
			this.outputStream = outputStream;
			cookieCollection = cookies;
		}

		/// <summary>
		/// Creates and instance of the SAMLHttpResponse class.
		/// </summary>
		/// <param name="outputStream">The output stream.</param>
		/// <param name="headers">The headers.</param>
		/// <param name="cookies">The cookies.</param>
		public SAMLHttpResponse(Stream outputStream, NameValueCollection headers, HttpCookieCollection cookies)
		{
			this.outputStream = outputStream;
			// The caller's collection replaces the default one, so AddHeader writes straight into
			// it.
			this.headers = headers;
			cookieCollection = cookies;
		}

		/// <summary>
		/// Dispose the object.
		/// </summary>
		public void Dispose()
		{
			// Same dispose pattern as the request: the protected overload releases the stream and
			// marks the object disposed.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Gets the output stream.
		/// </summary>
		public override Stream OutputStream
		{
			get { return outputStream; }
		}

		/// <summary>
		/// Gets the URL.
		/// </summary>
		public string URL
		{
			// Holds the last URL passed to Redirect, or null if Redirect was never called.
			get { return url; }
		}

		/// <summary>
		/// Gets the headers.
		/// </summary>
		public override NameValueCollection Headers
		{
			get { return headers; }
		}

		/// <summary>
		/// Gets/sets the content type.
		/// </summary>
		public override string ContentType
		{
			get { return contentType; }
			set { contentType = value; }
		}

		/// <summary>
		/// Gets the cookies.
		/// </summary>
		public override HttpCookieCollection Cookies
		{
			get { return cookieCollection; }
		}

		/// <summary>
		/// Add a header.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="value">The value.</param>
		public override void AddHeader(string name, string value)
		{
			// NameValueCollection.Add appends, so adding the same name twice keeps both values,
			// and the indexer returns them comma-joined.
			headers.Add(name, value);
		}

		/// <summary>
		/// Redirect to the URL.
		/// </summary>
		/// <param name="url">The URL</param>
		/// <param name="endResponse">Flag indicating whether to end the response.</param>
		public override void Redirect(string url, bool endResponse)
		{
			// The redirect is only recorded. Nothing is written to the output stream, and
			// endResponse has no effect.
			Diagnostics.Verbose("The SAML redirect URL is {0}.", url);
			this.url = url;
		}

		/// <summary>
		/// Gets the output stream as a string.
		/// When the HTTP redirect binding is used, the output stream is a string of the redirect URL.
		/// When the HTTP POST or SOAP binding is used, the output stream is the SAML XML.
		/// </summary>
		/// <returns>The output stream as a string.</returns>
		public string GetOutputAsString()
		{
			// Save the current position.
			long savePosition = outputStream.Position;

			// Move to the beginning of the stream.
			outputStream.Seek(0, SeekOrigin.Begin);

			// Read the contents
			string output = new StreamReader(outputStream, Encoding.UTF8).ReadToEnd();

			// Return to the saved position.
			outputStream.Seek(savePosition, SeekOrigin.Begin);

			// The stream is read from the start as UTF-8 and its position is then restored, so
			// later writes keep appending. For example, a 10-byte stream at position 10 returns
			// all 10 bytes and is left at position 10. The stream must support seeking.
			Diagnostics.Verbose("The SAML output string is {0}.", output);

			return output;
		}

		/// <summary>
		/// Dispose the object.
		/// </summary>
		/// <param name="disposing">Flag indicating whether we're disposing.</param>
		protected virtual void Dispose(bool disposing)
		{
			// A second call returns at once, so the stream is disposed at most once.
			if (disposed)
				return;
			
			if (disposing)
			{
				// The stream is disposed even when the caller supplied it, so the caller must not
				// use that stream after disposing this response.
				if (outputStream != null)
					outputStream.Dispose();
			}

			// Note disposing has been done.
			disposed = true;
		}
		
		private bool disposed = false; 
		private NameValueCollection headers = new NameValueCollection();
		private HttpCookieCollection cookieCollection = new HttpCookieCollection();

		private Stream outputStream;
		private string contentType;
		/// <summary>
		/// Set only by Redirect.
		/// </summary>
		private string url;
	}
}
