/*
 * Keeps one local identity provider certificate, one local service provider certificate and a map
 * of partner certificates keyed by partner provider name. Every accessor is virtual, so a subclass
 * can change how certificates are stored or looked up. AddPartnerCertificate fills the map and
 * GetPartnerCertificate reads it back, giving null for a name that was never added.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace ComponentSpace.SAML2.Data
{
	public abstract class AbstractCertificateManager : ICertificateManager
	{
		private X509Certificate2 localIdentityProviderCertificate;
		private X509Certificate2 localServiceProviderCertificate;
		private IDictionary<string, X509Certificate2> partnerCertificates = new Dictionary<string, X509Certificate2> ();

		// Get or set the local identity provider certificate.
		public virtual X509Certificate2 LocalIdentityProviderCertificate
		{
			get
			{
				return localIdentityProviderCertificate;
			}

			set
			{
				localIdentityProviderCertificate = value;
			}
		}

		// Get or set the local service provider certificate.
		public virtual X509Certificate2 LocalServiceProviderCertificate
		{
			get
			{
				return localServiceProviderCertificate;
			}

			set
			{
				localServiceProviderCertificate = value;
			}
		}

		// Add a partner's certificate.
		public virtual void AddPartnerCertificate(string partnerProviderName, X509Certificate2 x509Certificate)
		{
			// Indexer assignment replaces any existing entry, so adding the same partner name
			// twice keeps the last certificate and does not throw.
			partnerCertificates[partnerProviderName] = x509Certificate;
		}

		// Get a partner's certificate.
		public virtual X509Certificate2 GetPartnerCertificate(string partnerProviderName)
		{
			// Checking the key first avoids the KeyNotFoundException the dictionary indexer would
			// raise; an unknown partner yields null.
			if (!partnerCertificates.ContainsKey (partnerProviderName))
			{
				return null;
			}

			return partnerCertificates[partnerProviderName];
		}
	}
}
