/*
 * Moves SAML artifacts over HTTP in both directions for one request/response pair supplied at
 * construction. Sending either writes an HTML page built by the injected post-form helper (form
 * encoding) or redirects to a URL carrying SAMLart and RelayState query parameters (URL encoding).
 * Receiving reads the same two values from a POST form or a GET query string into a ReceiveResult
 * tagged with the SAML 2.0 HTTP-Artifact binding URN. IsValid lets a caller test a request before
 * receiving, and every send or receive failure surfaces as a SamlBindingException whose inner
 * exception holds the specific cause.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ComponentSpace.Saml2.Bindings.Post;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Protocols;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Bindings.Artifact
{
    /// <summary>
    /// SAML HTTP-Artifact binding.
    /// </summary>
    public class HttpArtifactBinding : IHttpArtifactBinding
    {
        /// <summary>
        /// Field names read from POST bodies; they match the query names HttpArtifactUrl uses for
        /// GET, so both encodings carry the same parameters.
        /// </summary>
        private static class FormVariableNames
        {
            public const string SAMLart = "SAMLart";
            public const string RelayState = "RelayState";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpArtifactBinding"/> class.
        /// </summary>
        /// <param name="request">The HTTP request.</param>
        /// <param name="response">The HTTP response.</param>
        /// <param name="httpPostForm">The HTTP POST form.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public HttpArtifactBinding(IHttpRequest request, IHttpResponse response, IHttpPostForm httpPostForm, ILoggerFactory loggerFactory)
        {
            // All four collaborators are kept for the object's lifetime and used by every send and
            // receive call.
            logger = loggerFactory.CreateLogger<HttpArtifactBinding>();
            this.request = request;
            this.response = response;
            this.httpPostForm = httpPostForm;
        }

        /// <summary>
        /// Determines whether this HTTP request is a valid HTTP-Artifact binding request.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if this HTTP request is a valid HTTP-Artifact binding request; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsValid()
        {
            // Any exception while reading the method, query or form is logged at debug level and
            // turned into false rather than propagated.
            try
            {
                // Only GET and POST are recognised; any other method falls through to false.
                if (request.Method == HttpMethod.Get.Method)
                {
                    if (request.Query.ContainsKey(HttpArtifactUrl.QueryNames.SAMLart))
                    {
                        // It's an HTTP Artifact binding message.
                        return true;
                    }
                }
                else if (request.Method == HttpMethod.Post.Method)
                {
                    // The comparison is exact, so a content type with a parameter such as a
                    // charset suffix yields false; checking first also keeps Form from being read
                    // on non-form bodies.
                    if (request.ContentType != "application/x-www-form-urlencoded")
                    {
                        return false;
                    }

                    // Only the key's presence is tested, so an empty SAMLart still counts as valid
                    // here and is rejected later by ParsePostData.
                    if (request.Form.ContainsKey(FormVariableNames.SAMLart))
                    {
                        // It's an HTTP Artifact binding message.
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                logger.LogDebug(exception, "The HTTP request isn't valid for the HTTP-Artifact binding.");
            }

            return false;
        }

        /// <summary>
        /// Sends an SAML artifact over the SAML HTTP-Artifact binding asynchronously.
        /// </summary>
        /// <param name="url">The URL for the artifact recipient.</param>
        /// <param name="encoding">The HTTP artifact encoding.</param>
        /// <param name="artifact">The artifact.</param>
        /// <param name="relayState">Optional RelayState data.</param>
        /// <returns>An asynchronous task that returns no value.</returns>
        public virtual async Task SendArtifactAsync(string url, ArtifactEncoding encoding, HttpArtifact artifact, string relayState = null)
        {
            try
            {
                logger.LogDebug("Sending a SAML artifact over HTTP-Artifact.");

                // The caller's encoding choice alone picks form POST or redirect; the artifact and
                // relay state are treated the same either way.
                switch (encoding)
                {
                    case ArtifactEncoding.Form:
                        await SendFormEncodedArtifact(url, artifact, relayState);
                        break;

                    case ArtifactEncoding.Url:
                        await SendUrlEncodedArtifact(url, artifact, relayState);
                        break;

                    default:
                        // Thrown inside the try, so the catch below wraps it again as the inner
                        // exception.
                        throw new SamlBindingException($"The HTTP Artifact encoding {encoding} is not supported.");
                }

                logger.LogDebug("The SAML artifact has been sent over HTTP-Artifact.");
            }
            catch (Exception exception)
            {
                // Helpers that already throw SamlBindingException are wrapped once more, giving
                // callers a general send failure with the detailed cause as InnerException.
                throw new SamlBindingException("Failed to send the SAML artifact over HTTP-Artifact.", exception);
            }
        }

        private async Task SendFormEncodedArtifact(string url, HttpArtifact artifact, string relayState = null)
        {
            // Headers go on before anything is written to the body.
            response.AddHeader("Content-Type", "text/html; charset=utf-8");

            HttpPostFormContent formContent = CreateHtmlForm(url, artifact, relayState);

            // Any extra headers the form helper asks for are copied onto the response as well.
            foreach (string header in formContent.HttpHeaders.Keys)
            {
                response.AddHeader(header, formContent.HttpHeaders[header]);
            }

            // Flushing rather than disposing the writer pushes the HTML out while leaving
            // response.Body open; the writer's default UTF-8 without a byte order mark matches the
            // charset header.
            StreamWriter streamWriter = new StreamWriter(response.Body);
            await streamWriter.WriteAsync(formContent.HtmlForm);
            await streamWriter.FlushAsync();
        }

        private Task SendUrlEncodedArtifact(string url, HttpArtifact artifact, string relayState = null)
        {
            // A null or empty relay state is left out of the URL entirely.
            url = CreateUrl(url, artifact, relayState);

            logger.LogDebug("Redirecting to: " + url);
            // The redirect is set synchronously, so a completed task is returned.
            response.Redirect(url);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Receives a SAML artifact and relayed state data over the SAML HTTP-Artifact binding asynchronously.
        /// </summary>
        /// <returns>The received data.</returns>
        public virtual Task<ReceiveResult> ReceiveArtifactAsync()
        {
            try
            {
                logger.LogDebug("Receiving a SAML artifact over HTTP-Artifact.");

                LogUtility.Log(logger, request);

                ReceiveResult result;

                // The method string decides the source: POST reads form fields, GET reads the
                // query string, anything else fails.
                if (request.Method == HttpMethod.Post.Method)
                {
                    result = ReceiveFormEncodedArtifact();
                }
                else if (request.Method == HttpMethod.Get.Method)
                {
                    result = ReceiveUrlEncodedArtifact();
                }
                else
                {
                    throw new SamlBindingException($"The HTTP request method {request.Method} is not supported.");
                }

                logger.LogDebug($"A SAML artifact has been received over HTTP-Artifact.");

                // All parsing is synchronous; the result is only wrapped in a task.
                return Task.FromResult(result);
            }
            catch (Exception exception)
            {
                throw new SamlBindingException($"Failed to receive a SAML artifact over HTTP-Artifact.", exception);
            }
        }

        private ReceiveResult ReceiveFormEncodedArtifact()
        {
            LogUtility.Log(logger, request);

            // Parse the POST data.
            return ParsePostData();
        }

        /// <summary>
        /// The whole query string is parsed; FromString pulls out SAMLart and RelayState and keeps
        /// the rest as BaseUrl, which is not used here.
        /// </summary>
        private ReceiveResult ReceiveUrlEncodedArtifact()
        {
            // Parse the URL.
            return ParseUrlAsync(request.QueryString);
        }

        private HttpPostFormContent CreateHtmlForm(string url, HttpArtifact artifact, string relayState)
        {
            try
            {
                string artifactString = artifact.ToString();

                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Creating an HTTP Artifact HTML form.");
                    logger.LogDebug($"SAML artifact: {artifactString}");
                    logger.LogDebug($"Relay state: {relayState}");
                    logger.LogDebug($"URL: {url}");
                }

                // The literal field names equal the FormVariableNames values, so ParsePostData on
                // the receiving side reads the same names.
                var httpPostFormContent = httpPostForm.Create(url, "SAMLart", artifactString, "RelayState", relayState);
                logger.LogDebug($"HTML form: {httpPostFormContent.HtmlForm}");

                return httpPostFormContent;
            }
            catch (Exception exception)
            {
                throw new SamlBindingException("Failed to create the HTTP Artifact HTML form.", exception);
            }
        }

        private string CreateUrl(string baseUrl, HttpArtifact artifact, string relayState)
        {
            try
            {
                var artifactString = artifact.ToString();

                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Creating an HTTP-Artifact redirect URL.");
                    logger.LogDebug($"SAML artifact: {artifactString}");
                    logger.LogDebug($"Relay State: {relayState}");
                }

                // For example, base "/acs?x=1" gives "/acs?x=1&SAMLart=…&RelayState=…", while base
                // "/acs" gets "?" as the separator; both values are URL-encoded by default.
                string url = new HttpArtifactUrl
                {
                    BaseUrl = baseUrl,
                    Artifact = artifactString,
                    RelayState = relayState

                }.ToString();

                logger.LogDebug($"HTTP Artifact URL: {url}");
                return url;
            }
            catch (Exception exception)
            {
                throw new SamlBindingException("Failed to create the HTTP Artifact URL.", exception);
            }
        }

        private ReceiveResult ParsePostData()
        {
            try
            {
                logger.LogDebug("Parsing the HTTP artifact post data.");

                // The binding URN tells later processing which binding the message arrived over.
                var result = new ReceiveResult
                {
                    Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact"
                };

                var parameterName = FormVariableNames.SAMLart;
                var parameterValue = GetParameterValue(parameterName);

                // The artifact is required, so a missing field and an empty value both end parsing
                // with an exception.
                if (string.IsNullOrEmpty(parameterValue))
                {
                    throw new SamlBindingException($"The HTTP Artifact post data doesn't include a SAML artifact.");
                }

                result.Artifact = parameterValue;

                parameterName = FormVariableNames.RelayState;
                parameterValue = GetParameterValue(parameterName);

                // An absent or empty relay state leaves result.RelayState at its default.
                if (!string.IsNullOrEmpty(parameterValue))
                {
                    result.RelayState = parameterValue;
                }

                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug($"SAML artifact: {result.Artifact}");
                    logger.LogDebug($"Relay state: {result.RelayState}");
                }

                return result;
            }
            catch (Exception exception)
            {
                throw new SamlBindingException("Failed to parse the HTTP artifact post data.", exception);
            }
        }

        private ReceiveResult ParseUrlAsync(string url)
        {
            try
            {
                var httpArtifactUrl = new HttpArtifactUrl();
                httpArtifactUrl.FromString(url);

                // Only the artifact is checked; an empty relay state is copied through unchanged.
                if (string.IsNullOrEmpty(httpArtifactUrl.Artifact))
                {
                    throw new SamlBindingException("The HTTP artifact binding URL doesn't include a SAML artifact.");
                }

                var result = new ReceiveResult
                {
                    Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact",
                    Artifact = httpArtifactUrl.Artifact,
                    RelayState = httpArtifactUrl.RelayState
                };

                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug($"SAML artifact: {result.Artifact}");
                    logger.LogDebug($"Relay state: {result.RelayState}");
                }

                return result;
            }
            catch (Exception exception)
            {
                throw new SamlBindingException("Failed to parse the HTTP artifact URL.", exception);
            }
        }

        /// <summary>
        /// Returns null when the field is absent, an empty value without logging, and otherwise
        /// logs and returns the value; a field sent more than once comes back as its values joined
        /// by commas through StringValues' string conversion.
        /// </summary>
        private string GetParameterValue(string parameterName)
        {
            if (!request.Form.ContainsKey(parameterName))
            {
                return null;
            }

            StringValues parameterValue = request.Form[parameterName];

            if (string.IsNullOrEmpty(parameterValue))
            {
                return parameterValue;
            }

            logger.LogDebug($"Retrieved parameter {parameterName}: {parameterValue}");

            return parameterValue;
        }

        /// <summary>
        /// Set once in the constructor and never reassigned.
        /// </summary>
        readonly ILogger<HttpArtifactBinding> logger;
        readonly IHttpPostForm httpPostForm;
        readonly IHttpRequest request;
        readonly IHttpResponse response;
    }
}
