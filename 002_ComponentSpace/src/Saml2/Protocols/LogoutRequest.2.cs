/*
 * Reads and writes a logout request. After the name and namespace checks, the optional Reason and
 * NotOnOrAfter attributes are read, then child elements are sorted into a base ID, a name ID, an
 * encrypted ID and a list of session indexes. Serializing writes the base content, then the
 * attributes only when they are set, then the identifier children followed by every session index
 * in list order. DateTime.MaxValue stands for an absent expiry in both directions.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Implements the SAML LogoutRequest.
	/// </summary>
	public class LogoutRequest : RequestAbstractType
	{
		/// <summary>
		/// Is the XML element valid?
		/// </summary>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("LogoutRequest") &&
				xmlElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_PROTOCOL);
		}

		private string reason;
		/// <summary>
		/// Setting NotOnOrAfter back to DateTime.MaxValue is how a caller removes the attribute
		/// from the output.
		/// </summary>
		private DateTime notOnOrAfter = DateTime.MaxValue;
		private BaseID baseID;
		private NameID nameID;
		private EncryptedID encryptedID;
		/// <summary>
		/// Unlike the single identifier fields, session indexes accumulate, so two SessionIndex
		/// children produce two entries.
		/// </summary>
		private IList<SessionIndex> sessionIndexes = new List<SessionIndex>();

		/// <summary>
		/// Constructor.
		/// </summary>
		public LogoutRequest()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public LogoutRequest(XmlElement xmlElement) :
			base(xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not a LogoutRequest.");
			}

			if (xmlElement.HasAttribute("Reason"))
			{
				// Surrounding whitespace is removed, so an attribute value of "  abc  " is stored
				// as "abc". A present but blank attribute becomes an empty string, which ToXml
				// then omits.
				reason = xmlElement.GetAttribute("Reason").Trim();
			}

			if (xmlElement.HasAttribute("NotOnOrAfter"))
			{
				// The value is trimmed before conversion so padding around the timestamp does not
				// reach the parser.
				notOnOrAfter = SAML.ToDateTime(xmlElement.GetAttribute("NotOnOrAfter").Trim());
			}

			foreach (XmlNode childNode in xmlElement.ChildNodes)
			{
				if (childNode is XmlElement)
				{
					XmlElement childElement = (XmlElement)childNode;

					// Each identifier kind is stored in one field, so a repeated BaseID, NameID or
					// EncryptedID child replaces the earlier one. Unrecognised children are
					// ignored.
					if (BaseID.IsValid(childElement))
					{
						baseID = new BaseID(childElement);
					}
					else if (NameID.IsValid(childElement))
					{
						nameID = new NameID(childElement);
					}
					else if (EncryptedID.IsValid(childElement))
					{
						encryptedID = new EncryptedID(childElement);
					}
					else if (SessionIndex.IsValid(childElement))
					{
						sessionIndexes.Add(new SessionIndex(childElement));
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a reason.
		/// </summary>
		public string Reason
		{
			get { return reason; }
			set { reason = value; }
		}

		/// <summary>
		/// Gets or sets notOnOrAfter.
		/// </summary>
		public DateTime NotOnOrAfter
		{
			get { return notOnOrAfter; }
			set { notOnOrAfter = value; }
		}

		/// <summary>
		/// Gets or sets the base ID.
		/// </summary>
		public BaseID BaseID
		{
			get { return baseID; }
			set { baseID = value; }
		}

		/// <summary>
		/// Gets or sets the name ID.
		/// </summary>
		public NameID NameID
		{
			get { return nameID; }
			set { nameID = value; }
		}

		/// <summary>
		/// Gets or sets an encrypted name ID.
		/// </summary>
		public EncryptedID EncryptedID
		{
			get { return encryptedID; }
			set { encryptedID = value; }
		}

		/// <summary>
		/// Gets or sets session indexes.
		/// </summary>
		public IList<SessionIndex> SessionIndexes
		{
			get { return sessionIndexes; }
			set { sessionIndexes = value; }
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml()
		{
			XmlDocument xmlDocument = Xml.CreateDocument();

			XmlElement xmlElement = ToXml(xmlDocument);
			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Convert to Xml in the specified document.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement logoutRequestElement = xmlDocument.CreateElement(
				SAMLConstants.PROTOCOL_PREFIX, "LogoutRequest",
				SAMLConstants.NAMESPACE_PROTOCOL);

			// Base.
			base.ToXml(logoutRequestElement);

			// Reason
			if (!String.IsNullOrEmpty(reason))
			{
				logoutRequestElement.SetAttribute("Reason", reason);
			}

			// NotOnOrAfter
			if (notOnOrAfter != DateTime.MaxValue)
			{
				logoutRequestElement.SetAttribute("NotOnOrAfter", SAML.ToDateTimeString(notOnOrAfter));
			}

			// BaseID
			if (baseID != null)
			{
				logoutRequestElement.AppendChild(baseID.ToXml(xmlDocument));
			}

			// NameID
			if (nameID != null)
			{
				logoutRequestElement.AppendChild(nameID.ToXml(xmlDocument));
			}

			// EncryptedID
			if (encryptedID != null)
			{
				logoutRequestElement.AppendChild(encryptedID.ToXml(xmlDocument));
			}

			// SessionIndexes
			if (sessionIndexes != null)
			{
				foreach (SessionIndex sessionIndex in sessionIndexes)
				{
					logoutRequestElement.AppendChild(sessionIndex.ToXml(xmlDocument));
				}
			}

			return logoutRequestElement;
		}

		/// <summary>
		/// Convert to string.
		/// </summary>
		/// <returns>A string.</returns>
		public override string ToString()
		{
			return ToXml().OuterXml;
		}
	}
}
