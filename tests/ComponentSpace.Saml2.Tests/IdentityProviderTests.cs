using System.Net;
using ComponentSpace.Saml2.Exceptions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

/// <summary>
/// The identity provider (ISamlIdentityProvider) as the host registers it.
/// </summary>
public class IdentityProviderTests
{
	[Fact]
	public async Task TheIdentityProviderOfALoggedInUserEndsAtTheLicenceCheck()
	{
		using var host = await TestHostFactory.StartAsync();
		var browser = new TestBrowser(host);

		// The step before: the user logs in at the identity provider.
		Assert.Equal(HttpStatusCode.Redirect, (await browser.GetAsync("/idp/login")).StatusCode);
		Assert.Contains("user@127.0.0.1", await (await browser.GetAsync("/")).Content.ReadAsStringAsync());

		// The identity provider of a request to the host.
		using var scope = host.Services.CreateScope();

		scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };

		var exception = Assert.Throws<TypeInitializationException>(() => scope.ServiceProvider.GetRequiredService<ISamlIdentityProvider>());

		Assert.IsType<SamlLicenseException>(exception.InnerException);
	}
}
