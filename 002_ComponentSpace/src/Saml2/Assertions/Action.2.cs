namespace ComponentSpace.SAML2.Assertions
{
	using System;
	using System.Xml;
	using ComponentSpace.SAML2.Exceptions;
	using SAMLConstants = ComponentSpace.SAML2.Protocols.SAMLConstants;
	
	/// <summary>
	/// Defines an action.
	/// </summary>
	public class Action
	{
		private string actionNamespace;					// The namespace.
		private string actionValue;						// The value.

		/// <summary>
		/// Determines if the specified XML is a valid Action instance.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns><b>true</b> if the XML is valid; <i>false</i> otherwise.</returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("Action") && xmlElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_URI_ASSERTION);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public Action()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="actionNamespace">The namespace.</param>
		/// <param name="actionValue">The value.</param>
		public Action(string actionNamespace, string actionValue)
		{
			this.actionNamespace = actionNamespace;
			this.actionValue = actionValue;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="SAMLSerializationException">Thrown if the XML does not represent a valid instance.</exception>
		public Action(System.Xml.XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not an Action.");
			}

			if (xmlElement.HasAttribute("Namespace")) actionNamespace = xmlElement.GetAttribute("Namespace").Trim();
			actionValue = xmlElement.InnerText.Trim();
		}

		/// <summary>
		/// Gets or sets the namespace.
		/// </summary>
		public string ActionNamespace
		{
			get {return actionNamespace;}
			set {actionNamespace = value;}
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		public string ActionValue
		{
			get {return actionValue;}
			set {actionValue = value;}
		}

		/// <summary>
		/// Serializes to XML.
		/// </summary>
		/// <param name="xmlDocument">The owner document.</param>
		/// <returns>The XML element.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(SAMLConstants.PREFIX_ASSERTION, "Action", SAMLConstants.NAMESPACE_URI_ASSERTION);

			if (!String.IsNullOrEmpty(actionNamespace)) xmlElement.SetAttribute("Namespace", actionNamespace);
			xmlElement.AppendChild(xmlDocument.CreateTextNode(actionValue));

			return xmlElement;
		}
	}
}
