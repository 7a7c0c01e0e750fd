#region Using directives

using System;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

#endregion

namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// Provides the configuration of a partner service provider.
	/// </summary>
	public class PartnerServiceProviderConfiguration : PartnerProviderConfiguration
	{
		/// <summary>
		/// Initializes a new instance of the PartnerServiceProviderConfiguration class.
		/// </summary>
		public PartnerServiceProviderConfiguration()
		{
			assertionLifeTime = defaultAssertionLifeTime;
		}

		/// <summary>
		/// Initializes a new instance of the PartnerServiceProviderConfiguration class from an XML configuration element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public PartnerServiceProviderConfiguration(XmlElement xmlElement) : base(xmlElement)
		{
			assertionConsumerServiceUrl = Xml.GetOptionalAttribute(xmlElement, "AssertionConsumerServiceUrl");
			wantAuthnRequestSigned = Xml.GetOptionalBoolAttribute(xmlElement, "WantAuthnRequestSigned", false);
			signSAMLResponse = Xml.GetOptionalBoolAttribute(xmlElement, "SignSAMLResponse", false);
			signAssertion = Xml.GetOptionalBoolAttribute(xmlElement, "SignAssertion", false);
			encryptAssertion = Xml.GetOptionalBoolAttribute(xmlElement, "EncryptAssertion", false);

			string assertionLifeTimeXml = Xml.GetOptionalAttribute(xmlElement, "AssertionLifeTime");

			if (String.IsNullOrEmpty(assertionLifeTimeXml))
				assertionLifeTime = defaultAssertionLifeTime;
			else
			{
				try
				{
					assertionLifeTime = TimeSpan.Parse(assertionLifeTimeXml);
				}
				catch (SAMLException)
				{
					throw;
				}
				catch (Exception exception)
				{
					throw new SAMLConfigurationException(String.Format("The assertion life time {0} is invalid.", assertionLifeTimeXml), exception);
				}
			}

			relayState = Xml.GetOptionalAttribute(xmlElement, "RelayState");
		}

		/// <summary>
		/// Gets and sets the assertion consumer URL.
		/// </summary>
		public string AssertionConsumerServiceUrl
		{
			get { return assertionConsumerServiceUrl; }
			set { assertionConsumerServiceUrl = value;  }
		}

		/// <summary>
		/// Gets and sets a flag indicating whether the SP wants the authentication request signed.
		/// </summary>
		public bool WantAuthnRequestSigned
		{
			get { return wantAuthnRequestSigned; }
			set { wantAuthnRequestSigned = value; }
		}

		/// <summary>
		/// Gets and sets a flag indicating whether to sign the SAML response.
		/// </summary>
		public bool SignSAMLResponse
		{
			get { return signSAMLResponse; }
			set { signSAMLResponse = value; }
		}

		/// <summary>
		/// Gets and sets a flag indicating whether to sign the assertion.
		/// </summary>
		public bool SignAssertion
		{
			get { return signAssertion; }
			set { signAssertion = value; }
		}

		/// <summary>
		/// Gets and sets a flag indicating whether to encrypt the assertion.
		/// </summary>
		public bool EncryptAssertion
		{
			get { return encryptAssertion; }
			set { encryptAssertion = value; }
		}

		/// <summary>
		/// Gets and sets the assertion lifetime.
		/// </summary>
		public TimeSpan AssertionLifeTime
		{
			get { return assertionLifeTime; }
			set { assertionLifeTime = value; }
		}

		/// <summary>
		/// Gets and sets the relay state.
		/// </summary>
		public string RelayState
		{
			get { return relayState; }
			set { relayState = value; }
		}
		
		/// <summary>
		/// Writes the configuration to XML.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public override void ToXml(XmlElement xmlElement)
		{
			base.ToXml(xmlElement);

			if (!String.IsNullOrEmpty(assertionConsumerServiceUrl))
				xmlElement.SetAttribute("AssertionConsumerServiceUrl", assertionConsumerServiceUrl);

			if (wantAuthnRequestSigned)
				xmlElement.SetAttribute("WantAuthnRequestSigned", Xml.ToBooleanString(wantAuthnRequestSigned));

			if (signSAMLResponse)
				xmlElement.SetAttribute("SignSAMLResponse", Xml.ToBooleanString(signSAMLResponse));

			if (signAssertion)
				xmlElement.SetAttribute("SignAssertion", Xml.ToBooleanString(signAssertion));

			if (encryptAssertion)
				xmlElement.SetAttribute("EncryptAssertion", Xml.ToBooleanString(encryptAssertion));

			if (assertionLifeTime != defaultAssertionLifeTime)
				xmlElement.SetAttribute("AssertionLifeTime", assertionLifeTime.ToString());

			if (!String.IsNullOrEmpty(relayState))
				xmlElement.SetAttribute("RelayState", relayState);
		}

		private static readonly TimeSpan defaultAssertionLifeTime = new TimeSpan(0, 3, 0); // three minutes

		private string assertionConsumerServiceUrl;
		private bool wantAuthnRequestSigned;
		private bool signSAMLResponse;
		private bool signAssertion;
		private bool encryptAssertion;
		private TimeSpan assertionLifeTime;
		private string relayState;
	}
}
