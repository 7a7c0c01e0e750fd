namespace ComponentSpace.Saml2.Metadata.Compare
{
	/// <summary>
	/// Represents a metadata change.
	/// </summary>
	public class MetadataChange
	{
		/// <summary>
		/// Gets or sets the change type.
		/// </summary>
		public MetadataChangeType ChangeType { get; set; }

		/// <summary>
		/// Gets or sets the change context.
		/// </summary>
		public MetadataChangeContext Context { get; set; }

		/// <summary>
		/// Gets or sets the old metadata.
		/// </summary>
		public string? OldMetadata { get; set; }

		/// <summary>
		/// Gets or sets the new metadata.
		/// </summary>
		public string? NewMetadata { get; set; }
	}
}
