using System.Collections.Generic;

namespace ComponentSpace.Saml2.Metadata.Import;

/// <summary>
/// The metadata importer.
/// </summary>
public class MetadataImporter
{
	/// <summary>
	/// Gets or sets the entity ID.
	/// </summary>
	public string? EntityID { get; set; }

	/// <summary>
	/// Gets the identity provider metadata importers.
	/// </summary>
	public IList<IdentityProviderMetadataImporter> IdentityProviderMetadataImporters { get; set; } = [];

	/// <summary>
	/// Gets the service provider metadata importers.
	/// </summary>
	public IList<ServiceProviderMetadataImporter> ServiceProviderMetadataImporters { get; set; } = [];

	/// <summary>
	/// Imports the specified entity descriptor.
	/// </summary>
	/// <param name="entityDescriptor">The entity descriptor.</param>
	public virtual void Import(EntityDescriptor entityDescriptor)
	{
		EntityID = entityDescriptor.EntityID.Uri;

		if (entityDescriptor.IdpSsoDescriptors is not null)
		{
			foreach (var ssoDescriptor in entityDescriptor.IdpSsoDescriptors)
			{
				var identityProviderMetadataImporter = new IdentityProviderMetadataImporter();
				identityProviderMetadataImporter.Import(ssoDescriptor);

				IdentityProviderMetadataImporters.Add(identityProviderMetadataImporter);
			}
		}

		if (entityDescriptor.SpSsoDescriptors is not null)
		{
			foreach (var ssoDescriptor in entityDescriptor.SpSsoDescriptors)
			{
				var serviceProviderMetadataImporter = new ServiceProviderMetadataImporter();
				serviceProviderMetadataImporter.Import(ssoDescriptor);

				ServiceProviderMetadataImporters.Add(serviceProviderMetadataImporter);
			}
		}
	}
}
