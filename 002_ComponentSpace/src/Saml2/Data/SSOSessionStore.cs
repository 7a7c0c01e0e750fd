using System;
using System.Web.SessionState;

using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// Class for managing HTTP sessions.
	/// </summary>
	public class SSOSessionStore : AbstractSSOSessionStore
	{
		/// <summary>
		/// Get the HTTP session ID.
		/// </summary>
		public override string SessionID
		{
			get
			{
				return SAML.GetHttpSessionState().SessionID;
			}
		}

		/// <summary>
		/// Load the SSO session data.
		/// </summary>
		public override object Load(Type type)
		{
			return SAML.GetHttpSessionState()[type.FullName];
		}

		/// <summary>
		/// Save the SSO session data.
		/// </summary>
		public override void Save(object ssoSession)
		{
			SAML.GetHttpSessionState()[ssoSession.GetType().FullName] = ssoSession;
		}
	}
}
