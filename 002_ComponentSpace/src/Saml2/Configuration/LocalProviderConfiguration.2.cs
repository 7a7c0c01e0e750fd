using System;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// Represents the local provider configuration that is associated with the local identity/service provider.
	/// </summary>
	public abstract class LocalProviderConfiguration : ProviderConfiguration
	{
		private string singleLogoutServiceUrl;
		private bool resolveToHttps;
			
		/// <summary>
		/// Constructs a local provider configuration.
		/// </summary>
		public LocalProviderConfiguration()
		{
			resolveToHttps = true;
		}
		
		/// <summary>
		/// Constructs a local provider configuration.
		/// </summary>
		/// <param name="xmlElement">The Xml element.</param>
		public LocalProviderConfiguration(XmlElement xmlElement) : base(xmlElement)
		{
			singleLogoutServiceUrl = Xml.GetOptionalAttribute(xmlElement, "SingleLogoutServiceUrl");
			resolveToHttps = Xml.GetOptionalBoolAttribute(xmlElement, "ResolveToHttps", true);
		}
					
		/// <summary>
		/// Single logout service URL.
		/// </summary>
		public string SingleLogoutServiceUrl
		{
			get{return singleLogoutServiceUrl;}
			set{singleLogoutServiceUrl = value;}
		}
		
		/// <summary>
		/// Resolve HTTP to HTTPS.
		/// </summary>
		public bool ResolveToHttps
		{
			get{return resolveToHttps;}
			set{resolveToHttps = value;}
		}
		
		/// <summary>
		/// Convert to Xml.
		/// </summary>
		/// <param name="xmlElement">The Xml element.</param>
		public override void ToXml(XmlElement xmlElement)
		{
			base.ToXml(xmlElement);

			if (!String.IsNullOrEmpty(singleLogoutServiceUrl))
			{
				xmlElement.SetAttribute("SingleLogoutServiceUrl", singleLogoutServiceUrl);
			}

			if (!resolveToHttps)
			{
				xmlElement.SetAttribute("ResolveToHttps", Xml.ToBooleanString(resolveToHttps));
			}
		}
	}
}
