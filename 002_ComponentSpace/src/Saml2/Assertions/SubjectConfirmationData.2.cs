using System;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// Encapsulates subject confirmation data.
	/// </summary>
	public class SubjectConfirmationData
	{
		private DateTime notBefore = DateTime.MinValue;
		private DateTime notOnOrAfter = DateTime.MaxValue;
		private string recipient;
		private string inResponseTo;
		private string address;
		private XmlAttributeCollection attributes;
		private XmlNodeList data;
		/// <summary>
		/// Is an XML element valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True, if the XML element is valid, otherwise false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("SubjectConfirmationData") &&
						 xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SubjectConfirmationData"/> class.
		/// </summary>
		public SubjectConfirmationData()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SubjectConfirmationData"/> class.
		/// </summary>
		/// <param name="notBefore">The not before date/time.</param>
		/// <param name="notOnOrAfter">The not on or after data/time.</param>
		public SubjectConfirmationData(DateTime notBefore, DateTime notOnOrAfter)
		{
			this.notBefore = notBefore;
			this.notOnOrAfter = notOnOrAfter;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SubjectConfirmationData"/> class.
		/// </summary>
		/// <param name="timeSpan">The time span.</param>
		public SubjectConfirmationData(TimeSpan timeSpan)
		{
			DateTime now = DateTime.UtcNow;
			notBefore = now.Subtract(timeSpan);
			notOnOrAfter = now.Add(timeSpan);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SubjectConfirmationData"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public SubjectConfirmationData(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a SubjectConfirmationData.");

			if (xmlElement.HasAttribute("NotBefore"))
				notBefore = SAML.ToDateTime(xmlElement.GetAttribute("NotBefore").Trim());

			if (xmlElement.HasAttribute("NotOnOrAfter"))
				notOnOrAfter = SAML.ToDateTime(xmlElement.GetAttribute("NotOnOrAfter").Trim());

			if (xmlElement.HasAttribute("Recipient"))
				recipient = xmlElement.GetAttribute("Recipient").Trim();

			if (xmlElement.HasAttribute("InResponseTo"))
				inResponseTo = xmlElement.GetAttribute("InResponseTo").Trim();

			if (xmlElement.HasAttribute("Address"))
				address = xmlElement.GetAttribute("Address").Trim();

			attributes = xmlElement.Attributes;
			data = xmlElement.ChildNodes;
		}
		/// <summary>
		/// Gets or sets the not before condition date/time.
		/// </summary>
		public DateTime NotBefore
		{
			get {return(notBefore);}
			set {notBefore = value;}
		}
		/// <summary>
		/// Gets or sets the not on or after condition date/time.
		/// </summary>
		public DateTime NotOnOrAfter
		{
			get {return(notOnOrAfter);}
			set {notOnOrAfter = value;}
		}
		/// <summary>
		/// Gets or sets the recipient.
		/// </summary>
		public string Recipient
		{
			get {return(recipient);}
			set {recipient = value;}
		}
		/// <summary>
		/// Gets or sets the in response to request ID.
		/// </summary>
		public string InResponseTo
		{
			get {return(inResponseTo);}
			set {inResponseTo = value;}
		}
		/// <summary>
		/// Gets or sets the address of the subject.
		/// </summary>
		public string Address
		{
			get {return(address);}
			set {address = value;}
		}
		/// <summary>
		/// Gets or sets the additional XML attributes.
		/// </summary>
		public XmlAttributeCollection Attributes
		{
			get {return(attributes);}
			set {attributes = value;}
		}
		/// <summary>
		/// Gets or sets the additional XML child elements.
		/// </summary>
		public XmlNodeList Data
		{
			get {return(data);}
			set {data = value;}
		}
		/// <summary>
		/// Is the current UTC date/time in the required time period.
		/// Diagnostics are produced if false.
		/// </summary>
		/// <returns>True if the current UTC date/time is in the time period, otherwise false.</returns>
		public bool IsWithinTimePeriod()
		{
			DateTime now = DateTime.UtcNow;

			if (now < notBefore)
			{
				Diagnostics.Verbose("The current UTC date/time is {0}. The NotBefore date/time is {1}.", now, notBefore);
				return(false);
			}

			if (now >= notOnOrAfter)
			{
				Diagnostics.Verbose("The current UTC date/time is {0}. The NotOnOrAfter date/time is {1}.", now, notOnOrAfter);
				return(false);
			}

			return(true);
		}
		/// <summary>
		/// Is the current UTC date/time in the required time period with clock skew.
		/// Diagnostics are produced if false.
		/// </summary>
		/// <param name="clockSkew">The clock skew.</param>
		/// <returns>True if the current UTC date/time is in the time period, otherwise false.</returns>
		public  bool IsWithinTimePeriod(TimeSpan clockSkew)
		{
			DateTime now = DateTime.UtcNow;

			if ((notBefore > DateTime.MinValue) && (now < notBefore.Subtract(clockSkew)))
			{
				Diagnostics.Verbose("The current UTC date/time is {0}. The clock skew is {1}. The NotBefore date/time is {2}. The NotBefore date/time with skew is {3}.",
									now, clockSkew, notBefore, notBefore.Subtract(clockSkew));

				return(false);
			}

			if ((notOnOrAfter < DateTime.MaxValue) && (now >= notOnOrAfter.Add(clockSkew)))
			{
				Diagnostics.Verbose("The current UTC date/time is {0}. The clock skew is {1}. The NotOnOrAfter date/time is {2}. The NotOnOrAfter date/time with skew is {3}.",
									now, clockSkew, notOnOrAfter, notOnOrAfter.Add(clockSkew));

				return(false);
			}

			return(true);
		}
		/// <summary>
		///Serialize to an XML element.
		/// </summary>
		/// <param name="xmlDocument">The parent XML document.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("saml", "SubjectConfirmationData", "urn:oasis:names:tc:SAML:2.0:assertion");

			if (notBefore != DateTime.MinValue)
				xmlElement.SetAttribute("NotBefore", SAML.ToDateTimeString(notBefore));

			if (notOnOrAfter != DateTime.MaxValue)
				xmlElement.SetAttribute("NotOnOrAfter", SAML.ToDateTimeString(notOnOrAfter));

			if (!string.IsNullOrEmpty(recipient))
				xmlElement.SetAttribute("Recipient", recipient);

			if (!string.IsNullOrEmpty(inResponseTo))
				xmlElement.SetAttribute("InResponseTo", inResponseTo);

			if (!string.IsNullOrEmpty(address))
				xmlElement.SetAttribute("Address", address);

			if (attributes != null)
				foreach (XmlAttribute xmlAttribute in attributes)
					if (!IsKnownAttribute(xmlAttribute.Name))
						xmlElement.SetAttribute(xmlAttribute.Name, xmlAttribute.Value);

			if (data != null)
				foreach (XmlNode xmlNode in data)
					xmlElement.AppendChild(xmlElement.OwnerDocument.ImportNode(xmlNode, true));

			return(xmlElement);
		}

		private static bool IsKnownAttribute(string name)
		{
			return name == "NotBefore" || name == "NotOnOrAfter" || name == "Recipient" ||
				   name == "InResponseTo" || name == "Address";
		}
	}
}
