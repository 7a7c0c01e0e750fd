namespace ComponentSpace.SAML2.Configuration
{
	using System;
	using System.Xml;
	using System.Collections.Generic;
	using ComponentSpace.SAML2.Exceptions;
	using ComponentSpace.SAML2.Utility;

	/// <summary>
	/// Provides overall local and partner provider configuration.
	/// </summary>
	public class SAMLConfiguration : Entity
	{
		#region Private Fields...
		/// <summary>
		/// The configuration name.
		/// </summary>
		private string name;

		/// <summary>
		/// The local identity provider configuration.
		/// </summary>
		private LocalIdentityProviderConfiguration localIdentityProviderConfiguration;

		/// <summary>
		/// The local service provider configuration.
		/// </summary>
		private LocalServiceProviderConfiguration localServiceProviderConfiguration;

		/// <summary>
		/// The partner identity provider configurations.
		/// </summary>
		private IList<PartnerIdentityProviderConfiguration> partnerIdentityProviderConfigurations = new List<PartnerIdentityProviderConfiguration>();

		/// <summary>
		/// The partner service provider configurations.
		/// </summary>
		private IList<PartnerServiceProviderConfiguration> partnerServiceProviderConfigurations = new List<PartnerServiceProviderConfiguration>();
		#endregion

		/// <summary>
		/// Initializes a new instance of the SAMLConfiguration class.
		/// </summary>
		public SAMLConfiguration()
		{
		}

		/// <summary>
		/// Initializes a new instance of the SAMLConfiguration class from XML.
		/// </summary>
		/// <param name="xmlElement">The SAMLConfiguration XML element.</param>
		public SAMLConfiguration(XmlElement xmlElement) 
		{
			Xml.CheckElementName(xmlElement, "SAMLConfiguration", Constants.Namespace.Configuration);

			this.name = Xml.GetOptionalAttribute(xmlElement, "Name", null);

			// Get the local identity provider.
			var element = Xml.GetOptionalChildElement(xmlElement, "IdentityProvider", Constants.Namespace.Configuration);

			if (element != null)
			{
				this.localIdentityProviderConfiguration = new LocalIdentityProviderConfiguration(element);
			}

			// Get the partner service providers.
			element = Xml.GetOptionalChildElement(xmlElement, "PartnerServiceProviders", Constants.Namespace.Configuration);

			if (element != null)
			{
				foreach (XmlElement partnerServiceProviderElement in Xml.GetChildElements(element, "PartnerServiceProvider", Constants.Namespace.Configuration))
				{
					var partnerServiceProviderConfiguration = new PartnerServiceProviderConfiguration(partnerServiceProviderElement);
					AddPartnerServiceProvider(partnerServiceProviderConfiguration);
				}
			}

			// Get the local service provider.
			element = Xml.GetOptionalChildElement(xmlElement, "ServiceProvider", Constants.Namespace.Configuration);

			if (element != null)
			{
				this.localServiceProviderConfiguration = new LocalServiceProviderConfiguration(element);
			}

			// Get the partner identity providers.
			element = Xml.GetOptionalChildElement(xmlElement, "PartnerIdentityProviders", Constants.Namespace.Configuration);

			if (element != null)
			{
				foreach (XmlElement partnerIdentityProviderElement in Xml.GetChildElements(element, "PartnerIdentityProvider", Constants.Namespace.Configuration))
				{
					var partnerIdentityProviderConfiguration = new PartnerIdentityProviderConfiguration(partnerIdentityProviderElement);

					AddPartnerIdentityProvider(partnerIdentityProviderConfiguration);
				}
			}

			if (this.localIdentityProviderConfiguration == null && this.localServiceProviderConfiguration == null)
			{
				throw new SAMLConfigurationException("A local identity or service provider must be configured.");
			}

			if (this.localIdentityProviderConfiguration != null && this.partnerServiceProviderConfigurations.Count == 0)
			{
				Diagnostics.Verbose("No partner service providers have been configured.");
			}

			if (this.localServiceProviderConfiguration != null && this.partnerIdentityProviderConfigurations.Count == 0)
			{
				Diagnostics.Verbose("No partner identity providers have been configured.");
			}
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name
		{
			get { return name; } 
			set { name = value; }
		}

		/// <summary>
		/// Gets or sets the local identity provider configuration.
		/// </summary>
		public LocalIdentityProviderConfiguration LocalIdentityProviderConfiguration
		{
			get { return localIdentityProviderConfiguration; }
			set { localIdentityProviderConfiguration = value; }
		}

		/// <summary>
		/// Gets or sets the local service provider configuration.
		/// </summary>
		public LocalServiceProviderConfiguration LocalServiceProviderConfiguration
		{
			get { return localServiceProviderConfiguration; }
			set { localServiceProviderConfiguration = value; }
		}

		/// <summary>
		/// Gets or sets the partner identity provider configurations.
		/// </summary>
		/// <value>
		/// The partner identity provider configurations.
		/// </value>
		public IList<PartnerIdentityProviderConfiguration> PartnerIdentityProviderConfigurations
		{
			get { return partnerIdentityProviderConfigurations; }
			set { partnerIdentityProviderConfigurations = value; }
		}

		/// <summary>
		/// Gets or sets the partner service provider configurations.
		/// </summary>
		/// <value>
		/// The partner service provider configurations.
		/// </value>
		public IList<PartnerServiceProviderConfiguration> PartnerServiceProviderConfigurations
		{
			get { return partnerServiceProviderConfigurations; }
			set { partnerServiceProviderConfigurations = value; }
		}
		
		/// <summary>
		/// Adds a partner identity provider configuration.
		/// </summary>
		/// <param name="partnerIdentityProviderConfiguration">The partner identity provider configuration.</param>
		public void AddPartnerIdentityProvider(PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration)
		{
			this.partnerIdentityProviderConfigurations.Add(partnerIdentityProviderConfiguration);
		}

		/// <summary>
		/// Removes a partner identity provider configuration.
		/// </summary>
		/// <param name="name">The partner identity provider configuration name.</param>
		public void RemovePartnerIdentityProvider(string name)
		{
			for (int i = 0; i < this.partnerIdentityProviderConfigurations.Count; i++)
			{
				if (name.Equals(partnerIdentityProviderConfigurations[i].Name, StringComparison.OrdinalIgnoreCase))
				{
					this.partnerIdentityProviderConfigurations.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Gets a partner identity provider configuration.
		/// </summary>
		/// <param name="name">The partner identity provider configuration name. May be <see langword="null"/> if there is only one partner identity provider configured.</param>
		/// <returns>
		/// The partner identity provider configuration.
		/// </returns>
		public PartnerIdentityProviderConfiguration GetPartnerIdentityProvider(string name)
		{
			if (this.partnerIdentityProviderConfigurations.Count == 0)
			{
				throw new SAMLConfigurationException("No partner identity providers have been configured.");
			}

			if (String.IsNullOrEmpty(name))
			{
				if (this.partnerIdentityProviderConfigurations.Count != 1)
				{
					throw new SAMLConfigurationException("Multiple partner identity providers are configured so the partner identity provider name must be specified.");
				}

				return partnerIdentityProviderConfigurations[0];
			}

			foreach (PartnerIdentityProviderConfiguration fettedPartnerIdentityProviderConfiguration in partnerIdentityProviderConfigurations)
			{
				if (name.Equals(fettedPartnerIdentityProviderConfiguration.Name, StringComparison.OrdinalIgnoreCase))
				{
					return fettedPartnerIdentityProviderConfiguration;
				}
			}

			throw new SAMLConfigurationException(String.Format("The partner identity provider {0} is not configured.", name));
		}

		/// <summary>
		/// Adds a partner service provider configuration.
		/// </summary>
		/// <param name="partnerServiceProviderConfiguration">The partner service provider configuration.</param>
		public void AddPartnerServiceProvider(PartnerServiceProviderConfiguration partnerServiceProviderConfiguration)
		{
			this.partnerServiceProviderConfigurations.Add(partnerServiceProviderConfiguration);
		}

		/// <summary>
		/// Removes a partner service provider configuration.
		/// </summary>
		/// <param name="name">The partner service provider configuration name.</param>
		public void RemovePartnerServiceProvider(string name)
		{
			for (int i = 0; i < this.partnerServiceProviderConfigurations.Count; i++)
			{
				if (name.Equals(partnerServiceProviderConfigurations[i].Name, StringComparison.OrdinalIgnoreCase))
				{
					this.partnerServiceProviderConfigurations.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Gets a partner service provider configuration.
		/// </summary>
		/// <param name="name">The partner service provider configuration name. May be <see langword="null"/> if there is only one partner service provider configured.</param>
		/// <returns>
		/// The partner service provider configuration.
		/// </returns>
		public PartnerServiceProviderConfiguration GetPartnerServiceProvider(string name)
		{
			if (this.partnerServiceProviderConfigurations.Count == 0)
			{
				throw new SAMLConfigurationException("No partner service providers have been configured.");
			}
			
			if (String.IsNullOrEmpty(name))
			{
				if (this.partnerServiceProviderConfigurations.Count != 1)
				{
					throw new SAMLConfigurationException("Multiple partner service providers are configured so the partner service provider name must be specified.");
				}

				return partnerServiceProviderConfigurations[0];
			}

			foreach (PartnerServiceProviderConfiguration fettedPartnerServiceProviderConfiguration in partnerServiceProviderConfigurations)
			{
				if (name.Equals(fettedPartnerServiceProviderConfiguration.Name, StringComparison.OrdinalIgnoreCase))
				{
					return fettedPartnerServiceProviderConfiguration;
				}
			}

			throw new SAMLConfigurationException(String.Format("The partner service provider {0} is not configured.", name));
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
			XmlElement xmlElement = xmlDocument.CreateElement("SAMLConfiguration", Constants.Namespace.Configuration);

			if (this.localIdentityProviderConfiguration != null)
			{
				XmlElement identityProviderElement = xmlDocument.CreateElement("IdentityProvider", Constants.Namespace.Configuration);
				 
				this.localIdentityProviderConfiguration.ToXml(identityProviderElement);

				xmlElement.AppendChild(identityProviderElement);
			}

			if (this.partnerServiceProviderConfigurations.Count > 0)
			{
				XmlElement partnerServiceProvidersElement = xmlDocument.CreateElement("PartnerServiceProviders", Constants.Namespace.Configuration);

				xmlElement.AppendChild(partnerServiceProvidersElement);

				foreach (PartnerServiceProviderConfiguration partnerServiceProviderConfiguration in this.partnerServiceProviderConfigurations)
				{
					XmlElement partnerServiceProviderElement = xmlDocument.CreateElement("PartnerServiceProvider", Constants.Namespace.Configuration);

					partnerServiceProviderConfiguration.ToXml(partnerServiceProviderElement);

					partnerServiceProvidersElement.AppendChild(partnerServiceProviderElement);
				}
			}

			if (this.localServiceProviderConfiguration != null)
			{
				XmlElement serviceProviderElement = xmlDocument.CreateElement("ServiceProvider", Constants.Namespace.Configuration);
				 
				this.localServiceProviderConfiguration.ToXml(serviceProviderElement);

				xmlElement.AppendChild(serviceProviderElement);
			}

			if (this.partnerIdentityProviderConfigurations.Count > 0)
			{
				XmlElement partnerIdentityProvidersElement = xmlDocument.CreateElement("PartnerIdentityProviders", Constants.Namespace.Configuration);

				xmlElement.AppendChild(partnerIdentityProvidersElement);

				foreach (PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration in this.partnerIdentityProviderConfigurations)
				{
					XmlElement partnerIdentityProviderElement = xmlDocument.CreateElement("PartnerIdentityProvider", Constants.Namespace.Configuration);

					partnerIdentityProviderConfiguration.ToXml(partnerIdentityProviderElement);

					partnerIdentityProvidersElement.AppendChild(partnerIdentityProviderElement);
				}
			}

			if (!String.IsNullOrEmpty(name))
			{
				xmlElement.SetAttribute("Name", name);
			}

			return xmlElement; 
		}
	}
}
