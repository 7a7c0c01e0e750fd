using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Schemas;

namespace ComponentSpace.SAML2.Utility
{
	/// <summary>
	/// Xml helper methods.
	/// </summary>
	internal static class Xml
	{
		private const string False = "false";
		private const string True = "true";
		private const char ByteOrderMark = '\uFEFF';

		/// <summary>
		/// Strip the Unicode Byte Order Mark character from the beginning of the XML.
		/// </summary>
		/// <param name="xmlText">The XML text.</param>
		/// <returns></returns>
		/// <remarks>
		/// Xamarin will wrap some of its SAML data in BOM characters. This would
		/// not be valid XML if the BOM characters weren't stripped.
		/// </remarks>
		private static string StripUnicodeBOM(string xmlText)
		{
			if (!String.IsNullOrEmpty(xmlText) && xmlText[0] == ByteOrderMark)
			{
				Diagnostics.Verbose("The Unicode BOM character is being stripped from the XML string.");
				xmlText = xmlText.Substring(1);
			}

			return xmlText;
		}

		/// <summary>
		/// Creates an XML document.
		/// </summary>
		/// <returns>The XML document.</returns>
		public static XmlDocument CreateDocument()
		{
			return new XmlDocument() {PreserveWhitespace = true, XmlResolver = null};
		}

		/// <summary>
		/// Load the XML document.
		/// </summary>
		/// <param name="xmlText">The XML text to be loaded.</param>
		/// <returns>The XML document.</returns>
		public static XmlDocument LoadDocument(string xmlText)
		{
			// Prevent any unsafe resolution.
			XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
			xmlReaderSettings.DtdProcessing = DtdProcessing.Ignore;
			xmlReaderSettings.XmlResolver = null;

			XmlDocument xmlDocument = CreateDocument();

			// Using xmlReader instead of .InnerXml due to improved CPU performance.
			using (XmlReader xmlReader = XmlReader.Create(new StringReader(StripUnicodeBOM(xmlText)), xmlReaderSettings))
			{
				xmlDocument.Load(xmlReader);
			}

			return xmlDocument;
		}

		/// <summary>
		/// Load the XML from a file into an XML document.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		/// <returns>The XML document.</returns>
		public static XmlDocument LoadDocumentFromFile(string fileName)
		{
			// Prevent any unsafe resolution.
			XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
			xmlReaderSettings.DtdProcessing = DtdProcessing.Ignore;
			xmlReaderSettings.XmlResolver = null;

			XmlDocument xmlDocument = CreateDocument();

			using (StreamReader streamReader = new StreamReader(fileName))
			{
				XmlReader xmlReader = XmlReader.Create(streamReader, xmlReaderSettings);
				xmlDocument.Load(xmlReader);
			}

			return xmlDocument;
		}

		/// <summary>
		/// Convert an XML document to a formatted string.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns>The string.</returns>
		public static string ToFormattedString(XmlDocument xmlDocument)
		{
			StringBuilder stringBuilder = new StringBuilder();

			XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
			xmlWriterSettings.Indent = true;

			using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, xmlWriterSettings))
			{
				xmlDocument.Save(xmlWriter);
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Convert an XML attribute to its boolean value.
		/// </summary>
		/// <param name="attributeName">The attribute name.</param>
		/// <param name="attributeValue">The attribute value.</param>
		/// <returns>The boolean value.</returns>
		public static bool ToBoolean(string attributeName, string attributeValue)
		{
			bool value = false;

			if (bool.TryParse(attributeValue, out value))
			{
				return value;
			}

			if (attributeValue == "0")
			{
				return false;
			}

			if (attributeValue == "1")
			{
				return true;
			}

			throw new SAMLSerializationException(
				$"The boolean XML attribute {attributeName} value {attributeValue} is invalid.");
		}

		/// <summary>
		/// Convert an XML attribute to its integer value.
		/// </summary>
		/// <param name="attributeName">The attribute name.</param>
		/// <param name="attributeValue">The attribute value.</param>
		/// <returns>The integer value.</returns>
		public static int ToInteger(string attributeName, string attributeValue)
		{
			int value = 0;

			if (!int.TryParse(attributeValue, out value))
			{
				throw new SAMLSerializationException(
					$"The integer XML attribute {attributeName} value {attributeValue} is invalid.");
			}

			return value;
		}

		/// <summary>
		/// Convert an XML attribute to its date/time value.
		/// </summary>
		/// <param name="attributeName">The attribute name.</param>
		/// <param name="attributeValue">The attribute value.</param>
		/// <returns>The date/time value.</returns>
		public static DateTime ToDateTime(string attributeName, string attributeValue)
		{
			DateTime value = DateTime.MinValue;

			// Strip the trailing Z as DateTime.TryParse doesn't like it.
			if (attributeValue.EndsWith("Z"))
			{
				attributeValue = attributeValue.Substring(0, attributeValue.Length - 1);
			}

			if (!DateTime.TryParse(attributeValue, out value))
			{
				throw new SAMLSerializationException(
					$"The date XML attribute {attributeName} value {attributeValue} is invalid.");
			}

			return value;
		}

		/// <summary>
		/// Convert a bool to a boolean XML string.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The XML string.</returns>
		public static string ToBooleanString(bool value)
		{
			return value ? True : False;
		}

		/// <summary>
		/// Convert an integer to an integer XML string.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The XML string.</returns>
		public static string ToIntegerString(int value)
		{
			return value.ToString();
		}

		/// <summary>
		/// Convert the date/time to an xs:dateTime format string.
		/// </summary>
		/// <param name="dateTime">The date/time.</param>
		/// <returns>The XML string.</returns>
		public static string ToDateTimeString(DateTime dateTime)
		{
			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.Append(dateTime.ToString("s"));
			stringBuilder.Append("Z");

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Is the character valid for inclusion in XML?
		/// </summary>
		/// <param name="ch">The character.</param>
		/// <returns></returns>
		public static bool IsValidXmlCharacter(int ch)
		{
			return
				ch == 0x09 ||
				ch == 0x0A ||
				ch == 0x0D ||
				(ch >= 0x20 && ch <= 0xD7FF) ||
				(ch >= 0xE000 && ch <= 0xFFFD) ||
				(ch >= 0x10000 && ch <= 0x10FFFF);
		}

		/// <summary>
		/// Is the string valid for inclusion in XML?
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns>Boolean indicating whether the string is valid for inclusion in XML.</returns>
		public static bool IsValidXmlString(string text)
		{
			for (int i = 0; i < text.Length; i++)
			{
				int ch = text[i];

				if (char.IsSurrogatePair(text, i))
				{
					ch = char.ConvertToUtf32(text, i);
					i++;
				}

				if (!IsValidXmlCharacter(ch))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Convert the object to an XML string.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns>The XML string.</returns>
		/// <remarks>
		/// <para>
		/// If the object is a byte array, we first attempt conversion to base64. This is reversible but,
		/// because of the binary to string conversion, difficult to debug. If unable to convert to base64
		/// too many times, because of framework bugs on various platforms, we attempt conversion directly from
		/// the byte array to a string. We then validate the XML string, because unfortunately .NET doesn't
		/// throw if the XML will be invalid when serialized by the XmlDocument.
		/// </para>
		/// <para>
		/// On the plus side, any encryption that occurs serializes to base64, by design, so we don't need to
		/// worry about that.
		/// </para>
		/// </remarks>
		public static string ToXmlString(object obj)
		{
			if (obj is byte[])
			{
				try
				{
					return Convert.ToBase64String((byte[])obj);
				}
				catch (SAMLException)
				{
					throw;
				}
				catch (Exception)
				{
					// Attempt conversion directly from the byte array to a string.
					string xmlString = Encoding.UTF8.GetString((byte[])obj);

					if (IsValidXmlString(xmlString))
					{
						return xmlString;
					}

					throw new SAMLSerializationException(
						"The byte array cannot be converted to a legal XML string.");
				}
			}

			return obj.ToString();
		}

		/// <summary>
		/// Check the XML element name.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="localName">The local name.</param>
		/// <param name="namespaceURI">The namespace URI.</param>
		public static void CheckElementName(XmlElement xmlElement, string localName, string namespaceURI)
		{
			if (xmlElement.NamespaceURI != namespaceURI)
			{
				throw new SAMLSerializationException(
					$"The XML element {xmlElement.LocalName} with namespace {xmlElement.NamespaceURI} is invalid.");
			}

			if (xmlElement.LocalName != localName)
			{
				throw new SAMLSerializationException(
					$"The XML element {xmlElement.LocalName} is invalid. The expected element name is {localName}");
			}
		}

		/// <summary>
		/// Return the optional XML child element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="localName">The child element local name.</param>
		/// <param name="namespaceURI">The child element namespace URI.</param>
		/// <returns>The XML child element.</returns>
		public static XmlElement GetOptionalChildElement(XmlElement xmlElement, string localName,
			string namespaceURI)
		{
			// Use selectSingleNode rather than xmlElement.GetElementsByTagName as the former
			// returns dynamic results whereas the latter returns a single snapshot.
			XmlNode xmlNode = xmlElement.SelectSingleNode($"*[local-name(.) = '{localName}' and namespace-uri(.) = '{namespaceURI}']");

			return (XmlElement)xmlNode;
		}

		/// <summary>
		/// Return the required XML child element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="localName">The child element local name.</param>
		/// <param name="namespaceURI">The child element namespace URI.</param>
		/// <returns>The XML child element.</returns>
		public static XmlElement GetRequiredChildElement(XmlElement xmlElement, string localName,
			string namespaceURI)
		{
			XmlElement childXmlElement = GetOptionalChildElement(xmlElement, localName, namespaceURI);

			if (childXmlElement == null)
			{
				throw new SAMLSerializationException(
					$"The required XML element {localName} is missing.");
			}

			return childXmlElement;
		}

		/// <summary>
		/// Return the XML child elements.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="localName">The child element name.</param>
		/// <param name="namespaceURI">The child element namespace URI.</param>
		/// <returns>The XML child elements.</returns>
		public static XmlNodeList GetChildElements(XmlElement xmlElement, string localName,
			string namespaceURI)
		{
			XmlNodeList xmlNodes = xmlElement.SelectNodes(
				$"*[local-name(.) = '{localName}' and namespace-uri(.) = '{namespaceURI}']");

			return xmlNodes;
		}

		/// <summary>
		/// Return the optional XML attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The attribute name.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>The XML attribute value.</returns>
		public static string GetOptionalAttribute(XmlElement xmlElement, string attributeName, string defaultValue = null)
		{
			string value = xmlElement.GetAttribute(attributeName);

			if (String.IsNullOrEmpty(value))
			{
				value = defaultValue;
			}

			return value;
		}

		/// <summary>
		/// Return the required XML attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The attribute name.</param>
		/// <returns>The XML attribute.</returns>
		public static string GetRequiredAttribute(XmlElement xmlElement, string attributeName)
		{
			string value = xmlElement.GetAttribute(attributeName);

			if (String.IsNullOrEmpty(value))
			{
				throw new SAMLSerializationException(
					$"The required XML attribute {attributeName} is missing.");
			}

			return value;
		}

		/// <summary>
		/// Return the optional XML boolean attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The attribute name.</param>
		/// <param name="defaultValue">The default attribute value.</param>
		/// <returns>The optional XML boolean attribute value.</returns>
		public static bool GetOptionalBoolAttribute(XmlElement xmlElement, string attributeName, bool defaultValue)
		{
			string value = Xml.GetOptionalAttribute(xmlElement, attributeName, null);

			if (String.IsNullOrEmpty(value))
			{
				return defaultValue;
			}

			return ToBoolean(attributeName, value);
		}

		/// <summary>
		/// Return the required XML boolean attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The attribute name.</param>
		/// <returns>The required XML boolean attribute value.</returns>
		public static bool GetRequiredBoolAttribute(XmlElement xmlElement, string attributeName)
		{
			string xmlElementValue = Xml.GetRequiredAttribute(xmlElement, attributeName);

			return ToBoolean(attributeName, xmlElementValue);
		}

		/// <summary>
		/// Return the optional XML integer attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The attribute name.</param>
		/// <param name="defaultValue">The default attribute value.</param>
		/// <returns>The optional XML integer attribute value.</returns>
		public static int GetOptionalIntAttribute(XmlElement xmlElement, string attributeName, int defaultValue)
		{
			string value = Xml.GetOptionalAttribute(xmlElement, attributeName, null);

			if (String.IsNullOrEmpty(value))
			{
				return defaultValue;
			}

			return ToInteger(attributeName, value);
		}

		/// <summary>
		/// Return the required XML integer attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The attribute name.</param>
		/// <returns>The required XML integer attribute value.</returns>
		public static int GetRequiredIntAttribute(XmlElement xmlElement, string attributeName)
		{
			string xmlElementValue = Xml.GetRequiredAttribute(xmlElement, attributeName);

			return ToInteger(attributeName, xmlElementValue);
		}

		/// <summary>
		/// Return the optional XML date/time attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The attribute name.</param>
		/// <param name="defaultValue">The default attribute value.</param>
		/// <returns>The optional XML date/time attribute value.</returns>
		public static DateTime GetOptionalDateAttribute(XmlElement xmlElement, string attributeName, DateTime defaultValue)
		{
			string xmlElementValue = Xml.GetOptionalAttribute(xmlElement, attributeName, null);

			if (String.IsNullOrEmpty(xmlElementValue))
			{
				return defaultValue;
			}

			return ToDateTime(attributeName, xmlElementValue);
		}

		/// <summary>
		/// Return the required XML date/time attribute.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="attributeName">The attribute name.</param>
		/// <returns>The required XML date/time attribute value.</returns>
		public static DateTime GetRequiredDateAttribute(XmlElement xmlElement, string attributeName)
		{
			string xmlElementValue = Xml.GetRequiredAttribute(xmlElement, attributeName);

			return ToDateTime(attributeName, xmlElementValue);
		}

		/// <summary>
		/// Return the XML element text.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The XML element text.</returns>
		public static string GetText(XmlElement xmlElement)
		{
			return GetText(xmlElement, true);
		}

		/// <summary>
		/// Return the XML element text.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="trimWhiteSpace">Trim white space from the element text?</param>
		/// <returns>The XML element text.</returns>
		public static string GetText(XmlElement xmlElement, bool trimWhiteSpace)
		{
			StringBuilder stringBuilder = new StringBuilder();
			string text;

			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if (node is XmlText || node is XmlCDataSection)
				{
					stringBuilder.Append(node.Value);
				}
			}

			text = stringBuilder.ToString();

			if (trimWhiteSpace)
			{
				text = text.Trim();
			}

			return text;
		}

		/// <summary>
		/// Return the optional XML child element text.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="localName">The child element name.</param>
		/// <param name="namespaceURI">The child element namespace URI.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>The optional XML element text or the default value.</returns>
		public static string GetOptionalChildElementText(XmlElement xmlElement, string localName,
			string namespaceURI, string defaultValue)
		{
			XmlElement childXmlElement = GetOptionalChildElement(xmlElement, localName, namespaceURI);

			if (childXmlElement == null)
			{
				return defaultValue;
			}

			return GetText(childXmlElement);
		}

		/// <summary>
		/// Return the required XML child element text.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="localName">The child element name.</param>
		/// <param name="namespaceURI">The child element namespace URI.</param>
		/// <returns>The required XML element text.</returns>
		public static string GetRequiredChildElementText(XmlElement xmlElement, string localName,
			string namespaceURI)
		{
			return GetText(GetRequiredChildElement(xmlElement, localName, namespaceURI));
		}

		/// <summary>
		/// Return the XML child elements text.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="localName">The child element name.</param>
		/// <param name="namespaceURI">The child element namespace URI.</param>
		/// <returns>The list of XML element text.</returns>
		public static IList<string> GetChildElementsText(XmlElement xmlElement, string localName,
			string namespaceURI)
		{
			IList<string> childElementsText = new List<string>();

			foreach (XmlElement childXmlElement in GetChildElements(xmlElement, localName, namespaceURI))
			{
				childElementsText.Add(GetText(childXmlElement));
			}

			return childElementsText;
		}
	}
}
