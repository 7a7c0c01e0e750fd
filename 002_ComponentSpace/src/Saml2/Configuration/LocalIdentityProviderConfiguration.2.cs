using System;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// Represents the local identity provider configuration that is associated with the local identity provider.
	/// </summary>
	public class LocalIdentityProviderConfiguration : LocalProviderConfiguration
	{
		private string singleSignOnServiceUrl;
			
		/// <summary>
		/// Constructs a local identity provider configuration.
		/// </summary>
		public LocalIdentityProviderConfiguration()
		{
		}
		
		/// <summary>
		/// Constructs a local identity provider configuration.
		/// </summary>
		/// <param name="xmlElement">The Xml element.</param>
		public LocalIdentityProviderConfiguration(XmlElement xmlElement) : base(xmlElement)
		{
			singleSignOnServiceUrl = Xml.GetOptionalAttribute(xmlElement, "SingleSignOnServiceUrl");
		}
		
		/// <summary>
		/// Single sign-on service URL.
		/// </summary>
		public string SingleSignOnServiceUrl
		{
			get{return singleSignOnServiceUrl;}
			set{singleSignOnServiceUrl = value;}
		}
		
		/// <summary>
		/// Convert to Xml.
		/// </summary>
		/// <param name="xmlElement">The Xml element.</param>
		public override void ToXml(XmlElement xmlElement)
		{
			base.ToXml(xmlElement);

			if (!String.IsNullOrEmpty(singleSignOnServiceUrl))
			{
				xmlElement.SetAttribute("SingleSignOnServiceUrl", singleSignOnServiceUrl);
			}
		}
	}
}
