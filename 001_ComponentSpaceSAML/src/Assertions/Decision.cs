namespace ComponentSpace.SAML.Assertions
{
  /// <summary>
  /// Decision enumeration.
  /// </summary>
  public enum Decision
  {
    /// <summary>
    /// Permit.
    /// </summary>
    Permit,

    /// <summary>
    /// Deny.
    /// </summary>
    Deny,

    /// <summary>
    /// Indeterminate.
    /// </summary>
    Indeterminate
  }
}
