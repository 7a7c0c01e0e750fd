using System;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using System.Security.Cryptography.Xml;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Encapsulates a SAML artifact resolution request.
	/// </summary>
	public class ArtifactResolve : RequestAbstractType
	{
		// ArtifactResolve variables.
		private Artifact artifact;

		/// <summary>
		/// Is the XML element valid for deserialization to this object type?
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>Boolean indicating whether the XML element is valid.</returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("ArtifactResolve") &&
				xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public ArtifactResolve()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public ArtifactResolve(System.Xml.XmlElement xmlElement) : base(xmlElement)
		{
			// Check the element name.
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not an ArtifactResolve.");
			}

			// Get the child elements.
			foreach (XmlNode xmlNode in xmlElement.ChildNodes)
			{
				if (xmlNode is XmlElement)
				{
					XmlElement childXmlElement = (XmlElement)xmlNode;

					if (Artifact.IsValid(childXmlElement))
					{
						artifact = new Artifact(childXmlElement);
					}
				}
			}
		}

		/// <summary>
		/// Get the artifact.
		/// </summary>
		/// <value>The artifact.</value>
		public Artifact Artifact
		{
			get
			{
				return artifact;
			}

			set
			{
				artifact = value;
			}
		}

		/// <summary>
		/// Convert the ArtifactResolve to XML.
		/// </summary>
		/// <returns>The XML element.</returns>
		public System.Xml.XmlElement ToXml()
		{
			System.Xml.XmlDocument xmlDocument = Utility.Xml.CreateDocument();

			// Create the XML.
			System.Xml.XmlElement xmlElement = ToXml(xmlDocument);

			// Save the XML text to the document.
			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Convert the ArtifactResolve to XML.
		/// </summary>
		/// <param name="xmlDocument">Containing XML document.</param>
		/// <returns>The XML element.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			System.Xml.XmlElement xmlElement = xmlDocument.CreateElement("samlp", "ArtifactResolve",
				"urn:oasis:names:tc:SAML:2.0:protocol");

			// Create the attributes and child elements.
			base.ToXml(xmlElement);

			if (this.artifact != null)
			{
				xmlElement.AppendChild(this.artifact.ToXml(xmlDocument));
			}

			return xmlElement;
		}

		/// <summary>
		/// Override of ToString().
		/// </summary>
		/// <returns>The string representation of the ArtifactResolve object.</returns>
		public override string ToString()
		{
			return this.ToXml().OuterXml;
		}
	}
}
