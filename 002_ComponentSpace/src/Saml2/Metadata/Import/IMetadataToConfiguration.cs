using ComponentSpace.Saml2.Configuration;
using System.Threading.Tasks;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata.Import
{
	/// <summary>
	/// Interface for metadata configuration importers.
	/// </summary>
	public interface IMetadataToConfiguration
	{
		/// <summary>
		/// Imports the metadata file.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		/// <returns>
		/// The SAML configuration.
		/// </returns>
		Task<SamlConfiguration> ImportFileAsync(string fileName);

		/// <summary>
		/// Imports the metadata URL.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns>
		/// The SAML configuration.
		/// </returns>
		Task<SamlConfiguration> ImportUrlAsync(string url);

		/// <summary>
		/// Imports metadata from a metadata file or URL.
		/// </summary>
		/// <param name="metadataLocation">The metadata file or URL.</param>
		/// <returns>
		/// The SAML configuration.
		/// </returns>
		Task<SamlConfiguration> ImportAsync(string metadataLocation);

		/// <summary>
		/// Import the configuration from the metadata.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>
		/// The SAML configuration.
		/// </returns>
		SamlConfiguration Import(XmlElement xmlElement);

		/// <summary>
		/// Import the configuration from the metadata entity descriptor.
		/// </summary>
		/// <param name="entityDescriptor">The entity descriptor.</param>
		/// <returns>
		/// The SAML configuration.
		/// </returns>
		SamlConfiguration Import(EntityDescriptor entityDescriptor);

		/// <summary>
		/// Import the configuration from the metadata entities descriptor.
		/// </summary>
		/// <param name="entitiesDescriptor">The entities descriptor.</param>
		/// <returns>
		/// The SAML configuration.
		/// </returns>
		SamlConfiguration Import(EntitiesDescriptor entitiesDescriptor);
	}
}
