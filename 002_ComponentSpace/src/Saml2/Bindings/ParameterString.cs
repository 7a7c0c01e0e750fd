using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Primitives;

namespace ComponentSpace.Saml2.Bindings
{
    static class ParameterString
    {
        /// <summary>
        /// Gets the parameter values from a string.
        /// </summary>
        /// <param name="parametersString">The string containing the parameters.</param>
        /// <param name="decode">Whether to decode the parameter values or not.</param>
        /// <returns>The parameter values.</returns>
        public static IDictionary<string, StringValues> GetParameterValues(string parametersString, bool decode = false)
        {
            var parameters = new Dictionary<string, StringValues>();

            if (parametersString.StartsWith("?"))
            {
                parametersString = parametersString.Substring("?".Length);
            }

            foreach (string parameter in parametersString.Split('&'))
            {
                if (!string.IsNullOrEmpty(parameter))
                {
                    string? name = null;
                    string? value = null;

                    int index = parameter.IndexOf('=');

                    if (index >= 0)
                    {
                        name = parameter.Substring(0, index);
                        value = parameter.Substring(name.Length + 1);
                    }
                    else
                    {
                        name = parameter;
                    }

                    parameters[name] = (StringValues)(decode ? DecodeParameterValue(value!) : value!);
                }
            }

            return parameters;   
        }

        /// <summary>
        /// Get a parameter value.
        /// </summary>
        /// <param name="parameterString">The string containing the parameters.</param>
        /// <param name="parameterName">The parameter name.</param>
        /// <returns>The parameter if it is present; otherwise, null.</returns>
        public static string? GetParameterValue(string parameterString, string parameterName)
        {
            var regex = new Regex("(?<=(?:^|[?&])" + parameterName + "=)[^&]*");
            Match match = regex.Match(parameterString);

            if (!match.Success)
            {
                return null;
            }

            return match.Value;
        }

        /// <summary>
        /// Encode a parameter value.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        /// <returns>The encoded parameter value.</returns>
        public static string EncodeParameterValue(string parameterValue)
        {
            if (string.IsNullOrEmpty(parameterValue))
            {
                return parameterValue;
            }

            return WebUtility.UrlEncode(parameterValue);
        }

        /// <summary>
        /// Decode a parameter value.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        /// <returns>The decoded parameter value.</returns>
        public static string DecodeParameterValue(string parameterValue)
        {
            if (string.IsNullOrEmpty(parameterValue))
            {
                return parameterValue;
            }

            return WebUtility.UrlDecode(parameterValue);
        }
    }
}
