using System.Collections.Generic;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// Encapsulates a subject.
	/// </summary>
	public class Subject
	{
		private BaseID baseID;
		private NameID nameID;
		private EncryptedID encryptedID;
		private IList<SubjectConfirmation> subjectConfirmations = new List<SubjectConfirmation>();

		/// <summary>
		/// Is an XML element valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True, if the XML element is valid, otherwise false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("Subject") &&
						 xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.Subject"/> class.
		/// </summary>
		public Subject()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.Subject"/> class.
		/// </summary>
		/// <param name="baseID">The base ID.</param>
		public Subject(BaseID baseID)
		{
			this.baseID = baseID;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.Subject"/> class.
		/// </summary>
		/// <param name="nameID">The name ID.</param>
		public Subject(NameID nameID)
		{
			this.nameID = nameID;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.Subject"/> class.
		/// </summary>
		/// <param name="encryptedID">The encrypted ID.</param>
		public Subject(EncryptedID encryptedID)
		{
			this.encryptedID = encryptedID;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.Subject"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Subject(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a Subject.");

			foreach (XmlNode xmlNode in xmlElement.ChildNodes)
			{
				if (xmlNode is XmlElement)
				{
					XmlElement childXmlElement = (XmlElement)xmlNode;

					if (BaseID.IsValid(childXmlElement))
						baseID = new BaseID(childXmlElement);
					else if (NameID.IsValid(childXmlElement))
						nameID = new NameID(childXmlElement);
					else if (EncryptedID.IsValid(childXmlElement))
						encryptedID = new EncryptedID(childXmlElement);
					else if (SubjectConfirmation.IsValid(childXmlElement))
						subjectConfirmations.Add(new SubjectConfirmation(childXmlElement));
				}
			}
		}
		/// <summary>
		/// Gets or sets the base ID.
		/// </summary>
		public BaseID BaseID
		{
			get {return(baseID);}
			set {baseID = value;}
		}
		/// <summary>
		/// Gets or sets the name ID.
		/// </summary>
		public NameID NameID
		{
			get {return(nameID);}
			set {nameID = value;}
		}
		/// <summary>
		/// Gets or sets the encrypted ID.
		/// </summary>
		public EncryptedID EncryptedID
		{
			get {return(encryptedID);}
			set {encryptedID = value;}
		}
		/// <summary>
		/// Gets or sets the list of subject confirmations.
		/// </summary>
		public IList<SubjectConfirmation> SubjectConfirmations
		{
			get {return(subjectConfirmations);}
			set {subjectConfirmations = value;}
		}
		/// <summary>
		///Serialize to an XML element.
		/// </summary>
		/// <param name="xmlDocument">The parent XML document.</param>
		/// <returns>The XML element.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("saml", "Subject", "urn:oasis:names:tc:SAML:2.0:assertion");

			// Only one subject identifier element is permitted.
			if (baseID != null)
				xmlElement.AppendChild(baseID.ToXml(xmlDocument));
			else if (nameID != null)
				xmlElement.AppendChild(nameID.ToXml(xmlDocument));
			else if (encryptedID != null)
				xmlElement.AppendChild(encryptedID.ToXml(xmlDocument));

			foreach (SubjectConfirmation subjectConfirmation in subjectConfirmations)
				xmlElement.AppendChild(subjectConfirmation.ToXml(xmlDocument));

			return(xmlElement);
		}
	}
}
