/*
 * Holds the session data one provider keeps between SAML messages: an optional pending response
 * awaiting correlation, and SSO sessions keyed by partner name. Both are exposed as settable
 * properties and can be dumped as text for diagnostics.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text;

#endregion

namespace ComponentSpace.SAML2.Data
{    
    [Serializable]
    internal abstract class ProviderSessionState
    {
        public PendingResponseState PendingResponseState
        {
            get {return pendingResponseState;}
            set {pendingResponseState = value;}
        }

        public IDictionary<string, SSOSessionState> SSOSessions
        {
            get {return ssoSessions;}
            set {ssoSessions = value;}
        }

        private PendingResponseState pendingResponseState = null;
        /// <summary>
        /// Starts as an empty dictionary, so a new state has no sessions and ToString can read
        /// Count without first assigning the property.
        /// </summary>
        private IDictionary<String, SSOSessionState> ssoSessions = new Dictionary<String, SSOSessionState>();

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Each section is written only when it has content, so a state with no pending
            // response and no sessions yields an empty string.
            if (pendingResponseState != null)
            {
                sb.AppendLine("Pending response state:");
                sb.Append(pendingResponseState.ToString());
            }

            if (ssoSessions.Count > 0)
            {
                sb.AppendLine("SSO session state:");

                // Sessions are appended in dictionary enumeration order with no separator, so the
                // layout is left to each SSOSessionState.ToString.
                foreach (SSOSessionState sso in ssoSessions.Values)
                {
                    sb.Append(sso.ToString());
                }
            }

            return sb.ToString();
        }
}
}
