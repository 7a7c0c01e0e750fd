namespace ComponentSpace.SAML.Bindings
{
  /// <summary>
  /// SOAP versions.
  /// </summary>
  public enum SoapVersion
  {
    /// <summary>
    /// WS-I Basic Profile 1.0 (SOAP 1.1).
    /// </summary>
    SOAPv11,

    /// <summary>
    /// WS-I Basic Profile 1.1 (SOAP 1.2). SOAP version for SAML 2.0 SOAP binding (SAML 2.0 Bindings, Section 3.2).
    /// </summary>
    SOAPv12
  }
}
