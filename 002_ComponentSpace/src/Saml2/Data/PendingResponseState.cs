using System;
using System.Text;

namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// Class that represents the pending response state.
	/// </summary>
	[Serializable]
	internal class PendingResponseState
	{
		PendingAction action;
		string partnerName;
		string relayState;
		string inResponseTo;
        string binding;

        /// <summary>
        /// Construct a pending response state.
        /// </summary>
		public PendingResponseState()
		{
		}

        /// <summary>
        /// Construct a pending response state with the required parameters.
        /// </summary>
        public PendingResponseState(PendingAction action, string partnerName, string relayState, string inResponseTo, string binding)
		{
			this.action = action;
			this.partnerName = partnerName;
			this.relayState = relayState;
            this.inResponseTo = inResponseTo;
            this.binding = binding;
        }

		/// <summary>
		/// Get or set the pending action.
		/// </summary>
		public PendingAction Action
		{
			get
			{
				return action;
			}
			set
			{
				action = value;
			}
		}

		/// <summary>
		/// Get or set the partner alias.
		/// </summary>
		public string PartnerName
		{
			get
			{
				return partnerName;
			}
			set
			{
				partnerName = value;
			}
		}

		/// <summary>
		/// Get or set the relay state.
		/// </summary>
		public string RelayState
		{
			get
			{
				return relayState;
			}
			set
			{
				relayState = value;
			}
		}

        /// <summary>
        /// Get or set the in response to.
        /// </summary>
        public string InResponseTo
        {
            get
            {
                return inResponseTo;
            }
            set
            {
                inResponseTo = value;
            }
        }

        /// <summary>
        /// Get or set the binding.
        /// </summary>
        public string Binding
        {
            get
            {
                return binding;
            }
            set
            {
                binding = value;
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(String.Format("Action: {0}", action));
            builder.AppendLine(String.Format("Partner name: {0}", partnerName));
            builder.AppendLine(String.Format("Relay state: {0}", relayState));
            builder.AppendLine(String.Format("In response to: {0}", inResponseTo));

            if (!String.IsNullOrEmpty(binding))
            {
                builder.AppendLine(String.Format("Binding: {0}", binding));
            }

            return builder.ToString();
        }
    }
}
