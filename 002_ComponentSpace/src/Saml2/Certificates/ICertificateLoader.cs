using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Certificates
{
	/// <summary>
	/// Define the certificate loader functionality.
	/// </summary>
	public interface ICertificateLoader
	{
		/// <summary>
		/// Load a certificate from a byte array.
		/// </summary>
		/// <param name="certificateBytes">The certificate bytes.</param>
		/// <param name="certificatePassword">The certificate password.</param>
		/// <returns>The X509 certificate.</returns>
		public Task<X509Certificate2?> LoadCertificateFromBytesAsync(byte[] certificateBytes, string? certificatePassword = null);

		/// <summary>
		/// Load a certificate from a string.
		/// </summary>
		/// <param name="certificateString">The certificate string.</param>
		/// <param name="certificatePassword">The certificate password.</param>
		/// <returns>The X509 certificate.</returns>
		public Task<X509Certificate2?> LoadCertificateFromStringAsync(string certificateString, string? certificatePassword = null);

		/// <summary>
		/// Load a certificate from a file.
		/// </summary>
		/// <param name="certificateFile">The certificate file.</param>
		/// <param name="certificatePassword">The certificate password.</param>
		/// <returns>The X509 certificate.</returns>
		public Task<X509Certificate2?> LoadCertificateFromFileAsync(string certificateFile, string? certificatePassword = null);

		/// <summary>
		/// Load a certificate from a store.
		/// </summary>
		/// <param name="storeName">The store name.</param>
		/// <param name="storeLocation">The store location.</param>
		/// <param name="findType">The find type.</param>
		/// <param name="findValue">The find value.</param>
		/// <returns>The X509 certificate.</returns>
		public Task<X509Certificate2?> LoadCertificateFromStoreAsync(string storeName, StoreLocation storeLocation, X509FindType findType, object findValue);

		/// <summary>
		/// Load a certificate from a key.
		/// </summary>
		/// <param name="certificateKey">The certificate key.</param>
		/// <returns>The X509 certificate.</returns>
		public Task<X509Certificate2?> LoadCertificateFromKeyAsync(string certificateKey);
	}
}
