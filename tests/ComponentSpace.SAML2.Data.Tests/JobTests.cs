/*
 * Runs one test per job: metadata, SSO session stores, ID caches, certificates, observers and
 * tracing. Session tests set a fresh context and a store on the controller, then write and read
 * the configuration name through it, since that name is kept as SSO session state. Cache tests add
 * an ID twice and wait or delete to let it lapse. The observer test wires a recording observer, a
 * tracing observer and a cyclic listener around a service-provider receive. Everything is undone
 * in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml;
using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Certificates;
using ComponentSpace.SAML2.Configuration;
using ComponentSpace.SAML2.Data;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Metadata;
using ComponentSpace.SAML2.Notifications;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Tests;
using Xunit;

namespace ComponentSpace.SAML2.Data.Tests
{
	/// <summary>
	/// One test for each job: metadata, SSO session stores and ID caches, certificates, notifications and tracing.
	/// </summary>
	public class JobTests : ProcessSettingsRestored
	{
		[Fact]
		public void MetadataIsParsedExportedAndImportedUpToTheLicenceCheck()
		{
			XmlElement metadata = TestData.ToElement(TestData.IdentityProviderMetadata());
			SAMLConfiguration samlConfiguration = new SAMLConfiguration();
			samlConfiguration.LocalServiceProviderConfiguration = new LocalServiceProviderConfiguration { Name = "https://sp.test" };
			X509Certificate2 x509Certificate = TestData.LoadCertificate("sp.cer");

			// Import and export both stop at the licence check, and the import leaves no partner
			// identity provider in the configuration it was given.
			Assert.Throws<SAMLLicenseException>(() => MetadataImporter.Import(new EntityDescriptor(metadata), samlConfiguration, null));
			Assert.Throws<SAMLLicenseException>(() => MetadataExporter.Export(samlConfiguration, x509Certificate, x509Certificate, "https://sp.test/acs", "https://sp.test/slo", null));
			Assert.Empty(samlConfiguration.PartnerIdentityProviderConfigurations);
		}

		[Fact]
		public void InMemorySSOSessionStoreSavesLoadsAndExpires()
		{
			TestData.NewContext();
			// With a one-second sliding expiration, the 2.5-second sleep below lets the saved
			// state lapse, so the later read finds nothing.
			SAMLController.SSOSessionStore = new InMemorySSOSessionStore { SlidingExpiration = TimeSpan.FromSeconds(1) };

			SAMLController.ConfigurationName = "first";
			Assert.Equal("first", SAMLController.ConfigurationName);

			Thread.Sleep(2500);
			Assert.Null(SAMLController.ConfigurationName);
		}

		[Fact]
		public void HttpSSOSessionStoreSavesLoadsAndEndsWithTheSession()
		{
			TestData.NewContext();
			SAMLController.SSOSessionStore = new HttpSSOSessionStore();

			SAMLController.ConfigurationName = "first";
			Assert.Equal("first", SAMLController.ConfigurationName);

			// A new context is a new HTTP session, and this store keeps state in the session
			// itself, so the name is gone.
			TestData.NewContext();
			Assert.Null(SAMLController.ConfigurationName);
		}

		[Fact]
		public void DatabaseSSOSessionStoreSavesLoadsAndExpires()
		{
			TestData.NewContext();
			DatabaseSSOSessionStore databaseSSOSessionStore = new DatabaseSSOSessionStore();
			SAMLController.SSOSessionStore = databaseSSOSessionStore;

			SAMLController.ConfigurationName = "first";
			// Saving twice for the same session overwrites the stored name rather than keeping the
			// first.
			SAMLController.ConfigurationName = "second";
			Assert.Equal("second", SAMLController.ConfigurationName);

			// The argument is the cut-off: the state saved a moment ago lies before now, so at
			// least one row goes and the name can no longer be loaded.
			Assert.True(databaseSSOSessionStore.DeleteExpired(DateTime.UtcNow) >= 1);
			Assert.Null(SAMLController.ConfigurationName);
		}

		[Fact]
		public void InMemoryIDCacheRefusesAReplayUntilTheIDExpires()
		{
			InMemoryIDCache idCache = new InMemoryIDCache();
			string id = SAML.CreateID();

			Assert.True(idCache.Add(id, DateTime.UtcNow.AddSeconds(1)));
			// A second add of an unexpired ID returns false, which is how a replayed message is
			// caught.
			Assert.False(idCache.Add(id, DateTime.UtcNow.AddSeconds(1)));

			Thread.Sleep(2500);
			// After 2.5 seconds the one-second entry has lapsed, so the same ID is accepted again.
			Assert.True(idCache.Add(id, DateTime.UtcNow.AddMinutes(1)));
		}

		[Fact]
		public void DatabaseIDCacheRefusesAReplayUntilTheIDExpires()
		{
			using (DatabaseIDCache idCache = new DatabaseIDCache())
			{
				string id = SAML.CreateID();

				Assert.True(idCache.Add(id, DateTime.UtcNow.AddSeconds(1)));
				Assert.False(idCache.Add(id, DateTime.UtcNow.AddMinutes(1)));

				Thread.Sleep(1500);
				// After 1.5 seconds the one-second entry qualifies, so at least one row is deleted
				// and the ID can then be added again.
				Assert.True(idCache.DeleteExpired() >= 1);
				Assert.True(idCache.Add(id, DateTime.UtcNow.AddMinutes(1)));
			}
		}

		[Fact]
		public void CertificatesLoadFromFileStringKeyAndStoreAndAreCached()
		{
			X509Certificate2 idpCertificate = TestData.LoadCertificate("idp.cer");
			X509Certificate2 spCertificate = TestData.LoadCertificate("sp.cer");

			// Only the identity provider's certificate goes into the personal store, for the
			// thumbprint entry to find.
			using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
			{
				store.Open(OpenFlags.ReadWrite);
				store.Add(idpCertificate);
			}

			try
			{
				PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration = new PartnerIdentityProviderConfiguration { Name = "https://idp.test" };
				partnerIdentityProviderConfiguration.PartnerCertificates.Add(new CertificateConfiguration { FileName = TestData.CertificatePath("idp.cer") });
				partnerIdentityProviderConfiguration.PartnerCertificates.Add(new CertificateConfiguration { String = TestData.CertificateBase64("sp.cer") });
				partnerIdentityProviderConfiguration.PartnerCertificates.Add(new CertificateConfiguration { Key = "SPCertificate" });
				// The four entries use four sources in turn: a file, a Base64 string, a
				// configuration key and a thumbprint search of the current user's store.
				partnerIdentityProviderConfiguration.PartnerCertificates.Add(new CertificateConfiguration { StoreLocation = StoreLocation.CurrentUser, Thumbprint = idpCertificate.Thumbprint });

				ICertificateManager certificateManager = new CertificateManager(new CachedCertificateLoader(new CertificateLoader()));
				IList<X509Certificate2> loaded = certificateManager.GetPartnerIdentityProviderSignatureCertificates(partnerIdentityProviderConfiguration);

				// The list keeps the configured order, so the thumbprints read identity provider,
				// service provider, service provider, identity provider; the key is expected to
				// name the service provider's certificate.
				Assert.Equal(new[] { idpCertificate.Thumbprint, spCertificate.Thumbprint, spCertificate.Thumbprint, idpCertificate.Thumbprint }, loaded.Select(c => c.Thumbprint));
				IList<X509Certificate2> cached = certificateManager.GetPartnerIdentityProviderSignatureCertificates(partnerIdentityProviderConfiguration);
				// The second call goes through the same cached loader, so each certificate is the
				// very instance returned before, pair by pair.
				Assert.All(loaded.Zip(cached, Tuple.Create), pair => Assert.Same(pair.Item1, pair.Item2));
			}
			finally
			{
				using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
				{
					store.Open(OpenFlags.ReadWrite);
					store.Remove(idpCertificate);
				}
			}
		}

		[Fact]
		public void ObserversReceiveTheEventsAndTracingWritesThroughDiagnostics()
		{
			string traceFolder = Path.Combine(Path.GetTempPath(), "saml-trace-" + Guid.NewGuid().ToString("N"));
			RecordingObserver recordingObserver = new RecordingObserver();
			TraceSAMLObserver traceSAMLObserver = new TraceSAMLObserver();
			CyclicTraceListener cyclicTraceListener = new CyclicTraceListener(traceFolder);
			SourceLevels level = Diagnostics.TraceSource.Switch.Level;

			SAMLConfiguration samlConfiguration = new SAMLConfiguration();
			samlConfiguration.LocalServiceProviderConfiguration = new LocalServiceProviderConfiguration { Name = "https://sp.test", AssertionConsumerServiceUrl = "https://sp.test/acs" };
			samlConfiguration.AddPartnerIdentityProvider(new PartnerIdentityProviderConfiguration { Name = "https://idp.test" });
			SAMLController.Configuration = samlConfiguration;
			SAMLController.SSOSessionStore = new InMemorySSOSessionStore();

			string samlResponse =
				"<samlp:Response xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_r1\" Version=\"2.0\" IssueInstant=\"2026-12-18T10:00:00Z\" Destination=\"https://sp.test/acs\">" +
				"<saml:Issuer>https://idp.test</saml:Issuer>" +
				"<samlp:Status><samlp:StatusCode Value=\"urn:oasis:names:tc:SAML:2.0:status:Success\"/></samlp:Status>" +
				"</samlp:Response>";
			SAMLHttpRequest httpRequest = new SAMLHttpRequest(TestData.ToElement(samlResponse), "relay", new Uri("https://sp.test/acs"), null);
			TestData.NewContext(httpRequest);

			SAMLObservable.Subscribe(recordingObserver);
			SAMLObservable.Subscribe(traceSAMLObserver);
			// The listener and the verbose level are added after the configuration is assigned, so
			// the configuration dump is not written to the trace folder.
			Diagnostics.TraceSource.Listeners.Add(cyclicTraceListener);
			Diagnostics.TraceSource.Switch.Level = SourceLevels.Verbose;

			try
			{
				// The response signature check is the first step behind the licence check, in the signature class's static constructor.
				TypeInitializationException exception = Assert.Throws<TypeInitializationException>(() => SAMLServiceProvider.ReceiveSSO(httpRequest, out bool isInResponseTo, out string partnerIdP, out string authnContext, out string userName, out SAMLAttribute[] attributes, out string relayState));
				Assert.IsType<SAMLLicenseException>(exception.InnerException);
			}
			finally
			{
				// Level, listener, observers and controller state are restored even when the
				// assertion fails, so other tests do not inherit them.
				Diagnostics.TraceSource.Switch.Level = level;
				Diagnostics.TraceSource.Listeners.Remove(cyclicTraceListener);
				SAMLObservable.Unsubscribe(traceSAMLObserver);
				SAMLObservable.Unsubscribe(recordingObserver);
				SAMLController.Uninitialize();
			}

			// The response was received but nothing was sent, so the observer holds a single
			// received line.
			Assert.Equal(new[] { "received https://idp.test _r1 relay" }, recordingObserver.Events);
			string trace = File.ReadAllText(Directory.GetFiles(traceFolder).Single());
			// The trace observer writes the partner and the message XML through the trace source,
			// which the cyclic listener puts into the single file of the day.
			Assert.Contains("SAML message received: partner=https://idp.test, message=<samlp:Response", trace);
			Directory.Delete(traceFolder, true);
		}

		/// <summary>
		/// Records the SAML messages it is told of.
		/// </summary>
		private class RecordingObserver : AbstractSAMLObserver
		{
			public List<string> Events { get; } = new List<string>();

			public override void OnSAMLMessageReceived(string partnerName, XmlElement samlMessage, string relayState)
			{
				Events.Add(string.Format("received {0} {1} {2}", partnerName, samlMessage.GetAttribute("ID"), relayState));
			}

			/// <summary>
			/// Sent messages are told apart from received ones by the first word and also carry the
			/// destination URL.
			/// </summary>
			public override void OnSAMLMessageSent(string partnerName, XmlElement samlMessage, string relayState, string destinationUrl)
			{
				Events.Add(string.Format("sent {0} {1} {2} {3}", partnerName, samlMessage.GetAttribute("ID"), relayState, destinationUrl));
			}
		}
	}
}
