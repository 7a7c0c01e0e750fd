using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Assertions
{
	/// <summary>
	/// SAML assertion.
	/// </summary>
	public class SamlAssertion
	{
		/// <summary>
		/// Is valid SAML assertion.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		/// <returns>True; if a valid SAML assertion.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return (xmlElement.IsElement("Assertion", "urn:oasis:names:tc:SAML:2.0:assertion"));
		}

		/// <summary>
		/// Initializes a new <see cref="SamlAssertion"/> instance.
		/// </summary>
		public SamlAssertion()
		{
			License.Check();

			Version = "2.0";
			ID = RandomNumber.GenerateRandomID(32);
			IssueInstant = DateTime.UtcNow;
		}

		/// <summary>
		/// Initializes a new <see cref="SamlAssertion"/> instance from an XML element.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public SamlAssertion(XmlElement xmlElement)
		{
			License.Check();

			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not a SAML v2.0 assertion.");
			}

			Version = xmlElement.GetStringAttribute("Version");
			ID = xmlElement.GetStringAttribute("ID");
			IssueInstant = xmlElement.GetDateTimeAttribute("IssueInstant");

			foreach (var childXmlElement in xmlElement.GetChildElements())
			{
				if (Issuer.IsValid(childXmlElement))
				{
					Issuer = new Issuer(childXmlElement);
				}
				else if (Subject.IsValid(childXmlElement))
				{
					Subject = new Subject(childXmlElement);
				}
				else if (Conditions.IsValid(childXmlElement))
				{
					Conditions = new Conditions(childXmlElement);
				}
				else if (Advice.IsValid(childXmlElement))
				{
					Advice = new Advice(childXmlElement);
				}
				else if (AuthnStatement.IsValid(childXmlElement))
				{
					Statements.Add(new AuthnStatement(childXmlElement));
				}
				else if (AuthzDecisionStatement.IsValid(childXmlElement))
				{
					Statements.Add(new AuthzDecisionStatement(childXmlElement));
				}
				else if (AttributeStatement.IsValid(childXmlElement))
				{
					Statements.Add(new AttributeStatement(childXmlElement));
				}
			}
		}

		/// <summary>
		/// Gets the Name ID from the assertion.
		/// </summary>
		/// <returns>Name ID if present else null.</returns>
		public string GetNameID()
		{
			string result = null;

			if (Subject != null &&
				Subject.NameID != null)
			{
				result = Subject.NameID.Name;
			}

			return (result);
		}

		/// <summary>
		/// Gets the authentication statements from the assertion.
		/// </summary>
		/// <returns>Authentication statements.</returns>
		public IList<AuthnStatement> GetAuthenticationStatements()
		{
			var authenticationStatements = new List<AuthnStatement>();

			if (Statements != null)
			{
				foreach (var statement in Statements)
				{
					if (statement is AuthnStatement)
					{
						authenticationStatements.Add((AuthnStatement)statement);
					}
				}
			}

			return (authenticationStatements);
		}

		/// <summary>
		/// Gets the authorization decision statements from the assertion.
		/// </summary>
		/// <returns>Authorization decision statements.</returns>
		public IList<AuthzDecisionStatement> GetAuthorizationDecisionStatements()
		{
			var authorizationDecisionStatements = new List<AuthzDecisionStatement>();

			if (Statements != null)
			{
				foreach (var statement in Statements)
				{
					if (statement is AuthzDecisionStatement)
					{
						authorizationDecisionStatements.Add((AuthzDecisionStatement)statement);
					}
				}
			}

			return (authorizationDecisionStatements);
		}

		/// <summary>
		/// Gets the attribute statements from the assertion.
		/// </summary>
		/// <returns>Attribute statements.</returns>
		public IList<AttributeStatement> GetAttributeStatements()
		{
			var attributeStatements = new List<AttributeStatement>();

			if (Statements != null)
			{
				foreach (var statement in Statements)
				{
					if (statement is AttributeStatement)
					{
						attributeStatements.Add((AttributeStatement)statement);
					}
				}
			}

			return (attributeStatements);
		}

		/// <summary>
		/// Gets the attributes from the assertion.
		/// </summary>
		/// <returns>Unencrypted attributes.</returns>
		public IList<SamlAttribute> GetAttributes()
		{
			var attributes = new List<SamlAttribute>();

			foreach (var attributeStatement in GetAttributeStatements())
			{
				foreach (var attribute in attributeStatement.GetUnencryptedAttributes())
				{
					attributes.Add(attribute);
				}
			}

			return (attributes);
		}

		/// <summary>
		/// Gets the attribute values for an attribute, e.g. http://schemas.microsoft.com/ws/2008/06/identity/claims/role.
		/// </summary>
		/// <param name="attributeName">Attribute name.</param>
		/// <returns>Unencrypted attributes.</returns>
		public IList<SamlAttribute> GetAttributes(string attributeName)
		{
			var attributes = new List<SamlAttribute>();

			foreach (var attributeStatement in GetAttributeStatements())
			{
				foreach (var attribute in attributeStatement.GetUnencryptedAttributes())
				{
					if (attribute.Name == attributeName)
					{
						attributes.Add(attribute);
					}
				}
			}

			return (attributes);
		}

		/// <summary>
		/// Gets the attribute values for an attribute, e.g. Role.
		/// </summary>
		/// <param name="friendlyName">Attribute friendly name.</param>
		/// <returns>Unencrypted attributes.</returns>
		public IList<SamlAttribute> GetAttributesByFriendlyName(string friendlyName)
		{
			var attributes = new List<SamlAttribute>();

			foreach (var attributeStatement in GetAttributeStatements())
			{
				foreach (var attribute in attributeStatement.GetUnencryptedAttributes())
				{
					if (attribute.FriendlyName == friendlyName)
					{
						attributes.Add(attribute);
					}
				}
			}

			return (attributes);
		}

		/// <summary>
		/// Gets the first attribute values for an attribute, e.g. http://schemas.microsoft.com/ws/2008/06/identity/claims/role.
		/// </summary>
		/// <param name="attributeName">Attribute name.</param>
		/// <returns>Attribute value.</returns>
		public string GetAttributeValue(string attributeName)
		{
			var attributes = GetAttributes(attributeName);
			return (attributes.Count == 0 ? null : attributes[0].ToString());
		}

		/// <summary>
		/// Gets the first attribute values for an attribute, e.g. Role.
		/// </summary>
		/// <param name="friendlyName">Attribute friendly name.</param>
		/// <returns>Attribute value.</returns>
		public string GetAttributeValueByFriendlyName(string friendlyName)
		{
			var attributes = GetAttributesByFriendlyName(friendlyName);
			return (attributes.Count == 0 ? null : attributes[0].ToString());
		}

		/// <summary>
		/// Sets the attribute value.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="value">Value</param>
		public void SetAttributeValue(string name, string value)
		{
			SetAttributeValue(name, null, null, value);
		}

		/// <summary>
		/// Sets the attribute value.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="nameFormat">Name format.</param>
		/// <param name="friendlyName">Friendly name.</param>
		/// <param name="value">Value</param>
		public void SetAttributeValue(string name, string nameFormat, string friendlyName, string value)
		{
			var attributeStatement = new AttributeStatement();

			attributeStatement.Attributes.Add(new AttributeListItem()
			{
				SamlAttribute = new SamlAttribute(name, nameFormat, friendlyName, value)
			});

			Statements.Add(attributeStatement);
		}

		/// <summary>
		/// Gets the XML.
		/// </summary>
		/// <returns>XML element.</returns>
		public XmlElement ToXml()
		{
			var xmlDocument = XmlExtensions.CreateDocument();
			var xmlElement = ToXml(xmlDocument);
			xmlDocument.AppendChild(xmlElement);

			return (xmlElement);
		}

		/// <summary>
		/// Gets the XML.
		/// </summary>
		/// <returns>XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("saml", "Assertion", "urn:oasis:names:tc:SAML:2.0:assertion");

			xmlElement.SetStringAttribute("Version", Version);
			xmlElement.SetStringAttribute("ID", ID);
			xmlElement.SetDateTimeAttribute("IssueInstant", IssueInstant);

			xmlElement.AddChild(Issuer?.ToXml(xmlDocument));
			xmlElement.AddChild(Subject?.ToXml(xmlDocument));
			xmlElement.AddChild(Conditions?.ToXml(xmlDocument));
			xmlElement.AddChild(Advice?.ToXml(xmlDocument));

			foreach (var statement in Statements)
			{
				if (statement is AuthnStatement)
				{
					xmlElement.AddChild(((AuthnStatement)statement).ToXml(xmlDocument));
				}
				else if (statement is AuthzDecisionStatement)
				{
					xmlElement.AddChild(((AuthzDecisionStatement)statement).ToXml(xmlDocument));
				}
				else if (statement is AttributeStatement)
				{
					xmlElement.AddChild(((AttributeStatement)statement).ToXml(xmlDocument));
				}
			}

			return (xmlElement);
		}

		/// <summary>
		/// Gets a string representation.
		/// </summary>
		/// <returns>String representation.</returns>
		public override string ToString()
		{
			return (ToXml().OuterXml);
		}

		#region Public Properties
		/// <summary>
		/// Gets or sets the version.
		/// </summary>
		public string Version
		{
			get => this._version;
			set => this._version = value;
		}

		/// <summary>
		/// Gets or sets the ID.
		/// </summary>
		public string ID
		{
			get => this._iD;
			set => this._iD = value;
		}

		/// <summary>
		/// Gets or sets the issue instant.
		/// </summary>
		public DateTime? IssueInstant
		{
			get => this._issueInstant;
			set => this._issueInstant = value;
		}

		/// <summary>
		/// Gets or sets the issuer.
		/// </summary>
		public Issuer Issuer
		{
			get => this._issuer;
			set => this._issuer = value;
		}

		/// <summary>
		/// Gets or sets the subject.
		/// </summary>
		public Subject Subject
		{
			get => this._subject;
			set => this._subject = value;
		}

		/// <summary>
		/// Gets or sets the conditions.
		/// </summary>
		public Conditions Conditions
		{
			get => this._conditions;
			set => this._conditions = value;
		}

		/// <summary>
		/// Gets or sets the advice.
		/// </summary>
		public Advice Advice
		{
			get => this._advice;
			set => this._advice = value;
		}

		/// <summary>
		/// Gets or sets the statements.
		/// </summary>
		public IList<IStatement> Statements
		{
			get => this._statements;
			set => this._statements = value;
		}
		#endregion

		#region Private Fields
		private string _version;
		private string _iD;
		private DateTime? _issueInstant;
		private Issuer _issuer;
		private Subject _subject;
		private Conditions _conditions;
		private Advice _advice;
		private IList<IStatement> _statements = new List<IStatement>();
		#endregion
	}
}
