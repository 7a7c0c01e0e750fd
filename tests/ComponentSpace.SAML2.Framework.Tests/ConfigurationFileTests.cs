/*
 * Writes saml.config text into a temporary folder and drives SAMLConfigurationFile through it.
 * Validate checks a file against the configuration schema, Load turns it into SAMLConfigurations,
 * and Save writes configurations back out so they can be validated and loaded again. xUnit builds
 * a new instance for each test, so each test gets its own folder from the constructor, and Dispose
 * deletes that folder with everything in it. Failures fall into two kinds: schema errors, which
 * raise SAMLSchemaValidationException, and errors raised by the configuration classes after a file
 * has passed the schema, which raise SAMLConfigurationException.
 */
using System;
using System.IO;
using ComponentSpace.SAML2.Configuration;
using ComponentSpace.SAML2.Exceptions;
using Xunit;

namespace ComponentSpace.SAML2.Tests
{
    /// <summary>
    /// The saml.config file, validated against the embedded configuration schema.
    /// </summary>
    public class ConfigurationFileTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format (32 hex digits, no hyphens) gives each test instance its own
        /// folder, so tests don't read one another's files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "saml2-config-" + Guid.NewGuid().ToString("N"));

        public ConfigurationFileTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The flag is static, so it is reset here to keep a value set by one test from
            // reaching the next.
            SAMLConfigurationFile.ReloadOnConfigurationChange = false;
            // The recursive flag is needed because the folder still holds the written and saved
            // files; without it Delete throws on a non-empty folder.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Every call writes to the same saml.config and overwrites it. A test that writes twice
        /// must therefore load or validate the first file before it writes the second.
        /// </summary>
        private string Write(string text)
        {
            string fileName = Path.Combine(folder, "saml.config");
            File.WriteAllText(fileName, text);
            return fileName;
        }

        /// <summary>
        /// Two configurations: "SP" has a local service provider and one partner identity provider
        /// that signs AuthnRequests with ECDSA SHA-256 and allows a 00:05:00 clock skew; "IdP" has
        /// a local identity provider and one partner service provider. Tests derive broken files
        /// from this text with Replace, so each fragment they look for must stay exactly as written
        /// here.
        /// </summary>
        private const string Config =
            "<SAMLConfigurations xmlns=\"urn:componentspace:SAML:2.0:configuration\" ReloadOnConfigurationChange=\"false\" ValidateMessagesAgainstSchema=\"true\">" +
            "<SAMLConfiguration Name=\"SP\">" +
            "<ServiceProvider Name=\"https://sp.example.com\" AssertionConsumerServiceUrl=\"~/SAML/AssertionConsumerService\">" +
            "<LocalCertificates><Certificate FileName=\"sp.pfx\" Password=\"password\"/></LocalCertificates>" +
            "</ServiceProvider>" +
            "<PartnerIdentityProviders>" +
            "<PartnerIdentityProvider Name=\"https://idp.example.com\" SingleSignOnServiceUrl=\"https://idp.example.com/SSO\" SignAuthnRequest=\"true\" ClockSkew=\"00:05:00\"" +
            " SignatureMethod=\"http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256\" DigestMethod=\"http://www.w3.org/2001/04/xmlenc#sha256\">" +
            "<PartnerCertificates><Certificate FileName=\"idp.cer\" Use=\"Signature\"/></PartnerCertificates>" +
            "</PartnerIdentityProvider>" +
            "</PartnerIdentityProviders>" +
            "</SAMLConfiguration>" +
            "<SAMLConfiguration Name=\"IdP\">" +
            "<IdentityProvider Name=\"https://idp.example.com\" SingleSignOnServiceUrl=\"~/SAML/SSOService\" ResolveToHttps=\"false\"/>" +
            "<PartnerServiceProviders><PartnerServiceProvider Name=\"https://sp.example.com\" AssertionConsumerServiceUrl=\"https://sp.example.com/ACS\" SignSAMLResponse=\"true\"/></PartnerServiceProviders>" +
            "</SAMLConfiguration>" +
            "</SAMLConfigurations>";

        [Fact]
        public void LoadValidateAndSaveASAMLConfigFile()
        {
            string fileName = Write(Config);

            SAMLConfigurationFile.Validate(fileName);
            SAMLConfigurations configurations = SAMLConfigurationFile.Load(fileName);

            Assert.False(configurations.ReloadOnConfigurationChange);
            SAMLConfiguration sp = configurations.GetConfiguration("SP");
            PartnerIdentityProviderConfiguration partner = sp.GetPartnerIdentityProvider("https://idp.example.com");
            Assert.Equal("~/SAML/AssertionConsumerService", sp.LocalServiceProviderConfiguration.AssertionConsumerServiceUrl);
            Assert.Equal("sp.pfx", sp.LocalServiceProviderConfiguration.LocalCertificates[0].FileName);
            Assert.True(partner.SignAuthnRequest);
            // The ClockSkew text "00:05:00" is parsed as a TimeSpan of five minutes.
            Assert.Equal(TimeSpan.FromMinutes(5), partner.ClockSkew);
            Assert.Equal(CertificateConfiguration.CertificateUse.Signature, partner.PartnerCertificates[0].Use);
            Assert.False(configurations.GetConfiguration("IdP").LocalIdentityProviderConfiguration.ResolveToHttps);

            // What Save writes is valid again and loads to the same configuration.
            string savedFileName = Path.Combine(folder, "saved.config");
            // Round trip: the saved file must pass the schema again and load to equal values.
            SAMLConfigurationFile.Save(configurations, savedFileName);
            SAMLConfigurationFile.Validate(savedFileName);
            SAMLConfigurations saved = SAMLConfigurationFile.Load(savedFileName);
            Assert.Equal(2, saved.Configurations.Count);
            // A null partner name works here only because "SP" has a single partner identity
            // provider.
            Assert.True(saved.GetConfiguration("SP").GetPartnerIdentityProvider(null).SignAuthnRequest);
            Assert.Equal("http://www.w3.org/2001/04/xmlenc#sha256", saved.GetConfiguration("SP").GetPartnerIdentityProvider(null).DigestMethod);
            Assert.Equal("https://sp.example.com/ACS", saved.GetConfiguration("IdP").GetPartnerServiceProvider("https://sp.example.com").AssertionConsumerServiceUrl);
        }

        [Fact]
        public void ASingleSavedConfigurationIsWrittenAsItsOwnDocumentElementAndLoadsBack()
        {
            SAMLConfiguration configuration = new SAMLConfiguration();
            configuration.LocalServiceProviderConfiguration = new LocalServiceProviderConfiguration { Name = "https://sp.example.com" };
            string fileName = Path.Combine(folder, "single.config");

            // A lone SAMLConfiguration is saved with itself as the namespaced document element.
            // Load still returns a SAMLConfigurations, with that configuration at index 0.
            SAMLConfigurationFile.Save(configuration, fileName);

            Assert.Contains("<SAMLConfiguration xmlns=\"urn:componentspace:SAML:2.0:configuration\"", File.ReadAllText(fileName));
            Assert.Equal("https://sp.example.com", SAMLConfigurationFile.Load(fileName).Configurations[0].LocalServiceProviderConfiguration.Name);
        }

        [Fact]
        public void OneConfigurationIsSavedWithoutItsWrapperOnlyWhileTheWrappersSettingsAreAtTheirDefaults()
        {
            SAMLConfigurations configurations = new SAMLConfigurations();
            configurations.AddConfiguration(new SAMLConfiguration { LocalServiceProviderConfiguration = new LocalServiceProviderConfiguration { Name = "https://sp.example.com" } });
            string defaultsFileName = Path.Combine(folder, "defaults.config");
            string fileName = Path.Combine(folder, "unvalidated.config");

            // While the collection's settings are still at their defaults, a one-item collection
            // is written in the same form as a lone configuration.
            SAMLConfigurationFile.Save(configurations, defaultsFileName);
            Assert.Contains("<SAMLConfiguration xmlns=\"urn:componentspace:SAML:2.0:configuration\"", File.ReadAllText(defaultsFileName));

            // With a non-default setting on the collection, the saved file must still carry it:
            // loading it back yields false, not the default.
            configurations.ValidateMessagesAgainstSchema = false;
            SAMLConfigurationFile.Save(configurations, fileName);
            Assert.False(SAMLConfigurationFile.Load(fileName).ValidateMessagesAgainstSchema);
        }

        [Fact]
        public void ASchemaInvalidFileIsRefused()
        {
            // An attribute the configuration doesn't know, and a provider without its Name.
            string unknownAttribute = Write(Config.Replace("SignAuthnRequest=\"true\"", "SignAuthnRequests=\"true\""));
            // Load also enforces the schema: the misspelled attribute SignAuthnRequests is refused
            // before any configuration object is built.
            Assert.Throws<SAMLSchemaValidationException>(() => SAMLConfigurationFile.Load(unknownAttribute));

            string missingName = Write(Config.Replace("<ServiceProvider Name=\"https://sp.example.com\"", "<ServiceProvider"));
            // Validate reports the problems found through the exception's Errors, and here that
            // list is not empty.
            SAMLSchemaValidationException exception = Assert.Throws<SAMLSchemaValidationException>(() => SAMLConfigurationFile.Validate(missingName));
            Assert.NotEmpty(exception.Errors);
        }

        [Fact]
        public void AFileValidButWrongForTheConfigurationClassesIsAConfigurationError()
        {
            // Valid against the schema, but two configurations need their names, and a missing file is reported as such.
            string unnamed = Write(Config.Replace("<SAMLConfiguration Name=\"SP\">", "<SAMLConfiguration>"));
            // The Name attribute may be left out under the schema, but with two configurations an
            // unnamed one is refused by the configuration classes.
            Assert.Throws<SAMLConfigurationException>(() => SAMLConfigurationFile.Load(unnamed));
            // A path that doesn't exist is reported as a configuration error, not as a file-system
            // exception.
            Assert.Throws<SAMLConfigurationException>(() => SAMLConfigurationFile.Load(Path.Combine(folder, "missing.config")));
        }
    }
}
