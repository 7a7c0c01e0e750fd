/*
 * Reads a provider's name, description and local certificates from a configuration XML element and
 * writes them back with ToXml. Derived partner configurations call this constructor and base.ToXml
 * before handling their own attributes. The certificate list starts empty, so the parameterless
 * constructor and an element without certificates both leave an empty list.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Xml;
using ComponentSpace.SAML2.Utility;

#endregion

namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// Provides the configuration of a provider.
	/// </summary>
	public abstract class ProviderConfiguration : Entity
	{
		public ProviderConfiguration()
		{
		}

		public ProviderConfiguration(XmlElement xmlElement)
		{
			name = Xml.GetRequiredAttribute(xmlElement, "Name");
			description = Xml.GetOptionalAttribute(xmlElement, "Description");

			// Only Certificate children in the configuration namespace under an optional
			// LocalCertificates element are read; without that element the list stays empty.
			XmlElement localCertificatesXmlElement = Xml.GetOptionalChildElement(xmlElement, "LocalCertificates", "urn:componentspace:SAML:2.0:configuration");

			if (localCertificatesXmlElement != null)
			{
				foreach (XmlElement certificateXmlElement in Xml.GetChildElements(localCertificatesXmlElement, "Certificate", "urn:componentspace:SAML:2.0:configuration"))
				{
					localCertificates.Add(new CertificateConfiguration(certificateXmlElement));
				}
			}
		}

		/// <summary>
		/// Gets and sets the name.
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value;  }
		}

		/// <summary>
		/// Gets and sets the description.
		/// </summary>
		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		/// <summary>
		/// Gets and sets a list of <see cref="CertificateConfiguration"/> defining the local certificates.
		/// </summary>
		public IList<CertificateConfiguration> LocalCertificates
		{
			get { return localCertificates; }
			set { localCertificates = value; }
		}

		/// <summary>
		/// Writes the configuration to XML.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public virtual void ToXml(XmlElement xmlElement)
		{
			// Name is written even when empty, because the XML constructor reads it as a required
			// attribute.
			xmlElement.SetAttribute("Name", name);

			if (!String.IsNullOrEmpty(description))
				xmlElement.SetAttribute("Description", description);

			// The null check covers a null set through LocalCertificates; an empty list writes no
			// LocalCertificates element, which reads back as an empty list.
			if (localCertificates != null && localCertificates.Count > 0)
			{
				XmlElement localCertificatesXmlElement = xmlElement.OwnerDocument.CreateElement("LocalCertificates", "urn:componentspace:SAML:2.0:configuration");
				xmlElement.AppendChild(localCertificatesXmlElement);

				foreach (CertificateConfiguration certificateConfiguration in localCertificates)
				{
					// Each certificate writes itself into its own Certificate element, appended in
					// list order.
					XmlElement certificateXmlElement = xmlElement.OwnerDocument.CreateElement("Certificate", "urn:componentspace:SAML:2.0:configuration");
					certificateConfiguration.ToXml(certificateXmlElement);
					localCertificatesXmlElement.AppendChild(certificateXmlElement);
				}
			}
		}

		private string name;
		private string description;
		private IList<CertificateConfiguration> localCertificates = new List<CertificateConfiguration>();
	}
}
