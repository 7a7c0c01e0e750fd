/*
 * Carries SAML protocol messages over the HTTP POST binding. Outgoing messages are Base64-encoded,
 * then either placed in hidden fields of an HTML form written to a response stream, or turned into
 * URL-encoded POST data. Incoming POSTs are read back from their form variables. Every send
 * overload ends in PostForm; the HttpResponse overloads first set the HTML content type and then
 * delegate to the Stream overload. Every receive overload checks that the method is POST and then
 * calls GetFormVariables with the expected field name; ReceiveMessage picks that name by probing
 * which field is present. Form target and template are read and written on SAMLForm, and each
 * public entry wraps exceptions outside the SAMLException family in SAMLBindingException.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Xml;

using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Exceptions;


namespace ComponentSpace.SAML2.Bindings
{
	/// <summary>
	/// The HTTP POST binding is used to exchange SAML messages via HTTP POST requests.
	/// The SAML message is sent as an XML form control. The form can optionally contain a RelayState form control.
	/// The RelayState is used as application/target state that must be maintained by the issuer.
	/// The target of the form must be set to the Identity Provider/Service Provider's Single Sign-On Service. This can be achieved using the HTMLFormTarget.
	/// </summary>
	public static class HTTPPostBinding
	{
		#region Thread Static Properties

		/// <summary>
		/// The HTML form target used when an actionURL is not specified.
		/// It specifies where to send the form data when the form is submitted.
		/// The default is "_self" implying the form should be submitted to the current frame.
		/// To submit the form to a new window, use "_blank".
		/// </summary>
		public static string HTMLFormTarget
		{
			// The value is stored by SAMLForm, not by this class, so this getter and setter only
			// forward to it and hold no state of their own.
			get { return SAMLForm.HTMLFormTarget; }
			set { SAMLForm.HTMLFormTarget = value; }
		}

		/// <summary>
		/// The HTML form template.
		/// </summary>
		public static string HTMLFormTemplate
		{
			// Forwards to SAMLForm in the same way as HTMLFormTarget.
			// CreateContentSecurityPolicyHashedScriptSource hashes this template, so replacing the
			// template makes any earlier hash stale.
			get { return SAMLForm.HTMLFormTemplate; }
			set { SAMLForm.HTMLFormTemplate = value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Create the hashed script source to allow for the content security policy when using the default form template.
		/// </summary>
		/// <returns>The hashed script-src value.</returns>
		public static string CreateContentSecurityPolicyHashedScriptSource()
		{
			// The script is taken from the template as it stands at the moment of the call and
			// then hashed. Call this again after changing HTMLFormTemplate; otherwise the policy
			// carries a hash of the old script, and a browser enforcing it would refuse to run the
			// form's script.
			return ContentSecurityPolicy.CreateHashedScriptSource(ContentSecurityPolicy.GetScript(HTMLFormTemplate));
		}

		/// <summary>
		/// Create the POST data for a SAML request.
		/// </summary>
		/// <param name="samlMessage">The SAML request.</param>
		/// <param name="relayState">Optional RelayState.</param>
		/// <returns>The POST data.</returns>
		public static string CreateRequestPostData(XmlElement samlMessage, string relayState)
		{
			// Both public creators share CreatePostData and differ only in the field name, which
			// tells the receiver whether to look for a request or a response.
			return CreatePostData(FormVariableNames.SAMLRequest, samlMessage, relayState);
		}

		/// <summary>
		/// Create the POST data for a SAML response.
		/// </summary>
		/// <param name="samlMessage">The SAML response.</param>
		/// <param name="relayState">Optional RelayState.</param>
		/// <returns>The POST data.</returns>
		public static string CreateResponsePostData(XmlElement samlMessage, string relayState)
		{
			return CreatePostData(FormVariableNames.SAMLResponse, samlMessage, relayState);
		}

		/// <summary>
		/// Send a SAML request by HTTP POST.
		/// </summary>
		/// <param name="stream">The response stream to send the request.</param>
		/// <param name="targetURL">The target URL.</param>
		/// <param name="samlMessage">The SAML request.</param>
		/// <param name="relayState">Optional RelayState.</param>
		public static void SendRequest(Stream stream, string targetURL, XmlElement samlMessage, string relayState)
		{
			try
			{
				// The guard keeps OuterXml and the string concatenation from running when verbose
				// logging is off. When logging is on, a null samlMessage fails here with a
				// NullReferenceException, which the catch below wraps as a binding failure.
				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Sending request over HTTP POST, targetURL=" + targetURL + ", samlMessage=" + samlMessage.OuterXml +
							", relayState=" + relayState);

				// Writes the whole HTML form to the stream. No Content-Type is set on this path,
				// so callers passing a raw stream must set that header themselves.
				PostForm(stream, FormVariableNames.SAMLRequest, targetURL, samlMessage, relayState);
                Diagnostics.Verbose("Request sent over HTTP POST.");
			}
			catch (SAMLException)
			{
				// Exceptions of the SAMLException family pass through unchanged so their message
				// is kept. Anything else, such as an I/O error from the stream, is wrapped in a
				// SAMLBindingException with the original as its inner exception.
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLBindingException("Failed to send request over HTTP POST.", exception);
			}
		}

		/// <summary>
		/// Send a SAML request by HTTP POST.
		/// </summary>
		/// <param name="httpResponse">The HTTP response used to send the request.</param>
		/// <param name="targetURL">The target URL.</param>
		/// <param name="samlMessage">The SAML request.</param>
		/// <param name="relayState">Optional RelayState.</param>
		public static void SendRequest(HttpResponseBase httpResponse, string targetURL, XmlElement samlMessage,
				string relayState)
		{
			// The header has to be added before anything is written to OutputStream, because once
			// output has been flushed the headers have already been sent.
			httpResponse.AddHeader(HeaderNames.ContentType, ContentTypes.TextHtmlUtf8);
			SendRequest(httpResponse.OutputStream, targetURL, samlMessage, relayState);
		}

		/// <summary>
		/// Send a SAML request by HTTP POST.
		/// </summary>
		/// <param name="httpResponse">The HTTP response used to send the request.</param>
		/// <param name="targetURL">The target URL.</param>
		/// <param name="samlMessage">The SAML request.</param>
		/// <param name="relayState">Optional RelayState.</param>
		public static void SendRequest(HttpResponse httpResponse, string targetURL, XmlElement samlMessage,
				string relayState)
		{
			// Same as the HttpResponseBase overload, so callers can send whether they hold the
			// System.Web abstraction or the concrete HttpResponse.
			httpResponse.AddHeader(HeaderNames.ContentType, ContentTypes.TextHtmlUtf8);
			SendRequest(httpResponse.OutputStream, targetURL, samlMessage, relayState);
		}

		/// <summary>
		/// Receive a SAML request by HTTP POST.
		/// </summary>
		/// <param name="httpRequest">The HTTP request containing the message.</param>
		/// <param name="samlMessage">The retrieved SAML request.</param>
		/// <param name="relayState">Optional RelayState.</param>
		public static void ReceiveRequest(HttpRequestBase httpRequest, out XmlElement samlMessage, out string relayState)
		{
			try
			{
				Diagnostics.Verbose("Receiving request over HTTP POST");
				Diagnostics.Verbose(httpRequest);

				// RequestType is compared with an exact, case-sensitive string. Any other method,
				// GET included, is rejected before any form field is read.
				if (httpRequest.RequestType != "POST")
				{
					throw new SAMLBindingException("The message is not an HTTP POST.");
				}

				// Reads and Base64-decodes the SAMLRequest field into samlMessage, and returns
				// RelayState as received, which may be null.
				GetFormVariables(httpRequest, FormVariableNames.SAMLRequest, out samlMessage, out relayState);

				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Received request over HTTP POST, samlMessage=" + samlMessage.OuterXml +
							", relayState=" + relayState);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLBindingException("Failed to receive request over HTTP POST.", exception);
			}
		}

		/// <summary>
		/// Receive a SAML request by HTTP POST.
		/// </summary>
		/// <param name="httpRequest">The HTTP request containing the message.</param>
		/// <param name="samlMessage">The retrieved SAML request.</param>
		/// <param name="relayState">Optional RelayState.</param>
		public static void ReceiveRequest(HttpRequest httpRequest, out XmlElement samlMessage, out string relayState)
		{
			try
			{
				Diagnostics.Verbose("Receiving request over HTTP POST");
				Diagnostics.Verbose(httpRequest);

				// Same checks as the HttpRequestBase overload, applied to the concrete
				// HttpRequest.
				if (httpRequest.RequestType != "POST")
				{
					throw new SAMLBindingException("The message is not an HTTP POST.");
				}

				GetFormVariables(httpRequest, FormVariableNames.SAMLRequest, out samlMessage, out relayState);

				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Received request over HTTP POST, samlMessage=" + samlMessage.OuterXml +
							", relayState=" + relayState);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLBindingException("Failed to receive request over HTTP POST.", exception);
			}
		}

		/// <summary>
		/// Send a SAML response by HTTP POST.
		/// </summary>
		/// <param name="stream">The response stream to send the response.</param>
		/// <param name="targetURL">The target URL.</param>
		/// <param name="samlMessage">The SAML response.</param>
		/// <param name="relayState">Optional RelayState.</param>
		public static void SendResponse(Stream stream, string targetURL, XmlElement samlMessage, string relayState)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Sending response over HTTP POST, targetURL=" + targetURL + ", samlMessage=" + samlMessage.OuterXml +
							", relayState=" + relayState);

				// Uses the SAMLResponse field name, so ReceiveResponse or ReceiveMessage on the
				// receiving side recognises the message as a response.
				PostForm(stream, FormVariableNames.SAMLResponse, targetURL, samlMessage, relayState);
                Diagnostics.Verbose("Response sent over HTTP POST.");
   			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLBindingException("Failed to send response over HTTP POST.", exception);
			}
		}

		/// <summary>
		/// Send a SAML response by HTTP POST.
		/// </summary>
		/// <param name="httpResponse">The HTTP response used to send the response.</param>
		/// <param name="targetURL">The target URL.</param>
		/// <param name="samlMessage">The SAML response.</param>
		/// <param name="relayState">Optional RelayState.</param>
		public static void SendResponse(HttpResponseBase httpResponse, string targetURL, XmlElement samlMessage,
				string relayState)
		{
			// The Content-Type is UTF-8 HTML because the body is a form page, not the SAML XML
			// itself.
			httpResponse.AddHeader(HeaderNames.ContentType, ContentTypes.TextHtmlUtf8);
			SendResponse(httpResponse.OutputStream, targetURL, samlMessage, relayState);
		}

		/// <summary>
		/// Send a SAML response by HTTP POST.
		/// </summary>
		/// <param name="httpResponse">The HTTP response used to send the response.</param>
		/// <param name="targetURL">The target URL.</param>
		/// <param name="samlMessage">The SAML response.</param>
		/// <param name="relayState">Optional RelayState.</param>
		public static void SendResponse(HttpResponse httpResponse, string targetURL, XmlElement samlMessage,
				string relayState)
		{
			httpResponse.AddHeader(HeaderNames.ContentType, ContentTypes.TextHtmlUtf8);
			SendResponse(httpResponse.OutputStream, targetURL, samlMessage, relayState);
		}

		/// <summary>
		/// Receive a SAML response by HTTP POST.
		/// </summary>
		/// <param name="httpRequest">The HTTP request containing the message.</param>
		/// <param name="samlMessage">The retrieved SAML response.</param>
		/// <param name="relayState">Optional RelayState.</param>
		public static void ReceiveResponse(HttpRequestBase httpRequest, out XmlElement samlMessage, out string relayState)
		{
			try
			{
				Diagnostics.Verbose("Receiving response over HTTP POST.");
				Diagnostics.Verbose(httpRequest);

				if (httpRequest.RequestType != "POST")
				{
					throw new SAMLBindingException("The message is not an HTTP POST.");
				}

				// Here the field looked up is SAMLResponse, so a POST carrying only SAMLRequest
				// fails with a missing-variable error.
				GetFormVariables(httpRequest, FormVariableNames.SAMLResponse, out samlMessage, out relayState);

				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Received response over HTTP POST, samlMessage=" + samlMessage.OuterXml +
							", relayState=" + relayState);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLBindingException("Failed to receive response over HTTP POST.", exception);
			}
		}

		/// <summary>
		/// Receive a SAML response by HTTP POST.
		/// </summary>
		/// <param name="httpRequest">The HTTP request containing the message.</param>
		/// <param name="samlMessage">The retrieved SAML response.</param>
		/// <param name="relayState">Optional RelayState.</param>
		public static void ReceiveResponse(HttpRequest httpRequest, out XmlElement samlMessage, out string relayState)
		{
			try
			{
				Diagnostics.Verbose("Receiving response over HTTP POST.");
				Diagnostics.Verbose(httpRequest);

				if (httpRequest.RequestType != "POST")
				{
					throw new SAMLBindingException("The message is not an HTTP POST.");
				}

				GetFormVariables(httpRequest, FormVariableNames.SAMLResponse, out samlMessage, out relayState);

				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Received response over HTTP POST, samlMessage=" + samlMessage.OuterXml +
							", relayState=" + relayState);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLBindingException("Failed to receive response over HTTP POST.", exception);
			}
		}

		/// <summary>
		/// Receive a SAML request or response by HTTP POST.
		/// </summary>
		/// <param name="httpRequest">The HTTP request containing the message.</param>
		/// <param name="samlMessage">The retrieved SAML request.</param>
		/// <param name="relayState">Optional RelayState.</param>
		/// <param name="isRequest">true if the message is a request, otherwise false.</param>
		public static void ReceiveMessage(HttpRequestBase httpRequest, out XmlElement samlMessage, out string relayState,
				out bool isRequest)
		{
            // This method has no wrapping try, unlike the other receivers. Errors raised here
            // reach the caller as thrown, while those from ReceiveRequest or ReceiveResponse have
            // already been wrapped there.
            Diagnostics.Verbose("Determining HTTP POST message type");

			if (httpRequest.RequestType != "POST")
			{
				throw new SAMLBindingException("The message is not an HTTP POST.");
			}

			// SAMLRequest is probed first, so a POST carrying both fields is treated as a request
			// and SAMLResponse is ignored. The value decoded here is discarded, and ReceiveRequest
			// reads the field again. Example: with SAMLRequest empty and SAMLResponse non-empty,
			// IsNullOrEmpty is true for the first field, so the response branch runs.
			if (!string.IsNullOrEmpty(SAMLHTTP.GetDecodedFormVariableValue(httpRequest, FormVariableNames.SAMLRequest)))
			{
				isRequest = true;
				ReceiveRequest(httpRequest, out samlMessage, out relayState);
			}
			else if (!string.IsNullOrEmpty(SAMLHTTP.GetDecodedFormVariableValue(httpRequest, FormVariableNames.SAMLResponse)))
			{
				isRequest = false;
				ReceiveResponse(httpRequest, out samlMessage, out relayState);
			}
			else
			{
				// The request is logged before throwing, so the verbose log shows which fields did
				// arrive.
				Diagnostics.Verbose(httpRequest);
				throw new SAMLBindingException("No SAML message form variable in HTTP POST");
			}
		}

		/// <summary>
		/// Receive a SAML request or response by HTTP POST.
		/// </summary>
		/// <param name="httpRequest">The HTTP request containing the message.</param>
		/// <param name="samlMessage">The retrieved SAML request.</param>
		/// <param name="relayState">Optional RelayState.</param>
		/// <param name="isRequest">true if the message is a request, otherwise false.</param>
		public static void ReceiveMessage(HttpRequest httpRequest, out XmlElement samlMessage, out string relayState,
				out bool isRequest)
		{
            Diagnostics.Verbose("Determining HTTP POST message type");

			if (httpRequest.RequestType != "POST")
			{
				throw new SAMLBindingException("The message is not an HTTP POST.");
			}

			// Same selection as the HttpRequestBase overload: a field counts as present only when
			// its decoded value is non-empty.
			if (!string.IsNullOrEmpty(SAMLHTTP.GetDecodedFormVariableValue(httpRequest, FormVariableNames.SAMLRequest)))
			{
				isRequest = true;
				ReceiveRequest(httpRequest, out samlMessage, out relayState);
			}
			else if (!string.IsNullOrEmpty(SAMLHTTP.GetDecodedFormVariableValue(httpRequest, FormVariableNames.SAMLResponse)))
			{
				isRequest = false;
				ReceiveResponse(httpRequest, out samlMessage, out relayState);
			}
			else
			{
				Diagnostics.Verbose(httpRequest);
				throw new SAMLBindingException("No SAML message form variable in HTTP POST.");
			}
		}

		#endregion

		#region Private Methods

		// Send the request or response in a form.
		private static void PostForm(Stream stream, string messageFormVariableName, string targetURL, XmlElement samlMessage, string relayState)
		{
			try
			{
				// A new SAMLForm is created on every call, so hidden controls from one message
				// never carry over into another.
				SAMLForm samlForm = new SAMLForm();
			    
				samlForm.ActionURL = targetURL;

				samlForm.AddHiddenControl(messageFormVariableName, SAML.ToBase64String(samlMessage));

				// Only null leaves RelayState out; an empty string still adds a RelayState control
				// with an empty value.
				if (relayState != null)
				{
					samlForm.AddHiddenControl(FormVariableNames.RelayState, relayState);
				}

				if (Diagnostics.VerboseEnabled)
					Diagnostics.Verbose("Sending form by HTTP Post: " + samlForm.ToString());

				// Nothing reaches the stream until this point, so a failure while building the
				// form leaves the stream untouched.
				samlForm.Write(stream);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				// Errors outside the SAMLException family, whether from building or from writing
				// the form, are wrapped here before the public senders see them.
				throw new SAMLBindingException("Failed to send SAML message in posted form.", exception);
			}
		}

		// Get the form variables.
		private static void GetFormVariables(HttpRequestBase httpRequest, string messageFormVariableName,
				out XmlElement samlMessage, out string relayState)
		{
			string samlMessageEncoded = SAMLHTTP.GetDecodedFormVariableValue(httpRequest, messageFormVariableName);

			// A missing field and an empty field are both rejected, so decoding never runs on
			// empty input. The message of the thrown exception names the field that was expected.
			if (string.IsNullOrEmpty(samlMessageEncoded))
			{
				throw new SAMLBindingException("The form is missing the variable " + messageFormVariableName);
			}

			// Base64 decoding and XML parsing are left to SAML.FromBase64String. Any exception it
			// raises propagates to the public receiver, which wraps it unless it is already a
			// SAMLException.
			samlMessage = SAML.FromBase64String(samlMessageEncoded);
			
			if (Diagnostics.VerboseEnabled)
				Diagnostics.Verbose(string.Format("Received SAML message: {0}", samlMessage.OuterXml));

			// RelayState is optional and is returned exactly as GetDecodedFormVariableValue gives
			// it, with no emptiness check, so callers must handle a missing value.
			relayState = SAMLHTTP.GetDecodedFormVariableValue(httpRequest, FormVariableNames.RelayState);
		}

		// Get the form variables.
		private static void GetFormVariables(HttpRequest httpRequest, string messageFormVariableName,
				out XmlElement samlMessage, out string relayState)
		{
			// Mirrors the HttpRequestBase version for the concrete HttpRequest; keep the two in
			// step when changing either one.
			string samlMessageEncoded = SAMLHTTP.GetDecodedFormVariableValue(httpRequest, messageFormVariableName);

			if (string.IsNullOrEmpty(samlMessageEncoded))
			{
				throw new SAMLBindingException("The form is missing the variable " + messageFormVariableName);
			}

			samlMessage = SAML.FromBase64String(samlMessageEncoded);
			
			if (Diagnostics.VerboseEnabled)
				Diagnostics.Verbose(string.Format("Received SAML message: {0}", samlMessage.OuterXml));

			relayState = SAMLHTTP.GetDecodedFormVariableValue(httpRequest, FormVariableNames.RelayState);
		}

		// Create the POST data.
		private static string CreatePostData(string messageFormVariableName, XmlElement samlMessage, string relayState)
		{
			// Build the POST data.
			StringBuilder stringBuilder = new StringBuilder();

			// The Base64 text is URL-encoded because its '+', '/' and '=' characters have meaning
			// in form-encoded data; left unencoded, '+' would decode as a space. Example: with
			// relayState "abc" the result is "SAMLRequest=" followed by the encoded message, then
			// "&RelayState=abc".
			stringBuilder.AppendFormat("{0}={1}", messageFormVariableName,
					HttpUtility.UrlEncode(SAML.ToBase64String(samlMessage)));

			// As in PostForm, only null leaves RelayState out; an empty string produces a trailing
			// "&RelayState=".
			if (relayState != null)
			{
				stringBuilder.AppendFormat("&{0}={1}", FormVariableNames.RelayState, HttpUtility.UrlEncode(relayState));
			}

			return stringBuilder.ToString();
		}

		#endregion


		#region Form Variable Names

		private static class FormVariableNames
		{
			/// <summary>
			/// These are the standard SAML HTTP POST binding field names, and the other party looks
			/// for them exactly as written, so renaming them breaks interoperability.
			/// </summary>
			public const string SAMLRequest = "SAMLRequest";
			public const string SAMLResponse = "SAMLResponse";
			public const string RelayState = "RelayState";
		}

		#endregion

		#region Header Names

		private static class HeaderNames
		{
			public const string ContentType = "Content-Type";
		}

		#endregion

		#region Content Types

		private static class ContentTypes
		{
			/// <summary>
			/// Declares UTF-8 so the browser decodes the generated form page with the same encoding
			/// it was written in.
			/// </summary>
			public const string TextHtmlUtf8 = "text/html; charset=utf-8";
		}

		#endregion
	}
}
