/*
 * Runs the service provider's SAML authentication handler inside a test host and drives it with
 * TestBrowser requests. The first test uses the library's own providers and expects the licence
 * exception. The others go through StartAsync, which puts recording fakes in place of
 * ISamlServiceProvider and ISamlIdentityProvider. Each handler call is then recorded with its
 * arguments, and the test sets SsoResult, SloResult, Status or ReceiveFailure before the request
 * that reads it. Sign-in state carries from one TestBrowser request to the next, which is how a
 * later GET of "/" shows who is logged in.
 */
using System.Net;
using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Authentication;
using ComponentSpace.Saml2.Exceptions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

/// <summary>
/// The service provider's SAML authentication handler (AddAuthentication().AddSaml(...) in the host).
/// </summary>
public class AuthenticationHandlerTests
{
	/// <summary>
	/// The partner that the fake SSO results report, and the value that the options and event
	/// delegates return.
	/// </summary>
	private const string PartnerName = "http://127.0.0.1:5080/idp";

	[Fact]
	public async Task LoginAndTheAssertionConsumerServiceAnswerWithTheLicenceException()
	{
		// With no recording providers, both the login challenge and the assertion consumer service
		// reach the library. The 500 body starts with the exception's full type name and a colon,
		// as Exception.ToString writes it.
		using var host = await TestHostFactory.StartAsync();
		var browser = new TestBrowser(host);

		foreach (var url in new[] { "/login", "/SAML/SP/AssertionConsumerService" })
		{
			var response = await browser.GetAsync(url);

			Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
			Assert.StartsWith(typeof(SamlLicenseException).FullName + ":", await response.Content.ReadAsStringAsync());
		}
	}

	[Fact]
	public async Task AChallengeInitiatesSsoAndTheAssertionConsumerServiceSignsTheUserIn()
	{
		var (host, serviceProvider) = await StartAsync();
		using var _ = host;
		var browser = new TestBrowser(host);

		await browser.GetAsync("/login");

		var initiateSso = serviceProvider.Single("InitiateSso");

		// When neither an options delegate nor an event supplies them, the handler passes a null
		// partner and a null relay state to InitiateSso.
		Assert.Null(initiateSso["partnerName"]);
		Assert.Null(initiateSso["relayState"]);

		// The result is set only after the challenge, because the fake hands it over when the
		// handler receives SSO at the assertion consumer service.
		serviceProvider.SsoResult = new TestSpSsoResult(PartnerName, "alice", [new SamlAttribute("email", "alice@127.0.0.1")]);

		var assertionConsumerService = await browser.GetAsync("/SAML/SP/AssertionConsumerService");

		// The return URL of the challenge, kept in the SSO session across the two requests.
		Assert.Equal("/", assertionConsumerService.Headers.Location!.OriginalString);
		// The following request sees the signed-in user, so the assertion consumer service did
		// sign them in.
		Assert.Contains("User: alice", await (await browser.GetAsync("/")).Content.ReadAsStringAsync());
	}

	[Fact]
	public async Task TheSsoEventChangesTheReturnUrlRelayStateAndOptionsButNotThePartner()
	{
		// This instance is kept so the test can check that InitiateSso receives the very same
		// object.
		var ssoOptions = new SsoOptions { ForceAuthn = true };
		var (host, serviceProvider) = await StartAsync(options =>
		{
			// The event's tuple has no partner slot, so the partner can only come from
			// options.PartnerName. The returned return URL, relay state and options replace the
			// handler's own values.
			options.PartnerName = context => PartnerName;
			options.Events = new SamlAuthenticationEvents { OnInitiateSso = (context, returnUrl, relayState, givenSsoOptions) => ("/after-login", "relay-1", ssoOptions) };
		});
		using var _ = host;
		var browser = new TestBrowser(host);

		await browser.GetAsync("/login");

		var initiateSso = serviceProvider.Single("InitiateSso");

		Assert.Equal(PartnerName, initiateSso["partnerName"]);
		Assert.Equal("relay-1", initiateSso["relayState"]);
		Assert.Same(ssoOptions, initiateSso["ssoOptions"]);

		serviceProvider.SsoResult = new TestSpSsoResult(PartnerName, "alice");

		// The assertion consumer service redirects to the return URL that the event gave, not to
		// the challenge's "/".
		Assert.Equal("/after-login", (await browser.GetAsync("/SAML/SP/AssertionConsumerService")).Headers.Location!.OriginalString);
	}

	[Fact]
	public async Task TheSloEventChangesTheReturnUrlPartnerAndRelayStateButGivesNoLogoutReason()
	{
		var (host, serviceProvider) = await StartAsync(options => options.Events = new SamlAuthenticationEvents
		{
			OnInitiateSlo = (context, returnUrl, partnerName, relayState) => ("/after-logout", PartnerName, "relay-2")
		});
		using var _ = host;
		var browser = new TestBrowser(host);

		serviceProvider.SsoResult = new TestSpSsoResult(PartnerName, "alice");
		// Signing in first leaves an SSO session that logout can end.
		await browser.GetAsync("/SAML/SP/AssertionConsumerService");
		// Setting CanSlo makes the handler start SLO. The sign-out test below leaves it unset and
		// sees an immediate return.
		serviceProvider.Status.CanSlo = true;

		await browser.GetAsync("/logout");

		var initiateSlo = serviceProvider.Single("InitiateSlo");

		Assert.Equal(PartnerName, initiateSlo["partnerName"]);
		// The SLO event's tuple has no logout reason, so null is passed on.
		Assert.Null(initiateSlo["logoutReason"]);
		Assert.Equal("relay-2", initiateSlo["relayState"]);
		// The user is already signed out locally once InitiateSlo has been sent, before any
		// response comes back from the identity provider.
		Assert.Contains("(not logged in)", await (await browser.GetAsync("/")).Content.ReadAsStringAsync());

		// The identity provider's logout response returns the user to the return URL the event gave.
		serviceProvider.SloResult = new TestSloResult(IsResponse: true, RelayState: "relay-2");

		// The relay state of the logout response is relay-2, the value the SLO event supplied, and
		// the handler returns to that event's return URL.
		Assert.Equal("/after-logout", (await browser.GetAsync("/SAML/SP/SingleLogoutService")).Headers.Location!.OriginalString);
	}

	[Fact]
	public async Task SignOutWithoutAnSsoSessionReturnsAtOnce()
	{
		var (host, serviceProvider) = await StartAsync();
		using var _ = host;

		// No assertion consumer service request came first, so there is no SSO session and the
		// redirect goes straight to "/".
		var response = await new TestBrowser(host).GetAsync("/logout");

		Assert.Equal("/", response.Headers.Location!.OriginalString);
		Assert.DoesNotContain(serviceProvider.Calls, c => c.Method == "InitiateSlo");

		// An application may sign out without authentication properties.
		using var scope = host.Services.CreateScope();
		// The context is also set on IHttpContextAccessor so that any service reading the current
		// request through it sees this one.
		var httpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
		scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = httpContext;

		// Only the scheme is given, so the authentication properties are null, and the handler
		// still answers with a redirect.
		await httpContext.SignOutAsync(SamlAuthenticationDefaults.AuthenticationScheme);

		Assert.Equal((int)HttpStatusCode.Redirect, httpContext.Response.StatusCode);
	}

	[Fact]
	public async Task ALogoutRequestSignsTheUserOutAndIsAnsweredWithoutAnErrorMessage()
	{
		var (host, serviceProvider) = await StartAsync(options => options.Events = new SamlAuthenticationEvents
		{
			OnSendSlo = (context, relayState) => "relay-3"
		});
		using var _ = host;
		var browser = new TestBrowser(host);

		serviceProvider.SsoResult = new TestSpSsoResult(PartnerName, "alice");
		await browser.GetAsync("/SAML/SP/AssertionConsumerService");
		// IsResponse false means the identity provider sent a logout request, so the handler must
		// reply with SendSlo.
		serviceProvider.SloResult = new TestSloResult(IsResponse: false);

		await browser.GetAsync("/SAML/SP/SingleLogoutService");

		var sendSlo = serviceProvider.Single("SendSlo");

		// A successful logout reply carries neither an error message nor a correlation ID.
		Assert.Null(sendSlo["errorMessage"]);
		Assert.Null(sendSlo["correlationID"]);
		Assert.Contains("(not logged in)", await (await browser.GetAsync("/")).Content.ReadAsStringAsync());
	}

	[Fact]
	public async Task AFailureGoesToTheErrorDelegateOrElseToTheErrorUrl()
	{
		var (host, serviceProvider) = await StartAsync(options =>
		{
			options.ErrorUrl = context => "/error";
			// OnError returns true, meaning handled, only when the query has "handled". In that
			// case the response stays 200 with no redirect. Otherwise the handler falls back to
			// ErrorUrl.
			options.Events = new SamlAuthenticationEvents { OnError = (context, exception) => context.Request.Query.ContainsKey("handled") };
		});
		using var _ = host;
		var browser = new TestBrowser(host);

		// The fake throws this exception when the assertion consumer service asks it to receive
		// SSO.
		serviceProvider.ReceiveFailure = new SamlProtocolException("The SAML response is invalid.");

		Assert.Equal("/error", (await browser.GetAsync("/SAML/SP/AssertionConsumerService")).Headers.Location!.OriginalString);

		var handled = await browser.GetAsync("/SAML/SP/AssertionConsumerService?handled");

		Assert.Equal(HttpStatusCode.OK, handled.StatusCode);
		Assert.Null(handled.Headers.Location);
	}

	[Fact]
	public async Task TheArtifactResolutionServiceResolvesTheArtifact()
	{
		var (host, serviceProvider) = await StartAsync();
		using var _ = host;

		// The test checks only that this path leads to exactly one ResolveArtifact call.
		await new TestBrowser(host).GetAsync("/SAML/SP/ArtifactResolutionService");

		Assert.Single(serviceProvider.Calls, c => c.Method == "ResolveArtifact");
	}

	/// <summary>
	/// Starts the host with recording providers in place of the library's, and the handler's options changed as given.
	/// </summary>
	private static async Task<(IHost Host, RecordingServiceProvider ServiceProvider)> StartAsync(Action<SamlAuthenticationOptions>? configureOptions = null)
	{
		// A single recording instance is registered as a singleton so the test reads the same
		// Calls the handler wrote. The options are configured under the SAML scheme's name, and a
		// null delegate becomes a no-op.
		var serviceProvider = new RecordingServiceProvider();
		var host = await TestHostFactory.StartAsync(services =>
		{
			services.AddSingleton<ISamlServiceProvider>(serviceProvider);
			services.AddSingleton<ISamlIdentityProvider>(new RecordingIdentityProvider());
			services.Configure(SamlAuthenticationDefaults.AuthenticationScheme, configureOptions ?? (_ => { }));
		});

		return (host, serviceProvider);
	}
}
