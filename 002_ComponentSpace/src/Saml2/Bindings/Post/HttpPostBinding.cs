using System;
using System.IO;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Bindings.Post
{
	/// <summary>
	/// HTTP-Post binding.
	/// </summary>
	/// <remarks>
	/// The implementation conforms to the SAML 2.0 HTTP Post Binding
	/// specifications.
	/// </remarks>
	public class HttpPostBinding : IHttpPostBinding
	{
		private readonly ILogger<HttpPostBinding> logger;
		private readonly IHttpRequest request;
		private readonly IHttpResponse response;
		private readonly IHttpPostForm httpPostForm;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <param name="response">The response.</param>
		/// <param name="httpPostForm">The HTTP POST form.</param>
		/// <param name="loggerFactory">The logger factory.</param>
		public HttpPostBinding(IHttpRequest request, IHttpResponse response, IHttpPostForm httpPostForm,
			ILoggerFactory loggerFactory)
		{
			logger = loggerFactory.CreateLogger<HttpPostBinding>();
			this.request = request;
			this.response = response;
			this.httpPostForm = httpPostForm;
		}

		/// <summary>
		/// Is the HTTP-Post valid.
		/// </summary>
		/// <returns>True if a valid HTTP-Post, otherwise false.</returns>
		public virtual bool IsValid()
		{
			try
			{
				// Check whether an HTTP-Post.
				if (request.Method != HttpMethod.Post.Method)
					return false;

				// Check whether x-www-form-urlencoded.
				if (!request.ContentType.Contains("application/x-www-form-urlencoded"))
					return false;

				// Check whether a SAMLRequest.
				if (request.Form.ContainsKey(FormVariableNames.SAMLRequest))
					return true;

				// Check whether a SAMLResponse.
				if (request.Form.ContainsKey(FormVariableNames.SAMLResponse))
					return true;
			}
			catch (Exception exception)
			{
				logger.LogDebug(exception, "The HTTP request isn't valid for the HTTP-Post binding.");
			}

			return false;
		}

		/// <summary>
		/// Sends the message (request or response) asynchronously using the HTTP-Post method.
		/// </summary>
		/// <param name="url">The receiver's URL.</param>
		/// <param name="message">The XML message encoded for transmission.</param>
		/// <param name="isResponse">Is the message a response?</param>
		/// <param name="relayState">The relay state.</param>
		/// <returns>The send task.</returns>
		/// <exception cref="SamlBindingException">Thrown if the message could not be sent.</exception>
		public virtual async Task SendMessageAsync(string url, string message, bool isResponse, string relayState)
		{
			try
			{
				logger.LogDebug("Sending a SAML message over HTTP-Post.");

				response.AddHeader("Content-Type", "text/html; charset=utf-8");

				var httpPostFormContent = CreateHtmlForm(url, message, isResponse, relayState);

				foreach (var headerName in httpPostFormContent.HttpHeaders.Keys)
					response.AddHeader(headerName, httpPostFormContent.HttpHeaders[headerName]);

				var writer = new StreamWriter(response.Body);

				await writer.WriteAsync(httpPostFormContent.HtmlForm);
				await writer.FlushAsync();

				logger.LogDebug("The SAML message has been sent over HTTP-Post.");
			}
			catch (Exception exception)
			{
				throw new SamlBindingException("Failed to send the SAML message over HTTP-Post.", exception);
			}
		}

		/// <summary>
		/// Receives the request asynchronously using the HTTP-Post method.
		/// </summary>
		/// <returns>The receive task whose value is the result.</returns>
		/// <exception cref="SamlBindingException">Thrown if the message could not be received.</exception>
		public virtual Task<ReceiveResult> ReceiveMessageAsync()
		{
			try
			{
				logger.LogDebug("Receiving a SAML message over HTTP-Post.");

				LogUtility.Log(logger, request);

				if (!IsValid())
					throw new SamlBindingException("The message is not an HTTP Post. The request method is: " + request.Method + ".");

				var receiveResult = ParsePostData();

				logger.LogDebug("The SAML message has been received over HTTP-Post.");

				return Task.FromResult(receiveResult);
			}
			catch (Exception exception)
			{
				throw new SamlBindingException("Failed to receive the SAML message over HTTP-Post.", exception);
			}
		}

		/// <summary>
		/// Creates an HTML form containing the message and relay state.
		/// </summary>
		/// <param name="url">The receiver's URL.</param>
		/// <param name="message">The XML message encoded for transmission.</param>
		/// <param name="isResponse">Is the message a response?</param>
		/// <param name="relayState">The relay state.</param>
		/// <returns>The form content.</returns>
		private HttpPostFormContent CreateHtmlForm(string url, string message, bool isResponse, string relayState)
		{
			try
			{
				if (logger.IsEnabled(LogLevel.Debug))
				{
					string messageName = isResponse ? "response" : "request";

					logger.LogDebug("Creating an HTTP Post HTML form.");
					logger.LogDebug($"SAML {messageName}: {message}");
					logger.LogDebug($"Relay state: {relayState}");
					logger.LogDebug($"URL: {url}");
				}

				string messageFormVariableName = isResponse ? FormVariableNames.SAMLResponse : FormVariableNames.SAMLRequest;
				string messageFormVariableValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(message));

				var httpPostFormContent = httpPostForm.Create(url, messageFormVariableName, messageFormVariableValue,
					FormVariableNames.RelayState, relayState);

				logger.LogDebug("HTML form: " + httpPostFormContent.HtmlForm);

				return httpPostFormContent;
			}
			catch (Exception exception)
			{
				throw new SamlBindingException("Failed to create the HTTP Post HTML form.", exception);
			}
		}

		/// <summary>
		/// Parses the HTTP Post data.
		/// </summary>
		/// <returns>The result.</returns>
		private ReceiveResult ParsePostData()
		{
			try
			{
				logger.LogDebug("Parsing the HTTP post data.");

				// Extract the message.
				var receiveResult = new ReceiveResult
				{
					Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST"
				};

				bool isResponse = false;

				string parameterName = FormVariableNames.SAMLRequest;
				string parameterValue = GetParameterValue(parameterName);

				if (string.IsNullOrEmpty(parameterValue))
				{
					parameterName = FormVariableNames.SAMLResponse;
					parameterValue = GetParameterValue(parameterName);
					isResponse = !string.IsNullOrEmpty(parameterValue);
				}

				if (string.IsNullOrEmpty(parameterValue))
					throw new SamlBindingException("The HTTP Post data doesn't include a SAML message.");

				receiveResult.Message = Encoding.UTF8.GetString(Convert.FromBase64String(parameterValue));

				// Extract the relay state.
				parameterName = FormVariableNames.RelayState;
				parameterValue = GetParameterValue(parameterName);

				if (!string.IsNullOrEmpty(parameterValue))
					receiveResult.RelayState = parameterValue;

				if (logger.IsEnabled(LogLevel.Debug))
				{
					string messageName = isResponse ? "response" : "request";
					logger.LogDebug($"SAML {messageName}: {receiveResult.Message}");

					logger.LogDebug($"Relay state: {receiveResult.RelayState}");
				}

				return receiveResult;
			}
			catch (Exception exception)
			{
				throw new SamlBindingException("Failed to parse the HTTP Post data.", exception);
			}
		}

		/// <summary>
		/// Gets the parameter value.
		/// </summary>
		/// <param name="parameterName">The parameter name.</param>
		/// <returns>The parameter value.</returns>
		private string GetParameterValue(string parameterName)
		{
			if (!request.Form.ContainsKey(parameterName))
				return null;

			string parameterValue = request.Form[parameterName];

			if (string.IsNullOrEmpty(parameterValue))
				return parameterValue;

			logger.LogDebug($"Retrieved parameter {parameterName}: {parameterValue}");

			return parameterValue;
		}

		/// <summary>
		/// The form variable names.
		/// </summary>
		private static class FormVariableNames
		{
			/// <summary>
			/// The SAML request.
			/// </summary>
			public const string SAMLRequest = "SAMLRequest";

			/// <summary>
			/// The SAML response.
			/// </summary>
			public const string SAMLResponse = "SAMLResponse";

			/// <summary>
			/// The relay state.
			/// </summary>
			public const string RelayState = "RelayState";
		}
	}
}
