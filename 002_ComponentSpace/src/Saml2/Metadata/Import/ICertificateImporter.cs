using ComponentSpace.Saml2.Configuration;
using System.Security.Cryptography.X509Certificates;

namespace ComponentSpace.Saml2.Metadata.Import
{
	/// <summary>
	/// Interface for certificate importers.
	/// </summary>
	public interface ICertificateImporter
	{
		/// <summary>
		/// Import the X.509 certificate.
		/// </summary>
		/// <param name="x509Certificate">The X.509 certificate.</param>
		/// <returns>
		/// The certificate.
		/// </returns>
		Certificate Import(X509Certificate2 x509Certificate);
	}
}
