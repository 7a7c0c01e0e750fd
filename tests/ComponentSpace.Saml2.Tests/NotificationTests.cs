using System.Reflection;
using System.Xml;
using ComponentSpace.Saml2.Authentication;
using ComponentSpace.Saml2.Notifications;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

/// <summary>
/// Job C12: notifications to the SAML observers and logging.
/// </summary>
public class NotificationTests
{
	[Fact]
	public void SubscribedObserversAreNotifiedUntilTheyUnsubscribe()
	{
		var observer = new RecordingObserver();
		var logoutRequest = new XmlDocument { InnerXml = "<samlp:LogoutRequest xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" ID=\"_1\"/>" }.DocumentElement!;

		SamlSubject.Subscribe(observer);

		try
		{
			// The providers notify the subject as they send and receive; those paths pass the licence check first.
			Notify("OnLogoutRequestSent", "http://127.0.0.1:5080/sp", logoutRequest, "relay-1");
			Notify("OnSamlAssertionDecrypted", "http://127.0.0.1:5080/idp", logoutRequest);
		}
		finally
		{
			SamlSubject.Unsubscribe(observer);
		}

		Notify("OnLogoutRequestSent", "http://127.0.0.1:5080/sp", logoutRequest, "relay-2");

		Assert.Equal([("http://127.0.0.1:5080/sp", logoutRequest, "relay-1")], observer.LogoutRequestsSent);
	}

	[Fact]
	public async Task TheAuthenticationHandlerLogsTheAuthenticationPropertiesAndTheSessionCookie()
	{
		var loggerProvider = new CapturingLoggerProvider();
		using var host = await TestHostFactory.StartAsync(services =>
		{
			services.AddSingleton<ISamlServiceProvider>(new RecordingServiceProvider());
			services.AddLogging(logging => logging.AddProvider(loggerProvider).AddFilter<CapturingLoggerProvider>(null, LogLevel.Debug));
		});

		await new TestBrowser(host).GetAsync("/login");

		Assert.Contains(loggerProvider.Messages, m => m == "Authentication Properties:" + Environment.NewLine + $"{SamlAuthenticationHandler.AuthenticationPropertyKeys.Redirect}: /");
		Assert.Contains(loggerProvider.Messages, m => m.StartsWith("Cookie saml-session=") && m.Contains("HttpOnly=True; Secure=True"));
	}

	private static void Notify(string notification, params object[] arguments)
	{
		typeof(SamlSubject).GetMethod(notification, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, arguments);
	}

	private sealed class RecordingObserver : SamlObserver
	{
		public List<(string PartnerName, XmlElement LogoutRequest, string RelayState)> LogoutRequestsSent { get; } = new();

		public override void OnLogoutRequestSent(string partnerName, XmlElement logoutRequest, string relayState)
		{
			LogoutRequestsSent.Add((partnerName, logoutRequest, relayState));
		}
	}
}
