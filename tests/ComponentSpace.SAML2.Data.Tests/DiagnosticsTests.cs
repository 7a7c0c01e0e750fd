/*
 * Checks what the library writes to its trace source and who hears about SAML messages. A helper
 * attaches a text listener at a chosen level around an action and returns the captured text. The
 * tests use it to show that tracing is silent below Verbose, keeps braces in plain messages and
 * hides passwords. The cyclic listener is shown writing one file per local day, and observers are
 * shown receiving events only while subscribed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using ComponentSpace.SAML2.Certificates;
using ComponentSpace.SAML2.Configuration;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Notifications;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Tests;
using Xunit;

namespace ComponentSpace.SAML2.Data.Tests
{
	/// <summary>
	/// The rules of tracing through Diagnostics and the cyclic trace listener, and of the observers.
	/// </summary>
	public class DiagnosticsTests : ProcessSettingsRestored
	{
		/// <summary>
		/// Runs the action with verbose tracing on the given level into a text listener, and returns what was traced.
		/// </summary>
		private static string Trace(SourceLevels level, Action action)
		{
			// The old level is saved first; the finally block restores it and removes the listener
			// even if the action throws, and the flush comes after removal, just before the text
			// is read.
			StringWriter writer = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(writer);
			SourceLevels oldLevel = Diagnostics.TraceSource.Switch.Level;

			Diagnostics.TraceSource.Listeners.Add(listener);
			Diagnostics.TraceSource.Switch.Level = level;

			try
			{
				action();
			}
			finally
			{
				Diagnostics.TraceSource.Switch.Level = oldLevel;
				Diagnostics.TraceSource.Listeners.Remove(listener);
			}

			listener.Flush();

			return writer.ToString();
		}

		[Fact]
		public void LibraryTracesOnlyWhenVerboseIsOnAndKeepsTheBracesOfAPlainMessage()
		{
			string fileName = TestData.CertificatePath("idp.cer");
			// At Warning level the verbose message of a certificate load is not written at all, so
			// nothing is captured.
			Assert.Equal("", Trace(SourceLevels.Warning, () => new CertificateLoader().LoadCertificateFromFile(fileName, null)));

			TestData.NewContext();
			// A session ID with braces in it must appear unchanged in the trace, showing messages
			// built around it are not formatted a second time.
			SessionIDDelegates.SessionIDDelegate = () => "{session}";
			string trace = Trace(SourceLevels.Verbose, () =>
			{
				new CertificateLoader().LoadCertificateFromFile(fileName, null);
				new InMemorySSOSessionStore().Save("state");
				// Inserting into a table that does not exist fails, and the trace is expected to
				// name the database driver's exception type.
				Assert.Throws<SAMLDatabaseException>(() => new DatabaseIDCache("SAML", "MissingTable").Add("_id", DateTime.UtcNow));
			});

			Assert.Contains("Loading the X.509 certificate from the file " + fileName + ".", trace);
			Assert.Contains("Saving session state for {session}:String to the SSO session store.", trace);
			Assert.Contains("PostgresException", trace);
		}

		[Fact]
		public void ConfigurationIsTracedWithItsPasswordsHidden()
		{
			SAMLConfiguration samlConfiguration = new SAMLConfiguration();
			samlConfiguration.LocalIdentityProviderConfiguration = new LocalIdentityProviderConfiguration { Name = "https://idp.test" };
			samlConfiguration.LocalIdentityProviderConfiguration.LocalCertificates.Add(new CertificateConfiguration { FileName = "idp.pfx", Password = "secret" });

			string trace = Trace(SourceLevels.Verbose, () => SAMLController.Configuration = samlConfiguration);
			SAMLController.Uninitialize();

			// Assigning the configuration traces it, with each certificate password shown as eight
			// asterisks and the real value nowhere.
			Assert.Contains("FileName=\"idp.pfx\" Password=\"********\"", trace);
			Assert.DoesNotContain("secret", trace);
		}

		[Fact]
		public void CyclicTraceListenerAppendsToTheDaysFileInAFolderOfTheApplication()
		{
			string folder = "trace-" + Guid.NewGuid().ToString("N");
			CyclicTraceListener cyclicTraceListener = new CyclicTraceListener(folder);
			// The listener was given a relative folder and places it under the application's base
			// directory, where the test reads and deletes it.
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);

			try
			{
				cyclicTraceListener.TraceEvent(null, "ComponentSpace.SAML2", TraceEventType.Verbose, 0, "first {0}", 1);
				// A message with no arguments is written as it stands, braces included, while the
				// first one is formatted with its argument; each takes a line of a file named
				// after the local date.
				cyclicTraceListener.TraceEvent(null, "ComponentSpace.SAML2", TraceEventType.Verbose, 0, "second {x}");

				Assert.Equal(new[] { "first 1", "second {x}" }, File.ReadAllLines(Path.Combine(path, DateTime.Now.ToString("yyyy-MM-dd") + ".log")));
			}
			finally
			{
				Directory.Delete(path, true);
			}
		}

		[Fact]
		public void OnlySubscribedObserversReceiveTheEvents()
		{
			RecordingObserver subscribed = new RecordingObserver();
			RecordingObserver unsubscribed = new RecordingObserver();

			SAMLConfiguration samlConfiguration = new SAMLConfiguration();
			samlConfiguration.LocalIdentityProviderConfiguration = new LocalIdentityProviderConfiguration { Name = "https://idp.test" };
			samlConfiguration.AddPartnerServiceProvider(new PartnerServiceProviderConfiguration { Name = "https://sp.test" });
			SAMLController.Configuration = samlConfiguration;
			SAMLController.SSOSessionStore = new InMemorySSOSessionStore();

			string authnRequest =
				"<samlp:AuthnRequest xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_a1\" Version=\"2.0\" IssueInstant=\"2026-12-18T10:00:00Z\" Destination=\"https://idp.test/sso\">" +
				"<saml:Issuer>https://sp.test</saml:Issuer>" +
				"</samlp:AuthnRequest>";
			SAMLHttpRequest httpRequest = new SAMLHttpRequest(TestData.ToElement(authnRequest), "relay", new Uri("https://idp.test/sso"), null);
			TestData.NewContext(httpRequest);

			SAMLObservable.Subscribe(subscribed);
			SAMLObservable.Subscribe(unsubscribed);
			SAMLObservable.Unsubscribe(unsubscribed);

			try
			{
				// The call stops at the licence check, yet the subscribed observer has already
				// been told of the received request.
				Assert.Throws<SAMLLicenseException>(() => SAMLIdentityProvider.ReceiveSSO(httpRequest, out string partnerSP));
			}
			finally
			{
				SAMLObservable.Unsubscribe(subscribed);
				SAMLController.Uninitialize();
			}

			// Only the subscribed observer holds the event; unsubscribing right after subscribing
			// leaves the other one out.
			Assert.Equal("https://sp.test _a1 relay", Assert.Single(subscribed.Events));
			Assert.Empty(unsubscribed.Events);
		}

		/// <summary>
		/// Records the SAML messages it receives.
		/// </summary>
		private class RecordingObserver : AbstractSAMLObserver
		{
			public System.Collections.Generic.List<string> Events { get; } = new System.Collections.Generic.List<string>();

			public override void OnSAMLMessageReceived(string partnerName, XmlElement samlMessage, string relayState)
			{
				// Each received message becomes one line of partner name, the message's ID
				// attribute and the relay state.
				Events.Add(string.Format("{0} {1} {2}", partnerName, samlMessage.GetAttribute("ID"), relayState));
			}
		}
	}
}
