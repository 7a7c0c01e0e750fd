using System.Security.Cryptography.X509Certificates;

namespace ComponentSpace.SAML2.Certificates
{
	/// <summary>
	/// Interface to represent a certificate loader.
	/// </summary>
	public interface ICertificateLoader
	{
		/// <summary>
		/// Load a certificate from a string.
		/// </summary>
		/// <param name="certificateString">The string holding the certificate.</param>
		/// <param name="certificatePassword">The certificate password or null.</param>
		/// <returns>The certificate or null.</returns>
		X509Certificate2 LoadCertificateFromString(string certificateString, string certificatePassword);

		/// <summary>
		/// Loads a certificate from a private key.
		/// </summary>
		/// <param name="certificateKey">The private key.</param>
		/// <returns>The certificate or null.</returns>
		X509Certificate2 LoadCertificateFromKey(string certificateKey);

		/// <summary>
		/// Loads a certificate from file.
		/// </summary>
		/// <param name="certificateFile">The name of the certificate file.</param>
		/// <param name="certificatePassword">The certificate password or null.</param>
		/// <returns>The certificate or null.</returns>
		X509Certificate2 LoadCertificateFromFile(string certificateFile, string certificatePassword);

		/// <summary>
		/// Loads a certificate from store.
		/// </summary>
		/// <param name="storeLocation">The certificate store location.</param>
		/// <param name="storeName">The certificate store name.</param>
		/// <param name="findType">The type of the value to find.</param>
		/// <param name="findValue">The value to find.</param>
		/// <returns>The certificate or null.</returns>
		X509Certificate2 LoadCertificateFromStore(StoreLocation storeLocation, string storeName,
			X509FindType findType, object findValue);
	}
}
