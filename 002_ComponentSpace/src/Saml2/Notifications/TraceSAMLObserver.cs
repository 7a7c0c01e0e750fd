using ComponentSpace.SAML2.Utility;
using System.Xml;

namespace ComponentSpace.SAML2.Notifications
{
  /// <summary>
  /// Tracing observer. The sent and received SAML messages are traced.
  /// </summary>
  public class TraceSAMLObserver : AbstractSAMLObserver
  {
    /// <summary>
    /// Called when a SAML message is being asynchronously sent to a partner.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="samlMessage">The SAML message being sent.</param>
    /// <param name="relayState">The relay state.</param>
    /// <param name="destinationUrl">The destination URL.</param>
    public override void OnSAMLMessageSent(string partnerName, XmlElement
      samlMessage, string relayState, string destinationUrl)
    {
      if (Diagnostics.VerboseEnabled)
      {
        Diagnostics.Verbose("SAML message sent: partner={0}, message={1}, relay state={2}, destination URL={3}",
          partnerName, samlMessage.OuterXml, relayState, destinationUrl);
      }
    }

    /// <summary>
    /// Called when a SAML message is received from a partner.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="samlMessage">The received SAML message.</param>
    /// <param name="relayState">The relay state.</param>
    public override void OnSAMLMessageReceived(string partnerName, XmlElement
      samlMessage, string relayState)
    {
      if (Diagnostics.VerboseEnabled)
      {
        Diagnostics.Verbose("SAML message received: partner={0}, message={1}, relay state={2}",
          partnerName, samlMessage.OuterXml, relayState);
      }
    }
  }
}
