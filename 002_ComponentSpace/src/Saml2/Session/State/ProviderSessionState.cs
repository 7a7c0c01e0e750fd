namespace ComponentSpace.Saml2.Session.State
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

	/// <summary>
	/// Represents a SAML identity or service provider session state.
	/// </summary>
	abstract class ProviderSessionState
    {
        /// <summary>
        /// Gets or sets the pending response states.
        /// </summary>
        public IDictionary<string, PendingResponseState> PendingResponseStates { get; set; } = new Dictionary<string, PendingResponseState>();

        /// <summary>
        /// Gets or sets the SSO session states.
        /// </summary>
        public IDictionary<string, IList<SsoSessionState>> SsoSessions { get; set; } = new Dictionary<string, IList<SsoSessionState>>();

        /// <summary>
        /// Gets a matching pending response state.
        /// </summary>
        public PendingResponseState GetPendingResponseState(string correlationID)
        {
            if (PendingResponseStates.ContainsKey(correlationID))
            {
                return PendingResponseStates[correlationID];
            }

            return null;
        }

        /// <summary>
        /// Gets a matching pending response state.
        /// </summary>
        public PendingResponseState GetPendingResponseState(PendingAction pendingAction, string inResponseTo = null)
        {
            return PendingResponseStates.Values.LastOrDefault(s => inResponseTo != null ? s.Action == pendingAction && s.InResponseTo == inResponseTo : s.Action == pendingAction);
        }

        /// <summary>
        /// Adds an SSO session.
        /// </summary>
        public void AddSsoSessionState(SsoSessionState ssoSessionState)
        {
            if (!SsoSessions.ContainsKey(ssoSessionState.PartnerName))
            {
                SsoSessions[ssoSessionState.PartnerName] = new List<SsoSessionState>();
            }

            SsoSessions[ssoSessionState.PartnerName].Add(ssoSessionState);
        }

        /// <summary>
        /// Removes an SSO session.
        /// </summary>
        public void RemoveSsoSessionState(SsoSessionState ssoSessionState)
        {
            if (!SsoSessions.ContainsKey(ssoSessionState.PartnerName))
            {
                return;
            }

            SsoSessions[ssoSessionState.PartnerName].Remove(ssoSessionState);

            if (SsoSessions[ssoSessionState.PartnerName].Count == 0)
            {
                SsoSessions.Remove(ssoSessionState.PartnerName);
            }
        }

        /// <summary>
        /// Removes the SSO session state.
        /// </summary>
        public void RemoveSsoSessionState(string partnerName)
        {
            if (!SsoSessions.ContainsKey(partnerName))
            {
                return;
            }

            SsoSessions.Remove(partnerName);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            StringBuilder diagnosticInformation = new StringBuilder();

            if (PendingResponseStates != null)
            {
                foreach (PendingResponseState pendingResponseState in PendingResponseStates.Values)
                {
                    diagnosticInformation.AppendLine($"Pending response state:");
                    diagnosticInformation.Append(pendingResponseState.ToString());
                }
            }

            if (SsoSessions != null)
            {
                foreach (IList<SsoSessionState> ssoSessionStateList in SsoSessions.Values)
                {
                    foreach (SsoSessionState ssoSessionState in ssoSessionStateList)
                    {
                        diagnosticInformation.AppendLine($"SSO session state:");
                        diagnosticInformation.Append(ssoSessionState.ToString());
                    }
                }
            }

            return diagnosticInformation.ToString();
        }
    }
}
