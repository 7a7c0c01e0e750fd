/*
 * Represents one SAML AttributeValue element as an optional xsi:type string, an arbitrary data
 * object and a dictionary of extra XML attributes, and converts it to and from XML. The content
 * itself is never read or written here: both directions hand the element to a caller-supplied
 * IAttributeValueSerializer, and only wrap its failures. A null data value and an xsi:nil="true"
 * attribute correspond, so an empty value survives a round trip as nil rather than as an empty
 * string.
 */
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using System;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.SAML2.Assertions
{
    /// <summary>
    /// Class encapsulating a SAML attribute value.
    /// </summary>
	public class AttributeValue
	{
		#region Private Fields

		private string type;
		private object data;
		/// <summary>
		/// Starts empty, but the three-argument constructor and the setter can replace it with
		/// null, which ToXml tolerates by emitting no extra attributes.
		/// </summary>
		private IDictionary<string, string> xmlAttributes = new Dictionary<string, string>();

		#endregion

        /// <summary>
        /// Determines whether the XML element is a well-formed attribute value.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>
        /// <c>True</c> if the XML element is well-formed, otherwise <c>False</c>.
        /// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals(Elements.AttributeValue) &&
				xmlElement.NamespaceURI.Equals(Namespaces.ASSERTION);
		}

		#region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
		public AttributeValue() {}

		/// <summary>
        /// Initialized constructor.
		/// </summary>
		/// <param name="data">The attribute value data.</param>
		public AttributeValue(object data)
		{
			this.data = data;
		}

        /// <summary>
        /// Initialized constructor.
        /// </summary>
        /// <param name="type">The attribute value type.</param>
        /// <param name="data">The attribute value data.</param>
        public AttributeValue(string type, object data)
        {
            this.type = type;
            this.data = data;
        }

		/// <summary>
		/// Initialized constructor.
		/// </summary>
		/// <param name="xmlAttributes">The attribute values.</param>
		/// <param name="type">The attribute value type.</param>
		/// <param name="data">The attribute value data.</param>
        public AttributeValue(IDictionary<string, string> xmlAttributes, 
            string type, object data)
		{
			// The caller's dictionary is held by reference, so later changes to it show up in
			// ToXml output.
			this.xmlAttributes = xmlAttributes;
			this.type = type;
			this.data = data;
		}

		/// <summary>
		/// Initialized constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeValueSerializer">The attribute value serializer instance.</param>
		public AttributeValue(XmlElement xmlElement, IAttributeValueSerializer attributeValueSerializer)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an attribute value.");

			// Extract the attributes.
			foreach (XmlAttribute xmlAttribute in xmlElement.Attributes)
			{
				// Ignore the xsi:type and xsi:nil attributes - c.f. derived attribute values.
				if (!(xmlAttribute.NamespaceURI == Namespaces.XSI &&
					(xmlAttribute.LocalName == AttributeNames.Type || xmlAttribute.LocalName == AttributeNames.Nil)))
				{
					// Keys are qualified names including any prefix, which ToXml passes back to
					// SetAttribute unchanged.
					xmlAttributes.Add(xmlAttribute.Name, xmlAttribute.Value);
				}
			}

			// The type is trimmed so stray whitespace around a value such as xs:string is not
			// carried into Type.
			if (xmlElement.HasAttribute(AttributeNames.Type, Namespaces.XSI))
				type = xmlElement.GetAttribute(AttributeNames.Type, Namespaces.XSI).Trim();

			bool isNil = false;

			if (xmlElement.HasAttribute(AttributeNames.Nil, Namespaces.XSI))
				isNil = Xml.ToBoolean(AttributeNames.Nil, xmlElement.GetAttribute(AttributeNames.Nil, Namespaces.XSI).Trim());

			// When xsi:nil is true the serializer is never called and data stays null, which ToXml
			// turns back into xsi:nil="true".
			if (!isNil)
			{
				try
				{
                    data = attributeValueSerializer.Deserialize(xmlElement);
				}
				catch(SAMLException)
				{
					// Library exceptions pass through unchanged; any other failure from the
					// serializer is wrapped so callers see a single serialization exception type.
					throw;
				}
				catch (Exception exception)
				{
					throw new SAMLSerializationException("Failed to deserialize attribute value.", exception);
				}
			}
		}

		#endregion

		#region Public Properties

        /// <summary>
        /// Gets or sets the SAML attribute value XML attributes.
        /// </summary>
        /// <value>
        /// The attribute value XML attributes.
        /// </value>
		public IDictionary<string, string> XmlAttributes
		{
			get {return xmlAttributes;}
			set {xmlAttributes = value;}
		}

        /// <summary>
        /// Gets or sets the attribute value type.
        /// </summary>
        /// <value>
        /// The attribute value type.
        /// </value>
		public string Type
		{
			get {return type;}
			set {type = value;}
		}

        /// <summary>
        /// Gets or sets the attribute value data.
        /// </summary>
        /// <value>
        /// The attribute value data.
        /// </value>
		public object Data
		{
			get {return data;}
			set {data = value;}
		}
		#endregion

		#region Public Methods

        /// <summary>
        /// Converts to an XML element.
        /// </summary>
        /// <param name="xmlDocument">The XML document context.</param>
        /// <param name="attributeValueSerializer">The attribute value serializer instance.</param>
        /// <returns>
        /// The XML element.
        /// </returns>
        public XmlElement ToXml(XmlDocument xmlDocument, IAttributeValueSerializer attributeValueSerializer)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(Elements.ASSERTION_PREFIX, Elements.AttributeValue, Namespaces.ASSERTION);

			if (xmlAttributes != null)
			{
				foreach (string xmlAttributeName in xmlAttributes.Keys)
				{
					// Extra attributes are written first, so a dictionary entry cannot overwrite
					// the xsi:type or xsi:nil node set afterwards.
					xmlElement.SetAttribute(xmlAttributeName, xmlAttributes[xmlAttributeName]);
				}
			}

			// For example, type "xs:string" with data "abc" yields xsi:type="xs:string", an
			// xmlns:xs declaration binding that prefix, and whatever content the serializer writes
			// for "abc".
			if (!string.IsNullOrEmpty(type))
			{
				XmlAttribute xmlAttribute = xmlDocument.CreateAttribute(Namespaces.XSI_PREFIX, AttributeValue.AttributeNames.Type, Namespaces.XSI);
				xmlAttribute.Value = type;
				xmlElement.SetAttributeNode(xmlAttribute);

				// Support legacy type names such as xs:string.
				if (type.StartsWith("xs:"))
					xmlElement.SetAttribute("xmlns:xs", Namespaces.XS);
			}

			// Null data produces an element with no content and xsi:nil="true"; it does not
			// produce an empty string value.
			if (data != null)
			{
				try
				{
                    attributeValueSerializer.Serialize(xmlElement, data);
				}
				catch(SAMLException)
				{
					throw;
				}
				catch (Exception exception)
				{
					throw new SAMLSerializationException("Failed to serialize attribute value.", exception);
				}
			}
			else
			{
				XmlAttribute xmlAttribute = xmlDocument.CreateAttribute(Namespaces.XSI_PREFIX, AttributeNames.Nil, Namespaces.XSI);
				xmlAttribute.Value = Xml.ToBooleanString(true);
				xmlElement.SetAttributeNode(xmlAttribute);
			}

			return xmlElement;
		}

		/// <summary>
		/// Converts to a string.
		/// </summary>
		/// <returns>
		/// The string.
		/// </returns>
		public override string ToString()
		{
			// Returns null rather than an empty string when there is no data, so callers must
			// check before using the result.
			if (data == null)
				return null;
			else
				return data.ToString();
        }

        #endregion

        #region Internal Constants
        /// <summary>
        /// Local names only; both are always paired with the XSI namespace when read or written.
        /// </summary>
        internal static class AttributeNames
        {
            public const string Nil = "nil";
            public const string Type = "type";
        }
        #endregion
    }
}
