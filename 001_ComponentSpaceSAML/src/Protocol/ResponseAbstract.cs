/*
 * Holds the header fields shared by SAML response messages: the response ID, InResponseTo, the
 * version numbers, the issue instant, the recipient and the signature element. A new instance gets
 * a fresh ID, version 1.1 and the current UTC time. An instance read from XML takes only the
 * attributes that are present. Unlike the request base class, it reads no child element other than
 * the signature, leaving the Status and assertions to Response. ToXml writes the fields onto a
 * placeholder element, and Response copies that element's attributes and children onto its real
 * element.
 */
#pragma warning disable 1591

using System;
using System.Xml;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Provides an abstract base class for all SAML response messages.
	/// </summary>
	/// <remarks>
	/// The assertions inside the SAML v1.1 response message must be serialized first before
	/// validating the signature of the response message. We firstly need to read the header
	/// information to validate the message.
	/// </remarks>
	public abstract class ResponseAbstract
	{
		private string responseID;
		/// <summary>
		/// Null for a new response and when the attribute is absent; ToXml leaves out the
		/// InResponseTo attribute while the field is null.
		/// </summary>
		private string inResponseTo;
		private int majorVersion;
		private int minorVersion;
		private DateTime issueInstant;
		/// <summary>
		/// Treated the same way as inResponseTo: the Recipient attribute is written only when this
		/// field is not null.
		/// </summary>
		private string recipient;
		private XmlElement xmlSignature;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ResponseAbstract()
		{
            License.CheckLicense();

			// Only the parameterless constructor makes an ID. Reading XML that has no ResponseID
			// attribute leaves the field null.
			responseID = SAML.CreateID();
			majorVersion = 1;
			minorVersion = 1;
			issueInstant = DateTime.UtcNow;
		}

		/// <summary>
		/// Construct from XML.
		/// </summary>
		/// <remarks>
		/// The XML element represents the XML element header.
		/// The assertions are serialized after the signature is validated.
		/// </remarks>
		/// <param name="xmlElement">The XML element.</param>
		public ResponseAbstract(XmlElement xmlElement)
		{
            License.CheckLicense();

			// Start reading the attributes.
			if (xmlElement.HasAttribute("ResponseID"))
				responseID = xmlElement.GetAttribute("ResponseID").Trim();

			if (xmlElement.HasAttribute("InResponseTo"))
				inResponseTo = xmlElement.GetAttribute("InResponseTo").Trim();

			// A version absent from the XML stays at 0, not 1. A non-integer value such as "1.x"
			// stops parsing with a SAMLSerializationException that wraps the conversion error.
			try
			{
				if (xmlElement.HasAttribute("MajorVersion"))
					majorVersion = Convert.ToInt32(xmlElement.GetAttribute("MajorVersion").Trim());

				if (xmlElement.HasAttribute("MinorVersion"))
					minorVersion = Convert.ToInt32(xmlElement.GetAttribute("MinorVersion").Trim());
			}
			catch (Exception exception)
			{
				throw new SAMLSerializationException("Failed to convert version number to an integer.", exception);
			}

			if (xmlElement.HasAttribute("IssueInstant"))
				issueInstant = SAML.ToDateTime(xmlElement.GetAttribute("IssueInstant").Trim());

			if (xmlElement.HasAttribute("Recipient"))
				recipient = xmlElement.GetAttribute("Recipient").Trim();

			// The signature is the only child element that this class reads.
			xmlSignature = XmlSignature.GetSignatureElement(xmlElement);
		}
		
		/// <summary>
		/// Get or set the response ID.
		/// </summary>
		public string ResponseID
		{
			get {return responseID;}
			set {responseID = value;}
		}

		/// <summary>
		/// Get or set the in response to.
		/// </summary>
		public string InResponseTo
		{
			get {return inResponseTo;}
			set {inResponseTo = value;}
		}

		/// <summary>
		/// Get or set the major version.
		/// </summary>
		public int MajorVersion
		{
			get {return majorVersion;}
			set {majorVersion = value;}
		}

		/// <summary>
		/// Get or set the minor version.
		/// </summary>
		public int MinorVersion
		{
			get {return minorVersion;}
			set {minorVersion = value;}
		}

		/// <summary>
		/// Get or set the issue instant.
		/// </summary>
		public DateTime IssueInstant
		{
			get {return issueInstant;}
			set {issueInstant = value;}
		}

		/// <summary>
		/// Get or set the recipient.
		/// </summary>
		public string Recipient
		{
			get {return recipient;}
			set {recipient = value;}
		}
		
		/// <summary>
		/// Get or set the signature element.
		/// </summary>
		public XmlElement Signature
		{
			get {return xmlSignature;}
			set {xmlSignature = value;}
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlDocument">The owner XML document.</param>
		/// <returns>A XML element representing the object.</returns>
		public virtual XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("temp");
			// ResponseID is written on every call, unlike InResponseTo and Recipient, which are
			// written only when they are not null.
			xmlElement.SetAttribute("ResponseID", responseID);

			if (inResponseTo != null)
				xmlElement.SetAttribute("InResponseTo", inResponseTo);

			xmlElement.SetAttribute("MajorVersion", majorVersion.ToString());
			xmlElement.SetAttribute("MinorVersion", minorVersion.ToString());
			xmlElement.SetAttribute("IssueInstant", SAML.ToDateTimeString(issueInstant));

			if (recipient != null)
				xmlElement.SetAttribute("Recipient", recipient);
	
			// The signature is the only child the placeholder can get, and it is deep-imported
			// into the target document.
			if (xmlSignature != null)
				xmlElement.AppendChild(xmlDocument.ImportNode(xmlSignature, true));

			return xmlElement;
		}
	}
}
#pragma warning restore 1591
