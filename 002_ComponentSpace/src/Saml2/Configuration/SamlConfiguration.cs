using Newtonsoft.Json;

namespace ComponentSpace.Saml2.Configuration
{
	/// <summary>
	/// Represents the SAML configuration.
	/// </summary>
	public class SamlConfiguration : Entity
	{
		/// <summary>
		/// The unique configuration name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The local identity provider configuration.
		/// </summary>
		public LocalIdentityProviderConfiguration LocalIdentityProviderConfiguration { get; set; }

		/// <summary>
		/// The local service provider configuration.
		/// </summary>
		public LocalServiceProviderConfiguration LocalServiceProviderConfiguration { get; set; }

		/// <summary>
		/// The partner identity provider configurations.
		/// </summary>
		public System.Collections.Generic.IList<PartnerIdentityProviderConfiguration> PartnerIdentityProviderConfigurations { get; set; }

		/// <summary>
		/// The partner service provider configurations.
		/// </summary>
		public System.Collections.Generic.IList<PartnerServiceProviderConfiguration> PartnerServiceProviderConfigurations { get; set; }

		/// <summary>
		/// Adds a partner identity provider configuration.
		/// </summary>
		/// <param name="partnerIdentityProviderConfiguration">The partner identity provider configuration.</param>
		public void Add(PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration)
		{
			if (PartnerIdentityProviderConfigurations == null)
			{
				PartnerIdentityProviderConfigurations = new System.Collections.Generic.List<PartnerIdentityProviderConfiguration>();
			}

			PartnerIdentityProviderConfigurations.Add(partnerIdentityProviderConfiguration);
		}

		/// <summary>
		/// Adds a partner service provider configuration.
		/// </summary>
		/// <param name="partnerServiceProviderConfiguration">The partner service provider configuration.</param>
		public void Add(PartnerServiceProviderConfiguration partnerServiceProviderConfiguration)
		{
			if (PartnerServiceProviderConfigurations == null)
			{
				PartnerServiceProviderConfigurations = new System.Collections.Generic.List<PartnerServiceProviderConfiguration>();
			}

			PartnerServiceProviderConfigurations.Add(partnerServiceProviderConfiguration);
		}

		/// <summary>
		/// Adds partners identity provider configurations.
		/// </summary>
		/// <param name="partnerIdentityProviderConfigurations">The partner identity provider configurations.</param>
		public void Add(System.Collections.Generic.IList<PartnerIdentityProviderConfiguration> partnerIdentityProviderConfigurations)
		{
			if (partnerIdentityProviderConfigurations == null)
			{
				return;
			}

			if (PartnerIdentityProviderConfigurations == null)
			{
				PartnerIdentityProviderConfigurations = new System.Collections.Generic.List<PartnerIdentityProviderConfiguration>();
			}

			foreach (var partnerIdentityProviderConfiguration in partnerIdentityProviderConfigurations)
			{
				PartnerIdentityProviderConfigurations.Add(partnerIdentityProviderConfiguration);
			}
		}

		/// <summary>
		/// Adds partners service provider configurations.
		/// </summary>
		/// <param name="partnerServiceProviderConfigurations">The partner service provider configurations.</param>
		public void Add(System.Collections.Generic.IList<PartnerServiceProviderConfiguration> partnerServiceProviderConfigurations)
		{
			if (partnerServiceProviderConfigurations == null)
			{
				return;
			}

			if (PartnerServiceProviderConfigurations == null)
			{
				PartnerServiceProviderConfigurations = new System.Collections.Generic.List<PartnerServiceProviderConfiguration>();
			}

			foreach (var partnerServiceProviderConfiguration in partnerServiceProviderConfigurations)
			{
				PartnerServiceProviderConfigurations.Add(partnerServiceProviderConfiguration);
			}
		}
	}
}
