using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Defines a SAML 2.0 metadata contact type.
	/// </summary>
	public class ContactType
	{
		/// <summary>
		/// The SAML contact type values.
		/// </summary>
		public static class ContactTypeValues
		{
			/// <summary>
			/// A technical contact.
			/// </summary>
			public const string Technical = "technical";

			/// <summary>
			/// A support contact.
			/// </summary>
			public const string Support = "support";

			/// <summary>
			/// An administrative contact.
			/// </summary>
			public const string Administrative = "administrative";

			/// <summary>
			/// A billing contact.
			/// </summary>
			public const string Billing = "billing";

			/// <summary>
			/// An other contact.
			/// </summary>
			public const string Other = "other";
		}

		private string contactTypeValue;
		private Extensions extensions;
		private string company;
		private string givenName;
		private string surname;
		private IList<string> emailAddresses = new List<string>();
		private IList<string> telephoneNumbers = new List<string>();

		/// <summary>
		/// Initializes a new instance of the ContactType class.
		/// </summary>
		public ContactType()
		{
		}

		/// <summary>
		/// Initializes a new instance of the ContactType class.
		/// </summary>
		/// <param name="xmlElement">
		/// The XmlElement containing a contact.
		/// </param>
		public ContactType(XmlElement xmlElement)
		{
			if (xmlElement.HasAttribute("contactType"))
				contactTypeValue = xmlElement.GetAttribute("contactType").Trim();

			foreach (XmlNode xmlNode in xmlElement.ChildNodes)
			{
				if (xmlNode is XmlElement)
				{
					XmlElement childElement = (XmlElement)xmlNode;

					if (Extensions.IsValid(childElement))
						extensions = new Extensions(childElement);
					else if (childElement.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:metadata")
					{
						if (childElement.LocalName == "Company")
							company = childElement.InnerText.Trim();
						else if (childElement.LocalName == "GivenName")
							givenName = childElement.InnerText.Trim();
						else if (childElement.LocalName == "SurName")
							surname = childElement.InnerText.Trim();
						else if (childElement.LocalName == "EmailAddress")
							emailAddresses.Add(childElement.InnerText.Trim());
						else if (childElement.LocalName == "TelephoneNumber")
							telephoneNumbers.Add(childElement.InnerText.Trim());
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the contact type value.
		/// </summary>
		public string ContactTypeValue
		{
			get { return contactTypeValue; }
			set { contactTypeValue = value; }
		}

		/// <summary>
		/// Gets or sets the extensions.
		/// </summary>
		public Extensions Extensions
		{
			get { return extensions; }
			set { extensions = value; }
		}

		/// <summary>
		/// Gets or sets the company.
		/// </summary>
		public string Company
		{
			get { return company; }
			set { company = value; }
		}

		/// <summary>
		/// Gets or sets the given name.
		/// </summary>
		public string GivenName
		{
			get { return givenName; }
			set { givenName = value; }
		}

		/// <summary>
		/// Gets or sets the surname.
		/// </summary>
		public string Surname
		{
			get { return surname; }
			set { surname = value; }
		}

		/// <summary>
		/// Gets or sets the email addresses.
		/// </summary>
		public IList<string> EmailAddresses
		{
			get { return emailAddresses; }
			set { emailAddresses = value; }
		}

		/// <summary>
		/// Gets or sets the telephone numbers.
		/// </summary>
		public IList<string> TelephoneNumbers
		{
			get { return telephoneNumbers; }
			set { telephoneNumbers = value; }
		}

		/// <summary>
		/// Create an XmlElement representing the contact.
		/// </summary>
		/// <param name="xmlElement">
		/// The XmlElement to build.
		/// </param>
		public void ToXml(XmlElement xmlElement)
		{
			if (!string.IsNullOrEmpty(contactTypeValue))
				xmlElement.SetAttribute("contactType", contactTypeValue);

			if (extensions != null)
				xmlElement.AppendChild(extensions.ToXml(xmlElement.OwnerDocument));

			if (!string.IsNullOrEmpty(company))
			{
				XmlElement element = xmlElement.OwnerDocument.CreateElement("md", "Company",
					"urn:oasis:names:tc:SAML:2.0:metadata");

				element.AppendChild(xmlElement.OwnerDocument.CreateTextNode(company));
				xmlElement.AppendChild(element);
			}

			if (!string.IsNullOrEmpty(givenName))
			{
				XmlElement element = xmlElement.OwnerDocument.CreateElement("md", "GivenName",
					"urn:oasis:names:tc:SAML:2.0:metadata");

				element.AppendChild(xmlElement.OwnerDocument.CreateTextNode(givenName));
				xmlElement.AppendChild(element);
			}

			if (!string.IsNullOrEmpty(surname))
			{
				XmlElement element = xmlElement.OwnerDocument.CreateElement("md", "SurName",
					"urn:oasis:names:tc:SAML:2.0:metadata");

				element.AppendChild(xmlElement.OwnerDocument.CreateTextNode(surname));
				xmlElement.AppendChild(element);
			}

			foreach (string emailAddress in emailAddresses)
			{
				XmlElement element = xmlElement.OwnerDocument.CreateElement("md", "EmailAddress",
					"urn:oasis:names:tc:SAML:2.0:metadata");

				element.AppendChild(xmlElement.OwnerDocument.CreateTextNode(emailAddress));
				xmlElement.AppendChild(element);
			}

			foreach (string telephoneNumber in telephoneNumbers)
			{
				XmlElement element = xmlElement.OwnerDocument.CreateElement("md", "TelephoneNumber",
					"urn:oasis:names:tc:SAML:2.0:metadata");

				element.AppendChild(xmlElement.OwnerDocument.CreateTextNode(telephoneNumber));
				xmlElement.AppendChild(element);
			}
		}
	}
}
