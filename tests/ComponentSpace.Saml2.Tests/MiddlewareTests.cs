/*
 * Drives the identity provider endpoints of the SAML middleware through a test host and a
 * TestBrowser. Most tests start the host through StartAsync, which puts a
 * RecordingIdentityProvider and a RecordingServiceProvider in place and applies middleware option
 * changes. They then follow the redirects the middleware issues, to /idp/login or /idp/logout and
 * back to the completion endpoints, and inspect the calls recorded by method and argument name.
 * The first test keeps the host's own providers and sees the licence exception written to the
 * response body.
 */
using System.Net;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Middleware;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

/// <summary>
/// The identity provider's endpoints of the SAML middleware (AddSamlMiddleware + UseSaml in the host).
/// </summary>
public class MiddlewareTests
{
	/// <summary>
	/// The partner name that the event handlers and canned results use, and that the assertions
	/// expect back.
	/// </summary>
	private const string PartnerName = "http://127.0.0.1:5080/sp";
	private const string SloBinding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
	private const string NameIDFormat = "urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress";

	[Fact]
	public async Task TheMiddlewareEndpointsAnswerWithTheLicenceException()
	{
		using var host = await TestHostFactory.StartAsync();
		var browser = new TestBrowser(host);

		var response = await browser.GetAsync("/SAML/IdP/SingleSignOnService");

		Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
		// The body begins with the exception's full type name followed by a colon.
		Assert.StartsWith(typeof(SamlLicenseException).FullName + ":", await response.Content.ReadAsStringAsync());

		// The host's other pages don't go through the middleware.
		Assert.Equal(HttpStatusCode.OK, (await browser.GetAsync("/")).StatusCode);
	}

	[Fact]
	public async Task InitiatingSsoSendsTheUserToLogInFirstThenToTheSsoCompletion()
	{
		var (host, identityProvider) = await StartAsync();
		using var _ = host;
		var browser = new TestBrowser(host);

		// The user has not logged in, so the middleware redirects to login with a ReturnUrl
		// pointing at the completion endpoint; the partner name is escaped twice, once in the
		// inner and once in the outer query.
		var initiate = await browser.GetAsync("/SAML/IdP/InitiateSingleSignOn?PartnerName=" + Uri.EscapeDataString(PartnerName));

		Assert.Equal("/idp/login?ReturnUrl=" + Uri.EscapeDataString("/SAML/IdP/SingleSignOnServiceCompletion?PartnerName=" + Uri.EscapeDataString(PartnerName)), initiate.Headers.Location!.OriginalString);
		// Nothing reaches the identity provider until the user has logged in.
		Assert.Empty(identityProvider.Calls);

		var login = await browser.GetAsync(initiate.Headers.Location.OriginalString);
		// The login page redirects back to the completion URL it was given, and the completion
		// calls InitiateSso.
		var completion = await browser.GetAsync(login.Headers.Location!.OriginalString);

		Assert.Equal(HttpStatusCode.OK, completion.StatusCode);

		var initiateSso = identityProvider.Single("InitiateSso");

		Assert.Equal(PartnerName, initiateSso["partnerName"]);
		Assert.Equal("user@127.0.0.1", initiateSso["userID"]);
	}

	[Fact]
	public async Task InitiateSsoPassesTheEventsNameIDFormatAndNotItsSloBindingAsTheAuthenticationContext()
	{
		// The handler passes its inputs through but returns the constant SLO binding and NameID
		// format, so the test can see where each tuple slot is forwarded.
		var (host, identityProvider) = await StartAsync(options => options.Events.OnInitiateSso =
			(context, partnerName, nameID, samlAttributes, returnUrl, sloBinding, nameIDFormat) => (partnerName, nameID, samlAttributes, returnUrl, SloBinding, NameIDFormat));
		using var _ = host;
		var browser = new TestBrowser(host);

		// Logging in first lets the initiate request go straight to the identity provider without
		// the login redirect.
		await browser.GetAsync("/idp/login");
		await browser.GetAsync("/SAML/IdP/InitiateSingleSignOn?ConfigurationName=Saml2Host&PartnerName=" + Uri.EscapeDataString(PartnerName) + "&ReturnUrl=/welcome");

		var initiateSso = identityProvider.Single("InitiateSso");

		// The ConfigurationName query value is passed to SetConfigurationName before InitiateSso.
		Assert.Equal("Saml2Host", identityProvider.Single("SetConfigurationName")["configurationName"]);
		Assert.Equal(PartnerName, initiateSso["partnerName"]);
		Assert.Equal("/welcome", initiateSso["relayState"]);
		// The SLO binding the event returned is not forwarded as the authentication context.
		Assert.Null(initiateSso["authnContext"]);
		Assert.Equal(NameIDFormat, initiateSso["nameIDFormat"]);
	}

	[Fact]
	public async Task AnAuthnRequestIsAnsweredAfterLoginWithTheCorrelationIDInItsOwnSlot()
	{
		// The handler returns the constant SLO binding and NameID format, with null in the last
		// slot.
		var (host, identityProvider) = await StartAsync(options => options.Events.OnSendSso =
			(context, nameID, samlAttributes, sloBinding, nameIDFormat) => (nameID, samlAttributes, SloBinding, NameIDFormat, null));
		using var _ = host;
		var browser = new TestBrowser(host);

		identityProvider.SsoResult = new TestIdpSsoResult("correlation-1", PartnerName);
		// Registers correlation-1 as a pending response for the partner, alongside the canned
		// single sign-on result.
		identityProvider.Status.PendingResponses["correlation-1"] = PartnerName;

		var authnRequest = await browser.GetAsync("/SAML/IdP/SingleSignOnService");

		// The correlation ID travels in the ReturnUrl, so the completion endpoint can match the
		// response after login.
		Assert.Equal("/idp/login?ReturnUrl=" + Uri.EscapeDataString("/SAML/IdP/SingleSignOnServiceCompletion?CorrelationID=correlation-1"), authnRequest.Headers.Location!.OriginalString);

		var login = await browser.GetAsync(authnRequest.Headers.Location.OriginalString);

		await browser.GetAsync(login.Headers.Location!.OriginalString);

		var sendSso = identityProvider.Single("SendSso");

		Assert.Equal("user@127.0.0.1", sendSso["userID"]);
		Assert.Null(sendSso["authnContext"]);
		Assert.Equal(NameIDFormat, sendSso["nameIDFormat"]);
		// The correlation ID is passed in its own argument, apart from the authentication context
		// and NameID format.
		Assert.Equal("correlation-1", sendSso["correlationID"]);
	}

	[Fact]
	public async Task InitiateSloPassesTheReturnUrlAsRelayStateAndNoPartnerNameAsTheLogoutReason()
	{
		var (host, identityProvider) = await StartAsync(options => options.Events.OnInitiateSlo =
			(context, partnerName, relayState) => (PartnerName, relayState));
		using var _ = host;
		var browser = new TestBrowser(host);

		// Without an SSO session there is nothing to log out: the user goes straight to the return URL.
		var withoutSession = await browser.GetAsync("/SAML/IdP/InitiateSingleLogout?ReturnUrl=/bye");

		Assert.Equal("/bye", withoutSession.Headers.Location!.OriginalString);
		Assert.DoesNotContain(identityProvider.Calls, c => c.Method == "InitiateSlo");

		// Once the status reports that SLO is possible, the same request calls InitiateSlo instead
		// of redirecting at once.
		identityProvider.Status.CanSlo = true;
		await browser.GetAsync("/SAML/IdP/InitiateSingleLogout?ReturnUrl=/bye");

		var initiateSlo = identityProvider.Single("InitiateSlo");

		// The partner name returned by the event is not forwarded as the logout reason.
		Assert.Null(initiateSlo["logoutReason"]);
		Assert.Equal("/bye", initiateSlo["relayState"]);
	}

	[Fact]
	public async Task ALogoutRequestIsAnsweredAfterLocalLogoutWithoutAnErrorMessage()
	{
		var (host, identityProvider) = await StartAsync(options => options.Events.OnSendSlo = (context, partnerName) => PartnerName);
		using var _ = host;
		var browser = new TestBrowser(host);

		// A logout request, not a response, so the user must first log out locally at the host.
		identityProvider.SloResult = new TestSloResult(IsResponse: false, CorrelationID: "correlation-2");

		var logoutRequest = await browser.GetAsync("/SAML/IdP/SingleLogoutService");

		// The correlation ID rides in the ReturnUrl to the completion endpoint, which then sends
		// the logout response.
		Assert.Equal("/idp/logout?ReturnUrl=" + Uri.EscapeDataString("/SAML/IdP/SingleLogoutServiceCompletion?CorrelationID=correlation-2"), logoutRequest.Headers.Location!.OriginalString);

		var logout = await browser.GetAsync(logoutRequest.Headers.Location.OriginalString);

		await browser.GetAsync(logout.Headers.Location!.OriginalString);

		var sendSlo = identityProvider.Single("SendSlo");

		Assert.Null(sendSlo["errorMessage"]);
		Assert.Equal("correlation-2", sendSlo["correlationID"]);

		// A logout response that completes SLO returns the user to its relay state.
		identityProvider.SloResult = new TestSloResult(IsResponse: true, RelayState: "/bye");

		// A logout response redirects straight to its relay state, without a detour through
		// /idp/logout.
		Assert.Equal("/bye", (await browser.GetAsync("/SAML/IdP/SingleLogoutService")).Headers.Location!.OriginalString);
	}

	[Fact]
	public async Task AFailureGoesToTheErrorDelegateOrElseToTheErrorUrl()
	{
		var handled = new List<Exception>();
		var (host, identityProvider) = await StartAsync(options =>
		{
			// OnError returns true only when the request carries a "handled" query key; false lets
			// the middleware fall back to ErrorUrl.
			options.ErrorUrl = context => "/error";
			options.Events.OnError = (context, exception) =>
			{
				handled.Add(exception);
				return context.Request.Query.ContainsKey("handled");
			};
		});
		using var _ = host;
		var browser = new TestBrowser(host);

		identityProvider.ReceiveFailure = new SamlProtocolException("The authn request is invalid.");

		// The delegate returned false, so the user is redirected to the error URL.
		Assert.Equal("/error", (await browser.GetAsync("/SAML/IdP/SingleSignOnService")).Headers.Location!.OriginalString);

		var handledResponse = await browser.GetAsync("/SAML/IdP/SingleSignOnService?handled");

		// The delegate reported the error handled, so the middleware sends no redirect and the
		// response stays 200.
		Assert.Equal(HttpStatusCode.OK, handledResponse.StatusCode);
		Assert.Null(handledResponse.Headers.Location);
		Assert.Equal(2, handled.Count);
		// Both calls saw the very exception instance the identity provider threw, not a wrapper.
		Assert.All(handled, exception => Assert.Same(identityProvider.ReceiveFailure, exception));
	}

	[Fact]
	public async Task TheArtifactResolutionServiceResolvesTheArtifact()
	{
		var (host, identityProvider) = await StartAsync();
		using var _ = host;

		await new TestBrowser(host).GetAsync("/SAML/IdP/ArtifactResolutionService");

		Assert.Single(identityProvider.Calls, c => c.Method == "ResolveArtifact");
	}

	/// <summary>
	/// Starts the host with recording providers in place of the library's, and the middleware options changed as given.
	/// </summary>
	private static async Task<(IHost Host, RecordingIdentityProvider IdentityProvider)> StartAsync(Action<SamlMiddlewareOptions>? configureOptions = null)
	{
		// One instance is registered as a singleton, so the test can read the calls the host's
		// requests recorded on it.
		var identityProvider = new RecordingIdentityProvider();
		var host = await TestHostFactory.StartAsync(services =>
		{
			services.AddSingleton<ISamlIdentityProvider>(identityProvider);
			services.AddSingleton<ISamlServiceProvider>(new RecordingServiceProvider());
			// A null configureOptions becomes a no-op, which keeps the default middleware options.
			services.Configure(configureOptions ?? (_ => { }));
		});

		return (host, identityProvider);
	}
}
