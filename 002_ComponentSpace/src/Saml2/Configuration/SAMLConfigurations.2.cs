namespace ComponentSpace.SAML2.Configuration
{
	using System;
	using System.Xml;
	using System.Collections.Generic;
	using ComponentSpace.SAML2.Exceptions;
	using ComponentSpace.SAML2.Utility;

	/// <summary>
	/// Provides overall configuration.
	/// </summary>
	public class SAMLConfigurations
	{
		#region Private Fields...
		/// <summary>
		/// Indicates whether configuration is to be reloaded on change. 
		/// </summary>
		private bool reloadOnConfigurationChange = true;

		/// <summary>
		/// Indictes whether messages are to be validated against the SAML XML schema.
		/// </summary>
		private bool validateMessagesAgainstSchema = true;

		/// <summary>
		/// The SAML configurations.
		/// </summary>
		private IList<SAMLConfiguration> samlConfigurations = new List<SAMLConfiguration>();
		#endregion

		/// <summary>
		/// Initializes a new instance of the SAMLConfigurations class.
		/// </summary>
		public SAMLConfigurations()
		{
		}

		/// <summary>
		/// Initializes a new instance of the SAMLConfigurations class from XML.
		/// </summary>
		/// <param name="xmlElement">The SAMLConfigurations XML element.</param>
		public SAMLConfigurations(XmlElement xmlElement) 
		{
			Xml.CheckElementName(xmlElement, "SAMLConfigurations", Constants.Namespace.Configuration);

			// Get the SAMLConfiguration elements.
			var samlConfigurationElements = Xml.GetChildElements(xmlElement, "SAMLConfiguration", Constants.Namespace.Configuration);

			if (samlConfigurationElements.Count == 1)
			{
				// Allow the name to be omitted if there's only one SAMLConfiguration.
				var samlConfiguration = new SAMLConfiguration((XmlElement) samlConfigurationElements[0]);

				samlConfigurations.Add(samlConfiguration);
			}
			else
			{
				// Multiple SAMLConfiguration specified. Ensure they all have names.
				foreach (XmlElement samlConfigurationElement in Xml.GetChildElements(xmlElement, "SAMLConfiguration", Constants.Namespace.Configuration))
				{
					var samlConfiguration = new SAMLConfiguration(samlConfigurationElement);

					if (String.IsNullOrEmpty(samlConfiguration.Name))
					{
						throw new SAMLConfigurationException("The SAML configuration is missing its name.");
					}

					samlConfigurations.Add(samlConfiguration);
				}
			}

			this.reloadOnConfigurationChange = Xml.GetOptionalBoolAttribute(xmlElement, "ReloadOnConfigurationChange", true);
			this.validateMessagesAgainstSchema = Xml.GetOptionalBoolAttribute(xmlElement, "ValidateMessagesAgainstSchema", true);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the configuration should be reloaded on configuration change.
		/// </summary>
		/// <value>
		///   <c>true</c> if the configuration should is to be reloaded; otherwise, <c>false</c>.
		/// </value>
		public bool ReloadOnConfigurationChange
		{
			get { return reloadOnConfigurationChange; }
			set { reloadOnConfigurationChange = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the messages are to be validated against the SAML XSD.
		/// </summary>
		/// <value>
		///   <c>true</c> if the messages are to be validated; otherwise, <c>false</c>.
		/// </value>
		public bool ValidateMessagesAgainstSchema
		{
			get { return validateMessagesAgainstSchema; }
			set { validateMessagesAgainstSchema = value; }
		}

		/// <summary>
		/// Gets or sets the SAML configurations.
		/// </summary>
		/// <value>
		/// The SAML configurations.
		/// </value>
		public IList<SAMLConfiguration> Configurations
		{
			get { return samlConfigurations; }
			set { samlConfigurations = value; }
		}

		/// <summary>
		/// Adds a SAML configuration.
		/// </summary>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		public void AddConfiguration(SAMLConfiguration samlConfiguration)
		{
			samlConfigurations.Add(samlConfiguration);
		}

		/// <summary>
		/// Removes a SAML configuration.
		/// </summary>
		/// <param name="name">The SAML configuration name.</param>
		public void RemoveConfiguration(string name)
		{
			for (int i = 0; i < samlConfigurations.Count; i++)
			{
				if (name == samlConfigurations[i].Name)
				{
					samlConfigurations.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Gets the SAML configuration.
		/// </summary>
		/// <param name="name">The configuration name. May be null if only one configuration is present.</param>
		/// <returns>The SAML configuration.</returns>
		public SAMLConfiguration GetConfiguration(string name)
		{
			if (samlConfigurations.Count == 0)
			{
				throw new SAMLConfigurationException("A SAML configuration hasn't been specified.");
			}

			// Return the one and only configuration.
			if (samlConfigurations.Count == 1)
			{
				return samlConfigurations[0];	
			}

			// There's more than one configuration so the configuration name needs to have been specified.
			if (String.IsNullOrEmpty(name))
			{
				throw new SAMLConfigurationException("Multiple SAML configurations exist but a configuration name hasn't been specified.");
			}
			
			// Return the configuration.
			foreach (SAMLConfiguration samlConfiguration in samlConfigurations)
			{
				if (name == samlConfiguration.Name)
				{
					return samlConfiguration;
				}
			}

			throw new SAMLConfigurationException("A SAML configuration with the name " + name + " couldn't be found.");
		}

		/// <summary>
		/// Returns the SAML configuration as an XML element.
		/// </summary>
		/// <returns>The SAML configuration XML element.</returns>
		public XmlElement ToXml()
		{
			XmlDocument xmlDocument = Xml.CreateDocument();

			XmlElement xmlElement = ToXml(xmlDocument);

			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Returns the SAML configuration as an XML element.
		/// </summary>
		/// <param name="xmlDocument">The XML document to which the XML element will be added.</param>
		/// <returns>The SAML configuration XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("SAMLConfigurations", Constants.Namespace.Configuration);

			foreach (SAMLConfiguration samlConfiguration in samlConfigurations)
			{
				xmlElement.AppendChild(samlConfiguration.ToXml(xmlDocument));
			}

			if (!reloadOnConfigurationChange)
			{
				xmlElement.SetAttribute("ReloadOnConfigurationChange", Xml.ToBooleanString(this.reloadOnConfigurationChange));
			}

			if (!validateMessagesAgainstSchema)
			{
				xmlElement.SetAttribute("ValidateMessagesAgainstSchema", Xml.ToBooleanString(this.validateMessagesAgainstSchema));
			}

			return xmlElement; 
		}
	}
}
