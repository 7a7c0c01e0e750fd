using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// Represents the local service provider configuration that is associated with the local service provider.
	/// </summary>
	public class LocalServiceProviderConfiguration : LocalProviderConfiguration
	{
		private string assertionConsumerServiceUrl;
			
		/// <summary>
		/// Constructs a local service provider configuration.
		/// </summary>
		public LocalServiceProviderConfiguration()
		{
		}
		
		/// <summary>
		/// Constructs a local service provider configuration.
		/// </summary>
		/// <param name="xmlElement">The Xml element.</param>
		public LocalServiceProviderConfiguration(XmlElement xmlElement) : base(xmlElement)
		{
			assertionConsumerServiceUrl = Xml.GetOptionalAttribute(xmlElement, "AssertionConsumerServiceUrl");
		}
		
		/// <summary>
		/// Assertion consumer service URL.
		/// </summary>
		public string AssertionConsumerServiceUrl
		{
			get{return assertionConsumerServiceUrl;}
			set{assertionConsumerServiceUrl = value;}
		}
		
		/// <summary>
		/// Convert to Xml.
		/// </summary>
		/// <param name="xmlElement">The Xml element.</param>
		public override void ToXml(XmlElement xmlElement)
		{
			base.ToXml(xmlElement);

			if (!string.IsNullOrEmpty(assertionConsumerServiceUrl))
			{
				xmlElement.SetAttribute("AssertionConsumerServiceUrl", assertionConsumerServiceUrl);
			}
		}
	}
}
