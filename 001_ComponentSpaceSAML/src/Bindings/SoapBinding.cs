/*
 * Moves SAML messages over HTTP inside SOAP envelopes. ToSoap wraps a message in an Envelope and
 * Body for the configured SOAP version. FromSoap checks an envelope against that same version and
 * takes out the first element in its Body. Send builds the envelope, posts it, loads the reply and
 * runs it through FromSoap. The SoapVersion property is the only state and is read on every call,
 * so wrapping and unwrapping must use the same version.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace ComponentSpace.SAML.Bindings
{
	/// <summary>
	/// Class implementing the SAML binding over HTTP with SOAP.
	/// </summary>
	public class SoapBinding
	{
		/// <summary>
		/// The default content type action header.
		/// </summary>
		public const string SoapActionHeader = "SOAPAction";

		/// <summary>
		/// The default content type action value.
		/// </summary>
		public const string SoapActionValue = "http://oasis-open.org/committees/security";

		/// <summary>
		/// Selects both the prefix and the namespace URI; it is never checked when set, so a value
		/// outside the two versions throws only when a message is built or read.
		/// </summary>
		private SoapVersion soapVersion;

		private static string GetSoapPrefix(SoapVersion soapVersion)
		{
			switch(soapVersion)
			{
				case SoapVersion.SOAPv11:
					return SOAP.Prefixes.SOAPv11;
				case SoapVersion.SOAPv12:
					return SOAP.Prefixes.SOAPv12;
				default:
					throw new SAMLSerializationException("Invalid SOAP version number.");
			}
		}

		private static string GetSoapNamespaceURI(SoapVersion soapVersion)
		{
			switch (soapVersion)
			{
				case SoapVersion.SOAPv11:
					return SOAP.NamespaceURIs.SOAPv11;
				case SoapVersion.SOAPv12:
					return SOAP.NamespaceURIs.SOAPv12;
				default:
					throw new SAMLSerializationException("Invalid SOAP version number.");
			}
		}

		/// <summary>
		/// Only the root's local name and namespace are compared, so a SOAP 1.1 envelope fails this
		/// check when the version is SOAP 1.2, and the other way round.
		/// </summary>
		public static bool IsValid(XmlElement xmlElement, SoapVersion soapVersion)
		{
			return xmlElement.LocalName.Equals(SOAP.ElementNames.Envelope) &&
				   xmlElement.NamespaceURI.Equals(GetSoapNamespaceURI(soapVersion));
		}

		public SoapBinding()
		{
			License.CheckLicense();
		}

		/// <summary>
		/// Get or set the SOAP version.
		/// </summary>
		public SoapVersion SoapVersion
		{
			get { return soapVersion; }
			set { soapVersion = value; }
		}

		/// <summary>
		/// Create a SOAP message containing a SAMLmessage.
		/// </summary>
		/// <param name="samlMessage">The SAML message to be embedded in the SOAP message.</param>
		/// <returns>The SOAP message.</returns>
		public XmlElement ToSoap(XmlElement samlMessage)
		{
			XmlDocument xmlDocument = Xml.CreateDocument();
			XmlElement soapMessage = ToSoap(samlMessage, xmlDocument);
			// Appending makes the envelope the new document's root; the two-argument form leaves
			// that step to the caller.
			xmlDocument.AppendChild(soapMessage);
			return soapMessage;
		}

		/// <summary>
		/// Create a SOAP message containing a SAMLmessage.
		/// </summary>
		/// <param name="samlMessage">The SAML message to be embedded in the SOAP message.</param>
		/// <param name="xmlDocument">The XML document to use when generating the SOAP message.</param>
		/// <returns>The SOAP message.</returns>
		public XmlElement ToSoap(XmlElement samlMessage, XmlDocument xmlDocument)
		{
			string soapPrefix = GetSoapPrefix(soapVersion);
			string soapNamespaceURI = GetSoapNamespaceURI(soapVersion);
			XmlElement soapMessage = xmlDocument.CreateElement(soapPrefix, SOAP.ElementNames.Envelope, soapNamespaceURI);
			XmlElement soapBody = xmlDocument.CreateElement(soapPrefix, SOAP.ElementNames.Body, soapNamespaceURI);
			soapMessage.AppendChild(soapBody);
			// ImportNode with deep=true copies the SAML message into xmlDocument, so the caller's
			// element is left where it is and unchanged.
			soapBody.AppendChild(xmlDocument.ImportNode(samlMessage, true));

			return soapMessage;
		}

		/// <summary>
		/// Extract the SAML message (request or response) from the SOAP message.
		/// </summary>
		/// <param name="soapMessage">The SOAP message containing the SAML message.</param>
		/// <returns>The SAML message.</returns>
		public XmlElement FromSoap(XmlElement soapMessage)
		{
			if (!IsValid(soapMessage, soapVersion))
				throw new SAMLSerializationException("The XML is not a SOAP message.");

			string soapNamespaceURI = GetSoapNamespaceURI(soapVersion);
			StringBuilder xpath = new StringBuilder();
			// The XPath tests local-name() and namespace-uri() directly, so no XmlNamespaceManager
			// is needed; it matches only direct children of the envelope.
			xpath.AppendFormat("*[local-name(.) = '{0}' and namespace-uri(.) = '{1}']", SOAP.ElementNames.Body, soapNamespaceURI);

			XmlElement soapBody = soapMessage.SelectSingleNode(xpath.ToString()) as XmlElement;

			if (soapBody == null)
				throw new SAMLSerializationException("The SOAP body is missing.");

			// "*" picks the first child element of the Body; any further elements in the Body are
			// ignored.
			XmlElement samlMessage = soapBody.SelectSingleNode("*") as XmlElement;

			if (samlMessage == null)
				throw new SAMLSerializationException("The SOAP body is empty.");

			// The element returned is the one produced by
			// XmlSignature.PrepareForSignatureVerification, not necessarily the node that was
			// found in the Body.
			samlMessage = XmlSignature.PrepareForSignatureVerification(samlMessage);

			return samlMessage;
		}

		/// <summary>
		/// Send a SAML request wrapped in a SOAP request to the specified destination.
		/// </summary>
		/// <param name="destinationAddress">The destination URL of the SAML responder.</param>
		/// <param name="samlMessage">The SAML message to send.</param>
		/// <returns>The SAML response (response or artifact resolve response) extracted from the SOAP response.</returns>
		public XmlElement Send(string destinationAddress, XmlElement samlMessage)
		{
			try
			{
				// WebRequest.Create chooses the request type from the URL's scheme; an invalid or
				// unsupported address throws here and is wrapped like any other failure.
				WebRequest webRequest = WebRequest.Create(destinationAddress);
				return Send(webRequest, samlMessage);
			}
			catch (Exception exception)
			{
				throw new SAMLProtocolException("Failed to send SAML request over SOAP.", exception);
			}
		}

		/// <summary>
		/// Send a SAML request wrapped in a SOAP request to the specified destination.
		/// </summary>
		/// <param name="webRequest">The web request.</param>
		/// <param name="samlMessage">The SAML message to send.</param>
		/// <returns>The SAML response (response or artifact resolve response) extracted from the SOAP response.</returns>
		public XmlElement Send(WebRequest webRequest, XmlElement samlMessage)
		{
			try
			{
				XmlDocument xmlDocument = Xml.CreateDocument();
				XmlElement soapMessage = ToSoap(samlMessage, xmlDocument);
				xmlDocument.AppendChild(soapMessage);

				if (Diagnostics.TraceEnabled)
					Diagnostics.Trace("Sending SOAP request message: " + xmlDocument.OuterXml);

				// The method and headers are set before GetRequestStream is called, since
				// WebRequest does not allow them to change once the request stream has been
				// opened.
				webRequest.Method = "POST";
				webRequest.ContentType = "text/xml";
				webRequest.Headers.Add(SoapActionHeader, SoapActionValue);

				// Write the request content.
				using (Stream requestStream = webRequest.GetRequestStream())
				{
					xmlDocument.Save(requestStream);
				}

				// Read the response content.
				using (WebResponse webResponse = webRequest.GetResponse())
				{
					using(StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
					{
						// Read and validate the response.
						string xml = streamReader.ReadToEnd();

						if (Diagnostics.TraceEnabled)
							Diagnostics.Trace("Received SOAP response message: " + xml);

						// Clearing the resolver stops LoadXml from fetching external resources,
						// such as a DTD referenced by the response. The same document that held
						// the request is reused, and LoadXml replaces its content.
						xmlDocument.XmlResolver = null;
						xmlDocument.LoadXml(xml);
					}
				}

				soapMessage = xmlDocument.DocumentElement;

				// Every failure, from sending, parsing or unwrapping, is rethrown as
				// SAMLProtocolException with the original as the inner exception.
				return FromSoap(soapMessage);
			}
			catch (Exception exception)
			{
				throw new SAMLProtocolException("Failed to send SAML request over SOAP.", exception);
			}
		}
	}
}
