using System.Collections.Generic;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The contact type class represents information on a different contact person.
	/// </summary>
	public class ContactType
	{
		/// <summary>
		/// The contact type constants.
		/// </summary>
		public static class ContactTypeValues
		{
			public const string Technical = "technical";
			public const string Support = "support";
			public const string Administrative = "administrative";
			public const string Billing = "billing";
			public const string Other = "other";
		}

		/// <summary>
		/// The contact type.
		/// </summary>
		public string ContactTypeValue { get; set; }

		/// <summary>
		/// The optional contact person extensions.
		/// </summary>
		public Extensions Extensions { get; set; }

		/// <summary>
		/// The optional contact person company.
		/// </summary>
		public Company Company { get; set; }

		/// <summary>
		/// The optional contact person given name.
		/// </summary>
		public GivenName GivenName { get; set; }

		/// <summary>
		/// The optional contact person surname.
		/// </summary>
		public Surname Surname { get; set; }

		/// <summary>
		/// The optional email addresses.
		/// </summary>
		public IList<EmailAddress> EmailAddresses { get; set; } = new List<EmailAddress>();

		/// <summary>
		/// The optional telephone numbers.
		/// </summary>
		public IList<TelephoneNumber> TelephoneNumbers { get; set; } = new List<TelephoneNumber>();

		/// <summary>
		/// Construct an instance of a contact type.
		/// </summary>
		public ContactType()
		{
		}

		/// <summary>
		/// Construct an instance of a contact type from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public ContactType(System.Xml.XmlElement xmlElement)
		{
			this.ContactTypeValue = xmlElement.GetStringAttribute("contactType");

			foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
			{
				if (Extensions.IsValid(childXmlElement))
					Extensions = new Extensions(childXmlElement);
				else if (Company.IsValid(childXmlElement))
					Company = new Company(childXmlElement);
				else if (GivenName.IsValid(childXmlElement))
					GivenName = new GivenName(childXmlElement);
				else if (Surname.IsValid(childXmlElement))
					Surname = new Surname(childXmlElement);
				else if (EmailAddress.IsValid(childXmlElement))
					EmailAddresses.Add(new EmailAddress(childXmlElement));
				else if (TelephoneNumber.IsValid(childXmlElement))
					TelephoneNumbers.Add(new TelephoneNumber(childXmlElement));
			}
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public void ToXml(System.Xml.XmlElement xmlElement)
		{
			xmlElement.SetStringAttribute("contactType", this.ContactTypeValue);
			xmlElement.AddChild(Extensions?.ToXml(xmlElement.OwnerDocument));
			xmlElement.AddChild(Company?.ToXml(xmlElement.OwnerDocument));
			xmlElement.AddChild(GivenName?.ToXml(xmlElement.OwnerDocument));
			xmlElement.AddChild(Surname?.ToXml(xmlElement.OwnerDocument));

			foreach (var emailAddress in EmailAddresses)
			{
				xmlElement.AddChild(emailAddress.ToXml(xmlElement.OwnerDocument));
			}

			foreach (var telephoneNumber in TelephoneNumbers)
			{
				xmlElement.AddChild(telephoneNumber.ToXml(xmlElement.OwnerDocument));
			}
		}
	}
}
