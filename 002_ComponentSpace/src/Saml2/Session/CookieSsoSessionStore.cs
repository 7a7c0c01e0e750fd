using ComponentSpace.Saml2.Bindings;
using ComponentSpace.Saml2.Utility;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Session
{
	/// <summary>
	/// Provides a cookie SSO session store.
	/// </summary>
	public class CookieSsoSessionStore : ISsoSessionStore
	{
		private readonly ILogger<CookieSsoSessionStore> logger;
		private readonly CookieSsoSessionStoreOptions cookieSsoSessionStoreOptions;
		private readonly IDataProtector dataProtector;
		private readonly IHttpRequest request;
		private readonly IHttpResponse response;
		private CookieValue cachedCookieValue;

		/// <summary>
		/// Serialize the object to a string.
		/// </summary>
		/// <param name="objectToSerialize">The object.</param>
		/// <returns>A string.</returns>
		public static string Serialize(object objectToSerialize)
		{
			return JsonSerializer.Serialize(objectToSerialize, (JsonSerializerOptions)null);
		}

		/// <summary>
		/// Deserialize the string to an object.
		/// </summary>
		/// <typeparam name="T">The type of the object to deserialize.</typeparam>
		/// <param name="stringToDeserialize">The string.</param>
		/// <returns>The object.</returns>
		public static T Deserialize<T>(string stringToDeserialize)
		{
			return JsonSerializer.Deserialize<T>(stringToDeserialize, (JsonSerializerOptions)null);
		}

		/// <summary>
		/// Compress a byte array.
		/// </summary>
		/// <param name="bytesToCompress">The byte array.</param>
		/// <returns>The compressed bytes.</returns>
		public static byte[] Compress(byte[] bytesToCompress)
		{
			using (MemoryStream memoryStream = new MemoryStream(bytesToCompress))
			{
				using (MemoryStream compressedStream = new MemoryStream())
				{
					using (GZipStream gzipStream = new GZipStream(compressedStream, CompressionMode.Compress, true))
					{
						memoryStream.CopyTo(gzipStream);
					}

					return compressedStream.ToArray();
				}
			}
		}

		/// <summary>
		/// Decompress a byte array.
		/// </summary>
		/// <param name="bytesToDecompress">The compressed byte array.</param>
		/// <returns>The uncompressed bytes.</returns>
		public static byte[] Decompress(byte[] bytesToDecompress)
		{
			using (MemoryStream compressedStream = new MemoryStream(bytesToDecompress))
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (GZipStream gzipStream = new GZipStream(compressedStream, CompressionMode.Decompress, true))
					{
						gzipStream.CopyTo(memoryStream);
					}

					return memoryStream.ToArray();
				}
			}
		}

		/// <summary>
		/// Gets the unique identifier for the current SSO session.
		/// </summary>
		public virtual string SessionID
		{
			get { return GetCookieValue().SessionID; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CookieSsoSessionStore"/> class.
		/// </summary>
		/// <param name="cookieSsoSessionStoreOptions">The options.</param>
		/// <param name="dataProtectionProvider">The data protection provider which allows the key to be provisioned. The data is not secret.</param>
		/// <param name="request">The HTTP request.</param>
		/// <param name="response">The HTTP response.</param>
		/// <param name="loggerFactory">The logger factory.</param>
		public CookieSsoSessionStore(
			IOptionsMonitor<CookieSsoSessionStoreOptions> cookieSsoSessionStoreOptions,
			IDataProtectionProvider dataProtectionProvider,
			IHttpRequest request,
			IHttpResponse response,
			ILoggerFactory loggerFactory)
		{
			this.logger = loggerFactory.CreateLogger<CookieSsoSessionStore>();
			this.cookieSsoSessionStoreOptions = cookieSsoSessionStoreOptions.CurrentValue;

			this.dataProtector = dataProtectionProvider.CreateProtector(this.GetType().Name);

			this.request = request;
			this.response = response;
		}

		/// <summary>
		/// Loads the SAML protocol state from the store.
		/// </summary>
		/// <typeparam name="T">The type of the SAML protocol state.</typeparam>
		/// <returns>A task that loaded the SAML protocol state.</returns>
		public virtual Task<T> LoadAsync<T>()
		{
			var cookieValue = GetCookieValue();

			var sessionKey = typeof(T).Name;

			var objectToLoad = default(T);

			if (cookieValue.Contents.ContainsKey(sessionKey))
			{
				objectToLoad = Deserialize<T>(cookieValue.Contents[sessionKey]);
			}

			return Task.FromResult(objectToLoad);
		}

		/// <summary>
		/// Saves the SAML protocol state to the store.
		/// </summary>
		/// <param name="ssoSession">The SAML protocol state.</param>
		/// <returns>A task that provides the completion status.</returns>
		public virtual Task SaveAsync(object ssoSession)
		{
			var cookieValue = GetCookieValue();

			var sessionKey = ssoSession.GetType().Name;

			logger.LogDebug("SSO session state for " + sessionKey + " is being saved to the cookie.");

			cookieValue.Contents[sessionKey] = Serialize(ssoSession);

			AddCookie(cookieSsoSessionStoreOptions.CookieName, EncodeCookieValue(cookieValue), cookieSsoSessionStoreOptions.CookieOptions);

			return Task.CompletedTask;
		}

		/// <summary>
		/// Refresh the SAML SSO session in the store.
		/// </summary>
		/// <returns>A task that provides the completion status.</returns>
		public virtual async Task RefreshAsync<T>()
		{
			var sessionKey = typeof(T).Name;

			logger.LogDebug("SSO session state for " + sessionKey + " is being refreshed in the cookie.");

			// Update the cookie by saving the state.
			var ssoSession = await LoadAsync<T>();

			if (ssoSession != null)
			{
				await SaveAsync(ssoSession);
			}
		}

		/// <summary>
		/// Removes the SAML protocol state from the store.
		/// </summary>
		/// <returns>A task that provides the completion status.</returns>
		public virtual Task RemoveAsync<T>()
		{
			var cookieValue = GetCookieValue();

			var sessionKey = typeof(T).Name;

			var objectToRemove = default(T);

			if (cookieValue.Contents.ContainsKey(sessionKey))
			{
				cookieValue.Contents.Remove(sessionKey);
			}

			logger.LogDebug("SSO session state for " + sessionKey + " is being removed from the cookie.");

			AddCookie(cookieSsoSessionStoreOptions.CookieName, EncodeCookieValue(cookieValue), cookieSsoSessionStoreOptions.CookieOptions);

			return Task.FromResult(objectToRemove);
		}

		/// <summary>
		/// Encode the cookie value prior to adding it to the cookie.
		/// </summary>
		/// <param name="cookieValue">The cookie value.</param>
		/// <returns>The endcoded cookie value.</returns>
		protected virtual string EncodeCookieValue(object cookieValue)
		{
			return WebUtility.UrlEncode(dataProtector.Protect(Serialize(cookieValue)));
		}

		/// <summary>
		/// Decode the encoded cookie value retrieved from the cookie.
		/// </summary>
		/// <typeparam name="T">The type of the cookie value.</typeparam>
		/// <param name="encodedCookieValue">The encoded cookie value.</param>
		/// <returns>The decoded cookie value.</returns>
		protected virtual T DecodeCookieValue<T>(string encodedCookieValue)
		{
			return Deserialize<T>(dataProtector.Unprotect(WebUtility.UrlDecode(encodedCookieValue)));
		}

		/// <summary>
		/// Add the cookie to the HTTP response.
		/// </summary>
		/// <param name="cookieName">The cookie name.</param>
		/// <param name="cookieValue">The cookie value.</param>
		/// <param name="cookieOptions">The cookie options.</param>
		protected virtual void AddCookie(string cookieName, string cookieValue, CookieOptions cookieOptions)
		{
			response.AddCookie(cookieName, cookieValue, cookieOptions);
		}

		// Private Methods

		/// <summary>
		/// Gets the cookie value.
		/// </summary>
		/// <returns>The cookie value.</returns>
		private CookieValue GetCookieValue()
		{
			if (cachedCookieValue == null)
			{
				if (request.Cookies.ContainsKey(cookieSsoSessionStoreOptions.CookieName))
				{
					try
					{
						cachedCookieValue = DecodeCookieValue<CookieValue>(request.Cookies[cookieSsoSessionStoreOptions.CookieName]);
						logger.LogDebug($"The SSO session ID {cachedCookieValue.SessionID} has been retrieved from the {cookieSsoSessionStoreOptions.CookieName} cookie.");
					}
					catch (CryptographicException exception)
					{
						logger.LogWarning(exception, $"The {cookieSsoSessionStoreOptions.CookieName} cookie could not be decoded. A new SSO session will be created.");
					}
				}

				if (cachedCookieValue == null)
				{
					// Create a new SSO session.
					cachedCookieValue = new CookieValue()
					{
						SessionID = RandomNumber.GenerateBase64UrlEncodedRandomString(32),
						Contents = new Dictionary<string, string>()
					};

					var cookieValue = EncodeCookieValue(cachedCookieValue);
					AddCookie(cookieSsoSessionStoreOptions.CookieName, cookieValue, cookieSsoSessionStoreOptions.CookieOptions);
					logger.LogDebug($"The SSO session ID {cachedCookieValue.SessionID} has been saved to the {cookieSsoSessionStoreOptions.CookieName} cookie.");
					LogUtility.Log(logger, cookieSsoSessionStoreOptions.CookieName, cookieValue, cookieSsoSessionStoreOptions.CookieOptions);
				}
			}

			return cachedCookieValue;
		}

		// Private Types

		/// <summary>
		/// Class for containing the state in the cookie.
		/// </summary>
		private class CookieValue
		{
			public string SessionID { get; set; }
			public IDictionary<string, string> Contents { get; set; }
		}
	}
}
