using System.Security.Cryptography.X509Certificates;

namespace ComponentSpace.Saml2.Certificates
{
	/// <summary>
	/// Interface for certificate validators.
	/// </summary>
	public interface ICertificateValidator
	{
		/// <summary>
		/// Validate the certificate.
		/// </summary>
		/// <param name="x509Certificate">The X509 certificate.</param>
		/// <returns>True if the certificate is valid, otherwise false.</returns>
		bool Validate(X509Certificate2 x509Certificate);
	}
}
