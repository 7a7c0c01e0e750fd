#region Using directives

using System;
using System.Collections.Generic;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

#endregion

namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// Provides the configuration of a partner identity or service provider.
	/// </summary>
	public abstract class PartnerProviderConfiguration : ProviderConfiguration
	{
		public PartnerProviderConfiguration()
		{
			singleLogoutServiceBinding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";
			logoutRequestLifeTime = defaultLogoutRequestLifeTime;
			nameIDFormat = "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified";
			digestMethod = defaultDigestMethod;
			signatureMethod = defaultSignatureMethod;
			keyEncryptionMethod = defaultKeyEncryptionMethod;
			dataEncryptionMethod = defaultDataEncryptionMethod;
			clockSkew = defaultClockSkew;
		}

		public PartnerProviderConfiguration(XmlElement xmlElement) : base(xmlElement)
		{
			singleLogoutServiceUrl = Xml.GetOptionalAttribute(xmlElement, "SingleLogoutServiceUrl");
			singleLogoutServiceResponseUrl = Xml.GetOptionalAttribute(xmlElement, "SingleLogoutServiceResponseUrl");
			singleLogoutServiceBinding = Xml.GetOptionalAttribute(xmlElement, "SingleLogoutServiceBinding", "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect");

			string logoutRequestLifeTimeXml = Xml.GetOptionalAttribute(xmlElement, "LogoutRequestLifeTime");

			if (String.IsNullOrEmpty(logoutRequestLifeTimeXml))
				logoutRequestLifeTime = defaultLogoutRequestLifeTime;
			else
			{
				try
				{
					logoutRequestLifeTime = TimeSpan.Parse(logoutRequestLifeTimeXml);
				}
				catch (SAMLException)
				{
					throw;
				}
				catch (Exception exception)
				{
					throw new SAMLConfigurationException(String.Format("The logout request lifetime {0} is invalid.", logoutRequestLifeTimeXml), exception);
				}
			}

			signLogoutRequest = Xml.GetOptionalBoolAttribute(xmlElement, "SignLogoutRequest", false);
			signLogoutResponse = Xml.GetOptionalBoolAttribute(xmlElement, "SignLogoutResponse", false);
			wantLogoutRequestSigned = Xml.GetOptionalBoolAttribute(xmlElement, "WantLogoutRequestSigned", false);
			wantLogoutResponseSigned = Xml.GetOptionalBoolAttribute(xmlElement, "WantLogoutResponseSigned", false);
			encryptLogoutNameID = Xml.GetOptionalBoolAttribute(xmlElement, "EncryptLogoutNameID", false);
			issuerFormat = Xml.GetOptionalAttribute(xmlElement, "IssuerFormat");
			nameIDFormat = Xml.GetOptionalAttribute(xmlElement, "NameIDFormat", "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified");
			digestMethod = Xml.GetOptionalAttribute(xmlElement, "DigestMethod");
			signatureMethod = Xml.GetOptionalAttribute(xmlElement, "SignatureMethod", defaultSignatureMethod);
			
			if (String.IsNullOrEmpty(digestMethod))
			{
				switch (signatureMethod)
				{
					case "http://www.w3.org/2000/09/xmldsig#rsa-sha1":
						digestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
						break;

					case defaultSignatureMethod:
						digestMethod = defaultDigestMethod;
						break;

					case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384":
						digestMethod = "http://www.w3.org/2001/04/xmldsig-more#sha384";
						break;

					case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512":
						digestMethod = "http://www.w3.org/2001/04/xmlenc#sha512";
						break;
				}
			}

			wantDigestMethod = Xml.GetOptionalAttribute(xmlElement, "WantDigestMethod");
			wantSignatureMethod = Xml.GetOptionalAttribute(xmlElement, "WantSignatureMethod");

			keyEncryptionMethod = Xml.GetOptionalAttribute(xmlElement, "KeyEncryptionMethod", defaultKeyEncryptionMethod);
			dataEncryptionMethod = Xml.GetOptionalAttribute(xmlElement, "DataEncryptionMethod", defaultDataEncryptionMethod);

			string clockSkewXml = Xml.GetOptionalAttribute(xmlElement, "ClockSkew");

			if (String.IsNullOrEmpty(clockSkewXml))
				clockSkew = defaultClockSkew;
			else
			{
				try
				{
					clockSkew = TimeSpan.Parse(clockSkewXml);
				}
				catch (SAMLException)
				{
					throw;
				}
				catch (Exception exception)
				{
					throw new SAMLConfigurationException(String.Format("The clock skew {0} is invalid.", clockSkewXml), exception);
				}
			}

			authnContext = Xml.GetOptionalAttribute(xmlElement, "AuthnContext");
			useEmbeddedCertificate = Xml.GetOptionalBoolAttribute(xmlElement, "UseEmbeddedCertificate", false);
			disableDestinationCheck = Xml.GetOptionalBoolAttribute(xmlElement, "DisableDestinationCheck", false);
			disableInboundLogout = Xml.GetOptionalBoolAttribute(xmlElement, "DisableInboundLogout", false);
			disableOutboundLogout = Xml.GetOptionalBoolAttribute(xmlElement, "DisableOutboundLogout", false);
			disableInResponseToCheck = Xml.GetOptionalBoolAttribute(xmlElement, "DisableInResponseToCheck", false);
			disablePendingLogoutCheck = Xml.GetOptionalBoolAttribute(xmlElement, "DisablePendingLogoutCheck", false);
			disableLogoutResponseStatusCheck = Xml.GetOptionalBoolAttribute(xmlElement, "DisableLogoutResponseStatusCheck", false);

			XmlElement partnerCertificatesXmlElement = Xml.GetOptionalChildElement(xmlElement, "PartnerCertificates", "urn:componentspace:SAML:2.0:configuration");

			if (partnerCertificatesXmlElement != null)
			{
				foreach (XmlElement certificateXmlElement in Xml.GetChildElements(partnerCertificatesXmlElement, "Certificate", "urn:componentspace:SAML:2.0:configuration"))
				{
					partnerCertificates.Add(new CertificateConfiguration(certificateXmlElement));
				}
			}
		}

		/// <summary>
		/// Gets and sets the single logout service URL.
		/// </summary>
		public string SingleLogoutServiceUrl
		{
			get { return singleLogoutServiceUrl; }
			set { singleLogoutServiceUrl = value;  }
		}

		/// <summary>
		/// Gets and sets the single logout service response URL.
		/// </summary>
		public string SingleLogoutServiceResponseUrl
		{
			get { return singleLogoutServiceResponseUrl; }
			set { singleLogoutServiceResponseUrl = value; }
		}

		/// <summary>
		/// Gets and sets the single logout service binding.
		/// </summary>
		public string SingleLogoutServiceBinding
		{
			get { return singleLogoutServiceBinding; }
			set { singleLogoutServiceBinding = value;  }
		}

		/// <summary>
		/// Gets and sets the logout request lifetime.
		/// </summary>
		public TimeSpan LogoutRequestLifeTime
		{
			get { return logoutRequestLifeTime; }
			set { logoutRequestLifeTime = value; }
		}

		/// <summary>
		/// Gets and sets a flag indicating whether to sign the logout request.
		/// </summary>
		public bool SignLogoutRequest
		{
			get { return signLogoutRequest; }
			set { signLogoutRequest = value; }
		}

		/// <summary>
		/// Gets and sets a flag indicating whether to sign the logout response.
		/// </summary>
		public bool SignLogoutResponse
		{
			get { return signLogoutResponse; }
			set { signLogoutResponse = value; }
		}

		/// <summary>
		/// Gets and sets a flag indicating whether the partner is required to sign the logout request.
		/// </summary>
		public bool WantLogoutRequestSigned
		{
			get { return wantLogoutRequestSigned; }
			set { wantLogoutRequestSigned = value; }
		}

		/// <summary>
		/// Gets and sets a flag indicating whether the partner is required to sign the logout response.
		/// </summary>
		public bool WantLogoutResponseSigned
		{
			get { return wantLogoutResponseSigned; }
			set { wantLogoutResponseSigned = value; }
		}

		/// <summary>
		/// Gets and sets a flag indicating whether to encrypt a federated name identifier in logout requests.
		/// </summary>
		public bool EncryptLogoutNameID
		{
			get { return encryptLogoutNameID; }
			set { encryptLogoutNameID = value; }
		}

		/// <summary>
		/// Gets and sets the issuer format.
		/// </summary>
		public string IssuerFormat
		{
			get { return issuerFormat; }
			set { issuerFormat = value; }
		}

		/// <summary>
		/// Gets and sets the Uniform Resource Identifier (URI) reference corresponding to the
		/// name identifier format.
		/// </summary>
		public string NameIDFormat
		{
			get { return nameIDFormat; }
			set { nameIDFormat = value; }
		}

		/// <summary>
		/// Gets and sets the digest method.
		/// </summary>
		public string DigestMethod
		{
			get { return digestMethod; }
			set { digestMethod = value; }
		}

		/// <summary>
		/// Gets and sets the signature method.
		/// </summary>
		public string SignatureMethod
		{
			get { return signatureMethod; }
			set { signatureMethod = value; }
		}

		/// <summary>
		/// Gets and sets the want digest method.
		/// </summary>
		public string WantDigestMethod
		{
			get { return wantDigestMethod; }
			set { wantDigestMethod = value; }
		}

		/// <summary>
		/// Gets and sets the want signature method.
		/// </summary>
		public string WantSignatureMethod
		{
			get { return wantSignatureMethod; }
			set { wantSignatureMethod = value; }
		}

		/// <summary>
		/// Gets and sets the key encryption method.
		/// </summary>
		public string KeyEncryptionMethod
		{
			get { return keyEncryptionMethod; }
			set { keyEncryptionMethod = value; }
		}

		/// <summary>
		/// Gets and sets the data encryption method.
		/// </summary>
		public string DataEncryptionMethod
		{
			get { return dataEncryptionMethod; }
			set { dataEncryptionMethod = value; }
		}

		/// <summary>
		/// Gets and sets the clock skew. This is the time to account for a lack of time sync.
		/// </summary>
		public TimeSpan ClockSkew
		{
			get { return clockSkew; }
			set { clockSkew = value; }
		}

		/// <summary>
		/// Gets and sets the authentication context.
		/// </summary>
		public string AuthnContext
		{
			get { return authnContext; }
			set { authnContext = value; }
		}

		/// <summary>
		/// Gets and sets the flag indicating whether to include the certificate in the XML signature.
		/// </summary>
		public bool UseEmbeddedCertificate
		{
			get { return useEmbeddedCertificate; }
			set { useEmbeddedCertificate = value; }
		}

		/// <summary>
		/// Gets and sets the flag to disable destination checking.
		/// </summary>
		public bool DisableDestinationCheck
		{
			get { return disableDestinationCheck; }
			set { disableDestinationCheck = value; }
		}

		/// <summary>
		/// Gets and sets the flag to disable inbound logout.
		/// </summary>
		public bool DisableInboundLogout
		{
			get { return disableInboundLogout; }
			set { disableInboundLogout = value; }
		}

		/// <summary>
		/// Gets and sets the flag to disable outbound logout.
		/// </summary>
		public bool DisableOutboundLogout
		{
			get { return disableOutboundLogout; }
			set { disableOutboundLogout = value; }
		}

		/// <summary>
		/// Gets and sets the flag to disable InResponseTo checking.
		/// </summary>
		public bool DisableInResponseToCheck
		{
			get { return disableInResponseToCheck; }
			set { disableInResponseToCheck = value; }
		}

		/// <summary>
		/// Gets and sets the flag to disable pending logout checking.
		/// </summary>
		public bool DisablePendingLogoutCheck
		{
			get { return disablePendingLogoutCheck; }
			set { disablePendingLogoutCheck = value; }
		}

		/// <summary>
		/// Gets and sets the flag to disable logout response status checking.
		/// </summary>
		public bool DisableLogoutResponseStatusCheck
		{
			get { return disableLogoutResponseStatusCheck; }
			set { disableLogoutResponseStatusCheck = value; }
		}

		/// <summary>
		/// Gets and sets a list of <see cref="CertificateConfiguration"/> defining the partner's certificates.
		/// </summary>
		public IList<CertificateConfiguration> PartnerCertificates
		{
			get { return partnerCertificates; }
			set { partnerCertificates = value; }
		}

		/// <summary>
		/// Writes the configuration to XML.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public override void ToXml(XmlElement xmlElement)
		{
			base.ToXml(xmlElement);

			if (!String.IsNullOrEmpty(singleLogoutServiceUrl))
				xmlElement.SetAttribute("SingleLogoutServiceUrl", singleLogoutServiceUrl);

			if (!String.IsNullOrEmpty(singleLogoutServiceResponseUrl))
				xmlElement.SetAttribute("SingleLogoutServiceResponseUrl", singleLogoutServiceResponseUrl);

			if (!String.IsNullOrEmpty(singleLogoutServiceBinding) && singleLogoutServiceBinding != "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")
				xmlElement.SetAttribute("SingleLogoutServiceBinding", singleLogoutServiceBinding);

			if (logoutRequestLifeTime != defaultLogoutRequestLifeTime)
				xmlElement.SetAttribute("LogoutRequestLifeTime", logoutRequestLifeTime.ToString());

			if (signLogoutRequest)
				xmlElement.SetAttribute("SignLogoutRequest", Xml.ToBooleanString(signLogoutRequest));

			if (signLogoutResponse)
				xmlElement.SetAttribute("SignLogoutResponse", Xml.ToBooleanString(signLogoutResponse));

			if (wantLogoutRequestSigned)
				xmlElement.SetAttribute("WantLogoutRequestSigned", Xml.ToBooleanString(wantLogoutRequestSigned));

			if (wantLogoutResponseSigned)
				xmlElement.SetAttribute("WantLogoutResponseSigned", Xml.ToBooleanString(wantLogoutResponseSigned));

			if (encryptLogoutNameID)
				xmlElement.SetAttribute("EncryptLogoutNameID", Xml.ToBooleanString(encryptLogoutNameID));

			if (!String.IsNullOrEmpty(issuerFormat))
				xmlElement.SetAttribute("IssuerFormat", issuerFormat);

			if (!String.IsNullOrEmpty(nameIDFormat) && nameIDFormat != "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified")
				xmlElement.SetAttribute("NameIDFormat", nameIDFormat);
			
			if (!String.IsNullOrEmpty(signatureMethod) && signatureMethod != defaultSignatureMethod)
				xmlElement.SetAttribute("SignatureMethod", signatureMethod);

			if (!String.IsNullOrEmpty(digestMethod))
			{
				switch (signatureMethod)
				{
					case "http://www.w3.org/2000/09/xmldsig#rsa-sha1":
						if (digestMethod != "http://www.w3.org/2000/09/xmldsig#sha1")
							xmlElement.SetAttribute("DigestMethod", digestMethod);
						break;

					case defaultSignatureMethod:
						if (digestMethod != defaultDigestMethod)
							xmlElement.SetAttribute("DigestMethod", digestMethod);
						break;

					case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384":
						if (digestMethod != "http://www.w3.org/2001/04/xmldsig-more#sha384")
							xmlElement.SetAttribute("DigestMethod", digestMethod);
						break;

					case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512":
						if (digestMethod != "http://www.w3.org/2001/04/xmlenc#sha512")
							xmlElement.SetAttribute("DigestMethod", digestMethod);
						break;

					default:
						xmlElement.SetAttribute("DigestMethod", digestMethod);
						break;
				}
			}

			if (!String.IsNullOrEmpty(wantDigestMethod))
				xmlElement.SetAttribute("WantDigestMethod", wantDigestMethod);

			if (!String.IsNullOrEmpty(wantSignatureMethod))
				xmlElement.SetAttribute("WantSignatureMethod", wantSignatureMethod);

			if (!String.IsNullOrEmpty(keyEncryptionMethod) && keyEncryptionMethod != defaultKeyEncryptionMethod)
				xmlElement.SetAttribute("KeyEncryptionMethod", keyEncryptionMethod);

			if (!String.IsNullOrEmpty(dataEncryptionMethod) && dataEncryptionMethod != defaultDataEncryptionMethod)
				xmlElement.SetAttribute("DataEncryptionMethod", dataEncryptionMethod);

			if (clockSkew != defaultClockSkew)
				xmlElement.SetAttribute("ClockSkew", clockSkew.ToString());

			if (!String.IsNullOrEmpty(authnContext))
				xmlElement.SetAttribute("AuthnContext", authnContext);

			if (useEmbeddedCertificate)
				xmlElement.SetAttribute("UseEmbeddedCertificate", Xml.ToBooleanString(useEmbeddedCertificate));

			if (disableDestinationCheck)
				xmlElement.SetAttribute("DisableDestinationCheck", Xml.ToBooleanString(disableDestinationCheck));

			if (disableInboundLogout)
				xmlElement.SetAttribute("DisableInboundLogout", Xml.ToBooleanString(disableInboundLogout));

			if (disableOutboundLogout)
				xmlElement.SetAttribute("DisableOutboundLogout", Xml.ToBooleanString(disableOutboundLogout));

			if (disableInResponseToCheck)
				xmlElement.SetAttribute("DisableInResponseToCheck", Xml.ToBooleanString(disableInResponseToCheck));

			if (disablePendingLogoutCheck)
				xmlElement.SetAttribute("DisablePendingLogoutCheck", Xml.ToBooleanString(disablePendingLogoutCheck));

			if (disableLogoutResponseStatusCheck)
				xmlElement.SetAttribute("DisableLogoutResponseStatusCheck", Xml.ToBooleanString(disableLogoutResponseStatusCheck));

			if (partnerCertificates != null && partnerCertificates.Count > 0)
			{
				XmlElement partnerCertificatesXmlElement = xmlElement.OwnerDocument.CreateElement("PartnerCertificates", "urn:componentspace:SAML:2.0:configuration");
				xmlElement.AppendChild(partnerCertificatesXmlElement);

				foreach (CertificateConfiguration certificateConfiguration in partnerCertificates)
				{
					XmlElement certificateXmlElement = xmlElement.OwnerDocument.CreateElement("Certificate", "urn:componentspace:SAML:2.0:configuration");
					certificateConfiguration.ToXml(certificateXmlElement);
					partnerCertificatesXmlElement.AppendChild(certificateXmlElement);
				}
			}
		}

		private const string defaultDigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
		private const string defaultSignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
		private const string defaultKeyEncryptionMethod = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";
		private const string defaultDataEncryptionMethod = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";

		private static readonly TimeSpan defaultLogoutRequestLifeTime = new TimeSpan(0, 3, 0); // three minutes
		private static readonly TimeSpan defaultClockSkew = new TimeSpan(0, 3, 0); // three minutes

		private string singleLogoutServiceUrl;
		private string singleLogoutServiceResponseUrl;
		private string singleLogoutServiceBinding;
		private TimeSpan logoutRequestLifeTime;
		private bool signLogoutRequest;
		private bool signLogoutResponse;
		private bool wantLogoutRequestSigned;
		private bool wantLogoutResponseSigned;
		private bool encryptLogoutNameID;
		private string issuerFormat;
		private string nameIDFormat;
		private string digestMethod;
		private string signatureMethod;
		private string wantDigestMethod;
		private string wantSignatureMethod;
		private string keyEncryptionMethod;
		private string dataEncryptionMethod;
		private TimeSpan clockSkew;
		private string authnContext;
		private bool useEmbeddedCertificate;
		private bool disableDestinationCheck;
		private bool disableInboundLogout;
		private bool disableOutboundLogout;
		private bool disableInResponseToCheck;
		private bool disablePendingLogoutCheck;
		private bool disableLogoutResponseStatusCheck;
		private IList<CertificateConfiguration> partnerCertificates = new List<CertificateConfiguration>();
	}
}
