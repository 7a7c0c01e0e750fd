using Microsoft.Extensions.Logging;
using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Bindings.Uri
{
    /// <summary>
    /// The SAML 2.0 URI binding is the sending of SAML identifiers via an HTTP retrieval method.
    /// Only the sending of SAML identifiers is supported by the binding.
    /// </summary>
    public class UriBinding : IUriBinding
    {
        readonly ILogger<UriBinding> logger;
        readonly IHttpRequest request;
        readonly IHttpResponse response;
        readonly SamlHttpClient samlHttpClient;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="request">The HTTP request.</param>
        /// <param name="response">The HTTP response.</param>
        /// <param name="samlHttpClient">The HTTP client for SAML.</param>
        /// <param name="loggerFactory">The logger factory.</param>        
        public UriBinding(IHttpRequest request, IHttpResponse response, SamlHttpClient samlHttpClient, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<UriBinding>();
            this.request = request;
            this.response = response;            
            this.samlHttpClient = samlHttpClient;
        }

        /// <summary>
        /// Checks the HTTP request to see if there is a SAML message to be received.
        /// </summary>
        /// <returns>True if the HTTP request contains a SAML message; otherwise, false.</returns>
        public virtual bool IsValid()
        {
            try
            {
                if (request.Method != HttpMethod.Get.Method)
                {
                    return false;
                }

                if (request.Query.ContainsKey(UriUrl.QueryNames.ID))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                // Assume the Request isn't Binding. Catch and log the exception.
                logger.LogDebug(e, "The HTTP request isn't valid for the URI binding.");
            }

            return false;
        }

        /// <summary>
        /// Send the ID and receive the message over the SAML URI binding.
        /// </summary>
        /// <param name="url">The URL to handle the message over the SAML URI binding.</param>
        /// <param name="id">The ID.</param>
        /// <returns>The receive result.</returns>
        public virtual async Task<ReceiveResult> SendIDReceiveResponseAsync(string url, string id)
        {
            try
            {
                logger.LogDebug($"Sending the ID {id} to the URL {url} over SAML URI.");

                var urlString = new UriUrl
                {
                    BaseUrl = url,
                    ID = id
                };

                url = urlString.ToString();

                HttpResponseMessage httpResponseMessage = await samlHttpClient.HttpClient!.GetAsync(url);

                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    throw new SamlBindingException($"A {httpResponseMessage.StatusCode} error status was received.");
                }

                string message = await httpResponseMessage.Content.ReadAsStringAsync();

                var receiveResult = new ReceiveResult
                {
                    Binding = "urn:oasis:names:tc:SAML:2.0:bindings:URI",
                    Message = message
                };

                logger.LogDebug("A SAML response has been received over SAML URI.");
                logger.LogDebug("SAML response: " + receiveResult.Message);

                return receiveResult;
            }
            catch (Exception e)
            {
                throw new SamlBindingException("Failed to receive the SAML message over the SAML URI binding.", e);
            }
        }

        /// <summary>
        /// Receive the message over the SAML URI binding.
        /// </summary>
        /// <returns>The receive result.</returns>
        public virtual Task<ReceiveResult> ReceiveIDAsync()
        {
            try
            {
                logger.LogDebug("Receiving an ID over SAML URI.");

                LogUtility.Log(logger, request);

                var uriUrl = new UriUrl();
                uriUrl.FromString(request.QueryString!);

                if (string.IsNullOrEmpty(uriUrl.ID))
                {
                    throw new SamlBindingException("The SAML URI binding URL doesn't include an ID.");
                }

                var receiveResult = new ReceiveResult() { Binding = "urn:oasis:names:tc:SAML:2.0:bindings:URI", Message = uriUrl.ID };

                logger.LogDebug("The ID " + uriUrl.ID + " has been received over SAML URI.");

                return Task.FromResult(receiveResult);
            }
            catch (Exception e)
            {
                throw new SamlBindingException("Failed to receive the ID over SAML URI.", e);
            }
        }

        /// <summary>
        /// Send the message over the SAML URI binding.
        /// </summary>
        /// <param name="message">The message.</param>
        public virtual async Task SendResponseAsync(string message)
        {
            try
            {
                logger.LogDebug("Sending a SAML response over SAML URI.");

                await using (var streamWriter = new StreamWriter(response.Body))
                {
                    await streamWriter.WriteAsync(message);
                    await streamWriter.FlushAsync();
                }

                logger.LogDebug("A SAML response has been sent over SAML URI.");
            }
            catch (Exception e)
            {
                throw new SamlBindingException("Failed to send the SAML response over SAML URI.", e);
            }
        }
    }
}
