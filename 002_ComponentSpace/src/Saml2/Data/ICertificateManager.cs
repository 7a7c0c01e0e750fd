using System.Security.Cryptography.X509Certificates;

namespace ComponentSpace.SAML2.Data
{
	public interface ICertificateManager
	{
		// Get the local identity provider certificate.
		X509Certificate2 LocalIdentityProviderCertificate { get; }

		// Get the local service provider certificate.
		X509Certificate2 LocalServiceProviderCertificate { get; }

		// Get a partner's certificate.
		X509Certificate2 GetPartnerCertificate (string partnerProviderName);
	}
}
