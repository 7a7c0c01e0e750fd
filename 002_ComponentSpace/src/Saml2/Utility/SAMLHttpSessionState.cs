using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;

namespace ComponentSpace.SAML2.Utility
{
	/// <summary>
	/// Provides methods for getting/setting SAML HTTP session state.
	/// </summary>
	public class SAMLHttpSessionState : HttpSessionStateBase
	{
		private string sessionID;
		private IDictionary<string, object> items = new Dictionary<string, object>();

		/// <summary>
		/// Constructor.
		/// </summary>
		public SAMLHttpSessionState()
		{
			// Create a unique session ID.
			sessionID = Guid.NewGuid().ToString();
		}

		public override object this[string name]
		{
			get
			{
				if (items.ContainsKey(name))
				{
					return items[name];
				}

				return null;
			}

			set
			{
				items[name] = value;
			}
		}

		public override string SessionID
		{
			get
			{
				return sessionID;
			}
		}

		public override void Remove(string name)
		{
			items.Remove(name);
		}
	}
}
