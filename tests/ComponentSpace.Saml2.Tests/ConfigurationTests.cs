/*
 * Exercises SAML configuration from several sides. It covers a started test host's appsettings
 * bound through AddSaml, a deserialize and serialize round trip whose result then feeds AddSaml
 * from code, in-memory JSON that overrides defaults, and direct SamlConfigurationResolver lookups
 * by configuration and partner name. The Configuration and Resolver helpers build small in-memory
 * configurations and wrap them in a StaticOptionsMonitor, so a resolver can be made without a
 * host. The cached-resolver test registers LookupCounter and CountingConfigurationResolver as
 * services to count how many lookups reach the underlying resolver.
 */
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ComponentSpace.Saml2.Configuration;
using ComponentSpace.Saml2.Configuration.Resolver;
using ComponentSpace.Saml2.Configuration.Serialization;
using ComponentSpace.Saml2.Exceptions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

/// <summary>
/// Registration and configuration (AddSaml, appsettings JSON, the serializer and deserializer, the resolvers).
/// </summary>
public class ConfigurationTests
{
	/// <summary>
	/// Built from AppContext.BaseDirectory, so the path does not depend on the process's current
	/// working directory.
	/// </summary>
	private static readonly string AppSettingsFile = Path.Combine(AppContext.BaseDirectory, "appsettings.json");

	[Fact]
	public async Task TheHostBindsItsAppSettingsThroughAddSamlAndResolvesEachProvider()
	{
		// The using declaration disposes the host when the test method ends, after the certificate
		// checks below.
		using var host = await TestHostFactory.StartAsync();

		var resolver = host.Services.GetRequiredService<ISamlConfigurationResolver>();
		var nameResolver = host.Services.GetRequiredService<ISamlConfigurationNameResolver>();

		// One host is both a local service provider and a local identity provider, so both checks
		// hold.
		Assert.True(await resolver.IsLocalServiceProviderAsync());
		Assert.True(await resolver.IsLocalIdentityProviderAsync());

		var localServiceProvider = await resolver.GetLocalServiceProviderConfigurationAsync();

		Assert.Equal("http://127.0.0.1:5080/sp", localServiceProvider.Name);
		Assert.False(localServiceProvider.ResolveToHttps);
		Assert.Equal("http://127.0.0.1:5080/SAML/IdP/SingleSignOnService", (await resolver.GetLocalIdentityProviderConfigurationAsync()).SingleSignOnServiceUrl);

		// The partner is found by its name whatever the case; what the JSON leaves out keeps its default.
		var partnerIdentityProvider = await resolver.GetPartnerIdentityProviderConfigurationAsync(partnerName: "HTTP://127.0.0.1:5080/IDP");

		// The file name is kept as the configuration gave it, a relative path, not expanded to a
		// full path.
		Assert.Equal("certificates/idp.cer", partnerIdentityProvider.PartnerCertificates[0].FileName);
		Assert.True(partnerIdentityProvider.SignAuthnRequest);
		Assert.Equal(TimeSpan.FromMinutes(3), partnerIdentityProvider.ClockSkew);
		// Only one partner service provider is configured, which is why
		// GetPartnerServiceProviderConfigurationAsync is called below without a partner name.
		Assert.Equal(["http://127.0.0.1:5080/sp"], await resolver.GetPartnerServiceProviderNamesAsync());
		// The issuer name maps to the identically spelled partner identity provider name.
		Assert.Equal("http://127.0.0.1:5080/idp", await nameResolver.GetPartnerIdentityProviderNameAsync(issuerName: "http://127.0.0.1:5080/idp"));

		// The host made the certificate files its configuration names: the local one with its key, the partner's public part.
		var localCertificate = localServiceProvider.LocalCertificates[0];
		// Loading as PKCS#12 with the configured password gives access to the private key, which
		// HasPrivateKey then confirms.
		using var certificate = X509CertificateLoader.LoadPkcs12FromFile(localCertificate.FileName, localCertificate.Password);
		using var partnerCertificate = X509CertificateLoader.LoadCertificateFromFile((await resolver.GetPartnerServiceProviderConfigurationAsync()).PartnerCertificates[0].FileName);

		Assert.True(certificate.HasPrivateKey);
		// Equal thumbprints show that the host's partner service provider certificate is the
		// public half of its own local service provider certificate.
		Assert.Equal(certificate.Thumbprint, partnerCertificate.Thumbprint);
	}

	[Fact]
	public async Task TheSerializedConfigurationReadsBackAndServesAddSamlFromCode()
	{
		// Reads the "SAML" section of the appsettings file into SamlConfigurations.
		var samlConfigurations = ConfigurationDeserializer.Deserialize(AppSettingsFile, "SAML");
		var json = ConfigurationSerializer.Serialize(samlConfigurations);
		// GetTempFileName creates an empty file, which the next step overwrites with the
		// serialized JSON.
		var fileName = Path.GetTempFileName();

		File.WriteAllText(fileName, json);

		var readBack = ConfigurationDeserializer.Deserialize(fileName, "SAML");

		// Deleted before the assertions so that a failing assertion does not leave the temporary
		// file behind.
		File.Delete(fileName);

		// Comparing the two serialized texts rather than the objects shows that a serialize,
		// deserialize, serialize cycle is stable.
		Assert.Equal(json, ConfigurationSerializer.Serialize(readBack));
		Assert.Contains("\"$schema\"", json);
		// The serializer writes a $schema property and leaves SingleLogoutServiceBinding out of
		// this output.
		Assert.DoesNotContain("SingleLogoutServiceBinding", json);

		// The configurations that were read back are assigned in code, so no IConfiguration
		// section is involved in this registration.
		using var serviceProvider = new ServiceCollection().AddLogging().AddSaml(configurations => configurations.Configurations = readBack.Configurations).BuildServiceProvider();

		var resolver = serviceProvider.GetRequiredService<ISamlConfigurationResolver>();

		Assert.Equal("http://127.0.0.1:5080/idp", (await resolver.GetLocalIdentityProviderConfigurationAsync()).Name);

		// Written out for the log, the passwords are masked.
		Assert.Contains("\"Password\": \"********\"", resolver.ToString());
		Assert.DoesNotContain("\"password\"", resolver.ToString());
	}

	[Fact]
	public async Task JsonSettingsOverrideTheDefaultsTheyName()
	{
		// A raw string literal: its common leading indentation is stripped, and the quotes need no
		// escaping.
		const string json = """
			{ "SAML": { "Configurations": [ { "Name": "one",
				"PartnerIdentityProviderConfigurations": [ { "Name": "idp", "SignAuthnRequest": false, "ClockSkew": "00:10:00",
					"RequestedAuthnContexts": [ "urn:oasis:names:tc:SAML:2.0:ac:classes:Password" ] } ] } ] } }
			""";
		// The JSON comes from a memory stream, so the test needs no file on disk.
		var configuration = new ConfigurationBuilder().AddJsonStream(new MemoryStream(Encoding.UTF8.GetBytes(json))).Build();

		using var serviceProvider = new ServiceCollection().AddLogging().AddSaml(configuration.GetSection("SAML")).BuildServiceProvider();

		// With a single configuration holding a single partner, neither a configuration name nor a
		// partner name is needed.
		var partner = await serviceProvider.GetRequiredService<ISamlConfigurationResolver>().GetPartnerIdentityProviderConfigurationAsync();

		Assert.False(partner.SignAuthnRequest);
		// The binder parses "00:10:00" as a TimeSpan of 10 minutes, replacing the default.
		Assert.Equal(TimeSpan.FromMinutes(10), partner.ClockSkew);
		Assert.Equal(["urn:oasis:names:tc:SAML:2.0:ac:classes:Password"], partner.RequestedAuthnContexts);
		// The JSON does not name WantAssertionOrResponseSigned, so it keeps its default of true.
		Assert.True(partner.WantAssertionOrResponseSigned);
	}

	[Fact]
	public async Task SeveralConfigurationsAreChosenByName()
	{
		// "first" has one partner identity provider, idp-a, and "second" has two, idp-b and idp-c.
		var resolver = Resolver(Configuration("first", "idp-a"), Configuration("second", "idp-b", "idp-c"));

		// Within "first" the only partner is returned without a partner name; "second" needs one
		// because it holds two partners.
		Assert.Equal("idp-a", (await resolver.GetPartnerIdentityProviderConfigurationAsync("first")).Name);
		Assert.Equal("idp-c", (await resolver.GetPartnerIdentityProviderConfigurationAsync("second", "idp-c")).Name);
		Assert.Equal(["idp-b", "idp-c"], await resolver.GetPartnerIdentityProviderNamesAsync("second"));

		// With two configurations, leaving out the configuration name is refused, just as an
		// unknown name is.
		await Assert.ThrowsAsync<SamlConfigurationException>(() => resolver.GetPartnerIdentityProviderConfigurationAsync());
		await Assert.ThrowsAsync<SamlConfigurationException>(() => resolver.GetPartnerIdentityProviderConfigurationAsync("third"));
	}

	[Fact]
	public async Task PartnersAndLocalProvidersThatAreNotConfiguredAreRefused()
	{
		// Only a local service provider and partner identity providers are configured; there is no
		// local identity provider and no partner service provider.
		var resolver = Resolver(Configuration("only", "idp-a", "idp-b"));

		Assert.False(await resolver.IsLocalIdentityProviderAsync());
		await Assert.ThrowsAsync<SamlConfigurationException>(() => resolver.GetLocalIdentityProviderConfigurationAsync());

		// Two partners: the name must be given, and must be one of them.
		await Assert.ThrowsAsync<SamlConfigurationException>(() => resolver.GetPartnerIdentityProviderConfigurationAsync());
		await Assert.ThrowsAsync<SamlConfigurationException>(() => resolver.GetPartnerIdentityProviderConfigurationAsync(partnerName: "idp-c"));
		// No partner service providers exist at all, so even the parameterless lookup fails.
		await Assert.ThrowsAsync<SamlConfigurationException>(() => resolver.GetPartnerServiceProviderConfigurationAsync());

		// A resolver with no configurations at all refuses even the local service provider.
		await Assert.ThrowsAsync<SamlConfigurationException>(() => Resolver().GetLocalServiceProviderConfigurationAsync());
	}

	[Fact]
	public async Task TheCachedResolverAsksTheHostsResolverOncePerLookup()
	{
		// One LookupCounter instance is shared, through its singleton registration, with the
		// CountingConfigurationResolver the container builds.
		var counter = new LookupCounter();
		var services = new ServiceCollection().AddLogging()
			.AddSaml(configurations => configurations.Configurations = [Configuration("only", "idp-a", "idp-b")])
			.AddSingleton(counter);

		// Wraps CountingConfigurationResolver in SamlCachedConfigurationResolver, which becomes
		// the registered ISamlConfigurationResolver, as the type check confirms.
		services.AddCachedConfigurationResolver<CountingConfigurationResolver>();

		using var serviceProvider = services.BuildServiceProvider();

		var resolver = serviceProvider.GetRequiredService<ISamlConfigurationResolver>();

		Assert.IsType<SamlCachedConfigurationResolver>(resolver);
		Assert.Equal("idp-b", (await resolver.GetPartnerIdentityProviderConfigurationAsync(partnerName: "idp-b")).Name);
		// Resolving the service again and asking for idp-b a second time is served from the cache.
		// The count goes idp-b 1, idp-b still 1, idp-a 2.
		Assert.Equal("idp-b", (await serviceProvider.GetRequiredService<ISamlConfigurationResolver>().GetPartnerIdentityProviderConfigurationAsync(partnerName: "idp-b")).Name);
		Assert.Equal("idp-a", (await resolver.GetPartnerIdentityProviderConfigurationAsync(partnerName: "idp-a")).Name);
		Assert.Equal(2, counter.Count);
	}

	/// <summary>
	/// Builds a configuration whose local service provider is named after it; for example, "first"
	/// gets "first-sp", with one partner identity provider per given name.
	/// </summary>
	private static SamlConfiguration Configuration(string name, params string[] partnerIdentityProviderNames)
	{
		return new SamlConfiguration
		{
			Name = name,
			LocalServiceProviderConfiguration = new LocalServiceProviderConfiguration { Name = name + "-sp" },
			PartnerIdentityProviderConfigurations = partnerIdentityProviderNames.Select(p => new PartnerIdentityProviderConfiguration { Name = p }).ToList()
		};
	}

	/// <summary>
	/// Constructs the resolver directly around a fixed options monitor, bypassing dependency
	/// injection.
	/// </summary>
	private static SamlConfigurationResolver Resolver(params SamlConfiguration[] configurations)
	{
		return new SamlConfigurationResolver(new StaticOptionsMonitor(new SamlConfigurations { Configurations = configurations.ToList() }));
	}

	/// <summary>
	/// Returns the same SamlConfigurations for every options name and never reports changes, so the
	/// resolver sees a frozen configuration.
	/// </summary>
	private sealed class StaticOptionsMonitor(SamlConfigurations value) : IOptionsMonitor<SamlConfigurations>
	{
		public SamlConfigurations CurrentValue => value;

		public SamlConfigurations Get(string? name) => value;

		public IDisposable? OnChange(Action<SamlConfigurations, string?> listener) => null;
	}

	/// <summary>
	/// Count is a public field rather than a property, so Interlocked.Increment can take it by ref.
	/// </summary>
	public sealed class LookupCounter
	{
		public int Count;
	}

	/// <summary>
	/// Overrides only the partner identity provider lookup, so only that lookup is counted; every
	/// other lookup goes straight to the base resolver.
	/// </summary>
	public sealed class CountingConfigurationResolver(IOptionsMonitor<SamlConfigurations> samlConfigurations, LookupCounter counter) : SamlConfigurationResolver(samlConfigurations)
	{
		public override Task<PartnerIdentityProviderConfiguration> GetPartnerIdentityProviderConfigurationAsync(string? configurationName = null, string? partnerName = null)
		{
			// The increment is atomic, so concurrent lookups cannot lose counts.
			Interlocked.Increment(ref counter.Count);
			return base.GetPartnerIdentityProviderConfigurationAsync(configurationName, partnerName);
		}
	}
}
