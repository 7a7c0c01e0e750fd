/*
 * Exercises the replay ID cache and the artifact cache as resolved from a host-style service
 * provider, expecting state written through one resolved instance to be seen through another.
 */
using ComponentSpace.Saml2.Cache;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

public class CacheTests
{
	// The ID cache reports a replayed ID; the artifact cache hands out each artifact's message once.
	[Fact]
	public async Task IDCacheDetectsReplayAndArtifactCacheResolvesOnce()
	{
		using var serviceProvider = JoinedServices.Build();
		var idCache = serviceProvider.GetRequiredService<IIDCache>();
		var artifactCache = serviceProvider.GetRequiredService<IArtifactCache>();
		var id = "_" + Guid.NewGuid().ToString("N");

		// AddAsync returns false for an ID it has not seen; the second call, through a freshly
		// resolved instance, must report the replay.
		Assert.False(await idCache.AddAsync(id, DateTime.UtcNow.AddMinutes(5)));
		Assert.True(await serviceProvider.GetRequiredService<IIDCache>().AddAsync(id, DateTime.UtcNow.AddMinutes(5)));

		await artifactCache.AddAsync("AAQAAA==", "<samlp:Response/>", DateTime.UtcNow.AddMinutes(1));

		Assert.Equal("<samlp:Response/>", await serviceProvider.GetRequiredService<IArtifactCache>().RemoveAsync("AAQAAA=="));
		// The first RemoveAsync returned the message, so a second one finds nothing.
		Assert.Null(await artifactCache.RemoveAsync("AAQAAA=="));
	}

	[Fact]
	public async Task RemovedIDsMayBeAddedAgain()
	{
		using var serviceProvider = JoinedServices.Build();
		var idCache = serviceProvider.GetRequiredService<IIDCache>();

		await idCache.AddAsync("_id", DateTime.UtcNow.AddMinutes(5));
		await idCache.RemoveAsync("_id");

		// After RemoveAsync the ID counts as unseen again.
		Assert.False(await idCache.AddAsync("_id", DateTime.UtcNow.AddMinutes(5)));
	}
}
