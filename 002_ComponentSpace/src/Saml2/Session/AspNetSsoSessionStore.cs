using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Session
{
	/// <summary>
	/// Provides an ASP.NET SSO session store.
	/// </summary>
	public class AspNetSsoSessionStore : ISsoSessionStore
	{
		private const string sessionKey = "saml-session";

		private readonly ILogger<AspNetSsoSessionStore> logger;
		private IHttpContextAccessor httpContextAccessor;

		/// <summary>
		/// Gets the unique identifier for the current SSO session.
		/// </summary>
		public virtual string SessionID
		{
			get { return httpContextAccessor.HttpContext.Session.Id; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AspNetSsoSessionStore"/> class.
		/// </summary>
		/// <param name="httpContextAccessor">The HTTP context accessor.</param>
		/// <param name="loggerFactory">The logger factory.</param>
		public AspNetSsoSessionStore(IHttpContextAccessor httpContextAccessor, ILoggerFactory loggerFactory)
		{
			this.logger = loggerFactory.CreateLogger<AspNetSsoSessionStore>();
			this.httpContextAccessor = httpContextAccessor;
		}

		/// <summary>
		/// Loads the SAML protocol state from the store.
		/// </summary>
		/// <typeparam name="T">The type of the SAML protocol state.</typeparam>
		/// <returns>A task that loaded the SAML protocol state.</returns>
		public virtual Task<T> LoadAsync<T>()
		{
			var sessionKey = CreateKey(typeof(T));

			var objectToLoad = default(T);

			if (httpContextAccessor.HttpContext.Session.TryGetValue(sessionKey, out var bytes) && bytes != null && bytes.Length != 0)
			{
				var serialized = Encoding.UTF8.GetString(bytes);
				objectToLoad = JsonSerializer.Deserialize<T>(serialized, (JsonSerializerOptions)null);
			}

			return Task.FromResult(objectToLoad);
		}

		/// <summary>
		/// Saves the SAML SSO session to the store.
		/// </summary>
		/// <param name="ssoSession">The SAML SSO session.</param>
		/// <returns>A task that provides the completion status.</returns>
		public virtual Task SaveAsync(object ssoSession)
		{
			var sessionKey = CreateKey(ssoSession.GetType());

			logger.LogDebug("SSO session state for " + sessionKey + " is being saved to the ASP.NET session.");

			var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(ssoSession, (JsonSerializerOptions)null));
			httpContextAccessor.HttpContext.Session.Set(sessionKey, bytes);

			return Task.CompletedTask;
		}

		/// <summary>
		/// Refresh the SAML SSO session in the store.
		/// </summary>
		/// <returns>A task that provides the completion status.</returns>
		public virtual Task RefreshAsync<T>()
		{
			var sessionKey = CreateKey(typeof(T));

			logger.LogDebug("SSO session state for " + sessionKey + " is being refreshed in the ASP.NET session.");

			httpContextAccessor.HttpContext.Session.TryGetValue(sessionKey, out var bytes);

			return Task.CompletedTask;
		}

		/// <summary>
		/// Removes the SAML SSO session from the store.
		/// </summary>
		/// <returns>A task that provides the completion status.</returns>
		public virtual Task RemoveAsync<T>()
		{
			var sessionKey = CreateKey(typeof(T));

			logger.LogDebug("SSO session state for " + sessionKey + " is being removed from the ASP.NET session.");

			httpContextAccessor.HttpContext.Session.Remove(sessionKey);

			return Task.CompletedTask;
		}

		// Private Methods

		private string CreateKey(Type type)
		{
			return sessionKey + "-" + type.Name;
		}
	}
}
