using System.Text;

namespace ComponentSpace.Saml2.Bindings.Artifact
{
    /// <summary>
    /// Class to encapsulate an HTTP Artifact URL.
    /// </summary>
    /// <remarks>
    /// The client is responsible for encoding and decoding of the URL.
    /// </remarks>
    internal class HttpArtifactUrl
    {
        /// <summary>
        /// Query parameter names.
        /// </summary>
        public static class QueryNames
        {
            /// <summary>
            /// The SAML artifact parameter name.
            /// </summary>
            public const string SAMLart = "SAMLart";

            /// <summary>
            /// The relay state parameter name.
            /// </summary>
            public const string RelayState = "RelayState";
        }

        /// <summary>
        /// The base URL.
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// The SAML artifact.
        /// </summary>
        public string Artifact { get; set; }

        /// <summary>
        /// The relay state.
        /// </summary>
        public string RelayState { get; set; }

        /// <summary>
        /// URL decode parameter values when reading a URL. The default is true.
        /// </summary>
        public bool UrlDecode { get; set; } = true;

        /// <summary>
        /// URL encode parameter values when writing a URL. The default is true.
        /// </summary>
        public bool UrlEncode { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpArtifactUrl"/> class.
        /// </summary>
        public HttpArtifactUrl()
        {
        }

        /// <summary>
        /// Populate the URL parts from the URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        public void FromString(string url)
        {
            // The SAML artifact parameter is required.
            Artifact = GetParameterValue(url, QueryNames.SAMLart);
            url = RemoveParameter(url, QueryNames.SAMLart);

            // The relay state parameter is optional.
            RelayState = GetParameterValue(url, QueryNames.RelayState);
            url = RemoveParameter(url, QueryNames.RelayState);

            // The remainder is the base URL.
            BaseUrl = url;
        }

        /// <summary>
        /// Create a URL from the base URL and parameters.
        /// </summary>
        /// <returns/>
        public override string ToString()
        {
            // Construct the parameter string.
            StringBuilder stringBuilder = new StringBuilder();

            // The SAML artifact parameter is required.
            stringBuilder.Append($"{QueryNames.SAMLart}={EncodeParameterValue(Artifact)}");

            if (!string.IsNullOrEmpty(RelayState))
            {
                stringBuilder.Append($"&{QueryNames.RelayState}={EncodeParameterValue(RelayState)}");
            }

            var parameters = stringBuilder.ToString();

            // Construct the full URL.
            if (!string.IsNullOrEmpty(BaseUrl))
            {
                var separator = BaseUrl.Contains('?') ? '&' : '?';

                stringBuilder = new StringBuilder();
                stringBuilder.Append(BaseUrl);
                stringBuilder.Append(separator);
                stringBuilder.Append(parameters);

                parameters = stringBuilder.ToString();
            }

            return parameters;
        }

        private string GetParameterValue(string url, string parameterName)
        {
            // Get the specified parameter from the query string.
            var parameterValue = ParameterString.GetParameterValue(url, parameterName);

            if (string.IsNullOrEmpty(parameterValue))
            {
                return parameterValue;
            }

            // URL decode the value if URL decoding is enabled.
            if (UrlDecode)
            {
                parameterValue = ParameterString.DecodeParameterValue(parameterValue);
            }

            return parameterValue;
        }

        private string RemoveParameter(string url, string parameterName)
        {
            return UrlParameterString.RemoveParameter(url, parameterName);
        }

        private string EncodeParameterValue(string parameterValue)
        {
            // Encode the value if URL encoding is enabled.
            if (UrlEncode)
            {
                parameterValue = ParameterString.EncodeParameterValue(parameterValue);
            }

            return parameterValue;
        }
    }
}
