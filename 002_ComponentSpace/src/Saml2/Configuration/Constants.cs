namespace ComponentSpace.SAML2.Configuration
{
	//////////////////////////////////////////////////////////////////
	/// <summary>
	/// The configuration constants, joined to the values that <see cref="ConfigurationIDs"/> holds.
	/// </summary>
	internal static class Constants
	{
		/// <summary>
		/// The namespace URIs.
		/// </summary>
		public static class Namespace
		{
			public const string Configuration = ConfigurationIDs.NamespaceURIs.Configuration;
		}
	}
}
