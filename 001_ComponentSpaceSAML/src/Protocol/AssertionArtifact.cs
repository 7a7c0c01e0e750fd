/*
 * Wraps the text of a protocol AssertionArtifact element: a base 64 artifact, such as
 * BrowserArtifactProfile.ArtifactType1.ToString() gives, that a request asks to exchange for its
 * assertion.
 */
using System.Xml;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Provides an assertion artifact.
	/// </summary>
	public class AssertionArtifact
	{
		private string artifact;

		/// <summary>
		/// Determine if the XML element is a valid assertion artifact.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>A boolean indicating if the XML element is a valid assertion artifact.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("AssertionArtifact") &&
				   xmlElement.NamespaceURI.Equals(SAML.Saml1ProtocolNamespaceURI);
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public AssertionArtifact()
		{
		}

		/// <summary>
		/// Construct from the base 64 encoded artifact.
		/// </summary>
		/// <param name="artifact">The base 64 encoded artifact.</param>
		public AssertionArtifact(string artifact)
		{
			this.artifact = artifact;
		}

		/// <summary>
		/// Construct from XML.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="SAMLSerializationException">Thrown when the XML cannot be deserialized.</exception>
		public AssertionArtifact(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an assertion artifact.");

			artifact = xmlElement.InnerText.Trim();
		}

		/// <summary>
		/// Get or set the base 64 encoded artifact.
		/// </summary>
		public string Artifact
		{
			get {return artifact;}
			set {artifact = value;}
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlDocument">The owner XML document.</param>
		/// <returns>A XML element representing the object.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(SAML.Saml1ProtocolPrefix, "AssertionArtifact", SAML.Saml1ProtocolNamespaceURI);
			xmlElement.AppendChild(xmlDocument.CreateTextNode(artifact));

			return xmlElement;
		}
	}
}
