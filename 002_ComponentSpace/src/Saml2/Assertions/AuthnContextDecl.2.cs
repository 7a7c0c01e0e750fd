/*
 * Holds a SAML AuthnContextDecl as the raw list of its child nodes and rebuilds the element from
 * that list. Nothing inside the declaration is interpreted: it is taken from the source element's
 * children and deep-copied into the target document on output.
 */
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using System;
using System.Xml;

namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// Class encapsulating a SAML authentication context declaration.
	/// </summary>
	public class AuthnContextDecl
	{
		#region Private Fields

		/// <summary>
		/// May be null, in which case ToXml emits an empty element.
		/// </summary>
		private XmlNodeList declaration;

		#endregion

		/// <summary>
		/// Determines whether the XML element is a well-formed authentication context declaration.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>
		/// <c>True</c> if the XML element is well-formed, otherwise <c>False</c>.
		/// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals(Elements.AuthnContextDecl) &&
				xmlElement.NamespaceURI.Equals(Namespaces.ASSERTION);
		}

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public AuthnContextDecl() {}

		/// <summary>
		/// Initialized constructor.
		/// </summary>
		/// <param name="declaration">The declaration.</param>
		public AuthnContextDecl(XmlNodeList declaration)
		{
			this.declaration = declaration;
		}

		/// <summary>
		/// Initialized constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AuthnContextDecl(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an AuthnContextDecl.");

			// ChildNodes is a live view of the source element, so the nodes are not copied here
			// and later edits to that element change what ToXml writes.
			declaration = xmlElement.ChildNodes;
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the declaration.
		/// </summary>
		/// <value>
		/// The declaration.
		/// </value>
		public XmlNodeList Declaration
		{
			get { return declaration; }
			set { declaration = value; }
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Converts to an XML element.
		/// </summary>
		/// <param name="xmlDocument">The XML document context.</param>
		/// <returns>
		/// The XML element.
		/// </returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(Elements.ASSERTION_PREFIX, Elements.AuthnContextDecl, Namespaces.ASSERTION);

			if (declaration != null)
			{
				foreach(XmlNode xmlDeclaration in declaration)
				{
					// ImportNode deep-copies each node into the target document, because a node
					// owned by another document cannot be appended directly; as a result the
					// source nodes are never moved or altered.
					xmlElement.AppendChild(xmlDocument.ImportNode(xmlDeclaration, true));
				}
			}
			return xmlElement;
		}
		#endregion
	}
}
