using System;
using System.Text;
using System.Collections.Generic;

namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// Provider's session state.
	/// </summary>
	/// <remarks>
	/// The session state can be stored in an HTTP user's session or in a database.
	/// </remarks>
	[Serializable()]
	internal abstract class AbstractProviderSessionState
	{
		#region Public Properties
		/// <summary>
		/// Gets and sets the pending response state.
		/// </summary>
		public PendingResponseState PendingResponseState
		{
			get {return pendingResponseState;}
			set {pendingResponseState = value;}
		}
		
		/// <summary>
		/// Gets and sets the SSO sessions indexed by session ID.
		/// </summary>
		public IDictionary<string, SSOSessionState> SSOSessions
		{
			get {return ssoSessions;}
			set {ssoSessions = value;}
		}
		#endregion
		
		#region Internal Methods

		/// <summary>
		/// Creates an ASCII representation of the instance.
		/// </summary>
		/// <returns>The ASCII string.</returns>
		public override string ToString()
		{
			StringBuilder stateText = new StringBuilder();

			if(pendingResponseState != null)
			{
				stateText.AppendLine("Pending response state:");
				stateText.Append(pendingResponseState.ToString());
			}

			if(ssoSessions.Count > 0)
			{
				stateText.AppendLine("SSO session state:");

				foreach (SSOSessionState sessionState in ssoSessions.Values)
				{
					stateText.Append(sessionState.ToString());
				}
			}

			return stateText.ToString();
		}
		#endregion

		#region Private Fields
		private PendingResponseState pendingResponseState = null;
		private IDictionary<string, SSOSessionState> ssoSessions = new Dictionary<string, SSOSessionState>();
		#endregion
	}
}
