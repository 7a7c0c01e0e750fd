using System.Runtime.InteropServices;

using ComponentSpace.SAML2.Configuration;
using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Data;
using System.Web.Script.Serialization;

// SAMLLogin usage library
// Implementation of SAML 2.0 Service Provider part.

namespace Sellalor
{
  [ComVisible(true)]
  public class SAMLLogin
  {
    private SAMLConfiguration samlConfiguration;

    #region Constructors
    // DLL constructor
    public SAMLLogin()
    {
      // Allow the requests outside the current web context
      SAML.HttpContext = new SAMLHttpContext();
      // Keep the provider session in that context's session state, identified by its session ID
      SAMLController.SSOSessionStore = new HttpSSOSessionStore();
      // Initialize the configuration
      samlConfiguration = new SAMLConfiguration();
    }
    #endregion

    #region Configuration methods
    // Partner configuration creation
    public void SetPartnerConfiguration(string AIdentityProviderUrl, 
      bool ASignAuthnRequest, 
      string SSOUrl, 
      string SLOUrl,
      string APartnerCertificateFile)
    {
      // Partner config
      var partnerIdentityProvider = new PartnerIdentityProviderConfiguration
      {
        Name = AIdentityProviderUrl,
        SignAuthnRequest = ASignAuthnRequest,
        SingleSignOnServiceUrl = SSOUrl,
        SingleLogoutServiceUrl = SLOUrl,
        PartnerCertificates = { new CertificateConfiguration { FileName = APartnerCertificateFile } }
      };
      // Save the config
      samlConfiguration.AddPartnerIdentityProvider(partnerIdentityProvider);
    }

    // Own service configuration creation
    public void SetServiceConfiguration(string AProviderName,
      string AAssertionConsumerServiceUrl, 
      string ALocalCertificateFile, 
      string ALocalCertificatePassword)
    {
      // Create service config
      var localServiceProvider = new LocalServiceProviderConfiguration
      {
        Name = AProviderName,
        AssertionConsumerServiceUrl = AAssertionConsumerServiceUrl,
        LocalCertificates = { new CertificateConfiguration { FileName = ALocalCertificateFile,
          Password = ALocalCertificatePassword } }
      };
      // Save the config
      samlConfiguration.LocalServiceProviderConfiguration = localServiceProvider;
    }

    // Always last step of configuration
    // after all partners and service provider are configured
    public void FinalizeConfiguration()
    {
      SAMLController.Configuration = samlConfiguration;
    }
    #endregion

    #region Processing methods
    // Start login process
    public string InitSSO(string partnerIdP)
    {
      var samlResponse = new SAMLHttpResponse();
      SAMLServiceProvider.InitiateSSO(samlResponse, null, partnerIdP);
      return samlResponse.URL;
    }

    // Login response reception, parsing and packing
    public string ReceiveSSO(string samlMessage)
    {
      var samlRequest = new SAMLHttpRequest(samlMessage, null, null, null);
      var output = new SSOReceiveData();
      // Fill in the output object
      SAMLServiceProvider.ReceiveSSO(samlRequest, out output.isInResponseTo,
        out output.partnerIdP, out output.authnContext, out output.userName,
        out output.attributes, out output.targetUrl);
      // Provide default target URL if not filled in above
      if (output.targetUrl == null)
      {
        output.targetUrl = "~/";
      }
      // Serialize into JSON
      var serializer = new JavaScriptSerializer();
      return serializer.Serialize(output);
    }

    // Initialize service provider initiated logout
    public string InitSLO(string partnerIdP)
    {
      // Check if IdP supports SLO
      if (SAMLServiceProvider.CanSLO(partnerIdP))
      {
        // Initialize a request
        var samlResponse = new SAMLHttpResponse();
        SAMLServiceProvider.InitiateSLO(samlResponse, null, null, partnerIdP);
        return samlResponse.URL;
      }
      return "";
    }
    #endregion
  }
}
