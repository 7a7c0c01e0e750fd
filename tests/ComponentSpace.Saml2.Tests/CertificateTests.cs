/*
 * Builds test hosts and certificates and uses them to check certificate loading, selection and
 * validation. JoinedServices registers configuration, logging and AddSaml in a plain service
 * collection. Its Request and Post helpers set a fake HTTPS request as the accessor's current
 * context so SAML services read it, and ResponseText and ResponseCookies read back what was
 * written. LoopbackPartner starts a real web host on a free loopback port that runs one handler
 * for every request. SelfSignedCertificates makes RSA certificates and writes them as password PFX
 * or public-only CER files in fresh temporary folders.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ComponentSpace.Saml2.Certificates;
using ComponentSpace.Saml2.Configuration;
using ComponentSpace.Saml2.Exceptions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

/// <summary>
/// The services as a host registers them: configuration, logging and AddSaml.
/// </summary>
internal static class JoinedServices
{
	/// <summary>
	/// Settings become an in-memory IConfiguration, and configureServices runs after AddSaml, so
	/// options it configures are applied after any that AddSaml sets up. The caller disposes the
	/// returned provider.
	/// </summary>
	public static ServiceProvider Build(Action<SamlConfigurations>? configureSaml = null, IDictionary<string, string?>? settings = null, Action<IServiceCollection>? configureServices = null)
	{
		var services = new ServiceCollection();

		// An empty dictionary still yields an IConfiguration, which the certificate loader takes
		// in its constructor.
		services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(settings ?? new Dictionary<string, string?>()).Build());
		services.AddLogging();
		services.AddSaml(configureSaml ?? (_ => { }));
		configureServices?.Invoke(services);

		return services.BuildServiceProvider();
	}

	/// <summary>
	/// Makes a request the current HTTP context, as the host does for each request.
	/// </summary>
	public static DefaultHttpContext Request(IServiceProvider serviceProvider, string method = "GET", string? queryString = null, string? cookie = null)
	{
		// RequestServices points at the same provider, so code resolving from the context sees the
		// same registrations.
		var httpContext = new DefaultHttpContext { RequestServices = serviceProvider };

		httpContext.Request.Method = method;
		httpContext.Request.Scheme = "https";
		httpContext.Request.Host = new HostString("sp.example.com");
		// A non-empty query string must start with '?', as QueryString requires; null leaves it
		// empty.
		httpContext.Request.QueryString = new QueryString(queryString);
		// A MemoryStream body lets ResponseText cast it and read back what was written.
		httpContext.Response.Body = new MemoryStream();

		if (cookie != null)
		{
			httpContext.Request.Headers.Cookie = cookie;
		}

		// Setting the accessor makes this the request that services reading IHttpContextAccessor
		// see.
		serviceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = httpContext;

		return httpContext;
	}

	/// <summary>
	/// Makes a form post the current HTTP context.
	/// </summary>
	public static DefaultHttpContext Post(IServiceProvider serviceProvider, IDictionary<string, string> form)
	{
		var httpContext = Request(serviceProvider, "POST");
		// Pairs are URL-encoded, so RelayState "a b" becomes RelayState=a+b.
		var content = new FormUrlEncodedContent(form).ReadAsStringAsync().Result;

		// Without this content type the request's form reader does not treat the body as a form.
		httpContext.Request.ContentType = "application/x-www-form-urlencoded";
		httpContext.Request.Body = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content));

		return httpContext;
	}

	public static string ResponseText(HttpContext httpContext)
	{
		return System.Text.Encoding.UTF8.GetString(((MemoryStream)httpContext.Response.Body).ToArray());
	}

	/// <summary>
	/// The name=value pairs of the response's Set-Cookie headers, as a Cookie request header.
	/// </summary>
	public static string ResponseCookies(HttpContext httpContext)
	{
		// Each header such as "sid=abc; path=/; secure" is cut at its first ';' to "sid=abc", and
		// the pairs are joined with "; ", the form Request takes as its cookie argument; no
		// cookies gives an empty string.
		return string.Join("; ", httpContext.Response.Headers.SetCookie.Select(c => c!.Split(';')[0]));
	}
}

/// <summary>
/// The partner provider: a web host with AddSaml on 127.0.0.1.
/// </summary>
internal static class LoopbackPartner
{
	/// <summary>
	/// The handler answers every request; the returned app is already listening and the caller must
	/// stop and dispose it.
	/// </summary>
	public static async Task<WebApplication> StartAsync(RequestDelegate handler)
	{
		var builder = WebApplication.CreateSlimBuilder();

		// Port 0 lets the system pick a free port, so the bound address is known only once the app
		// has started.
		builder.WebHost.UseUrls("http://127.0.0.1:0");
		builder.Logging.ClearProviders();
		builder.Services.AddSaml();

		var app = builder.Build();

		app.Run(handler);
		// StartAsync returns once the server is listening, unlike the blocking
		// WebApplication.Run().
		await app.StartAsync();

		return app;
	}
}

/// <summary>
/// Self-signed certificates made for the tests, and their files.
/// </summary>
internal static class SelfSignedCertificates
{
	/// <summary>
	/// By default the certificate became valid yesterday and lasts a year, so it is valid now;
	/// tests pass other dates to get expired or future certificates.
	/// </summary>
	public static X509Certificate2 Create(string subjectName = "CN=saml-test", DateTimeOffset? notBefore = null, DateTimeOffset? notAfter = null)
	{
		using var rsa = RSA.Create(2048);

		var certificateRequest = new CertificateRequest(subjectName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

		using var certificate = certificateRequest.CreateSelfSigned(notBefore ?? DateTimeOffset.UtcNow.AddDays(-1), notAfter ?? DateTimeOffset.UtcNow.AddYears(1));

		// Reloading from a PFX export gives a certificate with its own exportable copy of the
		// private key, independent of the RSA object and certificate disposed here, so WritePfx
		// can export it again with a password.
		return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.Exportable);
	}

	public static string NewDirectory()
	{
		// A GUID in the folder name keeps tests from sharing files.
		var directory = Path.Combine(Path.GetTempPath(), "saml2-tests-" + Guid.NewGuid().ToString("N"));

		Directory.CreateDirectory(directory);

		return directory;
	}

	/// <summary>
	/// The PFX carries the private key under the given password, which the test then sets as
	/// Certificate.Password.
	/// </summary>
	public static string WritePfx(X509Certificate2 certificate, string directory, string password)
	{
		var fileName = Path.Combine(directory, Guid.NewGuid().ToString("N") + ".pfx");

		File.WriteAllBytes(fileName, certificate.Export(X509ContentType.Pfx, password));

		return fileName;
	}

	/// <summary>
	/// A CER file holds only the DER public certificate, so what is loaded from it has no private
	/// key.
	/// </summary>
	public static string WriteCer(X509Certificate2 certificate, string directory)
	{
		var fileName = Path.Combine(directory, Guid.NewGuid().ToString("N") + ".cer");

		File.WriteAllBytes(fileName, certificate.Export(X509ContentType.Cert));

		return fileName;
	}

	/// <summary>
	/// Base64 of the DER certificate, the form given in Certificate.String and wrapped into PEM in
	/// a later test.
	/// </summary>
	public static string Base64(X509Certificate2 certificate)
	{
		return Convert.ToBase64String(certificate.Export(X509ContentType.Cert));
	}
}

public class CertificateTests
{
	// The certificate manager loads the configured certificates through the cached loader and the validators.
	[Fact]
	public async Task CertificateManagerLoadsLocalAndPartnerCertificates()
	{
		// The local certificate comes from a password PFX file and the partner's from a Base64
		// string, so both load paths are used.
		var directory = SelfSignedCertificates.NewDirectory();
		using var localCertificate = SelfSignedCertificates.Create("CN=idp");
		using var partnerCertificate = SelfSignedCertificates.Create("CN=sp");
		var localFileName = SelfSignedCertificates.WritePfx(localCertificate, directory, "password");

		using var serviceProvider = JoinedServices.Build();
		var certificateManager = serviceProvider.GetRequiredService<ICertificateManager>();

		var local = new LocalIdentityProviderConfiguration
		{
			Name = "https://idp.example.com",
			LocalCertificates = [new Certificate { FileName = localFileName, Password = "password" }]
		};
		var partner = new PartnerServiceProviderConfiguration
		{
			Name = "https://sp.example.com",
			PartnerCertificates = [new Certificate { String = SelfSignedCertificates.Base64(partnerCertificate) }]
		};

		var signatureCertificates = await certificateManager.GetLocalIdentityProviderSignatureCertificatesAsync(local, partner);
		var partnerCertificates = await certificateManager.GetPartnerServiceProviderSignatureCertificatesAsync(partner);

		Assert.Equal(localCertificate.Thumbprint, Assert.Single(signatureCertificates).Thumbprint);
		// The local certificate must come back with its private key, loaded from the PFX.
		Assert.True(signatureCertificates[0].HasPrivateKey);
		Assert.Equal(partnerCertificate.Thumbprint, Assert.Single(partnerCertificates).Thumbprint);
	}

	[Fact]
	public async Task CertificateManagerSelectsByUseAndNeedsPrivateKeysForLocalCertificates()
	{
		using var signing = SelfSignedCertificates.Create("CN=signing");
		using var encryption = SelfSignedCertificates.Create("CN=encryption");
		using var publicOnly = SelfSignedCertificates.Create("CN=public-only");
		var directory = SelfSignedCertificates.NewDirectory();

		using var serviceProvider = JoinedServices.Build();
		var certificateManager = serviceProvider.GetRequiredService<ICertificateManager>();

		var local = new LocalServiceProviderConfiguration
		{
			Name = "https://sp.example.com",
			LocalCertificates =
			[
				new Certificate { FileName = SelfSignedCertificates.WritePfx(signing, directory, "p"), Password = "p", Use = "Signature" },
				new Certificate { FileName = SelfSignedCertificates.WritePfx(encryption, directory, "p"), Password = "p", Use = "Encryption" },
				new Certificate { FileName = SelfSignedCertificates.WriteCer(publicOnly, directory) }
			]
		};
		var partner = new PartnerIdentityProviderConfiguration
		{
			Name = "https://idp.example.com",
			LocalCertificates = [new Certificate { FileName = SelfSignedCertificates.WritePfx(encryption, directory, "q"), Password = "q" }]
		};

		// The partner is passed as null, and the test expects signature selection not to read it.
		var signatureCertificates = await certificateManager.GetLocalServiceProviderSignatureCertificatesAsync(local, null!);
		var encryptionCertificates = await certificateManager.GetLocalServiceProviderEncryptionCertificatesAsync(local, partner);

		// The certificate without a private key is left out; the partner's own local certificates come first.
		Assert.Equal(signing.Thumbprint, Assert.Single(signatureCertificates).Thumbprint);
		// Two entries with one thumbprint: the certificate from the partner's file and from the
		// local Encryption entry are both kept, while the Signature entry and the public-only CER
		// are not returned.
		Assert.Equal([encryption.Thumbprint, encryption.Thumbprint], encryptionCertificates.Select(c => c.Thumbprint));

		// "Sign" is not a use the manager accepts, and the test expects a configuration exception
		// rather than the entry being skipped.
		local.LocalCertificates[0].Use = "Sign";
		await Assert.ThrowsAsync<SamlConfigurationException>(() => certificateManager.GetLocalServiceProviderSignatureCertificatesAsync(local, null!));
	}

	[Fact]
	public async Task ValidatorRefusesCertificatesOutsideTheirValidityUnlessTheCheckIsOff()
	{
		// Validity ended a year ago; the next certificate only becomes valid a year from now.
		using var expired = SelfSignedCertificates.Create("CN=expired", DateTimeOffset.UtcNow.AddYears(-2), DateTimeOffset.UtcNow.AddYears(-1));
		using var notYetValid = SelfSignedCertificates.Create("CN=future", DateTimeOffset.UtcNow.AddYears(1), DateTimeOffset.UtcNow.AddYears(2));
		using var valid = SelfSignedCertificates.Create();

		using var serviceProvider = JoinedServices.Build();
		var validators = serviceProvider.GetRequiredService<CertificateValidators>();

		// The default validators check both ends of the validity period.
		Assert.False(validators.Validate(expired));
		Assert.False(validators.Validate(notYetValid));
		Assert.True(validators.Validate(valid));

		// An invalid partner certificate is dropped rather than used.
		var partner = new PartnerIdentityProviderConfiguration { Name = "idp", PartnerCertificates = [new Certificate { String = SelfSignedCertificates.Base64(expired) }] };
		// The result is an empty list, not an exception.
		Assert.Empty(await serviceProvider.GetRequiredService<ICertificateManager>().GetPartnerIdentityProviderSignatureCertificatesAsync(partner));

		// Turning off only the not-after check lets the expired certificate pass while the
		// not-yet-valid one still fails.
		using var lenientServiceProvider = JoinedServices.Build(configureServices: services => services.Configure<CertificateValidationOptions>(o => o.EnableNotAfterCheck = false));
		Assert.True(lenientServiceProvider.GetRequiredService<CertificateValidators>().Validate(expired));
		Assert.False(lenientServiceProvider.GetRequiredService<CertificateValidators>().Validate(notYetValid));
	}

	[Fact]
	public void ChainCheckRefusesCertificatesFromAnUntrustedIssuerButNotSelfSignedOnes()
	{
		using var issuerKey = RSA.Create(2048);
		var issuerRequest = new CertificateRequest("CN=untrusted-ca", issuerKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
		// The basic constraints extension marks the issuer as a CA, which
		// CertificateRequest.Create checks before signing with it.
		issuerRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
		using var issuer = issuerRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));

		using var leafKey = RSA.Create(2048);
		// The leaf is valid for a month from an hour ago, inside the issuer's period, has serial
		// bytes 1, 2, 3, 4 and carries no private key.
		using var leaf = new CertificateRequest("CN=leaf", leafKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
			.Create(issuer, DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddMonths(1), [1, 2, 3, 4]);

		using var serviceProvider = JoinedServices.Build(configureServices: services => services.Configure<CertificateValidationOptions>(o =>
		{
			o.EnableChainCheck = true;
			// Revocation checking is off, since certificates made here publish no revocation data.
			o.RevocationMode = X509RevocationMode.NoCheck;
		}));
		var validators = serviceProvider.GetRequiredService<CertificateValidators>();

		// The leaf's chain ends at an issuer the machine does not trust, so it fails; the
		// self-signed issuer itself is expected to pass.
		Assert.False(validators.Validate(leaf));
		Assert.True(validators.Validate(issuer));

		using var defaultServiceProvider = JoinedServices.Build();
		// With default options the chain is not checked and the leaf passes.
		Assert.True(defaultServiceProvider.GetRequiredService<CertificateValidators>().Validate(leaf));
	}

	[Fact]
	public async Task StoreCertificatesAreFoundByThumbprintSerialNumberOrSubject()
	{
		// A unique subject keeps the subject lookup from matching other certificates in the user's
		// store.
		var subjectName = "CN=store-" + Guid.NewGuid().ToString("N");
		using var certificate = SelfSignedCertificates.Create(subjectName);
		using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);

		store.Open(OpenFlags.ReadWrite);
		// The certificate goes into the current user's personal store, and the finally block
		// removes it whatever the asserts do.
		store.Add(certificate);

		try
		{
			using var serviceProvider = JoinedServices.Build();
			var certificateManager = serviceProvider.GetRequiredService<ICertificateManager>();

			// Thumbprints and serial numbers are often copied with spaces between the bytes.
			var spacedThumbprint = string.Join(" ", certificate.Thumbprint.Chunk(2).Select(c => new string(c)));
			// The thumbprint is given lower-case and spaced, and must still match.
			var partner = new PartnerIdentityProviderConfiguration
			{
				Name = "idp",
				PartnerCertificates =
				[
					new Certificate { StoreLocation = "CurrentUser", Thumbprint = spacedThumbprint.ToLowerInvariant() },
					new Certificate { StoreLocation = "CurrentUser", SerialNumber = certificate.SerialNumber },
					new Certificate { StoreLocation = "CurrentUser", SubjectName = subjectName }
				]
			};

			var certificates = await certificateManager.GetPartnerIdentityProviderSignatureCertificatesAsync(partner);

			// Each of the three entries loads one copy of the same certificate.
			Assert.Equal(3, certificates.Count);
			Assert.All(certificates, c => Assert.Equal(certificate.Thumbprint, c.Thumbprint));

			// A thumbprint that matches nothing throws, whereas a certificate with invalid dates
			// is only dropped.
			partner.PartnerCertificates = [new Certificate { StoreLocation = "CurrentUser", Thumbprint = "00" }];
			await Assert.ThrowsAsync<SamlCertificateException>(() => certificateManager.GetPartnerIdentityProviderSignatureCertificatesAsync(partner));

			// A store location with no thumbprint, serial number or subject also throws.
			partner.PartnerCertificates = [new Certificate { StoreLocation = "CurrentUser" }];
			await Assert.ThrowsAsync<SamlCertificateException>(() => certificateManager.GetPartnerIdentityProviderSignatureCertificatesAsync(partner));
		}
		finally
		{
			store.Remove(certificate);
		}
	}

	[Fact]
	public async Task CachedLoaderServesAFileAgainAfterItIsGone()
	{
		using var certificate = SelfSignedCertificates.Create();
		var fileName = SelfSignedCertificates.WritePfx(certificate, SelfSignedCertificates.NewDirectory(), "secret");

		using var serviceProvider = JoinedServices.Build();

		// The first load comes through the resolved loader; after the file is deleted, a second
		// resolution must still return the certificate with its private key.
		using var first = await serviceProvider.GetRequiredService<ICertificateLoader>().LoadCertificateFromFileAsync(fileName, "secret");
		File.Delete(fileName);
		using var second = await serviceProvider.GetRequiredService<ICertificateLoader>().LoadCertificateFromFileAsync(fileName, "secret");

		Assert.Equal(certificate.Thumbprint, second!.Thumbprint);
		Assert.True(second.HasPrivateKey);

		// Without the cache, the file is gone.
		var loader = new CertificateLoader(serviceProvider.GetRequiredService<IConfiguration>(), serviceProvider.GetRequiredService<ILoggerFactory>());
		await Assert.ThrowsAsync<SamlCertificateException>(() => loader.LoadCertificateFromFileAsync(fileName, "secret"));
	}

	[Fact]
	public async Task LoaderReadsPemStringsAndConfigurationKeysAndRefusesBadInput()
	{
		using var certificate = SelfSignedCertificates.Create();
		// Wrapping the Base64 DER in PEM markers gives a PEM string.
		var pem = "-----BEGIN CERTIFICATE-----\n" + SelfSignedCertificates.Base64(certificate) + "\n-----END CERTIFICATE-----\n";

		// The configuration key Certificates:Idp holds the PEM, for LoadCertificateFromKeyAsync to
		// read.
		using var serviceProvider = JoinedServices.Build(settings: new Dictionary<string, string?> { ["Certificates:Idp"] = pem });
		var loader = serviceProvider.GetRequiredService<ICertificateLoader>();

		Assert.Equal(certificate.Thumbprint, (await loader.LoadCertificateFromStringAsync(pem))!.Thumbprint);
		Assert.Equal(certificate.Thumbprint, (await loader.LoadCertificateFromKeyAsync("Certificates:Idp"))!.Thumbprint);

		// A missing key, text that is not a certificate and a wrong PFX password each throw
		// SamlCertificateException.
		await Assert.ThrowsAsync<SamlCertificateException>(() => loader.LoadCertificateFromKeyAsync("Certificates:Missing"));
		await Assert.ThrowsAsync<SamlCertificateException>(() => loader.LoadCertificateFromStringAsync("not a certificate"));

		var fileName = SelfSignedCertificates.WritePfx(certificate, SelfSignedCertificates.NewDirectory(), "right");
		await Assert.ThrowsAsync<SamlCertificateException>(() => loader.LoadCertificateFromFileAsync(fileName, "wrong"));
	}
}
