namespace ComponentSpace.Saml2.Bindings.Artifact
{
	/// <summary>
	/// Define the artifact encoding options.
	/// </summary>
	public enum ArtifactEncoding
	{
		/// <summary>
		/// Post form.
		/// </summary>
		Form,

		/// <summary>
		/// Query string.
		/// </summary>
		Url	
	};
}
