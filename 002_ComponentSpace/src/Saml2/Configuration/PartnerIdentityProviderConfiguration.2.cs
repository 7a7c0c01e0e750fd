using ComponentSpace.SAML2.Utility;
using System;
using System.Xml;

namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// Partner identity provider configuration.
	/// </summary>
	public class PartnerIdentityProviderConfiguration : PartnerProviderConfiguration
	{
		#region Private Fields
		private string singleSignOnServiceUrl;
		private string singleSignOnServiceBinding;
		private bool signAuthnRequest;
		private bool forceAuthn;
		private bool wantAssertionOrResponseSigned;
		private bool wantSAMLResponseSigned;
		private bool wantAssertionSigned;
		private bool wantAssertionEncrypted;
		private string providerName;
		private string authnContextComparison;
		private bool overridePendingAuthnRequest;
		private bool disableIdPInitiatedSso;
		private bool disableAssertionReplayCheck;
		private bool disableRecipientCheck;
		private bool disableTimePeriodCheck;
		private bool disableAudienceRestrictionCheck;
		private bool disableAuthnContextCheck;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="PartnerIdentityProviderConfiguration"/> class.
        /// </summary>
		public PartnerIdentityProviderConfiguration()
		{
			singleSignOnServiceBinding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";
			wantAssertionOrResponseSigned = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PartnerIdentityProviderConfiguration"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public PartnerIdentityProviderConfiguration(XmlElement xmlElement) : base(xmlElement)
		{
			singleSignOnServiceUrl = Xml.GetOptionalAttribute(xmlElement, "SingleSignOnServiceUrl", null);
			singleSignOnServiceBinding = Xml.GetOptionalAttribute(xmlElement, "SingleSignOnServiceBinding", "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect");
			signAuthnRequest = Xml.GetOptionalBoolAttribute(xmlElement, "SignAuthnRequest", false);
			forceAuthn = Xml.GetOptionalBoolAttribute(xmlElement, "ForceAuthn", false);
			wantAssertionOrResponseSigned = Xml.GetOptionalBoolAttribute(xmlElement, "WantAssertionOrResponseSigned", true);
			wantSAMLResponseSigned = Xml.GetOptionalBoolAttribute(xmlElement, "WantSAMLResponseSigned", false);
			wantAssertionSigned = Xml.GetOptionalBoolAttribute(xmlElement, "WantAssertionSigned", false);
			wantAssertionEncrypted = Xml.GetOptionalBoolAttribute(xmlElement, "WantAssertionEncrypted", false);
			providerName = Xml.GetOptionalAttribute(xmlElement, "ProviderName", null);
			authnContextComparison = Xml.GetOptionalAttribute(xmlElement, "AuthnContextComparison", null);
			overridePendingAuthnRequest = Xml.GetOptionalBoolAttribute(xmlElement, "OverridePendingAuthnRequest", false);
			disableIdPInitiatedSso = Xml.GetOptionalBoolAttribute(xmlElement, "DisableIdPInitiatedSso", false);
			disableAssertionReplayCheck = Xml.GetOptionalBoolAttribute(xmlElement, "DisableAssertionReplayCheck", false);
			disableRecipientCheck = Xml.GetOptionalBoolAttribute(xmlElement, "DisableRecipientCheck", false);
			disableTimePeriodCheck = Xml.GetOptionalBoolAttribute(xmlElement, "DisableTimePeriodCheck", false);
			disableAudienceRestrictionCheck = Xml.GetOptionalBoolAttribute(xmlElement, "DisableAudienceRestrictionCheck", false);
			disableAuthnContextCheck = Xml.GetOptionalBoolAttribute(xmlElement, "DisableAuthnContextCheck", false);
		}
        #endregion

        #region Public Properties
		/// <summary>
		/// Gets or sets the single sign-on service URL.
		/// </summary>
		public string SingleSignOnServiceUrl
		{
			get { return singleSignOnServiceUrl; }
			set { singleSignOnServiceUrl = value; }
		}

		/// <summary>
		/// Gets or sets the single sign-on service binding.
		/// </summary>
		public string SingleSignOnServiceBinding
		{
			get { return singleSignOnServiceBinding; }
			set { singleSignOnServiceBinding = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether authentication requests should be signed.
		/// </summary>
		public bool SignAuthnRequest
		{
			get { return signAuthnRequest; }
			set { signAuthnRequest = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether authentication should be forced even if there's an existing session with the IDP.
		/// </summary>
		public bool ForceAuthn
		{
			get { return forceAuthn; }
			set { forceAuthn = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to check if the SAML assertion or SAML response is signed.
		/// </summary>
		public bool WantAssertionOrResponseSigned
		{
			get { return wantAssertionOrResponseSigned; }
			set { wantAssertionOrResponseSigned = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the SAML response should be signed.
		/// </summary>
		public bool WantSAMLResponseSigned
		{
			get { return wantSAMLResponseSigned; }
			set { wantSAMLResponseSigned = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the SAML assertion should be signed.
		/// </summary>
		public bool WantAssertionSigned
		{
			get { return wantAssertionSigned; }
			set { wantAssertionSigned = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the SAML assertion should be encrypted.
		/// </summary>
		public bool WantAssertionEncrypted
		{
			get { return wantAssertionEncrypted; }
			set { wantAssertionEncrypted = value; }
		}

		/// <summary>
		/// Gets or set the provider name.
		/// </summary>
		public string ProviderName
		{
			get { return providerName; }
			set { providerName = value; }
		}

		/// <summary>
		/// Gets or set the authentication context comparison.
		/// </summary>
		public string AuthnContextComparison
		{
			get { return authnContextComparison; }
			set { authnContextComparison = value; }
		}

		/// <summary>
		/// Gets or set a value indicating whether to override the pending authentication request.
		/// </summary>
		public bool OverridePendingAuthnRequest
		{
			get { return overridePendingAuthnRequest; }
			set { overridePendingAuthnRequest = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to disable identity provider initiated single sign-on.
		/// </summary>
		public bool DisableIdPInitiatedSso
		{
			get { return disableIdPInitiatedSso; }
			set { disableIdPInitiatedSso = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to disable assertion replay check.
		/// </summary>
		public bool DisableAssertionReplayCheck
		{
			get { return disableAssertionReplayCheck; }
			set { disableAssertionReplayCheck = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to disable recipient check.
		/// </summary>
		public bool DisableRecipientCheck
		{
			get { return disableRecipientCheck; }
			set { disableRecipientCheck = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to disable time period check.
		/// </summary>
		public bool DisableTimePeriodCheck
		{
			get { return disableTimePeriodCheck; }
			set { disableTimePeriodCheck = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to disable audience restriction check.
		/// </summary>
		public bool DisableAudienceRestrictionCheck
		{
			get { return disableAudienceRestrictionCheck; }
			set { disableAudienceRestrictionCheck = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to disable authentication context check.
		/// </summary>
		public bool DisableAuthnContextCheck
		{
			get { return disableAuthnContextCheck; }
			set { disableAuthnContextCheck = value; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Convert member fields to XML.
		/// </summary>
		/// <param name="xmlElement">This is the XML element to insert member fields as XML attributes.</param>
		public override void ToXml(XmlElement xmlElement)
		{
			base.ToXml(xmlElement);

			if (!string.IsNullOrEmpty(singleSignOnServiceUrl))
			{
				xmlElement.SetAttribute("SingleSignOnServiceUrl", singleSignOnServiceUrl);
			}

			if (!string.IsNullOrEmpty(singleSignOnServiceBinding) && (singleSignOnServiceBinding != "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect"))
			{
				xmlElement.SetAttribute("SingleSignOnServiceBinding", singleSignOnServiceBinding);
			}
			
			if (signAuthnRequest)
			{
				xmlElement.SetAttribute("SignAuthnRequest", Xml.ToBooleanString(signAuthnRequest));
			}

			if (forceAuthn)
			{
				xmlElement.SetAttribute("ForceAuthn", Xml.ToBooleanString(forceAuthn));
			}

			if (!wantAssertionOrResponseSigned)
			{
				xmlElement.SetAttribute("WantAssertionOrResponseSigned", Xml.ToBooleanString(wantAssertionOrResponseSigned));
			}

			if (wantSAMLResponseSigned)
			{
				xmlElement.SetAttribute("WantSAMLResponseSigned", Xml.ToBooleanString(wantSAMLResponseSigned));
			}

			if (wantAssertionSigned)
			{
				xmlElement.SetAttribute("WantAssertionSigned", Xml.ToBooleanString(wantAssertionSigned));
			}

			if (wantAssertionEncrypted)
			{
				xmlElement.SetAttribute("WantAssertionEncrypted", Xml.ToBooleanString(wantAssertionEncrypted));
			}

			if (!string.IsNullOrEmpty(providerName))
			{
				xmlElement.SetAttribute("ProviderName", providerName);
			}

			if (!string.IsNullOrEmpty(authnContextComparison))
			{
				xmlElement.SetAttribute("AuthnContextComparison", authnContextComparison);
			}

			if (overridePendingAuthnRequest)
			{
				xmlElement.SetAttribute("OverridePendingAuthnRequest", Xml.ToBooleanString(overridePendingAuthnRequest));
			}

			if (disableIdPInitiatedSso)
			{
				xmlElement.SetAttribute("DisableIdPInitiatedSso", Xml.ToBooleanString(disableIdPInitiatedSso));
			}

			if (disableAssertionReplayCheck)
			{
				xmlElement.SetAttribute("DisableAssertionReplayCheck", Xml.ToBooleanString(disableAssertionReplayCheck));
			}

			if (disableRecipientCheck)
			{
				xmlElement.SetAttribute("DisableRecipientCheck", Xml.ToBooleanString(disableRecipientCheck));
			}

			if (disableTimePeriodCheck)
			{
				xmlElement.SetAttribute("DisableTimePeriodCheck", Xml.ToBooleanString(disableTimePeriodCheck));
			}

			if (disableAudienceRestrictionCheck)
			{
				xmlElement.SetAttribute("DisableAudienceRestrictionCheck", Xml.ToBooleanString(disableAudienceRestrictionCheck));
			}

			if (disableAuthnContextCheck)
			{
				xmlElement.SetAttribute("DisableAuthnContextCheck", Xml.ToBooleanString(disableAuthnContextCheck));
			}
		}
		#endregion
	}
}
