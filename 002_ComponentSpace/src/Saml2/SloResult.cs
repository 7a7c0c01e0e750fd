namespace ComponentSpace.Saml2
{
  /// <summary>
  /// The single logout result.
  /// </summary>
  class SloResult : ISloResult
  {
    /// <summary>
    /// Gets and sets the correlation ID for a request.
    /// </summary>
    public string CorrelationID { get; internal set; }

    /// <summary>
    /// Gets and sets the name of the partner associated with the request.
    /// </summary>
    public string PartnerName { get; internal set; }

    /// <summary>
    /// Gets and sets whether the result relates to a response.
    /// </summary>
    /// <remarks>
    /// A response is typically received at completion of a logout request.
    /// </remarks>
    public bool IsResponse { get; internal set; }

    /// <summary>
    /// Gets and sets whether the single logout has completed.
    /// </summary>
    public bool HasCompleted { get; internal set; }

    /// <summary>
    /// Gets and sets the logout reason.
    /// </summary>
    /// <remarks>
    /// If null, a logout response was received from the partner. Otherwise,
    /// this is a URI defined by the SAML specification indicating the reason
    /// for the logout.
    /// </remarks>
    public string LogoutReason { get; internal set; }

    /// <summary>
    /// Gets and seta the relay state.
    /// </summary>
    public string RelayState { get; internal set; }
  }
}
