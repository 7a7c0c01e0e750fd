/*
 * Checks how certificates are loaded and chosen. The plain loader reads PKCS#12 files, Base64 and
 * PEM strings, configuration keys and the current user's X.509 stores. The caching wrapper hands
 * back the same instance until it is cleared. The manager merges partner-level and provider-level
 * certificate lists by use. Tests that touch the user's store or the temp folder undo their
 * changes in finally blocks, and every load failure is expected as the library's certificate
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using ComponentSpace.SAML2.Certificates;
using ComponentSpace.SAML2.Configuration;
using ComponentSpace.SAML2.Exceptions;
using Xunit;

namespace ComponentSpace.SAML2.Data.Tests
{
	/// <summary>
	/// The rules of the certificate loader, the cached loader and the certificate manager.
	/// </summary>
	public class CertificateTests
	{
		/// <summary>
		/// xUnit builds a new instance of the class for each test, so every test gets its own
		/// loader, which the cache and manager tests wrap.
		/// </summary>
		private readonly CertificateLoader certificateLoader = new CertificateLoader();

		[Fact]
		public void PKCS12FileAndStringLoadWithTheirPrivateKeyAndPEMTextLoadsUnwrapped()
		{
			Assert.True(certificateLoader.LoadCertificateFromFile(TestData.CertificatePath("sp.pfx"), TestData.CertificatePassword).HasPrivateKey);
			// The string overload takes PKCS#12 too: the file's raw bytes are Base64-encoded, the
			// same password unlocks them, and the private key comes back as it does from the file.
			Assert.True(certificateLoader.LoadCertificateFromString(Convert.ToBase64String(File.ReadAllBytes(TestData.CertificatePath("sp.pfx"))), TestData.CertificatePassword).HasPrivateKey);

			// The whole text of the .cer file is passed with no password; matching the thumbprint
			// of the file-loaded copy shows it was read as the same certificate.
			X509Certificate2 x509Certificate = certificateLoader.LoadCertificateFromString(File.ReadAllText(TestData.CertificatePath("idp.cer")), null);
			Assert.Equal(TestData.LoadCertificate("idp.cer").Thumbprint, x509Certificate.Thumbprint);
			Assert.False(x509Certificate.HasPrivateKey);
		}

		[Fact]
		public void RelativeFileNameIsTakenFromTheApplicationFolder()
		{
			// Only a relative path is given, so this passes only if the loader resolves it against
			// the application's folder.
			Assert.Equal(TestData.LoadCertificate("idp.cer").Thumbprint, certificateLoader.LoadCertificateFromFile(Path.Combine("Certificates", "idp.cer"), null).Thumbprint);
		}

		[Fact]
		public void LoadFailuresAreCertificateErrors()
		{
			// A wrong password, a file that does not exist, text that is no certificate and a
			// configuration key with nothing behind it must all surface as the certificate
			// exception rather than the underlying error.
			Assert.Throws<SAMLCertificateException>(() => certificateLoader.LoadCertificateFromFile(TestData.CertificatePath("sp.pfx"), "wrong"));
			Assert.Throws<SAMLCertificateException>(() => certificateLoader.LoadCertificateFromFile(TestData.CertificatePath("missing.cer"), null));
			Assert.Throws<SAMLCertificateException>(() => certificateLoader.LoadCertificateFromString("not a certificate", null));
			Assert.Throws<SAMLCertificateException>(() => certificateLoader.LoadCertificateFromKey("MissingCertificate"));
		}

		[Fact]
		public void StoreFindsBySubjectNameWhenTheDistinguishedNameFindsNothingAndRefusesTwoMatchesOrNone()
		{
			X509Certificate2 idpCertificate = TestData.LoadCertificate("idp.cer");
			X509Certificate2 spCertificate = TestData.LoadCertificate("sp.cer");

			// Both certificates go into a store of the test's own name, so the lookups below see
			// exactly these two.
			using (X509Store store = new X509Store("SAMLTests", StoreLocation.CurrentUser))
			{
				store.Open(OpenFlags.ReadWrite);
				store.Add(idpCertificate);
				store.Add(spCertificate);
			}

			try
			{
				Assert.Equal(idpCertificate.Thumbprint, certificateLoader.LoadCertificateFromStore(StoreLocation.CurrentUser, "SAMLTests", X509FindType.FindBySubjectDistinguishedName, "CN=idp.test").Thumbprint);
				// Without the CN= prefix the distinguished-name search finds nothing, so the
				// loader falls back to a subject-name search and returns the same certificate.
				Assert.Equal(idpCertificate.Thumbprint, certificateLoader.LoadCertificateFromStore(StoreLocation.CurrentUser, "SAMLTests", X509FindType.FindBySubjectDistinguishedName, "idp.test").Thumbprint);
				// A subject-name search on the shared suffix matches both certificates; the loader
				// refuses to choose and says so in a message starting with Multiple.
				SAMLCertificateException exception = Assert.Throws<SAMLCertificateException>(() => certificateLoader.LoadCertificateFromStore(StoreLocation.CurrentUser, "SAMLTests", X509FindType.FindBySubjectName, ".test"));
				Assert.StartsWith("Multiple", exception.Message);
				Assert.Throws<SAMLCertificateException>(() => certificateLoader.LoadCertificateFromStore(StoreLocation.CurrentUser, "SAMLTests", X509FindType.FindByThumbprint, new string('0', 40)));
			}
			finally
			{
				// Removal runs even when an assertion fails, so a later run starts from an empty
				// store.
				using (X509Store store = new X509Store("SAMLTests", StoreLocation.CurrentUser))
				{
					store.Open(OpenFlags.ReadWrite);
					store.Remove(idpCertificate);
					store.Remove(spCertificate);
				}
			}
		}

		[Fact]
		public void CacheKeepsOnlyLoadedCertificatesUntilCleared()
		{
			string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cer");
			CachedCertificateLoader cachedCertificateLoader = new CachedCertificateLoader(certificateLoader);

			try
			{
				// The failed load must not be cached: once the file exists, the next call for the
				// same name succeeds instead of repeating the error.
				Assert.Throws<SAMLCertificateException>(() => cachedCertificateLoader.LoadCertificateFromFile(fileName, null));

				File.Copy(TestData.CertificatePath("idp.cer"), fileName);
				X509Certificate2 loaded = cachedCertificateLoader.LoadCertificateFromFile(fileName, null);
				Assert.Same(loaded, cachedCertificateLoader.LoadCertificateFromFile(fileName, null));

				cachedCertificateLoader.Clear();
				// Clear drops the cached entry, so the file is read again and a new instance comes
				// back.
				Assert.NotSame(loaded, cachedCertificateLoader.LoadCertificateFromFile(fileName, null));
			}
			finally
			{
				File.Delete(fileName);
			}
		}

		[Fact]
		public void ManagerPicksCertificatesByUsePartnerLevelFirst()
		{
			LocalServiceProviderConfiguration localServiceProviderConfiguration = new LocalServiceProviderConfiguration { Name = "https://sp.test" };
			localServiceProviderConfiguration.LocalCertificates.Add(new CertificateConfiguration { FileName = TestData.CertificatePath("sp.pfx"), Password = TestData.CertificatePassword });
			PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration = new PartnerIdentityProviderConfiguration { Name = "https://idp.test" };
			partnerIdentityProviderConfiguration.LocalCertificates.Add(new CertificateConfiguration { FileName = TestData.CertificatePath("idp.pfx"), Password = TestData.CertificatePassword, Use = CertificateConfiguration.CertificateUse.Signature });
			partnerIdentityProviderConfiguration.PartnerCertificates.Add(new CertificateConfiguration { FileName = TestData.CertificatePath("idp.cer"), Use = CertificateConfiguration.CertificateUse.Encryption });
			CertificateManager certificateManager = new CertificateManager(certificateLoader);

			// For signing, the partner-level local certificate comes first and the provider's own
			// second; the provider's has no use set, so it counts for signing and encryption
			// alike.
			IList<X509Certificate2> signatureCertificates = certificateManager.GetLocalServiceProviderSignatureCertificates(localServiceProviderConfiguration, partnerIdentityProviderConfiguration);
			Assert.Equal(new[] { "CN=idp.test", "CN=sp.test" }, new[] { signatureCertificates[0].Subject, signatureCertificates[1].Subject });
			Assert.Equal("CN=sp.test", Assert.Single(certificateManager.GetLocalServiceProviderEncryptionCertificates(localServiceProviderConfiguration, partnerIdentityProviderConfiguration)).Subject);
			Assert.Single(certificateManager.GetPartnerIdentityProviderEncryptionCertificates(partnerIdentityProviderConfiguration));
			// The partner's only certificate is marked for encryption, so its signature list comes
			// back as null, not empty.
			Assert.Null(certificateManager.GetPartnerIdentityProviderSignatureCertificates(partnerIdentityProviderConfiguration));
		}

		[Fact]
		public void LocalCertificateWithoutPrivateKeyIsAConfigurationError()
		{
			LocalServiceProviderConfiguration localServiceProviderConfiguration = new LocalServiceProviderConfiguration { Name = "https://sp.test" };
			localServiceProviderConfiguration.LocalCertificates.Add(new CertificateConfiguration { FileName = TestData.CertificatePath("sp.cer") });

			// The .cer file has no private key, which a local certificate needs, so the manager
			// reports a configuration error.
			Assert.Throws<SAMLConfigurationException>(() => new CertificateManager(certificateLoader).GetLocalServiceProviderSignatureCertificates(localServiceProviderConfiguration, null));
		}
	}
}
