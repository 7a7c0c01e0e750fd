namespace ComponentSpace.SAML2.Utility
{
	//////////////////////////////////////////////////////////////////
	/// <summary>
	/// The Windows cryptographic API constants.
	/// </summary>
	internal static class ApiConstants
	{
		/// <summary>
		/// PROV_RSA_AES, the provider type of the Microsoft Enhanced RSA and AES Cryptographic Provider.
		/// </summary>
		public const int ProviderTypeMicrosoftEnhancedRSAandAESCryptographicProvider = 24;
	}
}
