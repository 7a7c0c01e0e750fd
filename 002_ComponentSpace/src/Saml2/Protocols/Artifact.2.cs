using System;
using System.Security.Cryptography.X509Certificates;
using ComponentSpace.SAML2.Exceptions;
using System.Security.Cryptography.Xml;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Encapsulates a SAML artifact.
	/// </summary>
	public class Artifact
	{
		private string artifactValue;

		/// <summary>
		/// Is the XML element valid for deserialization to this object type?
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>Boolean indicating whether the XML element is valid.</returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("Artifact") &&
				xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public Artifact()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="artifactValue">The artifact value.</param>
		public Artifact(string artifactValue)
		{
			this.artifactValue = artifactValue;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Artifact(System.Xml.XmlElement xmlElement)
		{
			// Check the element name.
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not an Artifact.");
			}

			this.artifactValue = xmlElement.InnerText.Trim();
		}

		/// <summary>
		/// Get the artifact value.
		/// </summary>
		/// <value>The artifact value.</value>
		public string ArtifactValue
		{
			get
			{
				return artifactValue;
			}

			set
			{
				this.artifactValue = value;
			}
		}

		/// <summary>
		/// Convert the Artifact to XML.
		/// </summary>
		/// <param name="xmlDocument">Containing XML document.</param>
		/// <returns>The XML element.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			System.Xml.XmlElement xmlElement = xmlDocument.CreateElement("samlp", "Artifact",
				"urn:oasis:names:tc:SAML:2.0:protocol");

			xmlElement.AppendChild(xmlDocument.CreateTextNode(this.artifactValue));

			return xmlElement;
		}

		/// <summary>
		/// Override of ToString().
		/// </summary>
		/// <returns>The string representation of the Artifact object.</returns>
		public override string ToString()
		{
			return this.artifactValue;
		}
	}
}
