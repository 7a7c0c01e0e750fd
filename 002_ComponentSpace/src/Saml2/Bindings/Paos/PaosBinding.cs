using System;
using System.IO;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ComponentSpace.Saml2.Bindings.Soap;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Bindings.Paos
{
	/// <summary>
	/// PAOS binding.
	/// </summary>
	/// <remarks>
	/// The implementation conforms to the SAML 2.0 PAOS Binding specifications.
	/// </remarks>
	public class PaosBinding : IPaosBinding
	{
		private const string AcceptHeader = "Accept";
		private const string AcceptHeaderValue = "application/vnd.paos+xml";

		private const string PaosHeader = "PAOS";
		private const string PaosHeaderValue = "urn:liberty:paos:2003-08";

		private readonly ILogger<PaosBinding> logger;
		private readonly IHttpRequest request;
		private readonly IHttpResponse response;
		private readonly SamlHttpClient samlHttpClient;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <param name="response">The response.</param>
		/// <param name="samlHttpClient">The SAML HTTP client.</param>
		/// <param name="loggerFactory">The logger factory.</param>
		public PaosBinding(IHttpRequest request, IHttpResponse response, SamlHttpClient samlHttpClient,
			ILoggerFactory loggerFactory)
		{
			logger = loggerFactory.CreateLogger<PaosBinding>();
			this.request = request;
			this.response = response;
			this.samlHttpClient = samlHttpClient;
		}

		/// <summary>
		/// Is the PAOS valid.
		/// </summary>
		/// <returns>True if a valid PAOS, otherwise false.</returns>
		public virtual bool IsValid()
		{
			try
			{
				// Check whether a SAML request was received over PAOS.
				if (!request.Headers.ContainsKey(PaosHeader))
					return false;

				if (request.Headers[PaosHeader] != PaosHeaderValue)
					return false;

				return true;
			}
			catch (Exception exception)
			{
				logger.LogDebug(exception, "The HTTP request isn't valid for the PAOS binding.");
			}

			return false;
		}

		/// <summary>
		/// Asynchronously sends a SAML request over a paosified response.
		/// </summary>
		/// <param name="message">The XML message encoded for transmission.</param>
		/// <returns>The send task.</returns>
		/// <exception cref="SamlBindingException">Thrown if the message could not be sent.</exception>
		public virtual async Task SendRequestAsync(string message)
		{
			try
			{
				logger.LogDebug("Sending a SAML request over PAOS.");

				// Create a SOAP message containing the SAML request.
				string samlMessage = XmlExtensions.CreateDocument(message).DocumentElement.ToSoap().OuterXml;
				logger.LogDebug("SOAP message: " + samlMessage);

				// Send over a paosified HTTP response.
				response.ContentType = "text/xml";
				response.AddHeader(PaosHeader, PaosHeaderValue);

				await using (var sw = new StreamWriter(response.Body))
				{
					await sw.WriteAsync(samlMessage);
					await sw.FlushAsync();
				}

				logger.LogDebug("A SAML request has been sent over PAOS.");
			}
			catch (Exception exception)
			{
				throw new SamlBindingException("Failed to send the SAML request over PAOS.", exception);
			}
		}

		/// <summary>
		/// Asynchronously receives a SAML request over a paosified HTTP GET and returns the result.
		/// </summary>
		/// <param name="url">The URL to receive the paosified result.</param>
		/// <returns>The receive task whose value is the result.</returns>
		/// <exception cref="SamlBindingException">Thrown if the message could not be received.</exception>
		public virtual async Task<ReceiveResult> ReceiveRequestAsync(string url)
		{
			try
			{
				logger.LogDebug($"Receiving a SAML request over PAOS from {url}.");

				var requestMessage = new HttpRequestMessage
				{
					RequestUri = new System.Uri(url),
					Method = HttpMethod.Get
				};

				requestMessage.Headers.Add(AcceptHeader, AcceptHeaderValue);
				requestMessage.Headers.Add(PaosHeader, PaosHeaderValue);
				var responseMessage = await samlHttpClient.HttpClient.SendAsync(requestMessage);

				if (!responseMessage.IsSuccessStatusCode)
					throw new SamlBindingException($"A {responseMessage.StatusCode} error status was received.");

				string soapMessage = await responseMessage.Content.ReadAsStringAsync();
				logger.LogDebug("A SOAP message has been received.");
				logger.LogDebug("SOAP response: " + soapMessage);

				// Extract the request from the SOAP message.
				var xmlRequestElement = XmlExtensions.CreateDocument(soapMessage).DocumentElement.FromSoap();

				// Return the result.
				var receiveResult = new ReceiveResult
				{
					Binding = "urn:oasis:names:tc:SAML:2.0:bindings:PAOS",
					Message = xmlRequestElement.OuterXml
				};

				logger.LogDebug("A SAML request has been received over PAOS.");
				logger.LogDebug("SAML request: " + receiveResult.Message);

				return receiveResult;
			}
			catch (Exception exception)
			{
				throw new SamlBindingException("Failed to receive the SAML request over PAOS.", exception);
			}
		}

		/// <summary>
		/// Asynchronously sends a SAML response over a paosified HTTP GET.
		/// </summary>
		/// <param name="url">The consumer URL.</param>
		/// <param name="message">The message encoded for transmission.</param>
		/// <returns>The send task.</returns>
		/// <exception cref="SamlBindingException">Thrown if the message could not be sent.</exception>
		public virtual async Task SendResponseAsync(string url, string message)
		{
			try
			{
				logger.LogDebug($"Sending a SAML response over PAOS to {url}.");

				// Create a SOAP message containing the SAML response.
				string SOAPMessage = XmlExtensions.CreateDocument(message).DocumentElement.ToSoap().OuterXml;
				logger.LogDebug("SOAP message: " + SOAPMessage);

				var requestMessage = new HttpRequestMessage
				{
					RequestUri = new System.Uri(url),
					Method = HttpMethod.Post,
					Content = new StringContent(SOAPMessage, Encoding.UTF8, "text/xml")
				};

				requestMessage.Headers.Add(AcceptHeader, AcceptHeaderValue);
				requestMessage.Headers.Add(PaosHeader, PaosHeaderValue);
				var responseMessage = await samlHttpClient.HttpClient.SendAsync(requestMessage);

				if (!responseMessage.IsSuccessStatusCode)
					throw new SamlBindingException($"A {responseMessage.StatusCode} error status was received.");

				logger.LogDebug("A SAML response has been sent over PAOS.");
			}
			catch (Exception exception)
			{
				throw new SamlBindingException("Failed to send the SAML response over PAOS.", exception);
			}
		}

		/// <summary>
		/// Asynchronously receives a SAML response over a paosified response and returns the result.
		/// </summary>
		/// <returns>The receive task whose value is the result.</returns>
		/// <exception cref="SamlBindingException">Thrown if the message could not be received.</exception>
		public virtual async Task<ReceiveResult> ReceiveResponseAsync()
		{
			try
			{
				logger.LogDebug("Receiving a SAML response over PAOS.");

				string soapMessage = null;

				if (request.ContentLength > 0)
					soapMessage = await new StreamReader(request.Body).ReadToEndAsync();

				LogUtility.Log(logger, request, soapMessage);

				logger.LogDebug("A SOAP message has been received.");
				logger.LogDebug("SOAP response: " + soapMessage);

				// Extract the response from the SOAP message.
				var xmlResponseElement = XmlExtensions.CreateDocument(soapMessage).DocumentElement.FromSoap();

				// Return the result.
				var receiveResult = new ReceiveResult
				{
					Binding = "urn:oasis:names:tc:SAML:2.0:bindings:PAOS",
					Message = xmlResponseElement.OuterXml
				};

				logger.LogDebug("A SAML response has been received over PAOS.");
				logger.LogDebug("SAML response: " + receiveResult.Message);

				return receiveResult;
			}
			catch (Exception exception)
			{
				throw new SamlBindingException("Failed to receive the SAML response over PAOS.", exception);
			}
		}
	}
}
