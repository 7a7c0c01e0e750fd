/*
 * Builds service and identity provider configurations in code, then runs SAMLController,
 * SAMLServiceProvider and SAMLIdentityProvider against a SAMLHttpContext from TestData.NewContext
 * instead of a live web request. Each test sets a new context before it sets the configuration: as
 * the fresh-context test shows, the chosen configuration name and the SSO session ID are lost when
 * a new context is set. Operations that need a licence are run until the exception is recorded,
 * and the tests then check that no pending state, redirect or output was left behind.
 * ProcessSettingsRestored puts back the static context, SSO session store and session-ID delegate
 * after each test.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Configuration;
using ComponentSpace.SAML2.Configuration.Resolver;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using Xunit;

namespace ComponentSpace.SAML2.Tests
{
    /// <summary>
    /// Configuration in code, the service and identity providers outside a web request.
    /// </summary>
    public class ProviderTests : ProcessSettingsRestored
    {
        /// <summary>
        /// A second partner name, used only to show when partner lookup needs a name.
        /// </summary>
        private const string OtherIdentityProvider = "https://idp2.example.com";

        /// <summary>
        /// The "SP" configuration: a local service provider signing with sp.pfx, and a single
        /// partner identity provider verified with idp.cer. Certificate paths come from
        /// TestData.CertificateFile.
        /// </summary>
        private static SAMLConfiguration ServiceProviderConfiguration()
        {
            SAMLConfiguration configuration = new SAMLConfiguration { Name = "SP" };
            configuration.LocalServiceProviderConfiguration = new LocalServiceProviderConfiguration
            {
                Name = TestData.ServiceProvider,
                AssertionConsumerServiceUrl = TestData.AssertionConsumerServiceUrl,
                LocalCertificates = { new CertificateConfiguration { FileName = TestData.CertificateFile("sp.pfx"), Password = TestData.Password } }
            };
            configuration.AddPartnerIdentityProvider(new PartnerIdentityProviderConfiguration
            {
                Name = TestData.IdentityProvider,
                SingleSignOnServiceUrl = TestData.SingleSignOnServiceUrl,
                SingleLogoutServiceUrl = TestData.SingleLogoutServiceUrl,
                PartnerCertificates = { new CertificateConfiguration { FileName = TestData.CertificateFile("idp.cer") } }
            });
            return configuration;
        }

        /// <summary>
        /// The "IdP" configuration mirrors "SP": a local identity provider with idp.pfx, and a
        /// single partner service provider verified with sp.cer.
        /// </summary>
        private static SAMLConfiguration IdentityProviderConfiguration()
        {
            SAMLConfiguration configuration = new SAMLConfiguration { Name = "IdP" };
            configuration.LocalIdentityProviderConfiguration = new LocalIdentityProviderConfiguration
            {
                Name = TestData.IdentityProvider,
                SingleSignOnServiceUrl = TestData.SingleSignOnServiceUrl,
                LocalCertificates = { new CertificateConfiguration { FileName = TestData.CertificateFile("idp.pfx"), Password = TestData.Password } }
            };
            configuration.AddPartnerServiceProvider(new PartnerServiceProviderConfiguration
            {
                Name = TestData.ServiceProvider,
                AssertionConsumerServiceUrl = TestData.AssertionConsumerServiceUrl,
                PartnerCertificates = { new CertificateConfiguration { FileName = TestData.CertificateFile("sp.cer") } }
            });
            return configuration;
        }

        /// <summary>
        /// The issuer decides which partner service provider the identity provider looks up.
        /// IssueInstant is the current UTC time, with "T" and "Z" copied into the text as literals.
        /// </summary>
        private static XmlElement AuthnRequestXml(string issuer)
        {
            return TestData.ToElement(
                "<samlp:AuthnRequest xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\"" +
                " ID=\"_request\" Version=\"2.0\" IssueInstant=\"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\"" +
                " Destination=\"" + TestData.SingleSignOnServiceUrl + "\" AssertionConsumerServiceURL=\"" + TestData.AssertionConsumerServiceUrl + "\">" +
                "<saml:Issuer>" + issuer + "</saml:Issuer></samlp:AuthnRequest>");
        }

        [Fact]
        public void ConfigurationsInCodeAreResolvedByNameForTheSessionsChosenConfiguration()
        {
            TestData.NewContext();
            SAMLConfigurations configurations = new SAMLConfigurations();
            configurations.AddConfiguration(ServiceProviderConfiguration());
            configurations.AddConfiguration(IdentityProviderConfiguration());

            // Setting Configurations and then choosing "IdP" by name leaves the single
            // Configuration property null.
            SAMLController.Configurations = configurations;
            SAMLController.ConfigurationName = "IdP";

            ISAMLConfigurationResolver resolver = SAMLController.ConfigurationResolver;
            Assert.Null(SAMLController.Configuration);
            Assert.Equal("IdP", SAMLController.ConfigurationName);
            Assert.Equal(TestData.IdentityProvider, resolver.GetLocalIdentityProviderConfiguration(SAMLController.ConfigurationName).Name);
            // A null partner name resolves because "IdP" has one partner service provider.
            Assert.Equal(TestData.ServiceProvider, resolver.GetPartnerServiceProviderConfiguration("IdP", null).Name);
            // Names are matched without regard to case, so the upper-cased entity ID still finds
            // the partner.
            Assert.Equal(TestData.IdentityProvider, resolver.GetPartnerIdentityProviderConfiguration("SP", TestData.IdentityProvider.ToUpperInvariant()).Name);
            // "IdP" has no local service provider, so asking for one is a configuration error, not
            // null.
            Assert.Throws<SAMLConfigurationException>(() => resolver.GetLocalServiceProviderConfiguration("IdP"));

            // A single configuration set through Configuration replaces them all and needs no name.
            SAMLController.Configuration = ServiceProviderConfiguration();
            // After Configuration is set, a null name resolves to that one configuration.
            Assert.Equal(TestData.ServiceProvider, SAMLController.ConfigurationResolver.GetLocalServiceProviderConfiguration(null).Name);
        }

        [Fact]
        public void ServiceProviderStateQueriesThenSSOStopsAtTheLicenceCheckAndSLOFindsNoSession()
        {
            TestData.NewContext();
            SAMLController.Configuration = ServiceProviderConfiguration();

            // Before any exchange, every state query reports false or null for the new session.
            Assert.False(SAMLServiceProvider.IsSSO());
            Assert.False(SAMLServiceProvider.IsSSO(TestData.IdentityProvider));
            Assert.False(SAMLServiceProvider.IsSSOCompletionPending());
            Assert.False(SAMLServiceProvider.CanSLO());
            Assert.False(SAMLServiceProvider.IsSLOCompletionPending());
            Assert.Null(SAMLServiceProvider.GetPartnerPendingResponse());

            SAMLHttpResponse response = new SAMLHttpResponse();
            // The service-provider-initiated SSO is refused, and response.URL staying null shows
            // no redirect was issued.
            TestData.AssertLicenceRefused(Record.Exception(() => SAMLServiceProvider.InitiateSSO(response, "relay", TestData.IdentityProvider)));
            Assert.Null(response.URL);
            // Nothing was recorded as pending, there is no SSO session to log out of and no logout request to answer.
            SAMLProtocolException exception = Assert.Throws<SAMLProtocolException>(() => SAMLServiceProvider.InitiateSLO(response, null, null, TestData.IdentityProvider));
            // The message names the cause: the session holds no SSO session.
            Assert.Contains("no SSO session", exception.Message);
            Assert.False(SAMLServiceProvider.IsSSOCompletionPending(TestData.IdentityProvider));
            // SendSLO has no received logout request to answer, so it throws
            // SAMLProtocolException.
            Assert.Throws<SAMLProtocolException>(() => SAMLServiceProvider.SendSLO(response, null));
        }

        [Fact]
        public void ServiceProviderReceiveSSOAndReceiveSLOStopAtTheLicenceCheckAfterFindingThePartner()
        {
            TestData.NewContext();
            SAMLController.Configuration = ServiceProviderConfiguration();
            bool isInResponseTo, isRequest;
            string partnerIdP, authnContext, userName, relayState, logoutReason;
            IDictionary<string, string> attributes;

            // The response XML arrives as a POST to the assertion consumer service URL.
            SAMLHttpRequest response = new SAMLHttpRequest(TestData.ToElement(TestData.ResponseXml()), null, new Uri(TestData.AssertionConsumerServiceUrl), null);
            TestData.AssertLicenceRefused(Record.Exception(() =>
                SAMLServiceProvider.ReceiveSSO(response, out isInResponseTo, out partnerIdP, out authnContext, out userName, out attributes, out relayState)));

            XmlElement logoutRequest = TestData.ToElement(
                "<samlp:LogoutRequest xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\"" +
                " ID=\"_logout\" Version=\"2.0\" IssueInstant=\"2026-01-01T00:00:00Z\"><saml:Issuer>" + TestData.IdentityProvider + "</saml:Issuer>" +
                "<saml:NameID>alice</saml:NameID></samlp:LogoutRequest>");
            // The logout request arrives by HTTP-Redirect at the single logout service URL,
            // unsigned.
            SAMLHttpRequest logout = new SAMLHttpRequest(logoutRequest, null, null, null, new Uri(TestData.SingleLogoutServiceUrl), null);
            TestData.AssertLicenceRefused(Record.Exception(() =>
                SAMLServiceProvider.ReceiveSLO(logout, out isRequest, out logoutReason, out partnerIdP, out relayState)));
            // A refused ReceiveSLO leaves no single logout waiting for completion.
            Assert.False(SAMLServiceProvider.IsSLOCompletionPending());
        }

        [Fact]
        public void IdentityProviderReceivesAnAuthnRequestUpToTheLicenceCheckAndRefusesToAnswerWhatWasNeverAsked()
        {
            TestData.NewContext();
            SAMLController.Configuration = IdentityProviderConfiguration();
            string partnerSP = null;

            Assert.False(SAMLIdentityProvider.IsSSO());
            Assert.False(SAMLIdentityProvider.CanSLO());
            Assert.False(SAMLIdentityProvider.IsSSOCompletionPending());
            Assert.Null(SAMLIdentityProvider.GetPartnerPendingResponse());

            // HTTP-Redirect: the request travels in the URL's query string.
            SAMLHttpRequest request = new SAMLHttpRequest(AuthnRequestXml(TestData.ServiceProvider), "relay", null, null, new Uri(TestData.SingleSignOnServiceUrl), null);
            // The AuthnRequest is refused at the licence check, which shows the issuer matched the
            // configured partner; the unknown-issuer test shows what happens otherwise.
            TestData.AssertLicenceRefused(Record.Exception(() => SAMLIdentityProvider.ReceiveSSO(request, out partnerSP)));

            SAMLHttpResponse response = new SAMLHttpResponse();
            // No AuthnRequest was accepted, so there is nothing for SendSSO to answer.
            Assert.Throws<SAMLProtocolException>(() => SAMLIdentityProvider.SendSSO(response, "alice"));
            // The cast picks the overload that takes a SAMLAttribute array; here it is null.
            TestData.AssertLicenceRefused(Record.Exception(() => SAMLIdentityProvider.InitiateSSO(response, "alice", (SAMLAttribute[])null, null, TestData.ServiceProvider)));
            Assert.Throws<SAMLProtocolException>(() => SAMLIdentityProvider.InitiateSLO(response, null, null));
            // None of the calls above wrote anything to the response body.
            Assert.Equal(0, response.OutputStream.Length);
        }

        [Fact]
        public void IdentityProviderRefusesAnAuthnRequestFromAnUnknownServiceProvider()
        {
            TestData.NewContext();
            SAMLController.Configuration = IdentityProviderConfiguration();
            string partnerSP;

            // The issuer is not one of the configured partner service providers.
            SAMLHttpRequest request = new SAMLHttpRequest(AuthnRequestXml("https://unknown.example.com"), null, null, null, new Uri(TestData.SingleSignOnServiceUrl), null);

            SAMLConfigurationException exception = Assert.Throws<SAMLConfigurationException>(() => SAMLIdentityProvider.ReceiveSSO(request, out partnerSP));
            // The exception's message names the unknown entity ID.
            Assert.Contains("https://unknown.example.com", exception.Message);
        }

        [Fact]
        public void AContextOutsideAWebRequestServesTheLibrarysRequestResponseAndSession()
        {
            SAMLHttpContext context = TestData.NewContext();

            // The library's accessors return the context and session set by NewContext themselves,
            // not copies.
            Assert.Same(context, SAML.GetHttpContext());
            Assert.Same(context.Session, SAML.GetHttpSessionState());
            // A value written through the library's accessor is seen in the context's own session,
            // and Remove clears it.
            SAML.GetHttpSessionState()["key"] = "value";
            Assert.Equal("value", context.Session["key"]);
            context.Session.Remove("key");
            Assert.Null(context.Session["key"]);

            // A message handed over as a POST form, as a browser would post it.
            SAMLHttpRequest request = new SAMLHttpRequest(TestData.ToBase64(TestData.ResponseXml()), "relay", new Uri(TestData.AssertionConsumerServiceUrl), null);
            // Built from Base64 text, the request is a form POST carrying SAMLResponse and
            // RelayState.
            Assert.Equal("POST", request.HttpMethod);
            Assert.Equal("_response", SAML.FromBase64String(request.Form["SAMLResponse"]).GetAttribute("ID"));
            Assert.Equal("relay", request.Form["RelayState"]);
            string body = new System.IO.StreamReader(request.InputStream).ReadToEnd();
            // The body is the URL-encoded form, so its character count matches ContentLength and
            // ParseQueryString reads the relay state back.
            Assert.Equal(request.ContentLength, body.Length);
            Assert.Equal("relay", HttpUtility.ParseQueryString(body)["RelayState"]);

            SAMLHttpResponse response = new SAMLHttpResponse();
            // With false as the second argument, Redirect records the target in URL, and the test
            // checks it there.
            response.Redirect(TestData.SingleSignOnServiceUrl, false);
            Assert.Equal(TestData.SingleSignOnServiceUrl, response.URL);
        }

        [Fact]
        public void InAWebApplicationEachRequestSeesItsOwnContext()
        {
            // A new application domain, as a web application starts, whose first request is the first use of SAML.
            AppDomain domain = AppDomain.CreateDomain("web", null, AppDomain.CurrentDomain.SetupInformation);

            try
            {
                // DoCallBack runs the static method inside the new domain, so SAML is first used
                // there under System.Web's HttpContext.Current. The result comes back through the
                // domain's data slot, because static state isn't shared between domains.
                domain.DoCallBack(TwoWebRequests);
                Assert.Equal("/first /second", domain.GetData("paths"));
            }
            finally
            {
                // Unloading in finally frees the domain even when the assert or the callback
                // fails.
                AppDomain.Unload(domain);
            }
        }

        private static void TwoWebRequests()
        {
            List<string> paths = new List<string>();

            foreach (string url in new[] { "http://web.test/first", "http://web.test/second" })
            {
                // Each URL gets its own HttpContext as HttpContext.Current. SAML.GetHttpContext
                // must then show that request's path, not the first one it saw; the expected
                // result is "/first /second".
                HttpContext.Current = new HttpContext(new HttpRequest("", url, ""), new HttpResponse(new System.IO.StringWriter()));
                paths.Add(SAML.GetHttpContext().Request.Url.AbsolutePath);
            }

            AppDomain.CurrentDomain.SetData("paths", string.Join(" ", paths));
        }

        [Fact]
        public void AFreshContextStartsAFreshSessionWhileOneContextKeepsItsStateFromCallToCall()
        {
            TestData.NewContext();
            SAMLConfigurations configurations = new SAMLConfigurations();
            configurations.AddConfiguration(ServiceProviderConfiguration());
            configurations.AddConfiguration(IdentityProviderConfiguration());
            SAMLController.Configurations = configurations;

            SAMLController.ConfigurationName = "SP";
            // Within one context, the session ID and the chosen configuration name stay the same
            // from call to call.
            string sessionID = SAMLController.SSOSessionStore.SessionID;
            Assert.Equal("SP", SAMLController.ConfigurationName);
            Assert.Equal(sessionID, SAMLController.SSOSessionStore.SessionID);

            // A new context brings a new session ID and clears the chosen configuration name.
            TestData.NewContext();
            Assert.NotEqual(sessionID, SAMLController.SSOSessionStore.SessionID);
            Assert.Null(SAMLController.ConfigurationName);
        }

        [Fact]
        public void PartnerLookupNeedsANameOnlyWhenSeveralPartnersAreConfigured()
        {
            SAMLConfiguration configuration = ServiceProviderConfiguration();
            // With a single partner identity provider, a null name finds it.
            Assert.Equal(TestData.IdentityProvider, configuration.GetPartnerIdentityProvider(null).Name);

            configuration.AddPartnerIdentityProvider(new PartnerIdentityProviderConfiguration { Name = OtherIdentityProvider });
            // A second partner is found by its upper-cased name, since matching ignores case.
            Assert.Equal(OtherIdentityProvider, configuration.GetPartnerIdentityProvider(OtherIdentityProvider.ToUpperInvariant()).Name);
            // With two partners, a null name is ambiguous and is refused.
            Assert.Throws<SAMLConfigurationException>(() => configuration.GetPartnerIdentityProvider(null));
            Assert.Throws<SAMLConfigurationException>(() => configuration.GetPartnerIdentityProvider("https://unknown.example.com"));
            // "SP" has no partner service providers, so even a null name fails.
            Assert.Throws<SAMLConfigurationException>(() => configuration.GetPartnerServiceProvider(null));

            SAMLConfigurations configurations = new SAMLConfigurations();
            // An empty collection can't supply a configuration, not even for a null name.
            Assert.Throws<SAMLConfigurationException>(() => configurations.GetConfiguration(null));
            configurations.AddConfiguration(configuration);
            configurations.AddConfiguration(IdentityProviderConfiguration());
            // With two configurations, a null name is refused, as is a name that matches none.
            Assert.Throws<SAMLConfigurationException>(() => configurations.GetConfiguration(null));
            Assert.Throws<SAMLConfigurationException>(() => configurations.GetConfiguration("Other"));
            // The collection returns the very instance that was added to it.
            Assert.Same(configuration, configurations.GetConfiguration("SP"));
        }
    }
}
