/*
 * Lets an ASP.NET Core app act as a SAML service provider. HandleRequestAsync checks every request
 * against three configured paths: assertion consumer, single logout and artifact resolution. A
 * challenge starts SSO and SignOutAsync starts SLO. Between starting a flow and receiving the
 * reply, the return URL, configuration name, partner name and relay state are kept in a
 * SamlAuthenticationState saved to ssoSessionStore, then reloaded when the identity provider's
 * message arrives. Each entry point calls SetupEvents and then SetConfigurationNameAsync before it
 * calls samlServiceProvider, so that provider works with the chosen events and configuration.
 */
using ComponentSpace.Saml2.Authentication;
using ComponentSpace.Saml2.Claims;
using ComponentSpace.Saml2.Events;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Session;
using ComponentSpace.Saml2.Utility;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Authentication
{
	/// <summary>
	/// The SAML authentication handler.
	/// </summary>
	public class SamlAuthenticationHandler : AuthenticationHandler<SamlAuthenticationOptions>, IAuthenticationRequestHandler, IAuthenticationSignOutHandler
	{
		/// <summary>
		/// Keys shared by SamlAuthenticationState.Properties and AuthenticationProperties.Items;
		/// Redirect matches the ".redirect" key that AuthenticationProperties uses for its
		/// RedirectUri.
		/// </summary>
		public static class AuthenticationPropertyKeys
		{
			public const string AuthnContext = "AuthnContext";
			public const string ConfigurationName = "ConfigurationName";
			public const string NameIDFormat = "NameIDFormat";
			public const string PartnerName = "PartnerName";
			public const string RelayState = "RelayState";
			public const string LoginProvider = "LoginProvider";
			public const string Redirect = ".redirect";
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="options">The options monitor.</param>
		/// <param name="logger">The logger.</param>
		/// <param name="encoder">The encoder.</param>
		/// <param name="samlServiceProvider">This SAML service provider.</param>
		/// <param name="ssoSessionStore">The SSO session store.</param>
		/// <param name="samlClaimFactory">The SAML claim factory.</param>
		/// <param name="urlUtility">The URL utility.</param>
		public SamlAuthenticationHandler(IOptionsMonitor<SamlAuthenticationOptions> options, ILoggerFactory logger, UrlEncoder encoder, ISamlServiceProvider samlServiceProvider, ISsoSessionStore ssoSessionStore, ISamlClaimFactory samlClaimFactory, IUrlUtility urlUtility)
			: base(options, logger, encoder)
		{
			this.samlServiceProvider = samlServiceProvider;
			this.ssoSessionStore = ssoSessionStore;
			this.samlClaimFactory = samlClaimFactory;
			this.urlUtility = urlUtility;
		}

		/// <summary>
		/// Handle the request.
		/// </summary>
		/// <returns>True if the response is continuing with another handler.</returns>
		public virtual async Task<bool> HandleRequestAsync()
		{
			// Runs on every request, and returning false lets the rest of the pipeline handle any
			// path that isn't one of the three SAML endpoints.
			try
			{
				SetupEvents();

				// Paths are tried in the order SSO, SLO, artifact, and the first handler whose
				// path matches ends the search.
				if (await HandleSsoAsync())
				{
					return true;
				}
				
				if (await HandleSloAsync())
				{
					return true;
				}
				
				if (await HandleArtifactAsync())
				{
					return true;
				}

				return false;
			}
			catch (Exception exception)
			{
				Logger.LogDebug(exception, "An exception has been caught by the SAML authentication handler.");

				// When OnError returns true, the response is left exactly as the delegate wrote it
				// and the exception is swallowed.
				if (Options.Events is SamlAuthenticationEvents samlAuthenticationEvents && samlAuthenticationEvents.OnError != null && samlAuthenticationEvents.OnError(Context, exception))
				{
					Logger.LogDebug("The error delegate has assumed responsibility for processing the error.");
					return true;
				}

				var errorUrl = GetErrorUrl();

				if (string.IsNullOrEmpty(errorUrl))
				{
					// A bare throw keeps the original stack trace; it is reached when ErrorUrl is
					// null or returns null or an empty string.
					throw;
				}

				Logger.LogDebug($"The user is being redirected to {errorUrl}.");
				Response.Redirect(errorUrl);
				return true;
			}
		}

		/// <summary>
		/// Sign out.
		/// </summary>
		/// <param name="authenticationProperties">The optional extra authentication properties.</param>
		/// <returns>A task.</returns>
		public virtual async Task SignOutAsync(AuthenticationProperties authenticationProperties)
		{
			// Callers may pass null; an empty property set then yields empty state.
			authenticationProperties ??= new AuthenticationProperties();

			// A null SignOutScheme falls back to SignInScheme, as in HandleSloAsync.
			var signOutScheme = Options.SignOutScheme ?? Options.SignInScheme;

			Logger.LogDebug($"The SAML authentication handler is signing out the user from {signOutScheme}.");
			LogUtility.Log(Logger, "Authentication Properties", authenticationProperties.Items);

			// The local sign-out happens first, so the user is signed out locally even when SLO
			// can't be started below.
			await Context.SignOutAsync(signOutScheme);

			Logger.LogDebug("The SAML authentication handler is initiating SLO as part of sign out.");

			// Events and configuration must be set before any samlServiceProvider call, including
			// the status query.
			SetupEvents();

			var samlAuthenticationState = new SamlAuthenticationState(authenticationProperties);

			await SetConfigurationNameAsync(samlAuthenticationState);

			var serviceProviderStatus = await samlServiceProvider.GetStatusAsync();

			// If SLO can't be started, the user goes straight to the logout completion URL with no
			// relay state.
			if (await serviceProviderStatus.CanSloAsync())
			{
				// The return URL comes from the ".redirect" property and may be null.
				var (returnUrl, partnerName, relayState) = (samlAuthenticationState.GetProperty(AuthenticationPropertyKeys.Redirect), GetPartnerName(samlAuthenticationState), GetRelayState(samlAuthenticationState));

				if (Options.Events is SamlAuthenticationEvents samlAuthenticationEvents && samlAuthenticationEvents.OnInitiateSlo != null)
				{
					(returnUrl, partnerName, relayState) = samlAuthenticationEvents.OnInitiateSlo(Context, returnUrl, partnerName, relayState);
					// The value the event returns is written back so that the logout completion
					// URL, computed later from stored state, follows the event's choice.
					samlAuthenticationState.Properties[AuthenticationPropertyKeys.Redirect] = returnUrl;
				}

				// Saved before SLO starts so that HandleSloAsync can reload the redirect and
				// configuration name when the logout response arrives.
				await ssoSessionStore.SaveAsync(samlAuthenticationState);
				await samlServiceProvider.InitiateSloAsync(partnerName, relayState: relayState);
			}
			else
			{
				// UpdatePathBase re-roots relative URLs; for example, with PathBase "/app" and no
				// stored redirect, the default delegate yields "/", which is then joined to
				// "/app".
				var returnUri = UpdatePathBase(Request.PathBase, GetLogoutCompletionUrl(samlAuthenticationState, null));

				Logger.LogDebug($"The user is being redirected to {returnUri}.");
				Response.Redirect(returnUri);
			}
		}

		/// <summary>
		/// Handle authenticate.
		/// </summary>
		/// <returns>The authentication result.</returns>
		protected override Task<AuthenticateResult> HandleAuthenticateAsync()
		{
			Logger.LogDebug("The SAML authentication handler doesn't support HandleAuthenticateAsync.");
			// Always fails, because this scheme signs users in through HandleSsoAsync and another
			// scheme, not through per-request authentication.
			return Task.FromResult(AuthenticateResult.Fail("The SAML authentication handler doesn't support this form of authentication."));
		}

		/// <summary>
		/// Handle forbidden.
		/// </summary>
		/// <param name="authenticationProperties">The authentication properties.</param>
		/// <returns>A task.</returns>
		protected override Task HandleForbiddenAsync(AuthenticationProperties authenticationProperties)
		{
			Logger.LogDebug("The SAML authentication handler doesn't support HandleForbiddenAsync.");
			// Leaves the response untouched; forbidding is left to other schemes.
			return Task.CompletedTask;
		}

		/// <summary>
		/// Handle challenge.
		/// </summary>
		/// <param name="authenticationProperties">The authentication properties.</param>
		/// <returns>A task.</returns>
		protected override async Task HandleChallengeAsync(AuthenticationProperties authenticationProperties)
		{
			Logger.LogDebug("The SAML authentication handler is initiating SSO as part of an authentication challenge.");
			LogUtility.Log(Logger, "Authentication Properties", authenticationProperties.Items);

			SetupEvents();

			var samlAuthenticationState = new SamlAuthenticationState(authenticationProperties);

			// Without a redirect, the user returns to the page that raised the challenge,
			// including its query string.
			if (!samlAuthenticationState.Properties.ContainsKey(AuthenticationPropertyKeys.Redirect))
			{
				Logger.LogDebug("A redirect URL hasn't been specified so it's defaulting to the current request's URL.");
				samlAuthenticationState.Properties[AuthenticationPropertyKeys.Redirect] = urlUtility.AppendPath(Request.PathBase, Request.Path) + Request.QueryString.ToString();
			}

			Logger.LogDebug($"The redirect URL is {samlAuthenticationState.Properties[AuthenticationPropertyKeys.Redirect]}.");

			await SetConfigurationNameAsync(samlAuthenticationState);
			// ssoOptions starts null, so only the OnInitiateSso event can supply SSO options.
			var (returnUrl, relayState, ssoOptions) = (samlAuthenticationState.Properties[AuthenticationPropertyKeys.Redirect], GetRelayState(samlAuthenticationState), (ISsoOptions?)null);

			if (Options.Events is SamlAuthenticationEvents samlAuthenticationEvents && samlAuthenticationEvents.OnInitiateSso != null)
			{
				(returnUrl, relayState, ssoOptions) = samlAuthenticationEvents.OnInitiateSso(Context, returnUrl, relayState, ssoOptions);
				samlAuthenticationState.Properties[AuthenticationPropertyKeys.Redirect] = returnUrl;
			}

			// Saved before InitiateSsoAsync so that HandleSsoAsync can reload it when the SAML
			// response reaches the assertion consumer path.
			await ssoSessionStore.SaveAsync(samlAuthenticationState);
			await samlServiceProvider.InitiateSsoAsync(GetPartnerName(samlAuthenticationState), relayState, ssoOptions);
		}

		private async Task<bool> HandleSsoAsync()
		{			
			// Only an exact, case-insensitive match counts, so subpaths are not handled here.
			if (!Request.Path.Value!.Equals(Options.AssertionConsumerServicePath!, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			Logger.LogDebug($"The SAML authentication handler is receiving a SAML response at {Request.Path.Value}.");

			// An unsolicited response finds no stored state and gets fresh state holding only
			// LoginProvider.
			var samlAuthenticationState = await LoadSamlAuthenticationStateAsync();

			LogUtility.Log(Logger, "Authentication State", samlAuthenticationState.Properties);

			await SetConfigurationNameAsync(samlAuthenticationState);

			var spSsoResult = await samlServiceProvider.ReceiveSsoAsync();
			var claims = samlClaimFactory.CreateClaims(spSsoResult.PartnerName!, spSsoResult.UserID!, spSsoResult.Attributes);
			// The identity's authentication type is ClaimsIssuer if set, otherwise the scheme
			// name.
			var claimsIdentity = new System.Security.Claims.ClaimsIdentity(claims, Options.ClaimsIssuer ?? Scheme.Name);
			var claimsPrincipal = new System.Security.Claims.ClaimsPrincipal(claimsIdentity);

			Logger.LogDebug($"The SAML authentication handler is signing in {spSsoResult.UserID} to {Options.SignInScheme}.");

			// Relay state is passed only for unsolicited responses. For example, with no stored
			// redirect and relay state "/orders", the default LoginCompletionUrl gives
			// "/Identity/Account/ExternalLogin?handler=Callback&ReturnUrl=%2Forders".
			samlAuthenticationState.Properties[AuthenticationPropertyKeys.Redirect] = GetLoginCompletionUrl(samlAuthenticationState, spSsoResult.IsInResponseTo ? null : spSsoResult.RelayState);

			var authProperties = new AuthenticationProperties(samlAuthenticationState.Properties);

			// These items are assigned after copying the stored state, so they replace any
			// same-named keys that came from the challenge.
			authProperties.Items["NameIDFormat"] = spSsoResult.NameIDFormat;
			authProperties.Items["AuthnContext"] = spSsoResult.AuthnContext;
			authProperties.Items["PartnerName"] = spSsoResult.PartnerName;
			authProperties.Items["RelayState"] = spSsoResult.RelayState;

			// The sign-in has to happen before the redirect, so the sign-in scheme can issue its
			// cookie on this response.
			await Context.SignInAsync(Options.SignInScheme, claimsPrincipal, authProperties);

			var returnUri = UpdatePathBase(Request.PathBase, samlAuthenticationState.Properties[AuthenticationPropertyKeys.Redirect]);

			Logger.LogDebug($"The user is being redirected to {returnUri}.");
			Response.Redirect(returnUri);
			return true;
		}

		private async Task<bool> HandleSloAsync()
		{
			if (!Request.Path.Value!.Equals(Options.SingleLogoutServicePath!, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			Logger.LogDebug($"The SAML authentication handler is receiving a SAML logout message at {Request.Path.Value}.");

			var samlAuthenticationState = await LoadSamlAuthenticationStateAsync();

			LogUtility.Log(Logger, "Authentication State", samlAuthenticationState.Properties);

			await SetConfigurationNameAsync(samlAuthenticationState);

			var sloResult = await samlServiceProvider.ReceiveSloAsync();

			// IsResponse means this is the reply to a logout this handler started; otherwise the
			// identity provider is asking this app to log the user out.
			if (sloResult.IsResponse)
			{
				// The saved state is removed only once the logout round trip completes.
				await ssoSessionStore.RemoveAsync<SamlAuthenticationState>();

				var returnUri = UpdatePathBase(Request.PathBase, GetLogoutCompletionUrl(samlAuthenticationState, sloResult.IsResponse ? sloResult.RelayState : null));

				Logger.LogDebug($"The user is being redirected to {returnUri}.");
				Response.Redirect(returnUri);
			}
			else
			{			
				// The same fallback applies as in SignOutAsync: SignInScheme when SignOutScheme is
				// null.
				var signOutScheme = Options.SignOutScheme ?? Options.SignInScheme;

				Logger.LogDebug($"The SAML authentication handler is signing out the user from {signOutScheme}.");

				// The local sign-out runs before the logout response is sent back to the identity
				// provider.
				await Context.SignOutAsync(signOutScheme);
				
				var relayState = (string?)null;

				if (Options.Events is SamlAuthenticationEvents samlAuthenticationEvents && samlAuthenticationEvents.OnSendSlo != null)
				{
					relayState = samlAuthenticationEvents.OnSendSlo(Context, relayState);
				}

				// This answers the identity provider's logout request.
				await samlServiceProvider.SendSloAsync(correlationID: null);
			}

			return true;
		}

		private async Task<bool> HandleArtifactAsync()
		{
			if (!Request.Path.Value!.Equals(Options.ArtifactResolutionServicePath!, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			Logger.LogDebug($"The SAML authentication handler is receiving a SAML artifact resolve request at {Request.Path.Value}.");

			var samlAuthenticationState = await LoadSamlAuthenticationStateAsync();

			LogUtility.Log(Logger, "Authentication State", samlAuthenticationState.Properties);

			await SetConfigurationNameAsync(samlAuthenticationState);

			// The artifact resolution response is written by the service provider, and the request
			// counts as handled.
			await samlServiceProvider.ResolveArtifactAsync();

			return true;
		}

		/// <summary>
		/// EventsType wins over Events and is resolved from request services each time; if neither
		/// is set, any events assigned earlier stay in place.
		/// </summary>
		private void SetupEvents()
		{
			if (Options.EventsType != null)
			{
				// If the resolved service isn't ISamlServiceProviderEvents, the as cast leaves
				// Events null.
				samlServiceProvider.Events = Context.RequestServices.GetRequiredService(Options.EventsType) as ISamlServiceProviderEvents;
			}
			else if (Options.Events != null)
			{
				samlServiceProvider.Events = Options.Events as ISamlServiceProviderEvents;
			}
		}

		private readonly ISamlServiceProvider samlServiceProvider;
		private readonly ISsoSessionStore ssoSessionStore;
		private readonly ISamlClaimFactory samlClaimFactory;
		private readonly IUrlUtility urlUtility;

		private async Task<SamlAuthenticationState> LoadSamlAuthenticationStateAsync()
		{
			var samlAuthenticationState = await ssoSessionStore.LoadAsync<SamlAuthenticationState>();

			if (samlAuthenticationState == null)
			{
				samlAuthenticationState = new SamlAuthenticationState();
				// LoginProvider records the scheme name, so the external login callback can see
				// which provider signed the user in.
				samlAuthenticationState.Properties[AuthenticationPropertyKeys.LoginProvider] = Scheme.Name;
			}

			return samlAuthenticationState;
		}

		private async Task SetConfigurationNameAsync(SamlAuthenticationState samlAuthenticationState)
		{
			var configurationName = GetConfigurationName(samlAuthenticationState);

			// A null or empty name leaves the service provider's current configuration in place.
			if (!string.IsNullOrEmpty(configurationName))
			{
				await samlServiceProvider.SetConfigurationNameAsync(configurationName);
			}
		}

		private string GetConfigurationName(SamlAuthenticationState samlAuthenticationState)
		{
			// A name in the state wins over the options delegate; because state is saved and
			// reloaded, a name set at challenge time also applies when the response arrives.
			if (samlAuthenticationState.Properties.ContainsKey(AuthenticationPropertyKeys.ConfigurationName))
			{
				return samlAuthenticationState.Properties[AuthenticationPropertyKeys.ConfigurationName];
			}

			if (Options.ConfigurationName != null)
			{
				return Options.ConfigurationName(Context);
			}

			return null;
		}

		private string GetPartnerName(SamlAuthenticationState samlAuthenticationState)
		{
			// Uses the same precedence as GetConfigurationName: the state property first, then the
			// options delegate, otherwise null.
			if (samlAuthenticationState.Properties.ContainsKey(AuthenticationPropertyKeys.PartnerName))
			{
				return samlAuthenticationState.Properties[AuthenticationPropertyKeys.PartnerName];
			}

			if (Options.PartnerName != null)
			{
				return Options.PartnerName(Context);
			}

			return null;
		}

		private string GetRelayState(SamlAuthenticationState samlAuthenticationState)
		{
			// Relay state comes only from the properties; no options delegate exists for it.
			if (samlAuthenticationState.Properties.ContainsKey(AuthenticationPropertyKeys.RelayState))
			{
				return samlAuthenticationState.Properties[AuthenticationPropertyKeys.RelayState];
			}

			return null;
		}

		private string? GetLoginCompletionUrl(SamlAuthenticationState samlAuthenticationState, string? relayState)
		{
			string? redirectUri = null;

			if (samlAuthenticationState.Properties.ContainsKey(AuthenticationPropertyKeys.Redirect))
			{
				redirectUri = samlAuthenticationState.Properties[AuthenticationPropertyKeys.Redirect];
			}

			if (Options.LoginCompletionUrl != null)
			{
				// The delegate receives the stored redirect and can replace it; the default
				// delegate keeps a non-empty redirect unchanged.
				redirectUri = Options.LoginCompletionUrl(Context, redirectUri, relayState);
			}

			// This fallback applies only when the delegate is null or returns null.
			return redirectUri ?? "/Identity/Account/ExternalLogin?handler=Callback";
		}

		private string? GetLogoutCompletionUrl(SamlAuthenticationState samlAuthenticationState, string? relayState)
		{
			string? redirectUri = null;

			if (samlAuthenticationState.Properties.ContainsKey(AuthenticationPropertyKeys.Redirect))
			{
				redirectUri = samlAuthenticationState.Properties[AuthenticationPropertyKeys.Redirect];
			}

			if (Options.LogoutCompletionUrl != null)
			{
				// Works like GetLoginCompletionUrl, but the default delegate builds on "/"
				// instead.
				redirectUri = Options.LogoutCompletionUrl(Context, redirectUri, relayState);
			}

			return redirectUri ?? "/";
		}

		private string? GetErrorUrl()
		{
			if (Options.ErrorUrl == null)
			{
				return null;
			}

			// A delegate returning null or empty makes HandleRequestAsync rethrow instead of
			// redirecting.
			return Options.ErrorUrl(Context);
		}

		private string UpdatePathBase(string pathBase, string url)
		{
			// Absolute URLs, an empty path base or an empty URL are returned unchanged.
			if (string.IsNullOrEmpty(pathBase) || string.IsNullOrEmpty(url) || urlUtility.IsAbsoluteUrl(url))
			{
				return url;
			}

			Logger.LogDebug($"The URL {url} is being updated with the path base {pathBase}.");

			// A URL that already carries the path base has it stripped, so "/app/home" with
			// PathBase "/app" becomes "/home" before the join and isn't doubled.
			if (url.StartsWith(pathBase, StringComparison.OrdinalIgnoreCase))
			{
				url = url.Substring(pathBase.Length);
			}

			return urlUtility.AppendPath(pathBase, url);
		}
	}
}
