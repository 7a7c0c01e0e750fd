/*
 * Checks the ISsoSessionStore implementations: the default store, CookieSsoSessionStore and
 * AspNetSsoSessionStore. Each test saves typed state objects in one simulated request and loads
 * them in a later one. Every request comes from JoinedServices.Request, optionally given the
 * cookie from an earlier response, and a fresh DI scope per request yields a fresh scoped store.
 * State is looked up by its type, so LoginState and LogoutState are saved, loaded and removed
 * independently. A request without a usable cookie gets a new session ID and no earlier state.
 */
using ComponentSpace.Saml2.Session;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Session;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

public class SessionStoreTests
{
	/// <summary>
	/// These two state types are saved side by side so the tests can check that each is kept and
	/// removed on its own.
	/// </summary>
	public class LoginState
	{
		public string? PartnerName { get; set; }

		public IList<string> SessionIndexes { get; set; } = new List<string>();
	}

	public class LogoutState
	{
		public string? RelayState { get; set; }
	}

	/// <summary>
	/// Saves both state types in one simulated request. It returns that response's cookies and the
	/// store's session ID, which later requests send back and compare.
	/// </summary>
	private static async Task<(string Cookie, string SessionID)> SaveInFirstRequestAsync(IServiceProvider serviceProvider)
	{
		var httpContext = JoinedServices.Request(serviceProvider);

		using var scope = serviceProvider.CreateScope();
		var ssoSessionStore = scope.ServiceProvider.GetRequiredService<ISsoSessionStore>();

		// The collection initializer adds s1 and s2 to the list created by the property
		// initializer rather than replacing it.
		await ssoSessionStore.SaveAsync(new LoginState { PartnerName = "https://idp.example.com", SessionIndexes = { "s1", "s2" } });
		await ssoSessionStore.SaveAsync(new LogoutState { RelayState = "/home" });

		return (JoinedServices.ResponseCookies(httpContext), ssoSessionStore.SessionID);
	}

	// The distributed store (the default) and the cookie store keep the SSO session across requests through the session cookie.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public async Task SsoSessionIsLoadedInTheNextRequestThroughTheCookie(bool cookieStore)
	{
		using var serviceProvider = JoinedServices.Build(configureServices: services =>
		{
			// With cookieStore true, data protection and the cookie store are registered after the
			// defaults, so the cookie store is the one resolved. With false, the default store
			// stays.
			if (cookieStore)
			{
				services.AddDataProtection();
				services.AddScoped<ISsoSessionStore, CookieSsoSessionStore>();
			}
		});

		var (cookie, sessionID) = await SaveInFirstRequestAsync(serviceProvider);

		// The second request sends the saved cookie back. A new scope is needed so the scoped
		// store is built afresh for that request.
		JoinedServices.Request(serviceProvider, cookie: cookie);
		using var scope = serviceProvider.CreateScope();
		var ssoSessionStore = scope.ServiceProvider.GetRequiredService<ISsoSessionStore>();

		var loginState = await ssoSessionStore.LoadAsync<LoginState>();

		// An equal session ID shows the cookie led back to the first session rather than starting
		// a new one.
		Assert.Equal(sessionID, ssoSessionStore.SessionID);
		Assert.Equal("https://idp.example.com", loginState.PartnerName);
		Assert.Equal(["s1", "s2"], loginState.SessionIndexes);
		Assert.Equal("/home", (await ssoSessionStore.LoadAsync<LogoutState>()).RelayState);
	}

	// The ASP.NET session store keeps the SSO session in the host's session.
	[Fact]
	public async Task AspNetSessionStoreKeepsTheSsoSessionInTheSession()
	{
		using var serviceProvider = JoinedServices.Build(configureServices: services =>
		{
			services.AddSession();
			services.AddScoped<ISsoSessionStore, AspNetSsoSessionStore>();
		});
		var sessionStore = serviceProvider.GetRequiredService<ISessionStore>();
		var sessionKey = Guid.NewGuid().ToString();

		// Each call starts a new request whose session feature holds the given ISession, then
		// resolves a store from a new scope for that request.
		ISsoSessionStore RequestWithSession(ISession session)
		{
			JoinedServices.Request(serviceProvider).Features.Set<ISessionFeature>(new SessionFeature { Session = session });

			return serviceProvider.CreateScope().ServiceProvider.GetRequiredService<ISsoSessionStore>();
		}

		// The session has a 20-minute idle timeout and a 1-minute I/O timeout. It is created as
		// new, then committed so that a second session under the same key can load what was
		// written.
		var firstSession = sessionStore.Create(sessionKey, TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(1), () => true, isNewSessionKey: true);
		var first = RequestWithSession(firstSession);
		await first.SaveAsync(new LoginState { PartnerName = "https://idp.example.com" });
		await firstSession.CommitAsync();

		var secondSession = sessionStore.Create(sessionKey, TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(1), () => true, isNewSessionKey: false);
		// Loading pulls the committed data into the second session before any store reads from it.
		await secondSession.LoadAsync();
		var second = RequestWithSession(secondSession);

		Assert.Equal(first.SessionID, second.SessionID);
		Assert.Equal("https://idp.example.com", (await second.LoadAsync<LoginState>()).PartnerName);

		await second.RemoveAsync<LoginState>();
		// After removal, LoadAsync returns null for that state type rather than throwing.
		Assert.Null(await second.LoadAsync<LoginState>());
	}

	[Fact]
	public async Task RemovingOneStateKeepsTheOthersAndANewVisitorGetsANewSession()
	{
		using var serviceProvider = JoinedServices.Build();

		var (cookie, sessionID) = await SaveInFirstRequestAsync(serviceProvider);

		JoinedServices.Request(serviceProvider, cookie: cookie);
		var ssoSessionStore = serviceProvider.CreateScope().ServiceProvider.GetRequiredService<ISsoSessionStore>();
		await ssoSessionStore.RemoveAsync<LoginState>();

		Assert.Null(await ssoSessionStore.LoadAsync<LoginState>());
		Assert.Equal("/home", (await ssoSessionStore.LoadAsync<LogoutState>()).RelayState);

		// A request without a cookie stands for a new visitor. It gets no earlier state, a
		// different session ID and a fresh HttpOnly saml-session cookie.
		var newVisitor = JoinedServices.Request(serviceProvider);
		var newStore = serviceProvider.CreateScope().ServiceProvider.GetRequiredService<ISsoSessionStore>();

		Assert.Null(await newStore.LoadAsync<LogoutState>());
		Assert.NotEqual(sessionID, newStore.SessionID);
		Assert.Contains("saml-session=", JoinedServices.ResponseCookies(newVisitor));
		Assert.Contains("httponly", newVisitor.Response.Headers.SetCookie.ToString());
	}

	[Fact]
	public async Task CookieStoreRefusesATamperedCookieAndRemovesStateFromTheCookie()
	{
		using var serviceProvider = JoinedServices.Build(configureServices: services =>
		{
			services.AddDataProtection();
			services.AddScoped<ISsoSessionStore, CookieSsoSessionStore>();
		});

		var (cookie, sessionID) = await SaveInFirstRequestAsync(serviceProvider);

		var httpContext = JoinedServices.Request(serviceProvider, cookie: cookie);
		var ssoSessionStore = serviceProvider.CreateScope().ServiceProvider.GetRequiredService<ISsoSessionStore>();
		// Removing state changes the cookie store's cookie, so the next request sends the cookies
		// from this response, not the original cookie.
		await ssoSessionStore.RemoveAsync<LoginState>();

		JoinedServices.Request(serviceProvider, cookie: JoinedServices.ResponseCookies(httpContext));
		var afterRemoval = serviceProvider.CreateScope().ServiceProvider.GetRequiredService<ISsoSessionStore>();
		Assert.Null(await afterRemoval.LoadAsync<LoginState>());
		Assert.Equal("/home", (await afterRemoval.LoadAsync<LogoutState>()).RelayState);

		// The value's last 8 characters are replaced. The store then loads no state from the
		// altered cookie and reports a session ID different from the original.
		var value = cookie.Substring(cookie.IndexOf('=') + 1);
		JoinedServices.Request(serviceProvider, cookie: "saml-session=" + value.Substring(0, value.Length - 8) + "AAAAAAAA");
		var tampered = serviceProvider.CreateScope().ServiceProvider.GetRequiredService<ISsoSessionStore>();
		Assert.Null(await tampered.LoadAsync<LoginState>());
		Assert.NotEqual(sessionID, tampered.SessionID);
	}
}
