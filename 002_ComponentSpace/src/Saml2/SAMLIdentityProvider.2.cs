using System.Collections.Generic;

using ComponentSpace.SAML2.Assertions;

namespace ComponentSpace.SAML2
{
  /// <summary>
  /// SAML identity provider.
  /// </summary>
  public static class SAMLIdentityProvider
  {
    /// <summary>
    /// Returns whether single sign-on is active.
    /// </summary>
    /// <returns><c>true</c> if single sign-on is active; otherwise, returns <c>false</c>.</returns>
    public static bool IsSSO()
    {
      return new InternalSAMLIdentityProvider().IsSSO();
    }

    /// <summary>
    /// Returns whether single sign-on is active for the specified service provider.
    /// </summary>
    /// <param name="partnerSP">The partner service provider.</param>
    /// <returns><c>true</c> if single sign-on is active; otherwise, returns <c>false</c>.</returns>
    public static bool IsSSO(string partnerSP)
    {
      return new InternalSAMLIdentityProvider().IsSSO(partnerSP);
    }

    /// <summary>
    /// Returns whether single sign-on is pending completion by a partner service provider.
    /// </summary>
    /// <remarks>This method is used in a save environment controller to determine whether a SAML response is expected. (e.g. async post)</remarks>
    /// <returns><c>true</c> if single sign-on pending completion; otherwise, returns <c>false</c>.</returns>
    public static bool IsSSOCompletionPending()
    {
      return new InternalSAMLIdentityProvider().IsSSOCompletionPending();
    }

    /// <summary>
    /// Returns whether single sign-on is pending completion by the specified partner service provider.
    /// </summary>
    /// <remarks>This method is used in a save environment controller to determine whether a SAML response is expected. (e.g. async post)</remarks>
    /// <param name="partnerSP">The partner service provider.</param>
    /// <returns><c>true</c> if single sign-on pending completion; otherwise, returns <c>false</c>.</returns>
    public static bool IsSSOCompletionPending(string partnerSP)
    {
      return new InternalSAMLIdentityProvider().IsSSOCompletionPending(partnerSP);
    }

    /// <summary>
    /// Returns whether single logout is possible.
    /// </summary>
    /// <returns><c>true</c> if single logout is possible; otherwise, returns <c>false</c>.</returns>
    public static bool CanSLO()
    {
      return new InternalSAMLIdentityProvider().CanSLO();
    }

    /// <summary>
    /// Returns whether single logout is possible for the specified partner service provider.
    /// </summary>
    /// <param name="partnerSP">The partner service provider.</param>
    /// <returns><c>true</c> if single logout is possible; otherwise, returns <c>false</c>.</returns>
    public static bool CanSLO(string partnerSP)
    {
      return new InternalSAMLIdentityProvider().CanSLO(partnerSP);
    }

    /// <summary>
    /// Returns whether single logout is pending completion by a partner service provider.
    /// </summary>
    /// <remarks>This method is used in a save environment controller to determine whether a SAML response is expected. (e.g. async post)</remarks>
    /// <returns><c>true</c> if single logout is pending completion; otherwise, returns <c>false</c>.</returns>
    public static bool IsSLOCompletionPending()
    {
      return new InternalSAMLIdentityProvider().IsSLOCompletionPending();
    }

    /// <summary>
    /// Returns whether single logout is pending completion by the specified partner service provider.
    /// </summary>
    /// <remarks>This method is used in a save environment controller to determine whether a SAML response is expected. (e.g. async post)</remarks>
    /// <param name="partnerSP">The partner service provider.</param>
    /// <returns><c>true</c> if single logout is pending completion; otherwise, returns <c>false</c>.</returns>
    public static bool IsSLOCompletionPending(string partnerSP)
    {
      return new InternalSAMLIdentityProvider().IsSLOCompletionPending(partnerSP);
    }

    /// <summary>
    /// Returns the partner response set up while handling the partner's request.
    /// </summary>
    /// <remarks>
    /// This method is used in a save environment controller to apply lookup state prior
    /// to sending the HTTP response.
    /// </remarks>
    /// <returns>The partner service provider.</returns>
    public static string GetPartnerPendingResponse()
    {
      return new InternalSAMLIdentityProvider().GetPartnerPendingResponse();
    }

    /// <summary>
    /// Initiate single sign-on (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="relayState"> The relay state.</param>
    public static void InitiateSSO(System.Web.HttpResponseBase httpResponse, string userName, string relayState)
    {
      InitiateSSO(httpResponse, userName, (SAMLAttribute[]) null, relayState, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="relayState"> The relay state.</param>
    public static void InitiateSSO(System.Web.HttpResponseBase httpResponse, string userName, IDictionary<string, string> attributes, string relayState)
    {
      InitiateSSO(httpResponse, userName, attributes, relayState, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="relayState"> The relay state.</param>
    public static void InitiateSSO(System.Web.HttpResponseBase httpResponse, string userName, SAMLAttribute[] attributes, string relayState)
    {
      InitiateSSO(httpResponse, userName, attributes, relayState, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO) to the specified partner service provider.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="relayState"> The relay state.</param>
    /// <param name="partnerSP">The partner service provider.</param>
    public static void InitiateSSO(System.Web.HttpResponseBase httpResponse, string userName, IDictionary<string, string> attributes, string relayState, string partnerSP)
    {
      InitiateSSO(httpResponse, userName, attributes, null, relayState, partnerSP, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO) to the specified partner service provider.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="relayState"> The relay state.</param>
    /// <param name="partnerSP">The partner service provider.</param>
    public static void InitiateSSO(System.Web.HttpResponseBase httpResponse, string userName, SAMLAttribute[] attributes, string relayState, string partnerSP)
    {
      InitiateSSO(httpResponse, userName, attributes, null, relayState, partnerSP, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO) to the specified partner service provider and assertion consumer service URL.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="authnContext">The authentication context.</param>
    /// <param name="relayState"> The relay state.</param>
    /// <param name="partnerSP">The partner service provider.</param>
    /// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
    public static void InitiateSSO(System.Web.HttpResponseBase httpResponse, string userName, IDictionary<string, string> attributes, string authnContext,
                                  string relayState, string partnerSP, string assertionConsumerServiceUrl)
    {
      InitiateSSO(httpResponse, userName, InternalSAMLIdentityProvider.CreateAttributes(attributes), authnContext, relayState, partnerSP, assertionConsumerServiceUrl);
    }

    /// <summary>
    /// Initiate single sign-on (SSO) to the specified partner service provider and assertion consumer service URL.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="authnContext">The authentication context.</param>
    /// <param name="relayState"> The relay state.</param>
    /// <param name="partnerSP">The partner service provider.</param>
    /// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
    public static void InitiateSSO(System.Web.HttpResponseBase httpResponse, string userName, SAMLAttribute[] attributes, string authnContext,
                                  string relayState, string partnerSP, string assertionConsumerServiceUrl)
    {
      new InternalSAMLIdentityProvider().InitiateSSO(httpResponse, userName, attributes, authnContext, relayState, partnerSP, assertionConsumerServiceUrl);
    }

    /// <summary>
    /// Receive single sign-on (SSO).
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="partnerSP">The partner service provider provided in the request.</param>
    public static void ReceiveSSO(System.Web.HttpRequestBase httpRequest, out string partnerSP)
    {
      SSOOptions ssoOptions;

      ReceiveSSO(httpRequest, out partnerSP, out ssoOptions);
    }

    /// <summary>
    /// Receive single sign-on (SSO).
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="partnerSP">The partner service provider provided in the request.</param>
    /// <param name="ssoOptions">The SSO options.</param>
    public static void ReceiveSSO(System.Web.HttpRequestBase httpRequest, out string partnerSP, out SSOOptions ssoOptions)
    {
      new InternalSAMLIdentityProvider().ReceiveSSO(httpRequest, out partnerSP, out ssoOptions);
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    public static void SendSSO(System.Web.HttpResponseBase httpResponse, string userName)
    {
      SendSSO(httpResponse, userName, (SAMLAttribute[]) null, null, null);
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    public static void SendSSO(System.Web.HttpResponseBase httpResponse, string userName, IDictionary<string, string> attributes)
    {
      SendSSO(httpResponse, userName, attributes, null, null);
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    public static void SendSSO(System.Web.HttpResponseBase httpResponse, string userName, SAMLAttribute[] attributes)
    {
      SendSSO(httpResponse, userName, attributes, null, null);
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="authnContext">The authentication context.</param>
    /// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
    public static void SendSSO(System.Web.HttpResponseBase httpResponse, string userName, IDictionary<string, string> attributes, string authnContext, string assertionConsumerServiceUrl)
    {
      SendSSO(httpResponse, userName, InternalSAMLIdentityProvider.CreateAttributes(attributes), authnContext, assertionConsumerServiceUrl);
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="authnContext">The authentication context.</param>
    /// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
    public static void SendSSO(System.Web.HttpResponseBase httpResponse, string userName, SAMLAttribute[] attributes, string authnContext, string assertionConsumerServiceUrl)
    {
      new InternalSAMLIdentityProvider().SendSSO(httpResponse, userName, attributes, authnContext, assertionConsumerServiceUrl);
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="statusCode">The SAML status code.</param>
    /// <param name="statusMessage">The SAML status message.</param>
    public static void SendSSO(System.Web.HttpResponseBase httpResponse, string statusCode, string statusMessage)
    {
      SendSSO(httpResponse, new Protocols.Status(statusCode, statusMessage));
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="status">The SAML status.</param>
    public static void SendSSO(System.Web.HttpResponseBase httpResponse, Protocols.Status status)
    {
      SendSSO(httpResponse, status, null);
    }
 
    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="statusCode">The SAML status code.</param>
    /// <param name="statusMessage">The SAML status message.</param>
    /// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
    public static void SendSSO(System.Web.HttpResponseBase httpResponse, string statusCode, string statusMessage, string assertionConsumerServiceUrl)
    {
      SendSSO(httpResponse, new Protocols.Status(statusCode, statusMessage), assertionConsumerServiceUrl);
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="status">The SAML status.</param>
    /// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
    public static void SendSSO(System.Web.HttpResponseBase httpResponse, Protocols.Status status, string assertionConsumerServiceUrl)
    {
      new InternalSAMLIdentityProvider().SendSSO(httpResponse, status, assertionConsumerServiceUrl);
    }

    /// <summary>
    /// Initiate single logout (SLO).
    /// </summary>
    /// <remarks>
    /// This method is used by an identity provider to initiate SLO to a service provider partner
    /// due to a user requesting logout at the identity provider's site.
    /// </remarks>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="logoutReason">The reason for logout.</param>
    /// <param name="relayState">The relay state.</param>
    public static void InitiateSLO(System.Web.HttpResponseBase httpResponse, string logoutReason, string relayState)
    {
      new InternalSAMLIdentityProvider().InitiateSLO(httpResponse, logoutReason, relayState);
    }

    /// <summary>
    /// Receive single logout (SLO).
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="isRequest">Returns whether the message is a request.</param>
    /// <param name="hasCompleted">Returns whether the message has completed.</param>
    /// <param name="logoutReason">The reason for logout.</param>
    /// <param name="partnerSP">The partner service provider.</param>
    /// <param name="relayState">The relay state.</param>
    public static void ReceiveSLO(System.Web.HttpRequestBase httpRequest, System.Web.HttpResponseBase httpResponse, out bool isRequest, out bool hasCompleted, out string logoutReason, out string partnerSP, out string relayState)
    {
      new InternalSAMLIdentityProvider().ReceiveSLO(httpRequest, httpResponse, out isRequest, out hasCompleted, out logoutReason, out partnerSP, out relayState);
    }

    /// <summary>
    /// Send single logout (SLO) response.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="errorMessage">The error message.</param>
    public static void SendSLO(System.Web.HttpResponseBase httpResponse, string errorMessage)
    {
      new InternalSAMLIdentityProvider().SendSLO(httpResponse, errorMessage);
    }

    /// <summary>
    /// Initiate single sign-on (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="relayState"> The relay state.</param>
    public static void InitiateSSO(System.Web.HttpResponse httpResponse, string userName, string relayState)
    {
      InitiateSSO(httpResponse, userName, (SAMLAttribute[]) null, relayState, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="relayState"> The relay state.</param>
    public static void InitiateSSO(System.Web.HttpResponse httpResponse, string userName, IDictionary<string, string> attributes, string relayState)
    {
      InitiateSSO(httpResponse, userName, attributes, relayState, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="relayState"> The relay state.</param>
    public static void InitiateSSO(System.Web.HttpResponse httpResponse, string userName, SAMLAttribute[] attributes, string relayState)
    {
      InitiateSSO(httpResponse, userName, attributes, relayState, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO) to the specified partner service provider.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="relayState"> The relay state.</param>
    /// <param name="partnerSP">The partner service provider.</param>
    public static void InitiateSSO(System.Web.HttpResponse httpResponse, string userName, IDictionary<string, string> attributes, string relayState, string partnerSP)
    {
      InitiateSSO(httpResponse, userName, attributes, null, relayState, partnerSP, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO) to the specified partner service provider.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="relayState"> The relay state.</param>
    /// <param name="partnerSP">The partner service provider.</param>
    public static void InitiateSSO(System.Web.HttpResponse httpResponse, string userName, SAMLAttribute[] attributes, string relayState, string partnerSP)
    {
      InitiateSSO(httpResponse, userName, attributes, null, relayState, partnerSP, null);
    }

    /// <summary>
    /// Initiate single sign-on (SSO) to the specified partner service provider and assertion consumer service URL.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="authnContext">The authentication context.</param>
    /// <param name="relayState"> The relay state.</param>
    /// <param name="partnerSP">The partner service provider.</param>
    /// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
    public static void InitiateSSO(System.Web.HttpResponse httpResponse, string userName, IDictionary<string, string> attributes, string authnContext,
                                  string relayState, string partnerSP, string assertionConsumerServiceUrl)
    {
      InitiateSSO(httpResponse, userName, InternalSAMLIdentityProvider.CreateAttributes(attributes), authnContext, relayState, partnerSP, assertionConsumerServiceUrl);
    }

    /// <summary>
    /// Initiate single sign-on (SSO) to the specified partner service provider and assertion consumer service URL.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="authnContext">The authentication context.</param>
    /// <param name="relayState"> The relay state.</param>
    /// <param name="partnerSP">The partner service provider.</param>
    /// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
    public static void InitiateSSO(System.Web.HttpResponse httpResponse, string userName, SAMLAttribute[] attributes, string authnContext,
                                  string relayState, string partnerSP, string assertionConsumerServiceUrl)
    {
      new InternalSAMLIdentityProvider().InitiateSSO(httpResponse, userName, attributes, authnContext, relayState, partnerSP, assertionConsumerServiceUrl);
    }

    /// <summary>
    /// Receive single sign-on (SSO).
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="partnerSP">The partner service provider provided in the request.</param>
    public static void ReceiveSSO(System.Web.HttpRequest httpRequest, out string partnerSP)
    {
      SSOOptions ssoOptions;

      ReceiveSSO(httpRequest, out partnerSP, out ssoOptions);
    }

    /// <summary>
    /// Receive single sign-on (SSO).
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="partnerSP">The partner service provider provided in the request.</param>
    /// <param name="ssoOptions">The SSO options.</param>
    public static void ReceiveSSO(System.Web.HttpRequest httpRequest, out string partnerSP, out SSOOptions ssoOptions)
    {
      new InternalSAMLIdentityProvider().ReceiveSSO(httpRequest, out partnerSP, out ssoOptions);
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    public static void SendSSO(System.Web.HttpResponse httpResponse, string userName)
    {
      SendSSO(httpResponse, userName, (SAMLAttribute[]) null, null, null);
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    public static void SendSSO(System.Web.HttpResponse httpResponse, string userName, IDictionary<string, string> attributes)
    {
      SendSSO(httpResponse, userName, attributes, null, null);
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    public static void SendSSO(System.Web.HttpResponse httpResponse, string userName, SAMLAttribute[] attributes)
    {
      SendSSO(httpResponse, userName, attributes, null, null);
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="authnContext">The authentication context.</param>
    /// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
    public static void SendSSO(System.Web.HttpResponse httpResponse, string userName, IDictionary<string, string> attributes, string authnContext, string assertionConsumerServiceUrl)
    {
      SendSSO(httpResponse, userName, InternalSAMLIdentityProvider.CreateAttributes(attributes), authnContext, assertionConsumerServiceUrl);
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="userName">The user name.</param>
    /// <param name="attributes">The user attributes.</param>
    /// <param name="authnContext">The authentication context.</param>
    /// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
    public static void SendSSO(System.Web.HttpResponse httpResponse, string userName, SAMLAttribute[] attributes, string authnContext, string assertionConsumerServiceUrl)
    {
      new InternalSAMLIdentityProvider().SendSSO(httpResponse, userName, attributes, authnContext, assertionConsumerServiceUrl);
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="statusCode">The SAML status code.</param>
    /// <param name="statusMessage">The SAML status message.</param>
    public static void SendSSO(System.Web.HttpResponse httpResponse, string statusCode, string statusMessage)
    {
      SendSSO(httpResponse, new Protocols.Status(statusCode, statusMessage));
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="status">The SAML status.</param>
    public static void SendSSO(System.Web.HttpResponse httpResponse, Protocols.Status status)
    {
      SendSSO(httpResponse, status, null);
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="statusCode">The SAML status code.</param>
    /// <param name="statusMessage">The SAML status message.</param>
    /// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
    public static void SendSSO(System.Web.HttpResponse httpResponse, string statusCode, string statusMessage, string assertionConsumerServiceUrl)
    {
      SendSSO(httpResponse, new Protocols.Status(statusCode, statusMessage), assertionConsumerServiceUrl);
    }

    /// <summary>
    /// Send single sign-on response (SSO).
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="status">The SAML status.</param>
    /// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
    public static void SendSSO(System.Web.HttpResponse httpResponse, Protocols.Status status, string assertionConsumerServiceUrl)
    {
      new InternalSAMLIdentityProvider().SendSSO(httpResponse, status, assertionConsumerServiceUrl);
    }

    /// <summary>
    /// Initiate single logout (SLO).
    /// </summary>
    /// <remarks>
    /// This method is used by an identity provider to initiate SLO to a service provider partner
    /// due to a user requesting logout at the identity provider's site.
    /// </remarks>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="logoutReason">The reason for logout.</param>
    /// <param name="relayState">The relay state.</param>
    public static void InitiateSLO(System.Web.HttpResponse httpResponse, string logoutReason, string relayState)
    {
      new InternalSAMLIdentityProvider().InitiateSLO(httpResponse, logoutReason, relayState);
    }

    /// <summary>
    /// Receive single logout (SLO).
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="isRequest">Returns whether the message is a request.</param>
    /// <param name="hasCompleted">Returns whether the message has completed.</param>
    /// <param name="logoutReason">The reason for logout.</param>
    /// <param name="partnerSP">The partner service provider.</param>
    /// <param name="relayState">The relay state.</param>
    public static void ReceiveSLO(System.Web.HttpRequest httpRequest, System.Web.HttpResponse httpResponse, out bool isRequest, out bool hasCompleted, out string logoutReason, out string partnerSP, out string relayState)
    {
      new InternalSAMLIdentityProvider().ReceiveSLO(httpRequest, httpResponse, out isRequest, out hasCompleted, out logoutReason, out partnerSP, out relayState);
    }

    /// <summary>
    /// Send single logout (SLO) response.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="errorMessage">The error message.</param>
    public static void SendSLO(System.Web.HttpResponse httpResponse, string errorMessage)
    {
      new InternalSAMLIdentityProvider().SendSLO(httpResponse, errorMessage);
    }
  }
}
