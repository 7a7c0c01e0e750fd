/*
 * Turns an authorization decision query element into an object and back. The XML constructor first
 * lets the base class read the subject part, then checks the element's name and namespace, reads
 * the Resource attribute and collects the Action and Evidence children. ToXml rebuilds the element
 * in a fixed order: the base class output, then the actions in list order, then the evidence if it
 * is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using ComponentSpace.SAML.Assertions;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Provides an authorization decision query.
	/// </summary>
	public class AuthorizationDecisionQuery : SubjectQuery
	{
		private string resource;
		/// <summary>
		/// Starts as an empty list, so an element with no Action children gives an empty list
		/// rather than null; ToXml enumerates this list, so a replacement set through Actions must
		/// not be null.
		/// </summary>
		private IList<ComponentSpace.SAML.Assertions.Action> actions = new List<ComponentSpace.SAML.Assertions.Action>();
		private Evidence evidence;

		/// <summary>
		/// Determine if the XML element is a valid authorization decision query.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>A boolean indicating if the XML element is a valid authorization decision query.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("AuthorizationDecisionQuery") &&
				   xmlElement.NamespaceURI.Equals(SAML.Saml1ProtocolNamespaceURI);
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public AuthorizationDecisionQuery()
		{
		}
		
		/// <summary>
		/// Construct from XML.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="SAMLSerializationException">Thrown when the XML cannot be deserialized.</exception>
		public AuthorizationDecisionQuery(XmlElement xmlElement)
			: base(xmlElement)
		{
			// This name check runs only after the base constructor has already read the same
			// element.
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an authorization decision query.");

			if (xmlElement.HasAttribute("Resource"))
				resource = xmlElement.GetAttribute("Resource").Trim();

			// Children that are neither an Action nor Evidence are skipped. If several Evidence
			// elements appear, the last one is kept, because each one replaces the field.
			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if (node is XmlElement)
				{
					XmlElement childElement = (XmlElement)node;

					if (ComponentSpace.SAML.Assertions.Action.IsValid(childElement))
						actions.Add(new ComponentSpace.SAML.Assertions.Action(childElement));
					else if (Evidence.IsValid(childElement))
						evidence = new Evidence(childElement);
				}
			}
		}
		
		/// <summary>
		/// Get or set the resource.
		/// </summary>
		public string Resource
		{
			get {return resource;}
			set {resource = value;}
		}

		/// <summary>
		/// Get the list of actions.
		/// </summary>
		public IList<ComponentSpace.SAML.Assertions.Action> Actions
		{
			get {return actions;}
			set {actions = value;}
		}
		
		/// <summary>
		/// Get or set the evidence.
		/// </summary>
		public Evidence Evidence
		{
			get {return evidence;}
			set {evidence = value;}
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlDocument">The owner XML document.</param>
		/// <returns>A XML element representing the object.</returns>
		public override XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(SAML.Saml1ProtocolPrefix, "AuthorizationDecisionQuery", SAML.Saml1ProtocolNamespaceURI);
			// The subject element, when the base class builds one, is appended as the first child,
			// so the subject part comes before the actions and the evidence.
			XmlElement subjectElement = base.ToXml(xmlDocument);
			if (subjectElement != null)
				xmlElement.AppendChild(subjectElement);
			// Resource is written on every call, unlike evidence, which is added only when it is
			// not null.
			xmlElement.SetAttribute("Resource", resource);

			// Actions.
			foreach (ComponentSpace.SAML.Assertions.Action action in actions)
				xmlElement.AppendChild(action.ToXml(xmlDocument));

			if (evidence != null)
				xmlElement.AppendChild(evidence.ToXml(xmlDocument));

			return xmlElement;
		}
	}
}
