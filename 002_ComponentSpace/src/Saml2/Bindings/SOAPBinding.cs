/*
 * Moves SAML messages over SOAP in both directions. As a client it wraps a message in a SOAP
 * envelope, posts it, then parses and unwraps the reply. As a server it reads an envelope from the
 * request body and unwraps it, and it writes wrapped responses to the HTTP response. The
 * string-URL send overload only creates the WebRequest and hands it to the WebRequest overload,
 * which does the real work. The receive and send methods each have an
 * HttpRequestBase/HttpResponseBase form and an HttpRequest/HttpResponse form with identical
 * bodies, so a change to one must be copied to its twin.
 */
using System;
using System.Xml;
using System.Web;
using System.IO;
using System.Net;

using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Bindings
{
	public static class SOAPBinding
	{
		public static XmlElement SendRequestReceiveResponse(
			string destinationURL,
			XmlElement samlMessage)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(String.Format("Sending request over SOAP, destinationURL={0}, samlMessage={1}",
						destinationURL,
						samlMessage.OuterXml));
				}

				// WebRequest.Create chooses the request class from the URL scheme and throws for a
				// malformed or unsupported URL; that exception is caught below and wrapped in
				// SAMLBindingException.
				XmlElement responseMessage = SendRequestReceiveResponse(WebRequest.Create(destinationURL), samlMessage);

				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(String.Format("Received response over SOAP, responseMessage={0}",
						responseMessage.OuterXml));
				}

				return responseMessage;
			}
			catch (SAMLException)
			{
				// Library exceptions are rethrown as they are so they are not wrapped a second
				// time; every other exception becomes a SAMLBindingException carrying it as the
				// inner exception.
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to send/receive SAML request/response over SOAP.", e);
			}
		}

		/// <summary>
		/// Method, ContentType and the SOAPAction header are set here, so they overwrite any values
		/// the caller gave them; other settings on the passed request are kept.
		/// </summary>
		public static XmlElement SendRequestReceiveResponse(
			WebRequest webRequest,
			XmlElement samlMessage)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(String.Format("Sending request over SOAP, samlMessage={0}",
						samlMessage.OuterXml));
				}

				// Wrap the SAML message in a SOAP envelope.
				XmlDocument soapMessageDocument = Xml.CreateDocument();

				XmlElement soapMessageElement = SOAP.ToSoap(samlMessage, soapMessageDocument);
				// ToSoap is given soapMessageDocument so the envelope element belongs to that
				// document; AppendChild throws if a node from another document is appended.
				soapMessageDocument.AppendChild(soapMessageElement);

				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose("Sending SOAP request: " + soapMessageDocument.OuterXml);
				}

				// These must be set before GetRequestStream below, because request headers cannot
				// be changed once the request stream has been obtained.
				webRequest.Method = "POST";
				webRequest.ContentType = "text/xml";
				webRequest.Headers.Add("SOAPAction", "http://oasis-open.org/committees/security");

				// Send the SOAP message to the IDP.
				using (Stream requestStream = webRequest.GetRequestStream())
				{
					// Leaving the using block closes the request stream, which completes the body
					// before GetResponse sends the request and waits for the reply.
					soapMessageDocument.Save(requestStream);
				}

				// Get the SOAP response.
				using (WebResponse webResponse = webRequest.GetResponse())
				{
					using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
					{
						string soapResponseAsString = streamReader.ReadToEnd();

						if (Diagnostics.VerboseEnabled)
						{
							Diagnostics.Verbose("Received SOAP response: " + soapResponseAsString);
						}

						// The request document is no longer needed, so the variable is reused for
						// the parsed response.
						soapMessageDocument = Xml.LoadDocument(soapResponseAsString);
					}
				}

				soapMessageElement = soapMessageDocument.DocumentElement;

				// Unwrap the SAML message from the SOAP envelope.
				XmlElement responseMessage = SOAP.FromSoap(soapMessageElement);

				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(String.Format("Received response over SOAP, responseMessage={0}",
						responseMessage.OuterXml));
				}

				return responseMessage;
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to send/receive SAML request/response over SOAP.", e);
			}
		}

		/// <summary>
		/// Reads the whole request body as one string and parses it; a parse or unwrap failure ends
		/// up as a SAMLBindingException unless it is already a library exception.
		/// </summary>
		public static XmlElement ReceiveRequest(HttpRequestBase httpRequest)
		{
			try
			{
				Diagnostics.Verbose("Receiving request over SOAP");
				Diagnostics.Verbose(httpRequest);

				// Get the request message.
				using (StreamReader streamReader = new StreamReader(httpRequest.InputStream))
				{
					string soapMessageAsString = streamReader.ReadToEnd();

					if (Diagnostics.VerboseEnabled)
					{
						Diagnostics.Verbose("Received SOAP request: " + soapMessageAsString);
					}

					XmlDocument soapMessageDocument = Xml.LoadDocument(soapMessageAsString);

					// Unwrap the SAML message from the SOAP envelope.
					XmlElement samlMessage = SOAP.FromSoap(soapMessageDocument.DocumentElement);

					if (Diagnostics.VerboseEnabled)
					{
						Diagnostics.Verbose(String.Format("Received request over SOAP, samlMessage={0}",
							samlMessage.OuterXml));
					}

					return samlMessage;
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to receive request over SOAP.", e);
			}
		}

		/// <summary>
		/// Same steps as the HttpRequestBase overload, for the concrete HttpRequest type.
		/// </summary>
		public static XmlElement ReceiveRequest(HttpRequest httpRequest)
		{
			try
			{
				Diagnostics.Verbose("Receiving request over SOAP");
				Diagnostics.Verbose(httpRequest);

				// Get the request message.
				using (StreamReader streamReader = new StreamReader(httpRequest.InputStream))
				{
					string soapMessageAsString = streamReader.ReadToEnd();

					if (Diagnostics.VerboseEnabled)
					{
						Diagnostics.Verbose("Received SOAP request: " + soapMessageAsString);
					}

					XmlDocument soapMessageDocument = Xml.LoadDocument(soapMessageAsString);

					// Unwrap the SAML message from the SOAP envelope.
					XmlElement samlMessage = SOAP.FromSoap(soapMessageDocument.DocumentElement);

					if (Diagnostics.VerboseEnabled)
					{
						Diagnostics.Verbose(String.Format("Received request over SOAP, samlMessage={0}",
							samlMessage.OuterXml));
					}

					return samlMessage;
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to receive request over SOAP.", e);
			}
		}

		public static void SendResponse(HttpResponseBase httpResponse, XmlElement samlMessage)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(String.Format("Sending response over SOAP, samlMessage={0}",
						samlMessage.OuterXml));
				}

				// Wrap the SAML message in a SOAP envelope.
				XmlElement soapMessageElement = SOAP.ToSoap(samlMessage);

				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose("Sending SOAP response: " + soapMessageElement.OuterXml);
				}

				// Content type and header are set before any body bytes are written to the output
				// stream.
				httpResponse.ContentType = "text/xml";
				httpResponse.AddHeader("SOAPAction", "http://oasis-open.org/committees/security");
				soapMessageElement.OwnerDocument.Save(httpResponse.OutputStream);

				// Closing the output stream ends the body, so the caller cannot write more to this
				// response afterwards.
				httpResponse.OutputStream.Close();

				Diagnostics.Verbose("Response sent over SOAP.");
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to send response over SOAP.", e);
			}
		}

		/// <summary>
		/// Same steps as the HttpResponseBase overload, for the concrete HttpResponse type.
		/// </summary>
		public static void SendResponse(HttpResponse httpResponse, XmlElement samlMessage)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(String.Format("Sending response over SOAP, samlMessage={0}",
						samlMessage.OuterXml));
				}

				// Wrap the SAML message in a SOAP envelope.
				XmlElement soapMessageElement = SOAP.ToSoap(samlMessage);

				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose("Sending SOAP response: " + soapMessageElement.OuterXml);
				}

				httpResponse.ContentType = "text/xml";
				httpResponse.AddHeader("SOAPAction", "http://oasis-open.org/committees/security");
				soapMessageElement.OwnerDocument.Save(httpResponse.OutputStream);

				httpResponse.OutputStream.Close();

				Diagnostics.Verbose("Response sent over SOAP.");
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to send response over SOAP.", e);
			}
		}
	}
}
