using ComponentSpace.Saml2.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace ComponentSpace.Saml2.Utility
{
	/// <summary>
	/// XML extensions.
	/// </summary>
	internal static class XmlExtensions
	{
		private const string childElementXPath = "*";
		private const string childTextXPath = "text()";
		private const string namedChildElementXPath = "*[local-name(.) = '{0}' and namespace-uri(.) = '{1}']";
		private const string namedDescendantElementXPath = ".//*[local-name(.) = '{0}' and namespace-uri(.) = '{1}']";

		/// <summary>
		/// Create a document. This method ensures that the proper XML document settings are used in the creation.
		/// </summary>
		/// <returns>The document.</returns>
		public static XmlDocument CreateDocument()
		{
			return new XmlDocument()
			{
				PreserveWhitespace = true,
				XmlResolver = null
			};
		}

		/// <summary>
		/// Create a document from XML text. This method ensures that the proper XML document settings are used in the creation.
		/// </summary>
		/// <param name="text">The XML text.</param>
		/// <returns>The document.</returns>
		public static XmlDocument CreateDocument(this string text)
		{
			var xmlReaderSettings = new XmlReaderSettings()
			{
				DtdProcessing = DtdProcessing.Ignore,
				XmlResolver = null
			};

			var xmlDocument = CreateDocument();

			using (var reader = XmlReader.Create(new StringReader(text), xmlReaderSettings))
			{
				xmlDocument.Load(reader);
			}

			return xmlDocument;
		}

		/// <summary>
		/// Determines whether the XML element has the specified local name and namespace.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="localName">The local name.</param>
		/// <param name="namespaceUri">The namespace URI.</param>
		/// <returns>True if the XML element has the specified local name and namespace; otherwise, false.</returns>
		public static bool IsElement(this XmlElement xmlElement, string localName, string namespaceUri)
		{
			return xmlElement.LocalName == localName && xmlElement.NamespaceURI == namespaceUri;
		}

		/// <summary>
		/// Determines whether the XML attribute has the specified local name and namespace.
		/// </summary>
		/// <param name="xmlAttribute">The XML attribute.</param>
		/// <param name="localName">The local name.</param>
		/// <param name="namespaceUri">The namespace URI.</param>
		/// <returns>True if the XML element has the specified local name and namespace; otherwise, false.</returns>
		public static bool IsAttribute(this XmlAttribute xmlAttribute, string localName, string namespaceUri)
		{
			return xmlAttribute.LocalName == localName && xmlAttribute.NamespaceURI == namespaceUri;
		}

		/// <summary>
		/// Gets the XML child element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The XML child element; otherwise, null if not found.</returns>
		public static XmlElement GetChildElement(this XmlElement xmlElement)
		{
			return (XmlElement)xmlElement.SelectSingleNode(childElementXPath);
		}

		/// <summary>
		/// Gets the XML child elements.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The XML child elements; otherwise null.</returns>
		public static IEnumerable<XmlElement> GetChildElements(this XmlElement xmlElement)
		{
			var nodes = xmlElement.SelectNodes(childElementXPath);

			if (nodes == null)
			{
				return null;
			}

			return nodes.OfType<XmlElement>();
		}

		/// <summary>
		/// Gets a named child element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="localName">The local name.</param>
		/// <param name="namespaceUri">The namespace URI.</param>
		/// <returns>The XML element; otherwise, null if not found.</returns>
		public static XmlElement GetChildElement(this XmlElement xmlElement, string localName, string namespaceUri)
		{
			return (XmlElement)xmlElement.SelectSingleNode(string.Format(namedChildElementXPath, localName, namespaceUri));
		}

		/// <summary>
		/// Gets child XML elements with a specified local name and namespace.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="localName">The local name.</param>
		/// <param name="namespaceUri">The namespace URI.</param>
		/// <returns>The XML elements; otherwise, null.</returns>
		public static IEnumerable<XmlElement> GetChildElements(this XmlElement xmlElement, string localName, string namespaceUri)
		{
			var nodes = xmlElement.SelectNodes(string.Format(namedChildElementXPath, localName, namespaceUri));

			if (nodes == null)
			{
				return null;
			}

			return nodes.OfType<XmlElement>();
		}

		/// <summary>
		/// Gets a named descendent element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="localName">The local name.</param>
		/// <param name="namespaceUri">The namespace URI.</param>
		/// <returns>The XML element; otherwise, null if not found.</returns>
		public static XmlElement GetDescendantElement(this XmlElement xmlElement, string localName, string namespaceUri)
		{
			return (XmlElement)xmlElement.SelectSingleNode(string.Format(namedDescendantElementXPath, localName, namespaceUri));
		}

		/// <summary>
		/// Gets descendant XML elements with a specified local name and namespace.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="localName">The local name.</param>
		/// <param name="namespaceUri">The namespace URI.</param>
		/// <returns>The XML elements; otherwise, null.</returns>
		public static IEnumerable<XmlElement> GetDescendantElements(this XmlElement xmlElement, string localName, string namespaceUri)
		{
			var nodes = xmlElement.SelectNodes(string.Format(namedDescendantElementXPath, localName, namespaceUri));

			if (nodes == null)
			{
				return null;
			}

			return nodes.OfType<XmlElement>();
		}

		/// <summary>
		/// Adds a child to a node.
		/// </summary>
		/// <param name="xmlNode">The XML node.</param>
		/// <param name="xmlChildNode">The XML child node.</param>
		public static void AddChild(this XmlNode xmlNode, XmlNode xmlChildNode)
		{
			if (xmlChildNode != null)
			{
				xmlNode.AppendChild(xmlChildNode);
			}
		}

		/// <summary>
		/// Adds a collection of child nodes to an XML node.
		/// </summary>
		/// <param name="xmlNode">The XML node.</param>
		/// <param name="xmlChildNodes">The XML child nodes.</param>
		public static void AddChildren(this XmlNode xmlNode, IEnumerable<XmlNode> xmlChildNodes)
		{
			if (xmlChildNodes != null)
			{
				foreach (var xmlChildNode in xmlChildNodes)
				{
					xmlNode.AddChild(xmlChildNode);
				}
			}
		}

		/// <summary>
		/// Gets the value associated with an element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The value.</returns>
		public static string GetValue(this XmlElement xmlElement)
		{
			var stringBuilder = new StringBuilder();

			// The data may be split into segments for element names such as <saml:NameID>.
			// Select the character data nodes and coalesce.
			// Gets added as #significant-whitespace so use constant.
			var characterDataNodes = xmlElement.SelectNodes(childTextXPath).OfType<XmlCharacterData>();

			foreach (var characterDataNode in characterDataNodes)
			{
				stringBuilder.Append(characterDataNode.Value);
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Sets the value of an element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="value">The value.</param>
		public static void SetValue(this XmlElement xmlElement, object value)
		{
			if (value != null)
			{
				xmlElement.AddChild(xmlElement.OwnerDocument.CreateTextNode(value.ToString()));
			}
		}

		/// <summary>
		/// Gets the value of an unqualified string attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <returns>The attribute value; otherwise, null if the attribute isn't defined in the element.</returns>
		public static string GetStringAttribute(this XmlElement xmlElement, string attributeName)
		{
			if (!xmlElement.HasAttribute(attributeName))
			{
				return null;
			}

			return xmlElement.GetAttribute(attributeName);
		}

		/// <summary>
		/// Gets the value of a qualified string attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <param name="namespaceUri">The namespace.</param>
		/// <returns>The attribute value, otherwise, null if the attribute isn't defined in the element.</returns>
		public static string GetStringAttribute(this XmlElement xmlElement, string attributeName, string namespaceUri)
		{
			if (!xmlElement.HasAttribute(attributeName, namespaceUri))
			{
				return null;
			}

			return xmlElement.GetAttribute(attributeName, namespaceUri);
		}

		/// <summary>
		/// Sets the value of an unqualified string attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <param name="value">The value.</param>
		/// <remarks>The attribute is not set if the value is null or empty.</remarks>
		public static void SetStringAttribute(this XmlElement xmlElement, string attributeName, string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				xmlElement.SetAttribute(attributeName, value);
			}
		}

		/// <summary>
		/// Sets the value of a qualified string attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <param name="namespaceUri">The namespace.</param>
		/// <param name="value">The value.</param>
		/// <remarks>The attribute is not set if the value is null or empty.</remarks>
		public static void SetStringAttribute(this XmlElement xmlElement, string attributeName, string namespaceUri, string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				xmlElement.SetAttribute(attributeName, namespaceUri, value);
			}
		}

		/// <summary>
		/// Gets the value of an unqualified boolean attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <returns>The attribute value; otherwise, null if the attribute isn't defined in the element.</returns>
		public static bool? GetBooleanAttribute(this XmlElement xmlElement, string attributeName)
		{
			string stringValue = GetStringAttribute(xmlElement, attributeName);

			if (stringValue == null)
			{
				return null;
			}

			return ParseBoolean(stringValue);
		}

		/// <summary>
		/// Gets the value of a qualified boolean attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <param name="namespaceUri">The namespace.</param>
		/// <returns>The attribute value, otherwise, null if the attribute isn't defined in the element.</returns>
		public static bool? GetBooleanAttribute(this XmlElement xmlElement, string attributeName, string namespaceUri)
		{
			string stringValue = GetStringAttribute(xmlElement, attributeName, namespaceUri);

			if (stringValue == null)
			{
				return null;
			}

			return ParseBoolean(stringValue);
		}

		/// <summary>
		/// Sets the value of an unqualified boolean attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <param name="value">The value.</param>
		/// <remarks>The attribute is not set if the value is null.</remarks>
		public static void SetBooleanAttribute(this XmlElement xmlElement, string attributeName, bool? value)
		{
			if (value != null)
			{
				xmlElement.SetAttribute(attributeName, ToString((bool)value));
			}
		}

		/// <summary>
		/// Sets the value of a qualified boolean attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <param name="namespaceUri">The namespace.</param>
		/// <param name="value">The value.</param>
		/// <remarks>The attribute is not set if the value is null.</remarks>
		public static void SetBooleanAttribute(this XmlElement xmlElement, string attributeName, string namespaceUri, bool? value)
		{
			if (value != null)
			{
				xmlElement.SetAttribute(attributeName, namespaceUri, ToString((bool)value));
			}
		}

		/// <summary>
		/// Gets the value of an unqualified integer attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <returns>The attribute value; otherwise, null if the attribute isn't defined in the element.</returns>
		public static int? GetIntegerAttribute(this XmlElement xmlElement, string attributeName)
		{
			string stringValue = GetStringAttribute(xmlElement, attributeName);

			if (stringValue == null)
			{
				return null;
			}

			return ParseInteger(stringValue);
		}

		/// <summary>
		/// Gets the value of a qualified integer attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <param name="namespaceUri">The namespace.</param>
		/// <returns>The attribute value, otherwise, null if the attribute isn't defined in the element.</returns>
		public static int? GetIntegerAttribute(this XmlElement xmlElement, string attributeName, string namespaceUri)
		{
			string stringValue = GetStringAttribute(xmlElement, attributeName, namespaceUri);

			if (stringValue == null)
			{
				return null;
			}

			return ParseInteger(stringValue);
		}

		/// <summary>
		/// Sets the value of an unqualified integer attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <param name="value">The value.</param>
		/// <remarks>The attribute is not set if the value is null.</remarks>
		public static void SetIntegerAttribute(this XmlElement xmlElement, string attributeName, int? value)
		{
			if (value != null)
			{
				xmlElement.SetAttribute(attributeName, ToString((int)value));
			}
		}

		/// <summary>
		/// Sets the value of a qualified integer attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <param name="namespaceUri">The namespace.</param>
		/// <param name="value">The value.</param>
		/// <remarks>The attribute is not set if the value is null.</remarks>
		public static void SetIntegerAttribute(this XmlElement xmlElement, string attributeName, string namespaceUri, int? value)
		{
			if (value != null)
			{
				xmlElement.SetAttribute(attributeName, namespaceUri, ToString((int)value));
			}
		}

		/// <summary>
		/// Gets the value of a qualified date/time attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <returns>The attribute value, otherwise, null if the attribute isn't defined in the element.</returns>
		public static DateTime? GetDateTimeAttribute(this XmlElement xmlElement, string attributeName)
		{
			string stringValue = GetStringAttribute(xmlElement, attributeName);

			if (stringValue == null)
			{
				return null;
			}

			return ParseDateTime(stringValue);
		}

		/// <summary>
		/// Sets the value of an unqualified date/time attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <param name="dateTime">The date/time.</param>
		/// <remarks>The attribute is not set if the date/time is null.</remarks>
		public static void SetDateTimeAttribute(this XmlElement xmlElement, string attributeName, DateTime? dateTime)
		{
			if (dateTime != null)
			{
				xmlElement.SetAttribute(attributeName, ToString((DateTime)dateTime));
			}
		}

		/// <summary>
		/// Sets the value of a qualified date/time attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <param name="namespaceUri">The namespace.</param>
		/// <param name="dateTime">The date/time.</param>
		/// <remarks>The attribute is not set if the date/time is null.</remarks>
		public static void SetDateTimeAttribute(this XmlElement xmlElement, string attributeName, string namespaceUri, DateTime? dateTime)
		{
			if (dateTime != null)
			{
				xmlElement.SetAttribute(attributeName, namespaceUri, ToString((DateTime)dateTime));
			}
		}

		/// <summary>
		/// Parses an XSD boolean.
		/// </summary>
		/// <param name="value">The boolean value.</param>
		/// <returns>A boolean.</returns>
		public static bool ParseBoolean(string value)
		{
			try
			{
				return XmlConvert.ToBoolean(value);
			}
			catch (Exception ex)
			{
				throw new SamlSerializationException("The string '" + value + "' cannot be converted to a boolean.", ex);
			}
		}

		/// <summary>
		/// Parses an XSD integer.
		/// </summary>
		/// <param name="value">The integer value.</param>
		/// <returns>An integer.</returns>
		public static int ParseInteger(string value)
		{
			try
			{
				return XmlConvert.ToInt32(value);
			}
			catch (Exception ex)
			{
				throw new SamlSerializationException("The string '" + value + "' cannot be converted to an integer.", ex);
			}
		}

		/// <summary>
		/// Parses a date and time.
		/// </summary>
		/// <param name="value">The date and time.</param>
		/// <returns>A date and time.</returns>
		public static DateTime ParseDateTime(string value)
		{
			try
			{
				return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
			}
			catch (Exception ex)
			{
				throw new SamlSerializationException("The string '" + value + "' cannot be converted to a date/time.", ex);
			}
		}

		/// <summary>
		/// Converts a 'bool' to an XSD 'boolean'.
		/// </summary>
		/// <param name="value">The boolean value.</param>
		/// <returns>An XSD formatted boolean.</returns>
		public static string ToString(bool value)
		{
			return XmlConvert.ToString(value);
		}

		/// <summary>
		/// Converts an 'int' to an XSD 'integer'.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>An XSD formatted integer.</returns>
		public static string ToString(int value)
		{
			return XmlConvert.ToString(value);
		}

		/// <summary>
		/// Converts 'DateTime' to an XSD 'dateTime'. DateTime.Kind should be UTC.
		/// </summary>
		/// <param name="value">The DateTime.</param>
		/// <returns>An XSD formatted date and time.</returns>
		public static string ToString(DateTime value)
		{
			return XmlConvert.ToString(new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, value.Millisecond, DateTimeKind.Utc), XmlDateTimeSerializationMode.Utc);
		}
	}
}
