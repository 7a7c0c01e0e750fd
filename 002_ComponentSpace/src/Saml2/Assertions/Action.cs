using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Assertions
{
	/// <summary>
	/// SAML 2.0 Action.
	/// </summary>
	public class Action
	{
		/// <summary>
		/// Action namespace attribute.
		/// </summary>
		public string? ActionNamespace { get; set; }

		/// <summary>
		/// Action value;
		/// </summary>
		public string? ActionValue { get; set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		public Action()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Action(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not an Action.");
			}

			ActionNamespace = xmlElement.GetStringAttribute("Namespace");
			ActionValue = xmlElement.GetValue();
		}

		/// <summary>
		/// Check if the XML element is valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if valid.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement("Action", "urn:oasis:names:tc:SAML:2.0:assertion");
		}

		/// <summary>
		/// Create an XML element to represent the Action.
		/// </summary>
		/// <param name="xmlDocument">The XML document to which the element belongs.</param>
		/// <returns>The SAML action XML.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
  			var xmlElement = xmlDocument.CreateElement("saml", "Action", "urn:oasis:names:tc:SAML:2.0:assertion");

			xmlElement.SetStringAttribute("Namespace", ActionNamespace!);
			xmlElement.SetValue(ActionValue);

			return xmlElement;
		}
	}
}
