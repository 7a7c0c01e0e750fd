using System;
using System.Text;

namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// The identity provider specific session state that's persisted across HTTP requests.
	/// </summary>
	[Serializable]
	internal class IdentityProviderSession : AbstractProviderSessionState
	{
		string assertionConsumerServiceURL;
		string logoutReason;
		PendingResponseState sloPendingResponseState;

		/// <summary>
		/// Get or set the assertion consumer service URL.
		/// </summary>
		public string AssertionConsumerServiceURL
		{
			get
			{
				return assertionConsumerServiceURL;
			}
			set
			{
				assertionConsumerServiceURL = value;
			}
		}

		/// <summary>
		/// Get or set the reason for logout.
		/// </summary>
		public string LogoutReason
		{
			get
			{
				return logoutReason;
			}
			set
			{
				logoutReason = value;
			}
		}

		/// <summary>
		/// Get or set the pending response state.
		/// </summary>
		public PendingResponseState SLOPendingResponseState
		{
			get
			{
				return sloPendingResponseState;
			}
			set
			{
				sloPendingResponseState = value;
			}
		}

        /// <summary>
        /// Log the state.
        /// </summary>
        public void Log(string sessionID)
        {
            if (!Utility.Diagnostics.VerboseEnabled)
            {
                return;
            }

            StringBuilder builder = new StringBuilder();

            builder.AppendFormat("Identity provider session ({0}) state:", sessionID);

            if (!String.IsNullOrEmpty(ToString()))
            {
                builder.AppendLine();
                builder.Append(ToString());
            }

            Utility.Diagnostics.Verbose(builder.ToString());
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
		{
            StringBuilder builder = new StringBuilder();

            builder.Append(base.ToString());

            if (!String.IsNullOrEmpty(assertionConsumerServiceURL))
            {
                builder.AppendLine(String.Format("Assertion consumer service URL: {0}", assertionConsumerServiceURL));
            }

            if (!String.IsNullOrEmpty(logoutReason))
            {
                builder.AppendLine(String.Format("Logout reason: {0}", logoutReason));
            }

            if (sloPendingResponseState != null)
            {
                builder.AppendLine("SLO pending response state:");
                builder.Append(sloPendingResponseState.ToString());
            }

            return builder.ToString();
        }
    }
}
