using System.Threading.Tasks;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// Interface for SAML metadata loaders.
	/// </summary>
	public interface IMetadataLoader
	{
        /// <summary>
        /// Load the entities descriptor from a file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>The entities descriptor.</returns>
        EntitiesDescriptor LoadFile(string fileName);

		/// <summary>
		/// Load the entities descriptor from a URL.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns>The entities descriptor.</returns>
		Task<EntitiesDescriptor> LoadUrlAsync(string url);

		/// <summary>
		/// Load the entities descriptor from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The entities descriptor.</returns>
		EntitiesDescriptor Load(XmlElement xmlElement);
	}
}
