using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ComponentSpace.Saml2.Utility
{
	/// <summary>
	/// Provides the keys of X.509 certificates.
	/// </summary>
	internal static class X509CertificateExtensions
	{
		/// <summary>
		/// Gets the private key from the X.509 certificate.
		/// </summary>
		/// <param name="x509Certificate">The X.509 certificate.</param>
		/// <returns>The RSA, DSA or ECDsa private key, or null if the certificate has none.</returns>
		public static AsymmetricAlgorithm GetPrivateAsymmetricAlgorithm(this X509Certificate2 x509Certificate)
		{
			return (AsymmetricAlgorithm)x509Certificate.GetRSAPrivateKey() ?? (AsymmetricAlgorithm)x509Certificate.GetDSAPrivateKey() ?? x509Certificate.GetECDsaPrivateKey();
		}

		/// <summary>
		/// Gets the public key from the X.509 certificate.
		/// </summary>
		/// <param name="x509Certificate">The X.509 certificate.</param>
		/// <returns>The RSA, DSA or ECDsa public key, or null if the key type isn't supported.</returns>
		public static AsymmetricAlgorithm GetPublicAsymmetricAlgorithm(this X509Certificate2 x509Certificate)
		{
			return (AsymmetricAlgorithm)x509Certificate.GetRSAPublicKey() ?? (AsymmetricAlgorithm)x509Certificate.GetDSAPublicKey() ?? x509Certificate.GetECDsaPublicKey();
		}
	}
}
