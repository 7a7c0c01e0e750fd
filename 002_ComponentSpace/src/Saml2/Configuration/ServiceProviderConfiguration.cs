using System.Xml;
using System.Security.Cryptography.X509Certificates;

using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// The service provider configuration for use by the SAML engine.
	/// </summary>
	public class ServiceProviderConfiguration : LocalProviderConfiguration
	{
		// The URL of the assertion consumer service.
		private string assertionConsumerServiceUrl;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ServiceProviderConfiguration()
		{
		}

		/// <summary>
		/// Constructor which initializes itself from XML.
		/// </summary>
		public ServiceProviderConfiguration(XmlElement xmlElement) :
			base(xmlElement)
		{
			assertionConsumerServiceUrl = Xml.GetRequiredAttribute(xmlElement, "AssertionConsumerServiceUrl");
		}

		/// <summary>
		/// Get or set the assertion consumer service URL.
		/// </summary>
		public string AssertionConsumerServiceUrl
		{
			get
			{
				return assertionConsumerServiceUrl;
			}

			set
			{
				assertionConsumerServiceUrl = value;
			}
		}

		/// <summary>
		/// Get the local certificate.
		/// </summary>
		public override X509Certificate2 GetLocalCertificate()
		{
			return SAMLConfiguration.GetCurrent().GetLocalServiceProviderCertificate();
		}

		/// <summary>
		/// Write the service provider configuration to XML.
		/// </summary>
		public override void ToXml(XmlElement xmlElement)
		{
			base.ToXml(xmlElement);

			xmlElement.SetAttribute("AssertionConsumerServiceUrl", assertionConsumerServiceUrl);
		}
	}
}
