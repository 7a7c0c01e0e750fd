namespace ComponentSpace.Saml2.XmlSecurity.Encryption
{
	/// <summary>
	/// Interface for XML encryption extensions.
	/// </summary>
	public interface IXmlEncryptionExtension
	{
		/// <summary>
		/// Determines whether the specified encryption algorithm is supported.
		/// </summary>
		/// <param name="encryptionAlgorithm">The encryption algorithm.</param>
		/// <returns>True if the encryption algorithm is supported, otherwise false.</returns>
		bool IsSupported(string encryptionAlgorithm);
	}
}
