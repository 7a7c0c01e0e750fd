using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Assertions
{
	/// <summary>
	/// Subject.
	/// </summary>
	public class Subject
	{
		/// <summary>
		/// Is valid Subject.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		/// <returns>True; if a valid Subject.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return (xmlElement.IsElement("Subject", "urn:oasis:names:tc:SAML:2.0:assertion"));
		}

		/// <summary>
		/// Initializes a new <see cref="Subject"/> instance.
		/// </summary>
		public Subject()
		{
		}

		/// <summary>
		/// Initializes a new <see cref="Subject"/> instance from an XML element.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public Subject(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not a Subject.");
			}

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
				else if (SubjectConfirmation.IsValid(childXmlElement))
				{
					SubjectConfirmations.Add(new SubjectConfirmation(childXmlElement));
				}
			}
		}

		/// <summary>
		/// Gets an XML element.
		/// </summary>
		/// <param name="xmlDocument">XML document.</param>
		/// <returns>XmlElement.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("saml", "Subject", "urn:oasis:names:tc:SAML:2.0:assertion");

			xmlElement.AddChild(BaseID?.ToXml(xmlDocument));
			xmlElement.AddChild(NameID?.ToXml(xmlDocument));
			xmlElement.AddChild(EncryptedID?.ToXml(xmlDocument));

			foreach (var subjectConfirmation in SubjectConfirmations)
			{
				xmlElement.AddChild(subjectConfirmation.ToXml(xmlDocument));
			}

			return (xmlElement);
		}

		#region Public Properties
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
		/// Gets or sets the subject confirmations.
		/// </summary>
		public IList<SubjectConfirmation> SubjectConfirmations
		{
			get => this._subjectConfirmations;
			set => this._subjectConfirmations = value;
		}
		#endregion

		#region Private Fields
		private BaseID _baseID;
		private NameID _nameID;
		private EncryptedID _encryptedID;
		private IList<SubjectConfirmation> _subjectConfirmations = new List<SubjectConfirmation>();
		#endregion
	}
}
