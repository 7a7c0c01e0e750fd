using System.Text;

namespace ComponentSpace.Saml2.Session.State
{
    /// <summary>
    /// Represents a pending response state.
    /// </summary>
    class PendingResponseState
    {
        /// <summary>
        /// The correlation ID.
        /// </summary>
        public string CorrelationID { get; set; }

        /// <summary>
        /// The SAML partner name.
        /// </summary>
        public string PartnerName { get; set; }

        /// <summary>
        /// The pending action.
        /// </summary>
        public PendingAction Action { get; set; }

        /// <summary>
        /// The relay state.
        /// </summary>
        public string RelayState { get; set; }

        /// <summary>
        /// In response to.
        /// </summary>
        public string InResponseTo { get; set; }

        /// <summary>
        /// The response URL.
        /// </summary>
        public string ResponseUrl { get; set; }

        /// <summary>
        /// The response binding.
        /// </summary>
        public string ResponseBinding { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            StringBuilder diagnosticInformation = new StringBuilder();

            if (!string.IsNullOrEmpty(CorrelationID))
            {
                diagnosticInformation.AppendLine($"Correlation ID: {CorrelationID}");
            }

            if (!string.IsNullOrEmpty(PartnerName))
            {
                diagnosticInformation.AppendLine($"Partner name: {PartnerName}");
            }

            diagnosticInformation.AppendLine($"Action: {Action}");

            if (!string.IsNullOrEmpty(RelayState))
            {
                diagnosticInformation.AppendLine($"Relay state: {RelayState}");
            }

            diagnosticInformation.AppendLine($"In response to: {InResponseTo}");

            if (!string.IsNullOrEmpty(ResponseUrl))
            {
                diagnosticInformation.AppendLine($"Response URL: {ResponseUrl}");
            }

            if (!string.IsNullOrEmpty(ResponseBinding))
            {
                diagnosticInformation.AppendLine($"Response binding: {ResponseBinding}");
            }

            return diagnosticInformation.ToString();
        }
    }
}
