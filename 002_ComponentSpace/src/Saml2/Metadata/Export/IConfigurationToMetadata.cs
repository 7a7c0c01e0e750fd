using System.Threading.Tasks;
using ComponentSpace.Saml2.Configuration;

namespace ComponentSpace.Saml2.Metadata.Export
{
	/// <summary>
	/// Interface for configuration metadata exporters.
	/// </summary>
	public interface IConfigurationToMetadata
	{
		/// <summary>
		/// Export the metadata for the local SAML Identity Provider (IdP) or Service Provider (SP).
		/// </summary>
		/// <param name="configurationName">The configuration name or null if there is only one instance.</param>
		/// <param name="partnerName">The partner name or null if the metadata applies to any partner.</param>
		/// <param name="workingDirectory">The working directory or null to use the current working directory.</param>
		/// <returns>
		/// The metadata.
		/// </returns>
		Task<EntityDescriptor> ExportAsync(string configurationName = null, string partnerName = null, string workingDirectory = null);

		/// <summary>
		/// Export the metadata for the local SAML Identity Provider (IdP) or Service Provider (SP).
		/// </summary>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="workingDirectory">The working directory or null to use the current working directory.</param>
		/// <returns>
		/// The metadata.
		/// </returns>
		Task<EntityDescriptor> ExportAsync(SamlConfiguration samlConfiguration, string partnerName = null, string workingDirectory = null);
	}
}
