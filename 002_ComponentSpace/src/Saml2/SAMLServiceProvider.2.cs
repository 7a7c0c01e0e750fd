using System.Collections.Generic;

using ComponentSpace.SAML2.Assertions;

namespace ComponentSpace.SAML2
{
  /// <summary>
  /// SAML service provider.
  /// </summary>
  public static class SAMLServiceProvider
  {
    /// <summary>
    /// Returns the name/values pair representation of SAML attributes.
    /// </summary>
    /// <param name="samlAttributes">The SAML attributes.</param>
    /// <returns>The name/vales pair representation of SAML attributes.</returns>
    private static IDictionary<string, string> GetAttributes(SAMLAttribute[] samlAttributes)
    {
      if ((samlAttributes == null) || (samlAttributes.Length == 0))
      {
        return null;
      }

      IDictionary<string, string> attributes = new Dictionary<string, string>();

      foreach (SAMLAttribute attribute in samlAttributes)
      {
        string name = attribute.Name;
        string value = null;

        if (attribute.Values.Count > 0)
        {
          if (attribute.Values[0].Data != null)
          {
            value = attribute.Values[0].Data.ToString();
          }
        }

        attributes[name] = value;
      }

      return attributes;
    }

    /// <summary>
    /// Returns whether single sign-on is active.
    /// </summary>
    /// <returns><c>true</c> if single sign-on is active; otherwise, returns <c>false</c>.</returns>
    public static bool IsSSO()
    {
      return new InternalSAMLServiceProvider().IsSSO();
    }

    /// <summary>
    /// Returns whether single sign-on is active for the specified identity provider.
    /// </summary>
    /// <param name="partnerIdP">The partner identity provider.</param>
    /// <returns><c>true</c> if single sign-on is active; otherwise, returns <c>false</c>.</returns>
    public static bool IsSSO(string partnerIdP)
    {
      return new InternalSAMLServiceProvider().IsSSO(partnerIdP);
    }

    /// <summary>
    /// Returns whether single sign-on is pending completion by a partner identity provider.
    /// </summary>
    /// <remarks>This method is used in a save environment controller to determine whether a SAML response is expected. (e.g. async post)</remarks>
    /// <returns><c>true</c> if single sign-on pending completion; otherwise, returns <c>false</c>.</returns>
    public static bool IsSSOCompletionPending()
    {
      return new InternalSAMLServiceProvider().IsSSOCompletionPending();
    }

    /// <summary>
    /// Returns whether single sign-on is pending completion by the specified partner identity provider.
    /// </summary>
    /// <remarks>This method is used in a save environment controller to determine whether a SAML response is expected. (e.g. async post)</remarks>
    /// <param name="partnerIdP">The partner identity provider.</param>
    /// <returns><c>true</c> if single sign-on pending completion; otherwise, returns <c>false</c>.</returns>
    public static bool IsSSOCompletionPending(string partnerIdP)
    {
      return new InternalSAMLServiceProvider().IsSSOCompletionPending(partnerIdP);
    }

    /// <summary>
    /// Returns whether single logout is possible.
    /// </summary>
    /// <returns><c>true</c> if single logout is possible; otherwise, returns <c>false</c>.</returns>
    public static bool CanSLO()
    {
      return new InternalSAMLServiceProvider().CanSLO();
    }

    /// <summary>
    /// Returns whether single logout is possible for the specified partner identity provider.
    /// </summary>
    /// <param name="partnerIdP">The partner identity provider.</param>
    /// <returns><c>true</c> if single logout is possible; otherwise, returns <c>false</c>.</returns>
    public static bool CanSLO(string partnerIdP)
    {
      return new InternalSAMLServiceProvider().CanSLO(partnerIdP);
    }

    /// <summary>
    /// Returns whether single logout is pending completion by a partner identity provider.
    /// </summary>
    /// <remarks>This method is used in a save environment controller to determine whether a SAML response is expected. (e.g. async post)</remarks>
    /// <returns><c>true</c> if single logout is pending completion; otherwise, returns <c>false</c>.</returns>
    public static bool IsSLOCompletionPending()
    {
      return new InternalSAMLServiceProvider().IsSLOCompletionPending();
    }

    /// <summary>
    /// Returns whether single logout is pending completion by the specified partner identity provider.
    /// </summary>
    /// <remarks>This method is used in a save environment controller to determine whether a SAML response is expected. (e.g. async post)</remarks>
    /// <param name="partnerIdP">The partner identity provider.</param>
    /// <returns><c>true</c> if single logout is pending completion; otherwise, returns <c>false</c>.</returns>
    public static bool IsSLOCompletionPending(string partnerIdP)
    {
      return new InternalSAMLServiceProvider().IsSLOCompletionPending(partnerIdP);
    }

    /// <summary>
    /// Returns the partner response set up while handling the partner's request.
    /// </summary>
    /// <remarks>
    /// This method is used in a save environment controller to apply lookup state prior
    /// to sending the HTTP response.
    /// </remarks>
    /// <returns>The partner identity provider.</returns>
    public static string GetPartnerPendingResponse()
    {
      return new InternalSAMLServiceProvider().GetPartnerPendingResponse();
    }

    /// <summary>
    /// Initiate single sign-on (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    public static void InitiateSSO(System.Web.HttpResponseBase httpResponse)
    {
      InitiateSSO(httpResponse, null, null, null, null, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO) to the specified partner identity provider.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="relayState">The relay state.</param>
    /// <param name="partnerIdP">The partner identity provider.</param>
    public static void InitiateSSO(System.Web.HttpResponseBase httpResponse, string relayState, string partnerIdP)
    {
      InitiateSSO(httpResponse, relayState, partnerIdP, null, null, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO) to the specified partner identity provider.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="relayState">The relay state.</param>
    /// <param name="partnerIdP">The partner identity provider.</param>
    /// <param name="ssoOptions">The SSO options.</param>
    public static void InitiateSSO(System.Web.HttpResponseBase httpResponse, string relayState, string partnerIdP, SSOOptions ssoOptions)
    {
      InitiateSSO(httpResponse, relayState, partnerIdP, ssoOptions, null, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO) to the specified partner identity provider.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="relayState">The relay state.</param>
    /// <param name="partnerIdP">The partner identity provider.</param>
    /// <param name="ssoOptions">The SSO options.</param>
    /// <param name="assertionConsumerServiceUrl">The overriding assertion consumer service URL or <c>null</c> to not override.</param>
    /// <param name="singleSignOnServiceUrl">The overriding single sign-on service URL or <c>null</c> to not override.</param>
    public static void InitiateSSO(System.Web.HttpResponseBase httpResponse, string relayState, string partnerIdP, SSOOptions ssoOptions, string assertionConsumerServiceUrl, string singleSignOnServiceUrl)
    {
      new InternalSAMLServiceProvider().InitiateSSO(httpResponse, relayState, partnerIdP, ssoOptions, assertionConsumerServiceUrl, singleSignOnServiceUrl);
    }

    /// <summary>
    /// Receive single sign-on (SSO) responses and requests.
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="isInResponseTo">Indicates whether the SSO response is in response to a request.</param>
    /// <param name="partnerIdP">The partner identity provider.</param>
    /// <param name="authnContext">The authentication context.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="relayState">The relay state.</param>
    public static void ReceiveSSO(System.Web.HttpRequestBase httpRequest, out bool isInResponseTo, out string partnerIdP, out string authnContext, out string userName, out IDictionary<string, string> attributes, out string relayState)
    {
      SAMLAttribute[] samlAttributes = null;

      ReceiveSSO(httpRequest, out isInResponseTo, out partnerIdP, out authnContext, out userName, out samlAttributes, out relayState);
      attributes = GetAttributes(samlAttributes);
    }

    /// <summary>
    /// Receive single sign-on (SSO) responses and requests.
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="isInResponseTo">Indicates whether the SSO response is in response to a request.</param>
    /// <param name="partnerIdP">The partner identity provider.</param>
    /// <param name="authnContext">The authentication context.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="relayState">The relay state.</param>
    public static void ReceiveSSO(System.Web.HttpRequestBase httpRequest, out bool isInResponseTo, out string partnerIdP, out string authnContext, out string userName, out SAMLAttribute[] attributes, out string relayState)
    {
      new InternalSAMLServiceProvider().ReceiveSSO(httpRequest, out isInResponseTo, out partnerIdP, out authnContext, out userName, out attributes, out relayState);
    }

    /// <summary>
    /// Initiate single logout (SLO).
    /// </summary>
    /// <remarks>
    /// This method is used by a service provider to initiate SLO to an identity provider partner
    /// due to a user requesting logout at the service provider's site.
    /// </remarks>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="logoutReason">The reason for logout.</param>
    /// <param name="relayState">The relay state.</param>
    public static void InitiateSLO(System.Web.HttpResponseBase httpResponse, string logoutReason, string relayState)
    {
      InitiateSLO(httpResponse, logoutReason, relayState, null);
    }

    /// <summary>
    /// Initiate single logout (SLO).
    /// </summary>
    /// <remarks>
    /// This method is used by a service provider to initiate SLO to an identity provider partner
    /// due to a user requesting logout at the service provider's site.
    /// </remarks>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="logoutReason">The reason for logout.</param>
    /// <param name="relayState">The relay state.</param>
    /// <param name="partnerIdP">The partner identity provider or <c>null</c> for any identity provider.</param>
    public static void InitiateSLO(System.Web.HttpResponseBase httpResponse, string logoutReason, string relayState, string partnerIdP)
    {
      new InternalSAMLServiceProvider().InitiateSLO(httpResponse, logoutReason, relayState, partnerIdP);
    }

    /// <summary>
    /// Receive single logout (SLO).
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="isRequest">Returns whether the message is a request.</param>
    /// <param name="logoutReason">The reason for logout.</param>
    /// <param name="partnerIdP">The identity provider partner.</param>
    /// <param name="relayState">The relay state.</param>
    public static void ReceiveSLO(System.Web.HttpRequestBase httpRequest, out bool isRequest, out string logoutReason, out string partnerIdP, out string relayState)
    {
      new InternalSAMLServiceProvider().ReceiveSLO(httpRequest, out isRequest, out logoutReason, out partnerIdP, out relayState);
    }

    /// <summary>
    /// Send single logout (SLO) response.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="errorMessage">The error message.</param>
    public static void SendSLO(System.Web.HttpResponseBase httpResponse, string errorMessage)
    {
      new InternalSAMLServiceProvider().SendSLO(httpResponse, errorMessage);
    }

    /// <summary>
    /// Initiate single sign-on (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    public static void InitiateSSO(System.Web.HttpResponse httpResponse)
    {
      InitiateSSO(httpResponse, null, null, null, null, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO) to the specified partner identity provider.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="relayState">The relay state.</param>
    /// <param name="partnerIdP">The partner identity provider.</param>
    public static void InitiateSSO(System.Web.HttpResponse httpResponse, string relayState, string partnerIdP)
    {
      InitiateSSO(httpResponse, relayState, partnerIdP, null, null, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO) to the specified partner identity provider.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="relayState">The relay state.</param>
    /// <param name="partnerIdP">The partner identity provider.</param>
    /// <param name="ssoOptions">The SSO options.</param>
    public static void InitiateSSO(System.Web.HttpResponse httpResponse, string relayState, string partnerIdP, SSOOptions ssoOptions)
    {
      InitiateSSO(httpResponse, relayState, partnerIdP, ssoOptions, null, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO) to the specified partner identity provider.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="relayState">The relay state.</param>
    /// <param name="partnerIdP">The partner identity provider.</param>
    /// <param name="ssoOptions">The SSO options.</param>
    /// <param name="assertionConsumerServiceUrl">The overriding assertion consumer service URL or <c>null</c> to not override.</param>
    /// <param name="singleSignOnServiceUrl">The overriding single sign-on service URL or <c>null</c> to not override.</param>
    public static void InitiateSSO(System.Web.HttpResponse httpResponse, string relayState, string partnerIdP, SSOOptions ssoOptions, string assertionConsumerServiceUrl, string singleSignOnServiceUrl)
    {
      new InternalSAMLServiceProvider().InitiateSSO(httpResponse, relayState, partnerIdP, ssoOptions, assertionConsumerServiceUrl, singleSignOnServiceUrl);
    }

    /// <summary>
    /// Receive single sign-on (SSO) responses and requests.
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="isInResponseTo">Indicates whether the SSO response is in response to a request.</param>
    /// <param name="partnerIdP">The partner identity provider.</param>
    /// <param name="authnContext">The authentication context.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="relayState">The relay state.</param>
    public static void ReceiveSSO(System.Web.HttpRequest httpRequest, out bool isInResponseTo, out string partnerIdP, out string authnContext, out string userName, out IDictionary<string, string> attributes, out string relayState)
    {
      SAMLAttribute[] samlAttributes = null;

      ReceiveSSO(httpRequest, out isInResponseTo, out partnerIdP, out authnContext, out userName, out samlAttributes, out relayState);
      attributes = GetAttributes(samlAttributes);
    }

    /// <summary>
    /// Receive single sign-on (SSO) responses and requests.
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="isInResponseTo">Indicates whether the SSO response is in response to a request.</param>
    /// <param name="partnerIdP">The partner identity provider.</param>
    /// <param name="authnContext">The authentication context.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="relayState">The relay state.</param>
    public static void ReceiveSSO(System.Web.HttpRequest httpRequest, out bool isInResponseTo, out string partnerIdP, out string authnContext, out string userName, out SAMLAttribute[] attributes, out string relayState)
    {
      new InternalSAMLServiceProvider().ReceiveSSO(httpRequest, out isInResponseTo, out partnerIdP, out authnContext, out userName, out attributes, out relayState);
    }

    /// <summary>
    /// Initiate single logout (SLO).
    /// </summary>
    /// <remarks>
    /// This method is used by a service provider to initiate SLO to an identity provider partner
    /// due to a user requesting logout at the service provider's site.
    /// </remarks>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="logoutReason">The reason for logout.</param>
    /// <param name="relayState">The relay state.</param>
    public static void InitiateSLO(System.Web.HttpResponse httpResponse, string logoutReason, string relayState)
    {
      InitiateSLO(httpResponse, logoutReason, relayState, null);
    }

    /// <summary>
    /// Initiate single logout (SLO).
    /// </summary>
    /// <remarks>
    /// This method is used by a service provider to initiate SLO to an identity provider partner
    /// due to a user requesting logout at the service provider's site.
    /// </remarks>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="logoutReason">The reason for logout.</param>
    /// <param name="relayState">The relay state.</param>
    /// <param name="partnerIdP">The partner identity provider or <c>null</c> for any identity provider.</param>
    public static void InitiateSLO(System.Web.HttpResponse httpResponse, string logoutReason, string relayState, string partnerIdP)
    {
      new InternalSAMLServiceProvider().InitiateSLO(httpResponse, logoutReason, relayState, partnerIdP);
    }

    /// <summary>
    /// Receive single logout (SLO).
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="isRequest">Returns whether the message is a request.</param>
    /// <param name="logoutReason">The reason for logout.</param>
    /// <param name="partnerIdP">The identity provider partner.</param>
    /// <param name="relayState">The relay state.</param>
    public static void ReceiveSLO(System.Web.HttpRequest httpRequest, out bool isRequest, out string logoutReason, out string partnerIdP, out string relayState)
    {
      new InternalSAMLServiceProvider().ReceiveSLO(httpRequest, out isRequest, out logoutReason, out partnerIdP, out relayState);
    }

    /// <summary>
    /// Send single logout (SLO) response.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="errorMessage">The error message.</param>
    public static void SendSLO(System.Web.HttpResponse httpResponse, string errorMessage)
    {
      new InternalSAMLServiceProvider().SendSLO(httpResponse, errorMessage);
    }
  }
}
