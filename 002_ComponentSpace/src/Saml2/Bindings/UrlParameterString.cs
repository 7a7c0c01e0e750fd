/*
 * Strips one named query parameter from a URL and tidies the separators that are left behind.
 */
using System.Text.RegularExpressions;

namespace ComponentSpace.Saml2.Bindings
{
    static class UrlParameterString
    {
        public static string RemoveParameter(string url, string parameterName)
        {
            var regex = new Regex("(?<=^|[?&])" + parameterName + "=[^&]*");

            url = regex.Replace(url, "");
            // This turns "p?a=1&ID=x&b=2" into "p?a=1&b=2", and "p?ID=x" loses its trailing '?'
            // below.
            url = url.Replace("&&", "&");

            if (url.EndsWith("?"))
            {
                url = url.Substring(0, url.Length - 1);
            }

            return url;
        }
    }
}
