using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ComponentSpace.Saml2.Configuration;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Diagnostics;

namespace Saml2Host
{
	/// <summary>
	/// Hosts the SAML library in ASP.NET Core: a local service provider (the SAML authentication handler) and
	/// a local identity provider (the SAML middleware), each the other's partner, configured from appsettings.json.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Runs the host.
		/// </summary>
		/// <param name="args">The command line arguments, e.g. --urls http://127.0.0.1:5080.</param>
		public static void Main(string[] args)
		{
			CreateHostBuilder(args).Build().Run();
		}

		/// <summary>
		/// Creates the host builder.
		/// </summary>
		/// <param name="args">The command line arguments.</param>
		/// <returns>The host builder.</returns>
		public static IHostBuilder CreateHostBuilder(string[] args)
		{
			// The library loads certificate files relative to the current directory.
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);

			return Host.CreateDefaultBuilder(args)
				.UseContentRoot(AppContext.BaseDirectory)
				.ConfigureWebHostDefaults(webHost => webHost.ConfigureServices(ConfigureServices).Configure(Configure));
		}

		private static void ConfigureServices(WebHostBuilderContext context, IServiceCollection services)
		{
			var samlSection = context.Configuration.GetSection("SAML");

			CreateCertificates(samlSection.Get<SamlConfigurations>()!.Configurations[0]);

			services.AddSaml(samlSection);

			// The service provider side: the SAML authentication handler signs the user in to the cookie scheme.
			services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
				.AddCookie()
				.AddSaml(options =>
				{
					options.SignInScheme = CookieAuthenticationDefaults.AuthenticationScheme;
					options.SignOutScheme = CookieAuthenticationDefaults.AuthenticationScheme;
					options.AssertionConsumerServicePath = "/SAML/SP/AssertionConsumerService";
					options.SingleLogoutServicePath = "/SAML/SP/SingleLogoutService";
					options.ArtifactResolutionServicePath = "/SAML/SP/ArtifactResolutionService";
					options.LoginCompletionUrl = (httpContext, redirectUri, relayState) => redirectUri ?? "/";
					options.ErrorUrl = httpContext => null;
				});

			// The identity provider side: the SAML middleware.
			services.AddSamlMiddleware(options =>
			{
				options.InitiateSingleSignOnPath = "/SAML/IdP/InitiateSingleSignOn";
				options.InitiateSingleLogoutPath = "/SAML/IdP/InitiateSingleLogout";
				options.SingleSignOnServicePath = "/SAML/IdP/SingleSignOnService";
				options.SingleSignOnServiceCompletionPath = "/SAML/IdP/SingleSignOnServiceCompletion";
				options.SingleLogoutServicePath = "/SAML/IdP/SingleLogoutService";
				options.SingleLogoutServiceCompletionPath = "/SAML/IdP/SingleLogoutServiceCompletion";
				options.ArtifactResolutionServicePath = "/SAML/IdP/ArtifactResolutionService";
				options.LoginUrl = httpContext => "/idp/login";
				options.LogoutUrl = httpContext => "/idp/logout";
				options.ErrorUrl = httpContext => null;
			});

			services.AddRouting();
		}

		private static void Configure(IApplicationBuilder app)
		{
			// Show the error, e.g. the licence exception, as plain text.
			app.UseExceptionHandler(error => error.Run(async context =>
			{
				var exception = context.Features.Get<IExceptionHandlerFeature>()!.Error.GetBaseException();

				await context.Response.WriteAsync($"{exception.GetType().FullName}: {exception.Message}");
			}));

			// The SAML endpoints: those of the authentication handler (service provider) and those of the middleware (identity provider).
			// The authentication middleware builds every request handler scheme, so it runs on these paths only.
			app.UseWhen(context => context.Request.Path.StartsWithSegments("/SAML"), saml =>
			{
				saml.UseAuthentication();
				saml.UseSaml();
			});

			app.UseRouting();
			app.UseEndpoints(endpoints =>
			{
				endpoints.MapGet("/", async (HttpContext context) =>
					$"Saml2Host. User: {(await context.AuthenticateAsync()).Principal?.Identity?.Name ?? "(not logged in)"}\n" +
					"Service provider: /login starts SSO with the identity provider, /logout starts SLO.\n" +
					"Identity provider: /SAML/IdP/InitiateSingleSignOn starts SSO to the service provider, /SAML/IdP/InitiateSingleLogout starts SLO.\n");

				// Service provider: SP-initiated SSO and SLO through the SAML authentication handler.
				endpoints.MapGet("/login", () => Results.Challenge(new AuthenticationProperties { RedirectUri = "/" }, ["SAML"]));
				endpoints.MapGet("/logout", () => Results.SignOut(new AuthenticationProperties { RedirectUri = "/" }, ["SAML"]));

				// Identity provider: the local login and logout pages the SAML middleware sends the user to.
				endpoints.MapGet("/idp/login", async (HttpContext context, string? returnUrl) =>
				{
					var identity = new ClaimsIdentity([new Claim(ClaimTypes.Name, "user@127.0.0.1")], CookieAuthenticationDefaults.AuthenticationScheme);

					await context.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(identity));

					return Results.LocalRedirect(returnUrl ?? "/");
				});

				endpoints.MapGet("/idp/logout", async (HttpContext context, string? returnUrl) =>
				{
					await context.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);

					return Results.LocalRedirect(returnUrl ?? "/");
				});
			});
		}

		/// <summary>
		/// Creates the self-signed certificates the configuration names, unless they exist:
		/// each local certificate with its private key, and its public part as the partner's certificate.
		/// </summary>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		private static void CreateCertificates(SamlConfiguration samlConfiguration)
		{
			CreateCertificate(samlConfiguration.LocalServiceProviderConfiguration.LocalCertificates[0], samlConfiguration.PartnerServiceProviderConfigurations[0].PartnerCertificates[0]);
			CreateCertificate(samlConfiguration.LocalIdentityProviderConfiguration.LocalCertificates[0], samlConfiguration.PartnerIdentityProviderConfigurations[0].PartnerCertificates[0]);
		}

		private static void CreateCertificate(Certificate localCertificate, Certificate partnerCertificate)
		{
			if (File.Exists(localCertificate.FileName) && File.Exists(partnerCertificate.FileName))
			{
				return;
			}

			using var rsa = RSA.Create(2048);
			var request = new CertificateRequest($"CN={Path.GetFileNameWithoutExtension(localCertificate.FileName)}.saml2host", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));

			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localCertificate.FileName))!);
			File.WriteAllBytes(localCertificate.FileName, certificate.Export(X509ContentType.Pfx, localCertificate.Password));
			File.WriteAllBytes(partnerCertificate.FileName, certificate.Export(X509ContentType.Cert));
		}
	}
}
