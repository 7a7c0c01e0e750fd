using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// Encapsulates a subject confirmation.
	/// </summary>
	public class SubjectConfirmation
	{
		private string method;
		private BaseID baseID;
		private NameID nameID;
		private EncryptedID encryptedID;
		private SubjectConfirmationData subjectConfirmationData;

		/// <summary>
		/// Is an XML element valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True, if the XML element is valid, otherwise false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("SubjectConfirmation") &&
						 xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SubjectConfirmation"/> class.
		/// </summary>
		public SubjectConfirmation()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SubjectConfirmation"/> class.
		/// </summary>
		/// <param name="method">The confirmation method.</param>
		public SubjectConfirmation(string method)
		{
			this.method = method;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SubjectConfirmation"/> class.
		/// </summary>
		/// <param name="method">The confirmation method.</param>
		/// <param name="baseID">The base ID.</param>
		public SubjectConfirmation(string method, BaseID baseID)
		{
			this.method = method;
			this.baseID = baseID;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SubjectConfirmation"/> class.
		/// </summary>
		/// <param name="method">The confirmation method.</param>
		/// <param name="nameID">The name ID.</param>
		public SubjectConfirmation(string method, NameID nameID)
		{
			this.method = method;
			this.nameID = nameID;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SubjectConfirmation"/> class.
		/// </summary>
		/// <param name="method">The confirmation method.</param>
		/// <param name="encryptedID">The encrypted ID.</param>
		public SubjectConfirmation(string method, EncryptedID encryptedID)
		{
			this.method = method;
			this.encryptedID = encryptedID;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SubjectConfirmation"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public SubjectConfirmation(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a SubjectConfirmation.");

			if (xmlElement.HasAttribute("Method"))
				method = xmlElement.GetAttribute("Method").Trim();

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
					else if (SubjectConfirmationData.IsValid(childXmlElement))
						subjectConfirmationData = new SubjectConfirmationData(childXmlElement);
				}
			}
		}
		/// <summary>
		/// Gets or sets the method.
		/// </summary>
		public string Method
		{
			get {return(method);}
			set {method = value;}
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
		/// Gets or sets the subject confirmation data.
		/// </summary>
		public SubjectConfirmationData SubjectConfirmationData
		{
			get {return(subjectConfirmationData);}
			set {subjectConfirmationData = value;}
		}
		/// <summary>
		///Serialize to an XML element.
		/// </summary>
		/// <param name="xmlDocument">The parent XML document.</param>
		/// <returns>The XML element.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("saml", "SubjectConfirmation", "urn:oasis:names:tc:SAML:2.0:assertion");

			if (!string.IsNullOrEmpty(method))
				xmlElement.SetAttribute("Method", method);

			// Only one subject identifier element is permitted.
			if (baseID != null)
				xmlElement.AppendChild(baseID.ToXml(xmlDocument));
			else if (nameID != null)
				xmlElement.AppendChild(nameID.ToXml(xmlDocument));
			else if (encryptedID != null)
				xmlElement.AppendChild(encryptedID.ToXml(xmlDocument));

			if (subjectConfirmationData != null)
				xmlElement.AppendChild(subjectConfirmationData.ToXml(xmlDocument));

			return(xmlElement);
		}
	}
}
