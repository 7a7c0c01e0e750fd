using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using ComponentSpace.Saml2.Bindings;
using ComponentSpace.Saml2.Session.State;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ComponentSpace.Saml2.Utility
{
	/// <summary>
	/// Provides logging utility methods.
	/// </summary>
	internal static class LogUtility
	{
		/// <summary>
		/// Gets or sets the logger factory used by classes that aren't created through dependency injection.
		/// </summary>
		public static ILoggerFactory LoggerFactory { get; set; } = NullLoggerFactory.Instance;

		/// <summary>
		/// Logs the library version and the runtime environment.
		/// </summary>
		/// <param name="logger">The logger.</param>
		public static void LogEnvironment(ILogger logger)
		{
			if (!logger.IsEnabled(LogLevel.Debug))
			{
				return;
			}

			var assemblyName = typeof(LogUtility).Assembly.GetName();

			logger.LogDebug($"{assemblyName.Name}, Version={assemblyName.Version}");
			logger.LogDebug($"Runtime: {RuntimeInformation.FrameworkDescription}");
			logger.LogDebug($"Operating system: {RuntimeInformation.OSDescription}, {RuntimeInformation.ProcessArchitecture}");
		}

		/// <summary>
		/// Logs the SAML configuration.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="configuration">The SAML configuration.</param>
		public static void LogConfiguration(ILogger logger, string configuration)
		{
			logger.LogDebug("SAML configuration:" + Environment.NewLine + configuration);
		}

		/// <summary>
		/// Logs the SAML state of the SSO session.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="samlState">The SAML state.</param>
		/// <param name="sessionID">The SSO session ID.</param>
		public static void Log(ILogger logger, SamlState samlState, string sessionID)
		{
			if (logger.IsEnabled(LogLevel.Debug))
			{
				logger.LogDebug($"SSO session {sessionID} SAML state:" + Environment.NewLine + samlState);
			}
		}

		/// <summary>
		/// Logs named values.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="title">The title.</param>
		/// <param name="items">The named values.</param>
		public static void Log(ILogger logger, string title, IDictionary<string, string?> items)
		{
			if (!logger.IsEnabled(LogLevel.Debug) || items == null)
			{
				return;
			}

			var stringBuilder = new StringBuilder(title + ":");

			foreach (var item in items)
			{
				stringBuilder.AppendLine().Append($"{item.Key}: {item.Value}");
			}

			logger.LogDebug(stringBuilder.ToString());
		}

		/// <summary>
		/// Logs the HTTP request.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="request">The HTTP request.</param>
		public static void Log(ILogger logger, IHttpRequest request)
		{
			if (logger.IsEnabled(LogLevel.Debug))
			{
				logger.LogDebug(ToString(request));
			}
		}

		/// <summary>
		/// Logs the HTTP request and the SOAP message it holds.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="request">The HTTP request.</param>
		/// <param name="soapMessage">The SOAP message.</param>
		public static void Log(ILogger logger, IHttpRequest request, string soapMessage)
		{
			if (logger.IsEnabled(LogLevel.Debug))
			{
				logger.LogDebug(ToString(request) + Environment.NewLine + "SOAP message:" + Environment.NewLine + soapMessage);
			}
		}

		/// <summary>
		/// Logs a cookie that is added to the HTTP response.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="cookieName">The cookie name.</param>
		/// <param name="cookieValue">The cookie value.</param>
		/// <param name="cookieOptions">The cookie options.</param>
		public static void Log(ILogger logger, string cookieName, string cookieValue, CookieOptions cookieOptions)
		{
			if (logger.IsEnabled(LogLevel.Debug))
			{
				logger.LogDebug($"Cookie {cookieName}={cookieValue}; Domain={cookieOptions.Domain}; Path={cookieOptions.Path}; " +
					$"Expires={cookieOptions.Expires}; MaxAge={cookieOptions.MaxAge}; HttpOnly={cookieOptions.HttpOnly}; " +
					$"Secure={cookieOptions.Secure}; SameSite={cookieOptions.SameSite}; IsEssential={cookieOptions.IsEssential}");
			}
		}

		/// <summary>
		/// Converts bytes to a string for logging.
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <returns>The base-64 encoded bytes.</returns>
		public static string ToString(byte[] bytes)
		{
			return bytes == null ? null : Convert.ToBase64String(bytes);
		}

		private static string ToString(IHttpRequest request)
		{
			var stringBuilder = new StringBuilder("HTTP request: ");

			stringBuilder.Append($"{request.Method} {(request.IsHttps ? "https" : "http")}://{request.Host}");

			if (request.Port != null)
			{
				stringBuilder.Append($":{request.Port}");
			}

			stringBuilder.Append($"{request.PathBase}{request.Path}{request.QueryString} {request.Protocol}");

			Append(stringBuilder, "Headers", request.Headers);

			// Only form content has a form to read.
			if (request.ContentType?.Contains("form", StringComparison.OrdinalIgnoreCase) == true)
			{
				Append(stringBuilder, "Form", request.Form);
			}

			return stringBuilder.ToString();
		}

		private static void Append<T>(StringBuilder stringBuilder, string title, IDictionary<string, T> values)
		{
			if (values == null || values.Count == 0)
			{
				return;
			}

			stringBuilder.AppendLine().Append(title + ":");

			foreach (var value in values)
			{
				stringBuilder.AppendLine().Append($"{value.Key}: {value.Value}");
			}
		}
	}
}
