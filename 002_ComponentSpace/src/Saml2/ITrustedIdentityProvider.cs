namespace ComponentSpace.Saml2
{
	/// <summary>
	/// Trusted identity provider.
	/// </summary>
	public interface ITrustedIdentityProvider
	{
		#region Public Methods
		/// <summary>
		/// Gets or sets the provider ID.
		/// </summary>
		string ProviderID { get; set; }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		string Name { get; set; }
		#endregion
	}
}
