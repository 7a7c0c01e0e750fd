/*
 * Holds the header fields shared by SAML v1.1 requests: the request ID, the version numbers, the
 * issue instant, the RespondWith values and any signature element. A new instance gets a fresh ID,
 * version 1.1 and the current UTC time. An instance read from XML takes only the attributes that
 * are present and leaves the rest at their field defaults: a null ID, versions of 0 and
 * DateTime.MinValue. ToXml writes these fields onto a placeholder element, and Request copies that
 * element onto its real one.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Provides an abstract base class for all SAML v1.1 request messages.
	/// </summary>
	public abstract class RequestAbstract
	{
		private string requestID;
		private int majorVersion;
		private int minorVersion;
		private DateTime issueInstant;
		private XmlElement xmlSignature;
		/// <summary>
		/// Initialised at the field so that both constructors start with an empty list.
		/// </summary>
		private IList<RespondWith> respondWiths = new List<RespondWith>();

		/// <summary>
		/// Default constructor.
		/// </summary>
		public RequestAbstract()
		{
            License.CheckLicense();

			// Only the parameterless constructor makes an ID. Signing later reads it back as the
			// RequestID attribute and throws if that attribute is empty.
			requestID = SAML.CreateID();
			majorVersion = 1;
			minorVersion = 1;
			issueInstant = DateTime.UtcNow;
		}

		/// <summary>
		/// Construct from XML.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public RequestAbstract(XmlElement xmlElement)
		{
            License.CheckLicense();

			if (xmlElement.HasAttribute("RequestID"))
				requestID = xmlElement.GetAttribute("RequestID").Trim();

			// Any conversion failure is wrapped as a SAMLSerializationException that keeps the
			// original exception as its inner one. For example, a MajorVersion of "1.1" makes
			// Convert.ToInt32 throw a FormatException. An absent attribute leaves its version at
			// 0.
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

			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if (node is XmlElement)
				{
					XmlElement childElement = (XmlElement)node;

					if (RespondWith.IsValid(childElement))
						respondWiths.Add(new RespondWith(childElement));
				}
			}

			// The signature element is kept so that ToXml can copy it back after the RespondWith
			// children.
			xmlSignature = XmlSignature.GetSignatureElement(xmlElement);
		}
		
		/// <summary>
		/// Get or set the request ID.
		/// </summary>
		public string RequestID
		{
			get {return requestID;}
			set {requestID = value;}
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
		/// Get the list of respond withs.
		/// </summary>
		public IList<RespondWith> RespondWiths
		{
			get {return respondWiths;}
			set {respondWiths = value;}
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
			// The element name is only a placeholder; Request.ToXml copies just this element's
			// attributes and children.
			XmlElement xmlElement = xmlDocument.CreateElement("temp");
			xmlElement.SetAttribute("RequestID", requestID);
			xmlElement.SetAttribute("MajorVersion", majorVersion.ToString());
			xmlElement.SetAttribute("MinorVersion", minorVersion.ToString());
			xmlElement.SetAttribute("IssueInstant", SAML.ToDateTimeString(issueInstant));

			// RespondWith children are written before the signature. This matches
			// RequestSignature.AddSignature, which inserts a new signature after the last
			// RespondWith.
			foreach (RespondWith respondWith in respondWiths)
				xmlElement.AppendChild(respondWith.ToXml(xmlDocument));

			// A deep ImportNode copies the stored signature into this document, because it may
			// belong to the document it was parsed from.
			if (xmlSignature != null)
				xmlElement.AppendChild(xmlDocument.ImportNode(xmlSignature, true));

			return xmlElement;
		}
	}
}
#pragma warning restore 1591
