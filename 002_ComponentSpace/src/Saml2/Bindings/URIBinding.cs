/*
 * Carries a SAML message by reference. The requester sends only an identifier as the ID query
 * parameter of a GET and gets back the message XML as the plain response body, with no SOAP
 * envelope. The responder reads that identifier from the query string and later writes the
 * referenced message document as the body. ReceiveID and SendResponse each have a
 * HttpRequestBase/HttpResponseBase twin and a HttpRequest/HttpResponse twin with identical bodies.
 * Library exceptions pass through, and anything else becomes a SAMLBindingException.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Collections.Specialized;
using System.Web;

using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Bindings
{
	public static class URIBinding
	{
		/// <summary>
		/// The parameter name is shared by the sending and receiving methods so both sides agree on
		/// it.
		/// </summary>
		private static class QueryNames
		{
			public const string ID = "ID";
		}

		public static XmlElement SendIDReceiveResponse(string destinationURL, string id)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(String.Format("Sending identifier over URI, destinationURL={0}, id={1}",
						destinationURL,
						id));
				}

				NameValueCollection queryParameters = new NameValueCollection();
				queryParameters.Add(QueryNames.ID, id);

				// The identifier travels only in the URL; the GET has no body.
				WebRequest webRequest = WebRequest.Create(SAMLHTTP.CreateURL(destinationURL, queryParameters));
				webRequest.Method = "GET";

				// Get the SAML response.
				using (WebResponse httpResponse = webRequest.GetResponse())
				{
					using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
					{
						string responseAsString = streamReader.ReadToEnd();

						if (Diagnostics.VerboseEnabled)
						{
							Diagnostics.Verbose("Received SAML response: " + responseAsString);
						}

						// The body is parsed as a bare SAML element, and its root is returned
						// without any unwrapping.
						XmlElement samlResponse = Xml.LoadDocument(responseAsString).DocumentElement;

						if (Diagnostics.VerboseEnabled)
						{
							Diagnostics.Verbose(String.Format("Received response over URI, samlMessage={0}",
								samlResponse.OuterXml));
						}

						return samlResponse;
					}
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to send identifier/receive response over URI.", e);
			}
		}

		public static string ReceiveID(HttpRequestBase httpRequest)
		{
			try
			{
				Diagnostics.Verbose("Receiving identifier over URI");
				Diagnostics.Verbose(httpRequest);

				// Get the ID.
				string id = SAMLHTTP.GetDecodedQueryStringValue(httpRequest, QueryNames.ID);

				// Both a missing ID parameter and an empty value, as in "?ID=", end here.
				if (String.IsNullOrEmpty(id))
				{
					throw new SAMLBindingException("The query string is missing ID");
				}

				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(String.Format("Received identifier over URI, id={0}",
						id));
				}

				return id;
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to receive identifier over URI.", e);
			}
		}

		/// <summary>
		/// Same steps as the HttpRequestBase overload, for the concrete HttpRequest type.
		/// </summary>
		public static string ReceiveID(HttpRequest httpRequest)
		{
			try
			{
				Diagnostics.Verbose("Receiving identifier over URI");
				Diagnostics.Verbose(httpRequest);

				// Get the ID.
				string id = SAMLHTTP.GetDecodedQueryStringValue(httpRequest, QueryNames.ID);

				if (String.IsNullOrEmpty(id))
				{
					throw new SAMLBindingException("The query string is missing ID");
				}

				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(String.Format("Received identifier over URI, id={0}",
						id));
				}

				return id;
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to receive identifier over URI.", e);
			}
		}

		public static void SendResponse(HttpResponseBase httpResponse, XmlElement samlMessage)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(String.Format("Sending response over URI, samlMessage={0}",
						samlMessage.OuterXml));
				}

				// The whole owner document of samlMessage is written, so if samlMessage sits
				// inside a larger document the larger document is sent; closing the stream then
				// ends the body.
				samlMessage.OwnerDocument.Save(httpResponse.OutputStream);

				httpResponse.OutputStream.Close();

				Diagnostics.Verbose("Sent response over URI");
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to send response over URI.", e);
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
					Diagnostics.Verbose(String.Format("Sending response over URI, samlMessage={0}",
						samlMessage.OuterXml));
				}

				samlMessage.OwnerDocument.Save(httpResponse.OutputStream);

				httpResponse.OutputStream.Close();

				Diagnostics.Verbose("Sent response over URI");
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to send response over URI.", e);
			}
		}
	}
}
