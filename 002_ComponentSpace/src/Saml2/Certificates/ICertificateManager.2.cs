using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using ComponentSpace.SAML2.Configuration;

namespace ComponentSpace.SAML2.Certificates
{
	/// <summary>
	/// Interface to represent a certificate manager.
	/// </summary>
	public interface ICertificateManager
	{
		/// <summary>
		/// Gets the certificate loader.
		/// </summary>
		/// <value>The certificate loader.</value>
		ICertificateLoader CertificateLoader { get; }

		/// <summary>
		/// Gets the local identity provider signature certificates.
		/// </summary>
		/// <param name="localIdentityProviderConfiguration">The local identity provider configuration.</param>
		/// <param name="partnerServiceProviderConfiguration">The partner service provider configuration.</param>
		/// <returns>A list of certificates or an empty list.</returns>
		IList<X509Certificate2> GetLocalIdentityProviderSignatureCertificates(LocalIdentityProviderConfiguration localIdentityProviderConfiguration,
			PartnerServiceProviderConfiguration partnerServiceProviderConfiguration);

		/// <summary>
		/// Gets the local service provider signature certificates.
		/// </summary>
		/// <param name="localServiceProviderConfiguration">The local service provider configuration.</param>
		/// <param name="partnerIdentityProviderConfiguration">The partner identity provider configuration.</param>
		/// <returns>A list of certificates or an empty list.</returns>
		IList<X509Certificate2> GetLocalServiceProviderSignatureCertificates(LocalServiceProviderConfiguration localServiceProviderConfiguration,
			PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration);

		/// <summary>
		/// Gets the local identity provider encryption certificates.
		/// </summary>
		/// <param name="localIdentityProviderConfiguration">The local identity provider configuration.</param>
		/// <param name="partnerServiceProviderConfiguration">The partner service provider configuration.</param>
		/// <returns>A list of certificates or an empty list.</returns>
		IList<X509Certificate2> GetLocalIdentityProviderEncryptionCertificates(LocalIdentityProviderConfiguration localIdentityProviderConfiguration,
			PartnerServiceProviderConfiguration partnerServiceProviderConfiguration);

		/// <summary>
		/// Gets the local service provider encryption certificates.
		/// </summary>
		/// <param name="localServiceProviderConfiguration">The local service provider configuration.</param>
		/// <param name="partnerIdentityProviderConfiguration">The partner identity provider configuration.</param>
		/// <returns>A list of certificates or an empty list.</returns>
		IList<X509Certificate2> GetLocalServiceProviderEncryptionCertificates(LocalServiceProviderConfiguration localServiceProviderConfiguration,
			PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration);

		/// <summary>
		/// Gets the partner identity provider signature certificates.
		/// </summary>
		/// <param name="partnerIdentityProviderConfiguration">The partner identity provider configuration.</param>
		/// <returns>A list of certificates or an empty list.</returns>
		IList<X509Certificate2> GetPartnerIdentityProviderSignatureCertificates(PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration);

		/// <summary>
		/// Gets the partner service provider signature certificates.
		/// </summary>
		/// <param name="partnerServiceProviderConfiguration">The partner service provider configuration.</param>
		/// <returns>A list of certificates or an empty list.</returns>
		IList<X509Certificate2> GetPartnerServiceProviderSignatureCertificates(PartnerServiceProviderConfiguration partnerServiceProviderConfiguration);

		/// <summary>
		/// Gets the partner identity provider encryption certificates.
		/// </summary>
		/// <param name="partnerIdentityProviderConfiguration">The partner identity provider configuration.</param>
		/// <returns>A list of certificates or an empty list.</returns>
		IList<X509Certificate2> GetPartnerIdentityProviderEncryptionCertificates(PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration);

		/// <summary>
		/// Gets the partner service provider encryption certificates.
		/// </summary>
		/// <param name="partnerServiceProviderConfiguration">The partner service provider configuration.</param>
		/// <returns>A list of certificates or an empty list.</returns>
		IList<X509Certificate2> GetPartnerServiceProviderEncryptionCertificates(PartnerServiceProviderConfiguration partnerServiceProviderConfiguration);
	}
}
