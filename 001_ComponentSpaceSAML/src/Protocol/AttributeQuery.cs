/*
 * Turns an attribute query element into an object and back: the subject part is read and written
 * by SubjectQuery, the optional Resource attribute and the AttributeDesignator children by this
 * class.
 */
using System.Collections.Generic;
using System.Xml;
using ComponentSpace.SAML.Assertions;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Provides an attribute query.
	/// </summary>
	public class AttributeQuery : SubjectQuery
	{
		private string resource;
		private IList<AttributeDesignator> attributeDesignators = new List<AttributeDesignator>();

		/// <summary>
		/// Determine if the XML element is a valid attribute query.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>A boolean indicating if the XML element is a valid attribute query.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("AttributeQuery") &&
				   xmlElement.NamespaceURI.Equals(SAML.Saml1ProtocolNamespaceURI);
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public AttributeQuery()
		{
		}

		/// <summary>
		/// Construct from a subject.
		/// </summary>
		/// <param name="subject">The subject.</param>
		public AttributeQuery(Subject subject)
			: base(subject)
		{
		}

		/// <summary>
		/// Construct from XML.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="SAMLSerializationException">Thrown when the XML cannot be deserialized.</exception>
		public AttributeQuery(XmlElement xmlElement)
			: base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an attribute query.");

			if (xmlElement.HasAttribute("Resource"))
				resource = xmlElement.GetAttribute("Resource").Trim();

			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				XmlElement childElement = node as XmlElement;

				if (childElement != null && AttributeDesignator.IsValid(childElement))
					attributeDesignators.Add(new AttributeDesignator(childElement));
			}
		}

		/// <summary>
		/// Get or set the resource, or null.
		/// </summary>
		public string Resource
		{
			get {return resource;}
			set {resource = value;}
		}

		/// <summary>
		/// Get or set the attribute designators; none asks for all attributes.
		/// </summary>
		public IList<AttributeDesignator> AttributeDesignators
		{
			get {return attributeDesignators;}
			set {attributeDesignators = value;}
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlDocument">The owner XML document.</param>
		/// <returns>A XML element representing the object.</returns>
		public override XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(SAML.Saml1ProtocolPrefix, "AttributeQuery", SAML.Saml1ProtocolNamespaceURI);

			if (resource != null)
				xmlElement.SetAttribute("Resource", resource);

			XmlElement subjectElement = base.ToXml(xmlDocument);

			if (subjectElement != null)
				xmlElement.AppendChild(subjectElement);

			foreach (AttributeDesignator attributeDesignator in attributeDesignators)
				xmlElement.AppendChild(attributeDesignator.ToXml(xmlDocument));

			return xmlElement;
		}
	}
}
