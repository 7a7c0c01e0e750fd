using System.Xml;
using System.Security.Cryptography.X509Certificates;

namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// The identity provider configuration for use by the SAML engine.
	/// </summary>
	public class IdentityProviderConfiguration : LocalProviderConfiguration
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public IdentityProviderConfiguration()
		{
		}

		/// <summary>
		/// Constructor which initializes itself from XML.
		/// </summary>
		public IdentityProviderConfiguration(XmlElement xmlElement) :
			base(xmlElement)
		{
		}

		// Get the local certificate.
		public override X509Certificate2 GetLocalCertificate()
		{
			return SAMLConfiguration.GetCurrent().GetLocalIdentityProviderCertificate();
		}

		/// <summary>
		/// Write the identity provider configuration to XML.
		/// </summary>
		public override void ToXml(XmlElement xmlElement)
		{
			base.ToXml(xmlElement);
		}
	}
}
