using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using ComponentSpace.Saml2.Bindings;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// Loads SAML metadata.
	/// </summary>
	public class MetadataLoader : IMetadataLoader
	{
		private readonly SamlHttpClient samlHttpClient;

		/// <summary>
		/// Initializes a new instance of the <see cref="MetadataLoader"/> class.
		/// </summary>
		/// <param name="samlHttpClient">The SAML HTTP client.</param>
		public MetadataLoader(SamlHttpClient samlHttpClient)
		{
			this.samlHttpClient = samlHttpClient;
		}

		/// <summary>
		/// Load the metadata file.
		/// </summary>
		/// <param name="fileName">The metadata file name.</param>
		/// <returns>The entities and entity descriptors.</returns>
		/// <exception cref="SamlException">There was an error loading the metadata file.</exception>
		/// <remarks>
		/// The metadata file can be an entities descriptor document with one or more entity descriptors.
		/// Alternatively, the document can contain a single entity descriptor document.
		/// </remarks>
		public virtual EntitiesDescriptor LoadFile(string fileName)
		{
			try
			{
				if (!File.Exists(fileName))
				{
					throw new SamlException("The metadata file " + fileName + " doesn't exist.");
				}

				string metadataXml = File.ReadAllText(fileName);

				XmlDocument xmlDocument = new XmlDocument();

				xmlDocument.PreserveWhitespace = true;
				xmlDocument.Load(fileName);

				return Load(xmlDocument.DocumentElement);
			}
			catch (Exception exception)
			{
				throw new SamlException("The metadata file " + fileName + " couldn't be loaded.", exception);
			}
		}

		/// <summary>
		/// Load metadata asynchronously from a URL.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns>The entities and entity descriptors.</returns>
		/// <exception cref="SamlException">There was an error loading the metadata from the URL.</exception>
		/// <remarks>
		/// The metadata at the URL can be an entities descriptor document with one or more entity descriptors.
		/// Alternatively, the document can contain a single entity descriptor document.
		/// </remarks>
		public virtual async Task<EntitiesDescriptor> LoadUrlAsync(string url)
		{
			try
			{
				string metadataXml = await samlHttpClient.HttpClient.GetStringAsync(url);

				XmlDocument xmlDocument = new XmlDocument();

				xmlDocument.PreserveWhitespace = true;
				xmlDocument.LoadXml(metadataXml);

				return Load(xmlDocument.DocumentElement);
			}
			catch (Exception exception)
			{
				throw new SamlException("The metadata at " + url + " couldn't be loaded.", exception);
			}
		}

		/// <summary>
		/// Load the metadata from the XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The entities and entity descriptors.</returns>
		public virtual EntitiesDescriptor Load(XmlElement xmlElement)
		{
			if (EntitiesDescriptor.IsValid(xmlElement))
			{
				return new EntitiesDescriptor(xmlElement);
			}

			// Create an aggregate with a single entity descriptor.
			return new EntitiesDescriptor
			{
				EntityDescriptors =
				{
					new EntityDescriptor(xmlElement)
				}
			};
		}
	}
}
