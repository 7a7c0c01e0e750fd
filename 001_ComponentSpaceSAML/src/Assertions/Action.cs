/*
 * Reads and writes a SAML 1.0 assertion Action element: its text is the action value, and its
 * optional Namespace attribute is kept as a separate string; Namespaces lists standard namespace
 * URIs.
 */
using System;
using System.Xml;

namespace ComponentSpace.SAML.Assertions
{
	/// <summary>
    /// Class representing a SAML action element.
	/// </summary>
	public class Action
	{
		/// <summary>
		/// The name and namespace URI are compared, not the prefix.
		/// </summary>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("Action") &&
				   xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:assertion");
		}
		
		public class Namespaces
		{
			public const string RWEDC = "urn:oasis:names:tc:SAML:1.0:action:rwedc";
			public const string RWEDC_Negation = "urn:oasis:names:tc:SAML:1.0:action:rwedc-negation";
			public const string GHPP = "urn:oasis:names:tc:SAML:1.0:action:ghpp";
			public const string Unix = "urn:oasis:names:tc:SAML:1.0:action:unix";

			private Namespaces()
			{
			}
		}

		private string actionNamespace;
		private string actionValue;

		public Action()
		{
		}
		
		public Action(string actionNamespace, string actionValue)
		{
			this.actionNamespace = actionNamespace;
			this.actionValue = actionValue;
		}

		public Action(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an action.");

			// A missing Namespace attribute leaves actionNamespace null, which ToXml then omits,
			// whereas Namespace="" is kept as an empty string and written back.
			if (xmlElement.HasAttribute("Namespace"))
				actionNamespace = xmlElement.GetAttribute("Namespace").Trim();

			// InnerText flattens any nested markup into text, then whitespace at both ends is
			// trimmed.
			actionValue = xmlElement.InnerText.Trim();
		}

		public string ActionNamespace
		{
			get { return actionNamespace; }
			set { actionNamespace = value; }
		}

		public string ActionValue
		{
			get { return actionValue; }
			set { actionValue = value; }
		}

		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("saml", "Action", "urn:oasis:names:tc:SAML:1.0:assertion");

			if (actionNamespace != null)
				xmlElement.SetAttribute("Namespace", actionNamespace);

			xmlElement.AppendChild(xmlDocument.CreateTextNode(actionValue));

			return xmlElement;
		}
	}
}
