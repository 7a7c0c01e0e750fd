using System.Text;

namespace ComponentSpace.Saml2.Bindings.Uri
{
    /// <summary>
    /// A URI parameter string.
    /// </summary>
    class UriUrl
    {
        /// <summary>
        /// The URL without the UI query string parameters.
        /// </summary>
        public string? BaseUrl { get; set; }

        /// <summary>
        /// The ID.
        /// </summary>
        public string? ID { get; set; }

        /// <summary>
        /// Indicates whether the query string parameters should be URL-encoded when formatted as a string.
        /// </summary>
        public bool UrlEncode { get; set; } = true;

        /// <summary>
        /// Indicates whether the query string parameters should be URL-decoded when parsed from a string.
        /// </summary>
        public bool UrlDecode { get; set; } = true;

        /// <summary>
        /// Parse the URI parameters.
        /// </summary>
        /// <param name="url">The URI.</param>
        public void FromString(string url)
        {
            ID = GetParameterValue(url, QueryNames.ID);

            url = RemoveParameter(url, QueryNames.ID);

            BaseUrl = url;
        }

        /// <summary>
        /// Format the URI parameters.
        /// </summary>
        public override string ToString()
        {
            var queryString = new StringBuilder();

            queryString.Append($"{QueryNames.ID}={EncodeParameterValue(ID!)}");

            string url = queryString.ToString();

            if (!string.IsNullOrEmpty(BaseUrl))
            {
                char separator = BaseUrl.Contains('?') ? '&' : '?';

                var urlBuilder = new StringBuilder();

                urlBuilder.Append(BaseUrl);
                urlBuilder.Append(separator);
                urlBuilder.Append(url);

                url = urlBuilder.ToString();
            }

            return url;
        }

        /// <summary>
        /// Get a parameter value.
        /// </summary>
        /// <param name="url">The url.</param>
        /// <param name="parameterName">The parameter name.</param>
        /// <returns>The parameter value if the parameter name is present; otherwise, null.</returns>
        string? GetParameterValue(string url, string parameterName)
        {
            string? parameterValue = ParameterString.GetParameterValue(url, parameterName);

            if (string.IsNullOrEmpty(parameterValue))
            {
                return parameterValue;
            }

            if (UrlDecode)
            {
                parameterValue = ParameterString.DecodeParameterValue(parameterValue);
            }

            return parameterValue;
        }

        string RemoveParameter(string url, string parameterName)
        {
            return UrlParameterString.RemoveParameter(url, parameterName);
        }

        /// <summary>
        /// Optionally URL encode the parameter if UrlEncode is true.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        /// <returns>The encoded parameter value.</returns>
        string EncodeParameterValue(string parameterValue)
        {
            if (UrlEncode)
            {
                parameterValue = ParameterString.EncodeParameterValue(parameterValue);
            }

            return parameterValue;
        }

        /// <summary>
        /// The query string names for the URI binding.
        /// </summary>
        public static class QueryNames
        {
            /// <summary>
            /// The ID.
            /// </summary>
            public const string ID = "ID";
        }
    }
}
