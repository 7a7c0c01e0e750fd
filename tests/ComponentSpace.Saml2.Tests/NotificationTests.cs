/*
 * Checks two notification paths on the hosted example. An observer subscribed to SamlSubject
 * receives nothing when building the service provider fails at the licence check. The
 * authentication handler writes its authentication properties and the session cookie to the log.
 * The first test changes static subscriptions, so it unsubscribes in a finally block. The second
 * test swaps in RecordingServiceProvider and a CapturingLoggerProvider before the host starts.
 */
using System.Xml;
using ComponentSpace.Saml2.Authentication;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Notifications;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

/// <summary>
/// Notifications to the SAML observers and logging.
/// </summary>
public class NotificationTests
{
	[Fact]
	public async Task ASubscribedObserverWaitsBehindTheLicenceCheck()
	{
		var observer = new RecordingObserver();
		using var host = await TestHostFactory.StartAsync();
		using var scope = host.Services.CreateScope();

		// Outside a real request the accessor holds no context, so one backed by this scope is set
		// before the provider is resolved.
		scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
		SamlSubject.Subscribe(observer);

		try
		{
			// The providers notify the subject as they send and receive; building one passes the licence check first.
			var exception = Assert.Throws<TypeInitializationException>(() => scope.ServiceProvider.GetRequiredService<ISamlServiceProvider>());

			Assert.IsType<SamlLicenseException>(exception.InnerException);
			Assert.Empty(observer.LogoutRequestsSent);
		}
		finally
		{
			// Subscribe and Unsubscribe are static, so an observer left subscribed would keep
			// receiving notifications raised by other tests.
			SamlSubject.Unsubscribe(observer);
		}
	}

	[Fact]
	public async Task TheAuthenticationHandlerLogsTheAuthenticationPropertiesAndTheSessionCookie()
	{
		var loggerProvider = new CapturingLoggerProvider();
		using var host = await TestHostFactory.StartAsync(services =>
		{
			services.AddSingleton<ISamlServiceProvider>(new RecordingServiceProvider());
			// Debug is the lowest level this filter lets through to the capturing provider, so
			// messages below it are not captured.
			services.AddLogging(logging => logging.AddProvider(loggerProvider).AddFilter<CapturingLoggerProvider>(null, LogLevel.Debug));
		});

		await new TestBrowser(host).GetAsync("/login");

		// This must match exactly: the heading, a newline and a single redirect entry of "/". Any
		// further property line would make it fail.
		Assert.Contains(loggerProvider.Messages, m => m == "Authentication Properties:" + Environment.NewLine + $"{SamlAuthenticationHandler.AuthenticationPropertyKeys.Redirect}: /");
		Assert.Contains(loggerProvider.Messages, m => m.StartsWith("Cookie saml-session=") && m.Contains("HttpOnly=True; Secure=True"));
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
