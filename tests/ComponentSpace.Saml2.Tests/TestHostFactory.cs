/*
 * Provides test scaffolding shared across the suite. TestHostFactory starts the example host on an
 * in-memory test server with optional extra registrations, and TestBrowser sends GET requests to
 * it while carrying cookies between calls. RecordingProvider and its identity- and
 * service-provider subclasses can be registered in place of the library's providers. They queue
 * each call with its arguments keyed by parameter name, and answer receive calls with the result
 * or failure a test set beforehand. TestSsoStatus, the result records and CapturingLoggerProvider
 * supply the status, results and log capture that tests read back.
 */
using System.Collections.Concurrent;
using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Events;
using ComponentSpace.Saml2.Protocols;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

/// <summary>
/// The Saml2Host example (its appsettings.json, AddSaml, the authentication handler and the middleware) on a test server.
/// </summary>
internal static class TestHostFactory
{
	public static async Task<IHost> StartAsync(Action<IServiceCollection>? configureServices = null)
	{
		// The test server takes the place of the real one. configureServices is applied last so a
		// test can add or replace registrations, and a null callback adds nothing.
		var host = Saml2Host.Program.CreateHostBuilder([])
			.ConfigureWebHost(webHost => webHost.UseTestServer())
			.ConfigureServices(services => configureServices?.Invoke(services))
			.Build();

		// The host is started here so callers receive a server that is ready for requests.
		await host.StartAsync();

		return host;
	}
}

/// <summary>
/// A client of the test server that keeps the cookies it is given, as a browser does, and follows no redirects.
/// </summary>
internal sealed class TestBrowser(IHost host)
{
	private readonly HttpClient client = host.GetTestClient();
	private readonly Dictionary<string, string> cookies = new();

	public async Task<HttpResponseMessage> GetAsync(string url)
	{
		using var request = new HttpRequestMessage(HttpMethod.Get, url);

		if (cookies.Count > 0)
		{
			// All kept cookies go in one Cookie header joined by "; ". On the first request
			// nothing is kept, so no header is added.
			request.Headers.Add("Cookie", string.Join("; ", cookies.Select(c => $"{c.Key}={c.Value}")));
		}

		var response = await client.SendAsync(request);

		if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
		{
			// Only the name=value part before the first ';' is kept, and the split is on the first
			// '=' only. For example, "a=b=c; path=/" stores name a with value b=c.
			foreach (var nameValue in setCookies.Select(c => c.Split(';')[0].Split('=', 2)))
			{
				// A later cookie with the same name overwrites the earlier value.
				cookies[nameValue[0]] = nameValue[1];
			}
		}

		return response;
	}
}

/// <summary>
/// What the recording providers share: the calls recorded by parameter name and the results they answer with.
/// </summary>
internal abstract class RecordingProvider
{
	/// <summary>
	/// The concurrent queue keeps calls in arrival order and tolerates enqueues from several
	/// threads.
	/// </summary>
	public ConcurrentQueue<(string Method, IDictionary<string, object?> Arguments)> Calls { get; } = new();

	public ISloResult? SloResult { get; set; }

	public Exception? ReceiveFailure { get; set; }

	public TestSsoStatus Status { get; } = new();

	public Task<ISloResult> ReceiveSloAsync()
	{
		// Answers with whatever SloResult holds, so an unset result yields a task whose result is
		// null.
		return Task.FromResult(SloResult!);
	}

	public Task SendSloAsync(string? errorMessage = null, string? correlationID = null)
	{
		// Arguments are keyed with nameof, so renaming a parameter changes the key that tests look
		// up.
		return Record("SendSlo", new() { [nameof(errorMessage)] = errorMessage, [nameof(correlationID)] = correlationID });
	}

	public Task SetConfigurationNameAsync(string configurationName)
	{
		return Record("SetConfigurationName", new() { [nameof(configurationName)] = configurationName });
	}

	public Task<ISsoStatus> GetStatusAsync()
	{
		return Task.FromResult<ISsoStatus>(Status);
	}

	public Task<SamlMessageType> PeekMessageTypeAsync()
	{
		// Any test that reaches this method fails with NotSupportedException.
		throw new NotSupportedException();
	}

	public Task ClearSessionAsync(string? partnerName = null)
	{
		return Record("ClearSession", new() { [nameof(partnerName)] = partnerName });
	}

	public Task ResolveArtifactAsync()
	{
		return Record("ResolveArtifact", new());
	}

	/// <summary>
	/// Asserts that exactly one call of the named method was recorded and returns its arguments.
	/// Zero calls or several calls fail the test.
	/// </summary>
	public IDictionary<string, object?> Single(string method)
	{
		return Assert.Single(Calls, c => c.Method == method).Arguments;
	}

	protected Task Record(string method, Dictionary<string, object?> arguments)
	{
		Calls.Enqueue((method, arguments));
		return Task.CompletedTask;
	}
}

/// <summary>
/// An identity provider registered in place of the library's, recording the arguments each call receives by parameter name.
/// </summary>
internal sealed class RecordingIdentityProvider : RecordingProvider, ISamlIdentityProvider
{
	public IIdpSsoResult? SsoResult { get; set; }

	public ISamlIdentityProviderEvents? Events { get; set; }

	public Task InitiateSsoAsync(string? partnerName = null, string? userID = null, IList<SamlAttribute>? attributes = null, string? relayState = null, string? authnContext = null, string? nameIDFormat = null)
	{
		return Record("InitiateSso", new() { [nameof(partnerName)] = partnerName, [nameof(userID)] = userID, [nameof(attributes)] = attributes, [nameof(relayState)] = relayState, [nameof(authnContext)] = authnContext, [nameof(nameIDFormat)] = nameIDFormat });
	}

	public Task<IIdpSsoResult> ReceiveSsoAsync()
	{
		// ReceiveFailure takes precedence over SsoResult. When it is set, the returned task is
		// faulted rather than the method throwing synchronously.
		return ReceiveFailure != null ? Task.FromException<IIdpSsoResult>(ReceiveFailure) : Task.FromResult(SsoResult!);
	}

	public Task SendSsoAsync(string? userID = null, IList<SamlAttribute>? attributes = null, string? authnContext = null, string? nameIDFormat = null, string? correlationID = null)
	{
		return Record("SendSso", new() { [nameof(userID)] = userID, [nameof(attributes)] = attributes, [nameof(authnContext)] = authnContext, [nameof(nameIDFormat)] = nameIDFormat, [nameof(correlationID)] = correlationID });
	}

	public Task SendSsoAsync(Status status, string? correlationID = null)
	{
		// Recorded as SendSsoStatus so it stays distinguishable from the other SendSsoAsync
		// overload.
		return Record("SendSsoStatus", new() { [nameof(status)] = status, [nameof(correlationID)] = correlationID });
	}

	public Task InitiateSloAsync(string? logoutReason = null, string? relayState = null)
	{
		return Record("InitiateSlo", new() { [nameof(logoutReason)] = logoutReason, [nameof(relayState)] = relayState });
	}

}

/// <summary>
/// A service provider registered in place of the library's, recording the arguments each call receives by parameter name.
/// </summary>
internal sealed class RecordingServiceProvider : RecordingProvider, ISamlServiceProvider
{
	public ISpSsoResult? SsoResult { get; set; }

	public ISamlServiceProviderEvents? Events { get; set; }

	public Task InitiateSsoAsync(string? partnerName = null, string? relayState = null, ISsoOptions? ssoOptions = null)
	{
		return Record("InitiateSso", new() { [nameof(partnerName)] = partnerName, [nameof(relayState)] = relayState, [nameof(ssoOptions)] = ssoOptions });
	}

	public Task<ISpSsoResult> ReceiveSsoAsync()
	{
		// Follows the same precedence as the identity provider: a set ReceiveFailure faults the
		// task, and otherwise SsoResult is returned.
		return ReceiveFailure != null ? Task.FromException<ISpSsoResult>(ReceiveFailure) : Task.FromResult(SsoResult!);
	}

	public Task InitiateSloAsync(string? partnerName = null, string? logoutReason = null, string? relayState = null)
	{
		return Record("InitiateSlo", new() { [nameof(partnerName)] = partnerName, [nameof(logoutReason)] = logoutReason, [nameof(relayState)] = relayState });
	}

}

/// <summary>
/// The SSO status the recording providers answer with.
/// </summary>
internal sealed class TestSsoStatus : ISsoStatus
{
	public bool CanSlo { get; set; }

	public Dictionary<string, string> PendingResponses { get; } = new();

	public bool IsSso() => CanSlo;

	/// <summary>
	/// Each partner-specific query ignores the partner name and answers from the same CanSlo flag.
	/// </summary>
	public bool IsSso(string partnerName) => CanSlo;

	/// <summary>
	/// PendingResponses maps correlation ID to partner name, and completion is pending whenever any
	/// entry exists.
	/// </summary>
	public bool IsSsoCompletionPending() => PendingResponses.Count > 0;

	/// <summary>
	/// Searches the values, so a partner counts as pending if any correlation ID maps to it.
	/// </summary>
	public bool IsSsoCompletionPending(string partnerName) => PendingResponses.ContainsValue(partnerName);

	/// <summary>
	/// SLO completion is never reported as pending, for any partner.
	/// </summary>
	public bool IsSloCompletionPending() => false;

	public bool IsSloCompletionPending(string partnerName) => false;

	public Task<bool> CanSloAsync() => Task.FromResult(CanSlo);

	public Task<bool> CanSloAsync(string partnerName) => Task.FromResult(CanSlo);

	/// <summary>
	/// Returns null for an unknown correlation ID.
	/// </summary>
	public string? GetPartnerPendingResponse(string correlationID) => PendingResponses.GetValueOrDefault(correlationID);

	public string[] GetPartnersPendingResponse() => PendingResponses.Values.ToArray();
}

internal sealed record TestIdpSsoResult(string CorrelationID, string PartnerName, ISsoOptions? SsoOptions = null) : IIdpSsoResult;

/// <summary>
/// Only the partner name and user ID are required. IsInResponseTo defaults to true and the other
/// members default to null.
/// </summary>
internal sealed record TestSpSsoResult(string PartnerName, string UserID, IList<SamlAttribute>? Attributes = null, bool IsInResponseTo = true,
	string? NameIDFormat = null, string? AuthnContext = null, string? RelayState = null) : ISpSsoResult;

/// <summary>
/// HasCompleted defaults to true, and every member after IsResponse defaults to null.
/// </summary>
internal sealed record TestSloResult(bool IsResponse, string? CorrelationID = null, string? PartnerName = null, bool HasCompleted = true,
	string? LogoutReason = null, string? RelayState = null) : ISloResult;

/// <summary>
/// Keeps every message logged at any level.
/// </summary>
internal sealed class CapturingLoggerProvider : ILoggerProvider
{
	public ConcurrentQueue<string> Messages { get; } = new();

	/// <summary>
	/// Every logger shares the provider's queue, so messages from all categories land in one
	/// collection.
	/// </summary>
	public ILogger CreateLogger(string categoryName) => new CapturingLogger(Messages);

	public void Dispose()
	{
	}

	private sealed class CapturingLogger(ConcurrentQueue<string> messages) : ILogger
	{
		public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

		/// <summary>
		/// Reports every level as enabled, which leaves the choice of level to the filter a test
		/// adds.
		/// </summary>
		public bool IsEnabled(LogLevel logLevel) => true;

		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
		{
			// Only the formatted text is kept. Level, event ID and exception are dropped except
			// where the formatter includes them.
			messages.Enqueue(formatter(state, exception));
		}
	}
}
