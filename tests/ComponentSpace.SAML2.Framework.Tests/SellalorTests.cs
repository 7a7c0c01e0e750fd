/*
 * Drives SAMLLogin as a non-web host would. ConfiguredLogin sets the local service provider, then
 * the partner identity provider, then finalizes. The tests then read the static state that the
 * login left behind: SAMLController.Configuration, its CertificateManager and SSOSessionStore, and
 * the session state from SAML.GetHttpSessionState. Calls that get as far as the protocol end at
 * the licence check. Those tests assert that exception and check the state that was set up before
 * it was thrown.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Configuration;
using ComponentSpace.SAML2.Exceptions;
using Sellalor;
using Xunit;

namespace ComponentSpace.SAML2.Tests
{
    /// <summary>
    /// Sellalor's SAMLLogin as its COM host calls it, outside a web request.
    /// </summary>
    public class SellalorTests : ProcessSettingsRestored
    {
        /// <summary>
        /// Every test starts from this setup, and the steps run in a fixed order: service provider,
        /// then partner, then FinalizeConfiguration. The first test reads the configuration only
        /// after all three have run.
        /// </summary>
        private static SAMLLogin ConfiguredLogin()
        {
            SAMLLogin login = new SAMLLogin();
            // The service provider gets the password-protected pfx, so its signing certificate
            // carries a private key. The partner gets only a .cer file.
            login.SetServiceConfiguration(TestData.ServiceProvider, TestData.AssertionConsumerServiceUrl,
                TestData.CertificateFile("sp.pfx"), TestData.Password);
            // The false passed here is read back in the next test as SignAuthnRequest being off.
            login.SetPartnerConfiguration(TestData.IdentityProvider, false, TestData.SingleSignOnServiceUrl,
                TestData.SingleLogoutServiceUrl, TestData.CertificateFile("idp.cer"));
            login.FinalizeConfiguration();
            return login;
        }

        [Fact]
        public void ConfigurationReachesTheControllerAndItsCertificateFilesLoadThroughTheCertificateManager()
        {
            // The returned login is dropped: this test depends only on the configuration that
            // SAMLController now holds statically.
            ConfiguredLogin();

            SAMLConfiguration configuration = SAMLController.Configuration;
            LocalServiceProviderConfiguration serviceProvider = configuration.LocalServiceProviderConfiguration;
            PartnerIdentityProviderConfiguration partner = configuration.GetPartnerIdentityProvider(TestData.IdentityProvider);
            Assert.Equal(TestData.ServiceProvider, serviceProvider.Name);
            Assert.Equal(TestData.AssertionConsumerServiceUrl, serviceProvider.AssertionConsumerServiceUrl);
            Assert.Equal(TestData.SingleSignOnServiceUrl, partner.SingleSignOnServiceUrl);
            Assert.Equal(TestData.SingleLogoutServiceUrl, partner.SingleLogoutServiceUrl);
            Assert.False(partner.SignAuthnRequest);

            // The local certificates are resolved for this service-provider and partner pair.
            // Exactly one must come back, and HasPrivateKey proves it was loaded from the pfx with
            // its password.
            IList<X509Certificate2> local = SAMLController.CertificateManager.GetLocalServiceProviderSignatureCertificates(serviceProvider, partner);
            IList<X509Certificate2> partnerCertificates = SAMLController.CertificateManager.GetPartnerIdentityProviderSignatureCertificates(partner);
            Assert.True(Assert.Single(local).HasPrivateKey);
            // Loading idp.cer again and comparing thumbprints shows that the partner certificate
            // came from that same file.
            Assert.Equal(new X509Certificate2(TestData.CertificateFile("idp.cer")).Thumbprint, Assert.Single(partnerCertificates).Thumbprint);
        }

        [Fact]
        public void InitSSOTakesItsSessionFromTheContextThenStopsAtTheLicenceCheck()
        {
            SAMLLogin login = ConfiguredLogin();

            // Record.Exception catches the failure so the test can go on to inspect the session
            // state that InitSSO set before it stopped.
            Exception exception = Record.Exception(() => login.InitSSO(TestData.IdentityProvider));

            TestData.AssertLicenceRefused(exception);
            // The session ID was taken from the context's session state before the authn request was built.
            string sessionID = SAML.GetHttpSessionState().SessionID;
            // The session state holds an entry keyed by the session ID, and its value is that same
            // ID.
            Assert.Equal(sessionID, SAML.GetHttpSessionState()[sessionID]);
        }

        [Fact]
        public void ReceiveSSOValidatesTheResponseAndFindsItsIssuerThenStopsAtTheLicenceCheck()
        {
            SAMLLogin login = ConfiguredLogin();

            // The response is base64-encoded as a posted SAMLResponse would be. Because its issuer
            // is the configured partner, it gets past parsing, schema checks and partner lookup,
            // which leaves only the licence check to refuse it.
            Exception exception = Record.Exception(() => login.ReceiveSSO(TestData.ToBase64(TestData.ResponseXml())));

            TestData.AssertLicenceRefused(exception);
        }

        [Fact]
        public void InitSLOReturnsEmptyWithoutAnSSOSessionInTheSessionKeptSinceInitSSO()
        {
            SAMLLogin login = ConfiguredLogin();
            // The exception is ignored on purpose: the call only needs to have fixed the session
            // before it failed.
            Record.Exception(() => login.InitSSO(TestData.IdentityProvider));
            string sessionID = SAML.GetHttpSessionState().SessionID;

            // InitSSO stopped before any SSO session was recorded, so InitSLO returns an empty
            // string instead of throwing.
            Assert.Equal("", login.InitSLO(TestData.IdentityProvider));
            // One SAMLLogin keeps its session from call to call; the next one starts its own.
            Assert.Equal(sessionID, SAMLController.SSOSessionStore.SessionID);
            // The constructor alone, with no configuration, is enough to replace the store's
            // session ID.
            new SAMLLogin();
            Assert.NotEqual(sessionID, SAMLController.SSOSessionStore.SessionID);
        }

        [Fact]
        public void InitSSOToAnUnknownPartnerIsAConfigurationError()
        {
            SAMLLogin login = ConfiguredLogin();

            // The partner lookup fails with a configuration error, and the message names the
            // entity ID that was asked for.
            SAMLConfigurationException exception = Assert.Throws<SAMLConfigurationException>(() => login.InitSSO("https://unknown.example.com"));
            Assert.Contains("https://unknown.example.com", exception.Message);
        }

        [Fact]
        public void ReceiveSSORefusesAnEmptyABrokenAndAnUnknownPartnersResponse()
        {
            SAMLLogin login = ConfiguredLogin();

            // The four inputs fail at successive stages: empty and non-base64 input fail when
            // decoding, the response missing Status fails schema validation, and a valid response
            // from an unknown issuer fails at the partner lookup.
            Assert.Throws<SAMLSerializationException>(() => login.ReceiveSSO(""));
            Assert.Throws<SAMLSerializationException>(() => login.ReceiveSSO("not base64!"));
            // Schema-invalid: the Response lacks its Status.
            string broken = TestData.ResponseXml().Replace("<samlp:Status><samlp:StatusCode Value=\"urn:oasis:names:tc:SAML:2.0:status:Success\"/></samlp:Status>", "");
            Assert.Throws<SAMLSchemaValidationException>(() => login.ReceiveSSO(TestData.ToBase64(broken)));
            SAMLConfigurationException unknown = Assert.Throws<SAMLConfigurationException>(() => login.ReceiveSSO(TestData.ToBase64(TestData.ResponseXml("https://unknown.example.com"))));
            Assert.Contains("https://unknown.example.com", unknown.Message);
        }
    }
}
