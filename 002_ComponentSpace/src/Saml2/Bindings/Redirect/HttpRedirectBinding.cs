/*
 * Carries SAML messages in the query string of an HTTP GET redirect, in both directions. On send,
 * SendMessageAsync calls CreateUrl, which deflates and Base64-encodes the message through
 * EncodeMessage, signs the URL string with GenerateSignature when a key is given, then sets the
 * base URL and hands the result to the response's Redirect. On receive, ReceiveMessageAsync checks
 * IsValid, and ParseUrlAsync unpacks the request query string and inflates the message through
 * DecodeMessage. When a key is given, ParseUrlAsync also calls VerifySignatureAsync, which
 * rebuilds the signed string from the raw query values and passes it to VerifySignature. Signing
 * and verifying share GetHashAlgorithmName and map each supported algorithm URI to RSA with PKCS#1
 * padding, RSA with PSS padding, or ECDSA.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.Bindings.Redirect
{
    /// <summary>
    /// Encapsulates a SAML request or response using the HTTP redirect URL.
    /// </summary>
    public class HttpRedirectBinding : IHttpRedirectBinding
    {
        /// <summary>
        /// Size of the chunk buffer that DecodeMessage reads inflated bytes into. It limits each
        /// single read, not the message length, because the loop keeps appending chunks until the
        /// stream is drained.
        /// </summary>
        private const int bufferSize = 1024;
        private readonly ILogger<HttpRedirectBinding> logger;
        private readonly IHttpRequest request;
        private readonly IHttpResponse response;

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="request">The HTTP request.</param>
        /// <param name="response">The HTTP response.</param>
        /// <param name="loggerFactory">The Logger factory.</param>
        public HttpRedirectBinding(IHttpRequest request, IHttpResponse response, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<HttpRedirectBinding>();
            this.request = request;
            this.response = response;
        }

        /// <summary>
        /// Determines if the HTTP request is valid for the HTTP-Redirect binding.
        /// </summary>
        /// <returns>True if valid, otherwise false.</returns>
        public virtual bool IsValid()
        {
            // Any exception raised while reading the method or the query is logged at debug level
            // and turned into false rather than propagated.
            try
            {
                // Verify the HTTP request method.
                if (request.Method != HttpMethod.Get.Method)
                    return false;

                // HTTP-Redirect requests have a SAMLRequest query string parameter.
                if (request.Query.ContainsKey("SAMLRequest"))
                    return true;

                // HTTP-Redirect responses have a SAMLResponse query string parameter.
                if (request.Query.ContainsKey("SAMLResponse"))
                    return true;
            }
            catch (Exception exception)
            {
                logger.LogDebug(exception, "The HTTP request isn't valid for the HTTP-Redirect binding.");
            }

            // Reached for a GET that carries neither SAMLRequest nor SAMLResponse, and after a
            // caught exception.
            return false;
        }

        /// <summary>
        /// Sends the SAML message in an HTTP redirect.
        /// </summary>
        /// <param name="url">The destination URL.</param>
        /// <param name="message">The SAML message.</param>
        /// <param name="isResponse">Is the message a SAML response?</param>
        /// <param name="relayState">The relay state.</param>
        /// <param name="key">The optional signing key.</param>
        /// <param name="signatureAlgorithm">The optional signature algorithm.</param>
        public virtual Task SendMessageAsync(string url, string message, bool isResponse, string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
        {
            try
            {
                logger.LogDebug("Sending a SAML message over HTTP-Redirect.");

                // The returned string replaces the destination argument, so the redirect goes to
                // the full URL that CreateUrl built from it.
                url = CreateUrl(url, message, isResponse, relayState, key, signatureAlgorithm);

                logger.LogDebug("Redirecting to: " + url);

                response.Redirect(url);
               
                logger.LogDebug("The SAML message has been sent over HTTP-Redirect.");
                // All of the work above is synchronous, so the Task return type is met with an
                // already completed task.
                return Task.CompletedTask;
            }
            catch (Exception exception)
            {
                // Every failure is wrapped once more, including a SamlBindingException from
                // CreateUrl, so callers see this outer message with the cause as the inner
                // exception.
                throw new SamlBindingException("Failed to send the SAML message over HTTP-Redirect.", exception);
            }
        }

        /// <summary>
        /// Receives and validates an HTTP redirect containing a SAML message.
        /// </summary>
        /// <param name="key">The optional verification key.</param>
        /// <returns>The SAML message.</returns>       
        public virtual Task<ReceiveResult> ReceiveMessageAsync(AsymmetricAlgorithm key)
        {
            try
            {
                logger.LogDebug("Receiving a SAML message over HTTP-Redirect.");
                // The incoming request is logged before validation so that rejected requests also
                // appear in the log.
                LogUtility.Log(logger, request);

                // IsValid also returns false for a GET that has neither SAMLRequest nor
                // SAMLResponse, and that case ends here too, even though the message names only
                // the method.
                if (!IsValid())
                    throw new SamlBindingException("The message is not an HTTP GET. The request method is: " + request.Method + ".");

                // The raw query string is parsed here. ParseUrlAsync also checks the signature
                // when key is not null, so the returned task carries both outcomes.
                var receiveResult = ParseUrlAsync(request.QueryString, key);

                logger.LogDebug("The SAML message has been received over HTTP-Redirect.");
                return receiveResult;
            }
            catch (Exception exception)
            {
                throw new SamlBindingException("Failed to receive the SAML message over HTTP-Redirect.", exception);
            }
        }

        /// <summary>
        /// Verifies an HTTP redirect SAML message signature.
        /// </summary>
        /// <param name="key">The verification key.</param>
        public virtual Task<bool> VerifySignatureAsync(AsymmetricAlgorithm key)
        {
            try
            {
                // Unpack the URL.
                var httpRedirectUrl = new HttpRedirectUrl();
                // This first parse uses the default settings. It supplies the Signature and
                // SignatureAlgorithm values that are used below.
                httpRedirectUrl.FromString(this.request.QueryString);

                // Use the canonical query string to verify the signature. Don't decode or encode.
                var httpRedirectUrlVerify = new HttpRedirectUrl
                {
                    UrlDecode = false,
                    UrlEncode = false
                };

                // This second parse keeps each value exactly as it appeared in the query string.
                // The bytes checked then match the received text rather than a decoded and
                // re-encoded form that could differ from what was signed.
                httpRedirectUrlVerify.FromString(this.request.QueryString);

                // A fresh object gets only the message, kind, relay state and algorithm. Signature
                // and BaseUrl are left unset, which mirrors the fields CreateUrl had set when it
                // took the string to sign.
                var httpRedirectUrlForVerification = new HttpRedirectUrl
                {
                    UrlDecode = false,
                    UrlEncode = false,
                    Message = httpRedirectUrlVerify.Message,
                    IsResponse = httpRedirectUrlVerify.IsResponse,
                    RelayState = httpRedirectUrlVerify.RelayState,
                    SignatureAlgorithm = httpRedirectUrlVerify.SignatureAlgorithm
                };

                byte[] dataToVerify = Encoding.UTF8.GetBytes(httpRedirectUrlForVerification.ToString());
                // The signature from the decoding parse is Base64-decoded. Malformed Base64 throws
                // here and is reported as a signature exception below.
                byte[] signature = Convert.FromBase64String(httpRedirectUrl.Signature);

                // The algorithm used is the one named in the received URL. VerifySignature throws
                // for an unknown URI or a mismatched key type, and returns false only when the
                // signature does not match.
                return Task.FromResult(VerifySignature(key, dataToVerify, signature, httpRedirectUrl.SignatureAlgorithm));
            }
            catch (Exception exception)
            {
                throw new SamlSignatureException("Failed to verify signature on HTTP redirect message.", exception);
            }
        }

        /// <summary>
        /// Gets the hash algorithm name to use for a signature algorithm.
        /// </summary>
        /// <param name="signatureAlgorithm">The signature algorithm URL.</param>
        /// <returns>The HashAlgorithmName</returns>
        protected virtual HashAlgorithmName GetHashAlgorithmName(string signatureAlgorithm)
        {
            // Maps the twelve algorithm URIs handled by GenerateSignature and VerifySignature to
            // four digests, by the hash named in each URI; for example, the ecdsa-sha384 URI
            // yields SHA384. The padding and key type are chosen by the callers, not here.
            switch (signatureAlgorithm)
            {
                case "http://www.w3.org/2000/09/xmldsig#rsa-sha1":
                case "http://www.w3.org/2007/05/xmldsig-more#sha1-rsa-MGF1":
                case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha1":
                    return HashAlgorithmName.SHA1;

                case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256":
                case "http://www.w3.org/2007/05/xmldsig-more#sha256-rsa-MGF1":
                case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256":
                    return HashAlgorithmName.SHA256;

                case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384":
                case "http://www.w3.org/2007/05/xmldsig-more#sha384-rsa-MGF1":
                case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha384":
                    return HashAlgorithmName.SHA384;

                case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512":
                case "http://www.w3.org/2007/05/xmldsig-more#sha512-rsa-MGF1":
                case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha512":
                    return HashAlgorithmName.SHA512;

                default:
                    // A null or unrecognised URI reaches this exception, because a C# switch on a
                    // null string goes to default rather than throwing.
                    throw new SamlSignatureException("The signature algorithm " + signatureAlgorithm + " is not supported.");
            }
        }

        /// <summary>
        /// Generates a digital signature.
        /// </summary>
        /// <param name="key">The signing key.</param>
        /// <param name="signatureAlgorithm">The signature algorithm URL.</param>        
        /// <param name="dataToSign">The data to sign.</param>
        /// <returns>The digital signature.</returns>
        protected virtual byte[] GenerateSignature(AsymmetricAlgorithm key, string signatureAlgorithm, byte[] dataToSign)
        {
            try
            {
                // The IsEnabled guard skips formatting the data bytes when debug logging is off.
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Signing data: " + LogUtility.ToString(dataToSign));
                    logger.LogDebug("Signature algorithm: " + signatureAlgorithm + ".");
                }

                byte[] signature = null;

                // Each URI family fixes both the key type and the padding. The plain rsa-shaN URIs
                // use RSA with PKCS#1 v1.5 padding, the shaN-rsa-MGF1 URIs use RSA with PSS
                // padding, and the ecdsa-shaN URIs need an ECDsa key.
                switch (signatureAlgorithm)
                {
                    case "http://www.w3.org/2000/09/xmldsig#rsa-sha1":
                    case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256":
                    case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384":
                    case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512":
                        // The key type is checked before the cast. An ECDsa key paired with an RSA
                        // URI therefore gives a descriptive exception instead of an
                        // InvalidCastException.
                        if (key is not RSA)
                            throw new SamlSignatureException($"The key type {key.GetType().FullName} is not supported for the signature algorithm {signatureAlgorithm}.");
                        signature = ((RSA)key).SignData(dataToSign, GetHashAlgorithmName(signatureAlgorithm), RSASignaturePadding.Pkcs1);
                        break;

                    case "http://www.w3.org/2007/05/xmldsig-more#sha1-rsa-MGF1":
                    case "http://www.w3.org/2007/05/xmldsig-more#sha256-rsa-MGF1":
                    case "http://www.w3.org/2007/05/xmldsig-more#sha384-rsa-MGF1":
                    case "http://www.w3.org/2007/05/xmldsig-more#sha512-rsa-MGF1":
                        if (key is not RSA)
                            throw new SamlSignatureException($"The key type {key.GetType().FullName} is not supported for the signature algorithm {signatureAlgorithm}.");
                        signature = ((RSA)key).SignData(dataToSign, GetHashAlgorithmName(signatureAlgorithm), RSASignaturePadding.Pss);
                        break;
                    
                    case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha1":
                    case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256":
                    case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha384":
                    case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha512":
                        if (key is not ECDsa)
                            throw new SamlSignatureException($"The key type {key.GetType().FullName} is not supported for the signature algorithm {signatureAlgorithm}.");
                        // ECDSA takes no padding mode, so only the hash name is passed.
                        signature = ((ECDsa)key).SignData(dataToSign, GetHashAlgorithmName(signatureAlgorithm));
                        break;

                    default:
                        throw new SamlSignatureException("The signature algorithm " + signatureAlgorithm + " is not supported.");
                };

                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Signature: " + LogUtility.ToString(signature));
                }

                return signature;
            }
            catch (Exception exception)
            {
                // Any failure is rewrapped, including the exceptions thrown inside the switch, so
                // the specific message ends up as the inner exception.
                throw new SamlSignatureException("Failed to generate signature.", exception);
            }
        }

        /// <summary>
        /// Verifies a digital signature.
        /// </summary>
        /// <param name="key">The verification key.</param>
        /// <param name="signedData">The data that's been signed.</param>
        /// <param name="signature">The signature to verify.</param>
        /// <param name="signatureAlgorithm">The signature algorithm URL.</param>
        /// <returns>True if the signature has been verified, otherwise false.</returns>
        protected virtual bool VerifySignature(AsymmetricAlgorithm key, byte[] signedData, byte[] signature, string signatureAlgorithm)
        {
            try
            {
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Verifying signature: " + LogUtility.ToString(signature));
                    logger.LogDebug("Signed data: " + LogUtility.ToString(signedData));
                }

                bool verified = false;

                // On receive, this URI comes from the query string, so the sender's choice decides
                // the key type and padding expected of the caller's key. A URI outside the twelve
                // supported ones throws rather than returning false.
                switch (signatureAlgorithm)
                {
                    case "http://www.w3.org/2000/09/xmldsig#rsa-sha1":
                    case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256":
                    case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384":
                    case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512":
                        if (key is not RSA)
                            throw new SamlSignatureException($"The key type {key.GetType().FullName} is not supported for the signature algorithm {signatureAlgorithm}.");
                        // VerifyData returns false for a signature that does not match, and that
                        // value becomes the method's result. Only unsupported input throws.
                        verified = ((RSA)key).VerifyData(signedData, signature, GetHashAlgorithmName(signatureAlgorithm), RSASignaturePadding.Pkcs1);
                        break;

                    case "http://www.w3.org/2007/05/xmldsig-more#sha1-rsa-MGF1":
                    case "http://www.w3.org/2007/05/xmldsig-more#sha256-rsa-MGF1":
                    case "http://www.w3.org/2007/05/xmldsig-more#sha384-rsa-MGF1":
                    case "http://www.w3.org/2007/05/xmldsig-more#sha512-rsa-MGF1":
                        if (key is not RSA)
                            throw new SamlSignatureException($"The key type {key.GetType().FullName} is not supported for the signature algorithm {signatureAlgorithm}.");
                        verified = ((RSA)key).VerifyData(signedData, signature, GetHashAlgorithmName(signatureAlgorithm), RSASignaturePadding.Pss);
                        break;

                    case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha1":
                    case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256":
                    case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha384":
                    case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha512":
                        if (key is not ECDsa)
                            throw new SamlSignatureException($"The key type {key.GetType().FullName} is not supported for the signature algorithm {signatureAlgorithm}.");
                        verified = ((ECDsa)key).VerifyData(signedData, signature, GetHashAlgorithmName(signatureAlgorithm));
                        break;

                    default:
                        throw new SamlSignatureException("The signature algorithm " + signatureAlgorithm + " is not supported.");
                };

                logger.LogDebug($"Signature verified: {verified}");
                return verified;
            }
            catch (Exception exception)
            {
                throw new SamlSignatureException("Failed to verify signature.", exception);
            }
        }

        /// <summary>
        /// Creates the HTTP redirect URL to send the SAML message in an HTTP redirect.
        /// </summary>
        /// <param name="baseUrl">The base URL.</param>
        /// <param name="message">The SAML message.</param>
        /// <param name="relayState">The relay state.</param>
        /// <param name="key">The signing key.</param>
        /// <param name="signatureAlgorithm">The signature algorithm.</param>
        private string CreateUrl(string baseUrl, string message, bool isResponse, string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
        {
            try
            {
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    string kind = isResponse ? "response" : "request";
                    logger.LogDebug("Creating an HTTP-Redirect URL.");
                    logger.LogDebug("SAML " + kind + ": " + message);
                    logger.LogDebug("Relay State: " + relayState);
                }

                HttpRedirectUrl httpRedirectUrl = new HttpRedirectUrl
                {
                    Message = EncodeMessage(message),
                    IsResponse = isResponse,
                    RelayState = relayState
                };

                // Signing happens only when a key is supplied. With a null key, neither a
                // signature algorithm nor a signature is set on the URL.
                if (key is not null)
                {
                    // With a key but no algorithm, RSA-SHA256 is assumed. For example, an RSA key
                    // with a null algorithm is signed with SHA256 and PKCS#1 padding, while an
                    // ECDsa key with a null algorithm fails the key type check in
                    // GenerateSignature.
                    if (string.IsNullOrEmpty(signatureAlgorithm))
                        signatureAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

                    httpRedirectUrl.SignatureAlgorithm = signatureAlgorithm;

                    // ToString is taken while Signature and BaseUrl are still unset, and
                    // VerifySignatureAsync rebuilds its string from the same four fields. Setting
                    // either of them earlier would change the signed bytes on the sending side
                    // only.
                    byte[] signature = GenerateSignature(key, signatureAlgorithm, Encoding.UTF8.GetBytes(httpRedirectUrl.ToString()));
                    httpRedirectUrl.Signature = Convert.ToBase64String(signature);
                }
  
                // The base URL is set only after signing, so it plays no part in the signed
                // string.
                httpRedirectUrl.BaseUrl = baseUrl;

                var url = httpRedirectUrl.ToString();

                logger.LogDebug("HTTP Redirect URL: " + url);
                return url;
            }
            catch (Exception exception)
            {
                throw new SamlBindingException("Failed to create the HTTP Redirect URL.", exception);
            }
        }

        /// <summary>
        /// Parses the HTTP redirect URI containing a SAML message
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="key">The optional verification key.</param>
        /// <returns>The receive result.</returns>
        private async Task<ReceiveResult> ParseUrlAsync(string url, AsymmetricAlgorithm key)
        {
            try
            {
                logger.LogDebug("Parsing the HTTP Redirect URL: " + url);

                var httpRedirectUrl = new HttpRedirectUrl();
                httpRedirectUrl.FromString(url);

                // An empty or absent message parameter is rejected before decoding, because
                // inflating nothing would yield an empty SAML message.
                if (String.IsNullOrEmpty(httpRedirectUrl.Message))
                    throw new SamlBindingException("The HTTP redirect binding URL doesn't include a SAML message.");

                // IsSigned only reports whether a Signature value is present and says nothing
                // about validity. Validity is checked below, and only when a key is passed.
                ReceiveResult receiveResult = new ReceiveResult
                {
                    Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect",
                    Message = DecodeMessage(httpRedirectUrl.Message),
                    RelayState = httpRedirectUrl.RelayState,
                    IsSigned = !String.IsNullOrEmpty(httpRedirectUrl.Signature),
                    SignatureAlgorithm = httpRedirectUrl.SignatureAlgorithm,
                    Signature = httpRedirectUrl.Signature
                };

                if (logger.IsEnabled(LogLevel.Debug))
                {
                    string kind = httpRedirectUrl.IsResponse ? "response" : "request";
                    logger.LogDebug("SAML " + kind + ": " + receiveResult.Message);
                    logger.LogDebug("Relay State: " + receiveResult.RelayState);
                }

                // If the key is supplied, a signature will have been received and must be verified.
                if (key is not null && !await VerifySignatureAsync(key))
                    throw new SamlSignatureException("Failed to verify signature on HTTP redirect message.");

                // Reached when no key was given or when the signature verified.
                // VerifySignatureAsync reads the request's query string again instead of using
                // url.
                return receiveResult;
            }
            catch (Exception exception)
            {
                throw new SamlBindingException("Failed to parse the HTTP Redirect URL.", exception);
            }
        }

        /// <summary>
        /// Encodes a SAML message to be carried in an HTTP redirect.
        /// </summary>
        /// <param name="message">The SAML message to encode</param>
        /// <returns>The encoded SAML message.</returns>
        private string EncodeMessage(string message)
        {
            logger.LogDebug("Encoding SAML message: " + message);

            try
            {
                // Encode the message using base64 and deflate.
                var data = Encoding.UTF8.GetBytes(message);

                using (var memoryStream = new MemoryStream())
                {
                    // DeflateStream writes raw DEFLATE data, with no zlib header or checksum
                    // around it.
                    using (var deflateStream = new System.IO.Compression.DeflateStream(memoryStream, System.IO.Compression.CompressionMode.Compress))
                    {
                        deflateStream.Write(data, 0, data.Length);
                    }

                    // ToArray is called only after the deflate stream is disposed, because
                    // disposal flushes the final compressed block. Reading inside the inner using
                    // could return truncated data. ToArray still works on a MemoryStream that the
                    // deflate stream's disposal has closed.
                    var encodedMessage = Convert.ToBase64String(memoryStream.ToArray());

                    logger.LogDebug("Encoded SAML message: " + encodedMessage);

                    return encodedMessage;
                }
            }
            catch (Exception exception)
            {
                // UTF-8 or compression failures are reported as a binding exception with the cause
                // inside.
                throw new SamlBindingException("Failed to encode the SAML message using deflate.", exception);
            }
        }

        /// <summary>
        /// Deocdes a SAML message carried in an HTTP redirect.
        /// </summary>
        /// <param name="encodedMessage">The encoded SAML message.</param>
        /// <returns>The decoded SAML messsage.</returns>
        private string DecodeMessage(string encodedMessage)
        {
            logger.LogDebug("Decoding SAML message: " + encodedMessage);

            try
            {
                // Decode the message using base64 and deflate.
                var data = Convert.FromBase64String(encodedMessage);
                // One buffer is reused for every read, so only its first "read" bytes are valid
                // after each call.
                var buffer = new byte[bufferSize];

                using (var messageStream = new MemoryStream())
                {
                    using (var memoryStream = new MemoryStream(data))
                    {
                        using (var deflateStream = new System.IO.Compression.DeflateStream(memoryStream, System.IO.Compression.CompressionMode.Decompress))
                        {
                            while (true)
                            {
                                // Read may return fewer bytes than requested, so only the returned
                                // count is copied. For example, 2,500 inflated bytes could arrive
                                // as reads of 1,024, 1,024 and 452, followed by 0.
                                int read = deflateStream.Read(buffer, 0, buffer.Length);

                                // Zero marks the end of the compressed data and ends the loop.
                                if (read == 0)
                                    break;

                                messageStream.Write(buffer, 0, read);
                            }
                        }
                    }

                    // The inflated bytes are decoded as UTF-8, the same encoding EncodeMessage
                    // uses.
                    var decodedMessage = Encoding.UTF8.GetString(messageStream.ToArray());

                    logger.LogDebug("Decoded SAML message: " + decodedMessage);

                    return decodedMessage;
                }
            }
            catch (Exception exception)
            {
                // Invalid Base64, corrupt DEFLATE data and similar failures all surface as this
                // binding exception with the cause inside.
                throw new SamlBindingException("Failed to decode the SAML message using deflate.", exception);
            }
        }
    }
}
