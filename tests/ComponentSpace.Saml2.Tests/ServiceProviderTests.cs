using System.Net;
using ComponentSpace.Saml2.Exceptions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

/// <summary>
/// The service provider (ISamlServiceProvider) as the host registers it.
/// </summary>
public class ServiceProviderTests
{
	[Fact]
	public async Task TheServiceProviderOfARequestEndsAtTheLicenceCheck()
	{
		using var host = await TestHostFactory.StartAsync();

		// The step before: the host answers, with no user logged in.
		Assert.Contains("(not logged in)", await (await new TestBrowser(host).GetAsync("/")).Content.ReadAsStringAsync());

		using var scope = host.Services.CreateScope();

		scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };

		var exception = Assert.Throws<TypeInitializationException>(() => scope.ServiceProvider.GetRequiredService<ISamlServiceProvider>());

		Assert.IsType<SamlLicenseException>(exception.InnerException);
	}
}
