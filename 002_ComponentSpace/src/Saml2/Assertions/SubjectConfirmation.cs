using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Assertions
{
	/// <summary>
	/// Subject confirmation.
	/// </summary>
	public class SubjectConfirmation
	{
		/// <summary>
		/// Is valid Subject confirmation.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		/// <returns>True; if a valid Subject confirmation.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return (xmlElement.IsElement("SubjectConfirmation", "urn:oasis:names:tc:SAML:2.0:assertion"));
		}

		/// <summary>
		/// Initializes a new <see cref="SubjectConfirmation"/> instance.
		/// </summary>
		public SubjectConfirmation()
		{
		}

		/// <summary>
		/// Initializes a new <see cref="SubjectConfirmation"/> instance from an XML element.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public SubjectConfirmation(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not a SubjectConfirmation.");
			}

			Method = xmlElement.GetStringAttribute("Method");

			foreach (var childXmlElement in xmlElement.GetChildElements())
			{
				if (BaseID.IsValid(childXmlElement))
				{
					BaseID = new BaseID(childXmlElement);
				}
				else if (NameID.IsValid(childXmlElement))
				{
					NameID = new NameID(childXmlElement);
				}
				else if (EncryptedID.IsValid(childXmlElement))
				{
					EncryptedID = new EncryptedID(childXmlElement);
				}
				else if (SubjectConfirmationData.IsValid(childXmlElement))
				{
					SubjectConfirmationData = new SubjectConfirmationData(childXmlElement);
				}
			}
		}

		/// <summary>
		/// Gets an XML element.
		/// </summary>
		/// <param name="xmlDocument">XML document.</param>
		/// <returns>XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("saml", "SubjectConfirmation", "urn:oasis:names:tc:SAML:2.0:assertion");

			xmlElement.SetStringAttribute("Method", Method);
			xmlElement.AddChild(BaseID?.ToXml(xmlDocument));
			xmlElement.AddChild(NameID?.ToXml(xmlDocument));
			xmlElement.AddChild(EncryptedID?.ToXml(xmlDocument));
			xmlElement.AddChild(SubjectConfirmationData?.ToXml(xmlDocument));

			return (xmlElement);
		}

		#region Public Properties
		/// <summary>
		/// Gets or sets the method.
		/// </summary>
		public string Method
		{
			get => this._method;
			set => this._method = value;
		}

		/// <summary>
		/// Gets or sets the base ID.
		/// </summary>
		public BaseID BaseID
		{
			get => this._baseID;
			set => this._baseID = value;
		}

		/// <summary>
		/// Gets or sets the name ID.
		/// </summary>
		public NameID NameID
		{
			get => this._nameID;
			set => this._nameID = value;
		}

		/// <summary>
		/// Gets or sets the encrypted ID.
		/// </summary>
		public EncryptedID EncryptedID
		{
			get => this._encryptedID;
			set => this._encryptedID = value;
		}

		/// <summary>
		/// Gets or sets the subject confirmation data.
		/// </summary>
		public SubjectConfirmationData SubjectConfirmationData
		{
			get => this._subjectConfirmationData;
			set => this._subjectConfirmationData = value;
		}
		#endregion

		#region Private Fields
		private string _method;
		private BaseID _baseID;
		private NameID _nameID;
		private EncryptedID _encryptedID;
		private SubjectConfirmationData _subjectConfirmationData;
		#endregion
	}
}
