using System.Collections.Generic;

namespace ComponentSpace.Saml2.Metadata.Compare
{
	/// <summary>
	/// Interface for SAML metadata comparers.
	/// </summary>
	public interface IMetadataComparer
	{
		/// <summary>
		/// Compare two sets of entities descriptors to determine the differences.
		/// </summary>
		/// <param name="oldEntitiesDescriptor">The old entities descriptor.</param>
		/// <param name="newEntitiesDescriptor">The new entities descriptor.</param>
		/// <returns>
		/// The list of differences.
		/// </returns>
		IList<MetadataChange> CompareMetadata(EntitiesDescriptor oldEntitiesDescriptor, EntitiesDescriptor newEntitiesDescriptor);

		/// <summary>
		/// Compare two entity descriptors to determine the differences.
		/// </summary>
		/// <param name="oldEntityDescriptor">The old entity descriptor.</param>
		/// <param name="newEntityDescriptor">The new entity descriptor.</param>
		/// <returns>
		/// The list of differences.
		/// </returns>
		IList<MetadataChange> CompareMetadata(EntityDescriptor oldEntityDescriptor, EntityDescriptor newEntityDescriptor);

		/// <summary>
		/// Compare two IdP SSO descriptors to determine the differences.
		/// </summary>
		/// <param name="oldIdpSsoDescriptor">The old IdP SSO descriptor.</param>
		/// <param name="newIdpSsoDescriptor">The new IdP SSO descriptor.</param>
		/// <returns>
		/// The list of differences.
		/// </returns>
		IList<MetadataChange> CompareMetadata(IdpSsoDescriptor oldIdpSsoDescriptor, IdpSsoDescriptor newIdpSsoDescriptor);

		/// <summary>
		/// Compare two SP SSO descriptors to determine the differences.
		/// </summary>
		/// <param name="oldSpSsoDescriptor">The old SP SSO descriptor.</param>
		/// <param name="newSpSsoDescriptor">The new SP SSO descriptor.</param>
		/// <returns>
		/// The list of differences.
		/// </returns>
		IList<MetadataChange> CompareMetadata(SpSsoDescriptor oldSpSsoDescriptor, SpSsoDescriptor newSpSsoDescriptor);
	}
}
