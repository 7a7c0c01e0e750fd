/*
 * Moves an artifact token and an optional relay state between sites over HTTP, either as hidden
 * fields in an HTML form written to the response or as query parameters on a redirect, and reads
 * them back from an incoming form or query string. Each sending method and each string-receiving
 * method exists twice, once for the HttpResponseBase/HttpRequestBase abstractions and once for the
 * concrete HttpResponse/HttpRequest, and the twins have identical bodies, so a change to one must
 * be copied to the other. The typed receive methods first call the string receive method for the
 * same transport and then parse the text as a type 4 artifact. Every method rethrows SAMLException
 * unchanged and wraps any other exception in SAMLBindingException.
 */
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using System;
using System.Collections.Specialized;
using System.Web;

namespace ComponentSpace.SAML2.Bindings
{
    /// <summary>
    /// HTTP Artifact Binding Protocol.
    /// </summary>
    public static class HTTPArtifactBinding
    {
        #region Methods

        #region SendArtifactInForm

        /// <summary>
        /// Send an artifact using HTTP in a form.
        /// </summary>
        /// <param name="httpResponse">The HTTP response to which the artifact is to be added.</param>
        /// <param name="targetURL">The endpoint URL where the SAML message is sent.</param>
        /// <param name="artifact">The artifact.</param>
        /// <param name="relayState">The (optional) relay state.</param>
        public static void SendArtifactInForm(HttpResponseBase httpResponse, string targetURL, HTTPArtifact artifact, string relayState)
        {
            // A null artifact fails at its first ToString call, and that NullReferenceException
            // leaves as a SAMLBindingException through the second catch. A null httpResponse is
            // only touched in form.Write, after the form has been built.
            try
            {
                // The guard keeps the String.Format call and the extra artifact.ToString call off
                // the normal path, so nothing is built when verbose logging is off.
                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose(String.Format("Sending artifact in form over HTTP Artifact, targetURL={0}, artifact={1}, relayState={2}", 
                        targetURL, artifact.ToString(), relayState));
                }

                // Create the HTML form.
                SAMLForm form = new SAMLForm();

                // Set the target URL.
                form.ActionURL = targetURL;

                // Set the artifact.
                form.AddHiddenControl(HiddenControlNames.SAMLart, artifact.ToString());

                // Add the relay state.
                if (relayState != null)
                {
                    // Only a null relay state is left out of the form. An empty string still
                    // produces an empty RelayState control, and the receiving side passes it back
                    // as it finds it.
                    form.AddHiddenControl(HiddenControlNames.RelayState, relayState);
                }

                // Write the form.
                form.Write(httpResponse);

                // Reached only after form.Write returns without throwing, so this log line marks a
                // completed write.
                Diagnostics.Verbose("Artifact sent in form over HTTP Artifact");
            }
            catch (SAMLException)
            {
                // An exception that is already a SAML exception is rethrown with its original
                // stack, so callers see the specific error rather than a wrapped copy.
                throw;
            }
            catch (Exception exception)
            {
                // Any other failure, from SAMLForm or from the response, is wrapped with the
                // step's message, and the original exception is kept as the inner exception.
                throw new SAMLBindingException("Failed to send artifact in form over HTTP Artifact.", exception);
            }
        }

        /// <summary>
        /// Send an artifact using HTTP in a form.
        /// </summary>
        /// <param name="httpResponse">The HTTP response to which the artifact is to be added.</param>
        /// <param name="targetURL">The endpoint URL where the SAML message is sent.</param>
        /// <param name="artifact">The artifact.</param>
        /// <param name="relayState">The (optional) relay state.</param>
        public static void SendArtifactInForm(HttpResponse httpResponse, string targetURL, HTTPArtifact artifact, string relayState)
        {
            // This body repeats the HttpResponseBase overload step for step; only the response
            // type handed to form.Write differs, so the two must be kept in step.
            try
            {
                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose(String.Format("Sending artifact in form over HTTP Artifact, targetURL={0}, artifact={1}, relayState={2}",
                        targetURL, artifact.ToString(), relayState));
                }

                // Create the HTML form.
                SAMLForm form = new SAMLForm();

                // Set the target URL.
                form.ActionURL = targetURL;

                // Set the artifact.
                form.AddHiddenControl(HiddenControlNames.SAMLart, artifact.ToString());

                // Add the relay state.
                if (relayState != null)
                {
                    // The same null-only rule as the other overload applies: an empty relay state
                    // is still written as a control.
                    form.AddHiddenControl(HiddenControlNames.RelayState, relayState);
                }

                // Write the form.
                form.Write(httpResponse);

                Diagnostics.Verbose("Artifact sent in form over HTTP Artifact");
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // The wrapping message is shared with the twin overload, so the log alone does not
                // show which response type was in use.
                throw new SAMLBindingException("Failed to send artifact in form over HTTP Artifact.", exception);
            }
        }
        #endregion

        #region SendArtifactInQueryString

        /// <summary>
        /// Send an artifact using HTTP in a query string.
        /// </summary>
        /// <param name="httpResponse">The HTTP response to which the artifact is to be added.</param>
        /// <param name="redirectURL">The URL to which the artifact is to be redirected.</param>
        /// <param name="artifact">The artifact.</param>
        /// <param name="relayState">The (optional) relay state.</param>
        public static void SendArtifactInQueryString(HttpResponseBase httpResponse, string redirectURL, HTTPArtifact artifact, string relayState)
        {
            // The same two values go under the same names as in the form variant, but they are
            // handed to SAMLHTTP.Redirect instead of being written as a form, so the token travels
            // in the redirect URL.
            try
            {
                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose(String.Format("Sending artifact in query string over HTTP Artifact, redirectURL={0}, artifact={1}, relayState={2}",
                        redirectURL, artifact.ToString(), relayState));
                }

                // Create the query name-value couplets.
                NameValueCollection queryNameValues = new NameValueCollection();
                // SAMLart is added first and RelayState second. For example, artifact text A and
                // relay state "page1" give the collection {SAMLart=A, RelayState=page1}; with a
                // null relay state the collection holds only SAMLart.
                queryNameValues.Add(QueryNames.SAMLart, artifact.ToString());

                // Add the relay state.
                if (relayState != null)
                {
                    queryNameValues.Add(QueryNames.RelayState, relayState);
                }

                // Redirect.
                SAMLHTTP.Redirect(httpResponse, redirectURL, queryNameValues);

                // Logged only if SAMLHTTP.Redirect returns normally; a failure there goes to the
                // catch blocks instead.
                Diagnostics.Verbose("Artifact sent in query string over HTTP Artifact");
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Failures from the collection or from the redirect call are wrapped here with the
                // query-string message.
                throw new SAMLBindingException("Failed to send artifact in query string over HTTP Artifact.", exception);
            }
        }

        /// <summary>
        /// Send an artifact using HTTP in a query string.
        /// </summary>
        /// <param name="httpResponse">The HTTP response to which the artifact is to be added.</param>
        /// <param name="redirectURL">The URL to which the artifact is to be redirected.</param>
        /// <param name="artifact">The artifact.</param>
        /// <param name="relayState">The (optional) relay state.</param>
        public static void SendArtifactInQueryString(HttpResponse httpResponse, string redirectURL, HTTPArtifact artifact, string relayState)
        {
            // Twin of the HttpResponseBase overload above, passing the concrete HttpResponse to
            // SAMLHTTP.Redirect; keep the two bodies identical.
            try
            {
                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose(String.Format("Sending artifact in query string over HTTP Artifact, redirectURL={0}, artifact={1}, relayState={2}",
                        redirectURL, artifact.ToString(), relayState));
                }

                // Create the query name-value couplets.
                NameValueCollection queryNameValues = new NameValueCollection();
                queryNameValues.Add(QueryNames.SAMLart, artifact.ToString());

                // Add the relay state.
                if (relayState != null)
                {
                    // An empty relay state is still added as an empty parameter; only null is
                    // omitted.
                    queryNameValues.Add(QueryNames.RelayState, relayState);
                }

                // Redirect.
                SAMLHTTP.Redirect(httpResponse, redirectURL, queryNameValues);

                Diagnostics.Verbose("Artifact sent in query string over HTTP Artifact");
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLBindingException("Failed to send artifact in query string over HTTP Artifact.", exception);
            }
        }
        #endregion

        #region ReceiveArtifactInForm

        /// <summary>
        /// Receive a type 4 artifact using HTTP in a form.
        /// </summary>
        /// <param name="httpRequest">The request containing the artifact.</param>
        /// <param name="artifact">The artifact.</param>
        /// <param name="relayState">The relay state.</param>
        /// <exception cref="ComponentSpace.SAML2.Exceptions.SAMLException">Thrown if an error occurs.</exception>
        public static void ReceiveArtifactInForm(HttpRequestBase httpRequest, out HTTPArtifact artifact, out string relayState)
        {
            // The artifact is read in two stages. The string overload fetches the SAMLart field,
            // rejects a missing or empty value and fills relayState. HTTPArtifactType4 then
            // decodes the text and checks its length and type code, so an artifact of any other
            // type is rejected here even though the string overload accepted it.
            try
            {
                string artifactString = null;

                // relayState is assigned by this call before parsing starts. If the parse below
                // throws, the caller gets only the exception.
                ReceiveArtifactInForm(httpRequest, out artifactString, out relayState);

                // A value that is not base64, decodes to fewer than 44 bytes or has the wrong
                // leading type code surfaces from this constructor as SAMLBindingException.
                artifact = new HTTPArtifactType4(artifactString);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Reached only for non-SAML failures, such as a NullReferenceException from a null
                // request.
                throw new SAMLBindingException("Failed to receive artifact in form over HTTP Artifact.", exception);
            }
        }

        /// <summary>
        /// Receive a type 4 artifact using HTTP in a form.
        /// </summary>
        /// <param name="httpRequest">The request containing the artifact.</param>
        /// <param name="artifact">The artifact.</param>
        /// <param name="relayState">The relay state.</param>
        /// <exception cref="ComponentSpace.SAML2.Exceptions.SAMLException">Thrown if an error occurs.</exception>
        public static void ReceiveArtifactInForm(HttpRequest httpRequest, out HTTPArtifact artifact, out string relayState)
        {
            // Twin of the HttpRequestBase overload above, reading from the concrete HttpRequest;
            // the two stages and their order are the same.
            try
            {
                string artifactString = null;

                ReceiveArtifactInForm(httpRequest, out artifactString, out relayState);

                artifact = new HTTPArtifactType4(artifactString);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLBindingException("Failed to receive artifact in form over HTTP Artifact.", exception);
            }
        }

        /// <summary>
        /// Receive an artifact using HTTP in a form.
        /// </summary>
        /// <param name="httpRequest">The request containing the artifact.</param>
        /// <param name="artifact">The artifact.</param>
        /// <param name="relayState">The relay state.</param>
        /// <exception cref="ComponentSpace.SAML2.Exceptions.SAMLException">Thrown if an error occurs.</exception>
        public static void ReceiveArtifactInForm(HttpRequestBase httpRequest, out string artifact, out string relayState)
        {
            // The decoded form value is returned without being parsed, so any non-empty text
            // passes. Callers that need a typed artifact use the HTTPArtifact overloads, which
            // parse it afterwards.
            try
            {
                Diagnostics.Verbose("Receiving artifact in form over HTTP Artifact");
                // This call comes before any value is read, so whatever it records happens even
                // when a check below throws.
                Diagnostics.Verbose(httpRequest);

                artifact = SAMLHTTP.GetDecodedFormVariableValue(httpRequest, HiddenControlNames.SAMLart);

                // A missing field and an empty value are both treated as absent and end the
                // receive with an exception; relayState is never assigned on this path.
                if (String.IsNullOrEmpty(artifact))
                {
                    throw new SAMLBindingException("The form is missing the hidden control " + HiddenControlNames.SAMLart);
                }

                // Get the relay state.
                relayState = SAMLHTTP.GetDecodedFormVariableValue(httpRequest, HiddenControlNames.RelayState);

                // RelayState is optional: whatever GetDecodedFormVariableValue returns for it is
                // passed back without any check.
                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose(String.Format("Received artifact in form over HTTP Artifact, artifact={0}, relayState={1}",
                        artifact.ToString(), relayState));
                }
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLBindingException("Failed to receive artifact in form over HTTP Artifact.", exception);
            }
        }

        /// <summary>
        /// Receive an artifact using HTTP in a form.
        /// </summary>
        /// <param name="httpRequest">The request containing the artifact.</param>
        /// <param name="artifact">The artifact.</param>
        /// <param name="relayState">The relay state.</param>
        /// <exception cref="ComponentSpace.SAML2.Exceptions.SAMLException">Thrown if an error occurs.</exception>
        public static void ReceiveArtifactInForm(HttpRequest httpRequest, out string artifact, out string relayState)
        {
            // Twin of the HttpRequestBase form receiver above; the two must stay identical in
            // their checks and field names.
            try
            {
                Diagnostics.Verbose("Receiving artifact in form over HTTP Artifact");
                Diagnostics.Verbose(httpRequest);

                artifact = SAMLHTTP.GetDecodedFormVariableValue(httpRequest, HiddenControlNames.SAMLart);

                if (String.IsNullOrEmpty(artifact))
                {
                    // The message names the hidden control, so a log shows which field was
                    // missing.
                    throw new SAMLBindingException("The form is missing the hidden control " + HiddenControlNames.SAMLart);
                }

                // Get the relay state.
                relayState = SAMLHTTP.GetDecodedFormVariableValue(httpRequest, HiddenControlNames.RelayState);

                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose(String.Format("Received artifact in form over HTTP Artifact, artifact={0}, relayState={1}",
                        artifact.ToString(), relayState));
                }
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLBindingException("Failed to receive artifact in form over HTTP Artifact.", exception);
            }
        }
        #endregion

        #region ReceiveArtifactInQueryString

        /// <summary>
        /// Receive a type 4 artifact using HTTP in a query string.
        /// </summary>
        /// <param name="httpRequest">The request containing the artifact.</param>
        /// <param name="artifact">The artifact.</param>
        /// <param name="relayState">The relay state.</param>
        /// <exception cref="ComponentSpace.SAML2.Exceptions.SAMLException">Thrown if an error occurs.</exception>
        public static void ReceiveArtifactInQueryString(HttpRequestBase httpRequest, out HTTPArtifact artifact, out string relayState)
        {
            // The same two-stage order as the form variant applies, but the string overload reads
            // the query string, so an artifact sent in a form body is not found by this method.
            try
            {
                string artifactString = null;

                // Fills relayState from the query string before the artifact text is parsed below.
                ReceiveArtifactInQueryString(httpRequest, out artifactString, out relayState);

                // Return the artifract.
                artifact = new HTTPArtifactType4(artifactString);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLBindingException("Failed to receive artifact in query string over HTTP Artifact.", exception);
            }
        }

        /// <summary>
        /// Receive a type 4 artifact using HTTP in a query string.
        /// </summary>
        /// <param name="httpRequest">The request containing the artifact.</param>
        /// <param name="artifact">The artifact.</param>
        /// <param name="relayState">The relay state.</param>
        /// <exception cref="ComponentSpace.SAML2.Exceptions.SAMLException">Thrown if an error occurs.</exception>
        public static void ReceiveArtifactInQueryString(HttpRequest httpRequest, out HTTPArtifact artifact, out string relayState)
        {
            // Twin of the HttpRequestBase overload above, with the same delegate-then-parse order.
            try
            {
                string artifactString = null;

                ReceiveArtifactInQueryString(httpRequest, out artifactString, out relayState);

                // Return the artifract.
                artifact = new HTTPArtifactType4(artifactString);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLBindingException("Failed to receive artifact in query string over HTTP Artifact.", exception);
            }
        }

        /// <summary>
        /// Receive an artifact using HTTP in a query string.
        /// </summary>
        /// <param name="httpRequest">The request containing the artifact.</param>
        /// <param name="artifact">The artifact.</param>
        /// <param name="relayState">The relay state.</param>
        /// <exception cref="ComponentSpace.SAML2.Exceptions.SAMLException">Thrown if an error occurs.</exception>
        public static void ReceiveArtifactInQueryString(HttpRequestBase httpRequest, out string artifact, out string relayState)
        {
            // Only the query string is read. A request that carries SAMLart in a posted form fails
            // here with the missing-parameter error.
            try
            {
                Diagnostics.Verbose("Receiving artifact in query string over HTTP Artifact");
                Diagnostics.Verbose(httpRequest);

                artifact = SAMLHTTP.GetDecodedQueryStringValue(httpRequest, QueryNames.SAMLart);

                // Empty and missing values are both rejected, exactly as in the form receiver.
                if (String.IsNullOrEmpty(artifact))
                {
                    throw new SAMLBindingException("The query string is missing " + QueryNames.SAMLart);
                }

                // Get the relay state.
                relayState = SAMLHTTP.GetDecodedQueryStringValue(httpRequest, QueryNames.RelayState);

                // The artifact is logged as the raw text read from the query string, before any
                // decoding of its bytes.
                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose(String.Format("Received artifact in query string over HTTP Artifact, artifact={0}, relayState={1}",
                        artifact, relayState));
                }
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLBindingException("Failed to receive artifact in query string over HTTP Artifact.", exception);
            }
        }
        /// <summary>
        /// Receive an artifact using HTTP in a query string.
        /// </summary>
        /// <param name="httpRequest">The request containing the artifact.</param>
        /// <param name="artifact">The artifact.</param>
        /// <param name="relayState">The relay state.</param>
        /// <exception cref="ComponentSpace.SAML2.Exceptions.SAMLException">Thrown if an error occurs.</exception>
        public static void ReceiveArtifactInQueryString(HttpRequest httpRequest, out string artifact, out string relayState)
        {
            // Twin of the HttpRequestBase query receiver above; keep the two bodies in step.
            try
            {
                Diagnostics.Verbose("Receiving artifact in query string over HTTP Artifact");
                Diagnostics.Verbose(httpRequest);

                artifact = SAMLHTTP.GetDecodedQueryStringValue(httpRequest, QueryNames.SAMLart);

                if (String.IsNullOrEmpty(artifact))
                {
                    // The parameter name is included in the message so a log shows what the query
                    // lacked.
                    throw new SAMLBindingException("The query string is missing " + QueryNames.SAMLart);
                }

                // Get the relay state.
                relayState = SAMLHTTP.GetDecodedQueryStringValue(httpRequest, QueryNames.RelayState);

                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose(String.Format("Received artifact in query string over HTTP Artifact, artifact={0}, relayState={1}",
                        artifact, relayState));
                }
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLBindingException("Failed to receive artifact in query string over HTTP Artifact.", exception);
            }
        }
        #endregion
        #endregion

        #region Nested Classes

        /// <summary>
        /// These form field names are used both when writing the hidden controls and when reading
        /// them back, so a change here must also match the naming used by the other site.
        /// </summary>
        private static class HiddenControlNames
        {
            public const string SAMLart = "SAMLart";
            public const string RelayState = "RelayState";
        }

        /// <summary>
        /// The query parameter names hold the same strings as HiddenControlNames, so a token is
        /// found under SAMLart whichever transport carried it.
        /// </summary>
        private static class QueryNames
        {
            public const string SAMLart = "SAMLart";
            public const string RelayState = "RelayState";
        }

        #endregion
    }
}
