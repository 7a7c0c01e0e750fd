using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Certificates
{
	using ComponentSpace.Saml2.Configuration;
	
	/// <summary>
	/// Interface for certificate managers.
	/// </summary>
	public interface ICertificateManager
	{
		/// <summary>
		/// Get the signature certificates, if any, for the local identity provider (IdP).
		/// </summary>
		/// <param name="localIdentityProviderConfiguration">The local identity provider configuration.</param>
		/// <param name="partnerServiceProviderConfiguration">The partner service provider configuration.</param>
		/// <returns>
		/// The certificates.
		/// </returns>
		Task<IList<X509Certificate2>> GetLocalIdentityProviderSignatureCertificatesAsync(LocalIdentityProviderConfiguration localIdentityProviderConfiguration,
			PartnerServiceProviderConfiguration partnerServiceProviderConfiguration);

		/// <summary>
		/// Get the signature certificates, if any, for the local service provider (SP).
		/// </summary>
		/// <param name="localServiceProviderConfiguration">The local Service Provider configuration.</param>
		/// <param name="partnerIdentityProviderConfiguration">The partner Identity Provider configuration.</param>
		/// <returns>
		/// The certificates.
		/// </returns>
		Task<IList<X509Certificate2>> GetLocalServiceProviderSignatureCertificatesAsync(LocalServiceProviderConfiguration localServiceProviderConfiguration,
			PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration);

		/// <summary>
		/// Get the encryption certificates, if any, for the local identity provider (IdP).
		/// </summary>
		/// <param name="localIdentityProviderConfiguration">The local identity provider configuration.</param>
		/// <param name="partnerServiceProviderConfiguration">The partner service provider configuration.</param>
		/// <returns>
		/// The certificates.
		/// </returns>
		Task<IList<X509Certificate2>> GetLocalIdentityProviderEncryptionCertificatesAsync(LocalIdentityProviderConfiguration localIdentityProviderConfiguration,
			PartnerServiceProviderConfiguration partnerServiceProviderConfiguration);

		/// <summary>
		/// Get the encryption certificates, if any, for the local service provider (SP).
		/// </summary>
		/// <param name="localServiceProviderConfiguration">The local service provider (SP) configuration.</param>
		/// <param name="partnerIdentityProviderConfiguration">The partner identity provider (IdP) configuration.</param>
		/// <returns>
		/// The certificates.
		/// </returns>
		Task<IList<X509Certificate2>> GetLocalServiceProviderEncryptionCertificatesAsync(LocalServiceProviderConfiguration localServiceProviderConfiguration,
			PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration);

		/// <summary>
		/// Get the signature certificates, if any, for the partner identity provider (IdP).
		/// </summary>
		/// <param name="partnerIdentityProviderConfiguration">The partner identity provider configuration.</param>
		/// <returns>
		/// The certificates.
		/// </returns>
		Task<IList<X509Certificate2>> GetPartnerIdentityProviderSignatureCertificatesAsync(PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration);

		/// <summary>
		/// Get the signature certificates, if any, for the partner service provider (SP).
		/// </summary>
		/// <param name="partnerServiceProviderConfiguration">The partner service provider configuration.</param>
		/// <returns>
		/// The certificates.
		/// </returns>
		Task<IList<X509Certificate2>> GetPartnerServiceProviderSignatureCertificatesAsync(PartnerServiceProviderConfiguration partnerServiceProviderConfiguration);

		/// <summary>
		/// Get the encryption certificates, if any, for the partner identity provider (IdP).
		/// </summary>
		/// <param name="partnerIdentityProviderConfiguration">The partner identity provider configuration.</param>
		/// <returns>
		/// The certificates.
		/// </returns>
		Task<IList<X509Certificate2>> GetPartnerIdentityProviderEncryptionCertificatesAsync(PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration);

		/// <summary>
		/// Get the encryption certificates, if any, for the partner service provider (SP).
		/// </summary>
		/// <param name="partnerServiceProviderConfiguration">The partner service provider configuration.</param>
		/// <returns>
		/// The certificates.
		/// </returns>
		Task<IList<X509Certificate2>> GetPartnerServiceProviderEncryptionCertificatesAsync(PartnerServiceProviderConfiguration partnerServiceProviderConfiguration);
	}
}
