using System.Collections.Generic;

namespace ComponentSpace.Saml2.Metadata.Export
{
	/// <summary>
	/// Metadata exporter class.
	/// </summary>
	public class MetadataExporter
	{
		/// <summary>
		/// The entity ID.
		/// </summary>
		public string EntityID { get; set; }

		/// <summary>
		/// Export the metadata.
		/// </summary>
		/// <returns>The entity descriptor.</returns>
		public virtual EntityDescriptor Export()
		{
			EntityDescriptor entityDescriptor = new EntityDescriptor
			{
				EntityID = new EntityIDType
				{
					Uri = EntityID
				}
			};

			if (IdentityProviderMetadataExporters != null)
			{
				foreach (IdentityProviderMetadataExporter identityProviderMetadataExporter in IdentityProviderMetadataExporters)
				{
					entityDescriptor.IdpSsoDescriptors.Add(identityProviderMetadataExporter.Export());
				}
			}

			if (ServiceProviderMetadataExporters != null)
			{
				foreach (ServiceProviderMetadataExporter serviceProviderMetadataExporter in ServiceProviderMetadataExporters)
				{
					entityDescriptor.SpSsoDescriptors.Add(serviceProviderMetadataExporter.Export());
				}
			}

			return entityDescriptor;
		}

		/// <summary>
		/// The IdP metadata exporters.
		/// </summary>
		public IList<IdentityProviderMetadataExporter> IdentityProviderMetadataExporters { get; set; } = new List<IdentityProviderMetadataExporter>();

		/// <summary>
		/// The SP metadata exporters.
		/// </summary>
		public IList<ServiceProviderMetadataExporter> ServiceProviderMetadataExporters { get; set; } = new List<ServiceProviderMetadataExporter>();
	}
}
