using System;
using System.Net;
using System.Text;
using System.Web;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Utility
{
  /// <summary>
  /// Implement HTTP basic authentication per RFC2617.
  /// </summary>
  public static class HttpBasicAuthentication
  {
    const string basicAccessAuthenticationType = "Basic";
    const char basicAccessAuthenticationCredentialSeparator = ':';

    /// <summary>
    /// Parse the HTTP authorization header.
    /// </summary>
    /// <param name="header">The header.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="password">The password.</param>
    /// <returns><c>true</c> if successful; <c>false</c> otherwise.</returns>
    static bool ParseHeader(string header, out string userName, out string password)
    {
      userName = null;
      password = null;

      // The authorization header should be as follows.
      // BasicAccessAuthenticationType <base64 coded user name:password>

      string[] components = header.Split(' ');

      if ((components.Length < 2) || (components.Length > 3))
      {
        return false;
      }

      int index = 0;

      // Optionally check if the authorization header is prefixed.
      if (components.Length == 3)
      {
        if (!components[index++].StartsWith(HttpRequestHeader.Authorization.ToString(), StringComparison.CurrentCultureIgnoreCase))
        {
          return false;
        }
      }

      // Check if the authentication type is correct.
      if (!components[index++].Equals(basicAccessAuthenticationType, StringComparison.CurrentCultureIgnoreCase))
      {
        return false;
      }

      try
      {
        // Get the credentials.
        string[] credentials = Encoding.UTF8.GetString(Convert.FromBase64String(components[index++])).Split(new char[] { basicAccessAuthenticationCredentialSeparator }, 2);

        userName = credentials[0];

        if (credentials.Length > 1)
        {
          password = credentials[1];
        }
      }
      catch (SAMLException)
      {
        throw;
      }
      catch (Exception exception)
      {
        Diagnostics.Verbose("The authorization header credentials couldn't be decoded.", exception);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Get the HTTP authorization header value.
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <returns>The header if successful; <c>null</c> otherwise.</returns>
    public static string GetAuthorizationHeader(HttpRequestBase httpRequest)
    {
      return httpRequest.Headers.Get(HttpRequestHeader.Authorization.ToString());
    }

    /// <summary>
    /// Get the HTTP authorization header credentials.
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="password">The password.</param>
    public static void GetAuthorizationHeader(HttpRequestBase httpRequest, out string userName, out string password)
    {
      GetAuthorizationHeader(GetAuthorizationHeader(httpRequest), out userName, out password);
    }

    /// <summary>
    /// Get the HTTP authorization header value.
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <returns>The header if successful; <c>null</c> otherwise.</returns>
    public static string GetAuthorizationHeader(HttpRequest httpRequest)
    {
      return httpRequest.Headers.Get(HttpRequestHeader.Authorization.ToString());
    }

    /// <summary>
    /// Get the HTTP authorization header credentials.
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="password">The password.</param>
    public static void GetAuthorizationHeader(HttpRequest httpRequest, out string userName, out string password)
    {
      GetAuthorizationHeader(GetAuthorizationHeader(httpRequest), out userName, out password);
    }

    /// <summary>
    /// Parse the HTTP authorization header.
    /// </summary>
    /// <param name="header">The HTTP authorization header.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="password">The password.</param>
    public static void GetAuthorizationHeader(string header, out string userName, out string password)
    {
      userName = null;
      password = null;

      if (string.IsNullOrEmpty(header))
      {
        throw new SAMLProtocolException("The request doesn't include an HTTP authorization header.");
      }

      if (!ParseHeader(header, out userName, out password))
      {
        throw new SAMLProtocolException("The HTTP authorization header couldn't be parsed.");
      }
    }

    /// <summary>
    /// Create an HTTP authorization header.
    /// </summary>
    /// <param name="userName">The user name.</param>
    /// <param name="password">The password.</param>
    /// <returns>The header.</returns>
    public static string CreateAuthorizationHeader(string userName, string password)
    {
      return string.Format("{0} {1}", basicAccessAuthenticationType, Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}{1}{2}", userName, basicAccessAuthenticationCredentialSeparator, password))));
    }

    /// <summary>
    /// Add an HTTP authorization header to a request.
    /// </summary>
    /// <param name="httpWebRequest">The HTTP request.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="password">The password.</param>
    public static void AddAuthorizationHeader(HttpWebRequest httpWebRequest, string userName, string password)
    {
      httpWebRequest.Headers[HttpRequestHeader.Authorization] = CreateAuthorizationHeader(userName, password);
      httpWebRequest.PreAuthenticate = true;
    }
  }
}
