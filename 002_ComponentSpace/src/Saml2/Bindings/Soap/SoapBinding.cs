using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.Bindings.Soap
{
    /// <summary>
    /// Encapsulates a SAML request or response in a SOAP message.
    /// </summary>
    public class SoapBinding : ISoapBinding
    {
        private readonly ILogger<SoapBinding> logger;
        private readonly IHttpRequest request;
        private readonly IHttpResponse response;
        private readonly SamlHttpClient samlHttpClient;

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="request">The HTTP request.</param>
        /// <param name="response">The HTTP response.</param>
        /// <param name="samlHttpClient">The SAML-configured HTTP client.</param>
        /// <param name="loggerFactory">The Logger factory.</param>
        public SoapBinding(IHttpRequest request, IHttpResponse response, SamlHttpClient samlHttpClient, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<SoapBinding>();
            this.request = request;
            this.response = response;
            this.samlHttpClient = samlHttpClient;
        }

        /// <summary>
        /// Determines if the HTTP request is valid for the SOAP binding.
        /// </summary>
        /// <returns>True if valid, otherwise false.</returns>
        public virtual bool IsValid()
        {
            try
            {
                // Verify the HTTP request method.
                if (request.Method != HttpMethod.Post.Method)
                    return false;

                // SOAP requests have a MIME-type of text/xml.
                if (!request.ContentType.StartsWith(SoapUtility.ContentType))
                    return false;

                return true;
            }
            catch (Exception exception)
            {
                logger.LogDebug(exception, "The HTTP request isn't valid for the SOAP binding.");
            }

            return false;
        }

        /// <summary>
        /// Sends a SAML request to the URL over SOAP and receives and consumes the SOAP response containing a SAML response.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="message">The SAML request message.</param>
        /// <returns>The SAML response message.</returns>
        public virtual async Task<ReceiveResult> SendRequestReceiveResponseAsync(string url, string message)
        {
            try
            {
                logger.LogDebug("Sending a SAML request over SOAP to " + url + ".");

                // Create the message load and encapsulate in a SOAP envelope.
                XmlElement xmlElement = SoapUtility.ToSoap(message.CreateDocument().DocumentElement);
                var messageToSend = xmlElement.OuterXml;

                logger.LogDebug("SOAP request: " + messageToSend);

                // Create the HTTP request.
                HttpRequestMessage httpRequest = new HttpRequestMessage
                {
                    RequestUri = new System.Uri(url),
                    Method = HttpMethod.Post,
                    Content = new StringContent(messageToSend, Encoding.UTF8, SoapUtility.ContentType)
                };

                httpRequest.Headers.Add(SoapUtility.ActionHeader, SoapUtility.ActionValue);

                // Post to the URL and receive the response.
                HttpResponseMessage httpResponse = await samlHttpClient.HttpClient.SendAsync(httpRequest);

                if (!httpResponse.IsSuccessStatusCode)
                    throw new SamlBindingException($"The SOAP message recipient returned the error {httpResponse.StatusCode}.");

                if (httpResponse.Content.Headers.ContentType.MediaType != SoapUtility.ContentType)
                    throw new SamlBindingException("The HTTP content type is not SOAP.");

                message = await httpResponse.Content.ReadAsStringAsync();

                logger.LogDebug("A SOAP response has been received.");
                logger.LogDebug("SOAP response: " + message);

                xmlElement = SoapUtility.FromSoap(message.CreateDocument().DocumentElement);

                var receiveResult = new ReceiveResult
                {
                    Binding = "urn:oasis:names:tc:SAML:2.0:bindings:SOAP",
                    Message = xmlElement.OuterXml
                };

                logger.LogDebug("A SAML response has been received over SOAP.");
                logger.LogDebug("SAML response: " + receiveResult.Message);
                return receiveResult;               
            }
            catch (Exception exception)
            {
                throw new SamlBindingException("Failed to send the SAML request and receive the SAML response over SOAP.", exception);
            }
        }

        /// <summary>
        /// Receives and consumes the SOAP request containing a SAML request.
        /// </summary>
        /// <returns>The SAML request message.</returns>
        public virtual async Task<ReceiveResult> ReceiveRequestAsync()
        {
            try
            {
                logger.LogDebug("Receiving a SAML request over SOAP.");

                string soapMessage = null;

                if (request.ContentLength > 0)
                {
                    soapMessage = await new StreamReader(request.Body).ReadToEndAsync();
                }

                LogUtility.Log(logger, request, soapMessage);

                if (!IsValid())
                    throw new SamlBindingException("The message is not SOAP.");

                // Decapsulate the SAML message from the SOAP envelope
                XmlElement xmlElement = SoapUtility.FromSoap(soapMessage.CreateDocument().DocumentElement);

                var receiveResult = new ReceiveResult
                {
                    Binding = "urn:oasis:names:tc:SAML:2.0:bindings:SOAP",
                    Message = xmlElement.OuterXml
                };

                logger.LogDebug("A SAML request has been received over SOAP.");
                logger.LogDebug("SAML request: " + receiveResult.Message);
                return receiveResult;               
            }
            catch (Exception exception)
            {
                throw new SamlBindingException("Failed to receive the SAML request over SOAP.", exception);
            }
        }

        /// <summary>
        /// Sends the SAML response message over SOAP in the HTTP response.
        /// </summary>
        /// <param name="message">The SAML response message.</param>
        public virtual async Task SendResponseAsync(string message)
        {
            try
            {
                logger.LogDebug("Sending a SAML response over SOAP.");

                // Create the message load and encapsulate in a SOAP envelope.
                XmlElement xmlElement = SoapUtility.ToSoap(message.CreateDocument().DocumentElement);
                var soapMessage = xmlElement.OuterXml;

                logger.LogDebug($"SOAP message: {soapMessage}");

                response.ContentType = SoapUtility.ContentType;
                response.AddHeader(SoapUtility.ActionHeader, SoapUtility.ActionValue);

                await using (var writer = new StreamWriter(response.Body))
                {
                    await writer.WriteAsync(soapMessage);
                    await writer.FlushAsync();
                }

                logger.LogDebug("A SAML response has been sent over SOAP.");
            }
            catch (Exception exception)
            {
                throw new SamlBindingException("Failed to send the SAML response over SOAP.", exception);
            }
        }
    }
}
